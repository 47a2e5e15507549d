using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    /// <summary>
    /// An ESerializable made of delegates, so an object's content can be saved to or loaded from a
    /// file of its own (ESerializer.Save/Load) with the object's own Serialize, SerializeList and
    /// GetTypeName, or with a serialize step written for that file. A null serializeList does
    /// nothing.
    /// </summary>
    public class ExternalFileSerializer : ESerializable
    {
        private readonly Action<ESerializer> serialize;
        private readonly Action<string, List<ESerializable>, bool> serializeList;
        private readonly Func<string> getTypeName;

        public ExternalFileSerializer(Action<ESerializer> serialize, Action<string, List<ESerializable>, bool> serializeList, Func<string> getTypeName)
        {
            this.serialize = serialize;
            this.serializeList = serializeList;
            this.getTypeName = getTypeName;
        }

        public void Serialize(ESerializer ser)
        {
            serialize(ser);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            serializeList?.Invoke(sListName, v, bSaving);
        }

        public string GetTypeName()
        {
            return getTypeName();
        }
    }
}
