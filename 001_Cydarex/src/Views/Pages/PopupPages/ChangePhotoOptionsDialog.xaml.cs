/*
 * A popup page built from compiled XAML that exposes one ICommand as a bindable property, so a
 * caller or binding can supply it.
 */
using System.Windows.Input;

using Rg.Plugins.Popup.Pages;

using Cydarex.Enums;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages.PopupPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePhotoOptionsDialog : PopupPage
    {
        /// <summary>
        /// Defaults to null and binds one-way, so source values flow in but local sets never write
        /// back.
        /// </summary>
        public static readonly BindableProperty ChoiceSelectCommandProperty =
            BindableProperty.Create(nameof(ChoiceSelectCommand), typeof(ICommand), typeof(ChangePhotoOptionsDialog), null, BindingMode.OneWay);
        
        public ChangePhotoOptionsDialog()
        {
            InitializeComponent();
        }

        public ICommand ChoiceSelectCommand
        {
            // The property only wraps the bindable store, so direct sets and bindings share one
            // value.
            get => (ICommand)GetValue(ChoiceSelectCommandProperty);
            set => SetValue(ChoiceSelectCommandProperty, value);
        }
    }
}
