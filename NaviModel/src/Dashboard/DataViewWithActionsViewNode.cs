using NaviModel.ActionItems;

namespace NaviModel
{
    /// <summary>
    /// A docked panel of live values (its KeyValueSelectable children) with a row of actions above
    /// them and another below; a subclass fills the actions and says which values to show.
    /// </summary>
    public abstract class DataViewWithActionsViewNode : ENMSelectable
    {
        protected Dashboard.DataViewWithActionsForm _form;

        private DataViewWithActionsViewModel viewModel;

        /// <summary>What the panel's window shows, made on first use.</summary>
        public DataViewWithActionsViewModel ViewModel => viewModel ?? (viewModel = new DataViewWithActionsViewModel(this));

        public static string s_GetTypeName() { return "DataViewWithActionsViewNode"; }

        public virtual void GetHeaderActions(ActionCollection ac) { }

        public virtual void GetFootActions(ActionCollection actionCollection) { }

        /// <summary>Lets the user choose the values the panel shows.</summary>
        protected virtual void AddLiveData() { }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            ac.Add("Add/Remove live data", AddLiveData);
        }
    }
}
