/*
 * Runs the app through sign-in and its consent screen, then checks the discounts list and its
 * filters, the staff card and its photo upload, the profile and settings pages, and the image,
 * video and photo pages. Most tests tap through the text screen and poll it with Until. Others
 * call app services directly or push pages on the UI thread through Open or the page factory.
 * Photos are generated with SkiaSharp in the app data folder, and uploads are checked against the
 * test server's file store.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Managers;
using Cydarex.Models.Parameters;
using Cydarex.Services;
using Cydarex.Stubs;
using Cydarex.Views.Pages;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>Discounts, the staff card, the profile and settings pages, and the pages the navigation opens.</summary>
    public class MiscJobTests
    {
        const string Ben = "ben.carter@pagequill.test", BenPassword = "PageQuill1!";

        /// <summary>
        /// Accepts the consent document through its Continue button, then waits for home; consent
        /// is not written into the store beforehand.
        /// </summary>
        static async Task<AppSession> HomeAsync(string email = AppSession.DailyUser, string password = AppSession.DailyPassword)
        {
            var app = await AppSession.StartAsync();
            app.SignIn(email, password);
            app.WaitFor("Document for consent");
            app.Tap("Continue");
            app.WaitForPage("Home");
            return app;
        }

        /// <summary>
        /// Polls every 100 ms for up to 30 seconds and returns the screen once the predicate holds.
        /// Otherwise it throws a TimeoutException that names what was awaited and includes the last
        /// screen.
        /// </summary>
        static string Until(AppSession app, Func<string, bool> shows, string what)
        {
            for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; Thread.Sleep(100))
                if (shows(app.Screen))
                    return app.Screen;
            throw new TimeoutException(what + " did not show:\n" + app.Screen);
        }

        /// <summary>
        /// Writes a solid-colour JPEG of the given size at quality 90. Every call uses the same
        /// picked.jpg path, so a later call overwrites the earlier file. The using block closes the
        /// file before the path is returned.
        /// </summary>
        static string Photo(AppSession app, int width, int height)
        {
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.Teal);
            var path = Path.Combine(app.AppData, "picked.jpg");
            using (var file = File.Create(path))
                bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
            return path;
        }

        /// <summary>
        /// Resolves the navigation service and runs the push on the UI thread; the returned task
        /// completes when the push does.
        /// </summary>
        static Task Open(Func<INavigationService, Task> push) => UiThread.InvokeAsync(() => push(App.GetService<INavigationService>()));

        [Fact]
        public async Task Discounts_SortedByStore_LoadMore_Filter_SeeMoreAndBackReloads()
        {
            await using var app = await HomeAsync();
            app.Tap("Discounts");
            var list = app.WaitFor("Thread & Co");
            var stores = new[] { "Harbour Coffee", "Noodle Bar", "Page & Quill Books", "Stride Shoes", "Thread & Co" };
            // Ordering the expected names by their position in the screen text leaves the order
            // unchanged only if the screen lists them alphabetically. The first page holds five
            // stores, and the store asserted absent arrives only after Load More.
            Assert.Equal(stores, stores.OrderBy(list.IndexOf));
            Assert.DoesNotContain("Crust Bakery", list);

            app.Tap("Load More Discounts");
            app.WaitFor("Crust Bakery");
            app.Tap("Food and Beverage");
            // The filter has taken effect once the fashion store leaves the screen; the
            // second-page bakery stays because it is food.
            list = Until(app, s => !s.Contains("Stride Shoes"), "the Food and Beverage filter");
            Assert.Contains("Crust Bakery", list);

            app.Tap("See more...");
            // The detail page shows the store's description as raw HTML text.
            app.WaitFor("== DiscountPage ==\nDiscounts\n> [Back]\nHarbour Coffee\n<p>Show your staff card at the till.</p><ul>");
            Host.AndroidHost.Back();
            // Going back reloads the first page, so the second-page bakery is gone. The fashion
            // store stays hidden, so the food filter survives the reload.
            list = Until(app, s => s.Contains("== DiscountsPage") && s.Contains("Noodle Bar") && !s.Contains("Crust Bakery"), "the reloaded first page");
            Assert.DoesNotContain("Stride Shoes", list);
        }

        [Fact]
        public async Task DiscountRules_FiltersAddUp_AndPagingStopsAtTheLastPage()
        {
            await using var app = await HomeAsync();
            app.Tap("Discounts");
            app.WaitFor("Load More Discounts");
            app.Tap("Load More Discounts");
            var all = Until(app, s => s.Contains("Crust Bakery") && !s.Contains("Load More"), "the last page");
            // After one Load More the list holds eight stores and the button is gone, so two pages
            // cover the whole list.
            Assert.Equal(8, all.Split('\n').Count(l => l.StartsWith("  * ")));

            // Selected filters add up: Fashion and Others together show stores from both
            // categories and still hide food. Tapping both again clears them and brings back the
            // full list.
            app.Tap("Fashion");
            app.Tap("Others");
            var some = Until(app, s => !s.Contains("Noodle Bar"), "Fashion and Others");
            Assert.All(new[] { "Stride Shoes", "Thread & Co", "Page & Quill Books", "Lumen Opticians" }, s => Assert.Contains(s, some));
            Assert.DoesNotContain("Crust Bakery", some);

            app.Tap("Fashion");
            app.Tap("Others");
            Until(app, s => s.Contains("Noodle Bar") && s.Contains("Crust Bakery"), "the whole list again");

            // After a refresh, the page loaded under the food filter holds only food stores, so
            // the optician is absent. With the filter cleared, the optician and the fashion store
            // both appear.
            TextScreen.Refresh();
            app.WaitFor("Load More Discounts");
            app.Tap("Food and Beverage");
            Until(app, s => !s.Contains("Stride Shoes"), "the Food and Beverage filter");
            app.Tap("Load More Discounts");
            Assert.DoesNotContain("Lumen Opticians", Until(app, s => s.Contains("Crust Bakery"), "the next page under the filter"));
            app.Tap("Food and Beverage");
            Until(app, s => s.Contains("Lumen Opticians") && s.Contains("Stride Shoes"), "the whole list with the page loaded under the filter");
        }

        [Fact]
        public async Task StaffCard_ShowsTheUserAppAndVerifiedPhoto_LinksOpenTheBrowser()
        {
            await using var app = await HomeAsync();
            app.Tap("Staff Card");
            app.WaitForPage("Staff Card");
            var card = app.WaitFor("Fully verified");
            // The card lists labelled values one per line. The version line joins the app version
            // and the build with a dot, and the environment reads Local.
            Assert.Contains($"Anna Baker\n{AppSession.DailyUser}\nRetailer\nHarbour Coffee\nCentre\nRiverside Shopping Centre\nLanguage\n" +
                $"en-GB | English (United Kingdom)\nCurrency\nBritish Pound (£)\nApp version\n{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}\nEnvironment\nLocal", card);

            // All four links are tapped in turn. The support link is awaited last, and the terms
            // link must then be in the same record of opened URLs.
            foreach (var link in new[] { "About us", "Terms of use", "Privacy policy", "Support" })
                app.Tap(link);
            Until(app, _ => Browser.Opened.Contains("https://www.company.example/uk/contact-support/"), "the support link");
            Assert.Contains("https://www.company.example/portal-terms-of-use/", Browser.Opened);
        }

        [Fact]
        public async Task StaffCard_WithoutTheClaim_OpensFromTheAvatarAsProfile()
        {
            // This user has no staff card claim, so the avatar glyph opens the plain profile and
            // the card set-up prompt does not appear.
            await using var app = await HomeAsync("david.evans@lumen.test", "Lumen123!");
            app.Tap("glyph f007");
            var page = app.WaitForPage("Profile");
            Assert.Contains("David Evans", page);
            Assert.DoesNotContain("Set up your card", page);
        }

        [Fact]
        public async Task StaffCard_ChangePhoto_CropsReencodesAndUploads_ThenPendingRefusesAnother()
        {
            await using var app = await HomeAsync(Ben, BenPassword);
            app.Tap("Staff Card");
            app.WaitFor("Set up your card");
            // Queues a 60 by 40 photo for the picker to return when Open Gallery is tapped.
            MediaPicker.QueueFile(Photo(app, 60, 40));
            app.Tap("Change photo");
            app.WaitFor("Open Gallery");
            app.Tap("Open Gallery");
            app.WaitFor("Confirm");
            app.Tap("Confirm");
            app.WaitFor("Upload Successful");
            app.Tap("Ok");
            app.WaitFor("Pending approval");

            var card = app.Server.Store.UserByEmail(Ben).StaffCard;
            // The uploaded pending file is 40 by 40, a square of the shorter side, and the local
            // copy under files is re-encoded as JPEG.
            using (var uploaded = SKBitmap.Decode(app.Server.Store.Files[card.Pending]))
                Assert.Equal((40, 40), (uploaded.Width, uploaded.Height));
            var reencoded = Path.Combine(app.AppData, "files", "sb360_profile_photo.jpg");
            Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(reencoded).EncodedFormat);

            // With a photo pending, a second Change photo is refused with the already-submitted
            // message.
            app.Tap("Change photo");
            app.WaitFor(ErrorMessageConstants.MessagePhotoAlreadySubmitted);
        }

        [Fact]
        public async Task StaffCardRules_StateByStatusCode_AndTheServerRefusesASecondPendingPhoto()
        {
            await using var app = await HomeAsync(Ben, BenPassword);
            var media = App.GetService<IStaffCardMediaManager>();
            var card = app.Server.Store.UserByEmail(Ben).StaffCard;
            // Stores a real 8 by 8 JPEG under the key the cases use, so photo bytes can be fetched
            // for it.
            app.Server.Store.Files["staffcard/ben.jpg"] = File.ReadAllBytes(Photo(app, 8, 8));
            // Each case sets the card's verified and pending keys. Neither gives NotVerified,
            // verified alone gives Verified, and a pending key gives Pending whether or not a
            // verified key exists. Photo bytes are present when either key is set. The loop ends
            // with a pending photo, which is why the upload after it is refused.
            foreach (var (verified, pending, state) in new[] { (null, null, ProfileVerificationStatus.NotVerified),
                ("staffcard/ben.jpg", null, ProfileVerificationStatus.Verified), (null, "staffcard/ben.jpg", ProfileVerificationStatus.Pending),
                ("staffcard/ben.jpg", "staffcard/ben.jpg", ProfileVerificationStatus.Pending) })
            {
                (card.Verified, card.Pending) = (verified, pending);
                var data = await media.GetMediaData();
                Assert.Equal(state, data.VerificationStatus);
                Assert.Equal(verified != null || pending != null, data.PhotoBytes?.Length > 0);
            }

            var refused = await media.UploadPhoto(Photo(app, 8, 8));
            Assert.False(refused.IsSuccess);
            Assert.Equal(ErrorMessageConstants.MessagePhotoAlreadySubmitted, refused.ErrorMessage);
        }

        [Fact]
        public async Task ProfileAndSettingsPages_OpenThroughThePageFactory_WithTheUserAndRetailer()
        {
            await using var app = await HomeAsync();
            var factory = App.GetService<IPageFactory>();
            // The factory builds each page with its view model. The push runs on the UI thread
            // onto the current main page's navigation stack, so the page opens over home.
            await UiThread.InvokeAsync(async () => await App.CurrentMainPage.Navigation.PushAsync(await factory.GetPageWithViewModel<ProfilePage>()));
            app.WaitFor($"First name\nAnna\nSurname\nBaker\nEmail\n{AppSession.DailyUser}\nRetailer\nHarbour Coffee\nCentre\nRiverside Shopping Centre");
            app.Tap("Back");
            app.WaitForPage("Home");

            await UiThread.InvokeAsync(async () => await App.CurrentMainPage.Navigation.PushAsync(await factory.GetPageWithViewModel<SettingsPage>()));
            app.WaitFor($"Currency\nBritish Pound\n£\nLanguage\nEnglish (United Kingdom)\nen-GB\nApp version\n{VersionTracking.CurrentVersion}.{VersionTracking.CurrentBuild}");
        }

        [Fact]
        public async Task ImageDialogAndVideoPage_OpenFromTheNewsAndTheChat()
        {
            await using var app = await HomeAsync();
            app.Tap("Centre News");
            app.WaitFor("files/news/centre-news.png]");
            app.Tap("centre-news.png");
            app.WaitForPage("ImageDialog");
            Host.AndroidHost.Back();
            app.WaitForPage("AnnouncementListPage");
            Host.AndroidHost.Back();

            app.WaitForPage("Home");
            app.Tap("Messages");
            app.WaitFor("Delivery bay access");
            app.Tap("Delivery bay access");
            app.WaitFor("Write a message");
            // Sends a message that names an mp4 file; its video is then played on the Video page.
            app.Type("editor", "Our window display clip.mp4");
            app.Tap("Send");
            app.WaitFor("Play video");
            app.Tap("Play video");
            app.WaitForPage("Video");
            app.WaitFor("sample-mp4-file.mp4");
        }

        [Fact]
        public async Task ImagePage_AndThePhotoFlow_OptionsRotationAndCroppingOnSkiaSharp()
        {
            await using var app = await HomeAsync();
            // The image page shows the file it was given, and the screen names it by its file
            // name.
            await Open(n => n.PushToImagePage(new ImageParam { ImageContent = ImageSource.FromFile(Photo(app, 6, 4)) }));
            app.WaitFor("picked.jpg");
            app.Tap("Back");
            app.WaitForPage("Home");

            object chosen = null;
            // The custom command records the option the dialog passes in and dismisses the popup,
            // so tapping Open Gallery leaves OpenGallery in chosen.
            await Open(n => n.PushToChangePhotoOptionsDialog(new PhotoOptionsDialogParam { SelectCommand = new Command(async o => { chosen = o; await App.GetService<INavigationService>().DismissPopupDialog(); }) }));
            app.WaitFor("Choose a Photo");
            app.Tap("Open Gallery");
            Assert.Equal(ChangePhotoOptions.OpenGallery, chosen);

            using var picked = SKBitmap.Decode(Photo(app, 60, 40));
            // Rotating right turns the 60 by 40 photo into 40 by 60. After Next and Submit, the
            // saved profile photo is cropped to a 40 by 40 square, the size of the shorter side.
            await Open(n => n.PushToImageRotationPage(new ImageRotationPageParam { SKBitmap = picked }));
            app.WaitFor("Photo 60 x 40");
            app.Tap("Rotate right");
            app.WaitFor("Photo 40 x 60");
            app.Tap("Next");
            app.WaitFor("Submit");
            app.Tap("Submit");
            app.WaitForPage("Home");
            using var cropped = SKBitmap.Decode(Path.Combine(app.AppData, "files", "sb360_profile_photo.jpg"));
            Assert.Equal((40, 40), (cropped.Width, cropped.Height));
        }
    }
}
