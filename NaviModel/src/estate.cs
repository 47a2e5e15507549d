/*
 * Three-colour state with Yellow at zero, so the default value is Yellow.
 */
namespace NaviModel
{
    public enum estate
    {
        Yellow = 0,
        Green = 1,
        Red = 2,
    }
}
