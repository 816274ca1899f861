using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    /// <summary>
    /// A list view that never shows a header: nested lists (documents of a folder) sit flush under their title.
    /// </summary>
    public class HeaderlessListView : ListView
    {
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == HeaderProperty.PropertyName && Header != null)
            {
                Header = null;
            }
            else if (propertyName == HeaderTemplateProperty.PropertyName && HeaderTemplate != null)
            {
                HeaderTemplate = null;
            }
        }
    }
}
