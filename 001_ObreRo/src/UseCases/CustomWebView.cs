/*
 * Extends WebView with a bindable Uri string and one slot for a string callback. Callers register
 * a callback, pass data to InvokeAction to run it, and call Cleanup to drop it.
 */
using System;
using Xamarin.Forms;

namespace ObreRo.UseCases
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(CustomWebView),
            defaultValue: default(string));

        Action<string> action;

        public string Uri
        {
            get { return (string) GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Replaces any callback registered earlier, since only one is held at a time.
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }
    }
}
