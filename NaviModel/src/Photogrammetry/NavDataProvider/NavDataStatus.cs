/*
 * Navigation data states, with NotSet first so an unassigned field of this type reads NotSet.
 */
namespace NaviModel.Photogrammetry.NavDataProvider
{
    public enum NavDataStatus
    {
        NotSet,
        Ready,
        ReceivingData,
        InvalidSettings,
        DataStopped,
        DataStale,
        Failing,
        Off
    }
}
