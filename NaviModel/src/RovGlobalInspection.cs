/*
 * Global inspection behavior that adds a target position, either a selected waypoint or manual
 * X/Y, to what RovInspection already edits and stores. The settings form and Serialize wrap the
 * base versions with the position fields. GetSaberToothExportString and GetPoints_m resolve the
 * position the same way: the waypoint centre when one is set, otherwise X/Y with _z. The export
 * nests an Inspection element inside a Route element of type GlobalInspection.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Globalization;
using NaviModel.MissionPlan.BusinessLogic;
using Alvetro.Utils;
using static SelroNor.AutoControl;
using SelroNor;
using System.Xml.Linq;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.Behaviors;

namespace NaviModel
{
	internal class RovGlobalInspection : RovInspection
	{
		public new RovGlobalInspectionModel EModel
		{
			get { return (RovGlobalInspectionModel)base.EModel; }
			set { base.EModel = value; }
		}

		/// <summary>
		/// Optional waypoint link. When set, it replaces the manual X/Y in the settings form, the
		/// export and the returned points.
		/// </summary>
		private NMReference<Waypoint> waypointRef = new NMReference<Waypoint>();

		public RovGlobalInspection()
		{
			EModel = new RovGlobalInspectionModel(base.EModel)
			{
				_x = 0,
				_y = 0,
			};
		}

		public static string s_GetTypeName()
		{
			return "GlobalInspectionBehaviorBehavior";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static string GetMenuName()
		{
			return "Global Inspection";
		}

 		public Waypoint WaypointPosition { get { return waypointRef.Target; } }

		public override void GetHeaderActions(ActionItems.ActionCollection ac)
		{
			base.GetHeaderActions(ac);
			ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
			Mission.GetUploadAction(this, ac);
		}

		protected override void getLocalSettings(Handler v)
		{
			// The position controls are added before base.getLocalSettings runs at the end, and
			// the X/Y inputs appear only when no waypoint is selected. The dirty check flags the
			// form when the selected waypoint's name changes, with the empty string standing for
			// none.
			AutoFormObjectSelecter.Selectable(v, "Position", waypointRef, "Waypoint", true);
			if (DirtyCheck.begin(this, "RovMoveAbsWaypoint").add(waypointRef?.Target?.Name ?? "").isDirty())
			{
				v.dirty = true;
			}
			if (waypointRef?.Target == null)
			{
				v.JekDoubleXY("X", () => EModel._x, (double newValue) => { EModel._x = newValue; });
				v.JekDoubleXY("Y", () => EModel._y, (double newValue) => { EModel._y = newValue; });
			}

			base.getLocalSettings(v);
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			// Base fields are written first, then the waypoint reference and the manual x and y,
			// each with a default of 0.
			ser.SerializeReference(waypointRef, "Waypoint");

			ser.SerializeDouble(() => EModel._x, (double newValue) => { EModel._x = newValue; }, "x", 0);
			ser.SerializeDouble(() => EModel._y, (double newValue) => { EModel._y = newValue; }, "y", 0);
		}

		public override bool isvalid()
		{
			return true;
		}

		public override XElement GetSaberToothExportString()
		{	
			var speedKnots = EUtil.mps2knots(EModel.speed_mps);

			EVector3D p1_m = new EVector3D(EModel._x, EModel._y, EModel._z);
			if (WaypointPosition != null)
			{
				// Waypoint centres are in centimetres, so scaling by 0.01 gives metres; for
				// example, 3000 cm north becomes 30 m.
				p1_m = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;
			}
			var pos1 = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(p1_m));

			// Only the exact zmode value "InitialDepth" selects the depth tags InitialDepth,
			// FinalDepth and MinAltitude. Any other value selects InitialAltitude, FinalAltitude
			// and MaxDepth.
			var initialDepthAltitude = EModel.zmode == "InitialDepth" ? "InitialDepth" : "InitialAltitude";
			var finalDepthAltitude = EModel.zmode == "InitialDepth" ? "FinalDepth" : "FinalAltitude";
			var minAltitudeMaxDepth = EModel.zmode == "InitialDepth" ? "MinAltitude" : "MaxDepth";

			// Latitude comes from y and longitude from x, each with seven decimals. Speed is
			// converted from metres per second to knots with two decimals, and invariant culture
			// keeps '.' as the separator.
			XElement returnElement = new XElement("Inspection",
						new XAttribute("type", "Global"),
						new XAttribute("name", ""),
						new XElement("Latitude", pos1.y.ToString("F7", CultureInfo.InvariantCulture)),
						new XElement("Longitude", pos1.x.ToString("F7", CultureInfo.InvariantCulture)),
						new XElement(initialDepthAltitude, EModel._z.ToString(CultureInfo.InvariantCulture)),
						new XElement(finalDepthAltitude, EModel.finalDepthOrAltitude.ToString(CultureInfo.InvariantCulture)),
						new XElement(minAltitudeMaxDepth, EModel.minAltitudeOrMaxDepth.ToString(CultureInfo.InvariantCulture)),
						new XElement("SpeedKnots", speedKnots.ToString("F2", CultureInfo.InvariantCulture)),
						new XElement("DHeadingDeg", EModel.headingToCentrePointDeg.ToString(CultureInfo.InvariantCulture)),
						new XElement("DistanceThreshold", EModel.distanceThreshold.ToString(CultureInfo.InvariantCulture)),
						new XElement("PortDirection", EModel.portDirection),
						new XElement("NumberOfRotations", EModel.numberOfRotations.ToString(CultureInfo.InvariantCulture))
						);

			// Settings
			returnElement.Add(GetInstrumentsSettingsExportSaberTooth());
			// Instruments
			returnElement.Add(GetInstrumentsExportStringSaberToothPowerChannels());
			// ObstacleAvoidance sits directly in Route after Inspection. Finished events and
			// power-channel finished events follow, then custom events, which are added only when
			// the model lists any.
			XElement wlurn = new XElement("Route",
						new XAttribute("id", Id),
						new XAttribute("type", "GlobalInspection"),
						new XAttribute("name", EModel.Name),
						returnElement,
						new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
			
			wlurn.Add(GetInstrumentsFinishedEventsExportSaberTooth());
			wlurn.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());

			List<XElement> customEvents = GetSaberToothEvents();

			if (EModel.sabertoothEvents.Any())
			{
				foreach (XElement xEl in customEvents)
				{
					wlurn.Add(xEl);
				}
			}

			return wlurn;
		}

		public override List<EVector3D> GetPoints_m()
		{
			EVector3D pos1 = new EVector3D(EModel._x, EModel._y, EModel._z);
			if (WaypointPosition != null)
			{					
				pos1 = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;
			}
			
			return new List<EVector3D>()
			{
				pos1
			};
		}

		public override double GetTime()
		{
				// Always reports zero seconds, whatever the settings.
				double time_s = 0.0;
				
				return time_s;
		}
	}
}
