/*
 * Wraps outgoing thruster, light and camera-tilt payloads in MSS packages with fixed headers and
 * hands them to the IMSSClient. Each header is created on the first send of its kind and reused
 * afterwards.
 */
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Transport_Information
{
    class MSSSender
    {
        private IMSSHeader thrustHeader = null;
        private IMSSHeader starboardLightHeader = null;
        private IMSSHeader portLightHeader = null;
        private IMSSHeader cameraTiltHeader = null;
        private readonly IMSSClient client;

        public MSSSender(IMSSClient client)
        {
            this.client = client;
        }

        public void SendThrust(IMSSPayload thrustRequest)
        {
            if (thrustHeader == null)
            {
                thrustHeader = new MSSHeader(0x81, 0x02, 0xF0, 0x1E);
            }
            
            SendRequest(new MSSPackage(thrustHeader, thrustRequest));
        }

        /// <summary>
        /// The first call builds both light headers with identical values; the package sent uses
        /// portLightHeader.
        /// </summary>
        public void SendLight(IMSSPayload lightRequest)
        {
            if (portLightHeader == null)
            {
                portLightHeader = new MSSHeader(0x83, 0x02, 0x00, 0x0C);
            }

            if (starboardLightHeader == null)
            {
                starboardLightHeader = new MSSHeader(0x83, 0x02, 0x00, 0x0C);
            }

            SendRequest(new MSSPackage(portLightHeader, lightRequest));
        }
        public void SendCameraTilt(IMSSPayload cameraTiltRequest)
        {
            if (cameraTiltHeader == null)
            {
                cameraTiltHeader = new MSSHeader(0x04, 0x02, 0x54, 0x02);
            }
            SendRequest(new MSSPackage(cameraTiltHeader, cameraTiltRequest));
        }

        /// <summary>
        /// With a null client every send is dropped silently, with no error.
        /// </summary>
        private void SendRequest(IMSSPackage package)
        {
            if (client == null)
            {
                return;
            }
            client.Send(package);
        }
    }
}
