/*
 * Provides the navigation bar for a document web view popup: the back tap returns the app to
 * portrait if needed and closes the popup through the navigation service, while the rotate tap
 * switches between portrait and landscape. Both handlers resolve their services from
 * App.GetService on each tap, and a two-way IsLandscape binding shares the state with the host.
 */
using System;
using Cydarex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentWebViewNavigationBarView : ContentView
    {
        public static readonly BindableProperty IsLandscapeProperty =
            BindableProperty.Create("IsLandscape", typeof(bool), typeof(DocumentWebViewNavigationBarView), null, BindingMode.TwoWay);
        public bool IsLandscape
        {
            get { return (bool)GetValue(IsLandscapeProperty); }
            set { SetValue(IsLandscapeProperty, value); }
        }

        public DocumentWebViewNavigationBarView()
        {
            InitializeComponent();
        }

        private void OnBackTapped(object sender, EventArgs e)
        {
            if (IsLandscape)
            {
                // Padding is cleared together with forcing portrait so the landscape side inset is
                // removed before the popup is dismissed.
                IOrientationHandler orientationHandler = App.GetService<IOrientationHandler>();
                Padding = new Thickness(0);
                orientationHandler.ForcePortrait();
            }

            INavigationService Navigation = App.GetService<INavigationService>();
            Navigation.DismissPopupDialog();
        }

        private void OnRotateTapped(object sender, EventArgs e)
        {
            IOrientationHandler orientationHandler = App.GetService<IOrientationHandler>();
            var mainDisplayInfo = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo;
            var orientation = mainDisplayInfo.Orientation;

            if (IsLandscape)
            {
                // A toggle happens only when the display agrees with the flag; for example,
                // IsLandscape true with a Portrait display leaves everything unchanged.
                if (orientation == Xamarin.Essentials.DisplayOrientation.Landscape)
                {
                    IsLandscape = false;
                    Padding = new Thickness(0);
                    orientationHandler.ForcePortrait();
                }
            }
            else
            {
                if (orientation == Xamarin.Essentials.DisplayOrientation.Portrait)
                {
                    IsLandscape = true;
                    // Adds 10 units left and right, none top or bottom.
                    Padding = new Thickness(10, 0);
                    orientationHandler.ForceLandscape();
                }
            }
        }
    }
}
