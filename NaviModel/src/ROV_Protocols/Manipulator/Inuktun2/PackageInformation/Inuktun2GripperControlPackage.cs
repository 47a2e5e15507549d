/*
 * Builds the 14-byte gripper amplitude command. It holds the 8-byte header for gripper amplitude
 * control, the stored amplitude as a 4-byte float, and a 2-byte checksum over those first 12
 * bytes.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PackageInformation {
    using System;
    using static NaviModel.ROV_Protocols.Manipulator.Inuktun2.HeaderInformation.Inuktun2Header;

    internal class Inuktun2GripperControlPackage {
        private const float MAX_AMPLITUDE = 1;
        private const float MIN_AMPLITUDE = -1;
        private HeaderInformation.Inuktun2Header gripperControlHeader = new HeaderInformation.Inuktun2Header(SUBCOMPONENT.GRIPPER, INTERFACE.AMPLITUDE_CONTROL);
        private float amplitude;

        public void SetAmplitude(float amplitude) {
            this.amplitude = Utility.Clamp(amplitude, MIN_AMPLITUDE, MAX_AMPLITUDE);
        }

        /// <summary>
        /// Encodes the fields of the header into a 'payload' consisting of 14 bytes.
        /// 'gripperControlHeader' (8 bytes), amplitude (4 bytes), checksum (2 bytes).
        /// </summary>
        public byte[] ToByteArray() {
            // 14 matches the Length the header constructor sets for AMPLITUDE_CONTROL.
            byte[] packet = new byte[14];
            byte[] payload = new byte[12];

            byte[] headerBytes = gripperControlHeader.ToByteArray();
            byte[] amplitudeBytes = BitConverter.GetBytes(this.amplitude);
            // Reversed unconditionally, so on a little-endian host the float is sent big-endian.
            Array.Reverse(amplitudeBytes);
            Buffer.BlockCopy(headerBytes, 0, payload, 0, 8);
            Buffer.BlockCopy(amplitudeBytes, 0, payload, 8, 4);

            // The checksum covers the start byte too, and its two bytes are reversed before they
            // are appended.
            byte[] checksum = Utility.Inuktun2CRC(payload);
            Array.Reverse(checksum);

            Buffer.BlockCopy(payload, 0, packet, 0, 12);
            Buffer.BlockCopy(checksum, 0, packet, 12, 2);
            return packet;
        }
    }
}
