/*
 * Builds the page for missing daily sales, which loads its view model's data each time the page
 * appears and can assemble calendar month views in code. The view model comes from the binding
 * context once the XAML is initialised. Each month view binds its title and its weeks to the month
 * item, but binds its weekday headers to the page's own view model. Styles are looked up in the
 * page's resources first, then in the application's resources.
 */
using System;
using Cydarex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyMissingSalesPage : ContentPage
    {
        DailyMissingSalesPage_ViewModel vm;

        public DailyMissingSalesPage()
        {
            InitializeComponent();

            // Read after InitializeComponent so any context it assigns is already in place; the
            // cast throws InvalidCastException if the context is of another type.
            vm = (DailyMissingSalesPage_ViewModel)BindingContext;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so returning to the page reloads the
            // data.
            await vm.ExecuteLoadCommands();
        }

        /// <summary>
        /// View-model property names in column order, first to seventh; each names the text for one
        /// weekday header.
        /// </summary>
        static readonly string[] DayOfWeekHeaders =
        {
            "FirstDayOfWeekHeader",
            "SecondDayOfWeekHeader",
            "ThirdDayOfWeekHeader",
            "FourthDayOfWeekHeader",
            "FifthDayOfWeekHeader",
            "SixthDayOfWeekHeader",
            "SeventhDayOfWeekHeader"
        };

        // Month item: title with month and year, weekday header row and the weeks of the month
        View CreateMissingDataMonthView()
        {
            var monthLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(10, 0)
            };

            // The title reads as month name, a space, then year, all taken from the month item.
            var monthSpan = new Span();
            monthSpan.SetBinding(Span.TextProperty, "MonthName");
            var yearSpan = new Span();
            yearSpan.SetBinding(Span.TextProperty, "Year");

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 10),
                FontFamily = "NS-B",
                FontAttributes = FontAttributes.Bold,
                FormattedText = new FormattedString
                {
                    Spans = { monthSpan, new Span { Text = " " }, yearSpan }
                }
            };
            monthLayout.Children.Add(titleLabel);

            var headerGrid = new Grid();
            for (int column = 0; column < DayOfWeekHeaders.Length; column++)
            {
                // Star width gives each of the seven columns an equal share of the row.
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var headerLabel = new Label { Style = LookupStyle("dayNumberStyle") };
                // Using source: this resolves the path against the page, so headers come from the
                // page's view model rather than from the month item.
                headerLabel.SetBinding(Label.TextProperty, new Binding("BindingContext." + DayOfWeekHeaders[column], source: this));
                Grid.SetColumn(headerLabel, column);
                headerGrid.Children.Add(headerLabel);
            }
            monthLayout.Children.Add(headerGrid);

            var weeksLayout = new StackLayout();
            weeksLayout.SetBinding(BindableLayout.ItemsSourceProperty, "MissingDataCalendarWeeks");
            // Each week item gets its own view, built by CreateMissingDataWeekView.
            BindableLayout.SetItemTemplate(weeksLayout, new DataTemplate(CreateMissingDataWeekView));
            monthLayout.Children.Add(weeksLayout);

            return monthLayout;
        }

        Style LookupStyle(string key)
        {
            // Page-level styles override application styles with the same key; the cast throws if
            // the entry found is not a Style.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }

    }
}
