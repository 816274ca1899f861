using System.Windows.Input;
using Cydarex.Models.Entities;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    /// <summary>
    /// A document the user has to accept: open it, or continue (consent).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentForConsentDialog : PopupPage
    {
        /// <summary>
        /// Backing BindableProperty for the dialog's DocumentInfo value.
        /// </summary>
        public static readonly BindableProperty DocumentInfoProperty = BindableProperty.Create(nameof(DocumentInfo), typeof(DocumentForConsentEntity), typeof(DocumentForConsentDialog));

        /// <summary>
        /// Backing BindableProperty for the dialog's OpenDocCommand value.
        /// </summary>
        public static readonly BindableProperty OpenDocCommandProperty = BindableProperty.Create(nameof(OpenDocCommand), typeof(ICommand), typeof(DocumentForConsentDialog));

        /// <summary>
        /// Backing BindableProperty for the dialog's ContinueCommand value.
        /// </summary>
        public static readonly BindableProperty ContinueCommandProperty = BindableProperty.Create(nameof(ContinueCommand), typeof(ICommand), typeof(DocumentForConsentDialog));

        /// <summary>
        /// Constructor.
        /// </summary>
        public DocumentForConsentDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The document's title and description.
        /// </summary>
        public DocumentForConsentEntity DocumentInfo
        {
            get => (DocumentForConsentEntity)GetValue(DocumentInfoProperty);
            set => SetValue(DocumentInfoProperty, value);
        }

        /// <summary>
        /// The command that opens the document.
        /// </summary>
        public ICommand OpenDocCommand
        {
            get => (ICommand)GetValue(OpenDocCommandProperty);
            set => SetValue(OpenDocCommandProperty, value);
        }

        /// <summary>
        /// The command that accepts the document and goes on.
        /// </summary>
        public ICommand ContinueCommand
        {
            get => (ICommand)GetValue(ContinueCommandProperty);
            set => SetValue(ContinueCommandProperty, value);
        }
    }
}
