/*
 * Fills this resource dictionary at runtime by parsing the XAML tied to its type.
 */
using Xamarin.Forms.Xaml;

namespace Cydarex.Assets.Styles
{
    public partial class LabelIcons : Xamarin.Forms.ResourceDictionary
    {
        private void __InitComponentRuntime()
        {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LabelIcons));
        }
    }
}
