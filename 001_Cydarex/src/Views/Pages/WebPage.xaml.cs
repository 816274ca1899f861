using Cydarex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebPage : ContentPage
    {
        public WebPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The hardware back button goes back as the Back button does (the page it returns to turns upright again)
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is WebPageViewModel viewModel)
            {
                viewModel.NavigateBackCommand.Execute(null);
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
