/*
 * Holds the constant byte codes for route types and the text labels for priority levels.
 */
namespace ObreRo
{
    public class RouteType
    {
        public const byte PointToPoint = 1;
        public const byte Shuttle  = 2;
    }

    public class Pirority
    {
        public const string VERY_HIGH = "Very High";
        public const string MEDIUM = "Medium";
        public const string LOW = "Low";
    }
}
