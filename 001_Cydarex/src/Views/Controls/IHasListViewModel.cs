/*
 * Exposes a settable IHasListView reference.
 */
namespace Cydarex.Views.Controls
{
    public interface IHasListViewModel
    {
        IHasListView View { get; set; }
    }
}
