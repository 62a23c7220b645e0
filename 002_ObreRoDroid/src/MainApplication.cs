/*
 * Application subclass whose OnCreate initializes Firebase push notifications once per process. On
 * Android 8.0 and later, where notifications need a channel, it first names the default
 * notification channel.
 */
using Android.App;
using Android.OS;

using Android.Runtime;
using Plugin.FirebasePushNotification;
using System;

namespace ObreRo.Droid
{
    [Application]
    public class MainApplication : Application
    {
        /// <summary>
        /// Xamarin.Android needs this handle constructor to create the managed peer for the Java
        /// application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
            : base(handle, transer)   {       }

        public override void OnCreate()
        {
            base.OnCreate();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                FirebasePushNotificationManager.DefaultNotificationChannelId = "FirebasePushNotificationChannel";
                FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
            }
            FirebasePushNotificationManager.Initialize(this, false);

        }
    }
}
