/*
 * Holds one amplitude request and encodes it as a 4-byte float with its bytes reversed.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PayloadInformation.RequestInformation {
    using System;

    internal class Inuktun2RequestAmplitudePayload : Inuktun2IPayload {
        private float desiredAmplitude;

        /// <summary>
        /// Sets the amplitude desired amplitude. Notice: It will clamp the value at [-1, 1] automatically.
        /// </summary>
        public void SetAmplitude(double amplitude) {
            // Values above 1 become 1 and values below -1 become -1; NaN fails both comparisons
            // and also becomes -1.
            if(amplitude > 1.0) {
                desiredAmplitude = 1;
            } else if(amplitude <= 1.0 && amplitude >= -1.0) {
                desiredAmplitude = (float)amplitude;
            } else {
                desiredAmplitude = -1;
            }
        }

        public byte[] ToByteArray() {
            byte[] amplitudeBytes = BitConverter.GetBytes(desiredAmplitude);
            // Reversed unconditionally, giving big-endian bytes on a little-endian host.
            Array.Reverse(amplitudeBytes);

            return amplitudeBytes;
        }
    }
}
