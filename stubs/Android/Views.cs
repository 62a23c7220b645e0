// Stand-in for Mono.Android's Android.Graphics(.Drawables), Android.Views and Android.Widget: plain native
// views and drawables that only keep their state; a Toast is shown on the device's screen.
using System;
using Android.Content;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public int ToArgb { get; }

        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));

        /// <summary>Reads #RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            // Unlike Android's parseColor, names such as "red" are not looked up and fail here
            // with a FormatException, and hex of any length is taken.
            var value = Convert.ToUInt32(hex, 16);
            if (hex.Length == 6) value |= 0xFF000000;
            return new Color(unchecked((int)value));
        }

        public override string ToString() => "#" + ToArgb.ToString("X8");
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Gives a blank bitmap of the new size; the source's pixels and the filter flag are
        /// ignored, unlike Android, which scales the pixels.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }

        public void SetColor(Color color) => Color = color;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
    }

    public class LayerDrawable : Drawable
    {
        public LayerDrawable(Drawable[] layers) { Layers = layers; }
        public Drawable[] Layers { get; }
        /// <summary>
        /// Empty body: the insets are dropped, while Android applies them to the layer.
        /// </summary>
        public void SetLayerInset(int index, int l, int t, int r, int b) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public Android.Views.GravityFlags Gravity { get; set; }
    }
}

namespace Android.Views
{
    [Flags]
    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Center = 17, Start = 8388611, End = 8388613 }

    [Flags]
    public enum SoftInput { AdjustUnspecified = 0, AdjustResize = 16, AdjustPan = 32 }

    public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 16777216, OutsideOverlay = 33554432, OutsideInset = 50331648 }

    /// <summary>A native view: it only keeps its state.</summary>
    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.System;
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }

        public void SetBackground(Android.Graphics.Drawables.Drawable background) => Background = background;

        /// <summary>The view is off the window: the platform calls it when the view's element leaves the app's page tree.</summary>
        protected internal virtual void OnDetachedFromWindow() { }
    }

    public class Window : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; private set; }
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    public class LayoutInflater : Java.Lang.Object
    {
        public LayoutInflater(Context context) { }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public string Hint { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }

        /// <summary>
        /// Duration is ignored here; on Android, Long shows the toast longer than Short.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>The toast appears once on the device's screen.</summary>
        public void Show() => DeviceBridge.Phone.Show("toast", text, transient: true);
    }
}
