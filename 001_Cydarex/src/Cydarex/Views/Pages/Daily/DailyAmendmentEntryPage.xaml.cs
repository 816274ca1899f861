/*
 * On Android, grows a bottom spacer while the soft keyboard is shown and scrolls to it, then
 * collapses the spacer when the keyboard hides.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Cydarex.Services;

namespace Cydarex.Views.Pages.Daily
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyAmendmentEntryPage : ContentPage
    {
        readonly IKeyboardService _keyboardService;

        public DailyAmendmentEntryPage()
        {
            InitializeComponent();

            // Only Android subscribes; on other platforms _keyboardService stays null and neither
            // handler runs.
            if (Device.RuntimePlatform == Device.Android)
            {
                _keyboardService = App.GetService<IKeyboardService>();
                _keyboardService.KeyboardIsShown += KeyboardIsShown_Handler;
                _keyboardService.KeyboardIsHidden += KeyboardIsHidden_Handler;
            }
        }

        void KeyboardIsShown_Handler(object sender, System.EventArgs e)
        {
            // The 300-unit spacer gives the scroll view room to lift content above the keyboard;
            // the scroll is started without being awaited.
            BottomLayout.HeightRequest = 300;
            ScrollView.ScrollToAsync(BottomLayout, ScrollToPosition.End, true);
        }

        void KeyboardIsHidden_Handler(object sender, System.EventArgs e)
        {
            BottomLayout.HeightRequest = 0;
            ScrollView.ScrollToAsync(ScrollView, ScrollToPosition.MakeVisible, true);
        }
    }
}
