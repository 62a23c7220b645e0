/*
 * Shows a simple local notification through the system NotificationManager, and is registered for
 * DependencyService as INotificationService. On Android 8.0 and later it first creates the channel
 * that the notification is posted to.
 */
using Android.Content;
using Android.App;
using Android.OS;
using ObreRo.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(ObreRo.Droid.NotificationService))]

namespace ObreRo.Droid
{
    public class NotificationService : INotificationService
    {
             
        public void ShowNotification(string title,string message)
        {
            var context = Android.App.Application.Context;

            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            string channelId = "default_channel";

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(channelId, "Default Channel", NotificationImportance.Default);
                // Creating a channel that already exists does not duplicate it, so repeating this
                // call for each notification keeps a single channel.
                notificationManager.CreateNotificationChannel(channel);
            }

            var builder = new AndroidX.Core.App.NotificationCompat.Builder(context, channelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(2131165547)
                .SetAutoCancel(true);

            // The fixed id 0 means each new notification replaces the previous one instead of
            // stacking.
            notificationManager.Notify(0, builder.Build());
        }
    }
}
