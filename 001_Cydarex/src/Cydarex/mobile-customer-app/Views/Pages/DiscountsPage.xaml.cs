using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountsPage : ContentPage
    {
        public DiscountsPage()
        {
            InitializeComponent();
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private View LoadDiscountItemTemplate()
        {
            var itemView = new ContentView
            {
                BackgroundColor = Color.White
            };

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
            seeMoreLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowReadMore");
            seeMoreLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.5);

            var seeMoreTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            seeMoreTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SeeMoreCommand", source: _thisPage));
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
    }
}
