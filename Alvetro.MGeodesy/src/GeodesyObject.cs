/*
 * Plain data classes describe geodetic reference objects: a shared name and code base, units with
 * a conversion factor, prime meridians, ellipsoids, conversion parameters and coordinate reference
 * systems made of ordered axes. Only CoordinateReferenceSystem holds logic, a constructor that
 * fills two default axes for the cartesian or geographic type.
 */
using System.Collections.Generic;

namespace Alvetro.MGeodesy
{
    public class GeodesyObject
    {
        public string Name { get; set; }
        public int Code { get; set; }
    }
    public class CRSUnit : GeodesyObject
    {
        /// <summary>
        /// Multiplier that turns a value in this unit into its base unit; the metre units below use
        /// 1.0 and the degree units use π/180, so 1 degree becomes about 0.01745 radians.
        /// </summary>
        public double Factor { get; set; }
    }
    public class PrimeMeridian : GeodesyObject
    {
        public double Value { get; set; }
        public CRSUnit Unit { get; set; }
    }
    public class EllipsoidObject : GeodesyObject
    {
        public double SemiMajorAxis { get; set; }
        public double InvFlattening { get; set; }
        public CRSUnit Unit { get; set; }
    }

    public class Parameter : GeodesyObject
    {
        public double Value { get; set; }
        public CRSUnit Unit { get; set; }
    }
    public class Conversion : GeodesyObject
    {
        public int Type { get; set; }
        public List<Parameter> Parameters { get; set; }
    }

    public class CRSAxis
    {
        public AxisOrientation Orientation { get; set; }
        /// <summary>
        /// One-based position of the axis, as the constructor below assigns 1 and 2.
        /// </summary>
        public byte Order { get; set; }
        public CRSUnit Unit { get; set; }
    }

    public class CoordinateReferenceSystem : GeodesyObject
    {
        public CRSAxis[] Axis { get; set; }
        public CoordinateReferenceSystem()
        {
        }

        /// <summary>
        /// Only cartesian and geographic get axes; any other CRSType leaves Axis null, as the
        /// parameterless constructor does.
        /// </summary>
        public CoordinateReferenceSystem(CRSType inType)
        {
            if (inType == CRSType.cartesian)
            {
                // Cartesian axes run east then north, both in metres, and each axis gets its own
                // CRSUnit instance.
                Axis = new CRSAxis[2];
                Axis[0] = new CRSAxis
                {
                    Orientation = AxisOrientation.east,
                    Order = 1,
                    Unit = new CRSUnit { Name = "metre", Code = 9001, Factor = 1.0 }
                };
                Axis[1] = new CRSAxis
                {
                    Orientation = AxisOrientation.north,
                    Order = 2,
                    Unit = new CRSUnit { Name = "metre", Code = 9001, Factor = 1.0 }
                };
            }
            else if (inType == CRSType.geographic)
            {
                // Geographic axes come in the opposite order to the cartesian ones: north first,
                // then east, each in degrees.
                Axis = new CRSAxis[2];
                Axis[0] = new CRSAxis
                {
                    Orientation = AxisOrientation.north,
                    Order = 1,
                    Unit = new CRSUnit { Name = "degree", Code = 9102, Factor = 0.017453292519943295 }
                };
                Axis[1] = new CRSAxis
                {
                    Orientation = AxisOrientation.east,
                    Order = 2,
                    Unit = new CRSUnit { Name = "degree", Code = 9102, Factor = 0.017453292519943295 }
                };
            }
        }
    }
}
