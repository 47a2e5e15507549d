using Alvetro.MGeodesy.Definitions;
using System;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Ellipsoid whose meaning of SecondParameter depends on Definition (see the constructor
    /// documentation). A SPHERE type ignores it for the semi-minor axis.
    /// </summary>
    public class Ellipsoid : GeodesyObject, IEllipsoid
    {
        private Source _dataSource;
        private Unit _unit;
        private double SecondParameter;
        
        /// <summary>
        /// Return the type of object as defined in geodetic domain
        /// </summary>
        public GeodeticObject Type { get; set; }
        /// <summary>
        /// Get the dataset identification (e.g. EPSG dataset version (9.9.2 etc.)
        /// </summary>
        public string Source {
            // Null for ellipsoids made by the two-number constructor, because that path passes a
            // null source.
            get { return _dataSource == null ? null : _dataSource.Description; } }
        /// <summary>
        /// Parameter definition (0=undefined, 1=semimajor-axis & inverse flattening,
        /// 2=semimajor-axis & semiminor-axis, 3=semimajor-axis & flattening
        /// </summary>
        public byte Definition { get; set; }
        /// <summary>
        /// Semi mahor axis (normaly the reference radius)
        /// </summary>
        public double SemiMajor { get; set; }
        /// <summary>
        /// Unit of measurement described in ellipsoid definition
        /// </summary>
        public Unit Unit {
            get { return _unit; }
            set { _unit = value; }
        }
        /// <summary>
        /// Only ELLIPSOID-typed objects return a value. Every other type, including SPHERE, returns
        /// 0 here.
        /// </summary>
        public double InverseFlattening
        {
            get {
                if (Type == GeodeticObject.ellipsoid) {
                    if (Definition == 2) {
                        return (SemiMajor) / (SemiMajor - SecondParameter);
                    }
                    return SecondParameter;
                }
                return 0;
            }
        }
        /// <summary>
        /// Semi minor axis from the predefined semimajor and inverse flattening
        /// </summary>
        public double SemiMinor {
            // For a sphere this returns SemiMajor regardless of Definition. Otherwise it depends
            // on which second parameter was stored.
            get {
                if (Type == GeodeticObject.SPHERE) {return SemiMajor; }
                if (Definition == 2) {
                    return SecondParameter;
                } else {
                    // With inverse flattening 298.257223563 and a = 6378137, this gives about
                    // 6356752.314.
                    return (SemiMajor - ((SemiMajor) / SecondParameter));
                }
            }
        }
        /// <summary>
        /// Create ellipsoid based on semimajor and inverse flattening parameters 
        /// </summary>
        /// <param name="name">Name of this ellipsoid</param>
        public Ellipsoid(double semiMajor, double invFlattening, string name = "") : this(0, null, GeodeticObject.ellipsoid, name, semiMajor, invFlattening, null, 0) { }
        /// <summary>
        /// Initialize full featured ellipsoid object described in EPSG dataset
        /// </summary>
        /// <param name="code">EPSG code for specific ellipsoid</param>
        /// <param name="inDataSource">Description of dataset origin</param>
        /// <param name="type">EPSG type of this ellipsoid. Shold be consistent with used things</param>
        /// <param name="name">Name of this ellipsoid as defined in dataset</param>
        /// <param name="semiMajor">Semimajor axis</param>
        /// <param name="secondParameter">Semiminor or invese flattening axis as defined by definition parameter</param>
        /// <param name="unit">Unit of measurement used for semi axes</param>
        /// <param name="definition">definition parameter 0=undefined, 1=semimajor-axis & inverse flattening, 2=semimajor-axis & semiminor-axis, 3=semimajor-axis & flattening </param>
        public Ellipsoid(int code, Source inDataSource, GeodeticObject type, string name, double semiMajor, double secondParameter, Unit unit, byte definition = 0)
        {
            Code = code;
            _dataSource = inDataSource;
            Type = type;
            Definition = definition;
            Name = name;
            SemiMajor = semiMajor;
            SecondParameter = secondParameter;
            _unit = unit;
        }
    }
}
