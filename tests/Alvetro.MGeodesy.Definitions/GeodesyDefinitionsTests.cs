using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using Xunit;

namespace Tests.MGeodesyDefinitions
{
    public class GeodesyDefinitionsTests
    {
        // Expected grid values from the Krueger series (IOGP Guidance Note 7-2, n^6 terms) on WGS 84.
        [Fact]
        public void Utm32N_projects_lonlat_and_back()
        {
            Geodesy.init();
            GeodesyCalculator gc = Geodesy.create(ReferenceSystem.WGS84_UTM32N);

            EVector3D en = gc.Convert(new EVector3D(10, 60, 0));
            Assert.Equal(555776.2668, en.x, 3);
            Assert.Equal(6651832.7354, en.y, 3);

            EVector3D ll = gc.ConvertBackward(en);
            Assert.Equal(10, ll.x, 8);
            Assert.Equal(60, ll.y, 8);
        }

        // Expected: ED50 geodetic -> geocentric (International 1924), + (-87, -98, -121) m, -> WGS 84 geodetic.
        [Fact]
        public void Ed50_to_Wgs84_goes_through_the_geocentric_translation()
        {
            Geodesy.init();
            // The registry holds several ED50 to WGS 84 transformations; 1133 is the DMA mean one.
            var chain = ReferenceSystem.ED50.convertTo(ReferenceSystem.WGS84).Single(c => c.TransformationId == 1133);

            GeodesyCalculator gc = GeodesyCalculator.create(chain);
            EVector3D wgs = gc.Convert(new EVector3D(10, 60, 0));
            Assert.Equal(9.998541177, wgs.x, 7);
            Assert.Equal(59.999543828, wgs.y, 7);

            EVector3D back = gc.ConvertBackward(wgs);
            Assert.Equal(10, back.x, 7);
            Assert.Equal(60, back.y, 7);
        }

        // The registry's systems (from PROJ's database): expected values are PROJ 9.1's (cs2cs) for the same points.
        [Fact]
        public void Registry_systems_project_as_PROJ_does()
        {
            Geodesy.init();
            void Check(int epsg, double lon, double lat, double easting, double northing)
            {
                ReferenceSystem rs = ReferenceSystem.FromEPSG(epsg);
                Assert.NotNull(rs);
                EVector3D en = Geodesy.create(rs).Convert(new EVector3D(lon, lat, 0));
                Assert.InRange(en.x, easting - 0.002, easting + 0.002);
                Assert.InRange(en.y, northing - 0.002, northing + 0.002);
            }
            Check(32633, 16.5, 60, 583661.7469, 6652359.6819);        // WGS 84 / UTM zone 33N
            Check(32734, 18.4, -33.9, 259583.2217, 6245888.0454);     // WGS 84 / UTM zone 34S
            Check(3006, 18.0686, 59.3293, 674571.8664, 6580743.0083); // SWEREF99 TM
            Check(27700, -0.1246, 51.5007, 530156.9542, 179694.7037); // OSGB36 / British National Grid
        }

        // British National Grid has its origin at 49N. Expected: the grid direction of the meridian
        // and the grid length of a short meridian arc, both taken from the projection itself.
        [Fact]
        public void Transverse_mercator_convergence_and_scale_use_the_point_latitude()
        {
            Geodesy.init();
            ReferenceSystem bng = ReferenceSystem.FromEPSG(27700);
            GeodesyCalculator gc = Geodesy.create(bng);
            double lon = -3.0, lat = 55.0, d = 1e-4;
            EVector3D en = gc.Convert(new EVector3D(lon, lat, 0));
            EVector3D south = gc.Convert(new EVector3D(lon, lat - d, 0));
            EVector3D north = gc.Convert(new EVector3D(lon, lat + d, 0));

            double convergence = System.Math.Atan2(south.x - north.x, north.y - south.y);
            Assert.InRange(gc.MeridianConvergenceEN(en), convergence - 1e-5, convergence + 1e-5);

            Ellipsoid ell = bng.datum.ellipsoid;
            double f = 1 / ell.invFlat, e2 = 2 * f - f * f, sinPhi = System.Math.Sin(lat * System.Math.PI / 180);
            double arc = ell.semiMajor * (1 - e2) / System.Math.Pow(1 - e2 * sinPhi * sinPhi, 1.5) * 2 * d * System.Math.PI / 180;
            double scale = System.Math.Sqrt((north.x - south.x) * (north.x - south.x) + (north.y - south.y) * (north.y - south.y)) / arc;
            Assert.Equal(scale, gc.PointScaleFactorEN(en), 7);
        }

        // OSGB36 to WGS 84 (6), a 7-parameter position vector transformation; expected: PROJ 9.1 (cct).
        [Fact]
        public void Osgb36_to_Wgs84_goes_through_the_seven_parameter_transformation()
        {
            Geodesy.init();
            var chain = ReferenceSystem.FromEPSG(4277).convertTo(ReferenceSystem.WGS84).Single(c => c.TransformationId == 1314);
            EVector3D wgs = GeodesyCalculator.create(chain).Convert(new EVector3D(-0.1246, 51.5007, 0));
            Assert.Equal(-0.126206391, wgs.x, 7);
            Assert.Equal(51.501211147, wgs.y, 7);
        }

        // Mercator variant C (1044): the false origin maps to the false easting and northing, whichever order the
        // false-origin latitude (8821) and the standard parallel (8823) are listed in.
        [Fact]
        public void Mercator_variant_c_false_origin_maps_to_false_easting_and_northing()
        {
            double rad = System.Math.PI / 180;
            var parallel = new CoordinateOperationMethod.opParam(8823, 42 * rad);
            var origin = new CoordinateOperationMethod.opParam(8821, 30 * rad);
            var rest = new[] { new CoordinateOperationMethod.opParam(8802, 51 * rad), new CoordinateOperationMethod.opParam(8826, 1000), new CoordinateOperationMethod.opParam(8827, 2000) };
            foreach (var first in new[] { parallel, origin })
            {
                var pars = new System.Collections.Generic.List<CoordinateOperationMethod.opParam> { first, first == parallel ? origin : parallel };
                pars.AddRange(rest);
                var m = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.Mercator(pars, new Ellipsoid(6378245, 298.3));
                EVector3D en = m.projectForward(new EVector3D(51, 30, 0));
                Assert.Equal(1000, en.x, 6);
                Assert.Equal(2000, en.y, 6);
            }
        }

        [Fact]
        public void Unknown_epsg_code_gives_null()
        {
            Geodesy.init();
            Assert.Null(ReferenceSystem.FromEPSG(99999));
            Assert.Null(AlvetroReferenceSystem.FromEPSG(99999));
            Assert.NotNull(AlvetroReferenceSystem.FromEPSG(23032));
        }

        [Fact]
        public void Sqlite_file_without_epsg_tables_falls_back_to_embedded_data()
        {
            string db = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "geo_" + System.Guid.NewGuid().ToString("N") + ".db");
            using (var con = new System.Data.SQLite.SQLiteConnection("Data Source = " + db))
            {
                con.Open();
                var cmd = con.CreateCommand();
                cmd.CommandText = "CREATE TABLE other (id INTEGER)";
                cmd.ExecuteNonQuery();
            }
            try
            {
                Geodesy.init(db);
                Assert.Equal("(EPSG Internal)", Geodesy.GetEPSGVersionLabel());
                Assert.Equal("WGS 84", ReferenceSystem.WGS84.name);
            }
            finally
            {
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                System.IO.File.Delete(db);
            }
        }
    }
}
