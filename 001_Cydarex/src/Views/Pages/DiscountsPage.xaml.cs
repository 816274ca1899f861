/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Cydarex.Models.Response;
using Cydarex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountsPage : ContentPage
    {
        public DiscountsPage()
        {
            // Builds the XAML-defined elements; they exist only after this call.
            InitializeComponent();
        }
    }
}
