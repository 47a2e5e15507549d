using NaviModel.Event;
using System.IO;
using System.Linq;

namespace NaviModel.ProjectTree
{
    public partial class EventManager
    {
        /// <summary>
        /// Adds a collection owned by the project owner and kept in its own file in the project's
        /// event folder, so other users can load it; it becomes the active one.
        /// </summary>
        public EventCollection AddMultiUserEventCollection(string name, string description)
        {
            var ec = AddNewEventCollection(name, true);
            ec.EventCollectionOwner = EventCollection.ProjectOwner;
            ec.EventCollectionFilePath = Path.Combine(GetFolderPath(true), ec.EModel.Name + ".xml");
            ec.AddStaticValue("Description", description.Trim());
            return ec;
        }

        /// <summary>
        /// Sets on a loaded collection the dynamic values its events carry, so events logged into it
        /// later get the same values.
        /// </summary>
        public static void AddDynamicPropertiesToEventCollection(EventCollection ec)
        {
            var pairs = ec.GetEvents().SelectMany(ev => ev.GetDynamicNameKeyPairs()).GroupBy(p => p.Key).Select(g => g.First()).ToList();
            foreach (var pair in pairs)
                ec.AddDynamicValue(pair.Key, pair.Value);
        }
    }
}
