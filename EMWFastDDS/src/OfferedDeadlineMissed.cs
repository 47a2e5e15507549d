/*
 * Stores the total and change counts of an offered-deadline-missed status as int properties, read
 * once in the constructor.
 */
using EMWCore.Interfaces;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class OfferedDeadlineMissed : IDDSDeadlineMissedStatus
    {
        public OfferedDeadlineMissed(DeadlineMissedStatus status)
        {
            TotalCount = (int)status.total_count;
            TotalCountChange = (int)status.total_count_change;
        }

        public int TotalCount { get; }

        public int TotalCountChange { get; }
    }
}
