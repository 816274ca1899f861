/*
 * Builds the page's announcement feed, where each list item is drawn as a bordered card from a
 * template attached to the list in the constructor. Inside each card, text fields bind to the
 * item, while the read-more, image-tap and image-loaded commands bind to the page's BindingContext
 * and receive the item as their parameter. Whether the image is shown follows ImageUrl, and the
 * image's frame follows the image, so cards without a picture drop the bordered box.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cydarex.Models;
using Cydarex.Models.ItemModels;
using Cydarex.Views.Controls;

namespace Cydarex.Views.Pages
{
	public partial class FootfallSummaryPage : ContentPage
	{
        public FootfallSummaryPage()
        {
            // This must run before the next line, because the XAML-generated _announcementsList
            // field is only assigned inside InitializeComponent.
            InitializeComponent();
            _announcementsList.ItemTemplate = AnnouncementTemplate;
        }

        #region Template
        /// <summary>
        /// Returns the template for an announcement list item
        /// </summary>
        DataTemplate AnnouncementTemplate
        {
            // Each read of this property creates a new DataTemplate. The list calls the factory
            // once for each cell it realizes, so every card gets its own controls and gesture
            // recognizers.
            get
            {
                return new DataTemplate(() =>
                {
                    Label elapsedTimeLabel = new Label
                    {
                        TextColor = (Color)Application.Current.Resources["DarkGray2"],
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        FontSize = (double)Application.Current.Resources["SmallFontSize"]
                    };
                    // Binds to ElapsedTimeText on the list item, because inside a cell the
                    // BindingContext is the item and not the page.
                    elapsedTimeLabel.SetBinding(Label.TextProperty, "ElapsedTimeText");

                    CustomHtmlLabel htmlLabel = new CustomHtmlLabel
                    {
                        TextColor = (Color)Application.Current.Resources["DarkGray2"],
                        FontSize = (double)Application.Current.Resources["SmallFontSize"],
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalOptions = LayoutOptions.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        CharacterSpacing = 0,
                        Padding = new Thickness(0)
                    };
                    htmlLabel.SetBinding(Label.TextProperty, "ListItemPostText");

                    TapGestureRecognizer readMoreTapGesture = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };
                    // With source set to the page, the path reaches the page's BindingContext and
                    // its ReadMoreCommand instead of the item's. Binding "." then passes the whole
                    // item as the parameter, so one command can serve every card.
                    readMoreTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ReadMoreCommand", source: this));
                    readMoreTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                    Label readMoreLabel = new Label
                    {
                        Text = "Read More...",
                        TextColor = (Color)Application.Current.Resources["Primary4"],
                        TextDecorations = TextDecorations.Underline,
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = (double)Application.Current.Resources["SmallFontSize"],
                        GestureRecognizers = {
                            readMoreTapGesture
                        }
                    };
                    // The "Read More..." link shows only while the item's ShowReadMore is true.
                    readMoreLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowReadMore");

                    // The placeholder image shows during the loading delay and while loading, and
                    // DownsampleToViewSize decodes the picture at the view's size rather than at
                    // full resolution.
                    CustomCachedImage cachedImage = new CustomCachedImage
                    {
                        Aspect = Aspect.AspectFill,
                        LoadingDelay = 1000,
                        LoadingPlaceholder = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("img_placeholder.png") as ImageSource,
                        DownsampleToViewSize = true
                    };
                    // Visibility comes from ImageUrl through the NullValueVisibilityConverter
                    // resource. The "as" cast gives a null converter if that resource is not an
                    // IValueConverter.
                    cachedImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                        "ImageUrl",
                        converter: Application.Current.Resources["NullValueVisibilityConverter"] as IValueConverter));
                    cachedImage.SetBinding(VisualElement.IsEnabledProperty, "ImageLoaded");
                    cachedImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageUrl");
                    // Same page-level pattern as the read-more tap: the load command comes from
                    // the page's BindingContext and receives the item as its parameter.
                    cachedImage.SetBinding(CustomCachedImage.ImageLoadedCommandProperty, new Binding("BindingContext.ImageFinishedLoadingCommand", source: this));
                    cachedImage.SetBinding(CustomCachedImage.ImageLoadedCommandParameterProperty, new Binding("."));

                    TapGestureRecognizer imageTapGesture = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };
                    // Image taps go to the page's ImageTappedCommand with the tapped item, the
                    // same way as the read-more tap.
                    imageTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ImageTappedCommand", source: this));
                    imageTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                    Frame imageFrame = new Frame
                    {
                        Margin = new Thickness(0, 10),
                        Padding = new Thickness(2),
                        BorderColor = (Color)Application.Current.Resources["LightGray2"],
                        GestureRecognizers = {
                            imageTapGesture
                        },
                        Content = new AspectRatioContainer
                        {
                            AspectRatio = 0.6,
                            Content = cachedImage
                        }
                    };
                    // The frame copies the image's IsVisible, so when the image is hidden its
                    // border, padding and 10-unit vertical margin also leave the layout.
                    imageFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: cachedImage));

                    Label createdDateLabel = new Label
                    {
                        Margin = new Thickness(0, 10, 0, 0),
                        HorizontalOptions = LayoutOptions.End,
                        TextColor = (Color)Application.Current.Resources["DarkGray2"],
                        FontSize = (double)Application.Current.Resources["SmallFontSize"]
                    };
                    createdDateLabel.SetBinding(Label.TextProperty, "CreatedDateTime");

                    // The outer margin depends on the platform. iOS gets 0 left, 10 top, 4 right
                    // and 10 bottom; Android gets 0 horizontally and 10 vertically; any other
                    // platform gets a default Thickness of all zeros. The order of the StackLayout
                    // children sets the top-to-bottom order of the card.
                    ContentView contentView = new ContentView
                    {
                        BackgroundColor = Color.White,
                        Content = new Frame
                        {
                            BorderColor = (Color)Application.Current.Resources["LightGray2"],
                            CornerRadius = 6,
                            Margin = Device.RuntimePlatform == Device.iOS
                                ? new Thickness(0, 10, 4, 10)
                                : Device.RuntimePlatform == Device.Android
                                    ? new Thickness(0, 10)
                                    : default(Thickness),
                            HasShadow = false,
                            Padding = new Thickness(15),
                            Content = new StackLayout
                            {
                                Spacing = 10,
                                Children = {
                                    elapsedTimeLabel,
                                    htmlLabel,
                                    readMoreLabel,
                                    imageFrame,
                                    createdDateLabel
                                }
                            }
                        }
                    };
                    // The ContentView with its white background is the root of each cell, and the
                    // bordered Frame sits inside it.
                    return contentView;
                });
            }
        }
        #endregion
    }
}
