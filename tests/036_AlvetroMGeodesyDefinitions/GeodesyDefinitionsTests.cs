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
            var chains = ReferenceSystem.ED50.convertTo(ReferenceSystem.WGS84);
            Assert.Single(chains);
            Assert.Equal(1133, chains[0].TransformationId);

            GeodesyCalculator gc = GeodesyCalculator.create(chains[0]);
            EVector3D wgs = gc.Convert(new EVector3D(10, 60, 0));
            Assert.Equal(9.998541177, wgs.x, 7);
            Assert.Equal(59.999543828, wgs.y, 7);

            EVector3D back = gc.ConvertBackward(wgs);
            Assert.Equal(10, back.x, 7);
            Assert.Equal(60, back.y, 7);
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
