/*
 * Turns one comma-separated AIS sentence into a report: the payload field is expanded into a
 * string of '0'/'1' characters, six per input character, and passed to AISMessageFactory.Produce.
 * Fragments numbered below the fragment count are stored in a static dictionary shared by all
 * calls. The final fragment pulls the earlier ones back out and prepends them. Non-final
 * fragments, empty payloads and incomplete sets yield null, so a multi-part message decodes only
 * when its last fragment arrives after all the others.
 */
using System;
using System.Collections.Generic;

namespace Alvetro.Utils.AIS
{
    public class AISParser
    {
        /// <summary>
        /// Parses AIS message
        /// Based on https://gpsd.gitlab.io/gpsd/AIVDM.html
        /// </summary>
        public static AISReport Parse(string aisMessage)
        {
            try
            {
                if (aisMessage.Length < 1)
                    return null;

                // Splitting on '*' as well puts the checksum in its own field, so indexes 1 to 5
                // are count, number, sequence, channel and payload.
                string[] msgParts = aisMessage.Split(new char[] { ',', '*' });
                if (msgParts.Length < 6)
                    return null;
                int messageMax = Convert.ToInt32(msgParts[1]);
                int messageNumber = Convert.ToInt32(msgParts[2]);
                int messageQueue = 0;
                // An empty sequence field defaults to 0, so it still forms a usable key.
                if (msgParts[3].Length > 0)
                    messageQueue = Convert.ToInt32(msgParts[3]);
                string chanel = msgParts[4];
                string encodedPayload = msgParts[5];
                string fillBit = msgParts[7];

                string payload = DecodePayload(encodedPayload);

                if (payload == null)
                    return null;

                if (messageNumber < messageMax)
                {
                    AddMessageFragment(messageNumber, messageMax, chanel, messageQueue, payload);

                }
                bool last = messageNumber == messageMax;
                // True for any number above 1, so together with last it marks the closing fragment
                // of a multi-part message; a 1-of-1 sentence skips reassembly.
                bool first = messageNumber > 1;
                if (last && first)
                {
                    HandleMessageFragment(messageNumber, messageMax, chanel, messageQueue, ref payload);
                }

                if (payload == null || payload.Length <= 0)
                    return null;

                // Earlier fragments are only stored and produce no report.
                if (!last)
                    return null;

                return AISMessageFactory.Produce(payload);
            }
            catch (System.Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Keyed "number.count.channel.sequence", e.g. "1.2.A.3" for fragment 1 of 2 on channel A,
        /// sequence 3.
        /// </summary>
        private static readonly Dictionary<string, string> multiMessageFragments = new Dictionary<string, string>();

        private static string DecodePayload(string encodedPayload)
        {
            string ret = string.Empty;
            for (int i = 0; i < encodedPayload.Length; i++)
            {
                // For example 'w' (119) gives 71, which is above 40, so it becomes 63 and then
                // "111111"; '1' (49) gives 1, which becomes "000001".
                int sixBitValue = Convert.ToInt32(encodedPayload[i]);
                sixBitValue -= 48;
                if (sixBitValue > 40)
                {
                    sixBitValue -= 8;
                }

                string sixBitString = To6BitBinaryString(sixBitValue);
                ret += sixBitString;

            }

            return ret;
        }

        private static string To6BitBinaryString(int value)
        {
            // Left-padded below to exactly six digits so that every character contributes the same
            // width.
            string binaryVal = Convert.ToString(Convert.ToInt32(value), 2);
            string ret = string.Empty;
            for (int i = binaryVal.Length; i < 6; i++)
            {
                ret += "0";
            }
            return ret + binaryVal;
        }

        private static void AddMessageFragment(int messageNumber, int messageMax, string channel, int messageQueue, string payload)
        {
            string key = string.Format("{0}.{1}.{2}.{3}", messageNumber, messageMax, channel, messageQueue);
            // A repeated fragment replaces the stored one instead of making Add throw.
            if (multiMessageFragments.ContainsKey(key))
            {
                multiMessageFragments.Remove(key);
            }

            multiMessageFragments.Add(key, payload);
        }

        private static void HandleMessageFragment(int messageNumber, int messageMax, string channel, int messageQueue, ref string payload)
        {

            // Walks down from the previous fragment to 1, prepending each so the payload ends in
            // fragment order, and removes each key as it is read. A missing fragment nulls the
            // payload and stops the walk, leaving lower fragments stored.
            for (int i = messageNumber - 1; i >= 1; i--)
            {
                string key = string.Format("{0}.{1}.{2}.{3}", i, messageMax, channel, messageQueue);
                string value;
                multiMessageFragments.TryGetValue(key, out value);
                multiMessageFragments.Remove(key);
                if (value != null)
                {
                    payload = value + payload;
                    continue;
                }
                payload = null;
                return;
            }
        }
    }
}
