/*
 * Builds the discounts screen entirely in code: a top row of three category buttons and, below it,
 * a pull-to-refresh list of discount items with a "Load More" footer and a "No Discounts" empty
 * view. Most values bind by path to the page's BindingContext. Inside the footer and the item
 * template, bindings go through the stored page reference to reach the page's context instead of
 * the item's. Colours, styles and sizes are looked up by key through FindResource, first in the
 * page's own dictionary and then in the application's.
 */
using Cydarex.Behaviors;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountsPage : ContentPage
    {
        /// <summary>
        /// Set before any binding or template is built, because the footer and every item template
        /// use it as the binding source to reach page-level commands.
        /// </summary>
        private DiscountsPage _thisPage;

        public DiscountsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order of steps matters. The page dictionary is created before "titleLabel" is added,
        /// and "titleLabel" must exist before any label asks for it. The BasedOn lookup runs while
        /// that dictionary is still empty, so "LabelBold" comes from the application resources.
        /// </summary>
        private void InitializeComponent()
        {
            _thisPage = this;

            var titleLabelStyle = new Style(typeof(Label));
            Resources = new ResourceDictionary();
            titleLabelStyle.BasedOn = (Style)FindResource("LabelBold");
            Resources.Add("titleLabel", titleLabelStyle);

            Style = (Style)FindResource("MainContentPage");
            ControlTemplate = (ControlTemplate)FindResource("PageControlTemplate");
            SetValue(TrackPageVisitBehavior.PageNameProperty, "Discounts Page");

            var mainGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(75) },
                    new RowDefinition { Height = GridLength.Star }
                },
                Padding = (Thickness)FindResource("PagePadding")
            };

            var categoryGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            categoryGrid.Children.Add(CreateCategoryFrame(0, "Fashion", "SelectFashionCommand", "IsFashionSelected", "Primary4"));
            categoryGrid.Children.Add(CreateCategoryFrame(1, "Food and Beverage", "SelectFoodAndBeverageCommand", "IsFoodAndBeverageSelected", "Primary4"));
            categoryGrid.Children.Add(CreateCategoryFrame(2, "Others", "SelectOtherCommand", "IsOtherSelected", "Primary2"));

            var categoryLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRow(categoryLayout, 0);
            categoryLayout.Children.Add(categoryGrid);
            mainGrid.Children.Add(categoryLayout);

            var contentLayout = new AbsoluteLayout
            {
                Style = (Style)FindResource("MainLayout")
            };
            Grid.SetRow(contentLayout, 1);

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshPageCommand");
            refreshView.SetBinding(IsEnabledProperty, "IsPullToRefreshEnabled");

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            var listLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var discountsView = new CollectionView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never
            };
            discountsView.SetBinding(ItemsView.ItemsSourceProperty, "DiscountItemList");
            discountsView.SetBinding(IsVisibleProperty, new Binding("IsBusy", converter: (IValueConverter)FindResource("InverseBoolConverter")));

            var loadMoreLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            loadMoreLayout.SetBinding(IsEnabledProperty, new Binding("BindingContext.EnableMoreButton", source: _thisPage));
            loadMoreLayout.SetBinding(IsVisibleProperty, new Binding("BindingContext.ShowLoadMoreButton", source: _thisPage));
            TouchEffect.SetPressedOpacity(loadMoreLayout, 0.5);

            var loadMoreTap = new TapGestureRecognizer();
            loadMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.LoadMoreCommand", source: _thisPage));
            loadMoreLayout.GestureRecognizers.Add(loadMoreTap);

            loadMoreLayout.Children.Add(new Label
            {
                Text = "Load More Discounts",
                TextColor = (Color)FindResource("Primary4"),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            discountsView.Footer = loadMoreLayout;

            discountsView.ItemTemplate = new DataTemplate(LoadDiscountItemTemplate);

            var emptyView = new ContentView
            {
                BackgroundColor = (Color)FindResource("White")
            };
            emptyView.SetBinding(IsVisibleProperty, new Binding("HasDiscounts", converter: (IValueConverter)FindResource("InverseBoolConverter")));

            var emptyLayout = new StackLayout
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            emptyLayout.Children.Add(new Label
            {
                Text = "No Discounts",
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("titleLabel")
            });
            emptyView.Content = emptyLayout;
            discountsView.EmptyView = emptyView;

            listLayout.Children.Add(discountsView);
            scrollView.Content = listLayout;
            refreshView.Content = scrollView;
            contentLayout.Children.Add(refreshView);
            mainGrid.Children.Add(contentLayout);

            Content = mainGrid;
        }

        /// <summary>
        /// Builds one category button in the given grid column. Tapping it runs the command at
        /// commandPath. Its background follows the boolean at isSelectedPath. For example, column 2
        /// "Others" turns Primary2 when IsOtherSelected is true and Primary6 when it is false.
        /// </summary>
        private Frame CreateCategoryFrame(int column, string text, string commandPath, string isSelectedPath, string selectedColorKey)
        {
            var frame = new Frame
            {
                CornerRadius = 8,
                Padding = new Thickness(5, 10),
                Margin = new Thickness(5),
                WidthRequest = 100
            };
            // The frame only takes its column here; it is added to the caller's three-column grid
            // afterwards.
            Grid.SetColumn(frame, column);

            var tapGesture = new TapGestureRecognizer();
            // A plain path binding resolves against the page's BindingContext, which the frame
            // inherits once it is in the page tree.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            frame.GestureRecognizers.Add(tapGesture);

            var selectedTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding(isSelectedPath),
                Value = true
            };
            // The colour is resolved once, when the frame is built, so the setter holds a fixed
            // value rather than following later resource changes.
            selectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource(selectedColorKey) });
            frame.Triggers.Add(selectedTrigger);

            var unselectedTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding(isSelectedPath),
                Value = false
            };
            unselectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("Primary6") });
            // If the bound value is neither true nor false, neither trigger fires and the frame
            // keeps its default background.
            frame.Triggers.Add(unselectedTrigger);

            frame.Content = new Label
            {
                Text = text,
                MaxLines = 2,
                TextColor = (Color)FindResource("White"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = "NS-B",
                FontAttributes = FontAttributes.Bold,
                FontSize = (double)FindResource("SmallFontSize")
            };

            return frame;
        }

        /// <summary>
        /// Factory passed to the CollectionView's DataTemplate, called once for each item view
        /// created. Each item view gets the discount item as its BindingContext. Plain paths such
        /// as "StoreName" therefore bind to the item, while commands go through _thisPage.
        /// </summary>
        private View LoadDiscountItemTemplate()
        {
            var itemView = new ContentView
            {
                BackgroundColor = Color.White
            };

            // The text column takes the remaining width and the headline column is fixed at 100.
            // Both stacks span all three auto rows, so the rows do not divide the content.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(100) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Margin = new Thickness(0, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var detailsStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(detailsStack, 0);
            Grid.SetRowSpan(detailsStack, 3);

            var storeNameLabel = new Label
            {
                MaxLines = 4,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(0, 5),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("titleLabel")
            };
            storeNameLabel.SetBinding(Label.TextProperty, "StoreName");
            detailsStack.Children.Add(storeNameLabel);

            var detailsLabel = new Label
            {
                TextColor = (Color)FindResource("DarkGray2"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 6,
                Margin = new Thickness(0, 10),
                FontSize = (double)FindResource("SmallFontSize"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // Binds to "DisplayedDetails"; the label also truncates at six lines.
            detailsLabel.SetBinding(Label.TextProperty, "DisplayedDetails");
            detailsStack.Children.Add(detailsLabel);

            var seeMoreLabel = new Label
            {
                Text = "See more...",
                TextColor = (Color)FindResource("Primary4"),
                TextDecorations = TextDecorations.Underline,
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindResource("titleLabel"),
                FontSize = (double)FindResource("SmallFontSize")
            };
            // The link shows only when the item's ShowReadMore is true.
            seeMoreLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowReadMore");
            seeMoreLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.5);

            var seeMoreTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            seeMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SeeMoreCommand", source: _thisPage));
            // The "." path passes the tapped item itself to SeeMoreCommand, so the command can
            // tell which discount was tapped.
            seeMoreTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            seeMoreLabel.GestureRecognizers.Add(seeMoreTap);
            detailsStack.Children.Add(seeMoreLabel);

            var categoryFrame = new Frame
            {
                Margin = new Thickness(0, 5),
                Padding = new Thickness(5),
                CornerRadius = 8,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            // The category badge is white when IsEmpty matches "True" and Primary4 when it matches
            // "False". On white, its white label is effectively hidden.
            categoryFrame.Triggers.Add(new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsEmpty"),
                Value = "True",
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("White") } }
            });
            categoryFrame.Triggers.Add(new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsEmpty"),
                Value = "False",
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("Primary4") } }
            });

            var categoryLabel = new Label
            {
                TextColor = (Color)FindResource("White"),
                FontSize = (double)FindResource("SmallFontSize")
            };
            categoryLabel.SetBinding(Label.TextProperty, "Category");
            categoryFrame.Content = categoryLabel;
            detailsStack.Children.Add(categoryFrame);

            grid.Children.Add(detailsStack);

            var headlineStack = new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 0),
                Padding = new Thickness(5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(headlineStack, 1);
            Grid.SetRowSpan(headlineStack, 3);
            // The headline panel uses the same IsEmpty switch as the category badge, between white
            // and LightGray4.
            headlineStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsEmpty"),
                Value = "True",
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("White") } }
            });
            headlineStack.Triggers.Add(new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsEmpty"),
                Value = "False",
                Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("LightGray4") } }
            });

            var headlineLabel = new Label
            {
                MaxLines = 4,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("titleLabel"),
                FontSize = (double)FindResource("SmallFontSize"),
                TextColor = (Color)FindResource("DarkGray2")
            };
            headlineLabel.SetBinding(Label.TextProperty, "Headline");
            headlineStack.Children.Add(headlineLabel);

            grid.Children.Add(headlineStack);

            itemView.Content = grid;
            return itemView;
        }

        /// <summary>
        /// The page's own dictionary is checked first, so page-local keys such as "titleLabel" win
        /// over application keys of the same name. Any other key falls through to
        /// Application.Current.Resources. Its indexer throws if the key is absent there too.
        /// </summary>
        private object FindResource(string key)
        {
            // Resources is checked for null because the base page does not always have a local
            // dictionary. FindResource can be reached before the page assigns one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
