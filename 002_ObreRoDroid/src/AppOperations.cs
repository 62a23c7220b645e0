using ObreRo.Utils;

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
