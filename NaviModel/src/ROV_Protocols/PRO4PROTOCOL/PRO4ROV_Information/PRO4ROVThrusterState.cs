using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV_Information
{
    /// <summary>
    /// Raw 16-bit values stored as received, with no scaling applied.
    /// </summary>
    public class PRO4ROVThrusterState
    {
        public Int16 PortThrusterPower;
        public Int16 StarboardThrusterPower;
        public Int16 VerticalThrusterPower;

        public Int16 PortThrusterDeadBand;
        public Int16 StarboardThrusterDeadBand;
        public Int16 VerticalThrusterDeadBand;

        public Int16 PortThrusterMaxLimit;
        public Int16 StarboardThrusterMaxLimit;
        public Int16 VerticalThrusterMaxLimit;

        public Int16 PortThrusterSlewRate;
        public Int16 StarboardThrusterSlewRate;
        public Int16 VerticalThrusterSlewRate;

        public string ThrusterPower2CSVString()
        {
            return string.Join(",", this.PortThrusterPower, this.StarboardThrusterPower, this.VerticalThrusterPower);
        }

        public string ThrusterDeadBand2CSVString()
        {
            return string.Join(",", this.PortThrusterDeadBand, this.StarboardThrusterDeadBand, this.VerticalThrusterDeadBand);
        }

        public string ThrusterMaxLimit2CSVString()
        {
            return string.Join(",", this.PortThrusterMaxLimit, this.StarboardThrusterMaxLimit, this.VerticalThrusterMaxLimit);
        }

        public string ThrusterSlewRate2CSVString()
        {
            return string.Join(",", this.PortThrusterSlewRate, this.StarboardThrusterSlewRate, this.VerticalThrusterSlewRate);
        }

        public string WholeThrusterState2CSVString()
        {
            // Twelve columns in four groups of port, starboard and vertical: power, dead band, max
            // limit and slew rate.
            return ThrusterPower2CSVString() + "," + ThrusterDeadBand2CSVString() + "," + ThrusterMaxLimit2CSVString() + "," + ThrusterSlewRate2CSVString();
        }
    }
}
