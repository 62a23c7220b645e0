/*
 * Renderer applied to every Editor that clears the native EditText background. It removes the
 * default underline by swapping in a transparent, strokeless drawable.
 */
using System;
using Android.Content;
using Xamarin.Forms;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;
using Xamarin.Forms.Platform.Android;
using ObreRo.Droid.Renderers;
using Android.Views.InputMethods;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

[assembly: ExportRenderer(typeof(Editor), typeof(ObreRo.Droid.Renderers.CustomEditorRenderer))]

namespace ObreRo.Droid.Renderers
{ 
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
            // If Control is still null here, the cast yields null, the assignment throws and the
            // catch below ignores it; the call in OnElementChanged is what styles the native view.
            UpdateBackground();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                UpdateBackground();
           }
        }

        private void UpdateBackground()
        {
            // Any failure, such as a missing native control, leaves the default background in
            // place without raising an error.
            try
            {
                var editText = (Android.Widget.EditText)Control;
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(global::Android.Graphics.Color.Transparent);
                gd.SetStroke(0, global::Android.Graphics.Color.Transparent);
                editText.Background = (gd);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
