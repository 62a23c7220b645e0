// The console device's link to the Android stand-in (not a stand-in for a package): starts the app as Android
// does and reaches the platform's renderers for the shown elements (maps, web views).
using System;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ConsoleDevice
{
    static class Launcher
    {
        /// <summary>MainApplication(IntPtr, JniHandleOwnership).OnCreate, then the launcher activity's OnCreate/OnStart/OnResume.</summary>
        public static void Start() => ApplicationHost.Start(typeof(ObreRo.Droid.MainApplication).Assembly);

        public static void Stop() => ApplicationHost.Stop();

        /// <summary>The platform marks shown pages and sends Appearing/Disappearing as the shown page changes.</summary>
        public static void Refresh() => Platform.Refresh();

        /// <summary>The platform makes the renderer for a shown element (once), as Android does when it draws it.</summary>
        public static void Render(VisualElement element)
        {
            try { Platform.CreateRendererFor(element); }
            catch (Exception e) { Program.Report(e); }
        }

        public static Android.Webkit.WebView Web(Xamarin.Forms.WebView web) => (Platform.GetRenderer(web) as WebViewRenderer)?.Control;

        public static bool MoveMap(Xamarin.Forms.Maps.Map map, double latitude, double longitude) => Platform.MoveMap(map, latitude, longitude);
    }
}
