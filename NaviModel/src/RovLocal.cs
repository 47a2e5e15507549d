/*
 * Reuses the route behavior and supplies only names: the type name "LocalBehavior", the menu name
 * "Local" and "Local" as the SaberTooth export type.
 */
using System.Net.Sockets;
using Alvetro.Common.MGeometry;
using NaviModel.ActionItems;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using NaviModel.MissionPlan.Datamodel.MissionPlanning;
using System.Drawing.Design;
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
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using OpenTK;


namespace NaviModel
{
    public class RovLocal : RovRoute,iSaberToothBehavior
    {
        public static string s_GetTypeName()
        {
            return "LocalBehavior";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string GetMenuName()
        {
            return "Local";
        }

        /// <summary>
        /// Overrides the base hook so this behavior reports "Local" as its SaberTooth export type.
        /// </summary>
        protected override string SaberToothExportType()
        {
            return "Local";
        }
    }
}
