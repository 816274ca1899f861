/*
 * A navigation bar control whose XAML layout is compiled ahead of time and whose settings are all
 * bindable properties, so pages can configure it from XAML or bindings. Title, logo visibility and
 * the page-state flags are simply stored for the layout and bindings to read. Setting BackCommand
 * to a non-null command also switches ShowBackButton on through a property-changed callback.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationBarView : ContentView
    {
        public NavigationBarView()
        {
            // Builds the visual tree from the compiled XAML, so named child elements exist only
            // after this call.
            InitializeComponent();
        }

        /// <summary>
        /// No default value is given, so the flag starts as false and the logo is hidden until a
        /// binding sets it.
        /// </summary>
        public static readonly BindableProperty ShowLogoProperty = BindableProperty.Create(nameof(ShowLogo), typeof(bool), typeof(NavigationBarView));
        public bool ShowLogo
        {
            get { return (bool)GetValue(ShowLogoProperty); }
            set { SetValue(ShowLogoProperty, value); }
        }

        /// <summary>
        /// OneWay mode, with OnBackCommandChanged registered as the callback that runs whenever the
        /// command value changes.
        /// </summary>
        public static readonly BindableProperty BackCommandProperty =
            BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(NavigationBarView), null, BindingMode.OneWay, null, OnBackCommandChanged);
        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public static readonly BindableProperty ReloadPreviousPageOnBackProperty =
            BindableProperty.Create(nameof(ReloadPreviousPageOnBack), typeof(bool), typeof(NavigationBarView));

        public bool ReloadPreviousPageOnBack
        {
            get { return (bool)GetValue(ReloadPreviousPageOnBackProperty); }
            set { SetValue(ReloadPreviousPageOnBackProperty, value); }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationBarView));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly BindableProperty CurrentPageIsRootPageProperty =
            BindableProperty.Create(nameof(CurrentPageIsRootPage), typeof(bool), typeof(NavigationBarView));
        public bool CurrentPageIsRootPage
        {
            get { return (bool)GetValue(CurrentPageIsRootPageProperty); }
            set { SetValue(CurrentPageIsRootPageProperty, value); }
        }

        public static readonly BindableProperty ShowBackButtonProperty = BindableProperty.Create(nameof(ShowBackButton), typeof(bool), typeof(NavigationBarView));
        public bool ShowBackButton
        {
            get { return (bool)GetValue(ShowBackButtonProperty); }
            set { SetValue(ShowBackButtonProperty, value); }
        }

        /// <summary>
        /// Runs after the new command is stored, which keeps the back button's visibility tied to
        /// having a command.
        /// </summary>
        private static void OnBackCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Clearing the command returns here and leaves ShowBackButton as it was, so a button
            // shown earlier stays visible.
            if(newValue==null)
            {
                return;
            }

            NavigationBarView navigationBar = (NavigationBarView)bindable;
            // BackCommand already holds newValue, which is non-null here, so this sets
            // ShowBackButton to true.
            navigationBar.ShowBackButton = navigationBar.BackCommand != null;
        }
    }
}
