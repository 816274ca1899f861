using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.Weekly
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeeklyEntryPage : ContentPage
    {
        public WeeklyEntryPage()
        {
            InitializeComponent();
        }
    }
}
