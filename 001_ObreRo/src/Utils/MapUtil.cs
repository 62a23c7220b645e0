/*
 * Builds map pins, moves and frames them, and converts routes between point lists and encoded
 * polyline text. DrawPolyLine decodes a stop's encoded route, or one encoded from the stop's own
 * point when none is set, and adds it to the map. Encode and Decode mirror each other: signed
 * deltas at five decimal places, split into five-bit chunks offset by 63.
 */
using System.Collections.Generic;
using System.Text;
using ObreRo.CustomControls;
using ObreRo.Model.Dratabex;
using ObreRo.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static ObreRo.CustomControls.CustomPin;
using GeoCodeCalcMeasurement = DistanceCalculation.GeoCodeCalcMeasurement;
using GeoCodeCalc = DistanceCalculation.GeoCodeCalc;

namespace ObreRo.Utils
{
    public static class MapUtil
    {
        #region GetPin

        /// <summary>
        /// Slides the pin to the stop's coordinates by running latitude and longitude as two child
        /// animations of one parent. Each child rebuilds Position from the other axis's current
        /// value, so both axes move together. Start values are read once, when the animations are
        /// built.
        /// </summary>
        public static void MovePin(CustomPin busPin, Stop busData, Map map)
        {
            var newPosition = new Position(System.Convert.ToDouble(busData.Lat), System.Convert.ToDouble(busData.Lon));

            var animation = new Animation();
            animation.Add(0, 1, new Animation((lat) => busPin.Position = new Position(lat, busPin.Position.Longitude),
                busPin.Position.Latitude,
                newPosition.Latitude));
            animation.Add(0, 1, new Animation((lng) => busPin.Position = new Position(busPin.Position.Latitude, lng),
                busPin.Position.Longitude,
                newPosition.Longitude));

            // Runs on the map every 16 ms for 1000 ms with SinInOut easing. The repeat callback
            // returns false, so it plays once. When the finished callback's flag is true, the pin
            // is set to the exact target.
            animation.Commit(map, "PinAnimation", 16, 1000, Easing.SinInOut,
                (v, c) =>
                {
                    if (c) busPin.Position = newPosition;
                }, () => false);
        }


        /// <summary>
        /// Floor for the focus radius: with zoomFactor 1, pins only 0.5 km apart still get a 2 km
        /// radius.
        /// </summary>
        public static double MIN_FOCUS_RADIUS = 2.0; // Minimum radius in kilometers
        public static CustomPin GetStopPin(Stop stop)
        {
            return new CustomPin
            {
                Name = stop.Name,
                Label = stop.Name,
                Type = PinType.Place,
                PinType = PinTypes.BUS,
                IsSelected = false,
                Position = new Position(stop.Lat, stop.Lon)
            };
        }
        
        /// <summary>
        /// Pin for a live bus position, with a fixed label instead of the stop name.
        /// </summary>
        public static CustomPin GetBusPin(Stop busData)
        {
            return new CustomPin
            {
                Label = "Bus Location",
                Name = "Bus Location",
                Type = PinType.Place,
                PinType = PinTypes.BUS,
                IsSelected = false,
                Position = new Position(busData.Lat, busData.Lon)
            };
        }

        public static void FocusWithRespectToPins(Map map, List<CustomPin> pins, double zoomFactor = 1.0)
        {
            // Any exception while framing is swallowed, which leaves the map where it was. Null or
            // empty pin lists return early.
            try
            {
                if (pins == null || pins.Count == 0)
                    return;

                double minLatitude = double.MaxValue;
                double maxLatitude = double.MinValue;
                double minLongitude = double.MaxValue;
                double maxLongitude = double.MinValue;

                foreach (var pin in pins)
                {
                    var lat = pin.Position.Latitude;
                    var lng = pin.Position.Longitude;

                    minLatitude = System.Math.Min(minLatitude, lat);
                    maxLatitude = System.Math.Max(maxLatitude, lat);
                    minLongitude = System.Math.Min(minLongitude, lng);
                    maxLongitude = System.Math.Max(maxLongitude, lng);
                }

                var centralLatitude = (minLatitude + maxLatitude) / 2;
                var centralLongitude = (minLongitude + maxLongitude) / 2;
                // Uses the bounding box's diagonal in kilometres as the radius around the centre.
                // This exceeds the half-diagonal needed to reach the corners, so it leaves a
                // margin.
                var maximumDistance = GeoCodeCalc.CalcDistance(minLatitude, minLongitude, maxLatitude, maxLongitude, GeoCodeCalcMeasurement.Kilometers);

                // Calculate initial radius from maximum distance
                var radius = maximumDistance;

                // Adjust radius with zoom factor
                radius = System.Math.Max(radius / zoomFactor, MIN_FOCUS_RADIUS);

                // A 10 km diagonal with zoomFactor 2 gives 5 km. A 3 km diagonal with the same
                // factor gives 1.5 km, which is raised to the 2 km floor. The move is posted to
                // the main thread.
                Device.BeginInvokeOnMainThread(() => map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(centralLatitude, centralLongitude), Distance.FromKilometers(radius))));
            }
            catch (System.Exception)
            {

            }
        }

        #endregion

        #region Position

        public static Position GetCentralPosition(List<Position> positions)
        {
            const int divide_stat_position = 1;

            // A single position is returned as it is. Otherwise the result is the plain mean of
            // the latitudes and longitudes.
            if (positions.Count == divide_stat_position)
                foreach (var position in positions)
                    return position;

            double centerLat = 0;
            double centerLng = 0;

            foreach (var geoCode in positions)
            {
                centerLat += geoCode.Latitude;
                centerLng += geoCode.Longitude;
            }

            int count = positions.Count;
            centerLat /= count;
            centerLng /= count;

            return new Position(centerLat, centerLng);
        }

        #endregion

        #region PolyLine

        public static void DrawPolyLine(Map map, Stop stop)
        {
            try
            {
                var positions = "";
                // With no encoded route, the stop's own point is encoded, so the polyline gets one
                // position. A route that is empty but not null makes Decode throw, and that
                // exception propagates.
                if (stop.EncodedRoute == null)
                {
                    positions = Encode(new List<Position>
                    {
                        new Position(stop.Lat, stop.Lon)
                    });
                }

                var route = Decode(stop.EncodedRoute ?? positions);

                var polyline = new Polyline
                {
                    StrokeColor = Color.FromHex("#2EDED2"),
                    StrokeWidth = 8
                };

                foreach (var position in route)
                    polyline.Geopath.Add(new Position(position.Latitude, position.Longitude));

                Device.BeginInvokeOnMainThread(() => map.MapElements.Add(polyline));
            }
            catch (System.Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Each value is a run of characters minus 63, holding five data bits each, with 0x20 set
        /// on every chunk but the last. The low bit of the sum marks a negative, and each value is
        /// a delta added to a running total in units of 1e-5 degrees. For example, "gE" reads as 40
        /// then 6, giving 8 + (6 &lt;&lt; 5) = 200, which is even, so the delta is 100, or 0.001
        /// degrees.
        /// </summary>
        public static IEnumerable<Position> Decode(string encodedPoints)
        {
            const int divide = 100000;
            const int maskNum = 31;
            const int divideStat = 5;
            const int conNumber = 0x1f;
            const int conStat = 1;
            const int additionNumber = 63;
            const int conComper = 0x20;

            if (string.IsNullOrEmpty(encodedPoints))
                throw new System.ArgumentNullException("encodedPoints");

            var polylineChars = encodedPoints.ToCharArray();
            var index = 0;

            var currentLat = 0;
            var currentLng = 0;

            while (index < polylineChars.Length)
            {
                int result;
                int bit;
                var sum = 0;
                int shifter = 0;

                do
                {
                    result = polylineChars[index++] - additionNumber;
                    
                    sum |= (result & maskNum) << shifter;
                    shifter += divideStat;
                } while (result >= conComper && index < polylineChars.Length);

                // A latitude that ends on the last character has no longitude after it, so
                // decoding stops without yielding it.
                if (index >= polylineChars.Length) break;

                // Odd sums are negative: sum 3 gives ~1 = -2, while sum 4 gives 2.
                currentLat += (sum & conStat) == conStat ? ~(sum >> conStat) : (sum >> conStat);

                sum = 0;
                shifter = 0;

                do
                {
                    result = polylineChars[index++] - additionNumber;
                    sum |= (result & conNumber) << shifter;
                    shifter += divideStat;
                } while (result >= conComper && index < polylineChars.Length);

                // Stops if the text ends in the middle of a longitude. A longitude whose final
                // chunk is the last character is still yielded.
                if (index >= polylineChars.Length && result >= conComper) break;

                currentLng += (sum & conStat) == conStat ? ~(sum >> conStat) : (sum >> conStat);

                yield return new Position(
                    System.Convert.ToDouble(currentLat) / divide,
                    System.Convert.ToDouble(currentLng) / divide
                );
            }
        }

        /// <summary>
        /// Rounds each coordinate to five decimal places and writes its difference from the
        /// previous point, the first from zero. Each value is doubled, inverted if negative, then
        /// written five bits at a time, low bits first, adding 63 and setting 0x20 while more
        /// follow. For example, -2 becomes 3, and 100 becomes "gE".
        /// </summary>
        public static string Encode(IEnumerable<Position> points)
        {
            const int invalidIndex = 1;

            var str = new StringBuilder();

            System.Action<int> action = diff =>
            {
                var shiftedDiff = diff << invalidIndex;

                if (diff < 0) shiftedDiff = ~shiftedDiff;

                int rem = shiftedDiff;

                while (rem >= 0x20) // 0x20 = 32
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));
                    rem >>= 5;
                }

                str.Append((char)(rem + 63));
            };

            int lastLat = 0;
            int lastLng = 0;

            foreach (var point in points)
            {
                int lat = (int)System.Math.Round(point.Latitude * 1E5);
                int lng = (int)System.Math.Round(point.Longitude * 1E5);

                action(lat - lastLat);
                action(lng - lastLng);

                lastLat = lat;
                lastLng = lng;
            }

            return str.ToString();
        }

        #endregion
    }
}
