/*
 * Loads an ASCII PLY point cloud into a DatabasePipeline, doing all of the work inside the
 * constructor. The header is read first to get the vertex count, the properties that become the
 * attribute set, and the number of lines to skip. A binary file is reported through progress and
 * never starts the pipeline. The data lines are then read twice: once for the evenly spaced
 * overview points and once for the rest. Parsed values collect in a fixed-size buffer that is
 * flushed as database records, and the pipeline is told the source is done only after both passes.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace NaviModel.Pointcloud.Database.Loaders
{
    public class PLYLoader
    {
        private string filepath = "";

        private char separator = ' ';
        /// <summary>
        /// Fallback split for lines with more pieces than expected: it splits on one whitespace,
        /// comma, tab or asterisk character together with any whitespace around it, so "1,  2"
        /// gives two pieces.
        /// </summary>
        private string pattern = @"\s*[\s*,*\t*]\s*";

        /// <summary>
        /// Data columns 0, 1 and 2 are always read as x, y and z, whatever order the header lists
        /// the properties in.
        /// </summary>
        private int xIdx = 0;
        private int yIdx = 1;
        private int zIdx = 2;
        /// <summary>
        /// Number of attributes besides x, y and z. It sizes each buffer row and is set only after
        /// the header has been parsed.
        /// </summary>
        private int attributesAmount = 0;

        /// <summary>
        /// Every step-th vertex goes to the overview pass; all the others go to the second pass.
        /// </summary>
        private ulong step = DatabaseManager.overviewStep;
        private int srcID;
        /// <summary>
        /// Lines before the first vertex line, as counted by ParseHeader; ParsePoints skips exactly
        /// this many.
        /// </summary>
        private int headerLines = 0;

        private Alvetro.Common.PointCloud.DatabasePipeline pcDatabase;
        private Alvetro.Common.BasicStructure.AttributesInfo attributesInfo;

        /// <summary>
        /// Taken from the pipeline and checked on each line, so a cancellation ends both passes
        /// early.
        /// </summary>
        private CancellationTokenSource cancelToken;
        private Alvetro.Common.Utils.SourceTransform transform;

        /// <summary>
        /// Does the whole import synchronously. The header is read with its own reader, which is
        /// closed before the file is read again by path. On a non-ASCII file, progress is reported
        /// with -1 and the method returns before ExecutePipeline, so no source is stored and onDone
        /// is not called. A null transform falls back to the project-unit-to-meter import
        /// transform, of which only zscale is used later.
        /// </summary>
        public PLYLoader(string filepath, string pcName, Alvetro.Common.PointCloud.DatabasePipeline pcDatabase, Alvetro.Common.Utils.SourceTransform transform, progressCallback cb)
        {
            this.transform = transform ?? Alvetro.Utils.EUtil.GetImportTransformFromProjectUnitToMeter();

            this.filepath = filepath;
            this.pcDatabase = pcDatabase;

            this.cancelToken = pcDatabase.GetCancellationToken;

            int verticesAmount;

            using (StreamReader sr = new StreamReader(filepath))
            {
                bool ok = ParseHeader(sr, out verticesAmount, out attributesInfo, out headerLines);
                if (!ok)
                {
                    DatabaseManager.UpdateProgress("", "Cannot load " + filepath + " because it is not in ASCII format.\n", -1, null);
                    return;
                }
            }
            // The pipeline must be running and the source stored before the traversal, because
            // each record carries srcID and is handed to the pipeline.
            pcDatabase.ExecutePipeline(attributesInfo, (state, message, progress) =>
            {
                DatabaseManager.UpdateProgress(state, message, progress, cb);
            });
            pcDatabase.AddProviderSource(this);
            pcDatabase.StoreSource(pcName, out srcID);
            // Must be set before TraversePoints, since ParsePoints sizes its buffer rows with it.
            attributesAmount = attributesInfo.Attributes_Excl_XYZ.Count;
            TraversePoints(verticesAmount);
        }

        /// <summary>
        /// Runs the overview pass and then the remaining pass over the same lazily read line
        /// sequence, so the file is enumerated twice. onDone is signalled after both passes, also
        /// when a cancellation ended them.
        /// </summary>
        void TraversePoints(int verticesAmount)
        {
            if (!File.Exists(filepath))
            {
                GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("File " + filepath + " not existing"); });
            }

            IEnumerable<string> allLines = File.ReadLines(filepath);

            ParseOverviewPoints(allLines, verticesAmount);
            ParseRemainingPoints(allLines, verticesAmount);

            pcDatabase.onDone(this);
        }

        /// <summary>
        /// count tracks header lines skipped. amount tracks vertex lines consumed by either pass,
        /// so the loop stops at the header's vertex count; a count of 0 loads nothing. processed
        /// drives the overview selection.
        /// </summary>
        void ParsePoints(IEnumerable<string> allLines, int verticesAmount, bool parseOverview)
        {
            int count = 0;
            ulong processed = 0;
            int amount = 0;

            LoaderPointsBuffer pb = new LoaderPointsBuffer(800, attributesAmount);

            foreach (string lin in allLines)
            {
                string line = lin.Trim();
                if (amount >= verticesAmount)
                {
                    break;
                }
                if (count < headerLines)
                {
                    count++;
                    continue;
                }
                if (cancelToken.IsCancellationRequested)
                {
                    break;
                }
                // A vertex belongs to the overview when processed is a multiple of step. With a
                // step of 4, the overview pass parses vertices 0, 4 and 8, and the second pass
                // parses the rest. Skipped lines still advance processed and amount so both passes
                // number the vertices alike.
                if (parseOverview ^ (processed == 0 || processed % step == 0))
                {
                    amount++;
                    processed++;
                    continue;
                }

                string[] pieces = line.Split(separator);
                // Runs of spaces or comma-separated values produce more pieces than attributes, so
                // the line is re-split with the regex.
                if (pieces.Length > attributesAmount)
                {
                    pieces = Regex.Split(line.Trim(), pattern);
                }

                // A line with fewer than three pieces is ignored and does not count as a vertex.
                if (pieces.Length < 3)
                {
                    count++;
                    continue;
                }

                bool ok = true;
                int realAtt = 0;

                // Each numeric piece goes to x, y or z by its position, and later pieces fill the
                // attribute slots in order. Empty pieces are skipped but still take a position.
                for (int i = 0; i < pieces.Length; i++)
                {
                    string piece = pieces[i];
                    if (string.IsNullOrWhiteSpace(piece))
                    {
                        continue;
                    }
                    double value;

                    bool parsed = double.TryParse(piece, NumberStyles.Number, CultureInfo.InvariantCulture, out value);

                    if (parsed)
                    {
                        if (i == xIdx)
                        {
                            pb.XArray[pb.Counter] = value;
                        }
                        else if (i == yIdx)
                        {
                            pb.YArray[pb.Counter] = value;
                        }
                        else if (i == zIdx)
                        {
                            pb.ZArray[pb.Counter] = value;
                        }
                        else
                        {
                            pb.AttributesArray[pb.Counter][realAtt++] = value;
                        }
                    }
                    else
                    {
                        // One unparsable piece rejects the line. Counter, processed and amount are
                        // not advanced, so the next line reuses this slot.
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    processed++;
                    pb.Counter++;
                    // Flushes a full buffer as records and refills it from slot 0.
                    if (pb.Counter >= pb.Capacity)
                    {
                        AddRecordsInBuffer(pb, transform.zscale);
                        pb.Counter = 0;
                    }
                    count++;
                    amount++;
                }
            }
            // Flushes the last, partial batch.
            if (pb.Counter > 0)
            {
                AddRecordsInBuffer(pb, transform.zscale);
            }
        }

        /// <summary>
        /// Turns the first Counter rows into records that share one AttributesBuffer sized to the
        /// batch, each record pointing at its row i. Only z is scaled, by the transform's zscale; x
        /// and y are stored as read.
        /// </summary>
        private void AddRecordsInBuffer(LoaderPointsBuffer pb, double zscale)
        {
            Alvetro.Common.BasicStructure.AttributesBuffer buffer = new Alvetro.Common.BasicStructure.AttributesBuffer(pb.Counter, attributesInfo);

            for (int i = 0; i < pb.Counter; i++)
            {
                Alvetro.Common.BasicStructure.DatabaseRecord ps = new DatabaseRecord(pb.XArray[i], pb.YArray[i], pb.ZArray[i] * zscale, buffer, i);
                ps.sourceID = srcID;

                for (int a = 0; a < attributesInfo.Attributes_Excl_XYZ.Count; a++)
                {
                    // this function will convert the value stored in attributes array to the value type of the associated attribute.
                    attributesInfo.Attributes_Excl_XYZ[a].SetValueAsDouble(ps, pb.AttributesArray[i][a]);
                }
                pcDatabase.AddRecords(ps,true);
            }
        }

        void ParseOverviewPoints(IEnumerable<string> allLines, int verticesAmount)
        {
            ParsePoints(allLines, verticesAmount, true);
        }

        void ParseRemainingPoints(IEnumerable<string> allLines, int verticesAmount)
        {
            ParsePoints(allLines, verticesAmount, false);
        }

        /// <summary>
        /// Reads up to and including end_header and returns whether a "format ascii" line was seen.
        /// The vertex count and the properties come from the "element vertex N" line and the
        /// property lines directly after it; properties of other elements are ignored. Each header
        /// line read adds one to headerLines, so it ends equal to the number of lines before the
        /// first vertex.
        /// </summary>
        bool ParseHeader(StreamReader sr, out int verticesAmount, out Alvetro.Common.BasicStructure.AttributesInfo attInfo, out int headerLines)
        {
            headerLines = 0;
            List<Alvetro.Common.BasicStructure.EAttribute> attributes = new List<Alvetro.Common.BasicStructure.EAttribute>();
            bool isAscii = false;
            verticesAmount = 0;
            string line = "";

            while (line != "end_header" && (line = sr.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    headerLines++;
                    continue;
                }
                line = line.Trim();

                if (line.Contains("format ascii"))
                {
                    isAscii = true;
                }

                if (line.Contains("element vertex"))
                {
                    string[] pieces = line.Split(' ');
                    if (pieces.Length < 3)
                    {
                        headerLines++;
                        continue;
                    }

                    // If the count does not parse, verticesAmount stays 0 and no points are
                    // loaded.
                    int.TryParse(pieces[2], out verticesAmount);
                    headerLines++;

                    // Reads the property lines that follow the vertex element. The first
                    // non-property line ends this loop and is counted by the increment at the end
                    // of the outer loop; when that line is end_header, the outer loop stops on it.
                    while ((line = sr.ReadLine()) != null && line.Contains("property"))
                    {
                        line = line.Trim();
                        pieces = line.Split(' ');
                        if (pieces.Length < 3)
                        {
                            headerLines++;
                            continue;
                        }

                        // The type word (pieces[1]) picks the database type and the name
                        // (pieces[2]) names the attribute. The x, y and z properties are added
                        // here as well.
                        System.Data.DbType pieceType = Alvetro.Utils.EUtil.ConvertTypeCodeToDbType(Alvetro.Utils.EUtil.GetType(pieces[1]));
                        attributes.Add(Alvetro.Common.BasicStructure.EAttribute.NewAttributeByTypeSize(pieces[2], pieceType));
                        headerLines++;
                    }
                }
                headerLines++;
            }
            attInfo = new Alvetro.Common.BasicStructure.AttributesInfo(attributes);

            return isAscii;
        }
    }
}
