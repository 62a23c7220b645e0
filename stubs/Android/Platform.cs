// Stand-in for Xamarin.Forms.Platform.Android's activity and platform: FormsAppCompatActivity runs the Forms
// application; Platform keeps a renderer per shown element (the console device asks for them as it walks the
// visible tree), marks the pages it shows platform-enabled (so their alerts and sheets get through) and sends
// the pages' Appearing/Disappearing as the shown page changes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using global::Android.OS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Maps.Map), typeof(Xamarin.Forms.Maps.Android.MapRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        /// <summary>Makes the app current and shows its MainPage; OnStart then starts it.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            Platform.Load(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started) application?.SendResume();
            else application?.SendStart();
            started = true;
        }

        /// <summary>The main page comes on screen.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            Platform.Refresh();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        /// <summary>Back goes to the top modal page, then to the main page; if neither handles it the activity closes.</summary>
        public override void OnBackPressed()
        {
            var modal = application?.NavigationProxy.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) application.NavigationProxy.PopModalAsync();
                return;
            }
            if (application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }
    }

    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly PropertyInfo isPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        static Dictionary<Type, Type> exported;
        static int scannedAssemblies;
        static List<Page> shown = new List<Page>();
        static Application app;
        static bool refreshQueued;

        /// <summary>Called by LoadApplication: follows the app's page tree (the activity's OnResume shows it).</summary>
        internal static void Load(Application application)
        {
            app = application;
            // A new MainPage gets a new platform on Android, and the old one's modal pages go with it.
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                for (var n = application.NavigationProxy.ModalStack.Count; n > 0; n--) application.NavigationProxy.PopModalAsync(false);
                QueueRefresh();
            };
            application.DescendantAdded += (s, e) => QueueRefresh();
            // The old main page's views go off the window with it (Forms reports no descendant removed for it).
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && application.MainPage != null)
                    foreach (var element in application.MainPage.Descendants().Prepend(application.MainPage)) Detach(element);
            };
            application.DescendantRemoved += (s, e) => { Detach(e.Element); QueueRefresh(); };
            application.ModalPushed += (s, e) => QueueRefresh();
            application.ModalPopped += (s, e) => QueueRefresh();
        }

        /// <summary>An element left the app's page tree: its renderer's view goes off the window.</summary>
        static void Detach(Element element)
        {
            if (element is VisualElement visual) GetRenderer(visual)?.View.OnDetachedFromWindow();
        }

        static void QueueRefresh()
        {
            if (refreshQueued) return;
            refreshQueued = true;
            Device.BeginInvokeOnMainThread(() => { refreshQueued = false; Refresh(); });
        }

        /// <summary>The page on screen: the top modal page or the main page, followed into its container's
        /// current page (Flyout/MasterDetail detail, navigation top, selected tab).</summary>
        public static Page CurrentPage => ShownChain().LastOrDefault();

        static List<Page> ShownChain()
        {
            var chain = new List<Page>();
            var page = app?.NavigationProxy.ModalStack.LastOrDefault() ?? app?.MainPage;
            while (page != null && !chain.Contains(page))
            {
                chain.Add(page);
                if (page is FlyoutPage flyout) page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                else if (page is IPageContainer<Page> container) page = container.CurrentPage;
                else page = null;
            }
            return chain;
        }

        /// <summary>Marks every page of the app platform-enabled, and sends Disappearing to the pages that left
        /// the screen and Appearing to the ones now on it. The device calls it after each command.</summary>
        public static void Refresh()
        {
            if (app == null) return;
            var roots = new List<Page>();
            if (app.MainPage != null) roots.Add(app.MainPage);
            roots.AddRange(app.NavigationProxy.ModalStack);
            foreach (var page in roots.Concat(roots.SelectMany(r => r.Descendants().OfType<Page>())))
                SetPlatformEnabled(page);
            var now = ShownChain();
            foreach (var gone in shown.Where(p => !now.Contains(p)).Reverse().ToList()) gone.SendDisappearing();
            shown = now;
            foreach (var page in now) page.SendAppearing();
        }

        public static void SetPlatformEnabled(VisualElement element, bool enabled = true)
        {
            if (element != null && element.IsPlatformEnabledValue() != enabled) isPlatformEnabled.SetValue(element, enabled);
        }

        static bool IsPlatformEnabledValue(this VisualElement element) => (bool)isPlatformEnabled.GetValue(element);

        /// <summary>The renderer of a shown element: made on first call from the type exported for the element's
        /// type (nearest base type first) and kept for the element; null if none is exported. A page is marked
        /// platform-enabled.</summary>
        public static IVisualElementRenderer CreateRendererFor(VisualElement element)
        {
            if (element is Page page) SetPlatformEnabled(page);
            if (renderers.TryGetValue(element, out var renderer)) return renderer;
            var type = GetRendererType(element.GetType());
            if (type == null) return null;
            var context = Forms.Context ?? global::Android.App.Application.Context;
            var withContext = type.GetConstructor(new[] { typeof(global::Android.Content.Context) });
            renderer = (IVisualElementRenderer)(withContext != null ? withContext.Invoke(new object[] { context }) : Activator.CreateInstance(type, true));
            renderers.Add(element, renderer);
            renderer.SetElement(element);
            return renderer;
        }

        public static IVisualElementRenderer GetRenderer(VisualElement element) =>
            element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>The renderer type exported for an element type or its nearest base type; the app's exports win
        /// over the platform's own.</summary>
        public static Type GetRendererType(Type elementType)
        {
            var assemblies = Device.GetAssemblies();
            if (exported == null || assemblies.Length != scannedAssemblies)
            {
                var map = new Dictionary<Type, Type>();
                var own = typeof(Platform).Assembly;
                foreach (var a in assemblies.OrderBy(a => a == own ? 0 : 1))
                    foreach (var attr in a.GetCustomAttributes<ExportRendererAttribute>())
                        map[attr.ElementType] = attr.RendererType;
                exported = map;
                scannedAssemblies = assemblies.Length;
            }
            for (var t = elementType; t != null; t = t.BaseType)
                if (exported.TryGetValue(t, out var handler)) return handler;
            return null;
        }

        /// <summary>The device's `move LAT LON` on a shown map: its GoogleMap is dragged there. False if the map has no
        /// renderer yet.</summary>
        public static bool MoveMap(VisualElement map, double latitude, double longitude)
        {
            var native = (GetRenderer(map) as Maps.Android.MapRenderer)?.GetGoogleMap();
            if (native == null) return false;
            native.Move(latitude, longitude);
            return true;
        }
    }
}
