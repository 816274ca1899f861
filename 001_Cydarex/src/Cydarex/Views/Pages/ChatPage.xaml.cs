/*
 * Xamarin.Forms page whose constructor only loads its XAML-declared layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    public partial class ChatPage : ContentPage
    {
        public ChatPage()
        {
            InitializeComponent();
        }
    }
}
