using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.PRO4ROV_Information
{
    /// <summary>
    /// Raw replies arrive in tenths of a degree and hundredths of a degree for temperature; each
    /// setter divides, so the getters return scaled units.
    /// </summary>
    public class PRO4ROVAttitude
    {
        private double heading;
        public double Heading
        {
            get
            {
                return heading;
            }
            set
            {
                // Assigning the getter's value back scales it again; for example, 1234 stored
                // reads 123.4, and writing that back reads 12.34.
                heading = value / 10.0;
            }
        }

        private double pitch;
        public double Pitch
        {
            get
            {
                return pitch;
            }
            set
            {
                pitch = value / 10.0;
            }
        }

        private double roll;
        public double Roll
        {
            get
            {
                return roll;
            }
            set
            {
                roll = value / 10.0;
            }
        }

        private double waterTemperature;
        public double WaterTemperature
        {
            get
            {
                return waterTemperature;
            }
            set
            {
                waterTemperature = value / 100.0;
            }
        }

        public byte InternalTemperature;
        public Int16 InternalHumidity;

        public string GyroAttitude2CSVString()
        {
            // The values are formatted with the current culture, so a locale that uses a comma as
            // the decimal mark breaks the CSV fields.
            return string.Join(",", Heading, Pitch, Roll);
        }

        public string HealthAttitude2CSVString()
        {
            return string.Join(",", WaterTemperature, InternalTemperature, InternalHumidity);
        }

        public string WholeAttitude2CSVString()
        {
            return GyroAttitude2CSVString() + "," + HealthAttitude2CSVString();
        }
    }
}
