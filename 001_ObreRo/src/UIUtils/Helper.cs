/*
 * Shows a toast and returns false when the device reports no connection. The date helper formats
 * the value as given, defaulting to a 12-hour clock with AM/PM.
 */
using Plugin.Connectivity;
using System;

namespace ObreRo.UIUtils
{
    public static class Helper
    {
        public static bool CheckConnectivity()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                ToastUtil.Show("No Internet Connection Available");
                return false;
            }
            return true;
        }

        public static string UTCDateToString(DateTime dateTime, string format = "yyyy-MM-dd h:mm:ss tt") => dateTime.ToString(format);
    }
}
