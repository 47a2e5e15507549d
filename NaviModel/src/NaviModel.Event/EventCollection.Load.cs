using Alvetro.Common.ESerializer;

namespace NaviModel.Event
{
    public partial class EventCollection
    {
        /// <summary>
        /// Fills this collection (its settings, event types and events) from an event collection
        /// file saved by the program; a file that is not one leaves the collection as it was.
        /// Without a project (nmcli) the types are made by the program's type table.
        /// </summary>
        public void LoadEvents(string path)
        {
            ESerializer.Load(path, this, (IObjectFactory)GlobalSingleton.DataModel ?? new TypeFactory());
        }

        class TypeFactory : IObjectFactory
        {
            static readonly Serialization.TypeSerializationService types = new Serialization.TypeSerializationService(new GlobalSingletonWrapper());
            public ESerializable CreateSerializable(string sTypeName, string guid = null) => types.CreateSerializable(sTypeName);
        }
    }
}
