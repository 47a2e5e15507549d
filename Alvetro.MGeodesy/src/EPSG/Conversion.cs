using System;
using System.Collections.Generic;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// A map projection conversion of the EPSG object model: method and parameters, with angles
    /// held in radians and lengths in metres (as the loader stores them). CheckParameters works
    /// out whether the parameters make up a UTM zone.
    /// </summary>
    public class Conversion : GeodesyObject, IConversion
    {
        private Source _dataSource;
        private bool _isUTM;
        private byte _utmZone;

        public Conversion(int code, Source source, string name)
            : this(code, source, MethodCode.unknown, name, new List<ConversionParameter>()) { }

        public Conversion(int code, Source source, MethodCode method, string name, List<ConversionParameter> parameters, bool deprecated = false)
        {
            Code = code;
            _dataSource = source;
            Method = method;
            Name = name;
            Parameters = parameters ?? new List<ConversionParameter>();
            Deprecated = deprecated;
            CheckParameters();
        }

        public string Source { get { return _dataSource?.Description; } }
        public MethodCode Method { get; set; }
        public List<ConversionParameter> Parameters { get; set; }
        public bool Deprecated { get; set; }
        public bool IsUTM { get { return _isUTM; } }
        public byte UTM_Zone { get { return _utmZone; } }

        /// <summary>
        /// UTM: Transverse Mercator with origin latitude 0, central meridian 6n - 183 degrees,
        /// scale 0.9996, false easting 500000 m and false northing 0 (north) or 10000000 m (south).
        /// </summary>
        public void CheckParameters()
        {
            _isUTM = false;
            _utmZone = 0;
            if (Method != MethodCode.TransverseMercator)
                return;
            var lat0 = Parameters.Find(x => x.Code == ParameterCode.latitude_of_natural_origin);
            var lon0 = Parameters.Find(x => x.Code == ParameterCode.longitude_of_natural_origin);
            var k0 = Parameters.Find(x => x.Code == ParameterCode.scale_factor_at_natural_origin);
            var fe = Parameters.Find(x => x.Code == ParameterCode.false_easting);
            var fn = Parameters.Find(x => x.Code == ParameterCode.false_northing);
            if (lat0 == null || lon0 == null || k0 == null || fe == null || fn == null)
                return;
            double zone = (lon0.Value * 180.0 / Math.PI + 183.0) / 6.0;
            if (Math.Abs(lat0.Value) > 1e-9 || Math.Abs(zone - Math.Round(zone)) > 1e-6 || zone < 0.5 || zone > 60.5
                || Math.Abs(k0.Value - 0.9996) > 1e-9 || Math.Abs(fe.Value - 500000) > 1e-3
                || (Math.Abs(fn.Value) > 1e-3 && Math.Abs(fn.Value - 10000000) > 1e-3))
                return;
            _isUTM = true;
            _utmZone = (byte)Math.Round(zone);
        }
    }
}
