/*
 * Parses one $PSONCMS text sentence by field position into quaternion, acceleration, rate of turn,
 * magnetic field, temperature and checksum values.
 */
using NaviModel.ROV_Protocols.Containers;
using System.Globalization;

namespace NaviModel.ROV_Protocols.Parsing
{
    internal class PSONCMSPackage
    {
        public const string Header = "$PSONCMS";
        public Quaternion Quaternion { get; set; }
        public Acceleration Acceleration { get; set; }
        public RateOfTurn RateOfTurn { get; set; }
        public MagneticField MagneticField { get; set; }
        public double Temperature { get; set; }
        public int Checksum { get; set; }

        //Example: $PSONCMS,3261,0,-654,-9422,16,-112,17,-2,0,912,488,-860,39.63,39C
        public static PSONCMSPackage Produce(string message)
        {
            // Splitting on both ',' and '*' makes a trailing '*XX' its own field. Fewer than 16
            // fields throws IndexOutOfRangeException, and the header text is not checked.
            string[] data = message.Split(',', '*');

            // Temperature uses invariant culture, so '.' is the decimal separator under any
            // locale. The checksum field is read as hexadecimal, so "3C" gives 60.
            return new PSONCMSPackage()
            {
                Quaternion = new Quaternion(data[1], data[2], data[3], data[4]),
                Acceleration = new Acceleration(data[5], data[6], data[7]),
                RateOfTurn = new RateOfTurn(data[8], data[9], data[10]),
                MagneticField = new MagneticField(data[11], data[12], data[13]),
                Temperature = double.Parse(data[14], CultureInfo.InvariantCulture),
                Checksum = int.Parse(data[15], System.Globalization.NumberStyles.HexNumber)
            };
        }
    }
}
