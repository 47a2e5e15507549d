/*
 * PPS states; zero, the enum default, means PPS_NOT_ACTIVE, and the others report PPS status.
 */
namespace IDL.bradanex.api
{
    public enum PPSState_e
    {
        PPS_NOT_ACTIVE = 0,
        PPS_WORKING = 1,
        PPS_NOT_RELIABLE = 2,
        PPS_SIGNAL_ONLY = 3,
        PPS_TIMETAG_ONLY = 4,
        PPS_INITIALIZATION = 5
    }
}
