/*
 * Builds trip identifiers and formats distances for display. A trip ID is a device identifier
 * followed by the current Unix time in milliseconds written in base 62. The base conversion fills
 * a 64-character buffer from the right, one digit per division, and then keeps only the filled
 * tail. DistanceConverter is a one-way Xamarin.Forms value converter, and ConvertBack throws.
 */
using System;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace ObreRo.Utils
{
    public static class BaseConverter
    {


        /// <summary>
        /// The timestamp digits are appended with no separator, so the ID is the IMEI text
        /// immediately followed by a base 62 string such as "1Ab3xY".
        /// </summary>
        public static string getTripID(string IMEI)
        {
            return IMEI + convertToBase62(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }


        /// <summary>
        /// Int64.Parse throws on text that is not a whole number or that does not fit in a long.
        /// </summary>
        public static string convertToBase62(string decimalNumber)
        {
            return convertToBase62(Int64.Parse(decimalNumber));
        }

        public static string convertToBase62(long decimalNumber)
        {
            return decimalToArbitrarySystem(decimalNumber, 62);
        }

        private static string decimalToArbitrarySystem(long decimalNumber, int radix)
        {
            const int BitsInLong = 64;
            // The digit order is 0-9, then A-Z, then a-z, so a remainder indexes its digit
            // directly; for example 61 maps to 'z' and 62 becomes "10".
            const string Digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

            if (decimalNumber == 0)
                return "0";
            // Digits are written from the last slot backwards, and 64 slots cover the longest
            // result for any radix of 2 or more.
            int index = BitsInLong - 1;
            long currentNumber = Math.Abs(decimalNumber);
            char[] charArray = new char[BitsInLong];

            while (currentNumber != 0)
            {
                int remainder = (int)(currentNumber % radix);
                charArray[index--] = Digits[remainder];
                currentNumber /= radix;
            }

            // For example, 3843 becomes "zz": two digits land in slots 63 and 62, which leaves
            // index at 61, so the slice starts at 62 with length 2.
            string result = new String(charArray, index + 1, BitsInLong - index - 1);
            if (decimalNumber < 0)
            {
                result = "-" + result;
            }

            return result;
        }
    }

    public class DistanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string formattedDistance = "";
            if (value is double)
            {
                double distanceToConvert = (double)value;

                // Zero gives an empty string, so nothing is shown; 1500 gives "1.50 km" and 250
                // gives "250.00 m", with the decimal separator taken from the current culture.
                if (distanceToConvert == 0)
                {
                    return formattedDistance;
                }
                else if (distanceToConvert >= 1000)
                {
                    formattedDistance = string.Format("{0:F2} km", distanceToConvert / 1000);
                }
                else
                {
                    formattedDistance = string.Format("{0:F2} m", distanceToConvert);
                }
                return formattedDistance;
            }
            // Values that are not doubles pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
