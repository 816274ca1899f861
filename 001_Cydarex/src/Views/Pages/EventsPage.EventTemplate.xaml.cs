/*
 * Builds, in code, a list-item template for the events page that stacks an event's type, bold
 * title, description and date text vertically, each read from the item the template is bound to.
 */
using MonkeyCache.LiteDB;
using Cydarex.Api;
using Cydarex.Api.Config;
using Cydarex.Extenssions.Logging;
using Cydarex.Extenssions.Navigate;
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/Pages/EventsPage.xaml")]
    public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
            // Loads the layout declared in the page's XAML file; named elements from it exist only
            // after this call.
            InitializeComponent();
        }

        private static DataTemplate CreateEventTemplate()
        {
            // The factory runs once per displayed item, so each item gets its own labels, bound
            // against that item's data.
            return new DataTemplate(() =>
            {
                var typeLabel = new Label();
                // Using nameof ties the binding path to the model property, so a rename that
                // misses this line fails to compile.
                typeLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.EventType));

                var titleLabel = new Label { FontAttributes = FontAttributes.Bold };
                titleLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.Title));

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.Description));

                var dateLabel = new Label();
                // OneWay sends changes only from the model to the label, which is also Label
                // text's default.
                dateLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.DateText), BindingMode.OneWay);

                // The order of Children sets the top-to-bottom order on screen.
                return new StackLayout
                {
                    Children = { typeLabel, titleLabel, descriptionLabel, dateLabel }
                };
            });
        }
    }
}
