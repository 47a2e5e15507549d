/*
 * Write side of attitude: set heading, pitch, roll and both instrument sources one by one, or
 * attach a whole IAttitudeSource. HasSource is a flag alongside these.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling
{
    interface IAttitudeSourceSetter
    {
        bool HasSource { get; }

        void SetHeading(double heading);

        void SetPitch(double pitch);

        void SetRoll(double roll);

        void SetHeadingInstrumentSource(HeadingInstrumentSource attitudeInstrumentSource);

        void SetMotionInstrumentSource(MotionInstrumentSource motionInstrumentSource);

        void SetSource(IAttitudeSource attitudeSource);

    }
}
