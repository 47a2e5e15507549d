/*
 * Decodes a full CSR dump and spreads its fields across the shared PRO4ROV.Status sections:
 * thruster power, PID gains and errors, pressure, attitude, water temperature, and internal
 * temperature and humidity. The constructor only keeps the array, and every read happens in
 * ProcessResponse. Most values are signed shorts at fixed offsets, except the single-byte vertical
 * power fields and the internal temperature byte.
 */
using System;

namespace NaviModel.ROV_Protocols.PRO4PROTOCOL.Packet_Information.Payload_Information.Response_Information.ROV_Device_Specific_Response_Information
{
    class ResponseFullCSR:ResponsePayload
    {
        byte deviceType;

        byte[] csr;

        #region Constructor
        public ResponseFullCSR(byte deviceType, byte[] payloadData)
        {
            this.deviceType = deviceType;
            // Keeps a reference to the caller's array instead of copying it, so parsing sees any
            // later changes made to that array before ProcessResponse runs.
            csr = payloadData;
        }

        #endregion

        public override void ProcessResponse()
        {
            // The highest read ends at offset 195, so the CSR must be at least 196 bytes long. If
            // a read fails, the exception is logged, fields already written keep their new values,
            // and the later fields keep their old ones.
            try
            {

                // Offsets 0 to 3 use the same layout as ResponseSternThrusterPayload.
                PRO4ROV.Status.ThrusterState.PortThrusterPower = BitConverter.ToInt16(csr, 0);
                PRO4ROV.Status.ThrusterState.StarboardThrusterPower = BitConverter.ToInt16(csr, 2);

                // The vertical thruster uses two bytes: the forward byte at 4 is used when
                // nonzero, otherwise byte 5. Here byte 5 is negated, as in
                // ResponseVerticalThrusterPayload.
                if (csr[4] != 0)
                {
                    PRO4ROV.Status.ThrusterState.VerticalThrusterPower = csr[4];
                }
                else
                {
                    PRO4ROV.Status.ThrusterState.VerticalThrusterPower = (short)(-csr[5]);
                }

                // PIDCOntroller Profile      38-53        Size            16
                PRO4ROV.Status.PIDController.AutoDepthControllerP = BitConverter.ToInt16(csr, 38);
                PRO4ROV.Status.PIDController.AutoDepthControllerI = BitConverter.ToInt16(csr, 40);
                PRO4ROV.Status.PIDController.AutoDepthControllerD = BitConverter.ToInt16(csr, 42);
                PRO4ROV.Status.PIDController.AutoDepthControllerOutput = BitConverter.ToInt16(csr, 44);

                PRO4ROV.Status.PIDController.AutoHeadingControllerP = BitConverter.ToInt16(csr, 46);
                PRO4ROV.Status.PIDController.AutoHeadingControllerI = BitConverter.ToInt16(csr, 48);
                PRO4ROV.Status.PIDController.AutoHeadingControllerD = BitConverter.ToInt16(csr, 50);
                PRO4ROV.Status.PIDController.AutoHeadingControllerOutput = BitConverter.ToInt16(csr, 52);

                //Altimiter / pressure              102,103  
                PRO4ROV.Status.Position.MBar = BitConverter.ToInt16(csr, 102);
                PRO4ROV.Status.Position.Depth = BitConverter.ToInt16(csr, 102);

                // Heading, pitch and roll are consecutive shorts at offsets 104, 106 and 108.
                PRO4ROV.Status.Attitude.Heading = BitConverter.ToInt16(csr, 104);
                PRO4ROV.Status.Attitude.Pitch = BitConverter.ToInt16(csr, 106);
                PRO4ROV.Status.Attitude.Roll = BitConverter.ToInt16(csr, 108);

                // Water Temp Profile CSR Address   122 - 123
                PRO4ROV.Status.Attitude.WaterTemperature = BitConverter.ToInt16(csr, 122);

                // Humidity and Temp profile CSR Address 131-134        size        5
                PRO4ROV.Status.Attitude.InternalTemperature = System.Convert.ToByte(csr[131]);
                PRO4ROV.Status.Attitude.InternalHumidity = BitConverter.ToInt16(csr, 132);

                //Error and raw outputs for screen   
                PRO4ROV.Status.PIDController.AutoDepthErrorP = BitConverter.ToInt16(csr, 180);
                PRO4ROV.Status.PIDController.AutoDepthErrorI = BitConverter.ToInt16(csr, 182);
                PRO4ROV.Status.PIDController.AutoDepthErrorD = BitConverter.ToInt16(csr, 184);
                PRO4ROV.Status.PIDController.AutoDepthRawOutput = BitConverter.ToInt16(csr, 186);

                PRO4ROV.Status.PIDController.AutoHeadingErrorP = BitConverter.ToInt16(csr, 188);
                PRO4ROV.Status.PIDController.AutoHeadingErrorI = BitConverter.ToInt16(csr, 190);
                PRO4ROV.Status.PIDController.AutoHeadingErrorD = BitConverter.ToInt16(csr, 192);
                PRO4ROV.Status.PIDController.AutoHeadingRawOutput = BitConverter.ToInt16(csr, 194);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to parse CSR: " + ex.StackTrace);
            }

        }
    }
}
