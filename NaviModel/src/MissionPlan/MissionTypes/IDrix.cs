using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;
using NaviModel.ActionItems;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.Net;

namespace NaviModel.MissionPlan.MissionTypes
{
    /// <summary>
    /// A class of an export iDrix mission type. It can export waypoints as GeoJSON or GPRTX
    /// </summary>
    public class IDrix : Mission
    {
        /// <summary>
        /// Connection fields are stored on the mission itself and serialized under "IP" and "Port";
        /// the defaults here must match the serializer defaults.
        /// </summary>
        public string IpAddress = "127.0.0.1";
        public int Port = 1234;
        public iDrixExportTypes exportType = iDrixExportTypes.GeoJSON;

        /// <summary>
        /// Gets a list of export types ( <see cref="IGeoJSONBehavior"/> )
        /// </summary>
        /// <returns>A list of export types</returns>
        public override List<Type> GetExportTypes()
        {
            return new List<Type> { typeof(IGeoJSONBehavior) };
        }

        /// <summary>
        /// Returns a new iDrix
        /// </summary>
        public IDrix() : base()
        {
        }

        /// <returns>This class's type name</returns>
        public new static string s_GetTypeName() { return "IDrix"; }

        /// <returns>This class's type name</returns>
        public override string GetTypeName() { return s_GetTypeName(); }

        /// <summary>
        /// Returns a new iDrix
        /// </summary>
        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new IDrix();
        }

        /// <summary>
        /// Does <see cref="Mission.DoExtraCommandsOnStartSurveying"/> and send packet to start the vehicle control surveying 
        /// </summary>
        public override void DoExtraCommandsOnStartSurveying(Vessel vessel)
        {
            base.DoExtraCommandsOnStartSurveying(vessel);
            // The waypoint data is transmitted only when a vessel is given; with null, only the
            // base commands run.
            vessel?.Transmit_DP_Waypoint_Data();
        }

        /// <summary>
        /// Adds an action item in the given ac to export mission. This action item uses <see cref="Mission.OnExport(ENMSelectable)"/>
        /// </summary>
        /// <param name="sel">The selectable object</param>
        /// <param name="ac">The collection of action items to add</param>
        protected override void GetUploadActions(ENMSelectable sel, ActionCollection ac)
        {
            string icon = "Export_darktheme_32";
            string localization = "Upload";
            ac.Add(localization, new Action(() => OnExport(sel)), icon)
                .SetVisible(true);
        }

        /// <summary>
        /// Does <see cref="RQComponent.OnSettings"/> and adds iDrix IP Address and Port to the screen
        /// </summary>
        public override void OnSettings(Handler v)
        {
            base.OnSettings(v);

            // The validation message is worked out from the value before editing, so it reflects
            // the previous input; an empty value or text that does not parse as an address shows
            // it.
            v.String("iDrix IP Address", ref IpAddress, (string.IsNullOrEmpty(IpAddress) || !IPAddress.TryParse(IpAddress, out _)) ? "It must be a valid IP Address" : null, enabled: true);

            v.Int("Port", ref Port, "");
        }

        /// <summary>
        /// Does <see cref="RQComponent.GetDynamicGrid"/> and adds iDrix Server, IP Address, Port and Export Type in the dynamic grid <paramref name="dgc"/>
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("iDrix Server");
            dgc.addString("IP Address", "IpAddress");
            dgc.addInt("Port", "Port");
            dgc.addEnum("Export Type", "exportType");
        }

        /// <summary>
        /// Does the serialization for the configurations
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref IpAddress, "IP", "127.0.0.1");
            ser.SerializeInt(ref Port, "Port", 1234);
            ser.SerializeEnum(ref exportType, "ExportType", iDrixExportTypes.GeoJSON);
        }

        /// <summary>
        /// Exports the mission by <see cref="MissionPlanExportiDrix"/>
        /// </summary>
        public override IMissionPlanExport GetExport(ENMSelectable s)
        {
            return new MissionPlanExportiDrix(s);
        }

        /// <summary>
        /// Runs <see cref="Mission.OnNewMissionSettings"/> and initializes IP Address and Port to use in the vehicle configuration. Also adds iDrix IP Address and Port to the screen
        /// </summary>
        public override void OnNewMissionSettings(SelroNor.AutoControl.Handler v)
        {
            base.OnNewMissionSettings(v);
            // The vehicle configuration is always reset to the loopback address and port 1234; the
            // values typed below are kept only on the mission.
            this.getParent<MissionVehicle>().VesselConfiguration = new VesselConfiguration()
            {
                IPAddress = "127.0.0.1",
                Port = 1234,
                MissionType = GetType()
            };

            v.String("iDrix IP Address", ref IpAddress, (string.IsNullOrEmpty(IpAddress) || !IPAddress.TryParse(IpAddress, out _)) ? "It must be a valid IP Address" : null, enabled: true);
            v.Int("Port", ref Port, "");

            v.RadioEnum("Export Type", ref exportType);
        }

        /// <summary>
        /// Export types for iDrix
        /// </summary>
        public enum iDrixExportTypes
        {
            /// <summary>
            /// Serialized by enum name, so renaming a member would break loading of saved missions.
            /// </summary>
            GeoJSON,
            GPRTX
        }
    }
} // namespace NaviModel.MissionPlan.MissionTypes
