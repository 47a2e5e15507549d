/*
 * Builds command packets for the Pioneer light protocol: each producer returns a package holding
 * one PioneerCommand with Value 0x00, and ToByteArray serialises it as id, address, command,
 * value, XOR checksum and CR LF.
 */
namespace NaviModel.ROV_Protocols.Seatronics_Valor.Light_Protocols.Pioneer
{
    static internal class PioneerFactory
    {
        public static PioneerPackage ProduceChangeAddress()
        {
            return new PioneerPackage(PioneerCommand.ChangeAddress);
        }
        public static PioneerPackage ProduceChangeLightLevel()
        {
            return new PioneerPackage(PioneerCommand.ChangeLightLevel);
        }
        public static PioneerPackage ProduceLightDescription()
        {
            return new PioneerPackage(PioneerCommand.LightDescription);
        }
        public static PioneerPackage ProduceChangeDefaultLightLevel()
        {
            return new PioneerPackage(PioneerCommand.ChangeDefaultLightLevel);
        }
        public static PioneerPackage ProduceReadVersion()
        {
            return new PioneerPackage(PioneerCommand.ReadVersion);
        }
        public static PioneerPackage ProduceReadDefaultLightLevel()
        {
            return new PioneerPackage(PioneerCommand.ReadDefaultLightLevel);
        }
        public static PioneerPackage ProduceReadLightLevel()
        {
            return new PioneerPackage(PioneerCommand.ReadLightLevel);
        }

        public static PioneerPackage ProduceReadLightSeries()
        {
            return new PioneerPackage(PioneerCommand.ReadLightSeries);
        }

        public static PioneerPackage ProduceReadSerialNumber()
        {
            return new PioneerPackage(PioneerCommand.ReadSerialNumber);
        }

        public static PioneerPackage ProduceChangeCameraMode()
        {
            return new PioneerPackage(PioneerCommand.ChangeCameraMode);
        }

        public static PioneerPackage ProduceReadCameraMode()
        {
            return new PioneerPackage(PioneerCommand.ReadCameraMode);
        }
    }

    class PioneerPackage
    {
        /// <summary>
        /// Fixed first byte of every packet and part of the checksum.
        /// </summary>
        public const byte Id = 0x10;
        /// <summary>
        /// Static and shared by all PioneerPackage instances; at its default 0x00 it leaves the
        /// checksum unchanged.
        /// </summary>
        public static byte Address = 0x00;
        public const int Size = 7;
        public byte Value = 0x00;

        const byte CarriageReturn = 0x0D;
        const byte LineFeed = 0x0A;

        /// <summary>
        /// Default for the parameterless constructor, so a package built that way sends
        /// ChangeLightLevel.
        /// </summary>
        public PioneerCommand Command = PioneerCommand.ChangeLightLevel;

        public PioneerPackage(PioneerCommand command)
        {
            this.Command = command;
        }
        public PioneerPackage() { }

        public byte[] ToByteArray()
        {
            byte command = (byte)Command;
            // XOR over the four bytes before it, e.g. Id 0x10, Address 0x00, command byte 0x05 and
            // Value 0x20 give 0x10^0x05 = 0x15, then 0x15^0x20 = 0x35.
            byte checksum = (byte)(Id ^ Address ^ command ^ this.Value);

            return new byte[Size] {
                Id,
                Address,
                command,
                this.Value,
                checksum,
                CarriageReturn,
                LineFeed
            };
        }
    }
}
