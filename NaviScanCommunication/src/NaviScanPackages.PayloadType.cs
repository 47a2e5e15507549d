namespace NaviScanCommunication
{
    public static partial class NaviScanPackages
    {
        /// <summary>
        /// The message type of the NaviScan TCP link: the first int32 of each message header (type, length,
        /// payload). Instrument data packages (NAVISCAN_*, TYPE_INSTRUMENT_*) come from NaviScan; the
        /// commands and requests go to it; the rest are project/vehicle messages both ways.
        /// The numbers (1..., 100...) are this program's own: the first commit gives none.
        /// </summary>
        public enum PayloadType
        {
            PT_CONTROLCOMMAND = 1,
            InstrumentControlSetup,
            InstrumentControlChangeValue,
            RequestProjectInfo,
            PROJECT_INFO_REPLY,
            PROJECT_GEODESY,
            VEHICLEMANAGER,
            NMOnline_NaviSuite,
            NaviScanBroadCast,
            NAVISCAN_BROADCAST_2,
            PropertyCollectionStartTisu,
            PropertyCollectionDoneTisu,
            INSTRUMENT_DATA_MONITOR,
            INSTRUMENT_STATISTICS,
            ONLINE_BACKEND_EXTERNAL_CONNECTIONS_CHANGED,
            NAVISCAN_REMOTE_INSTRUMENT_CONTROL_SETUP,
            NAVISCAN_REMOTE_INSTRUMENT_CONTROL_STATE,

            // The vessel simulator's position and scan: the simulated payloads that the receiver reads.
            TYPE_INSTRUMENT_POSITION = 103,
            TYPE_INSTRUMENT_SCAN = 109,
            NAVISCAN_POSPAC_REAL_TIME = 102,
            NAVISCAN_SIMULATED_REAL_TIME,
            NAVISCAN_BATHYMETRY,
            NAVISCAN_MOTION,
            NAVISCAN_GYRO,
            NAVISCAN_PIPETRACKER,
            NAVISCAN_MAGNETOMETER,
            NAVISCAN_ECHO_FAKE,
            NAVISCAN_ECHO_SOUNDER_3_STBD_AND_PORT,
            NAVISCAN_ECHO_SOUNDER_4_PORT,
            NAVISCAN_PROFILE_EXCAVAT_ECHO_SOUNDER_4_PORT,
            NAVISCAN_LAS_POLAR,
            NAVISCAN_WEDGE,
            NAVISCAN_WEDGE_V2,
            NAVISCAN_SIDE_SCAN_WATERFALL,
            NAVISCAN_SIDE_SCAN_COMBINED_PLAN,
            NAVISCAN_SIDE_SCAN_120_TOWFISH
        }
    }
}
