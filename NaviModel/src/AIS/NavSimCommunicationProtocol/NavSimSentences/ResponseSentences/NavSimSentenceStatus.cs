/*
 * Maps a split status sentence onto fields by position, from 0 to 6. Only the active virtual buoy
 * count is converted to an int; every other value is kept as text.
 */
namespace NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences
{
    public class NavSimSentenceStatus : NavSimSentence
    {
        public string SerialNumberFirstPart;
        public string SerialNumberSecondPart;
        public string SerialNumberThirdPart;
        public string GNSSPositionFixStatus;
        public string UptimeSinceLastRestart;
        public int NumberOfActiveVirtualBuoys;
        /// <summary>
        /// messageParts needs at least seven elements; fewer throws IndexOutOfRangeException.
        /// </summary>
        public NavSimSentenceStatus(string[] messageParts)
        {
            this.commandName = messageParts[0];
            this.SerialNumberFirstPart = messageParts[1];
            this.SerialNumberSecondPart = messageParts[2];
            this.SerialNumberThirdPart = messageParts[3];
            // VirtualBuoyManagerRedundancy treats exactly "1" here as a GNSS fix and any other
            // text as no fix.
            this.GNSSPositionFixStatus = messageParts[4];
            this.UptimeSinceLastRestart = messageParts[5];
            this.NumberOfActiveVirtualBuoys = Utility.String2Int(messageParts[6]);
        }
    }
}
