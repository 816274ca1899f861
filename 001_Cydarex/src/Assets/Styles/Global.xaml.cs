/*
 * Builds the app's shared styles in code: merges the color, font and icon dictionaries, then adds
 * implicit styles per control type and keyed styles. Style values come through StaticResource,
 * which looks keys up while each style is constructed, so the merged dictionaries are added first.
 */
using PanCardView;
using Cydarex.Constants;
using Cydarex.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Assets.Styles
{
    public partial class Global : ResourceDictionary
    {
        public Global()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            MergedDictionaries.Add(new Colors());
            MergedDictionaries.Add(new Fonts());
            MergedDictionaries.Add(new LabelIcons());

            Add(new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 0d }
                }
            });

            Add(new Style(typeof(Grid))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0) },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = Grid.RowSpacingProperty, Value = 0d },
                    new Setter { Property = Grid.ColumnSpacingProperty, Value = 0d }
                }
            });

            Add(new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                    new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = CreateOpacityStates(0.5) }
                }
            });

            Add(new Style(typeof(IconBoxView))
            {
                Setters =
                {
                    new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = CreateOpacityStates(0.5) }
                }
            });

            Add(new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("Primary4") },
                    new Setter { Property = Button.TextColorProperty, Value = StaticResource("White") },
                    new Setter { Property = Button.FontFamilyProperty, Value = "NS-B" },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 12 },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 1d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = StaticResource("ButtonHeight") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Button.TextTransformProperty, Value = TextTransform.None },
                    new Setter { Property = Button.FontSizeProperty, Value = StaticResource("SmallFontSize") },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = StaticResource("ButtonWidth") },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(3) },
                    new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = CreateOpacityStates(0.5) }
                }
            });

            Add(new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = StaticResource("RegularFontSize") },
                    new Setter { Property = Label.TextColorProperty, Value = StaticResource("DarkGray2") },
                    new Setter { Property = Label.FontFamilyProperty, Value = "NS-R" },
                    new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = CreateOpacityStates(0.5) }
                }
            });

            Add(new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.FontSizeProperty, Value = StaticResource("RegularFontSize") },
                    new Setter { Property = Entry.FontFamilyProperty, Value = "NS-R" }
                }
            });

            Add(new Style(typeof(ContentPage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("White") }
                }
            });

            Add(new Style(typeof(NavigationPage))
            {
                Setters =
                {
                    new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = NavigationPage.BarTextColorProperty, Value = Color.Black }
                }
            });

            var editorNormalState = new VisualState
            {
                Name = "Normal",
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("White") },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 1d }
                }
            };
            var editorDisabledState = new VisualState
            {
                Name = "Disabled",
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("LightGray") },
                    new Setter { Property = VisualElement.OpacityProperty, Value = 0.4 }
                }
            };
            var editorStates = new VisualStateGroup { Name = "CommonStates" };
            editorStates.States.Add(editorNormalState);
            editorStates.States.Add(editorDisabledState);

            Add(new Style(typeof(EditorControl))
            {
                Setters =
                {
                    new Setter { Property = Editor.AutoSizeProperty, Value = EditorAutoSizeOption.TextChanges },
                    new Setter { Property = Editor.IsTextPredictionEnabledProperty, Value = false },
                    new Setter { Property = InputView.IsSpellCheckEnabledProperty, Value = false },
                    new Setter { Property = Editor.TextColorProperty, Value = StaticResource("Black") },
                    new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { editorStates } }
                }
            });

            Add(new Style(typeof(RefreshView))
            {
                Setters =
                {
                    new Setter { Property = RefreshView.RefreshColorProperty, Value = StaticResource("Black") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("White") }
                }
            });

            Add(new Style(typeof(Switch))
            {
                Setters =
                {
                    new Setter { Property = Switch.OnColorProperty, Value = StaticResource("LightGray2") },
                    new Setter { Property = Switch.ThumbColorProperty, Value = StaticResource("Primary4") }
                }
            });

            Add("carouselViewStyle", new Style(typeof(PanCardView.CarouselView))
            {
                Setters =
                {
                    new Setter
                    {
                        Property = CardsView.IsAutoNavigatingAnimationEnabledProperty,
                        Value = OnPlatform(CardsView.IsAutoNavigatingAnimationEnabledProperty, false, true)
                    },
                    new Setter
                    {
                        Property = CardsView.IsPanInteractionEnabledProperty,
                        Value = OnPlatform(CardsView.IsPanInteractionEnabledProperty, true, false)
                    },
                    new Setter { Property = CardsView.IsCyclicalProperty, Value = false },
                    new Setter { Property = CardsView.IsVerticalSwipeEnabledProperty, Value = false }
                }
            });

            Add("LabelBold", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = StaticResource("RegularFontSize") },
                    new Setter { Property = Label.TextColorProperty, Value = StaticResource("DarkGray2") },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.FontFamilyProperty, Value = "NS-B" },
                    new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = CreateOpacityStates(0.5) }
                }
            });

            Add("PageHeaderLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = StaticResource("LargeFontSize") },
                    new Setter { Property = Label.TextColorProperty, Value = StaticResource("Primary4") }
                }
            });

            Add("RetailerNameHeader", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = "NS-B" },
                    new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Label.TextColorProperty, Value = StaticResource("Primary4") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            Add("NoInternetMessageLabel", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextProperty, Value = ErrorMessageConstants.MessageNoInternetConnectivityForPages },
                    new Setter { Property = Label.TextColorProperty, Value = StaticResource("Primary4") },
                    new Setter { Property = Label.FontSizeProperty, Value = StaticResource("MediumFontSize") }
                }
            });

            Add("MainContentPage", new Style(typeof(ContentPage))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("White") },
                    new Setter { Property = Page.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, Value = true }
                }
            });

            Add("HorizontalBarBoxView", new Style(typeof(BoxView))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("DarkGray") },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            });

            Add("MainLayout", new Style(typeof(AbsoluteLayout))
            {
                Setters =
                {
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0) },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 15, 0, 0) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand }
                }
            });

            Add("FrameInput", new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(2) },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 5f }
                }
            });

            Add("PopupDialogMainFrame", new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(25, 0) },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 8f },
                    new Setter { Property = Layout.PaddingProperty, Value = new Thickness(15) }
                }
            });

            Add("NORTEDORHomeImageStyle", CreateImageStyle("nortedor_logo"));
            Add("DefaultHomeImageStyle", CreateImageStyle("logo"));
            Add("NORTEDORLogoImageStyle", CreateImageStyle("renvivel_logo"));
            Add("DefaultLogoImageStyle", CreateImageStyle("logo"));

            Add("LightButtonStyle", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.TextColorProperty, Value = StaticResource("Primary4") },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = StaticResource("White") },
                    new Setter { Property = Button.FontFamilyProperty, Value = "NS-B" },
                    new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
                    new Setter { Property = Button.BorderWidthProperty, Value = 2d },
                    new Setter { Property = Button.BorderColorProperty, Value = StaticResource("Primary4") },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 12 },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = StaticResource("ButtonHeight") },
                    new Setter { Property = Button.FontSizeProperty, Value = StaticResource("SmallFontSize") },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(3) }
                }
            });
        }

        private object StaticResource(string key)
        {
            // A key found neither here nor in the application resources makes the indexer throw.
            return TryGetValue(key, out var value) ? value : Application.Current.Resources[key];
        }

        private static object OnPlatform(BindableProperty property, bool androidValue, bool iOSValue)
        {
            // Platforms other than Android and iOS get the property's default, and both passed
            // values are ignored.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return androidValue;
                case Device.iOS:
                    return iOSValue;
                default:
                    return property.DefaultValue;
            }
        }

        /// <summary>
        /// Each call builds a fresh list, so no two styles share one state group; Disabled sets the
        /// given opacity and Normal restores 1.
        /// </summary>
        private static VisualStateGroupList CreateOpacityStates(double disabledOpacity)
        {
            var normal = new VisualState { Name = "Normal" };
            normal.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });

            var disabled = new VisualState { Name = "Disabled" };
            disabled.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = disabledOpacity });

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(normal);
            commonStates.States.Add(disabled);

            return new VisualStateGroupList { commonStates };
        }

        private static Style CreateImageStyle(string source)
        {
            return new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit },
                    new Setter { Property = Image.SourceProperty, Value = ImageSource.FromFile(source) }
                }
            };
        }
    }
}
