/*
 * Code-behind for a content page with compiled XAML whose constructor only loads the page's
 * markup.
 */
using Cydarex.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnouncementDetailPage : ContentPage
    {
        public AnnouncementDetailPage()
        {
            // Builds the elements declared in XAML, so code must not touch them before this call.
            InitializeComponent();
        }
    }
}
