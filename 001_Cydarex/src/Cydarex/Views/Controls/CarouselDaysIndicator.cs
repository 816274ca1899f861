/*
 * Shows a centred horizontal row of day indicators, one IndicatorItemView per entry in
 * IndicatorList, and tracks which entry is selected. Tapping a view runs the shared
 * IndicatorTappedCommand, which finds the tapped item's position and writes SelectedIndex. The
 * SelectedIndex change handler then flips the IsSelected flags on the list items, and each item
 * view shows that through its binding context. Replacing IndicatorList rebuilds every child view,
 * while changing SelectedIndex only updates flags on the existing items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Input;
using Cydarex.Models.ItemModels;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    public class CarouselDaysIndicator : StackLayout
    {
        //Constructor 
        public CarouselDaysIndicator()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        //Indicator Tapped
        private static object GetDefaultIndicatorTappedCommand(BindableObject bindable) =>
            new Command<CarouselDaySelectedIndicatorItemModel>((selectedIndicatorItem) =>
            {
                var carouselIndicator = ((CarouselDaysIndicator)bindable);
                int index = carouselIndicator.IndicatorList.IndexOf(selectedIndicatorItem);
                carouselIndicator.SelectedIndex = index;
            });

        public static readonly BindableProperty IndicatorTappedCommandProperty =
            BindableProperty.Create(nameof(IndicatorTappedCommand),
                typeof(ICommand),
                typeof(CarouselDaysIndicator),
                default(ICommand),
                BindingMode.TwoWay,
                propertyChanged: null, defaultValueCreator: GetDefaultIndicatorTappedCommand);

        /// <summary>
        /// Only the default command can be set from outside, and only through a binding, because
        /// the setter is private.
        /// </summary>
        public ICommand IndicatorTappedCommand
        {
            get => (ICommand)GetValue(IndicatorTappedCommandProperty);
            private set => SetValue(IndicatorTappedCommandProperty, value);
        }


        //Indicator List
        private static void OnIndicatorListChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carouselIndicator = ((CarouselDaysIndicator)bindable);
            carouselIndicator.Children.Clear();
            if (carouselIndicator.IndicatorList == null)
                return;
            foreach (var item in carouselIndicator?.IndicatorList)
            {
                IndicatorItemView itemView = new IndicatorItemView();
                // Every item view shares this control's command, so any tap comes back to the
                // SelectedIndex logic.
                itemView.IndicatorTappedCommand = carouselIndicator.IndicatorTappedCommand;
                itemView.BindingContext = item;

                carouselIndicator.Children.Add(itemView);
            }
        }

        public static readonly BindableProperty IndicatorListProperty =
            BindableProperty.Create(nameof(IndicatorList),
            typeof(List<CarouselSelectedIndicatorItemModel>),
            typeof(CarouselDaysIndicator),
            default(List<CarouselSelectedIndicatorItemModel>),
            BindingMode.TwoWay,
            propertyChanged: OnIndicatorListChanged);

        public List<CarouselSelectedIndicatorItemModel> IndicatorList
        {
            get => (List<CarouselSelectedIndicatorItemModel>)GetValue(IndicatorListProperty);
            set => SetValue(IndicatorListProperty, value);
        }


        //SelectedIndex
        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var carouselIndicator = ((CarouselDaysIndicator)bindable);
            var list = carouselIndicator.IndicatorList;
            // An index outside the list, or a null list, leaves all flags as they were.
            if (list == null || carouselIndicator.SelectedIndex < 0 || carouselIndicator.SelectedIndex >= list.Count)
                return;
            var selectedIndicatorItem = list[carouselIndicator.SelectedIndex];

            selectedIndicatorItem.IsSelected = true;
            // Items are matched by Text, not by position. With three items and index 1, item 1
            // becomes selected and items 0 and 2 are cleared. An item with the same Text as the
            // selected one keeps its old flag.
            foreach (var item in carouselIndicator.IndicatorList.Where(c => c.Text != selectedIndicatorItem.Text))
            {
                item.IsSelected = false;
            }
        }

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex),
                typeof(int),
                typeof(CarouselDaysIndicator),
                default(int),
                BindingMode.TwoWay,
                propertyChanged: OnSelectedIndexChanged);

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }
    }
}
