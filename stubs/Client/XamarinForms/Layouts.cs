// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): the layouts and content hosts as element containers — Layout,
// Layout<T>, Grid (row/column definitions and attached positions), StackLayout, AbsoluteLayout, FlexLayout,
// TemplatedView/ContentView/ContentPresenter (control templates), ScrollView, RefreshView, Frame, and BindableLayout,
// which fills a layout's children from ItemsSource and a template and follows collection changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>A typed view of a layout's children: adding hooks the child to the layout.</summary>
    public sealed class ElementCollection<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged where T : Element
    {
        readonly ObservableCollection<Element> inner;

        internal ElementCollection(ObservableCollection<Element> inner) { this.inner = inner; }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => inner.CollectionChanged += value;
            remove => inner.CollectionChanged -= value;
        }

        public T this[int index] { get => (T)inner[index]; set => inner[index] = value; }
        public int Count => inner.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => inner.Add(item);
        public void Clear() => inner.Clear();
        public bool Contains(T item) => inner.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) { foreach (var e in inner) array[arrayIndex++] = (T)e; }
        public int IndexOf(T item) => inner.IndexOf(item);
        public void Insert(int index, T item) => inner.Insert(index, item);
        public bool Remove(T item) => inner.Remove(item);
        public void RemoveAt(int index) => inner.RemoveAt(index);
        public IEnumerator<T> GetEnumerator() => inner.Cast<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// No measuring or arranging happens in this stub. Unlike Xamarin.Forms, Layout has no
    /// LayoutChildren, ForceLayout or LayoutChanged, so the bounds of its children are never
    /// computed.
    /// </summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        internal readonly ObservableCollection<Element> InternalChildren;

        protected Layout()
        {
            InternalChildren = new HookedCollection<Element>(Adopt, Release);
        }

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }

        public IReadOnlyList<Element> Children => InternalChildren;

        public override IReadOnlyList<Element> LogicalChildren => InternalChildren;

        /// <summary>Replaces the single child of a content host.</summary>
        internal void SetSingleChild(Element child)
        {
            if (InternalChildren.Count == 1 && InternalChildren[0] == child)
                return;
            InternalChildren.Clear();
            if (child != null)
            {
                (child.Parent as Layout)?.InternalChildren.Remove(child);
                InternalChildren.Add(child);
            }
        }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout()
        {
            Children = new ElementCollection<T>(InternalChildren);
        }

        public new IList<T> Children { get; }
    }

    public interface IDefinition : INotifyPropertyChanged { }

    public sealed class RowDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : BindableObject, IDefinition
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class DefinitionCollection<T> : ObservableCollection<T> where T : IDefinition { }

    [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition> { }

    [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition> { }

    /// <summary>
    /// Children here is a plain IList&lt;View&gt;. The Xamarin.Forms Grid exposes Children as
    /// Grid.IGridList&lt;View&gt;, with Add(view, left, top), AddHorizontal and AddVertical, and
    /// those overloads do not exist in this stub. A cell can only be set through SetRow, SetColumn
    /// and the span setters.
    /// </summary>
    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6.0);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).DefinitionsChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged),
            defaultValueCreator: b => ((Grid)b).Hook(new RowDefinitionCollection()));
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            propertyChanged: (b, o, n) => ((Grid)b).DefinitionsChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged),
            defaultValueCreator: b => ((Grid)b).Hook(new ColumnDefinitionCollection()));

        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }

        [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        // Row and column definitions take the grid's binding context (RowDefinition Height="{Binding ...}").
        T Hook<T>(T collection) where T : INotifyCollectionChanged
        {
            collection.CollectionChanged += DefinitionItemsChanged;
            return collection;
        }

        void DefinitionsChanged(INotifyCollectionChanged oldValue, INotifyCollectionChanged newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= DefinitionItemsChanged;
            if (newValue != null)
            {
                newValue.CollectionChanged += DefinitionItemsChanged;
                ShareContext();
            }
        }

        void DefinitionItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShareContext();

        void ShareContext()
        {
            foreach (var definition in RowDefinitions.Cast<BindableObject>().Concat(ColumnDefinitions))
                SetInheritedBindingContext(definition, BindingContext);
        }

        protected override void OnBindingContextChanged()
        {
            ShareContext();
            base.OnBindingContextChanged();
        }
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6.0);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;

        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        [TypeConverter(typeof(BoundsTypeConverter))]
        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }

    /// <summary>
    /// The body is empty. This stub has none of the Direction, Wrap, JustifyContent or AlignItems
    /// properties of the Xamarin.Forms FlexLayout, and none of the attached Grow, Shrink or Basis
    /// properties, so it only holds children.
    /// </summary>
    public class FlexLayout : Layout<View> { }

    /// <summary>A page or view that can be drawn through a ControlTemplate: the template's root becomes its only
    /// child, and the template's ContentPresenter shows its Content.</summary>
    sealed class TemplateHost
    {
        readonly Element owner;
        readonly ObservableCollection<Element> children;

        public TemplateHost(Element owner, ObservableCollection<Element> children)
        {
            this.owner = owner;
            this.children = children;
        }

        public Element Root { get; private set; }

        public void TemplateChanged(ControlTemplate template, View content)
        {
            var root = template?.CreateContent() as Element;
            if (root is ViewCell cell)
                root = cell.View;
            children.Clear();
            Root = root;
            if ((root ?? content) != null)
                children.Add(root ?? content);
        }

        public void ContentChanged(View oldContent, View content)
        {
            if (Root != null)
                return;
            children.Clear();
            if (content != null)
                children.Add(content);
        }
    }

    public class TemplatedView : Layout, Element.ITemplatedOwner
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedView), null,
            propertyChanged: (b, o, n) => ((TemplatedView)b).Host.TemplateChanged((ControlTemplate)n, (b as ContentView)?.Content));

        TemplateHost host;
        internal TemplateHost Host => host ??= new TemplateHost(this, InternalChildren);

        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }

        Element ITemplatedOwner.TemplateRoot => host?.Root;
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).Host.ContentChanged((View)o, (View)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    /// <summary>Inside a ControlTemplate: shows the templated page's or view's Content.</summary>
    public class ContentPresenter : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPresenter), null,
            propertyChanged: (b, o, n) => ((ContentPresenter)b).SetSingleChild((View)n));

        public ContentPresenter()
        {
            SetBinding(ContentProperty, new Binding("Content", source: RelativeBindingSource.TemplatedParent));
        }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class ScrolledEventArgs : EventArgs
    {
        public ScrolledEventArgs(double x, double y) { ScrollX = x; ScrollY = y; }
        public double ScrollX { get; }
        public double ScrollY { get; }
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty ScrollXProperty = BindableProperty.Create(nameof(ScrollX), typeof(double), typeof(ScrollView), 0.0);
        public static readonly BindableProperty ScrollYProperty = BindableProperty.Create(nameof(ScrollY), typeof(double), typeof(ScrollView), 0.0);
        public static readonly BindableProperty ContentSizeProperty = BindableProperty.Create(nameof(ContentSize), typeof(Size), typeof(ScrollView), default(Size));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

        View content;

        public View Content
        {
            get => content;
            set
            {
                if (content == value)
                    return;
                OnPropertyChanging();
                content = value;
                SetSingleChild(value);
                OnPropertyChanged();
            }
        }

        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ScrollX => (double)GetValue(ScrollXProperty);
        public double ScrollY => (double)GetValue(ScrollYProperty);
        public Size ContentSize => (Size)GetValue(ContentSizeProperty);
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        /// <summary>The element last scrolled to, and how (nothing is drawn, so the request is only recorded).</summary>
        public Element LastScrolledTo { get; private set; }
        public ScrollToPosition LastScrollPosition { get; private set; }

        public event EventHandler<ScrolledEventArgs> Scrolled;

        /// <summary>
        /// The animated argument is ignored and the returned task is already complete. ScrollX,
        /// ScrollY and ContentSize are never set in this stub, so Scrolled always reports 0, 0.
        /// Xamarin.Forms instead scrolls the native view and raises Scrolled with the new offsets.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated)
        {
            LastScrolledTo = element;
            LastScrollPosition = position;
            Scrolled?.Invoke(this, new ScrolledEventArgs(ScrollX, ScrollY));
            return Task.CompletedTask;
        }
    }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay,
            coerceValue: (b, v) => (bool)v && !((RefreshView)b).IsEnabled ? false : v,
            propertyChanged: (b, o, n) => ((RefreshView)b).IsRefreshingChanged((bool)n));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView), null,
            propertyChanged: (b, o, n) => ((RefreshView)b).CommandChanged((ICommand)o, (ICommand)n));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView), null,
            propertyChanged: (b, o, n) => ((RefreshView)b).RefreshIsEnabledProperty());
        public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView), Color.Default);

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color RefreshColor { get => (Color)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }

        public event EventHandler Refreshing;

        protected override bool IsEnabledCore => Command?.CanExecute(CommandParameter) ?? true;

        void IsRefreshingChanged(bool refreshing)
        {
            if (!refreshing)
                return;
            Refreshing?.Invoke(this, EventArgs.Empty);
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
                command.Execute(CommandParameter);
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1.0f);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    /// <summary>Fills a layout's Children from ItemsSource through ItemTemplate (or ItemTemplateSelector) and keeps
    /// them in step with an INotifyCollectionChanged source.</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => ControllerOf(b)?.ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => ControllerOf(b)?.Rebuild());
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => ControllerOf(b)?.Rebuild());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => ControllerOf(b)?.Rebuild());
        public static readonly BindableProperty EmptyViewTemplateProperty = BindableProperty.CreateAttached("EmptyViewTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => ControllerOf(b)?.Rebuild());

        static readonly ConditionalWeakTable<BindableObject, Controller> controllers = new ConditionalWeakTable<BindableObject, Controller>();

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);
        public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);
        public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);
        public static DataTemplate GetEmptyViewTemplate(BindableObject b) => (DataTemplate)b.GetValue(EmptyViewTemplateProperty);
        public static void SetEmptyViewTemplate(BindableObject b, DataTemplate value) => b.SetValue(EmptyViewTemplateProperty, value);

        static Controller ControllerOf(BindableObject bindable) =>
            bindable is Layout<View> layout ? controllers.GetValue(bindable, _ => new Controller(layout)) : null;

        /// <summary>Makes the view of one item (used by BindableLayout and the items views).</summary>
        internal static View CreateItemView(object item, DataTemplate template, BindableObject container)
        {
            View view;
            var chosen = template?.Select(item, container);
            if (chosen != null)
            {
                var content = chosen.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
            }
            else
                view = new Label { Text = item?.ToString() };
            if (view != null)
                view.BindingContext = item;
            return view;
        }

        internal static void Discard(Element element)
        {
            element.DetachBindings();
            foreach (var child in element.AllChildren.ToList())
                Discard(child);
        }

        sealed class Controller
        {
            readonly WeakReference<Layout<View>> layout;
            INotifyCollectionChanged observed;

            public Controller(Layout<View> layout) { this.layout = new WeakReference<Layout<View>>(layout); }

            public void ItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
            {
                if (observed != null)
                    observed.CollectionChanged -= SourceChanged;
                observed = newSource as INotifyCollectionChanged;
                if (observed != null)
                    observed.CollectionChanged += SourceChanged;
                Rebuild();
            }

            /// <summary>
            /// Every change of the source, whatever its Action, discards and recreates all item
            /// views. The Xamarin.Forms controller applies adds, removes, replaces and moves to the
            /// existing children one by one. Here a view made for an earlier item is never kept
            /// across a change.
            /// </summary>
            void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) => BindingExpression.OnUiThread(Rebuild);

            public void Rebuild()
            {
                if (!layout.TryGetTarget(out var target))
                    return;
                foreach (var old in target.Children.ToList())
                    Discard(old);
                target.Children.Clear();
                var source = GetItemsSource(target);
                if (source == null)
                    return;
                var template = (DataTemplate)GetItemTemplateSelector(target) ?? GetItemTemplate(target);
                var items = source.Cast<object>().ToList();
                foreach (var item in items)
                {
                    var view = CreateItemView(item, template, target);
                    if (view != null)
                        target.Children.Add(view);
                }
                if (items.Count == 0)
                {
                    var empty = GetEmptyView(target);
                    var emptyView = empty as View ?? (GetEmptyViewTemplate(target)?.CreateContent() as View)
                                    ?? (empty != null ? new Label { Text = empty.ToString() } : null);
                    if (emptyView != null)
                        target.Children.Add(emptyView);
                }
            }
        }
    }
}
