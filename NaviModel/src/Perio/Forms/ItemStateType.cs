/*
 * Item state levels, from Disabled through Ok and Warning to Error.
 */
namespace NaviModel.Perio.Forms
{
    public enum ItemStateType
    {
        Disabled,
        Ok,
        Warning,
        Error,
    }
}
