/*
 * Error banner whose visibility follows its PopupDialogParam: the change callback shows the view
 * only when the new parameter carries at least one message, and the friendly text is just stored
 * for the XAML to bind.
 */
using System.Linq;
using Cydarex.Models.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// Error banner: the friendly message and a "See details" action that runs the page view model's
    /// ShowErrorDetailCommand with <see cref="PopUpParam"/>. Shown only while the parameter holds error messages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorMessageView : ContentView
    {
        public static readonly BindableProperty PopUpParamProperty =
            BindableProperty.Create(nameof(PopUpParam), typeof(PopupDialogParam), typeof(ErrorMessageView), null, propertyChanged: OnPopUpParamChanged);

        public static readonly BindableProperty FriendlyErrorMessageProperty =
            BindableProperty.Create(nameof(FriendlyErrorMessage), typeof(string), typeof(ErrorMessageView), string.Empty);

        public ErrorMessageView()
        {
            InitializeComponent();
        }

        public PopupDialogParam PopUpParam
        {
            get => (PopupDialogParam)GetValue(PopUpParamProperty);
            set => SetValue(PopUpParamProperty, value);
        }

        public string FriendlyErrorMessage
        {
            get => (string)GetValue(FriendlyErrorMessageProperty);
            set => SetValue(FriendlyErrorMessageProperty, value);
        }

        private static void OnPopUpParamChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var errorMessageView = (ErrorMessageView)bindable;
            // A null parameter, null Messages and an empty sequence all make the comparison false
            // and hide the banner, while one message is enough to show it. Because this runs only
            // when a new parameter is assigned, changing the messages of the same parameter object
            // later does not update visibility.
            errorMessageView.IsVisible = (newValue as PopupDialogParam)?.Messages?.Any() == true;
        }
    }
}
