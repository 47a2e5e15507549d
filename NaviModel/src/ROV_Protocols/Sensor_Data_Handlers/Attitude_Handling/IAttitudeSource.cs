/*
 * Read side of attitude: heading, pitch and roll, plus the instruments that supplied heading and
 * motion.
 */
namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling
{
    public interface IAttitudeSource
    {
        double Heading { get; }

        double Pitch { get;}

        double Roll { get;}

        HeadingInstrumentSource HeadingInstrumentSource { get; }

        MotionInstrumentSource MotionInstrumentSource { get; }
    }
}
