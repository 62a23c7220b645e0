// Stand-in for Mono.Android's Android.Content (Context, Intent, ClipData), Android.Content.PM and
// Android.Content.Res. Starting an activity shows the intent on the device's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.OS
{
    public interface IParcelable { }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";

        public virtual string PackageName => Android.App.ApplicationHost.PackageName;
        public virtual Res.Resources Resources => Res.Resources.System;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual ContentResolver ContentResolver => new ContentResolver();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return Android.App.NotificationManager.Instance;
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                // Any other name gives null here, whereas Android returns a system service for
                // each other name it defines, such as the connectivity service.
                default: return null;
            }
        }

        /// <summary>Another app or screen is opened: the device shows what was asked for.</summary>
        public virtual void StartActivity(Intent intent) => DeviceBridge.Phone.Show("activity", intent.ToString());
    }

    public class ContentResolver : Java.Lang.Object { }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className) { PackageName = package; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraInitialIntents = "android.intent.extra.INITIAL_INTENTS";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        /// <summary>
        /// Component is the .NET type's full name here, whereas an Android Intent holds a
        /// ComponentName with the package and the Java class name.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type?.FullName; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Package { get; private set; }
        public string Type { get; private set; }
        public string Component { get; }
        public ActivityFlags Flags { get; private set; }
        public ClipData ClipData { get; set; }
        /// <summary>The extras put on the intent.</summary>
        public IDictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }

        public Intent PutExtra(string name, IParcelable[] value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, IParcelable value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        /// <summary>
        /// Data set earlier is kept here, whereas Android's setType clears any data set before it,
        /// just as its setData clears the type.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }

        /// <summary>No other app is installed on the stand-in phone.</summary>
        public ComponentName ResolveActivity(PM.PackageManager pm) => null;

        /// <summary>What the device shows: a chooser lists its title and choices; an intent its action, data and target app.</summary>
        public override string ToString()
        {
            if (Action == ActionChooser)
            {
                var choices = new List<Intent>();
                if (Extras.TryGetValue(ExtraIntent, out var t) && t is Intent target) choices.Add(target);
                if (Extras.TryGetValue(ExtraInitialIntents, out var i) && i is IParcelable[] initial)
                    choices.AddRange(initial.OfType<Intent>().Where(x => !choices.Contains(x)));
                return (Extras.TryGetValue(ExtraTitle, out var title) ? title + ": " : "") + string.Join(" | ", choices);
            }
            var parts = new List<string> { Action ?? Component };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add(Type);
            if (Package != null) parts.Add("(" + Package + ")");
            return string.Join(" ", parts);
        }
    }

    public class ClipData : Java.Lang.Object
    {
        readonly List<Item> items = new List<Item>();
        public int ItemCount => items.Count;
        public Item GetItemAt(int index) => items[index];
        public void AddItem(Item item) => items.Add(item);

        public class Item : Java.Lang.Object
        {
            public Item(Android.Net.Uri uri) { Uri = uri; }
            public Android.Net.Uri Uri { get; }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public class PackageManager : Java.Lang.Object { }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}
