namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PayloadInformation.RequestInformation
{
    using System;

    internal class Inuktun2RequestEnvironmentalPayload : Inuktun2IPayload
    {
        private ushort data = 0;

        /// <summary>
        /// 0
        /// T 1
        /// H 2
        /// V 4
        /// </summary>
        public void SetParameterMask(bool T, bool H, bool V)
        {
            // Bit flags: temperature 1, humidity 2, voltage 4; all three give 7.
            ushort sum = 0;

            if (T) { sum += 1; }
            if (H) { sum += 2; }
            if (V) { sum += 4; }

            data = sum;
        }

        /// <summary>
        /// Asks for all types of data, i.e. T + H + V.
        /// </summary>
        public void SetParameterMask()
        {
            // All 16 bits set, so every parameter is requested, including bits beyond the three
            // named ones.
            data = 65535;
        }

        public byte[] ToByteArray()
        {
            // Sent in big-endian order, like the other multi-byte fields in this
            // protocol.
            byte[] bytes = BitConverter.GetBytes(data);
            if (BitConverter.IsLittleEndian) { Array.Reverse(bytes); }
            return bytes;
        }
    }
}
