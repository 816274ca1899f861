/*
 * Shows a glyph on a rounded background, configured through bindable properties for font, glyph,
 * colors and sizes. Setting IconBackgroundSize sets BoxContainer's corner radius to half that
 * size. Setting a positive IconFontSize while the background size is not positive derives a
 * background size from it, which in turn updates the radius.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircularIconView : ContentView
    {
        /// <summary>
        /// Falls back to the "FA-S" font family when no value is set.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(CircularIconView), "FA-S");
        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create("Glyph", typeof(string), typeof(CircularIconView));
        public string Glyph
        {
            get => (string)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create("IconColor", typeof(Color), typeof(CircularIconView));
        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }
        public static readonly BindableProperty IconBackgroundColorProperty = BindableProperty.Create("IconBackgroundColor", typeof(Color), typeof(CircularIconView));
        public Color IconBackgroundColor
        {
            get => (Color)GetValue(IconBackgroundColorProperty);
            set => SetValue(IconBackgroundColorProperty, value);
        }
        public static readonly BindableProperty IconBackgroundSizeProperty = BindableProperty.Create("IconBackgroundSize", typeof(double), typeof(CircularIconView), propertyChanged: OnIconBackgroundSizeChanged);
        private static void OnIconBackgroundSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Zero or negative sizes, including the default 0, leave the corner radius unchanged.
            if (newValue is double val && val <= 0) return;
            var v = bindable as CircularIconView;
            // Halving the size gives the radius, e.g. a size of 60 gives a radius of 30.
            v.BoxContainer.CornerRadius = v.IconBackgroundSize / 2;
        }
        public double IconBackgroundSize
        {
            get => (double)GetValue(IconBackgroundSizeProperty);
            set => SetValue(IconBackgroundSizeProperty, value);
        }

        public static readonly BindableProperty IconFontSizeProperty = BindableProperty.Create("IconFontSize", typeof(double), typeof(CircularIconView), propertyChanged: OnIconFontSizeChanged);
        private static void OnIconFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Non-double and non-positive font sizes are ignored.
            if (!(newValue is double val) || val <= 0) return;
            var v = bindable as CircularIconView;
            // A derived size is only applied while no positive background size exists. A
            // background size set explicitly afterwards replaces it.
            if (v.IconBackgroundSize <= 0)
            {
                // A font size of 24 gives a background size of 60, which fires
                // OnIconBackgroundSizeChanged and sets a radius of 30.
                v.IconBackgroundSize = val + 36;
            }
        }
        public double IconFontSize
        {
            get => (double)GetValue(IconFontSizeProperty);
            set => SetValue(IconFontSizeProperty, value);
        }
        public CircularIconView()
        {
            // Builds the XAML-defined elements, including the BoxContainer that the size handler
            // writes to.
            InitializeComponent();
        }
    }
}
