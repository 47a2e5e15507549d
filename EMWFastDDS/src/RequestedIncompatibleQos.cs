/*
 * Reader-side counterpart of OfferedIncompatibleQos. The native last_policy_id is cast by number
 * into EQosPolicyId, so the two enumerations must use the same numbering.
 */
using EMWCore.Interfaces;
using EMWCore.Enums;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class RequestedIncompatibleQos : IDDSIncompatibleQosStatus
    {
        public RequestedIncompatibleQos(IncompatibleQosStatus status)
        {
            TotalCount = (int)status.total_count;
            TotalCountChange = (int)status.total_count_change;
            LastPolicyId = (EQosPolicyId)status.last_policy_id;
        }

        public int TotalCount { get; }

        public int TotalCountChange { get; }

        public EQosPolicyId LastPolicyId { get; }
    }
}
