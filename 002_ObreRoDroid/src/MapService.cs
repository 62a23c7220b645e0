/*
 * Opens an app chooser that offers Google Maps and Waze navigation to the given coordinates, and
 * is registered for DependencyService as the Android IMapService. Each helper builds an explicit
 * intent pinned to one app's package. OpenMap bundles these intents into a chooser and starts it
 * from the application context.
 */
using System;
using Android.Content;
using Android.Net;
using ObreRo.UseCases;

[assembly: Xamarin.Forms.Dependency(typeof(ObreRo.Droid.MapService))]

namespace ObreRo.Droid
{
    public class MapService : IMapService
    {
        /// <summary>
        /// Left empty on Android, so callers on this platform get no effect.
        /// </summary>
        public void OpenMapOnApple(double latitude, double longitude, string name)
        {
        }
        public void OpenMap(double latitude, double longitude, string name)
        {
            var geoUri = $"geo:0,0?q={(string.IsNullOrEmpty(name) ? "Doha" : name)}";
            var googleMapsIntent = CreateGoogleMapsIntent(latitude, longitude);
            var wazeIntent = CreateWazeIntent(latitude, longitude);

            Intent[] intents = new[] { googleMapsIntent,wazeIntent};

            // The chooser's main target is the Google Maps intent, and ExtraInitialIntents adds
            // both intents as extra entries at the front of the list.
            var chooser = Intent.CreateChooser(googleMapsIntent, "Select Map App");
            chooser.PutExtra(Intent.ExtraInitialIntents, intents);
            // NewTask is required because the activity is started from the application context
            // rather than from an activity.
            chooser.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(chooser);
        }

        private Intent CreateGoogleMapsIntent(double latitude, double longitude)
        {
            // Invariant formatting keeps a dot decimal separator, so 25.3 and 51.5 give
            // q=25.3,51.5 even under cultures that write 25,3.
            var uri = Android.Net.Uri.Parse(FormattableString.Invariant($"google.navigation:q={latitude},{longitude}"));
            var intent = new Intent(Intent.ActionView, uri);
            intent.SetPackage("com.google.android.apps.maps");
            return intent;
        }

        private Intent CreateWazeIntent(double latitude, double longitude)
        {
            var uri = Android.Net.Uri.Parse(FormattableString.Invariant($"https://waze.com/ul?ll={latitude},{longitude}&navigate=yes"));
            var intent = new Intent(Intent.ActionView, uri);
            intent.SetPackage("com.waze");
            return intent;
        }
        private Intent CreateGrabIntent(double latitude, double longitude,string name)
        {
            var uri = Android.Net.Uri.Parse($"grabdriver://navigate?lat={latitude}&long={longitude}&destName={name}");
            var intent = new Intent(Intent.ActionView, uri);
            return intent;
        }
    }
}
