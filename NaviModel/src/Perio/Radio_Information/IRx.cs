/*
 * Contract for the receiving side, fed one BaseConnectionEvent per DataReceived call.
 */
using NaviModel.Perio.Network_communication.Connection_Events;

namespace NaviModel.Perio.Radio_Information
{
    internal interface IRx
    {
        void DataReceived(BaseConnectionEvent connectionEvent);
    }
}
