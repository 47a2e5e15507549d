/*
 * Decodes a run of big-endian floats that follow an 8-byte header and prints them numbered from 1.
 */
namespace NaviModel.ROV_Protocols.Manipulator.Inuktun2.PayloadInformation.ResponseInformation
{
    using System;

    internal class Inuktun2ResponseEnvironmentalPayload
    {
        public float[] parameters;

        public Inuktun2ResponseEnvironmentalPayload(byte[] data, int length)
        {
            // Header and checksum take 10 bytes, so length 22 gives (22 - 10) / 4 = 3 floats read
            // from offsets 8, 12 and 16. A length below 7 gives a negative count, and the
            // allocation throws.
            int dataLength = (length - 10) / 4;
            parameters = new float[dataLength];

            int index = 8;

            for (int i = 0; i < dataLength; i++)
            {
                // These floats arrive in big-endian protocol order, as the state handler reads them.
                parameters[i] = Inuktun2StateHandler.GetCorrectEndianFloat(data, index);
                index += 4;
            }
        }

        public void PrintParameters()
        {
            for(int i=0; i<parameters.Length; i++)
            {
                Console.WriteLine(String.Format("#{0} {1}", i + 1, parameters[i]));
            }
        }
    }
}
