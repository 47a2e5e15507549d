/*
 * Imports a delimited text point cloud into a DatabasePipeline, doing all of the work within the
 * constructor. Columns come from one of two sources. An ImportTemplate gives 1-based column
 * numbers, a header line count, separator options, per-axis commands and whether the data is
 * geographic. Without a template, the separator and attribute names are guessed from the first
 * data line, with x, y and z in the first three columns. The file is then read twice, first for
 * evenly spaced overview points and then for the rest, and values pass through a fixed-size buffer
 * that is flushed as records after transform2m. Geographic templates turn each coordinate pair
 * into easting and northing before the template commands are applied.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using Alvetro.MGeodesy;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace NaviModel.Pointcloud.Database.Loaders
{
    public class XYZLoader
    {
        /// <summary>
        /// Number of attributes besides x, y and z. The parse loops stop reading a line after 3 +
        /// attributesAmount numeric values.
        /// </summary>
        protected int attributesAmount = 0;

        protected string filepath = "";

        /// <summary>
        /// Chosen by GetAttributesInfo: from the template's options when there is a template,
        /// otherwise by FindTheCorrectSeparator.
        /// </summary>
        private char separator = ' ';
        private string pattern = @"\s*[\s*,*\t*]\s*";

        /// <summary>
        /// Without a template these stay 0, 1 and 2 and are not read. With a template they hold its
        /// 1-based column numbers, which is why the parse loops compare against xIdx - 1.
        /// </summary>
        private int xIdx = 0;
        private int yIdx = 1;
        private int zIdx = 2;
        /// <summary>
        /// 1-based column numbers of template-mapped attributes other than x, y and z, in ascending
        /// order as taken from the sorted keys.
        /// </summary>
        private List<int> attributeColumns = new List<int>();

        private ulong step = DatabaseManager.overviewStep;
        private int srcID;
        /// <summary>
        /// Leading lines skipped before parsing: either the template's HeaderLines, or the comment,
        /// blank and name lines counted by GetFirstLineOfData.
        /// </summary>
        private int headerInfo = 0;

        private Alvetro.Common.PointCloud.DatabasePipeline pcDatabase;
        private Alvetro.Common.BasicStructure.AttributesInfo attributesInfo;

        protected CancellationTokenSource cancelToken;
        private DatabaseManager.ImportTemplate template;
        private Alvetro.Common.Utils.SourceTransform transform;
        /// <summary>
        /// Used only for geographic templates. It comes from the current data model, or is the
        /// default when there is none.
        /// </summary>
        private Alvetro.MGeodesy.SimpleGeodesy geodesy;

        /// <summary>
        /// Leaves every field at its default and starts no import; cancelToken stays null, which
        /// the parse loops accept.
        /// </summary>
        protected XYZLoader()
        {

        }

        /// <summary>
        /// template must be stored before GetAttributesInfo, which reads it and sets the separator,
        /// header count and column numbers used by parsing. The pipeline is started with the
        /// resulting attributes, and the source is stored before TraversePointRecords because each
        /// record carries srcID. A missing or malformed file still starts the pipeline, with an
        /// empty attribute set.
        /// </summary>
        public XYZLoader(string filepath, string pcName, Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, Alvetro.Common.Utils.SourceTransform transform, progressCallback cb, DatabaseManager.ImportTemplate template = null)
        {
            geodesy = (GlobalSingleton.DataModel == null) ? SimpleGeodesy.DefaultGeodesy() : GlobalSingleton.DataModel.GetGeodesy();

            this.transform = transform ?? Alvetro.Utils.EUtil.GetImportTransformFromProjectUnitToMeter();

            this.filepath = filepath;
            this.pcDatabase = pcDatabase;

            this.template = template;
            attributesInfo = GetAttributesInfo();
            attributesAmount = attributesInfo.Attributes_Excl_XYZ.Count;

            this.cancelToken = pcDatabase.GetCancellationToken;

            pcDatabase.ExecutePipeline(attributesInfo, (state, message, progress) =>
            {
                DatabaseManager.UpdateProgress(state, message, progress, cb);
            });
            pcDatabase.AddProviderSource(this);
            pcDatabase.StoreSource(pcName, out srcID);
            TraversePointRecords();
        }

        /// <summary>
        /// Runs both passes over the same line sequence, then calls onDone, also after a
        /// cancellation.
        /// </summary>
        private void TraversePointRecords()
        {
            if (!File.Exists(filepath))
            {
                GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("File " + filepath + " not existing"); });
            }

            IEnumerable<string> allLines = File.ReadLines(filepath);

            ParseOverviewPoints(allLines);
            ParseRemainingPoints(allLines);

            pcDatabase.onDone(this);
        }

        /// <summary>
        /// Skips the header lines, chooses geographic or planar parsing, and flushes whatever the
        /// chosen loop leaves in the buffer. Each pass gets a fresh buffer.
        /// </summary>
        protected void ParsePoints(IEnumerable<string> allLines, bool parseOverview)
        {

            IEnumerable<string> linesToParse = allLines.Skip(headerInfo);

            LoaderPointsBuffer pb = new LoaderPointsBuffer(800, attributesAmount);

            if (CheckIfValuesLatLot())
            {
                ParseLatLotValues(parseOverview, linesToParse, pb);
            }
            else
            {
                ParseEastingNorthingValues(parseOverview, linesToParse, pb);
            }

            if (pb.Counter > 0)
            {
                AddRecordsInBuffer(pb);
            }
        }

        /// <summary>
        /// Per line: numeric pieces are routed by column, the x- and y-column values are kept until
        /// the line ends and then converted together, and z and attributes are stored directly.
        /// </summary>
        private void ParseLatLotValues(bool parseOverview, IEnumerable<string> linesToParse, LoaderPointsBuffer pb)
        {
            ulong processed = 0;
            foreach (string line in linesToParse)
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    break;
                }


                bool isFirst = processed % step == 0;//if is first then divided by step will be remaindless
                processed++;
                if (parseOverview ^ isFirst) continue;// skip when in priority more and (not first and remainder of step) 
                                                      //or when not in priority and is not first and remainder of step

                string[] pieces = line.Split(separator);
                // Runs of spaces create empty pieces. When there are more than 3 +
                // attributesAmount pieces and the separator is whitespace or a comma, the line is
                // re-split with the regex. For "1  2 3" with no attributes, the space split gives
                // 4 pieces and the regex split gives 3.
                if (pieces.Length - 3 > attributesAmount && (char.IsWhiteSpace(separator) || separator == ','))
                {
                    pieces = Regex.Split(line.Trim(), pattern);
                }

                // Lines with fewer than three pieces are skipped, though they already counted
                // toward processed.
                if (pieces.Length < 3)
                {
                    continue;
                }

                bool ok = true;

                // Clears the slot so a coordinate missing from this line is stored as 0 rather
                // than a value left by an earlier line.
                pb.XArray[pb.Counter] = 0;
                pb.YArray[pb.Counter] = 0;
                pb.ZArray[pb.Counter] = 0;

                int realAtt = 0;

                double lat = 0;
                double lon = 0;

                for (int i = 0; i < pieces.Length; i++)
                {
                    // realAtt counts only parsed numbers, not empty or date pieces. With two
                    // attributes, a sixth number on the line is ignored.
                    if (realAtt - 3 >= attributesAmount)
                    {
                        break;
                    }
                    // With a template, only mapped columns are read; i is 0-based while template
                    // columns are 1-based.
                    if (template != null && i != xIdx - 1 && i != yIdx - 1 && i != zIdx - 1 && !attributeColumns.Contains(i + 1))
                    {
                        continue;
                    }
                    string piece = pieces[i];
                    if (string.IsNullOrWhiteSpace(piece))
                    {
                        continue;
                    }
                    double value;

                    // In the invariant culture this accepts "1.5E3", and also "1,234" as 1234 when
                    // the separator is not a comma.
                    bool parsed = double.TryParse(piece, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value);

                    if (parsed)
                    {
                        if (template == null)
                        {
                            if (i == 0)
                            {
                                lat = value;
                            }
                            else if (i == 1)
                            {
                                lon = value;
                            }
                            else if (i == 2)
                            {
                                EVector2D v = geodesy.LonLat2EN_m(new EVector2D(lat, lon));
                                pb.XArray[pb.Counter] = v.x;
                                pb.YArray[pb.Counter] = v.y;
                                pb.ZArray[pb.Counter] = value;
                            }
                            else
                            {
                                pb.AttributesArray[pb.Counter][i - 3] = value;
                            }
                        }
                        else
                        {
                            // The x- and y-column values are only held here, because both are
                            // needed before the conversion after the loop.
                            if (i == xIdx - 1)
                            {
                                lat = value;
                            }
                            else if (i == yIdx - 1)
                            {
                                lon = value;
                            }
                            else if (i == zIdx - 1)
                            {
                                bool changedZ;
                                // ValueAndCommandToNumber applies the template's entry for the
                                // axis. Its result is used only when it reports a change;
                                // otherwise the raw value is kept.
                                double z = template.ValueAndCommandToNumber(value, template.Z, out changedZ);

                                pb.ZArray[pb.Counter] = changedZ ? z : value;
                            }
                            else
                            {
                                // Each mapped column fills the attribute slot of its column position.
                                pb.AttributesArray[pb.Counter][attributeColumns.IndexOf(i + 1)] = value;
                            }
                        }
                    }
                    else
                    {
                        // A piece that parses as a DateTime in the current culture is skipped
                        // without counting toward realAtt. Any other non-numeric piece rejects the
                        // line.
                        DateTime dt;
                        if (DateTime.TryParse(piece, out dt))
                        {
                            continue;
                        }
                        ok = false;
                        break;
                    }
                    realAtt++;
                }
                if (ok && template != null)
                {
                    // The (x-column, y-column) pair goes through geodesy.LonLat2EN_m and then
                    // through the template's X and Y entries. This happens only for accepted
                    // lines.
                    EVector2D v = geodesy.LonLat2EN_m(new EVector2D(lat, lon));
                    bool changedX;
                    double x = template.ValueAndCommandToNumber(v.x, template.X, out changedX);

                    bool changedY;
                    double y = template.ValueAndCommandToNumber(v.y, template.Y, out changedY);

                    pb.XArray[pb.Counter] = changedX ? x : v.x;
                    pb.YArray[pb.Counter] = changedY ? y : v.y;
                }
                // Only accepted lines advance Counter, so a rejected line's slot is reused. A full
                // buffer is flushed and refilled from slot 0.
                if (ok)
                {
                    pb.Counter++;
                    if (pb.Counter >= pb.Capacity)
                    {
                        AddRecordsInBuffer(pb);
                        pb.Counter = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Planar counterpart of ParseLatLotValues, with the same line selection, splitting, value
        /// limit and rejection rules. Without a template, columns 0, 1 and 2 are x, y and z, and
        /// column 3 onward fills attribute slot i - 3. With a template, each axis value goes
        /// through its template entry as soon as it is read.
        /// </summary>
        private void ParseEastingNorthingValues(bool parseOverview, IEnumerable<string> linesToParse, LoaderPointsBuffer pb)
        {
            ulong processed = 0;

            foreach (string line in linesToParse)
            {
                if (cancelToken != null && cancelToken.IsCancellationRequested)
                {
                    break;
                }


                bool isFirst = processed % step == 0;//if is first then divided by step will be remaindless
                processed++;
                if (parseOverview ^ isFirst) continue;// skip when in priority more and (not first and remainder of step) 
                                                      //or when not in priority and is not first and remainder of step

                string[] pieces = line.Split(separator);
                if (pieces.Length - 3 > attributesAmount && (char.IsWhiteSpace(separator) || separator == ','))
                {
                    pieces = Regex.Split(line.Trim(), pattern);
                }

                if (pieces.Length < 3)
                {
                    continue;
                }

                bool ok = true;

                pb.XArray[pb.Counter] = 0;
                pb.YArray[pb.Counter] = 0;
                pb.ZArray[pb.Counter] = 0;

                int realAtt = 0;

                for (int i = 0; i < pieces.Length; i++)
                {
                    if (realAtt - 3 >= attributesAmount)
                    {
                        break;
                    }
                    if (template != null && i != xIdx - 1 && i != yIdx - 1 && i != zIdx - 1 && !attributeColumns.Contains(i + 1))
                    {
                        continue;
                    }
                    string piece = pieces[i];
                    if (string.IsNullOrWhiteSpace(piece))
                    {
                        continue;
                    }
                    double value;

                    bool parsed = double.TryParse(piece, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value);

                    if (parsed)
                    {
                        if (template == null)
                        {
                            if (i == 0)
                            {
                                pb.XArray[pb.Counter] = value;
                            }
                            else if (i == 1)
                            {
                                pb.YArray[pb.Counter] = value;
                            }
                            else if (i == 2)
                            {
                                pb.ZArray[pb.Counter] = value;
                            }
                            else
                            {
                                // Slot is the raw column position minus 3, so empty pieces before
                                // it still shift the slot.
                                pb.AttributesArray[pb.Counter][i - 3] = value;
                            }
                        }
                        else
                        {
                            if (i == xIdx - 1)
                            {
                                bool changedX;
                                double x = template.ValueAndCommandToNumber(value, template.X, out changedX);
                                pb.XArray[pb.Counter] = changedX ? x : value;
                            }
                            else if (i == yIdx - 1)
                            {
                                bool changedY;
                                double y = template.ValueAndCommandToNumber(value, template.Y, out changedY);
                                pb.YArray[pb.Counter] = changedY ? y : value;
                            }
                            else if (i == zIdx - 1)
                            {
                                bool changedZ;
                                double z = template.ValueAndCommandToNumber(value, template.Z, out changedZ);
                                pb.ZArray[pb.Counter] = changedZ ? z : value;
                            }
                            else
                            {
                                pb.AttributesArray[pb.Counter][attributeColumns.IndexOf(i + 1)] = value;
                            }
                        }
                    }
                    else
                    {
                        DateTime dt;
                        if (DateTime.TryParse(piece, out dt))
                        {
                            continue;
                        }
                        ok = false;
                        break;
                    }
                    realAtt++;
                }
                if (ok)
                {
                    pb.Counter++;
                    if (pb.Counter >= pb.Capacity)
                    {
                        AddRecordsInBuffer(pb);
                        pb.Counter = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Geographic parsing is chosen only when a template marks the data as geographic; files
        /// without a template are always parsed as planar.
        /// </summary>
        private bool CheckIfValuesLatLot()
        {
            if (template != null && template.IsGeographic)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves the first Counter rows into records that share one AttributesBuffer sized to the
        /// batch, each pointing at row i. All three coordinates go through transform2m before the
        /// record is made. Being virtual, this method may be replaced by a derived loader.
        /// </summary>
        protected virtual void AddRecordsInBuffer(LoaderPointsBuffer pb)
        {
            Alvetro.Common.BasicStructure.AttributesBuffer buffer = new Alvetro.Common.BasicStructure.AttributesBuffer(pb.Counter, attributesInfo);

            for (int i = 0; i < pb.Counter; i++)
            {
                this.transform.transform2m(pb.XArray[i], pb.YArray[i], pb.ZArray[i], out double x, out double y, out double z);
                Alvetro.Common.BasicStructure.DatabaseRecord ps = new DatabaseRecord(x, y, z, buffer, i);
                ps.sourceID = srcID;

                for (int a = 0; a < attributesInfo.Attributes_Excl_XYZ.Count; a++)
                {
                    // this function will convert the value stored in attributes array to the value type of the associated attribute.
                    attributesInfo.Attributes_Excl_XYZ[a].SetValueAsDouble(ps, pb.AttributesArray[i][a]);
                }
                pcDatabase.AddRecords(ps, true);
            }
        }

        // This method will parse points that are present inside the overviewDB
        void ParseOverviewPoints(IEnumerable<string> allLines)
        {
            ParsePoints(allLines, true);
        }

        // This method will parse points that are NOT present inside the overviewDB
        void ParseRemainingPoints(IEnumerable<string> allLines)
        {
            ParsePoints(allLines, false);
        }

        /// <summary>
        /// Builds the attribute set and, as side effects, fixes headerInfo, separator, the x/y/z
        /// column numbers and attributeColumns, so it must run before any parsing. A missing file,
        /// a first line with fewer than three values, unset x/y/z columns or an exception is
        /// logged, and an AttributesInfo of whatever was gathered is returned; it is empty in the
        /// first three cases.
        /// </summary>
        protected AttributesInfo GetAttributesInfo()
        {
            List<EAttribute> attributes = new List<EAttribute>();
            if (!File.Exists(filepath))
            {
                GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Filepath " + filepath + " does not exist."); });
                return new AttributesInfo(attributes);
            }
            try
            {
                if (template == null)// XYZ Lat Lon
                {
                    // The first data line gives both the header count and the sample used for the
                    // separator and attribute names.
                    string firstLine = GetFirstLineOfData(ref headerInfo);

                    string[] pieces = firstLine.Split(separator);
                    pieces = FindTheCorrectSeparator(firstLine, pieces);
                    if (pieces.Length < 3)
                    {
                        GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Pointcloud " + filepath + " had its first line with less than 3 values"); });
                        return new AttributesInfo(attributes);
                    }

                    attributes = ExtractAttributesFromXYZ(pieces);
                }
                else
                {
                    string xColumn = template.X;
                    string yColumn = template.Y;
                    string zColumn = template.Z;
                    string redColumn = template.Red;
                    string greenColumn = template.Green;
                    string blueColumn = template.Blue;
                    string intensityColumn = template.Intensity;
                    string cpColumn = template.CP;
                    string methaneColumn = template.Methane;

                    // The template's header count replaces comment detection, but the separator
                    // still comes from sampling the first data line.
                    headerInfo = template.HeaderLines;
                    separator = GetSeparatorFromTemplate(template);

                    if (!template.IsSet(xColumn) || !template.IsSet(yColumn) || !template.IsSet(zColumn))
                    {
                        GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("X, Y, Z columns have not been set."); });
                        return new AttributesInfo(attributes);
                    }
                    int redIdx = -1;
                    int greenIdx = -1;
                    int blueIdx = -1;
                    int intensityIdx = -1;
                    int cpIdx = -1;
                    int methaneIdx = -1;

                    // Keyed by column number so the attributes come out in column order. Add
                    // throws on a repeated column, such as red and intensity both on column 4; the
                    // catch below logs it and an empty list is returned.
                    SortedDictionary<int, EAttribute> sortedAttributes = new SortedDictionary<int, EAttribute>();

                    if (template.IsSet(xColumn))
                    {
                        xIdx = template.GetValue(xColumn);
                        sortedAttributes.Add(xIdx, new EAttributeDouble(AttributesInfo.x));
                    }

                    if (template.IsSet(yColumn))
                    {
                        yIdx = template.GetValue(yColumn);
                        sortedAttributes.Add(yIdx, new EAttributeDouble(AttributesInfo.y));
                    }

                    if (template.IsSet(zColumn))
                    {
                        zIdx = template.GetValue(zColumn);
                        sortedAttributes.Add(zIdx, new EAttributeDouble(AttributesInfo.z));
                    }

                    if (template.IsSet(redColumn))
                    {
                        redIdx = template.GetValue(redColumn);
                        sortedAttributes.Add(redIdx, new EAttributeDouble(AttributesInfo.red));
                    }

                    if (template.IsSet(greenColumn))
                    {
                        greenIdx = template.GetValue(greenColumn);
                        sortedAttributes.Add(greenIdx, new EAttributeDouble(AttributesInfo.green));
                    }

                    if (template.IsSet(blueColumn))
                    {
                        blueIdx = template.GetValue(blueColumn);
                        sortedAttributes.Add(blueIdx, new EAttributeDouble(AttributesInfo.blue));
                    }

                    if (template.IsSet(intensityColumn))
                    {
                        intensityIdx = template.GetValue(intensityColumn);
                        sortedAttributes.Add(intensityIdx, new EAttributeDouble(AttributesInfo.intensity));
                    }

                    if (template.IsSet(cpColumn))
                    {
                        cpIdx = template.GetValue(cpColumn);
                        sortedAttributes.Add(cpIdx, new EAttributeDouble("cp"));
                    }

                    if (template.IsSet(methaneColumn))
                    {
                        methaneIdx = template.GetValue(methaneColumn);
                        sortedAttributes.Add(methaneIdx, new EAttributeDouble("methane"));
                    }

                    attributes.AddRange(sortedAttributes.Values);
                    // Keeps only the non-coordinate columns; the keys stay ascending.
                    attributeColumns = sortedAttributes.Keys.Where(k => k != xIdx && k != yIdx && k != zIdx).ToList();
                    return new AttributesInfo(attributes);
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Failed to read " + filepath + " pointcloud file with this error message: " + e.Message); });
            }
            return new AttributesInfo(attributes);
        }

        /// <summary>
        /// Tries the enabled options in order (space, tab, then each custom character) and returns
        /// the first that splits the first data line into at least three pieces, falling back to a
        /// space. For "1;2;3" with Space on and Characters ";", the space split gives one piece and
        /// ';' gives three, so ';' is chosen. The header count found while reading the line is
        /// discarded.
        /// </summary>
        private char GetSeparatorFromTemplate(DatabaseManager.ImportTemplate template)
        {
            int tmp = 0;
            string firstLine = GetFirstLineOfData(ref tmp);

            if (template.Space)
            {
                char separator = ' ';
                if (firstLine.Split(separator).Length >= 3)
                {
                    return separator;
                }
            }
            if (template.Tab)
            {
                char separator = '\t';
                if (firstLine.Split(separator).Length >= 3)
                {
                    return separator;
                }
            }

            string custom = template.Characters;
            if (!string.IsNullOrEmpty(custom))
            {
                foreach (char c in custom)
                {
                    char separator = c;
                    if (firstLine.Split(separator).Length >= 3)
                    {
                        return separator;
                    }
                }
            }

            return ' ';
        }

        /// <summary>
        /// Returns the first line that is neither blank nor contains '#', counting the skipped
        /// lines in headerInfo. A returned line with any letter also counts as header, as it holds
        /// names, and is still returned so names can be read from it. For the lines "# scan", "x y
        /// z intensity", "1 2 3 4", headerInfo ends at 2 and "x y z intensity" is returned.
        /// </summary>
        private string GetFirstLineOfData(ref int headerInfo)
        {
            headerInfo = 0;
            string result = "";
            foreach (string line in File.ReadLines(filepath))
            {
                if (line.Contains("#") || string.IsNullOrWhiteSpace(line))
                {
                    headerInfo++;
                    continue;
                }

                if (line.Any(char.IsLetter))
                {
                    headerInfo++;
                }
                result = line;
                break;
            }
            return result;
        }

        /// <summary>
        /// Extracts attributes from XYZ given pieces
        /// </summary>
        public List<EAttribute> ExtractAttributesFromXYZ(string[] pieces)
        {
            // Empty pieces are dropped first, so the first three remaining pieces are taken as x,
            // y and z and skipped.
            List<string> pieceTrimmed = RemovePossibleEmptyElements(pieces);
            List<EAttribute> att = new List<EAttribute>();

            string type = "unknown#";
            int unnamedIndex = 1;

            for (int i = 0; i < pieceTrimmed.Count; i++)
            {
                if (i == 0 || i == 1 || i == 2)
                {
                    continue;
                }
                string piece = pieceTrimmed[i];
                if (string.IsNullOrWhiteSpace(piece))
                {
                    continue;
                }
                double value;
                bool parsed = double.TryParse(piece, NumberStyles.Number, CultureInfo.InvariantCulture, out value);

                // A non-numeric piece becomes a name, lowercased and with spaces turned into
                // underscores; a name already present is not added again. A numeric piece gets a
                // generated name: "1 2 3 40 7" yields unknown#1 and unknown#2, while "x y z
                // Intensity" yields intensity.
                if (!parsed)
                {
                    piece = piece.Replace(" ", "_").ToLower();
                    if (!att.Exists(x => x.name == piece))
                    {
                        att.Add(new EAttributeFloat(piece));
                    }
                    continue;
                }


                // no name so far
                att.Add(new EAttributeFloat(type + unnamedIndex.ToString()));
                unnamedIndex++;
            }

            return att;
        }
        /// <summary>
        /// Keeps only non-blank pieces, so runs of separators add no extra columns here.
        /// </summary>
        private static List<string> RemovePossibleEmptyElements(string[] pieces)
        {
            List<string> pieceTrimmed = new List<string>();
            foreach (string piece in pieces)
            {
                if (!string.IsNullOrWhiteSpace(piece))
                {
                    pieceTrimmed.Add(piece);
                }
            }
            return pieceTrimmed;
        }

        /// <summary>
        /// Only while the current split has fewer than three pieces does it try tab, then comma,
        /// then semicolon. The field separator is left on the last one tried, and parsing then uses
        /// it. For "1,2,3", the space and tab splits each give one piece and the comma split gives
        /// three, so separator becomes ','. If all fail, fewer than three pieces come back and the
        /// caller logs the line.
        /// </summary>
        private string[] FindTheCorrectSeparator(string firstLine, string[] pieces)
        {
            if (pieces.Length < 3)
            {
                // perhaps tabulator?
                separator = '\t';
                pieces = firstLine.Split(separator);
            }
            if (pieces.Length < 3)
            {
                // perhaps comma?
                separator = ',';
                pieces = firstLine.Split(separator);
            }
            if (pieces.Length < 3)
            {
                // perhaps semicolon?
                separator = ';';
                pieces = firstLine.Split(separator);
            }

            return pieces;
        }
    }
}
