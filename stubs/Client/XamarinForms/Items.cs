// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): ItemsView/CollectionView and ListView with their cells. Every item
// of ItemsSource is realized through ItemTemplate (or a selector) into a view whose BindingContext is the item, kept in
// step with INotifyCollectionChanged; header, footer and empty view are children too. Selection runs
// SelectionChangedCommand and raises SelectionChanged (ListView: ItemTapped / ItemSelected). Nothing scrolls: ScrollTo
// is recorded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class ScrollToRequestEventArgs : EventArgs
    {
        public ScrollToRequestEventArgs(object item, int index, ScrollToPosition position, bool isAnimated)
        {
            Item = item;
            Index = index;
            ScrollToPosition = position;
            IsAnimated = isAnimated;
        }

        public object Item { get; }
        public int Index { get; }
        public ScrollToPosition ScrollToPosition { get; }
        public bool IsAnimated { get; }
    }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.Create(nameof(EmptyViewTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty FooterProperty = BindableProperty.Create(nameof(Footer), typeof(object), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty FooterTemplateProperty = BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b).Realize());
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

        readonly ObservableCollection<Element> children;
        readonly List<(object item, Element element)> realized = new List<(object, Element)>();
        INotifyCollectionChanged observed;
        Element headerView, footerView, emptyView;

        protected ItemsView()
        {
            children = new HookedCollection<Element>(Adopt, Release);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public DataTemplate EmptyViewTemplate { get => (DataTemplate)GetValue(EmptyViewTemplateProperty); set => SetValue(EmptyViewTemplateProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        /// <summary>Header, the item views in order (or the empty view), footer.</summary>
        public override IReadOnlyList<Element> LogicalChildren => children;

        /// <summary>The realized items: each item with its view (for a ListView, its cell).</summary>
        public IReadOnlyList<(object Item, Element View)> RealizedItems => realized.Select(r => (r.item, r.element)).ToList();

        public event EventHandler<ScrollToRequestEventArgs> ScrollToRequested;

        /// <summary>The last ScrollTo request (nothing scrolls here).</summary>
        public ScrollToRequestEventArgs LastScrollTo { get; private set; }

        protected void RequestScroll(object item, int index, ScrollToPosition position, bool animate)
        {
            LastScrollTo = new ScrollToRequestEventArgs(item, index, position, animate);
            ScrollToRequested?.Invoke(this, LastScrollTo);
        }

        void ItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (observed != null)
                observed.CollectionChanged -= SourceCollectionChanged;
            observed = newSource as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += SourceCollectionChanged;
            Realize();
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BindingExpression.OnUiThread(Realize);

        /// <summary>Makes the element shown for one item.</summary>
        internal virtual Element CreateItemElement(object item) => BindableLayout.CreateItemView(item, ItemTemplate, this);

        static Element ViewOf(object content, DataTemplate template, object context)
        {
            if (content is View view)
                return view;
            if (template?.CreateContent() is View templated)
            {
                templated.BindingContext = content;
                return templated;
            }
            return content != null ? new Label { Text = content.ToString() } : null;
        }

        /// <summary>
        /// Unlike Xamarin.Forms, where the platform renderer creates item views lazily as they
        /// scroll into view, this stub builds a view for every item at once; on any source,
        /// template, header, footer or empty-view change it discards all item views and builds new
        /// ones instead of reusing them.
        /// </summary>
        internal void Realize()
        {
            foreach (var (_, element) in realized)
                BindableLayout.Discard(element);
            realized.Clear();
            foreach (var extra in new[] { headerView, footerView, emptyView })
                if (extra != null && !(extra == Header || extra == Footer || extra == EmptyView))
                    BindableLayout.Discard(extra);
            children.Clear();

            headerView = ViewOf(Header, HeaderTemplate, BindingContext);
            if (headerView != null)
                children.Add(headerView);
            var items = ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            foreach (var item in items)
            {
                var element = CreateItemElement(item);
                if (element == null)
                    continue;
                realized.Add((item, element));
                children.Add(element);
            }
            emptyView = items.Count == 0 ? ViewOf(EmptyView, EmptyViewTemplate, BindingContext) : null;
            if (emptyView != null)
                children.Add(emptyView);
            footerView = ViewOf(Footer, FooterTemplate, BindingContext);
            if (footerView != null)
                children.Add(footerView);
        }

        /// <summary>A person's tap on one item (selection, then whatever the item view's own gestures do).</summary>
        internal virtual void SendItemTapped(object item) { }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object previousSelection, object currentSelection)
        {
            PreviousSelection = previousSelection == null ? new List<object>() : new List<object> { previousSelection };
            CurrentSelection = currentSelection == null ? new List<object>() : new List<object> { currentSelection };
        }

        public SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }

        public IReadOnlyList<object> PreviousSelection { get; }
        public IReadOnlyList<object> CurrentSelection { get; }
    }

    public class StructuredItemsView : ItemsView { }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).SelectionPropertyChanged(new SelectionChangedEventArgs(o, n)));
        /// <summary>
        /// In this stub, adding to or removing from SelectedItems directly raises nothing, and only
        /// SendItemTapped reports a Multiple selection change; in Xamarin.Forms, changes to this
        /// collection raise SelectionChanged and run SelectionChangedCommand.
        /// </summary>
        public static readonly BindableProperty SelectedItemsProperty = BindableProperty.Create(nameof(SelectedItems), typeof(IList<object>), typeof(SelectableItemsView), null,
            BindingMode.OneWay, defaultValueCreator: b => new ObservableCollection<object>());
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);
        public static readonly BindableProperty SelectionChangedCommandParameterProperty = BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SelectableItemsView), null);

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList<object> SelectedItems { get => (IList<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        void SelectionPropertyChanged(SelectionChangedEventArgs args)
        {
            var command = SelectionChangedCommand;
            var parameter = SelectionChangedCommandParameter;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
            SelectionChanged?.Invoke(this, args);
            OnSelectionChanged(args);
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs args) { }

        internal override void SendItemTapped(object item)
        {
            switch (SelectionMode)
            {
                case SelectionMode.Single:
                    SelectedItem = item;
                    break;
                case SelectionMode.Multiple:
                    var previous = SelectedItems.ToList();
                    if (!SelectedItems.Remove(item))
                        SelectedItems.Add(item);
                    SelectionPropertyChanged(new SelectionChangedEventArgs(previous, SelectedItems.ToList()));
                    break;
            }
        }
    }

    public class CollectionView : SelectableItemsView { }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex) { Group = group; Item = item; ItemIndex = itemIndex; }
        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
    }

    public class ListView : ItemsView
    {
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).SelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

        public ListView() { }

        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler Refreshing;

        public void ScrollTo(object item, ScrollToPosition position, bool animated) =>
            RequestScroll(item, ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1, position, animated);

        /// <summary>A person's pull-to-refresh.</summary>
        public void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled)
                return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            if (RefreshCommand?.CanExecute(null) == true)
                RefreshCommand.Execute(null);
        }

        internal override Element CreateItemElement(object item)
        {
            // With no ItemTemplate, this stub puts the item's text in a Label inside a ViewCell,
            // whereas the Xamarin.Forms ListView makes a TextCell whose Text is the item's
            // ToString().
            var content = ItemTemplate?.Select(item, this)?.CreateContent() ?? new Label { Text = item?.ToString() };
            Cell cell = content as Cell ?? new ViewCell { View = content as View };
            cell.BindingContext = item;
            return cell;
        }

        void SelectedItemChanged(object item)
        {
            int index = ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }

        internal override void SendItemTapped(object item)
        {
            if (SelectionMode != ListViewSelectionMode.None)
                SelectedItem = item;
            int index = ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }
    }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;

        public event EventHandler Tapped;

        public void SendTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View view;
        readonly List<Element> children = new List<Element>();

        public View View
        {
            get => view;
            set
            {
                if (view == value)
                    return;
                OnPropertyChanging();
                if (view != null)
                    Release(view);
                children.Clear();
                view = value;
                if (view != null)
                {
                    children.Add(view);
                    Adopt(view);
                }
                OnPropertyChanged();
            }
        }

        public override IReadOnlyList<Element> LogicalChildren => children;
    }
}
