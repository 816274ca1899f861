/*
 * Declares a Xamarin.Forms content page whose XAML is compiled ahead of time, and whose
 * code-behind only builds the layout.
 */
using System.Diagnostics.CodeAnalysis;
using Cydarex.Constants;
using Cydarex.ViewModels.Weekly;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace Cydarex.Views.Pages.Weekly
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [SuppressMessage("Microsoft.Style", "CA1306:Field names should begin with upper-case letter", Justification = "Xamarin Bindings")]
    public partial class WeeklyHistoricalSalesPage : ContentPage
    {

        public WeeklyHistoricalSalesPage()
        {
            // Builds the controls declared in the XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }
}
