/*
 * Hosts a dockable window with a WPF vehicle list and a toolbar of commands that act on whichever
 * vessel is selected in that list. The host calls Notify with NotifyCode.Run, and at most once a
 * second onTick gathers the candidate vessels and repopulates the list when their fingerprint
 * changes. It then keeps the list selection in step with the data model's selection and recomputes
 * the checked, enabled and visible state of every button. Click handlers send commands either to
 * the selected Vessel or to the OceanBottomNodeMissionManager found for it. The autopilot buttons
 * are set up only when the workspace setting REQUIRES_EMERGENCY_STOP is true.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelroNor;
using Alvetro.Utils.LiveData;
using NaviScanCommunication;
using static NaviScanCommunication.NaviScanPackages;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using NaviModel.MissionPlan;
using NaviModel.OnlineConnection;
using NaviModel.ProjectTree;
using NaviModel.Workspace;
using System.ComponentModel;
using System.Globalization;

// ReSharper disable once CheckNamespace
namespace NaviModel
{
	/// <summary>
	/// The only per-window state is the helper form af, the last list fingerprint, the tick
	/// timestamp and the previous selection. The current selection itself is always read from
	/// gridControl1.
	/// </summary>
	public class VehicleControlWindow : EDockForm
	{
		private enum SpeedMode
		{
			[FriendlyName("Default Speed")] DefaultSpeed,
		}
		/// <summary>
		/// Lets an AutoForm property grid show a runline. GetDynamicGrid sets currentClientObject
		/// to the runline before delegating, so edits in the grid apply to the runline rather than
		/// to this wrapper.
		/// </summary>
		private class RunlineProperties : AutoForm.Host, dynamicGridContent.IPropertyHost
		{
			private Runline.NMRunline _runline;
			public RunlineProperties(Runline.NMRunline runline)
			{
				_runline = runline;
			}
			public void ExposeGui(AutoControl.Handler v)
			{
				v.PropertyGrid(this);
			}
			public void GetDynamicGrid(dynamicGridContent dgc)
			{
				dgc.currentClientObject = _runline;
				_runline.GetDynamicGrid(dgc);
			}
		}

		/// <summary>
		/// Holds the Next Runline Helper form while it is open and is null otherwise.
		/// OnNextRunlineHelperTool toggles it, the form's closing handler clears it, and
		/// SetButtonsEnableState derives the helper button's Checked state from it.
		/// </summary>
		private AutoForm af;

		/// <summary>
		/// Reads the flag from the first OceanBottomNode in the data model. When there is no such
		/// node the result is false, so every handler that branches on it takes the mission-manager
		/// path.
		/// </summary>
		private bool ManualMode
		{
			get
			{
				var obn = GlobalSingleton.DataModel.getSelectables<MissionPlan.OceanBottomNode>().FirstOrDefault();
				return obn != null && obn.ManualMode;
			}
		}

		/// <summary>
		/// These buttons are built in code instead of in InitializeComponent. The constructor
		/// appends them to toolStrip1 after the designed buttons, so they appear at the end of the
		/// strip.
		/// </summary>
		private System.Windows.Forms.ToolStripButton toolStripButtonGoTo = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonHalt = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonNudge = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonSend = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonDeploy = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonRecover = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonSettings = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonUpload = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonRequestData = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonOpenMissionPlan = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonJoystick = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonBuildOnlineDTM = new System.Windows.Forms.ToolStripButton();
		private System.Windows.Forms.ToolStripButton toolStripButtonNextRunlineHelper = new System.Windows.Forms.ToolStripButton();

        public VehicleControlWindow()
		{
			InitializeComponent();
			// The assignment first replaces the dock areas with Float, and the ORs then allow
			// docking on all four sides. The window opens docked at the bottom.
			DockAreas = DockAreas.Float; 
			DockAreas |= DockAreas.DockLeft;
			DockAreas |= DockAreas.DockRight;
			DockAreas |= DockAreas.DockBottom;
			DockAreas |= DockAreas.DockTop;
			ShowHint = DockState.DockBottom;

			// The designed ElementHost starts with a null child, so the WPF list has to be
			// attached here, after InitializeComponent has created elementHost1.
			gridControl1 = new WPF.VehicleListControl();
			elementHost1.Child = gridControl1;

			var startLineIcon = Functions.GetThemeIcon( "StartLine" );
			var invertLineIcon = Functions.GetThemeIcon( "InvertLine" );
			var oNextSegmentIcon = Functions.GetThemeIcon( "NextSegment" );
			var nextParallelIcon = Functions.GetThemeIcon( "NextParallel" );
			var reverseStepIcon = Functions.GetThemeIcon( "reverse" );
			var stopLineIcon = Functions.GetThemeIcon( "stop" );
			var propertiesIcon = Functions.GetThemeIcon( "properties" );
			var toggleLeftRightIndicator = Functions.GetThemeIcon( "lr_indicator" );
			var dataViewIcon = Functions.GetThemeIcon( "Dataview" );
			var filterIcon = Functions.GetThemeIcon( "Filter" );
			var kPtoPositionCalcIcon = Functions.GetThemeIcon( "KPtoPositionCalc" );


			toolStripButtonStartLine.Image = startLineIcon;
			toolStripButtonInvertLine.Image = invertLineIcon;
			toolStripButtonNextSegment.Image = oNextSegmentIcon;
			toolStripButtonNextParallel.Image = nextParallelIcon;
			toolStripButtonReverse.Image = reverseStepIcon;
			toolStripButtonStop.Image = stopLineIcon;
			toolStripButtonRunlineProperties.Image = propertiesIcon;
			toolStripButtonLeftRightIndicator.Image = toggleLeftRightIndicator;
            toolStripButtonDataView.Image = dataViewIcon;
            toolStripButtonfilter.Image = filterIcon;
            toolStripButtonKPTopositionCalc.Image = kPtoPositionCalcIcon;
			// The tooltip text uses the KP unit short name as it is when the window is built and
			// is not refreshed anywhere in this class.
			toolStripButtonKPTopositionCalc.ToolTipText =GlobalUnitScheme.GetKPUnitShortName() + " To Position Calculator";

			


			// Each code-built button starts hidden. SetButtonsEnableState later decides its
			// visibility from the selected vessel and the ocean-bottom-node connection.
			toolStripButtonOpenMissionPlan.Visible = false;
			toolStripButtonOpenMissionPlan.Image = Functions.GetThemeIcon2("Open_MissionPlan")?.Icon(32);
			toolStripButtonOpenMissionPlan.ToolTipText = "Open Mission Plan";
			toolStripButtonOpenMissionPlan.Click += ToolStripButtonOpenMissionsPlanOnClick;
			toolStrip1.Items.Add(toolStripButtonOpenMissionPlan);

			toolStripButtonDeploy.Visible = false;
			toolStripButtonDeploy.Image = Functions.GetThemeIcon2("DeployNodes")?.Icon(32);
			toolStripButtonDeploy.ToolTipText = "Deploy Vehicle";
			toolStripButtonDeploy.Click += ToolStripButtonDeployOnClick;
			toolStrip1.Items.Add(toolStripButtonDeploy);

			toolStripButtonRecover.Visible = false;
			toolStripButtonRecover.Image = Functions.GetThemeIcon2("RecoverNodes")?.Icon(32);
			toolStripButtonRecover.ToolTipText = "Recover Vehicle";
			toolStripButtonRecover.Click += ToolStripButtonRecoverOnClick;
			toolStrip1.Items.Add(toolStripButtonRecover);

			toolStripButtonGoTo.Visible = false;
			toolStripButtonGoTo.Image = Functions.GetThemeIcon2("Go_32")?.Icon(32);
			toolStripButtonGoTo.ToolTipText = "Send Vehicle to...";
			toolStripButtonGoTo.Click += ToolStripButtonGoToOnClick;
			toolStrip1.Items.Add(toolStripButtonGoTo);

			toolStripButtonHalt.Visible = false;
			toolStripButtonHalt.Image = Functions.GetThemeIcon2("Halt")?.Icon(32);
			toolStripButtonHalt.ToolTipText = "Halt Vehicle";
			toolStripButtonHalt.Click += ToolStripButtonHaltOnClick;
			toolStrip1.Items.Add(toolStripButtonHalt);

			toolStripButtonNudge.Visible = false;
			toolStripButtonNudge.Image = Functions.GetThemeIcon2("Nudge")?.Icon(32);
			toolStripButtonNudge.ToolTipText = "Nudge Vehicle";
			toolStripButtonNudge.Click += ToolStripButtonNudgeOnClick;
			toolStrip1.Items.Add(toolStripButtonNudge);

			toolStripButtonSettings.Visible = false;
			toolStripButtonSettings.Image = Functions.GetThemeIcon2("Nodes_Settings")?.Icon(32);
			toolStripButtonSettings.ToolTipText = "Settings";
			toolStripButtonSettings.Click += ToolStripButtonSettingsOnClick;
			toolStrip1.Items.Add(toolStripButtonSettings);

			toolStripButtonUpload.Visible = false;
			toolStripButtonUpload.Image = Functions.GetThemeIcon2("Upload_Mission")?.Icon(32);
			toolStripButtonUpload.ToolTipText = "Upload";
			toolStripButtonUpload.Click += ToolStripButtonUploadOnClick;
			toolStrip1.Items.Add(toolStripButtonUpload);

			toolStripButtonRequestData.Visible = false;
			toolStripButtonRequestData.Image = Functions.GetThemeIcon2("request_data")?.Icon(32);
			toolStripButtonRequestData.ToolTipText = "Request data";
			toolStripButtonRequestData.Click += ToolStripButtonRequestDataOnClick;
			toolStrip1.Items.Add(toolStripButtonRequestData);

			// This button starts visible, but each button refresh shows it only while the selected
			// vessel has a runline.
			toolStripButtonNextRunlineHelper.Visible = true;
			toolStripButtonNextRunlineHelper.Image = Functions.GetThemeIcon2("RunlineControl")?.Icon(32);
			toolStripButtonNextRunlineHelper.ToolTipText = "Next Runline Helper";
			toolStripButtonNextRunlineHelper.Click += OnToolStripButtonNextRunlineHelper;
			toolStrip1.Items.Add(toolStripButtonNextRunlineHelper);

			// When the setting is false the constructor stops here. The designed autopilot buttons
			// then stay hidden, and the Joystick and Build Online DTM buttons are never added to
			// the strip.
			if (!GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("REQUIRES_EMERGENCY_STOP",false))
				return;


			Bitmap emergencyStopIcon = Functions.GetThemeIcon2("EmergencyStop_icon")?.Icon(32);
			toolStripButtonEmergencyStop.Image = emergencyStopIcon;
			toolStripButtonEmergencyStop.ToolTipText = "Emergency Stop";

			Bitmap setspeedIcon = Functions.GetThemeIcon2("SetSpeed_icon")?.Icon(32);
			toolStripButtonSetSpeed.Image = setspeedIcon;
			toolStripButtonSetSpeed.ToolTipText = "Set Speed";

			Bitmap startThrusterIcon = Functions.GetThemeIcon2("StartThruster_icon")?.Icon(32);
			toolStripButtonStartThruster.Image = startThrusterIcon;

			Bitmap emergencyStopTimeIcon = Functions.GetThemeIcon2("Navigation_setup")?.Icon(32);
			toolStripButtonSetEmergencyStopTime.Image = emergencyStopTimeIcon;
			
			Bitmap batteryControlIcon = Functions.GetThemeIcon2("Battery")?.Icon(32);
			toolStripButtonBatteryIndicators.Image = batteryControlIcon;
			toolStripButtonBatteryIndicators.ToolTipText = "Autopilot States";

			toolStripButtonJoystick.Visible= true;
			toolStripButtonJoystick.Image = Functions.GetThemeIcon2("Joystick_oldtoolbar_off")?.Icon(32);
			toolStripButtonJoystick.ToolTipText = "Joystick";
			toolStripButtonJoystick.Click += ToolStripButtonJoystickOnClick;
			toolStrip1.Items.Add(toolStripButtonJoystick);
			
			// These designed buttons start hidden in InitializeComponent and are shown only on
			// this path. DoAutopilotButtonsMaintenance later enables them.
			toolStripButtonEmergencyStop.Visible = true;
			toolStripButtonSetSpeed.Visible = true;
			toolStripButtonStartThruster.Visible = true;
			toolStripButtonSetEmergencyStopTime.Visible = true;
			toolStripButtonBatteryIndicators.Visible = true;

			// This button starts hidden. DoAutopilotButtonsMaintenance shows it whenever the
			// autopilot state is true.
			toolStripButtonBuildOnlineDTM.Visible = false;
			toolStripButtonBuildOnlineDTM.Image = Functions.GetThemeIcon2("toggle_build_online_dtm")?.Icon(32);
			toolStripButtonBuildOnlineDTM.ToolTipText = "Build Online DTM";
			toolStripButtonBuildOnlineDTM.Click += ToolStripButtonBuildOnlineDTM;
			toolStrip1.Items.Add(toolStripButtonBuildOnlineDTM);
		}

        private void OnToolStripButtonNextRunlineHelper(object sender, EventArgs e)
        {
            OnNextRunlineHelperTool();
        }

        /// <summary>
        /// Toggles the helper form. The first call creates and shows it as a non-modal form owned
        /// by the main form, and the next call closes it and unchecks the button.
        /// </summary>
        public void OnNextRunlineHelperTool()
        {
            if (af == null)
            {
                AutoForm.Host UIlinkIntermediate = new NextRunlineHelperUI();
                af = new AutoForm(UIlinkIntermediate, "Next Runline Tool", 300, false);
                // If the form is closed from its own window, this handler clears af and the
                // button. Without it, the next toggle would try to close a form that is already
                // gone instead of opening a new one.
                af.onClosing += delegate (AutoForm.Host o, System.ComponentModel.CancelEventArgs args)
                {

                    // prevent error when user clicked on x instead of closing the form with ..
                    af = null;
                    toolStripButtonNextRunlineHelper.Checked = false;

                };
                af.Show(GlobalSingleton.MF, false);

        }
    else
            {
                // The field is reset here as well, so that a later call opens a fresh form.
                af.Close(); 
                af = null;
                toolStripButtonNextRunlineHelper.Checked = false;
            }

		}

        /// <summary>
        /// Acts only when the selected vessel is a NaviScanVehicle. Any other selection is ignored
        /// silently.
        /// </summary>
        private void ToolStripButtonBuildOnlineDTM(object sender, EventArgs e)
        {
            var s = selectedObjectFromVehicleControlWindow;
            if (s == null)
                return;
            if (!(s is NaviModel.Vehicles.NaviScanVehicle a))
                return;

            a.BuildOnlineDTMCommand();

        }

        /// <summary>
        /// Whether the joystick is on is read from JoystickViewNode and is not kept in this window.
        /// Turning it off removes the view, clears the node and hands control back to the
        /// autopilot. Turning it on starts the manual-mode view. DoAutopilotButtonsMaintenance also
        /// redraws the icon from the node every tick.
        /// </summary>
        private void ToolStripButtonJoystickOnClick(object sender, EventArgs e)
        {
            var s = selectedObjectFromVehicleControlWindow;
            if (s == null)
                return;
            if (!(s is NaviModel.Vehicles.NaviScanVehicle a)) 
                return;
            
            if (a.JoystickViewNode != null)
            {
                GlobalSingleton.DataModel.GetViews().RemoveChild(a.JoystickViewNode, ESelectable.RemoveEvents.mDelete);
                toolStripButtonJoystick.Image = Functions.GetThemeIcon2("Joystick_oldtoolbar_off")?.Icon(32);
                a.JoystickViewNode = null;
                a.SendAutoToAutoPilot();
            }
            else
            {
                a.StartJoystickViewManualMode();
                toolStripButtonJoystick.Image = Functions.GetThemeIcon2("Joystick_oldtoolbar_on")?.Icon(32);
            }
        }

		/// <summary>
		/// When no mission plan tree view exists, it either starts mission control (if there is no
		/// OceanBottomNode) or creates a view named "Mission Plan" for the node. When the view
		/// already exists, it is made visible and pointed at the selected vessel's mission manager,
		/// which is null if none matches.
		/// </summary>
		void ToolStripButtonOpenMissionsPlanOnClick(object sender, EventArgs e)
		{
			var node = GlobalSingleton.DataModel.GetViews()?.getSelectable<OceanBottomNodeTreeViewViewNode>();
			if (node == null)
			{
				var OBN = GlobalSingleton.DataModel.getSelectable<MissionPlan.OceanBottomNode>();
				if (OBN == null)
				{
					MissionControlViewNode.StartOBNMissionControl();
					return;
				}
				var views = new OceanBottomNodeTreeViewViewNode(OBN);
				views.EModel.Name = "Mission Plan";
				GlobalSingleton.DataModel.GetViews().AddChild(views);
				return;
			}

			node.m_bVisible = true;
			var mm = GlobalSingleton.DataModel.getSelectable<MissionPlan.OceanBottomNode>().
				getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(o => o.OceanBottomNodeRov.OceanBottomNodeVessel == selectedObjectFromVehicleControlWindow);
			node.SetOwner(mm);
		}

		/// <summary>
		/// The mission manager is matched by vessel identity here. Settings, Recover, Deploy and
		/// Request Data instead match it by name.
		/// </summary>
		void ToolStripButtonUploadOnClick(object sender, EventArgs e)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(ob => ob.OceanBottomNodeRov.OceanBottomNodeVessel == selectedObjectFromVehicleControlWindow);
			if (m == null)
				return;

			m.Upload(selectedObjectFromVehicleControlWindow);
		}

		/// <summary>
		/// In manual mode the counts of event children decide which operation to complete. For
		/// example, 3 deploy events against 2 recover events calls OnDeployCompleted, while 2
		/// against 2 calls OnRecoverComplete. Outside manual mode the request goes to the mission
		/// manager whose name equals the vessel's name.
		/// </summary>
		void ToolStripButtonRequestDataOnClick(object sender, EventArgs e)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(ob => ob.GetName() == selectedObjectFromVehicleControlWindow.GetName());

			if (ManualMode)
			{
				var dep = GlobalSingleton.DataModel.getSelectables<MissionPlan.ManualMission.ObnEventTypeDeploy>().FirstOrDefault();
				var recov = GlobalSingleton.DataModel.getSelectables<MissionPlan.ManualMission.ObnEventTypeRecover>().FirstOrDefault();

				if (dep.EventChildren.Count > recov.EventChildren.Count)
					dep.OnDeployCompleted();
				else
					recov.OnRecoverComplete();
			}
			else
			{
				m?.RequestData();
			}

		}

		void ToolStripButtonSettingsOnClick(object sender, EventArgs e)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(ob => ob.GetName() == selectedObjectFromVehicleControlWindow.GetName());
			if (m == null)
				return;

			m.Settings();
		}

		/// <summary>
		/// In manual mode, recovery is started by vessel name through the manual mission. Otherwise
		/// the mission manager recovers the vessel object. In both paths nothing happens if no
		/// manager has the vessel's name.
		/// </summary>
		void ToolStripButtonRecoverOnClick(object sender, EventArgs e)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(ob => ob.GetName() == selectedObjectFromVehicleControlWindow.GetName());

			if (ManualMode)
			{
				if (m != null) 
					m.OnRecoverNodesManuallyMission(selectedObjectFromVehicleControlWindow.Name);
			}
			else
			{
				m?.Recover(selectedObjectFromVehicleControlWindow);
			}
		}

		/// <summary>
		/// Mirrors the recover handler: manual mode passes the vessel name, and mission mode passes
		/// the vessel object to Deploy.
		/// </summary>
		void ToolStripButtonDeployOnClick(object sender, EventArgs e)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(ob => ob.GetName() == selectedObjectFromVehicleControlWindow.GetName());

			if (ManualMode)
			{
				if (m != null)
					m.OnDeployNodesManuallyMission(selectedObjectFromVehicleControlWindow.Name);
			}
			else
			{
				m?.Deploy(selectedObjectFromVehicleControlWindow);
			}
		}
		/// <summary>
		/// Finds the mission manager that owns the selected vessel and passes the command to its
		/// parent OceanBottomNode. The short name is the vessel's ObjectNo as text, so vessel 25
		/// becomes "25".
		/// </summary>
		void ToolStripButtonNudgeOnClick(object sender, EventArgs e)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(ob => ob.OceanBottomNodeRov.OceanBottomNodeVessel == selectedObjectFromVehicleControlWindow);
			var node = m.getParent<MissionPlan.OceanBottomNode>();
			var shortname = m.OceanBottomNodeRov.OceanBottomNodeVessel.ObjectNo.ToString();
			node.Nudge(selectedObjectFromVehicleControlWindow,shortname);
		}

		/// <summary>
		/// Uses the same lookup as the nudge handler and sends a halt to the owning
		/// OceanBottomNode.
		/// </summary>
		void ToolStripButtonHaltOnClick(object sender, EventArgs e)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
				FirstOrDefault(ob => ob.OceanBottomNodeRov.OceanBottomNodeVessel == selectedObjectFromVehicleControlWindow);
			var node = m.getParent<MissionPlan.OceanBottomNode>();
			var shortname = m.OceanBottomNodeRov.OceanBottomNodeVessel.ObjectNo.ToString();
			node.Halt(selectedObjectFromVehicleControlWindow, shortname);
		}

		/// <summary>
		/// The master and supervisor branches are independent ifs, so a station that is both runs
		/// both of them. The master branch hooks the waypoint tool's creation event. The supervisor
		/// branch toggles a location-picking tool.
		/// </summary>
		void ToolStripButtonGoToOnClick(object sender, EventArgs e)
		{
			var obj = selectedObjectFromVehicleControlWindow;
			if(obj==null)
				return;

			if (SyncRoot.IsMaster())
			{
				var tool = GlobalSingleton.DataModel.onAddWaypoints(false);
				if(tool==null)
					return;
				tool.OnNewWaypointCreated += (o, args) =>
				{
					Waypoint wp = args.Waypoint;
					wp.Ellipses.Add(new Ellipse(wp, 5));
					obj.OnNewWaypoint(wp);
					// Waypoint centres are in centimetres, and the go-to command takes metres. For
					// example, an east value of 12345 cm is sent as 123.45.
					SendRALNOTRACommand_GoToPoint(obj, wp.GetCenterPositionENZ_cm() * 0.01);
					// Once the goal has been sent, the waypoint tool is removed so that the next
					// click does not create another goal.
					if (GlobalSingleton.DataModel.InputListenerIs(typeof(NewWayPointTool)))
                        {
						GlobalSingleton.DataModel.SetInputListenerToNothing();
					}
				};
			}
			if (SyncRoot.IsSupervisor())
			{
				var tool = new NewWayPointLocationTool();

				// A second click while the location tool is active cancels it and returns before
				// any handler is attached.
				if (GlobalSingleton.DataModel.InputListenerIs(typeof(NewWayPointLocationTool)))
				{
					GlobalSingleton.DataModel.SetInputListenerToNothing();
					return;
				}
                    else
					{
					GlobalSingleton.DataModel.SetInputListener(tool, tool, "AddFix.cur");
				}

				if (tool == null)
					return;

				tool.OnNewLocationRequested += (o, args) =>
				{
					EVector3D point_cm = args.point_cm;
					var wpm = GlobalSingleton.DataModel.GetWaypointManager(true);
					// Every supervisor go-to reuses one container and one waypoint, both named
					// "GoToLocation". They are created on first use and only moved afterwards.
					var wpContaierObj = wpm.getSelectables<WaypointFile>()?.FirstOrDefault(oo => oo.Name == "GoToLocation");
					var wpContaier = wpContaierObj ?? wpm.AddContainer("GoToLocation");
					var wpObj = wpContaier.getSelectables<Waypoint>().FirstOrDefault(ooo => ooo.Name == "GoToLocation");
					// A new waypoint is built from metres, while an existing one is moved with the
					// centimetre position.
					var wp = wpObj ?? new Waypoint(point_cm * 0.01) { Name = "GoToLocation" };
					if (wpObj == null)
						wpContaier.AddWayPoint(wp);
					else
					{
						wp.SetPositionEND_cm(point_cm);
					}
					// Remote stations get the Goto message with the waypoint and container GUIDs
					// and the raw centimetre coordinates. The vehicle command below then receives
					// the same point in metres.
					SyncRoot.TransmitSupervisorNaviPacVehicleControlMessage(obj,
						VehicleControlMessages.Goto,
						wp.GUID, wpContaier.GUID,
						point_cm.x, point_cm.y, point_cm.z);
                    
					SendRALNOTRACommand_GoToPoint(obj, point_cm * 0.01);
					if (GlobalSingleton.DataModel.InputListenerIs(typeof(NewWayPointLocationTool)))
					{
						GlobalSingleton.DataModel.SetInputListenerToNothing();
					}
				};
			}
		}

		/// <summary>
		/// Expects p in metres, because both callers scale by 0.01. The vessel must belong to an
		/// OceanBottomNodeMissionManager, whose parent node sends the command with the vessel's
		/// ObjectNo as its short name.
		/// </summary>
		static void SendRALNOTRACommand_GoToPoint(Vessel obj, EVector3D p)
		{
			var m = GlobalSingleton.DataModel.getSelectables<OceanBottomNodeMissionManager>()?.
							FirstOrDefault(ob => ob.OceanBottomNodeRov.OceanBottomNodeVessel == obj);
			var node = m.getParent<MissionPlan.OceanBottomNode>();
			var shortname = m.OceanBottomNodeRov.OceanBottomNodeVessel.ObjectNo.ToString();
			node.SendRalnotraGotToPointCommand(obj, p, shortname);
		}

        /// <summary>
        /// Message kinds passed to SyncRoot when vehicle commands are relayed to other stations. In
        /// this class only Goto is sent.
        /// </summary>
        public enum VehicleControlMessages
        {
            select,
            start,
            stop,
            next,
            nextParallel,
            invert,
            reverseParellel,
            emergencyStop,
            mode,
            transmitDPWaypoint,
            Goto,
            CleanUp,
            RequestDiagnostics,
            autostartStopLogging,
            NextRunlineHelperProperties
        };

        /// <summary>
        /// The docking layout uses this string to recognise the window when it restores a saved
        /// layout, so it must stay equal to s_GetPersistString.
        /// </summary>
        protected override string GetPersistString() { return "VehicleControlWindow"; }
		public static string s_GetPersistString() { return "VehicleControlWindow"; }

		/// <summary>
		/// Holds the fingerprint of the last vessel list given to the grid. The grid is repopulated
		/// only when a newly computed fingerprint differs.
		/// </summary>
		private int HashCheck = 0;
		public override void Notify(NotifyCode nCode, SelroNor.IDocument doc)
		{
			if (nCode==NotifyCode.Run) onTick();
		}

		/// <summary>
		/// Starts at MinValue so that the very first tick runs the refresh at once.
		/// </summary>
		DateTime lastCheck = DateTime.MinValue;
		public void onTick()
		{ 
			// Ticks that arrive less than a second after the last refresh do nothing. The
			// timestamp is updated before the vessel scan, so a failing scan is not retried until
			// the next second.
			if ((DateTime.Now - lastCheck).TotalSeconds > 1)
			{
                DoAutopilotButtonsMaintenance();
                lastCheck = DateTime.Now;
				var vehiclesToChooseFrom = new List<Vessel>();
				var Connection=GlobalSingleton.DataModel.MyNaviSuitConnectionNode;
				// Takes only vessels with ObjectNo below 850. The first time a number is seen it
				// is recorded in the include filter, defaulting to shown below 800. For example,
				// 12 is stored as true and listed, while 805 is stored as false and stays hidden
				// until the filter entry changes.
				foreach (Vessel My in Connection?.getSelectables<Vessel>().Where(o => o.ObjectNo < 850).ToList() ?? new List<Vessel>())
				{
					if (Connection.VehicleControlIncludeFilter.ContainsKey(My.ObjectNo))
					{
						if (Connection.VehicleControlIncludeFilter[My.ObjectNo])
							vehiclesToChooseFrom.Add(My);
					}
					else
					{
						Connection.VehicleControlIncludeFilter.Add(My.ObjectNo, My.ObjectNo < 800);
						if(My.ObjectNo<800)
							vehiclesToChooseFrom.Add(My);
                    }
				}
				// VehicleManager vessels are added without the filter, and Distinct removes any
				// vessel that arrived from both sources.
				vehiclesToChooseFrom.AddRange(Vehicles.VehicleManager.VehicleManagerVessels);
				vehiclesToChooseFrom = vehiclesToChooseFrom.Distinct().ToList();
				// With no vessels the tick stops here, so the grid and buttons keep their previous
				// state.
				if (vehiclesToChooseFrom.Count == 0)
					return;
				try
				{
					if (!vehiclesToChooseFrom.Any())
						return;
					// Each vessel contributes its object hash, its name hash and its position in
					// the list, folded in with CombineHash. Reordering or renaming vessels
					// therefore also changes the fingerprint. A null entry returns -1, which
					// replaces everything accumulated before it.
					int newUpdate = vehiclesToChooseFrom.Aggregate(0, (res, obj) =>
					{
                        if (obj == null) { return -1; }
                        var v = new Hash();
                        v.add(obj.GetHashCode());
                        v.add(obj.Name.GetHashCode());
                        v.add(vehiclesToChooseFrom.IndexOf(obj));
                        return CombineHash(res, v.val);
                    });
					if (newUpdate != HashCheck)
					{
						HashCheck = newUpdate;
						AddNewVehicles(vehiclesToChooseFrom);
					}
					// Runs on every refresh, before the selection checks, so that a selection made
					// elsewhere can move the grid even when nothing is selected in it yet.
					ChangeTab();
					if (selectedObjectFromVehicleControlWindow == null)
						return;
					// Without a SyncRoot, only NaviScanVehicle selections go on to the button
					// updates below.
					if (!(selectedObjectFromVehicleControlWindow is NaviModel.Vehicles.NaviScanVehicle) && GlobalSingleton.DataModel.getSelectable<SyncRoot>() == null)
						return;
					SetButtonsEnableState(selectedObjectFromVehicleControlWindow != null && selectedObjectFromVehicleControlWindow.HasStaticObject());
					if (selectedObjectFromVehicleControlWindow.Runline != null) 
					{
						// The check marks follow the vessel's runline state: inverted runline and
						// a decreasing parallel step direction. Without a runline both are
						// cleared.
						toolStripButtonInvertLine.Checked=selectedObjectFromVehicleControlWindow.InverseRunline;
						toolStripButtonReverse.Checked = selectedObjectFromVehicleControlWindow.ParallelStepDirection == Vessel.ParallelDirection.Decreasing;
					}
					else
					{
						toolStripButtonReverse.Checked = false;
                        toolStripButtonInvertLine.Checked = false;
					}
					toolStripButtonGoTo.Checked = GlobalSingleton.DataModel.InputListenerIs(typeof(NewWayPointTool));
					Hash v1 = new Hash();
					v1.add(selectedObjectFromVehicleControlWindow.Name);
					// The dirty check under key "AA" fires only when the selected vessel's name
					// hash changes. It then points the mission plan view at the matching mission
					// manager once per selection change, instead of every second.
					if ((selectedObjectFromVehicleControlWindow != null) &&
						DirtyCheck.begin(this, "AA").add(v1.val).isDirty())
					{
						OceanBottomNodeTreeViewViewNode node = GlobalSingleton.DataModel.GetViews()?.getSelectable<OceanBottomNodeTreeViewViewNode>();
						var mm = GlobalSingleton.DataModel.getSelectable<EProject>().getSelectable<MissionPlan.OceanBottomNode>()?.
							getSelectables<OceanBottomNodeMissionManager>()?.FirstOrDefault(o =>o?.GetName().Equals(selectedObjectFromVehicleControlWindow.GetName())??false);
						node?.SetOwner(mm);
						mm?.SelectStartNode(selectedObjectFromVehicleControlWindow);

					}
				}
				catch (Exception ex)
				{
					// Any exception is logged and the rest of this tick is skipped. The next tick
					// tries again.
					ECrashLog.writeLogLine(ex.ToString());
				}
			}

		}

        /// <summary>
        /// Multiplies the running value by 31 and adds the next one. For example, 2 and 5 give 67.
        /// </summary>
        private int CombineHash(int hash1, int hash2)
        {
            return (hash1 * 31) + hash2;
        }

        /// <summary>
        /// Moves the grid to the vessel selected elsewhere only if the grid selection did not
        /// change since the last tick. If the user has just picked C in the grid (last was A, now
        /// C), the data model's choice does not override it. If the grid is still on A and the
        /// model selects B, the grid switches to B.
        /// </summary>
        private void ChangeTab()
		{
			var x = findSelectedVesselFromControlCenter();
			if (x != selectedObjectFromVehicleControlWindow && lastSelectedObjectFromVehicleControlWindow == selectedObjectFromVehicleControlWindow)
				gridControl1.SetSelected(x);
			lastSelectedObjectFromVehicleControlWindow = selectedObjectFromVehicleControlWindow;
		}

		/// <summary>
		/// Maps the data model's selection to a vessel: a Mission or a MissionBehavior resolves
		/// through its mission manager's ROV, and a Vessel is itself. Any other selection gives
		/// null. Later checks win if an object matches more than one type.
		/// </summary>
		Vessel findSelectedVesselFromControlCenter()
		{
			Vessel x = null;
			var y = GlobalSingleton.DataModel.GetSelectedItem();
			if (y is Mission)
			{
				x = y.getParent<NaviModel.MissionPlan.OceanBottomNodeMissionManager>()?.OceanBottomNodeRov?.OceanBottomNodeVessel;
			}

			if (y is RovMission.MissionBehavior)
			{
				x = y.getParent<Mission>().getParent<NaviModel.MissionPlan.OceanBottomNodeMissionManager>()?.OceanBottomNodeRov?.OceanBottomNodeVessel;
			}

			if (y is Vessel)
			{
				x = (Vessel)y;
			}

			return x;
		}

        /// <summary>
        /// Applies only to NaviScanVehicle selections. Autopilot buttons are enabled when the
        /// remote service is in use, or when the vehicle has an autopilot and reports the
        /// NaviSuiteKudaAutopilot NMEA pattern.
        /// </summary>
        private void DoAutopilotButtonsMaintenance()
        {
			if (!(selectedObjectFromVehicleControlWindow is Vehicles.NaviScanVehicle vessel))
                return;

            var state = SyncRoot.UsesRemoteService() ||
                        ((vessel.HasAutoPilot && vessel.NmeaPatters.HasFlag(Vehicles.NaviScanVehicle.NmeaPatternTypes.NaviSuiteKudaAutopilot)));
			toolStripButtonEmergencyStop.Enabled = state;
			toolStripButtonSetSpeed.Enabled = state;
			toolStripButtonStartThruster.Enabled = state;
			toolStripButtonSetEmergencyStopTime.Enabled = state;
			toolStripButtonJoystick.Enabled = state;
            toolStripButtonBatteryIndicators.Enabled = state;

			// The result is null when the vessel's parent is not a VehicleManager or it has no
			// connection, and that counts as having no point cloud instrument. Build Online DTM is
			// then visible but disabled.
			var pcis = (vessel.m_Parent as Vehicles.VehicleManager)?.NaviScanConnection?.getSelectables<NaviScan.Instruments.PointCloudInstrument>()?.Any();
			toolStripButtonBuildOnlineDTM.Enabled = state & (pcis ?? false);
			toolStripButtonBuildOnlineDTM.Visible = state;
			if (vessel.JoystickViewNode != null)
				toolStripButtonJoystick.Image = Functions.GetThemeIcon2("Joystick_oldtoolbar_on")?.Icon(32);
			else
				toolStripButtonJoystick.Image = Functions.GetThemeIcon2("Joystick_oldtoolbar_off")?.Icon(32);

        }

        /// <summary>
        /// Each vessel's navigation-selection event recomputes the button states. The grid is then
        /// refilled, and the buttons are refreshed once straight away.
        /// </summary>
        private void AddNewVehicles(List<Vessel> dataproducers)
		{
			foreach (var Producer in dataproducers)
			{
				Producer.OnNewNavigationSelected += navigationobject =>
				{
					SetButtonsEnableState(selectedObjectFromVehicleControlWindow != null && selectedObjectFromVehicleControlWindow.HasStaticObject());
				};
			}
			gridControl1.Populate(dataproducers);
			SetButtonsEnableState(selectedObjectFromVehicleControlWindow != null && selectedObjectFromVehicleControlWindow.HasStaticObject());
		}

		/// <summary>
		/// Reads the grid's current selection, which is null when nothing is selected. Every
		/// command handler acts on this value at the moment it runs.
		/// </summary>
		public Vessel selectedObjectFromVehicleControlWindow => gridControl1.SelectedObject;

		/// <summary>
		/// The grid selection seen by the previous ChangeTab call, used to tell a user change in
		/// the grid apart from one in the data model.
		/// </summary>
		private Vessel lastSelectedObjectFromVehicleControlWindow;

		/// <summary>
		/// Starts the first runline in the data model on the selected vessel in Navigating state.
		/// If the stepping direction is Decreasing, it also issues a reverse-step command.
		/// </summary>
		public static void s_onInitVehicleControlTest()
		{
			var vessel = GlobalSingleton.MF._VehicleControlWindow.selectedObjectFromVehicleControlWindow;
			var aline = GlobalSingleton.DataModel.getSelectables<Runline.NMRunline>().FirstOrDefault();
			vessel?.OnNewRunline(aline, SurveyingState.Navigating, false);

			if (vessel?.ParallelStepDirection == Vessel.ParallelDirection.Decreasing)
				vessel?.OnReverseStepCommand();
		}

		public static void s_onParallelStep()
		{
			GlobalSingleton.MF._VehicleControlWindow.NextParallel();
		}

		public static void s_onReverseStep()
		{
			GlobalSingleton.MF._VehicleControlWindow.ReverseStep();
		}
		
		/// <summary>
		/// The enable flag is true only when a SyncRoot exists, it has master capabilities, the
		/// passed value is true and the connection is not in remote simulation mode. Without a
		/// SyncRoot every runline command is disabled.
		/// </summary>
		void SetButtonsEnableState(bool enable)
		{
			var f = enable;
			{
				var remote = GlobalSingleton.DataModel.getSelectable<SyncRoot>();
				if (remote==null) f = false;
				if (remote!=null)
					f = (SyncRoot.HasMasterCapabilities() && enable) && !(GlobalSingleton.DataModel.MyNaviSuitConnectionNode is {CurrentNaviPacNaviPacMode: NaviSuiteCommunication.HK_NAVIPAC_MODE.Mode_Simulation_Remote});
			}
			// Remote survey mode blocks only the Next Segment button.
			var canChangeMode = !(GlobalSingleton.DataModel.MyNaviSuitConnectionNode is { CurrentNaviPacNaviPacMode: NaviSuiteCommunication.HK_NAVIPAC_MODE.Mode_Survey_Remote });
			var connectedToFMC = GlobalSingleton.DataModel.getSelectable<EProject>().getChild<MissionPlan.OceanBottomNode>() != null;
			// Vessels numbered 20 to 29 count as ocean-bottom-node vehicles. With an
			// OceanBottomNode child in the project, vessel 25 shows the node buttons and hides the
			// runline buttons, while vessel 30 shows the opposite set.
			var showVehicle = selectedObjectFromVehicleControlWindow?.ObjectNo > 19 && selectedObjectFromVehicleControlWindow?.ObjectNo < 30;
			var s = !(connectedToFMC && showVehicle);
			toolStripButtonStartLine.Visible = s;
			toolStripButtonInvertLine.Visible = s;
			toolStripButtonNextSegment.Visible = s;
			toolStripButtonNextParallel.Visible = s;
			toolStripButtonReverse.Visible = s;
			toolStripButtonStop.Visible = s;
			toolStripButtonRunlineProperties.Visible = s;
			toolStripButtonLeftRightIndicator.Visible = s;
			toolStripButtonDataView.Visible = s;
			toolStripButtonKPTopositionCalc.Visible = s;
            toolStripButtonfilter.Visible = s;

			// The runline commands are disabled while the vessel is heading to a waypoint. Here &
			// applies to f and the result of the == comparison.
			toolStripButtonStartLine.Enabled = f & selectedObjectFromVehicleControlWindow?.Waypoint==null;
			toolStripButtonInvertLine.Enabled = f & selectedObjectFromVehicleControlWindow?.Waypoint == null;
			// Because & binds tighter than &&, this reads as f && (canChangeMode & waypoint is
			// null).
			toolStripButtonNextSegment.Enabled = f && canChangeMode & selectedObjectFromVehicleControlWindow?.Waypoint == null;
			toolStripButtonNextParallel.Enabled = f & selectedObjectFromVehicleControlWindow?.Waypoint == null;
			toolStripButtonReverse.Enabled = f & selectedObjectFromVehicleControlWindow?.Waypoint == null;
			toolStripButtonStop.Enabled = f;
			toolStripButtonRunlineProperties.Enabled = f && selectedObjectFromVehicleControlWindow?.Waypoint == null;
			toolStripButtonLeftRightIndicator.Enabled = selectedObjectFromVehicleControlWindow?.Runline != null;
			toolStripButtonDataView.Enabled = selectedObjectFromVehicleControlWindow?.HasStaticObject() ?? false;
			toolStripButtonKPTopositionCalc.Enabled = selectedObjectFromVehicleControlWindow?.Runline != null;
			toolStripButtonNextRunlineHelper.Enabled = selectedObjectFromVehicleControlWindow?.Runline != null;
			toolStripButtonNextRunlineHelper.Visible = selectedObjectFromVehicleControlWindow?.Runline != null;
			toolStripButtonNextRunlineHelper.Checked = af != null;
			// Go-to needs a link (internet or acoustic) and mission-control permission. It also
			// needs a master or supervisor role, or else an ocean-bottom-node vehicle.
			toolStripButtonGoTo.Enabled =
                    internetOrAcousticAvailable() && missionExecutionControlAllowed() && (SyncRoot.IsMaster() || SyncRoot.IsSupervisor() || connectedToFMC && showVehicle);

            toolStripButtonHalt.Enabled = internetOrAcousticAvailable() && missionExecutionControlAllowed();
            toolStripButtonNudge.Enabled = internetOrAcousticAvailable() && missionExecutionControlAllowed();

			toolStripButtonUpload.Enabled = internetConnectionAvailable();
			// Request Data stays enabled without internet in manual mode, where it completes a
			// manual deploy or recover and does not contact the vehicle.
			toolStripButtonRequestData.Enabled = internetConnectionAvailable() || ManualMode;

			// Go-to is also shown on autopilot setups, not only for ocean-bottom-node vehicles.
			toolStripButtonGoTo.Visible = connectedToFMC && showVehicle || GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("REQUIRES_EMERGENCY_STOP", false);
			toolStripButtonHalt.Visible = connectedToFMC && showVehicle;
			toolStripButtonNudge.Visible = connectedToFMC && showVehicle;

			toolStripButtonSend.Visible = connectedToFMC && showVehicle;
			toolStripButtonDeploy.Visible = connectedToFMC && showVehicle;
			toolStripButtonRecover.Visible = connectedToFMC && showVehicle;
			toolStripButtonUpload.Visible = connectedToFMC && showVehicle;
			toolStripButtonRequestData.Visible = connectedToFMC && showVehicle;
			toolStripButtonSettings.Visible = connectedToFMC && showVehicle;
			toolStripButtonOpenMissionPlan.Visible = connectedToFMC && showVehicle;
		}

		/// <summary>
		/// Searches the mission managers for the one whose ROV's vessel is the current selection.
		/// The search runs on every call, and SetButtonsEnableState calls it several times per
		/// refresh.
		/// </summary>
		private OceanBottomNodeRov findOceanBottomNodeRov()
		{
			var m = GlobalSingleton.DataModel.getSelectable<MissionPlan.OceanBottomNode>()?.
				  getSelectables<OceanBottomNodeMissionManager>()?.
				  FirstOrDefault(o => o?.OceanBottomNodeRov?.OceanBottomNodeVessel == selectedObjectFromVehicleControlWindow);
			return m?.OceanBottomNodeRov;
		}

		bool acousticConnectionAvailable()
		{
			var rov = findOceanBottomNodeRov();
			// With no ROV the comparison is against null, so the result is false.
			return rov?.AcousticState == AcousticState.Active;
		}

		bool internetConnectionAvailable()
		{
			var rov = findOceanBottomNodeRov();
			return rov?.internetConnection ?? false;
		}

		bool internetOrAcousticAvailable()
		{
			return internetConnectionAvailable() || acousticConnectionAvailable();
		}

		bool missionExecutionControlAllowed()
		{
			var rov = findOceanBottomNodeRov();
			return rov?.MissionExecutionControlAllowed ?? false;
		}
		/// <summary>
		/// Copies the alpha, red, green and blue channels one by one into a WPF colour.
		/// </summary>
		public System.Windows.Media.Brush GetBrush(System.Drawing.Color col)
		{
			return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B));
		}

		/// <summary>
		/// A NaviScanVehicle selection bypasses the check. Any other selection requires a SyncRoot
		/// with master capabilities, and a message is logged when the check fails.
		/// </summary>
		bool MasterHMDCheckPassed()
		{
			if (selectedObjectFromVehicleControlWindow is Vehicles.NaviScanVehicle)
				return true;
			SyncRoot m = GlobalSingleton.DataModel.getSelectable<SyncRoot>();
			if (m == null)
			{
				GlobalSingleton.LogMessage("This feature is only available as a Master Helmsman Display");
				return false;
			}
			if (!SyncRoot.HasMasterCapabilities())
			{
				GlobalSingleton.LogMessage("This feature is only available as a Master Helmsman Display");
				return false;
			}
			return true;
		}

		void toolStripButtonStartLine_Click(object sender, EventArgs e)
		{
			StartLine();
		}
		public void StartLine()
		{
			if (!MasterHMDCheckPassed())
				return;
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj != null)
			{
				obj.OnStartLoggingCommand();
				// The close button stays hidden while logging runs. StopLine shows it again only
				// once no vessel is surveying.
				CloseButtonVisible = false;
			}
		}
		void toolStripButtonInvertLine_Click(object sender, EventArgs e)
		{
			InvertLine();
		}
		public void InvertLine()
		{
			if (!MasterHMDCheckPassed())
				return;
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj != null)
				obj.OnInvertLineCommand();
		}
		void toolStripButtonNextSegment_Click(object sender, EventArgs e)
		{
			NextSegment();
		}
		public void NextSegment()
		{
			if (!MasterHMDCheckPassed())
				return;
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj != null)
				obj.OnNextSegmentCommand();
		}
		void toolStripButtonNextParallel_Click(object sender, EventArgs e)
		{
			NextParallel();
		}
		public void NextParallel()
		{
			if (!MasterHMDCheckPassed())
				return;

			var obj = selectedObjectFromVehicleControlWindow;
			if (obj != null)
				obj.OnNextParallel();
		}
		void toolStripButtonStop_Click(object sender, EventArgs e)
		{
			StopLine();
		}
		public void StopLine()
		{
			if (!MasterHMDCheckPassed())
				return; 
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj != null)
			{
				// Clears the static object selection before logging stops.
				obj.OnNewStaticObjectSelected.Invoke(null);
				obj.OnStopLoggingCommand();
				var objs = GlobalSingleton.DataModel.getSelectables<Vessel>();
				var cond = false;
				// Checks all vessels in the data model, not just this one, so the window cannot be
				// closed while any survey is running.
				foreach (var objj in objs)
				{
					if (objj.CurrentSurveyingState == SurveyingState.Surveying)
					{
						cond = true;
					}
				}
				if (!cond)
				{
					CloseButtonVisible = true;
				}
				// Replaces the runline live data with a single DOL value of 0, so that displays
				// bound to it read zero and do not keep the last distance.
				GlobalSingleton.LiveDataHandler.ClearCategory(obj, "Runline");
				GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(obj, 0, "DOL", "Runline");

			}
		}
		void toolStripButtonRunlineProperties_Click(object sender, EventArgs e)
		{
			if (!MasterHMDCheckPassed())
				return;
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj != null)
				GlobalSingleton.DataModel.Select(obj.Runline);
		}
		void toolStripButtonLeftRightIndicator_Click(object sender, EventArgs e)
		{
			LeftRightIndicator();
		}
		public void LeftRightIndicator()
		{
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj != null)
			{
				// No indicator is created when the vessel has no DOL time series yet.
				TimeSeriesKey key = GlobalSingleton.LiveDataHandler.GetLiveDataType<double>(obj, "DOL");
				if (key != null)
				{
					LeftRightIndicatorNode lr = new LeftRightIndicatorNode(key);
					lr.EModel.Name = obj.GetLabel() + " DOL";
					GlobalSingleton.DataModel.GetViews().AddChild(lr as ESelectable, true);
				}
			}
		}
        void toolStripButtonDataView_Click(object sender, EventArgs e)
        {
            var obj = selectedObjectFromVehicleControlWindow;
            if (obj != null)
                obj.ShowLiveData();
        }
        void toolStripButtonReverse_Click(object sender, EventArgs e)
		{
			ReverseStep();
		}
		/// <summary>
		/// Unlike the other runline commands, this one does not call MasterHMDCheckPassed.
		/// </summary>
		public void ReverseStep()
		{
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj == null)
				return;
			obj.OnReverseStepCommand();
		}

		void toolStripButtonfilter_Click(object sender, EventArgs e)
		{
			GlobalSingleton.DataModel.MyNaviSuitConnectionNode?.FilterVehicleControlWindow();
		}

		void toolStripButtonKPTopositionCalc_Click(object sender, EventArgs e)
		{
			selectedObjectFromVehicleControlWindow?.Runline?.OnKPToPositionCalculator();
		}

		void toolStripButtonEmergencyStop_Click(object sender, EventArgs e)
		{
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj == null)
				return;
			// The vehicle stop is sent first. StopLine then runs its own master check before it
			// stops logging.
			obj.SendAutoEmergencyStop();
            StopLine();
		}
		void toolStripButtonSetSpeed_Click(object sender, EventArgs e)
		{
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj == null)
				return;
			

				// Takes the latest forward speed as text, or "0.0" when there is none. Test
				// versions also log the string and double forms.
				var _speed = GlobalSingleton.LiveDataHandler.Last<string>(obj, "Vessel Vector Forward")?.Data?? "0.0";
				if (DataModel.IsTestVersion())
				{
					GlobalSingleton.LogMessage("speed as string " + _speed.ToString());
					var _speedd = GlobalSingleton.LiveDataHandler.Last<double>(obj, "Vessel Vector Forward")?.Data ?? 0.0;
					GlobalSingleton.LogMessage("speed as double " + _speedd.ToString(CultureInfo.InvariantCulture));
				}
				// Parses with the invariant culture so that a dot is always the decimal separator.
				// Unparsable text becomes 0.
				if (!double.TryParse(_speed, NumberStyles.Any, CultureInfo.InvariantCulture, out var speed))
				{
					speed = 0.0;
				}
				// The stored value is scaled by 0.1 before it is shown. For example, "35" appears
				// as 3.5 on the slider.
				speed *= 0.1;
				var x = new SpeedFromUserSettings {speed = speed};

				// This local form shadows the af field, so it does not affect the Next Runline
				// Helper.
				var af = new AutoForm(x, "Set Autopilot Speed", 300);
				if (!af.ShowDialog(GlobalSingleton.MF))
					return;
				try
				{
					var pac = new Speed_Packet();
					pac.default_survey_speed = true;
					// The chosen value is rounded to two decimals, so 3.456 is sent as 3.46, and
					// the packet is marked as the default survey speed.
					pac.speed = Math.Round( x.speed,2);
					obj.SendSetSpeed(pac);
				}
				catch (Exception ex)
				{
					GlobalSingleton.LogError(ex.ToString());
				}
			
		}
		void toolStripButtonStartThruster_Click(object sender, EventArgs e)
		{
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj == null)
				return;
			obj.SendStartThruster();
		}


        void toolStripButtonSetEmergencyStopTime_Click(object sender, EventArgs e)
        {
            var obj = selectedObjectFromVehicleControlWindow;
            if (obj == null)
                return;
            var online = GlobalSingleton.DataModel.GetManager<NMOnlineConnection>(false);
            // Defaults to 10 seconds when there is no online connection. For a NaviScanVehicle the
            // form starts instead from that vehicle's connection timeout.
            var levelEm = online?.AutoEmergencyStopTimeout ?? 10;
            var x = new EmergencyStopFromUserSettings() { em = levelEm };
            //if navi scan add correct to settings
            if (obj is Vehicles.NaviScanVehicle naviVehicle)
                x.em = naviVehicle.NaviScanConnection.AutoEmergencyStopTimeout;
            var af = new AutoForm(x, "Emergency Stop Settings", 300);
            if (!af.ShowDialog())
                return;
            // After OK the new value is stored on the online connection manager, when there is
            // one, and is then sent to the vessel.
            if (online != null) online.AutoEmergencyStopTimeout = x.em;
            obj.SendEmergencyStopTime(x.em);
        }

		void toolStripButtonManualControl_Click(object sender, EventArgs e)
		{
			var obj = selectedObjectFromVehicleControlWindow;
			if (obj == null)
				return;
			obj.StartManualMode();
		}

        private void toolStripButtonBatteryIndicators_Click(object sender, EventArgs e)
        {
            var obj = selectedObjectFromVehicleControlWindow;
            if (obj == null)
                return;
            // Only a NaviScanVehicle opens the battery view. Other vessels are ignored.
            if (obj is NaviModel.Vehicles.NaviScanVehicle a)
                a.OpenBattyIndicator();
        }

        /// <summary>
        /// The form edits speed with a slider running from 0.1 to 100 and labelled in percent. The
        /// handler reads speed back after the dialog closes.
        /// </summary>
        private class SpeedFromUserSettings : AutoForm.Host
		{
			int max = 100;
			public double speed;

			public void ExposeGui(AutoControl.Handler v)
			{
				v.Slider("Speed", ref speed, 0.1, max, false, true, "%");
			}
		}

		/// <summary>
		/// The form holds the emergency-stop timeout in whole seconds, shown with an "s" unit.
		/// </summary>
		private class EmergencyStopFromUserSettings : AutoForm.Host
		{
			
			public int em;

			public void ExposeGui(AutoControl.Handler v)
			{
				v.Int("Emergency Stop time", ref em, "s");
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Created in the constructor, not in InitializeComponent, because it is a WPF control
		/// hosted in elementHost1.
		/// </summary>
		private WPF.VehicleListControl gridControl1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton toolStripButtonInvertLine;
		private System.Windows.Forms.Integration.ElementHost elementHost1;
		private System.Windows.Forms.ToolStripButton toolStripButtonStartLine;
		private System.Windows.Forms.ToolStripButton toolStripButtonNextParallel;
		private System.Windows.Forms.ToolStripButton toolStripButtonStop;
		private System.Windows.Forms.ToolStripButton toolStripButtonNextSegment;
		private System.Windows.Forms.ToolStripButton toolStripButtonRunlineProperties;
		private System.Windows.Forms.ToolStripButton toolStripButtonLeftRightIndicator;
		private System.Windows.Forms.ToolStripButton toolStripButtonDataView;
		private System.Windows.Forms.ToolStripButton toolStripButtonReverse;
		private System.Windows.Forms.ToolStripButton toolStripButtonfilter;
		private System.Windows.Forms.ToolStripButton toolStripButtonKPTopositionCalc;
		private System.Windows.Forms.ToolStripButton toolStripButtonEmergencyStop;
		private System.Windows.Forms.ToolStripButton toolStripButtonSetSpeed;
		private System.Windows.Forms.ToolStripButton toolStripButtonStartThruster;
		private System.Windows.Forms.ToolStripButton toolStripButtonSetEmergencyStopTime;
		private System.Windows.Forms.ToolStripButton toolStripButtonBatteryIndicators;

		/// <summary>
		/// Creates the fixed toolbar buttons with 32-pixel images. The autopilot buttons start
		/// hidden here. The list host is added before the toolbar, so the toolbar is docked above
		/// it and the host fills the rest of the window.
		/// </summary>
		private void InitializeComponent()
		{
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonDataView = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonStartLine = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonInvertLine = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonNextSegment = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonNextParallel = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonReverse = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonStop = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonLeftRightIndicator = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonfilter = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonKPTopositionCalc = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSetSpeed = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonStartThruster = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonEmergencyStop = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSetEmergencyStopTime = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonBatteryIndicators = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonRunlineProperties = new System.Windows.Forms.ToolStripButton();
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonDataView,
            this.toolStripButtonStartLine,
            this.toolStripButtonInvertLine,
            this.toolStripButtonNextSegment,
            this.toolStripButtonNextParallel,
            this.toolStripButtonReverse,
            this.toolStripButtonStop,
            this.toolStripButtonLeftRightIndicator,
            this.toolStripButtonfilter,
            this.toolStripButtonKPTopositionCalc,
            this.toolStripButtonSetSpeed,
            this.toolStripButtonStartThruster,
            this.toolStripButtonEmergencyStop,
            this.toolStripButtonSetEmergencyStopTime,
            this.toolStripButtonBatteryIndicators});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(254, 31);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButtonDataView
			// 
			this.toolStripButtonDataView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonDataView.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonDataView.Name = "toolStripButtonDataView";
			this.toolStripButtonDataView.Size = new System.Drawing.Size(29, 28);
			this.toolStripButtonDataView.Text = "Data View";
            this.toolStripButtonDataView.Click += new System.EventHandler(this.toolStripButtonDataView_Click);
            // 
            // toolStripButtonStartLine
            // 
            this.toolStripButtonStartLine.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonStartLine.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonStartLine.Name = "toolStripButtonStartLine";
			this.toolStripButtonStartLine.Size = new System.Drawing.Size(29, 28);
			this.toolStripButtonStartLine.Text = "Start Line";
			this.toolStripButtonStartLine.Click += new System.EventHandler(this.toolStripButtonStartLine_Click);
			// 
			// toolStripButtonInvertLine
			// 
			this.toolStripButtonInvertLine.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonInvertLine.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonInvertLine.Name = "toolStripButtonInvertLine";
			this.toolStripButtonInvertLine.Size = new System.Drawing.Size(29, 28);
			this.toolStripButtonInvertLine.Text = "Invert Line";
			this.toolStripButtonInvertLine.Click += new System.EventHandler(this.toolStripButtonInvertLine_Click);
			// 
			// toolStripButtonNextSegment
			// 
			this.toolStripButtonNextSegment.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonNextSegment.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonNextSegment.Name = "toolStripButtonNextSegment";
			this.toolStripButtonNextSegment.Size = new System.Drawing.Size(29, 28);
			this.toolStripButtonNextSegment.Text = "Next Segment";
			this.toolStripButtonNextSegment.Click += new System.EventHandler(this.toolStripButtonNextSegment_Click);
			// 
			// toolStripButtonNextParallel
			// 
			this.toolStripButtonNextParallel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonNextParallel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonNextParallel.Name = "toolStripButtonNextParallel";
			this.toolStripButtonNextParallel.Size = new System.Drawing.Size(29, 28);
			this.toolStripButtonNextParallel.Text = "Next Parallel";
			this.toolStripButtonNextParallel.Click += new System.EventHandler(this.toolStripButtonNextParallel_Click);
			// 
			// toolStripButtonReverse
			// 
			this.toolStripButtonReverse.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonReverse.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonReverse.Name = "toolStripButtonReverse";
			this.toolStripButtonReverse.Size = new System.Drawing.Size(29, 28);
			this.toolStripButtonReverse.Text = "Reverse Stepping";
			this.toolStripButtonReverse.Click += new System.EventHandler(this.toolStripButtonReverse_Click);
			// 
			// toolStripButtonStop
			// 
			this.toolStripButtonStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonStop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonStop.Name = "toolStripButtonStop";
			this.toolStripButtonStop.Size = new System.Drawing.Size(29, 28);
			this.toolStripButtonStop.Text = "Stop";
			this.toolStripButtonStop.Click += new System.EventHandler(this.toolStripButtonStop_Click);
			// 
			// toolStripButtonLeftRightIndicator
			// 
			this.toolStripButtonLeftRightIndicator.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonLeftRightIndicator.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonLeftRightIndicator.Name = "toolStripButtonLeftRightIndicator";
            this.toolStripButtonLeftRightIndicator.Size = new System.Drawing.Size(29, 4);
			this.toolStripButtonLeftRightIndicator.Text = "Show Left Right Indicator";
			this.toolStripButtonLeftRightIndicator.Click += new System.EventHandler(this.toolStripButtonLeftRightIndicator_Click);
			// 
			// toolStripButtonfilter
			// 
			this.toolStripButtonfilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonfilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonfilter.Name = "toolStripButtonfilter";
            this.toolStripButtonfilter.Size = new System.Drawing.Size(29, 4);
            this.toolStripButtonfilter.Click += new System.EventHandler(this.toolStripButtonfilter_Click);
            // 
            // toolStripButtonKPTopositionCalc
            // 
            this.toolStripButtonKPTopositionCalc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonKPTopositionCalc.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonKPTopositionCalc.Name = "toolStripButtonKPTopositionCalc";
			this.toolStripButtonKPTopositionCalc.Size = new System.Drawing.Size(29, 4);
			this.toolStripButtonKPTopositionCalc.Click += new System.EventHandler(this.toolStripButtonKPTopositionCalc_Click);
			// 
			// toolStripButtonSetSpeed
			// 
			this.toolStripButtonSetSpeed.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSetSpeed.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSetSpeed.Name = "toolStripButtonSetSpeed";
			this.toolStripButtonSetSpeed.Size = new System.Drawing.Size(29, 4);
			this.toolStripButtonSetSpeed.Text = "SetSpeed";
			this.toolStripButtonSetSpeed.Visible = false;
			this.toolStripButtonSetSpeed.Click += new System.EventHandler(this.toolStripButtonSetSpeed_Click);
			// 
			// toolStripButtonStartThruster
			// 
			this.toolStripButtonStartThruster.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonStartThruster.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonStartThruster.Name = "toolStripButtonStartThruster";
			this.toolStripButtonStartThruster.Size = new System.Drawing.Size(29, 4);
			this.toolStripButtonStartThruster.Text = "StartThruster";
			this.toolStripButtonStartThruster.ToolTipText = "Start Thruster";
			this.toolStripButtonStartThruster.Visible = false;
			this.toolStripButtonStartThruster.Click += new System.EventHandler(this.toolStripButtonStartThruster_Click);
			// 
			// toolStripButtonEmergencyStop
			// 
			this.toolStripButtonEmergencyStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonEmergencyStop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonEmergencyStop.Name = "toolStripButtonEmergencyStop";
			this.toolStripButtonEmergencyStop.Size = new System.Drawing.Size(29, 4);
			this.toolStripButtonEmergencyStop.Text = "Emergency Stop";
			this.toolStripButtonEmergencyStop.Visible = false;
			this.toolStripButtonEmergencyStop.Click += new System.EventHandler(this.toolStripButtonEmergencyStop_Click);
			// 
			// toolStripButtonSetEmergencyStopTime
			// 
			this.toolStripButtonSetEmergencyStopTime.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSetEmergencyStopTime.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSetEmergencyStopTime.Name = "toolStripButtonSetEmergencyStopTime";
			this.toolStripButtonSetEmergencyStopTime.Size = new System.Drawing.Size(29, 4);
			this.toolStripButtonSetEmergencyStopTime.Text = "Set Auto Emergency Stop Time ";
            this.toolStripButtonSetEmergencyStopTime.Visible = false;
            this.toolStripButtonSetEmergencyStopTime.Click += new System.EventHandler(this.toolStripButtonSetEmergencyStopTime_Click);
            // 
            // toolStripButtonBatteryIndicators
            // 
            this.toolStripButtonBatteryIndicators.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonBatteryIndicators.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonBatteryIndicators.Name = "toolStripButtonBatteryIndicators";
            this.toolStripButtonBatteryIndicators.Size = new System.Drawing.Size(29, 4);
 			this.toolStripButtonBatteryIndicators.Visible=false;
			this.toolStripButtonBatteryIndicators.Click += new System.EventHandler(this.toolStripButtonBatteryIndicators_Click);
            // 
            // toolStripButtonRunlineProperties
			this.toolStripButtonRunlineProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonRunlineProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonRunlineProperties.Name = "toolStripButtonRunlineProperties";
			this.toolStripButtonRunlineProperties.Size = new System.Drawing.Size(36, 36);
			this.toolStripButtonRunlineProperties.Text = "Runline Properties";
			this.toolStripButtonRunlineProperties.Click += new System.EventHandler(this.toolStripButtonRunlineProperties_Click);
			// 
			// elementHost1
			// 
			this.elementHost1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.elementHost1.Location = new System.Drawing.Point(0, 31);
			this.elementHost1.Margin = new System.Windows.Forms.Padding(2);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(254, 197);
			this.elementHost1.TabIndex = 2;
			this.elementHost1.Text = "elementHost1";
			this.elementHost1.Child = null;
			// 
			// VehicleControlWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(254, 228);
			this.Controls.Add(this.elementHost1);
			this.Controls.Add(this.toolStrip1);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Margin = new System.Windows.Forms.Padding(2);
			this.Name = "VehicleControlWindow";
			this.Text = "Vehicle Control";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
