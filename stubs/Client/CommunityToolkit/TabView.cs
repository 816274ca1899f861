// Stand-in for Xamarin.CommunityToolkit (Xamarin.CommunityToolkit.UI.Views): TabView and TabViewItem. A TabView holds
// its TabViewItems (XAML children); each item shows a header (its ControlTemplate, else a label of its Text) and owns
// one Content view. The logical children are the headers, then the selected item's Content, so the text screen shows
// the tab titles and the open tab. Tapping a header selects its item. Exactly one item is IsSelected (TwoWay-bound by
// the app): selecting an item (tap, IsSelected = true or SelectedIndex) clears the others.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Only Top exists in this stub; the toolkit's enum also has Bottom, which places the tab strip
    /// under the content.
    /// </summary>
    public enum TabStripPlacement
    {
        Top
    }

    [ContentProperty(nameof(TabItems))]
    public class TabView : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TabView)b).SelectionChanged());
        public static readonly BindableProperty TabStripPlacementProperty = BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top);
        public static readonly BindableProperty TabStripHeightProperty = BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48.0);
        /// <summary>
        /// This value is only stored here and nothing reads it, so switching tabs never animates,
        /// whereas the toolkit animates the change of tab while this is true.
        /// </summary>
        public static readonly BindableProperty IsTabTransitionEnabledProperty = BindableProperty.Create(nameof(IsTabTransitionEnabled), typeof(bool), typeof(TabView), true);

        bool updating;

        public TabView()
        {
            var items = new ObservableCollection<TabViewItem>();
            items.CollectionChanged += ItemsChanged;
            TabItems = items;
        }

        public IList<TabViewItem> TabItems { get; }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public TabStripPlacement TabStripPlacement { get => (TabStripPlacement)GetValue(TabStripPlacementProperty); set => SetValue(TabStripPlacementProperty, value); }
        public double TabStripHeight { get => (double)GetValue(TabStripHeightProperty); set => SetValue(TabStripHeightProperty, value); }
        public bool IsTabTransitionEnabled { get => (bool)GetValue(IsTabTransitionEnabledProperty); set => SetValue(IsTabTransitionEnabledProperty, value); }

        /// <summary>The tab headers, then the selected tab's content.</summary>
        public override IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                var children = TabItems.Cast<Element>().ToList();
                var content = SelectedIndex >= 0 && SelectedIndex < TabItems.Count ? TabItems[SelectedIndex].Content : null;
                if (content != null)
                    children.Add(content);
                return children;
            }
        }

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var old in e.OldItems?.Cast<TabViewItem>() ?? Enumerable.Empty<TabViewItem>())
                Release(old);
            foreach (var added in e.NewItems?.Cast<TabViewItem>() ?? Enumerable.Empty<TabViewItem>())
                Adopt(added);
            var selected = TabItems.ToList().FindIndex(i => i.IsSelected);
            if (selected >= 0)
                Select(selected);
            else if (TabItems.Count > 0 && (SelectedIndex < 0 || SelectedIndex >= TabItems.Count))
                Select(0);
            else if (TabItems.Count == 0)
                SelectedIndex = -1;
        }

        /// <summary>An item's IsSelected was set: true selects it.</summary>
        internal void ItemSelectionChanged(TabViewItem item, bool isSelected)
        {
            if (updating || !isSelected)
                return;
            var index = TabItems.IndexOf(item);
            if (index >= 0)
                Select(index);
        }

        internal void Select(TabViewItem item)
        {
            var index = TabItems.IndexOf(item);
            if (index >= 0)
                Select(index);
        }

        void Select(int index)
        {
            if (SelectedIndex == index)
                SelectionChanged();
            else
                SelectedIndex = index;
        }

        void SelectionChanged()
        {
            if (updating)
                return;
            updating = true;
            try
            {
                var index = SelectedIndex;
                for (int i = 0; i < TabItems.Count; i++)
                    if (i != index)
                        TabItems[i].IsSelected = false;
                if (index >= 0 && index < TabItems.Count)
                    TabItems[index].IsSelected = true;
            }
            finally
            {
                updating = false;
            }
        }
    }

    [ContentProperty(nameof(Content))]
    public class TabViewItem : TemplatedView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default,
            propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());
        public static readonly BindableProperty TextColorSelectedProperty = BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default,
            propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), 14.0,
            propertyChanged: (b, o, n) => ((TabViewItem)b).UpdateCurrent());
        public static readonly BindableProperty CurrentTextColorProperty = BindableProperty.Create(nameof(CurrentTextColor), typeof(Color), typeof(TabViewItem), Color.Default);
        public static readonly BindableProperty CurrentFontSizeProperty = BindableProperty.Create(nameof(CurrentFontSize), typeof(double), typeof(TabViewItem), 14.0);
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false,
            propertyChanged: (b, o, n) => ((TabViewItem)b).IsSelectedChanged((bool)n));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), null,
            propertyChanged: (b, o, n) => { var item = (TabViewItem)b; item.Release(o as Element); item.Adopt(n as Element); });

        public TabViewItem()
        {
            // Without a ControlTemplate the header is a label of the item's Text.
            var header = new Label();
            header.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            header.SetBinding(Label.TextColorProperty, new Binding(nameof(CurrentTextColor), source: this));
            header.SetBinding(Label.FontSizeProperty, new Binding(nameof(CurrentFontSize), source: this));
            InternalChildren.Add(header);
        }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color TextColorSelected { get => (Color)GetValue(TextColorSelectedProperty); set => SetValue(TextColorSelectedProperty, value); }
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Color CurrentTextColor => (Color)GetValue(CurrentTextColorProperty);
        public double CurrentFontSize => (double)GetValue(CurrentFontSizeProperty);
        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        /// <summary>The header's root (from the ControlTemplate or the default label) gets the tap that selects the tab.</summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is View header && InternalChildren.Contains(header))
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => (Parent as TabView)?.Select(this);
                header.GestureRecognizers.Add(tap);
            }
        }

        void IsSelectedChanged(bool isSelected)
        {
            UpdateCurrent();
            (Parent as TabView)?.ItemSelectionChanged(this, isSelected);
        }

        void UpdateCurrent()
        {
            SetValue(CurrentTextColorProperty, IsSelected && TextColorSelected != Color.Default ? TextColorSelected : TextColor);
            SetValue(CurrentFontSizeProperty, FontSize);
        }
    }
}
