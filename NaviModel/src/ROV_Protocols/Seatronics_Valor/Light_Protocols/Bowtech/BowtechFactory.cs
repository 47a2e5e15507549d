/*
 * Builds and serialises command packets for the Bowtech light protocol. BowtechFactory maps a
 * BowtechCommand to a package carrying only that command; the caller fills in Value, and
 * ToByteArray lays out address, command, value, an XOR checksum and a CR LF terminator.
 */
namespace NaviModel.ROV_Protocols.Seatronics_Valor.Light_Protocols.Bowtech
{
    static internal class BowtechFactory
    {
        /// <summary>
        /// Each listed command goes to its matching producer; any other value, including Default
        /// and Incomplete, yields an Incomplete package.
        /// </summary>
        public static BowtechPackage Produce(BowtechCommand command)
        {
            switch (command)
            {
                case BowtechCommand.ChangeAddress:
                    return ProduceChangeAddress();
                case BowtechCommand.ChangeLightLevel:
                    return ProduceChangeLightLevel();
                case BowtechCommand.LightDescription:
                    return ProduceLightDescription();
                case BowtechCommand.ChangeDefaultLightLevel:
                    return ProduceChangeDefaultLightLevel();
                case BowtechCommand.ReadTemperature:
                    return ProduceReadTemperature();
                case BowtechCommand.ReadMaxTemperature:
                    return ProduceReadMaxTemperature();
                case BowtechCommand.LightUpTime:
                    return ProduceLightUpTime();
                case BowtechCommand.ReadVersion:
                    return ProduceReadVersion();
                case BowtechCommand.ReadDefaultLightLevel:
                    return ProduceReadDefaultLightLevel();
                case BowtechCommand.ReadLightLevel:
                    return ProduceReadLightLevel();
                case BowtechCommand.ReadLightSeries:
                    return ProduceReadLightSeries();
                case BowtechCommand.SmoothChangeLightLevel:
                    return ProduceSmoothChangeLightLevel();
                case BowtechCommand.ReadSerialNumber:
                    return ProduceReadSerialNumber();
                default:
                    return new BowtechPackage(BowtechCommand.Incomplete);
            }
        }

        #region Productors

        /// <summary>
        /// Each producer returns a fresh package with Value 0x00; set Value before serialising when
        /// the command needs a parameter.
        /// </summary>
        public static BowtechPackage ProduceChangeAddress()
        {
            return new BowtechPackage(BowtechCommand.ChangeAddress);
        }
        public static BowtechPackage ProduceChangeLightLevel()
        {
            return new BowtechPackage(BowtechCommand.ChangeLightLevel);
        }
        public static BowtechPackage ProduceLightDescription()
        {
            return new BowtechPackage(BowtechCommand.LightDescription);
        }
        public static BowtechPackage ProduceChangeDefaultLightLevel()
        {
            return new BowtechPackage(BowtechCommand.ChangeDefaultLightLevel);
        }

        public static BowtechPackage ProduceReadTemperature()
        {
            return new BowtechPackage(BowtechCommand.ReadTemperature);
        }

        public static BowtechPackage ProduceReadMaxTemperature()
        {
            return new BowtechPackage(BowtechCommand.ReadMaxTemperature);
        }

        public static BowtechPackage ProduceLightUpTime()
        {
            return new BowtechPackage(BowtechCommand.LightUpTime);
        }

        public static BowtechPackage ProduceReadVersion()
        {
            return new BowtechPackage(BowtechCommand.ReadVersion);
        }

        public static BowtechPackage ProduceReadDefaultLightLevel()
        {
            return new BowtechPackage(BowtechCommand.ReadDefaultLightLevel);
        }

        public static BowtechPackage ProduceReadLightLevel()
        {
            return new BowtechPackage(BowtechCommand.ReadLightLevel);
        }

        public static BowtechPackage ProduceReadLightSeries()
        {
            return new BowtechPackage(BowtechCommand.ReadLightSeries);
        }

        public static BowtechPackage ProduceSmoothChangeLightLevel()
        {
            return new BowtechPackage(BowtechCommand.SmoothChangeLightLevel);
        }

        public static BowtechPackage ProduceReadSerialNumber()
        {
            return new BowtechPackage(BowtechCommand.ReadSerialNumber);
        }

        #endregion
    }

    class BowtechPackage
    {
        /// <summary>
        /// Address, command, value, checksum, CR, LF.
        /// </summary>
        public const int Size = 6;

        /// <summary>
        /// Static, so shared by every BowtechPackage; changing it alters the address byte and
        /// checksum of all later ToByteArray calls.
        /// </summary>
        public static byte Address = 0x52;
        public byte Value = 0x00;

        const byte CarriageReturn = 0x0D;
        const byte LineFeed = 0x0A;

        /// <summary>
        /// Stays Default when the parameterless constructor is used.
        /// </summary>
        public BowtechCommand Command = BowtechCommand.Default;

        public BowtechPackage(BowtechCommand command)
        {
            this.Command = command;
        }
        public BowtechPackage() { }

        public byte[] ToByteArray()
        {
            // The command's numeric enum value narrowed to one byte.
            byte command = (byte)this.Command;
            // XOR of the first three bytes; e.g. Address 0x52, command byte 0x01 and Value 0x10
            // give 0x52^0x01 = 0x53, then 0x53^0x10 = 0x43. A receiver can recompute it over bytes
            // 0 to 2 and compare with byte 3.
            byte checksum = (byte)(Address ^ command ^ this.Value);

            return new byte[Size] {
                Address,
                command,
                this.Value,
                checksum,
                CarriageReturn,
                LineFeed
            };
        }
    }

    class BowtechParser
    {
        public BowtechParser()
        {

        }
    }
}
