/*
 * An immutable reading: a matrix value, a source timestamp, a second timestamp and the Guid of the
 * sensor that produced it. The fields are assigned only in the constructor and exposed through
 * getters.
 */
using Alvetro.Common.MGeometry;
using System;

namespace NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information
{
    class SensorData
    {
        private EMatrix value;
        private int srcTimeStamp;
        private int mobulaTimeStamp;
        private Guid guid;

        public EMatrix Value
        {
            get { return value; }
        }

        public int SrcTimeStamp
        {
            get { return srcTimeStamp; }
        }

        public int MobulaTimeStamp
        {
            get { return mobulaTimeStamp; }
        }

        public Guid Guid
        {
            get { return guid; }
        }

        public SensorData(EMatrix value, int srcTimeStamp, int mobulaTimeStamp, Guid guid)
        {
            this.value = value;
            this.srcTimeStamp = srcTimeStamp;
            this.mobulaTimeStamp = mobulaTimeStamp;
            this.guid = guid;
        }
        /// <summary>
        /// Uses one timestamp for both; for example (v, 500, g) gives SrcTimeStamp 500 and
        /// MobulaTimeStamp 500.
        /// </summary>
        public SensorData(EMatrix value, int mobulaTimeStamp, Guid guid)
            : this(value, mobulaTimeStamp, mobulaTimeStamp, guid)
        {
        }
    }
}
