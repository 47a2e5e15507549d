/*
 * Partial DataModel code behind the log-window console and the menu actions that attach external
 * data sources to the model tree. The connect methods get a folder, connection string or login,
 * either from the user or from current settings. They then reuse the existing node of the matching
 * type if there is one, or else create it, attach it under this model and select it. The
 * project-path helpers decide whether a file lies under the project folder by comparing
 * lower-cased path prefixes. logWindowCommand dispatches a typed command through a long if/else
 * chain. Branches that return stop there; the rest fall through to plugin commands and then to the
 * base handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro;
using Alvetro.Common;
using SelroNor;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Common.ESerializer;
using HIPS_IO;
using Alvetro.Utils;
using static SelroNor.NEDBAccess;
using Alvetro.DBIO;
using System.IO.Compression;
using System.Management;
using Alvetro.MGeodesy.Definitions;
using static CaltaTec.ECamera;
using static CaltaTec.GLParameters;
using NaviModel.ProjectStyles;

using Alvetro.Common.Model;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Utils;
using System.Drawing;
using NaviModel.Ixrario;
using System.Reflection;

using Google.Protobuf.WellKnownTypes;

namespace NaviModel {
	public partial class DataModel : ENMSelectable, SelroNor.IDocument, IDrawRoot, IObjectFactory, IGraphicsErrorListener, IListener, AsciiExportForm.ErrorListener, ECrashLog.Method.ObjectFormater {
		public void OnVideoMessage(string sMessage) {
			GlobalSingleton.LogMessage(sMessage);
		}
		/// <summary>
		/// Logs the message and then raises an assertion through LogAssert with a fixed identifier,
		/// so a problem is both logged and asserted.
		/// </summary>
		public void OnProblem(string sMessage) {
			GlobalSingleton.LogMessage(sMessage);
			LogAssert(false, 0x35D4317);
		}
		/// <summary>
		/// Adds this class's console commands first and then calls the base, so the inherited help
		/// entries are listed after these.
		/// </summary>
		public override void logWindowHelp(List<ENMSelectable.logHelpItem> Lines) {
			Lines.Add(new ENMSelectable.logHelpItem("kp <kp>", "Move camera target to <kp>, requires runline."));
			Lines.Add(new ENMSelectable.logHelpItem("ca z <value>", "Camera Zoom <value> cm from target."));
			Lines.Add(new ENMSelectable.logHelpItem("ca m <vx> <vy> <vz>", "Camera Move vx,vy,vz cm."));
			Lines.Add(new ENMSelectable.logHelpItem("ca t <vx> <vy> <vz>", "Camera Move to vx,vy,vz cm."));
			Lines.Add(new ENMSelectable.logHelpItem("ca r <rx> <vy>", "Camera Rotate rx,ry degrees."));
			Lines.Add(new ENMSelectable.logHelpItem("clear", "Clear log window"));
			Lines.Add(new ENMSelectable.logHelpItem("neconnect [DSN]", "Connect to NaviEdit, optionally using an other DSN"));
			base.logWindowHelp(Lines);
		}

		/// <summary>
		/// Non-interactive connect that uses the currently configured database login. Every
		/// failure, whether from the login lookup or from NEFolder construction, is caught and
		/// written only to the crash log, so nothing pops up.
		/// </summary>
		public void onConnectToNaviEdit_CurrentServerSilently() {
			try {
				// Passes false here, unlike the interactive onConnectToNaviEdit which passes true.
				// A missing feature is reported to both the log window and the crash log before
				// returning.
				if (!CheckProgramFeature(false, programFeatures.ConnectToNaviEdit))
				{
					GlobalSingleton.LogError("Skipping connection to NaviEdit, no dongle.");
					ECrashLog.sLogMessage("Skipping connection to NaviEdit, no dongle.");
					return;
				}
				DbLogin login = NEDBAccess.GetNaviEditCurrentDbLogin();
				ECrashLog.sLogMessage("Using current NaviEdit database '" + login.SQLDataBase + "' on server '"+ login.SQLServerName +"'");
				NEFolder newNEFolder = new NEFolder(login);
				this.addNaviEditDatabase(newNEFolder);
			} catch (Exception e) {
				ECrashLog.sLogMessage("Couldn't connect to NaviEdit. " + e.Message);
			}
		}
		/// <summary>
		/// Interactive connect that shows a NaviEditDatabaseSelect dialog and builds a DbLogin from
		/// the fields the user entered.
		/// </summary>
		public void onConnectToNaviEdit() {
			if (!CheckProgramFeature(true, programFeatures.ConnectToNaviEdit)) {
				return;
			}
			NaviEditDatabaseSelect dia;
			// Constructing the dialog can itself throw, for example while it lists servers. That
			// case is shown as an error box and no dialog is opened.
			try {
				dia = new NaviEditDatabaseSelect();
			} catch(Exception e) {
				EMessageBox.ShowError("Error connecting to NaviEdit: " + e.Message, "Connect to NaviEdit");
				return;
			}
			AutoForm af = new AutoForm(dia, "Connect to NaviEdit", 440);
			// Returns without side effects when the user cancels the dialog.
			if (!af.ShowDialog(GlobalSingleton.MF)) {
				return;
			}
			try {
				NEFolder newNEFolder = new NEFolder(new DbLogin {
					auth = dia.auth, 
					SQLServerName = dia.server, 
					SQLDataBase = dia.database,
					userName = dia.username,
					passWord = dia.password
				});
				addNaviEditDatabase(newNEFolder);
			} catch (Exception e) {
				EMessageBox.ShowError(e.Message, "Connect to NaviEdit");
			}
		}
		/// <summary>
		/// Keeps a single NaviEditRoot under the model, creating it on first use, and appends each
		/// new database folder under it. The new folder, not the root, is selected afterwards.
		/// </summary>
		private void addNaviEditDatabase(NEFolder t) {
			NaviEditRoot naviEditRoot = getSelectable<NaviEditRoot>();
			if (naviEditRoot == null) {
				naviEditRoot = new NaviEditRoot();
				AddChild(naviEditRoot);
			}
			naviEditRoot.AddChild(t);
			Select(t);
		}

		/// <summary>
		/// Seeds the folder picker with the first of two installation data folders. If the first
		/// does not exist, the second is offered even when it does not exist either.
		/// </summary>
		public void onConnectToCaris() {
			string fn = null;
			fn = "C:\\CARIS\\HIPS\\71\\HDCS_Data";
			if (!System.IO.Directory.Exists(fn)) {
				fn = "C:\\CARIS\\HIPS(x64)\\71\\HDCS_Data";
			}
			fn = EUtil.GetUserFolder("Select path of CARIS data. Folder will be recursively searched for HIPS projects.", "Connect to CARIS HIPS", "HipsPath", fn);
			// A null result means the user cancelled the folder dialog.
			if (fn == null) {
				return;
			}
			this.connectToCaris(fn);
		}
		/// <summary>
		/// Returns false when the library is unavailable, or when a fresh CarisRoot finds zero
		/// projects under fn. In that case the empty root is discarded and never added to the tree.
		/// </summary>
		public bool connectToCaris(string fn) {
			if (!HipsIO.isAvailable()) {
				EMessageBox.ShowError("Unable to find installation", "CARIS");
				return false;
			}
			CarisRoot dmr = getSelectable<CarisRoot>();
			// An existing root is reused, and the call returns true whatever number of projects
			// this call added.
			if (dmr != null) {
				dmr.addProjects(fn);
				dmr.Refresh();
				return true;
			}
			dmr = new CarisRoot();
			int cnt = dmr.addProjects(fn);
			if (cnt == 0) {
				return false;
			}
			AddChild(dmr);
			Refresh(this);
			Select(dmr);
			return true;
		}

		public bool projectExists() {
			return File.Exists(_projectFilePath);
		}
		/// <summary>
		/// Case-insensitive prefix test. For example, fn "C:\Proj\A\x.las" with project folder
		/// "c:\proj\a" lower-cases both sides and returns true. When the folder lookup yields "",
		/// every non-empty fn counts as inside.
		/// </summary>
		public bool fileIsInsideProject(string fn) {
			if (string.IsNullOrEmpty(fn)) {
				return false;
			}
			if (!this.projectExists()) {
				return false;
			}
			string projFolder = this.getProjectFolder() ?? "";
#pragma warning disable S3447 // "String.StartsWith" calls should include a StringComparison
			return fn.ToLower().StartsWith(projFolder.ToLower());
#pragma warning restore S3447 // "String.StartsWith" calls should include a StringComparison
		}

		/// <summary>
		/// Null, or no project file on disk, gives false, the same as fileIsInsideProject. A file
		/// is only "external" when a project exists and the file lies outside its folder.
		/// </summary>
		public bool fileIsExternalFromProject(string fn) {
			if (fn == null) return false;
			if (!this.projectExists()) return false;
			return !fileIsInsideProject(fn);
		}

		/// <summary>
		/// Any exception from the project style is swallowed, and an empty string is returned in
		/// its place.
		/// </summary>
		public string getProjectFolder() {
			try {
				return ProjectStyle.GetProjectFolder();
			} catch (Exception) {
			}
			return "";
		}

		/// <summary>
		/// Static variant that goes through the global model. It returns a fixed fallback folder
		/// both when no project file path is set and when any step throws.
		/// </summary>
		public static string getProjectPath() {
			string o;
			try {
				if (GlobalSingleton.DataModel._ProjectFilePath == "") {
					o = "C:\\ALVETRO\\Distribute";
				} else {
					o = GlobalSingleton.DataModel.ProjectStyle.GetProjectFolder();
				}
			} catch {
				return "C:\\ALVETRO\\Distribute";
			}
			return o;
		}


		public void onConnectToStarfix() {
			if (!CheckProgramFeature(true, programFeatures.ConnectToStarfix)) {
				return;
			}
			// Both branches assign the same default, so the picker is always seeded with that one
			// folder.
			string fn = null;
			fn = "C:\\Starfix";
			if (!System.IO.Directory.Exists(fn)) {
				fn = "C:\\Starfix";
			}
			fn = EUtil.GetUserFolder("Select path of Starfix projects. Folder will be recursively searched for Pos files.", "Connect to Starfix", "StarfixPath", fn);
			if (fn == null) {
				return;
			}
			connectToStarfix(fn);
		}

		/// <summary>
		/// A null, empty or whitespace-only string cancels. An existing AzureConnection is given
		/// the new string instead of creating a second node.
		/// </summary>
		public void onConnectToAzureStorage() {
			string connectionString = EUtil.GetUserString("Connection string to Azure storage", "Azure storage access");
			if (string.IsNullOrWhiteSpace(connectionString)) {
				return;
			}
			AzureConnection azureCon = getSelectable<AzureConnection>();
			if (azureCon != null) {
				azureCon.EstablishedConnection(connectionString);
				return;
			}
			azureCon = new AzureConnection(connectionString);
			AddChild(azureCon);
			Refresh(this);
			Select(azureCon);
		}

		/// <summary>
		/// Used when a stored folder is re-opened. A missing folder prompts the user for a
		/// replacement.
		/// </summary>
		public void onConnectToStarfix(string folder) {
			if (!CheckProgramFeature(true, programFeatures.ConnectToStarfix)) {
				return;
			}
			if (folder == null) {
				return;
			}
			if (!System.IO.Directory.Exists(folder)) {
				folder = EUtil.GetUserFolder("Folder, " + folder + ", does not exist \n Select a new path of Starfix projects. Folder will be recursively searched for Pos files.", "Connect to Starfix ", "StarfixPath", folder);
			}
			// Cancelling the replacement prompt removes any existing StarfixRoot from the EProject
			// node, so a stale source does not stay in the tree.
			if(folder == null) {
				StarfixRoot dmr = GlobalSingleton.DataModel.getSelectable<StarfixRoot>();
				if(dmr != null)
					GlobalSingleton.DataModel.getSelectable<EProject>().RemoveChild(dmr);
				return;
			}
			connectToStarfix(folder);
		}

		/// <summary>
		/// Same reuse-or-create logic as connectToCaris, but with no availability check. A new root
		/// with zero projects is not attached and false is returned.
		/// </summary>
		private bool connectToStarfix(string fn) {
			StarfixRoot dmr = getSelectable<StarfixRoot>();
			if (dmr != null) {
				dmr.addProjects(fn);
				dmr.Refresh();
				return true;
			}
			dmr = new StarfixRoot();
			int cnt = dmr.addProjects(fn);
			if (cnt == 0) {
				return false;
			}
			AddChild(dmr);
			Refresh(this);
			Select(dmr);
			return true;
		}

		/// <summary>
		/// Disposes the SyncRoot before detaching it from its parent, if it has one. Returns true
		/// whether or not a SyncRoot was found.
		/// </summary>
		public bool DisconnectFromSync() {
			SyncRoot? dmr = getSelectable<SyncRoot>();
			if (dmr != null) {
				dmr.Dispose();
				dmr.m_Parent?.RemoveChild(dmr);

				return true;
			}
			return true;
		}

		/// <summary>
		/// Returning true ends handling here. Branches without a return fall through to
		/// firePluginCommand and then to the base handler.
		/// </summary>
		public override bool logWindowCommand(string command, ENMSelectable.logWindowParams param) {
			// Toggles timer timing output or shows timing histograms. It always returns false, so
			// plugins and the base class never see "debug".
			if(command == "debug") {
				string cmd = param.asArray().FirstOrDefault();
				if (cmd != null) {
					if (cmd == "ontimer")
						OnTimerTimingDebug = !OnTimerTimingDebug;
					if (cmd == "timing")
						onShowTimingHistograms();
				}
				return false;
			} else if (command == "edl") {
				// Turns the EDL setting on only; nothing here turns it off again. The view is then
				// updated so the change shows at once.
				GlobalSingleton.glp.StaticPar.EdlEnabled = true;
				GlobalSingleton.glp.updateView();
				return true;
			} else if (command == "workspace") {
				GlobalSingleton.MF.onWorkspace();
				return true;
			} else if (command == "mergepics") {
				// No return here, so the command continues on to the plugin and base handlers.
				onMergePics();
			} else if (command == "robotstatus") {
				onRobotStatus();
				return true;
			} else if (command == "kml") {
				NMKml.onKml();
				return true;
			} else if (command == "designer") {
				onDesigner();
				return true;
			} else if (command == "testproperty") {
				AutoForm af = new AutoForm(new testPropertyForm(), "TEST", 300);
				af.ShowDialog();
				return true;
			} else if (command == "filetest") {
				System.IO.StreamWriter sw = EFile.writeFile("c:\\temp\\filetest.txt");
				sw.WriteLine("TEST");
				return true;
			} else if (command == "donglerelease") {
				AlvetroLock.releaseDongles();
				return true;
			} else if (command == "testlzw") {
				onTestLZW();
			} else if (command == "threadstat") {
				// OnJobTick fills the list with per-job tick info. The same list is cleared and
				// reused between the draw command manager and the background manager.
				List<ECmdManager.tickInfo> tt = new List<ECmdManager.tickInfo>();
				GlobalSingleton.glp.m_DrawCmds.OnJobTick(tt);
				GlobalSingleton.LogMessage("DRAW THR: TC=" + GlobalSingleton.glp.m_DrawCmds.WorkerThreadCount().ToString() + " QZ=" + GlobalSingleton.glp.m_DrawCmds.queueSize().ToString());
				foreach (ECmdManager.tickInfo t in tt) {
					GlobalSingleton.LogMessage(t.ToString());
				}
				tt.Clear();
				GlobalSingleton.CmdManager.OnJobTick(tt);
				GlobalSingleton.LogMessage("BG THR: TC=" + GlobalSingleton.CmdManager.WorkerThreadCount().ToString() + " QZ=" + GlobalSingleton.CmdManager.queueSize().ToString());
				foreach (ECmdManager.tickInfo t in tt) {
					GlobalSingleton.LogMessage(t.ToString());
				}
				return true;
			} else if (command == "run" && param.Length > 0) {
				// The script runs on a new thread so the console does not block. If param[0] is
				// not an existing file, "scripts\<name>.nmscr" is tried. For example, "run survey"
				// runs "scripts\survey.nmscr" when that file exists.
				new System.Threading.Thread(() => {
					string fn = param[0];
					if (!File.Exists(param[0])) {
						if (File.Exists("scripts\\" + param[0] + ".nmscr")) {
							fn = "scripts\\" + param[0] + ".nmscr";
						}
					}
					NMScripting sc = new NMScripting();
					sc.run(fn);
				}).Start();
				return true;
			} else if (command == "debugrun") {
				// Only the first returned object is printed, line by line, through printObject.
				object[] o = RuntimeExecute.run(param[0]);
				if (o.Length > 0) {
					foreach (string l in RuntimeExecute.printObject(o[0])) {
						GlobalSingleton.LogMessage(l);
					}
				}
				return true;
			} else if (command == "drop") {
				// Treats the parameters as file paths dropped onto the model, passing false as the
				// second argument.
				OnDragDrop(param.asArray(), false);
				return true;
			} else if (command == "addobj" && param.Length == 1) {
				return addObject(param[0]);
			} else if (command == "clear") {
				GlobalSingleton.MF._LogWindow.Clear();
				return true;
			} else if (command == "swdongle") {
				if (param.Length == 0) {
					GlobalSingleton.LogMessage("Dongle PC Code: " + AlvetroLock.GetPCNumber().ToString());
					return true;
				} else if ((param.Length == 1) && (param[0] == "test")) {
					GlobalSingleton.LogMessage("Dongle PC Code: " + AlvetroLock.GetPCNumber().ToString() + " Status: " + (AlvetroLock.softdongleError ?? "OK"));
					return true;
				} else if (param.Length == 3) {
					// Each integer is parsed separately. The first failure is logged and the
					// command still returns true, so a bad value never reaches
					// CreateExceptionFile.
					int code1, code2, licence;
					if (!int.TryParse(param[0], out code1)) {
						GlobalSingleton.LogMessage("code1 is not a number");
						return true;
					}
					if (!int.TryParse(param[1], out code2)) {
						GlobalSingleton.LogMessage("code2 is not a number");
						return true;
					}
					if (!int.TryParse(param[2], out licence)) {
						GlobalSingleton.LogMessage("licence is not a number");
						return true;
					}
					if (AlvetroLock.CreateExceptionFile((int)AlvetroLock.GetPCNumber(), code1, code2, licence, 1)) {
						GlobalSingleton.LogMessage("Exception added, please restart NaviModel");
						return true;
					} else {
						GlobalSingleton.LogMessage("Failed to create exception");
						return true;
					}
				} else {
					return false;
				}
			} else if (command == "donglecheck") {
				// Logs every key found in the startup folder. The OK lines come from the aggregate
				// GetDonglePermissionsForAllKeys result, not from the per-key flags.
				bool Pipe = false;
				bool SCAN = false;
				foreach (AlvetroLock.key k in AlvetroLock.getAllKeys(System.Windows.Forms.Application.StartupPath)) {
					var p = AlvetroLock.GetDonglePermissions(k);
					Pipe |= p.Pipe;
					SCAN |= p.SCAN;
					GlobalSingleton.LogMessage(k.ToString());
				}
				var keyPermisssions = AlvetroLock.GetDonglePermissionsForAllKeys(System.Windows.Forms.Application.StartupPath);
				if (keyPermisssions.Pipe) {
					GlobalSingleton.LogMessage("Pipe OK");
				}
				if (keyPermisssions.SCAN) {
					GlobalSingleton.LogMessage("S-CAN OK");
				}
				if (keyPermisssions.MOVE3) {
					GlobalSingleton.LogMessage("MOVE3 OK");
				}
				return true;
			} else if (command == "dbsurstat") {
				// Builds a space-separated ID list; three maps would print as "Maps: [3] 1 4 7".
				string ids = "";
				foreach (int t in DBNode.MapIDs) {
					ids += " " + t.ToString();
				}
				GlobalSingleton.LogMessage("Maps: [" + DBNode.MapIDs.Count.ToString() + "]" + ids);
				return true;
			} else if (command == "reflist") {
				// Walks object references from the global instance to total the reachable size and
				// object count. The walker is disposed once it has been reported.
				ReferenceWalker rw = new ReferenceWalker();
				rw.Walk(GlobalSingleton.instance);
				GlobalSingleton.LogMessage("Found: " + rw.foundSize.ToString() + " Bytes in " + rw.foundObjects.Count.ToString() + " objects");
				rw.Dispose();
				return true;
			} else if (command == "mem") {
				// Sub-commands are matched with separate if statements, not else-if; "mem" with no
				// parameter does nothing and returns true.
				if(param.Length > 0) {
					if (param[0] == "outofmem") {
						onTestCrashProgramOutOfMemory();
					}
					if(param[0] == "gc") {
						GlobalSingleton.LogMessage("Running GarbageCollection");
						GC.Collect();
					}
					if(param[0] == "stat") {
						ManagementObject mo = new ManagementObject("Win32_LogicalMemoryConfiguration.Name=\"LogicalMemoryConfiguration\"");
						if (mo != null) {
							// TotalPhysicalMemory is multiplied by 1024 before being formatted as
							// bytes, so it is treated as kilobytes. GetTotalMemory(false) reads
							// the managed heap size without forcing a collection.
							Int64 MemSize = Convert.ToInt64(mo["TotalPhysicalMemory"].ToString());
							Int64 MemBytes = GC.GetTotalMemory(false);
							GlobalSingleton.LogMessage("Total memory:      " + EUtil.Format((double)(MemSize * 1024), "bytes", 1));
							GlobalSingleton.LogMessage("Memory used:       " + EUtil.Format(MemBytes, "bytes", 1));
							// Any second parameter after "stat" adds a reference walk and lists
							// each large-object-heap object with its value.
							if (param.Length > 1) {
								ReferenceWalker rw = new ReferenceWalker();
								rw.Walk(GlobalSingleton.instance);
								GlobalSingleton.LogMessage("Reference walker:  " + EUtil.Format((double)rw.foundSize, "bytes", 1) + " in " + rw.foundObjects.Count.ToString() + " objects (" + rw.LOH_Objs.Count.ToString() + " on LOH)");
								foreach (var t in rw.LOH_Objs) {
									GlobalSingleton.LogMessage(t.Key.GetType().ToString() + " " + t.Value.ToString());
								}
							}
							foreach (string m in trackedObject.getStats()) {
								GlobalSingleton.LogMessage(m);
							}
						}
					}
					if(param[0] == "test2") {
						// Allocates 20,000,000 vectors and keeps them in a field, so the memory
						// stays reachable after the command returns.
						_testList = new Alvetro.Common.MGeometry.EVector3D[20000000];
						Random r = new Random();
						for (int i = 0; i < _testList.Length; i++) {
							_testList[i] = new Alvetro.Common.MGeometry.EVector3D(r.NextDouble(), r.NextDouble(), r.NextDouble());
						}
						GlobalSingleton.LogMessage("Done..");
					}
					if(param[0] == "tclass") {
						Tclass = new MEM_TEST();
					}
				}
				return true;
			} else if(command == "rec" && param.Length == 1) {
				if(param[0] == "start") {
					startRecording(true, true, false);
				}
				if(param[0] == "stop") {
					stopRecording(true);
				}
			} else if (command == "ed") {
				onEdgeDetectTest();
			} else if (command == "ed2") {
				onEdgeDetectTest2();
			} else if (command  == "imagetest") {
				string[] files = Directory.GetFiles(@"\\fileserver.example\data\DataSets\Internal_use_only\_TestData\NaviModel\Geotiff data\Sample survey\12092014 tif all", "*.tif");
				DateTime _start = DateTime.Now;
				for (int i = 0; i < files.Length; i++) {
					Image im = Image.FromFile(files[i]);
					double f = (DateTime.Now - _start).TotalSeconds;
					double g = (i + 1) / f;
				}
			} else if(command == "hough") {
				HoughTestForm hf = new HoughTestForm();
				hf.Show(GlobalSingleton.MF);
			} else if(command.ToLower().Contains("deeplearning")) {
				if (command.ToLower().Contains("off") || param.asArray().Any(x => x.Contains("off") || x.Contains("dis"))) {
					Alvetro.Utils.Recent.setBool("NaviSuiteDeepLearning", false);
					GlobalSingleton.LogMessage("NaviSuite Deep Learning is now disabled");

				}
				else {
					Alvetro.Utils.Recent.setBool("NaviSuiteDeepLearning", true);
					GlobalSingleton.LogMessage("NaviSuite Deep Learning is now enabled");
				}
				return true;
			} else if (command == "patchtest") {
				onPatchTest();
			} else if (command == "shift2") {
				// Runs every sign combination of the two offsets, four pairs, once with false and
				// once with true: eight calls in total.
				tryTelvevanTestTransformationWithShift(-1, -1, false);
				tryTelvevanTestTransformationWithShift(1, -1, false);
				tryTelvevanTestTransformationWithShift(1, 1, false);
				tryTelvevanTestTransformationWithShift(-1, 1, false);
				tryTelvevanTestTransformationWithShift(-1, -1, true);
				tryTelvevanTestTransformationWithShift(1, -1, true);
				tryTelvevanTestTransformationWithShift(1, 1, true);
				tryTelvevanTestTransformationWithShift(-1, 1, true);
			} else if(command == "texth") {
				// Renders a "{" in white on a black 20 by 100 bitmap using the main form's font
				// and saves it as a PNG.
				Bitmap canvas = new Bitmap(20, 100);
				Graphics g = Graphics.FromImage(canvas);
				g.FillRectangle(Brushes.Black, 0, 0, 300, 100);
				System.Windows.Forms.TextRenderer.DrawText(g, "{", GlobalSingleton.MF.Font, new Point(0, 0), System.Drawing.Color.White);
				canvas.Save("c:\\temp\\texth.png", System.Drawing.Imaging.ImageFormat.Png);
			} else if (command == "VelvorioConnectionTestStart") {
				try {
					// Loads RovBridge.dll from the install folder and looks up the test type by
					// name. An instance is created and started only while TestRobotForm.playing is
					// set. Load or start errors go to the alert center.
					var sAssemblies = System.IO.Path.Combine(EUtil.GetInstallFolder(), "RovBridge.dll");
					System.Type rovBridge = Assembly.LoadFile(sAssemblies).GetType("RovBridge.Velvorio.Test");
					if (TestRobotForm.playing) {
						TestRobotForm.iConnectionTestServer = Activator.CreateInstance(rovBridge) as TestRobotForm.IConnectionTest;
						TestRobotForm.iConnectionTestServer.StartTest();
					}
				} catch (Exception e) {
					Alvetro.Common.AlertCenter.AlertAbout.Error("517-975", e.Message);
				}
			}else if (command == "VelvorioConnectionTestStop") {
				// Ends and clears the running test instance, if any, so a later start creates a
				// fresh one.
				if (TestRobotForm.iConnectionTestServer != null) {
					TestRobotForm.iConnectionTestServer.EndTest();
					TestRobotForm.iConnectionTestServer = null;
				}
			} else if (command == "shift") {
				ReferenceSystem wgs84 = ReferenceSystem.WGS84;
				ReferenceSystem ed50 = ReferenceSystem.ED50;
				// Helmert transform between the WGS84 and ED50 ellipsoids, built from named
				// translation, rotation and scale parameters.
				CoordinateOperationMethod op2_toED50 = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.HelmertTransform(
					new List<CoordinateOperationMethod.opParam>() { new CoordinateOperationMethod.opParam((int)ParameterCode.x_axis_translation, 89.5),
						new CoordinateOperationMethod.opParam((int)ParameterCode.y_axis_translation, 93.8),
						new CoordinateOperationMethod.opParam((int)ParameterCode.z_axis_translation, 123.1),
						new CoordinateOperationMethod.opParam((int)ParameterCode.x_axis_rotation, 0),
						new CoordinateOperationMethod.opParam((int)ParameterCode.y_axis_rotation, 0),
						new CoordinateOperationMethod.opParam((int)ParameterCode.z_axis_rotation, 0.156),
						new CoordinateOperationMethod.opParam((int)ParameterCode.scale_difference, -1.249)
	}, wgs84.datum.ellipsoid, ed50.datum.ellipsoid);
				// toEDM and toUTM are the same transverse Mercator set-up, differing only in the
				// ellipsoid (ED50 and WGS84 respectively).
				CoordinateOperationMethod toEDM = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.TransverseMercator(0, 9, 0.9996, 500000, 0, ed50.datum.ellipsoid.invFlat, ed50.datum.ellipsoid.semiMajor, true);
				CoordinateOperationMethod toUTM = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.TransverseMercator(0, 9, 0.9996, 500000, 0, wgs84.datum.ellipsoid.invFlat, wgs84.datum.ellipsoid.semiMajor, true);
				// A WGS84 grid point is projected back to geographic, moved by the Helmert
				// transform, then projected onto the ED50 grid. Its height is reset to the input
				// value and it is stored as waypoint "ED50 D".
				EVector3D original = new EVector3D(420586.85, 6140802.986, 21.314);
				EVector3D toPhi = toUTM.projectBackward(original);
				EVector3D toWGS = op2_toED50.projectForward(toPhi);
				EVector3D toED50 = toEDM.projectForward(toWGS);
				toED50.z = 21.314;
				double rx = Math.Round(toED50.x * 100);
				double ry = Math.Round(toED50.y * 100);
				var WPED50 = new Waypoint(toED50);
				WPED50.EModel.Name = "ED50 D";
				WaypointFile WPFED50 = GlobalSingleton.DataModel.GetCurrentWaypointContainer(true);
				WPFED50.AddWayPoint(WPED50);
				WPFED50.Refresh();

				CoordinateOperationMethod toWGS84_1 = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.HelmertTransform(
					new List<CoordinateOperationMethod.opParam>() {
						new CoordinateOperationMethod.opParam((int)ParameterCode.x_axis_translation, -89.5),
						new CoordinateOperationMethod.opParam((int)ParameterCode.y_axis_translation, -93.8),
						new CoordinateOperationMethod.opParam((int)ParameterCode.z_axis_translation, -123.1),
						new CoordinateOperationMethod.opParam((int)ParameterCode.x_axis_rotation, 0.0),
						new CoordinateOperationMethod.opParam((int)ParameterCode.y_axis_rotation, 0.0),
						new CoordinateOperationMethod.opParam((int)ParameterCode.z_axis_rotation, -0.156),
						new CoordinateOperationMethod.opParam((int)ParameterCode.scale_difference, 1.249)
					}, ed50.datum, wgs84.datum);
				toWGS84_1.projectForward(toWGS);
				// This second parameter set takes a point the other way: from the ED50 grid back
				// to geographic, through this transform, and onto the WGS84 grid. The result is
				// added as waypoint "N62 as WGS" to the same container.
				CoordinateOperationMethod old = new Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.HelmertTransform(
					new List<CoordinateOperationMethod.opParam>() { new CoordinateOperationMethod.opParam((int)ParameterCode.x_axis_translation, -116.641),
						new CoordinateOperationMethod.opParam((int)ParameterCode.y_axis_translation, -56.931),
						new CoordinateOperationMethod.opParam((int)ParameterCode.z_axis_translation, -110.559),
						new CoordinateOperationMethod.opParam((int)ParameterCode.x_axis_rotation, 0.893),
						new CoordinateOperationMethod.opParam((int)ParameterCode.y_axis_rotation, 0.921),
						new CoordinateOperationMethod.opParam((int)ParameterCode.z_axis_rotation, -0.917),
						new CoordinateOperationMethod.opParam((int)ParameterCode.scale_difference, scale2ppm(0.99999648))}, ed50.datum.ellipsoid, wgs84.datum.ellipsoid);

				double x1 = ppm2scale(3.52);
				double x2 = scale2ppm(0.99999648);
				double x3 = ppm2scale(x2);
				EVector3D old50 = new EVector3D(420666.600, 6141007.070, 21.310);
				EVector3D pre1 = toEDM.projectBackward(old50);
				EVector3D pre2 = old.projectForward(pre1);
				EVector3D pre3 = toUTM.projectForward(pre2);
				var oldN62 = new Waypoint(new EVector3D(pre3.x, pre3.y, 21.314));
				oldN62.EModel.Name = "N62 as WGS";
				WPFED50.AddWayPoint(oldN62);
				WPFED50.Refresh();

				// Splitting gives thirteen fields. t advances once per read, so the five string
				// fields use indices 0 to 4 and Param1 to Param7 use indices 5 to 11. Those
				// numbers are parsed with the invariant culture.
				string[] strings = "EPSG:32632,\"32632 - UTM - WGS84 - Zone 32N (6 E TO 12 E)\",NEMR,WG84,UM,0,0,0,500000,0.9996,0,9,0".Split(',');
				int t = 0;
				string EPSGValue = strings[t++];
				string EPSGNumber = strings[t++];
				string Name = strings[t++];
				string Company = strings[t++];
				string DeltaBoulStri = strings[t++];
				double Param1 = 0, Param2 = 0, Param3 = 0, Param4 = 0, Param5 = 0, Param6 = 0, Param7 = 0;
				double.TryParse(strings[t++], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Param1);
				double.TryParse(strings[t++], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Param2);
				double.TryParse(strings[t++], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Param3);
				double.TryParse(strings[t++], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Param4);
				double.TryParse(strings[t++], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Param5);
				double.TryParse(strings[t++], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Param6);
				double.TryParse(strings[t++], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out Param7);
			}
			// Reached by every branch that did not return, and by unknown commands. A plugin that
			// handles the command stops the base handler from seeing it.
			if (firePluginCommand(command, param)) {
				return true;
			}

			return base.logWindowCommand(command, param); ;
		}
	}
}
