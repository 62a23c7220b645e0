// Stand-in for Prism.Forms 8's PrismApplicationBase and Prism.Unity.Forms' PrismApplication: sets up the Unity container,
// lets the platform and the app register their types, then calls OnInitialized, all from the constructor.
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            var container = new UnityContainerExtension();
            ContainerLocator.Current = container;
            Container = container;
            container.RegisterInstance(typeof(IContainerExtension), container);
            container.RegisterInstance(typeof(IContainerProvider), container);
            container.RegisterInstance(typeof(IContainerRegistry), container);
            container.Register(typeof(INavigationService), typeof(PageNavigationService));
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = (INavigationService)container.Resolve(typeof(INavigationService));
            OnInitialized();
        }

        public IContainerProvider Container { get; }

        /// <summary>Navigates from the page the app shows.</summary>
        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer platformInitializer = null) : base(platformInitializer) { }
    }
}
