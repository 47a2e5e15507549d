/*
 * Builds the remove-buoy request "$VATONREM,<id>", then appends '*', the checksum of that text
 * from Utility.NMEA0183StandardChecksum, and CRLF; only the buoy id is sent.
 */
namespace NaviModel.Perio.NavSim_Protocol.Request
{
    internal class NavSimRemoveSentence : INavSimRequestSentence
    {
        private const string CommandNameRemove = "$VATONREM";

        private readonly int buoyId;

        public NavSimRemoveSentence(int buoyId)
        {
            this.buoyId = buoyId;
        }

        public string GetCommandName()
        {
            return "Remove Buoy";
        }

        public NavSimCommand GetCommand()
        {
            return NavSimCommand.Remove;
        }

        public string ToSentence()
        {
            // For buoy id 12 the joined text is "$VATONREM,12" before the suffix.
            string sentence = string.Join(",", new object[]
            { 
                CommandNameRemove, 
                this.buoyId 
            });

            return sentence + "*" + Utility.NMEA0183StandardChecksum(sentence) + "\r\n";
        }
    }
}
