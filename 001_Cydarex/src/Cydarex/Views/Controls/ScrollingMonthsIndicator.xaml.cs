/*
 * Shows a horizontally scrolling row of month indicator items that marks one item as selected and
 * shows left and right arrows when there is more to scroll. Setting ItemSource rebuilds the row as
 * a one-row grid with one column per item, and each item view gets the shared tap command. A tap
 * runs the default command, which sets SelectedIndex. That flags the matching model as selected,
 * clears the others and scrolls its view into sight. ItemSource must be set before SelectedIndex,
 * because selection reads both the list and the grid built from it.
 */
using Cydarex.Models.ItemModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScrollingMonthsIndicator : AbsoluteLayout
    {
        public ScrollingMonthsIndicator()
        {
            InitializeComponent();
            // Both handlers keep the arrows in sync: one after the user scrolls, the other after a
            // resize changes whether the content overflows.
            scrollView.Scrolled += ScrollView_Scrolled;
            scrollView.SizeChanged += ScrollView_SizeChanged;
        }

        public static readonly BindableProperty ItemSourceProperty =
            BindableProperty.Create(nameof(ItemSource), typeof(List<CarouselSelectedIndicatorItemModel>),
                typeof(ScrollingMonthsIndicator), null, BindingMode.TwoWay, null, OnItemSourceChanged);

        private void ScrollView_SizeChanged(object sender, EventArgs e)
        {
            // The right arrow shows only when the content is wider than the viewport. The left
            // arrow shows whenever the view is already scrolled away from the start.
            var hasToScroll = scrollView.ContentSize.Width > scrollView.Width;
            rightArrow.IsVisible = hasToScroll;
            leftArrow.IsVisible = !scrollView.ScrollX.Equals(0);
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (Children is null || !Children.Any())
                return;
            leftArrow.IsVisible = !e.ScrollX.Equals(0);

            // For example, content 500 wide in a 300-wide view gives scrollEnd 200, so the right
            // arrow hides once ScrollX reaches 200.
            var scrollEnd = scrollView.ContentSize.Width - scrollView.Width;
            var showRightArrow = scrollEnd > e.ScrollX;

            rightArrow.IsVisible = showRightArrow;
        }

        private static void OnItemSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ScrollingMonthsIndicator)bindable;
            // A null or empty list leaves the previous content in place instead of clearing it.
            if (control.ItemSource == null || !control.ItemSource.Any())
                return;

            var grid = new Grid()
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition(){Height = GridLength.Auto},
                },
                ColumnSpacing = 10
            };

            var i = 0;
            // The grid is attached to the first ScrollView child. If there is none, the grid is
            // built but never shown.
            if (!(control.Children
                .FirstOrDefault(c => c is ScrollView) is ScrollView scrollView))
                return;
            foreach (var item in control.ItemSource)
            {
                // Columns are added in list order, so grid child i matches ItemSource[i].
                // OnSelectedIndexChanged relies on this.
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                var indicatorItem = new MonthsIndicatorItemView()
                {
                    IndicatorTappedCommand = control.IndicatorTappedCommand,
                    BindingContext = item,
                };
                Grid.SetRow(indicatorItem, 0);
                Grid.SetColumn(indicatorItem, i);
                grid.Children.Add(indicatorItem);
                i++;
            }

            scrollView.Content = grid;
        }

        public List<CarouselSelectedIndicatorItemModel> ItemSource
        {
            get => (List<CarouselSelectedIndicatorItemModel>)GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        public static readonly BindableProperty IndicatorTappedCommandProperty =
            BindableProperty.Create(nameof(IndicatorTappedCommand), typeof(ICommand),
                typeof(ScrollingMonthsIndicator), null, BindingMode.TwoWay, null, null, null, null,
                GetDefaultIndicatorTappedCommand);

        /// <summary>
        /// Creates the command lazily per control, since its setter is private. An item not in
        /// ItemSource gets IndexOf -1, which the selection handler ignores.
        /// </summary>
        private static object GetDefaultIndicatorTappedCommand(BindableObject bindable)
        {
            return new Command<CarouselSelectedIndicatorItemModel>(
                selectedIndicatorItem =>
                {
                    var control = (ScrollingMonthsIndicator)bindable;
                    var index = control.ItemSource.IndexOf(selectedIndicatorItem);
                    control.SelectedIndex = index;
                });
        }

        public ICommand IndicatorTappedCommand
        {
            get => (ICommand)GetValue(IndicatorTappedCommandProperty);
            private set => SetValue(IndicatorTappedCommandProperty, value);
        }

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int),
                typeof(ScrollingMonthsIndicator), null, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ScrollingMonthsIndicator)bindable;
            if (control.ItemSource == null || !control.ItemSource.Any())
                return;

            // A negative index changes nothing, including the selection flags.
            if (control.SelectedIndex < 0)
                return;
            var index = control.SelectedIndex >= 0 ? control.SelectedIndex : 0;
            var selectedIndicatorItem = control.ItemSource[index];
            selectedIndicatorItem.IsSelected = true;

            // Items are matched by Text, so an item whose Text equals the selected one's stays
            // unchanged.
            var otherItems = control.ItemSource.Where(c => c.Text != selectedIndicatorItem.Text);
            foreach (var otherItem in otherItems)
            {
                otherItem.IsSelected = false;
            }

            // Assumes the grid built in OnItemSourceChanged is the scroll view's content.
            var grid = control.scrollView.Children[0] as Grid;
            var child = grid.Children[control.SelectedIndex];
            if (child is MonthsIndicatorItemView monthsIndicatorItemView)
            {
                control.scrollView.ScrollToAsync(monthsIndicatorItemView, ScrollToPosition.MakeVisible, true);
            }
        }
    }
}
