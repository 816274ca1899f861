using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Cydarex.ViewModels.ItemViewModels;
using Cydarex.Models.ItemModels.DocumentsLinksModel;
using Cydarex.Views.Base;
using Cydarex.Views.Behaviors;
using Polly;
using Essential.Services.Interfaces;
using Cydarex.Views.Controls;
using Cydarex.Models.Carousel;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsLinksPage : ContentPage
    {
        #region CONSTUCTORS
        public DocumentsLinksPage ()
        {
            InitializeComponent();          
        }
        #endregion
    }
}
