/*
 * Builds the row template for the events list, creating a fresh frame each time a row is produced.
 * Each frame holds a type badge, a title, a description and a date label, bound by property name
 * to an EventDataModel item.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp.Views.Forms;
using Cydarex.Models.ItemModels.EventsModel;
using Cydarex.Services;
using Cydarex.Services.ConstantsService;
using Cydarex.Services.VersionService;
using Cydarex.Utilities;
using Cydarex.ViewModels.EventsViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        private DataTemplate CreateEventItemTemplate()
        {
            // The factory runs for each item shown, so every row gets its own view instances and
            // no views are shared between rows.
            return new DataTemplate(() =>
            {
                var typeLabel = new Label();
                typeLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.EventType));
                // EventType also goes into StyleId and ClassId, so the label and its badge frame
                // carry the type as an identifier as well as showing it as text.
                typeLabel.SetBinding(Element.StyleIdProperty, nameof(EventDataModel.EventType));

                var typeBadge = new Frame { Content = typeLabel };
                typeBadge.SetBinding(Element.ClassIdProperty, nameof(EventDataModel.EventType));

                var titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.Title));

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.Description));

                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, nameof(EventDataModel.DateText));

                var container = new Frame
                {
                    Content = new StackLayout
                    {
                        Children = { typeBadge, titleLabel, descriptionLabel, dateLabel }
                    }
                };
                // The "." path binds to the source object itself, so the container's context is
                // the item. Its children inherit that context, and the name-only bindings above
                // resolve against it.
                container.SetBinding(BindableObject.BindingContextProperty, ".");

                return container;
            });
        }
    }
}
