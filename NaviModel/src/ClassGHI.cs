/*
 * Builds on ClassDEF and appends menu entries G, H and I, so the menu reads base entries, then A
 * to C, then G to I.
 */
using static NaviModel.DataModel;
using Alvetro.Common.BasicStructure;
using System.Windows.Forms;

namespace NaviModel
{
	class ClassGHI : ClassDEF
	{
		///////////////////////////////////////////////////////////////////////
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);

			items.Add("G");
			items.Add("H");
			items.Add("I");
		}
		///////////////////////////////////////////////////////////////////////

		public override int OnContextMenuCommand(int nIndex)
		{
			// ClassABC's override, reached through ClassDEF, has already taken off three, so a
			// remaining 0 means G; if that call returns 1, H is logged and -2 is returned.
			nIndex = base.OnContextMenuCommand(nIndex);

			if (nIndex-- == 0) GlobalSingleton.LogMessage("G");
			if (nIndex-- == 0) GlobalSingleton.LogMessage("H");
			if (nIndex-- == 0) GlobalSingleton.LogMessage("I");

			return nIndex;
		}
		
		
		static public void s_onClassGHI()
		{
				new ClassGHI().addToProject();
		}
	}
}
