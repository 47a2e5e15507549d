/*
 * Captures a sample-rejected status. The native last_reason is cast by number into
 * ESampleRejectedKind, so that enumeration must match the native numbering.
 */
using EMWCore.Interfaces;
using EMWCore.Enums;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class SampleRejected : IDDSSampleRejectedStatus
    {
        public SampleRejected(SampleRejectedStatus status)
        {
            TotalCount = (int)status.total_count;
            TotalCountChange = (int)status.total_count_change;
            LastReason = (ESampleRejectedKind)status.last_reason;
        }

        public ESampleRejectedKind LastReason { get; }

        public int TotalCount { get; }

        public int TotalCountChange { get; }
    }
}
