/*
 * Error banner of the page template that holds its error parameter, its friendly text and four
 * action commands as bindable properties for the XAML to bind. The commands are only stored here.
 * The parameter's change callback is the only logic, and it sets visibility from whether the
 * parameter carries any messages.
 */
using System.Linq;
using System.Windows.Input;
using Cydarex.Models.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// Error banner of the page template: the friendly message with "See details", "More information" and the helpdesk
    /// "Email"/"Call" actions, each running its command. Shown only while <see cref="PopUpParam"/> holds error messages.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorMessageView2 : ContentView
    {
        #region Bindable properties

        /// <summary>
        /// The default null does not raise the change callback, so the banner keeps the visibility
        /// its XAML gives it until a parameter is first assigned.
        /// </summary>
        public static readonly BindableProperty PopUpParamProperty =
            BindableProperty.Create(nameof(PopUpParam), typeof(PopupDialogParam), typeof(ErrorMessageView2), null, propertyChanged: OnPopUpParamChanged);

        public static readonly BindableProperty FriendlyErrorMessageProperty =
            BindableProperty.Create(nameof(FriendlyErrorMessage), typeof(string), typeof(ErrorMessageView2), string.Empty);

        /// <summary>
        /// None of the four command properties has a default value or a change callback, so a null
        /// command is simply stored. What a tap does with it is left to the XAML bindings.
        /// </summary>
        public static readonly BindableProperty SeeErrorDetailsCommandProperty =
            BindableProperty.Create(nameof(SeeErrorDetailsCommand), typeof(ICommand), typeof(ErrorMessageView2));

        public static readonly BindableProperty MoreInformationCommandProperty =
            BindableProperty.Create(nameof(MoreInformationCommand), typeof(ICommand), typeof(ErrorMessageView2));

        public static readonly BindableProperty PhoneTappedCommandProperty =
            BindableProperty.Create(nameof(PhoneTappedCommand), typeof(ICommand), typeof(ErrorMessageView2));

        public static readonly BindableProperty EmailTappedCommandProperty =
            BindableProperty.Create(nameof(EmailTappedCommand), typeof(ICommand), typeof(ErrorMessageView2));

        #endregion

        public ErrorMessageView2()
        {
            InitializeComponent();
        }

        #region Public Properties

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

        public ICommand SeeErrorDetailsCommand
        {
            get => (ICommand)GetValue(SeeErrorDetailsCommandProperty);
            set => SetValue(SeeErrorDetailsCommandProperty, value);
        }

        public ICommand MoreInformationCommand
        {
            get => (ICommand)GetValue(MoreInformationCommandProperty);
            set => SetValue(MoreInformationCommandProperty, value);
        }

        public ICommand PhoneTappedCommand
        {
            get => (ICommand)GetValue(PhoneTappedCommandProperty);
            set => SetValue(PhoneTappedCommandProperty, value);
        }

        public ICommand EmailTappedCommand
        {
            get => (ICommand)GetValue(EmailTappedCommandProperty);
            set => SetValue(EmailTappedCommandProperty, value);
        }

        #endregion

        private static void OnPopUpParamChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var errorMessageView = (ErrorMessageView2)bindable;
            // A null parameter, null Messages and an empty sequence all give false and hide the
            // banner, and a parameter with one or more messages shows it. Changing the messages
            // inside the same parameter object goes unnoticed, because only assigning a parameter
            // raises this callback.
            errorMessageView.IsVisible = (newValue as PopupDialogParam)?.Messages?.Any() == true;
        }
    }
}
