/*
 * Reads a NavSim response from a sentence already split into parts. Element 0 becomes the command
 * name, and element 1 is parsed as an integer and cast to a RESPONSE_TYPES code.
 */
namespace NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences
{
    public class NavSimSentenceResponse : NavSimSentence
    {
        public enum RESPONSE_TYPES
        {
            SUCCESS,
            INCORRENT_PARAMETERS,
            INCORRECT_MMSI,
            INCORRECT_TYPE,
            INCORRECT_DIMENSION,
            INCORRECT_POWER,
            INCORRECT_POSITION_ACCURACY,
            INCORRECT_START_HOUR_CHANNEL_A,
            INCORRECT_START_MINUTE_CHANNEL_A,
            INCORRECT_START_SLOT_CHANNEL_A,
            INCORRECT_SLOT_INTERVAL_CHANNEL_A,
            INCORRECT_START_HOUR_CHANNEL_B,
            INCORRECT_START_MINUTE_CHANNEL_B,
            INCORRECT_START_SLOT_CHANNEL_B,
            INCORRECT_SLOT_INTERVAL_CHANNEL_B,
            CHANNELS_INACTIVE,
            MAXIMUM_ATONS_EXCEEDED_OR_INVALID_ID,
            /// <summary>
            /// The explicit 18 leaves 17 without a name. The members after it take 19, 20 and 21.
            /// </summary>
            START_UP_PROCESS_NOT_COMPLETED_YET = 18,
            VIRTUAL_AND_REAL_ATON_ARE_IDENTICAL,
            PARAMETER_21_INCORRECT,
            ATON_NAME_TOO_LONG,
        }
        public RESPONSE_TYPES ResponseType;
        public NavSimSentenceResponse(string[] messageParts)
        {
            this.commandName = messageParts[0];
            // The cast does not check the value, so a code such as 17 or 99 becomes an unnamed
            // enum value. An array with fewer than two parts throws IndexOutOfRangeException.
            this.ResponseType = (RESPONSE_TYPES)Utility.String2Int(messageParts[1]);
        }
    }
}
