/*
 * Synced view contract: a key, plus camera details read into and set from a passed CameraDetails.
 */
namespace NaviModel
{
    public interface SyncedView
    {
        string getSyncedViewKey();
        void getCameraDetails(CameraDetails cd);
        void setCameraDetails(CameraDetails cd);
    }
}
