using Cydarex.Models.Parameters;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    /// <summary>
    /// Helpdesk details (user, centre, retailer, app version); its commands come from the view model of the page underneath.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPopupDialog : PopupPage
    {
        /// <summary>
        /// Backing BindableProperty for the dialog's Info value.
        /// </summary>
        public static readonly BindableProperty InfoProperty = BindableProperty.Create(nameof(Info), typeof(InfoPopupDialogParam), typeof(InfoPopupDialog));

        /// <summary>
        /// Constructor.
        /// </summary>
        public InfoPopupDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The user and app details the dialog shows.
        /// </summary>
        public InfoPopupDialogParam Info
        {
            get => (InfoPopupDialogParam)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }
    }
}
