/*
 * Mirrors a chosen directory into the project's surveys. On every hundredth timer tick, if the
 * extension is ".db", the current survey children are copied and passed to a background task for
 * synchronization. Directory and extension are serialized and edited in the property grid, and the
 * static handler sets the directory on the manager that GetManager(true) returns.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel.Tools
{
	/// <summary>
	/// Keeps a directory in sync with the project, importing its files of the chosen type
	/// </summary>
	public class LiveFolderManager : ENMSelectable 
	{
		static public string s_GetTypeName() { return "LiveFolder"; }
		public override string GetTypeName() { return s_GetTypeName(); }

		protected override void getPropertyFlags(PropertyFlags pf) { pf.hasVisible = false; pf.hasName = false; }

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addCategory("Live Folder");
			dgc.addDirectory("Directory", "directory", "Set the directory which is going to be synchronized into the project");
			dgc.addString("Extension", "extension", "Set the file type");
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeString(ref directory, "Directory", directory);
			ser.SerializeString(ref extension, "Extension", extension);
		}

		public LiveFolderManager()
		{
		}

		private string directory = "";
		private string extension = "";

		public override bool OnTimer(int ticks)
		{
			// Fires on ticks 0, 100, 200 and so on.
			if (ticks % 100 == 0)
			{
				SynchronizeDirectory();
			}

			return false;
		}

		public void SynchronizeDirectory()
		{
			// This is an exact, case-sensitive match, so "db" or ".DB" does nothing.
			if (extension == ".db")
			{
				SynchDBFiles();
			}
		}

		private void SynchDBFiles()
		{
			SurveysManager surveyList = GlobalSingleton.DataModel.GetSurveyManager(false);
			if (surveyList == null)
			{
				return;
			}

			// The list is copied before the task starts, so the task works on this copy; Cast
			// throws if a child is not a DBSurvey.
			var dbList = surveyList.m_Children.Cast<DBSurvey>().ToList();
			Task.Factory.StartNew(() => DBSynchronizer.SynhronizeDBFiles(surveyList, dbList, directory));
		}

		public static void s_onLiveFolder(ENMSelectable.logWindowParams p)
		{
			var folder = EUtil.GetUserFolder("Specify directory", "Live Folder", "lastlivefolder", @"C:\temp");
			// A null result leaves the manager unchanged.
			if (folder == null) return;

			var liveFolderManager = GlobalSingleton.DataModel.GetManager<LiveFolderManager>(true);
			liveFolderManager.directory = folder;
		}
	}
}
