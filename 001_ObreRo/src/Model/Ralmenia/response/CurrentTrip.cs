/*
 * Current trip's QR code, trip id and drop address, with nullable drop coordinates so a trip may
 * carry no drop point.
 */
namespace ObreRo.Model.Ralmenia.response
{
    public class CurrentTrip
    {
        public string QrCode { get; set; }
        public string DropAddress { get; set; }
        public double? DropLat { get; set; }
        public double? DropLon { get; set; }
        public string TripId { get; set; }
    }
}
