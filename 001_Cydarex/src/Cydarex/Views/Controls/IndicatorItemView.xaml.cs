/*
 * Code-behind of a XAML-compiled indicator view that exposes a bindable tap command.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Windows.Input;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IndicatorItemView : ContentView
    {
        /// <summary>
        /// Defaults to null and binds one way, so a parent's command flows into the view and is
        /// never written back.
        /// </summary>
        public static readonly BindableProperty IndicatorTappedCommandProperty = BindableProperty.Create("IndicatorTappedCommand", typeof(ICommand), typeof(IndicatorItemView), null, BindingMode.OneWay, null);

        public ICommand IndicatorTappedCommand
        {
            get { return (ICommand)GetValue(IndicatorTappedCommandProperty); }
            set { SetValue(IndicatorTappedCommandProperty, value); }
        }

        public IndicatorItemView()
        {
            InitializeComponent();
        }
    }
}
