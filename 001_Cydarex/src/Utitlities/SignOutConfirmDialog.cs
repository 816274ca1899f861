/*
 * Shows a logout confirmation and runs the action set with SetSignOutAction only when the user
 * picks Ok. SetSignOutAction returns the same instance for chaining and must be called before the
 * user answers. Cancel, or no action set, does nothing.
 */
using System;

using Acr.UserDialogs;

namespace Cydarex.Utitlities
{
    public class SignOutConfirmDialog
    {
        private readonly IUserDialogs _userDialogs;
        private Action? _invokeSignOutAction;

        public SignOutConfirmDialog(IUserDialogs userDialogs)
        {
            _userDialogs = userDialogs;
        }

        public SignOutConfirmDialog SetSignOutAction(Action action)
        {
            _invokeSignOutAction = action;
            return this;
        }

        public void ShowConfirmDialog()
        {
            var confirmConfig = new ConfirmConfig
            {
                Title = "Please Confirm",
                Message = "Are you sure you want to logout",
                OkText = "Ok",
                CancelText = "Cancel",
                OnAction = (answer) => OnSignOut(answer)
            };

            // The answer arrives later through OnAction. This call does not wait for it.
            _userDialogs.Confirm(confirmConfig);
        }

        private void OnSignOut(bool answer)
        {
            if (answer)
            {
                _invokeSignOutAction?.Invoke();
            }
        }

    }
}
