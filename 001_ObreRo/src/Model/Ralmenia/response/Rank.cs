/*
 * Rank holds a rank's name, numeric code, capacity, available vehicle count, entry time,
 * visibility and hourly and daily trip totals stored as strings. Its area is a list of LatLng
 * vertices, where LatLng keeps the latitude and longitude its constructor receives as Lat and Lon.
 */
using System;
using System.Collections.Generic;

namespace ObreRo.Model.Ralmenia.response
{
    public class Rank
    {
        public string RankName { get; set; }
        public int RankCode { get; set; }
        public DateTime CreationDate { get; set; }
        public int Capacity { get; set; }
        public int AvailableVehicleCount { get; set; }
        public DateTime RankEntryTime { get; set; }
        public string Bound { get; set; }
        public string TotalTripPast1Hour { get; set; }
        public string TotalTripPast24Hour { get; set; }
        public bool Visibility { get; set; }
        public List<LatLng> PolygonLatLng { get; set; }

    }

    public class LatLng
    {
        public LatLng(double latitude, double longitude)
        {
            Lat = latitude;
            Lon = longitude;
        }

        public double Lat { get; set; }
        public double Lon { get; set; }
    }
}
