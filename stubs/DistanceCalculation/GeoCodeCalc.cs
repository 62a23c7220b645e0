// Stand-in for DistanceCalculation's GeoCodeCalc: haversine distance between two coordinates.
using System;

namespace DistanceCalculation
{
    public enum GeoCodeCalcMeasurement { Miles, Kilometers }

    public static class GeoCodeCalc
    {
        public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
        {
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) +
                    Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lng2 - lng1) / 2), 2);
            return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a))) * (m == GeoCodeCalcMeasurement.Miles ? 3958.8 : 6371.0);
        }
    }
}
