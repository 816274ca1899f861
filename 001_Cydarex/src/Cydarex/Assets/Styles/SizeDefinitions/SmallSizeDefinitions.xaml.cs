/*
 * Code-behind whose constructor builds the XAML content, which is compiled at build time rather
 * than parsed at run time.
 */
using Xamarin.Forms.Xaml;

namespace Cydarex.Assets.Styles.SizeDefinitions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SmallSizeDefinitions
    {
        public SmallSizeDefinitions()
        {
            InitializeComponent();
        }
    }
}
