/*
 * Wraps one ocean bottom node record so the ESerializer can store and restore its fields by name.
 * Serialize hands the serializer a getter, a setter and a key for each field, so the one method
 * serves both writing and reading. The serializer always works on the Dto this wrapper holds.
 */
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using IxbeLia.Dto;

namespace NaviModel
{
    /// <summary>
    /// Saves and loads one ocean bottom node (IxbeLia's OceanBottomNodeDto) in a project file, for
    /// the node lists of the deploy/recover mission steps and the OBN event type.
    /// </summary>
    public class OceanBottomNodeDtoSerializer : ESerializable
    {
        public OceanBottomNodeDto Dto { get; private set; }

        /// <summary>
        /// Starts with an empty node so the setters always have an object to write into.
        /// </summary>
        public OceanBottomNodeDtoSerializer()
        {
            Dto = new OceanBottomNodeDto();
        }

        public OceanBottomNodeDtoSerializer(OceanBottomNodeDto dto)
        {
            Dto = dto;
        }

        public static string s_GetTypeName() { return "OceanBottomNodeDto"; }
        public string GetTypeName() { return s_GetTypeName(); }

        public void Serialize(ESerializer ser)
        {
            // The lambdas capture this node, so values the serializer sets land on the same object
            // that Dto returns.
            var d = Dto;
            // The key strings name the fields in the stored data, so files already written can
            // only be read back while these keys stay the same.
            ser.SerializeGuid(() => d.Id, v => d.Id = v, "Id", d.Id);
            ser.SerializeDouble(() => d.X, v => d.X = v, "X", d.X);
            ser.SerializeDouble(() => d.Y, v => d.Y = v, "Y", d.Y);
            ser.SerializeDouble(() => d.Z, v => d.Z = v, "Z", d.Z);
            ser.SerializeDouble(() => d.ActualX, v => d.ActualX = v, "ActualX", d.ActualX);
            ser.SerializeDouble(() => d.ActualY, v => d.ActualY = v, "ActualY", d.ActualY);
            ser.SerializeDouble(() => d.ActualZ, v => d.ActualZ = v, "ActualZ", d.ActualZ);
            ser.SerializeString(() => d.Status, v => d.Status = v, "Status", d.Status);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
    }
}
