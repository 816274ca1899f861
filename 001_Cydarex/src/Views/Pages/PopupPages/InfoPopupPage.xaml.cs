using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    /// <summary>
    /// A piece of information (e.g. a field's description) with a Close button.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPopupPage : PopupPage
    {
        /// <summary>
        /// Backing BindableProperty for the popup's Info value.
        /// </summary>
        public static readonly BindableProperty InfoProperty = BindableProperty.Create(nameof(Info), typeof(string), typeof(InfoPopupPage));

        /// <summary>
        /// Constructor.
        /// </summary>
        public InfoPopupPage()
        {
            CloseCommand = new Command(async () => await PopupNavigation.Instance.RemovePageAsync(this));
            InitializeComponent();
        }

        /// <summary>
        /// The text shown.
        /// </summary>
        public string Info
        {
            get => (string)GetValue(InfoProperty);
            set => SetValue(InfoProperty, value);
        }

        /// <summary>
        /// Closes this popup.
        /// </summary>
        public ICommand CloseCommand { get; }
    }
}
