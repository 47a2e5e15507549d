/*
 * Implements menu and script actions on the project data model: creating live-data, digitizing,
 * waypoint, chart and measuring nodes, building a difference model between two surveys, merging
 * tracks, steering the current view's camera follow and zoom, moving the camera to a clipboard
 * position or time, zipping and uploading the project, formatting crash-log parameters and
 * supplying a runline KP range to KP axis windows. Most creation commands pick a parent from the
 * current selection, add the new node and then select it. Slow work runs as a job on the command
 * manager, and its result goes back to the UI thread through BeginInvoke on the main form. Camera
 * commands go to the current map view's camera.
 */
using Alvetro;
using Alvetro.Common;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro;
using CaltaTec;
using EJoystick;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using ZenbeDex;

using NaviModel.Runline;
using NaviModel.VideoImaging;

namespace NaviModel
{
	public partial class DataModel : ENMSelectable, SelroNor.IDocument, IDrawRoot, IObjectFactory,
		CaltaTec.GLParameters.IGraphicsErrorListener, ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
	{
		/// <summary>
		/// Adds a new difference monitor under the live data manager, creating that manager if
		/// needed, but only when the provider's Validate call succeeds. A failed validation leaves
		/// the project untouched.
		/// </summary>
		public void onNewDifferenceMonitor()
		{
			LiveDifferenceProvider lprovider = LiveDifferenceProvider.GetLiveDataNode();
			if (lprovider.Validate())
			{
				GetLiveDataManager(true).AddChild(lprovider, true);
				Select(lprovider);
			}
		}

		public void onNewDTMDifferenceMonitor()
		{
			Live_Data.LiveDTMDifferenceProvider lprovider = Live_Data.LiveDTMDifferenceProvider.GetLiveDataNode();
			if (lprovider.Validate())
			{
				GetLiveDataManager(true).AddChild(lprovider, true);
				Select(lprovider);
			}
		}

		/// <summary>
		/// Unlike the difference monitors, the logger is added and selected without any validation
		/// step.
		/// </summary>
		public void onNewLiveDataLogger()
		{
			Live_Data.Live_Data_Logger.LiveDataLogger lprovider = new Live_Data.Live_Data_Logger.LiveDataLogger();
			GetLiveDataManager(true).AddChild(lprovider, true);
			Select(lprovider);
			
		}

		/// <summary>
		/// Passes null parameters to the static runline-attribute publisher.
		/// </summary>
		public void onPublishRunlineAttributes()
		{
			KP2LiveData.s_onkp2livedata(null);
		}

		/// <summary>
		/// The factory may return null, and then nothing is added. The new producer is not
		/// selected, unlike the monitors above.
		/// </summary>
		public void onNewCustomLiveData()
		{
			Live_Data.CustomLiveDataProducer cprovider = Live_Data.CustomLiveDataProducer.GetCustomLiveDataProducer();
			if (cprovider != null)
				GetLiveDataManager(true).AddChild(cprovider, true);
		}

		public void onNewVolumeDifferenceLiveData()
		{
			Live_Data.LiveVolumeInfoProvider cprovider = Live_Data.LiveVolumeInfoProvider.GetLiveDataProducer();
			if (cprovider != null)
				GetLiveDataManager(true).AddChild(cprovider, true);
		}

		public void onNewLivePointCloud()
		{
			LivePointCloud.CreateLiveDataNode();
		}

		public void onNewKpMonitor()
		{
			KpMonitor lprovider = new KpMonitor();
			GetLiveDataManager(true).AddChild(lprovider, true);
			Select(lprovider);
		}

		public void onAddVelodyneLidar()
		{
			GetOnlineManager(true).onAddVelodyneLidar();
		}

		/// <summary>
		/// Clears the recorded track of every E3DLink that getSelectables returns.
		/// </summary>
		public void onClearTracks()
		{
			foreach (E3DLink c in getSelectables<E3DLink>())
				c.OnClearTrack();
		}

		/// <summary>
		/// A null list means the user cancelled the picker. Each chosen imaging series then opens
		/// its own nearest-image view.
		/// </summary>
		public void onNewNearestImageView()
		{
			List<VideoImaging.ImagingSeries> value = getSelectablesFromUser<VideoImaging.ImagingSeries>("Nearest Image Window");
			if (value == null)
				return;

			foreach (var v in value)
				v.onNearestImageView();
		}

		public void onNewClockWindow()
		{
			ClockWindowNode v = new ClockWindowNode();
			GetDataModel().GetViews().AddChild(v);
			Refresh(GetDataModel().GetViews());
		}

		/// <summary>
		/// With one survey the user is not asked to choose. With more than one, the user picks from
		/// a list, and null means cancel.
		/// </summary>
		public void onBlockStatistics()
		{
			string caption = "Block Statistics";
			List<DBSurvey> surveys = getSelectables<DBSurvey>(true);
			if (surveys.Count == 0)
			{
				EMessageBox.ShowError("No models in project", caption);
				return;
			}

			DBSurvey s = null;
			if (surveys.Count == 1)
				s = surveys[0];
			else
			{
				s = getSelectableFromUser(caption, GlobalSingleton.MF, surveys);
				if (s == null)
					return;
			}

			s.onBlockStatistics();
		}

		public void onGenerateVolumeReport()
		{
			VolumeReport.onGenerateVolumeReport(ExportPath);
		}

		/// <summary>
		/// The settings object is filled by the generic dialog. Its host stays null when the user
		/// confirmed without choosing anything.
		/// </summary>
		public void onCalculateArea()
		{
			CalculateAreaSettings z = new CalculateAreaSettings();
			if (!new AutoForm(z, "Calculate Area", 300, false, null, null, 600).ShowDialog(GlobalSingleton.MF))
				return;

			if (z.host == null)
			{
				EMessageBox.ShowError("Nothing selected!", "Calculate Area");
				return;
			}
			doCalculateArea(z.host);

		}

		/// <summary>
		/// Collects the two surveys, cell size and mode from the dialog and an output .db path from
		/// a save dialog. It then queues the calculation as a background job, so this method
		/// returns before the file exists.
		/// </summary>
		public void onCreateDifferenceModel()
		{
			List<BaseSurvey> baseSurveys = getSelectables<BaseSurvey>();
			if (baseSurveys.Count == 0)
			{
				EMessageBox.ShowError("No models in your project", "DTM calculation");
				return;
			}

			DifferenceModelForm a = new DifferenceModelForm(baseSurveys);

			if (a.ShowDialog() == DialogResult.OK)
				if (a.db1 != null && a.db2 != null)
				{
					string sfile = EFile.saveFileDialog("DB Survey (*.db)|*.db");
					if (sfile != null)
					{
						// Deletes an existing file first and ignores any failure. The second
						// existence check then catches a file that could not be removed, for
						// example because it is locked, and stops before the job is queued.
						if (File.Exists(sfile))
						{
							try
							{
								File.Delete(sfile);
							}
							catch (Exception)
							{
							}
						}
						if (File.Exists(sfile))
						{
							EMessageBox.Show("Unable to overwrite file..");
							return;
						}

						DBcontainer container = new DBcontainer(a.db1, a.db2, a.db1.geo, a.db2.geo, a.m_nCellsize, sfile, a.calculationMode);
						GlobalSingleton.CmdManager.Add("DTM calculation", wCreateDifferenceModel, container);
					}
				}
		}

		/// <summary>
		/// Runs on the command manager's worker with its progress callback. Both surfaces are built
		/// with the same cell size, so the two grids line up. The finished file is then loaded on
		/// the UI thread.
		/// </summary>
		private void wCreateDifferenceModel(object obj, progressCallback cb)
		{
			DBcontainer container = (DBcontainer)obj;
			DBSurvey.iCalDifferenceSurface s1 = getSurface(container.db1, container.geo1, container.nCellsize);
			DBSurvey.iCalDifferenceSurface s2 = getSurface(container.db2, container.geo2, container.nCellsize);
			DBSurvey.DifferenceModel(s1, s2, container.nCellsize, container.sFile, container.calculationMode, cb);
			GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(createDifferenceModelEnd), container.sFile);
		}

		/// <summary>
		/// A survey that has a map displayer is read from its DBSurvey tree database and the
		/// displayer's map file. Without a displayer, the survey is treated as a TinSurvey.
		/// </summary>
		private static DBSurvey.iCalDifferenceSurface getSurface(DBSurvey.DBGeo dbg, GeometryMapDisplayer d, int nCellsize)
		{
			if (d != null)
				return new DBSurvey.NaviModelBaseDBCalDifferenceSurface((dbg.sur as DBSurvey).tree.db, d.GetMapFilename(), nCellsize);

			return new DBSurvey.TinSurveyCalDifferenceSurface(dbg.sur as TinSurvey, nCellsize);
		}

		/// <summary>
		/// Loads the result file into the project through the same path as a file dropped onto the
		/// window.
		/// </summary>
		private void createDifferenceModelEnd(object args)
		{
			string sRes = args as string;
			GetDataModel().OnDragDrop(sRes);
		}

		/// <summary>
		/// Works as a toggle. If a waypoint tool is already the input listener, it is switched off
		/// and null is returned. Otherwise a new tool is installed with its cursor and returned, so
		/// the caller can configure it.
		/// </summary>
		public NewWayPointTool onAddWaypoints(bool askForName = true)
		{
			if (GlobalSingleton.DataModel.InputListenerIs(typeof(NewWayPointTool)))
			{
				GetDataModel().SetInputListenerToNothing();
				return null;
			}

			NewWayPointTool ret= new NewWayPointTool(askForName);
			GlobalSingleton.DataModel.SetInputListener(ret, ret, "AddFix.cur");
			return ret;
		}

		/// <summary>
		/// Builds one merged track, removes every source track from its parent with the Visible and
		/// Dispose events, and then adds the merged track to the project. The sources are gone by
		/// the time the merged track is added.
		/// </summary>
		public void onMergeTracks()
		{
			List<ETrack> selectables = GlobalSingleton.DataModel.getSelectables<ETrack>();
			ETrack t= MergeTracks(selectables);
			foreach (ETrack et in selectables)
				et.m_Parent.RemoveChild(et, ESelectable.RemoveEvents.Visible | ESelectable.RemoveEvents.Dispose);

			t.addToProject();
		}

		/// <summary>
		/// Records are appended in the order the tracks are enumerated, each track's records in its
		/// own order, and then handed to the new track in one addData call.
		/// </summary>
		private static ETrack MergeTracks(IEnumerable<ETrack> tracks)
		{
			List<TrackRecord> records = new List<TrackRecord>();
			ETrack ret=new ETrack();
			foreach (ETrack et in tracks)
				records.AddRange(et.getRecords());

			ret.addData(records);
			return ret;
		}

		/// <summary>
		/// Does nothing unless this instance has master capabilities.
		/// </summary>
		public void onStarRunline()
		{
			if (!SyncRoot.HasMasterCapabilities())
				return;

			GetRunlineManager(true).CreateStarRunline();
		}
		public EDigitizedLine onNewDigitizedLine()
		{
			return NewThings.onNewDigitizedLine(getNewLineDestination());
		}
		public Waypoint onNewWaypoint()
		{
			return NewThings.onNewWaypoint(getNewWaypointDestination());
		}
		public Chart onNewChart()
		{
			return NewThings.onNewChart(getNewChartDestination());
		}
		public void onNewRunline()
		{
			NewThings.onNewRunline(getNewRunlineDestination());
		}

		private ProjectTree.RunlineManager getNewRunlineDestination()
		{
			return GetRunlineManager(false);
		}

		/// <summary>
		/// Parent for a new digitized line: a selected line group, or the parent of a selected
		/// line, or else the digitized line manager, which is not created here.
		/// </summary>
		private ENMSelectable getNewLineDestination()
		{
			ENMSelectable sel = GetSelectedItem();
			if (sel is NMLineGroup cand)
				return cand;

			if (sel is EDigitizedLine el)
				return el.m_Parent as ENMSelectable;

			return GetDigitizedLineManager(false);
		}

		/// <summary>
		/// Prefers the current waypoint container's target over the selection. It returns null when
		/// neither gives a waypoint file.
		/// </summary>
		private WaypointFile getNewWaypointDestination()
		{
			WaypointFile target = m_CurrentWaypointContainer?.Target;
			if (target != null)
				return target;

			WaypointFile sel = GetSelectedItem() as WaypointFile;
			if (sel != null)
				return sel;

			return null;
		}
		/// <summary>
		/// Falls back to the first chart series in the project, or null if there is none.
		/// </summary>
		private ChartSeries getNewChartDestination()
		{
			ENMSelectable sel = GetSelectedItem();
			if (sel is ChartSeries cand)
				return cand;

			if (sel is Chart chart)
				return chart.m_Parent as ChartSeries;

			return GlobalSingleton.DataModel.getSelectables<ChartSeries>().FirstOrDefault();
		}

		/// <summary>
		/// New pipe and cover lines both need a valid pipe diameter first. They are added only when
		/// StartDigitizing succeeds.
		/// </summary>
		public void onNewDigitizedPipe()
		{
			if (!EnsureProperPipeDiameter())
				return;

			EDigitizedLine diglin = new EDigitizedLine(EDigitizedLine.Types.Pipe);
			if (diglin.StartDigitizing())
			{
				GetDigitizedLineManager(true).AddChild(diglin, true);
				Select(diglin);
			}
		}
		public void onNewDigitizedCover()
		{
			if (!EnsureProperPipeDiameter())
				return;

			// Added without the extra argument that the pipe case passes, so the whole model is
			// refreshed explicitly before the new line is selected.
			EDigitizedLine diglin = new EDigitizedLine(EDigitizedLine.Types.Cover);
			if (diglin.StartDigitizing())
			{
				GetDigitizedLineManager(true).AddChild(diglin);
				Refresh(this);
				Select(diglin);
			}
		}

		/// <summary>
		/// Seeds the detector with the camera's current heading in degrees and the current target
		/// position in centimetres.
		/// </summary>
		public void onInteractivePipeFinder()
		{
			if (!EnsureProperPipeDiameter())
				return;

			PipeAutoDetectorParameters parameters = new PipeAutoDetectorParameters(null);
			parameters.start_direction = GlobalSingleton.glp.Camera.ZAngle_deg;
			parameters.start_point = GlobalSingleton.getTargetENZ_cm();
			parameters.Show(GlobalSingleton.MF, true);
		}

		/// <summary>
		/// Needs both a valid pipe diameter and a KP provider. The line is flagged as automatic and
		/// added only when automatic placement succeeds.
		/// </summary>
		public void onFindPipeInRange()
		{
			if (!GetDataModel().EnsureProperPipeDiameter())
				return;

			if (GetDataModel().GetKpProvider("Find pipe in range") == null)
				return;

			EDigitizedLine a = new EDigitizedLine(EDigitizedLine.Types.Pipe);
			a.EModel.Name = "Auto-Pipe";
			if (a.AutoPipePlacement())
			{
				a.m_bAutoLine = true;
				GetDigitizedLineManager(true).AddChild(a, true);
				Select(a);
			}
		}

		public void onFindTopOfPipe()
		{
		}

		public void onMeasure()
		{
			GetMeasuresFolder(true).onMeasure();
		}

		/// <summary>
		/// Passes false, so asking whether a measure tool runs never creates the measures folder.
		/// </summary>
		public bool MeasureToolRunning()
		{
			var f = GetMeasuresFolder(false);
			if (f == null)
				return false;

			return f.ToolIsRunning();
		}

		/// <summary>
		/// A vector on the clipboard takes priority. Otherwise the clipboard text is tried as a
		/// timestamp and turned into a track position.
		/// </summary>
		public void onMoveToClipboardPosition()
		{
			EVector3D v = getClipboardVector();
			if (v == null)
				v = getClipboardPositionFromTime();

			GlobalSingleton.glp.Camera.SetTarget(v);
		}

		/// <summary>
		/// Strips '-' and '.' and any "DATA_" prefix, then appends "000" and parses as
		/// yyyyMMddHHmmssfff. So a 14-digit date-time becomes 17 digits with zero milliseconds, and
		/// anything shorter than 17 after padding is rejected. Text over 25 characters is rejected
		/// before any of this.
		/// </summary>
		private EVector3D getClipboardPositionFromTime()
		{
			string txt = Clipboard.GetText();
			if (txt == null)
				return null;

			if (txt.Length > 25)
				return null;

			string time = txt.Replace("-", "").Replace(".", "");
			if (time.Contains("DATA_"))
			{
				time = time.Replace("DATA_", "");
			}

			time += "000";
			if (time.Length < 17)
				return null;

			DateTime t = ParsingTool.parseTime(time, "yyyyMMddHHmmssfff");
			if (t == DateTime.MinValue)
				return null;

			ETrack track = getTrack();
			if (track == null)
			{
				EMessageBox.ShowError("You pasted a time into the 3D view, but there is no track in your project to resolve position.", "No Track");
				return null;
			}

			// Lookup order: an exact match on the project track, then an exact match on any track,
			// and last an extrapolated position from the project track, which the user must
			// confirm.
			EVector3D ret = track.GetPositionForTime(t, false);
			if (ret != null)
				return ret;

			ret = GlobalSingleton.DataModel.GetAnyTrackPositionForTime(t, false);
			if (ret != null)
				return ret;

			ret = track.GetPositionForTime(t, true);
			if (ret == null)
			{
				EMessageBox.ShowError($"You pasted a time into the 3D view. Couldn't resolve a position!\n\nCliboard value: "+txt, "Couldn't resolve position");
				return null;
			}

			// Button 0 is "Yes, take me there". Any other choice returns null.
			if (EMessageBox.Show("You pasted a time into the 3D view. There is no track data at the specific time pasted, but we can extrapolate the position", "Pasted a time outside range", "Yes, take me there|Cancel", MessageIcon.Question) == 0)
				return ret;
			return null;
		}

		/// <summary>
		/// Copies the camera target scaled by 0.01.
		/// </summary>
		public void onCopyPosition()
		{
			copyVectorToClipboard(GlobalSingleton.glp.Camera.TargetENZ_cm * .01);
		}

		/// <summary>
		/// A null string from the prompt means cancel and keeps the name. The node is told about
		/// the rename before it is refreshed.
		/// </summary>
		public void onRename()
		{
			ENMSelectable sel = GetSelectedItem();
			if (sel != null)
			{
				string ret = EUtil.GetUserString("Enter new name for " + sel.EModel.Name, "Rename", sel.EModel.Name);
				if (ret != null)
				{
					sel.EModel.Name = ret;
					sel.OnF2Renamed(sel.EModel.Name);
					sel.Refresh();
				}
			}
		}

		/// <summary>
		/// "dropfile" treats the arguments as dropped files and runs that synchronously on the UI
		/// thread through Invoke. "log" needs at least one argument and logs only the first. Every
		/// other name goes to the base class.
		/// </summary>
		public override List<string> ScriptCallFunction(string name, params string[] vals)
		{
			if (name == "dropfile")
			{
				GlobalSingleton.MF.Invoke(new GlobalSingleton.voidDel(() => OnDragDrop(vals,false)));
				return new List<string>();
			}

			if (name == "log" && vals.Length > 0)
			{
				GlobalSingleton.LogMessage(vals[0]);
				return new List<string>();
			}

			return base.ScriptCallFunction(name, vals);
		}

		/// <summary>
		/// Reads the follow object from the current map view's camera, while getFollowObject reads
		/// it from the current view node.
		/// </summary>
		public bool followObjectSelected()
		{
			return GlobalSingleton.currentMapView.m_Camera.getFollowObject() != null;
		}

		public ENMSelectable getFollowObject()
		{
			NM3DViewNode v = GetDataModel().getCurrentViewNode();
			if (v == null)
				return null;

			return v.getFollowObject();
		}

		internal void setFollowObject(ENMSelectable sel)
		{
			NM3DViewNode v = GetDataModel().getCurrentViewNode();
			if (v == null)
				return;

			v.onSetFollowObject(sel);
		}

		/// <summary>
		/// Scans the levels from the last to the first and takes the first one below the rounded
		/// screen height. With levels 50, 100 and 200 and a height of 150, it checks 200, then 100,
		/// and sets 100. If no level is lower, the height stays the same, but the views are still
		/// updated.
		/// </summary>
		public void onZoomIn()
		{
			var camera = GlobalSingleton.glp?.Camera;
			if (camera == null)
				return;

			for (int i = zoomlevels_m.Length - 1; i >= 0; i--)
			{
				if (zoomlevels_m[i] < Math.Round(camera.screenHeight_m))
				{
					camera.screenHeight_m = zoomlevels_m[i];
					break;
				}
			}

			GlobalSingleton.updateAllViews();
		}

		/// <summary>
		/// Scans from the first level upward and takes the first one above the rounded height. With
		/// 50, 100 and 200 and a height of 150, that is 200.
		/// </summary>
		public void onZoomOut()
		{
			var camera = GlobalSingleton.glp?.Camera;
			if (camera == null)
				return;

			for (int i = 0; i < zoomlevels_m.Length; i++)
			{
				if (zoomlevels_m[i] > Math.Round(camera.screenHeight_m))
				{
					camera.screenHeight_m = zoomlevels_m[i];
					break;
				}
			}
			GlobalSingleton.updateAllViews();
		}

		/// <summary>
		/// Clears the auto-zoom objects when there is no camera or zoom-to-fit is already on, so
		/// calling it again switches the mode off. Otherwise every E3DLink can be picked, and wp is
		/// preselected.
		/// </summary>
		internal void OnAutoZoom(E3DLink wp = null)
		{
			if (GlobalSingleton.currentMapView?.m_Camera == null || GlobalSingleton.currentMapView.m_Camera.isZoomToFitEnabled())
			{
				GlobalSingleton.DataModel.setAutoZoomObjects(null);
				return;
			}

			var vl = GlobalSingleton.DataModel.getSelectablesFromUser<E3DLink>("Objects to Auto Zoom to", 
				(E3DLink g) => true,
				(E3DLink g) => g == wp);

			// A null list is a cancel and an empty list is no choice. Both leave the current
			// auto-zoom setting unchanged.
			if (vl == null)
				return;

			if (vl.Count == 0)
				return;

			GlobalSingleton.DataModel.setAutoZoomObjects(vl);
		}
		internal void setAutoZoomObjects(List<E3DLink> objectstoFollow)
		{
			NM3DViewNode v = GetDataModel()?.getCurrentViewNode();
			if (v == null)
				return;

			v.onSetAutoZoomObjects(objectstoFollow);
		}

		internal void onToggleFollow()
		{
			GlobalSingleton.currentMapView.m_Camera.onToggleFollow();
		}

		internal void onNorthUpFollowMode()
		{
			GlobalSingleton.currentMapView.m_Camera.setFollowMode(ECamera.FollowMode.northup);
		}

		internal void onRunlineUpFollowMode()
		{
			GlobalSingleton.currentMapView.m_Camera.setFollowMode(ECamera.FollowMode.runlineup);
		}

		internal void onGyroUpFollowMode()
		{
			GlobalSingleton.currentMapView.m_Camera.setFollowMode(ECamera.FollowMode.gyroup);
		}

		internal void onCmgUpFollowMode()
		{
			GlobalSingleton.currentMapView.m_Camera.setFollowMode(ECamera.FollowMode.cmgup);
		}

		internal void onResetFollowAngle()
		{
			GlobalSingleton.currentMapView.m_Camera.onResetFollowangle();
		}

		internal void onToggleForwardLooking()
		{
			GlobalSingleton.currentMapView.m_Camera.onToggleForwardLooking();
		}

		internal void onToggleViewZone()
		{
			GlobalSingleton.currentMapView.m_Camera.onToggleViewZone();
		}

		internal bool isFollowEnabled()
		{
			return GlobalSingleton.currentMapView.m_Camera.isFollowEnabled();
		}

		internal bool isForwardLookingEnabled()
		{
			return GlobalSingleton.currentMapView.m_Camera.isForwardLooking();
		}
		internal bool isViewZoneEnabled()
		{
			return GlobalSingleton.currentMapView.m_Camera.isViewZoneEnabled();
		}

		internal ECamera.FollowMode getFollowMode()
		{
			return GlobalSingleton.currentMapView.m_Camera.getFollowMode();
		}

		internal bool isZoomToFitEnabled()
		{
			return GlobalSingleton.currentMapView.m_Camera.isZoomToFitEnabled();
		}

		/// <summary>
		/// Waypoints are never offered, and only visible objects are listed. With exactly one
		/// visible object it is followed without a prompt. If the project has objects but none are
		/// visible, index 0 fails the bounds check and nothing changes.
		/// </summary>
		internal void onSelectFollowObject()
		{
			List<ENMSelectable> list = new List<ENMSelectable>();
			var vl = base.getSelectables<E3DLink>()?.Where(o => !(o is Waypoint)).ToList();
			if (vl.Count == 0)
			{
				EMessageBox.ShowError("Nothing in project to follow", "Select Follow Object");
				return;
			}

			list.AddRange(vl.Where(o => o.Visible));
			int selindex = 0;
			if (list.Count > 1)
			{
				List<string> colnames = new List<string>();
				colnames.Add("ID");
				colnames.Add("Name");
				colnames.Add("Parent");
				List<List<string>> rows = new List<List<string>>();
				foreach (ENMSelectable t in list)
				{
					List<string> onerow = new List<string>();
					onerow.Add(getObjectID(t));
					onerow.Add(t.GetLabel());
					onerow.Add(t.m_Parent.GetLabel());
					rows.Add(onerow);
				}

				ListSelectWindow saw = new ListSelectWindow(colnames, rows, false, "Select Follow Object", 0, ColumnHeaderAutoResizeStyle.ColumnContent);
				if (saw.ShowDialog() != DialogResult.OK)
					return;

				selindex = saw.selectedIndex;
			}

			if (selindex >= 0 && selindex < list.Count)
			{
				ENMSelectable sel = list[selindex];
				setFollowObject(sel);
			}
		}
		/// <summary>
		/// Shows the object number for the two object kinds that have one, and "N/A" for all
		/// others.
		/// </summary>
		private string getObjectID(ENMSelectable t)
		{
			if (t is NaviPacObject npo)
				return npo.m_sObj;

			if (t is Vessel v)
				return v.ObjectNo.ToString();

			return "N/A";
		}

		/// <summary>
		/// Only IOException is caught and shown. Other exceptions pass to the caller.
		/// </summary>
		internal void onZipProject()
		{
			try
			{
				onZipProject_Inner();
			}
			catch (IOException ex)
			{
				EMessageBox.ShowError(ex.Message, "Zip Project Error");
			}
		}
		/// <summary>
		/// Copies the project folder (the project path without its extension) and the project file
		/// into a temporary folder named with the tick count. It zips that folder next to the
		/// project file, replacing any earlier zip, and then deletes the temporary copy.
		/// </summary>
		private void onZipProject_Inner()
		{
			if (ProjectPathIsEmpty())
			{
				EMessageBox.ShowError("Project must first be saved", "Zip project");
				return;
			}

			string tmp = Path.GetTempPath().TrimEnd('\\');
			string pName = Path.GetFileName(_ProjectFilePath);
			string ndir = EUtil.removeExtension(_ProjectFilePath);
			string tempfolder = Path.Combine(tmp + @"\" + pName + "." +Environment.TickCount.ToString());
			string zipName = _ProjectFilePath + ".zip";
			int ret = EMessageBox.Show($"This project will be zipped and stored next to the {GlobalSingleton.RenriNixApplication.GetProjectExtension()} as\n\n{zipName}", "Zip Project", "GO!|Cancel");
			// Buttons are indexed by position, so 1 is Cancel.
			if (ret == 1)
				return;

			EUtil.copy(ndir, tempfolder);
			EUtil.copy(_ProjectFilePath, tempfolder);
			EFile.Delete(zipName);

			ZipFile.CreateFromDirectory(tempfolder, zipName, CompressionLevel.Fastest, false);

			EFile.Delete(tempfolder);
			int ret2 = EMessageBox.Show($"What do you want to do with the zipped archive?", "Zip Project", "Send to ALVETRO|Open containing folder{folder}|Cancel", MessageIcon.Question);
			// 0 queues the upload as a background job, 1 opens the containing folder and 2
			// cancels. For the last two choices the zip stays on disk.
			if (ret2 == 2)
				return; // User choosed Cancel

			if (ret2 == 1)
			{
				EUtil.OpenFolder(zipName);
				return;
			}

			ECmdManager.GlobalManager.Add("Send project", sendProject, zipName);
		}

		/// <summary>
		/// Runs on a worker thread. The exception is returned rather than thrown, and the outer
		/// array is the params list of BeginInvoke, so onUploadFinished receives the inner
		/// {exception, filename} pair as its single argument.
		/// </summary>
		private void sendProject(object o, progressCallback cb)
		{
			string filename = o as string;
			Exception ex = EQuickFtp.CopyToUpload(filename, "nmprojects", null, cb);

			GlobalSingleton.MF.BeginInvoke(new GlobalSingleton.simpleDel(onUploadFinished), 
				new object[] { new object[] { ex, filename } });
		}

		/// <summary>
		/// On success the local zip is deleted. On failure, choice 0 deletes it and the other
		/// choice keeps it and opens its folder.
		/// </summary>
		private void onUploadFinished(object obj)
		{
			object[] args = obj as object[];
			Exception ex = args[0] as Exception;
			string filename = args[1] as string;
			if (ex == null)
			{
				EFile.Delete(filename);
				EMessageBox.Show("Project was successfully sent to ALVETRO", "Zip Archive", "OK", MessageIcon.Information);
				return;
			}

			int ret = EMessageBox.Show(ex.Message, "Couldn't send project", "OK, forget it|Open containing folder", MessageIcon.Error);
			if (ret == 0)
			{
				EFile.Delete(filename);
				return;
			}

			EUtil.OpenFolder(filename);
		}

		public static bool IsTestVersion()
		{
			return testversion;
		}

		/// <summary>
		/// Flips the static test-version flag, saves the new value under "IsTestVersion" and logs
		/// it.
		/// </summary>
		public static void s_onTestVersion(logWindowParams parameters)
		{
			testversion = !testversion;
			Recent.setBool("IsTestVersion", testversion);
			GlobalSingleton.LogMessage("TestVersion is " + (testversion ? "on" : "off"));
		}

		public static void s_onUserID()
		{
			s_onLogUserHash();
		}

		/// <summary>
		/// Logs the user name and machine name together with the hash made from them.
		/// </summary>
		public static void s_onLogUserHash()
		{
			string username = Environment.UserName;
			string machinename = Environment.MachineName;
			string uhash= EUtil.getUserAndMachineHash();
			string txt = "User Hash (User Name=" + username+" Machin Name=" + machinename + " ): " + uhash;

			GlobalSingleton.LogMessage("Logging " + txt);
		}

		private void wFindEdges(Alvetro.Utils.ProgressForm.ThreadInfo ti, string dir)
		{
			DetectManager dm = new DetectManager(true);
			dm.wRun(ti, dir, true);
		}

		/// <summary>
		/// Settings are assigned only after the load succeeds, so a failed load keeps the previous
		/// settings and shows the error.
		/// </summary>
		internal void loadProjectSettings(string fn)
		{
			try
			{
				ProjectSettings a = new ProjectSettings(false);
				a.LoadXMLSettings(fn);
				projectSettings = a;
			}
			catch (Exception ex)
			{
				EMessageBox.Show(ex.Message, "Couldn't load project settings", "Ouch!", MessageIcon.Error);
			}
		}

		/// <summary>
		/// Each 'as' cast gives null for other types, so the 2D list formatter is tried first, then
		/// the 3D one, and anything else falls back to ToString.
		/// </summary>
		public string formatCrashLogFunctionParameter(object o)
		{
			if (o == null)
				return "null";

			string s = format(o as List<EVector2D>);
			if (s != null)
				return s;

			s = format(o as List<EVector3D>);
			if (s != null)
				return s;

			return o.ToString();
		}

		/// <summary>
		/// Writes the full count but at most the first 10 points, one per line, to keep crash logs
		/// short.
		/// </summary>
		string format(List<EVector2D> v)
		{
			if (v == null)
				return null;

			var sb = new System.Text.StringBuilder();
			sb.AppendLine("Count=" + v.Count);
			for (int i = 0; i < v.Count; i++)
			{
				if (i >= 10)
					break;

				sb.AppendLine(format(v[i]));
			}

			return sb.ToString();
		}
		string format(List<EVector3D> v)
		{
			if (v == null)
				return null;

			var sb = new System.Text.StringBuilder();
			sb.AppendLine("Count=" + v.Count);
			for (int i = 0; i < v.Count; i++)
			{
				if (i >= 10)
					break;

				sb.AppendLine(format(v[i]));
			}

			return sb.ToString();
		}
		string format(EVector3D p)
		{
			if (p == null)
				return null;

			return p.ToString();
		}

		string format(EVector2D p)
		{
			if (p == null)
				return null;

			return p.ToString();
		}

		internal void onConnectToWMTS()
		{
		}

		/// <summary>
		/// Creates the empty file at once under a GUID name and closes the handle, so the returned
		/// path already exists when the caller gets it.
		/// </summary>
		public static string GetTempFileName(string extension = ".tmp")
		{
			String tmpFile = Guid.NewGuid().ToString() + extension;
			string path = Path.Combine(getTempFolder(), tmpFile);
			File.Create(path).Close();
			return path;
		}

		/// <summary>
		/// Every slider change updates all views through the callback.
		/// </summary>
		public double getSliderValue(string name, int min, int max, int current, bool logarithmic = false)
		{
			return SliderWindow.getSliderValue(name, min, max, current, GlobalSingleton.updateAllViews, null, logarithmic);
		}

		/// <summary>
		/// Returns true, after warning the user, when the global command queue holds any job.
		/// Callers should abort their action then.
		/// </summary>
		internal bool threadsRunning(string caption)
		{
			if (ECmdManager.GlobalManager.queueSize() == 0)
				return false;

			EMessageBox.Show("Can't perform action when jobs are running", caption, "OK, I'll wait", MessageIcon.Stop);
			return true;
		}

		public List<KpAxisDrawable> colectKpAxisHosts()
		{
			List <KpAxisDrawable> ret = new List<KpAxisDrawable>();
			collectKpAxisObjects(ret);
			return ret;
		}

		/// <summary>
		/// Adds the base class's hosts first, then this model itself, as a provider of the "Runline
		/// range" strip.
		/// </summary>
		public override void collectKpAxisObjects(List<KpAxisDrawable> v)
		{
			base.collectKpAxisObjects(v);
			v.Add(this);
		}

		public override void getStripNames(List<string> v)
		{
			v.Add("Runline range");
		}

		/// <summary>
		/// Only "Runline range" produces output: one range from the KP provider's start to end KP.
		/// Any other name, or no KP provider, gives an empty list.
		/// </summary>
		public override List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(string sNames, double kp0, double kp1)
		{
			List<KpAxisWindow.KPAxisRange> ret = new List<KpAxisWindow.KPAxisRange>();

			if (sNames == "Runline range")
			{
				NMRunline rl = GetKpProvider();
				if (rl != null)
				{
					// Uses one colour while this model is selected and another otherwise. OR-ing
					// 0xFF000000 sets the alpha byte so the pen is fully opaque.
					Pen pen = new Pen(Color.FromArgb((IsSelected(this) ? 0xFFFF00 : 0x008B08) | unchecked((int)0xFF000000)), 1);
					double startkm = rl.StartKP; ;
					double endkm = rl.EndKP; ;
					ret.Add(new KpAxisWindow.KPAxisRange(startkm, endkm, pen, sNames));
				}
			}
			return ret;
		}
	}

}
