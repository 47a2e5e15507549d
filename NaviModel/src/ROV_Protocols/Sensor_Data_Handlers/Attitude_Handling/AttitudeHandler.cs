/*
 * Chooses on each Handle call where the ROV's heading, pitch and roll come from and writes them
 * into one shared AttitudeSource that other code reads through GetAttitudeSource. In the simulator
 * all three come from ROVStatus; otherwise heading and motion are chosen separately, preferring an
 * external instrument and falling back to the first IMU in the payload, whose GUID is cached until
 * Dispose. HeadingAvailable and MotionAvailable report whether the latest call found a source.
 */
using System;
using Alvetro.Utils.LiveData;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.Sensors;
using NaviModel.ROV_Protocols.ROV_Information;
using Console = System.Console;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Attitude_Handling
{
    static internal class AttitudeHandler
    {
        /// <summary>
        /// Overwritten on every Handle call, so they describe the most recent call only.
        /// </summary>
        public static bool HeadingAvailable = false, MotionAvailable = false;

        /// <summary>
        /// Writes nothing until bound to attitudeSource; the source's own setters are private, so
        /// this nested setter is its only writer.
        /// </summary>
        private static readonly IAttitudeSourceSetter attitudeSourceSetter = new AttitudeSource.AttitudeSourceSetter();
        private static readonly IAttitudeSource attitudeSource = new AttitudeSource();

        /// <summary>
        /// Default until the first non-simulator call looks up the first IMU; Dispose clears it so
        /// the next call searches again.
        /// </summary>
        private static Guid IMUGUID;

        public static void Handle(ROVStatus status, InstrumentState instrumentState, SensorPayload payload)
        {
            if (!attitudeSourceSetter.HasSource)
            {
                // Must precede any Set call, since every setter silently does nothing while
                // unbound.
                attitudeSourceSetter.SetSource(attitudeSource);
            }
            if (ROV.IsSimulator)
            {
                // Skips the payload and instrument state and always marks both flags available.
                HandleSimulator(status);
                return;
            }
            HandleAttitude(status, instrumentState, payload);
        }

        private static void HandleSimulator(ROVStatus status)
        {
            attitudeSourceSetter.SetHeading(status.ROVHeading);
            attitudeSourceSetter.SetPitch(status.ROVPitch);
            attitudeSourceSetter.SetRoll(status.ROVRoll);
            attitudeSourceSetter.SetHeadingInstrumentSource(HeadingInstrumentSource.Simulator);
            attitudeSourceSetter.SetMotionInstrumentSource(MotionInstrumentSource.Simulator);

            HeadingAvailable = true;
            MotionAvailable = true;
        }

        private static void HandleAttitude(ROVStatus status, InstrumentState instrumentState, SensorPayload payload)
        {
            /* At this stage, decided that the included IMU would not be solely used for heading, instrument would have
             * to provide something. And then it could optionally provide pitch and roll if needed. I can not really say
             * it sounds way easier but the purpose now is to reflect operator's needs, so this should be enough.
             * [OBS] Please keep in mind: "attitude.Value[i, 0]" acts as a function "i", being:
             * -(0, 0) = Heading.
             * -(1, 0) = Pitch.
             * -(2, 0) = Roll.*/

            if (IMUGUID == default) IMUGUID = payload.GetNthSensorGUIDOfType<IMU>(0);
            // The handlers below treat a null result as no IMU data.
            var internalIMUSensorData = payload.GetAttitudeOnGUID(IMUGUID);

            // Heading and motion are chosen independently, so heading can come from an external
            // gyro while pitch and roll come from the IMU, as the two instrument-source fields
            // record.
            HandleHeading(status, instrumentState, internalIMUSensorData);
            HandleMotion(status, instrumentState, internalIMUSensorData);
        }

        private static void HandleHeading(ROVStatus status, InstrumentState instrumentState, ROV_Frame_Information.Sensor_Information.SensorData internalIMUSensorData)
        {
            if (instrumentState.ExternalGyroAvailable)
            {
                attitudeSourceSetter.SetHeading(status.ExternalHeading);
                attitudeSourceSetter.SetHeadingInstrumentSource(HeadingInstrumentSource.External);

                HeadingAvailable = true;
                return;
            }

            if (internalIMUSensorData != null)
            {
                attitudeSourceSetter.SetHeading(internalIMUSensorData.Value[0, 0]);
                attitudeSourceSetter.SetHeadingInstrumentSource(HeadingInstrumentSource.IMU);

                HeadingAvailable = true;
                return;
            }

            // With no source only the flag drops; the shared source keeps its last heading and
            // heading instrument source.
            HeadingAvailable = false;
        }

        private static void HandleMotion(ROVStatus status, InstrumentState instrumentState, ROV_Frame_Information.Sensor_Information.SensorData internalIMUSensorData)
        {
            if (instrumentState.ExternalMotionAvailable)
            {
                attitudeSourceSetter.SetPitch(status.ExternalPitch);
                attitudeSourceSetter.SetRoll(status.ExternalRoll);
                attitudeSourceSetter.SetMotionInstrumentSource(MotionInstrumentSource.External);

                MotionAvailable = true;
                return;
            }

            if(internalIMUSensorData != null)
            {
                attitudeSourceSetter.SetPitch(internalIMUSensorData.Value[1, 0]);
                attitudeSourceSetter.SetRoll(internalIMUSensorData.Value[2, 0]);
                attitudeSourceSetter.SetMotionInstrumentSource(MotionInstrumentSource.IMU);

                MotionAvailable = true;
                return;
            }

            // Same rule as heading: the last pitch, roll and motion source stay in place.
            MotionAvailable = false;
        }

        /// <summary>
        /// Registers the three values under the "Sensor Data" group with the global live-data
        /// handler for the given provider.
        /// </summary>
        public static void AddLiveData(ILiveDataProvider provider)
        {
            GlobalSingleton.LiveDataHandler.AddData(provider, attitudeSource.Heading, "ROV Heading", "Sensor Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, attitudeSource.Pitch, "ROV Pitch", "Sensor Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, attitudeSource.Roll, "ROV Roll", "Sensor Data");
        }

        public static IAttitudeSource GetAttitudeSource()
        {
            return attitudeSource;
        }

        /// <summary>
        /// Only the cached IMU GUID is reset; the binding, stored values and flags persist.
        /// </summary>
        public static void Dispose()
        {
            IMUGUID = default;
        }
    }
}
