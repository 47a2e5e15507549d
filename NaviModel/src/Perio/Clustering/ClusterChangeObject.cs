/*
 * Describes one change to the cluster config. An add-or-update carries the object's serialized
 * XML, and a remove carries only its id and type. The private constructor leaves the two factory
 * methods as the only way to create one.
 */
using System;
using System.Xml.Linq;

namespace NaviModel.Perio.Clustering
{
    public sealed class ClusterChangeObject
    {
        public ClusterConfigActionType Action { get; private set; }
        public ClusterConfigDataType ObjectType { get; private set; }
        public Guid Id { get; private set; }
        public XElement Data { get; private set; }

        private ClusterChangeObject() { }

        public static ClusterChangeObject Produce_AddOrUpdate(IClusterSerializable obj)
        {
            // Returns null for a null object. A null left in the list passed to
            // ConfigGuard.RegisterConfigChanges throws there when its ObjectType is read.
            if (obj == null)
            {
                return null;
            }
            // Serialize runs once here, so Data is the object's state at this moment, and later
            // edits to the object are not included.
            XElement data = obj.Serialize();

            return new ClusterChangeObject()
            {
                Action = ClusterConfigActionType.AddOrUpdate,
                ObjectType = obj.ClusterType,
                Id = obj.Id,
                Data = data
            };
        }

        public static ClusterChangeObject Produce_Remove(Guid id, ClusterConfigDataType objectType)
        {
            // An empty id yields null instead of a removal.
            if (id == Guid.Empty)
            {
                return null;
            }

            return new ClusterChangeObject()
            {
                Action = ClusterConfigActionType.Remove,
                ObjectType = objectType,
                Id = id,
                Data = null
            };
        }
    }
}
