using System.Linq;

namespace NaviModel
{
    public partial class ENMSelectable
    {
        /// <summary>
        /// Ends the loading of the sub-selectables read with this item (DataModel.LoadSelectable, as a remote
        /// loads an item from the master's project): they are told SerializationLoadingDone, as
        /// DataModel.OpenProject tells a loaded project. includeThis tells this item too, not only its
        /// sub-selectables; asProject sends it from the data model, as a project load does, else from this item.
        /// (The split into these two steps is this program's own.)
        /// </summary>
        public void LoadSubSelectables(bool includeThis, bool asProject)
        {
            object sender = asProject ? (object)GetDataModel() : this;
            if (includeThis)
                Notify(NotificationType.SerializationLoadingDone, sender);
            else
                foreach (var child in m_Children.OfType<ENMSelectable>().ToList())
                    child.Notify(NotificationType.SerializationLoadingDone, sender);
        }

        /// <summary>
        /// The step after an item and its children are loaded outside a project load: they get
        /// OnNewProjectLoaded, as SerializeFromXml gives a node re-read from the project file.
        /// </summary>
        public void PostLoadData()
        {
            Notify(NotificationType.OnNewProjectLoaded, null);
        }
    }
}
