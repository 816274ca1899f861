// Stand-in for CardsView (PanCardView, PanCardView.Droid): CardsView and CarouselView show one item of ItemsSource at a
// time — the view of the selected item, made from ItemTemplate with the item as BindingContext, is the one logical
// child (so the text screen shows it). SelectedIndex and SelectedItem (both TwoWay) follow each other and the items;
// ItemsCount follows the source, which is watched for changes. Nothing is animated or swiped here.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : Layout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), null,
            propertyChanged: (b, o, n) => ((CardsView)b).ShowSelected(force: true));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).SelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CardsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CardsView)b).SelectedItemChanged());
        public static readonly BindableProperty ItemDisappearingCommandProperty = BindableProperty.Create(nameof(ItemDisappearingCommand), typeof(System.Windows.Input.ICommand), typeof(CardsView), null);
        public static readonly BindableProperty ItemsCountProperty = BindableProperty.Create(nameof(ItemsCount), typeof(int), typeof(CardsView), 0);
        public static readonly BindableProperty IsCyclicalProperty = BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), false);
        /// <summary>
        /// IsAutoNavigatingAnimationEnabled, IsPanInteractionEnabled and IsVerticalSwipeEnabled are
        /// only stored here, and nothing in this stub reads them. In the PanCardView library, these
        /// properties govern the animation of programmatic moves and the pan and vertical swipe
        /// gestures.
        /// </summary>
        public static readonly BindableProperty IsAutoNavigatingAnimationEnabledProperty = BindableProperty.Create(nameof(IsAutoNavigatingAnimationEnabled), typeof(bool), typeof(CardsView), true);
        public static readonly BindableProperty IsPanInteractionEnabledProperty = BindableProperty.Create(nameof(IsPanInteractionEnabled), typeof(bool), typeof(CardsView), true);
        public static readonly BindableProperty IsVerticalSwipeEnabledProperty = BindableProperty.Create(nameof(IsVerticalSwipeEnabled), typeof(bool), typeof(CardsView), true);

        INotifyCollectionChanged observed;
        object shownItem;
        bool hasShown;
        bool syncing;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int ItemsCount => (int)GetValue(ItemsCountProperty);
        public System.Windows.Input.ICommand ItemDisappearingCommand { get => (System.Windows.Input.ICommand)GetValue(ItemDisappearingCommandProperty); set => SetValue(ItemDisappearingCommandProperty, value); }
        public bool IsCyclical { get => (bool)GetValue(IsCyclicalProperty); set => SetValue(IsCyclicalProperty, value); }
        public bool IsAutoNavigatingAnimationEnabled { get => (bool)GetValue(IsAutoNavigatingAnimationEnabledProperty); set => SetValue(IsAutoNavigatingAnimationEnabledProperty, value); }
        public bool IsPanInteractionEnabled { get => (bool)GetValue(IsPanInteractionEnabledProperty); set => SetValue(IsPanInteractionEnabledProperty, value); }
        public bool IsVerticalSwipeEnabled { get => (bool)GetValue(IsVerticalSwipeEnabledProperty); set => SetValue(IsVerticalSwipeEnabledProperty, value); }

        List<object> Items => ItemsSource?.Cast<object>().ToList() ?? new List<object>();

        void ItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (observed != null)
                observed.CollectionChanged -= SourceCollectionChanged;
            observed = newSource as INotifyCollectionChanged;
            if (observed != null)
                observed.CollectionChanged += SourceCollectionChanged;
            ItemsChanged();
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Cydarex.Stubs.UiThread.Post(ItemsChanged);

        /// <summary>The items changed: the count follows, and the selection stays on its item when it is still there.</summary>
        void ItemsChanged()
        {
            var items = Items;
            SetValue(ItemsCountProperty, items.Count);
            int index = SelectedItem != null ? items.IndexOf(SelectedItem) : -1;
            if (index < 0)
                index = items.Count == 0 ? -1 : SelectedIndex < 0 ? 0 : System.Math.Min(SelectedIndex, items.Count - 1);
            Sync(index, items);
        }

        void SelectedIndexChanged()
        {
            if (syncing)
                return;
            var items = Items;
            var index = SelectedIndex;
            if (items.Count > 0 && (index < 0 || index >= items.Count))
                index = IsCyclical ? ((index % items.Count) + items.Count) % items.Count : System.Math.Max(0, System.Math.Min(index, items.Count - 1));
            Sync(index, items);
        }

        void SelectedItemChanged()
        {
            if (syncing)
                return;
            var items = Items;
            var index = items.IndexOf(SelectedItem);
            if (index >= 0)
                Sync(index, items);
            else
                ShowSelected(force: false);
        }

        void Sync(int index, List<object> items)
        {
            syncing = true;
            try
            {
                SelectedIndex = index;
                if (index >= 0 && index < items.Count)
                    SelectedItem = items[index];
            }
            finally
            {
                syncing = false;
            }
            ShowSelected(force: false);
        }

        /// <summary>Shows the view of the selected item (made again when the item or the template changed).</summary>
        void ShowSelected(bool force)
        {
            var items = Items;
            var index = SelectedIndex;
            var item = index >= 0 && index < items.Count ? items[index] : null;
            if (!force && hasShown && ReferenceEquals(item, shownItem))
                return;
            if (hasShown && shownItem != null && !ReferenceEquals(item, shownItem) && ItemDisappearingCommand?.CanExecute(shownItem) == true)
                ItemDisappearingCommand.Execute(shownItem);
            foreach (var old in InternalChildren.ToList())
                BindableLayout.Discard(old);
            shownItem = item;
            hasShown = true;
            SetSingleChild(index >= 0 && index < items.Count ? BindableLayout.CreateItemView(item, ItemTemplate, this) : null);
        }
    }

    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.Droid
{
    public static class CardsViewRenderer
    {
        /// <summary>Keeps the Android renderer from being linked away; nothing to do here.</summary>
        public static void Preserve()
        {
        }
    }
}
