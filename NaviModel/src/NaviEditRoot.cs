/*
 * Provides the NaviEdit node of the data tree and an import of dropped .sbd, .all and .kmall files
 * into NaviEdit. Dropped files go to a progress form whose worker thread runs the Multibeam
 * Interpreter once per file, one after another, into a database folder named after the start time.
 * The result is passed back through the main form's BeginInvoke. There the progress form is closed
 * and the outcome reported, and the tree folder whose label matches the folder name is selected if
 * found.
 */
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoForm;
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;

using Alvetro.Utils;

namespace NaviModel
{
	public class NaviEditRoot : ENMSelectable
	{
		/// <summary>
		/// Computed once during type initialization from the NaviEdit directory setting.
		/// </summary>
		public static string mbeInterpreter = GlobalSingleton.NaviModelOptions.GetGeneralSettings().m_sNaviEditDirectory + "\\bin\\Multibeam Interpreter.exe";

		public static void _GetDropActions(DropInfo di,DropActions da)
		{
			if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.ConnectToNaviEdit))
			{
				return;
			}
			// No drop action is offered when the feature is unavailable or the interpreter
			// executable is missing.
			if (!File.Exists(mbeInterpreter))
			{
				return;
			}
			var files = new List<EFileInfo>();
			foreach (EFileInfo fi in di.Files)
			{
				if (fi.Exists)
				{
					var extLower = fi.FileExtension;

					if (extLower == ".sbd" || extLower == ".all" || extLower == ".kmall")
					{
					    files.Add(fi);
					}
				}
			}
			da.Add(files, "Import to NaviEdit", ImportToNaviEdit);
		}
		static void ImportToNaviEdit(IEnumerable<EFileInfo> Files)
		{
			// The same timestamp string names the target database folder and is later matched
			// against tree labels to select the new folder.
			var nowString = DateTime.Now.ToStringGG();
			ProgressForm pf = new ProgressForm("Import SBD files", "Importing to SQL folder "+ nowString);
			pf.Show(GlobalSingleton.MF);
			// The order of this array must match the indices unpacked in doImportNaviEdit.
			pf.startWorker(doImportNaviEdit, new object[]{
				mbeInterpreter,
				nowString,
				Files.Select(x => x.fn).ToArray(),
			    pf
			});
		}
		
		/// <summary>
		/// Actual import to NaviEdit happens here in the worker thread.
		/// The code tries to not have anything thrown, since that is very unfriendly behavior in the Multibeam Interpreter (It often crashes to desktop 
		/// and dumps memory).
		/// </summary>
		internal static void doImportNaviEdit(object args, ProgressForm.ThreadInfo ti)
		{
			object[] iargs = args as object[];
			string mbeInterpreter = iargs[0] as string;
			string targetFolder = iargs[1] as string;
			var Files = iargs[2] as string[];
			var pf = iargs[3] as ProgressForm;

			string errorResult = null;
			try
			{
				for (int i = 0; i < Files.Length; i++)
				{
					// Cancellation is checked only between files; an interpreter process that is
					// already running is waited on until it exits.
					if (!pf.running)
					{
						errorResult = "Cancelled";
						break;
					}
					// With 3 files, the second pass reports 1/3 ≈ 0.33 and the label "2/3 name".
					ti.onProgress((double)i / (double)Files.Length,(i+1) + "/" + Files.Length + " " + Path.GetFileName(Files[i]));
					var type = getInterpreterType(Files[i]);
					var psi = new ProcessStartInfo();
					psi.FileName = mbeInterpreter;
					psi.Arguments = "/" + type + " /nogui /dbfolder \"" + targetFolder + "\" /path \"" + Files[i].gnufs() + "\"";
					var proc = new EProcess();
					proc.StartInfo = psi;
					if (proc.Start())
					{
						proc.WaitForExit();
					}
					else
					{
						errorResult = "Failed to start process";
						break;
					}
				}
				if (errorResult == null)
				{
					ti.onProgress(1, "DONE");
					// Keeps DONE visible for two seconds before the finish step closes the form.
					Thread.Sleep(2000);
				}
			}
			catch(Exception e)
			{
				errorResult = e.Message;
			}
			// Runs the finish step on the main form's thread; the outer array is BeginInvoke's
			// argument list and the inner array is the single argument it passes.
			GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(doImportNaviEditFinished), new object[] { new object[] { errorResult, targetFolder, pf } });
		}

		static string getInterpreterType(string fn)
		{
			var extLower = Path.GetExtension(fn).ToLower();
			if (extLower == ".sbd")
			{
				return "sbd";
			}
			if (extLower == ".all")
			{
				return "em";
			}
			if (extLower == ".kmall")
			{
				return "em"; 
			}
			return string.Empty;
		}
		
		public static void doImportNaviEditFinished(object args)
		{
			object[] iargs = args as object[];
			string errorMessage = iargs[0] as string;
	
			string targetFolder = iargs[1] as string;
			var pf = iargs[2] as ProgressForm;
			pf.Close();
			// Any non-null message, "Cancelled" included, is shown as an error and skips the
			// success steps.
			if(errorMessage!=null)
			{
				EMessageBox.ShowError(errorMessage, "Import to NaviEdit");
				return;
			}
			// A result of 1 is taken as the "Open JobPlanner" choice.
			if (EMessageBox.Show("Files successfully imported", "Import to NaviEdit", "OK|Open JobPlanner{" + mbeInterpreter + "}", MessageIcon.Information) == 1)
			{
				DataModel.onOpenNaviEditJobPlanner();
			}
			// see if we have the newly added folder in tree, and if so, try selecting it.
			var naviEditRoot=GlobalSingleton.DataModel.getSelectable<NaviEditRoot>();
			if( naviEditRoot == null)
			{
				return;
			}
			foreach (NEFolder neFolder in naviEditRoot.getSelectables<NEFolder>())
			{
				if (neFolder.GetLabel()== targetFolder)
				{
					naviEditRoot.Select(neFolder);
					break;
				}
			}

		}
		public NaviEditRoot()
		{
			EModel.Name = "NaviEdit";			
		}

		public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);

			Action add = () => DataModel.onOpenNaviEditJobPlanner();
			new ContextWrap(this, items).add("Job Planner...", add);
		}

		protected override void getPropertyFlags(PropertyFlags pf)
		{
			// The node has no visible or name property, and its children are not saved.
			pf.hasVisible = false;
			pf.hasName = false;
			pf.saveChildren = false;
		}
	}
}
