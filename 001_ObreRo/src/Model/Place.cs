namespace ObreRo.Model
{
    /// <summary>A place picked on a map.</summary>
    public class Place
    {
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
