/*
 * Keeps one shared RateSource for the ROV's rotation rates and fills it from each status update.
 * Handle binds the static setter to that source on first use, then writes roll, pitch and yaw
 * speed into X, Y and Z and raises RatesAvailable. GetRateSource hands the same instance to
 * readers, and AddLiveData registers its three values with the live data handler.
 */
using NaviModel.ROV_Protocols.ROV_Information;
using Alvetro.Utils.LiveData;

namespace NaviModel.ROV_Protocols.Sensor_Data_Handlers.Rate_Handling
{
    internal static class RateHandler
    {
        /// <summary>
        /// Starts false and is only ever set to true, by the first Handle call.
        /// </summary>
        public static bool RatesAvailable = false;

        private static readonly IRateSourceSetter rateSourceSetter = new RateSource.RateSourceSetter();
        private static readonly IRateSource rateSource = new RateSource();

        public static void Handle(ROVStatus status, InstrumentState instrumentState)
        {
            if (!rateSourceSetter.HasSource)
                rateSourceSetter.SetSource(rateSource);

            rateSourceSetter.SetX(status.RollSpeed);
            rateSourceSetter.SetY(status.PitchSpeed);
            rateSourceSetter.SetZ(status.YawSpeed);
            
            RatesAvailable = true;
        }

        public static void AddLiveData(ILiveDataProvider provider)
        {
            // The doubles are passed by value, so each registration receives the number current at
            // the moment of this call.
            GlobalSingleton.LiveDataHandler.AddData(provider, rateSource.X, "ROV Rate Of Turn X", "Sensor Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, rateSource.Y, "ROV Rate Of Turn Y", "Sensor Data");
            GlobalSingleton.LiveDataHandler.AddData(provider, rateSource.Z, "ROV Rate Of Turn Z", "Sensor Data");
        }

        //Return interface instead of the concrete type, good principle even in internal classes
        public static IRateSource GetRateSource()
        {
            return rateSource;
        }
    }
}
