/*
 * Writes a typed block of values into a GDAL band and handles scaling and no-data. WriteBlock
 * first settles the band's no-data value, then WriteAndFlushRasterBlock2 picks the path by T:
 * integer types store the scale factor on the band and write values unchanged, while float and
 * double values are multiplied in place before writing. Each write ends with a cache flush.
 */
using OSGeo.GDAL;
using System;

namespace Alvetro.GDAL.Raster
{
    public class RasterWriter<T> : IRasterWriter<T>
    {
        /// <summary>
        /// Set by each WriteBlock call before the scaling step reads it: the band's existing
        /// no-data value, or the caller's if the band had none.
        /// </summary>
        private T noDataValue;

        public void WriteBlock(Band band, T[] xyz, T xyzNoDataValue, int posX, int posY, int width, int height, double scaleFactor)
        {
            double theNoDataValue = double.NaN;
            int theNoDataValueSet = -1;
            // GDAL reports in theNoDataValueSet whether the band carries a no-data value; zero
            // means none.
            band.GetNoDataValue(out theNoDataValue, out theNoDataValueSet);

            // With no band value, the caller's no-data value is adopted and also written to the
            // band as a double; otherwise the band's value is converted to T and wins.
            if (!Convert.ToBoolean(theNoDataValueSet))
            {
                noDataValue = xyzNoDataValue;
                band.SetNoDataValue(Convert.ToDouble(noDataValue));
            }
            else
            {
                noDataValue = ConvertValue<T>(theNoDataValue);
            }

            // The caller's no-data value is passed on so the float paths can find those cells and
            // swap in the band's value.
            WriteAndFlushRasterBlock2(posX, posY, width, height, band, xyz, xyzNoDataValue, scaleFactor);
        }

        /// <summary>
        /// Changes the caller's array in place: cells equal to xyzNoDataValue become the band's
        /// no-data value and all others are multiplied, e.g. with scaleFactor 0.01 a float 1234
        /// becomes 12.34 while a -9999 no-data cell is not scaled.
        /// </summary>
        private void ApplyScalingOnBlockButNotNoData(T[] xyz, T xyzNoDataValue, double scaleFactor, int xyzLength)
        {
            dynamic sc = ConvertValue<T>(scaleFactor);
            for (int i = 0; i < xyzLength; i++)
            {
                // Equals, unlike ==, treats NaN as equal to NaN, so a NaN no-data marker is still
                // found.
                if (xyz[i].Equals(xyzNoDataValue))
                {
                    xyz[i] = noDataValue;
                }
                else
                {
                    xyz[i] *= sc;
                }
            }
        }

        private void ApplyNoDataScalingOnBlock(T[] xyz, T xyzNoDataValue, double scaleFactor, int xyzLength)
        {
            double t = ConvertValue<double>(noDataValue);
            dynamic sc = ConvertValue<T>(scaleFactor*t);
            for (int i = 0; i < xyzLength; i++)
            {
                if (xyz[i].Equals(xyzNoDataValue))
                {
                    xyz[i] = sc;
                }
            }
        }

        /// <summary>
        /// Uses Convert.ChangeType, so T must be convertible from the given value or an exception
        /// is thrown.
        /// </summary>
        private static TS ConvertValue<TS>(dynamic value)
        {
            return (TS)Convert.ChangeType(value, typeof(TS));
        }

        private void WriteAndFlushRasterBlock(int posX, int posY, int width, int height, Band band, T[] buffer, T noDataValue)
        {
        }

        private void WriteAndFlushRasterBlock2(int posX, int posY, int width, int height, Band band, T[] buffer, T xyzNoDataValue, double scaleFactor)
        {
            Type bufferType = typeof(T);
            // The buffer must hold at least width*height elements, since the scaling loops index
            // that far.
            int xyzLength = Convert.ToInt32(width * height);
            if (bufferType == typeof(byte))
            {
                SetScaleFactorOnBand(band, scaleFactor);
                band.WriteRaster(posX, posY, width, height, buffer as byte[], width, height, 0, 0);
            }
            else if (bufferType == typeof(Int16))
            {
                SetScaleFactorOnBand(band, scaleFactor);
                band.WriteRaster(posX, posY, width, height, buffer as short[], width, height, 0, 0);
            }
            else if (bufferType == typeof(Int32))
            {
                SetScaleFactorOnBand(band, scaleFactor);
                band.WriteRaster(posX, posY, width, height, buffer as int[], width, height, 0, 0);
            }
            else if (bufferType == typeof(UInt16))
            {
                SetScaleFactorOnBand(band, scaleFactor);
                // Unsigned 16-bit values are copied into an int array before writing, which holds
                // every ushort value.
                band.WriteRaster(posX, posY, width, height, Array.ConvertAll(buffer as ushort[], v => (int)v), width, height, 0, 0);
            }
            else if (bufferType == typeof(UInt32))
            {
                SetScaleFactorOnBand(band, scaleFactor);
                // Unsigned 32-bit values are copied into a double array, which holds every uint
                // value exactly.
                band.WriteRaster(posX, posY, width, height, Array.ConvertAll(buffer as uint[], v => (double)v), width, height, 0, 0);
            }
            else if (bufferType == typeof(Single))
            {
                // Floating-point data is scaled in the buffer itself, and no scale is stored on
                // the band for this path.
                ApplyScalingOnBlockButNotNoData(buffer, xyzNoDataValue, scaleFactor, xyzLength);
                band.WriteRaster(posX, posY, width, height, buffer as float[], width, height, 0, 0);
            }
            else if (bufferType == typeof(Double))
            {
                ApplyScalingOnBlockButNotNoData(buffer, xyzNoDataValue, scaleFactor, xyzLength);
                band.WriteRaster(posX, posY, width, height, buffer as double[], width, height, 0, 0);
            }
            else
            {
                // Reached after the band's no-data value may already have been changed by
                // WriteBlock.
                throw new RasterFacadeException($"Unsupported data type '{typeof(T)?.ToString()}' specified for raster read/write operation");
            }

            // Flushes the band's cached data for each block written by the supported types.
            band.FlushCache();
        }

        /// <summary>
        /// Sets the band's scale to scaleFactor whether or not one was already stored.
        /// </summary>
        private static void SetScaleFactorOnBand(Band band, double scaleFactor)
        {
            double scale;
            int scaleIsSet;
            band.GetScale(out scale, out scaleIsSet);
            if (!Convert.ToBoolean(scaleIsSet))
            {
                band.SetScale(scaleFactor);
            }
            else
            {
                band.SetScale(scaleFactor);
            }
        }
    }
}
