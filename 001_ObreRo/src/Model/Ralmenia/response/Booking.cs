/*
 * Holds one booking's customer, pickup, drop and fare details. ETA, DropLat and DropLon are
 * nullable, so a booking can lack a drop point or an arrival estimate, while the pickup
 * coordinates are required doubles and EstimatedFare is kept as text.
 */
namespace ObreRo.Model.Ralmenia.response
{
    public class Booking
    {
        public string BookingID { get; set; }
        public int? ETA { get; set; }
        public long CustomerID { get; set; }
        public double Distance { get; set; }
        public string CustomerName { get; set; }
        public string EstimatedFare { get; set; }
        public double PickupLat { get; set; }
        public double PickupLon { get; set; }
        public double? DropLat { get; set; }
        public double? DropLon { get; set; }
        public string PickupAddress { get; set; }
        public string PickupMessage { get; set; }
        public string DropAddress { get; set; }
        public int BookingStatus { get; set; }
        public string CustomerPhoneNo { get; set; }
    }
}
