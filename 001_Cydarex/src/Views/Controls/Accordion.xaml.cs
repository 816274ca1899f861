/*
 * A collapsible view that shows a header and a content section, with both views supplied through
 * bindable properties. Both DefaultShowContent's change callback and TitleTapped go through
 * ShowContent, which sets the chevron text, the content's visibility and the _isContentShown flag
 * together so they stay in step.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Accordion : ContentView
    {
        #region Constants 
        
        #region Bindable properties 
        public static readonly BindableProperty HeaderContentViewProperty =
        BindableProperty.Create(nameof(HeaderContentView), typeof(View), typeof(Accordion));
        public static readonly BindableProperty AccordionContentViewProperty =
        BindableProperty.Create(nameof(AccordionContentView), typeof(View), typeof(Accordion));
        /// <summary>
        /// The default is false, and the change callback runs only when the value actually changes,
        /// so setting it to false at first leaves the state untouched.
        /// </summary>
        public static readonly BindableProperty DefaultShowContentProperty =
        BindableProperty.Create(nameof(DefaultShowContent), typeof(bool), typeof(Accordion),
            propertyChanged: OnDefaultShowContentChanged);
        #endregion 

        #endregion 

        #region Fields
        
        /// <summary>
        /// Starts false to match DefaultShowContent's default, and tracks the state that
        /// TitleTapped flips.
        /// </summary>
        bool _isContentShown = false;
        #endregion

        #region Constructors

        public Accordion()
        {
            InitializeComponent();
        }
        #endregion


        #region Public Properties
        public View HeaderContentView
        {
            get => (View)GetValue(HeaderContentViewProperty);
            set => SetValue(HeaderContentViewProperty, value);
        }
        public View AccordionContentView
        {
            get => (View)GetValue(AccordionContentViewProperty);
            set => SetValue(AccordionContentViewProperty, value);
        }
        static void OnDefaultShowContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is bool val)
            {
                var accordion = bindable as Accordion;
                accordion.ShowContent(val);
            }
        }
        public bool DefaultShowContent
        {
            get => (bool)GetValue(DefaultShowContentProperty);
            set => SetValue(DefaultShowContentProperty, value);
        }
        #endregion
        /// <summary>
        /// Shows ChevronUp while the content is open and ChevronDown while it is closed, reading
        /// the glyph from app resources on every call.
        /// </summary>
        void ShowContent(bool show)
        {
            _indicatorIcon.Text = show ? App.GetResource<string>("ChevronUp") : App.GetResource<string>("ChevronDown");
            _accordionViewContent.IsVisible = show;
            _isContentShown = show;
        }
        void TitleTapped(object sender, EventArgs e)
        {
            // The flag is toggled rather than read from IsVisible, so each tap reverses the last
            // ShowContent call.
            var showContent = !_isContentShown;
            ShowContent(showContent);
        }

    }
}
