/*
 * Holds one datum's code, type, name, realisation epoch and data source, all set by the
 * constructor.
 */
using Alvetro.MGeodesy.Definitions;
using System;

namespace Alvetro.MGeodesy.EPSG
{
    public class Datum : GeodesyObject,  IDatum
    {
        private ISource _dataSource;
        /// <summary>
        /// Return the type of object as defined in geodetic domain
        /// </summary>
        public GeodeticObject Type { get; set; }
        /// <summary>
        /// Reads the description straight from the stored source, so it needs a non-null source
        /// from the constructor.
        /// </summary>
        public string Source {
            get { return _dataSource.Description; } }
        public DateTime RealisationEpoch { get; set; }
        public Datum(int code, ISource inDataSource, GeodeticObject type, string name, DateTime realisationEpoch)
        {
            Code = code;
            _dataSource = inDataSource;
            Type = type;
            Name = name;
            RealisationEpoch = realisationEpoch;
        }
    }
}
