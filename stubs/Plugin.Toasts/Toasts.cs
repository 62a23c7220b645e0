// Stand-in for Toasts.Forms.Plugin: a notification is shown on the stand-in device's screen as a toast.
using System.Threading.Tasks;
using DeviceBridge;
using Xamarin.Forms;

namespace Plugin.Toasts
{
    public interface INotificationOptions
    {
        string Title { get; }
        string Description { get; }
    }

    public class NotificationOptions : INotificationOptions
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public interface INotificationResult { }

    public interface IToastNotificator
    {
        Task<INotificationResult> Notify(INotificationOptions options);
    }

    public class ToastNotification : IToastNotificator
    {
        class Result : INotificationResult { }

        /// <summary>Called by the Android head's MainActivity; registers the notificator with DependencyService.</summary>
        public static void Init(object context) => DependencyService.Register<IToastNotificator, ToastNotification>();

        public Task<INotificationResult> Notify(INotificationOptions options)
        {
            Phone.Show("toast", string.IsNullOrEmpty(options.Title) ? options.Description : options.Title + ": " + options.Description, transient: true);
            return Task.FromResult<INotificationResult>(new Result());
        }
    }
}

namespace Toasts.Forms.Plugin.Abstractions
{
    // The app only imports this namespace.
    internal static class Placeholder { }
}
