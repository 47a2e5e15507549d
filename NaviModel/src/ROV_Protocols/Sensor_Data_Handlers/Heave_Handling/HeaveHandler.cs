/*
 * Keeps one shared depth-and-altitude record for the vehicle and refreshes it from each status
 * update. HeaveHandler.Handle binds its static setter to the static HeaveSource on first use. It
 * then picks a depth instrument and an altitude instrument independently and records which one was
 * used. The water-level map offset is stored last and is only added when depth is published to
 * live data. When no instrument qualifies, only the availability flag changes, so the source keeps
 * its last values.
 */
using Alvetro.Utils.LiveData;
using NaviModel.ROV_Protocols.ROV_Information;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling
{
    public class HeaveHandler
    {
        /// <summary>
        /// Both objects are created once and never replaced, so references returned by
        /// GetHeaveSource stay current.
        /// </summary>
        private static readonly IHeaveSourceSetter heaveSourceSetter = new HeaveSource.HeaveSourceSetter();
        private static readonly IHeaveSource heaveSource = new HeaveSource(0,0, DepthInstrumentSource.Other, AltitudeInstrumentSource.Other);
        private static double waterMapViewOffset = 0;
        public static bool AltitudeAvailable = false;
        public static bool DepthAvailable = false;

        private const double InitialDepth = 0.0;
        private const double InitialAltitude = 0.0;


        #region Methods

        public static void Handle(ROVStatus status, InstrumentState instrumentState)
        {
            // Until the setter is bound, every setter call is ignored, so the binding must happen
            // before the two handlers run.
            if (!heaveSourceSetter.HasSource)
            {
                heaveSourceSetter.SetSource(heaveSource);
            }

            HandleDepth(status, instrumentState);
            HandleAltitude(status, instrumentState);

            waterMapViewOffset = status.WaterLevelMapOffset;
        }

        /// <summary>
        /// An enabled external depth wins and is taken without a NaN check. Otherwise the pressure
        /// depth is used unless it is NaN, in which case the previous depth stays in the source.
        /// </summary>
        private static void HandleDepth(ROVStatus status, InstrumentState instrumentState)
        {
            if (instrumentState.ExternalDepthOn)
            {
                // After the value is stored, the instrument kind is set through the
                // IDepthSourceSetter view of the same setter.
                heaveSourceSetter.SetDepth(status.ExternalDepth);
                ((IDepthSourceSetter)heaveSourceSetter).SetInstrumentSource(DepthInstrumentSource.External);
                DepthAvailable = true;
            }
            else
            {
                if (double.IsNaN(status.PressureDepth))
                {
                    DepthAvailable = false;
                }
                else
                {
                    heaveSourceSetter.SetDepth(status.PressureDepth);
                    ((IDepthSourceSetter)heaveSourceSetter).SetInstrumentSource(DepthInstrumentSource.PressureSensor);
                    DepthAvailable = true;
                }
            }
        }

        /// <summary>
        /// Priority is external altitude, then DVL. Neither value is checked for NaN, and with both
        /// off the last altitude is kept.
        /// </summary>
        private static void HandleAltitude(ROVStatus status, InstrumentState instrumentState)
        {
            if (instrumentState.ExternalAltitudeOn)
            {
                heaveSourceSetter.SetAltitude(status.ExternalAltitude);
                ((IAltitudeSourceSetter)heaveSourceSetter).SetInstrumentSource(AltitudeInstrumentSource.External);
                AltitudeAvailable = true;
            }
            else if (instrumentState.DVLOn)
            {
                heaveSourceSetter.SetAltitude(status.DVLAltitude);
                ((IAltitudeSourceSetter)heaveSourceSetter).SetInstrumentSource(AltitudeInstrumentSource.DVL);
                AltitudeAvailable = true;
            }
            else
            {
                AltitudeAvailable = false;
            }
        }

        public static void AddLiveData(ILiveDataProvider provider)
        {
            GlobalSingleton.LiveDataHandler.AddData(provider, heaveSource.Depth, "ROV Depth", "Sensor Data");
            // The MapView depth is the stored depth plus the offset from the latest status, so
            // depth 120 with offset -5 gives 115.
            GlobalSingleton.LiveDataHandler.AddData(provider, heaveSource.Depth + waterMapViewOffset, "ROV MapView Depth", "MapView Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, heaveSource.Altitude, "ROV Altitude", "Sensor Data");
        }

        public static IHeaveSource GetHeaveSource()
        {
            return heaveSource;
        }
        #endregion
    }

    /// <summary>
    /// Depth, altitude and their instrument kinds can be written only through the nested
    /// HeaveSourceSetter.
    /// </summary>
    internal class HeaveSource : IHeaveSource, IDepthSource, IAltitudeSource
    {
        #region Constructor
        public HeaveSource(double initialDepth = 0.0, double initialAltitude = 0.0, DepthInstrumentSource depthInstrumentSource = DepthInstrumentSource.Other, AltitudeInstrumentSource altitudeInstrumentSource = AltitudeInstrumentSource.Other)
        {
            Depth = initialDepth;
            Altitude = initialAltitude;
            DepthInstrumentSource = depthInstrumentSource;
            AltitudeInstrumentSource = altitudeInstrumentSource;
        }

        #endregion

        #region Properties
        public double Altitude { get; private set; }
        public double Depth { get; private set; }
        public AltitudeInstrumentSource AltitudeInstrumentSource { get; private set; }
        public DepthInstrumentSource DepthInstrumentSource { get; private set; }

        #endregion
        public override string ToString()
        {
            return $"Depth:{this.Depth}   Altitude:{this.Altitude}";
            
        }

        #region Setter
        internal class HeaveSourceSetter : IHeaveSourceSetter, IDepthSourceSetter, IAltitudeSourceSetter
        {
            private HeaveSource heaveSource;
            public bool HasSource => heaveSource != null;

            #region Methods

            public void SetAltitude(double altitude)
            {
                if (!HasSource)
                    return;
                heaveSource.Altitude = altitude;
            }

            public void SetDepth(double depth)
            {
                if (!HasSource)
                    return;
                heaveSource.Depth = depth;
            }

            public void SetInstrumentSource(DepthInstrumentSource instrumentSource)
            {
                if (!HasSource)
                    return;
                heaveSource.DepthInstrumentSource = instrumentSource;
            }

            public void SetInstrumentSource(AltitudeInstrumentSource instrumentSource)
            {
                if (!HasSource)
                    return;
                heaveSource.AltitudeInstrumentSource = instrumentSource;
            }

            /// <summary>
            /// Accepts only a HeaveSource. Anything else, null included, leaves the binding as it
            /// was.
            /// </summary>
            public void SetSource(IHeaveSource heaveSource)
            {
                if (!(heaveSource is HeaveSource))
                    return;

                this.heaveSource = (HeaveSource)heaveSource;
            }
            #endregion
        }
        #endregion
    }
}
