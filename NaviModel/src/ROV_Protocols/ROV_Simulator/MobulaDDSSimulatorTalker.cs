/*
 * Publishes simulated vehicle poses on the ROVPoseRPY DDS topic as position plus roll, pitch and
 * yaw messages. Initialize creates the publisher with reliable, keep-last-one QoS. SendPose then
 * builds a fresh message per pose and publishes it. Dispose, also run by the finalizer, releases
 * the publisher.
 */
using EMWCore.Enums;
using EMWCore.Interfaces;
using EMWCore.Models;

namespace NaviModel.ROV_Protocols.ROV_Simulator
{
    public class MobulaDDSSimulatorTalker : ITalker
    {
        private const string DDSTopicName = "ROVPoseRPY";
        public SimulatedPhysicsPose LatestPose;

        private IDDSPublisher<IDL.ALVETRO.Geometry.PoseRPY> publisher;

        ~MobulaDDSSimulatorTalker()
        {
            Dispose();
        }

        public void Initialize(int port)
        {
            IDDSNode node = EDDS.DDSParticipantSingleton.Instance;
            EQosSettings qos = EMW.DDS.DataReaderQosDefault();
            qos.Reliability.Kind = EReliabilityKind.Reliable;
            qos.Durability.Kind = EDurabilityKind.Volatile;
            qos.History.Kind = EHistoryKind.KeepLast;
            qos.History.Depth = 1;
            qos.DataRepresentation.Kind = EDataRepresentationKind.XCDR;
            publisher = node.CreatePublisher<IDL.ALVETRO.Geometry.PoseRPY>(DDSTopicName, qos);
            publisher.OfferedIncompatibleQos += Publisher_OfferedIncompatibleQos;
        }

        private void Publisher_OfferedIncompatibleQos(IDDSIncompatibleQosStatus status)
        {
            GlobalSingleton.LogError($"Talker incompatible qos id: {status.LastPolicyId}");
        }

        public void SendPose(SimulatedPhysicsPose pose)
        {
            IDL.ALVETRO.Geometry.PoseRPY msg = new IDL.ALVETRO.Geometry.PoseRPY();
            // Northing maps to x, Easting to y and Down to z, and heading becomes yaw.
            msg.position().x(pose.Northing);
            msg.position().y(pose.Easting);
            msg.position().z(pose.Down);
            msg.orientation().roll(pose.Roll_deg);
            msg.orientation().pitch(pose.Pitch_deg);
            msg.orientation().yaw(pose.Heading_deg);

            // Recorded even when no publisher exists, so LatestPose updates before Initialize or
            // after Dispose.
            LatestPose = pose;

            publisher?.Publish(ref msg);
        }

        public void Dispose()
        {
            publisher?.Dispose();
            // With the field null, later SendPose calls only record the pose, and a second Dispose
            // does nothing.
            publisher = null;
        }
    }
}
