/*
 * Activity holding a navigation helper that launches a geo intent in Waze if it is installed,
 * otherwise in Google Maps. It shows a toast when neither app can handle the intent.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.Widget;
using System;

namespace ObreRo.Droid.Renderers
{
    [Activity(Label = "NavigationActivity")]
    public class NavigationActivity : Activity
    {


        private void ShowNavigationChooser(double latitude, double longitude)
        {
            // The coordinates appear both as the geo location and as the query. They are formatted
            // invariantly, so 25.3,51.5 never becomes 25,3,51,5 under comma-decimal cultures.
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(FormattableString.Invariant($"geo:{latitude},{longitude}?q={latitude},{longitude}")));

            intent.SetPackage("com.waze");

            if (intent.ResolveActivity(PackageManager) != null)
            {
                StartActivity(intent);
            }
            else
            {
                // The same intent is reused with its package switched, so only the target app
                // changes.
                intent.SetPackage("com.google.android.apps.maps");

                if (intent.ResolveActivity(PackageManager) != null)
                {
                    StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(this, "Waze or Google Maps is required for navigation.", ToastLength.Short).Show();
                }
            }
        }
    }
}
