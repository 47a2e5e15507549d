/*
 * Converts an altimeter reading such as "12.5m" into a double, with the exact reading "50.000m"
 * mapped to 9999.
 */
using System;
using System.Globalization;

namespace NaviModel.ROV_Protocols.Parsing
{
    class AltimeterPackage
    {
        const string ErrorValue = "50.000m";
        const double ErrorCode = 9999;

        public double Altitude { get; set; }

        public static AltimeterPackage Produce(string message)
        {
            // Parsing runs before the error check, so text that is not a number once trailing 'm'
            // characters are removed throws FormatException.
            double parsedValue = Double.Parse(message.TrimEnd('m'), CultureInfo.InvariantCulture);

            return new AltimeterPackage()
            {
                Altitude = (message == ErrorValue) ? ErrorCode : parsedValue
            };
        }
    }
}
