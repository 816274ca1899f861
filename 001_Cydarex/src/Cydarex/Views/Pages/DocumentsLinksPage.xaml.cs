/*
 * A page whose constructor only loads its XAML-declared layout; it has no code-behind logic of its
 * own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Cydarex.Models.ItemModels.DocumentsLinksModel;
using Polly;
using Cydarex.Views.Controls;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsLinksPage : ContentPage
    {
        #region CONSTUCTORS
        public DocumentsLinksPage ()
        {
            // Builds the page from its compiled XAML, so named elements are only usable after this
            // call.
            InitializeComponent();          
        }
        #endregion
    }
}
