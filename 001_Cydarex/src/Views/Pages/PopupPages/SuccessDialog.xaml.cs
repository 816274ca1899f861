using Rg.Plugins.Popup.Pages;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessDialog : PopupPage
    {
        /// <summary>
        /// Backing BindableProperty for the dialog's DismissCommand value.
        /// </summary>
        public static readonly BindableProperty DismissCommandProperty = BindableProperty.Create(nameof(DismissCommand), typeof(ICommand), typeof(SuccessDialog));

        /// <summary>
        /// Backing BindableProperty for the dialog's HeaderText value.
        /// </summary>
        public static readonly BindableProperty HeaderTextProperty = BindableProperty.Create(nameof(HeaderText), typeof(String), typeof(SuccessDialog));

        /// <summary>
        /// Backing BindableProperty for the dialog's ContentText value.
        /// </summary>
        public static readonly BindableProperty ContentTextProperty = BindableProperty.Create(nameof(ContentText), typeof(String), typeof(SuccessDialog));

        /// <summary>
        /// Backing BindableProperty for the dialog's DismissText value.
        /// </summary>
        public static readonly BindableProperty DismissTextProperty = BindableProperty.Create(nameof(DismissText), typeof(String), typeof(SuccessDialog));

        /// <summary>
        /// Constructor.
        /// </summary>
        public SuccessDialog()
        {
            // Builds the page from its XAML, compiled at build time per XamlCompilation. Without
            // it the dialog has no visual content.
            InitializeComponent();
        }

        /// <summary>
        /// The command that is executed when the user closes the dialog.
        /// </summary>
        public ICommand DismissCommand
        {
            // No default value was registered, so this is null until a command is set or bound.
            get => (ICommand)GetValue(DismissCommandProperty);
            // Bindings write through DismissCommandProperty directly, not this setter, so logic
            // added here would be skipped for bound values. SetValue raises PropertyChanged for
            // bound targets.
            set => SetValue(DismissCommandProperty, value);
        }

        /// <summary>
        /// The dialog's heading text.
        /// </summary>
        public String HeaderText
        {
            // This and the other text properties stay null until assigned, since none registers a
            // default value.
            get => (String)GetValue(HeaderTextProperty);
            set => SetValue(HeaderTextProperty, value);
        }

        /// <summary>
        /// The dialog's content text.
        /// </summary>
        public String ContentText
        {
            get => (String)GetValue(ContentTextProperty);
            set => SetValue(ContentTextProperty, value);
        }


        /// <summary>
        /// The text for the dialog's dismiss button.
        /// </summary>
        public String DismissText
        {
            get => (String)GetValue(DismissTextProperty);
            set => SetValue(DismissTextProperty, value);
        }
    }
}
