/*
 * Editing form for a SaberTooth vehicle's name and instrument configuration file. The constructor
 * copies the manager's current name and file name into local fields and derives the radio option
 * from that file name. ExposeGui shows the name and a three-way choice: two preset files or a
 * custom file picker. Changes are kept in this form's fields.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System.IO;
using Alvetro.Common.ESerializer;
using System;
using Alvetro.Utils;

namespace NaviModel.MissionPlan.SaberToothMissionPlan
{
    public class SaberToothVesselConfigurationSettings : Host
    {
        public SaberToothMissionManager saberToothMissionManager;
        public string name;
        public string instrumentConfigurationFileName;
        /// <summary>
        /// Radio index: 0 for SaberToothV1.xml, 1 for SaberToothV2.xml and 2 for a custom file.
        /// </summary>
        int option;

        public SaberToothVesselConfigurationSettings(SaberToothMissionManager saberToothMissionManager)
        {
            this.saberToothMissionManager = saberToothMissionManager;
            name = saberToothMissionManager.EModel.Name;
            instrumentConfigurationFileName = saberToothMissionManager.VesselConfiguration.InstrumentConfigurationFileName;
            GetOptionNumber();
        }

        public void ExposeGui(Handler v)
        {
            v.String("Name", ref name);
            ExposeGuiAddInstrumentConfiguration(v);
        }

        /// <summary>
        /// Any other file name, including null, maps to 2, so a file such as "Survey.xml" opens as
        /// Custom.
        /// </summary>
        private void GetOptionNumber()
        {
            if(instrumentConfigurationFileName == "SaberToothV1.xml")
            {
                option = 0;
            }
            else if(instrumentConfigurationFileName == "SaberToothV2.xml")
            {
                option = 1;
            }
            else
            {
                option = 2;
            }
        }

        public void ExposeGuiAddInstrumentConfiguration(Handler v)
        {
            var options = new System.Collections.Generic.List<string>()
            {
                "Sabertooth v1",
                "Sabertooth v2",
                "Custom",
            };
            // The radio writes the chosen index back into option, and the branches below rebuild
            // the file name from that index.
            v.Radio("Instrument configuration file", ref option, options);
            if (option == 0)
            {
                instrumentConfigurationFileName = "SaberToothV1.xml";
            }
            else if(option == 1)
            {
                instrumentConfigurationFileName = "SaberToothV2.xml";
            }
            else if(option == 2)
            {
                // If the manager's stored file has no .xml extension (compared case-insensitively)
                // or the local value is still a preset name, the local value is reset to a
                // MissionConfigFiles folder inside the parent of the program data folder.
                if (!string.Equals(Path.GetExtension(saberToothMissionManager.VesselConfiguration.InstrumentConfigurationFileName), ".xml", StringComparison.OrdinalIgnoreCase) ||
                    instrumentConfigurationFileName == "SaberToothV1.xml" ||
                    instrumentConfigurationFileName == "SaberToothV2.xml")
                {
                    instrumentConfigurationFileName = Path.Combine(Path.GetDirectoryName(EUtil.GetProgramDataFolder()), "MissionConfigFiles");
                }
                string fileName = "";
                // The picker shows the manager's stored file name but writes the selection only
                // into the local field.
                v.File(() => saberToothMissionManager.VesselConfiguration.InstrumentConfigurationFileName, value => instrumentConfigurationFileName = value, "Choose file", fileName);
                // Only the bare file name is kept, taken from the value just picked.
                instrumentConfigurationFileName = Path.GetFileName(instrumentConfigurationFileName);
            }
        }
    }
} // namespace NaviModel.MissionPlan.SaberToothMissionPlan
