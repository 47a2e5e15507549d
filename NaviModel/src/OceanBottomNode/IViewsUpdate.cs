/*
 * Exposes one call, UpdateAllViews, for refreshing views.
 */
namespace NaviModel.OceanBottomNode
{
    public interface IViewsUpdate
    {
        void UpdateAllViews();
    }
}
