/*
 * Builds the visual for one event row in code: a white ContentView wrapping a grid that holds a
 * circular icon, a stack of title, description and date labels, and a trailing arrow. Every
 * binding reads from the row's binding context, which supplies EventDataModel's EventType, Title,
 * Description and DateText. Tapping anywhere on the grid runs a command on the enclosing
 * EventsPage's binding context and passes the row's own item. Styles, colours and converters come
 * from FindResource by key, which checks parentValues first and then the application resources.
 */
using Cydarex.Constants;
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.Views.Controls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    public partial class EventsPage : ContentPage
    {
        private sealed partial class dr
        {
            internal object LoadDataTemplate()
            {
                var contentView = new ContentView
                {
                    BackgroundColor = Color.White
                };

                var grid = new Grid
                {
                    Margin = new Thickness(0d, 5d),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The three Auto rows are never used to separate content, because every child
                // spans all of them; the vertical order of the text comes from the StackLayout
                // instead.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The columns are a fixed-width icon, a Star text column that takes whatever width
                // is left, and a fixed-width arrow.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var tapGestureRecognizer = new TapGestureRecognizer();
                // The template's own binding context is the item, so the command is found by
                // walking up to the ancestor EventsPage and reading its BindingContext. Binding
                // "." then hands the tapped item itself to the command.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OpenUpcomingCommand",
                        source: new RelativeSource { Mode = RelativeSourceMode.FindAncestor, AncestorType = typeof(EventsPage) }));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                // The recognizer is attached to the grid, so taps on the icon, the labels or the
                // arrow all go to the same command.
                grid.GestureRecognizers.Add(tapGestureRecognizer);

                var circularIconView = new CircularIconView
                {
                    Margin = new Thickness(0d, 0d, 5d, 0d),
                    Style = (Style)FindResource("EventItemCircularIconStyle")
                };
                Grid.SetColumn(circularIconView, 0);
                Grid.SetRowSpan(circularIconView, 3);
                // EventType feeds three properties, each through its own converter, so the
                // background colour, glyph colour and glyph all follow the same value.
                circularIconView.SetBinding(CircularIconView.IconBackgroundColorProperty,
                    new Binding(nameof(EventDataModel.EventType), converter: (IValueConverter)FindResource("EventTypeToIconBGColorConverter")));
                circularIconView.SetBinding(CircularIconView.IconColorProperty,
                    new Binding(nameof(EventDataModel.EventType), converter: (IValueConverter)FindResource("EventTypeToIconColorConverter")));
                circularIconView.SetBinding(CircularIconView.GlyphProperty,
                    new Binding(nameof(EventDataModel.EventType), converter: (IValueConverter)FindResource("EventTypeToIconConverter")));
                grid.Children.Add(circularIconView);

                var stackLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetColumn(stackLayout, 1);
                Grid.SetRowSpan(stackLayout, 3);

                // MaxLines 1 with TailTruncation keeps a long title on one line ending in an
                // ellipsis, so the row height does not grow with the text.
                var titleLabel = new Label
                {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0d, 5d),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindResource("titleLabel")
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(EventDataModel.Title)));
                stackLayout.Children.Add(titleLabel);

                var descriptionLabel = new Label
                {
                    TextColor = (Color)FindResource("DarkGray2"),
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                descriptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(EventDataModel.Description)));
                stackLayout.Children.Add(descriptionLabel);

                // Unlike the title and description, the date may wrap to two lines and has no
                // truncation mode set.
                var dateLabel = new Label
                {
                    TextColor = (Color)FindResource("Primary4"),
                    MaxLines = 2,
                    Margin = new Thickness(0d, 5d),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(EventDataModel.DateText), BindingMode.OneWay));
                stackLayout.Children.Add(dateLabel);

                grid.Children.Add(stackLayout);

                var arrowLabel = new Label
                {
                    Style = (Style)FindResource("RightArrowIconFont"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Padding = new Thickness(2d)
                };
                Grid.SetColumn(arrowLabel, 2);
                Grid.SetRowSpan(arrowLabel, 3);
                grid.Children.Add(arrowLabel);

                contentView.Content = grid;
                return contentView;
            }

            /// <summary>
            /// Walks parentValues in order and returns the first match found in a VisualElement's
            /// own Resources. Entries that are not VisualElements, have null Resources or lack the
            /// key are skipped. For example, if two parents both define "titleLabel", the earlier
            /// one in the sequence wins.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                // This fallback is reached when parentValues is null or no parent holds the key. A
                // key missing here as well makes the indexer throw rather than return null.
                return Application.Current.Resources[key];
            }
        }
    }
}
