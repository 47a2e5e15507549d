/*
 * Time source choices; an unset value reads as PPS, which is zero.
 */
namespace IDL.bradanex.api
{
    public enum TimeSource_e
    {
        PPS = 0,
        PTP = 1,
        NTP = 2,
        RTC = 3
    }
}
