/*
 * Hosts the Xamarin.Forms app on Android. OnCreate sets up the UI plugins, then builds a Ninject
 * kernel from SharedModule and AndroidModule and resolves the Forms Application from it. It loads
 * that app and then wires Firebase token refreshes to the notifications service. Launch and new
 * intents go to the local notification center so taps are reported. Permission and activity
 * results are passed on to Essentials and the image cropper.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Android.Views;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Plugin.FirebasePushNotification;
using Ninject;
using Ninject.Modules;
using AndroidUri = Android.Net.Uri;
using Cydarex.Services;
using Cydarex.Infrastructure.IOC;
using Plugin.LocalNotification;
using AndroidX.AppCompat.App;
using Acr.UserDialogs;
using Rg.Plugins.Popup;

namespace Cydarex.Droid
{
    /// <summary>
    /// These filters let http and https view links for the given host open this activity;
    /// AutoVerify asks Android to verify them as app links.
    /// </summary>
    [IntentFilter(
        new string[] { Intent.ActionView },
        DataScheme = "http",
        DataHost = "portal-uat.example",
        AutoVerify = true,
        Categories = new[] { Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable })]
    [IntentFilter(
        new string[] { Intent.ActionView },
        DataScheme = "https",
        DataHost = "portal-uat.example",
        AutoVerify = true,
        Categories = new[] { Intent.ActionView, Intent.CategoryDefault, Intent.CategoryBrowsable })]
    public class MainActivity : FormsAppCompatActivity
    {
        // Assigned in OnCreate only after LoadApplication; the token-refresh handler that uses it
        // is attached afterwards.
        INotificationsService _notificationsService;
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Essentials permission requests complete only when their results are forwarded here.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Stormlion.ImageCropper.Droid.Platform.Init();
            // Set before base.OnCreate so the Forms activity uses these layouts for its tab bar
            // and toolbar.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            LabelHtml.Forms.Plugin.Droid.HtmlLabelRenderer.Initialize();
            //use it for DISABLE drak mode.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.NightNo;
            base.OnCreate(savedInstanceState);

            LocalNotificationCenter.CreateNotificationChannel();
            Popup.Init(this);

            UserDialogs.Init(this);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            PanCardView.Droid.CardsViewRenderer.Preserve();
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            Cydarex.Services.MicrosoftDIService.Init();
            var settings = new NinjectSettings()
            {
                LoadExtensions = false
            };
            // Only the two modules passed here are loaded, with no extension scanning; the kernel
            // stays local and only the resolved app and notifications service outlive this method.
            var kernel = new StandardKernel(settings, new SharedModule(), new AndroidModule());
            global::Xamarin.Forms.Application app = kernel.Get<Xamarin.Forms.Application>();
            // The `as` cast targets the concrete Android helper so it can be given this activity;
            // if the binding pointed elsewhere, the cast would yield null and Init would throw.
            var keyboardhelper = kernel.Get<IKeyboardHelper>()
                as Cydarex.Droid.Services.KeyboardHelperDroid;
            keyboardhelper.Init(this);
            LoadApplication(app);
            _notificationsService = kernel.Get<INotificationsService>();

            // Handles push data carried by the intent that launched the activity.
            FirebasePushNotificationManager.ProcessIntent(this, Intent, true);
            CrossFirebasePushNotification.Current.OnTokenRefresh += Current_OnTokenRefresh;
            CrossFirebasePushNotification.Current.OnNotificationReceived += Current_OnRemoteNotificationReceived;
            // Reports a notification tap that started the activity from scratch; taps while it is
            // already running arrive in OnNewIntent.
            LocalNotificationCenter.NotifyNotificationTapped(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            LocalNotificationCenter.NotifyNotificationTapped(intent);
            base.OnNewIntent(intent);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Passes the result on so the image cropper can deliver the cropped image.
            Stormlion.ImageCropper.Droid.Platform.OnActivityResult(requestCode, resultCode, data);
        }

        private void Current_OnRemoteNotificationReceived(object source, Plugin.FirebasePushNotification.FirebasePushNotificationDataEventArgs e)
        {
        }

        private void Current_OnTokenRefresh(object source, FirebasePushNotificationTokenEventArgs e)
        {
            // Null event args or a blank token are ignored; otherwise the new token is saved.
            if (string.IsNullOrWhiteSpace(e?.Token))
                return;

            _notificationsService.SaveDeviceToken(e.Token);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Xamarin.Essentials.Platform.OnResume();
        }
        protected override void OnStart()
        {
            base.OnStart();
            string[] PermissionsLocation =
                {
               Android.Manifest.Permission.PostNotifications
              };

            // the API level under 33 does not need notification permission
            if ((int)Build.VERSION.SdkInt < 33)
            {
                return;
            }
            // On API 33 and above, notification permission is requested only when not yet granted;
            // 2023 is the request code, and the answer comes back through
            // OnRequestPermissionsResult.
            if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Permission.Granted)
            {
                RequestPermissions(PermissionsLocation, 2023);
            }
        }

        public override void OnBackPressed()
        {
            // The popup plugin gets the back press first to close an open popup;
            // base.OnBackPressed is passed in for it to call otherwise.
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
            // The app-level back button event is raised on every back press, whatever the popup
            // plugin did.
            App.RaiseBackButtonEvent();
        }
    }
}
