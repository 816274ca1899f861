/*
 * A vertical StackLayout that builds one input control for each EntryInputItemData in EntryData
 * and wires that control to its item. Assigning EntryData clears the children and, for each item,
 * creates a control type chosen by the item's DataType through
 * EntryTypeDefinitionConstants.EntryTypeControlMap. Each control is bound to item properties
 * according to the capability interfaces it implements, then given the item as BindingContext and
 * handed the form's commands and reason options. Those commands and options are read only during
 * this rebuild, so they need to be set before EntryData to reach the controls.
 */
using System.Collections.Generic;
using System;
using System.Windows.Input;
using Cydarex.Constants;
using Cydarex.Models.ItemModels;
using Cydarex.Views.Controls.DataTypeInputControls;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    public class EntryInputForm : StackLayout
    {
        /// <summary>
        /// TwoWay by default; only assigning a different list runs OnEntryDataChanged, so adding to
        /// or removing from the current list does not rebuild the children.
        /// </summary>
        public static readonly BindableProperty EntryDataProperty =
            BindableProperty.Create(nameof(EntryData), typeof(List<EntryInputItemData>), typeof(EntryInputForm),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnEntryDataChanged);

        /// <summary>
        /// Passed to reason-selecting controls only when the children are built; a later change is
        /// not forwarded to existing controls.
        /// </summary>
        public static readonly BindableProperty ReasonOptionsProperty =
            BindableProperty.Create(nameof(ReasonOptions), typeof(List<string>), typeof(EntryInputForm));

        public static readonly BindableProperty ShowErrorDetailCommandProperty =
            BindableProperty.Create(nameof(ShowErrorDetailCommand), typeof(ICommand), typeof(EntryInputForm));

        public static readonly BindableProperty BroadcastClosedStateCommandProperty =
            BindableProperty.Create(nameof(BroadcastClosedStateCommand), typeof(ICommand), typeof(EntryInputForm));

        public static readonly BindableProperty BroadcastValueChangeCommandProperty =
            BindableProperty.Create(nameof(BroadcastValueChangeCommand), typeof(ICommand), typeof(EntryInputForm));

        public List<EntryInputItemData> EntryData
        {
            get => (List<EntryInputItemData>) GetValue(EntryDataProperty);
            set => SetValue(EntryDataProperty, value);
        }

        public List<string> ReasonOptions
        {
            get => (List<string>) GetValue(ReasonOptionsProperty);
            set => SetValue(ReasonOptionsProperty, value);
        }

        public ICommand ShowErrorDetailCommand
        {
            get => (ICommand) GetValue(ShowErrorDetailCommandProperty);
            set => SetValue(ShowErrorDetailCommandProperty, value);
        }

        public ICommand BroadcastClosedStateCommand
        {
            get => (ICommand) GetValue(BroadcastClosedStateCommandProperty);
            set => SetValue(BroadcastClosedStateCommandProperty, value);
        }

        public ICommand BroadcastValueChangeCommand
        {
            get => (ICommand) GetValue(BroadcastValueChangeCommandProperty);
            set => SetValue(BroadcastValueChangeCommandProperty, value);
        }

        private static void OnEntryDataChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value fails this pattern, so the existing children stay in place.
            if (newValue is IEnumerable<EntryInputItemData> updatedQuestions)
            {
                var entryControl = (EntryInputForm) bindable;
                entryControl.Spacing = 20;
                entryControl.Children.Clear();
                foreach (var entryInputItemData in updatedQuestions)
                {
                    var questionControl = GetSaleEntryControl(entryInputItemData.DataType);
                    // Only controls implementing IInputControl are added; a mapped type that is
                    // not a View yields null from the as-cast and is skipped, as is the Label
                    // fallback.
                    if (questionControl is IInputControl inputControl)
                    {
                        if (questionControl is IInputControlWithValidation validationControl)
                            validationControl.BindControlEntryProperty(".", bindingMode: BindingMode.TwoWay);

                        if (questionControl is IInputControlCloseAware closeAwareControl)
                            closeAwareControl.BindControlIsClosedProperty(nameof(EntryInputItemData.IsClosed), bindingMode: BindingMode.TwoWay);

                        if (questionControl is IInputControlOutOfToleranceAware outOfToleranceAwareControl)
                            outOfToleranceAwareControl.BindControlIsOutOfToleranceProperty(nameof(EntryInputItemData.IsOutToleranceSaleAmount));

                        if (questionControl is IInputControlSaleAmountChangeAware amountChangeAwareControl)
                            amountChangeAwareControl.BindControlHasChangedSaleAmountProperty(nameof(EntryInputItemData.HasChangedSaleAmount));

                        // Value is bound TwoWay so edits in the control write back to the item's
                        // Value.
                        inputControl.BindControlValueProperty(nameof(EntryInputItemData.Value), bindingMode: BindingMode.TwoWay);
                        questionControl.BindingContext = entryInputItemData;

                        // The command instance current at rebuild time is passed, and every
                        // broadcasting control receives that same instance.
                        if (questionControl is IInputControlCloseStateBroadcaster closeStateBroadcaster)
                            closeStateBroadcaster.SetBroadcastCloseStateCommand(entryControl.BroadcastClosedStateCommand);

                        if (questionControl is IInputControlValueChangeBroadcaster valueChangeBroadcaster)
                            valueChangeBroadcaster.SetBroadcastValueChangeCommand(entryControl.BroadcastValueChangeCommand);

                        if (questionControl is IInputControlShowsReasonSelection reasonSelectionControl)
                            reasonSelectionControl.SetReasonOptions(entryControl.ReasonOptions);

                        entryControl.Children.Add(questionControl);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the control type for a DataType key and creates it with its parameterless
        /// constructor; an unmapped key returns a Label naming the unknown type.
        /// </summary>
        private static View GetSaleEntryControl(string dataType)
        {
            var controlMapKeys = EntryTypeDefinitionConstants.EntryTypeControlMap.Keys;
            return controlMapKeys.Contains(dataType) ? 
                Activator.CreateInstance(EntryTypeDefinitionConstants.EntryTypeControlMap[dataType]) as View 
                : new Label {Text = "Unknown Data Type: " + dataType};
        }
    }
}
