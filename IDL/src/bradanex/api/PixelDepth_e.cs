/*
 * Pixel bit depths; an unset value reads as 8-bit, which is zero.
 */
namespace IDL.bradanex.api
{
    public enum PixelDepth_e
    {
        PIXEL_DEPTH_8 = 0,
        PIXEL_DEPTH_12 = 1
    }
}
