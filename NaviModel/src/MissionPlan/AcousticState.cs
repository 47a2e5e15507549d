/*
 * Acoustic link state: active, enabled without a link, or disabled.
 */
namespace NaviModel.MissionPlan
{
    public enum AcousticState
    {
        Active,
        EnabledButLinkNotEstablished,
        Disabled
    }
}
