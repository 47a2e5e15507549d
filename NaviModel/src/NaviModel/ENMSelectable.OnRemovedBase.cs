namespace NaviModel
{
    public partial class ENMSelectable
    {
        /// <summary>
        /// The steps a node takes when it leaves with its project (its attributes and its live data go) for a node
        /// that stays, as the data model when a project closes. The project is not marked changed.
        /// </summary>
        public void OnRemovedBase()
        {
            OnRemoved(RemoveEvents.RemoveBecauseOfProjectClose);
        }
    }
}
