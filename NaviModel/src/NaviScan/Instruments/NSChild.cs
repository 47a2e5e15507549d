/*
 * Child item exposing an integer sort id.
 */
namespace NaviModel.NaviScan.Instruments
{
    public interface NSChild
    {
        int GetSortId();
    }
}
