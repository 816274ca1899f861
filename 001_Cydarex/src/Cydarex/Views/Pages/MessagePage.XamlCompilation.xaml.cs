using Cydarex.Models;
using Cydarex.Models.ItemModels;
using Cydarex.Models.Results;
using Cydarex.Plugins;
using Cydarex.Resources.Services;
using Services.Interface;
using Cydarex.Services;
using Cydarex.Services.GraphQLQueries;
using Cydarex.ViewModels;
using Cydarex.ViewModels.Items;
using Cydarex.Views.Controls;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage, IHasListView
    {
	}
}
