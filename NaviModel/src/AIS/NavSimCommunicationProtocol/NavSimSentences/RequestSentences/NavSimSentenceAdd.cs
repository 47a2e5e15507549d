/*
 * Builds a $VATONADD request. Callers fill the string properties first and then call
 * ConstructSentenceStar. The Longitude and Latitude setters parse and convert their input as it is
 * assigned. ConstructSentenceStar joins the fields with commas in a fixed positional order, adds
 * VirtualAtoNFlag only when BuoyManager.INCLUDE_ATON_FLAG is set, and appends "*" and the NMEA
 * 0183 checksum. string.Join writes an unset (null) property as an empty field, so the field
 * positions stay the same.
 */
using System;
using System.Globalization;
namespace NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.RequestSentences
{
    internal class NavSimSentenceAdd : NavSimSentence
    {
        private string longitude;
        private string latitude;
        public string VirtualBuoyId { get; set; }
        public string MMSI { get; set; }
        public string Longitude
        {
            get
            {
                return this.longitude;
            }
            set
            {
                // String2Double returning -1.0 is taken as unparsable input. An input that really
                // is -1 is therefore also stored as the literal "-1" and is not converted.
                double num = Utility.String2Double(value);
                bool flag = num != -1.0;
                if (flag)
                {
                    // ToString uses the invariant culture, so a comma decimal separator cannot add an
                    // extra field to the comma-joined sentence.
                    this.longitude = Utility.ConvertLatLong(num).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // The "-1" marker goes into the sentence as it is, with no conversion.
                    this.longitude = "-1";
                }
            }
        }
        public string Latitude
        {
            get
            {
                return this.latitude;
            }
            set
            {
                double num = Utility.String2Double(value);
                bool flag = num != -1.0;
                if (flag)
                {
                    // Same parsing, conversion and invariant-culture rule as Longitude.
                    this.latitude = Utility.ConvertLatLong(num).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    this.latitude = "-1";
                }
            }
        }
        public string Type { get; set; }
        public string DimensionA { get; set; }
        public string DimensionB { get; set; }
        public string DimensionC { get; set; }
        public string DimensionD { get; set; }
        public string Power { get; set; }
        public string PositionAccuracy { get; set; }
        public string StartingHourChannelA { get; set; }
        public string StartingMinuteChannelA { get; set; }
        public string StartingSlotChannelA { get; set; }
        public string SlotIntervalChannelA { get; set; }
        public string StartingHourChannelB { get; set; }
        public string StartingMinuteChannelB { get; set; }
        public string StartingSlotChannelB { get; set; }
        public string SlotIntervalChannelB { get; set; }
        public string VirtualBuoyName { get; set; }
        public string VirtualAtoNFlag { get; set; }
        public NavSimSentenceAdd()
        {
            // commandName is set here, but ConstructSentenceStar writes the same literal directly,
            // so a change to the command must be made in both places.
            this.commandName = "$VATONADD";
        }
        public string ConstructSentenceStar()
        {
            string text = "";
            // The static switch is read each time a sentence is built, so toggling it changes only
            // sentences built afterwards.
            bool inclueFlag = BuoyManager.INCLUDE_ATON_FLAG;
            if (inclueFlag)
            {
                // The order is positional: 22 elements including the command, giving 21 commas.
                // The receiver reads each value by its place, so inserting or reordering a field
                // shifts all later ones.
                text = string.Join(",", new string[]
                {
                    "$VATONADD",
                    this.VirtualBuoyId,
                    this.MMSI,
                    this.Longitude,
                    this.Latitude,
                    this.Type,
                    this.DimensionA,
                    this.DimensionB,
                    this.DimensionC,
                    this.DimensionD,
                    this.Power,
                    this.PositionAccuracy,
                    this.StartingHourChannelA,
                    this.StartingMinuteChannelA,
                    this.StartingSlotChannelA,
                    this.SlotIntervalChannelA,
                    this.StartingHourChannelB,
                    this.StartingMinuteChannelB,
                    this.StartingSlotChannelB,
                    this.SlotIntervalChannelB,
                    this.VirtualBuoyName,
                    this.VirtualAtoNFlag
                });
            }
            else
            {
                // The same order without the trailing VirtualAtoNFlag: 21 elements and 20 commas.
                text = string.Join(",", new string[]
                {
                    "$VATONADD",
                    this.VirtualBuoyId,
                    this.MMSI,
                    this.Longitude,
                    this.Latitude,
                    this.Type,
                    this.DimensionA,
                    this.DimensionB,
                    this.DimensionC,
                    this.DimensionD,
                    this.Power,
                    this.PositionAccuracy,
                    this.StartingHourChannelA,
                    this.StartingMinuteChannelA,
                    this.StartingSlotChannelA,
                    this.SlotIntervalChannelA,
                    this.StartingHourChannelB,
                    this.StartingMinuteChannelB,
                    this.StartingSlotChannelB,
                    this.SlotIntervalChannelB,
                    this.VirtualBuoyName
                });
            }
            // The checksum is computed over the whole joined text, including the leading "$", and
            // follows "*". For example, "$VATONADD,..." becomes "$VATONADD,...*" followed by the
            // checksum.
            return text + "*" + Utility.NMEA0183StandardChecksum(text);
        }
    }
}
