/*
 * Declares three point types that share the same four members: numeric X and Y, and string Z and
 * M. Nothing here converts between them.
 */
namespace ObreRo.Model.Dratabex
{
    public class Centre
    {
        public double X { get; set; }
        public double Y { get; set; }
        public string Z { get; set; }
        public string M { get; set; }
    }

    public class Coordinate
    {
        public string M { get; set; }
        public string Z { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Coordinate2
    {
        public string M { get; set; }
        public string Z { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
