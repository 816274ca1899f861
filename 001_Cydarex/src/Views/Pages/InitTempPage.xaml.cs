using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    /// <summary>
    /// Splash page shown while the app bootstrap decides the launch page
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InitTempPage : ContentPage
    {
        public InitTempPage()
        {
            InitializeComponent();
        }
    }
}
