using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Assets.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Global : ResourceDictionary
    {
    }
}
