/*
 * Owner of a TIN filter that also reports an integer dirty code.
 */
namespace NaviModel
{
    public interface ITinFilterOwner
    {
        ITinFilter getFilter();
        int getDirtyCode();
    }
}
