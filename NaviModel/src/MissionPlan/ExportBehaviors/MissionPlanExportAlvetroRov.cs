/*
 * Exports the owning mission in an action format. The user picks a target path first, and
 * cancelling returns before anything is written. The owner is then cast to Mission and saved
 * through ActionFormat, and a ready message follows. Abort passes the same filters and folder key
 * to Mission.AbortWithEmptyFile.
 */
using Alvetro.Utils;
using System.Linq;

namespace NaviModel.MissionPlan.ExportBehaviors
{
    public class MissionPlanExportAlvetroRov : IMissionPlanExport
	{
		private NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();

		public MissionPlanExportAlvetroRov(ENMSelectable o) { owner.Target = o; }

		public string[] GetFilters()
		{
			return new[]{
				"Mission (.m3)|*.m3",
				"All Files (*.*)|*.*"};
		}

		public void OnExport()
		{
			var fileName = EFile.saveFileDialog(string.Join("|", GetFilters()), GlobalSingleton.DataModel.ExportPath, "missionfolder", "upload"); if (fileName == null) return;
			var mp = owner.Target as Mission;
			ActionFormat.savemission_as_actionformat(mp, fileName);
			EUtil.showFileReadyMessage(fileName, "Save Mission");
		}

		public void Abort()
		{
			Mission.AbortWithEmptyFile(GetFilters(), "missionfolder");
		}
	}
}
