/*
 * Supports an ASCII export whose template holds a column with "TEM" in its name.
 * DataExportNeedsExternalFileData creates a TEMFormat from the static dynamicProperties.
 * CheckIfExternalFileHasCorrectStructure finds the input file and validates its first line, and
 * RetrieveExternalData reads it. AssignDataIntoColumns then matches each export row to the nearest
 * external timestamp, rewrites the columns and writes unmatched rows to a .rem file. All of this
 * shares static state, so the calls must come in that order. VtfFormatFromImages separately writes
 * a comma-separated video track file for the project's imaging series and copies the renamed
 * images into one folder per hour.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using NaviModel.Commands;
using NaviModel.VideoImaging;

namespace NaviModel.DataExportFormats
{
    /// <summary>
    /// Every member is static, so all callers share one externalFormat and one set of export name
    /// parts.
    /// </summary>
    public static class FormatsNeedExternalData
    {
        public static string[] formatsName = { "TEM" };
        /// <summary>
        /// Null until DataExportNeedsExternalFileData finds a TEM column; while it is null or not a
        /// TEMFormat, the methods below return false or do nothing.
        /// </summary>
        public static object externalFormat;
        /// <summary>
        /// These three parts start as a single space, which WriteRemovedData treats as blank; it
        /// joins them into the .rem file name.
        /// </summary>
        public static string exportPath = " ";
        public static string exportFilename = " ";
        public static string exportExtension = " ";
        /// <summary>
        /// Holds "name: value" strings, for example "Input File: ctd.txt"; it must be set before
        /// DataExportNeedsExternalFileData, because the new TEMFormat keeps this same list
        /// reference.
        /// </summary>
        public static List<string> dynamicProperties;

        public static readonly string dynamicPropertyInputName = "Input File";

        /// <summary>
        /// Returns true when at least one column's text contains "TEM". Each match builds a fresh
        /// TEMFormat, so the last match wins; an empty list returns false and leaves externalFormat
        /// as it was.
        /// </summary>
        public static bool DataExportNeedsExternalFileData(List<AsciiExportForm.EColumnItem> exportData)
        {
            bool retBool = false;

            foreach (AsciiExportForm.EColumnItem columnItem in exportData)
            {
                // string.Contains is an ordinal, case-sensitive match, so "tem" does not count.
                if (columnItem.ToString().Contains("TEM"))
                {
                    externalFormat = new TEMFormat(dynamicProperties, dynamicPropertyInputName);
                    retBool = true;
                }
            }

            return retBool;
        }

        /// <summary>
        /// This call also sets the TEMFormat's inputPath, which RetrieveExternalData needs, so it
        /// must run first.
        /// </summary>
        public static bool CheckIfExternalFileHasCorrectStructure()
        {
            bool retBool = false;
            if (externalFormat != null)
            {
                TEMFormat tempFormat = externalFormat as TEMFormat;
                if (tempFormat != null && tempFormat.CheckCTDFormatAccordingToCyrirexHugin())
                {
                    retBool = true;
                }
            }
            else
            {
                return false;
            }
            return retBool;
        }

        /// <summary>
        /// Does nothing unless the structure check has already set the input path.
        /// </summary>
        public static void RetrieveExternalData()
        {
            if (externalFormat != null)
            {
                TEMFormat temFormat = externalFormat as TEMFormat;
                if (temFormat != null)
                {
                    temFormat.RetrieveExternalData();
                    externalFormat = temFormat;
                }
            }
        }

        /// <summary>
        /// nDataLength comes back as the new row count after unmatched rows are dropped.
        /// </summary>
        public static void AssignDataIntoColumns(tempStringContainer[] dataFiles, ref int nDataLength)
        {
            if(externalFormat != null)
            {
                TEMFormat temFormat = externalFormat as TEMFormat;
                if(temFormat != null)
                {
                    temFormat.AssignCorrectColumnDataFromCTD(dataFiles, ref nDataLength);
                }
            }
        }
      }

    /// <summary>
    /// Reads a delimited external file and splices its conductivity and temperature values into
    /// export columns by nearest timestamp.
    /// </summary>
    public class TEMFormat
    {
        string dynamicPropertyInputName;

        string inputPath;

        string specialCaseNaming = "TEM";
        /// <summary>
        /// These marker strings identify the date and time columns by name;
        /// AssignCorrectColumnDataFromCTD matches the same literal text.
        /// </summary>
        string dateFormat = "(DD.MM.YYYY)";
        string timeFormat = "(HHMMSS.ss)";
        string conductivityName = "Conductivity";
        string temperatureName = "Temperature";

        /// <summary>
        /// Filled from the first three numeric fields of each line. Indexes found against
        /// timeStamps are reused on the other two lists, so the three lists are read as parallel.
        /// </summary>
        public List<double> conductivities = new List<double>();
        public List<double> temperatures = new List<double>();
        public List<double> timeStamps = new List<double>();

        List<string> dynamicProperties = new List<string>();

        public TEMFormat(List<string> dynamicProperties, string dynamicPropertyInputName)
        {
            this.dynamicProperties = dynamicProperties;
            this.dynamicPropertyInputName = dynamicPropertyInputName;
        }

        public string SpecialCaseNaming
        {
            get { return specialCaseNaming; }
        }

        public string DateFormat
        {
            get { return dateFormat; }
        }

        public string TimeFormat
        {
            get { return timeFormat; }
        }

        public string ConductivityName
        {
            get { return conductivityName; }
        }

        public string TemperatureName
        {
            get { return temperatureName; }
        }

        /// <summary>
        /// Returns false if the input name is null, if a matching property has a blank path, if the
        /// file's first line is missing, or if that line does not have exactly nine non-blank
        /// fields. When no property contains the name, nothing is checked and the result is true. A
        /// missing file makes StreamReader throw to the caller.
        /// </summary>
        public bool CheckCTDFormatAccordingToCyrirexHugin()
        {
            if(dynamicPropertyInputName == null)
            {
                return false;
            }

            foreach (string dynamicProperty in dynamicProperties)
            {
                if (dynamicProperty.Contains(dynamicPropertyInputName))
                {
                    string containingString = dynamicPropertyInputName + ":";
                    // "Input File: ctd.txt" becomes "ctd.txt". The path stays in the field for
                    // RetrieveExternalData, and a later matching property overwrites it.
                    inputPath = dynamicProperty.Replace(containingString, "").Trim();
                    if (string.IsNullOrWhiteSpace(inputPath) == false)
                    {
                        using (StreamReader reader = new StreamReader(inputPath))
                        {
                            int amount = 0;
                            string content = reader.ReadLine();
                            if (content == null)
                            {
                                return false;
                            }
                            // Tab is tried only when the space split gives a single piece, and
                            // comma only when both fail. For example, "1,2,3" gives one piece
                            // twice and then three pieces. Repeated separators leave empty pieces,
                            // which the blank check below skips.
                            string[] strings = content.Split(' ');
                            if (strings.Length == 1)
                            {
                                strings = content.Split('\t');
                                if(strings.Length == 1)
                                {
                                    strings = content.Split(',');
                                }
                            }
                            for (int i = 0; i < strings.Length; i++)
                            {
                                if (!string.IsNullOrWhiteSpace(strings[i]))
                                {
                                    amount++;
                                }
                            }
                            if (amount != 9)
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads every line, including the first one that the check counted. Lines with no parsable
        /// numbers add nothing. The lists are never cleared, so a second call appends the same
        /// values again.
        /// </summary>
        public void RetrieveExternalData()
        {
            if (inputPath != null)
            {
                string content;
                using (StreamReader reader = new StreamReader(inputPath))
                {
                    //it goes to the correct structure (indexes) of external file
                    content = reader.ReadLine();
                    while (content != null)
                    {
                        string[] strings = content.Split(' ');
                        if (strings.Length == 1)
                        {
                            strings = content.Split('\t');
                            if (strings.Length == 1)
                            {
                                strings = content.Split(',');
                            }
                        }

                        //here we have our data to use inside the code
                        int mappedData = 0;
                        for(int i = 0; i<strings.Length; i++)
                        {
                            double tempData;
                            if (!string.IsNullOrWhiteSpace(strings[i]))
                            {
                                // The invariant culture means '.' is the only decimal separator,
                                // whatever the machine's regional settings are.
                                if (double.TryParse(strings[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out tempData))
                                {
                                    if (mappedData == 0)
                                    {
                                        timeStamps.Add(tempData);
                                    }
                                    else if (mappedData == 1)
                                    {
                                        conductivities.Add(tempData);
                                    }
                                    else if (mappedData == 2)
                                    {
                                        temperatures.Add(tempData);
                                    }
                                    // Only parsed fields advance the counter, so "x 10 2.5 7"
                                    // gives timestamp 10, conductivity 2.5 and temperature 7.
                                    // Parsed fields after the third are ignored.
                                    mappedData++;
                                }
                            }
                        }

                        content = reader.ReadLine();
                    }
                }
            }
        }

        /// <summary>
        /// Finds the date and time columns by their marker text. If either is missing, it warns and
        /// returns with every column unchanged. It then turns each row's date and time into a
        /// DateTime, matches each one to the nearest external timestamp, rewrites the columns and
        /// writes removed rows out.
        /// </summary>
        public void AssignCorrectColumnDataFromCTD(tempStringContainer[] DataFiles, ref int nDataLength)
        {
            bool bFullDateFile = false;
            bool bFullTimeFile = false;

            List<string> datesLines = new List<string>();
            List<string> timesLines = new List<string>();
            List<DateTime> fullDateTimes = new List<DateTime>();

            foreach (tempStringContainer dataFile in DataFiles)
            {
                // If several columns carry the same marker, the last one's lines are used.
                if (dataFile.Name.Contains("(DD.MM.YYYY)"))
                {
                    bFullDateFile = true;
                    datesLines = dataFile.GetLinesData;
                }
                else if (dataFile.Name.Contains("(HHMMSS.ss)"))
                {
                    bFullTimeFile = true;
                    timesLines = dataFile.GetLinesData;
                }
            }

            if(!bFullDateFile || !bFullTimeFile)
            {
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowWarning("The template is missing date and time columns info. The export will finish incorrect.", "Template Missing Info"); });
                return;
            }

            //assing the full timestamps from dates and times
            fullDateTimes = AssignFullDatetimes(datesLines, timesLines);
            // A null result means some date or time had the wrong shape; the columns are again
            // left unchanged.
            if(fullDateTimes == null)
            {
                //something went wrong
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowWarning("Something went wrong with date and time info. The export will finish incorrect.", "DateTime Issue"); });
                return;
            }

            //now we have datetimes
            //let's find the indexes on TEM timestamps
            List<int> myIndexes = GetTheCorrectIndexesFromTimestamps(fullDateTimes);

            //all removed (aka no usable CTD)
            List<List<string>> allRemovedData = new List<List<string>>();

            // Entry j of myIndexes belongs to row j of every column, and -1 marks a row with no
            // timestamp within one second.
            AssignNewDataAndGetRemovedData(DataFiles, ref nDataLength, myIndexes, allRemovedData);

            // Set before WriteRemovedData, so the removed-data file ends in ".TEM.rem" and the
            // all-blank early return there is not taken.
            FormatsNeedExternalData.exportExtension = ".TEM";
            WriteRemovedData(allRemovedData);
        }

        /// <summary>
        /// Handles each column by name, in this order. Conductivity or temperature columns get the
        /// matched value, and a name containing both counts as conductivity. Unnamed columns get
        /// one empty string per row, matched or not, and nothing removed. Every other column keeps
        /// its matched rows and moves unmatched ones into removedData. byteSum totals the character
        /// lengths of the kept strings.
        /// </summary>
        private void AssignNewDataAndGetRemovedData(tempStringContainer[] DataFiles, ref int nDataLength, List<int> indexesOnCTDTimestmaps, List<List<string>> allRemovedData)
        {
            int DataFilesSize = DataFiles.Count();
            for (int i = 0; i < DataFilesSize; i++)
            {
                tempStringContainer dataFile = DataFiles[i];
                int byteSum = 0;
                List<string> currentLinesData = new List<string>();
                List<string> removedData = new List<string>();
                List<string> prevLinesData = dataFile.GetLinesData;

                if (dataFile.Name.Contains(ConductivityName))
                {
                    for(int j = 0; j<indexesOnCTDTimestmaps.Count; j++)
                    {
                        int ctdTimestampIndex = indexesOnCTDTimestmaps[j];

                        string newData = " ";
                        if(ctdTimestampIndex >= 0)
                        {
                            // ToString("F2") rounds to two decimals in the current culture, so
                            // 35.456 becomes "35.46".
                            newData = conductivities[ctdTimestampIndex].ToString("F2");

                            currentLinesData.Add(newData);
                            byteSum += newData.Length;
                        }
                        else
                        {
                            // The unmatched row is replaced by this fixed text in the removed list
                            // instead of a value.
                            newData = "Not available data";
                            removedData.Add(newData);
                        }
                    }
                }
                else if (dataFile.Name.Contains(TemperatureName))
                {
                    for (int j = 0; j < indexesOnCTDTimestmaps.Count; j++)
                    {
                        int ctdTimestampIndex = indexesOnCTDTimestmaps[j];

                        string newData = " ";
                        if (ctdTimestampIndex >= 0)
                        {
                            newData = temperatures[ctdTimestampIndex].ToString("F2");

                            currentLinesData.Add(newData);
                            byteSum += newData.Length;
                        }
                        else
                        {
                            newData = "Not available data";
                            removedData.Add(newData);
                        }
                    }
                }
                else if (string.IsNullOrWhiteSpace(dataFile.Name))
                {
                    for (int j = 0; j < indexesOnCTDTimestmaps.Count; j++)
                    {
                        string newData = "";

                        currentLinesData.Add(newData);
                        byteSum += newData.Length;
                    }
                }
                else
                {
                    //we just keep old data from previous columns
                    for (int j = 0; j < indexesOnCTDTimestmaps.Count; j++)
                    {
                        if (indexesOnCTDTimestmaps[j] == -1)
                        {
                            // Reads prevLinesData by row index, so the column needs at least as
                            // many lines as the date column.
                            removedData.Add(prevLinesData[j]);
                        }
                        else
                        {
                            currentLinesData.Add(prevLinesData[j]);
                            byteSum += prevLinesData[j].Length;
                        }
                    }
                }

                // The container's line count, byte total and lines are all replaced, so they stay
                // consistent with each other.
                dataFile.SetLinesAmount = currentLinesData.Count;
                dataFile.SetBytes = byteSum;
                dataFile.SetLinesData = currentLinesData;

                allRemovedData.Add(removedData);

                // Overwritten on every column, so it ends as the row count of the last column
                // processed.
                nDataLength = currentLinesData.Count;
            }
        }

        /// <summary>
        /// Writes one line per removed row, built by joining that row's removed entries from every
        /// column. Only the first column's count is checked, so every column is assumed to have the
        /// same number of removed entries. A column with fewer entries adds nothing to the later lines.
        /// </summary>
        private void WriteRemovedData(List<List<string>> allRemovedData)
        {
            //check if we have removed data and write them out into an .rem file
            //we do not do anything if unitialized data were entered for file names, path, or extension
            if (string.IsNullOrWhiteSpace(FormatsNeedExternalData.exportFilename) && string.IsNullOrWhiteSpace(FormatsNeedExternalData.exportPath) && string.IsNullOrWhiteSpace(FormatsNeedExternalData.exportExtension))
            {
                // Returns only when all three name parts are blank; the single-space defaults
                // count as blank.
                return;
            }

            if (allRemovedData.Count > 0 && allRemovedData[0].Count > 0)
            {
                //we have removed data
                GlobalSingleton.MF_BeginInvoke(delegate { EMessageBox.ShowWarning("A .rem file has been created for all removed data", "Removed Data"); });

                // With path "out", file name "survey" and extension ".TEM", the file is
                // "out\survey.TEM.rem".
                string filename = FormatsNeedExternalData.exportPath + "\\" + FormatsNeedExternalData.exportFilename + FormatsNeedExternalData.exportExtension + ".rem";
                using (FileStream stream = File.Create(filename))
                {
                    EFileWriter fileWriter = new EFileWriter(stream, ';');
                    //we need to merge them somehow
                    int listMaxCounter = allRemovedData[0].Count;
                    for(int i = 0; i<listMaxCounter; i++)
                    {
                        string mergedData = "";
                        for(int j = 0; j<allRemovedData.Count; j++)
                        {
                            List<string> certainList = allRemovedData[j];
                            if (i < certainList.Count)
                            {
                                // Entries from different columns are joined with nothing between
                                // them, and each merged line goes to the writer as a single
                                // element.
                                mergedData += certainList[i];
                            }
                        }
                        fileWriter.WriteOneLineWithTheseElements(mergedData);
                    }
                }
            }
        }

        /// <summary>
        /// A date must split on '.' into three parts, as in "31.12.2020". A time must be exactly 9
        /// characters, HHMMSS.ss as in "123045.50" or HHMMSSfff as in "123045500", both for
        /// 12:30:45.500. A bad shape returns null, and
        /// failed number parses become 0. A zero day, month or year makes the DateTime constructor
        /// throw. The times list must be at least as long as the dates list.
        /// </summary>
        private List<DateTime> AssignFullDatetimes(List<string> dates, List<string> times)
        {
            //we assume that dates and times are of the same amount. ok
            List<DateTime> list = new List<DateTime>();
            for(int i = 0; i<dates.Count; i++)
            {
                //let's start with dates
                int day = 0;
                int month = 0;
                int year = 0;
                string[] dateStrings = dates[i].Split('.');
                // Something like "31/12/2020" splits into one part, and the whole result is
                // discarded as null.
                if(dateStrings.Length != 3)
                {
                    return null;
                }
                int.TryParse(dateStrings[0], out day);
                int.TryParse(dateStrings[1], out month);
                int.TryParse(dateStrings[2], out year);

                int hour = 0;
                int min = 0;
                int sec = 0;
                int milSec = 0;
                if (times[i].Length != 9)
                {
                    return null;
                }
                int.TryParse((times[i][0].ToString() + times[i][1].ToString()), out hour);
                int.TryParse((times[i][2].ToString() + times[i][3].ToString()), out min);
                int.TryParse((times[i][4].ToString() + times[i][5].ToString()), out sec);
                if (times[i][6] == '.')
                {
                    int.TryParse((times[i][7].ToString() + times[i][8].ToString()), out milSec);
                    milSec *= 10;
                }
                else
                {
                    int.TryParse((times[i][6].ToString() + times[i][7].ToString() + times[i][8].ToString()), out milSec);
                }

                // An hour above 23 or a minute or second above 59 also makes this constructor
                // throw ArgumentOutOfRangeException.
                var dateTime = new DateTime(year, month, day, hour, min, sec, milSec);

                list.Add(dateTime);
            }
            return list;
        }

        /// <summary>
        /// For each row it scans every external timestamp and keeps the one with the smallest
        /// absolute difference. The strict comparison keeps the earliest index on ties. With no
        /// timestamps, every row gets -1. The cost is rows times timestamps.
        /// </summary>
        private List<int> GetTheCorrectIndexesFromTimestamps(List<DateTime> dateTimes)
        {
            //get the relevant indexes from timestamps
            List<int> retList = new List<int>();

            foreach(DateTime dTime in dateTimes)
            {
                //need to assign double timestamps (seconds) from dates
                double dateTimeSeconds = (dTime - new DateTime(1970, 1, 1)).TotalSeconds;

                double minimPositiveDiff = double.MaxValue;
                int minimIndex = -1;
                for(int i = 0; i<timeStamps.Count; i++)
                {
                    double currentTimestamp = timeStamps[i];
                    double diff = Math.Abs(dateTimeSeconds - currentTimestamp);
                    //can be 0 seconds
                    if(diff < minimPositiveDiff)
                    {
                        //we found a nearer positive difference
                        minimPositiveDiff = diff;
                        minimIndex = i;
                    }
                }

                //NOTE: WE DO NOT DO ANYTHING IF MORE THAN 1 SECOND
                if(minimPositiveDiff < 1)
                {
                    retList.Add(minimIndex);
                }
                else
                {
                    retList.Add(-1);
                }
            }

            return retList;
        }
    }

    /// <summary>
    /// Takes the track, survey, data model and imaging series from GlobalSingleton.DataModel at
    /// construction. SaveVTFfile then copies the images and writes one line per image.
    /// </summary>
    public class VtfFormatFromImages
    {
        /// <summary>
        /// Written unchanged into every output line.
        /// </summary>
        int numberOfCameras = 1;
        ETrack track;
        /// <summary>
        /// Starts as the first series' t0 and the last series' t1, is widened to cover all series,
        /// and is later clipped to the track times.
        /// </summary>
        DateTime imagesStartTime;
        DateTime imagesEndTime;

        DateTime trackStartTime;
        DateTime trackEndTime;
        List<ImagingSeries> imageSeries;
        BaseSurvey survey;
        DataModel dataModel;
        string projectPath;
        ProgressForm.ThreadInfo threadInfo;

        // progress
        float countProcessedImages;
        float totalAmountOfImages;

        /// <summary>
        /// Any exception is shown and swallowed. For example, no imaging series makes First()
        /// throw. Fields assigned before the failure keep their values, and the rest stay at their
        /// defaults.
        /// </summary>
        public VtfFormatFromImages()
        {
            try
            {
                track = GlobalSingleton.DataModel.getTrack(null);
                survey = GlobalSingleton.DataModel.GetSurvey();
                dataModel = GlobalSingleton.DataModel;
                imageSeries = GlobalSingleton.DataModel.getSelectables<NaviModel.VideoImaging.ImagingSeries>();

                trackStartTime = track.getTrackStartTime();
                trackEndTime = track.getTrackEndTime();

                imagesStartTime = imageSeries.First().t0;
                imagesEndTime = imageSeries.Last().t1;

                FindImagesStartEndTime();

                projectPath = Path.GetDirectoryName(GlobalSingleton.DataModel._ProjectFilePath);
            }
            catch (Exception e)
            {
                EMessageBox.ShowError("Error while trying to export vtf from Images", e.ToString());
            }
        }

        /// <summary>
        /// Steps run in this order: overlap check, file dialog, track and texture checks, clipping
        /// the window to the track, counting images, copying images under a progress form, then
        /// writing the header and one line per image.
        /// </summary>
        public void SaveVTFfile()
        {
            // Uses the window before clipping. Any overlap between the image window and the track
            // passes.
            if (trackStartTime > imagesEndTime || trackEndTime < imagesStartTime)
            {
                EMessageBox.Show("Imaging series are not within the track");
                return;
            }

            string fn = EFile.saveFileDialog("Video Track Format files (*.vtf)|*.vtf", projectPath == null ? @"C:\temp" : projectPath, "Export Video Track Format to File");

            if (fn == null)
                return;

            if (track == null || imageSeries == null || imageSeries.Count == 0)
            {
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowError("Project either has no track or no series of images", "Problem exporting vtf from Images"); });
                return;
            }

            // Only the first series is checked for loaded textures.
            if (imageSeries[0].Textures == null)
            {
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowError("For some reason textures has not been updated.\nPlease enable the Show in 3D field in the imaging series inside the Imaging node in project tree and then try again.", "Problem exporting vtf from Images"); });
                return;
            }

            try
            {
                CompareTheTimesWithTrackTimesAndChangeAccordingly();

                FindTheTotalAmountOfImages();

                // The image copy is started before the track file is written.
                GlobalSingleton.MF_Invoke(delegate { ProgressForm.Start("Copying Renamed Files", "Copying renamed files to new folders", CreateNewFoldersAndImageFiles, true, null, GlobalSingleton.MF); });

                string areaID = GetAreadIDFromProjectSettings();

                using (FileStream stream = File.Create(fn))
                {
                    EFileWriter fileWriter = new EFileWriter(stream, ',');

                    //suggested header
                    fileWriter.WriteOneLineWithTheseElements("DATE", "TIME", "UTM EASTING", "UTM NORTHING", "SENSOR Z", "ROLL", "PITCH", "GYRO", "ALTITUDE", "KP", "NUMBER OF CAMERAS", "AREA ID", "VIDEOSET NAME", "TIME FROM START");

                    var imageTextures = getAllImages();

                    //we need to sort kp ascending - descending cause there is a problem with the CA
                    if (imageTextures.Count >= 2)
                    {
                        imageTextures = SortAscendingKP(imageTextures);
                    }

                    //filter the images according to vtf time from track
                    imageTextures = FilterImagesAccordingToTimeFromTrack(imageTextures);

                    SaveProcedure(imageTextures, fileWriter, areaID);
                }

                GlobalSingleton.MF_Invoke(delegate { EUtil.showFileReadyMessage(fn, "Export of Video track format from images to file has been successful!", true, true); });
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(delegate { EMessageBox.ShowError("Error while trying to export vtf from Images", e.ToString()); });
                GlobalSingleton.MF_Invoke(delegate { ECrashLog.sLogMessage("Error while trying to export vtf from images: " + e.ToString()); });
            }
        }

        /// <summary>
        /// Both ends of the window are inclusive.
        /// </summary>
        private List<ImagingSeries.ImagingTexture> FilterImagesAccordingToTimeFromTrack(List<ImagingSeries.ImagingTexture> allImages)
        {
            List<ImagingSeries.ImagingTexture> result = new List<ImagingSeries.ImagingTexture>();
            foreach (ImagingSeries.ImagingTexture image in allImages)
            {
                if (image.time >= imagesStartTime && image.time <= imagesEndTime)
                {
                    result.Add(image);
                }
            }
            return result;
        }

        /// <summary>
        /// Positions are multiplied by 0.01 before GetKp. OrderBy is a stable sort, so kp values
        /// [5, 2, 5] give the order 1, 0, 2. A new list is returned.
        /// </summary>
        private List<ImagingSeries.ImagingTexture> SortAscendingKP(List<ImagingSeries.ImagingTexture> allImages)
        {
            List<double> kpList = new List<double>();

            for (int i = 0; i < allImages.Count; i++)
            {
                kpList.Add(dataModel.GetKp(new EVector3D(allImages[i].pos.x * 0.01, allImages[i].pos.y * 0.01, allImages[i].pos.z * 0.01)));
            }

            var indexes = kpList
                        .Select((x, i) => new KeyValuePair<double, int>(x, i)) 
                        .OrderBy(x => x.Key) 
                        .Select(x => x.Value) 
                        .ToList(); 

            List<ImagingSeries.ImagingTexture> sortedByKPimages = new List<ImagingSeries.ImagingTexture>();

            for(int i = 0; i<indexes.Count; i++)
            {
                int index = indexes[i];

                sortedByKPimages.Add(allImages[index]);
            }

            return sortedByKPimages;
        }

        /// <summary>
        /// For each image, takes the navigation record at the image's time and writes its columns
        /// in header order. The video set name is the renamed image name without the camera suffix,
        /// and the time from start is a fixed zero.
        /// </summary>
        private void SaveProcedure(List<ImagingSeries.ImagingTexture> allImages, EFileWriter fileWriter, string areaID)
        {
            for (int i = 0; i < allImages.Count; i++)
            {
                DateTime time = allImages[i].time;
                TrackRecord record = track.GetNavRecord(time, true);

                double altitude = 0;
                if (survey != null)
                {
                    // An altitude of 100000 or more is not used and stays 0, as it also does when
                    // there is no survey.
                    var diffAlt  = Math.Abs(record.z - survey.GetBestZ(record.x, record.y, "Average", 100000)) * 0.01;

                    //if we get a very big value then we have a missing survey data
                    if (diffAlt < 100000)
                    {
                        altitude = diffAlt;
                    }
                }

                double kp = 0;
                double kpValue = dataModel.GetKp(new EVector3D(record.x * 0.01, record.y * 0.01, record.z * 0.01));

                // A kp value of 1e+299 or more is not used, so 0 is written.
                if(kpValue < 1e+299)
                {
                    kp = kpValue;
                }

                fileWriter.WriteOneLineWithTheseElements(
                    record.time.ToString("dd.MM.yyyy"),
                    record.time.ToString("HH:mm:ss.fff"),
                    (record.X * 0.01).ToString("F2"),
                    (record.Y * 0.01).ToString("F2"),
                    (record.Z * 0.01).ToString("F2"),
                    (record.m_roll).ToString("F2"),
                    (record.m_pitch).ToString("F2"),
                    (record.m_heading).ToString("F2"),
                    altitude.ToString("F2"),
                    kp.ToString("F5"),
                    numberOfCameras,
                    areaID,
                    RetrieveProperNewNameForTheImage(allImages[i], false),
                    "00:00:00.000"
                    );
            }
        }

        /// <summary>
        /// Counts every texture in every series, including those outside the time window, and adds
        /// to the running total.
        /// </summary>
        private void FindTheTotalAmountOfImages()
        {
            foreach (var series in imageSeries)
            {
                totalAmountOfImages += series.Textures?.Count ?? 0;
            }
        }

        /// <summary>
        /// Returns a single space when the setting is missing or blank, as
        /// GetContractorNumberFromProjectSettings also does.
        /// </summary>
        private string GetAreadIDFromProjectSettings()
        {
            string sAreaID = dataModel?.projectSettings?.exportSettings?.m_sSurveyAreaId;
            if (string.IsNullOrWhiteSpace(sAreaID))
            {
                return " ";
            }
            return sAreaID;
        }

        /// <summary>
        /// Stores threadInfo so the copy loop can report progress and check for cancellation. It
        /// creates VTFData under the project folder and visits one hour per step from the window
        /// start. For example, 10:30 to 12:10 spans 1.67 hours; the ceiling is 2, and i runs 0 to
        /// 2, visiting hours 10, 11 and 12.
        /// </summary>
        private void CreateNewFoldersAndImageFiles(ProgressForm.ThreadInfo threadInfo)
        {
            this.threadInfo = threadInfo;
            ProgressForm form = threadInfo.getForm;
            if (form != null)
                form.bDontThrowExceptions = true;

            string rootPath = projectPath == null ? @"C:\temp\VTFData" : projectPath + @"\VTFData";
            Directory.CreateDirectory(rootPath);

            TimeSpan totalSpanTime = new TimeSpan(Math.Abs(imagesEndTime.Ticks - imagesStartTime.Ticks));
            double hoursDiff = Math.Ceiling(totalSpanTime.TotalHours);

            for (int i = 0; i <= hoursDiff; i++)
            {
                var nextHour = imagesStartTime.AddHours(i);

                // A true result means the user cancelled, so no further folders are made.
                if (CreateSubFoldersPerHourAndPutProperImages(rootPath, nextHour))
                    return;
            }
        }

        private bool CreateSubFoldersPerHourAndPutProperImages(string path, DateTime time)
        {
            int hours = time.Hour;
            int days = time.Day;
            int month = time.Month;
            int year = time.Year;

            // The folder name follows yyyyMMdd_HH and uses the visited time's date and hour.
            string auxPath = path + @"\" + year.ToString("D4") + month.ToString("D2") + days.ToString("D2") + "_" + hours.ToString("D2");
            Directory.CreateDirectory(auxPath);

            if (FillTheSubFolderWithTheProperRenamedImages(auxPath, hours))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gathers, from all series, the textures whose hour of day matches and whose time lies
        /// inside the window, then copies each one with its new name. Returns true only on
        /// cancellation.
        /// </summary>
        private bool FillTheSubFolderWithTheProperRenamedImages(string destinationPath, int hour)
        {
            List<ImagingSeries.ImagingTexture> usedSeries = new List<ImagingSeries.ImagingTexture>();

            foreach (var s in imageSeries)
            {
                var allTextures = s?.Textures?.Where(tex => tex.time.Hour == hour && tex.time <= imagesEndTime && tex.time >= imagesStartTime)?.ToList();
                if (allTextures != null)
                {
                    usedSeries.AddRange(allTextures);
                }
            }

            if (usedSeries.Count > 0)
            {
                foreach (var texture in usedSeries)
                {
                    if (threadInfo.IsCanceld)
                        return true;

                    // Progress is reported before the counter is incremented, so it shows the
                    // images already done.
                    threadInfo.onProgress(countProcessedImages / totalAmountOfImages, "Copying");

                    string filepath = texture.fn;

                    string wholePath = Path.GetDirectoryName(filepath);

                    string filenameNoExtension = Path.GetFileNameWithoutExtension(filepath);
                    string extension = Path.GetExtension(filepath);


                    string newFilenameNoExtension = RetrieveProperNewNameForTheImage(texture);

                    string newFileName = newFilenameNoExtension + extension;
                    string newFilePath = destinationPath + @"\" + newFileName;

                    // An existing target is left as is, so running the export again skips files
                    // already copied.
                    if (!File.Exists(newFilePath))
                    {
                        File.Copy(filepath, newFilePath);
                    }

                    // A .jgw file with the same base name next to the image is copied under the
                    // new base name too.
                    string textFilePath = wholePath + @"\" + filenameNoExtension + ".jgw";
                    if (File.Exists(textFilePath))
                    {
                        string textFileNewName = newFilenameNoExtension + ".jgw";
                        string textFileNewPath = destinationPath + @"\" + textFileNewName;

                        if (!File.Exists(textFileNewPath))
                        {
                            File.Copy(textFilePath, textFileNewPath);
                        }
                    }

                    countProcessedImages++;
                }
            }

            return false;
        }
        private string RetrieveProperNewNameForTheImage(ImagingSeries.ImagingTexture texture, bool withCAMinfo = true)
        {
            DateTime time = texture.time;

            string newFilenameNoExtension = GetContractorNumberFromProjectSettings();
            newFilenameNoExtension += "_";
            newFilenameNoExtension += time.Year.ToString("D4");
            newFilenameNoExtension += time.Month.ToString("D2");
            newFilenameNoExtension += time.Day.ToString("D2");
            newFilenameNoExtension += time.Hour.ToString("D2");
            newFilenameNoExtension += time.Minute.ToString("D2");
            newFilenameNoExtension += time.Second.ToString("D2");
            newFilenameNoExtension += time.Millisecond.ToString("D3");
            if (withCAMinfo)
            {
                newFilenameNoExtension += "@";
                newFilenameNoExtension += "CAM2";
            }

            return newFilenameNoExtension;
        }

        private string GetContractorNumberFromProjectSettings()
        {
            string sContractNo = dataModel?.projectSettings?.exportSettings?.m_sContractNumber;
            if (string.IsNullOrWhiteSpace(sContractNo))
            {
                return " ";
            }
            return sContractNo;
        }

        /// <summary>
        /// Widens the window to the earliest t0 and the latest t1 across all series.
        /// </summary>
        private void FindImagesStartEndTime()
        {
            foreach (ImagingSeries s in imageSeries)
            {
                DateTime t0 = s.t0;
                DateTime t1 = s.t1;
                if (t0 < imagesStartTime)
                {
                    imagesStartTime = t0;
                }
                if (t1 > imagesEndTime)
                {
                    imagesEndTime = t1;
                }
            }
        }

        /// <summary>
        /// Narrows the window to the track's start and end times.
        /// </summary>
        private void CompareTheTimesWithTrackTimesAndChangeAccordingly()
        {
            if (imagesStartTime < trackStartTime)
            {
                imagesStartTime = trackStartTime;
            }
            if (imagesEndTime > trackEndTime)
            {
                imagesEndTime = trackEndTime;
            }
        }

        /// <summary>
        /// Series with null textures are skipped.
        /// </summary>
        private List<ImagingSeries.ImagingTexture> getAllImages()
        {
            List<ImagingSeries.ImagingTexture> retList = new List<ImagingSeries.ImagingTexture>();
            foreach (ImagingSeries s in imageSeries)
            {
                var textures = s.Textures;
                if (textures != null)
                {
                    retList.AddRange(textures);
                }
            }
            return retList;
        }
    }
}
