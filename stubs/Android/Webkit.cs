// Stand-in for Mono.Android's Android.Webkit: a WebView that really fetches the URL it is given (with the
// headers it is given), keeps the page's text and links and shows it on the device's screen until the view
// leaves it, calling its WebViewClient's OnPageStarted/OnPageFinished/OnReceivedError as Android does; the
// device's user can tap a link.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using DeviceBridge;

namespace Android.Webkit
{
    public enum MixedContentHandling { AlwaysAllow = 0, NeverAllow = 1, CompatibilityMode = 2 }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public MixedContentHandling MixedContentMode { get; set; }
        public bool SupportZoom { get; private set; }
        public bool GeolocationEnabled { get; private set; }

        public void SetSupportZoom(bool support) => SupportZoom = support;
        public void SetGeolocationEnabled(bool flag) => GeolocationEnabled = flag;
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        public WebResourceError(string description) { Description = description; }
        public string Description { get; }
    }

    public class SslErrorHandler : Java.Lang.Object
    {
        public void Proceed() { }
        public void Cancel() { }
    }

    public class PermissionRequest : Java.Lang.Object
    {
        readonly string[] resources;
        public PermissionRequest(Android.Net.Uri origin, params string[] resources) { Origin = origin; this.resources = resources; }
        public Android.Net.Uri Origin { get; }
        public string[] GetResources() => resources;
        public void Grant(string[] granted) { }
        public void Deny() { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request) { }
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object { }
    }

    public class WebView : Android.Views.View
    {
        static readonly HttpClient http = new HttpClient();
        WebViewClient client = new WebViewClient();
        Overlay shown;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        public WebChromeClient ChromeClient { get; private set; }
        public string Url { get; private set; }
        /// <summary>The text of the page last loaded (tags stripped), or the error that stopped it.</summary>
        public string PageText { get; private set; }
        /// <summary>The links of the page last loaded: their text and address.</summary>
        public List<KeyValuePair<string, string>> Links { get; private set; } = new List<KeyValuePair<string, string>>();
        /// <summary>The Forms renderer's say on a page the user opens from a link: true cancels it.</summary>
        internal Func<string, bool> Navigating;

        /// <summary>The device's user taps a link: the view goes there (without the headers LoadUrl was given).</summary>
        public void TapLink(string url)
        {
            if (Navigating?.Invoke(url) != true) LoadUrl(url);
        }

        /// <summary>A client set here replaces the one the Forms renderer gave the view, and with it the renderer's
        /// say on the links the user opens.</summary>
        public void SetWebViewClient(WebViewClient webViewClient)
        {
            client = webViewClient ?? new WebViewClient();
            Navigating = null;
        }
        public void SetWebChromeClient(WebChromeClient webChromeClient) => ChromeClient = webChromeClient;

        public void LoadUrl(string url) => LoadUrl(url, new Dictionary<string, string>());

        /// <summary>Fetches the page in the background; the client hears of it on the app's thread.</summary>
        public void LoadUrl(string url, IDictionary<string, string> additionalHttpHeaders)
        {
            Url = url;
            var c = client;
            Phone.RunOnAppThread(() => c.OnPageStarted(this, url, null));
            Task.Run(async () =>
            {
                string text, error = null, html = "";
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    foreach (var h in additionalHttpHeaders ?? new Dictionary<string, string>())
                        request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var response = await http.SendAsync(request))
                    {
                        html = await response.Content.ReadAsStringAsync();
                        text = PlainText(html);
                        if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                catch (Exception e) { text = ""; error = e.GetBaseException().Message; }
                Phone.RunOnAppThread(() =>
                {
                    PageText = error == null ? text : (error + " " + text).Trim();
                    Links = Regex.Matches(html, "<a[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Cast<Match>()
                        .Select(m => new KeyValuePair<string, string>(PlainText(m.Groups[2].Value), new System.Uri(new System.Uri(url), m.Groups[1].Value).ToString())).ToList();
                    Phone.Close("web");
                    shown = Phone.Show("web", url + " | " + PageText);
                    if (error != null) c.OnReceivedError(this, new Request(url), new WebResourceError(error));
                    c.OnPageFinished(this, url);
                });
            });
        }

        /// <summary>The view leaves the screen, and its page's line with it.</summary>
        protected internal override void OnDetachedFromWindow()
        {
            if (shown != null) Phone.Close(shown);
        }

        static string PlainText(string html)
        {
            var s = Regex.Replace(html ?? "", @"<(script|style|head)[^>]*>.*?</\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<[^>]+>", " ");
            s = Regex.Replace(WebUtility.HtmlDecode(s), @"\s+", " ").Trim();
            return s.Length > 2000 ? s.Substring(0, 2000) + "..." : s;
        }

        class Request : IWebResourceRequest
        {
            public Request(string url) { Url = Android.Net.Uri.Parse(url); }
            public Android.Net.Uri Url { get; }
        }
    }
}
