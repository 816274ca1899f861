// Stand-in for Xamarin.CommunityToolkit (Xamarin.CommunityToolkit.Effects): TouchEffect and CornerRadiusEffect as
// attached properties (XAML xct:TouchEffect.PressedOpacity, xct:CornerRadiusEffect.CornerRadius; C# SetValue/SetBinding).
// Nothing is drawn, so the visual values are only stored. A tap is the one touch the text screen can make: a view
// with a TouchEffect Command gets a tap gesture recognizer that runs the Command with its CommandParameter.
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty PressedOpacityProperty = BindableProperty.CreateAttached("PressedOpacity", typeof(double), typeof(TouchEffect), -1.0);
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null,
            propertyChanged: (b, o, n) => AddTapRecognizer(b as View));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);
        /// <summary>
        /// The long-press command and its parameter and duration are stored but never run, while
        /// the toolkit runs LongPressCommand once a press lasts LongPressDuration milliseconds.
        /// </summary>
        public static readonly BindableProperty LongPressCommandProperty = BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);
        public static readonly BindableProperty LongPressDurationProperty = BindableProperty.CreateAttached("LongPressDuration", typeof(int), typeof(TouchEffect), 500);

        public static double GetPressedOpacity(BindableObject bindable) => (double)bindable.GetValue(PressedOpacityProperty);
        public static void SetPressedOpacity(BindableObject bindable, double value) => bindable.SetValue(PressedOpacityProperty, value);

        static void AddTapRecognizer(View view)
        {
            if (view == null || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(r => r.ClassId == nameof(TouchEffect)))
                return;
            var recognizer = new TapGestureRecognizer { ClassId = nameof(TouchEffect) };
            recognizer.Tapped += (sender, e) =>
            {
                var command = (ICommand)view.GetValue(CommandProperty);
                var parameter = view.GetValue(CommandParameterProperty);
                if (command != null && command.CanExecute(parameter))
                    command.Execute(parameter);
            };
            view.GestureRecognizers.Add(recognizer);
        }
    }

    public static class CornerRadiusEffect
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject bindable) => (CornerRadius)bindable.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(BindableObject bindable, CornerRadius value) => bindable.SetValue(CornerRadiusProperty, value);
    }
}
