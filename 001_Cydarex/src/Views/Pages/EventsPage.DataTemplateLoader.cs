/*
 * Builds the row view for an events list in code: a white ContentView holding a three-column grid
 * with a circular icon, a stack of title, description and date labels, and an arrow label. Styles,
 * colours and converters are looked up by key, first in the resources of the objects in
 * parentValues and then in the application resources. A missing key throws. Tapping a row runs
 * OpenPastCommand from the binding context of the object named _thisPage, which is found the same
 * way, and passes the row's own item to it.
 */
using Cydarex.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    public partial class EventsPage
    {
        private sealed partial class ds
        {
            internal object LoadDataTemplate()
            {
                var itemView = new ContentView { BackgroundColor = Color.White };
                // Gives each created row a new name scope of its own, separate from the page's
                // scope.
                NameScope.SetNameScope(itemView, new NameScope());

                // The icon and arrow columns size to their content and the middle text column
                // takes the remaining width; every child spans all three auto rows.
                var itemGrid = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    Margin = new Thickness(0, 5),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };

                var tapGesture = new TapGestureRecognizer();
                // The source is the named page object, so the path reads the page's BindingContext
                // rather than the row item; FindByName throws when no parent resolves the name.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OpenPastCommand", source: FindByName("_thisPage")));
                // The path "." passes the whole item bound to this row as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                itemGrid.GestureRecognizers.Add(tapGesture);

                var icon = new CircularIconView
                {
                    Margin = new Thickness(0, 0, 5, 0),
                    Style = (Style)FindResource("EventItemCircularIconStyle"),
                };
                Grid.SetColumn(icon, 0);
                Grid.SetRowSpan(icon, 3);
                // All three icon properties come from the same EventType value, each through its
                // own converter.
                icon.SetBinding(CircularIconView.IconBackgroundColorProperty,
                    new Binding("EventType", converter: (IValueConverter)FindResource("EventTypeToIconBGColorConverter")));
                icon.SetBinding(CircularIconView.IconColorProperty,
                    new Binding("EventType", converter: (IValueConverter)FindResource("EventTypeToIconColorConverter")));
                icon.SetBinding(CircularIconView.GlyphProperty,
                    new Binding("EventType", converter: (IValueConverter)FindResource("EventTypeToIconConverter")));
                itemGrid.Children.Add(icon);

                var textStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                Grid.SetColumn(textStack, 1);
                Grid.SetRowSpan(textStack, 3);

                var titleLabel = new Label
                {
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = new Thickness(0, 5),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.Style = (Style)FindResource("titleLabel");
                textStack.Children.Add(titleLabel);

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
                descriptionLabel.TextColor = (Color)FindResource("DarkGray2");
                descriptionLabel.MaxLines = 1;
                descriptionLabel.LineBreakMode = LineBreakMode.TailTruncation;
                // Uses the platform's named Small size for labels instead of a fixed number.
                descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                descriptionLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                textStack.Children.Add(descriptionLabel);

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, new Binding("DateText"));
                dateLabel.TextColor = (Color)FindResource("Primary4");
                // The date may wrap to two lines and has no truncation mode set.
                dateLabel.MaxLines = 2;
                dateLabel.Margin = new Thickness(0, 5);
                dateLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                dateLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
                textStack.Children.Add(dateLabel);

                itemGrid.Children.Add(textStack);

                // The glyph and font come only from the RightArrowIconFont style; nothing is
                // bound, so the arrow looks the same in every row.
                var arrowLabel = new Label();
                Grid.SetColumn(arrowLabel, 2);
                Grid.SetRowSpan(arrowLabel, 3);
                arrowLabel.Style = (Style)FindResource("RightArrowIconFont");
                arrowLabel.VerticalTextAlignment = TextAlignment.Center;
                arrowLabel.HorizontalTextAlignment = TextAlignment.Start;
                arrowLabel.HorizontalOptions = LayoutOptions.Start;
                arrowLabel.Padding = new Thickness(2);
                itemGrid.Children.Add(arrowLabel);

                itemView.Content = itemGrid;
                return itemView;
            }

            /// <summary>
            /// Returns the first match found while walking parentValues in order, so if a key
            /// exists both on an earlier parent and in the application, the earlier parent's value
            /// wins. Checking IsResourcesCreated skips parents that have no dictionary without
            /// touching Resources. A key found nowhere throws a XamlParseException.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is IResourcesProvider provider && provider.IsResourcesCreated
                        && provider.Resources.TryGetValue(key, out var value))
                        return value;
                }
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new XamlParseException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Each Element in parentValues resolves the name in its own name scope, and the first
            /// non-null result is returned. Entries that are not Elements are skipped, and the
            /// method throws if nothing matches.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Element element && element.FindByName<object>(name) is object found)
                        return found;
                }
                throw new XamlParseException($"Can not find the object referenced by `{name}`");
            }
        }
    }
}
