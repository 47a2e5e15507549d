/*
 * Provides the shared base for inspection behaviors: default values, a settings panel,
 * serialization of the common fields and hooks for subclasses. The panel appears only when the
 * behavior sits under a SaberTooth parent. Three model fields change meaning with zmode, and each
 * mode gets its own labels and allowed ranges. Subclasses add fields through getLocalSettingsExtra
 * and serializeExtra, may override IsLocalInspection to change a range, and override
 * GetSaberToothExportString, which returns null here.
 */
using System.Net.Sockets;
using System.Drawing;
using System;
using Alvetro.Common.MGeometry;
using NaviModel.ActionItems;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using System.Drawing.Design;
using System.Xml.Linq;
using NaviModel.MissionPlan.Datamodel;
using Alvetro.Utils;
using NaviModel.MissionPlan.BusinessLogic;
using Alvetro.Common.Utils;
using System.Xml.Serialization;
using NaviModel.MissionPlan.MissionTypes;
using System.Collections.Concurrent;
using Alvetro.GeneralObject;
using Alvetro.Common.Model;
using NaviModel.MissionPlan.Behaviors;
using System.Windows;
using System.Windows.Controls;
using OpenTK;
using NaviModel.RovMission;

namespace NaviModel
{
    internal abstract class RovInspection : MissionBehavior, iSaberToothBehavior
    {

        /// <summary>
        /// Hides the base property and casts to the inspection model. Subclasses hide it again with
        /// their own model type, and each cast relies on the constructor chain installing that
        /// type.
        /// </summary>
        public new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectionModel EModel
        {
            get
            {
                return (MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectionModel)base.EModel;
            }
            set
            {
                base.EModel = value;
            }
        }


        public RovInspection()
        {
            // Each default here matches the fallback used in Serialize, so a new behavior and a
            // loaded plan missing a key start with the same values.
            EModel = new MissionPlan.Datamodel.MissionPlanning.MissionBehavior.RovInspectionModel(base.EModel)
            {
                _z = 0,
                zmode = "InitialDepth",
                speed_mps = 1,
                obstacleAvoidance = true,
                finalDepthOrAltitude = 0,
                minAltitudeOrMaxDepth = 1.5,
                headingToCentrePointDeg = 0,
                distanceThreshold = 5,
                portDirection = true,
                numberOfRotations = 1,
            };
        }
        /// <summary>
        /// Is true here and virtual so subclasses can change it. It only selects the lower bound
        /// checked for Final Depth.
        /// </summary>
        public virtual bool IsLocalInspection
        {
            get
            {
                return true;
            }
        }

        public static string s_GetTypeName()
        {
            return "InspectionBehaviorBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string GetMenuName()
        {
            return "Global Inspection";
        }

        public override void GetHeaderActions(ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon") { });
            Mission.GetUploadAction(this, ac);

        }

        protected override void getLocalSettings(Handler v)
        {
            // Without a SaberTooth parent this method adds nothing to the panel.
            if (getParent<SaberTooth>() != null)
            {
                // Subclass controls are added before the shared ones, so they appear first.
                getLocalSettingsExtra(v);
                // zmode decides what _z, finalDepthOrAltitude and minAltitudeOrMaxDepth mean.
                // Switching modes keeps the stored numbers but relabels them and checks them
                // against different ranges.
                v.Combo("Z Mode", () => { return EModel.zmode; }, newValue => { EModel.zmode = newValue; }, new[] { "InitialDepth", "InitialAltitude" });
                if (EModel.zmode == "InitialDepth")
                {
                    // In depth mode the initial depth is checked against 0 to 3000.
                    v.JekDoubleZ("Initial Depth", () => { return EModel._z; }, newValue => { EModel._z = newValue; }, MissionPlanningUtils.GetError(EModel._z, 0, 3000));
                    // With the value true given here, Final Depth accepts down to 0; an override
                    // returning false raises the lower bound to 1.
                    if (IsLocalInspection)
                    {
                        v.JekDoubleZ("Final Depth", () => { return EModel.finalDepthOrAltitude; }, newValue => { EModel.finalDepthOrAltitude = newValue; }, MissionPlanningUtils.GetError(EModel.finalDepthOrAltitude, 0, 3000));
                    }
                    else
                    {
                        v.JekDoubleZ("Final Depth", () => { return EModel.finalDepthOrAltitude; }, newValue => { EModel.finalDepthOrAltitude = newValue; }, MissionPlanningUtils.GetError(EModel.finalDepthOrAltitude, 1, 3000));
                    }
                    // In depth mode minAltitudeOrMaxDepth is a minimum altitude checked against 1
                    // to 80. In altitude mode the same field becomes a maximum depth checked
                    // against 0 to 3000, so a value of 100 is flagged in one mode and accepted in
                    // the other.
                    v.JekDoubleZ("Min. altitude", () => { return EModel.minAltitudeOrMaxDepth; }, newValue => { EModel.minAltitudeOrMaxDepth = newValue; }, MissionPlanningUtils.GetError(EModel.minAltitudeOrMaxDepth, 1, 80));
                }
                else
                {
                    // Altitudes in this mode are checked against 1 to 80.
                    v.JekDoubleZ("Initial Altitude", () => { return EModel._z; }, newValue => { EModel._z = newValue; }, MissionPlanningUtils.GetError(EModel._z, 1, 80));
                    v.JekDoubleZ("Final Altitude", () => { return EModel.finalDepthOrAltitude; }, newValue => { EModel.finalDepthOrAltitude = newValue; }, MissionPlanningUtils.GetError(EModel.finalDepthOrAltitude, 1, 80));
                    v.JekDoubleZ("Max. depth", () => { return EModel.minAltitudeOrMaxDepth; }, newValue => { EModel.minAltitudeOrMaxDepth = newValue; }, MissionPlanningUtils.GetError(EModel.minAltitudeOrMaxDepth, 0, 3000));
                }

                // Speed is stored in metres per second while the range 0 to 20 is passed to a
                // helper whose name says it works in knots.
                v.JekDoubleSpeed("Speed", () => { return EModel.speed_mps; }, newValue => { EModel.speed_mps = newValue; }, MissionPlanningUtils.GetErrorSpeedAndSpecifyMinMaxInKnot(EModel.speed_mps, 0, 20));
                // Heading to the centre point is checked against -45 to 45 degrees, the distance
                // threshold against 0 to 50, and the number of rotations below against 0 to 50.
                v.Double("Heading To Centre Point Deg", () => { return EModel.headingToCentrePointDeg; }, newValue => { EModel.headingToCentrePointDeg = newValue; }, "deg", 1, MissionPlanningUtils.GetError(EModel.headingToCentrePointDeg, -45, 45));
                v.Double("Distance Threshold", () => { return EModel.distanceThreshold; }, newValue => { EModel.distanceThreshold = newValue; }, "", 1, MissionPlanningUtils.GetError(EModel.distanceThreshold, 0, 50));
                v.Check2("Port Direction", () => { return EModel.portDirection; }, newValue => { EModel.portDirection = newValue; });
                v.Int("numberOfRotations", () => { return EModel.numberOfRotations; }, newValue => { EModel.numberOfRotations = newValue; }, "", 1, MissionPlanningUtils.GetError(EModel.numberOfRotations, 0, 50));
                v.Check2("Obstacle Avoidance", () => { return EModel.obstacleAvoidance; }, newValue => { EModel.obstacleAvoidance = newValue; });
            }
        }

        protected virtual void getLocalSettingsExtra(Handler v)
        {
        }

        /// <summary>
        /// The base fields come first, then the subclass hook, then the shared fields, so a
        /// subclass key is handled before any of these.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            serializeExtra(ser);
            ser.SerializeDouble(
                () => { return EModel._z; },
                newValue => { EModel._z = newValue; },
                "z", 0);
            ser.SerializeDouble(
                () => { return EModel.minAltitudeOrMaxDepth; },
                newValue => { EModel.minAltitudeOrMaxDepth = newValue; },
                "minAltitudeOrMaxDepth", 1.5);
            ser.SerializeDouble(
                () => { return EModel.finalDepthOrAltitude; },
                newValue => { EModel.finalDepthOrAltitude = newValue; },
                "finalDepthOrAltitude", 0);
            // The key is "Speed" although the field is speed_mps, and the key must stay as is for
            // stored plans to load.
            ser.SerializeDouble(
               () => { return EModel.speed_mps; },
               newValue => { EModel.speed_mps = newValue; },
               "Speed", 1);
            // Plans saved without a zmode load "InitialDepth", the same as the constructor
            // default.
            ser.SerializeString(
               () => { return EModel.zmode; },
               newValue => { EModel.zmode = newValue; },
               "zmode", "InitialDepth");
            ser.SerializeDouble(
               () => { return EModel.headingToCentrePointDeg; },
               newValue => { EModel.headingToCentrePointDeg = newValue; },
               "headingToCentrePointDeg", 0);
            ser.SerializeDouble(
              () => { return EModel.distanceThreshold; },
              newValue => { EModel.distanceThreshold = newValue; },
              "distanceThreshold", 5);
            ser.SerializeBool(
               () => { return EModel.portDirection; },
               newValue => { EModel.portDirection = newValue; },
               "portDirection", true);
            ser.SerializeInt(
               () => { return EModel.numberOfRotations; },
               newValue => { EModel.numberOfRotations = newValue; },
               "numberOfRotations", 1);
            ser.SerializeBool(
               () => { return EModel.obstacleAvoidance; },
               newValue => { EModel.obstacleAvoidance = newValue; },
               "ObstacleAvoidance", true);
        }
        /// <summary>
        /// Hook for subclass fields; the base version does nothing.
        /// </summary>
        protected virtual void serializeExtra(ESerializer ser)
        {
        }

        public override bool isvalid()
        {
            return true;
        }
        /// <summary>
        /// Returns null in this class; subclasses that export, such as local inspection, override
        /// it to build their XML.
        /// </summary>
        public virtual XElement GetSaberToothExportString()
        {
            return null;
        }
       
    }
}
