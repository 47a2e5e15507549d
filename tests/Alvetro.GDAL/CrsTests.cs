/*
 * Checks the GDAL-backed CRS wrappers, RasterCRS and CRSReference, built from EPSG codes or WKT.
 * The tests cover EPSG lookup, WKT and PROJ export, datum comparison and axis unit scaling.
 */
using System;
using Alvetro.GDAL;
using Alvetro.GDAL.CRS;
using Alvetro.GDAL.Raster;
using Xunit;

namespace Tests.GDAL
{
    public class CrsTests
    {
        public CrsTests()
        {
            // xUnit builds a new instance for each test, so GDAL is initialised before every test.
            Initialize.All();
        }

        [Fact]
        public void RasterCrs_UnknownEpsg_ThrowsWithGdalMessage()
        {
            var e = Assert.Throws<ApplicationException>(() => new RasterCRS(999999));
            Assert.False(string.IsNullOrEmpty(e.Message));
        }

        [Fact]
        public void RasterCrs_Geographic_ReportsEpsgUnitsAndSameDatum()
        {
            // Built from 4326's WKT rather than the code, so the EPSG code is read back from WKT;
            // a geographic system reports -1 as its projected code.
            RasterCRS geo = new RasterCRS(new RasterCRS(4326).GetWKT());
            Assert.True(geo.hasCRS);
            Assert.False(geo.IsProjected());
            Assert.Equal(4326, geo.GetEPSG());
            Assert.True(geo.GetEPSG(out int projectedEpsg));
            Assert.Equal(-1, projectedEpsg);
            Assert.Equal("degree", geo.ScalingXYName);
            // UTM 32N sits on the WGS 84 datum and matches, while NAD83 (4269) does not.
            Assert.True(geo.IsSame(new RasterCRS(32632).GetWKT()));
            Assert.False(geo.IsSame(new RasterCRS(4269).GetWKT()));
        }

        [Fact]
        public void RasterCrs_ExportsWkt1AndWkt2()
        {
            RasterCRS utm = new RasterCRS(32632);
            Assert.StartsWith("PROJCS[", utm.GetWKT());
            Assert.StartsWith("PROJCRS[", utm.GetWKT2());
            Assert.Contains("+proj=utm", utm.GetProj4());
        }

        [Fact]
        public void CrsReference_WktRoundTrip_IsSame()
        {
            CRSReference utm = new CRSReference(32632);
            Assert.True(new CRSReference(utm.ToWkt()).IsSame(utm));
            Assert.False(new CRSReference(4326).IsSame(utm));
            Assert.Equal(6378137, utm.SemiMajorAxis, 3);
        }

        [Fact]
        public void CrsReference_AxisScaling_FollowsLinearUnitAndVerticalPart()
        {
            double xy = new CRSReference(2263).GetAxisXYScaling(out string unit);
            // EPSG 2263 uses the US survey foot, about 0.3048006 m, and that factor is returned
            // for X and Y.
            Assert.Equal(0.3048006, xy, 6);
            Assert.Contains("foot", unit);

            Assert.True(new CRSReference(5555).TryGetAxisZScaling(out double z, out bool up));
            Assert.Equal(1, z);
            Assert.True(up);

            // A purely horizontal projected system has no vertical part, so no Z scaling is found.
            Assert.False(new CRSReference(32632).TryGetAxisZScaling(out z, out up));
        }
    }
}
