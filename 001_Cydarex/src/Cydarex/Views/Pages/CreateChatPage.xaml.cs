/*
 * Builds a XAML page whose editor keyboard capitalizes sentences and offers spellcheck and
 * suggestions.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateChatPage : ContentPage
    {
        public CreateChatPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which assigns the editor field.
            editor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Spellcheck | KeyboardFlags.Suggestions);
        }
    }
}
