/*
 * Exercises the writers from RasterWriterFactory on GDAL bands through a GeoTIFF round trip,
 * in-memory bands of several element types, no-data handling and the data type mapping. WriteBlock
 * takes the band, the block, the caller's no-data value, the x and y offset, the width, the height
 * and a scale. The asserts show that floating blocks are multiplied by the scale, while integral
 * blocks are stored as they are and the scale is set on the band. No-data cells come out as the
 * band's own no-data value when the band already has one.
 */
using System;
using System.IO;
using Alvetro.GDAL;
using Alvetro.GDAL.Raster;
using OSGeo.GDAL;
using Xunit;

namespace Tests.GDAL
{
    public class RasterWriterTests
    {
        public RasterWriterTests()
        {
            Initialize.All();
        }

        static Dataset Mem(DataType type, int w, int h)
        {
            // Creates an unnamed in-memory dataset with one band, so no file is touched; each
            // test's using block disposes it.
            return Gdal.GetDriverByName("MEM").Create("", w, h, 1, type, null);
        }

        [Fact]
        public void InitializeAll_RegistersRasterDrivers()
        {
            // This is a second call after the constructor's, and the GeoTIFF driver must then be
            // registered.
            Initialize.All();
            Assert.NotNull(Gdal.GetDriverByName("GTiff"));
        }

        [Fact]
        public void GeoTiff_WrittenAndReadBack_KeepsSizeValuesAndCrs()
        {
            // A unique temp name keeps runs apart, and the finally block deletes the file even
            // when an assert fails.
            string path = Path.Combine(Path.GetTempPath(), "alv013_" + Guid.NewGuid().ToString("N") + ".tif");
            try
            {
                // The dataset is disposed before reopening, so GDAL closes and flushes the file
                // first.
                using (Dataset ds = Gdal.GetDriverByName("GTiff").Create(path, 3, 2, 1, DataType.GDT_Float32, null))
                {
                    ds.SetProjection(new RasterCRS(32632).GetWKT());
                    float[] block = { 1, 2, -9999, 4, 5, 6 };
                    // Writes the whole 3 x 2 block at (0, 0) with scale 0.5, so 4 becomes 2 and 5
                    // becomes 2.5. The -9999 cell equals the caller's no-data value and stays
                    // -9999.
                    RasterWriterFactory.CreateWriter<float>().WriteBlock(ds.GetRasterBand(1), block, -9999f, 0, 0, 3, 2, 0.5);
                }

                using (Dataset ds = Gdal.Open(path, Access.GA_ReadOnly))
                {
                    Assert.Equal(3, ds.RasterXSize);
                    Assert.Equal(2, ds.RasterYSize);
                    float[] back = new float[6];
                    Band band = ds.GetRasterBand(1);
                    band.ReadRaster(0, 0, 3, 2, back, 3, 2, 0, 0);
                    Assert.Equal(new float[] { 0.5f, 1, -9999, 2, 2.5f, 3 }, back);
                    // The band had no no-data value before writing, and it now reports the
                    // caller's -9999.
                    band.GetNoDataValue(out double noData, out int hasNoData);
                    Assert.Equal(1, hasNoData);
                    Assert.Equal(-9999, noData);

                    RasterCRS crs = new RasterCRS(ds.GetProjectionRef());
                    Assert.True(crs.IsProjected());
                    // The projection set before writing survives the file round trip as
                    // EPSG:32632.
                    Assert.Equal("EPSG:32632", crs.GetEPSGString());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void NoDataAlreadyOnBand_ReplacesCallersNoData()
        {
            using (Dataset ds = Mem(DataType.GDT_Float64, 3, 1))
            {
                Band band = ds.GetRasterBand(1);
                band.SetNoDataValue(-1);
                // The band already uses -1 as no-data, so the -9999 cell is written as -1. The
                // other cells are scaled by 2, giving { 4, -1, 8 }.
                RasterWriterFactory.CreateWriter<double>().WriteBlock(band, new double[] { 2, -9999, 4 }, -9999, 0, 0, 3, 1, 2.0);

                float[] back = new float[3];
                band.ReadRaster(0, 0, 3, 1, back, 3, 1, 0, 0);
                Assert.Equal(new float[] { 4, -1, 8 }, back);
            }
        }

        [Fact]
        public void IntegralBlock_WrittenUnscaled_ScaleStoredOnBand()
        {
            using (Dataset ds = Mem(DataType.GDT_Int16, 3, 1))
            {
                Band band = ds.GetRasterBand(1);
                // With Int16 and scale 0.01 the raw values stay unchanged (10 * 0.01 = 0.1 would
                // not fit a short), and 0.01 is stored as the band's scale instead.
                RasterWriterFactory.CreateWriter<short>().WriteBlock(band, new short[] { 10, -9999, 30 }, (short)-9999, 0, 0, 3, 1, 0.01);

                short[] back = new short[3];
                band.ReadRaster(0, 0, 3, 1, back, 3, 1, 0, 0);
                Assert.Equal(new short[] { 10, -9999, 30 }, back);
                band.GetScale(out double scale, out int hasScale);
                Assert.Equal(0.01, scale);
            }
        }

        [Fact]
        public void UnsignedBlocks_KeepValuesAboveTheSignedRange()
        {
            using (Dataset ds = Mem(DataType.GDT_UInt16, 2, 1))
            {
                Band band = ds.GetRasterBand(1);
                // 40000 is above short.MaxValue and 3000000000 is above int.MaxValue. Reading them
                // back as double shows that neither wrapped to a negative value.
                RasterWriterFactory.CreateWriter<ushort>().WriteBlock(band, new ushort[] { 40000, 7 }, (ushort)0, 0, 0, 2, 1, 1);
                double[] back = new double[2];
                band.ReadRaster(0, 0, 2, 1, back, 2, 1, 0, 0);
                Assert.Equal(new double[] { 40000, 7 }, back);
            }
            using (Dataset ds = Mem(DataType.GDT_UInt32, 2, 1))
            {
                Band band = ds.GetRasterBand(1);
                RasterWriterFactory.CreateWriter<uint>().WriteBlock(band, new uint[] { 3000000000, 7 }, 0u, 0, 0, 2, 1, 1);
                double[] back = new double[2];
                band.ReadRaster(0, 0, 2, 1, back, 2, 1, 0, 0);
                Assert.Equal(new double[] { 3000000000, 7 }, back);
            }
        }

        [Fact]
        public void UnsupportedElementType_Throws()
        {
            using (Dataset ds = Mem(DataType.GDT_Int32, 2, 1))
            {
                // The factory does return a writer for long, but WriteBlock rejects that element
                // type with RasterFacadeException.
                var writer = RasterWriterFactory.CreateWriter<long>();
                Assert.Throws<RasterFacadeException>(() => writer.WriteBlock(ds.GetRasterBand(1), new long[] { 1, 2 }, -1L, 0, 0, 2, 1, 1));
            }
        }

        [Fact]
        public void DataTypes_MapBothWays()
        {
            // Every enum value must survive the round trip to GDAL's DataType and back.
            foreach (RasterDataTypes.RasterDataType t in Enum.GetValues(typeof(RasterDataTypes.RasterDataType)))
            {
                Assert.Equal(t, RasterDataTypes.GDTRasterDataTypeToDataType(RasterDataTypes.RasterDataTypeToGDTDataType(t)));
            }
            Assert.Equal("Float32", RasterDataTypes.RasterDataTypeToString(DataType.GDT_Float32));
            // A value outside the defined enum members throws instead of being mapped.
            Assert.Throws<ArgumentOutOfRangeException>(() => RasterDataTypes.RasterDataTypeToGDTDataType((RasterDataTypes.RasterDataType)99));
        }
    }
}
