/*
 * Port whose every operation throws NotSupportedException, so any call to Open, Close, Send or
 * GetNetworkSettings on it fails at once instead of returning false.
 */
using System;

namespace NaviModel.Perio.Network_communication
{
    class PerioErrorPort : BasePerioPort
    {
        public override bool Close()
        {
            throw new NotSupportedException();
        }

        public override Network_Settings.INetworkSettings GetNetworkSettings()
        {
            throw new NotSupportedException();
        }

        public override bool Open()
        {
            throw new NotSupportedException();
        }

        public override bool Send(string message)
        {
            throw new NotSupportedException();
        }
    }
}
