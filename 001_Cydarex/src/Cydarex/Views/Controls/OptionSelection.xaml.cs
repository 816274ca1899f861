/*
 * A Xamarin.Forms view that keeps one option selected out of a bindable list and exposes that
 * option's value. Setting SelectedOption copies its Value into Value and sets IsSelected to true
 * on matching items and false on the rest. Setting Options, when no item is already selected,
 * selects the first item, which runs the same selection path. That path writes a new list back
 * into Options, so the two change handlers call each other once before the loop stops.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OptionSelection : ContentView
    {
        /// <summary>
        /// Two-way list of choices; each change goes through OnOptionsChanged so a default gets
        /// picked.
        /// </summary>
        public static readonly BindableProperty OptionsProperty =
                            BindableProperty.Create("Options", typeof(IEnumerable<Models.ItemModels.OptionItem>),
                            typeof(OptionSelection), null, BindingMode.TwoWay,
                            propertyChanged: OnOptionsChanged);

        public IEnumerable<Models.ItemModels.OptionItem> Options
        {
            get { return (IEnumerable<Models.ItemModels.OptionItem>)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        /// <summary>
        /// Two-way current choice; changes go through OnSelectedOptionChanged, which syncs Value
        /// and the IsSelected flags.
        /// </summary>
        public static readonly BindableProperty SelectedOptionProperty =
                            BindableProperty.Create("SelectedOption", typeof(Models.ItemModels.OptionItem),
                            typeof(OptionSelection), null, BindingMode.TwoWay,
                            propertyChanged: OnSelectedOptionChanged);

        public Models.ItemModels.OptionItem SelectedOption
        {
            get { return (Models.ItemModels.OptionItem)GetValue(SelectedOptionProperty); }
            set { SetValue(SelectedOptionProperty, value); }
        }

        /// <summary>
        /// Holds the selected option's Value and is written only by OnSelectedOptionChanged, so
        /// binding to it gives the raw value without the OptionItem wrapper.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
                            BindableProperty.Create("Value", typeof(object),
                            typeof(OptionSelection), null, BindingMode.TwoWay
                            );

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public static readonly BindableProperty TapCommandProperty =
                                    BindableProperty.Create("TapCommand", typeof(ICommand),
                                    typeof(OptionSelection), null, BindingMode.TwoWay
                                    );

        public ICommand TapCommand
        {
            get { return (ICommand)GetValue(TapCommandProperty); }
            set { SetValue(TapCommandProperty, value); }
        }
        public static readonly BindableProperty TapCommandParameterProperty =
                                    BindableProperty.Create("TapCommandParameter", typeof(object),
                                    typeof(OptionSelection), null, BindingMode.TwoWay
                                    );

        public object TapCommandParameter
        {
            get { return GetValue(TapCommandParameterProperty); }
            set { SetValue(TapCommandParameterProperty, value); }
        }
        public OptionSelection()
        {
            InitializeComponent();
        }
        private static void OnSelectedOptionChanged(
                                                    BindableObject bindable, object oldValue, object newValue)
        {
            OptionSelection control = (OptionSelection)bindable;

            if (control == null) return;
            // This compares object references, so assigning the same OptionItem instance again
            // does nothing.
            if (oldValue == newValue) return;

            // A null or non-OptionItem value skips this block, so Value and the flags keep what
            // they had.
            if (newValue is Models.ItemModels.OptionItem selectedOption)
            {
                control.Value = selectedOption.Value;
                if (control.Options == null) return;

                //Resetting old values
                List<Models.ItemModels.OptionItem> list = new List<Models.ItemModels.OptionItem>(control.Options);
                // Items are matched by Value, not by reference, so an equal-valued item from
                // another list instance still gets marked.
                foreach (var item in list)
                {
                    item.IsSelected = (item.Value == selectedOption.Value);
                }
                var customer = list.FirstOrDefault(c => c.Value == selectedOption.Value);
                if (customer != null)
                {
                    customer.IsSelected = true;
                    control.Value = customer.Value;
                }
                // Assigning a new list instance raises OnOptionsChanged. That call ends early
                // because a matched item now has IsSelected set.
                control.Options = list;
            }
        }

        private static void OnOptionsChanged(
                                                    BindableObject bindable, object oldValue, object newValue)
        {
            OptionSelection control = (OptionSelection)bindable;

            if (control == null) return;
            if (control.Options == null) return;
            // Items already marked as selected are kept, so a preselected choice is not replaced
            // by the first item.
            if (!(control.Options.Any(c => c.IsSelected == true)))
            {
                List<Models.ItemModels.OptionItem> list = new List<Models.ItemModels.OptionItem>(control.Options);
                // On an empty list this is null, and setting SelectedOption to null changes
                // nothing further.
                var customer = list.FirstOrDefault();
                control.SelectedOption = customer;
            }
        }
    }
}
