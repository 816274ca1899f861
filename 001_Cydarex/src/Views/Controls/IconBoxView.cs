using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// A box used as the background of an icon; its implicit style (Global) dims it while disabled.
    /// </summary>
    public class IconBoxView : BoxView
    {
    }
}
