/*
 * Dock behavior for the iSaberToothBehavior export. Its target is either a selected waypoint or
 * the manual X/Y held in EModel, and the settings form, the XML export and GetPoints_m all resolve
 * that choice the same way. getLocalSettings edits EModel fields in place through getter/setter
 * lambdas, and Serialize persists the same fields plus the waypoint reference.
 * GetSaberToothExportString turns them into a Route element wrapping a Dock element.
 */
using Alvetro.Common.ESerializer;
using System.Collections.Generic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.MissionPlan.Behaviors;
using System.Xml.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using NaviModel.MissionPlan.BusinessLogic;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using System.Linq;
using System.Globalization;

namespace NaviModel
{
	public class RovDockSabertooth : RovMission.MissionBehavior, iSaberToothBehavior
	{
		/// <summary>
		/// Hides the base EModel with a typed view. The getter casts whatever the base holds, so
		/// storing anything other than a RovDockSabertoothModel would make it throw
		/// InvalidCastException.
		/// </summary>
		public new RovDockSabertoothModel EModel
		{
			get { return (RovDockSabertoothModel)base.EModel; }
			set { base.EModel = value; }
		}

		/// <summary>
		/// Optional link to a waypoint. When its Target is set, it replaces the manual X/Y in the
		/// settings form, the export and GetPoints_m.
		/// </summary>
		private NMReference<Waypoint> waypointRef = new NMReference<Waypoint>();

		public RovDockSabertooth()
		{
			EModel = new RovDockSabertoothModel(base.EModel)
			{
				_x = 0,
				_y = 0,
				_z = 1,
				heading = 0,
				zmode = "altitude",
				speed_mps = 1,
				obstacleAvoidance = true,
				Retries = 10,
				QuickDock = true,
				GarageId = "Garage1",
				AvoidanceRadius = 5,
		};
		}

		public static string s_GetTypeName()
		{
			return "DockBehaviorBehavior";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static string GetMenuName()
		{
			return "Dock";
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
			// The waypoint picker comes first. Once a waypoint is chosen, the X/Y inputs below are
			// left out, because the position then comes from the waypoint.
			AutoFormObjectSelecter.Selectable(v, "Position", waypointRef, "Waypoint", true);

			// DirtyCheck is keyed by this behavior and a tag, and is fed the selected waypoint's
			// name, or an empty string when none is selected. When it reports a change, the form
			// is flagged dirty.
			if (DirtyCheck.begin(this, "RovMoveAbsWaypoint").add(waypointRef?.Target?.Name ?? "").isDirty())
			{
				v.dirty = true;
			}

			if (waypointRef?.Target == null)
			{
				v.JekDoubleXY("X", () => EModel._x, (double newValue) => { EModel._x = newValue; });
				v.JekDoubleXY("Y", () => EModel._y, (double newValue) => { EModel._y = newValue; });
			}

			// The same two fields change meaning with Z mode. In depth mode, _z is the search
			// depth (0 to 3000) and minDepthorAltitude is the minimum altitude (1 to 80). In
			// altitude mode, _z is the search altitude (1 to 80) and minDepthorAltitude is the
			// maximum depth (0 to 3000).
			v.Combo("Z Mode", () => EModel.zmode, (string newValue) => { EModel.zmode = newValue; }, new string[]{"depth", "altitude"}, true);
			if (EModel.zmode == "depth")
			{
				v.JekDoubleZ("Search Depth", () => EModel._z, (double newValue) => { EModel._z = newValue; }, MissionPlanningUtils.GetError(EModel._z, 0, 3000));
				v.JekDoubleZ("Min Altitude", () => EModel.minDepthorAltitude, (double newValue) => { EModel.minDepthorAltitude = newValue; }, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 1, 80));
			}
			else
			{
				v.JekDoubleZ("Search Altitude", () => EModel._z, (double z) => { EModel._z = z; }, MissionPlanningUtils.GetError(EModel._z, 1, 80));
				v.JekDoubleZ("Max Depth", () => EModel.minDepthorAltitude, (double z) => { EModel.minDepthorAltitude = z; }, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 0, 3000));

			}
			v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (double newValue) => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 5));

			v.Check2("Obstacle Avoidance", () => EModel.obstacleAvoidance, (bool newValue) => { EModel.obstacleAvoidance = newValue; });
			v.JekDoubleZ("Avoidance Radius", () => EModel.AvoidanceRadius, (double newValue) => { EModel.AvoidanceRadius = newValue; }, MissionPlanningUtils.GetError(EModel.AvoidanceRadius, 5, 25));
			v.Check2("Quick Dock", () => EModel.QuickDock, (bool newValue) => { EModel.QuickDock = newValue; });

			v.Int("Garage Heading", () => EModel.heading, (int newValue) => { EModel.heading = newValue; }, "deg", 1, MissionPlanningUtils.GetError(EModel.heading, 0, 360));
			v.Int("Retries", () => EModel.Retries, (int newValue) => { EModel.Retries = newValue; }, "", 1, MissionPlanningUtils.GetError(EModel.Retries, 0, 50));
			v.String("Garage Id", () => EModel.GarageId, (string newValue) => { EModel.GarageId= newValue; });
		}
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			// The waypoint reference is stored under "Waypoint" next to the manual x and y, so
			// both are kept even though the waypoint wins when set. The last argument of each call
			// is the default handed to the serializer for that key.
			ser.SerializeReference(waypointRef, "Waypoint");

			ser.SerializeDouble(() => EModel._x, (double newValue) => { EModel._x = newValue; }, "x", 0);
			ser.SerializeDouble(() => EModel._y, (double newValue) => { EModel._y = newValue; }, "y", 0);
			ser.SerializeDouble(() => EModel._z, (double newValue) => { EModel._z = newValue; }, "z", 1);
			ser.SerializeDouble(() => EModel.speed_mps, (double newValue) => { EModel.speed_mps = newValue; }, "Speed", 1);
			ser.SerializeInt(() => EModel.heading, (int newValue) => { EModel.heading = newValue; }, "RelativeHeading", 0);

			ser.SerializeString(() => EModel.zmode, (string newValue) => { EModel.zmode = newValue; }, "zmode", "depth");
			ser.SerializeBool(() => EModel.obstacleAvoidance, (bool newValue) => { EModel.obstacleAvoidance = newValue; }, "ObstacleAvoidance", true);

			ser.SerializeInt(() => EModel.Retries, (int newValue) => { EModel.Retries = newValue; }, "Retries", 10);
			ser.SerializeBool(() => EModel.QuickDock, (bool newValue) => { EModel.QuickDock = newValue; }, "QuickDock", false);
			ser.SerializeDouble(() => EModel.minDepthorAltitude, (double newValue) => { EModel.minDepthorAltitude = newValue; }, "MinDepthOrAltitude", 1.5);
			ser.SerializeString(() => EModel.GarageId, (string newValue) => { EModel.GarageId = newValue; }, "GarageId", "Garage1");
			ser.SerializeDouble(() => EModel.AvoidanceRadius, (double newValue) => { EModel.AvoidanceRadius = newValue; }, "AvoidanceRadius", 5);
		}
		public override bool isvalid()
		{
			return true;
		}

		public XElement GetSaberToothExportString()
		{
			// Starts from the manual coordinates in metres. A selected waypoint replaces them with
			// its centre, which is given in centimetres and scaled by 0.01, so 1250 cm east
			// becomes 12.5 m.
			EVector3D p1 = new EVector3D(EModel._x, EModel._y, EModel._z);
			if (WaypointPosition != null)
			{
				p1 = WaypointPosition.GetCenterPositionENZ_cm() * 0.01;
			}
			// The east/north position is converted to longitude/latitude in degrees through the
			// data model's geodesy. Below, y is written as Latitude and x as Longitude, each with
			// seven decimals.
			var pos1 = MissionPlanningUtils.EVector3dToWGS84_deg(GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(p1));
			// Tag names follow Z mode: "depth" writes Depth and MinAltitude, and any other value
			// writes Altitude and MaxDepth. The values come from _z and minDepthorAltitude, not
			// from the waypoint's z.
			var depthAltitude = EModel.zmode == "depth" ? "MinAltitude" : "MaxDepth";
			var depthAltitudeGoto = EModel.zmode == "depth" ? "Depth" : "Altitude";
			// With the default 1 m/s this gives about 1.94 knots after F2 formatting.
			var speedKnots = EUtil.mps2knots(EModel.speed_mps);

			// Invariant culture keeps '.' as the decimal separator. QuickDock is written as "true"
			// or "false" because bool.ToString gives "True" or "False" before lowering.
			XElement containerElement = new XElement("Dock",
				new XAttribute("name", ""),
				new XElement("Latitude", pos1.y.ToString("F7", CultureInfo.InvariantCulture)),
				new XElement("Longitude", pos1.x.ToString("F7", CultureInfo.InvariantCulture)),
				new XElement(depthAltitudeGoto, EModel._z.ToString(CultureInfo.InvariantCulture)),
				new XElement(depthAltitude, EModel.minDepthorAltitude.ToString(CultureInfo.InvariantCulture)),
				new XElement("SpeedKnots", speedKnots.ToString("F2", CultureInfo.InvariantCulture)),
				new XElement("HeadingDeg", EModel.heading.ToString(CultureInfo.InvariantCulture)),
				new XElement("Retries", EModel.Retries.ToString(CultureInfo.InvariantCulture)),
				new XElement("GarageId", EModel.GarageId.ToString(CultureInfo.InvariantCulture)),
				new XElement("QuickDock", EModel.QuickDock.ToString().ToLower().ToString(CultureInfo.InvariantCulture)));

			// Instruments
			containerElement.Add(GetInstrumentsExportStringSaberToothPowerChannels());
			// Settings
			containerElement.Add(GetInstrumentsSettingsExportSaberTooth());

			XElement returnElement = new XElement("Route",
						new XAttribute("id", Id),
						new XAttribute("type", "Dock"),
						new XAttribute("name", EModel.Name),
						containerElement
						);

			returnElement.Add(GetInstrumentsFinishedEventsExportSaberTooth());
			returnElement.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());

			List<XElement> customEvents = GetSaberToothEvents();

			// GetSaberToothEvents is always called, but its elements are appended only when the
			// model has at least one sabertooth event.
			if (EModel.sabertoothEvents.Any())
			{
				foreach (XElement xEl in customEvents)
				{
					returnElement.Add(xEl);
				}
			}

			// ObstacleAvoidance and AvoidanceRadius sit at Route level after all the events, not
			// inside Dock. XElement converts the bool to "true" or "false".
			returnElement.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
			returnElement.Add(new XElement("AvoidanceRadius", EModel.AvoidanceRadius.ToString(CultureInfo.InvariantCulture)));

			return returnElement;
		}

		public override List<EVector3D> GetPoints_m()
		{
			// Returns one point in metres, resolved like the export: the waypoint centre when one
			// is set, otherwise X/Y with _z as the third coordinate.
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
	}
}
