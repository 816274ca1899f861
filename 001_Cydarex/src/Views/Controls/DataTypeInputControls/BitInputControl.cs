using System.Windows.Input;
using Cydarex.Models.ItemModels;
using Xamarin.Forms;

namespace Cydarex.Views.Controls.DataTypeInputControls
{
    /// <summary>
    /// The input of a yes/no (bit) field of the values grid, such as Closed: its title and a switch (a tap on the title
    /// toggles it too). The switch writes "true" or "false" into the entry's value and then broadcasts the closed state to
    /// the page, which clears and locks the other fields of the period.
    /// </summary>
    public class BitInputControl : StackLayout, IInputControl, IInputControlCloseStateBroadcaster
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(BitInputControl), propertyChanged: OnValueChanged);

        private readonly Switch _switch = new Switch { HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center };
        private ICommand _broadcastCloseStateCommand;

        public BitInputControl()
        {
            Orientation = StackOrientation.Horizontal;

            var title = new Label { VerticalOptions = LayoutOptions.Center, FontSize = App.GetResource<double>("MediumFontSize") };
            title.SetBinding(Label.TextProperty, nameof(EntryInputItemData.Title));
            var titleTap = new TapGestureRecognizer();
            titleTap.Tapped += (sender, e) => { if (_switch.IsEnabled) _switch.IsToggled = !_switch.IsToggled; };
            title.GestureRecognizers.Add(titleTap);

            var info = new InfoPopupIconLabel { VerticalOptions = LayoutOptions.Center };
            info.SetBinding(InfoPopupIconLabel.InfoProperty, nameof(EntryInputItemData.Description));

            _switch.SetBinding(IsEnabledProperty, nameof(EntryInputItemData.CanModify));
            _switch.Toggled += OnToggled;

            Children.Add(title);
            Children.Add(info);
            Children.Add(_switch);
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public void BindControlValueProperty(string path, BindingMode bindingMode = BindingMode.Default)
        {
            this.SetBinding(ValueProperty, path, bindingMode);
        }

        public void SetBroadcastCloseStateCommand(ICommand setCloseStateAction)
        {
            _broadcastCloseStateCommand = setCloseStateAction;
        }

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (BitInputControl)bindable;
            control._switch.IsToggled = bool.TryParse((newValue as string)?.Trim(), out var isOn) && isOn;
        }

        private void OnToggled(object sender, ToggledEventArgs e)
        {
            var value = e.Value ? "true" : "false";
            if (value == Value)
                return;

            Value = value;
            _broadcastCloseStateCommand?.Execute(null);
        }
    }
}
