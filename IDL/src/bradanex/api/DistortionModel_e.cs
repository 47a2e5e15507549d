/*
 * Lens distortion models; an unset value reads as EQUI, which is zero, not NONE.
 */
namespace IDL.bradanex.api
{
    public enum DistortionModel_e
    {
        EQUI = 0,
        RADTAN = 1,
        NONE = 2
    }
}
