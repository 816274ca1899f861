/*
 * Exposes a Xamarin.Forms ListView to code that needs the view's list.
 */
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    public interface IHasListView
    {
        ListView ListView { get; }
    }
}
