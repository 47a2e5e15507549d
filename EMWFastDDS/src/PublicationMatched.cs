/*
 * Copies a writer's publication-matched counters into read-only properties. Total counts every
 * match so far, Current counts only those still matched, and each Change field is the difference
 * since the previous report.
 */
using EMWCore.Interfaces;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class PublicationMatched : IDDSMatchedStatus
    {
        public PublicationMatched(PublicationMatchedStatus status)
        {
            TotalCount = status.total_count;
            TotalCountChange = status.total_count_change;
            CurrentCount = status.current_count;
            CurrentCountChange = status.current_count_change;
        }

        public int TotalCount { get; }

        public int TotalCountChange { get; }

        public int CurrentCount { get; }

        public int CurrentCountChange { get; }
    }
}
