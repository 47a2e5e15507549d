/*
 * Tracking states OK, Lost, Unknown and BandwidthIssues, numbered 0 to 3.
 */
namespace NaviModel.Photogrammetry
{
    public enum TrackingState
    {
        OK,
        Lost,
        Unknown,
        BandwidthIssues
    }
}
