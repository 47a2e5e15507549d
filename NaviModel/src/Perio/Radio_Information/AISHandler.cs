using Alvetro.Utils.AIS;
using System;

namespace NaviModel.Perio.Radio_Information
{
    /// <summary>
    /// Accepts only VDM sentences, reports from other stations; VDO, own-ship reports, and unknown
    /// headers give null.
    /// </summary>
    internal class AISHandler
    {
        private const string ANVDMHeader = "!ANVDM";
        private const string AIVDMHeader = "!AIVDM";
        private const string AIVDOHeader = "!AIVDO";
        private const string ANVDOHeader = "!ANVDO";

        public AISReport Parse(string message)
        {
            // The sentence header is the text before the first comma or asterisk, e.g.
            // "!AIVDM,1,1,,A,..." gives "!AIVDM".
            string messageType = message.Split(new char[] { ',', '*' })[0]; // Find message type
            switch (messageType)
            {
                case AIVDOHeader:
                case ANVDOHeader:
                    return null;
                case ANVDMHeader:
                case AIVDMHeader:
                    // The time is taken before parsing so it reflects arrival, not parse duration.
                    DateTime timeOfReportReceived = DateTime.Now;
                    AISReport report = AISParser.Parse(message);

                    // This is perfectly legal. Only AIS message 5 is supposed to carry text, so sometimes the parse method might not work with this error:
                    // "Offset is beyond assigned message area, couldn't find valid numeric value for AIS parameter"
                    if (report == null)
                    {
                        return null;
                    }

                    report.TimeOfReportReceived = timeOfReportReceived;
                    return report;
            }
            return null;
        }
    }
}
