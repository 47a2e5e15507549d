/*
 * Reads a comma-separated buoy file line by line and turns each usable line into a BuoySettings
 * entry for a group. ProcessAsync queues Process as a command. Process skips blank, comment and
 * short lines and maps each column by position onto requiredFields and, in advanced mode,
 * advancedFields. Each value goes to a per-field parser, which adds it to a per-line dictionary
 * only when the matching Utility check returns null. A line whose dictionary lacks any expected
 * field, or any exception, aborts the whole import with an alert; the callback receives the
 * collected settings only when every line got through.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Group_Information;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.Perio.Importer_Information {
    internal class PerioCSVImporter {
        /// <summary>
        /// Set once per importer; when true, each line must carry 19 columns (11 required plus 8
        /// channel settings) and all of them must parse.
        /// </summary>
        private readonly bool useAdvancedFields;
        
        /// <summary>
        /// Array order is the CSV column order: column 0 is MMSI and column 10 is Accuracy.
        /// </summary>
        private FieldName[] requiredFields;
        
        /// <summary>
        /// Used only in advanced mode, where these eight follow the required ones as columns 11 to
        /// 18.
        /// </summary>
        private FieldName[] advancedFields;

        /// <summary>
        /// Manual group mode is the only mode that turns on the channel-setting columns.
        /// </summary>
        public PerioCSVImporter(GroupMode groupMode)
            : this(groupMode == GroupMode.Manual) { }

        public PerioCSVImporter(bool useAdvancedFields) {
            this.useAdvancedFields = useAdvancedFields;
            // Both arrays must be filled before any line is processed, since every validation and
            // mapping step reads their lengths.
            PopulateRequiredFields();
            PopulateAdvancedFields();
        }
        /// <summary>
        /// The fields every Buoy in Group shares.
        /// </summary>
        private void PopulateRequiredFields() {
            requiredFields = new[] {
                                       FieldName.MMSI, FieldName.BuoyName, FieldName.Longitude,
                                       FieldName.Latitude, FieldName.Type, FieldName.DimensionA,
                                       FieldName.DimensionB, FieldName.DimensionC, FieldName.DimensionD,
                                       FieldName.Power, FieldName.Accuracy
                                   };
        }

        private void PopulateAdvancedFields() {
            advancedFields = new[] {
                                       FieldName.StartingHourA, FieldName.StartingMinuteA, FieldName.StartingSlotA,
                                       FieldName.SlotIntervalA, FieldName.StartingHourB, FieldName.StartingMinuteB,
                                       FieldName.StartingSlotB, FieldName.SlotIntervalB
                                   };
        }

        /// <summary>
        /// Blank lines, whitespace-only lines and lines whose first character is '#' or '%' are
        /// skipped rather than reported. The null-or-whitespace test runs first, so First() never
        /// sees an empty string.
        /// </summary>
        private bool IsValidLine(string line) {
            if (string.IsNullOrWhiteSpace(line)) {
                return false;
            }
            if (line.First().Equals('#')) {
                return false;
            }
            if (line.First().Equals('%')) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A line with too few columns is skipped silently, not rejected: fewer than 11 in any
        /// mode, or fewer than 19 in advanced mode. Extra columns pass here and are dropped later
        /// by ProcessFields.
        /// </summary>
        private bool IsValidFields(string[] splitLine) {
            if (splitLine.Length < requiredFields.Length) {
                return false;
            }
            if (useAdvancedFields) {
                var additionalFieldAmount = requiredFields.Length + advancedFields.Length;
                if (splitLine.Length < additionalFieldAmount) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A field is present only if its parser accepted the value, so a missing key means the
        /// column was there but did not parse. The first missing field ends the search, and the
        /// required set is checked before the advanced one.
        /// </summary>
        private bool IsValidResults(Dictionary<FieldName, object> results, out string error) {
            error = string.Empty;
            foreach (var requiredField in requiredFields) {
                if (results.ContainsKey(requiredField)) {
                    continue;
                }
                error = $"Error in field: {requiredField.FriendlyName()}. This is likely caused by Perio not being able to parse the entered value. Make sure the entered value for this field is correct.";
                return false;
            }

            // In basic mode the channel-setting keys are never added, so they must not be
            // demanded.
            if (!useAdvancedFields) {
                return true;
            }
            foreach (var requiredField in advancedFields) {
                if (results.ContainsKey(requiredField)) {
                    continue;
                }
                error = $"Missing field: {requiredField.FriendlyName()}. This is likely caused by Perio not being able to parse the entered value. Make sure the entered value for this field is correct.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Degrees plus decimal minutes: 52 and 30.6 gives 52 + 0.51 = 52.51. With negative set,
        /// the minutes move the value further from zero, so -4 and 30 gives -4.5.
        /// </summary>
        private double ConvertDecimalMinutesToDecimalDegrees(int degrees, double minutes, bool negative) {
            var convertedMinutes = minutes / 60.0;
            return negative ? degrees - convertedMinutes : degrees + convertedMinutes;
        }

        /// <summary>
        /// Example: 52 30 36 gives 52 + 0.5 + 0.01 = 52.51. A negative degree value has its
        /// minutes subtracted, so -4 30 gives -4.5 and -0 30 gives -0.5.
        /// </summary>
        private double ConvertDecimalMinutesSecondsToDecimalDegrees(int degrees, int minutes,
            double seconds, bool negative) {
            return negative ? degrees - (minutes / 60.0) - (seconds / 3600.0) : degrees + (minutes / 60.0) + (seconds / 3600.0);
        }

        /// <summary>
        /// Returns once the command is queued; the import, its progress reports and the callback
        /// all happen inside the command GlobalSingleton runs, and the callback is skipped when the
        /// import fails.
        /// </summary>
        public void ProcessAsync(Guid groupId, string importPath, BuoyType buoyType,
            Action<Guid, List<BuoySettings>> BuoysImportedCallback) {

            GlobalSingleton.addCommand("Importing buoys", new simpleCommand((o, progressCallback) =>
            {
                Process(groupId, importPath, buoyType, progressCallback, BuoysImportedCallback);
            }), null);
        }

        /// <summary>
        /// On any failure the settings list is thrown away, so the import is all or nothing.
        /// </summary>
        private void Process(Guid groupId, string importPath, BuoyType buoyType, progressCallback progressCallback,  Action<Guid, List<BuoySettings>> BuoysImportedCallback) {
            var settings = new List<BuoySettings>();

            bool error = false;
            try {
                // The file is read once just to count lines for the progress fraction. An empty
                // file never enters the loop, so a zero count is never divided by.
                int nrOfLines = EFile.ReadAllLines(importPath).ToArray().Count();

                using (var streamReader = new StreamReader(importPath)) {
                    var index = 0;
                    while (!streamReader.EndOfStream) {
                        // index is incremented after its value is used, so at the 50th of 200
                        // lines the progress is 49/200 = 0.245. It then equals the 1-based number
                        // of the current line, which the error alert reports, and comment lines
                        // are counted too.
                        progressCallback(((double)(index++)) / nrOfLines, "Importing buoys");

                        string line = streamReader.ReadLine();
                        
                        if(!IsValidLine(line)) {
                            continue;
                        }
                        
                        // No quoting is handled: a comma inside a value splits it into two columns
                        // and shifts every later field.
                        var splitLine = line.Split(',');

                        if(!IsValidFields(splitLine)) {
                            continue;
                        } 
                        
                        // A fresh dictionary per line keeps each buoy's values apart, and
                        // Dictionary.Add succeeds because each field name is added at most once
                        // per line.
                        Dictionary<FieldName, object> results = new Dictionary<FieldName, object>();

                        ProcessFields(splitLine, results);

                        string error_msg;
                        // Stopping at the first bad line leaves error set, so buoys already parsed
                        // from earlier lines are not delivered either.
                        if (!IsValidResults(results, out error_msg)) {
                            AlertAbout.Alert(AlertAbout.AlertType.Error, "Importer: Error", 
                                $"Error occurred on line [{(index)}]: {error_msg}. " +
                                "The entirety of the import action will be discarded and aborted. Correct the issue and try again.");
                            error = true;
                            break;
                        }

                        ProcessResults(results, buoyType, settings);
                    }
                }
            } catch (Exception) {
                // Any exception from reading the file or converting a value lands here and aborts
                // the whole import with a generic alert.
                AlertAbout.Alert(AlertAbout.AlertType.Error, "Importer: Error", "Unknown error occurred while importing. This could be an issue with the format of the file." +
                    "Make sure the separator between each field is a comma. Make sure the amount of fields are correct. Make sure each field has a value. The entirety of the import action will be discarded and aborted. Correct the issues and try again.");
                error = true;
            }

            // The callback is called directly from Process, and only after the whole file was read
            // without error.
            if (!error) {
                BuoysImportedCallback(groupId, settings);
            }
        }

        private void ProcessFields(string[] fields, Dictionary<FieldName, object> results) {
            // Columns beyond the expected count must not be mapped. Extra columns are ignored.
            var fieldCount = useAdvancedFields ? requiredFields.Length + advancedFields.Length : requiredFields.Length;
            for (var i = 0; i < Math.Min(fields.Length, fieldCount); i++) {
                if (useAdvancedFields) {
                    FieldName fieldName;
                    // In advanced mode, column i maps to requiredFields[i] for i below 11 and to
                    // advancedFields[i - 11] after that, so column 13 becomes StartingSlotA.
                    if (i < requiredFields.Length) {
                        fieldName = requiredFields[i];
                    } else {
                        // In advanced mode, a column past index 18 is never reached here.
                        fieldName = advancedFields[i - requiredFields.Length];
                    }
                    ProcessField(fieldName, fields[i], results);
                } else {
                    ProcessField(requiredFields[i], fields[i], results);
                }
            }
        }

        /// <summary>
        /// Routes a raw column string to its parser by field name. Each parser adds the field only
        /// when the value is accepted, and leaves the key out otherwise.
        /// </summary>
        private void ProcessField(FieldName fieldName, string fieldValue, Dictionary<FieldName, object> results) {
            switch (fieldName) {
                case FieldName.MMSI:
                    ProcessMMSI(fieldValue, results);
                    break;
                case FieldName.BuoyName:
                    ProcessBuoyName(fieldValue, results);
                    break;
                case FieldName.Longitude:
                case FieldName.Latitude:
                    ProcessPosition(fieldName, fieldValue, results);
                    break;
                case FieldName.Type:
                    ProcessType(fieldValue, results);
                    break;
                case FieldName.DimensionA:
                case FieldName.DimensionB:
                case FieldName.DimensionC:
                case FieldName.DimensionD:
                    ProcessDimension(fieldName, fieldValue, results);
                    break;
                case FieldName.Power:
                    ProcessPower(fieldValue, results);
                    break;
                case FieldName.Accuracy:
                    ProcessAccuracy(fieldValue, results);
                    break;
                case FieldName.StartingHourA:
                case FieldName.StartingMinuteA:
                case FieldName.StartingSlotA:
                case FieldName.SlotIntervalA:
                case FieldName.StartingHourB:
                case FieldName.StartingMinuteB:
                case FieldName.StartingSlotB:
                case FieldName.SlotIntervalB:
                    ProcessChannelSetting(fieldName, fieldValue, results);
                    break;
            }
        }

        private void ProcessMMSI(string fieldValue, Dictionary<FieldName, object> results) {
            // The Utility validators return null for an accepted value; any other return leaves
            // the key out, so the line fails IsValidResults.
            if (Utility.IsBuoyMMSIValid(fieldValue) != null) {
                return;
            }
            // MMSI is kept as the original string, not converted to a number.
            results.Add(FieldName.MMSI, fieldValue);
        }

        private void ProcessBuoyName(string fieldValue, Dictionary<FieldName, object> results) {
            if (Utility.IsBuoyNameValid(fieldValue) != null) {
                return;
            }
            results.Add(FieldName.BuoyName, fieldValue);
        }

        /// <summary>
        /// Accepts one to three space-separated parts: decimal degrees, degrees with decimal
        /// minutes, or degrees, minutes and seconds. Each part is checked on its own before
        /// conversion.
        /// </summary>
        private void ProcessPosition(FieldName fieldName, string fieldValue, Dictionary<FieldName, object> results) {
            var chunks = fieldValue.Split(' ');
            // More than three parts leaves the field unset, which aborts the import.
            if (chunks.Length > 3) {
                return;
            }
            foreach (var chunk in chunks) {
                if (Utility.IsPositionValid(chunk) != null) {
                    return;
                }
            }
            
            var convertedPositionValue = -1.0;
            if(chunks.Length == 1) {
                convertedPositionValue = double.Parse(chunks[0], CultureInfo.InvariantCulture);
            }
            if(chunks.Length == 2) {
                // If the degree part holds a fraction, int.Parse throws here, and the catch in
                // Process turns that into an aborted import.
                convertedPositionValue = ConvertDecimalMinutesToDecimalDegrees(int.Parse(chunks[0], CultureInfo.InvariantCulture),
                                                                               double.Parse(chunks[1], CultureInfo.InvariantCulture), chunks[0].StartsWith("-"));
            }
            if(chunks.Length == 3) {
                convertedPositionValue = ConvertDecimalMinutesSecondsToDecimalDegrees(int.Parse(chunks[0], CultureInfo.InvariantCulture),
                                                                                      int.Parse(chunks[1], CultureInfo.InvariantCulture),
                                                                                      double.Parse(chunks[2], CultureInfo.InvariantCulture), chunks[0].StartsWith("-"));
            }

            if(convertedPositionValue == -1.0) {
                return;
            }
            //Add field with the values converted to decimal degrees
            results.Add(fieldName, convertedPositionValue);
        }

        private void ProcessType(string fieldValue, Dictionary<FieldName, object> results) {
            if (Utility.IsTypeValid(fieldValue) != null) {
                return;
            }
            // Type is stored as an int. The invariant culture keeps the parse independent of the
            // machine's locale.
            results.Add(FieldName.Type, int.Parse(fieldValue, CultureInfo.InvariantCulture));
        }

        private void ProcessDimension(FieldName fieldName, string fieldValue, Dictionary<FieldName, object> results) {
            if (Utility.IsDimensionValid(fieldValue) != null) {
                return;
            }
            // The same code stores DimensionA to DimensionD as ints, keyed by the field name
            // passed in.
            results.Add(fieldName, int.Parse(fieldValue, CultureInfo.InvariantCulture));
        }

        private void ProcessPower(string fieldValue, Dictionary<FieldName, object> results) {
            if (Utility.IsPowerValueValid(fieldValue) != null) {
                return;
            }
            // Power is stored as the position of the upper-cased text in Utility.PowerChoices, so
            // matching ignores case and the stored value is a list index, not the text.
            var index = Utility.PowerChoices.IndexOf(fieldValue.ToUpper());
            results.Add(FieldName.Power, index);
        }

        private void ProcessAccuracy(string fieldValue, Dictionary<FieldName, object> results) {
            if (Utility.IsAccuracyValueValid(fieldValue) != null) {
                return;
            }
            // Accuracy likewise becomes an index into Utility.PositionAccuracyChoices, matched in
            // lower case.
            results.Add(FieldName.Accuracy, Utility.PositionAccuracyChoices.IndexOf(fieldValue.ToLower()));
        }

        private void ProcessChannelSetting(FieldName fieldName, string fieldValue, Dictionary<FieldName, object> results) {
            if (Utility.IsChannelSettingValid(fieldValue) != null) {
                return;
            }
            // All eight channel settings are stored as ints under their own field names.
            results.Add(fieldName, int.Parse(fieldValue));
        }

        private void ProcessResults(Dictionary<FieldName, object> results, BuoyType buoyType, List<BuoySettings> settings) {
            // GetImporterSettings builds one buoy from the accepted values and also receives the
            // advanced flag.
            settings.Add(BuoySettings.GetImporterSettings(results, buoyType, useAdvancedFields));
        }
    }
}
