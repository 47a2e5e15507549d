/*
 * A separator action that is visible by default; SetVisible returns the same instance so calls can
 * be chained.
 */
namespace NaviModel.ActionItems
{
	public class ActionSeparator : IActionItem
	{
		public string Name { get; } = "----";
		public bool IsVisible { get; private set; } = true;

		public ActionSeparator SetVisible(bool isVisible)
		{
			this.IsVisible = isVisible;
			return this;
		}
	}
}
