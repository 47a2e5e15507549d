/*
 * Image file encodings; an unset value reads as JPG, which is zero.
 */
namespace IDL.bradanex.api
{
    public enum ImageEncodingType_e
    {
        JPG = 0,
        TIF = 1
    }
}
