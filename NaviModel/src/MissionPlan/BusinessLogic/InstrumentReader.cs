/*
 * Reads an instrument configuration XML file into a list of ROV instruments, each with its own
 * list of value settings. The file is looked up by name in a MissionConfigFiles folder under the
 * parent of the program data folder. Any failure while locating, parsing or converting the file is
 * logged and shown to the user, and the caller's current instruments are returned unchanged in
 * place of a partial result.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using NaviModel.RovMission;

namespace NaviModel.MissionPlan.BusinessLogic
{
    public class InstrumentReader
    {
        /// <summary>
        /// Reads instruments from a XML file
        /// </summary>
        /// <param name="filename">The XML filename to read</param>
        /// <param name="currentInstruments">Current instruments that is about to be overridden</param>
        /// <returns>A list of RovInstruments from the XML</returns>
        public static List<RovInstrument> ReadInstruments(string filename, List<RovInstrument> currentInstruments)
        {

            var instruments = new List<RovInstrument>();

            // Holds a placeholder so the catch messages still have a path to print if building the
            // path itself throws.
            var filePath = " ";

            try
            {
                // Path.GetDirectoryName takes the parent of the returned folder, so the config
                // folder is a sibling of the program data folder, not inside it.
                filePath = Path.Combine(Path.GetDirectoryName(EUtil.GetProgramDataFolder()), "MissionConfigFiles", filename);

                if (!File.Exists(filePath))
                {
                    // A missing file is logged here and again by WriteException once the exception
                    // below is caught.
                    GlobalSingleton.LogError("Instruments config file does not exist. " + filePath);
                    throw new FileNotFoundException("File not found");
                }

                XDocument doc = XDocument.Load(filePath);

                if (doc.Root != null)
                {
                    foreach (var xInstrumentElement in doc.Root.Elements())
                    {
                        string type = xInstrumentElement.Attribute("type")?.Value;
                        var name = xInstrumentElement.Attribute("name")?.Value;
                        var powerchannel = xInstrumentElement.Attribute("powerchannel")?.Value;
                        // The first child element named Id gives the instrument id, or an empty
                        // string when there is none.
                        var id1 = xInstrumentElement.Elements().FirstOrDefault(o => o.Name == "Id")?.Value ?? "";

                        var instrumentValueConfigs = new List<Datamodel.MissionPlanning.Instrument.InstrumentValueConfig>();

                        foreach (var xPropertyElement in xInstrumentElement.Elements())
                        {
                            // Id was read above, so it is not turned into a value setting.
                            if (xPropertyElement.Name.LocalName == "Id")
                                continue;

                            var nameValue = xPropertyElement.Name.LocalName;
                            // Falls back to the element name when there is no name attribute.
                            var instrumentDisplayName = xPropertyElement.Attribute("name")?.Value ?? nameValue;
                            var minValue = xPropertyElement.Attribute("min")?.Value ?? "";
                            var maxValue = xPropertyElement.Attribute("max")?.Value ?? "";
                            var unitValue = xPropertyElement.Attribute("unit")?.Value ?? "";
                            var typeValue = xPropertyElement.Attribute("type")?.Value ?? "";
                            // The element's text is the default value; for nested elements this is
                            // all descendant text joined together.
                            var defaultValue = xPropertyElement.Value;

                            var config = new InstrumentValueConfig(nameValue, defaultValue, typeValue, minValue, maxValue, unitValue, instrumentDisplayName);

                            instrumentValueConfigs.Add(config.Model);
                        }

                        // A missing or empty powerchannel attribute means true; any other text
                        // must parse as a boolean, so "yes" throws a FormatException, which the
                        // general catch turns into returning currentInstruments.
                        instruments.Add(new RovInstrument(name, type, string.IsNullOrEmpty(powerchannel) || bool.Parse(powerchannel), id1, instrumentValueConfigs));
                    }
                }
            }
            catch (FileNotFoundException e)
            {
                WriteException($"XML file not found: {filePath}. {e.Message}", e, filename);
                // Every catch returns the caller's list, discarding instruments already read from
                // this file.
                return currentInstruments;
            }
            catch (XmlException e)
            {
                WriteException($"Error parsing XML file: {e.Message}", e, filename);
                return currentInstruments;
            }
            catch (Exception e)
            {
                WriteException($"An exception occurred: {e.Message}", e, filename);
                return currentInstruments;
            }

            // Reached only when the whole file was read; a root with no child elements yields an
            // empty list.
            return instruments;
        }

        public static void WriteException(string message, Exception exception, string filename)
        {
            // Logs the message with the folder paths and stack trace, then shows the same details
            // in an error dialog.
            GlobalSingleton.LogError($". Message: {message}. Filename: {filename}. ProgramDataFolder: {EUtil.GetProgramDataFolder()}. Directory name: {Path.GetDirectoryName(EUtil.GetProgramDataFolder())}. Stack trace: {exception.StackTrace}");
            EMessageBox.ShowError($"{message}{Environment.NewLine}Filename: {filename}. ProgramDataFolder: {EUtil.GetProgramDataFolder()}. Directory name: {Path.GetDirectoryName(EUtil.GetProgramDataFolder())}. Stack trace: {exception.StackTrace}", $"Instrument config exception... {message}");
        }

    }
}
