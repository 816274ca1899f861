// Stand-in for Rg.Plugins.Popup (Rg.Plugins.Popup.Pages): PopupPage, a ContentPage shown above the current page
// through PopupNavigation (the app's dialogs derive from it; XAML root rgPage:PopupPage, xmlns http://rotorgames.com).
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
