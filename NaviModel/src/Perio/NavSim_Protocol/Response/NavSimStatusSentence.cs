/*
 * Splits a $VATONSELFDIAG payload into six comma-separated fields: three serial number parts, a
 * GNSS fix flag, uptime text, and the active buoy count with its '*' checksum suffix removed.
 */
using NaviModel.Perio.Network_communication.Connection_Events;

namespace NaviModel.Perio.NavSim_Protocol.Response
{
    internal class NavSimStatusSentence : INavSimResponseSentence
    {
        public ResponseSentenceType Type { get; set; }

        public string SerialNumberFirstPart;
        public string SerialNumberSecondPart;
        public string SerialNumberThirdPart;
        public string UptimeSinceLastRestart;
        public bool GNSSPositionFixReceived;
        public int NumberOfActiveBuoys;

        public NavSimStatusSentence(string sentence)
        {
            Type = ResponseSentenceType.Status;

            string[] values = sentence.Split(',');

            SerialNumberFirstPart = values[0];
            SerialNumberSecondPart = values[1];
            SerialNumberThirdPart = values[2];
            // Only the exact text "1" counts as a fix.
            GNSSPositionFixReceived = values[3] == "1" ? true : false;
            UptimeSinceLastRestart = values[4];
            // Fewer than six fields throws IndexOutOfRangeException, and a non-numeric count
            // throws FormatException.
            NumberOfActiveBuoys = int.Parse(values[5].Split('*')[0]);
        }
    }
}
