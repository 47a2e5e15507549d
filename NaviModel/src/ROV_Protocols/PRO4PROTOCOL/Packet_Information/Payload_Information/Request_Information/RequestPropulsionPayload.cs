/*
 * Encodes thruster power requests as request payload data. Each request method sets the CSR
 * address, builds the data bytes from clamped power values, and stores the checksum over those
 * bytes. Stern values are written as a signed short in BitConverter's byte order. Vertical values
 * use a separate two-byte form: forward magnitude in the first byte and reverse magnitude in the
 * second.
 */
using System;
using System.Text;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Request_Information
{
    class RequestPropulsionPayload : RequestPayload
    {
        // Single Thruster Request
        public void SingleThrusterRequest(byte csr, int thrusterPower)
        {
            CSRAddress = csr;
            
            byte[] data = new byte[2];


            // CSR 0x04 selects the vertical two-byte form, and every other address uses the signed
            // short form.
            if (csr != 0x04)
            {
                data = Short2BytesStern(thrusterPower);
            }
            else
            {
                data = Short2BytesVertical(thrusterPower);
            }

         
            Data = data;

            Checksum = Utility.Checksum(data, 0x02);
        }


        // Stern Thruster Request
        public void SternThrusterRequest(int portThrusterPower, int starboardThrusterPower)
        {
            CSRAddress = 0x00;

            // Port power goes in bytes 0 and 1, starboard power in bytes 2 and 3.
            byte[] data = new byte[4];
            Buffer.BlockCopy(Short2BytesStern(portThrusterPower), 0, data, 0, 2);
            Buffer.BlockCopy(Short2BytesStern(starboardThrusterPower), 0, data, 2, 2);

            Data = data;

            Checksum = Utility.Checksum(data, 0x04);
        }

        // Triple Thruster Request
        public void TripleThrusterRequest(int portThrusterPower, int starboardThrusterPower, int verticalThrusterPower)
        {
            CSRAddress = 0x00;

            // Same layout as the stern request, with the vertical form appended in bytes 4 and 5.
            byte[] data = new byte[6];
            Buffer.BlockCopy(Short2BytesStern(portThrusterPower), 0, data, 0, 2);
            Buffer.BlockCopy(Short2BytesStern(starboardThrusterPower), 0, data, 2, 2);
            Buffer.BlockCopy(Short2BytesVertical(verticalThrusterPower), 0, data, 4, 2);

            Data = data;

            Checksum = Utility.Checksum(data, 0x06);
        }

        // Normalize Thruster Power
        private byte[] Short2BytesStern(int thrusterPower)
        {
            // Clamps the value to the range -100 to 100 before narrowing it to short, so an input
            // of 250 goes out as 100.
            if (thrusterPower > 100)
            {
                thrusterPower = 100;
            }

            if (thrusterPower < -100)
            {
                thrusterPower = -100;
            }

            return BitConverter.GetBytes((short)thrusterPower);
        }

        private byte[] Short2BytesVertical(int verticalThursterPower)
        {
            if (verticalThursterPower > 100)
            {
                verticalThursterPower = 100;
            }

            if (verticalThursterPower < -100)
            {
                verticalThursterPower = -100;
            }

            // Zero and positive values go in the first byte, and negative values go as their
            // magnitude in the second byte: 40 becomes {40, 0x00} and -40 becomes {0x00, 40}.
            if (verticalThursterPower >= 0)
            {
                return new byte[] { (byte)verticalThursterPower,0x00 };
            }
            else
            {
                return new byte[] { 0x00, (byte)(verticalThursterPower * -1) };
            }
        }
    }
}
