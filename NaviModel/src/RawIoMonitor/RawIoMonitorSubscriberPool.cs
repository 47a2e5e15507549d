/*
 * Manages DDS subscriber nodes in three dictionaries: state nodes keyed by frequency, and
 * instrument and raw data nodes keyed by "{id}_{freq}" strings. Each node is created through the
 * connection controller on a topic named from a prefix plus its key. Subscribing to a key first
 * disposes and removes any node already held for it, so each pool holds at most one node per key.
 * Stopping leaves entries in place, while removal happens only on resubscribe, on a per-key
 * disconnect, or never.
 */
using NaviModel.DDS;
using NaviModel.DDS.Subscribers;
using System;
using System.Collections.Generic;
using IDL.ALVETRO.Status;

namespace NaviModel.RawIoMonitor
{
    public class RawIoMonitorSubscriberPool : IRawIoMonitorSubscriberPool, IDisposable
    {
        private readonly IGlobalSingletonWrapper _globalSingletonWrapper;
        private readonly IDDSConnectionController _ddsConnection;
        private readonly Dictionary<string, RenriNixDDSSubscriberNode<StringStatus>> m_SubscriberRawDataPool;
        private readonly Dictionary<int, RenriNixDDSSubscriberNode<StringStatus>> m_SubscriberStatePool;
        private readonly Dictionary<string, RenriNixDDSSubscriberNode<StringStatus>> m_SubscriberInstrumentPool;

        public event DDSTestStringSub.DataAvailableHandler NavipacInstrumentStateAvailable;
        public event DDSTestStringSub.DataAvailableHandler InstrumentDataAvailable;
        public event DDSTestStringSub.DataAvailableHandler RawDataAvailable;

        public RawIoMonitorSubscriberPool(IGlobalSingletonWrapper globalSingletonWrapper) : this(globalSingletonWrapper, new DDSConnectionController())
        {
        }

        public RawIoMonitorSubscriberPool(IGlobalSingletonWrapper globalSingletonWrapper, IDDSConnectionController ddsConnection)
        {
            _globalSingletonWrapper = globalSingletonWrapper;
            _ddsConnection = ddsConnection;
            m_SubscriberRawDataPool = new Dictionary<string, RenriNixDDSSubscriberNode<StringStatus>>();
            m_SubscriberStatePool = new Dictionary<int, RenriNixDDSSubscriberNode<StringStatus>>();
            m_SubscriberInstrumentPool = new Dictionary<string, RenriNixDDSSubscriberNode<StringStatus>>();
        }

        /// <summary>
        /// All nodes in every pool are stopped first, including instrument and raw nodes; only the
        /// state node for this frequency is then replaced.
        /// </summary>
        public void OnSubscribeState(int frequenzy)
        {
            OnDisconnect();
            StopExistingSubscriber(frequenzy, m_SubscriberStatePool);
            // Passing the event hands over its current handler list, so handlers added to the
            // pool's events later are not attached to nodes that already exist.
            StartNewSubscriber($"NavipacState{frequenzy}", frequenzy, NavipacInstrumentStateAvailable, m_SubscriberStatePool);
        }

        public void OnSubscribeInstruments(string id_frequenzy)
        {
            StopExistingSubscriber(id_frequenzy, m_SubscriberInstrumentPool);
            StartNewSubscriber($"NavipacInstrument{id_frequenzy}", id_frequenzy, InstrumentDataAvailable, m_SubscriberInstrumentPool);
        }

        public void OnSubScribeRawData(string id_frequenzy)
        {
            StopExistingSubscriber(id_frequenzy, m_SubscriberRawDataPool);
            StartNewSubscriber($"RawData{id_frequenzy}", id_frequenzy, RawDataAvailable, m_SubscriberRawDataPool);
        }

        private void StopExistingSubscriber<T>(T key, Dictionary<T, RenriNixDDSSubscriberNode<StringStatus>> subscriberPool)
        {
            if (subscriberPool.TryGetValue(key, out var existingStateSubscriber))
            {
                existingStateSubscriber.Dispose();
                subscriberPool.Remove(key);
            }
        }

        private void StartNewSubscriber<T>(string topicName, T key, DDSTestStringSub.DataAvailableHandler dataAvailableHandler,
            Dictionary<T, RenriNixDDSSubscriberNode<StringStatus>> subscriberPool)
        {
            // When the result is null the key stays absent, because any earlier node for it was
            // already removed.
            var subscriber = _ddsConnection.SubscribeTo(topicName, "ALVETRO::Status::StringStatus");
            if (subscriber == null)
            {
                _globalSingletonWrapper.LogError($"Subscriber for {topicName} is null");
                return;
            }

            // Only a DDSTestStringSub gets the handler and a place in the pool; a node of any
            // other type is not kept.
            if (subscriber is DDSTestStringSub navipacState)
            {
                navipacState.DataAvailable += dataAvailableHandler;
                subscriberPool[key] = navipacState;
            }
        }

        /// <summary>
        /// Nodes are stopped but stay in their dictionaries, so a later subscribe to the same key
        /// still disposes them.
        /// </summary>
        public void OnDisconnect()
        {
            foreach (var kvp in m_SubscriberStatePool)
            {
                kvp.Value.Stop();
            }

            foreach (var kvp in m_SubscriberInstrumentPool)
            {
                kvp.Value.Stop();
            }
            
            foreach (var kvp in m_SubscriberRawDataPool)
            {
                kvp.Value.Stop();
            }
        }

        /// <summary>
        /// The key must be built exactly like the "{id}_{freq}" string used when subscribing, or
        /// nothing matches and nothing is stopped.
        /// </summary>
        public void OnDisconnect(int id, int frequency)
        {
            DisconnectInstrument(id, frequency);
            DisconnectRaw(id, frequency);
        }

        private void DisconnectInstrument(int id, int frequency)
        {
            StopExistingSubscriber($"{id}_{frequency}", m_SubscriberInstrumentPool);
        }

        public void DisconnectRaw(int id, int frequency)
        {
            StopExistingSubscriber($"{id}_{frequency}", m_SubscriberRawDataPool);
        }


        /// <summary>
        /// Each node is disposed, but the dictionaries are not cleared.
        /// </summary>
        public void Dispose()
        {
            foreach (var kvp in m_SubscriberStatePool)
            {
                kvp.Value.Dispose();
            }

            foreach (var kvp in m_SubscriberInstrumentPool)
            {
                kvp.Value.Dispose();
            }
            
            foreach (var kvp in m_SubscriberRawDataPool)
            {
                kvp.Value.Dispose();
            }
        }
    }
}
