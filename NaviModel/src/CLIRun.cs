/*
 * Runs one command-line job by checking for a valid dongle, limiting non-server dongles to one
 * instance through a named mutex, turning the arguments into a "-command file" pair and handing
 * the file path to the command whose name matches. The result is reported only through
 * Environment.ExitCode: 0 on success, -2 when another instance holds the mutex, and -1 for every
 * other failure, exceptions included. The finally block releases the mutex after every exit once
 * it has been taken.
 */
using System;
using System.Threading;
using System.Xml.Linq;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.DTM;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using System.Collections.Generic;
using static NaviModel.CliEvents;

namespace NaviModel
{
	public class CLIRun
	{
		/// <summary>
		/// Being named, it is shared by every process that opens the same name; it is created
		/// unowned and is taken only in execute.
		/// </summary>
		static Mutex mutex = new Mutex(false, "AlvetroWFMSingleUseDongle");
		static bool usingMutex = false;

		public static void execute(string[] args)
		{
			ECrashLog.Init();
			try
			{
				Log.message("nmcli.exe version 83");//when you need to check if you have latest version
			
				//Check for a dongle
				if (!DataModel.HaveValidDongle(null, false))
				{
					Log.error("No dongle");
					Log.message("Exiting with error");
					Environment.ExitCode = -1;
					return;
				}
				//Check for proper dongle
				var p = Alvetro.AlvetroLock.GetDonglePermissionsForAllKeys(Application.StartupPath);
				// Without the server permission only one instance may run. WaitOne waits up to two
				// seconds for another process to release the mutex, and usingMutex records
				// ownership so the finally block releases only a mutex this process holds.
				if(!p.WfmServer){//Feature which need check for overusage
					bool res = mutex.WaitOne(TimeSpan.FromSeconds(2), false);
					if (!res){
						Log.error("ServerDongle required! Another instance is already running");
						Log.message("Exiting with error");
						Environment.ExitCode = -2;
						return;
					}
					usingMutex = true;
				}

				//Parse
				for (int i = 0; i < args.Length; i++)
				{
					Log.message("arg" + (i + 1) + ":" + args[i]);
				}

				args = translateArgs(args);

				var commands = new List<string>();

				bool ok = false;//register if any command runs

				var executeTimeBegin = DateTime.Now;

				// The chain short-circuits, so at most one command runs and names after the
				// matching one are never added to commands. commands is read only on failure, when
				// every name has been added. For example, ["-scanscore", "job.xml"] calls
				// command_scanscore.execute("job.xml").
				ok = ok ||
				execute(args, commands, "createdtm", command_createdtm.execute) ||
				execute(args, commands, "scanscore", command_scanscore.execute) ||
				execute(args, commands, "ec3d", command_ec3d.execute) ||
				execute(args, commands, "writeback", command_writeback.execute) ||
				execute(args, commands, "rejectfraction", command_rejectfraction.execute) ||
				execute(args, commands, "cellstdev", command_cellstdev.execute) ||
				execute(args, commands, "levelcheck", command_levelcheck.execute) ||
				execute(args, commands, "findgaps", command_findgaps.execute) ||
				execute(args, commands, "findrocks", command_findrocks.execute) ||
				execute(args, commands, "track2shape", command_track2shape.execute) ||
				execute(args, commands, "runline2shape", command_runline2shape.execute) ||
				execute(args, commands, "depthtiff", command_depthtiff.execute) ||
				execute(args, commands, "shadedrelief", command_shadedrelief.execute) ||
				execute(args, commands, "exportgrid", command_exportgrid.execute) ||
				execute(args, commands, "mergeintensity", command_mergeintensity.execute) ||
				execute(args, commands, "extracteventframes", command_extracteventframes.execute) ||
				execute(args, commands, "cameraeventing", command_cameraeventing.execute) ||
				execute(args, commands, "compareeventcollections", command_compareeventcollections.execute) ||
				execute(args, commands, "corridorcoverage", command_corridorcoverage.execute) ||
				execute(args, commands, "automaticflags", command_automaticflags.execute) ||
				execute(args, commands, "newnavimodelproject", command_newnavimodelproject.execute) ||
				execute(args, commands, "exponentialsmoothing", command_exponentialsmoothing.execute) ||
				execute(args, commands, "exportpoints", command_exportpoints.execute) ||
				execute(args, commands, "exporttrack", command_exporttrack.execute) ||
				execute(args, commands, "exporteventcollection", command_exporteventcollection.execute) ||
				execute(args, commands, "dtmintensity2raster", nmcli.command_dtmintensity2raster.execute) ||
				execute(args, commands, "dtmsurface2singlebandraster", nmcli.command_dtmsurface2singlebandraster.execute) ||
				false;

				var executeTimeEnd = DateTime.Now;

				//done
				if (ok)
				{
					Log.message("Exiting with success after " + EUtil.formatTimeSpan(executeTimeEnd - executeTimeBegin));
					Environment.ExitCode = 0;
					return;
				}
				else
				{
					// Reached when nothing matched, such as a wrong name or more than two
					// arguments; control then falls through to exit code -1.
					if (args.Length != 0)
						Log.error("Unknown command " + args[0] + ", available commands are " + string.Join(", ", commands));
					else
					{
						Log.error("No arguments");
						Log.error("Syntax: nmcli [-command] file.xml");
						Log.error(commands.Count + " commands available: " + string.Join(", ", commands));
					}
				}
			}
			catch (Exception e)
			{
				Log.error(e.Message);
			}
			finally
			{
				if (usingMutex)
					mutex.ReleaseMutex();
			}
			Log.message("Exiting with error");
			Environment.ExitCode = -1;
		}

		private static string[] translateArgs(string[] args)
		{
			// A single argument is taken as an XML job file whose command comes from the root
			// element name, or from its name attribute when the root is named command in any case.
			// For example, root <exportgrid> gives ["-exportgrid", file]. A missing or unloadable
			// file throws, which execute logs before exiting with -1.
			if (args.Length == 1)
			{//only one arg of existing xml file => read first element name
				var f = args[0];
				if (!File.Exists(f))
					throw new Exception("File " + args[0] + " does not exist");
				XDocument doc = null;
				try
				{
					doc = XDocument.Load(f);
				}
				catch (Exception e)
				{
					throw new Exception("Error loading xml file " + args[0] + ". " + e.Message);
				}
				if (doc.Root.Name.ToString().ToLower() == "command")
				{//exported scripts have from and to elements too - ignore them
					var name2 = doc.Root.getAttributeString("name");
					args = new string[2];
					args[0] = "-" + name2;
					args[1] = f;
					return args;
				}
				else
				{
					args = new string[2];
					args[0] = "-" + doc.Root.Name.ToString();
					args[1] = f;
					return args;
				}
			}
			return args;
		}

		static bool execute(string[] args, List<string> commands, string commandName, Action<string> execute)
		{
			commands.Add(commandName);
			// Only exactly two arguments can match, and the first is compared case-insensitively
			// with a dash plus the name. The name is recorded first so failure messages can list
			// it.
			if (args.Length == 2 && args[0].ToLower() == "-" + commandName)
			{
				execute(args[1]);
				return true;
			}
			return false;
		}

	}
}
