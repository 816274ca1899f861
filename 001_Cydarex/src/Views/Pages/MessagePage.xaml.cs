using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cydarex.Services;
using Cydarex.Services.Api;
using Cydarex.ViewModels;
using Cydarex.Views.Controls;

namespace Cydarex.Views.Pages
{
    public partial class MessagePage : ContentPage, IHasListView
    {
    }
}
