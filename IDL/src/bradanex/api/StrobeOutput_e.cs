/*
 * Strobe output modes; an unset value reads as DISABLED, which is zero.
 */
namespace IDL.bradanex.api
{
    public enum StrobeOutput_e
    {
        DISABLED = 0,
        ENABLED = 1,
        CONTINUOUS = 2
    }
}
