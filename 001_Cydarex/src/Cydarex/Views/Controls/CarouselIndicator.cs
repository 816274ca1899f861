/*
 * Draws a centred row of circle icons, one Label per item up to ItemsCount, and fills the circle
 * at SelectedIndex while the others stay hollow. A change to either property rebuilds the whole
 * row from both current values, so the two can be set in any order. Styles and colour come from
 * application resources looked up by key.
 */
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    public class CarouselIndicator : StackLayout
    {
        public CarouselIndicator()
        {
            this.Orientation = StackOrientation.Horizontal;
            this.HorizontalOptions = LayoutOptions.Center;
        }

        public static readonly BindableProperty ItemsCountProperty =
            BindableProperty.Create(nameof(ItemsCount),
            typeof(int),
            typeof(CarouselIndicator),
            default(int),
            BindingMode.TwoWay,
            propertyChanged: OnItemsCountChanged);

        public int ItemsCount
        {
            get => (int)GetValue(ItemsCountProperty);
            set => SetValue(ItemsCountProperty, value);
        }


        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex),
                typeof(int),
                typeof(CarouselIndicator),
                default(int),
                BindingMode.TwoWay,
                propertyChanged: OnIndexChanged);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }


        private static void OnIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateIndicators(bindable);
        }

        /// <summary>
        /// Removes all labels and creates new ones instead of restyling the existing ones. With
        /// ItemsCount 3 and SelectedIndex 1 the row is hollow, filled, hollow. A count of zero or
        /// less leaves the row empty. An index outside 0..ItemsCount-1 leaves every circle hollow.
        /// </summary>
        private static void UpdateIndicators(BindableObject bindable)
        {
            var carouselIndicator = ((CarouselIndicator)bindable);

            var itemsCount = carouselIndicator.ItemsCount;
            var selectedIndex = carouselIndicator.SelectedIndex;

            carouselIndicator.Children.Clear();

            for (var i = 0; i < itemsCount; i++)
            {
                Label circle = new Label() { Style = GetLabelStyle(i == selectedIndex), TextColor = App.GetResource<Color>("Primary4") };
                carouselIndicator.Children.Add(circle);
            }
        }

        /// <summary>
        /// Picks the filled or the hollow circle style by resource key. The caller sets the colour
        /// separately, so both states use the same colour.
        /// </summary>
        private static Style GetLabelStyle(bool isSelected)
        {
            var styleId = isSelected ? "SolidCircleIconFont" : "RegularCircleIconFont";
            return App.GetResource<Style>(styleId);
        }

        private static void OnItemsCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            UpdateIndicators(bindable);
        }
    }
}
