using Essential.Report;
using Rg.Plugins.Popup.Services;
using Cydarex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyMissingSalesPage : ContentPage
    {
    }
}
