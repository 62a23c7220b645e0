/*
 * Shows the shared CustomWebView on Android as a native WebView that loads its URL with an
 * Authorization header built from the token in secure storage, and with JavaScript, zoom,
 * geolocation and file and content access turned on. ExtendedChromeClient grants camera and
 * microphone requests only to pages whose host matches the configured base URL. It answers page
 * file pickers by starting a camera capture through MainActivity and passing the resulting URIs
 * back to the page. FormsWebViewClient sends AddIndicator and RemoveIndicator messages as each
 * page starts and finishes. JSBridge passes strings from the page to the shared element's
 * InvokeAction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using ObreRo.UseCases;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(ObreRo.Droid.Renderers.CustomWebViewRander))]

namespace ObreRo.Droid.Renderers
{
    public class CustomWebViewRander: WebViewRenderer
    {
        private const string JavascriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";
        Context _localContext;
        /// <summary>
        /// The context is kept so a native WebView can be built from it if Forms has not created
        /// one yet.
        /// </summary>
        public CustomWebViewRander(Context context) : base(context)
        {
            _localContext = context;
        }
        private Android.Webkit.IValueCallback mUploadMessage;
        private static int FILECHOOSER_RESULTCODE = 1;
        /// <summary>
        /// This is async void, so every step after the awaited token lookup runs once the lookup
        /// finishes. It runs on every element change.
        /// </summary>
        protected override async void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            
            base.OnElementChanged(e);
            var token = String.Empty;

            try
            {
                // GetMyHeaders catches its own storage errors, so this catch only covers failures
                // outside that lookup. In that case the header value stays an empty string.
                token = await GetMyHeaders();
            }
            catch (Exception)
            {

            }
            Dictionary<string, string> headers = new Dictionary<string, string>
            {
                { "Authorization", token }
            };
            var webView = Control;
            var localContext = Context;

            // Access the Activity context from the Context
            if (localContext is Android.App.Activity currentActivity)
            {
                // Set SoftInput to AdjustResize
                currentActivity.Window.SetSoftInputMode(Android.Views.SoftInput.AdjustResize);
            }
            // A newly created WebView must go through SetNativeControl so that Control and the
            // renderer point at the same view.
            if (Control == null)
            {
                webView = new Android.Webkit.WebView(_localContext);

                SetNativeControl(webView);

            }
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.SetSupportZoom(true);
            webView.ScrollBarStyle = Android.Views.ScrollbarStyles.OutsideOverlay;
            webView.ScrollbarFadingEnabled = false;
            // The client gets the same header dictionary that LoadUrl receives below. The chrome
            // client reaches the activity through MainActivity.Instance, not through the
            // renderer's context.
            webView.SetWebViewClient(new FormsWebViewClient(headers));
            webView.SetWebChromeClient(new ExtendedChromeClient(MainActivity.Instance));
            webView.Settings.SetGeolocationEnabled(true);
            webView.Settings.MixedContentMode = Android.Webkit.MixedContentHandling.CompatibilityMode;
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.AllowFileAccess = true;
            // Local files may be opened, but pages loaded from file URLs cannot read other files
            // or other origins.
            webView.Settings.AllowFileAccessFromFileURLs = false;
            webView.Settings.AllowUniversalAccessFromFileURLs = false;
            webView.Settings.AllowContentAccess = true;
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;

            // Only URL sources are loaded here, and the Authorization header is attached to that
            // load. Any other kind of source is not loaded by this method.
            UrlWebViewSource urlWebViewSource = Element?.Source as UrlWebViewSource;
            if (urlWebViewSource != null)
                webView.LoadUrl(urlWebViewSource.Url, headers);
        }
        /// <summary>
        /// Returns only the Authorization header value. For example, a stored token "abc" gives
        /// "Bearer abc". A missing key, or a failed read, gives "Bearer " followed by nothing.
        /// </summary>
        private static async Task<string> GetMyHeaders()
        {
            var  token = String.Empty;

            try
            {
                token = await SecureStorage.GetAsync("token");
            }
            catch (Exception)
            {
                
            }


            return "Bearer " + token;
        }
    }
    class ExtendedChromeClient : Android.Webkit.WebChromeClient
    {
        /// <summary>
        /// OnRequestPermissionsResult reacts only to this code, so camera requests must be made
        /// with this same value.
        /// </summary>
        private const int CAMERA_PERMISSION_REQUEST_CODE = 100;
        /// <summary>
        /// Holds the page's pending file-chooser callback until OnActivityResult answers it. It is
        /// cleared after each answer so the callback gets one reply.
        /// </summary>
        Android.Webkit.IValueCallback message;
        private System.Uri cameraOutputUri;
        private Android.Net.Uri cameraImageUri;

        /// <summary>
        /// Only the hosts are compared, not the scheme or port. A request with no origin has a null
        /// host and is denied.
        /// </summary>
        public override void OnPermissionRequest(Android.Webkit.PermissionRequest request)
        {
            // Only pages from the app's own server get the camera or microphone they ask for.
            if (request.Origin?.Host == new System.Uri(Config.DRATABEX_BASE_URL).Host)
            {
                request.Grant(request.GetResources());
            }
            else
            {
                request.Deny();
            }
        }
        MainActivity activity = null;
        public ExtendedChromeClient(MainActivity context)
        {
            this.activity = context;
        }

        /// <summary>
        /// Returning true tells the WebView that the app takes over the file picker. The stored
        /// callback must then receive a value, even a null one, before the page can pick files
        /// again.
        /// </summary>
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, Android.Webkit.IValueCallback filePathCallback, Android.Webkit.WebChromeClient.FileChooserParams fileChooserParams)
        {
            message = filePathCallback;

            // Handle the file chooser action
            OpenFileChooser();
            return true;
        }
        static int filechooser = 1;

        void OpenFileChooser()
        {
            var pickImageIntent = new Intent(Intent.ActionGetContent);
            pickImageIntent.SetType("image/*");
            pickImageIntent.PutExtra(Intent.ExtraAllowMultiple, true);

            var takePictureIntent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
            // The capture always writes to the same file name in the public Pictures folder, so
            // each new photo replaces the last one.
            var cameraImageFile = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures),
                "PRIDENOR_Image.jpg");


            // GetUriForFile needs a FileProvider registered under the package name plus
            // ".fileprovider" that covers this folder. Otherwise it throws.
            cameraImageUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context,
                Android.App.Application.Context.PackageName + ".fileprovider",
                cameraImageFile);

       
            takePictureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, cameraImageUri);
            takePictureIntent.PutExtra(Android.Provider.MediaStore.ExtraOutput, cameraImageUri);             
            


            var chooserIntent = Intent.CreateChooser(takePictureIntent, "Select Image");

            Intent[] initialIntents = { takePictureIntent };
            chooserIntent.PutExtra(Intent.ExtraInitialIntents, initialIntents);

            // OnActivityResult is passed with request code filechooser, which OnActivityResult
            // checks before reading the result.
            activity.StartActivity(takePictureIntent, filechooser, OnActivityResult);
        }

        /// <summary>
        /// Only results for CAMERA_PERMISSION_REQUEST_CODE are handled. A denial, or an empty
        /// result after a cancel, shows a short toast.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == CAMERA_PERMISSION_REQUEST_CODE)
            {
                // If request is cancelled, the result arrays are empty.
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                {
                    // Camera permission granted, proceed with opening the camera
                }
                else
                {
                    Android.Widget.Toast.MakeText(activity, "Camera permission denied", Android.Widget.ToastLength.Short).Show();
                }
            }
        }
        bool CheckCameraPermission()
        {
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                return false;
            }
            return true;
        }
        void RequestCameraPermission()
        {
            // The answer comes back through OnRequestPermissionsResult with
            // CAMERA_PERMISSION_REQUEST_CODE.
            AndroidX.Core.App.ActivityCompat.RequestPermissions(activity, new string[] { Android.Manifest.Permission.Camera }, CAMERA_PERMISSION_REQUEST_CODE);
        }

        /// <summary>
        /// Results are checked in a fixed order: several picked items in ClipData, then a single
        /// Data URI, then the camera file. A camera capture that returns no data is reported as the
        /// one cameraImageUri. An Ok result with none of these sends an empty array. Any other
        /// result sends null, which tells the page the pick was cancelled.
        /// </summary>
        public void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            List<Android.Net.Uri> results = new List<Android.Net.Uri>(); 
            if (requestCode == filechooser && resultCode == Android.App.Result.Ok)
            {
                if (data != null && data.ClipData != null)
                {
                    // Multiple images selected
                    var clipData = data.ClipData;
                    for (int i = 0; i < clipData.ItemCount; i++)
                    {
                        Android.Net.Uri imageUri = clipData.GetItemAt(i).Uri;
                        results.Add(imageUri);
                    }
                }
                else if (data != null && data.Data != null)
                {
                    // Single image selected
                    results.Add(data.Data);
                }
                else if (cameraImageUri != null)
                {
                    // Image captured from camera
                    results.Add(cameraImageUri);
                }

                if (message != null)
                {
                    message.OnReceiveValue(results.ToArray());
                    message = null;
                }
            }
            else if (message != null)
            {
                message.OnReceiveValue(null);
                message = null;
            }
        }
    }
    public class FormsWebViewClient : Android.Webkit.WebViewClient
    {

        /// <summary>
        /// Holds the request headers given at construction, the same dictionary the renderer passes
        /// to LoadUrl.
        /// </summary>
        public Dictionary<string, string> headers { get; set; }


        public FormsWebViewClient(Dictionary<string, string> requestHeaders)
        {
            this.headers = requestHeaders;
        }
        public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            // This message and RemoveIndicator in OnPageFinished form a pair that whoever shows
            // the loading indicator listens for.
            MessagingCenter.Send<object>(this, "AddIndicator");
        }

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            MessagingCenter.Send<object>(this, "RemoveIndicator");
        }
        public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request, Android.Webkit.WebResourceError error)
        {
            base.OnReceivedError(view, request, error);
        }

        public override void OnReceivedSslError(Android.Webkit.WebView view, Android.Webkit.SslErrorHandler handler, Android.Net.Http.SslError error)
        {
            base.OnReceivedSslError(view, handler, error);
        }
    }
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// A weak reference lets the renderer be collected even while the Java-side bridge object
        /// is still alive.
        /// </summary>
        readonly System.WeakReference<Renderers.CustomWebViewRander> hybridWebViewRenderer;

        public JSBridge(Renderers.CustomWebViewRander hybridRenderer)
        {
            hybridWebViewRenderer = new System.WeakReference<Renderers.CustomWebViewRander>(hybridRenderer);
        }

        public void InvokeAction(string data)
        {
            Renderers.CustomWebViewRander hybridRenderer;

            // If the renderer has already been collected, the page's message is dropped without
            // any error.
            if (hybridWebViewRenderer != null && hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                // The cast holds because this renderer is registered only for CustomWebView.
                CustomWebView hybridWebView = (CustomWebView)hybridRenderer.Element;
                hybridWebView.InvokeAction(data);
            }
        }
    }
}
