using System;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.DBIO;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.GeoCoder
{
    /// <summary>
    /// The hand-over to GeoCoder, an outside program installed beside NaviModel (DataModel's
    /// GeoCoder folder) that makes backscatter mosaics: each block's intensities are written to an
    /// .edf file, and GeoCoder is started on the files, either its window (OpenGeoCoderGUI) or its
    /// mosaic run (GetGeoCoderMosaic, OpenGeoCoder with the settings asked). No file shows GeoCoder's
    /// input layout or command line; the .edf layout and the arguments written here are the
    /// program's own.
    /// </summary>
    public class GeocoderMosaic
    {
        public enum GeoCoderProgramType
        {
            GetGeoCoderMosaic,
            OpenGeoCoderGUI,
            OpenGeoCoder,
        }

        private const string GuiExe = "GeoCoder.exe";
        private const string MosaicExe = "GeoCoderMosaic.exe";

        private readonly GeoCoderProgramType programType;
        public double cellSize_m;
        public bool useDefaultCellSize = true;
        public bool useNormalization;
        /// <summary>GeoCoder's calculation index (see GeoCoderSettings.GeoCoderCalculationType).</summary>
        public int CalculationType;

        public GeocoderMosaic(GeoCoderProgramType programType)
        {
            this.programType = programType;
        }

        /// <summary>
        /// Writes the intensities of one block (survey file or NaviEdit block) to writePath.edf:
        /// the line "# GeoCoder intensity file" and the source, then per ping the line
        /// "S time head beams" followed by one line "easting_m northing_m depth_m intensity angle_deg"
        /// per beam that is neither deleted nor filtered.
        /// </summary>
        public void exportIntensityFile(progressCallback cb, string blockName, string writePath)
        {
            using (var w = new StreamWriter(writePath + ".edf"))
            {
                w.WriteLine("# GeoCoder intensity file");
                w.WriteLine("# Source " + blockName);
                new EdfReader(blockName, GlobalSingleton.DataModel.GetGeodesy(), w, cb).Execute();
            }
            cb?.Invoke(1, "Writing " + Path.GetFileName(writePath));
        }

        /// <summary>
        /// Starts GeoCoder on the files (each quoted, separated by spaces); a mosaic run writes
        /// name_mosaic.tif beside them. A missing GeoCoder installation is reported, not thrown.
        /// </summary>
        public void runCommand(string path, string name)
        {
            bool gui = programType == GeoCoderProgramType.OpenGeoCoderGUI;
            string exe = Path.Combine(DataModel.getGeoCoderDir(), gui ? GuiExe : MosaicExe);
            string arguments = path.Trim();
            if (!gui)
            {
                string output = Path.Combine(DataModel.getTempFolder(), "ALVETRO", "GeoCoder", name + "_mosaic.tif");
                arguments += $" -o \"{output}\" -calc {CalculationType}";
                if (!useDefaultCellSize)
                    arguments += " -cellsize " + cellSize_m.ToString(CultureInfo.InvariantCulture);
                if (useNormalization)
                    arguments += " -normalize";
            }
            if (!File.Exists(exe))
            {
                GlobalSingleton.MF_BeginInvoke(() => EMessageBox.ShowError("GeoCoder is not installed (" + exe + " not found).", "GeoCoder"));
                return;
            }
            try
            {
                var p = new EProcess();
                p.StartInfo.FileName = exe;
                p.StartInfo.WorkingDirectory = DataModel.getGeoCoderDir();
                p.StartInfo.Arguments = arguments;
                p.Start();
            }
            catch (Exception ex)
            {
                GlobalSingleton.MF_BeginInvoke(() => EMessageBox.ShowError("Could not start GeoCoder: " + ex.Message, "GeoCoder"));
            }
        }

        /// <summary>Reads a survey with the program's readers and writes each ping's beams.</summary>
        private class EdfReader : BaseFileImporter
        {
            private readonly TextWriter w;
            private readonly progressCallback cb;

            public EdfReader(string fn, SimpleGeodesy geo, TextWriter w, progressCallback cb) : base(fn, geo)
            {
                this.w = w;
                this.cb = cb;
            }

            public override void addScan(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
            {
                if (backscatter == null)
                    return;
                w.WriteLine(FormattableString.Invariant($"S {time} {headid} {nbeams}"));
                for (int i = 0; i < nbeams; i++)
                {
                    if ((deleted != null && deleted[i]) || (filtered != null && filtered[i]))
                        continue;
                    double angle = angle_deg == null ? 0 : angle_deg[i];
                    w.WriteLine(FormattableString.Invariant($"{x_cm[i] * 0.01:F2} {y_cm[i] * 0.01:F2} {z_cm[i] * 0.01:F2} {backscatter[i]} {angle:F2}"));
                }
                cb?.Invoke(m_dProgress, "Writing intensities");
            }

            public override void addLaser(int nbeams, uint time, uint headid, double[] x_cm, double[] y_cm, double[] z_cm, bool[] deleted, bool[] filtered, float[] backscatter, float[] quality, float[] range_sec, float[] angle_deg)
            {
            }

            public override void addSideScan(int time, int nPoints, double[] x_cm, double[] y_cm, float[] intensity, float[] range_sec, float[] angle_deg)
            {
            }
        }
    }
}
