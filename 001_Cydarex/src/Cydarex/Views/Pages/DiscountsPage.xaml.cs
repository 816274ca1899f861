/*
 * A Xamarin.Forms page whose constructor only builds its XAML-defined layout, which is compiled at
 * build time.
 */
using Cydarex.ViewModels.Pages;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountsPage : ContentPage
    {
        public DiscountsPage()
        {
            // Builds the controls declared in XAML; they do not exist until this call returns.
            InitializeComponent();
        }
    }
}
