using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Utils;

namespace SelroNor
{
    /// <summary>The horizontal and vertical uncertainty (m, one sigma) of one beam.</summary>
    public class GG
    {
        public double h;
        public double v;

        public GG(double h, double v)
        {
            this.h = h;
            this.v = v;
        }
    }

    /// <summary>
    /// Writes and reads the TPU files of survey blocks, one text file per block in the NaviEditTPU
    /// folder. A scan starts with the line "# Scannumber S BeamNumber N Headnumber H
    /// horizontal_uncertainty_m h vertical_uncertainty_m v Time t" (h, v the scan's mean), followed by
    /// one line "beam h v" per beam (the total); with all values written, each beam's line is followed
    /// by "beam h v parameter" lines. The header lines ("# Block", "# Parameter", "# ...Eq") and the
    /// fields after the vertical uncertainty are the program's own.
    /// </summary>
    public class TPUReader
    {
        /// <summary>Uncertainties are stored in maps as integers in 1/TPUScale m (mm).</summary>
        public const double TPUScale = 1000;

        public bool _writeAllValues;
        public bool _canReadFiles = true;
        public List<BlockTPU> m_ResultList;
        public List<string> blockResultIDList = new List<string>();

        public TPUReader(bool writeAllValues)
        {
            _writeAllValues = writeAllValues;
        }

        /// <summary>The folder of the TPU files.</summary>
        public static string FileFolder => Path.Combine(EUtil.GetProgramDataFolder(), "NaviEditTPU");

        private static string FilePath(string folder, string blockName, int blockID) => Path.Combine(string.IsNullOrEmpty(folder) ? FileFolder : folder, blockName + "_" + blockID + ".txt");

        /// <summary>The blocks among <paramref name="ids"/> that have a TPU file.</summary>
        public List<BlockTPU> readFromFile(List<BlockNameAndID> ids, Action<double, string> progress)
        {
            m_ResultList = new List<BlockTPU>();
            for (int i = 0; i < ids.Count; i++)
            {
                progress?.Invoke(1.0 * i / ids.Count, "Reading TPU files");
                if (File.Exists(FilePath(null, ids[i].Name, ids[i].ID)))
                    m_ResultList.Add(new BlockTPU(ids[i].Name, ids[i].ID, ids[i].Name));
            }
            return m_ResultList;
        }

        /// <summary>
        /// The scans of a block's TPU file in file order: per scan the total under
        /// TPEParameters._SensorWaterLineNorth (the scan line) and Total, and, unless
        /// <paramref name="totalOnly"/>, each parameter written with it.
        /// </summary>
        public IEnumerable<Dictionary<VesselSetup.TPEParameters, ScanTPU>> ReadNextScanLine(BlockNameAndID block, bool totalOnly = false)
        {
            string path = FilePath(null, block.Name, block.ID);
            if (!File.Exists(path))
                yield break;
            Dictionary<VesselSetup.TPEParameters, ScanTPU> scan = null;
            foreach (string line in File.ReadLines(path))
            {
                string[] f = line.Split(' ');
                if (line.StartsWith("# Scannumber"))
                {
                    if (scan != null)
                        yield return scan;
                    var total = new ScanTPU { scanNumber = int.Parse(f[2]), NumberOfBeams = int.Parse(f[4]), headNumber = int.Parse(f[6]) };
                    if (f.Length > 12)
                        total.time = D(f[12]);
                    scan = new Dictionary<VesselSetup.TPEParameters, ScanTPU> { [VesselSetup.TPEParameters._SensorWaterLineNorth] = total, [VesselSetup.TPEParameters.Total] = total };
                    continue;
                }
                if (scan == null || line.StartsWith("#") || (f.Length != 3 && f.Length != 4))
                    continue;
                var key = VesselSetup.TPEParameters.Total;
                if (f.Length == 4)
                {
                    if (totalOnly || !Enum.TryParse(f[3], out key) || key == VesselSetup.TPEParameters._SensorWaterLineNorth || key == VesselSetup.TPEParameters.Total)
                        continue;
                    if (!scan.ContainsKey(key))
                    {
                        ScanTPU total = scan[VesselSetup.TPEParameters.Total];
                        scan[key] = new ScanTPU { scanNumber = total.scanNumber, headNumber = total.headNumber, NumberOfBeams = total.NumberOfBeams, time = total.time };
                    }
                }
                scan[key].scanUncertainty_m.Add(new GG(D(f[1]), D(f[2])));
            }
            if (scan != null)
                yield return scan;
        }

        private static double D(string s) => double.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);

        /// <summary>One scan's uncertainties: its number, head, time (s from the block start) and per beam the values.</summary>
        public class ScanTPU
        {
            public int scanNumber;
            public int headNumber;
            public double time;
            public int NumberOfBeams;
            public List<GG> scanUncertainty_m = new List<GG>();
        }

        /// <summary>The TPU file of one block, written scan by scan.</summary>
        public class BlockTPU
        {
            public string BlockName;
            public int BlockID;
            public string FileName;
            public int SensorIndex;
            public DateTime StartTime;
            public DateTime EndTime;
            private readonly bool writeAllValues;
            private readonly string path;
            private StreamWriter writer;

            public BlockTPU(string blockName, int blockID, string fileName, string folder = "", int sensorIndex = 0, DateTime startTime = default(DateTime), DateTime endTime = default(DateTime), bool writeAllValues = false)
            {
                BlockName = blockName;
                BlockID = blockID;
                FileName = fileName;
                SensorIndex = sensorIndex;
                StartTime = startTime;
                EndTime = endTime;
                this.writeAllValues = writeAllValues;
                path = FilePath(folder, fileName, blockID);
            }

            /// <summary>Starts the file (anew, or appending when <paramref name="overwrite"/> is false) with the block, the parameters and the sounder's uncertainty equations.</summary>
            public void writeheader(Dictionary<VesselSetup.TPEParameters, double> parameters, bool overwrite, string rangeEq, string phaseEq, string amplitudeEq)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                writer = new StreamWriter(path, !overwrite);
                writer.WriteLine("# Block " + BlockName + " ID " + BlockID + " Sensor " + SensorIndex + " Start " + StartTime.ToString("o") + " End " + EndTime.ToString("o"));
                foreach (var p in parameters)
                    writer.WriteLine("# Parameter " + p.Key + " " + p.Value.ToString("R", CultureInfo.InvariantCulture));
                writer.WriteLine("# BeamRangeUncertaintyEq " + rangeEq);
                writer.WriteLine("# PhaseBeamAngleUncertaintyEq " + phaseEq);
                writer.WriteLine("# AmplitudeBeamAngleUncertaintyEq " + amplitudeEq);
            }

            /// <summary>Writes one scan: per beam the contributions (x horizontal, y vertical), the Total first.</summary>
            public void WriteScanResultToFile(List<List<UUU>> beams, ScanTPU scan)
            {
                var totals = beams.Select(b => b.FirstOrDefault(u => u.type == VesselSetup.TPEParameters.Total)).ToList();
                var present = totals.Where(u => u != null).ToList();
                writer.WriteLine("# Scannumber " + scan.scanNumber + " BeamNumber " + scan.NumberOfBeams + " Headnumber " + scan.headNumber
                    + " horizontal_uncertainty_m " + F(present.Count == 0 ? double.NaN : present.Average(u => u.x))
                    + " vertical_uncertainty_m " + F(present.Count == 0 ? double.NaN : present.Average(u => u.y))
                    + " Time " + F(scan.time));
                for (int i = 0; i < beams.Count; i++)
                {
                    writer.WriteLine(i + " " + F(totals[i] == null ? double.NaN : totals[i].x) + " " + F(totals[i] == null ? double.NaN : totals[i].y));
                    if (writeAllValues)
                        foreach (UUU u in beams[i].Where(u => u.type != VesselSetup.TPEParameters.Total))
                            writer.WriteLine(i + " " + F(u.x) + " " + F(u.y) + " " + u.type);
                }
            }

            private static string F(double d) => d.ToString("R", CultureInfo.InvariantCulture);

            public void closeWriter()
            {
                writer?.Dispose();
                writer = null;
            }
        }
    }
}
