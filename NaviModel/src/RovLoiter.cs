/*
 * Holds the settings of a loiter behavior (speed, depth or altitude mode, radius, laps, turn
 * direction and obstacle avoidance) in a RovLoiterModel that wraps the base behavior model. The
 * settings panel edits these values and flags out-of-range entries, Serialize persists them, and
 * GetSaberToothExportString writes them as a Route XML element with a nested Loiter element. In
 * depth mode the fields depth and minDepthorAltitude hold depth and minimum altitude, and in
 * altitude mode the same two fields hold altitude and maximum depth. GetTime estimates the
 * duration as circle length times laps divided by speed.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NaviModel
{
  class RovLoiter : MissionBehavior, MissionPlan.Behaviors.iSaberToothBehavior
  {
    /// <summary>
    /// Specification of the behavior.
    /// </summary>
    public new RovLoiterModel EModel
    {
      get
      {
        // The cast only holds because the constructor replaces base.EModel with a RovLoiterModel;
        // assigning any other model type makes this getter throw InvalidCastException.
        return (RovLoiterModel)base.EModel;
      }
      set
      {
        base.EModel = value;
      }
    }

    public RovLoiter()
    {
      // The base model is passed in and wrapped, and every default here equals the default given
      // to the matching key in Serialize.
      this.EModel = new RovLoiterModel(base.EModel)
      {
        zmode = "depth",
        speed_mps = 1.0,
        obstacleAvoidance = true,
        portDirection = true,
        laps = 1.0,
        radius = 10.0,
        depth = 1.0,
        minDepthorAltitude = 1.0,
        AvoidanceRadius_m = 5.0
      };

    }

    public new static string s_GetTypeName()
    {
      // GetTypeName on an instance returns this same string, so the static and instance names stay
      // equal.
      return "LoiterBehavior";
    }
    public override string GetTypeName()
    {
      return s_GetTypeName();
    }


    /// <summary>
    /// Getheaderactions.
    /// </summary>
    /// <param name="ac"></param>
    public override void GetHeaderActions(ActionCollection ac)
    {
      base.GetHeaderActions(ac);
      // The settings action is added after the base actions, and the upload action is appended
      // last.
      ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, new Action(this.OnSettings),"Armada_settings_icon"));
      Mission.GetUploadAction(this, ac);
    }

    /// <summary>
    /// Gets the local settings.
    /// </summary>
    /// <param name="v">The Handler.</param>
    protected override void getLocalSettings(Handler v)
    {

      v.Check2("Obstacle Avoidance", () => EModel.obstacleAvoidance, (bool newValue) => EModel.obstacleAvoidance = newValue);

      // The avoidance radius
      v.JekDoubleXY("Avoidance Radius", () => EModel.AvoidanceRadius_m, (double newValue) => EModel.AvoidanceRadius_m = newValue, MissionPlanningUtils.GetError(EModel.AvoidanceRadius_m, min: 5.0, max: 25.0), true);

      // default speed
      v.JekDoubleSpeed("Speed", () => EModel.speed_mps, (double newValue) => EModel.speed_mps = newValue, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0.0, 20.0));

      // zmode
      v.Combo("Z Mode", () => EModel.zmode, (string newValue) => EModel.zmode = newValue, new string[] { "depth", "altitude" }, true);


      // Both branches bind the same two fields with different labels and ranges: depth is checked
      // against 0 to 3000 and its companion minimum altitude against 1 to 80, while altitude is
      // checked against 1 to 80 and its companion maximum depth against 0 to 3000.
      if (EModel.zmode == "depth")
      {
        // The target depth.
        v.JekDoubleZ("Depth", () => EModel.depth, (double newValue) => EModel.depth = newValue, MissionPlanningUtils.GetError(EModel.depth, 0.0, 3000.0));

        // Minimum altitude when driving on depth.
        v.JekDoubleZ("Min Altitude", () => EModel.minDepthorAltitude, (double newValue) => EModel.minDepthorAltitude = newValue, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 1.0, 80.0));

      }
      else
      {
        // The target Altitude
        v.JekDoubleZ("Altitude", () => EModel.depth, (double newValue) => EModel.depth = newValue, MissionPlanningUtils.GetError(EModel.depth, 1.0, 80.0));


        // Max depth when driving on altitude
        v.JekDoubleZ("Max Depth", () => EModel.minDepthorAltitude, (double newValue) => EModel.minDepthorAltitude = newValue, MissionPlanningUtils.GetError(EModel.minDepthorAltitude, 0.0, 3000.0));
      }

      // Radius of the circle shaped survey.
      v.JekDoubleXY("Radius", () => EModel.radius, (double newValue) => EModel.radius = newValue, MissionPlanningUtils.GetError(EModel.radius, 0.0, 50.0));

      // Number of circles to drive.
      v.Double("Laps", () => EModel.laps, (double newValue) => EModel.laps = newValue, "", 1.0, MissionPlanningUtils.GetError(EModel.laps, 0.0, 100.0));

      // Port or starboard direction.
      v.Check2("Port Direction", () => EModel.portDirection, (bool newValue) => EModel.portDirection = newValue);


    }


    /// <summary>
    /// Serializes this behavior.
    /// </summary>
    /// <param name="ser">The ESerializer.</param>
    public override void Serialize(ESerializer ser)
    {
      // Base fields are written first; the key strings below are the stored names, so renaming one
      // stops existing data from matching it.
      base.Serialize(ser);
      ser.SerializeDouble(() => EModel.speed_mps, (double newValue) => EModel.speed_mps = newValue, "Speed", 1.0);
      ser.SerializeString(() => EModel.zmode, (string newValue) => EModel.zmode = newValue, "zmode", "depth");

      ser.SerializeBool(() => EModel.obstacleAvoidance, (bool newValue) => EModel.obstacleAvoidance = newValue, "obstacleAvoidance", true);

      ser.SerializeDouble(() => EModel.depth, (double newValue) => EModel.depth = newValue, "Depth", 1.0);
      // One key stores the field for both modes, whether it means minimum altitude or maximum
      // depth.
      ser.SerializeDouble(() => EModel.minDepthorAltitude, (double newValue) => EModel.minDepthorAltitude = newValue, "MinDepthMaxAltitude", 1.0);
      ser.SerializeDouble(() => EModel.laps, (double newValue) => EModel.laps = newValue, "Laps", 1.0);
      ser.SerializeDouble(() => EModel.radius, (double newValue) => EModel.radius = newValue, "Radius", 10.0);
      ser.SerializeBool(() => EModel.portDirection, (bool newValue) => EModel.portDirection = newValue, "PortDirection", true);

      ser.SerializeDouble(() => EModel.AvoidanceRadius_m, (double newValue) => EModel.AvoidanceRadius_m = newValue, "AvoidanceRadius", 5.0);
    }


    public override bool isvalid()
    {
      // Returns true without checking any range flagged in the settings panel.
      return true;
    }

    /// <summary>
    /// Gets the menu name.
    /// </summary>
    /// <returns>A string.</returns>
    public static new string GetMenuName()
    {
      return "Loiter";
    }

    /// <summary>
    /// Generates SaberTooth Export String for this element
    /// </summary>
    /// <returns></returns>
    public XElement GetSaberToothExportString()
    {
      // Stored speed is in m/s and is converted to knots only for export, written with two
      // decimals.
      double speed_knot = EUtil.mps2knots(EModel.speed_mps);

      XElement route = new XElement("Route", new XAttribute("id", Id), new XAttribute("type", "Loiter"), new XAttribute("name", EModel.Name));
      XElement loiter = new XElement("Loiter", new XAttribute("name", EModel.Name));

      loiter.Add(new XElement("SpeedKnots", speed_knot.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));

      // Invariant culture keeps the decimal separator a period, and the element names follow the z
      // mode, so the same depth field appears as Depth with one decimal or as Altitude with seven.
      if (EModel.zmode == "depth")
      {
        loiter.Add(new XElement("Depth", EModel.depth.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("MinAltitude", EModel.minDepthorAltitude.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("Radius", EModel.radius.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("Laps", EModel.laps.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("PortDirection", EModel.portDirection));
      }
      else
      {
        loiter.Add(new XElement("Altitude", EModel.depth.ToString("F7", System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("MaxDepth", EModel.minDepthorAltitude.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("Radius", EModel.radius.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("Laps", EModel.laps.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        loiter.Add(new XElement("PortDirection", EModel.portDirection));
      }

      loiter.Add((GetInstrumentsExportStringSaberToothPowerChannels()));

      //Exports instruments to xml
      loiter.Add(GetInstrumentsSettingsExportSaberTooth());

      route.Add((loiter));

      List<System.Xml.Linq.XElement> se = GetSaberToothEvents();


      // Events are fetched in any case, but they are added only when the model has at least one
      // SaberTooth event.
      if (EModel.sabertoothEvents.Any())
      {
        foreach (System.Xml.Linq.XElement x in se)
        {
          route.Add(x);
        }
      }

      // Obstacle avoidance settings and the finished events go on the Route element after the
      // Loiter element, not inside it.
      route.Add(new XElement("ObstacleAvoidance", EModel.obstacleAvoidance));
      route.Add(new XElement("AvoidanceRadius", EModel.AvoidanceRadius_m.ToString(System.Globalization.CultureInfo.InvariantCulture)));
      route.Add(GetInstrumentsFinishedEventsExportSaberTooth());
      route.Add(GetInstrumentsPowerChannelFinishedEventsExportSaberTooth());

      return route;
    }

    /// <summary>
    /// Gets time.
    /// </summary>
    /// <returns>A double.</returns>
    public override double GetTime()
    {
      // Example with the defaults: radius 10 m and 1 lap give 2·π·10 ≈ 62.83 m, which at 1 m/s is
      // about 62.83 s; a speed of 0 makes the double division yield infinity.
      double distance_m = 2 * Math.PI * this.EModel.radius * this.EModel.laps;
      double t = distance_m / this.EModel.speed_mps;
      return t;
    }
  }
}
