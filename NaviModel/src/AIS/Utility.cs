using Alvetro.Utils;
using Newtonsoft.Json;
using System;
using System.Linq;
using static NaviModel.AIS.RedundancyNYI.RedundancyCommunication;

namespace NaviModel.AIS
{
    /// <summary>
    /// Parsing and conversion helpers for the buoy protocol; parse failures give fallback values
    /// instead of throwing.
    /// </summary>
    static class Utility
    {
        /// <summary>
        /// Returns a sub-array from the buffer.
        /// </summary>
        /// <param name="buffer">The array to create a sub-array from.</param>
        /// <param name="startIndex">The index to start from.</param>
        /// <param name="length">A specified length, default is -1 (whole length of buffer).</param>
        /// <returns>An array of type <see cref="string"/>.</returns>
        public static string[] SubArray(string[] buffer, int startIndex, int length = -1)
        {
            try
            {
                if (length == 0)
                {
                    return buffer;
                }
                if (length == -1)
                {
                    // With the default length and startIndex above 0 the copy overruns, so this
                    // returns null; pass an explicit length.
                    length = buffer.Length;
                }
                string[] subBuffer = new string[length];
                System.Array.Copy(buffer, startIndex, subBuffer, 0, length);
                return subBuffer;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// XOR of every character after an optional leading '$' or '!'; the input must not contain
        /// the '*' suffix.
        /// </summary>
        public static string NMEA0183StandardChecksum(string sentence)
        {
            if (sentence.Equals("", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            if (sentence[0].Equals('$') || sentence[0].Equals('!'))
            {
                sentence = sentence.Substring(1, sentence.Length - 1);
            }
            
            int checksum = 0;
            for (int i = 0; i < sentence.Length; ++i)
            {
                // Convert.ToByte throws for characters above 255, so input must be 8-bit.
                checksum ^= Convert.ToByte(sentence[i]);
            }
            // "X2" already pads to two digits, so the check below never adds a zero.
            string checkSumAsString = checksum.ToString("X2");
            if (checkSumAsString.Length == 1)
            {
                checkSumAsString = "0" + checkSumAsString;
            }

            return checkSumAsString;
        }

        /// <summary>
        /// Same as NMEA0183StandardChecksum but ignores any "*hh" suffix, so a full received
        /// sentence can be checked.
        /// </summary>
        public static string NMEA0183StandardChecksumWithStar(string sentence)
        {
            if (sentence.Equals("", StringComparison.OrdinalIgnoreCase))
            {
                return "";
            }

            if (sentence.Contains("*"))
            {
                sentence = sentence.Split('*')[0];
            }

            if (sentence[0].Equals('$') || sentence[0].Equals('!'))
            {
                sentence = sentence.Substring(1, sentence.Length - 1);
            }

            int checksum = 0;
            for (int i = 0; i < sentence.Length; ++i)
            {
                checksum ^= Convert.ToByte(sentence[i]);
            }
            string checkSumAsString = checksum.ToString("X2");
            if (checkSumAsString.Length == 1)
            {
                checkSumAsString = "0" + checkSumAsString;
            }

            return checkSumAsString;
        }
        
        /// <summary>
        /// Converts a string to an integer.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <returns>An integer.</returns>
        public static int String2Int(string value)
        {
            int retVal;
            if (int.TryParse(value, out retVal))
            {
                return retVal;
            }
            // -1 also marks a failed parse, so it cannot be told apart from an actual "-1" input.
            return -1;
        }

        /// <summary>
        /// Converts a string to a double.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <returns>A double.</returns>
        public static double String2Double(string value)
        {
            double retVal;
            if (double.TryParse(value, out retVal))
            {
                return retVal;
            }
            // Returns -1 for invalid input, and the current culture decides the decimal separator.
            return -1;
        }

        /// <summary>
        /// Converts a string to a bool.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <returns>A bool.</returns>
        public static bool String2Bool(string value)
        {
            bool retVal;
            if(bool.TryParse(value, out retVal))
            {
                return retVal;
            }
            return false;
        }

        /// <summary>
        /// Converts a latitude or longitude in degrees to an integer
        /// in 1/10000 minutes.
        /// </summary>
        public static int ConvertLatLong(double value)
        {
            value *= 600000;
            return (int)value;
        }

        /// <summary>
        /// Convert slot interval to broadcasting interval.
        /// </summary>
        public static int SlotIntervalToBroadcastingInterval(string slotInterval)
        {
            // Divides by 37.5 and truncates; 2250 slots gives 60. An unparsable string gives -1,
            // which becomes 0.
            return (int)(String2Int(slotInterval) / 37.5);
        }

        /// <summary>
        /// Convert slot interval to broadcasting interval.
        /// </summary>
        public static int SlotIntervalToBroadcastingInterval(int slotInterval)
        {
            return (int)(slotInterval / 37.5);
        }

        /// <summary>
        /// Convert broadcasting interval to slot interval.
        /// </summary>
        public static int BroadcastingIntervalToSlotInterval(string broadcastingInterval)
        {
            return (int)(String2Int(broadcastingInterval) * 37.5);
        }

        /// <summary>
        /// Convert broadcasting interval to slot interval.
        /// </summary>
        public static int BroadcastingIntervalToSlotInterval(int broadcastingInterval)
        {
            // The reverse of the above; 60 gives 2250. Round trips can lose the fraction for
            // values that are not multiples of 37.5.
            return (int)(broadcastingInterval * 37.5);
        }

        /// <summary>
        /// Converts a string to a communicatino state type.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <returns>A communication state.</returns>
        public static COMMUNICATION_TYPES String2COMMUNICATION_STATE(string value)
        {
            COMMUNICATION_TYPES retVal;
            if (Enum.TryParse(value, out retVal))
            {
                return retVal;
            }
            // ERROR is returned for unknown names; note that Enum.TryParse also accepts numeric
            // strings.
            return COMMUNICATION_TYPES.ERROR;
        }
    }
}
