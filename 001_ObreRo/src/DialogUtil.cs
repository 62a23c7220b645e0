/*
 * Wraps the Acr.UserDialogs singleton to show an indeterminate progress dialog and confirm
 * dialogs. Each method returns the handle the library gives back, and callers dispose that handle
 * to close the dialog.
 */
using System;
using Acr.UserDialogs;
namespace ObreRo
{
    public static class DialogUtil
    {
        /// <summary>
        /// The message is used as the title, and setting IsDeterministic to false means no
        /// percentage is shown.
        /// </summary>
        public static IProgressDialog ShowProgress(string message)
        {
            return UserDialogs.Instance.Progress(new ProgressDialogConfig
            {
                Title = message,
                IsDeterministic = false
            });
        }

        public static IDisposable ShowDialog(string title, string message)
        {
           return UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = "Ok",
                CancelText = "Cancel",
                Action = DoNothing
            });
        }

        /// <summary>
        /// Unlike the two-button ShowDialog above, this sets only OkText.
        /// </summary>
        public static IDisposable ShowDialogWithOk(string title, string message)
        {
            return UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = "Ok",
                Action = DoNothing
            });
        }

        /// <summary>
        /// The callback receives the user's choice from the library as a bool.
        /// </summary>
        public static IDisposable ShowDialog(string title, string message, string okMsg, string cancelMsg, Action<bool> action)
        {
            return UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Message = message,
                Title = title,
                OkText = okMsg,
                CancelText = cancelMsg,
                Action = action
            });
        }

        /// <summary>
        /// Default callback for the fixed-text dialogs, so the user's answer is ignored.
        /// </summary>
        private static void DoNothing(bool obj)
        {
        }
    }
}
