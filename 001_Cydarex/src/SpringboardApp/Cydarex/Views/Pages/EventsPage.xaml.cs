/*
 * Code-behind for a Xamarin.Forms page that only builds its XAML-defined layout when constructed.
 */
using Essential.Interfaces.Abstractions;
using Cydarex.Models.DataAccess.Cydarex.DataAccess;
using Cydarex.Services;
using Rating;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI;
using Xamarin.CommunityToolkit.UI.Views;

using Cydarex;
using Cydarex.ViewModels;
using Cydarex.Services.Core;
using Cydarex.ViewModels.PageModels;
using Cydarex.Services.Api;
using Cydarex.Controls;


namespace Cydarex.Views.Pages
{
    public partial class EventsPage : ContentPage

    {
        public EventsPage()
        {
            // Loads the paired XAML; code using its named elements must run after this call.
            InitializeComponent();
        }
    }
}
