/*
 * Contract for a named item that also reports whether it is visible.
 */
namespace NaviModel.ActionItems
{
    public interface IActionItem
    {
        string Name { get; }
        bool IsVisible { get; }
    }
}
