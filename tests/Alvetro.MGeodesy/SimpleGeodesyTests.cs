using System;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Xunit;

namespace Tests.MGeodesyPart
{
    public class SimpleGeodesyTests
    {
        // Expected grid values from the Krueger series (IOGP Guidance Note 7-2, n^6 terms).
        [Fact]
        public void Wgs84_position_to_utm32_and_back()
        {
            SimpleGeodesy geo = SimpleGeodesy.FromEPSG(32632);

            EVector3D en = geo.WGS84LonLat2EN_m(new EVector3D(10, 60, 5));
            Assert.Equal(555776.2668, en.x, 3);
            Assert.Equal(6651832.7354, en.y, 3);
            Assert.Equal(5, en.z, 9);

            EVector3D ll = geo.EN2WGS84LonLat_deg(en);
            Assert.Equal(10, ll.x, 8);
            Assert.Equal(60, ll.y, 8);
        }

        // WGS 84 (9.998541177, 59.999543828) is ED50 (10, 60) by the inverse of EPSG 1133
        // (-87, -98, -121 m); that point on International 1924 in zone 32 by the Krueger series.
        [Fact]
        public void Wgs84_position_shifted_to_ed50_utm32()
        {
            Geodesy.init();
            SimpleGeodesy geo = SimpleGeodesy.FromEPSG(23032, 1133);
            Assert.True(geo.DatumShiftDefined);

            EVector3D en = geo.WGS84LonLat2EN_m(new EVector3D(9.998541177, 59.999543828, 0));
            Assert.Equal(555779.0565, en.x, 2);
            Assert.Equal(6651988.2711, en.y, 2);

            EVector3D wgs = geo.EN2WGS84LonLat_deg(new EVector3D(555779.0565, 6651988.2711, 0));
            Assert.Equal(9.998541177, wgs.x, 7);
            Assert.Equal(59.999543828, wgs.y, 7);
        }

        [Fact]
        public void Unknown_epsg_code_is_reported_with_the_code()
        {
            Exception e = Assert.ThrowsAny<Exception>(() => SimpleGeodesy.FromEPSG(99999));
            Assert.Equal("Couldn't create geodesy reference system from epsg 99999", e.Message);
        }

        [Fact]
        public void Saved_system_loads_back_and_converts_alike()
        {
            SimpleGeodesy geo = SimpleGeodesy.FromEPSG(32631);
            SimpleGeodesy loaded = SimpleGeodesy.Load(geo.Save());

            Assert.NotNull(loaded);
            EVector3D a = geo.WGS84LonLat2EN_m(new EVector3D(2.5, 51, 0));
            EVector3D b = loaded.WGS84LonLat2EN_m(new EVector3D(2.5, 51, 0));
            Assert.Equal(a.x, b.x, 6);
            Assert.Equal(a.y, b.y, 6);
        }

        [Fact]
        public void Wkt_export_loads_back_and_converts_alike()
        {
            SimpleGeodesy geo = SimpleGeodesy.FromEPSG(32632);
            SimpleGeodesy loaded = SimpleGeodesy.Load(geo.ToWKT());

            Assert.NotNull(loaded);
            EVector3D en = loaded.LonLat2EN_m(new EVector3D(10, 60, 0));
            Assert.Equal(555776.2668, en.x, 3);
            Assert.Equal(6651832.7354, en.y, 3);
        }

        // Grid convergence east of the central meridian in the north: the angle of the meridian
        // on the grid, from the derivatives of the same series (about dLon * sin(lat)).
        [Fact]
        public void Meridian_convergence_at_a_grid_position()
        {
            SimpleGeodesy geo = SimpleGeodesy.FromEPSG(32632);
            Assert.Equal(0.866047, geo.MeridianConvergenceEN_deg(new EVector3D(555776.2668, 6651832.7354, 0)), 5);
        }

        // A Cartesian reference system listed without a coordinate system gets a default one with X, Y and Z axes.
        [Fact]
        public void Cartesian_system_without_coordinate_system_gets_default_axes()
        {
            var geodesy = new Alvetro.MGeodesy.EPSG.MGeodesy();
            var source = Alvetro.MGeodesy.EPSG.GeodesyFactory.CreateSource("test");
            geodesy.AddObject(Alvetro.MGeodesy.EPSG.GeodesyFactory.CreateCoordinateReferenceSystem(4978, source, "Geocentric", GeodeticObject.cartesian));

            geodesy.CheckCoordinateSystems();

            var axes = geodesy.CoordinateReferenceSystems[4978].CoordinateSystem.Axis;
            Assert.Equal(new[] { "X", "Y", "Z" }, System.Array.ConvertAll(axes, a => a.Name));
            Assert.Equal(9001, axes[2].Unit.Code);
        }
    }
}
