using Alvetro.Common.ESerializer;

namespace NaviModel.Event
{
    public partial class EventCollection
    {
        /// <summary>
        /// Fills this collection (its settings, event types and events) from an event collection
        /// file saved by the program; a file that is not one leaves the collection as it was.
        /// </summary>
        public void LoadEvents(string path)
        {
            ESerializer.Load(path, this, GlobalSingleton.DataModel);
        }
    }
}
