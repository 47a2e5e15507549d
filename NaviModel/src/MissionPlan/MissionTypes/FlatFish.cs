using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.MissionPlan.MissionTypes
{
    /// <summary>
    /// A mission class that sends the mission to the Flatfish ROV
    /// </summary>
    public class FlatFish : Mission
    {
        /// <returns>This class's type name</returns>
        public new static string s_GetTypeName()
        {
            return "FlatFish";
        }

        /// <returns>This class's type name</returns>
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Gets a list of export types ( <see cref="IFlatFishBehavior"/> )
        /// </summary>
        /// <returns>A list of export types</returns>
        public override List<Type> GetExportTypes()
        {
            return new List<Type> { typeof(IFlatFishBehavior) };
        }

        /// <summary>
        /// Returns a new FlatFish
        /// </summary>
        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new FlatFish();
        }

        /// <summary>
        /// Sets the instruments by loading the confinguitation file
        /// </summary>
        public override void SetInstruments()
        {
            // The current list is passed to the reader together with the vehicle's file name; the
            // result replaces the cached list.
            _instruments = InstrumentReader.ReadInstruments(vesselConfiguration.InstrumentConfigurationFileName, _instruments);
        }

        /// <summary>
        /// Gets a list of predefined instruments by <see cref="InstrumentReader.ReadInstruments"/>
        /// </summary>
        public override List<RovInstrument> PredefinedInstruments
        {
            get
            {
                // A null or empty cache causes a reload, so a configuration that yields no
                // instruments is read again on every access.
                if(_instruments != null  && _instruments.Any())
                {
                    return _instruments;
                }
                return _instruments = InstrumentReader.ReadInstruments(vesselConfiguration.InstrumentConfigurationFileName, _instruments);
            }
        }

        /// <summary>
        /// Returns a new export <see cref="MissionPlanExportFlatfish"/>
        /// </summary>
        public override IMissionPlanExport GetExport(ENMSelectable s)
        {
            return new MissionPlanExportFlatfish(s);
        }

        /// <summary>
        /// Runs <see cref="Mission.OnNewMissionSettings"/> to set the configuration file and mission type in the vehicle
        /// </summary>
        public override void OnNewMissionSettings(SelroNor.AutoControl.Handler v)
        {
            base.OnNewMissionSettings(v);
            // Replaces the vehicle configuration; instruments are then read from "Flatfish.xml".
            this.getParent<MissionVehicle>().VesselConfiguration = new VesselConfiguration()
            {
                InstrumentConfigurationFileName = "Flatfish.xml",
                MissionType = GetType()
            };
        }
    }
} // namespace NaviModel.MissionPlan.MissionTypes
