/*
 * Shows a toast-style notification with a title and a description, using the platform
 * IToastNotificator taken from the Xamarin.Forms DependencyService.
 */
using System;
using System.Threading.Tasks;
using Plugin.Toasts;
using Xamarin.Forms;
namespace ObreRo
{
    public static class NotificationUtil
    {
        public static async Task showAsync(string title, string message)
        {
            var notificator = DependencyService.Get<IToastNotificator>();
            var options = new NotificationOptions()
            {
                Title = title,
                Description = message
            };

            await notificator.Notify(options);
        }
    }
}
