// Stand-in for Prism.Forms 8's XAML side: ViewModelLocator (AutowireViewModel), ViewModelLocationProvider, the NavigateTo
// markup extension with its NavigationParameter, and the http://prismlibrary.com xmlns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Ioc;
using Prism.Navigation;
using Unity.Resolution;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Navigation.Xaml")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Xaml")]

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        static readonly Dictionary<string, Type> viewModels = new Dictionary<string, Type>();

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));
        public static void Register(string viewTypeName, Type viewModelType) => viewModels[viewTypeName] = viewModelType;

        internal static Type Registered(Type viewType) => viewModels.TryGetValue(viewType.ToString(), out var vm) ? vm : null;

        /// <summary>The registered view model, else X.Views.FooPage → X.ViewModels.FooPageViewModel (FooView → FooViewModel).</summary>
        internal static Type Find(Type viewType)
        {
            var registered = Registered(viewType);
            if (registered != null) return registered;
            var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
            return viewType.Assembly.GetType(name + (name.EndsWith("View") ? "Model" : "ViewModel"));
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
            propertyChanged: (bindable, oldValue, newValue) => { if ((bool?)newValue == true) Autowire(bindable); });

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);
        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        /// <summary>Sets the view's BindingContext to its view model, made by the container with the view's own
        /// INavigationService.</summary>
        internal static void Autowire(BindableObject view)
        {
            var vmType = ViewModelLocationProvider.Find(view.GetType());
            if (vmType == null) return;
            view.BindingContext = ContainerLocator.Current.Resolve(vmType,
                new DependencyOverride(typeof(INavigationService), PageRegistry.ServiceFor(view as Element)));
        }
    }
}

namespace Prism.Xaml
{
    public class Parameter : BindableObject
    {
        public static readonly BindableProperty KeyProperty = BindableProperty.Create(nameof(Key), typeof(string), typeof(Parameter));
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(Parameter));

        public string Key { get => (string)GetValue(KeyProperty); set => SetValue(KeyProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }
}

namespace Prism.Navigation.Xaml
{
    public class NavigationParameter : Prism.Xaml.Parameter { }

    /// <summary>A command that navigates, relative to the page holding the element it is set on, to Name.</summary>
    [ContentProperty(nameof(Name))]
    public class NavigateToExtension : BindableObject, IMarkupExtension<ICommand>, ICommand
    {
        public static readonly BindableProperty NameProperty = BindableProperty.Create(nameof(Name), typeof(string), typeof(NavigateToExtension));

        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }

        Element target;
        object[] parents = new object[0];
        bool busy;

        public ICommand ProvideValue(IServiceProvider serviceProvider)
        {
            var provider = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            target = provider?.TargetObject as Element;
            // Forms keeps IProvideParentValues internal; its parent chain is read through reflection.
            var withParents = provider?.GetType().GetInterfaces().FirstOrDefault(i => i.Name == "IProvideParentValues");
            if (withParents?.GetProperty("ParentObjects")?.GetValue(provider) is IEnumerable<object> chain) parents = chain.ToArray();
            return this;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => !busy;

        public async void Execute(object parameter)
        {
            if (busy) return;
            busy = true;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                Page page = null;
                for (Element e = target; e != null && page == null; e = e.Parent) page = e as Page;
                page = page ?? parents.OfType<Page>().FirstOrDefault();
                await PageRegistry.ServiceFor(page).NavigateAsync(Name, ToParameters(parameter));
            }
            finally
            {
                busy = false;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        INavigationParameters ToParameters(object parameter)
        {
            if (parameter is INavigationParameters given) return given;
            var result = new NavigationParameters();
            var list = parameter is Prism.Xaml.Parameter one ? new[] { one }
                : (parameter as IEnumerable)?.OfType<Prism.Xaml.Parameter>() ?? Enumerable.Empty<Prism.Xaml.Parameter>();
            foreach (var p in list)
            {
                if (target?.BindingContext != null) p.BindingContext = target.BindingContext;
                result.Add(p.Key, p.Value);
            }
            return result;
        }
    }
}
