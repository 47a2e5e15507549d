/*
 * Extends ClassABC, keeping its A, B and C context menu, and adds actions D, E and F under the
 * General feature, each logging its letter.
 */
using static NaviModel.DataModel;
using Alvetro.Common.BasicStructure;
using NaviModel.ActionItems;

namespace NaviModel
{
	class ClassDEF : ClassABC
	{
		///////////////////////////////////////////////////////////////////////
		public override void GetActions(ActionCollection ac)
		{
			// Base actions go in first, so D, E and F follow them.
			base.GetActions(ac);
			ac.Add("D", programFeatures.General, ()=> GlobalSingleton.LogMessage("D"));
			ac.Add("E", programFeatures.General, ()=> GlobalSingleton.LogMessage("E"));
			ac.Add("F", programFeatures.General, ()=> GlobalSingleton.LogMessage("F"));
		}


		static public void s_onClassDEF()
		{
			new ClassDEF().addToProject();
		}

	}
}
