// Stand-in for Mono.Android's Android.App: the application and activity classes with the lifecycle the
// console device drives (ApplicationHost), results of started activities, and notifications shown on the
// device's screen.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using DeviceBridge;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        /// <summary>The Java class name the manifest uses.</summary>
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Application : Context
    {
        static Context current;

        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        /// <summary>The running application (set by ApplicationHost; a plain one until then).</summary>
        public static Context Context
        {
            get => current ?? (current = new Application());
            internal set => current = value;
        }

        public virtual void OnCreate() { }
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Android.Views.Window Window { get; } = new Android.Views.Window();
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>Back at the bottom of the app closes it.</summary>
        public virtual void OnBackPressed() => Finish();

        public void RunOnUiThread(Action action) => Phone.RunOnAppThread(action);

        /// <summary>The device shows the started activity as a question; `answer OK` returns Result.Ok to
        /// OnActivityResult, anything else Result.Canceled (no data comes back).</summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Phone.Ask("activity", intent.ToString(), "OK", "Cancel").ContinueWith(t => Phone.RunOnAppThread(() =>
                OnActivityResult(requestCode, string.Equals(t.Result, "OK", StringComparison.OrdinalIgnoreCase) ? Result.Ok : Result.Canceled, null)));
        }

        /// <summary>Permissions are answered by the device's user: granted unless `deny` was said.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => Phone.IsAllowed(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            Phone.RunOnAppThread(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            if (ApplicationHost.CurrentActivity == this) ApplicationHost.MarkFinished();
        }

        /// <summary>Closes this activity and all below it: the app ends.</summary>
        public void FinishAffinity() => Finish();

        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() { OnStart(); OnResume(); }
        internal void PerformStop() { OnPause(); OnStop(); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    /// <summary>How the console device starts and stops the app, as Android does.</summary>
    public static class ApplicationHost
    {
        /// <summary>The app's package name (AndroidManifest.xml).</summary>
        public const string PackageName = "com.obrero.droid";

        public static Application Application { get; private set; }
        public static Activity CurrentActivity { get; private set; }
        /// <summary>True once the app has closed itself (FinishAffinity, Finish, back at its root).</summary>
        public static bool Finished { get; private set; }

        /// <summary>Starts the app in <paramref name="appAssembly"/>: creates its [Application] class and calls OnCreate, then
        /// launches its [Activity(MainLauncher = true)] (OnCreate, OnStart, OnResume). Call it on the app's thread.</summary>
        public static Activity Start(Assembly appAssembly)
        {
            var types = appAssembly.GetTypes();
            var appType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            if (appType != null)
            {
                var ctor = appType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
                Application = (Application)(ctor != null
                    ? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                    : Activator.CreateInstance(appType));
                Android.App.Application.Context = Application;
                Application.OnCreate();
            }
            var launcher = types.First(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Launch(launcher, new Intent("android.intent.action.MAIN"));
        }

        /// <summary>Creates an activity and runs it up to OnResume.</summary>
        public static Activity Launch(Type activityType, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Intent = intent;
            CurrentActivity = activity;
            activity.PerformCreate(null);
            activity.PerformStart();
            return activity;
        }

        /// <summary>The device's `quit`: the activity goes to the background (OnPause, OnStop).</summary>
        public static void Stop() => CurrentActivity?.PerformStop();

        internal static void MarkFinished()
        {
            if (Finished) return;
            Finished = true;
            Phone.Show("finished", "the app closed itself");
        }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public bool AutoCancel { get; set; }
        public string ChannelId { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();

        public void CreateNotificationChannel(NotificationChannel channel) { }

        /// <summary>The notification appears on the device's screen.</summary>
        public void Notify(int id, Notification notification) =>
            Phone.Show("notification", string.IsNullOrEmpty(notification.Text) ? notification.Title : notification.Title + ": " + notification.Text);
    }
}
