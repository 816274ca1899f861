/*
 * Code-behind that builds a Xamarin.Forms content view from its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NoConnectionMessageView : ContentView
	{
        public NoConnectionMessageView()
        {
            // Creates the XAML-declared children; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
