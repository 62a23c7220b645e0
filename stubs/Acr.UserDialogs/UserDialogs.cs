// Stand-in for Acr.UserDialogs: a confirm waits for the device's `answer`; a progress dialog stays on its screen
// until disposed.
using System;
using System.Threading.Tasks;
using DeviceBridge;

namespace Acr.UserDialogs
{
    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> Action { get; set; }
    }

    public interface IProgressDialog : IDisposable
    {
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);
        IDisposable Confirm(ConfirmConfig config);
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new DeviceDialogs();

        /// <summary>Called by the Android head's MainActivity with the activity; nothing to keep here.</summary>
        public static void Init(object activity) { }
    }

    class DeviceDialogs : IUserDialogs
    {
        IProgressDialog loading;

        public void ShowLoading(string title = null)
        {
            HideLoading();
            loading = Progress(new ProgressDialogConfig { Title = title });
        }

        public void HideLoading()
        {
            loading?.Hide();
            loading = null;
        }

        public IProgressDialog Progress(ProgressDialogConfig config)
        {
            // Only the title reaches the device and IsDeterministic is ignored, so no percentage
            // is shown, whereas Acr.UserDialogs shows percent progress for a deterministic dialog.
            var dialog = new ProgressDialog(config.Title);
            dialog.Show();
            return dialog;
        }

        /// <summary>Ok when the answer is the OK text (or "ok"); anything else is Cancel.</summary>
        public IDisposable Confirm(ConfirmConfig config)
        {
            var options = string.IsNullOrEmpty(config.CancelText) || config.CancelText == config.OkText
                ? new[] { config.OkText } : new[] { config.OkText, config.CancelText };
            var text = string.IsNullOrEmpty(config.Title) ? config.Message : config.Title + ": " + config.Message;
            var closed = new Closer(() => Phone.Close("confirm"));
            Phone.Ask("confirm", text, options).ContinueWith(t =>
            {
                var ok = string.Equals(t.Result, config.OkText, StringComparison.OrdinalIgnoreCase)
                      || string.Equals(t.Result, "ok", StringComparison.OrdinalIgnoreCase);
                if (!closed.Done) Phone.RunOnAppThread(() => config.Action?.Invoke(ok));
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
            return closed;
        }
    }

    class Closer : IDisposable
    {
        readonly Action close;
        public Closer(Action close) { this.close = close; }
        public bool Done { get; private set; }
        public void Dispose() { if (!Done) { Done = true; close(); } }
    }

    class ProgressDialog : IProgressDialog
    {
        readonly string title;
        Overlay shown;
        public ProgressDialog(string title) { this.title = title; }
        public bool IsShowing => shown != null;
        public void Show() { if (shown == null) shown = Phone.Show("loading", title ?? ""); }
        public void Hide() { if (shown != null) { Phone.Close(shown); shown = null; } }
        public void Dispose() => Hide();
    }
}
