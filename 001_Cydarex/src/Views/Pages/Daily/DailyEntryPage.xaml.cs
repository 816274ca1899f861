/*
 * Code-behind that only loads the page's compiled XAML layout and adds no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.Daily
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyEntryPage : ContentPage
    {
        public DailyEntryPage()
        {
            InitializeComponent();
        }
    }
}
