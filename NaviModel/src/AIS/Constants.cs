/*
 * Holds the fixed strings shared by the AIS code: the names of the add and remove commands sent to
 * the transmitter, the headers that mark sentences coming back, the text for each numbered command
 * result, and the option lists shown when a buoy is set up. The lists are public, non-readonly
 * static fields, so a change made by any caller is seen by every other user. TypeChoices holds 32
 * type names at indexes 0 to 31. GenericBuoyManager names its symbol files after the entries at
 * indexes 9 to 14, 17, 20 to 23 and 28.
 */
using System.Collections.Generic;

namespace NaviModel.AIS
{
    static class Constants
    {
        // Commands
        public const string COMMAND_NAME_ADD = "$VATONADD";
        public const string COMMAND_NAME_REMOVE = "$VATONREM";

        // Returns and Responses
        public const string SELFDIAG_HEADER = "$VATONSELFDIAG";
        public const string RETVAL_HAEDER = "$VATONRETVAL";

        /// <summary>
        /// !AIVDM and !AIVDO are the NMEA 0183 headers of AIS messages. VDM is used for messages
        /// received over the air and VDO for the station's own. The checksum helpers also remove
        /// the leading '!'.
        /// </summary>
        public const string AIVDM_HEADER = "!AIVDM";
        public const string ANVDM_HEADER = "!ANVDM";
        public const string AIVDO_HEADER = "!AIVDO";

        // Responses
        public const string COMMAND_0_ACKNOWLEDGED_AND_EXECUTED = "Success[0]: Command acknowledged and executed without any errors.";
        public const string COMMAND_1_ERROR_INCORRECT_PARAMETERS = "Error[1]: Incorrect number of parameters. Too few or too many parameters were sent. Command rejected.";
        public const string COMMAND_2_ERROR_INCORRECT_MMSI = "Error[2]: Incorrect MMSI value. Command rejected.";
        public const string COMMAND_3_ERROR_INCORRECT_TYPE = "Error[3]: Incorrect type. Command rejected.";
        public const string COMMAND_4_ERROR_INCORRECT_DIMENSION = "Error[4]: Incorrect dimension values. Command rejected.";
        public const string COMMAND_5_ERROR_INCORRECT_POWER = "Error[5]: Incorrect value of the power parameters. Command rejected.";
        public const string COMMAND_6_ERROR_INCORRECT_POSITION_ACCURACY = "Error[6]: Incorrect value of the position accuracy parameter. Command rejected.";
        public const string COMMAND_7_ERROR_INCORRECT_START_HOUR_CHANNEL_A = "Error[7]: Incorrect value of the start hour for A channel. Command rejected.";
        public const string COMMAND_8_ERROR_INCORRECT_START_MINUTE_CHANNEL_A = "Error[8]: Incorrect value of the start minute for A channel. Command rejected.";
        public const string COMMAND_9_ERROR_INCORRECT_START_SLOT_CHANNEL_A = "Error[9]: Incorrect value of the start slot for A channel. Command rejected.";
        public const string COMMAND_10_ERROR_INCORRECT_SLOT_INTERVAL_CHANNEL_A = "Error[10]: Incorrect value of the slot interval for A channel. Lower than the minimum value or larger than the number of available slots in a day. Command rejected.";
        public const string COMMAND_11_ERROR_INCORRECT_START_HOUR_CHANNEL_B = "Error[11]: Incorrect value of the start hour for B channel. Command rejected.";
        public const string COMMAND_12_ERROR_INCORRECT_START_MINUTE_CHANNEL_B = "Error[12]: Incorrect value of the start minute for B channel. Command rejected.";
        public const string COMMAND_13_ERROR_INCORRECT_START_SLOT_CHANNEL_B = "Error[13]: Incorrect value of the start slot for B channel. Command rejected.";
        public const string COMMAND_14_ERROR_INCORRECT_SLOT_INTERVAL_CHANNEL_B = "Error[14]: Incorrect value of the slot interval for B channel. Lower than the minimum value or larger than the number of available slots in a day. Command rejected.";
        public const string COMMAND_15_ERROR_CHANNELS_INACTIVE = "Error[15]: Channel A and channel B are inactive. Command rejected.";
        public const string COMMAND_16_ERROR_MAXIMUM_ATONS_EXCEEDED_OR_INVALID_ID = "Error[16]: The maximum value of allowed virtual buoys has been exceeded, or the chosen ID was invalid, must be between 1 and 30. Command rejected.";
        public const string COMMAND_17_ERROR_INCORRECT_ID_PARAMETER_VALUE = "Error[17]: Incorrect value for parameter ID. Command rejected.";
        public const string COMMAND_18_ERROR_START_UP_PROCESS_NOT_COMPLETED_YET = "Error[18]: The command was sent too early - start-up process has not been completed yet. Command rejected.";
        public const string COMMAND_19_ERROR_VIRTUAL_AND_REAL_ATON_ARE_IDENTICAL = "Error[19]: Virtual AtoN MMSI is the same as the real AtoN MMSI - please correct eiher one. Command rejected.";
        public const string COMMAND_20_ERROR_PARAMETER_21_INCORRECT = "Error[20]: Incorrect 21st parameter in the add command. Value should be 1 or 2. Command rejected.";
        public const string COMMAND_21_ERROR_ATON_NAME_TOO_LONG = "Error[21]: AtoN name too long, please make it shorter than 20 characters. Command rejected.";
        /// <summary>
        /// General error and checksum warning texts that have no result number.
        /// </summary>
        public const string ERROR_UNEXPECTED = "Error: Something unexpected went wrong.";
        public const string WARNING_CHECKSUM_FAIL = "Warning: Checksum of sentence did not match our calculated checksum.";

        // Named choices
        public static List<string> TypeChoices = new List<string> { "Default",
            "Reference point",
            "RACON",
            "Fixed structures off-shore",
            "Emergency Wreck Marking Buoy",
            "Light, without sectors",
            "Light, with sectors",
            "Leading Light Front",
            "Leading Light Rear",
            "Beacon, Cardinal N",
            "Beacon, Cardinal E",
            "Beacon, Cardinal S",
            "Beacon, Cardinal W",
            "Beacon, Port hand",
            "Beacon, Starboard hand",
            "Beacon, Preferred Channel port hand",
            "Beacon, Preferred Channel starboard hand",
            "Beacon, Isolated danger",
            "Beacon, Safe water",
            "Beacon, Special mark",
            "Cardinal Mark N",
            "Cardinal Mark E",
            "Cardinal Mark S",
            "Cardinal Mark W",
            "Port hand Mark",
            "Starboard hand Mark",
            "Preferred Channel Port hand",
            "Preferred Channel Starboard hand",
            "Isolated danger",
            "Safe Water",
            "Special Mark",
            "Light Vessel/LANBY/Rigs"};

        /// <summary>
        /// Power options shown to the user. PowerChoiceIndexing below has the same number of
        /// entries, four.
        /// </summary>
        public static List<string> PowerChoices = new List<string> { "1W", "2W", "5W", "12.5W" };
        public static string[] PowerChoiceIndexing = new string[] { "01", "2", "3", "0"};
        /// <summary>
        /// Two position accuracy options: index 0 is worse than 10 m and index 1 is better than 10
        /// m.
        /// </summary>
        public static List<string> PositionAccuracyChoices = new List<string> { ">10m", "<10m" };
        /// <summary>
        /// Four communication modes shown to the user: transmit, receive, both or neither.
        /// </summary>
        public static List<string> CommunicationTypeChoices = new List<string> { "Transmitter", "Receiver", "Both", "None" };
    }
}
