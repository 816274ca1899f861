/*
 * Small interfaces an input control can implement: binding its value, closed state, entry,
 * out-of-tolerance and changed-sale-amount flags to a binding path, taking commands to broadcast
 * close state or value changes, and taking reason options. Only the value, closed-state and entry
 * bindings accept a BindingMode, which defaults to BindingMode.Default.
 */
using Xamarin.Forms;

namespace Cydarex.Views.Controls.DataTypeInputControls
{
    public interface IInputControl
    {
        void BindControlValueProperty(string path, BindingMode bindingMode = BindingMode.Default);
    }

    public interface IInputControlCloseAware
    {
        void BindControlIsClosedProperty(string path, BindingMode bindingMode = BindingMode.Default);
    }

    public interface IInputControlCloseStateBroadcaster
    {
        /// <summary>
        /// The control receives an ICommand to invoke, not a binding path.
        /// </summary>
        void SetBroadcastCloseStateCommand(System.Windows.Input.ICommand setCloseStateAction);
    }

    public interface IInputControlOutOfToleranceAware
    {
        void BindControlIsOutOfToleranceProperty(string path);
    }

    public interface IInputControlSaleAmountChangeAware
    {
        void BindControlHasChangedSaleAmountProperty(string path);
    }


    public interface IInputControlShowsReasonSelection
    {
        void SetReasonOptions(System.Collections.Generic.List<string> reasonOptions);
    }

    public interface IInputControlValueChangeBroadcaster
    {
        void SetBroadcastValueChangeCommand(System.Windows.Input.ICommand broadcastValueChangeCommand);
    }

    public interface IInputControlWithValidation
    {
        void BindControlEntryProperty(string path, BindingMode bindingMode = BindingMode.Default);
    }
}
