/*
 * Builds the comma-separated add-buoy request from a buoy's settings, each value captured in a
 * readonly field when the object is constructed. ToSentence joins those values after the $VATONADD
 * header, then appends '*', the checksum that Utility.NMEA0183StandardChecksum gives for the
 * joined text, and CRLF.
 */
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Channel_Information;

namespace NaviModel.Perio.NavSim_Protocol.Request
{
    internal class NavSimAddSentence : INavSimRequestSentence
    {
        private const string CommandNameAdd = "$VATONADD";

        private readonly ChannelSettings channelSettings;
        private readonly BuoyDimension dimension;
        private readonly string buoyName;
        private readonly string mmsi;
        private readonly double longitude;
        private readonly double latitude;
        private readonly int positionAccuracyIndex;
        private readonly int powerIndex;
        private readonly int typeIndex;
        private readonly int buoyId;

        public NavSimAddSentence(IBuoy buoy) : this(buoy.Settings)
        {
        }

        public NavSimAddSentence(BuoySettings buoySettings)
        {
            this.buoyId = buoySettings.Id;
            this.mmsi = buoySettings.MMSI;
            this.longitude = buoySettings.Longitude;
            this.latitude = buoySettings.Latitude;
            this.typeIndex = buoySettings.TypeIndex;
            this.dimension = buoySettings.Dimension;
            this.powerIndex = buoySettings.PowerIndex;
            this.positionAccuracyIndex = buoySettings.PositionAccuracyIndex;
            this.channelSettings = buoySettings.ChannelSettings;
            this.buoyName = buoySettings.BuoyName;
        }

        public string GetCommandName()
        {
            return "Add Buoy";
        }

        public NavSimCommand GetCommand()
        {
            return NavSimCommand.Add;
        }

        public string ToSentence()
        {
            // Degrees times 60 gives minutes, and times 10000 gives ten-thousandths of a minute.
            // The int cast truncates toward zero, so 10.5 degrees becomes 6300000 and -0.00000001
            // becomes 0.
            int longitude_Min_By_10000 = (int)(this.longitude * 600000);
            int latitude_Min_By_10000 = (int)(this.latitude * 600000);

            // The array order is the wire order. Dimension and channel settings are written
            // through their own ToString, and a power index of 1 is written as "01" while every
            // other value uses plain ToString.
            string sentence = string.Join(",", new object[]
            {
                CommandNameAdd,
                this.buoyId,
                this.mmsi,
                longitude_Min_By_10000,
                latitude_Min_By_10000,
                this.typeIndex,
                this.dimension.ToString(),
                this.powerIndex == 1 ? "01" : this.powerIndex.ToString(),
                this.positionAccuracyIndex,
                this.channelSettings.ToString(),
                this.buoyName
            });

            return sentence + "*" + Utility.NMEA0183StandardChecksum(sentence) + "\r\n";
        }
    }
}
