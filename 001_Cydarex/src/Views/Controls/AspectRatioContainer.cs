/*
 * A content view whose requested height is its available width multiplied by AspectRatio, which
 * defaults to 1.0 for a square.
 */
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    public class AspectRatioContainer : ContentView
    {
        public static readonly BindableProperty AspectRatioProperty =
            BindableProperty.Create(nameof(AspectRatio), typeof(double), typeof(AspectRatioContainer), 1.0);

        public double AspectRatio
        {
            get => (double)GetValue(AspectRatioProperty);
            set => SetValue(AspectRatioProperty, value);
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // The height constraint is ignored; for example, a width of 300 with a ratio of 0.5
            // requests 300 by 150.
            return new SizeRequest(new Size(widthConstraint, widthConstraint * AspectRatio));
        }
    }
}
