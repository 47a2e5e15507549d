/*
 * Converts Fast DDS discovery records for participants, data readers and data writers into EMWCore
 * model types, copying the GUID and the name or topic strings. All three converters share ToGuid,
 * which rebuilds the native 16-byte GUID as a .NET Guid by way of its dotted hex string form.
 */
using EMWCore.Models;
using FastDDS;
using System;
using System.Linq;

namespace EMWFastDDS.Extensions
{
    public static class FastDDSDiscoveryExtensions
    {
        public static Guid ToGuid(this GUID_t guid)
        {
            // Combine prefix and entity ID to form the full 16-byte GUID
            string[] prefix = guid.guidPrefix.ToString().Split('.');
            string[] entity = guid.entityId.ToString().Split('.');

            // Join and sanitize (ensure 2-digit hex per byte)
            string hexGuid = string.Concat(prefix.Concat(entity).Select(hex =>
                Convert.ToByte(hex, 16).ToString("X2") // pad to 2 digits
            ));

            return Guid.Parse(hexGuid);
        }

        public static EMWCore.Models.EParticipantInfo ToEParticipantInfo(this ParticipantBuiltinTopicData info)
        {
            return new EParticipantInfo
            {
                Guid = info.guid.ToGuid(),
                Name = info.participant_name.to_string(),
            };
        }

        public static EDataReaderInfo ToDataReaderInfo(this SubscriptionBuiltinTopicData info)
        {
            return new EDataReaderInfo
            {
                Guid = info.guid.ToGuid(),
                TopicType = info.type_name.to_string(),
                TopicName = info.topic_name.to_string(),
            };
        }

        public static EDataWriterInfo ToDataWriterInfo(this PublicationBuiltinTopicData info)
        {

            return new EDataWriterInfo
            {
                Guid = info.guid.ToGuid(),
                TopicType = info.type_name.to_string(),
                TopicName = info.topic_name.to_string(),
            };
        }
    }
}
