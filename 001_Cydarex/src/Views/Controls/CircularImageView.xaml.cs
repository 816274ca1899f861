/*
 * Exposes bindable settings for an icon image drawn on a colored background, so markup can bind
 * color, sizes, image and placement. Most properties only store their value. The background size
 * is the exception: its change callback keeps the background radius at half of it. Setting the
 * radius directly afterwards holds only until the size changes again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircularImageView : ContentView
    {
        public static readonly BindableProperty IconBackgroundColorProperty = BindableProperty.Create(propertyName: "IconBackgroundColor", returnType: typeof(Color), declaringType: typeof(CircularImageView), defaultValue: null);
        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(propertyName: "IconSize", returnType: typeof(double), declaringType: typeof(CircularImageView), defaultValue: null);
        public static readonly BindableProperty IconBackgroundRadiusProperty = BindableProperty.Create(propertyName: "IconBackgroundRadius", returnType: typeof(double), declaringType: typeof(CircularImageView), defaultValue: null);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(propertyName: "ImageSource", returnType: typeof(ImageSource), declaringType: typeof(CircularImageView), defaultValue: null);
        /// <summary>
        /// Registers OnBackgroundSizeChanged, so each new positive value here also rewrites
        /// IconBackgroundRadius.
        /// </summary>
        public static readonly BindableProperty IconBackgroundSizeProperty = BindableProperty.Create(propertyName: "IconBackgroundSize", returnType: typeof(double), declaringType: typeof(CircularImageView), defaultValue: null, propertyChanged: OnBackgroundSizeChanged);
        /// <summary>
        /// Defaults to CenterAndExpand, so the icon is centered unless a caller sets another
        /// placement.
        /// </summary>
        public static readonly BindableProperty IconPositionProperty = BindableProperty.Create(propertyName: "IconPosition", returnType: typeof(LayoutOptions), declaringType: typeof(CircularImageView), defaultValue: LayoutOptions.CenterAndExpand);

        public CircularImageView()
        {
            // Builds the view's child elements from its compiled XAML layout.
            InitializeComponent();
        }

        public Color IconBackgroundColor
        {
            get => (Color)GetValue(IconBackgroundColorProperty);
            set => SetValue(IconBackgroundColorProperty, value);
        }


        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public double IconBackgroundRadius
        {
            get => (double)GetValue(IconBackgroundRadiusProperty);
            set => SetValue(IconBackgroundRadiusProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public double IconBackgroundSize
        {
            get => (double)GetValue(IconBackgroundSizeProperty);
            set => SetValue(IconBackgroundSizeProperty, value);
        }

        /// <summary>
        /// Runs after IconBackgroundSize changes. Zero or negative sizes return early, leaving the
        /// previous radius in place. For example, a size of 40 sets the radius to 20, while a later
        /// size of -5 leaves it at 20.
        /// </summary>
        private static void OnBackgroundSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is double && (double)newValue <= 0)
                return;

            CircularImageView V = bindable as CircularImageView;
            // Reads the already stored IconBackgroundSize, which equals newValue at this point,
            // and halves it.
            V.IconBackgroundRadius = V.IconBackgroundSize / 2;
        }

        public LayoutOptions IconPosition
        {
            get => (LayoutOptions)GetValue(IconPositionProperty);
            set => SetValue(IconPositionProperty, value);
        }
    }
}
