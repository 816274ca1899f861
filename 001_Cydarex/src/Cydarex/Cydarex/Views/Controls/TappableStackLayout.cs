/*
 * A StackLayout that runs a bindable command when it is tapped once. The constructor attaches a
 * single-tap recognizer, and its handler executes TapCommand with TapCommandParameter as the
 * argument. Both are bindable properties, so a binding can supply them.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
	public class TappableStackLayout : StackLayout
	{
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(TappableStackLayout), null, BindingMode.OneWay);
        public static readonly BindableProperty TapCommandParameterProperty = BindableProperty.Create(propertyName: nameof(TapCommandParameter), typeof(object), typeof(TappableStackLayout), null, BindingMode.OneWay);

        public TappableStackLayout()
        {
            TapGestureRecognizer Tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            Tap.Tapped += Tap_Tapped;
            // This is added alongside any recognizers already present rather than replacing them.
            GestureRecognizers.Add(Tap);
        }

        void Tap_Tapped(object sender, EventArgs e)
        {
            // When TapCommand is null a tap does nothing, and CanExecute is not consulted before
            // Execute.
            TapCommand?.Execute(TapCommandParameter);
        }

        public ICommand TapCommand
        {
            get { return (ICommand)GetValue(TapCommandProperty); }
            set { SetValue(TapCommandProperty, value); }
        }

        public object TapCommandParameter
        {
            get { return GetValue(TapCommandParameterProperty); }
            set { SetValue(TapCommandParameterProperty, value); }
        }
    }
}
