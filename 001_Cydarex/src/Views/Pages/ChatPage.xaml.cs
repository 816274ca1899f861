/*
 * Builds the chat page in code: a header, a search box and a pull-to-refresh chat list, with
 * error, empty and busy views bound to the binding context.
 */
using Cydarex.Behaviors;
using Cydarex.Constants;
using Cydarex.Views.Controls;
using Cydarex.Views.Converters;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatPage : ContentPage
    {
        /// <summary>
        /// Set first, so the new-chat tap's binding can reach the page's own BindingContext.
        /// </summary>
        private ChatPage _thisPage;

        private void InitializeComponent()
        {
            _thisPage = this;
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("_thisPage", this);

            var appResources = Application.Current.Resources;

            var titleLabelStyle = new Style(typeof(Label))
            {
                BasedOn = (Style)appResources["LabelBold"]
            };

            var regularLabelStyle = new Style(typeof(Label));
            regularLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = appResources["RegularFontSize"] });
            regularLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["DarkGray2"] });

            var smallLabelStyle = new Style(typeof(Label));
            smallLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = appResources["SmallFontSize"] });
            smallLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["DarkGray2"] });

            var styles = new ResourceDictionary();
            styles.Add("titleLabel", titleLabelStyle);
            styles.Add("regularLabel", regularLabelStyle);
            styles.Add("smallLabel", smallLabelStyle);

            var inverseBoolConverter = new InverseBoolConverter();

            SetValue(TrackPageVisitBehavior.PageNameProperty, "Chat Page");
            Style = (Style)appResources["MainContentPage"];
            Resources.Add(styles);
            Resources.Add("InverseBoolConverter", inverseBoolConverter);

            var rootGrid = new Grid
            {
                Padding = (Thickness)appResources["PagePadding"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,Auto,*"));

            // Navigation bar
            var headerGrid = new Grid
            {
                Margin = new Thickness(0, 20)
            };
            Grid.SetRow(headerGrid, 0);
            headerGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*,Auto"));

            var backLabel = new Label
            {
                Style = (Style)appResources["BackIconFont"],
                Margin = new Thickness(5, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(backLabel, 0);
            backLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.5);
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigationBackCommand"));
            backLabel.GestureRecognizers.Add(backTap);
            headerGrid.Children.Add(backLabel);

            var titleLabel = new Label
            {
                Text = "Messages",
                AutomationId = "navigationBarTitleLabel",
                Style = titleLabelStyle,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titleLabel, 1);
            headerGrid.Children.Add(titleLabel);

            var writeLabel = new Label
            {
                Style = (Style)appResources["WriteIconFont"],
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(writeLabel, 2);
            writeLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.5);
            var writeTap = new TapGestureRecognizer();
            writeTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AddChatCommand", source: _thisPage));
            writeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            writeLabel.GestureRecognizers.Add(writeTap);
            headerGrid.Children.Add(writeLabel);

            rootGrid.Children.Add(headerGrid);

            // Search bar
            var searchFrame = new Frame
            {
                CornerRadius = 10f,
                Padding = new Thickness(2),
                Margin = new Thickness(0),
                BackgroundColor = (Color)appResources["LightGray4"]
            };
            Grid.SetRow(searchFrame, 1);

            var searchGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,Auto"));

            var searchInputGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchInputGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,Auto"));

            var searchEditor = new EditorControl
            {
                Keyboard = Keyboard.Text,
                IsSpellCheckEnabled = true,
                IsTextPredictionEnabled = true,
                Placeholder = "Search",
                BackgroundColor = (Color)appResources["LightGray4"]
            };
            Grid.SetColumn(searchEditor, 0);
            searchEditor.SetBinding(Editor.TextProperty, new Binding("Search"));
            searchInputGrid.Children.Add(searchEditor);

            var deleteSearchLabel = new Label
            {
                Style = (Style)appResources["DeleteIconFont"],
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(10, 0)
            };
            Grid.SetColumn(deleteSearchLabel, 1);
            deleteSearchLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasSearch"));
            deleteSearchLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.5);
            var deleteSearchTap = new TapGestureRecognizer();
            deleteSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DeleteSearchCommand"));
            deleteSearchLabel.GestureRecognizers.Add(deleteSearchTap);
            searchInputGrid.Children.Add(deleteSearchLabel);

            searchGrid.Children.Add(searchInputGrid);

            var searchLabel = new Label
            {
                Style = (Style)appResources["SearchIconFont"],
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(5, 0)
            };
            Grid.SetColumn(searchLabel, 1);
            searchLabel.SetValue(TouchEffect.PressedOpacityProperty, 0.5);
            var searchTap = new TapGestureRecognizer();
            searchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SearchChatCommand"));
            searchLabel.GestureRecognizers.Add(searchTap);
            searchGrid.Children.Add(searchLabel);

            searchFrame.Content = searchGrid;
            rootGrid.Children.Add(searchFrame);

            // Chat list
            var mainLayout = new AbsoluteLayout
            {
                Style = (Style)appResources["MainLayout"]
            };
            Grid.SetRow(mainLayout, 2);

            var refreshView = new RefreshView
            {
                RefreshColor = (Color)appResources["Black"],
                BackgroundColor = (Color)appResources["White"]
            };
            AbsoluteLayout.SetLayoutBounds(refreshView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(refreshView, AbsoluteLayoutFlags.All);
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
            refreshView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsPullToRefreshEnabled"));
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshPageCommand"));

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            var contentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            contentGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*"));

            var errorMessageView = new ErrorMessageView
            {
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(errorMessageView, 0);
            errorMessageView.SetBinding(ErrorMessageView.PopUpParamProperty, new Binding("DialogParam"));
            errorMessageView.SetValue(ErrorMessageView.FriendlyErrorMessageProperty, ErrorMessageConstants.MessageGenericPullRetry);
            contentGrid.Children.Add(errorMessageView);

            var listLayout = new StackLayout
            {
                Margin = new Thickness(0, 5),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(listLayout, 1);

            var chatList = new CollectionView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            chatList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("ChatItemList"));

            var chatItemTemplate = new DataTemplate();
            var chatItemTemplateLoader = new ChatItemTemplate
            {
                parentValues = new object[] { chatItemTemplate, chatList, listLayout, contentGrid, scrollView, refreshView, mainLayout, rootGrid, this },
                root = this
            };
            ((IDataTemplate)chatItemTemplate).LoadTemplate = chatItemTemplateLoader.LoadDataTemplate;
            chatList.ItemTemplate = chatItemTemplate;

            var emptyLayout = new StackLayout
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            emptyLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy", converter: inverseBoolConverter));

            var emptyLabel = new Label
            {
                Text = "No chat data",
                HorizontalTextAlignment = TextAlignment.Center,
                Style = titleLabelStyle
            };
            emptyLayout.Children.Add(emptyLabel);

            chatList.EmptyView = new ContentView
            {
                Content = emptyLayout
            };

            listLayout.Children.Add(chatList);
            contentGrid.Children.Add(listLayout);
            scrollView.Content = contentGrid;
            refreshView.Content = scrollView;
            mainLayout.Children.Add(refreshView);

            var busyIndicator = new BusyIndicator();
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(0.5, 0.6, -1, -1));
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.PositionProportional);
            busyIndicator.SetBinding(BusyIndicator.IsBusyProperty, new Binding("IsBusy"));
            busyIndicator.SetValue(BusyIndicator.MessageProperty, ErrorMessageConstants.MessageGettingThingsReady);
            mainLayout.Children.Add(busyIndicator);

            rootGrid.Children.Add(mainLayout);

            Content = rootGrid;
        }
    }
}
