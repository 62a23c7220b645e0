/*
 * Registered IFinishApp implementation that closes the app by calling FinishAffinity on the main
 * activity.
 */
using ObreRo.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(ObreRo.Droid.AppOperations))]

namespace ObreRo.Droid
{
    public class AppOperations : IFinishApp
    {
        public void FinishKDApp()
        {
            (MainActivity.Instance as Android.App.Activity).FinishAffinity();
        }
    }

}
