/*
 * Turns a geocoded Placemark into one comma-separated line built from its feature name, locality,
 * admin area, postal code and country, with blank parts left out.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;

namespace ObreRo.Utils
{
    [Preserve(AllMembers = true)]
    public class LocationAddress
    {
        public static string GetLocationString(Placemark placemark)
        {
            if (placemark != null)
            {
                string locationText;
                var splitted = new[] { placemark.FeatureName, placemark.Locality, placemark.AdminArea, placemark.PostalCode, placemark.CountryName };

                // A feature name without digits is kept unless it repeats a later part. A feature
                // name with a digit, such as a house number, is always dropped.
                if (!placemark.FeatureName.Any(char.IsDigit))
                {
                    if (CheckSimilar(splitted, 0))
                    {
                        splitted = splitted.Skip(1).ToArray();
                        locationText = string.Join(", ", splitted.Where(s => !string.IsNullOrWhiteSpace(s)));
                    }
                    else
                    {
                        locationText = string.Join(", ", splitted.Where(s => !string.IsNullOrWhiteSpace(s)));
                    }
                }
                else if (CheckSimilar(splitted, 1))
                {
                    splitted = splitted.Skip(2).ToArray();
                    locationText = string.Join(", ", splitted.Where(s => !string.IsNullOrWhiteSpace(s)));
                }
                else
                {
                    splitted = splitted.Skip(1).ToArray();
                    locationText = string.Join(", ", splitted.Where(s => !string.IsNullOrWhiteSpace(s)));
                }

                return locationText;
            }

            return string.Empty;
        }
        /// <summary>
        /// Reports whether the element at start equals, ignoring case, any element after it.
        /// </summary>
        private static bool CheckSimilar(string[] array, int start)
        {
            string value = array[start]; //The value to check
            return array.Skip(start + 1)
                   .Any(x => string.Equals(value, x, StringComparison.InvariantCultureIgnoreCase));

        }
    }
}
