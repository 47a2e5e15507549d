/*
 * Reader-side counterpart of OfferedDeadlineMissed: stores the total and change counts of a
 * requested-deadline-missed status as int properties.
 */
using EMWCore.Interfaces;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class RequestedDeadlineMissed : IDDSDeadlineMissedStatus
    {
        public RequestedDeadlineMissed(RequestedDeadlineMissedStatus status)
        {
            TotalCount = (int)status.total_count;
            TotalCountChange = (int)status.total_count_change;
        }

        public int TotalCount { get; }

        public int TotalCountChange { get; }
    }
}
