using Alvetro.MGeodesy.Definitions;
using System;

namespace Alvetro.MGeodesy.EPSG
{
    public class CoordinateSystem : GeodesyObject, ICoordinateSystem
    {
        /// <summary>
        /// Return the type of object as defined in geodetic domain
        /// </summary>
        public GeodeticObject Type { get; set; }
        /// <summary>
        /// Source of this object
        /// </summary>
        public Source Source { get; set; }
        /// <summary>
        /// Dimensionality of this coordinate system (abstract definition) 
        /// </summary>
        public int Dimensions { get; set; }
        /// <summary>
        /// Unit of measurement related to the claimed dimensions
        /// </summary>
        public Unit Unit { get; set; }
        /// <summary>
        /// Coordinate axis definition of this coordinate system
        /// </summary>
        public CoordinateSystemAxis[] Axis { get; set; }

        /// <summary>
        /// The axis array is sized to dimensions but left empty. Each slot must be filled with
        /// CreateCoordinateSystemAxis before use.
        /// </summary>
        public CoordinateSystem(int code, Source source, string name, GeodeticObject type, int dimensions, Unit unit) {
            Code = code;
            Source = source;
            Name = name;
            Type = type;
            Dimensions = dimensions;
            Unit = unit;
            // A negative dimensions value throws here.
            Axis = new CoordinateSystemAxis[dimensions];
        }
    }
}
