/*
 * Shows an image as a circle, with bindable properties for background color, image, size, corner
 * radius and a fallback image. Changing ImageSize recomputes CornerRadius, and changing Image or
 * DefaultImage recomputes ShowDefaultImage, so those two derived values follow their sources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircularImageContainerView : ContentView
    {

        public static readonly BindableProperty BGColorProperty = BindableProperty.Create("BGColor", typeof(Color), typeof(CircularImageContainerView));

        /// <summary>
        /// Image and DefaultImage share one change callback, so ShowDefaultImage is recomputed
        /// whichever is set, in any order.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create("Image", typeof(ImageSource), typeof(CircularImageContainerView), propertyChanged: OnDefaultImageChanged);
        /// <summary>
        /// The 30.0 default pairs with CornerRadius's 15.0 default, because default values do not
        /// fire the change callback.
        /// </summary>
        public static readonly BindableProperty ImageSizeProperty = BindableProperty.Create("ImageSize", typeof(double), typeof(CircularImageContainerView), 30.0, propertyChanged: OnImageSizeChanged);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create("CornerRadius", typeof(double), typeof(CircularImageContainerView), 15.0);
        public static readonly BindableProperty DefaultImageProperty = BindableProperty.Create("DefaultImage", typeof(ImageSource), typeof(CircularImageContainerView), propertyChanged: OnDefaultImageChanged);
        /// <summary>
        /// Has no callback of its own; a value assigned directly stands only until Image or
        /// DefaultImage next changes.
        /// </summary>
        public static readonly BindableProperty ShowDefaultImageProperty = BindableProperty.Create("ShowDefaultImage", typeof(bool), typeof(CircularImageContainerView));


        public CircularImageContainerView()
        {
            InitializeComponent();
        }

        public Color BGColor
        {
            get => (Color)GetValue(BGColorProperty);
            set => SetValue(BGColorProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public double ImageSize
        {
            get => (double)GetValue(ImageSizeProperty);
            set => SetValue(ImageSizeProperty, value);
        }

        private static void OnImageSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var c = ((CircularImageContainerView)bindable);
            // Negative sizes leave CornerRadius as it was.
            if (c.ImageSize >= 0d)
            {
                // For example, an ImageSize of 40 gives a CornerRadius of 20, which makes a
                // circle. A CornerRadius set directly later holds until ImageSize changes again.
                c.CornerRadius = c.ImageSize / 2d;
            }
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        private static void OnDefaultImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var c = ((CircularImageContainerView)bindable);
            // True only when no Image is set and a DefaultImage exists. Once Image is assigned,
            // the flag turns false.
            c.ShowDefaultImage = c.Image is null && c.DefaultImage != null;
        }

        public ImageSource DefaultImage
        {
            get => (ImageSource)GetValue(DefaultImageProperty);
            set => SetValue(DefaultImageProperty, value);
        }
        public bool ShowDefaultImage
        {
            get => (bool)GetValue(ShowDefaultImageProperty);
            set => SetValue(ShowDefaultImageProperty, value);
        }
    }
}
