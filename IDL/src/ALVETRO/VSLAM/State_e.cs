/*
 * VSLAM run states; zero, the enum default, means not yet initialized.
 */
namespace IDL.ALVETRO.VSLAM
{
    public enum State_e
    {
        NOT_INITIALIZED = 0,
        RECORD = 1,
        START = 2,
        STOP = 3,
        PAUSE = 4
    }
}
