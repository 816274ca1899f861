/*
 * Builds in code the visual for one event row: a white container holding a grid with an icon
 * column, a stretching text column and an arrow column. The labels and icon bind to the row's own
 * binding context, which the bindings expect to be an EventDataModel. Tapping the row calls the
 * page view model's OpenInterestedCommand with that item. FindResource supplies styles, colors and
 * converters, checking page resources before application resources.
 */
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlFilePath("Views/Pages/EventsPage.xaml")]
    public partial class EventsPage : ContentPage
    {
		private View CreateEventItemView()
		{
			var container = new ContentView
			{
				BackgroundColor = Color.White
			};

			var grid = new Grid
			{
				Margin = new Thickness(0, 5),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Every child spans all three auto rows, so the rows only group the children
			// vertically and add no separate layout.
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// Column 0 holds the icon and column 2 holds the arrow, both sized to content; column
			// 1 (star) takes the width left over for the text.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

			var tapGesture = new TapGestureRecognizer();
			// Using source: this resolves the path against the page's BindingContext instead of
			// the row's item, while the "." parameter on the next line passes the tapped item
			// itself.
			tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenInterestedCommand", source: this));
			tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			grid.GestureRecognizers.Add(tapGesture);

			var iconView = new CircularIconView
			{
				Margin = new Thickness(0, 0, 5, 0),
				Style = (Style)FindResource("EventItemCircularIconStyle")
			};
			Grid.SetColumn(iconView, 0);
			Grid.SetRowSpan(iconView, 3);
			// The row's EventType drives three converters, which give the background color, icon
			// color and glyph.
			iconView.SetBinding(CircularIconView.IconBackgroundColorProperty,
				new Binding(nameof(EventDataModel.EventType), converter: (IValueConverter)FindResource("EventTypeToIconBGColorConverter")));
			iconView.SetBinding(CircularIconView.IconColorProperty,
				new Binding(nameof(EventDataModel.EventType), converter: (IValueConverter)FindResource("EventTypeToIconColorConverter")));
			iconView.SetBinding(CircularIconView.GlyphProperty,
				new Binding(nameof(EventDataModel.EventType), converter: (IValueConverter)FindResource("EventTypeToIconConverter")));
			grid.Children.Add(iconView);

			var textStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetColumn(textStack, 1);
			Grid.SetRowSpan(textStack, 3);

			var titleLabel = new Label
			{
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				Margin = new Thickness(0, 5),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Style = (Style)FindResource("titleLabel")
			};
			titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(EventDataModel.Title)));
			textStack.Children.Add(titleLabel);

			var descriptionLabel = new Label
			{
				TextColor = (Color)FindResource("DarkGray2"),
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			descriptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(EventDataModel.Description)));
			textStack.Children.Add(descriptionLabel);

			// Unlike the title and description, the date may wrap to two lines and sets no
			// truncation mode.
			var dateLabel = new Label
			{
				TextColor = (Color)FindResource("Primary4"),
				MaxLines = 2,
				Margin = new Thickness(0, 5),
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(EventDataModel.DateText)));
			textStack.Children.Add(dateLabel);

			grid.Children.Add(textStack);

			var arrowLabel = new Label
			{
				Style = (Style)FindResource("RightArrowIconFont"),
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness(2)
			};
			Grid.SetColumn(arrowLabel, 2);
			Grid.SetRowSpan(arrowLabel, 3);
			grid.Children.Add(arrowLabel);

			container.Content = grid;
			return container;
		}

		/// <summary>
		/// Returns null when neither dictionary has the key or no Application.Current exists, so a
		/// key in both places resolves to the page's value.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
