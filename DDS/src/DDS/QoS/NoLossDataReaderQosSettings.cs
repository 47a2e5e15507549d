/*
 * Reader QoS that keeps every sample and asks writers for data published before it joined.
 */
using EMWCore.Enums;
using EMWCore.Models;

namespace DDS.QoS
{
    public class NoLossDataReaderQosSettings : EQosSettings
    {
        public NoLossDataReaderQosSettings()
        {
            Durability.Kind = EDurabilityKind.TransientLocal;
            History.Kind = EHistoryKind.KeepAll;
        }
    }
}
