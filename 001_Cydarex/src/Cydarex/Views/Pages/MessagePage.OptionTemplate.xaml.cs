/*
 * Builds the item template for a message's answer options, where each option becomes a styled
 * button that sends the chosen option to the page's SelectOptionCommand. Bindings pull from three
 * sources: the option item itself, the container element's BindingContext for reply state and ids,
 * and the page's BindingContext for the command. Styles, converters and sizes come from
 * FindPageResource.
 */
using Cydarex.Services;
using System;
using System.Reactive.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Cydarex.ViewModels;
using Cydarex.Constants;
using Cydarex.Views.Controls;
using static Cydarex.Views.Controls.IHasListView;
using Cydarex.Models.ItemModels;

namespace Cydarex.Views.Pages
{
    public partial class MessagePage : ContentPage, IHasListView
    {
        private DataTemplate CreateOptionTemplate(BindableObject optionsContainer)
        {
            // The factory runs once per item, so each button gets its own bindings against the
            // same container.
            return new DataTemplate(() => CreateOptionButton(optionsContainer));
        }

        private Button CreateOptionButton(BindableObject optionsContainer)
        {
            var button = new Button();

            // "." binds to the item itself, so the option value is both the label and the color
            // converters' input.
            button.SetBinding(Button.TextProperty, new Binding("."));

            // Buttons stay enabled only while the container's Replied is false, which locks all
            // options once one is answered.
            button.SetBinding(VisualElement.IsEnabledProperty, new Binding(
                "BindingContext.Replied",
                converter: (IValueConverter)FindPageResource("InverseBoolConverter"),
                source: optionsContainer));

            button.Style = (Style)FindPageResource("OptionButtonStyle");

            button.SetBinding(Button.TextColorProperty, new Binding(
                ".",
                converter: (IValueConverter)FindPageResource("OptionColorConverter")));

            button.SetBinding(Button.BorderColorProperty, new Binding(
                ".",
                converter: (IValueConverter)FindPageResource("OptionColorConverter")));

            button.VerticalOptions = LayoutOptions.Center;
            button.WidthRequest = (double)FindPageResource("MessageButtonWidth");

            // Uses the page as source, so the command comes from the page's BindingContext rather
            // than from the option item.
            button.SetBinding(Button.CommandProperty, new Binding(
                "BindingContext.SelectOptionCommand",
                source: this));

            var commandParameter = new MultiBinding
            {
                Converter = (IMultiValueConverter)FindPageResource("SelectedOptionConverter")
            };
            // The multi-converter receives values in add order: chat id, message id, then the
            // option.
            commandParameter.Bindings.Add(new Binding("BindingContext.ChatId", source: optionsContainer));
            commandParameter.Bindings.Add(new Binding("BindingContext.MessageId", source: optionsContainer));
            commandParameter.Bindings.Add(new Binding("."));
            button.SetBinding(Button.CommandParameterProperty, commandParameter);

            return button;
        }

        private object FindPageResource(string key)
        {
            // Page resources are checked before application resources, so a page key overrides an
            // app key with the same name.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            return null;
        }
    }
}
