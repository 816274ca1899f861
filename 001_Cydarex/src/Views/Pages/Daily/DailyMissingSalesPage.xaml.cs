/*
 * Builds, in code, the item template for one week row: a grid with seven equal-width columns, each
 * holding a tappable frame bound to one day's info on the row item. Each frame shows the day
 * number, colours its border by whether that day is missing, hides when the day info is null, and
 * passes that day info to the page's navigation command when tapped.
 */
namespace Cydarex.Views.Pages
{
    using Cydarex.Views.Controls;
    using Xamarin.Forms;

    public partial class DailyMissingSalesPage : ContentPage
    {
        /// <summary>
        /// Array order sets column order: the first path goes in column 0. The array length sets
        /// how many columns and frames each row gets.
        /// </summary>
        private static readonly string[] DayInfoPaths =
        {
            "FirstDayInfo",
            "SecondDayInfo",
            "ThirdDayInfo",
            "FourthDayInfo",
            "FifthDayInfo",
            "SixthDayInfo",
            "SeventhDayInfo"
        };

        private DataTemplate CreateWeekRowTemplate()
        {
            // The template calls CreateWeekRow for each realized row, so rows never share a grid.
            return new DataTemplate(CreateWeekRow);
        }

        private Grid CreateWeekRow()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0.0, 5.0),
                ColumnSpacing = 5.0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            for (int column = 0; column < DayInfoPaths.Length; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(CreateDayFrame(DayInfoPaths[column], column));
            }

            return grid;
        }

        private TappableFrame CreateDayFrame(string dayInfoPath, int column)
        {
            var frame = new TappableFrame();
            Grid.SetColumn(frame, column);
            frame.SetBinding(Frame.BorderColorProperty, new Binding(dayInfoPath + ".IsMissing",
                converter: (IValueConverter)FindStaticResource("BoolToMissingColorConverter")));
            frame.SetBinding(VisualElement.IsVisibleProperty, new Binding(dayInfoPath,
                converter: (IValueConverter)FindStaticResource("NullToVisibilityConverter")));
            frame.Style = (Style)FindStaticResource("dayFrame");
            // The row's binding context is the row item, so the command is read from this page's
            // BindingContext instead.
            frame.SetBinding(TappableFrame.CommandProperty, new Binding("BindingContext.NavigateToEntryPageCommand", source: this));
            // The whole day info object, not just its number, becomes the command argument.
            frame.SetBinding(TappableFrame.CommandParameterProperty, new Binding(dayInfoPath));

            var dayNumber = new Label();
            dayNumber.SetBinding(Label.TextProperty, new Binding(dayInfoPath + ".DayNumber"));
            dayNumber.Style = (Style)FindStaticResource("dayNumberStyle");

            frame.Content = dayNumber;
            return frame;
        }

        private object FindStaticResource(string key)
        {
            // A key found in the page's resources takes precedence; otherwise the application-wide
            // resources are used.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
