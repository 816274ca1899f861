/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyMissingSalesPage : ContentPage
    {
        #region Constructors

        public DailyMissingSalesPage()
        {
            // Builds the controls declared in XAML; until this runs, the page has no content.
            InitializeComponent();
        }

        #endregion
    }
}
