/*
 * Imports scour-monitoring .raw text files as project elements and converts their samples into 3D
 * points. Files dropped on the application are screened by CanReadFile. Accepted files are bundled
 * into one drop option that adds one ScourMonitoring per file under the survey manager. Each
 * instance parses header keys and sample triples, then calcPoints turns the samples into
 * centimetre points using the header's mounting, lever arms, sound velocity, roll and heading.
 * Those points are recomputed whenever an exposed property changes. The same points feed the
 * bounding box and the XYZ export.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Alvetro;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ProjectTree;
using OpenTK;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    /// <summary>
    /// Load scour monitoring data
    /// </summary>
    public class ScourMonitoring : ENMSelectable
    {
        #region File Import From GUI
        class LoadScourFilesOption : DropGeneration2_jek.DropOption
        {
            public List<string> files;

            public override string getDescription()
            {
                return "Load Scour Files";
            }

            public override void executeOption()
            {
                LoadScourFiles(files);
            }
        }

        /// <summary>
        /// Adds at most one option, covering all readable files, and none when no file qualifies.
        /// </summary>
        public static void getDropOptions(string[] vFiles, List<DropGeneration2_jek.DropOption> options)
        {
            var scourfiles = new List<string>();
            foreach (var sFile in vFiles)
            {
                if (CanReadFile(sFile))
                {
                    scourfiles.Add(sFile);
                }
            }
            if (scourfiles.Count == 0)
            {
                return;
            }
            var dot = new LoadScourFilesOption();
            dot.files = scourfiles;
            options.Add(dot);
        }

        /// <summary>
        /// Loads scour monitoring data
        /// </summary>
        public static void LoadScourFiles(List<string> scourfiles)
        {
            // The survey manager is created on demand if missing; if it still cannot be obtained,
            // nothing is loaded.
            var parent = GlobalSingleton.DataModel.GetSurveyManager(true);
            if (parent == null)
                return;

            // loop through files
            foreach (var sFile in scourfiles)
            {
                var sc = new ScourMonitoring(sFile);
                parent.AddChild(sc);
            }
            // Refreshes once after all files are added rather than per file.
            parent.Refresh();
        }
        #endregion

        #region Offline Scour Data Processing

        /// <summary>
        /// Header values from the file; heading and roll are in degrees and converted to radians in
        /// calcPoints.
        /// </summary>
        double heading = 0.0, armY = 0.0, armZ = 0.0, roll = 0.0, pitch = 0.0;
        /// <summary>
        /// Sample triples as parsed: x already converted from degrees to radians, y and z stored as
        /// read.
        /// </summary>
        List<EVector3D> rawVals = new List<EVector3D>();
        /// <summary>
        /// Result of calcPoints in centimetres, replaced as a whole on each recalculation.
        /// </summary>
        List<EVector3D> currentPoints = new List<EVector3D>();
        EVector3D mounting = new EVector3D();
        /// <summary>
        /// Sound velocity, multiplied by each sample's z to give travel distance; 1500 is used if
        /// the file has no $SoundVel key.
        /// </summary>
        double svl = 1500.0;
        GLPlayList playlist = new GLPlayList();

        public ScourMonitoring(string fn)
            : base(new FileInfo(fn).Name)
        {
            //parse initial file
            StreamReader sr = EFile.readTextFile(fn);
            String s;
            while ((s = sr.ReadLine()) != null)
            {
                // An empty line is treated as a sample line and dropped; lines starting with '$'
                // are header keys, and any other line is a sample.
                if (s.Length > 0 && s[0] == '$')
                {
                    // A later occurrence of the same key overwrites an earlier value.
                    String[] parts = s.Split('=');
                    if (parts[0] == "$MountNorthing")
                    {
                        mounting.y = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$MountEasting")
                    {
                        mounting.x = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$MountDepth")
                    {
                        mounting.z = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$MountHeading")
                    {
                        heading = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$LeverArmY")
                    {
                        armY = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$LeverArmZ")
                    {
                        armZ = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$SoundVel")
                    {
                        svl = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$Roll C-O")
                    {
                        roll = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                    if (parts[0] == "$Pitch C-O")
                    {
                        pitch = double.Parse(parts[1], CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    String[] parts = s.Split(' ');
                    // Only lines with exactly three space-separated fields become samples; all
                    // other non-header lines are ignored.
                    if (parts.Length == 3)//otherwise we should correct
                    {
                        EVector3D tmp = new EVector3D();
                        tmp.x = double.Parse(parts[0], CultureInfo.InvariantCulture) * Math.PI / 180.0;
                        tmp.y = double.Parse(parts[1], CultureInfo.InvariantCulture);
                        tmp.z = double.Parse(parts[2], CultureInfo.InvariantCulture);
                        rawVals.Add(tmp);
                    }
                }
            }
            // Points are computed once here from the freshly parsed values.
            calcPoints();
            playlist.clear();
            sr.Close();
            sr.Dispose();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.add("Mounting", "mounting").setDescription("Easting/Northing/Depth mounting");
            dgc.addDouble("Heading", "heading", "deg", 1.0, "Mounting heading");
            dgc.addDoubleWithXYUnit("arm Y", "armY", 1.0, "Length of arm Y");
            dgc.addDoubleWithXYUnit("arm Z", "armZ", 1.0, "Length of arm Z");
            dgc.addDouble("Sound velocity", "svl", "m/s", 1.0, "Current sound velocity");
            dgc.addDouble("Roll C-O", "roll", "deg", 1.0, "Roll mounting error");
            dgc.addDouble("Pitch C-O", "pitch", "deg", 1.0, "Pitch mounting error");
        }
        /// <summary>
        /// A negative index returns before recalculation; otherwise the points are recomputed from
        /// the edited fields and the playlist is cleared, as in the constructor.
        /// </summary>
        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
            if (index < 0)
                return;
            calcPoints();
            playlist.clear();
        }
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Export ...");
        }

        /// <summary>
        /// The base class consumes its own entries and returns the remaining index; 0 here means
        /// the "Export ..." item added above. The decremented value is returned for any further
        /// handler.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
            {//export
                string s = EFile.saveFileDialog("XYZ file (*.xyz)|*.xyz", null, null, null);
                if (s != null)
                {
                    StreamWriter sw = EFile.writeFile(s);
                    if (sw != null)
                    {
                        StringBuilder sb = new StringBuilder(0);
                        sw.WriteLine("File version : 1");
                        sw.WriteLine("Data type    : Survey data");
                        sw.WriteLine("Data format  : XYZ");
                        sw.WriteLine("Block : 1");
                        sw.WriteLine("Year  : " + DateTime.Now.ToString("yyyy"));
                        sw.WriteLine("Name  : " + new System.IO.FileInfo(s).Name);
                        foreach (EVector3D p in currentPoints)
                        {
                            // Points are stored in centimetres and written in metres with three
                            // decimals, e.g. 12345 cm becomes 123.450.
                            sw.WriteLine(String.Format(CultureInfo.InvariantCulture, "{0:0.000} {1:0.000} {2:0.000}", p.X * 0.01, p.Y * 0.01, p.Z * 0.01));
                        }
                        sw.Flush();
                        sw.Close();
                        sw.Dispose();
                    }
                }

            }


            return nIndex;
        }

        /// <summary>
        /// Accepts a file only if its name ends in .raw in any letter case and its first four lines
        /// begin with $SensorSet, $MountNorthing, $MountEasting and $MountDepth in that order.
        /// </summary>
        public static bool CanReadFile(string sFile)
        {
            if (!sFile.ToLower().EndsWith(".raw"))
            {
                return false;
            }

            StreamReader sr = EFile.readTextFile(sFile);
            if (sr == null)
            {
                return false;
            }
            bool foundRAWEssentials = false;
            // The conditions short-circuit, so reading stops at the first mismatch; ?? "" turns
            // end of file into a failed match.
            if ((sr.ReadLine() ?? "").StartsWith("$SensorSet") && (sr.ReadLine() ?? "").StartsWith("$MountNorthing")
                && (sr.ReadLine() ?? "").StartsWith("$MountEasting") && (sr.ReadLine() ?? "").StartsWith("$MountDepth"))
            {
                foundRAWEssentials = true;
            }
            sr.Close();
            sr.Dispose();
            return foundRAWEssentials;
        }


        /// <summary>
        /// Box around the current centimetre points; with no points the box is built with nothing
        /// added.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox ret = new EBoundingBox();
            foreach (EVector3D p in currentPoints)
            {
                EVector3D tmp = p;
                ret.Add(tmp);
            }
            return ret;
        }

        /// <summary>
        /// For each sample, the travel distance (z times sound velocity) is split by angle y into a
        /// vertical and a sideways part. The lever arms are added. The result is rotated by angle x
        /// about the easting axis, then by roll, then by heading. Finally the mounting offset is
        /// added and the point is scaled by 100 into centimetres.
        /// </summary>
        void calcPoints()
        {
            List<EVector3D> pts = new List<EVector3D>();
            foreach (EVector3D v in rawVals)
            {
                double easting = 0.0, Northing = 0.0, Depth = 0.0;
                // E.g. z = 0.01 at svl 1500 gives travel 15.
                double travel = v.z * svl;
                Depth = (Math.Cos(v.y) * travel);
                easting = (-Math.Sin(v.y) * travel);
                // Northing starts at 0 for every sample, so it holds exactly armY here.
                Northing += armY;
                Depth += armZ;
                EVector3D ev = new EVector3D();
                ev.x = easting;
                // Rotation by the sample's x angle in the northing/depth plane; with x = 0 this
                // leaves (armY, depth + armZ) unchanged.
                ev.y = (Math.Cos(v.x) * Northing + Math.Sin(v.x) * Depth);
                ev.z = (-Math.Sin(v.x) * Northing + Math.Cos(v.x) * Depth);
                Northing = ev.y;
                double rad = (roll * Math.PI / 180.0);
                // Roll rotation in the easting/depth plane, leaving northing unchanged.
                easting = (Math.Cos(rad) * ev.x - Math.Sin(rad) * ev.z);
                Depth = (Math.Sin(rad) * ev.x + Math.Cos(rad) * ev.z);
                ev.x = easting;
                ev.y = Northing;
                ev.z = Depth;
                Depth = ev.z;
                rad = (heading * Math.PI / 180.0);
                // Heading rotation in the horizontal plane; with heading 0, easting and northing
                // are unchanged.
                easting = (Math.Cos(rad) * ev.x + Math.Sin(rad) * ev.y);
                Northing = (-Math.Sin(rad) * ev.x + Math.Cos(rad) * ev.y);
                ev.x = easting;
                ev.y = Northing;
                ev.z = Depth;
                ev += mounting;
                // Worked case, with all angles 0, travel 15 and zero arms and mounting: (0, 0, 15)
                // becomes (0, 0, 1500).
                pts.Add(ev * 100);

            }
            currentPoints = pts;

        }
        #endregion

    }
}
