// Stand-in for the Xamarin.Forms rating bar (assembly Rating, namespace Rating; XAML fRating:RatingBar): five stars in a
// row, each a label ("★" filled up to SelectedStarValue, else "☆") with AutomationId "star 1" ... "star 5" and a tap that
// sets SelectedStarValue to its number — on the text screen `tap star 3` rates 3. The star images are only stored.
using Xamarin.Forms;

namespace Rating
{
    public class RatingBar : StackLayout
    {
        const int StarCount = 5;

        public static readonly BindableProperty SelectedStarValueProperty = BindableProperty.Create(nameof(SelectedStarValue), typeof(int), typeof(RatingBar), 0, BindingMode.TwoWay,
            coerceValue: (b, v) => System.Math.Max(0, System.Math.Min(StarCount, (int)v)),
            propertyChanged: (b, o, n) => ((RatingBar)b).ShowStars());
        public static readonly BindableProperty ImageWidthProperty = BindableProperty.Create(nameof(ImageWidth), typeof(double), typeof(RatingBar), 30.0);
        public static readonly BindableProperty ImageHeightProperty = BindableProperty.Create(nameof(ImageHeight), typeof(double), typeof(RatingBar), 30.0);
        public static readonly BindableProperty EmptyStarImageProperty = BindableProperty.Create(nameof(EmptyStarImage), typeof(string), typeof(RatingBar), null);
        public static readonly BindableProperty FillStarImageProperty = BindableProperty.Create(nameof(FillStarImage), typeof(string), typeof(RatingBar), null);

        public RatingBar()
        {
            Orientation = StackOrientation.Horizontal;
            for (int i = 1; i <= StarCount; i++)
            {
                int value = i;
                var star = new Label { AutomationId = "star " + value };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SelectedStarValue = value;
                star.GestureRecognizers.Add(tap);
                Children.Add(star);
            }
            ShowStars();
        }

        public int SelectedStarValue { get => (int)GetValue(SelectedStarValueProperty); set => SetValue(SelectedStarValueProperty, value); }
        public double ImageWidth { get => (double)GetValue(ImageWidthProperty); set => SetValue(ImageWidthProperty, value); }
        public double ImageHeight { get => (double)GetValue(ImageHeightProperty); set => SetValue(ImageHeightProperty, value); }
        public string EmptyStarImage { get => (string)GetValue(EmptyStarImageProperty); set => SetValue(EmptyStarImageProperty, value); }
        public string FillStarImage { get => (string)GetValue(FillStarImageProperty); set => SetValue(FillStarImageProperty, value); }

        void ShowStars()
        {
            for (int i = 0; i < Children.Count; i++)
                ((Label)Children[i]).Text = i < SelectedStarValue ? "★" : "☆";
        }
    }
}
