/*
 * Captures a writer's incompatible-QoS status. The native last_policy_id is cast by number into
 * EQosPolicyId, so both enumerations must keep the same numeric values.
 */
using EMWCore.Interfaces;
using EMWCore.Enums;
using EMWCore.Models;
using FastDDS;

namespace EMWFastDDS
{
    internal class OfferedIncompatibleQos : IDDSIncompatibleQosStatus
    {
        public OfferedIncompatibleQos(IncompatibleQosStatus status)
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
