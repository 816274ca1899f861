/*
 * Message page that hands itself to any view model implementing IHasListViewModel when the binding
 * context changes. On iOS only, it raises the editor grid's bottom margin by the keyboard height
 * while the keyboard is shown.
 */
using Cydarex.Services;
using Cydarex.ViewModels;
using Cydarex.Views.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagePage : ContentPage, IHasListView
    {
        /// <summary>
        /// Set only on iOS; the keyboard handlers run only there, so they never see it null.
        /// </summary>
        private readonly IKeyboardService _keyboardService;
        public ListView ListView { get { return ListViewMessageList; } }
        public MessagePage()
        {
            InitializeComponent();
            editor.Keyboard = Keyboard.Create(KeyboardFlags.Suggestions | KeyboardFlags.CapitalizeSentence | KeyboardFlags.Spellcheck);

            if (Device.RuntimePlatform == Device.iOS)
            {
                _keyboardService = App.GetService<IKeyboardService>();
                _keyboardService.KeyboardIsShown += KeyboardIsShown_Handler;
                _keyboardService.KeyboardIsHidden += KeyboardIsHidden_Handler;
            }
        }

        private void KeyboardIsShown_Handler(object sender, EventArgs e)
        {
            float height = _keyboardService.Height;
            MessageEditorGrid.Margin = new Thickness(0,0,0, height);
        }

        private void KeyboardIsHidden_Handler(object sender, EventArgs e)
        {
            MessageEditorGrid.Margin = new Thickness(0, 0, 0, 0);
        }

        protected override void OnBindingContextChanged()
        {
            if (BindingContext is IHasListViewModel viewModel)
            {
                // Lets the view model reach ListView; other binding contexts are left unlinked.
                viewModel.View = this;
            }

            base.OnBindingContextChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();

            // Returning true marks the back press as handled, so it does not navigate away.
            return true;
        }
    }
}
