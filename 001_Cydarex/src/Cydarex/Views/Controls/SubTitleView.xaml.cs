/*
 * Code-behind for a XAML-defined content view that exposes two bindable properties, ContentLayout
 * holding a View and ContentLayoutPadding holding a Thickness; the constructor only loads the
 * compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubTitleView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// OneWay binding, so values flow from the source into the view and not back.
        /// </summary>
        public static readonly BindableProperty ContentLayoutProperty = BindableProperty.Create(nameof(ContentLayout), typeof(View), typeof(SubTitleView), null, BindingMode.OneWay);
        public static readonly BindableProperty ContentLayoutPaddingProperty = BindableProperty.Create(nameof(ContentLayoutPadding), typeof(Thickness), typeof(SubTitleView), null, BindingMode.OneWay);

        public View ContentLayout
        {
			get { return (View)GetValue(ContentLayoutProperty); }
			set { SetValue(ContentLayoutProperty, value); }
        }

        public Thickness ContentLayoutPadding
        {
			get { return (Thickness)GetValue(ContentLayoutPaddingProperty); }
			set { SetValue(ContentLayoutPaddingProperty, value); }
        }

		public SubTitleView()
        {
            // Builds the elements declared in the XAML; they are not available until this call
            // returns.
            InitializeComponent();
		}
	}
}
