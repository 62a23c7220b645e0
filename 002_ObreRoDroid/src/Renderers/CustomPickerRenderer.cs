/*
 * Picker renderer, marked obsolete, that strips the native control's default background, leaving
 * the picker without its underline.
 */
using ObreRo.Droid;
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;

namespace ObreRo.Droid.Renderers
{
    [Obsolete]
    public class CustomPickerRenderer : PickerRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (this.Control != null)
            {
                this.Control.Background = null;
            }
        }
    }
}
