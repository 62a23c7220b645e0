using Xamarin.Forms.Maps;

namespace ObreRo.CustomControls
{
    /// <summary>
    /// Pin with the app's kind (chooses the marker icon on Android), selection flag and the stop it
    /// stands for.
    /// </summary>
    public class CustomPin : Pin
    {
        public enum PinTypes
        {
            BUS,
            STOP,
            CURRENT,
            Mosque,
            Karwaa,
            User
        }

        public string Name { get; set; }
        public PinTypes PinType { get; set; }
        public bool IsSelected { get; set; }
        public Model.Dratabex.Stop stop { get; set; }
        public string encodedRoute { get; set; }
    }
}
