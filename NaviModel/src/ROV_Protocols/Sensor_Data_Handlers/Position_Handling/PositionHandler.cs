/*
 * Chooses on each cycle where the vehicle's grid position comes from and writes it into one shared
 * position source. Handle prefers a linked northing/easting pair, then INS unless
 * INSIsInitializing has flagged it as busy, then valid DVL dead reckoning, then the simulator
 * feed. When none applies, only PositionAvailable is cleared and the last position stays. Northing
 * is written through SetX and easting through SetY.
 */
using Alvetro.Utils.LiveData;
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Position_Handling
{
    internal static class PositionHandler
    {
        /// <summary>
        /// Start-up position, reported until the first reading is written.
        /// </summary>
        public static readonly double InitialNorthing = 6214014.87;
        public static readonly double InitialEasting = 561173.25;

        private static readonly IPositionSourceSetter positionSourceSetter = new GridPositionSource.GridPositionSourceSetter();
        private static readonly IPositionSource positionSource = new GridPositionSource(InitialNorthing,
                                                                                        InitialEasting, 
                                                                                        PositionInstrumentSource.Other);

        public static bool PositionAvailable = false;

        /// <summary>
        /// While this is true, Handle skips the INS branch and falls through to DVL or the later
        /// options.
        /// </summary>
        private static bool iNSIsInitializing = false;

        private static bool isStatusSet = false;
        /// <summary>
        /// Captured once on the first Handle call and not refreshed afterwards. INSIsInitializing
        /// writes into it.
        /// </summary>
        private static ROVStatus RovStatus;

        #region Methods

        public static void Handle(ROVStatus status, InstrumentState ROVinstrumentState)
        {
            if (!isStatusSet)
            {
                RovStatus = status;
                isStatusSet = true;
            }

            if (!positionSourceSetter.HasSource)
            {
                positionSourceSetter.SetSource(positionSource);
            }

            // Both coordinates must be linked. A single linked coordinate is ignored, and the
            // instrument chain is used instead.
            if (status.LinkedEasting.IsLinked && status.LinkedNorthing.IsLinked)
            {
                positionSourceSetter.SetX(status.LinkedNorthing.val);
                positionSourceSetter.SetY(status.LinkedEasting.val);
                positionSourceSetter.SetInstrumentSource(PositionInstrumentSource.Other);
                PositionAvailable = true;
            }
            else
            {
                if (ROVinstrumentState.INSOn && !iNSIsInitializing)
                {
                    positionSourceSetter.SetX(status.INSNorthing);
                    positionSourceSetter.SetY(status.INSEasting);
                    positionSourceSetter.SetInstrumentSource(PositionInstrumentSource.INS);
                    PositionAvailable = true;
                }
                else if (ROVinstrumentState.DVLOn && ROVinstrumentState.DVLDataValid)
                {
                    positionSourceSetter.SetX(status.GlobalDeadReckoningNorthing);
                    positionSourceSetter.SetY(status.GlobalDeadReckoningEasting);
                    positionSourceSetter.SetInstrumentSource(PositionInstrumentSource.DVL);
                    PositionAvailable = true;
                }
                else if (ROV.IsSimulator)
                {
                    positionSourceSetter.SetY(status.SimulatorEasting);
                    positionSourceSetter.SetX(status.SimulatorNorthing);
                    positionSourceSetter.SetInstrumentSource(PositionInstrumentSource.Other);
                    PositionAvailable = true;
                }
                else
                {
                    PositionAvailable = false;
                }
            }
        }

        public static void AddLiveData (ILiveDataProvider provider)
        {
            GlobalSingleton.LiveDataHandler.AddData(provider, positionSource.Northing, "ROV Northing", "Sensor Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, positionSource.Easting, "ROV Easting", "Sensor Data");
        }

        public static IPositionSource GetPositionSource()
        {
            return positionSource;
        }

        /// <summary>
        /// When initialization starts, it seeds the dead-reckoning northing and easting of the
        /// stored status with the given values, which are NaN if omitted. When initialization ends,
        /// it only clears the flag that makes Handle skip INS.
        /// </summary>
        public static void INSIsInitializing(bool isINSInitializing, double initNorthing = double.NaN, double initEasting = double.NaN)
        {
            if (isINSInitializing)
            {
                RovStatus.GlobalDeadReckoningNorthing = initNorthing;
                RovStatus.GlobalDeadReckoningEasting = initEasting;
            }

            iNSIsInitializing = isINSInitializing;
        }

        #endregion
    }
}
