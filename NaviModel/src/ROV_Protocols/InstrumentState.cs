/*
 * Tracks on/valid flags for the ROV's instruments and defines a JSON-serialized mounting record of
 * offsets and angles. AddLiveData is meant to be called again and again: it refreshes the DVL, INS
 * and FLS flags from the last-receive timestamps kept by the transport data handler and the wedge
 * handler. It then publishes a status string for each one under "ROV State". A stale timestamp
 * turns an instrument off.
 */
using System;
using Alvetro.Utils.LiveData;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NaviModel.ROV_Protocols
{
    /// <summary>
    /// Linear offsets and rotation angles for an instrument; each field is written to JSON under
    /// its own name.
    /// </summary>
    public class InstrumentMounting
    {
        [JsonProperty]
        public double OffsetX;
        [JsonProperty]
        public double OffsetY;
        [JsonProperty]
        public double OffsetZ;
        [JsonProperty]
        public double AngleX;
        [JsonProperty]
        public double AngleY;
        [JsonProperty]
        public double AngleZ;

    }
    public class InstrumentState
    {
        public bool FLSOn;
        public bool INSOn;
        public bool DVLOn;
        public bool DistanceAltimeterOn;
        public bool ExternalGyroAvailable;
        public bool ExternalMotionAvailable;
        public bool ExternalAltitudeOn;
        public bool ExternalDepthOn;

        public bool INSDataValid;
        public bool DVLDataValid;
        public bool DVLFaultyData;


        public bool MountingInformationAvailable;


        /// <summary>
        /// DistanceAltimeterOn is not assigned here and keeps its default of false.
        /// </summary>
        public InstrumentState()
        {
            FLSOn = false;
            DVLOn = false;
            DVLDataValid = false;
            DVLFaultyData = false;
            INSOn = false;
            INSDataValid = false;
            ExternalGyroAvailable = false;
            ExternalMotionAvailable = false;
            ExternalAltitudeOn = false;
            ExternalDepthOn = false;
            MountingInformationAvailable = false;
        }

        /// <summary>
        /// Each step returns early on its own null source, so with no wedge handler the DVL and INS
        /// states are still published.
        /// </summary>
        public void AddLiveData(ILiveDataProvider provider, NSTransportDataHandler naviScanTransport, FLSWedgeHandler wedgeHandler)
        {
            AddDVLLiveData(provider, naviScanTransport);
            AddINSLiveData(provider, naviScanTransport);
            AddFLSLiveData(provider, wedgeHandler);
        }

        private void AddDVLLiveData(ILiveDataProvider provider, NSTransportDataHandler naviscanTransport)
        {
            if (naviscanTransport == null)
                return;

            // If DVL has not received any message in 3 s, DVL information is no longer valid
            if (DVLOn && (DateTime.Now - naviscanTransport.LatestDVLUpdateReceived).TotalSeconds > 3)
                DVLOn = false;

            // On and valid gives good, on but invalid gives warning, and off gives bad. The braced
            // suffix carries the display state.
            var statusName = DVLOn ? DVLDataValid ? "ON{state=good}" : "BAD{state=warning}" : "OFF{state=bad}";
            GlobalSingleton.LiveDataHandler.AddData(provider, statusName, "DVL", "ROV State");
        }

        /// <summary>
        /// Unlike DVL, INSOn is recomputed from the timestamp on every call. For example, an update
        /// 2.5 s ago gives on, and one 3.2 s ago gives off.
        /// </summary>
        private void AddINSLiveData(ILiveDataProvider provider, NSTransportDataHandler naviscanTransport)
        {
            if (naviscanTransport == null)
                return;

            // If INS has not received any message in 3 s, INS information is no longer valid
            INSOn = (DateTime.Now - naviscanTransport.LatestINSUpdateReceived).TotalSeconds <= 3;

            var statusName = INSOn ? INSDataValid ? "ON{state=good}" : "BAD{state=warning}" : "OFF{state=bad}";
            GlobalSingleton.LiveDataHandler.AddData(provider, statusName, "INS", "ROV State");
        }

        private void AddFLSLiveData(ILiveDataProvider provider, FLSWedgeHandler wedgeHandler)
        {
            if (wedgeHandler == null)
                return;

            // Uses the same three-second rule as INS. There is no warning state because FLS has no
            // validity flag.
            FLSOn = (DateTime.Now - wedgeHandler.LatestFLSUpdateReceived).TotalSeconds <= 3;

            GlobalSingleton.LiveDataHandler.AddData(provider, FLSOn ? "ON{state=good}" : "OFF{state=bad}", "FLS", "ROV State");
        }
    }
}
