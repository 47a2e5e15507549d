/*
 * Overlay contract whose Dispose is declared here rather than inherited from IDisposable, so a
 * using statement cannot take it.
 */
namespace NaviModel.Photogrammetry.Interface
{
    public interface IOverlayWithPainter
    {
        void UpdateOverlay();
        void Dispose();
    }
}
