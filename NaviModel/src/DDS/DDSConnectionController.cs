/*
 * Creates DDS subscribers for a fixed set of IDL topic types and answers discovery queries. A
 * request by CLR type is first turned into the IDL type name through supportedTypes. The by-name
 * overload then rejects unknown names with an error box and returns null if discovery already
 * lists a reader with the same topic and type. Otherwise a switch builds the matching subscriber
 * class. The node and discovery objects come from the participant singleton, and Dispose releases
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EMWCore.Interfaces;
using EMWCore.Models;

using Alvetro.Utils;

using Alvetro.Common.ESerializer;

using NaviModel.DDS.Subscribers;

namespace NaviModel.DDS
{
    public class DDSConnectionController : IDDSConnectionController, IDisposable
    {
        /// <summary>
        /// Maps each supported IDL-generated CLR type to its fully qualified IDL type name. The
        /// by-type overload of SubscribeTo looks up keys here, and the by-name overload checks
        /// values. Adding a type means adding an entry here and a matching case in the switch in
        /// SubscribeTo.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Type, string> supportedTypes = new System.Collections.Generic.Dictionary<System.Type, string>
        {
            { typeof(IDL.ALVETRO.Sensor.PointCloud), "ALVETRO::Sensor::PointCloud" },
            { typeof(IDL.ALVETRO.Sensor.Camera.EncodedImage), "ALVETRO::Sensor::Camera::EncodedImage" },
            { typeof(IDL.ALVETRO.Sensor.Fls), "ALVETRO::Sensor::Fls" },
            { typeof(IDL.ALVETRO.Geometry.PoseRPY), "ALVETRO::Geometry::PoseRPY" },
            { typeof(IDL.ALVETRO.Status.VehicleAlarm), "ALVETRO::Status::VehicleAlarm" },
            { typeof(IDL.ALVETRO.Status.VehicleProgression), "ALVETRO::Status::VehicleProgression" },
            { typeof(IDL.ALVETRO.Status.VehicleStatus), "ALVETRO::Status::VehicleStatus" },
            { typeof(IDL.ALVETRO.Status.VehicleEvent), "ALVETRO::Status::VehicleEvent" },
            { typeof(IDL.ALVETRO.NaviScanOutput.CommonInstrumentData_t), "ALVETRO::NaviScanOutput::CommonInstrumentData_t" },
            { typeof(IDL.ALVETRO.NaviScanOutput.ScanV4_t), "ALVETRO::NaviScanOutput::ScanV4_t" },
            { typeof(IDL.ALVETRO.NaviScanOutput.Scan_t), "ALVETRO::NaviScanOutput::Scan_t" },
            { typeof(IDL.ALVETRO.NaviScanOutput.Pipe_t), "ALVETRO::NaviScanOutput::Pipe_t" },
            { typeof(IDL.ALVETRO.Status.StringStatus), "ALVETRO::Status::StringStatus" }
        };

        /// <summary>
        /// Participant used to create every subscriber built by SubscribeTo.
        /// </summary>
        public IDDSNode Node;

        /// <summary>
        /// Source of the publisher, reader and participant listings returned by the Get methods.
        /// </summary>
        private IDDSDiscovery Discovery;

        /// <summary>
        /// Neither object is created here; both are taken from the participant singleton.
        /// </summary>
        public DDSConnectionController()
        {
            Node = EDDS.DDSParticipantSingleton.Instance;
            Discovery = EDDS.DDSParticipantSingleton.Discovery;
        }

        /// <summary>
        /// Translates a CLR type into its IDL name and delegates to the string overload. For
        /// example, typeof(PoseRPY) becomes "ALVETRO::Geometry::PoseRPY". Returns null after an
        /// error box when the type has no entry.
        /// </summary>
        public IRenriNixDDSSubscriber SubscribeTo(string topicName, System.Type topicType)
        {
            if (!supportedTypes.ContainsKey(topicType))
            {
                EMessageBox.ShowError($"Topic of type {topicType} is current unsupported!", "Unsupported type");
                return null;
            }

            return SubscribeTo(topicName, supportedTypes[topicType]);
        }

        public IRenriNixDDSSubscriber SubscribeTo(string topicName, string typeName)
        {
            // The name is checked against the dictionary values, so only the exact IDL spelling is
            // accepted.
            if (!supportedTypes.ContainsValue(typeName))
            {
                EMessageBox.ShowError($"Topic of type {typeName} is current unsupported!", "Unsupported type");
                return null;
            }

            // Returns null, with no message, when discovery already reports a reader with both the
            // same topic name and the same type name. This keeps a second subscriber from being
            // created for the same topic and type.
            if (GetAllSubscribers().Where(s => s.TopicName == topicName && s.TopicType == typeName).FirstOrDefault() != null)
            {
                return null;
            }

            IRenriNixDDSSubscriber ddsSub = null;
            // Every name in supportedTypes has a case here. Most map to a dedicated subscriber
            // class, while the four NaviScanOutput types share the generic ThreadHandledSubscriber
            // with no-loss reader QoS.
            switch (typeName)
            {
                case "ALVETRO::Sensor::PointCloud":
                    ddsSub = new DDSLaserSub(Node, topicName);
                    break;
                case "ALVETRO::Sensor::Camera::EncodedImage":
                    ddsSub = new DDSImageSub(Node, topicName);
                    break;
                case "ALVETRO::Sensor::Fls":
                    ddsSub = new DDSFlsSub(Node, topicName);
                    break;
                case "ALVETRO::Geometry::PoseRPY":
                    ddsSub = new DDSCrpSub(Node, topicName);
                    break;
                case "ALVETRO::Status::VehicleAlarm":
                    ddsSub = new DDSAlarmSub(Node, topicName);
                    break;
                case "ALVETRO::Status::VehicleProgression":
                    ddsSub = new DDSProgressionSub(Node, topicName);
                    break;
                case "ALVETRO::Status::VehicleStatus":
                    ddsSub = new DDSStatusSub(Node, topicName);
                    break;
                case "ALVETRO::Status::VehicleEvent":
                    ddsSub = new DDSEventSub(Node, topicName);
                    break;
                case "ALVETRO::NaviScanOutput::CommonInstrumentData_t":
                    ddsSub = new ThreadHandledSubscriber<IDL.ALVETRO.NaviScanOutput.CommonInstrumentData_t>(Node, new global::DDS.QoS.NoLossDataReaderQosSettings(), topicName);
                    break;
                case "ALVETRO::NaviScanOutput::ScanV4_t":
                    ddsSub = new ThreadHandledSubscriber<IDL.ALVETRO.NaviScanOutput.ScanV4_t>(Node, new global::DDS.QoS.NoLossDataReaderQosSettings(), topicName);
                    break;
                case "ALVETRO::NaviScanOutput::Scan_t":
                    ddsSub = new ThreadHandledSubscriber<IDL.ALVETRO.NaviScanOutput.Scan_t>(Node, new global::DDS.QoS.NoLossDataReaderQosSettings(), topicName);
                    break;
                case "ALVETRO::NaviScanOutput::Pipe_t":
                    ddsSub = new ThreadHandledSubscriber<IDL.ALVETRO.NaviScanOutput.Pipe_t>(Node, new global::DDS.QoS.NoLossDataReaderQosSettings(), topicName);
                    break;
                case "ALVETRO::Status::StringStatus":
                    ddsSub = new DDSTestStringSub(Node, topicName);
                    break;
                default:
                    return null;
            }

            // Each constructor in the switch starts listening itself (they call Start or Setup),
            // so the returned subscriber is already active.
            return ddsSub;
        }

        public List<EDataWriterInfo> GetPublishersForTopic(string topic)
        {
            return Discovery.GetPublishersForTopic(topic);
        }

        public List<EDataReaderInfo> GetAllSubscribers()
        {
            // Delegates with an empty topic string; the meaning of that filter is up to
            // Discovery.GetSubscribersForTopic.
            return GetSubscribersForTopic("");
        }

        public List<EDataReaderInfo> GetSubscribersForTopic(string topic)
        {
            return Discovery.GetSubscribersForTopic(topic);
        }

        public List<EParticipantInfo> GetParticipants()
        {
            return Discovery.GetParticipants();
        }

        /// <summary>
        /// Null-conditional calls, so disposing works even if the constructor left either field
        /// unset.
        /// </summary>
        public void Dispose()
        {
            Discovery?.Dispose();
            Node?.Dispose();
        }
    }
}
