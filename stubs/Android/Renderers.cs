// Stand-in for Xamarin.Forms.Platform.Android's renderers: a renderer per shown element, made from the type
// [ExportRenderer] names for the element's type (or its nearest base type), on stand-in native views that keep
// their state (text, hint, background).
using System;
using System.ComponentModel;
using global::Android.Content;
using global::Android.Widget;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.View, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;
        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= ElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            OnElementSet();
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        /// <summary>After OnElementChanged has run (the native side is ready).</summary>
        internal virtual void OnElementSet() { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        [Obsolete("Use the constructor that takes a Context")]
        protected ViewRenderer() : base(Forms.Context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control) => Control = control;

        /// <summary>The native control goes off the window with the renderer.</summary>
        protected internal override void OnDetachedFromWindow() => Control?.OnDetachedFromWindow();
    }

    /// <summary>Base of the text-like renderers: makes the native control and keeps its text and hint in step.</summary>
    public abstract class TextRendererBase<TView, TNativeView> : ViewRenderer<TView, TNativeView>
        where TView : View where TNativeView : TextView
    {
        protected TextRendererBase(Context context) : base(context) { }
        [Obsolete] protected TextRendererBase() { }

        internal abstract TNativeView CreateNative();
        internal abstract string NativeText { get; }
        internal virtual string NativeHint => null;

        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(CreateNative());
            UpdateNative();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            UpdateNative();
        }

        void UpdateNative()
        {
            if (Control == null || Element == null) return;
            Control.Text = NativeText;
            Control.Hint = NativeHint;
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class EntryRenderer : TextRendererBase<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context) { }
        internal override FormsEditText CreateNative() => new FormsEditText(Context);
        /// <summary>
        /// Text only flows from the Entry to the native control here, while the real renderer also
        /// writes what the user types back into Entry.Text.
        /// </summary>
        internal override string NativeText => Element.Text;
        internal override string NativeHint => Element.Placeholder;
    }

    public class EditorRenderer : TextRendererBase<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context) { }
        internal override FormsEditText CreateNative() => new FormsEditText(Context);
        /// <summary>
        /// As with the Entry, typing in the native control never reaches Editor.Text in this stub,
        /// unlike the real renderer.
        /// </summary>
        internal override string NativeText => Element.Text;
        internal override string NativeHint => Element.Placeholder;
    }

    public class PickerRenderer : TextRendererBase<Picker, EditText>
    {
        public PickerRenderer(Context context) : base(context) { }
        [Obsolete("Use the constructor that takes a Context")]
        public PickerRenderer() { }
        internal override EditText CreateNative() => new EditText(Context);
        internal override string NativeText => Element.SelectedIndex >= 0 && Element.SelectedIndex < Element.Items.Count ? Element.Items[Element.SelectedIndex] : null;
        internal override string NativeHint => Element.Title;
    }

    public class DatePickerRenderer : TextRendererBase<DatePicker, EditText>
    {
        public DatePickerRenderer(Context context) : base(context) { }
        internal override EditText CreateNative() => new EditText(Context);
        internal override string NativeText => Element.Date.ToString(string.IsNullOrEmpty(Element.Format) ? "d" : Element.Format);
    }

    public class TimePickerRenderer : TextRendererBase<TimePicker, EditText>
    {
        public TimePickerRenderer(Context context) : base(context) { }
        internal override EditText CreateNative() => new EditText(Context);
        internal override string NativeText => DateTime.Today.Add(Element.Time).ToString(string.IsNullOrEmpty(Element.Format) ? "t" : Element.Format);
    }

    /// <summary>Makes the native WebView; whoever loads it (LoadUrl) decides what it shows.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
            if (e.NewElement == null) return;
            // As Forms does, the element hears Navigating for its Source, and for each page the user opens from it.
            Control.Navigating = SendNavigating;
            // Only Navigating is sent for the source here, while the real renderer loads that URL
            // into the native WebView and later sends Navigated as well.
            if (e.NewElement.Source is UrlWebViewSource source) SendNavigating(source.Url);
        }

        bool SendNavigating(string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)Element).SendNavigating(args);
            return args.Cancel;
        }
    }
}
