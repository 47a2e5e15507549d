/*
 * Pixel layouts; RGB is 0 here but 1 in the camera PixelFormat_e, so integer casts between them
 * change meaning.
 */
namespace IDL.bradanex.api
{
    public enum PixelFormat_e
    {
        RGB = 0,
        BAYER_RGGB = 1
    }
}
