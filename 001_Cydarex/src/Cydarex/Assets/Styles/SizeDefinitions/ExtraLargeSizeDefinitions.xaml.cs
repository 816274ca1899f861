/*
 * Resource dictionary whose entries are defined in its paired XAML, compiled ahead of time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Assets.Styles.SizeDefinitions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtraLargeSizeDefinitions : Xamarin.Forms.ResourceDictionary
    {
        public ExtraLargeSizeDefinitions()
        {
            // Without this call the dictionary's entries are never loaded.
            InitializeComponent();
        }
    }
}
