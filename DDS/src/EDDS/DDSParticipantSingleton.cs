/*
 * Holds one process-wide DDS node and its discovery object in static fields, created lazily under
 * a lock on the first read of Instance. Discovery has no creation path of its own and relies on
 * Instance setting both fields. Dispose is an instance method but clears the shared static pair,
 * so the next Instance read builds a fresh node.
 */
using EMW;
using EMWCore.Interfaces;
using System;

namespace EDDS
{
    public class DDSParticipantSingleton : IDisposable
    {
        private static EMWCore.Interfaces.IDDSNode _instance = null;

        protected DDSParticipantSingleton() { }

        private static readonly object _lock = new object();

        private static IDDSDiscovery _discovery;

        protected static void SetInstanceForTest(IDDSNode node)
        {
            lock (_lock)
            {
                _instance = node;
                // Discovery is always taken from the node just stored, keeping the pair matched.
                _discovery = _instance.CreateDiscovery();
            }
        }

        public static IDDSNode Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance != null)
                    {
                        return _instance;
                    }

                    _instance = EMW.DDS.CreateNode(0, Environment.MachineName + "/NaviModel");
                    _discovery = _instance.CreateDiscovery();
                    return _instance;
                }
            }
        }

        public static IDDSDiscovery Discovery
        {
            get
            {
                if (_discovery != null)
                {
                    return _discovery;
                }

                // Read only for its side effect of filling _discovery.
                var instance = Instance;
                return _discovery;
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    return;
                }

                // Discovery is disposed before the node that created it.
                _discovery.Dispose();
                _instance.Dispose();
                _instance = null;
                _discovery = null;
            }
        }
    }
}
