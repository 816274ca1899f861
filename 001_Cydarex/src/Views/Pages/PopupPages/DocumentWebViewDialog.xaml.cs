using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    /// <summary>
    /// A document shown by its address, with a Close button.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentWebViewDialog : PopupPage
    {
        /// <summary>
        /// Backing BindableProperty for the dialog's Url value.
        /// </summary>
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(DocumentWebViewDialog));

        /// <summary>
        /// Constructor.
        /// </summary>
        public DocumentWebViewDialog()
        {
            CloseCommand = new Command(async () => await PopupNavigation.Instance.RemovePageAsync(this));
            InitializeComponent();
        }

        /// <summary>
        /// The document's address.
        /// </summary>
        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        /// <summary>
        /// Closes this dialog.
        /// </summary>
        public ICommand CloseCommand { get; }
    }
}
