/*
 * Custom renderer for BorderLessEntry that replaces the native entry background, including its
 * underline, with a light filled rounded rectangle.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;

[assembly: ExportRenderer(typeof(ObreRo.CustomControls.BorderLessEntry), typeof(ObreRo.Droid.Renderers.BorderLessEntryRenderer))]

namespace ObreRo.Droid.Renderers
{
    public class BorderLessEntryRenderer : EntryRenderer
    {
        public BorderLessEntryRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(global::Android.Graphics.Color.ParseColor("#f5f6fb"));
                gd.SetCornerRadius(5);
                // The 1-pixel stroke uses the fill colour, so no visible border shows, and the
                // 5-pixel radius only rounds the corners.
                gd.SetStroke(1, global::Android.Graphics.Color.ParseColor("#f5f6fb"));

                Control.SetBackground(gd);
            }
        }
    }
}
