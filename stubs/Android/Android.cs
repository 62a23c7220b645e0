// Stand-in for Mono.Android's small namespaces: Android.Runtime, Android.OS, Android.Net, Android.Util,
// Android.Manifest, Android.Provider and Android.Telephony, as 002 uses them.
using System;
using System.IO;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are fixed constants here: nothing to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public const string Manufacturer = "ObreRo";
        public const string Model = "Console Phone";

        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 13.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>Saved state handed to OnCreate; the stand-in device never restores one.</summary>
    public class Bundle : Java.Lang.Object { }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        /// <summary>Shared folders live in the app's data folder on the stand-in phone.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var dir = Path.Combine(DeviceBridge.Phone.DataFolder, "storage", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Scheme => text.Contains(":") ? text.Substring(0, text.IndexOf(':')) : null;
        public string Host => System.Uri.TryCreate(text, System.UriKind.Absolute, out var uri) ? uri.Host : null;
        public override string ToString() => text;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object { }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        // Same screen as Xamarin.Essentials' DeviceDisplay stand-in: 1080 x 1920 px at density 2.75.
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.75f;
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The stand-in phone's secure settings: only its Android id is set.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? "5f2c8a41d07e93b6" : null;
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>The stand-in phone's IMEI.</summary>
        public string Imei => "356938035643809";
    }
}
