/*
 * Raw IO monitor subscriptions. Three events share DDSTestStringSub's DataAvailableHandler type
 * for instrument data, instrument state and raw data. Subscribe methods take combined id_frequenzy
 * strings or a frequency int, and disconnect methods take an id and a frequency or nothing.
 */
using NaviModel.DDS.Subscribers;
using System;

namespace NaviModel.RawIoMonitor
{
    public interface IRawIoMonitorSubscriberPool : IDisposable
    {
        event DDSTestStringSub.DataAvailableHandler InstrumentDataAvailable;
        event DDSTestStringSub.DataAvailableHandler NavipacInstrumentStateAvailable;
        event DDSTestStringSub.DataAvailableHandler RawDataAvailable;

        void DisconnectRaw(int id, int frequency);

        void OnDisconnect();
        void OnDisconnect(int id, int frequency);

        void OnSubscribeInstruments(string id_frequenzy);

        void OnSubScribeRawData(string id_frequenzy);

        void OnSubscribeState(int frequenzy);
    }
}
