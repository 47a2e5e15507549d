namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.HeaderInformation {

    using System;

    public class Inuktun2Header {
        public enum SUBCOMPONENT { GRIPPER, WRIST }

        //INFO: Docs refer to index in the 'word' meaning 1, 2, ..., n while code refer to it as the 
        //      index in the array meaning 0, 1, ..., m.

        //docs(1) code(0), size 1 byte
        private const byte START_BYTE = 0xAA;

        //docs(2) code(1), size 1 byte
        public byte Length;

        //docs(3) code(2), size 1 byte
        public byte DestinationNode;

        //docs(4) code(3), size 1 byte
        public byte SourceNode;

        //docs(5) code(4), size 1 byte
        public byte Subcomponent;


        /// <summary>
        /// INTERFACE defines the type of a package.
        /// </summary>
        public enum INTERFACE {
            /// <summary>
            /// These values travel as a big-endian ushort at bytes 5..6.
            /// </summary>
            ENVIRONMENTAL_PARAMETER = 0x0001,
            AMPLITUDE_CONTROL = 0x0002
            //Add more messages if necessary.
        }

        //docs(6) code(5), size 2 bytes
        public ushort Interface;

        //docs(8) code(7), size 1 byte
        public byte Method;

        public Inuktun2Header() { }

        /// <summary>
        /// Creates a 8 bytes header, with the package length given by the interface.
        /// </summary>
        /// <param name="subcomponent">{0 gripper, 1 wrist}</param>
        /// <param name="interfaceParam">{1 environmental parameters, 2 amplitude control}</param>
        public Inuktun2Header(SUBCOMPONENT subcomponent, INTERFACE interfaceParam) {
            Subcomponent = (byte) subcomponent;
            // Length counts the whole packet: 12 for environmental requests (8 header, 2 mask, 2
            // checksum) and 14 for amplitude (8, 4, 2); other interfaces leave Length at 0.
            switch (interfaceParam) {
                case INTERFACE.ENVIRONMENTAL_PARAMETER:
                    Length = 12;
                    break;
                case INTERFACE.AMPLITUDE_CONTROL:
                    Length = 14;
                    break;
            }

                Interface = (ushort)interfaceParam; // INTERFACE.ENVIRONMENTAL_PARAMETER { 0x0001, 0x0002 }
                DestinationNode = 0x01; //Hardware Controller
                SourceNode = 0; // Navisuite
                Method = 0; //Read
        }

        public byte[] ToByteArray() {
            byte[] packet = new byte[8];
            packet[0] = START_BYTE;
            packet[1] = this.Length;
            packet[2] = this.DestinationNode;
            packet[3] = this.SourceNode;
            packet[4] = this.Subcomponent;

            byte[] interfaceBytes = BitConverter.GetBytes(this.Interface);
            Array.Reverse(interfaceBytes);
            Buffer.BlockCopy(interfaceBytes, 0, packet, 5, 2);

            packet[7] = this.Method;

            return packet;
        }

        /// <summary>
        /// Expects 7 bytes with the sync byte already stripped, so each field sits one index lower
        /// than in ToByteArray.
        /// </summary>
        public static Inuktun2Header FromByteArray(byte[] bytes) {
            Inuktun2Header header = new Inuktun2Header {
                Length = bytes[0],
                DestinationNode = bytes[1],
                SourceNode = bytes[2],
                Subcomponent = bytes[3]
            };

            byte[] interfaceBytes = new byte[2];
            Buffer.BlockCopy(bytes, 4, interfaceBytes, 0, 2);
            // Reversed back from big-endian, so this assumes a little-endian host.
            Array.Reverse(interfaceBytes);
            header.Interface = BitConverter.ToUInt16(interfaceBytes, 0);

            header.Method = bytes[6];

            return header;
        }
    }
}
