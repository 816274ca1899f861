/*
 * Builds the app's Ninject kernel from the shared and Android modules, then resolves every page
 * and view model type in PageFactory's binding map, plus a fixed list of popup types. It also
 * checks that the page factory's initial temporary page is an InitTempPage. AppKernel has to
 * finish before any resolve: it initialises the DI service, sets the retailer culture and merges
 * the responsive resource dictionaries into the resolved Application.
 */
using System.Linq;
using Cydarex.Droid;
using Cydarex.Infrastructure;
using Cydarex.Infrastructure.IOC;
using Cydarex.Models.Entities;
using Cydarex.Services;
using Cydarex.Stubs;
using Cydarex.Views.Pages;
using Cydarex.Views.Pages.PopupPages;
using Ninject;
using Xamarin.Forms;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>Every page and popup of the app resolves through SharedModule and loads its view.</summary>
    public class PageTests
    {
        static IKernel AppKernel()
        {
            MicrosoftDIService.Init();
            // Pages resolved later already find App.RetailerInfo set, with an en-GB culture.
            App.RetailerInfo = new DailySalesRetailerEntity { CultureInfo = new System.Globalization.CultureInfo("en-GB") };
            // Turning off LoadExtensions stops Ninject from scanning for extension assemblies, so
            // only the two modules supply bindings.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new SharedModule(), new AndroidModule());
            var app = kernel.Get<Application>();
            // The dictionaries are merged before any page is resolved, so XAML resource lookups in
            // the pages can find their keys.
            kernel.Get<IAppBootstrap>().LoadResponsiveResourceDictionaries(app);
            return kernel;
        }

        [Fact]
        public void EveryMappedPageAndPopup_ResolvesAndLoads()
        {
            UiThread.Start();
            // Building the kernel and every resolve run inside one call on the UiThread helper.
            UiThread.Invoke(() =>
            {
                var kernel = AppKernel();
                var popups = new[] { typeof(PopupDialog), typeof(InfoPopupDialog), typeof(InfoPopupPage), typeof(ImageDialog), typeof(SuccessDialog),
                    typeof(ChangePhotoOptionsDialog), typeof(DocumentForConsentDialog), typeof(DocumentWebViewDialog) };

                // Each map entry is split into its page and its view model, so both are resolved.
                // A binding that fails makes kernel.Get throw, which fails the test.
                foreach (var type in PageFactory.PageBindingsMap.SelectMany(m => new[] { m.PageType, m.ViewModelType }).Concat(popups))
                    Assert.NotNull(kernel.Get(type));
                Assert.IsType<InitTempPage>(kernel.Get<IPageFactory>().GetInitialTempPage());
            });
        }
    }
}
