/*
 * Builds a $VATONREM request that names one virtual buoy by id: the command and the id joined by a
 * comma, then "*" and the NMEA 0183 checksum.
 */
namespace NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.RequestSentences
{
    internal class NavSimSentenceRemove : NavSimSentence
    {
        public string VirtualBuoyId { get; set; }
        public NavSimSentenceRemove()
        {
            this.commandName = "$VATONREM";
        }
        public string ConstructSentenceStar()
        {
            string text = string.Join(",", new string[]
            {
                this.commandName,
                this.VirtualBuoyId
            });
            // A null VirtualBuoyId yields "$VATONREM," before the checksum.
            return text + "*" + Utility.NMEA0183StandardChecksum(text);
        }
    }
}
