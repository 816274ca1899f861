/*
 * Makes a Xamarin.Forms view act as a radio group over a bindable list of OptionItem objects.
 * Tapping runs TapCommand, which marks only the items whose Value matches the tapped object as
 * selected, writes that object into Value, assigns Options a fresh list and, after a 300 ms pause,
 * calls SelectAction. When Options changes, OnOptionsChanged selects the first item if none is
 * selected and IsInitialOptionPreSelected is true. Both places reassign Options, which runs the
 * handler again; on that pass an item is already selected, so it stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cydarex.Models.ItemModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioSelection : ContentView
    {
        /// <summary>
        /// Models to be selected only.
        /// </summary>
        public static readonly BindableProperty OptionsProperty = BindableProperty.Create(nameof(Options), typeof(IEnumerable<OptionItem>),
         typeof(RadioSelection), null, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnOptionsChanged);

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object),
            typeof(RadioSelection), null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the TapCommandProperty
        /// </summary>
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(nameof(TapCommand), typeof(ICommand),
            typeof(RadioSelection), null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the SelectActionProperty
        /// </summary>
        public static readonly BindableProperty SelectActionProperty = BindableProperty.Create(nameof(SelectAction), typeof(Action<object>),
            typeof(RadioSelection), null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the font size value for the label text
        /// </summary>
        public static readonly BindableProperty LabelTextFontSizeProperty = BindableProperty.Create(nameof(LabelTextFontSize), typeof(double),
            typeof(RadioSelection), App.GetResource<double>("RegularFontSize"), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the initial status of IsInitialOptionSelected
        /// </summary>
        public static readonly BindableProperty IsInitialOptionPreSelectedProperty = BindableProperty.Create(nameof(IsInitialOptionPreSelected), typeof(bool),
           typeof(RadioSelection), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the on selection candidate models
        /// </summary>
        public IEnumerable<OptionItem> Options
        {
            get => (IEnumerable<OptionItem>)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        /// <summary>
        /// Gets or sets the <see cref="Value"/>.
        /// </summary>
        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Tap Command
        /// </summary>
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        /// <summary>
        /// Select Action
        /// </summary>
        public Action<object> SelectAction
        {
            get => (Action<object>)GetValue(SelectActionProperty);
            set => SetValue(SelectActionProperty, value);
        }

        /// <summary>
        /// Gets or sets the font size value for the label text
        /// </summary>
        public double LabelTextFontSize
        {
            get => (double)GetValue(LabelTextFontSizeProperty);
            set => SetValue(LabelTextFontSizeProperty, value);
        }

        /// <summary>
        /// Gets or sets the initial status of IsInitialOptionSelected
        /// </summary>
        public bool IsInitialOptionPreSelected
        {
            get => (bool)GetValue(IsInitialOptionPreSelectedProperty);
            set => SetValue(IsInitialOptionPreSelectedProperty, value);
        }
        /// <summary>
        /// The constructor builds TapCommand here, so the tap behaviour is set on every instance.
        /// </summary>
        public RadioSelection()
        {
            InitializeComponent();
            TapCommand = new Command<object>((o) =>
            {
                // The command returns at once, and the updates and the delay run later on the main
                // thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Copying into a new list gives Options a different reference at the
                    // assignment below, so the bindable property raises its change and bound views
                    // refresh.
                    var newList = new List<OptionItem>(Options);
                    foreach (var item in newList)
                    {
                        // Every item is rewritten, so an earlier selection is cleared and only
                        // items matching the tapped object stay selected.
                        item.IsSelected = item.Value == o;
                    }

                    Value = o;
                    // This runs OnOptionsChanged again. If no item matched the tapped object and
                    // pre-selection is on, that handler selects the first item and overwrites the
                    // Value that was just set.
                    Options = newList;

                    // SelectAction runs only after the pause, by which time Value and Options
                    // already hold the new state.
                    await System.Threading.Tasks.Task.Delay(300);

                    // SelectAction is optional; when it is null, the tap only updates the
                    // selection and Value.
                    if (SelectAction != null)
                        SelectAction(o);
                });
            });
        }

        static void OnOptionsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            RadioSelection radio = bindable as RadioSelection;

            if (radio == null)
                return;

            // Repeating the same list reference does nothing.
            if (oldValue == newValue)
                return;

            // This reads the current property rather than newValue, and a null list ends the
            // handler without changing Value.
            if (radio.Options == null)
                return;

            // Any existing selection, whether from the caller or from a tap, is left as it is.
            var thereAreSelectedOptions = radio.Options.Any(c => c.IsSelected);
            if (!thereAreSelectedOptions && radio.IsInitialOptionPreSelected)
            {
                var list = new List<OptionItem>(radio.Options);
                var firstOption = list.FirstOrDefault();
                // An empty list selects nothing and leaves Value unchanged.
                if (firstOption == null)
                    return;
                firstOption.IsSelected = true;
                radio.Value = firstOption.Value;
                // For example, with [A, B, C] and none selected, A becomes selected and Value
                // becomes A.Value. The new list then runs this handler again, where Any finds A
                // selected and returns.
                radio.Options = list;
            }
        }
    }
}
