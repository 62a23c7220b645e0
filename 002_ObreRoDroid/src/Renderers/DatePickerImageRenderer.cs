/*
 * Renderer applied to every DatePicker that sets a background holding a bitmap icon at the end
 * edge. The icon is scaled to 40 by 40 pixels and inset 10 pixels on each side.
 */
using ObreRo.Droid;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;

[assembly: ExportRenderer(typeof(DatePicker), typeof(ObreRo.Droid.Renderers.DatePickerImageRenderer))]

namespace ObreRo.Droid.Renderers
{
    public class DatePickerImageRenderer : DatePickerRenderer
    {
        public DatePickerImageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (this.Control != null)
            {                
                this.Control.Background = AddPickerStyles();
            }
        }

        public LayerDrawable AddPickerStyles()
        {
            Drawable[] layers = new Drawable[1];
            layers[0] = GetDrawable();

            LayerDrawable layerDrawable = new LayerDrawable(layers);
            // Layer 0 is inset 10 pixels on every side, so on a 300 by 60 control the icon area is
            // 280 by 40.
            layerDrawable.SetLayerInset(0,   10, 10, 10, 10); 
            var gd = new GradientDrawable();
            gd.SetColor(global::Android.Graphics.Color.ParseColor("#f5f6fb"));
            gd.SetCornerRadius(5);
            gd.SetStroke(1, global::Android.Graphics.Color.ParseColor("#f5f6fb")); 
            // This gradient is set on Control, but OnElementChanged then assigns the returned
            // layer as Background, replacing it.
            this.Control.SetBackground(gd);

            return layerDrawable;
        }

        private BitmapDrawable GetDrawable()
        {
            var drawable = ContextCompat.GetDrawable(this.Context, 2131165329);
            // The resource must be a BitmapDrawable; any other drawable type makes the as-cast
            // null and the Bitmap access throw.
            var bitmap = (drawable as BitmapDrawable).Bitmap;
            // Filtering is on, so the downscale to 40 by 40 is smoothed.
            var resultDrawable = new BitmapDrawable(this.Resources, Bitmap.CreateScaledBitmap(bitmap, 40, 40, true));
            resultDrawable.Gravity = Android.Views.GravityFlags.End;
            return resultDrawable;
        } 
    }
}
