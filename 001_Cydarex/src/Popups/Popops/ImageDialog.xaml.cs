/*
 * Popup page that shows an image held in a bindable image-source property, and hides an activity
 * indicator once the cached image reports that loading has finished.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageDialog : PopupPage
    {
        public ImageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with no default value, so the source stays null until a caller or binding
        /// sets it.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ImageDialog));

        public ImageSource ImageSource
        {
            // Reads and writes go through the bindable property, so values set from code and from
            // bindings stay the same.
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private void CachedImage_Finish(object sender, CachedImageEvents.FinishEventArgs e)
        {
            // Hides the indicator when the image's finish event fires.
            activityIndicator.IsVisible = false;
        }
    }
}
