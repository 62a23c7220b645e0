// Stand-in for Xamarin.Forms.Platform.Android's start-up: Forms.Init installs a headless platform for
// Xamarin.Forms 5 on the console device (platform services, device info, system resources, Application.Properties
// kept in a file in the data folder, timers and main-thread calls on the app's thread) and answers the pages'
// DisplayAlert/DisplayActionSheet through the device's dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceBridge;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity that called Init.</summary>
        public static global::Android.Content.Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            IsInitialized = true;
            // Xamarin.Android loads every assembly of the app package at start (AndroidEnablePreloadAssemblies), so
            // XAML loaded at run time finds the types of each xmlns the package's assemblies declare.
            foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                try { Assembly.LoadFrom(dll); } catch (Exception) { }
            Device.PlatformServices = new Platform.Android.HeadlessPlatformServices(activity.GetType().Assembly);
            Device.Info = new Platform.Android.HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Platform.Android.HeadlessSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new Platform.Android.PropertiesFile());
            Platform.Android.Dialogs.Subscribe();
        }
    }

    /// <summary>[assembly: ExportRenderer(typeof(Element), typeof(Renderer))]: the renderer the platform creates for a type of
    /// element and its subclasses.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type elementType, Type rendererType) : base(elementType, rendererType)
        {
            ElementType = elementType;
            RendererType = rendererType;
        }

        public Type RendererType { get; }
        public Type ElementType { get; }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public HeadlessPlatformServices(Assembly appAssembly)
        {
            // Android loads the app's assemblies up front; load the ones the app references so they are scanned
            // for [ExportRenderer] and [Dependency].
            foreach (var name in appAssembly.GetReferencedAssemblies())
                try { Assembly.Load(name); } catch (Exception) { }
        }

        /// <summary>
        /// Always false here, so callers run their work directly, whereas on Android it is true on
        /// any thread other than the main looper.
        /// </summary>
        public bool IsInvokeRequired => false;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light here, whereas on Android Xamarin.Forms reads the system's night mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Phone.RunOnAppThread(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Phone.DataFolder, "isolated"));

        /// <summary>
        /// Only shows the address on the device, whereas on Android Forms starts an ACTION_VIEW
        /// activity for the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Show("launcher", uri.ToString());

        /// <summary>Runs the callback on the app's thread every interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Phone.RunOnAppThread(() =>
            {
                bool again;
                try { again = callback(); }
                catch { lock (timers) timers.Remove(timer); timer.Dispose(); throw; }
                if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else { lock (timers) timers.Remove(timer); timer.Dispose(); }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => global::Android.App.ApplicationHost.MarkFinished();

        /// <summary>
        /// Every native view measures as at most 100 by 40, capped by the constraints, whereas on
        /// Android the native view itself is measured.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));
    }

    /// <summary>Animation frames every 16 ms on the app's thread.</summary>
    class HeadlessTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() =>
            timer = new Timer(_ => Phone.RunOnAppThread(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    class HeadlessDeviceInfo : DeviceInfo
    {
        /// <summary>
        /// Orientation stays portrait for the whole run, whereas the Android platform updates it
        /// when the device rotates.
        /// </summary>
        public HeadlessDeviceInfo() { CurrentOrientation = DeviceOrientation.Portrait; }

        // Same screen as the Xamarin.Essentials stand-in: 1080 x 1920 px at density 2.75.
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(1080 / 2.75, 1920 / 2.75);
        public override double ScalingFactor => 2.75;
    }

    class HeadlessSystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty here, so Device.Styles keys such as TitleStyle find no system
        /// style, whereas the Android provider builds those styles from the theme's text
        /// appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>Application.Properties, kept in properties.txt in the device's data folder.</summary>
    class PropertiesFile : IDeserializer
    {
        static string FilePath => Path.Combine(Phone.DataFolder, "properties.txt");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var parts = line.Split('\t');
                    if (parts.Length == 3) result[Uri.UnescapeDataString(parts[0])] = Read(parts[1], Uri.UnescapeDataString(parts[2]));
                }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var lines = properties.Where(p => p.Value != null).Select(p =>
                Uri.EscapeDataString(p.Key) + "\t" + Code(p.Value) + "\t" + Uri.EscapeDataString(Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture)));
            File.WriteAllLines(FilePath, lines);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only these five types come back with their type. Any other value, such as a float or a
        /// custom object, is written with Convert.ToString and reads back as a string, whereas
        /// Forms on Android keeps what DataContractSerializer can store.
        /// </summary>
        static string Code(object value) =>
            value is bool ? "bool" : value is int ? "int" : value is long ? "long" : value is double ? "double" : value is DateTime ? "date" : "string";

        static object Read(string code, string text)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            switch (code)
            {
                case "bool": return bool.Parse(text);
                case "int": return int.Parse(text, inv);
                case "long": return long.Parse(text, inv);
                case "double": return double.Parse(text, inv);
                case "date": return DateTime.Parse(text, inv);
                default: return text;
            }
        }
    }

    /// <summary>Files of the app's isolated storage (image cache) in a folder of the data folder.</summary>
    class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;
        public FolderStorage(string root) { this.root = root; Directory.CreateDirectory(root); }
        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
    }

    /// <summary>Pages send their DisplayAlert/DisplayActionSheet through MessagingCenter once platform-enabled;
    /// the device shows them and its `answer` resolves them.</summary>
    static class Dialogs
    {
        static readonly object subscriber = new object();

        public static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
            {
                var options = a.Accept != null ? new[] { a.Accept, a.Cancel } : new[] { a.Cancel };
                var text = string.IsNullOrEmpty(a.Title) ? a.Message : a.Title + ": " + a.Message;
                Phone.Ask("alert", text, options.Where(o => o != null).ToArray()).ContinueWith(t => Phone.RunOnAppThread(() =>
                    a.SetResult(a.Accept != null && string.Equals(t.Result?.Trim(), a.Accept, StringComparison.OrdinalIgnoreCase))));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
            {
                var options = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(o => o != null).ToArray();
                Phone.Ask("sheet", a.Title, options).ContinueWith(t => Phone.RunOnAppThread(() =>
                    a.SetResult(options.FirstOrDefault(o => string.Equals(o, t.Result?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? t.Result)));
            });
        }
    }
}
