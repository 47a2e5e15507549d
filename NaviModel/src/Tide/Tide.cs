/*
 * Manages tide ports as children of a selectable node. Its context menu either opens tide graphs
 * for ports the user picks, or opens a dialog that builds a new port. Its drop handler turns
 * dropped tide files into ports through load. A port from either source arrives as a PortList
 * whose own fields and calc object are filled together, and each addition ends with Refresh.
 * WriteTideFile writes text exports of predicted heights per port and time window, and the nested
 * RepeatExport form holds the settings such an export takes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataIO;
using Alvetro.GeneralObject;
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.DBIO;
using Alvetro.Utils;
using Alvetro.Utils.Annotations;
using JetBrains.Annotations;
using Alvetro.Common.MGeometry;
using NaviModel;
using NaviModel.Tide;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Tide
{
	public class Tide : ENMSelectable
	{
		#region Manager
		/// <summary>
		/// The type name reported for this manager is "Ports", shared by the static and instance
		/// forms.
		/// </summary>
		public static string s_GetTypeName() { return "Ports"; }
		public override string GetTypeName() { return s_GetTypeName(); }
		/// <summary>
		/// Two entries are added after the base items; their order must match the index tests in
		/// OnContextMenuCommand.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("Tide graphs...");
			items.Add("Add port and tidal parameters...");
		}

		public override int OnContextMenuCommand(int nIndex)
		{
			// The base class consumes its own item indices and returns what remains, so 0 here
			// means the first item added above and 1 the second. Each post-decrement shifts the
			// index down, so later checks see only their own range and the leftover is returned.
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0) onShowTideGraphs();
			if (nIndex-- == 0) onAddPort();
			return nIndex;
		}

		public override string GetHelpURL()
		{
			return "Tide_Function_NaviModel.htm";
		}

		void onShowTideGraphs()
		{
			// A null result ends here without opening a graph.
			var portList = getSelectablesFromUser<PortList>("Tide Graphs");
			if (portList == null)
				return;
			CreateGraphForm("Tides", portList);
		}

		private void CreateGraphForm(string GraphName, List<PortList> graphInfoList)
		{
			// All selected ports must share one UTC offset as checked by TideHelper; otherwise the
			// error names how many ports were selected and no view opens.
			if (TideHelper.HasConsistentUtcTimeOffset(graphInfoList) == false)
			{
				EMessageBox.ShowError($"A total of {graphInfoList.Count} ports have been selected for tidal graph display. Unable to create graph display due to inconsistent UTC time offset.",
					"Tidal graph display error");

				return;
			}

			var m_dockPanel = GlobalSingleton.MF.DockPanel;
			TideDataView tdv = new TideDataView(graphInfoList);
			tdv.SetName(GraphName);

			// Docks the view as a document tab when the main form has a dock panel, otherwise
			// shows it as a window owned by the main form.
			if (m_dockPanel != null) tdv.Show(m_dockPanel, DockState.Document);
			else tdv.Show(GlobalSingleton.MF);
		}

		/// <summary>
		/// Settings form for a repeated export: how many consecutive windows, the window length
		/// split into days, hours and minutes, and the sample spacing in minutes, with the ports it
		/// applies to listed on top.
		/// </summary>
		private class RepeatExport : Host
		{
			private TimeSpan _GraphTimeWindow;
			public int repeatExport = 1;
			public int TimeWindowIn_days;
			public int TimeWindowIn_hours;
			public int TimeWindowIn_mins;
			public int ResolutionIn_mins;
			private List<String> nameList = new List<string>();
			/// <summary>
			/// Only the Days, Hours and Minutes components are kept, so a window of 1 day 2 h 30
			/// min 45 s shows as 1, 2 and 30.
			/// </summary>
			public RepeatExport(TimeSpan TimeWindow, int resolution_mins, List<String> names)
			{
				_GraphTimeWindow = TimeWindow;
				TimeWindowIn_days = _GraphTimeWindow.Days;
				TimeWindowIn_hours = _GraphTimeWindow.Hours;
				TimeWindowIn_mins = _GraphTimeWindow.Minutes;
				ResolutionIn_mins = resolution_mins;
				nameList = names;
			}

			public void ExposeGui(AutoControl.Handler v)
			{
				// A single port gets one heading; several get a heading followed by one label per
				// port, numbered from 0.
				if (nameList.Count == 1)
					v.Label("Export " + nameList[0]);
				else
				{
					int cnt = 0;
					v.Label("Export Tides for ");
					foreach (string names in nameList)
					{
						v.Label(cnt.ToString(), names);
						cnt++;
					}
					v.Label(" ");
				}

				// Each validator argument is null when the value is accepted and a message
				// otherwise; repeat count and resolution must be positive, while the window parts
				// accept zero.
				v.Int("Repeat time window ", ref repeatExport, "times", 1, repeatExport > 0 ? null : "Value must be > 0");
				v.Label("Time window ");
				v.Int("Days ", ref TimeWindowIn_days, "days", 1, (TimeWindowIn_days >= 0) ? null : "Value must be > 0");
				v.Int("Hours ", ref TimeWindowIn_hours, "hours", 1, (TimeWindowIn_hours >= 0) ? null : "Value must be > 0");
				v.Int("Mins ", ref TimeWindowIn_mins, "mins", 1, (TimeWindowIn_mins >= 0) ? null : "Value must be > 0");
				v.Int("Resolution ", ref ResolutionIn_mins, "mins", 1, (ResolutionIn_mins > 0) ? null : "Value must be > 0");
			}
		}
		/// <summary>
		/// Writes one text file per port and repeat: a header of port data, harmonic constants and
		/// the F4/F6 terms, then one "time,height" line per sample. The program feature check must
		/// pass first, and the last file written is reported at the end.
		/// </summary>
		private void WriteTideFile(List<PortList> portList, DateTime StartTime, DateTime EndTime, TimeSpan span, int Resolution_mins, int repeat, string folder, bool useUtcTime)
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportPdfProfiles))
			{
				EMessageBox.Show("This operation requires a dongle.", "Dongle required");
				return;
			}

			string path = folder;
			string finalPath = "";
			foreach (var currentPort in portList)
			{
				// The port's mean sea level is copied into its calc object before any height is
				// computed.
				currentPort.calc.meanSealevel = currentPort.MeanSeaLevel;
				// rep is set once per port and advanced by every sample, so each repeat window
				// begins where the previous one stopped.
				DateTime rep = StartTime;
				for (int Repeats = 0; Repeats < repeat; Repeats++)
				{
					
					// The sample count rounds up: a 1440 minute window at 7 minute resolution
					// gives 205.7, so 206 samples, and rep ends 1442 minutes later, which is where
					// the next repeat starts.
					int num = (int)Math.Ceiling(span.TotalMinutes / (double)Resolution_mins);
					// A zero or negative span gives no samples; the warning then ends this port's
					// repeats and the outer loop moves on to the next port.
					if (num < 1)
					{
						EMessageBox.ShowWarning("No data points in the selected interval", "Selection of time");
						break;
					}
					// Each file is named by port and window start formatted down to the minute, so
					// consecutive repeats write separate files.
					string FileName = string.Format(currentPort.Name + "_Tide_" + "{0:ddd-dd-MMM-yyyy-HH-mm}.txt", rep);
					finalPath = Path.Combine(path, FileName);

					StreamWriter file = EFile.writeFile(finalPath);
					// endTime only feeds the header; the sample loop is driven by num.
					DateTime endTime = rep.AddTicks(span.Ticks);
					file.WriteLine("Name : " + currentPort.Name);
					file.WriteLine("Unit : " + GlobalUnitScheme.GetXYUnit().FriendlyName());

					double timeDif;
					if (useUtcTime)
					{
						timeDif = 0;
						file.WriteLine("TimeZone : UTC ");
					}
					else
					{
						// Local mode takes the machine's current offset from UTC in hours, e.g. 2
						// for UTC+2. A positive value is printed with an explicit plus sign; zero
						// and negative values print as they are.
						timeDif = (DateTime.Now - DateTime.UtcNow).TotalHours;
						if (timeDif > 0)
							file.WriteLine("TimeZone : Local Time UTC +" + timeDif);
						else
							file.WriteLine("TimeZone : Local Time UTC " + timeDif);
					}

					file.WriteLine("Z0 : " + GlobalUnitScheme.GetXYValue(currentPort.MeanSeaLevel).ToString(CultureInfo.InvariantCulture) + GlobalUnitScheme.GetXYUnitShortName());
					file.WriteLine("Easting : " + GlobalUnitScheme.GetXYValue(currentPort.Easting).ToString(CultureInfo.InvariantCulture) + GlobalUnitScheme.GetXYUnitShortName());
					file.WriteLine("Northing : " + GlobalUnitScheme.GetXYValue(currentPort.Northing).ToString(CultureInfo.InvariantCulture) + GlobalUnitScheme.GetXYUnitShortName());

					// The primary port line appears only for ports that name one.
					if (currentPort.m_primaryPort.Length > 0)
						file.WriteLine("Primary Port Name : " + currentPort.m_primaryPort);

					file.WriteLine("Scalefactor : " + currentPort.PortScaleFactor.ToString(CultureInfo.InvariantCulture));
					// Only the day, hour, minute and second components of the offset are written,
					// each labelled.
					file.WriteLine("TimeOffset : " + 
						currentPort.PortOffsetTime.Days.ToString() + " days  " +
						currentPort.PortOffsetTime.Hours.ToString() + " hours  " +
						currentPort.PortOffsetTime.Minutes.ToString() + " mins  " +
						currentPort.PortOffsetTime.Seconds.ToString() + " secs  ");

					file.WriteLine("Harmonic Constant: name phase amplitude");
					// Each harmonic constant is written as its name, its phase in degrees and its
					// amplitude converted to the Z unit.
					foreach (var constantPair in currentPort.calc.Constants)
						file.WriteLine(constantPair.Item1 + " " + constantPair.Item2.Phaseshift_deg.ToString() + "deg " + GlobalUnitScheme.GetZValue(constantPair.Item2.Amplitude_m).ToString(CultureInfo.InvariantCulture) + GlobalUnitScheme.GetZUnitShortName());
					file.WriteLine("F4 " + GlobalUnitScheme.GetZValue(currentPort.calc.F4).ToString() + GlobalUnitScheme.GetZUnitShortName() + " f4 " + currentPort.calc.f4.ToString() + "deg");
					file.WriteLine("F6 " + GlobalUnitScheme.GetZValue(currentPort.calc.F6).ToString() + GlobalUnitScheme.GetZUnitShortName() + " f6 " + currentPort.calc.f6.ToString() + "deg");
					file.WriteLine("Start Time : " + String.Format("{0:ddd-dd-MMM-yyyy-HH-mm-ss}", rep));
					file.WriteLine("End Time : " + String.Format("{0:ddd-dd-MMM-yyyy-HH-mm-ss}", endTime));
					file.WriteLine("Time span : " + String.Format("{0:D2} days, {1:D2} hrs, {2:D2} mins, {3:D2} secs", span.Days, span.Hours, span.Minutes, span.Seconds));
					file.WriteLine("Data Resolution : " + Resolution_mins + " mins");
					file.WriteLine("Data Points : " + num);
					// Built from the minutes so rep can step by its ticks in the loop below.
					TimeSpan resolution = new TimeSpan(0, Resolution_mins, 0);
					file.WriteLine("time (MM/dd/yyyy HH:mm:ss) , height (" + GlobalUnitScheme.GetZUnitShortName() +")");

					for (int i = 0; i < num; ++i)
					{
						// The height is computed at rep shifted by timeDif hours, while the
						// timestamp written is rep itself; with UTC export timeDif is 0 and both
						// agree.
						double tide_m = currentPort.calc.GetTideAtTime(rep.AddHours(timeDif), currentPort.MeanSeaLevel);
						
						// Heights are scaled to the Z unit and written with two decimals in
						// invariant culture, so the file always uses a dot separator.
						file.WriteLine(rep.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "," + ((tide_m * GlobalUnitScheme.GetZUnitScale())).ToString("F", CultureInfo.InvariantCulture));
						rep = rep.AddTicks(resolution.Ticks);
					}

					file.Close();
					file.Dispose();
				}
			}
			
			// Only the last path written is passed on; if nothing was written it is still empty.
			EUtil.showFileReadyMessage(finalPath, "Tide export files", true, true);
		}
		#endregion
		#region UI
		void onAddPort()
		{
			PortSetupForm f2 = new PortSetupForm();

			//Add possibiloty to JumpTo in the help
			f2.SetHelpUrl(DataModel.GetHelpFile(), "Tide_PortAndTidalParametres.htm#TideAddPortAndTidalParams");
			// The port is built in f_FormClosed when the dialog closes.
			f2.FormClosed += f_FormClosed;
			f2.ShowDialog(GlobalSingleton.MF);
		}

		private void f_FormClosed(object sender, FormClosedEventArgs e)
		{
			var f = sender as PortSetupForm;

			// Closing without AddPort set leaves the children unchanged.
			if (!f.AddPort) return;

			PortList newPort = new PortList();

			newPort.isSecondaryPort = false;
			newPort.Name = f.TextBoxPortName;
			newPort.Easting = f.Easting;
			newPort.Northing = f.Northing;
			newPort.MeanSeaLevel = f.MeanSeaLevel;
			
			// The dialog gives the offset in hours, while files read by load give it in minutes;
			// both end up as a TimeSpan.
			newPort.UTCTimeOffset_hours = TimeSpan.FromHours(f.UtcTimeOffset_hours);

			newPort.location = new EVector3D(f.Easting, f.Northing, 0);
			newPort.calculator = f.GetCalculator;
			// The admiral_* fields copy the F4, F6, f4 and f6 values of the calculator the dialog
			// built.
			newPort.admiral_AmpF4 = newPort.calculator.F4;
			newPort.admiral_AmpF6 = newPort.calculator.F6;
			newPort.admiral_Phasef4 = newPort.calculator.f4;
			newPort.admiral_Phasef6 = newPort.calculator.f6;
			newPort.EModel.Name = newPort.Name.Trim();

			//Admiralty method
			newPort.useAdmiralityMethod = f.useAdmiralityMethod;
			// The flag is set on both the port and its calc object, which hold it separately.
			newPort.calc.useAdmiralityMethod = f.useAdmiralityMethod;
			
			//Admiralty Constants
			if(File.Exists(f.AdmiralityConstantsPath))
			{
				// An existing constants file is remembered as the recent choice and stored on the
				// port and its calc. A non-empty path that does not exist only warns, and the port
				// is still added without it.
				Recent.setString("admiralityTableConstants", f.AdmiralityConstantsPath);
				newPort.m_sAdmiralityConstantsFile = f.AdmiralityConstantsPath;
				newPort.calc.absoluteFilePathToAdmiralityConstants = f.AdmiralityConstantsPath;
			}
			else if (f.AdmiralityConstantsPath.Length > 0)
			{
				EMessageBox.ShowWarning("Path to admiralty file could not be found!", "Admiralty constants");
			}

			// The new port joins this manager's children, and Refresh follows the addition.
			AddChild(newPort);
			Refresh();
		}
		#endregion UI
		#region Drop

		[UsedImplicitly]
		public static void _GetDropActions(DropInfo di, DropActions da)
		{
			// Only files that exist are kept, and of those only .etd files and .txt files whose
			// first line starts with "Tide Information"; other files are skipped silently, and the
			// list goes to onDropFiles.
			var files = new List<EFileInfo>();
			foreach (var f in di.Files)
			{
				if (!f.Exists)
				{
					continue;
				}
				if (f.FileExtension == ".etd")
				{
					files.Add(f);
				}
				else if (f.FileExtension == ".txt")
				{
					if (f.FirstLine.StartsWith("Tide Information"))
						files.Add(f);
				}
			}

			da.Add(files, "Tide file", onDropFiles);
		}

		/// <summary>
		/// Reads a tide file line by line into a new PortList, matching each line by its "Key :"
		/// prefix; a line matching no key is read as a date and a value. An exception on one line
		/// is logged and that line skipped, so a bad line never aborts the load. An empty PortList
		/// is returned if the file cannot be opened.
		/// </summary>
		public PortList load(EFileInfo file)
		{
			PortList newPort = new PortList();

			StreamReader sr = EFile.readTextFile(file.fn);
			if (sr == null)
				return new PortList();
			int lineCount = 0;

			// The file name stays pushed on the crash log for the whole read and is popped after
			// the loop.
			ECrashLog.sPushFile(file.fn);
			newPort.m_sSavefile = file.fn;
			while (!sr.EndOfStream)
			{
				var readLine = sr.ReadLine(); lineCount++;
				try
				{
					if (readLine.StartsWith("PortID :"))
					{
						// Values are taken from the text between the first and second colon, so
						// anything after a second colon is dropped.
						var split = readLine.Split(':');
						newPort.PortID = split[1].Trim();
					}
					else if (readLine.StartsWith("Name :"))
					{
						var split = readLine.Split(':');
						newPort.Name = split[1].Trim();
					}
					else if (readLine.StartsWith("Standard port :"))
					{
						var split = readLine.Split(':');
						newPort.m_primaryPort = split[1].Trim();
						newPort.isSecondaryPort = true;
					}
					else if (readLine.StartsWith("Easting :"))
					{
						var split = readLine.Split(':');
						double dc = 0;

						EUtil.ParseWithXYUnit(split[1], ref dc);
						newPort.Easting = dc;
					}
					else if (readLine.StartsWith("Northing :"))
					{
						var split = readLine.Split(':');
						double dc = 0;

						EUtil.ParseWithXYUnit(split[1], ref dc);
						newPort.Northing = dc;
					}
					else if (readLine.StartsWith("MeanSeaLevel :"))
					{
						var split = readLine.Split(':');
						double dc = 0;

						EUtil.ParseWithZUnit(split[1], ref dc);
						newPort.MeanSeaLevel = dc;
					}
					else if (readLine.StartsWith("UTCTimeOffset :"))
					{
						var split = readLine.Split(':');

						var utcTimeOffset_hours = TimeSpan.Zero;
						// The offset is read as minutes in invariant culture, e.g. "-120" becomes
						// minus two hours; an unparsable value leaves it at zero.
						if (double.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
						{
							//values will always be in minutes - even in later version if that changes in the file
							utcTimeOffset_hours = TimeSpan.FromMinutes(result);
						}

						newPort.UTCTimeOffset_hours = utcTimeOffset_hours;
					}
					else if (readLine.StartsWith("Contributor :"))
					{
						var split = readLine.Split(':');
						newPort.Contributor = split[1];
					}
					else if (readLine.StartsWith("Start Date :"))
					{
						var split = readLine.Split(':');
						DateTime dt;
						// A bad date is logged and the line skipped, leaving the earlier value in
						// place.
						if (!DateTime.TryParse(split[1], out dt))
						{
							ECrashLog.sLogMessage("**** EXCEPTION ****");
							ECrashLog.sLogMessage("Datetime = [" + split[1] + "] conversion error");
							continue;
						}
						newPort.Start_Date = dt;
					}
					else if (readLine.StartsWith("End Date :"))
					{
						var split = readLine.Split(':');
						DateTime dt;
						if (!DateTime.TryParse(split[1], out dt))
						{
							ECrashLog.sLogMessage("**** EXCEPTION ****");
							ECrashLog.sLogMessage("Datetime = [" + split[1] + "] conversion error");
							continue;
						}
						newPort.End_Date = dt;
					}
					else if (readLine.StartsWith("ScaleFactor :"))
					{
						var split = readLine.Split(':');
						double dc = 0;

						EUtil.Parse(split[1], ref dc);
						newPort.PortScaleFactor = dc;
						newPort.calc.scaleFactor = dc;
					}
					else if (readLine.StartsWith("Offset days :"))
					{
						// The offset lines add to a running total, so repeated lines accumulate
						// rather than replace.
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.PortOffsetTime = newPort.PortOffsetTime.Add(TimeSpan.FromDays(dc));
						newPort.calc.offset = newPort.calc.offset.Add(TimeSpan.FromDays(dc));
					}
					else if (readLine.StartsWith("Offset hours :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						
						newPort.PortOffsetTime = newPort.PortOffsetTime.Add(TimeSpan.FromHours(dc));
						// Only the hours line also adds the UTC offset to calc.offset, using the
						// value read so far, so UTCTimeOffset must appear before Offset hours for
						// it to be included.
						newPort.calc.offset = newPort.calc.offset.Add(TimeSpan.FromHours(dc) + newPort.UTCTimeOffset_hours);

					}
					else if (readLine.StartsWith("Offset mins :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.PortOffsetTime = newPort.PortOffsetTime.Add(TimeSpan.FromMinutes(dc));
						newPort.calc.offset = newPort.calc.offset.Add(TimeSpan.FromMinutes(dc));
					}
					else if (readLine.StartsWith("Offset secs :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.PortOffsetTime = newPort.PortOffsetTime.Add(TimeSpan.FromSeconds(dc));
						newPort.calc.offset = newPort.calc.offset.Add(TimeSpan.FromSeconds(dc));
					}
					else if (readLine.StartsWith("Amiralty constants path :"))
					{
						var split = readLine.Split(':');

						// The path is rebuilt from the first two colon-separated parts so a drive
						// letter such as C:\ survives the split. A value with no colon gives only
						// two parts and is ignored.
						if (split.Count() > 2)
						{
							newPort.m_sAdmiralityConstantsFile = split[1].Trim() + ":" + split[2].Trim();
							newPort.calc.absoluteFilePathToAdmiralityConstants = split[1].Trim() + ":" + split[2].Trim();
						}
					}
					else if (readLine.StartsWith("Use Admirality method :"))
					{
						var split = readLine.Split(':');

						if (split.Count() == 2)
						{
							// True when the trimmed value has exactly four characters, so "True"
							// or "true" enables it and "False" does not.
							newPort.useAdmiralityMethod = split[1].Trim().Length == 4;
							newPort.calc.useAdmiralityMethod = split[1].Trim().Length == 4;
						}
					}
					else if (readLine.StartsWith("SW phase f4 :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.admiral_Phasef4 = dc;
						newPort.calc.f4 = dc;
					}
					else if (readLine.StartsWith("SW amp F4 :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.admiral_AmpF4 = dc;
						newPort.calc.F4 = dc;
					}
					else if (readLine.StartsWith("SW phase f6 :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.admiral_Phasef6 = dc;
						newPort.calc.f6 = dc;
					}
					else if (readLine.StartsWith("SW amp F6 :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.admiral_AmpF6 = dc;
						newPort.calc.F6 = dc;
					}
					else if (readLine.StartsWith("LAT :"))
					{
						var split = readLine.Split(':');
						double dc = 0;
						EUtil.Parse(split[1], ref dc);
						newPort.LAT = dc;
						newPort.calc.LAT = dc;

					}
					else if (readLine.StartsWith("Constant :"))
					{
						// The text after the first colon is split on commas into a name and two
						// values read with the XY unit, which are added to the port's calculator.
						var split = readLine.Split(':')[1].Split(',');
						var name = split[0];
						double x = 0; EUtil.ParseWithXYUnit(split[1], ref x);
						double y = 0; EUtil.ParseWithXYUnit(split[2], ref y);
						newPort.calculator.AddConstant(name, x, y);
					}
					else
					{
						// Data lines: the first space-separated token must parse as a date and the
						// second as a number, otherwise the line is logged and not added. Lines
						// with fewer than two tokens are skipped without a log.
						var split = readLine.Split(' ');
						DateTime d;
						double v;
						bool addValue = true;

						if (split.Length < 2)
							continue;
						if (!DateTime.TryParse(split[0], out d))
						{
							addValue = false;
							ECrashLog.sLogMessage("**** EXCEPTION ****");
							ECrashLog.sLogMessage("Datetime = [" + split[0] + "] conversion error");
						}
						if (!double.TryParse(split[1], out v))
						{
							addValue = false;
							ECrashLog.sLogMessage("**** EXCEPTION ****");
							ECrashLog.sLogMessage("Value = [" + split[1] + "] conversion error");
						}
						if (addValue)
						{
							newPort.TideValueList.Add(new Tuple<DateTime, double>(d, v));
						}
					}
				}
				catch (Exception ex)
				{
					ECrashLog.sLogMessage("**** EXCEPTION ****");
					ECrashLog.sLogMessage("Line = [" + readLine + "]" + ex.Message);
					continue;
				}

			}
			ECrashLog.sPopFile(file.fn);
			sr.Close();

			// location is set from the final Easting and Northing, so the order of those lines in
			// the file does not matter.
			newPort.location = new EVector3D(newPort.Easting, newPort.Northing, 0);

			return newPort;
		}


		/// <summary>
		/// Loads each dropped file into the Tide manager got from the data model, names its model
		/// after the trimmed port name, and refreshes once after all are added.
		/// </summary>
		static void onDropFiles(IEnumerable<EFileInfo> v)
		{
			Tide m = GlobalSingleton.DataModel.GetManager<Tide>(true);
			foreach (var f in v)
			{
				PortList p = m.load(f);
				p.EModel.Name = p.Name.Trim();
				m.AddChild(p);
			}
			m.Refresh();
		}
		#endregion
	}
}
