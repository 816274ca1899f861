using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    /// <summary>
    /// Error details: the dialog's title (the page title) and its messages; its commands come from the view model of the page underneath.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupDialog : PopupPage
    {
        /// <summary>
        /// Backing BindableProperty for the dialog's Messages value.
        /// </summary>
        public static readonly BindableProperty MessagesProperty = BindableProperty.Create(nameof(Messages), typeof(IEnumerable<string>), typeof(PopupDialog));

        /// <summary>
        /// Constructor.
        /// </summary>
        public PopupDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The error messages the dialog lists.
        /// </summary>
        public IEnumerable<string> Messages
        {
            get => (IEnumerable<string>)GetValue(MessagesProperty);
            set => SetValue(MessagesProperty, value);
        }
    }
}
