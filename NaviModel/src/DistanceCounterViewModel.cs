
/*
 * A view model that adds nothing and only passes the node to its base.
 */
namespace NaviModel 
{
    public class DistanceCounterViewModel : DataViewWithActionsViewModel
    {
        public DistanceCounterViewModel(DataViewWithActionsViewNode v) : base(v)
        {
        }
    }

}
