/*
 * Plain property classes that nest into one response tree. Result wraps Value, Value pairs a trip
 * record D with a string S, and D carries a StartLocation. StartLocation describes a point-style
 * geometry through its coordinates, coordinate sequence, factory, precision model and bounding
 * envelope. None of these classes holds logic, so every value is only what the code that fills it
 * puts there.
 */
using System.Collections.Generic;

namespace ObreRo.Model.Dratabex.ApiResponse
{
    public class StartLocation
    {
        /// <summary>
        /// CoordinateSequence holds its own Count and First/Last points beside the flat Coordinates
        /// list and NumPoints, and nothing here keeps those values in step with each other.
        /// </summary>
        public CoordinateSequence CoordinateSequence { get; set; }
        public List<Coordinate> Coordinates { get; set; }
        public int NumPoints { get; set; }
        public bool IsEmpty { get; set; }
        public int Dimension { get; set; }
        public int BoundaryDimension { get; set; }
        /// <summary>
        /// X and Y sit at the top level as well as inside Coordinate, and they are separate
        /// settable values with no link between them.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public Coordinate Coordinate { get; set; }
        public string GeometryType { get; set; }
        public int OgcGeometryType { get; set; }
        public List<object> Boundary { get; set; }
        /// <summary>
        /// Z and M are strings here while X and Y are doubles, so a missing ordinate can be held as
        /// null text rather than as a number.
        /// </summary>
        public string Z { get; set; }
        public string M { get; set; }
        /// <summary>
        /// Factory has its own SRID and PrecisionModel, apart from the ones directly on
        /// StartLocation, and the two copies are independent.
        /// </summary>
        public Factory Factory { get; set; }
        public object UserData { get; set; }
        public int SRID { get; set; }
        public PrecisionModel PrecisionModel { get; set; }
        public int NumGeometries { get; set; }
        public bool IsSimple { get; set; }
        public bool IsValid { get; set; }
        public double Area { get; set; }
        public double Length { get; set; }
        public EnvelopeInternal EnvelopeInternal { get; set; }
        public bool IsRectangle { get; set; }
    }

    public class CoordinateSequence
    {
        public int Dimension { get; set; }
        public int Measures { get; set; }
        public int Spatial { get; set; }
        public int Ordinates { get; set; }
        public bool HasZ { get; set; }
        public bool HasM { get; set; }
        /// <summary>
        /// ZOrdinateIndex and MOrdinateIndex are plain ints, so nothing here stops them from
        /// disagreeing with HasZ or HasM.
        /// </summary>
        public int ZOrdinateIndex { get; set; }
        public int MOrdinateIndex { get; set; }
        public First First { get; set; }
        public Last Last { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// First, Last and Coordinate declare identical members but are distinct types, so moving a
    /// value between them means copying each field.
    /// </summary>
    public class First
    {
        public string M { get; set; }
        public string Z { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsValid { get; set; }
    }

    public class Last
    {
        public string M { get; set; }
        public string Z { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsValid { get; set; }
    }

    public class Coordinate
    {
        public string M { get; set; }
        public string Z { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsValid { get; set; }
    }

    public class Factory
    {
        public PrecisionModel PrecisionModel { get; set; }
        public CoordinateSequenceFactory CoordinateSequenceFactory { get; set; }
        public int SRID { get; set; }
        public GeometryServices GeometryServices { get; set; }
    }

    public class PrecisionModel
    {
        public bool IsFloating { get; set; }
        public int MaximumSignificantDigits { get; set; }
        public double Scale { get; set; }
        public int PrecisionModelType { get; set; }
    }

    public class CoordinateSequenceFactory
    {
        public int Ordinates { get; set; }
    }

    public class GeometryServices
    {
        /// <summary>
        /// GeometryOverlay and CoordinateEqualityComparer are untyped string-to-object
        /// dictionaries, so their contents can only be read by key lookup and casting.
        /// </summary>
        public Dictionary<string, object> GeometryOverlay { get; set; }
        public Dictionary<string, object> CoordinateEqualityComparer { get; set; }
        public int DefaultSRID { get; set; }
        public CoordinateSequenceFactory DefaultCoordinateSequenceFactory { get; set; }
        public PrecisionModel DefaultPrecisionModel { get; set; }
    }

    public class EnvelopeInternal
    {
        public bool IsNull { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Diameter { get; set; }
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
        public double Area { get; set; }
        public double MinExtent { get; set; }
        public double MaxExtent { get; set; }
        public Centre Centre { get; set; }
    }

    public class Centre
    {
        public double X { get; set; }
        public double Y { get; set; }
        public string Z { get; set; }
        public string M { get; set; }
        public bool IsValid { get; set; }
    }

    public class Result
    {
        public Value Value { get; set; }
        public List<object> Formatters { get; set; }
        public List<object> ContentTypes { get; set; }
        public object DeclaredType { get; set; }
        public int StatusCode { get; set; }
    }

    public class Value
    {
        public D D { get; set; }
        public string S { get; set; }
    }

    /// <summary>
    /// EndLocation and EndDateTime are typed as object while their start counterparts are strongly
    /// typed, so end values stay untyped until they are cast.
    /// </summary>
    public class D
    {
        public int Id { get; set; }
        public string VehicleGeneratedTripId { get; set; }
        public int VehicleId { get; set; }
        public StartLocation StartLocation { get; set; }
        /// <summary>
        /// StartDateTime is a non-nullable DateTime, so it holds DateTime.MinValue when nothing
        /// sets it.
        /// </summary>
        public System.DateTime StartDateTime { get; set; }
        public object EndLocation { get; set; }
        public object EndDateTime { get; set; }
        public int DriverId { get; set; }
        public int RouteInstanceId { get; set; }
    }
}
