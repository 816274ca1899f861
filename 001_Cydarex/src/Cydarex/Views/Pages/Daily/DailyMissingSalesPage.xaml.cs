/*
 * Builds the page entirely in code: a carousel of months, each drawn as a calendar of weeks, with
 * its data and state bound by name to properties of the page's view model. InitializeComponent
 * registers converters, styles and margins in the page's resources before it creates the controls
 * that use them. The subtitle, month indicator and page counter bind their visibility to the
 * carousel's IsVisible, which is the inverse of the view model's IsBusy. OnAppearing raises IsBusy
 * while the update check runs.
 */
using Cydarex.Behaviors;
using Cydarex.ViewModels;
using Cydarex.Views.Controls;
using Cydarex.Views.Converters;
using PanCardView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyMissingSalesPage : ContentPage
    {
        private DailyMissingSalesPage _thisPage;
        private PanCardView.CarouselView _carousel;

        public DailyMissingSalesPage()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext != null)
            {
                // The cast uses "as", so a binding context of any other type skips the busy flag
                // and the update check.
                PageViewModelBase isBusy = BindingContext as PageViewModelBase;
                if (isBusy != null)
                {
                    // Through the inverse binding, this hides the carousel, and with it the
                    // subtitle, indicator and counter, until the check completes.
                    isBusy.IsBusy = true;
                    await App.CheckUpdatePrompt();
                    isBusy.IsBusy = false;
                }
            }
        }

        private void InitializeComponent()
        {
            ResourceDictionary appResources = Application.Current.Resources;

            _thisPage = this;
            _carousel = new PanCardView.CarouselView();

            Style = (Style)appResources["MainContentPage"];
            ControlTemplate = (ControlTemplate)appResources["PageControlTemplate"];
            SetValue(TrackPageVisitBehavior.PageNameProperty, "Historical Sales Page");

            var inverseBoolConverter = new InverseBoolConverter();
            Resources.Add("NullToVisibilityConverter", new NullToVisibilityConverter());
            Resources.Add("BoolToMissingColorConverter", new BoolToMissingColorConverter());
            Resources.Add("InverseBoolConverter", inverseBoolConverter);

            var dayNumberStyle = new Style(typeof(Label));
            dayNumberStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            dayNumberStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("dayNumberStyle", dayNumberStyle);

            double sectionTopMargin = (double)appResources["MissingSalesPageSectionTopMargin"];
            double sectionBottomMargin = (double)appResources["MissingSalesPageSectionBottomMargin"];
            bool isAndroid = Device.RuntimePlatform == Device.Android;

            var subtitleSectionMargin = new Thickness(0, sectionTopMargin, 0, sectionBottomMargin);
            Resources.Add("SubtitleSectionMargin", subtitleSectionMargin);
            Resources.Add("IndicatorViewMargin", new Thickness(0, isAndroid ? sectionTopMargin : 0, 0, isAndroid ? sectionBottomMargin : 0));
            Resources.Add("TitleSectionMargin", new Thickness(0, 20, 0, sectionBottomMargin));

            double frameSquareHeight = 40d;
            double frameSquareWidth = 40d;
            Resources.Add("frameSquareHeight", frameSquareHeight);
            Resources.Add("frameSquareWidth", frameSquareWidth);

            var dayFrame = new Style(typeof(Frame));
            dayFrame.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 0f });
            dayFrame.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            dayFrame.Setters.Add(new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0) });
            dayFrame.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = frameSquareWidth });
            dayFrame.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = frameSquareHeight });
            dayFrame.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            dayFrame.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("dayFrame", dayFrame);

            var carouselItemTemplate = new DataTemplate(CreateMissingDataMonthView);
            Resources.Add("carouselItemTemplate", carouselItemTemplate);

            var retailerNameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                Style = (Style)appResources["RetailerNameHeader"],
                FontSize = (double)appResources["MediumFontSize"],
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(retailerNameLabel, 0);
            retailerNameLabel.SetBinding(Label.TextProperty, new Binding("RetailerName"));

            var instructionLabel = new Label
            {
                Text = "Please fill in missing data for the dates shown below in red.",
                Style = (Style)appResources["LabelBold"],
                FontSize = isAndroid ? (double)appResources["SmallFontSize"] : (double)appResources["RegularFontSize"]
            };
            var subtitleContent = new StackLayout { Padding = new Thickness(15, 0) };
            subtitleContent.Children.Add(instructionLabel);

            var subTitleView = new SubTitleView { Margin = subtitleSectionMargin };
            Grid.SetRow(subTitleView, 1);
            subTitleView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: _carousel));
            subTitleView.SetValue(SubTitleView.ContentLayoutPaddingProperty, new Thickness(0));
            subTitleView.SetValue(SubTitleView.ContentLayoutProperty, subtitleContent);

            var monthsIndicator = new ScrollingMonthsIndicator { Margin = new Thickness(10) };
            monthsIndicator.SetBinding(ScrollingMonthsIndicator.SelectedIndexProperty, new Binding("IndicatorSelectedIndex", BindingMode.TwoWay));
            monthsIndicator.SetBinding(ScrollingMonthsIndicator.ItemSourceProperty, new Binding("CarouselIndicatorList"));

            var indicatorFrame = new Frame
            {
                CornerRadius = 8f,
                BorderColor = (Color)appResources["DarkGray"],
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 20),
                Content = monthsIndicator
            };
            Grid.SetRow(indicatorFrame, 2);
            indicatorFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: _carousel));

            Grid.SetRow(_carousel, 3);
            _carousel.Style = (Style)appResources["carouselViewStyle"];
            _carousel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: inverseBoolConverter));
            _carousel.ItemTemplate = carouselItemTemplate;
            _carousel.SetBinding(CardsView.SelectedItemProperty, new Binding("SelectedMonthData", BindingMode.TwoWay));
            _carousel.SetBinding(CardsView.SelectedIndexProperty, new Binding("IndicatorSelectedIndex", BindingMode.TwoWay));
            _carousel.SetBinding(CardsView.ItemsSourceProperty, new Binding("MissingDataMonthList"));

            var currentPageSpan = new Span();
            currentPageSpan.SetBinding(Span.TextProperty, new Binding("CurrentCarouselPageIndex"));
            var totalPageSpan = new Span();
            totalPageSpan.SetBinding(Span.TextProperty, new Binding("TotalCarouselPageCount"));
            var pageCounterText = new FormattedString();
            pageCounterText.Spans.Add(currentPageSpan);
            pageCounterText.Spans.Add(new Span { Text = " of " });
            pageCounterText.Spans.Add(totalPageSpan);

            var pageCounterLabel = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)appResources["LabelBold"],
                FormattedText = pageCounterText
            };
            Grid.SetRow(pageCounterLabel, 4);
            pageCounterLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: _carousel));

            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            grid.Children.Add(retailerNameLabel);
            grid.Children.Add(subTitleView);
            grid.Children.Add(indicatorFrame);
            grid.Children.Add(_carousel);
            grid.Children.Add(pageCounterLabel);

            var scrollView = new ScrollView { Content = grid };

            var refreshView = new RefreshView { Content = scrollView };
            AbsoluteLayout.SetLayoutBounds(refreshView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(refreshView, AbsoluteLayoutFlags.All);
            refreshView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsPullToRefreshEnabled"));
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshPageCommand"));

            Content = refreshView;
        }

        /// <summary>
        /// Each key becomes a "BindingContext.&lt;key&gt;" path, so column 0 shows the page view
        /// model's FirstDayOfWeekHeader and column 6 shows its SeventhDayOfWeekHeader.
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
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var headerLabel = new Label { Style = LookupStyle("dayNumberStyle") };
                // The source is the page itself, so the headers come from the page's view model
                // and not from the month item each template instance is bound to.
                headerLabel.SetBinding(Label.TextProperty, new Binding("BindingContext." + DayOfWeekHeaders[column], source: this));
                Grid.SetColumn(headerLabel, column);
                headerGrid.Children.Add(headerLabel);
            }
            monthLayout.Children.Add(headerGrid);

            var weeksLayout = new StackLayout();
            // Each item in MissingDataCalendarWeeks gets its own row, built by CreateWeekRow.
            weeksLayout.SetBinding(BindableLayout.ItemsSourceProperty, "MissingDataCalendarWeeks");
            BindableLayout.SetItemTemplate(weeksLayout, new DataTemplate(CreateWeekRow));
            monthLayout.Children.Add(weeksLayout);

            return monthLayout;
        }

        /// <summary>
        /// Looks in the page's resources first and falls back to the application's. A key that is
        /// in neither fails at the application lookup.
        /// </summary>
        Style LookupStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            return (Style)Application.Current.Resources[key];
        }
    }
}
