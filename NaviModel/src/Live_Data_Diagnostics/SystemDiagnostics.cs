/*
 * Publishes CPU usage, available RAM and the free space of each ready drive to live data, at most
 * once a second. The first call, seen by the timestamp still being DateTime.MinValue, creates the
 * two counter wrappers. Each wrapper builds its PerformanceCounter on a background task, so it
 * posts nothing until that task succeeds. Drive sizes are read on a separate task, and no new scan
 * is started while the taskRunning flag from an earlier scan is still set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

using Alvetro.Utils;
using Alvetro.Utils.LiveData;

namespace NaviModel.Live_Data_Diagnostics {
	class SystemDiagnostics {
	    static DateTime lastSystemDiagnosticsUpdate = DateTime.MinValue;

		private class SafePerformanceCounter {
			private PerformanceCounter pc;
			public SafePerformanceCounter(string categoryName, string counterName, string instanceName) {
				// Creation runs on a task so the constructor returns at once; pc stays null until
				// the task finishes.
				Task.Factory.StartNew(new Action(()=>{
				try {
					pc = new PerformanceCounter(categoryName, counterName, instanceName);
				}
				catch(Exception e) {
						logerror(e);
					}
				}));
			}
			public SafePerformanceCounter(string categoryName, string counterName) {
				Task.Factory.StartNew(new Action(()=>{
					try {
						pc = new PerformanceCounter(categoryName, counterName);
					}
					catch(Exception e) {
						logerror(e);
					}
				}));				
			}

			static void logerror(Exception e) {
				ECrashLog.sLogMessage("vbj76tk2: Couldn't create performance counter. " + e.Message + " Ram and CPU data will not be available in live data. Likely solved by calling \"lodctr /r\" on cmd with administrator rights.");
			}

			public void addToLiveData(ILiveDataProvider owner, string name, string cat, string unit) {
				// The counter is skipped while null: not yet created, failed to create, or dropped
				// after an error.
				if(pc==null) return;
				try {
					GlobalSingleton.LiveDataHandler.AddData(owner, pc.NextValue(), name, cat, unit);
				}
				catch(Exception e) {
					ECrashLog.sLogMessage("fgth23k5 "+e);
					// Dropping the counter after one failure stops further reads and repeated log
					// entries.
					pc = null;
				}
			}
		}
		static SafePerformanceCounter cpuCounter;
		static SafePerformanceCounter ramCounter;

		public static void AddSystemDiagnosticsToLiveData(EProject project) {
			if(lastSystemDiagnosticsUpdate==DateTime.MinValue) {
				cpuCounter = new SafePerformanceCounter("Processor", "% Processor Time", "_Total");
				ramCounter = new SafePerformanceCounter("Memory", "Available MBytes");
			}
			if((DateTime.Now-lastSystemDiagnosticsUpdate).TotalSeconds>1) {
				cpuCounter.addToLiveData(project, "CPU Usage", "System Diagnostics", "%");
				ramCounter.addToLiveData(project, "RAM Available", "System Diagnostics", "MB");
				if(!taskRunning) {
					Task.Factory.StartNew(() => GetDriveInfo(project));
				}
				lastSystemDiagnosticsUpdate = DateTime.Now;
			}
		}

		static bool taskRunning = false;

		static void GetDriveInfo(EProject project) {
			taskRunning = true;
			try {
				foreach(var drive in DriveInfo.GetDrives()) {
					if(drive.IsReady) {
						// A drive that throws while being read is skipped without ending the loop.
						try {
							// Bytes times 1e-9 gives decimal gigabytes, so 250,000,000,000 bytes
							// shows as 250.00 GB in the current culture's format.
							double size = drive.AvailableFreeSpace * 0.000000001;
							string sizeString = size.ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + " GB";
                            GlobalSingleton.LiveDataHandler.AddData(project, sizeString, "Disk " + drive.Name + " Available Free Space", "System Diagnostics");
						} catch { }
					}
				}
			} 
			finally {
				// Cleared in finally, so an exception from GetDrives cannot leave the flag set and
				// block later scans.
				taskRunning = false;
			}
		}
	}
}
