/*
 * Starts the Android app. OnCreate stores the activity as the static instance and initializes
 * Essentials, Forms, maps and the plugins. It then gives the launch intent to the push plugin,
 * stores the screen size in dp on App, and loads App with a Prism initializer that maps
 * IDeviceService to the Android DeviceService. Activities started through StartActivity report
 * back through a callback, kept per request code until OnActivityResult runs it once.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Plugin.FirebasePushNotification;
using Prism;
using Prism.Ioc;
using Xamarin.Forms;

namespace ObreRo.Droid
{
    [Activity(Name = "com.obrero.droid.MainActivity", Label = "ObreRo", MainLauncher = true)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static MainActivity Instance { get; private set; }

        /// <summary>
        /// A second StartActivity with the same request code replaces the earlier callback, which
        /// then never runs.
        /// </summary>
        readonly Dictionary<int, Action<int, Result, Intent>> activityResultCallbacks = new Dictionary<int, Action<int, Result, Intent>>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Instance = this;

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            Xamarin.FormsMaps.Init(this, savedInstanceState);
            Acr.UserDialogs.UserDialogs.Init(this);
            Rg.Plugins.Popup.Popup.Init(this);
            Plugin.Toasts.ToastNotification.Init(this);
            DependencyService.Register<Plugin.Toasts.ToastNotification>();
            FirebasePushNotificationManager.ProcessIntent(this, Intent);

            var metrics = Resources.DisplayMetrics;
            // Pixels divided by density, truncated: 1080 px at density 2.75 gives 392 dp.
            App.screenWidth = (int)(metrics.WidthPixels / metrics.Density);
            App.screenHeight = (int)(metrics.HeightPixels / metrics.Density);

            LoadApplication(new App(new AndroidInitializer()));
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            FirebasePushNotificationManager.ProcessIntent(this, intent);
        }

        /// <summary>Starts an activity for a result; the callback gets it in OnActivityResult.</summary>
        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> callback)
        {
            activityResultCallbacks[requestCode] = callback;
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (activityResultCallbacks.TryGetValue(requestCode, out var callback))
            {
                // The entry is removed before the call, so it is gone even if the callback throws,
                // and a callback that starts another activity with the same code keeps its new
                // entry.
                activityResultCallbacks.Remove(requestCode);
                callback(requestCode, resultCode, data);
            }
        }
    }

    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.Register<ObreRo.Services.IDeviceService, Services.DeviceService>();
        }
    }
}
