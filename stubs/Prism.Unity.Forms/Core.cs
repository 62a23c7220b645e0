// Stand-in for Prism.Core / Prism.Forms 8: BindableBase, DelegateCommand(s), IPlatformInitializer, the Prism.Ioc
// container abstractions (handed on to the Unity container) and the namespaces the app only names in usings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Mvvm;
using Unity;
using Unity.Lifetime;
using Unity.Resolution;

namespace Prism
{
    /// <summary>Lets the platform head add its own registrations.</summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName)) return false;
            onChanged?.Invoke();
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// Raised at once on the calling thread; Prism's command posts it to the synchronization
        /// context captured when the command was made.
        /// </summary>
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
        void ICommand.Execute(object parameter) => Execute(parameter);
        protected abstract bool CanExecute(object parameter);
        protected abstract void Execute(object parameter);
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action execute;
        readonly Func<bool> canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }
        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            // A null canExecuteMethod becomes always true here; Prism throws ArgumentNullException
            // for it.
            canExecute = canExecuteMethod ?? (() => true);
        }

        public void Execute() => execute();
        public bool CanExecute() => canExecute();
        protected override bool CanExecute(object parameter) => CanExecute();
        protected override void Execute(object parameter) => Execute();
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> execute;
        readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            // As above, a null canExecuteMethod means always true instead of Prism's
            // ArgumentNullException.
            canExecute = canExecuteMethod ?? (_ => true);
        }

        public void Execute(T parameter) => execute(parameter);
        public bool CanExecute(T parameter) => canExecute(parameter);
        protected override bool CanExecute(object parameter) => CanExecute(Cast(parameter));
        protected override void Execute(object parameter) => Execute(Cast(parameter));

        /// <summary>
        /// Unlike Prism, which casts directly and refuses non-nullable value types for T, this stub
        /// converts: "3" gives 3 for int, and a name gives the enum value.
        /// </summary>
        static T Cast(object parameter)
        {
            if (parameter == null) return default(T);
            if (parameter is T t) return t;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(target.IsEnum ? Enum.Parse(target, parameter.ToString()) : Convert.ChangeType(parameter, target));
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        bool IsRegistered(Type type);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider { }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance) => r.RegisterInstance(typeof(T), instance);
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.RegisterSingleton(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.Register(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry Register<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T));
        public static bool IsRegistered<T>(this IContainerRegistry r) => r.IsRegistered(typeof(T));

        /// <summary>Makes the page navigable under <paramref name="name"/> (default: the class name).</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry r, string name = null) =>
            RegisterForNavigation(r, typeof(TView), null, name);

        /// <summary>Also binds the page to its view model (ViewModelLocator uses it).</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry r, string name = null) =>
            RegisterForNavigation(r, typeof(TView), typeof(TViewModel), name);

        static IContainerRegistry RegisterForNavigation(IContainerRegistry r, Type view, Type viewModel, string name)
        {
            // Only PageRegistry is filled; Prism also registers the page with the container under
            // the same name.
            Prism.Navigation.PageRegistry.Pages[name ?? view.Name] = view;
            if (viewModel != null) ViewModelLocationProvider.Register(view.ToString(), viewModel);
            return r;
        }
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider p) => (T)p.Resolve(typeof(T));
        public static T Resolve<T>(this IContainerProvider p, string name) => (T)p.Resolve(typeof(T), name);
    }

    /// <summary>The Unity container seen through Prism's registry/provider.</summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension() : this(new UnityContainer()) { }
        public UnityContainerExtension(IUnityContainer container) { Instance = container; }

        public IUnityContainer Instance { get; }

        public IContainerRegistry RegisterInstance(Type type, object instance) { Instance.RegisterInstance(type, instance); return this; }
        public IContainerRegistry RegisterSingleton(Type from, Type to) { Instance.RegisterType(from, to, new ContainerControlledLifetimeManager()); return this; }
        public IContainerRegistry Register(Type from, Type to) { Instance.RegisterType(from, to); return this; }
        public IContainerRegistry Register(Type from, Type to, string name) { Instance.RegisterType(from, to, name); return this; }
        public bool IsRegistered(Type type) => Instance.IsRegistered(type);
        /// <summary>
        /// Unity's errors pass through as they are; Prism 8 wraps them in
        /// ContainerResolutionException.
        /// </summary>
        public object Resolve(Type type) => Instance.Resolve(type);
        public object Resolve(Type type, string name) => Instance.Resolve(type, name);
        internal object Resolve(Type type, params ResolverOverride[] overrides) => Instance.Resolve(type, null, overrides);
    }

    /// <summary>The container of the running PrismApplication (a bare one until an app makes its own).</summary>
    internal static class ContainerLocator
    {
        static UnityContainerExtension current;
        internal static UnityContainerExtension Current
        {
            // A bare container is made on first read; Prism 8's locator gives null until the app
            // sets one.
            get => current ?? (current = new UnityContainerExtension());
            set => current = value;
        }
    }
}

// Namespaces the app imports without using anything from them.
namespace Prism.AppModel { internal static class Placeholder { } }
namespace Prism.Common { internal static class Placeholder { } }
namespace Prism.Events { internal static class Placeholder { } }
namespace Prism.Services { internal static class Placeholder { } }
