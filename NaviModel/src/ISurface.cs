/*
 * Gridded surface with a cell size in cm and integer cells indexed by e and n.
 */
namespace NaviModel
{
    public interface ISurface
    {
        int CellSize_cm { get; }
        int getCell(int e, int n);
    }
}
