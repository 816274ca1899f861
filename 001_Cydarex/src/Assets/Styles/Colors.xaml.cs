/*
 * Code-behind for a compiled XAML resource dictionary; the constructor's InitializeComponent call
 * loads the resources it declares.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Assets.Styles
{
    [XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}
