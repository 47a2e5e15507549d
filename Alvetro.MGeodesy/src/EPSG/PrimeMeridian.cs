/*
 * Describes a prime meridian by code, name, longitude from Greenwich and an optional unit, reading
 * its source name from the data source given at construction. The longitude defaults to 0 and the
 * unit to null, and the longitude is stored as given without conversion.
 */
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Geometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.EPSG
{
    public class PrimeMeridian : GeodesyObject, IPrimeMeridian
    {
        private ISource _dataSource;
        private IUnit _unit;

        public string Source
        {
            get => _dataSource.Description;
        }

        public double GreenwichLongitude
        {
            get; set;
        }

        public IUnit Unit 
        { 
            get => _unit;
            set => _unit = value;
        }

        public PrimeMeridian(int code, ISource inDataSource, string name, IUnit unit = null, double greenwichLongitude = 0)
        {
            Code = code;
            _dataSource = inDataSource;
            Name = name;
            GreenwichLongitude = greenwichLongitude;
            _unit = unit;
        }
    }
}
