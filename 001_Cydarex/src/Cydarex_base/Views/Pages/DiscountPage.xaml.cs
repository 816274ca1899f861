/*
 * Xamarin.Forms page built from XAML compiled at build time, with no logic beyond loading it.
 */
using Cydarex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountPage : ContentPage
    {
        public DiscountPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
