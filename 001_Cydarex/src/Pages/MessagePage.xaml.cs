/*
 * Page built from compiled XAML that exposes its XAML-declared list control through the
 * IHasListView interface.
 */
using Cydarex.ViewModels.Common;
using Cydarex.ViewModels.Messagebox;
using Cydarex.Views.Controls;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : IHasListView
    {
        public MessagePage()
        {
            // Assigns XAML-named fields such as ListViewMessageList, so ListView returns null
            // until this has run.
            InitializeComponent();
        }
        public Xamarin.Forms.ListView ListView => ListViewMessageList;
    }
}
