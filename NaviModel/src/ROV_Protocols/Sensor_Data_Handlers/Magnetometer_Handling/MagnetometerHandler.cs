/*
 * Reads the vehicle's magnetometer vector from the sensor payload on each cycle into one shared
 * MagnetometerSource. The sensor is located by GUID as the first NavigatorMagnetometer in the
 * payload, and that GUID is cached in a static field until Dispose clears it. Each Handle call
 * then fetches the sensor's field data by that GUID and copies its three components into X, Y and
 * Z through the bound setter. MagnetometerAvailable is set to match the outcome.
 */
using Alvetro.Utils.LiveData;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Payload_information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using System;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Magnetometer_Handling
{
    internal class MagnetometerHandler
    {
        /// <summary>
        /// Created once and never replaced. The setter is bound to this source on the first Handle
        /// call.
        /// </summary>
        private static readonly IMagnetometerSourceSetter magnetometerSourceSetter = new MagnetometerSource.MagnetometerSourceSetter();
        private static readonly IMagnetometerSource magnetometerSource = new MagnetometerSource(0.0, 0.0, 0.0, MagnetometerInstrumentSource.Other);
        public static bool MagnetometerAvailable = false;
        private static Guid MagnetometerGuid;


        #region Methods

        public static void Handle(ROVStatus status, InstrumentState instrumentState, SensorPayload payload)
        {
            if (!magnetometerSourceSetter.HasSource)
            {
                magnetometerSourceSetter.SetSource(magnetometerSource);
            }

            // default(Guid) means "not yet found". A failed lookup leaves it at default, so the
            // next call searches again.
            if (MagnetometerGuid==default)
            {
                MagnetometerGuid = payload.GetNthSensorGUIDOfType<NavigatorMagnetometer>(0);
                if (MagnetometerGuid == default)
                {
                    MagnetometerAvailable = false;
                    return;
                }
            }

            // A null result means there is no data for this sensor on this cycle, and the previous
            // X, Y and Z stay in the source.
            SensorData data = payload.GetMagneticFieldOnGUID(MagnetometerGuid);
            if (data == null)
            {
                MagnetometerAvailable = false;
                return;
            }
            // Rows 0, 1 and 2 of the first column map to X, Y and Z. Handle leaves
            // MagnetometerInstrumentSource at its constructed value.
            magnetometerSourceSetter.SetX(data.Value[0, 0]);
            magnetometerSourceSetter.SetY(data.Value[1, 0]);
            magnetometerSourceSetter.SetZ(data.Value[2, 0]);
            MagnetometerAvailable = true;
        }

        public static void AddLiveData(ILiveDataProvider provider)
        {
            GlobalSingleton.LiveDataHandler.AddData(provider, magnetometerSource.X, "ROV Magnetometer X", "Sensor Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, magnetometerSource.Y, "ROV Magnetometer Y", "Sensor Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, magnetometerSource.Z, "ROV Magnetometer Z", "Sensor Data");
        }

        public static IMagnetometerSource GetMagnetometerSource()
        {
            return magnetometerSource;
        }

        /// <summary>
        /// Only forgets the cached GUID, so the next Handle looks the sensor up again. The source
        /// keeps its values and its binding.
        /// </summary>
        public static void Dispose()
        {
            MagnetometerGuid = default;
        }
        #endregion
    }


    internal class MagnetometerSource : IMagnetometerSource
    {
        #region Properties

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public MagnetometerInstrumentSource MagnetometerInstrumentSource { get; private set; }

        #endregion

        #region Constructor

        public MagnetometerSource(double initialX = 0, double initialY = 0, double initialZ = 0, MagnetometerInstrumentSource initialMagnetometerInstrumentSource = MagnetometerInstrumentSource.Other)
        {
            X = initialX;
            Y = initialY;
            Z = initialZ;
            MagnetometerInstrumentSource = initialMagnetometerInstrumentSource;
        }
        #endregion
        #region Setter

        /// <summary>
        /// Writes into one bound MagnetometerSource. Calls made before SetSource are ignored, and
        /// SetSource ignores anything that is not a MagnetometerSource.
        /// </summary>
        internal class MagnetometerSourceSetter : IMagnetometerSourceSetter
        {
            private MagnetometerSource magnetometerSource;
            public bool HasSource => magnetometerSource != null;

            #region Methods

            public void SetMagnetometerInstrumentSource(MagnetometerInstrumentSource magnetometerInstrumentSource)
            {
                if (!HasSource)
                    return;
                magnetometerSource.MagnetometerInstrumentSource = magnetometerInstrumentSource;
            }

            public void SetSource(IMagnetometerSource magnetometerSource)
            {
                if (!(magnetometerSource is MagnetometerSource))
                    return;

                this.magnetometerSource = (MagnetometerSource)magnetometerSource;
            }

            public void SetX(double x)
            {
                if (!HasSource)
                    return;
                magnetometerSource.X = x;
            }

            public void SetY(double y)
            {
                if (!HasSource)
                    return;
                magnetometerSource.Y = y;
            }

            public void SetZ(double z)
            {
                if (!HasSource)
                    return;
                magnetometerSource.Z = z;
            }
            #endregion
        }
        #endregion
    }


}
