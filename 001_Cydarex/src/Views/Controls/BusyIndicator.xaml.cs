/*
 * Loading overlay whose visibility follows IsBusy: the IsBusy property's change callback copies
 * each new value into IsVisible, while Message is only stored for the XAML to bind.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// Loading overlay: a dimmed frame with a spinner and a message, shown while <see cref="IsBusy"/> is true.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(BusyIndicator), false, propertyChanged: OnIsBusyChanged);

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(BusyIndicator), string.Empty);

        public BusyIndicator()
        {
            InitializeComponent();
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        private static void OnIsBusyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var busyIndicator = (BusyIndicator)bindable;
            // This runs only when IsBusy changes, not for its default false, so until IsBusy is
            // first set to true the overlay's visibility is whatever the XAML gives it.
            busyIndicator.IsVisible = (bool)newValue;
        }
    }
}
