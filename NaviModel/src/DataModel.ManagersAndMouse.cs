/*
 * Gives the data model its lookup and lazy creation of the manager nodes under the project node,
 * its current survey, track and input-tool state, its kp queries and its mouse handling for the 3D
 * views. Mouse events come in through the OnMouse* overrides and go to the input listener, the
 * manipulator or the touched selectable, in that order of precedence. The fields m_InputListener,
 * _manipulator, m_MouseDown and MouseTouchInfo are shared across these handlers. OnMouseDown
 * records the pressed object in m_MouseDown, and the matching up handler uses it and then clears
 * it. Every kp query returns the sentinel 1e300, or null, when there is no kp provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using CaltaTec;
using Alvetro.Common.MGeometry;
using System.Reflection;
using Alvetro.Utils;
using DataIO;
using NaviModel.ProjectTree;
using Alvetro.Common.Utils;
using System.Text;
using NaviModel.VideoDisplay;
using static Alvetro.Utils.ECrashLog.Method;
using static CaltaTec.ECamera;
using System.IO.Ports;
using System.Reflection.Emit;
using OpenTK;
using OpenTK.Graphics;
using Alvetro.GeneralObject;
using Alvetro.Common.Model;
using NaviModel.Background;
using NaviModel.VideoImaging;
using IxbeLia.Dto;
using Newtonsoft.Json;
using NaviModel.Runline;

namespace NaviModel
{
	public partial class DataModel : ENMSelectable, SelroNor.IDocument, CaltaTec.IDrawRoot, Alvetro.Common.ESerializer.IObjectFactory, CaltaTec.GLParameters.IGraphicsErrorListener, CaltaTec.ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
	{
		/// <summary>
		/// Works as a toggle: when no background selector form is open it asks the maps node to
		/// start a new background map, otherwise it closes the open form.
		/// </summary>
		internal void onSelectBackgroundMap()
		{
			var maps = GetMaps(true);
			if (maps.BackgroundSelectorForm == null)
				GetMaps(true).onNewBackgroundMap();
			else
				maps.BackgroundSelectorForm.Close();
		}

        /// <summary>
        /// Looks the key up directly in slist without walking the tree, unlike GetSelectableByGUID,
        /// which scans every selectable.
        /// </summary>
        public ENMSelectable GetSelectableByGUIDFast(string guid)
        {
            return slist.get(guid);
        }

        /// <summary>
        /// Scans selectables lazily in breadth-first order and stops at the first GUID match, so
        /// its cost grows with the size of the tree; returns null when nothing matches.
        /// </summary>
        public ENMSelectable GetSelectableByGUID(Guid guid)
        {
            return getSelectablesLazyBreadth<ENMSelectable>().FirstOrDefault(x => x.GUID.Equals(guid));
        }

        /// <summary>
        /// Checks each event type node in breadth-first order and returns the first event with the
        /// GUID, so an earlier event type wins if a GUID were shared; returns null when no event
        /// type holds a match.
        /// </summary>
        public NaviModel.Event.Event GetEventByGUID(Guid guid)
        {
            foreach (var eventType in getSelectablesLazyBreadth<NaviModel.Event.EventType>())
            {
                var foundEvent = eventType.GetEvents().FirstOrDefault(x => x.GUID.Equals(guid));
                if (foundEvent != null)
                {
                    return foundEvent;
                }
            }

            return null;
        }


		public override List<NaviModel.Event.Event> GetEvents()
		{
			// Does not create the event manager; when it is absent a new empty list is returned so
			// callers can iterate without a null check.
			return GetEventManager (false)?.GetEvents () ?? new List<NaviModel.Event.Event> () {} ;
		}

		public List<NaviModel.Event.Event> GetVisibleEvents()
		{
			return GetEventManager (false)?.GetVisibleEvents () ??  new List<NaviModel.Event.Event> () {};
		}

		/// <summary>
		/// With autoCreate false a missing manager gives null. Otherwise a new manager gets one
		/// project child that wraps a fresh Move3Project, and only then is the manager attached to
		/// the project, refreshed and selected.
		/// </summary>
		public NaviModel.MOVE3.NmMove3ProjectManager GetMove3ProjectManager(bool autoCreate = true)
		{
			var move3Project = getSelectable<NaviModel.MOVE3.NmMove3ProjectManager>();
			if (move3Project == null && autoCreate)
			{
				try
				{
					move3Project = new NaviModel.MOVE3.NmMove3ProjectManager();
					var data = new NaviModel.MOVE3.Move3Project();
					move3Project.AddChild(new NaviModel.MOVE3.NmMove3Project(data), true);
				}
				catch (Exception ex)
				{
					// The error text prefers the inner exception's message and falls back to the
					// outer one, with a leading space in front of either.
					string innerText = string.Empty;
					if (ex.InnerException != null)
					{
						innerText = " " + ex.InnerException.Message;
					}
					else
					{
						innerText = " " + ex.Message;
					}

					EMessageBox.ShowError("Unable to launch the Geodetic Network Manager. " + innerText, "Geodetic Network Error");
					// Returning here leaves nothing attached to the project tree, because
					// attachment happens only after construction succeeded.
					return null;
				}

				var project = getSelectable<EProject>();
				project.AddChild(move3Project, true);
				project.Refresh();
				project.Select(move3Project);


			}
			return move3Project;
		}

		/// <summary>
		/// Creates the list and attaches it under the project on first use; later calls find it
		/// through getSelectable.
		/// </summary>
		public obsolete_E3DModelList GetObsoleteWaypoint_EModelList()
		{
			var obsolete_E3Dmodels = getSelectable<obsolete_E3DModelList>();
			if(obsolete_E3Dmodels == null)
			{
				obsolete_E3Dmodels = new obsolete_E3DModelList();
				var project = getSelectable<EProject>();
				project.AddChild(obsolete_E3Dmodels);
				project.Refresh();
			}
			return obsolete_E3Dmodels;
		}


		/// <summary>
		/// This and the accessors below all delegate to GetManager&lt;T&gt;; note that the default
		/// of the create flag differs from one wrapper to the next.
		/// </summary>
		public EProject GetProjectManager(bool create = true)
		{
			return GetManager<EProject>(create);
		}

		public NaviModel.VideoImaging.ImagingSeries getImagesManager(bool create)
		{
			return GetManager<NaviModel.VideoImaging.ImagingSeries>(create);
		}
		public NaviModel.ProjectTree.TrackManager GetTrackManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.TrackManager>(create);
		}
		public NaviModel.ProjectTree.ChartManager GetChartManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.ChartManager>(create);
		}
		public NaviModel.ProjectTree.ContoursManager GetContoursManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.ContoursManager>(create);
		}
		public NaviModel.VideoDisplay.CamerasManager GetGStreamingManager(bool create)
		{
			return GetManager<NaviModel.VideoDisplay.CamerasManager>(create);
		}
		public NaviModel.ProjectTree.GraphsManager GetGraphsManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.GraphsManager>(create);
		}
		public NaviModel.ProjectTree.VideoManager getVideoManager(bool create = true)
		{
			return GetManager<NaviModel.ProjectTree.VideoManager>(create);
		}
		public NaviModel.ProjectTree.PipetrackerManager GetPipeTrackerManager(bool create = true)
		{
			return GetManager<NaviModel.ProjectTree.PipetrackerManager>(create);
		}

		public NaviModel.ProjectTree.EPipesManager GetPipesManager(bool create)
        {
			return GetManager<NaviModel.ProjectTree.EPipesManager>(create);
        }
		public NaviModel.ProjectTree.P5PipesManager GetP5PipesManager(bool create)
		{
			return GetManager <NaviModel.ProjectTree.P5PipesManager>(create);
		}
		public NaviModel.ProjectTree.LinesManager GetDigitizedLineManager(bool create = true)
		{
			return GetManager<NaviModel.ProjectTree.LinesManager>(create);
		}
		public NaviModel.ProjectTree.MeasuresManager GetMeasuresFolder(bool create)
		{
			return GetManager<NaviModel.ProjectTree.MeasuresManager>(create);
		}
		public NaviModel.ProjectTree.FlagsManager GetFlagsManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.FlagsManager>(create);
		}
		public NaviModel.ProjectTree.CrossProfManager GetCrossProfManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.CrossProfManager>(create);
		}
		public NaviModel.ProjectTree.E3DModelManager get3DModelManager(bool create = true)
		{
			return GetManager<NaviModel.ProjectTree.E3DModelManager>(create);
		}
		

		public NaviModel.ProjectTree.SurveysManager GetSurveyManager(bool create = true)
		{
			return GetManager<NaviModel.ProjectTree.SurveysManager>(create);
		}
		public EToppingManager GetToppingManager(bool create)
		{
			return GetManager<EToppingManager>(create);
		}
		public NaviModel.ProjectTree.LevelAdjustersManager GetLevelAdjusterManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.LevelAdjustersManager>(create);
		}
		public NaviModel.ProjectTree.FivePointsManager GetFivePointsManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.FivePointsManager>(create);
		}
		public NaviModel.ProjectTree.DisplayLinesManager GetDisplayLinesManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.DisplayLinesManager>(create);
		}
		public NaviModel.ProjectTree.AttributedLinesManager GetAttLinesManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.AttributedLinesManager>(create);
		}
		public NaviModel.ProjectTree.GeoImagingSeriesManager GetGeoImagManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.GeoImagingSeriesManager>(create);
		}
		public NaviModel.ProjectTree.GeneralPolylineManager GetGenPolylineManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.GeneralPolylineManager>(create);
		}
		public NaviModel.ProjectTree.MemPontcloudsManager GetMemPointcloudManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.MemPontcloudsManager>(create);
		}

		public NaviModel.ProjectTree.EventManager GetEventManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.EventManager>(create);
		}
		public NaviModel.ProjectTree.CameraPathManager GetCameraPathManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.CameraPathManager>(create);
		}
		public NaviModel.ProjectTree.WaypointManager GetWaypointManager(bool create = true)
		{
			return GetManager<NaviModel.ProjectTree.WaypointManager>(create);
		}

		public EOnline GetOnlineManager(bool create = true)
		{
			return GetManager<EOnline>(create);
		}

		public NaviModel.ProjectTree.BarSweepManager GetBarSweepManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.BarSweepManager>(create);
		}

		public NaviModel.ProjectTree.WaterfallManager GetWaterfallManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.WaterfallManager>(create);
		}

		public NaviModel.ProjectTree.RunlineManager GetRunlineManager(bool create)
		{
			return GetManager<NaviModel.ProjectTree.RunlineManager>(create);
		}
		/// <summary>
		/// Returns the existing node of type T if getSelectable finds one. With create false it
		/// returns null. Otherwise it builds T through its public parameterless constructor and
		/// attaches it under the project node.
		/// </summary>
		public T GetManager<T>(bool create = true) where T : ENMSelectable
		{
			var manager = getSelectable<T>();

			if (manager != null)
				return manager;

			if (!create)
				return default(T);

			// Activator.CreateInstance<T> throws MissingMethodException if T has no public
			// parameterless constructor.
			manager = Activator.CreateInstance<T>();

			var proj = getSelectable<EProject>();
			// If there is no project node the new manager is still returned but stays unattached,
			// so the next call will not find it and will build another.
			proj?.AddChild(manager);
			proj?.Refresh();

			return manager;
		}

		/// <summary>
		/// The create flag does not construct anything: when it is true and the direct lookup
		/// fails, the search moves under the NaviSuiteConnectionNode of the global data model, and
		/// the result can still be null.
		/// </summary>
		public SyncRoot GetSyncRoot(bool create = true)
		{
			var SyncRoot = getSelectable<SyncRoot>();
			if (SyncRoot != null)
				return SyncRoot;

			if (create == false)
				return null;

			SyncRoot = GlobalSingleton.DataModel.getSelectable<NaviSuiteConnectionNode>()?.getSelectable<SyncRoot>();
			return SyncRoot;

		}

		public EVector3D KpToPosition(double dKp)
		{
			// Without a kp provider this returns null, whereas the scalar GetKp overloads return
			// 1e300.
			var provider = GetKpProvider(null);

			if (provider == null)
			{
				return null;
			}

			return provider.KpToPosition(dKp);
		}

		public List<double> GetKp(List<EVector3D> vPoints)
		{
			// A null list gives null, and so does a missing provider, through the null-conditional
			// call.
			if (vPoints == null)
				return null;

			return GetKpProvider(null)?.GetKP(vPoints);
		}

		public double GetKp(double e_cm, double n_cm)
		{
			// The inputs are in centimetres and are scaled to metres, for example e_cm 12345
			// becomes 123.45 m.
			return GetKp(new EVector2D(e_cm*0.01, n_cm*0.01));
		}

		/// <summary>
		/// Get kp of the position provided.
		/// </summary>
		/// <param name="p_m"></param>
		/// <returns>kp in m. If Runline is not found, return 1e300</returns>
		public double GetKp(EVector3D p_m)
		{
			return GetKp(new EVector2D(p_m));
		}

		/// <summary>
		/// Get kp of the position provided.
		/// </summary>
		/// <param name="p_m"></param>
		/// <returns>kp in m. If Runline is not found, return 1e300</returns>
		public double GetKp(EVector2D p_m)
		{
			var provider = GetKpProvider(null);

			if (provider == null)
			{
				return 1e300;
			}

			return provider.PositionToKp(p_m);
		}

		/// <summary>
		/// Get kp in gui scale.
		/// </summary>
		/// <param name="p_m"></param>
		/// <returns> kp according to gui scale. If Runline is not found, return 1e300</returns>
		public double GetKpForGUI(EVector2D p_m)
		{
			// The kp is first computed in metres, and the provider then converts that value to the
			// scale the GUI shows.
			var provider = GetKpProvider(null);

			if (provider == null)
			{
				return 1e300;
			}

			double kp = provider.PositionToKp(p_m);

			return provider.GetKpForGui(kp);
		}

		public double GetKpAndNormal(EVector3D position_m, ref EVector3D n)
		{
			// The kp provider is an NMRunline here, so kpToPosition with an out parameter is
			// available.
			NaviModel.Runline.NMRunline runLine = GetKpProvider(null);
			if (runLine == null)
			{
				// When there is no runline, n is left as the caller passed it.
				return 1e300;
			}

			double kp = runLine.PositionToKp(position_m);
			// n is overwritten with the second output of kpToPosition at the computed kp; the
			// returned position itself is not used.
			runLine.kpToPosition(kp, out n);
			return kp;
		}

		public IRovInfo GetRovInfoProvider()
		{
			// The current track acts as the ROV info provider, so this is null whenever no track
			// is set.
			return getTrack();
		}

		
		public List<EPipeLine> getPipeLines()
		{
			return getSelectables<EPipeLine>();
		}
		
		public BaseSurvey GetSurveyThreadSafe()
		{
			BaseSurvey res = null;
			// res is read as soon as MF_Invoke returns, so it only holds the survey if that call
			// runs the delegate on the main form thread before returning.
			GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => { res = GetSurvey(); }));
			
			return res;  
		}

		public BaseSurvey GetSurvey()
		{
			// An invalid current survey gives null but is not cleared, so it is returned again
			// once IsValid passes.
			if (m_CurrentSurvey != null &&
					m_CurrentSurvey .IsValid()
				)
				return m_CurrentSurvey;

			return null;
		}
        
		#region Tracks

		public void setTrack(ETrack track)
		{
			// Both the previous and the new track get Refresh before the swap. Listeners then get
			// OnNewRovInfoProvider with the new track, which may be null.
			var oldTrack = m_CurrentTrack_wr.Target;

			if (oldTrack != null)
				oldTrack.Refresh();

			if (track != null)
				track.Refresh();

			m_CurrentTrack_wr.Target = track;
			Notify(NotificationType.OnNewRovInfoProvider, track);
		}

		public ETrack getTrack(string task = null)
		{
			ETrack track = m_CurrentTrack_wr.Target;
			if ( track != null )
				return track;

			// The task string is the caption of the error box; passing null makes a missing track
			// return null silently.
			if (task == null)
				return null;

			
			EMessageBox.ShowError ("No track data. Please drop an .etr or .dat file, or import track data from another file.", task);
			
			return null;
		}
		#endregion

		public BaseSurvey GetSurvey(bool allowMessageBox)
		{
			if (!allowMessageBox)
				return GetSurvey();

			// With message boxes allowed it tells two cases apart: no surveys exist at all, or
			// surveys exist but none is active and valid.
			var survey = GetSurvey();

			if (survey == null)
			{
				if (getSelectables<BaseSurvey>().Count == 0)
				{
					EMessageBox.ShowError("Create a new, or drop a DTM model into the scene.", "No Survey Data");
					return null;
				}

				EMessageBox.ShowError("Please right click a survey to activate it.", "No active survey");
				return null;
			}

			return survey;
		}


		public void SetSurvey(BaseSurvey s)
		{
			// Setting the same survey again is a no-op, so neither survey is refreshed.
			if (m_CurrentSurvey == s)
				return;

			var oldSurvey = m_CurrentSurvey;

			m_CurrentSurvey = s;

			Refresh(m_CurrentSurvey);
			Refresh(oldSurvey);

            // The main form receives the new survey cast to DBSurvey, which is null when the
            // survey is another kind or when it was cleared.
            GlobalSingleton.MF.updateProjectPropertySurfaceSettings(m_CurrentSurvey as DBSurvey);
		}


		/// <summary>
		/// Clears the listener when the current one is exactly of type t. Otherwise it builds a new
		/// t and installs it as both listener and tool with the AddFix cursor. The type must derive
		/// from ENMSelectable and have a parameterless constructor.
		/// </summary>
		private void ToggleInputListener(Type t)
		{
			if (GlobalSingleton.DataModel.InputListenerIs(t))
				GetDataModel().SetInputListenerToNothing();
			else
			{
				var il = Activator.CreateInstance(t) as ENMSelectable;
				GlobalSingleton.DataModel.SetInputListener(il, il, "AddFix.cur");
			}
		}

        public void SetInputListener(ENMSelectable inputListener, currenttool tool = null, string cursor = null)
        {
            var oldInput = m_InputListener;

            // The new listener is stored before the old one gets LostInputListener, so during that
            // callback IsInputListener no longer reports the old one as current.
            m_InputListener = inputListener;

            oldInput?.LostInputListener();

            m_CurrentTool = tool;

            SetCursor(cursor);

            GlobalSingleton.updateAllViews();
        }

        public void SetInputListenerToNothing()
        {
            SetInputListener(null, null, null);
        }

        public bool IsInputListener(ENMSelectable sel)
        {
            return m_InputListener == sel;
        }

		public void RemoveInputListenerOfType(Type t)
		{
			if (m_InputListener == null)
				return;

			// Uses an exact type match, so a listener of a derived type is not removed.
			if (m_InputListener.GetType() == t)
				SetInputListenerToNothing();
		}

		public bool InputListenerIs(Type t)
		{
			if (m_InputListener == null)
				return false;

			return m_InputListener.GetType() == t;
		}

		public ENMSelectable getInputListener()
		{
			return m_InputListener;
		}

		public void SetManipulator(ENMSelectable m)
		{
			_manipulator = m;
			GlobalSingleton.updateAllViews();
		}

		public ENMSelectable GetManipulator()
		{
			return _manipulator;
		}

		/// <summary>
		/// Ignored for one second after a toolbar click. An active input listener consumes the
		/// event completely. Next the manipulator may claim it. Then the touched selectable gets
		/// it, and if that selectable declines, the camera flies to the touch position. With
		/// nothing touched the base handler runs.
		/// </summary>
		public override bool OnDoubleClick(GLParameters Glp, EventArgs e)
		{
			if ((DateTime.Now - NM3DViewNode.toolbarclicktime).TotalSeconds < 1)
				return false;

			bool atLeastOnce = false;

			if (m_InputListener != null)
			{
				atLeastOnce |= m_InputListener.OnDoubleClick(Glp, e);
				return atLeastOnce;
			}

			if (_manipulator != null)
				if (_manipulator.OnDoubleClick(Glp, e))
					return true;

			if (MouseTouchInfo.Selectable != null)
			{
				if (MouseTouchInfo.Selectable.OnDoubleClick(Glp, e))
				{
					atLeastOnce = true;
				}
				else
				{
					Glp.Camera.FlyTo(MouseTouchInfo.Position_cm, 40);
				}
			}
			else
				base.OnDoubleClick(Glp, e);

			return atLeastOnce;
		}

		public void OnMouseLeave(GLParameters glp)
		{
			MouseTouchInfo.SetTouchNothing();
		}

		/// <summary>
		/// Takes the nearest touched object, or a synthetic ground-plane touch, and the first
		/// survey or MBE point hit. It then forwards the move to the pressed object, the input
		/// listener and the manipulator, in that order.
		/// </summary>
		private void SetTouchedObjectProcedure(GLParameters glp, List<CaltaTec.TouchedObject> touchedObjects, MouseEventArgs e)
		{
			TouchedObject to = getTouchedObject(touchedObjects);
			to = ValidateTouchObject(glp, to);

			MouseTouchInfo.setTouch(glp, to);
			glp.m_TerrainIntersectionPoint = getTerrainIntersectionPoint(touchedObjects);

			m_MouseDown?.OnMouseMove(glp, e);
			m_InputListener?.OnMouseMove(glp, e);
			_manipulator?.OnMouseMove(glp, e);
		}

		private TouchedObject ValidateTouchObject(GLParameters glp, TouchedObject to)
		{
			// When nothing was hit, a touch with no object is made where the mouse ray meets the
			// horizontal plane (normal 0,0,1) through the camera target, so a touch position is
			// still available.
			if (to == null)
			{
				to = new CaltaTec.TouchedObject(
				new EPlane(glp.Camera.TargetENZ_cm, new EVector3D(0, 0, 1))
				.rayIntersection(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection, false),
				null, null);
			}

			return to;
		}

		public override bool OnMouseMove(GLParameters glp, MouseEventArgs e)
		{
            // The reset runs before the same-pixel check, so even a repeated position counts as
            // movement and updates the stored args that MouseStoppedMoving reuses.
            mouseMovement.ResetMouseMovementCounterAndSetLatestEventArgs(e);

            if (glp.m_nMouseX == e.X && glp.m_nMouseY == e.Y)
				return false;

			HiPerfTimer.GetTime_ms();

			glp.m_nMouseX = e.X;
			glp.m_nMouseY = e.Y;

			List<CaltaTec.TouchedObject> touchedObjects = getMouseTouchList(glp);
			SetTouchedObjectProcedure(glp, touchedObjects, e);

			GlobalSingleton.updateAllViews();

			HiPerfTimer.GetTime_ms();
			// Always returns false, even after hit-testing and redrawing.
			return false;
		}

		/// <summary>
		/// Runs the hit test again with the stopped-moving collection, but only when nothing is
		/// touched yet. It reuses the last MouseEventArgs stored by OnMouseMove and adds no
		/// stencil-buffer touch.
		/// </summary>
		private void MouseStoppedMoving()
		{
			var glp = GlobalSingleton.glp;

			if (glp == null || MouseTouchInfo.Selectable != null)
				return;

			List<CaltaTec.TouchedObject> touchedObjects =
				getMouseTouchListAfterMouseStoppedMoving(glp);

			SetTouchedObjectProcedure(glp, touchedObjects, mouseMovement.LatestEventArgs);

			GlobalSingleton.updateAllViews();
		}

		/// <summary>
		/// Builds "E=… N=… Z= …" from the touch position in centimetres scaled to metres, then
		/// appends the touch status and, if a provider is found, kp and DOL. When no position is
		/// available the text stays empty.
		/// </summary>
		public void updateStatusText() // Issue 27838
		{
			string sText = "";
			var touchPosition = MouseTouchInfo.PositionAlways_cm;
			if (touchPosition != null)
			{
				StringBuilder CoordinateText = new StringBuilder(sText, 1000);

				if (CoordinateText.Length > 0)
					CoordinateText.Append(' ');

				CoordinateText.Append("E=");
				CoordinateText.Append(EUtil.FormatWithXYUnit(touchPosition.x * 0.01, true));
				CoordinateText.Append(' ');

				CoordinateText.Append("N=");
				CoordinateText.Append(EUtil.FormatWithXYUnit(touchPosition.y * 0.01, true));
				CoordinateText.Append(' ');

				CoordinateText.Append("Z=");
				CoordinateText.Append(EUtil.FormatWithZUnit(touchPosition.z * 0.01));
				CoordinateText.Append(' ');

				CoordinateText.Append(MouseTouchInfo.GetStatusText());
				sText = CoordinateText.ToString();

				// Reset on every call, so m_dMouseMoveKp keeps a real kp only while the current
				// position maps to one.
				m_dMouseMoveKp = 1e300;

				var provider = GetKpProvider(null);

				if (provider != null)
				{
					EVector3D position = null;
					double kp = 1e300;
					double rol = 0.0;
					double dol = 0.0;
					// The position is passed in metres; a return of 1e300 means no kp, and in that
					// case nothing is appended and views are not notified.
					kp = provider.positionToEverything(touchPosition * 0.01, ref position, ref dol, ref rol);
					if (kp != 1e300)
					{
						sText += " (" + EUtil.FormatWithKPUnit(kp, 3, true) + ")";
						sText += " (DOL " + EUtil.FormatWithXYUnit(dol, true) + ")";

						m_dMouseMoveKp = kp;
						NotifyViews(EDockForm.NotifyCode.Activate);
					}
				}
			}

			// Truncates to one character per 8 pixels of the status strip, for example a width of
			// 800 gives 100 characters followed by "...".
			int maxLength = GlobalSingleton.MF.statusLabel.Owner.Width / 8;

			if (sText.Length > maxLength)
				sText = sText.Substring(0, maxLength) + "...";

			// The text is still computed when location info is disabled, and only then blanked, so
			// m_dMouseMoveKp is updated either way.
			if (m_bDisableLocationInfo)
				sText = "";

			GlobalSingleton.MF.statusLabel.Text = sText;
		}

		private static CaltaTec.TouchedObject getTouchedObject(List<CaltaTec.TouchedObject> touchList)
		{
			if (touchList.Count == 0)
				return null;

			// After the MouseSorter sort the first entry is the one treated as touched.
			return touchList[0];
		}

		/// <summary>
		/// Get terrain intersection point from touched list.
		/// </summary>
		/// <param name="touchList"></param>
		/// <returns></returns>
		private static EVector3D getTerrainIntersectionPoint(List<TouchedObject> touchList)
		{
			// Returns the first MBE touch point, DBSurvey or TinSurvey in sorted order, ignoring
			// nearer objects of other types; null if none.
			for (int i = 0; i < touchList.Count; i++)
			{
				var selectable = touchList[i].m_Object;
				if (selectable is NaviModel.MBE.MBECalibration.MBETouchPoint
						|| selectable is DBSurvey
						|| selectable is TinSurvey
						)
				{

					return touchList[i].m_TouchPosition;
				}
			}

			return null;
		}

		private List<CaltaTec.TouchedObject> getMouseTouchList(GLParameters glp)
		{
			List<CaltaTec.TouchedObject> v = new List<CaltaTec.TouchedObject>();

			// While a drag rotates the camera with either button, hit-testing is skipped and an
			// empty list is returned.
			if ((Mouse.leftIsCurrentlyDown() && glp.Camera.m_bLeftMouseRotation) || (Mouse.rightIsCurrentlyDown() && glp.Camera.m_bRightMouseRotation))
				return v;

			// An exception during collection is swallowed and whatever was gathered before it is
			// kept.
			try
			{
				collectMouseTouch(glp, v);

				addStencilBufferTouch(glp, v);
			}
			catch (Exception)
			{
				// ignore exception caused by chagne in tracks
			}

			// The squared distance from the camera is stored on each entry, both in cm², before
			// sorting.
			foreach (var o in v)
				o.m_dSquaredDistance_cm2 = glp.Camera.PositionENZ_cm.SquaredDistance(o.m_TouchPosition);

			v.Sort(new MouseSorter());

			return v;
		}

		/// <summary>
		/// Same as getMouseTouchList but without the rotation check or the stencil-buffer touch.
		/// </summary>
		private List<CaltaTec.TouchedObject> getMouseTouchListAfterMouseStoppedMoving(GLParameters glp)
		{
			List<CaltaTec.TouchedObject> v = new List<CaltaTec.TouchedObject>();

			try
			{
				collectMouseTouchAfterMouseStoppedMoving(glp, v);
			}
			catch (Exception)
			{
				// ignore exception caused by chagne in tracks
			}

			foreach (var o in v)
				o.m_dSquaredDistance_cm2 = glp.Camera.PositionENZ_cm.SquaredDistance(o.m_TouchPosition);

			v.Sort(new MouseSorter());

			return v;
		}

		private void addStencilBufferTouch(GLParameters glp, List<CaltaTec.TouchedObject> v)
		{
			var o = glp.StencilMouseOverObject as ENMSelectable;
			var p_m = glp.StencilMouseOverPosition;
			if (o == null) return;
			if (p_m == null) return;

			// Types rejected by typeUsedForStencilTouchTest never enter the list through the
			// stencil, though they can still come from collectMouseTouch.
			if (typeUsedForStencilTouchTest(o))
			{
				// stencil buffer gets position in meters, but dataModel uses cm. values for touching, so multiply.
				TouchedObject to = new CaltaTec.TouchedObject(p_m * 100.0, o, null);
				v.Add(to);
			}
		}

		private bool typeUsedForStencilTouchTest(ENMSelectable o)
		{
			if (o is EDigitizedLine)
				return false;

			if (o is MeasureObject)
				return false;

			if (o is NMBackgroundMap)
				return false;

			if (o is NaviModel.Event.EventType) // WBT-319
				return false;

			return true;
		}

		public override bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
		{
			// Mouse click on other map view => setCurrentMapView()
			if (Glp.m_MapView3D != GlobalSingleton.currentMapView)
			{
				var view = Glp.m_MapView3D;
				setCurrentMapView(view);
				Refresh(_selectedItem);
			}

			bool atLeastOnce = false;

			if (e.Button == MouseButtons.Left)
			{
				// Only the left button is handled beyond the view switch.
				if (m_InputListener != null)
				{
					atLeastOnce |= m_InputListener.OnMouseDown(Glp, e);
					// The input listener becomes m_MouseDown whatever its handler returned, so it
					// always gets the matching mouse up.
					m_MouseDown = m_InputListener;
				}
				else
				{
					// A pressed object still left from an earlier press gets OnMouseUp before the
					// new press is dispatched.
					m_MouseDown?.OnMouseUp(Glp, e);

					if (_manipulator != null)
					{
						if (_manipulator.OnMouseDown(Glp, e))
						{
							// When the manipulator claims the press, left-button camera rotation
							// is turned off until OnMouseUp turns it back on.
							m_MouseDown = _manipulator;
							Glp.Camera.m_bLeftMouseRotation = false;
							return true;
						}
					}

					// Only an already selected object receives the press; an unselected one is
					// still stored as m_MouseDown, which may be null, so the mouse up can select
					// it.
					if (IsSelected(MouseTouchInfo.Selectable))
					{
						Glp.Camera.m_bLeftMouseRotation = false;
						atLeastOnce |= MouseTouchInfo.Selectable.OnMouseDown(Glp, e);
					}
					m_MouseDown = MouseTouchInfo.Selectable;
				}
			}
			return atLeastOnce;
		}

        public void setCurrentMapView(MapView3D newMapView)
        {
            GlobalSingleton.currentMapView = newMapView;
            NotifyViews ( EDockForm.NotifyCode.NotifyProperty);
            GlobalSingleton.updateAllViews();
        }

		public override bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
		{
			bool atLeastOnce = false;

			if (m_InputListener != null)
			{
				// Wheel events go only to the input listener; without one nothing handles them
				// here.
				atLeastOnce |= m_InputListener.OnMouseWheel(Glp, e);
			}

			return atLeastOnce;
		}

		public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
                onLeftButtonUp(Glp, e);
			}
			else if (e.Button == MouseButtons.Right)
			{
                onRightButtonUp(Glp, e);
			}
			
			// Always re-enables left-button rotation, undoing what OnMouseDown switched off, and
			// always reports the event handled.
			Glp.Camera.m_bLeftMouseRotation = true;

			return true;
		}

		public override void OnMouseClick()
		{
			// The input listener takes precedence; otherwise the touched selectable is selected.
			if (m_InputListener != null)
			{
				m_InputListener.OnMouseClick();
				return;
			}
			if (MouseTouchInfo.Selectable != null)
			{
				Select(MouseTouchInfo.Selectable);
				return;
			}

		}

		private void onRightButtonUp(GLParameters Glp, MouseEventArgs e)
		{
			// Only a real click opens a menu, and only when something is touched.
			if (!Glp.m_bClicked)
				return;
			var selectedSelectable = MouseTouchInfo.Selectable;
			if (selectedSelectable == null)
				return;

			var cms = new ContextMenuStrip();
			TreeViewStrategy.FetchContextMenuItems(
				selectedSelectable.GetContextMenuHost(), cms);

			// The Tag carries the touched selectable to cms_ItemClicked_Invoked, which needs it to
			// dispatch the command.
			cms.Tag = selectedSelectable;
			if (cms.Items.Count > 0)
			{
				// The menu is shown only if at least one item is Available; the click handler is
				// attached right after it is shown.
				if (cms.Items.OfType<ToolStripItem>().Any(x => x.Available))
				{
					var p = ((Control)GlobalSingleton.currentMapView).PointToScreen(e.Location);
					cms.Show(p);

					cms.ItemClicked += new ToolStripItemClickedEventHandler(cms_ItemClicked);

				}
			}

		}

		private void onLeftButtonUp(GLParameters Glp, MouseEventArgs e)
		{
			if (m_MouseDown != null)
			{
				m_MouseDown.OnMouseUp(Glp, e);

				// A pressed object is selected only on a real click and never when it is a 3D view
				// node; otherwise Update(null) runs.
				if (shouldSelectMouseDown(Glp))
					Select(m_MouseDown);
				else
					Update(null);
			}
			else if (Glp.m_bClicked)
			{
				// With nothing pressed, a click selects the project tree view node whose glp
				// belongs to this view.
				selectViewInProjectTree(Glp);
			}


			// Cleared on every left release, so the next press starts with no pressed object.
			m_MouseDown = null;
		}

		private bool shouldSelectMouseDown(GLParameters glp)
		{
			if (m_MouseDown is NM3DViewNode)
				return false;

			return glp.m_bClicked;
		}

		private void selectViewInProjectTree(GLParameters Glp)
		{
			foreach (var view in GetViews().getSelectables<NM3DViewNode>())
			{
				if (Glp == view.glp)
				{
					Select(view);
				}
			}
		}

		public void cms_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			// Handling is deferred with BeginInvoke so it runs after the menu's own click event
			// has finished.
			GlobalSingleton.MF.BeginInvoke(new ToolStripItemClickedEventHandler(cms_ItemClicked_Invoked), sender, e);
		}

		private void cms_ItemClicked_Invoked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (!TreeViewStrategy.handleClick(e.ClickedItem))
				return;


			var cm = sender as ContextMenuStrip; // if sender is a menuitem of the contextmename, coming from the tree, this should succeede
			if (cm == null)
				return;

			if (e == null)
				return;
			var select = cm.Tag as ENMSelectable;
			if (select == null)
				return;

			var mi = cm.Items;
			if (mi == null)
				return;

			// menuOffset counts only non-separator items, so the command index skips separators:
			// with items A, separator, B, clicking B sends offset 1.
			int menuOffset = 0;
			for (int i = 0; i < mi.Count; i++)
			{
				if (mi[i] is ToolStripSeparator)
					continue;

				if (e.ClickedItem == mi[i])
				{
					// The pre-click hook receives the item text and the post hook runs after the
					// command, only for the item that was clicked.
					OnPreContextMenuClick(select, e.ClickedItem.Text);
					select.OnContextMenuCommand(menuOffset);
					OnTreeContextPerformed();
				}
				menuOffset++;
			}

			cm = null;

			return;
		}

		
		public List<ENMSelectable> GetSelectables(Type selType)
		{
			List<ENMSelectable> res = new List<ENMSelectable>();

			// When called off the main form thread, it runs itself again on that thread and
			// returns the list built there instead of the empty one.
			if (GlobalSingleton.MF_InvokeRequired)
			{
				GlobalSingleton.MF_Invoke(new vdel(()=>{res = GetSelectables(selType);}));
				return res;
			}

			BuildSelectableList(res, selType);

			return res;
		}
	}
}
