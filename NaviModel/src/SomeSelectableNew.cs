/*
 * Adds a selectable that offers actions A, B and C under the General feature after the base
 * actions; each action calls its own private handler, which logs the letter, so no menu index
 * arithmetic is needed.
 */
using static NaviModel.DataModel;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using CaltaTec;
using NaviModel.ActionItems;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
	class SomeSelectableNew : ENMSelectable
	{
		///////////////////////////////////////////////////////////////////////
		public override void GetActions(ActionCollection ac)
		{
			base.GetActions(ac);
			ac.Add("A", programFeatures.General, onA);
			ac.Add("B", programFeatures.General, onB);
			ac.Add("C", programFeatures.General, onC);
		}

		private void onA() { GlobalSingleton.LogMessage("A"); }
		private void onB() { GlobalSingleton.LogMessage("B"); }
		private void onC() { GlobalSingleton.LogMessage("C"); }

		static public void s_onSomeSelectableNew()
		{
				new SomeSelectableNew().addToProject();
		}
	}
}
