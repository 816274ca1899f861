using Cydarex.ViewModel;
using Cydarex.ViewModels.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    
    public partial class ChatPage : ContentPage
    {
        public ChatPage()
        {
            InitializeComponent();
        }
    }
}
