/*
 * Builds the 14-byte wrist amplitude command in the same layout as the gripper command. It holds
 * the header for wrist amplitude control, a 4-byte float, and a checksum over the first 12 bytes.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PackageInformation {
    using System;
    using static NaviModel.ROV_Protocols.Manipulator.Inuktun2.HeaderInformation.Inuktun2Header;

    internal class Inuktun2WristControlPackage {
        private const float MAX_AMPLITUDE = 1;
        private const float MIN_AMPLITUDE = -1;
        private HeaderInformation.Inuktun2Header wristControlHeader = new HeaderInformation.Inuktun2Header(SUBCOMPONENT.WRIST, INTERFACE.AMPLITUDE_CONTROL);
        private float amplitude;

        public void SetAmplitude(float amplitude) {
            this.amplitude = Utility.Clamp(amplitude, MIN_AMPLITUDE, MAX_AMPLITUDE);
        }

        /// <summary>
        /// Encodes the fields of the header into a 'payload' consisting of 14 bytes.
        /// 'wristControlHeader' (8 bytes), amplitude (4 bytes), checksum (2 bytes).
        /// </summary>
        public byte[] ToByteArray() {
            byte[] packet = new byte[14];
            byte[] payload = new byte[12];

            byte[] headerBytes = wristControlHeader.ToByteArray();
            // The stored amplitude is negated before sending, so 0.5 goes out as -0.5; the gripper
            // package sends its value unchanged.
            byte[] amplitudeBytes = BitConverter.GetBytes(-this.amplitude);
            Array.Reverse(amplitudeBytes);
            Buffer.BlockCopy(headerBytes, 0, payload, 0, 8);
            Buffer.BlockCopy(amplitudeBytes, 0, payload, 8, 4);

            // The checksum is computed over bytes that already carry the negated value.
            byte[] checksum = Utility.Inuktun2CRC(payload);
            Array.Reverse(checksum);
            Buffer.BlockCopy(payload, 0, packet, 0, 12);
            Buffer.BlockCopy(checksum, 0, packet, 12, 2);
            return packet;
        }
    }
}
