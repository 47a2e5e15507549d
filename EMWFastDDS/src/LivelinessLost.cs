/*
 * Copies the total and change counters of the BaseStatus passed to a writer's liveliness-lost
 * callback into read-only properties.
 */
using EMWCore.Interfaces;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class LivelinessLost : IDDSLivelinessLostStatus
    {
        public LivelinessLost(BaseStatus status)
        {
            TotalCount = status.total_count;
            TotalCountChange = status.total_count_change;
        }

        public int TotalCount { get; }

        public int TotalCountChange { get; }
    }
}
