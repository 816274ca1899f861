/*
 * Shows an avatar image with a placeholder when no image is set, plus a round verification badge
 * and an optional pending caption. State lives in bindable properties, so values can come from
 * bindings. Change callbacks for the image, the badge size and the verification status push values
 * straight into named children of the XAML layout. The two placeholder colors get their defaults
 * from app resources when an instance first needs them. The tap command, its parameter, the view
 * size, the placeholder size and the show-status flag only store values for the layout to bind.
 */
using System.Windows.Input;
using Cydarex.Enums;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public  partial class AvatarImageView : ContentView
    {
        /// <summary>
        /// Changing the image reruns the placeholder check, so the placeholder and the real image
        /// stay in step.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(AvatarImageView), default(ImageSource), 
            BindingMode.OneWay, default, OnImageChanged);
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(AvatarImageView), 
            default(ImageSource), BindingMode.OneWay, default);
        public static readonly BindableProperty TapCommandParameterProperty = BindableProperty.Create(nameof(TapCommandParameter), typeof(object), typeof(AvatarImageView), 
            default(ImageSource), BindingMode.OneWay, default);
        public static readonly BindableProperty ViewSizeProperty = BindableProperty.Create(nameof(ViewSize), typeof(double), typeof(AvatarImageView), 
            default, BindingMode.OneWay, default);
        public static readonly BindableProperty DefaultImageIconSizeProperty = BindableProperty.Create(nameof(DefaultImageSize), typeof(double), typeof(AvatarImageView), 
            default, BindingMode.OneWay, default);
        /// <summary>
        /// Changing this size resizes the badge and its ring together; see the callback below.
        /// </summary>
        public static readonly BindableProperty VerificationStatusIconSizeProperty = BindableProperty.Create(nameof(VerificationStatusIconSize), typeof(double), typeof(AvatarImageView), 
            default, BindingMode.OneWay, default, OnVerificationStatusIconSizeChanged);
        /// <summary>
        /// The change callback runs only when the new value differs from the current one. Setting
        /// the enum's default value on a fresh instance therefore leaves the badge as the XAML
        /// declared it.
        /// </summary>
        public static readonly BindableProperty VerificationStatusProperty = BindableProperty.Create(nameof(VerificationStatus), typeof(ProfileVerificationStatus), typeof(AvatarImageView), 
            default, BindingMode.OneWay, default, OnVerificationStatusChanged);
        public static readonly BindableProperty ShowStatusProperty = BindableProperty.Create(nameof(ShowStatus), typeof(bool), typeof(AvatarImageView), false, 
            BindingMode.OneWay, default);
        /// <summary>
        /// These two use default value creators instead of fixed defaults, so the color resource is
        /// read for each instance at the time the default is needed, not when the type loads.
        /// </summary>
        public static readonly BindableProperty DefaultImageColorProperty = BindableProperty.Create(nameof(DefaultImageColor), typeof(Color), typeof(AvatarImageView),
            default, BindingMode.OneWay, default, default, default, default, OnGetDefaultColorOfDefaultImage);
        public static readonly BindableProperty DefaultImageBGColorProperty = BindableProperty.Create(nameof(DefaultImageBGColor), typeof(Color), typeof(AvatarImageView),
            default, BindingMode.OneWay, default, default, default, default, OnGetDefaultBGColorOfDefaultImage);
        /// <summary>
        /// Defaults to true, so a pending status shows its caption unless a consumer turns it off.
        /// </summary>
        public static readonly BindableProperty ShowPendingTextProperty = BindableProperty.Create(nameof(ShowPendingText), typeof(bool), typeof(AvatarImageView), true,
            BindingMode.OneWay, default);

        /// <summary>
        /// The property callbacks write to children created by InitializeComponent, such as
        /// defaultImg, img and VerificationIconFrame.
        /// </summary>
        public AvatarImageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The placeholder shows when the source is null or reports IsEmpty. For example, clearing
        /// Image to null makes defaultImg visible again.
        /// </summary>
        private static void OnImageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as AvatarImageView;
            view.defaultImg.IsVisible = view?.Image == null || view.Image.IsEmpty;
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }
        public object TapCommandParameter
        {
            get => GetValue(TapCommandParameterProperty);
            set => SetValue(TapCommandParameterProperty, value);
        }

        public double ViewSize
        {
            get => (double)GetValue(ViewSizeProperty);
            set => SetValue(ViewSizeProperty, value);
        }

        public double DefaultImageSize
        {
            get => (double)GetValue(DefaultImageIconSizeProperty);
            set => SetValue(DefaultImageIconSizeProperty, value);
        }


        /// <summary>
        /// Only a positive double is applied; zero, negative and other values leave the badge
        /// unchanged.
        /// </summary>
        private static void OnVerificationStatusIconSizeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as AvatarImageView;
            if(newValue is double verificationIconSize && verificationIconSize>0)
            {
                // Traced with a size of 20: the inner corner radius is 10, the ring grows by 6 to
                // 26 by 26 with radius 13, and the glyph font is 10. Half-size radii keep both
                // frames circular.
                view.VerificationIconFrame.CornerRadius = (float)verificationIconSize / 2f;
                double verificationFrameBackgroundSize = verificationIconSize + 6;
                view.VerificationIconFrameBackground.HeightRequest = verificationFrameBackgroundSize;
                view.VerificationIconFrameBackground.WidthRequest = verificationFrameBackgroundSize;
                view.VerificationIconFrameBackground.CornerRadius = (float)verificationFrameBackgroundSize / 2f;
                // Sizes of 10 or less give a glyph font size of zero or below.
                view.VerificationIconLabel.FontSize = verificationIconSize - 10;
            }
        }
        public double VerificationStatusIconSize
        {
            get => (double)GetValue(VerificationStatusIconSizeProperty);
            set => SetValue(VerificationStatusIconSizeProperty, value);
        }

        private static void OnVerificationStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as AvatarImageView;
            // The status is read back from the property rather than taken from newValue, so both
            // give the same value here.
            ProfileVerificationStatus? verificationStatus = view?.VerificationStatus;
            var verificationColor = App.GetResource<Color>("Green2");
            var pendingColor = App.GetResource<Color>("Blue1");
            // A pending avatar is drawn at half opacity. Any status other than Verified gets the
            // blue color and the clock glyph.
            view.img.Opacity = verificationStatus == ProfileVerificationStatus.Pending ? 0.5 : 1;
            view.VerificationIconFrame.BackgroundColor = verificationStatus == ProfileVerificationStatus.Verified ? verificationColor : pendingColor;
            // The glyph text comes from string resources, which are rendered in the font family
            // set here.
            view.VerificationIconLabel.FontFamily = "FA-S";
            view.VerificationIconLabel.Text = verificationStatus == ProfileVerificationStatus.Verified ? App.GetResource<string>("Check") : App.GetResource<string>("SimpleClock");
            // ShowPendingText is read only when the status changes, so a later change to it alone
            // does not update the caption.
            view.pendingLabel.IsVisible = verificationStatus == ProfileVerificationStatus.Pending && view.ShowPendingText;
        }
        public ProfileVerificationStatus VerificationStatus
        {
            get => (ProfileVerificationStatus)GetValue(VerificationStatusProperty);
            set => SetValue(VerificationStatusProperty, value);
        }

        public bool ShowStatus
        {
            get => (bool)GetValue(ShowStatusProperty);
            set => SetValue(ShowStatusProperty, value);
        }

        /// <summary>
        /// This returns the resource color used when DefaultImageColor was never set.
        /// </summary>
        private static object OnGetDefaultColorOfDefaultImage(BindableObject bindable)
        {
            var defaultBackgroundColor = App.GetResource<Color>("DarkGray5");
            return defaultBackgroundColor;
        }
        public Color DefaultImageColor
        {
            get => (Color)GetValue(DefaultImageColorProperty);
            set => SetValue(DefaultImageColorProperty, value);
        }

        /// <summary>
        /// This returns the background color used when DefaultImageBGColor was never set.
        /// </summary>
        private static object OnGetDefaultBGColorOfDefaultImage(BindableObject bindable)
        {
            var defaultBackgroundColor = App.GetResource<Color>("LightGray4");
            return defaultBackgroundColor;
        }
        public Color DefaultImageBGColor
        {
            get => (Color)GetValue(DefaultImageBGColorProperty);
            set => SetValue(DefaultImageBGColorProperty, value);
        }

        public bool ShowPendingText
        {
            get => (bool)GetValue(ShowPendingTextProperty);
            set => SetValue(ShowPendingTextProperty, value);
        }
    }
}
