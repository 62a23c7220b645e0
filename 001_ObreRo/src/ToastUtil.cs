using Plugin.Toasts;
using Xamarin.Forms;

namespace ObreRo
{
    /// <summary>
    /// Short message shown as a toast through the platform's IToastNotificator, as NotificationUtil
    /// does; nothing is shown when the platform registered none.
    /// </summary>
    public static class ToastUtil
    {
        public static void Show(string message)
        {
            DependencyService.Get<IToastNotificator>()?.Notify(new NotificationOptions { Description = message });
        }
    }
}
