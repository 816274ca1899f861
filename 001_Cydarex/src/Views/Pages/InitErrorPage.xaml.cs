/*
 * Code-behind that only loads the page's compiled XAML layout, with no logic of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitErrorPage : ContentPage
    {
        public InitErrorPage()
        {
            InitializeComponent();
        }
    }
}
