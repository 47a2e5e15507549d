/*
 * Mission behavior that sends the vehicle to a single point, its own centre position. A user-set
 * velocity is shown in the settings with speed units and written by Serialize under the name
 * Velocity. The behavior is always reported valid, and its header adds settings and upload
 * actions.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using static SelroNor.ESelectable;
using NaviModel.MissionPlan.Behaviors;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    public class RovGoToWaypoint : MovableMissionBehavior, IMobulaBehavior
    {
        /// <summary>
        /// Stays at zero until it is set in the settings or read back by Serialize.
        /// </summary>
        public double velocity = 0.0;

        public static new string s_GetTypeName()
        {
            return "MobulaGoToWaypointBehavior";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override bool isvalid()
        {
            return true;
        }

        public static new String GetMenuName()
        {
            return ("Go To Waypoint");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref velocity, "Velocity");
        }


        public override void GetHeaderActions(ActionItems.ActionCollection ac)
        {
            base.GetHeaderActions(ac);

            ac.Add(new ActionItems.ActionItem("Settings", DataModel.programFeatures.General, OnSettings, "Armada_settings_icon"));
            Mission.GetUploadAction(this, ac);
        }

        protected override void getLocalSettings(Handler v)
        {
            base.getLocalSettings(v);
            v.DoubleWithSpeedUnit("Velocity", ref velocity);
        }

        public override List<EVector3D> GetPoints_m()
        {
            // The one route point is the centre position in centimetres, scaled to metres.
            return new List<EVector3D>() { GetCenterPositionENZ_cm() * 0.01 };
        }
    }
}
