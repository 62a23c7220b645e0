// Stand-in for the AndroidX.Core bindings 002 uses: NotificationCompat.Builder, ActivityCompat,
// ContextCompat and FileProvider.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using DeviceBridge;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification;

            public Builder(Context context, string channelId) { notification = new Notification { ChannelId = channelId }; }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Notification Build() => notification;
        }
    }

    public class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat
    {
        /// <summary>Every drawable resource is a small bitmap on the stand-in phone.</summary>
        public static Drawable GetDrawable(Context context, int id) => new BitmapDrawable(context?.Resources, new Bitmap(48, 48));

        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
            Phone.IsAllowed(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Only the file name follows the authority and no path configuration is checked, whereas
        /// the AndroidX FileProvider maps configured roots and throws for a file outside them.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/" + System.IO.Path.GetFileName(file.AbsolutePath));
    }
}
