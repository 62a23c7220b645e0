// Stand-in for Xamarin.Essentials Permissions, DeviceInfo, DeviceDisplay, AppInfo, VersionTracking, Launcher,
// PhoneDialer, MediaPicker and Platform: they describe the stand-in device and show on its screen what was asked.
using System;
using System.IO;
using System.Threading.Tasks;
using DeviceBridge;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class Phone : BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        /// <summary>Granted unless the device's user denied it (`deny NAME`).</summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(DeviceBridge.Phone.IsAllowed(typeof(TPermission).Name) ? PermissionStatus.Granted : PermissionStatus.Denied);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            CheckStatusAsync<TPermission>();
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) { this.name = name; }
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? "";
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version { get; } = new Version(11, 0);
        public static string Name => "ObreRo device";
        public static string Model => "ObreRo stand-in";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 2.75);
    }

    public static class AppInfo
    {
        public static string VersionString => "1.0.0";
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
    }

    public static class Launcher
    {
        static readonly string[] known = { "http", "https", "geo", "tel", "mailto", "sms" };

        /// <summary>The stand-in device has a browser, maps, dialer, mail and sms; no other app.</summary>
        public static Task<bool> CanOpenAsync(string uri) =>
            Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out var u) && Array.IndexOf(known, u.Scheme) >= 0);
        public static Task OpenAsync(string uri) { DeviceBridge.Phone.Show("launcher", uri); return Task.CompletedTask; }
        public static Task OpenAsync(Uri uri) => OpenAsync(uri.OriginalString);
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => DeviceBridge.Phone.Show("dialer", number);
    }

    public class FileResult
    {
        public FileResult(string fullPath, string contentType) { FullPath = fullPath; FileName = Path.GetFileName(fullPath); ContentType = contentType; }
        public string FullPath { get; }
        public string FileName { get; }
        public string ContentType { get; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        // A tiny JPEG-looking file (start/end markers around a few bytes) stands for the photo.
        static readonly byte[] photo = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0x00, 0x01, 0xFF, 0xD9 };

        static Task<FileResult> Take(string kind, string permission)
        {
            if (!DeviceBridge.Phone.IsAllowed(permission))
                return Task.FromException<FileResult>(new PermissionException(permission + " permission was not granted: Denied"));
            var path = Path.Combine(DeviceBridge.Phone.DataFolder, kind + "-" + DateTime.Now.Ticks + ".jpg");
            File.WriteAllBytes(path, photo);
            DeviceBridge.Phone.Show(kind, Path.GetFileName(path), transient: true);
            return Task.FromResult(new FileResult(path, "image/jpeg"));
        }

        public static Task<FileResult> CapturePhotoAsync() => Take("camera", "Camera");
        public static Task<FileResult> PickPhotoAsync() => Take("gallery", "StorageRead");
    }

    public static class Platform
    {
        /// <summary>Called from the Android head's MainActivity; nothing to set up on the stand-in device.</summary>
        public static void Init(object activity, object bundle) { }
    }
}
