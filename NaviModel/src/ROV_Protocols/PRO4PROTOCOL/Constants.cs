/*
 * Gathers the fixed values the PRO4 protocol code shares: serial port settings, two-byte sync
 * markers, device and register addresses, handler names, response type codes, unit conversion
 * factors, output bounds and loop sleep times.
 */
namespace NaviModel.ROV_Protocols.PRO4PROTOCOL
{
    /// <summary>
    /// Having no access modifier, the class is internal. Because each value is const, it is copied
    /// into the code that uses it at compile time.
    /// </summary>
    class Constants
    {
        public const string COMM_PORT = "COM4";
        public const int COMM_BAUD_RATE = 115200;

        public const byte COMM_SYNC_REQUEST_1 = 0xFA;
        public const byte COMM_SYNC_REQUEST_2 = 0xAF;

        /// <summary>
        /// Responses are recognised by their own sync pair, distinct from the request pair above.
        /// </summary>
        public const byte COMM_SYNC_RESPONSE_1 = 0xFD;
        public const byte COMM_SYNC_RESPONSE_2 = 0xDF;

        // Device Addresses
        public const byte DEVICE_PRO4_ROV = 0x01;
        public const byte DEVICE_THRUSTER_MODULE = 0x04;
        public const byte DEVICE_LIGHT = 0x07;
        public const byte DEVICE_MANIPULATOR_1 = 0x02;
        public const byte DEVICE_MANIPULATOR_2 = 0x42;

        public const int HEADER_SIZE = 7;
        public const int MAX_RESPONSE_PAYLOAD_SIZE = 15;
        public const int MAX_MANIPULATOR_PAYLOAD_SIZE = 8;

        // Flags
        public const byte RESPONSE_TYPE_FLAG = 0x80;
        /// <summary>
        /// Both flags are the top bit, 0x80, of their respective bytes.
        /// </summary>
        public const byte ID_MUTLICAST_FLAG = 0x80;

        // Addresses
        public const byte ADDRESS_CUSTOM_COMMAND = 0xF0;
        public const byte RESPONSE_CSR_DUMP = 0x80;
        public const byte TOP_OF_CSR = 0xF0;

        /// <summary>
        /// The response payload begins right after the header, so this index moves with
        /// HEADER_SIZE.
        /// </summary>
        public const int RESPONSE_PAYLOAD_START_INDEX = HEADER_SIZE;

        // CSR
        public const int CSR_TRIPLE_THRUSTERS = 0x00;
        /// <summary>
        /// Several CSR offsets share 0x00, so two of them used as case labels in one switch would
        /// not compile.
        /// </summary>
        public const int CSR_STERN_THRUSTERS = 0x00;
        public const int CSR_PORT_THRUSTER = 0x00;
        public const int CSR_STARBOARD_THRUSTER = 0x02;
        public const int CSR_VERTICAL_THRUSTER = 0x04;
        public const int CSR_MAIN_LIGHTS = 0x06;
        public const int CSR_AUTO_DEPTH = 0x0B;
        public const int CSR_AUTO_HEADING = 0x0D;

        // HANDLERS

        /* Command Queue Handlers */
        public const string MOVEMENT_HANDLER = "movement";
        public const string ILLUMINATION_HANDLER = "illumination";
        public const string MANIPULATOR_HANDLER = "manipulator";
        public const string LOCK_HANDLER = "lock";

        // Response Types
        public const byte NO_RESPONSE = 0;
        public const byte RESPONSE_ACKNOWLEDGED = 1;
        public const byte RESPONSE_ATTITUDE = 2;
        public const byte RESPONSE_ATTITUDE_WATER_TEMP = 3;
        public const byte RESPONSE_ATTITUDE_HEALTH = 4;
        public const byte RESPONSE_FULL_CSR = 5;

        // Response Address
        public const byte RESPONSE_STERN_THRUSTER_POWER = 0x00;
        public const byte RESPONSE_VERTICAL_THRUSTER_POWER = 0x04;
        public const byte RESPONSE_THRUSTER_DEAD_BAND = 0x14;

        // Constants
        public const double DEPTH_IN_METRES_TO_BAR = 0.098064;
        public const double DEPTH_IN_METRES_TO_PSI = 1.4223;
        /// <summary>
        /// These are reciprocal factors; for example, Math.PI / 2 radians times RAD_TO_DEG gives 90
        /// degrees.
        /// </summary>
        public const double RAD_TO_DEG = 180.0 / System.Math.PI;
        public const double DEG_TO_RAD = System.Math.PI / 180.0;

        public const string EMPTY_HANDLER = "empty";

        /// <summary>
        /// Thruster commands span -100 to 100; the light bound is a byte, so light levels have no
        /// negative side.
        /// </summary>
        public const short PRO4_THRUSTER_LOWER_BOUND = -100;
        public const short PRO4_THRUSTER_UPPER_BOUND = 100;

        public const byte PRO4_LIGHT_UPPER_BOUND = 100;

        public const byte RESPONSE_PIDK = 0x26;
        public const byte RESPONSE_PID_ERROR = 0xB4;

        public const int ROV_COMMUNICATION_SLEEP_MILLISECONDS = 50;
        public const int AUTOMATIC_LOCKING_SLEEP_MILLISECONDS = 200;
    }


}
