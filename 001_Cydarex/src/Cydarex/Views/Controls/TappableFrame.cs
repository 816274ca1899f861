/*
 * A Frame that executes a bindable command with its bindable parameter on a single tap. The
 * recognizer is held in a field so that Dispose can detach the same handler later. The constructor
 * clears any existing recognizers first, so at construction time this one is the only recognizer.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
	public class TappableFrame : Frame, IDisposable
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TappableFrame), null, BindingMode.OneWay);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(propertyName: nameof(CommandParameter), typeof(object), typeof(TappableFrame), null, BindingMode.OneWay);

		TapGestureRecognizer _tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
		public TappableFrame()
		{
			_tap.Tapped += frame_Tapped;
			GestureRecognizers.Clear();
			GestureRecognizers.Add(_tap);
		}

		void frame_Tapped(object sender, EventArgs e)
		{
			// A null Command makes a tap do nothing.
			Command?.Execute(CommandParameter);
		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		public void Dispose()
		{
			// This removes only the event subscription; the recognizer itself stays in
			// GestureRecognizers.
			_tap.Tapped -= frame_Tapped;
		}

		
	}
}
