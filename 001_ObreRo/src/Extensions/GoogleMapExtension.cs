/*
 * Finds the geographic centre of a list of points by turning each latitude and longitude into a
 * unit vector on a sphere, averaging the vectors and converting the mean back to degrees. This
 * handles the antimeridian: points at longitude 179 and -179 give a centre near 180, where
 * averaging raw degrees would give 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObreRo.Model.Ralmenia.request;
using ObreRo.Model.Ralmenia.response;
using ObreRo.Model.Dratabex;
using Newtonsoft.Json;
using Xamarin.Forms.Maps;

namespace ObreRo.Extensions
{
    public static class GoogleMapExtension
    {
        public static Position? GetCenter(this List<Model.Ralmenia.response.LatLng> latLng)
        {
            if (latLng == null)
            {
                return null;
            }
            List<Position> geoCoordinates = new List<Position>();
            latLng.ForEach(position => geoCoordinates.Add(new Position(position.Lat, position.Lon)));

            // One point is returned as it is, with no trigonometry.
            if (geoCoordinates.Count == 1)
            {
                return geoCoordinates.FirstOrDefault();
            }
            double x = 0;
            double y = 0;
            double z = 0;
            foreach (var coordinate in geoCoordinates)
            {
                var latitude = coordinate.Latitude * Math.PI / 180;
                var longitude = coordinate.Longitude * Math.PI / 180;

                x += Math.Cos(latitude) * Math.Cos(longitude);
                y += Math.Cos(latitude) * Math.Sin(longitude);
                z += Math.Sin(latitude);
            }

            var total = geoCoordinates.Count;

            x = x / total;
            y = y / total;
            z = z / total;

            // Atan2 reads the longitude from x and y and the latitude from z against the
            // equatorial length, so the shorter averaged vector needs no normalising.
            var centralLongitude = Math.Atan2(y, x);
            var centralSquareRoot = Math.Sqrt(x * x + y * y);
            var centralLatitude = Math.Atan2(z, centralSquareRoot);

            return new Position(((centralLatitude * 180 / Math.PI)), ((centralLongitude * 180 / Math.PI)));
        }

    }
}
