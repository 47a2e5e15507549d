/*
 * Holds the latest heading, pitch and roll with the instrument that supplied each group, exposed
 * read-only as IAttitudeSource. Writes go only through the nested AttitudeSourceSetter, which can
 * reach the private setters and must first be bound with SetSource.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling
{
    internal class AttitudeSource : IAttitudeSource
    {
        /// <summary>
        /// Zero angles and Other for both instrument sources until a setter writes.
        /// </summary>
        public AttitudeSource(double initialHeading = 0.0, double initialPitch = 0.0, double initialRoll = 0.0, HeadingInstrumentSource initialHeadingInstrumentSource = HeadingInstrumentSource.Other, MotionInstrumentSource initialMotionInstrumnetSource = MotionInstrumentSource.Other)
        {
            this.Heading = initialHeading;
            this.Pitch = initialPitch;
            this.Roll = initialRoll;
            this.HeadingInstrumentSource = initialHeadingInstrumentSource;
            this.MotionInstrumentSource = initialMotionInstrumnetSource;
        }

        #region Class properties

        public double Heading { get; private set; }

        public double Pitch { get; private set; }

        public double Roll { get; private set; }

        public HeadingInstrumentSource HeadingInstrumentSource { get; private set; }

        public MotionInstrumentSource MotionInstrumentSource { get; private set; }
        #endregion

        internal class AttitudeSourceSetter : IAttitudeSourceSetter
        {
            /// <summary>
            /// Null until SetSource binds it; while null, HasSource is false and every setter
            /// returns without effect.
            /// </summary>
            private AttitudeSource attitudeSource = null;

            public bool HasSource => this.attitudeSource != null;

            public void SetHeadingInstrumentSource(HeadingInstrumentSource headingInstrumentSource)
            {
                if (!this.HasSource) return;
                this.attitudeSource.HeadingInstrumentSource = headingInstrumentSource;
            }

            public void SetMotionInstrumentSource(MotionInstrumentSource motionInstrumentSource)
            {
                if (!this.HasSource) return;
                this.attitudeSource.MotionInstrumentSource = motionInstrumentSource;
            }

            public void SetHeading(double heading)
            {
                if (!this.HasSource) return;
                this.attitudeSource.Heading = heading;
            }

            public void SetPitch(double pitch)
            {
                if (!this.HasSource) return;
                this.attitudeSource.Pitch = pitch;
            }

            public void SetRoll(double roll)
            {
                if (!this.HasSource) return;
                this.attitudeSource.Roll = roll;
            }

            /// <summary>
            /// Only a concrete AttitudeSource binds; null or any other IAttitudeSource
            /// implementation is ignored and the current binding stays.
            /// </summary>
            public void SetSource(IAttitudeSource attitudeSource)
            {
                if (!(attitudeSource is AttitudeSource source)) return;
                this.attitudeSource = source;
            }
        }
    }

    /// <summary>
    /// AttitudeHandler sets IMU, External or Simulator; Other is the AttitudeSource constructor
    /// default.
    /// </summary>
    public enum HeadingInstrumentSource
    {
        IMU,
        External,
        Simulator,
        Other
    }

    public enum MotionInstrumentSource
    {
        IMU,
        External,
        Simulator,
        Other
    }
}
