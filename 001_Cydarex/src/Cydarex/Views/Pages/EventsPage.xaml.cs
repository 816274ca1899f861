/*
 * Builds the page's layout from its compiled XAML and defines a control template that renders a
 * rounded frame holding a centred bold label, whose text, size and colour come from whatever
 * control the template is applied to.
 */
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.Views.Controls;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BindableObject = Xamarin.Forms.BindableObject;
using Frame = Xamarin.Forms.Frame;
using Label = Xamarin.Forms.Label;
using StackLayout = Xamarin.Forms.StackLayout;
using View = Xamarin.Forms.View;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
			InitializeComponent();
        }

		private ControlTemplate CreateTabItemTemplate()
		{
			// The factory lambda runs once per templated control, so each one gets its own frame,
			// stack and label.
			return new ControlTemplate(() =>
			{
				var label = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontFamily = "NS-B",
					FontAttributes = FontAttributes.Bold
				};
				// These bindings resolve against the templated parent, so it must expose FontSize,
				// Text and CurrentTextColor properties.
				label.SetBinding(Label.FontSizeProperty, new Binding("FontSize", source: RelativeBindingSource.TemplatedParent));
				label.SetBinding(Label.TextProperty, new Binding("Text", source: RelativeBindingSource.TemplatedParent));
				label.SetBinding(Label.TextColorProperty, new Binding("CurrentTextColor", source: RelativeBindingSource.TemplatedParent));

				var stack = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				stack.Children.Add((View)label);

				var frame = new Frame
				{
					CornerRadius = 24f,
					Padding = new Thickness(0),
					Margin = new Thickness(0),
					BackgroundColor = (Color)Application.Current.Resources["Primary8"],
					Content = stack
				};

				return frame;
			});
		}
	}
}
