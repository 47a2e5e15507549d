/*
 * Runs an external nmpy tool that looks for a pipe in a chosen DTM survey, then loads the result
 * files it writes. execute asks the user for a survey, records its database file and a fresh
 * temporary output folder, and queues a command. That command starts the process, turns its
 * progress lines into callback values and logs any other output. onDone then imports the .dig and
 * .ept files from the output folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.nmpython {
	class TOPFromDTM {

		class Settings : AutoForm.Host {
			public NMReference<DBSurvey> sur = new NMReference<DBSurvey>();
			public void ExposeGui(AutoControl.Handler v) {
				AutoFormObjectSelecter.Selectable<DBSurvey>(v, "DTM", sur, "DTM", true);
			}
		}
		public static void s_onTOPFromDTM(ENMSelectable.logWindowParams parameters) {
			new TOPFromDTM().execute();
		}
		string dbfn;
		string targetdir;

		public void execute() {
			DBSurvey dtm = GlobalSingleton.DataModel.getDbSurvey("Find pipe");
			if (dtm == null) return;
			// Preselects the survey found by getDbSurvey. The dialog may replace it, or leave
			// none.
			var settings = new Settings { sur = { Target = dtm } };
			if (!new AutoForm(settings, "Find pipe")
				.ShowDialog(GlobalSingleton.MF))
				return;
			dtm = settings.sur.Target;
			if (dtm == null) return;

			this.dbfn = dtm.tree.db.FileName;
			// The folder name includes the current time, so each run writes into a separate
			// folder.
			targetdir = EUtil.getTempFolder($"TopFromDB {DateTime.Now.ToStringRR()}");
			findPipe();

		}

		void findPipe() {
			try {
				findPipe_risky();
			}
			catch (Exception e) {
				GlobalSingleton.LogError(e.Message);
			}

		}

		void findPipe_risky() {
			string exe = EUtil.GetInstallFolder() + @"\nmpy\nmpy.exe";
			// Both paths are wrapped in quotes so that paths containing spaces reach the tool as
			// single arguments.
			string args =
				$"ToPFromDTM --dtm \"{dbfn}\""
				+ $" -o \"{targetdir}\"";
			GlobalSingleton.CmdManager.Add("Find pipe", (object o, progressCallback cb) => run(exe, args, cb));
		}

		void run(string exe, string args, progressCallback cb) {
			new ProcessRunner(
				exe,
				args,
				(string s) => stdout(s, cb),
				(string s) => stderr(s, cb),
				onDone).run();
		}


		void stdout(string s, progressCallback cb) {
			if (s == null) return;
			string prog = "progress:";
			// A line such as "progress:0.5" reports 0.5 to the callback. If the number cannot be
			// parsed, nothing is reported, and other lines go to the log.
			if (s.StartsWith(prog)) {
				if (double.TryParse(s.Substring(prog.Length),
					System.Globalization.NumberStyles.Any,
					System.Globalization.CultureInfo.InvariantCulture,
					out double d)) {
					cb(d, null);
				}
			}
			else
				GlobalSingleton.LogMessage(s);
		}

		void stderr(string s, progressCallback cb) {
			GlobalSingleton.LogError(s);
		}

		void onDone(int exitcode) {
			// The exit code is not checked. The result depends only on which files exist in the
			// output folder.
			var fs = Directory.GetFiles(targetdir, "*.dig");
			if (fs.Length == 0)
			{
				// When no .dig file exists, the user sees an error and .ept files are not looked
				// for.
				EMessageBox.ShowError("No pipe found", "Find pipe");
				return;
			}
			GlobalSingleton.DataModel.OnDragDrop(fs);
			var eptFiles = Directory.GetFiles(targetdir, "*.ept");
			if (eptFiles.Length == 0)
			{
				// not found - nothing to show
				return;
			}
			GlobalSingleton.DataModel.OnDragDrop(eptFiles);
		}

	}
}
