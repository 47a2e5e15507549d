using Alvetro.MGeodesy.Definitions;
using System;
using System.Collections.Generic;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Holds one EPSG-style CRS. Compound systems use the BaseCRS, HorizontalCRS and VerticalCRS
    /// links; other kinds use Datum, Ellipsoid and Conversion directly.
    /// </summary>
    public class CoordinateReferenceSystem : GeodesyObject, ICoordinateReferenceSystem
    {
        private Source _dataSource;
        private Datum _datum;
        private Ellipsoid _ellipsoid;
        private PrimeMeridian _primeMeridian;
        private CoordinateReferenceSystem _baseCRS;
        private CoordinateReferenceSystem _horizontalCRS;
        private CoordinateReferenceSystem _verticalCRS;
        private CoordinateSystem _coordinateSystem;
        private Conversion _conversion;

        /// <summary>
        /// The default instance is INVALID with code 0, which marks it as not yet loaded from a
        /// dataset.
        /// </summary>
        public CoordinateReferenceSystem()
        {
            Type = GeodeticObject.INVALID; // could also be vertical/geodetic datum, geodetic/geocentric CRS, projected CRS, engineering CRS, etc.
            Code = 0;
        }
        public CoordinateReferenceSystem(int code, Source source, string name, GeodeticObject type = GeodeticObject.INVALID, bool deprecated = false, Dictionary<GeodeticDescription, string> descriptions = null)
        {
            Code = code;
            _dataSource = source;
            Name = name;
            Type = type;
            Deprecated = deprecated;
            // Passing null keeps whatever Descriptions the base class already holds.
            if (descriptions != null)
                Descriptions = descriptions;
        }
        /// <summary>
        /// Null if the instance was built without a source, as happens with the parameterless
        /// constructor.
        /// </summary>
        public string Source {
            get { return _dataSource == null ? null : _dataSource.Description;} }
        /// <summary>
        /// Get the geodetic type (GeodeticType.CRS)
        /// </summary>
        public GeodeticObject Type { get; set; }
        /// <summary>
        ///  Read the base CRS of a compound system
        /// </summary>
        public CoordinateReferenceSystem BaseCRS
        {
            get { return _baseCRS; }
            set { _baseCRS = value; }
        }
        /// <summary>
        /// Read the horizontal CRS of a compound system
        /// </summary>
        public CoordinateReferenceSystem HorizontalCRS
        {
            get { return _horizontalCRS; }
            set { _horizontalCRS = value; }
        }
        /// <summary>
        /// Read the vertical CRS of a compound system
        /// </summary>
        public CoordinateReferenceSystem VerticalCRS
        {
            get { return _verticalCRS; }
            set { _verticalCRS = value; }
        }
        /// <summary>
        /// Associated datum. May be null if the CRS is sphere or undefined
        /// </summary>
        public Datum Datum
        {
            get { return _datum; }
            set { _datum = value; }
        }
        public PrimeMeridian PrimeMeridian
        {
            get { return _primeMeridian; }
            set { _primeMeridian = value; }
        }
        /// <summary>
        /// Associated ellipsoid. May be null if the CRS is based on a sphere.
        /// </summary>
        public Ellipsoid Ellipsoid
        {
            get { return _ellipsoid; }
            set { _ellipsoid = value; }
        }
        /// <summary>
        /// Associated coordinate system.
        /// </summary>
        public CoordinateSystem CoordinateSystem
        {
            get { return _coordinateSystem; }
            set { _coordinateSystem= value; }
        }
        /// <summary>
        /// GeodesyFactory reads this together with Ellipsoid when building a calculator from a CRS,
        /// so both should be set first.
        /// </summary>
        public Conversion Conversion {
            get { return _conversion; }
            set { _conversion = value; }
        }
        public bool Deprecated { get; set; }
    }
}
