/*
 * Builds a Starfix exchange (.pid) file from the project's runlines, tracks, pipes, events, survey
 * surface and pipe tracker records. The user picks an output path, ticks content kinds in a
 * checkbox window, and then sets the runline, track, pipe and cross-profile options in a form that
 * Settings backs. Each content kind becomes one tag whose body is comma-separated text.
 * Pipe-derived tags, cross profiles and raw pipe tracker rows are built by CreateTagContent inside
 * a queued command that the caller waits on, and the track tag is built the same way through
 * getTrackData. Coordinates are multiplied by 0.01 and depths are negated so that heights are
 * written. The writer saves every tag in one call at the very end.
 */
using Alvetro.MGeodesy;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace NaviModel
{
	public class StarfixExport
	{
		/// <summary>
		/// Backs the configuration form. ExposeGui binds the public fields by reference, so
		/// whatever the user picks is read straight from these fields once the form returns OK.
		/// </summary>
		public class Settings : AutoForm.Host
		{
			/// <summary>
			/// Index into rl and rlList, which share one order, so this index picks the KP provider
			/// runline.
			/// </summary>
			public int rlResult = 0;

			public int pResult = 0;

			/// <summary>
			/// Index into tracks and etList. It is used only when the Track content is ticked.
			/// </summary>
			public int etResult;

			public bool useFirstProfile;

			public bool useLastProfile;

			/// <summary>
			/// The selectable lists are captured once, when the object is built. The index fields
			/// stay valid only as long as these lists are not rebuilt.
			/// </summary>
			public List<NMRunline> rl = GlobalSingleton.DataModel.getSelectables<NMRunline>();

			public List<string> rlList = new List<string>();

			public List<EPipeLine> p = GlobalSingleton.DataModel.getSelectables<EPipeLine>();

			public List<string> pList = new List<string>();

			public List<ETrack> tracks = GlobalSingleton.DataModel.getSelectables<ETrack>();

			public List<string> etList = new List<string>();

			/// <summary>
			/// Number of samples across one cross profile. The width divided by this number gives
			/// the spacing between samples.
			/// </summary>
			public int noOfPoints = 500;

			/// <summary>
			/// Spacing between cross profiles in metres. The code turns it into a KP step by
			/// multiplying by 0.001, so 25 m becomes a step of 0.025.
			/// </summary>
			public int betweenNodes_m = 25;

			/// <summary>
			/// Profile width in metres. AddCrossProfileToTag multiplies it by 100 and divides by
			/// noOfPoints, so 2.5 m with 500 points gives a step of 0.5 along the normal.
			/// </summary>
			public double width_m = 2.5;

			/// <summary>
			/// This placeholder holds eight entries, but the constructor replaces it with the
			/// caller's nine-entry list, which ExposeGui reads up to index 7.
			/// </summary>
			public List<bool> bContents = new List<bool>
			{
				false, false, false, false, false, false, false, false
			};

			/// <summary>
			/// Radio index for the cross-profile source: 0 means raw survey points and 1 means the
			/// current DTM surface.
			/// </summary>
			public int res;

			/// <summary>
			/// Builds the name lists shown in the combos and then restores the last used indices
			/// from Recent. A stored index overrides the computed default.
			/// </summary>
			public Settings(List<bool> c)
			{
				bContents = c;
				etList = Enumerable.Select(tracks, (ETrack x) => x.EModel.Name).ToList();
				rlList = Enumerable.Select(rl, (NMRunline x) => x.EModel.Name).ToList();
				pList = Enumerable.Select(p, (EPipeLine x) => x.EModel.Name).ToList();
				if (rlList.Count == 1)
				{
					rlResult = 0;
				}
				else
				{
					// Preselects the runline whose name matches the current KP provider. IndexOf
					// returns -1 when no name matches, and the range check below catches that.
					rlResult = rlList.IndexOf(GlobalSingleton.DataModel.GetKpProvider().EModel.Name);
				}
				// The stored index wins over the KP-provider match whenever a value was saved
				// before.
				rlResult = Recent.getInt("StarfixExchangeRunline", rlResult);
				// An index outside the list, such as -1 from IndexOf or a stored index past a list
				// that has shrunk since it was saved, falls back to the first runline.
				if (rlResult < 0 || rlResult >= rl.Count)
				{
					rlResult = 0;
				}
				// A stored track index past the end of the list falls back to 0.
				etResult = Recent.getInt("StarfixExchangeTrack", etResult);
				if (etResult >= tracks.Count)
				{
					etResult = 0;
				}
				// A stored pipe index past the end of the list falls back to 0.
				pResult = Recent.getInt("StarfixExchangePipe", pResult);
				if (pResult >= p.Count)
				{
					pResult = 0;
				}
				// Restores the stored cross-profile source choice.
				res = Recent.getInt("StarfixExchangeRawPoints", res);
			}

			/// <summary>
			/// Which controls appear depends on the content flags. Index 7 (cross profiles) adds
			/// the source radio and the profile section, index 1 adds the track combo, and indices
			/// 2 to 7 add the pipe choice.
			/// </summary>
			public void ExposeGui(AutoControl.Handler v)
			{
				if (bContents[7])
				{
					v.Radio("Source", ref res, new List<string>
					{
						"Point Data", "Current DTM Surface"
					});
				}
				v.Combo("KP Provider", ref rlResult, rlList);
				if (bContents[1])
				{
					v.Combo("Track", ref etResult, etList);
				}
				// Every tag from index 2 to index 7 is computed from a pipe, so the pipe combo
				// appears when any of them is ticked.
				if (bContents[2] || bContents[3] || bContents[4] || bContents[5] || bContents[6] || bContents[7])
				{
					if (Enumerable.Any(pList))
					{
						v.Combo("Pipe", ref pResult, pList);
					}
					else
					{
						// With no pipes, a label takes the place of the combo, and pResult keeps
						// its restored value.
						v.Label("No Pipe found!");
					}
				}
				if (bContents[7])
				{
					v.Section("Cross Profile", startWithLeft: false);
					v.Int("Along-track Cross Profile Distance (Sfx.Edit ‘MFC’ Interval)", ref betweenNodes_m, "m");
					v.Int("Number of Points", ref noOfPoints);
					v.DoubleWithXYUnit("Width", ref width_m);
					v.Check("Export First Cross Profile", ref useFirstProfile);
					v.Check("Use Last Cross Profile", ref useLastProfile);
				}
			}
		}

		/// <summary>
		/// Carries everything CreateTagContent needs as one object, so the queued command's
		/// delegate captures a single value.
		/// </summary>
		public class TagSettings
		{
			public EPipeLine pipe;

			public double startKP;

			public double endKP;

			public List<bool> b_contents;

			/// <summary>
			/// The flag lines are children of the pipe, found by type. Any of them can be null, and
			/// the helpers that need a line skip their rows when it is null.
			/// </summary>
			public EFlagLine innerleft;

			public EFlagLine innerright;

			public EFlagLine outerleft;

			public EFlagLine outerright;

			public EFlagLine cover;

			public PipetrackerManager pipeTrackerManager;

			public Settings settings;

			public NMRunline kpProvider;
		}

		/// <summary>
		/// Runs the whole export. It validates the prerequisites, asks for the path and the
		/// contents, runs the settings form, writes the header, builds the pipe-derived tags under
		/// a progress form, adds events and track, and writes the file. Any cancel or failed check
		/// returns early, before anything is written.
		/// </summary>
		public static void s_onExportStarfix()
		{
			DataModel dataModel = GlobalSingleton.DataModel;
			// Every KP in the export comes from a runline, so the export stops when no KP provider
			// exists.
			if (dataModel.GetKpProvider() == null)
			{
				EMessageBox.Show("No runline found", "Exiting export", "OK", MessageIcon.Error);
				return;
			}
			// The save dialog yields null when it is cancelled.
			string sFilename = EFile.saveFileDialog("StarfixNG.Drawing Exchange File (*.pid)|*.pid");
			if (sFilename == null)
			{
				return;
			}
			// These names serve both as checkbox labels and as tag names for Events and Track.
			// Their positions match the indices of contentFlags.
			List<string> l = new List<string> { "Events", "Track", "Top of Pipe (TOP)", "Bottom of Pipe (BOP)", "Mean Adjacent Seabed Level (MADJ)", "Mean (Undisturbed) Seabed Level (MSBL)", "Top of Cover (TOC)", "Cross Profiles", "Raw PipeTracker" };
			List<bool> contentFlags = new List<bool> { false, false, false, false, false, false, false, false, false };
			for (int i = 0; i < contentFlags.Count; i++)
			{
				// Each flag is restored from its own key, "StarfixContents0" to
				// "StarfixContents8".
				contentFlags[i] = Recent.getBool("StarfixContents" + i, false);
			}
			if (new CheckBoxWindow(l, contentFlags, "Choose data to export").ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// Choices are saved only after OK, so a cancelled dialog leaves the stored flags
			// unchanged.
			for (int j = 0; j < contentFlags.Count; j++)
			{
				Recent.setBool("StarfixContents" + j, contentFlags[j]);
			}
			// The track tag indexes settings.tracks, so an empty track list stops the export here.
			if (contentFlags[1] && !Enumerable.Any(GlobalSingleton.DataModel.getSelectables<ETrack>()))
			{
				EMessageBox.Show("No Track Found", "Exiting export", "OK", MessageIcon.Error);
				return;
			}
			List<PipetrackerManager> pipeTrackers = dataModel.getSelectables<PipetrackerManager>();
			// The raw pipe tracker tag (index 8) needs at least one pipe tracker manager.
			if (contentFlags[8] && pipeTrackers.Count == 0)
			{
				EMessageBox.Show("No Pipe Tracker Found", "Exiting export", "OK", MessageIcon.Error);
				return;
			}
			// Tags 2 to 7 are all computed from a pipe, so at least one pipe must exist.
			if (contentFlags[2] || contentFlags[3] || contentFlags[4] || contentFlags[5] || contentFlags[6] || contentFlags[7])
			{
				if (!Enumerable.Any(GlobalSingleton.DataModel.getSelectables<EPipeLine>()))
				{
					EMessageBox.Show("No Pipe Found", "Exiting export", "OK", MessageIcon.Error);
					return;
				}
			}
			// Settings is built after the checks, so its lists reflect the data that was
			// validated.
			Settings settings = new Settings(contentFlags);
			if (!new AutoForm(settings, "Configure Export", 400, true, skin: null, "StarfixExchangeExport", 600).ShowDialog(GlobalSingleton.MF))
			{
				return;
			}
			// The KP range defaults to the runline's own range. When any pipe exists, the chosen
			// pipe's min and max KP replace it.
			NMRunline nMRunline = settings.rl[settings.rlResult];
			double startKP = nMRunline.StartKP;
			double endKP = nMRunline.EndKP;
			if (settings.p.Count != 0)
			{
				EPipeLine ePipeLine = settings.p[settings.pResult];
				startKP = ePipeLine.m_minKP;
				endKP = ePipeLine.maxKP;
			}
			// Joins the ticked labels with commas. For example, Events and Track give
			// "Events,Track," and the last character is then removed.
			string contentNames = "";
			for (int k = 0; k < contentFlags.Count; k++)
			{
				if (contentFlags[k])
				{
					contentNames = contentNames + l[k] + ",";
				}
			}
			// Reached when no box was ticked. Nothing is written in that case.
			if (string.IsNullOrEmpty(contentNames))
			{
				return;
			}
			contentNames = contentNames.Remove(Enumerable.Count(contentNames) - 1);
			SimpleGeodesy geodesy = dataModel.GetGeodesy();
			// The header records the pipe code (the runline name), the KP range in invariant
			// culture, the geodesy names and the content list. Vertical Datum is left empty.
			simpleXMLWriter simpleXMLWriter = new simpleXMLWriter();
			((simpleXMLTag)simpleXMLWriter).addTag("Header").setParam("FileVersion", "1.0").setContent("\nPipeCode = " + nMRunline.EModel.Name + " \nStartKP = " + startKP.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\nEndKP = " + endKP.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\nSpheroid = " + geodesy.DatumName + "\nProjection = " + geodesy.ProjectionName + "\nVertical Datum = \nContents = " + contentNames + "\n");
			// Show returns the index of the pressed button, so 1 is Cancel. Cancelling here leaves
			// no file behind, because the writer only saves at the end.
			if (EMessageBox.Show("This process can be long, and locks NaviModel to keep data integrity", "Starfix Export", "Continue|Cancel", MessageIcon.Information) == 1)
			{
				return;
			}
			GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " StarfixNG.Drawing Exchange File Export Started ");
			// Index 8 joins here because raw pipe tracker rows are also built inside
			// CreateTagContent.
			if (contentFlags[2] || contentFlags[3] || contentFlags[4] || contentFlags[5] || contentFlags[6] || contentFlags[7] || contentFlags[8])
			{
				ExportData exportData = new ExportData();
				EPipeLine p = null;
				EFlagLine innerleft = null;
				EFlagLine innerright = null;
				EFlagLine outerleft = null;
				EFlagLine outerright = null;
				EFlagLine cover = null;
				if (settings.p.Count != 0)
				{
					p = settings.p[settings.pResult];
				}
				try
				{
					if (p != null)
					{
						// Takes the first child flag line of each seabed and cover type. A missing
						// type stays null.
						innerleft = Enumerable.FirstOrDefault(Enumerable.OfType<EFlagLine>((IEnumerable<EDigitizedLine>)p.m_Children), (Func<EFlagLine, bool>)((EFlagLine x) => x.m_type == EDigitizedLine.Types.LeftSeabedInner));
						innerright = Enumerable.FirstOrDefault(Enumerable.OfType<EFlagLine>((IEnumerable<EDigitizedLine>)p.m_Children), (Func<EFlagLine, bool>)((EFlagLine x) => x.m_type == EDigitizedLine.Types.RightSeabedInner));
						outerleft = Enumerable.FirstOrDefault(Enumerable.OfType<EFlagLine>((IEnumerable<EDigitizedLine>)p.m_Children), (Func<EFlagLine, bool>)((EFlagLine x) => x.m_type == EDigitizedLine.Types.LeftSeabedOuter));
						outerright = Enumerable.FirstOrDefault(Enumerable.OfType<EFlagLine>((IEnumerable<EDigitizedLine>)p.m_Children), (Func<EFlagLine, bool>)((EFlagLine x) => x.m_type == EDigitizedLine.Types.RightSeabedOuter));
						cover = Enumerable.FirstOrDefault(Enumerable.OfType<EFlagLine>((IEnumerable<EDigitizedLine>)p.m_Children), (Func<EFlagLine, bool>)((EFlagLine x) => x.m_type == EDigitizedLine.Types.Cover));
					}
					TagSettings tagSettings = new TagSettings
					{
						pipe = p,
						startKP = startKP,
						endKP = endKP,
						b_contents = contentFlags,
						innerleft = innerleft,
						innerright = innerright,
						outerleft = outerleft,
						outerright = outerright,
						cover = cover,
						pipeTrackerManager = (Enumerable.Any(pipeTrackers) ? pipeTrackers[0] : null),
						settings = settings,
						kpProvider = nMRunline
					};
					// Cancel is disabled, so running presumably stays true and the loops that
					// check it run to the end.
					ProgressForm pf = new ProgressForm("Exporting", "Please wait" + Environment.NewLine);
					pf.DisableCancel();
					pf.Show(GlobalSingleton.MF);
					// WaitForFinished blocks until the command completes, so exportData, which is
					// a captured local passed by ref, is fully filled before the tags below read
					// it.
					GlobalSingleton.addCommand("Exporting", delegate
					{
						CreateTagContent(tagSettings, pf, ref exportData);
					}).WaitForFinished();
					pf.Close();
					// Each ticked kind gets its own tag, in the fixed order of the flags. A tag
					// whose string was never appended to gets whatever initial content ExportData
					// gives it.
					if (contentFlags[2])
					{
						((simpleXMLTag)simpleXMLWriter).addTag("topofpipe").setParam("Version", "1").setParam("Format", "Kp,Easting,Northing,Height")
							.setContent(exportData.s_topofpipe);
					}
					if (contentFlags[3])
					{
						((simpleXMLTag)simpleXMLWriter).addTag("bottomofpipe").setParam("Version", "1").setParam("Format", "Kp,Easting,Northing,Height")
							.setContent(exportData.s_bottomofpipe);
					}
					if (contentFlags[4])
					{
						((simpleXMLTag)simpleXMLWriter).addTag("meanadjacent").setParam("Version", "1").setParam("Format", "Kp,Easting,Northing,Height")
							.setContent(exportData.s_meanadjacent);
					}
					if (contentFlags[5])
					{
						((simpleXMLTag)simpleXMLWriter).addTag("meanseabed").setParam("Version", "1").setParam("Format", "Kp,Easting,Northing,Height")
							.setContent(exportData.s_meanseabed);
					}
					if (contentFlags[6])
					{
						((simpleXMLTag)simpleXMLWriter).addTag("topofcover").setParam("Version", "1").setParam("Format", "Kp,Easting,Northing,Height")
							.setContent(exportData.s_cover);
					}
					if (contentFlags[7])
					{
						((simpleXMLTag)simpleXMLWriter).addTag("CrossProfiles").setParam("Version", "1").setParam("Format", "DateTime,Kp,Easting,Northing,Height,Heading,PipeDiameter,NoPoints,Delta ENZArrays")
							.setContent(exportData.s_profile);
					}
					if (contentFlags[8])
					{
						((simpleXMLTag)simpleXMLWriter).addTag("PipeTracker").setParam("Version", "1").setParam("Format", "Kp,Easting,Northing,Height")
							.setContent(exportData.s_pipe);
					}
				}
				catch (Exception ex)
				{
					EMessageBox.Show(ex.Message, "Exiting export", "OK", MessageIcon.Error);
					return;
				}
			}
			// Each event within the KP range becomes one line. Its fields come from fixed columns,
			// from key-matched dynamic and static values, and from its ancestors' names.
			if (contentFlags[0])
			{
				string eventData = "\n";
				List<NaviModel.Event.Event> events = dataModel.getSelectables<NaviModel.Event.Event>();
				string _ = GlobalSingleton.DataModel.projectSettings.exportSettings.m_sPipeLineSystem;
				foreach (NaviModel.Event.Event e in events)
				{
					string linkedKpValue = "";
					if (e.LinkedEvent != null)
					{
						linkedKpValue += ((double)e.LinkedEvent.GetDynamicData(DynamicEventData.DynamicEventTypes.KP)).ToString();
					}
					// KP is taken from the runline chosen in the form. Events outside
					// [startKP, endKP] are dropped, and the bounds themselves are kept.
					double eventKp = nMRunline.PositionToKp(e.Location_m);
					// Bounds are inclusive here, whereas AddPipeDataToTag excludes them.
					if (eventKp < startKP || eventKp > endKP)
					{
						continue;
					}
					// Type is the name of the event's fourth ancestor and Description is the name
					// of its second ancestor, so every event needs at least four parent levels.
					string typeText = e.m_Parent.m_Parent.m_Parent.m_Parent.EModel.Name;
					string descriptionText = e.m_Parent.m_Parent.EModel.Name;
					string drametixCode = "";
					string clientCode = "";
					string anomalyNumber = "";
					string fieldJointNumber = "";
					string comment = "";
					string potential = "";
					string wear = "";
					string activity = "";
					string videoNumber = "";
					string diveNumber = "";
					// Keys are matched case-insensitively through ToLower. A value equal to "not
					// defined" becomes empty. Values are appended, so several keys that lower to
					// the same name are concatenated.
					foreach (string dynamicKey in e.GetDynamicKeys())
					{
						string dynamicValue = e.GetDynamicValueObject($"[{dynamicKey}]", 5, "yyyy/MM/dd HH:mm:ss.fff").ToString();
						if (dynamicValue.ToLower() == "not defined")
						{
							dynamicValue = "";
						}
						if (dynamicKey.ToLower() == "anomaly number")
						{
							anomalyNumber += dynamicValue;
						}
						else if (dynamicKey.ToLower() == "field joint number")
						{
							fieldJointNumber += dynamicValue;
						}
						else if (dynamicKey.ToLower() == "comment")
						{
							comment += dynamicValue;
						}
						else if (dynamicKey.ToLower() == "potential")
						{
							potential += dynamicValue;
						}
						else if (dynamicKey.ToLower() == "wear")
						{
							wear += dynamicValue;
						}
						else if (dynamicKey.ToLower() == "activity")
						{
							activity += dynamicValue;
						}
						else if (dynamicKey.ToLower() == "videonumber")
						{
							videoNumber += dynamicValue;
						}
						else if (dynamicKey.ToLower() == "divenumber")
						{
							diveNumber += dynamicValue;
						}
					}
					// Static keys also go through GetDynamicValueObject. The Drametix and client
					// code checks are separate ifs, so they run alongside the if/else chain that
					// follows.
					foreach (string staticKey in e.GetStaticKeys())
					{
						string staticValue = e.GetDynamicValueObject($"[{staticKey}]", 5, "yyyy/MM/dd HH:mm:ss.fff").ToString();
						if (staticValue.ToLower() == "not defined")
						{
							staticValue = "";
						}
						if (staticKey.ToLower() == "drametix code")
						{
							drametixCode += staticValue;
						}
						if (staticKey.ToLower() == "client code")
						{
							clientCode += staticValue;
						}
						if (staticKey.ToLower() == "anomaly number")
						{
							anomalyNumber += staticValue;
						}
						else if (staticKey.ToLower() == "field joint number")
						{
							fieldJointNumber += staticValue;
						}
						else if (staticKey.ToLower() == "comment")
						{
							comment += staticValue;
						}
						else if (staticKey.ToLower() == "potential")
						{
							potential += staticValue;
						}
						else if (staticKey.ToLower() == "wear")
						{
							wear += staticValue;
						}
						else if (staticKey.ToLower() == "activity")
						{
							activity += staticValue;
						}
						else if (staticKey.ToLower() == "videonumber")
						{
							videoNumber += staticValue;
						}
						else if (staticKey.ToLower() == "divenumber")
						{
							diveNumber += staticValue;
						}
					}
					// The column order here decides the row order. The loop below inserts extra
					// fields after Date, after KP and after Height.
					List<DynamicEventData.DynamicEventTypes> eventColumns = new List<DynamicEventData.DynamicEventTypes>();
					eventColumns.Add(DynamicEventData.DynamicEventTypes.Date);
					eventColumns.Add(DynamicEventData.DynamicEventTypes.KP);
					eventColumns.Add(DynamicEventData.DynamicEventTypes.Easting);
					eventColumns.Add(DynamicEventData.DynamicEventTypes.Northing);
					eventColumns.Add(DynamicEventData.DynamicEventTypes.Depth);
					eventColumns.Add(DynamicEventData.DynamicEventTypes.Length);
					eventColumns.Add(DynamicEventData.DynamicEventTypes.Width);
					eventColumns.Add(DynamicEventData.DynamicEventTypes.Height);
					string endKpText = "";
					// End KP is the linked event's KP. Without a linked event the column stays
					// empty.
					if (e.LinkedEvent != null)
					{
						endKpText = e.LinkedEvent.GetDynamicValueObject($"[{DynamicEventData.DynamicEventTypes.KP}]", 5, "yyyy/MM/dd HH:mm:ss.fff").ToString();
					}
					// Select is lazy, so each value is fetched while the foreach enumerates it.
					IEnumerable<Tuple<DynamicEventData.DynamicEventTypes, object>> enumerable = Enumerable.Select(eventColumns, (DynamicEventData.DynamicEventTypes x) => new Tuple<DynamicEventData.DynamicEventTypes, object>(x, e.GetDynamicValueObject($"[{x}]", 5, "yyyy/MM/dd HH:mm:ss.fff")));
					string eventRow = "";
					// Builds the row in the header's order. For example, the first values are
					// DateTime, then DrametixCode, Type, Description, then Kp, EndKp, and so on up
					// to Height, VideoNumber, DiveNumber, each followed by a comma.
					foreach (Tuple<DynamicEventData.DynamicEventTypes, object> item in enumerable)
					{
						eventRow = eventRow + item.Item2 + ",";
						if (item.Item1 == DynamicEventData.DynamicEventTypes.Date)
						{
							eventRow = eventRow + drametixCode + ",";
							eventRow = eventRow + typeText + ",";
							eventRow = eventRow + descriptionText + ",";
						}
						if (item.Item1 == DynamicEventData.DynamicEventTypes.KP)
						{
							eventRow = eventRow + endKpText + ",";
						}
						if (item.Item1 == DynamicEventData.DynamicEventTypes.Height)
						{
							eventRow = eventRow + videoNumber + ",";
							eventRow = eventRow + diveNumber + ",";
						}
					}
					// Drops the trailing comma before the remaining fields are added. clientCode
					// fills the ExportCode column named in the header.
					eventRow = eventRow.Remove(Enumerable.Count(eventRow) - 1);
					eventData = eventData + eventRow + "," + anomalyNumber + "," + clientCode + "," + fieldJointNumber + "," + potential + "," + wear + "," + activity + "," + comment + "\n";
				}
				((simpleXMLTag)simpleXMLWriter).addTag(l[0]).setParam("Version", "1").setParam("Format", "DateTime, DrametixCode, Type, Description, Kp, EndKp, Easting, Northing, Depth, Length, Width, Height, VideoNumber, DiveNumber, AnomalyNumber, ExportCode, FieldJointNumber, Potential, Wear, Activity, Comment")
					.setContent(eventData);
			}
			// The track tag uses the track and runline chosen in the form, and getTrackData fills
			// trackdata on a queued command that is awaited.
			if (contentFlags[1])
			{
				ETrack eTrack = settings.tracks[settings.etResult];
				double kpbeg1 = 0.0;
				double kpend = 0.0;
				string trackdata = "\n";
				ProgressForm progressForm = new ProgressForm("Exporting track", $"Please wait{Environment.NewLine}");
				progressForm.DisableCancel();
				progressForm.Show(GlobalSingleton.MF);
				// Track and runline travel in an object array that getTrackData unpacks by
				// position: track first, runline second.
				object[] o = new object[2] { eTrack, settings.rl[settings.rlResult] };
				GlobalSingleton.addCommand("Exporting track", delegate
				{
					getTrackData(o, progressForm, ref trackdata, ref kpbeg1, ref kpend);
				}).WaitForFinished();
				progressForm.Close();
				((simpleXMLTag)simpleXMLWriter).addTag(l[1]).setParam("Name", eTrack.EModel.Name)
					.setParam("Version", "1")
					.setParam("Format", "Kp,Easting,Northing,Height")
					.setContent(trackdata);
			}
			// All tags are written together here, so an early return anywhere above leaves no
			// file.
			simpleXMLWriter.write(sFilename);
			GlobalSingleton.LogMessage(DateTime.Now.ToStringHH() + " StarfixNG.Drawing Exchange File Export Ended ");
			EMessageBox.Show("Exporting Process Finished", "Starfix Export", "OK", MessageIcon.Information);
		}

		/// <summary>
		/// Dispatches the content builders inside the queued command. Pipe rows are built only when
		/// a pipe exists. Cross profiles pass the pipe on, and the earlier pipe check guarantees
		/// one exists when index 7 is ticked.
		/// </summary>
		private static void CreateTagContent(TagSettings tagSettings, ProgressForm progressForm, ref ExportData exportData)
		{
			EPipeLine pipe = tagSettings.pipe;
			if (pipe != null)
			{
				AddPipeDataToTag(tagSettings, progressForm, ref exportData, pipe);
			}
			if (tagSettings.b_contents[7])
			{
				AddCrossProfileToTag(tagSettings, progressForm, exportData, pipe);
			}
			if (tagSettings.b_contents[8])
			{
				AddPipeTrackerToTag(progressForm, exportData);
			}
		}

		/// <summary>
		/// Writes one row per record of the first pipe tracker manager: KP, easting, northing, and
		/// height equal to -Z. m_vKp is indexed in parallel with m_vPoints, so both must hold the
		/// same count. For example, Z 1234 gives a height of -12.34.
		/// </summary>
		private static void AddPipeTrackerToTag(ProgressForm progressForm, ExportData exportData)
		{
			List<PipetrackerManager> selectables = GlobalSingleton.DataModel.getSelectables<PipetrackerManager>();
			if (selectables.Count <= 0)
			{
				return;
			}
			PipContainer allRecords = selectables[0]?.getAllRecords();
			if (allRecords == null)
			{
				return;
			}
			List<EVector3D> vPoints = allRecords.m_vPoints;
			int count = vPoints.Count;
			for (int i = 0; i < count; i++)
			{
				// Breaking on a stopped progress form keeps the rows written so far.
				progressForm.onProgress((double)i / (double)count, $"{i + 1}/{count}");
				if (!progressForm.running)
				{
					break;
				}
				exportData.s_pipe = exportData.s_pipe + allRecords.m_vKp[i].ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(vPoints[i].X * 0.01, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(vPoints[i].Y * 0.01, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(0.0 - vPoints[i].Z * 0.01, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
			}
		}

		/// <summary>
		/// Walks the pipe's own KP range in steps of the profile interval. At each KP it writes a
		/// header with the time, position, top-of-pipe height, heading, diameter and point count,
		/// followed by the flattened offset triplets of the profile.
		/// </summary>
		private static void AddCrossProfileToTag(TagSettings tagSettings, ProgressForm progressForm, ExportData exportData, EPipeLine pipe)
		{
			double kpStart = pipe.minKP;
			double kpEnd = pipe.maxKP;
			Settings settings = tagSettings.settings;
			ETrack track = getTrack(settings);
			// Without the first profile, the start moves to the first multiple of the interval
			// strictly above minKP. For example, minKP 0.11 with a 0.025 step gives 0.125.
			if (!settings.useFirstProfile)
			{
				double firstNodeKp = 0.0;
				while (firstNodeKp <= kpStart)
				{
					firstNodeKp += (double)settings.betweenNodes_m * 0.001;
				}
				kpStart = firstNodeKp;
			}
			double kpRange = Math.Abs(kpEnd - kpStart);
			int profileIndex = 0;
			for (double kp = kpStart; kp <= kpEnd; kp += (double)settings.betweenNodes_m * 0.001)
			{
				EVector3D position_m = pipe.KpToPipePoint(kp);
				// scaledPosition is used only for the easting and northing fields. The survey
				// queries use the unscaled position.
				EVector3D scaledPosition = new EVector3D(position_m.X * 0.01, position_m.Y * 0.01, position_m.Z * 0.01);
				progressForm.onProgress(kp / kpRange, kp.ToString() + "/" + kpRange);
				if (!progressForm.running)
				{
					break;
				}
				bool useRawPoints = settings.res == 0;
				// DateTime ticks are 100 ns long, so dividing the tick difference by 10^7 gives
				// whole seconds since 1970-01-01.
				long unixSeconds = (track.getTimeForPosition(position_m, out var _).Ticks - new DateTime(1970, 1, 1).Ticks) / 10000000;
				string deltas = "";
				EVector3D delta = new EVector3D();
				BaseSurvey sur = GlobalSingleton.DataModel.GetSurvey();
				// The normal is rescaled to one sample step, so sample i lies i steps across the
				// pipe from its centre.
				EVector3D nonOneNormalizedNormal = pipe.getInterpolatedNormalAt(kp);
				nonOneNormalizedNormal.normalize((double)settings.width_m * 100.0 / (double)settings.noOfPoints);
				EVector3D alongDirection = new EVector3D();
				// Rotating the normal by 90 degrees, (x, y) to (-y, x), gives the along-pipe
				// direction, whose heading is written as the profile heading.
				alongDirection.set(0.0 - nonOneNormalizedNormal.y, nonOneNormalizedNormal.x, 0.0);
				double r = alongDirection.heading();
				int numpoints = settings.noOfPoints;
				// Half the diameter is subtracted from the centre Z to get the top of the pipe.
				// All offsets and the written height are measured from this value.
				double depth_topOfPipe_cm = position_m.Z - pipe.getPipeDiameterAtKp_cm(kp) * 0.5;
				if (useRawPoints)
				{
					// Both helpers return the offset string and update numpoints through ref, so
					// the count written always matches the number of triplets.
					deltas = DeltasFromRawPointsForCrossProfile(tagSettings, position_m, nonOneNormalizedNormal, sur, depth_topOfPipe_cm, deltas, ref numpoints);
				}
				else
				{
					deltas = DeltasFromCurrentDTMSurfaceForCrossProfile(tagSettings, delta, position_m, nonOneNormalizedNormal, sur, depth_topOfPipe_cm, deltas, ref numpoints);
				}
				string positionFields = kp.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(scaledPosition.X, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(scaledPosition.Y, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
				double topOfPipeHeight = 0.0 - depth_topOfPipe_cm * 0.01;
				exportData.s_profile = exportData.s_profile + unixSeconds + "," + positionFields + Math.Round(topOfPipeHeight, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(r, 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (pipe.getPipeDiameterAtKp_cm(kp) * 0.01).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + numpoints.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + deltas + "\n";
				// After the profile at minKP, kp jumps to the first multiple of the interval at or
				// above kpStart, rounded to 4 decimals. The for-increment then adds one step, so
				// with kpStart 0.11 and a 0.025 step the next profile is at 0.15.
				if (profileIndex == 0 && settings.useFirstProfile)
				{
					double nextNodeKp = 0.0;
					while (nextNodeKp < kpStart)
					{
						nextNodeKp += (double)settings.betweenNodes_m * 0.001;
					}
					kp = Math.Round(nextNodeKp, 4);
				}
				profileIndex++;
				// When the next step would overshoot kpEnd, kp moves back so that the increment
				// lands on kpEnd. For example, with kpEnd 0.31, a step of 0.025 and kp at 0.3, kp
				// becomes 0.285 and the next profile is at 0.31.
				if (settings.useLastProfile && kp + (double)settings.betweenNodes_m * 0.001 > kpEnd && kp + (double)settings.betweenNodes_m * 0.001 < kpEnd + (double)settings.betweenNodes_m * 0.001)
				{
					kp = Math.Round(kpEnd - (double)settings.betweenNodes_m * 0.001, 4);
				}
			}
		}

		/// <summary>
		/// Returns the chosen track, or the ROV info provider when that entry is null. The time
		/// lookup in the cross profile depends on this result.
		/// </summary>
		private static ETrack getTrack(Settings settings)
		{
			ETrack eTrack = settings.tracks[settings.etResult];
			if (eTrack == null)
			{
				eTrack = GlobalSingleton.DataModel.GetRovInfoProvider() as ETrack;
			}
			return eTrack;
		}

		/// <summary>
		/// Samples the DTM at i from -n/2 up to n/2-1 steps along the normal. For example, 500
		/// points give -250 to 249, and 5 points give -2 to 1 because of integer division. A Z
		/// equal to int.MinValue means the surface has no value there, so the sample is dropped and
		/// the count is reduced. delta serves only as scratch storage.
		/// </summary>
		private static string DeltasFromCurrentDTMSurfaceForCrossProfile(TagSettings tagSettings, EVector3D delta, EVector3D record_cm, EVector3D NonOneNormalizedNormal, BaseSurvey sur, double depth_topOfPipe_cm, string deltas, ref int numOfPoints)
		{
			for (int i = -(tagSettings.settings.noOfPoints / 2); i < tagSettings.settings.noOfPoints / 2; i++)
			{
				delta.x = record_cm.x + NonOneNormalizedNormal.x * (double)i;
				delta.y = record_cm.y + NonOneNormalizedNormal.y * (double)i;
				delta.z = sur.GetDTMZ(delta.x, delta.y);
				if (delta.z != -2147483648.0)
				{
					// Offsets are taken relative to the profile centre and divided by 100. The
					// depth offset is the top-of-pipe value minus the surface Z.
					double dEast = (0.0 - (record_cm.X - delta.X)) / 100.0;
					double dNorth = (0.0 - (record_cm.Y - delta.Y)) / 100.0;
					double dDepth = (depth_topOfPipe_cm - delta.Z) / 100.0;
					string dEastText = Math.Round(dEast, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
					string dNorthText = Math.Round(dNorth, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
					string dDepthText = Math.Round(dDepth, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
					deltas = deltas + dEastText + ",";
					deltas = deltas + dNorthText + ",";
					deltas = deltas + dDepthText + ",";
				}
				else
				{
					numOfPoints--;
				}
			}
			return deltas;
		}

		/// <summary>
		/// Writes every track record as KP, easting, northing, and height equal to -z, with KP
		/// measured on the given runline. The first and last records are read before the loop, so
		/// the track needs at least one record. kpbeg and kpend receive the KPs of those two
		/// records.
		/// </summary>
		private static void getTrackData(object[] o, ProgressForm pf, ref string trackdata, ref double kpbeg, ref double kpend)
		{
			ETrack eTrack = o[0] as ETrack;
			NMRunline nMRunline = o[1] as NMRunline;
			var readOnlyList = eTrack.getRecords();
			TrackRecord firstRecord = readOnlyList[0];
			TrackRecord lastRecord = readOnlyList[readOnlyList.Count - 1];
			EVector3D startPoint = new EVector3D((double)firstRecord.x * 0.01, (double)firstRecord.y * 0.01, (double)firstRecord.z * 0.01);
			EVector3D endPoint = new EVector3D((double)lastRecord.x * 0.01, (double)lastRecord.y * 0.01, (double)lastRecord.z * 0.01);
			kpbeg = nMRunline.PositionToKp(startPoint);
			kpend = nMRunline.PositionToKp(endPoint);
			int count = readOnlyList.Count;
			for (int i = 0; i < count; i++)
			{
				var currentRecord = readOnlyList[i];
				EVector3D point = new EVector3D((double)currentRecord.x * 0.01, (double)currentRecord.y * 0.01, (double)currentRecord.z * 0.01);
				double kp = nMRunline.PositionToKp(point);
				// Values are not rounded, unlike the other tags.
				trackdata = trackdata + kp.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + point.x.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + point.y.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (-point.z).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
				pf.onProgress((double)i / (double)count, $"{i + 1}/{count}");
				if (!pf.running)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Builds one shared prefix of KP, easting and northing per pipe vertex and hands it to
		/// each ticked helper. The vertex index i is also used to index the diameters and the flag
		/// lines' point lists, so those lists must run parallel to the pipe vertices.
		/// </summary>
		private static void AddPipeDataToTag(TagSettings tagSettings, ProgressForm progressForm, ref ExportData exportData, EPipeLine pipe)
		{
			int count = pipe.m_vPoints_cm.Count;
			for (int i = 0; i < count; i++)
			{
				progressForm.onProgress((double)i / (double)count, $"{i + 1}/{count}");
				if (!progressForm.running)
				{
					break;
				}
				EVector3D vertexCm = pipe.m_vPoints_cm[i];
				EVector3D vertexM = new EVector3D(vertexCm.X * 0.01, vertexCm.Y * 0.01, vertexCm.Z * 0.01);
				double kp = tagSettings.kpProvider.PositionToKp(vertexM);
				// Both bounds are exclusive here, so a vertex exactly at startKP or endKP is
				// skipped.
				if (!(kp <= tagSettings.startKP) && !(kp >= tagSettings.endKP))
				{
					string s_ = kp.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(vertexM.X, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Math.Round(vertexM.Y, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
					if (tagSettings.b_contents[2])
					{
						AddTopOfPipeToTag(ref exportData.s_topofpipe, vertexCm, pipe, i, s_);
					}
					if (tagSettings.b_contents[3])
					{
						AddBottomOfPipeToTag(ref exportData.s_bottomofpipe, vertexCm, pipe, i, s_);
					}
					if (tagSettings.b_contents[4])
					{
						AddMeanAdjacentToTag(tagSettings, ref exportData.s_meanadjacent, i, s_);
					}
					if (tagSettings.b_contents[5])
					{
						AddMeanSeabedToTag(tagSettings, ref exportData.s_meanseabed, i, s_);
					}
					if (tagSettings.b_contents[6])
					{
						AddCoverToTag(tagSettings, ref exportData.s_cover, vertexCm, pipe, i, s_);
					}
				}
			}
		}

		/// <summary>
		/// Top of pipe is the centre Z minus half the diameter, negated and scaled. For example, Z
		/// 5000 with diameter 100 gives 4950, written as -49.5.
		/// </summary>
		private static void AddTopOfPipeToTag(ref string s_topofpipe, EVector3D record_cm, EPipeLine pipe, int i, string s)
		{
			double topOfPipeDepth = record_cm.Z - pipe.getPipeDiameterAt_cm(i) * 0.5;
			s_topofpipe = s_topofpipe + s + Math.Round(0.0 - topOfPipeDepth * 0.01, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
		}

		/// <summary>
		/// A cover row is written only where the top-of-pipe Z is greater than the mean of the
		/// inner seabed lines. It needs the cover line and both inner lines, and the cover line's
		/// own Z is what gets written.
		/// </summary>
		private static void AddCoverToTag(TagSettings tagSettings, ref string s_cover, EVector3D record_cm, EPipeLine pipe, int i, string s)
		{
			if (tagSettings.cover != null && tagSettings.innerleft != null && tagSettings.innerright != null)
			{
				double topOfPipeDepth = record_cm.Z - pipe.getPipeDiameterAt_cm(i) * 0.5;
				double meanAdjacentDepth = (tagSettings.innerleft.m_vPointList_cm[i].Z + tagSettings.innerright.m_vPointList_cm[i].Z) * 0.5;
				if (topOfPipeDepth - meanAdjacentDepth > 0.0)
				{
					s_cover = s_cover + s + Math.Round(tagSettings.cover.m_vPointList_cm[i].Z * -0.01, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
				}
			}
		}

		/// <summary>
		/// Mean seabed is the average of the two outer lines' Z, negated and scaled. For example,
		/// 5000 and 5020 give -50.1.
		/// </summary>
		private static void AddMeanSeabedToTag(TagSettings tagSettings, ref string s_meanseabed, int i, string s)
		{
			if (tagSettings.outerleft != null && tagSettings.outerright != null)
			{
				double meanSeabedHeight = 0.0 - (tagSettings.outerleft.m_vPointList_cm[i].Z + tagSettings.outerright.m_vPointList_cm[i].Z) * 0.5 * 0.01;
				s_meanseabed = s_meanseabed + s + Math.Round(meanSeabedHeight, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
			}
		}

		/// <summary>
		/// Mean adjacent level uses the two inner lines, averaged the same way as the mean seabed.
		/// </summary>
		private static void AddMeanAdjacentToTag(TagSettings tagSettings, ref string s_meanadjacent, int i, string s)
		{
			if (tagSettings.innerleft != null && tagSettings.innerright != null)
			{
				double meanAdjacentHeight = 0.0 - (tagSettings.innerleft.m_vPointList_cm[i].Z + tagSettings.innerright.m_vPointList_cm[i].Z) * 0.5 * 0.01;
				s_meanadjacent = s_meanadjacent + s + Math.Round(meanAdjacentHeight, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
			}
		}

		/// <summary>
		/// Works out to the centre Z plus half the diameter. For example, Z 5000 with diameter 100
		/// gives 5050, written as -50.5.
		/// </summary>
		private static void AddBottomOfPipeToTag(ref string s_bottomofpipe, EVector3D record_cm, EPipeLine pipe, int i, string s)
		{
			double bottomOfPipeHeight = 0.0 - (record_cm.Z - pipe.getPipeDiameterAt_cm(i) * 0.5 + pipe.getPipeDiameterAt_cm(i)) * 0.01;
			s_bottomofpipe = s_bottomofpipe + s + Math.Round(bottomOfPipeHeight, 3).ToString(System.Globalization.CultureInfo.InvariantCulture) + "\n";
		}

		private static string DeltasFromRawPointsForCrossProfile(TagSettings tagSettings, EVector3D record_cm, EVector3D NonOneNormalizedNormal, BaseSurvey sur, double depth_topOfPipe_cm, string deltas, ref int numpoints)
		{
			// The rectangle spans the profile width across the pipe and ±6 cm along the pipe
			// around each end. Raw points inside it become the profile.
			double normalLength = NonOneNormalizedNormal.lenXY();
			// A unit along-pipe vector (-y, x), scaled to 6.
			double alongX = (0.0 - NonOneNormalizedNormal.y) / normalLength * 6.0;
			double alongY = NonOneNormalizedNormal.x / normalLength * 6.0;
			// Corners 1 and 2 sit at +n/2 steps and corners 3 and 4 at -n/2 steps. Listed in order
			// 1, 2, 3, 4, they go around the rectangle without crossing.
			EVector2D corner1 = new EVector2D(record_cm.x + NonOneNormalizedNormal.x * (double)tagSettings.settings.noOfPoints / 2.0 - alongX, record_cm.y + (NonOneNormalizedNormal.y * (double)tagSettings.settings.noOfPoints / 2.0 - alongY));
			EVector2D corner2 = new EVector2D(record_cm.x + NonOneNormalizedNormal.x * (double)tagSettings.settings.noOfPoints / 2.0 + alongX, record_cm.y + (NonOneNormalizedNormal.y * (double)tagSettings.settings.noOfPoints / 2.0 + alongY));
			EVector2D corner4 = new EVector2D(record_cm.x + NonOneNormalizedNormal.x * (double)(-tagSettings.settings.noOfPoints / 2) - alongX, record_cm.y + (NonOneNormalizedNormal.y * (double)(-tagSettings.settings.noOfPoints / 2) - alongY));
			EVector2D corner3 = new EVector2D(record_cm.x + NonOneNormalizedNormal.x * (double)(-tagSettings.settings.noOfPoints / 2) + alongX, record_cm.y + (NonOneNormalizedNormal.y * (double)(-tagSettings.settings.noOfPoints / 2) + alongY));
			EPolygon2D polygon_cm = new EPolygon2D(new List<EVector2D> { corner1, corner2, corner3, corner4 });
			List<EVector3D> rawPoints = sur.GetRawPoints(polygon_cm);
			for (int i = 0; i < rawPoints.Count; i++)
			{
				EVector3D eVector3D = rawPoints[i];
				double dEast = (0.0 - (record_cm.X - eVector3D.X)) / 100.0;
				double dNorth = (0.0 - (record_cm.Y - eVector3D.Y)) / 100.0;
				double dDepth = (depth_topOfPipe_cm - eVector3D.Z) / 100.0;
				string dEastText = Math.Round(dEast, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
				string dNorthText = Math.Round(dNorth, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
				string dDepthText = Math.Round(dDepth, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
				deltas = deltas + dEastText + ",";
				deltas = deltas + dNorthText + ",";
				deltas = deltas + dDepthText + ",";
			}
			// The count of raw points found replaces noOfPoints, so it can be larger or smaller
			// than the setting, and it is 0 when the rectangle holds no points.
			numpoints = rawPoints.Count;
			return deltas;
		}
	}
}
