/*
 * Builds in code the visual tree for one chat list row: a white, touch-enabled ContentView
 * wrapping a grid with a round avatar, title, two-line message preview, a footer with date and
 * status icon, and a thin separator. Tap and long press run commands from the binding context of
 * the element named "_thisPage", passing the row's own item as the parameter. Styles and colors
 * are looked up through parentValues first and then in the application's resources. parentValues
 * must be set before LoadDataTemplate runs, because both lookups iterate it.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Cydarex.Views.Pages
{
public partial class ChatPage
{
#pragma warning disable 0169
private sealed partial class ChatItemTemplate
{
/// <summary>
/// Ancestors searched in order by FindReference and FindResource; the first match wins, so nearer
/// scopes should come first.
/// </summary>
internal object[] parentValues;
internal ChatPage root;

internal object LoadDataTemplate()
{
var templatedView = new ContentView();
// Giving the row its own NameScope keeps names inside each row from clashing with the page or with
// other rows.
NameScope.SetNameScope(templatedView, new NameScope());
templatedView.BackgroundColor = Color.White;
templatedView.SetValue(TouchEffect.PressedOpacityProperty, 0.5);

var thisPage = FindReference("_thisPage");
// The path goes through the page's BindingContext, so the command comes from the page's view model
// rather than from the row item, whose own context is only used as the parameter.
templatedView.SetBinding(TouchEffect.CommandProperty, new Binding("BindingContext.OpenChatCommand", source: thisPage));
templatedView.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
templatedView.SetBinding(TouchEffect.LongPressCommandProperty, new Binding("BindingContext.ShowChatOptionCommand", source: thisPage));
templatedView.SetBinding(TouchEffect.LongPressCommandParameterProperty, new Binding("."));
templatedView.SetValue(TouchEffect.LongPressDurationProperty, 1500);

var grid = new Grid();
// Rows hold title, message, footer and separator; the avatar spans the first three, and the
// separator spans both columns.
grid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto,Auto,Auto"));
grid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*"));
grid.ColumnSpacing = 0;
grid.RowSpacing = 0;
grid.Padding = new Thickness(0, 5);
grid.BackgroundColor = Color.White;

var avatarFrame = new Frame();
Grid.SetRowSpan(avatarFrame, 3);
Grid.SetColumn(avatarFrame, 0);
avatarFrame.CornerRadius = 30f;
avatarFrame.VerticalOptions = LayoutOptions.CenterAndExpand;
avatarFrame.HorizontalOptions = LayoutOptions.Center;
avatarFrame.BackgroundColor = (Color)FindResource("Primary8");

var avatarLabel = new Label();
avatarLabel.Style = (Style)FindResource("UserIconFont");
avatarLabel.VerticalOptions = LayoutOptions.Center;
avatarLabel.HorizontalOptions = LayoutOptions.Center;
avatarLabel.VerticalTextAlignment = TextAlignment.Center;
avatarLabel.HorizontalTextAlignment = TextAlignment.Center;
avatarFrame.Content = avatarLabel;
grid.Children.Add(avatarFrame);

var titleLabel = new Label();
Grid.SetRow(titleLabel, 0);
Grid.SetColumn(titleLabel, 1);
titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
titleLabel.Margin = new Thickness(5, 5, 0, 5);
titleLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
titleLabel.Style = (Style)FindResource("titleLabel");
grid.Children.Add(titleLabel);

var messageLabel = new Label();
Grid.SetRow(messageLabel, 1);
Grid.SetColumn(messageLabel, 1);
messageLabel.SetBinding(Label.TextProperty, new Binding("Message"));
messageLabel.MaxLines = 2;
messageLabel.LineBreakMode = LineBreakMode.TailTruncation;
messageLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
messageLabel.Margin = new Thickness(5, 0, 0, 5);
messageLabel.Style = (Style)FindResource("regularLabel");
grid.Children.Add(messageLabel);

var footerGrid = new Grid();
Grid.SetRow(footerGrid, 2);
Grid.SetColumn(footerGrid, 1);
footerGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*"));
footerGrid.Margin = new Thickness(5, 0);

var dateLabel = new Label();
Grid.SetColumn(dateLabel, 0);
dateLabel.SetBinding(Label.TextProperty, new Binding("DateTimeText"));
dateLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
dateLabel.Style = (Style)FindResource("smallLabel");
footerGrid.Children.Add(dateLabel);

var statusLabel = new Label();
Grid.SetColumn(statusLabel, 1);
statusLabel.HorizontalOptions = LayoutOptions.End;
statusLabel.Style = (Style)FindResource("SentIconFont");
// SentIconFont is the base style, used when Status matches no trigger; otherwise the matching
// trigger swaps the style, e.g. Status "Seen" selects SeenIconFont.
statusLabel.Triggers.Add(CreateStatusTrigger("None", "NoneIconFont"));
statusLabel.Triggers.Add(CreateStatusTrigger("Not Sent", "NotSentIconFont"));
statusLabel.Triggers.Add(CreateStatusTrigger("Sent", "SentIconFont"));
statusLabel.Triggers.Add(CreateStatusTrigger("Delivered", "DeliveredIconFont"));
statusLabel.Triggers.Add(CreateStatusTrigger("Seen", "SeenIconFont"));
footerGrid.Children.Add(statusLabel);
grid.Children.Add(footerGrid);

var boxView = new BoxView();
Grid.SetRow(boxView, 3);
Grid.SetColumnSpan(boxView, 2);
boxView.HeightRequest = 1;
boxView.Margin = new Thickness(0, 5);
boxView.BackgroundColor = (Color)FindResource("LightGray2");
grid.Children.Add(boxView);

templatedView.Content = grid;
return templatedView;
}

private DataTrigger CreateStatusTrigger(string status, string styleKey)
{
var trigger = new DataTrigger(typeof(Label)) { Binding = new Binding("Status"), Value = status };
// The style is resolved once, when the trigger is built, not each time the trigger fires.
trigger.Setters.Add(new Setter { Property = VisualElement.StyleProperty, Value = FindResource(styleKey) });
return trigger;
}

private object FindReference(string name)
{
// Returns the first non-null match from any ancestor's NameScope, or null when no ancestor defines
// the name.
foreach (var parent in parentValues)
{
if (parent is BindableObject bindable)
{
var found = NameScope.GetNameScope(bindable)?.FindByName(name);
if (found != null)
return found;
}
}
return null;
}

private object FindResource(string key)
{
foreach (var parent in parentValues)
{
// Checking IsResourcesCreated first skips parents with no resources, without creating an empty
// dictionary for them.
if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var value))
return value;
}
// The ResourceDictionary indexer throws KeyNotFoundException when the key is absent here too, so
// every key requested must exist somewhere.
return Application.Current.Resources[key];
}
}
#pragma warning restore 0169
}
}
