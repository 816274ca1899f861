/*
 * Implements a free-text input control whose bindable properties re-run validation on the bound
 * entry and can notify a registered command. A change to Value or HasChangedSaleAmount runs the
 * tolerance check and then executes the broadcast command, but only while the entry can be
 * modified. A change to the tolerance flag only re-validates, and a change to IsClosed runs full
 * entry validation without checking CanModify. Tapping opens an action sheet built from
 * ReasonOptions, and the picked text is written into Value, so it goes through the same change
 * handler.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Cydarex.Models.ItemModels;
using Cydarex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls.DataTypeInputControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VarcharInputControl : Grid, IInputControl, IInputControlCloseAware, IInputControlWithValidation, IInputControlValueChangeBroadcaster, IInputControlOutOfToleranceAware, IInputControlSaleAmountChangeAware, IInputControlShowsReasonSelection
    {
        /// <summary>
        /// Value defaults to one-way binding, so typing back into a source needs a caller to bind
        /// with an explicit mode; each change goes to OnValueChanged.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(VarcharInputControl), propertyChanged: OnValueChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty InputEntryProperty =
            BindableProperty.Create(nameof(InputEntry), typeof(EntryInputItemData), typeof(VarcharInputControl), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty IsClosedProperty =
            BindableProperty.Create(nameof(IsClosed), typeof(bool), typeof(VarcharInputControl), propertyChanged: OnIsClosedChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty IsOutToleranceSaleAmountProperty =
            BindableProperty.Create(nameof(IsOutToleranceSaleAmount), typeof(bool), typeof(VarcharInputControl), propertyChanged: OnOutToleranceSaleAmountChanged, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty ReasonOptionsProperty =
            BindableProperty.Create(nameof(ReasonOptions), typeof(System.Collections.Generic.List<string>), typeof(VarcharInputControl), defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty HasChangedSaleAmountProperty =
            BindableProperty.Create(nameof(HasChangedSaleAmount), typeof(bool), typeof(VarcharInputControl), propertyChanged: OnHasChangedSaleAmountPropertyChanged, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Stays null until SetBroadcastValueChangeCommand is called, and every handler uses ?. so
        /// changes made before that are validated but not announced.
        /// </summary>
        private ICommand _broadcastValueChangeCommand;

        public VarcharInputControl()
        {
            InitializeComponent();
        }

        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // This compares object references, so it only skips a call when the very same instance
            // is passed, not when two distinct strings hold equal text.
            if (oldValue == newValue) return;

            var owner = bindable as VarcharInputControl;
            // If Value arrives before InputEntry is bound, that change is neither validated nor
            // broadcast, so binding order matters.
            if (owner.InputEntry == null) return;
            
            // Read-only entries are left untouched and produce no broadcast.
            if(owner.InputEntry.CanModify)
            {
                var validator = App.GetService<IDataValidator>();
                validator.ValidateOnToleranceCheck(owner.IsOutToleranceSaleAmount, owner.InputEntry);
                // Runs after validation so listeners see the entry state the tolerance check just
                // produced.
                owner._broadcastValueChangeCommand?.Execute(null);
            }
        }
        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        public EntryInputItemData InputEntry
        {
            get => (EntryInputItemData)GetValue(InputEntryProperty);
            set => SetValue(InputEntryProperty, value);
        }
        public bool IsClosed
        {
            get => (bool)GetValue(IsClosedProperty);
            set => SetValue(IsClosedProperty, value);
        }
        /// <summary>
        /// Has no CanModify or old-versus-new check, so every change of the flag, opening or
        /// closing, re-validates the whole entry.
        /// </summary>
        private static void OnIsClosedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as VarcharInputControl;
            if (control.InputEntry != null)
            {
                var validator = App.GetService<IDataValidator>();
                validator.ValidateEntry(control.InputEntry);
            }
        }
        /// <summary>
        /// Unlike the Value and HasChangedSaleAmount handlers, this one validates without executing
        /// the broadcast command.
        /// </summary>
        private static void OnOutToleranceSaleAmountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as VarcharInputControl;
            if (control.InputEntry != null && control.InputEntry.CanModify)
            {
                var validator = App.GetService<IDataValidator>();
                validator.ValidateOnToleranceCheck(control.IsOutToleranceSaleAmount, control.InputEntry);
            }

        }
        public bool IsOutToleranceSaleAmount
        {
            get => (bool)GetValue(IsOutToleranceSaleAmountProperty);
            set => SetValue(IsOutToleranceSaleAmountProperty, value);
        }

        public System.Collections.Generic.List<string> ReasonOptions
        {
            get => (System.Collections.Generic.List<string>)GetValue(ReasonOptionsProperty);
            set => SetValue(ReasonOptionsProperty, value);
        }
        public bool HasChangedSaleAmount
        {
            get => (bool)GetValue(HasChangedSaleAmountProperty);
            set => SetValue(HasChangedSaleAmountProperty, value);
        }
        /// <summary>
        /// Follows OnValueChanged but without the reference-equality guard, so any change of the
        /// flag revalidates and broadcasts for a modifiable entry.
        /// </summary>
        private static void OnHasChangedSaleAmountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as VarcharInputControl;
            if (control.InputEntry == null) return;

            if (control.InputEntry.CanModify)
            {
                var validator = App.GetService<IDataValidator>();
                validator.ValidateOnToleranceCheck(control.IsOutToleranceSaleAmount, control.InputEntry);
                control._broadcastValueChangeCommand?.Execute(null);
            }
        }
        /// <summary>
        /// BindingMode.Default takes the property's own default, which is one-way for all the
        /// properties here.
        /// </summary>
        public void BindControlValueProperty(string path, BindingMode bindingMode = BindingMode.Default)
        {
            this.SetBinding(ValueProperty, path, bindingMode);
        }
        public void BindControlEntryProperty(string path, BindingMode bindingMode = BindingMode.Default)
        {
            this.SetBinding(InputEntryProperty, path, bindingMode);
        }
        public void BindControlIsClosedProperty(string path, BindingMode bindingMode = BindingMode.Default)
        {
            this.SetBinding(IsClosedProperty, path, bindingMode);
        }
        public void SetBroadcastValueChangeCommand(ICommand broadcastValueChangeCommand)
        {
            _broadcastValueChangeCommand = broadcastValueChangeCommand;
        }

        /// <summary>
        /// Takes no mode argument, so this binding is always one-way.
        /// </summary>
        public void BindControlIsOutOfToleranceProperty(string path)
        {
            this.SetBinding(IsOutToleranceSaleAmountProperty, path);
        }

        public void BindControlHasChangedSaleAmountProperty(string path)
        {
            this.SetBinding(HasChangedSaleAmountProperty, path);
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Action<string> itemAction = new Action<string>((string itemText) =>
            {
                // Assigning through the property setter triggers OnValueChanged, so a picked
                // reason is validated and broadcast just like typed input.
                Value = itemText;
            });

            // With no options, null or empty, the tap does nothing and no sheet is shown.
            if (ReasonOptions == null || !ReasonOptions.Any()) return;

            string title = "Select Reason";
            var actionSheetOptions = new Acr.UserDialogs.ActionSheetConfig()
                .SetTitle(title)
                .SetCancel();

            foreach (string option in ReasonOptions)
            {
                // The foreach variable is a fresh copy each pass, so each button's lambda writes
                // its own option text and not the last one.
                actionSheetOptions.Add(option, () => itemAction(option));
            }

            var userDialogsService = App.GetService<Acr.UserDialogs.IUserDialogs>();
            userDialogsService.ActionSheet(actionSheetOptions);
        }

        public void BindControlReasonOptionsProperty(string path)
        {
            this.SetBinding(ReasonOptionsProperty, path);
        }

        /// <summary>
        /// Sets the options directly instead of through a binding, for callers that already hold
        /// the list.
        /// </summary>
        public void SetReasonOptions(System.Collections.Generic.List<string> reasonOptions)
        {
            ReasonOptions = reasonOptions;
        }
    }
}
