/*
 * Defines the Spice mission type, which plugs into the Mission base through overrides: its type
 * name, the export behaviour type, the export object and a new copy of itself. Instruments are
 * read from the vessel configuration's instrument file and cached in _instruments. When a new
 * mission is set up, the parent vehicle gets a fresh vessel configuration, and the user can edit
 * its instrument file name.
 */
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Linq;
using NaviModel.MissionPlan.Behaviors;
using static SelroNor.AutoControl;

namespace NaviModel.MissionPlan.MissionTypes
{
    /// <summary>
    /// Mission type for a Spice vehicle. Its instruments come from the configured instrument file.
    /// </summary>
    public class Spice : Mission
    {
        /// <summary>
        /// Holds the last instrument file name entered. OnNewMissionSettings uses it as the file
        /// for the new vessel configuration.
        /// </summary>
        private string instrumentConfigurationFileName = "SpiceConfigFile.xml";

        public static String s_GetTypeName()
        {
            return "Spice";
        }

        public override String GetTypeName()
        {
            return s_GetTypeName();
        }

        public override List<Type> GetExportTypes()
        {
            var result = new List<Type>();

            result.Add(typeof(ISpiceBehavior));

            return result;
        }

        protected override Mission returnSpecificInstanceOfMyself()
        {
            return new Spice();
        }

        public override void SetInstruments()
        {
            // Reads the file on every call, whereas PredefinedInstruments reuses a non-empty
            // cached list.
            _instruments = InstrumentReader.ReadInstruments(vesselConfiguration.InstrumentConfigurationFileName, _instruments);
        }

        

        public override List<RovInstrument> PredefinedInstruments
        {
            get
            {
                // Reuses the cached list only when it is non-empty, so an empty result from the
                // reader is read again on the next access.
                if (_instruments != null && _instruments.Any()) return _instruments;
                return _instruments = InstrumentReader.ReadInstruments(vesselConfiguration.InstrumentConfigurationFileName, _instruments);
            }
        }

        public override IMissionPlanExport GetExport(ENMSelectable s)
        {
            return new MissionPlanExportSpice(s);
        }

        public override void OnNewMissionSettings(Handler v)
        {
            base.OnNewMissionSettings(v);
            // Replaces the parent's vessel configuration. The instrument file is the one entered
            // below, "SpiceConfigFile.xml" until changed, and no IP or port is set.
            getParent<MissionVehicle>().VesselConfiguration = new VesselConfiguration()
            {
                MissionType = this.GetType(),
                InstrumentConfigurationFileName = instrumentConfigurationFileName
            };

            // This field is labeled as the instrument file, and it reads and writes
            // vesselConfiguration.InstrumentConfigurationFileName.
            v.String("Instrument configuration file",
            getValue: () =>
            {
                return vesselConfiguration.InstrumentConfigurationFileName;
            },
                setValue: (value) =>
                {
                    // Writes both places, so a later OnNewMissionSettings on this instance starts
                    // from the name entered here.
                    vesselConfiguration.InstrumentConfigurationFileName = instrumentConfigurationFileName = value;
                }
            );

        }
    }
}
