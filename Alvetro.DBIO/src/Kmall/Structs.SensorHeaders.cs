/*
 * Holds two KMALL sensor header parts. Each is read as four consecutive unsigned 16-bit fields
 * from a BitGrabber, in declaration order.
 */
using Alvetro.Common.MGeometry;

namespace Alvetro.DBIO.Kmall
{
    public class EMdgmScommon_def
    {
        public ushort numBytesCmnPart;
        public ushort sensorSystem;
        public ushort sensorStatus;
        public ushort padding;
        /// <summary>
        /// Reading advances the BitGrabber, so it must be positioned at the start of the common
        /// part before construction.
        /// </summary>
        public EMdgmScommon_def(BitGrabber bg)
        {
            this.numBytesCmnPart = bg.getUShort();
            this.sensorSystem = bg.getUShort();
            this.sensorStatus = bg.getUShort();
            this.padding = bg.getUShort();
        }
    }
    public class EMdgmSdataInfo_def
    {
        public ushort numBytesInfoPart;
        public ushort numSamplesArray;
        public ushort numBytesPerSample;
        public ushort numBytesRawSensorData;

        /// <summary>
        /// Reads in declaration order from the current BitGrabber position, which must be the start
        /// of the data info part.
        /// </summary>
        public EMdgmSdataInfo_def(BitGrabber bg)
        {
            this.numBytesInfoPart = bg.getUShort();
            this.numSamplesArray = bg.getUShort();
            this.numBytesPerSample = bg.getUShort();
            this.numBytesRawSensorData = bg.getUShort();
        }
    }
}
