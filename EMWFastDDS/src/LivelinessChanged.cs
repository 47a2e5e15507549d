/*
 * Copies the four alive and not-alive counters of a native LivelinessChangedStatus into read-only
 * properties, so the values are fixed at construction.
 */
using EMWCore.Interfaces;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class LivelinessChanged : IDDSLivelinessChangedStatus
    {
        public LivelinessChanged(LivelinessChangedStatus status)
        {
            AliveCount = status.alive_count;
            AliveCountChange = status.alive_count_change;
            NotAliveCount = status.not_alive_count;
            NotAliveCountChange = status.not_alive_count_change;
        }
        public int AliveCount { get; }

        public int AliveCountChange { get; }

        public int NotAliveCount { get; }

        public int NotAliveCountChange { get; }
    }
}
