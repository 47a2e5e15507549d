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
			base.GetActions(ac);
			// Actions are added after the base ones, so D, E and F follow whatever the base class
			// provides.
			ac.Add("D", programFeatures.NAVIMODEL, ()=> GlobalSingleton.LogMessage("D"));
			ac.Add("E", programFeatures.NAVIMODEL, ()=> GlobalSingleton.LogMessage("E"));
			ac.Add("F", programFeatures.NAVIMODEL, ()=> GlobalSingleton.LogMessage("F"));
		}


		static public void s_onClassDEF()
		{
			new ClassDEF().addToProject();
		}

	}
}
