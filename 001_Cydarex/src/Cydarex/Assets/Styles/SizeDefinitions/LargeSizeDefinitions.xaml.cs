/*
 * Resource dictionary built from compiled XAML; the constructor loads every entry from that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Assets.Styles.SizeDefinitions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LargeSizeDefinitions : Xamarin.Forms.ResourceDictionary
    {
        public LargeSizeDefinitions()
        {
            // Generated loader that adds the markup's entries to this dictionary.
            InitializeComponent();
        }
    }
}
