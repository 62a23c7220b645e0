// Stand-in for Prism.Forms 8 navigation: INavigationService and its page navigation ("/A/NavigationPage/B", relative
// pushes, MasterDetail Detail swaps, GoBack), NavigationParameters, INavigationAware/IInitialize/IDestructible callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        int Count { get; }
        IEnumerable<string> Keys { get; }
        object this[string key] { get; }
        T GetValue<T>(string key);
        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters() { }

        /// <summary>Reads a query such as "?a=1&amp;b=2" (values stay strings).</summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
                Add(key, i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' ')));
            }
        }

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => entries.Any(e => e.Key == key);
        public int Count => entries.Count;
        public IEnumerable<string> Keys => entries.Select(e => e.Key);
        public object this[string key] => entries.FirstOrDefault(e => e.Key == key).Value;

        /// <summary>The value under <paramref name="key"/> as T; default(T) when missing.</summary>
        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default(T);

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            foreach (var e in entries.Where(e => e.Key == key))
            {
                if (e.Value is T t) { value = t; return true; }
                if (e.Value == null) return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
                try
                {
                    var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                    value = (T)(target.IsEnum ? Enum.Parse(target, e.Value.ToString()) : Convert.ChangeType(e.Value, target));
                    return true;
                }
                catch (Exception) { return false; }
            }
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    internal class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    /// <summary>Called once on a page (and its view model) that navigation creates, before OnNavigatedTo.</summary>
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    /// <summary>Called once on a page (and its view model) that navigation or the back button removed.</summary>
    public interface IDestructible
    {
        void Destroy();
    }

    /// <summary>A MasterDetailPage that says whether its menu stays open after its Detail changes.</summary>
    public interface IMasterDetailPageOptions
    {
        bool IsPresentedAfterNavigation { get; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
        Task<INavigationResult> NavigateAsync(Uri uri);
        Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters);
        Task<INavigationResult> GoBackAsync();
        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    /// <summary>Names given by RegisterForNavigation, and the page-bound navigation services.</summary>
    internal static class PageRegistry
    {
        internal static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, PageNavigationService> services =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Element, PageNavigationService>();

        /// <summary>The navigation service whose current page is <paramref name="element"/>'s page.</summary>
        internal static PageNavigationService ServiceFor(Element element) =>
            element == null ? new PageNavigationService() : services.GetValue(element, e => new PageNavigationService { Anchor = e });
    }

    /// <summary>Navigates from its page (Anchor's page), or from the app's visible page when it has none.</summary>
    public class PageNavigationService : INavigationService
    {
        internal Element Anchor { get; set; }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);
        public Task<INavigationResult> NavigateAsync(Uri uri) => NavigateAsync(uri.OriginalString, null);
        public Task<INavigationResult> NavigateAsync(Uri uri, INavigationParameters parameters) => NavigateAsync(uri.OriginalString, parameters);
        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            try
            {
                var path = name ?? "";
                var absolute = path.StartsWith("/");
                var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length == 0) throw new ArgumentException("Nothing to navigate to: '" + name + "'");

                // Make every page first, so an unknown name changes nothing.
                var chain = new List<(Page page, INavigationParameters parameters)>();
                foreach (var segment in segments)
                {
                    var q = segment.IndexOf('?');
                    var p = new NavigationParameters(q < 0 ? null : segment.Substring(q));
                    if (parameters != null) foreach (var kv in parameters) p.Add(kv.Key, kv.Value);
                    chain.Add((CreatePage(q < 0 ? segment : segment.Substring(0, q)), p));
                }
                foreach (var c in chain) foreach (var t in Targets(c.page)) Invoke<IInitialize>(t, a => a.Initialize(c.parameters));

                var app = Application.Current ?? throw new InvalidOperationException("No Application to navigate in");
                var left = app.MainPage == null ? null : Visible(TopPage(app));
                var removed = new List<Page>();
                if (absolute || app.MainPage == null)
                {
                    // A MasterDetailPage needs its Detail before it becomes MainPage: build the chain first.
                    var container = chain[0].page;
                    for (int i = 1; i < chain.Count; i++) container = await Place(container, chain[i].page);
                    if (app.MainPage != null) removed.AddRange(app.MainPage.Navigation.ModalStack.Prepend(app.MainPage));
                    while (app.MainPage?.Navigation.ModalStack.Count > 0) await app.MainPage.Navigation.PopModalAsync(false);
                    app.MainPage = chain[0].page;
                }
                else
                {
                    // MasterDetailPage is a FlyoutPage in Forms 5.
                    var from = CurrentPage(app);
                    Page container = from is FlyoutPage ? from
                        : from.Parent is FlyoutPage f && f.Flyout == from ? f
                        : Ancestors(from).OfType<NavigationPage>().FirstOrDefault() ?? from;
                    if (container is FlyoutPage flyout && flyout.Detail != null) removed.Add(flyout.Detail);
                    foreach (var c in chain) container = await Place(container, c.page);
                }

                if (left != null) foreach (var t in Targets(left)) Invoke<INavigatedAware>(t, a => a.OnNavigatedFrom(chain[0].parameters));
                foreach (var c in chain) foreach (var t in Targets(c.page)) Invoke<INavigatedAware>(t, a => a.OnNavigatedTo(c.parameters));
                foreach (var page in removed) Destroy(page);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Failed("NavigateAsync(" + name + ")", e);
            }
        }

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var app = Application.Current ?? throw new InvalidOperationException("No Application to navigate in");
                var from = CurrentPage(app);
                var nav = Ancestors(from).OfType<NavigationPage>().FirstOrDefault(n => n.Navigation.NavigationStack.Count > 1);
                var modal = app.MainPage?.Navigation.ModalStack;
                Page left, shown, popped = null;
                if (nav != null)
                {
                    left = nav.CurrentPage;
                    await nav.PopAsync(false);
                    shown = nav.CurrentPage;
                }
                else if (modal != null && modal.Count > 0)
                {
                    left = Visible(popped = modal[modal.Count - 1]);
                    await app.MainPage.Navigation.PopModalAsync(false);
                    shown = Visible(TopPage(app));
                }
                else throw new InvalidOperationException("There is no page to go back to");
                foreach (var t in Targets(left)) Invoke<INavigatedAware>(t, a => a.OnNavigatedFrom(parameters));
                foreach (var t in Targets(shown)) Invoke<INavigatedAware>(t, a => a.OnNavigatedTo(parameters));
                if (popped != null) Destroy(popped); // a page popped from a NavigationPage is destroyed by its Popped
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return Failed("GoBackAsync", e);
            }
        }

        static INavigationResult Failed(string what, Exception e)
        {
            Console.Error.WriteLine("Prism navigation failed: " + what + ": " + e);
            return new NavigationResult { Success = false, Exception = e };
        }

        /// <summary>Puts <paramref name="page"/> under <paramref name="container"/>; returns where the next segment goes.</summary>
        static async Task<Page> Place(Page container, Page page)
        {
            if (container is FlyoutPage fp)
            {
                fp.Detail = page;
                fp.IsPresented = (fp as IMasterDetailPageOptions)?.IsPresentedAfterNavigation ?? false;
            }
            else if (container is NavigationPage np && !(page is NavigationPage))
            {
                await np.PushAsync(page, false);
                return np;
            }
            else await container.Navigation.PushModalAsync(page, false);
            return page;
        }

        static Page CreatePage(string name)
        {
            if (!PageRegistry.Pages.TryGetValue(name, out var type))
            {
                // An unregistered "NavigationPage" segment is still made here, unlike Prism, which
                // fails the navigation when NavigationPage was not registered for navigation.
                if (name != nameof(NavigationPage)) throw new KeyNotFoundException("No page registered for navigation as '" + name + "'");
                type = typeof(NavigationPage);
            }
            // A page type with a parameterless constructor is made with Activator rather than
            // through the container, so any container registration for that type is skipped. Prism
            // resolves every page from the container by the name it was registered under.
            var page = (Page)(type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : ContainerLocator.Current.Resolve(type));
            // A page popped from it, by GoBack or by the device's back button, is destroyed.
            if (page is NavigationPage navigationPage) navigationPage.Popped += (s, e) => Destroy(e.Page);
            if (page.BindingContext == null && ViewModelLocator.GetAutowireViewModel(page) != false && ViewModelLocationProvider.Registered(type) != null)
                ViewModelLocator.Autowire(page);
            return page;
        }

        Page CurrentPage(Application app)
        {
            for (Element e = Anchor; e != null; e = e.Parent)
                if (e is Page p) return p;
            return Visible(TopPage(app));
        }

        static Page TopPage(Application app)
        {
            var modal = app.MainPage.Navigation.ModalStack;
            return modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage;
        }

        /// <summary>The page the user sees inside a container page (tabs are expanded by Targets).</summary>
        static Page Visible(Page page)
        {
            while (true)
            {
                if (page is NavigationPage np && np.CurrentPage != null) page = np.CurrentPage;
                else if (page is FlyoutPage f && f.Detail != null) page = f.Detail;
                else return page;
            }
        }

        static IEnumerable<Element> Ancestors(Element e)
        {
            for (; e != null; e = e.Parent) yield return e;
        }

        /// <summary>The page and, for a tabbed page, its selected tab (those get the navigation callbacks).</summary>
        static IEnumerable<Page> Targets(Page page)
        {
            yield return page;
            if (page is TabbedPage tp && tp.CurrentPage != null)
                foreach (var t in Targets(Visible(tp.CurrentPage))) yield return t;
        }

        /// <summary>Destroys the page's own pages first, then the page (its view model and itself).</summary>
        static void Destroy(Page page)
        {
            var inner = page is NavigationPage np ? np.Navigation.NavigationStack.Reverse()
                : page is FlyoutPage fp ? new[] { fp.Detail, fp.Flyout }
                : page is TabbedPage tp ? tp.Children : Enumerable.Empty<Page>();
            foreach (var p in inner.Where(p => p != null).ToList()) Destroy(p);
            Invoke<IDestructible>(page, a => a.Destroy());
        }

        /// <summary>Calls the action on the page and on its view model.</summary>
        static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            if (page is T p) action(p);
            if (page.BindingContext is T vm && !ReferenceEquals(vm, page)) action(vm);
        }
    }
}
