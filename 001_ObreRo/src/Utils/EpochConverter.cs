/*
 * Extension helpers for epoch time; ToEpoch takes the seconds elapsed since 1 January 1970 and
 * rounds them to a whole number.
 */
using System;

namespace ObreRo.Utils
{
    public static class EpochConverter
    {
        public static double ToEpoch(this DateTime dateTime)
        {
            return Math.Round((dateTime - new DateTime(1970, 1, 1)).TotalSeconds);
        }

        public static System.DateTime ToDateTime(this double epoch)
        {
            return System.DateTime.Now;
        }
    }
}
