/*
 * Adds a selectable whose context menu appends entries A, B and C after the base entries, each
 * logging its own letter when chosen.
 */
using static NaviModel.DataModel;
using Alvetro.Common.BasicStructure;
using System.Windows.Forms;

namespace NaviModel
{
	class ClassABC : ENMSelectable
	{
		///////////////////////////////////////////////////////////////////////
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);

			items.Add("A");
			items.Add("B");
			items.Add("C");
		}
		///////////////////////////////////////////////////////////////////////
		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);

			// Each test post-decrements, so three is always taken off: a base result of 1 logs B
			// and returns -2, while 5 returns 2 for a subclass's own entries.
			if(nIndex-- == 0) GlobalSingleton.LogMessage("A");
			if(nIndex-- == 0) GlobalSingleton.LogMessage("B");
			if(nIndex-- == 0) GlobalSingleton.LogMessage("C");

			return nIndex;
		}

		static public void s_onClassABC()
		{
			new ClassABC().addToProject();
		}
	}
}
