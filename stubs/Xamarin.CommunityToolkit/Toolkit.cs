// Stand-in for Xamarin.CommunityToolkit: EventToCommandBehavior (runs its command when the named event
// fires), TouchEffect.PressedScale, RemoveBorderEffect, Expander (a tap toggles it), AsyncCommand, and the
// namespaces the app only imports.
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        VisualElement element;
        EventInfo eventInfo;
        Delegate handler;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName ?? "")
                ?? throw new ArgumentException("EventToCommandBehavior: no event named " + EventName);
            handler = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            eventInfo?.RemoveEventHandler(bindable, handler);
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            element = null;
            base.OnDetachingFrom(bindable);
        }

        void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = element?.BindingContext;

        void OnEvent(object sender, object eventArgs)
        {
            var parameter = CommandParameter ?? eventArgs;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        /// <summary>
        /// Here PressedScale is only stored. The toolkit's TouchEffect scales the element to this
        /// factor while it is pressed, which this stub never does.
        /// </summary>
        public static readonly BindableProperty PressedScaleProperty = BindableProperty.CreateAttached("PressedScale", typeof(double), typeof(TouchEffect), 1.0);

        public static double GetPressedScale(BindableObject bindable) => (double)bindable.GetValue(PressedScaleProperty);
        public static void SetPressedScale(BindableObject bindable, double value) => bindable.SetValue(PressedScaleProperty, value);
    }

    public class RemoveBorderEffect : RoutingEffect
    {
        public RemoveBorderEffect() : base("Xamarin.CommunityToolkit.RemoveBorderEffect") { }
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>Shows its Header, and its Content while expanded; a tap on the header toggles it and raises Tapped.</summary>
    public class Expander : StackLayout
    {
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).Arrange());
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public event EventHandler Tapped;

        readonly TapGestureRecognizer headerTap;

        public Expander()
        {
            Spacing = 0;
            headerTap = new TapGestureRecognizer();
            headerTap.Tapped += (s, e) => Tap();
        }

        /// <summary>The user tapped the header (the device's `tap` on it).</summary>
        public void Tap()
        {
            IsExpanded = !IsExpanded;
            Tapped?.Invoke(this, EventArgs.Empty);
        }

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            oldHeader?.GestureRecognizers.Remove(headerTap);
            newHeader?.GestureRecognizers.Add(headerTap);
            Arrange();
        }

        void Arrange()
        {
            // Content is added or removed at once here, while the toolkit's Expander animates the
            // change in height instead.
            Children.Clear();
            if (Header != null) Children.Add(Header);
            if (Content != null && IsExpanded) Children.Add(Content);
        }
    }
}

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public class AsyncCommand : Command
    {
        /// <summary>
        /// Only an execute function is taken. The toolkit's AsyncCommand also accepts a canExecute
        /// function and an exception handler.
        /// </summary>
        public AsyncCommand(Func<Task> execute) : base(async () => await execute()) { }
    }
}

// Namespaces the app only imports; nothing in them is used.
namespace Xamarin.CommunityToolkit.Extensions { internal static class Placeholder { } }
namespace Xamarin.CommunityToolkit.Helpers { internal static class Placeholder { } }
namespace Xamarin.CommunityToolkit.UI.Views.Options { internal static class Placeholder { } }
