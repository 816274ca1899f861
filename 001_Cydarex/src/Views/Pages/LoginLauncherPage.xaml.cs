/*
 * Code-behind that only loads this page's compiled XAML layout and adds no behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginLauncherPage : ContentPage
    {
        public LoginLauncherPage()
        {
            InitializeComponent();
        }
    }
}
