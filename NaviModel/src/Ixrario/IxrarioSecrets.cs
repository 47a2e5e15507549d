/*
 * Turns survey files into data for the program. NMEA GPGGA text lines become position packets
 * written to a sibling file. Tab-separated camera pose tables (.chvrn) and camera-group XML become
 * tracks added to the project. Both loaders are offered through _GetDropActions, which builds one
 * loader per dropped file and runs its loadDetails only when the action is chosen. Times come from
 * camera labels via LabelToTime, and the XML loader records each group's image path per time in a
 * static map. A dockable window lays out still images, and Utilities adds box comparison, numbered
 * labels and a pyramid of voxel boxes.
 */
using AlvetroIO = Alvetro.Utils.AlvetroIO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Alvetro;
using SelroNor;
using Alvetro.MGeodesy;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System.Xml;
using WeifenLuo.WinFormsUI.Docking;
using System.IO;
using Alvetro.Common.Model;
using Alvetro.Common.BasicStructure.Helpers;
using static Alvetro.Utils.AlvetroIO.AlvetroOnline;

namespace NaviModel.Ixrario
{
    public class IxrarioSecretCommands : ENMSelectable
    {
        /// <summary>
        /// A cancelled dialog gives a null path, which ends the command without converting
        /// anything.
        /// </summary>
        public static void s_onGPGGAconvert(logWindowParams parameters)
        {
            string pathToFile = Alvetro.Utils.EUtil.showOpenFileDialog(null, "GPGGAconvert Config file", "GPGGAconvert Config file (*.*)|*.*");
            if (pathToFile == null)
                return;
            convertGPGGA(pathToFile);
        }

        /// <summary>
        /// Reads every line, keeps only those the GPGGA pattern matches, and turns each into a
        /// Continuous_Position packet. It then sorts the packets by time and writes them to a new
        /// file beside the input. An empty lat, long or depth field makes double.Parse throw, which
        /// ends the whole conversion before anything is written.
        /// </summary>
        public static void convertGPGGA(string pathToFile)
        {
            List<DatedPackage> packages = new List<DatedPackage>();


            // Fetched once, so every position is projected with the geodesy the data model holds
            // at call time.
            SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
            foreach (var line in EFile.ReadAllLines(pathToFile))
            {
                // The hemisphere letters after the latitude and the longitude give their signs: S
                // and W are negative. The latitude and longitude are read as degrees and minutes
                // packed together and turned into degrees. The id group sits inside a repeated
                // group, so it only captures the last character before the '*'.
                Regex regex = new Regex("\\$GPGGA,(?<time>[^,]*),(?<lat>[^,]*),(?<ns>[NS]),(?<long>[^,]*),(?<ew>[EW]),([^,]*,){3}(?<depth>[^,]*),([^,]*,){4}(?<id>[^\\*])*\\*");
                var match = regex.Match(line);
                if (match.Success)
                {
                    // AssumeUniversal reads the time as UTC, and without AdjustToUniversal it is
                    // returned converted to local time. The format has no date part, so the
                    // current date is used. The TryParseExact result is ignored: on failure, time
                    // stays default(DateTime) and such packets sort first.
                    DateTime.TryParseExact(match.Groups["time"].Value, "HHmmss.fff", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTime time);
                    // The NMEA value is degrees and minutes packed together; the sign comes only
                    // from the hemisphere letter, since the number itself is unsigned.
                    double latitude = degMinToDegrees(double.Parse(match.Groups["lat"].Value, System.Globalization.CultureInfo.InvariantCulture)) * (match.Groups["ns"].Value == "S" ? -1 : 1);
                    double longitude = degMinToDegrees(double.Parse(match.Groups["long"].Value, System.Globalization.CultureInfo.InvariantCulture)) * (match.Groups["ew"].Value == "W" ? -1 : 1);
                    // The first EVector2D component is given the longitude, as the call name
                    // LonLat says. The XML and TSV loaders pass their first column in the same
                    // slot.
                    var enPosition = geodesy.LonLat2EN_m(new EVector2D(longitude, latitude));
                    double depth = double.Parse(match.Groups["depth"].Value, System.Globalization.CultureInfo.InvariantCulture);

                    
                    var paket = new AlvetroIO.AlvetroOnline.onlinePacket(AlvetroIO.AlvetroOnline.packetType.Continuous_Position);
                    paket.setDoubleValue("E", enPosition.x);
                    paket.setDoubleValue("N", enPosition.y);
                    // Stored negated, so a positive depth of 12.5 becomes Z = -12.5.
                    paket.setDoubleValue("Z", -depth);
                    // The format uses 's', not 'ss', so 09:05:07.250 is written as 09:05:7.250.
                    paket.setValue("T",time.ToString("yyyy.MM.dd_HH:mm:s.fff", System.Globalization.CultureInfo.InvariantCulture));
                    paket.setValue("O", match.Groups["id"].Value);
                    packages.Add(new DatedPackage{time=time,paket=paket});
                }
            }
            // List.Sort is not stable, so packets with equal times may not keep their file order.
            packages.Sort((x, y) => x.time.CompareTo(y.time));
            // The suffix is appended straight onto the full path, with no dot, so "log.txt"
            // becomes "log.txtalvetro".
            var file = EFile.writeFile(pathToFile + "alvetro");
            foreach (var package in packages)
            {
                
                // Packets are written back to back; any separator between them must come from the
                // packet's own ToString.
                file.Write(package.paket.ToString());
            }
            file.Close();
        }
        /// <summary>
        /// Splits ddmm.mmm into degrees and minutes. For 4807.038: degrees = 48, minutes = 7.038,
        /// result = 48 + 7.038 / 60 = 48.1173.
        /// </summary>
        private static double degMinToDegrees(double degMin)
        {
            double degrees = Math.Truncate(degMin / 100);
            return degrees + (degMin - degrees * 100) / 60.0;
        }
        /// <summary>
        /// Keeps the parsed time next to its packet so the sort can order by time without reading
        /// the packet back.
        /// </summary>
        private struct DatedPackage
        {
            public DateTime time;
            public onlinePacket paket;
         }
    }

    public class IxrarioCSVLoader
    {
        /// <summary>
        /// Only ASCII files with the .chvrn extension get the action. The file is not read until
        /// loadDetails runs.
        /// </summary>
        static public void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> EFileInfo_list = new List<EFileInfo>();
            foreach (var efi in di.Files)
                if (efi.IsAscii && efi.FileExtension == ".chvrn")
                    try
                    {
                        IxrarioCSVLoader loader = new IxrarioCSVLoader(efi.fn);
                        EFileInfo_list.Add(efi);
                        da.Add(EFileInfo_list, "Run StereoSlam", x => { loader.loadDetails(); });
                    }
                    catch (Exception e)
                    {

                    }
        }
        private string pathToFile = @"D:\data\GOR-G2C-XMT-TOP_xml.xml";
        public IxrarioCSVLoader(string pathToFile)
        {
            this.pathToFile = pathToFile;
        }
        /// <summary>
        /// Builds one track from the file. Each matching line becomes a pose record timed from its
        /// photo label.
        /// </summary>
        public void loadDetails()
        {
            List<NaviModel.TrackRecord> trackRecords = new List<NaviModel.TrackRecord>();
            foreach (var line in EFile.ReadAllLines(pathToFile))
            {
                // Only lines whose matched text starts with "Left" and has 16 tab-separated fields
                // count, so header lines and lines without that prefix are skipped. The pattern is
                // not anchored, so the match may start anywhere in the line.
                Regex regex = new Regex("(?<PhotoID>Left[^\\t]*)\t(?<X>[^\t]*)\t(?<Y>[^\t]*)\t(?<Z>[^\t]*)\t(?<Omega>[^\t]*)\t(?<Phi>[^\t]*)\t(?<Kappa>[^\t]*)\t(?<r11>[^\t]*)\t(?<r12>[^\t]*)\t(?<r13>[^\t]*)\t(?<r21>[^\t]*)\t(?<r22>[^\t]*)\t(?<r23>[^\t]*)\t(?<r31>[^\t]*)\t(?<r32>[^\t]*)\t(?<r33>[^\t]*)");
                var match = regex.Match(line);
                if (match.Success)
                {

                    // A label that does not fit the timestamp pattern yields DateTime.MinValue
                    // instead of an error.
                    DateTime time = IxrarioXmlLoader.LabelToTime(match.Groups["PhotoID"].Value);
                    SE3.TF mat = new SE3.TF();
                    SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
                    double x = double.Parse(match.Groups["X"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    double y = double.Parse(match.Groups["Y"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    // X goes in the first slot, Y in the second, matching the
                    // longitude-then-latitude order used by the GPGGA converter.
                    var enPosition = geodesy.LonLat2EN_m(new EVector2D(x, y));
                    mat[0, 3] = (enPosition.x);
                    mat[1, 3] = (enPosition.y);
                    mat[2, 3] = double.Parse(match.Groups["Z"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    // The nine r values fill the 3x3 rotation block row by row, with r11 at [0,0]
                    // and r33 at [2,2].
                    mat[0, 0] = double.Parse(match.Groups["r11"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[0, 1] = double.Parse(match.Groups["r12"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[0, 2] = double.Parse(match.Groups["r13"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[1, 0] = double.Parse(match.Groups["r21"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[1, 1] = double.Parse(match.Groups["r22"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[1, 2] = double.Parse(match.Groups["r23"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[2, 0] = double.Parse(match.Groups["r31"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[2, 1] = double.Parse(match.Groups["r32"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    mat[2, 2] = double.Parse(match.Groups["r33"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    var f = new SE3.TF();

                    //From Unity Left Handed to NED
                    f[2, 2] = -1;

                    mat.block(3, 3)[0, 0] = (mat.block(3, 3)[0, 0].t());
                    // f is applied on both sides, so its axis change affects both the frame the
                    // pose maps from and the frame it maps to.
                    mat = new SE3.TF((EMatrix)f * (EMatrix)mat * (EMatrix)f);


                    // The record stores the inverse of the flipped pose.
                    trackRecords.Add(new NaviModel.TrackRecord((EMatrix)SE3.invH(mat), time));
                }
            }

            // One track per file, named "Left " plus the file name. It is added even if no line
            // matched.
            ETrack track = new ETrack() { EModel = { Name = "Left " + Path.GetFileName(pathToFile) } };
            track.addData(trackRecords);
            track.addToProject();
        }

    }

    public class IxrarioXmlLoader
    {
        /// <summary>
        /// A file gets the action only if it parses as XML and has at least one camera group. An
        /// exception from the constructor, such as one caused by malformed XML, drops that file
        /// from the offer.
        /// </summary>
        static public void _GetDropActions(DropInfo di, DropActions da)
        {
            List<EFileInfo> EFileInfo_list = new List<EFileInfo>();
            foreach (var efi in di.Files)
                if (efi.IsAscii && efi.FileExtension == ".xml")
                    try
                    {
                        IxrarioXmlLoader loader = new IxrarioXmlLoader(efi.fn);
                        if (loader.isValid())
                        {
                            EFileInfo_list.Add(efi);
                            da.Add(EFileInfo_list, "Run StereoSlam", x => { loader.loadDetails(); });
                        }
                    }
                    catch (Exception e)
                    {

                    }
        }
        private string pathToFile = @"D:\data\GOR-G2C-XMT-TOP_xml.xml";
        private XmlDocument doc;
        private XmlNodeList groups;
        public IxrarioXmlLoader(string pathToFile)
        {
            this.pathToFile = pathToFile;
            this.doc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // file.
            doc.XmlResolver = null;
            doc.Load(pathToFile);
            // The path is relative to the root element, so only root/chunk/cameras/group nodes
            // count.
            groups = doc.DocumentElement.SelectNodes("chunk/cameras/group");
        }
        public bool isValid()
        {
            return groups.Count > 0;
        }

        static string LabelToName(string label)
        {
            // The pattern expects name_HHMMSS_mmm_DDMMYYYY. Because \w also matches '_' and
            // digits, the greedy name runs up to the last place where the timestamp still fits.
            var regex = new Regex("(\\w*)_(\\d{2})(\\d{2})(\\d{2})_(\\d{3})_(\\d{2})(\\d{2})(\\d{4})");
            var match = regex.Match(label);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return "None";
        }
        public static DateTime LabelToTime(string label)
        {
            // Unlike LabelToName, this pattern also needs an '_' after the year. A label that ends
            // at the year does not match and gets DateTime.MinValue.
            var regex = new Regex("(?<name>\\w*)_(?<hour>[0-9]{2})(?<min>[0-9]{2})(?<sec>[0-9]{2})_(?<milli>[0-9]{3})_(?<day>[0-9]{2})(?<month>[0-9]{2})(?<year>[0-9]{4})_(?<comment>.*)");
            var match = regex.Match(label);
            if (match.Success)
            {
                int nmilli = int.Parse(match.Groups["milli"].Value);
                // Seconds and milliseconds are joined and then divided. For sec "07" and milli
                // "250", "07250" / 1000 = 7.25, so secc = 0 and nsec = 7. For sec "75", 75.25
                // gives secc = 1 and nsec = 15, and that extra minute is carried into val2.
                double val = double.Parse(match.Groups["sec"].Value + match.Groups["milli"].Value, System.Globalization.CultureInfo.InvariantCulture) / 1000.0;
                int secc = (int)Math.Floor(val / 60);
                int nsec = (int)Math.Floor(val % 60);
                double val2 = double.Parse(match.Groups["min"].Value, System.Globalization.CultureInfo.InvariantCulture) + secc;
                int minc = (int)Math.Floor(val2 / 60);
                int nmin = (int)Math.Floor(val2 % 60);
                int nhour = int.Parse(match.Groups["hour"].Value);
                int day = int.Parse(match.Groups["day"].Value);
                int month = int.Parse(match.Groups["month"].Value);
                int year = int.Parse(match.Groups["year"].Value);
                // A minute carry is added straight onto the hour. An hour that reaches 24, or a
                // day outside the month, makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                DateTime time = new DateTime(year, month, day, nhour + minc, nmin, nsec, nmilli);
                return time;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Records the image path for a group label and capture time. A later call with the same
        /// pair replaces the earlier path.
        /// </summary>
        private static void saveLabel(string pathToFile, string camera_name, DateTime pose_time, string label)
        {
            // The first part is the XML file's own path, not its folder, so the result looks like
            // file.xml\group\label.jpg.
            string val = Path.Combine(pathToFile, camera_name, label +".jpg");
            if (!camera_file.ContainsKey(camera_name))
                camera_file.Add(camera_name, new Dictionary<DateTime, string>());
            if (!camera_file[camera_name].ContainsKey(pose_time))
                camera_file[camera_name].Add(pose_time, val);
            else
                camera_file[camera_name][pose_time] = val;
        }
        /// <summary>
        /// Returns null when either the group or the time was never recorded by saveLabel.
        /// </summary>
        private static string getFileName(string camera_name, DateTime pose_time)
        {
            if (!camera_file.ContainsKey(camera_name))
                return null;
            if (!camera_file[camera_name].ContainsKey(pose_time))
                return null;
            return camera_file[camera_name][pose_time];
        }

        public EMatrix getReferenceTransform(XmlNode camera)
        {
            var reference = camera.SelectSingleNode("reference");
            SE3.TF mat = new SE3.TF();
            if (reference != null)
            {
                SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
                double x = double.Parse(reference.Attributes["x"].Value, System.Globalization.CultureInfo.InvariantCulture);
                double y = double.Parse(reference.Attributes["y"].Value, System.Globalization.CultureInfo.InvariantCulture);
                var enPosition = geodesy.LonLat2EN_m(new EVector2D(x, y));
                // The reference position is negated, so the matrix first moves a point by minus
                // the reference position and then applies the rotation below.
                mat[0, 3] = -(enPosition.x);
                mat[1, 3] = -(enPosition.y);
                mat[2, 3] = -double.Parse(reference.Attributes["z"].Value, System.Globalization.CultureInfo.InvariantCulture);

                double yaw = double.Parse(reference.Attributes["yaw"].Value, System.Globalization.CultureInfo.InvariantCulture);
                double pitch = double.Parse(reference.Attributes["pitch"].Value, System.Globalization.CultureInfo.InvariantCulture);
                double roll = double.Parse(reference.Attributes["roll"].Value, System.Globalization.CultureInfo.InvariantCulture);
                // The orientation, in degrees, is applied inverted in the same way, as a track
                // record's H_pose_world is built, so the record reads this roll, pitch and yaw back
                // as its roll, pitch and heading.
                mat = new SE3.TF(SE3.TF.H_waypoint_world(roll, pitch, yaw, 0, 0, 0) * (EMatrix)mat);
                return mat;
            }
            // Null means the camera has no reference child; loadDetails then keeps the reference
            // it already had.
            return null;
        }
        /// <summary>
        /// Builds one track per XML group. Each camera with a transform becomes a record whose pose
        /// is its transform times the group's current reference.
        /// </summary>
        public void loadDetails()
        {
            foreach (XmlNode group in groups)
            {
                // Only an initial value; every camera overwrites it with the time parsed from its
                // label.
                DateTime baseRunTime = DateTime.Now;
                List<NaviModel.TrackRecord> trackRecords = new List<NaviModel.TrackRecord>();
                XmlNodeList cameras = group.SelectNodes("camera");
                // Starts as a default transform and is replaced by each camera that has a
                // reference. Later cameras in the same group reuse the most recent one.
                EMatrix refMat = new SE3.TF();
                // Read outside the per-camera try, so a group without a label attribute is not
                // caught here and ends the load.
                string groupLabel = group.Attributes["label"].Value;
                foreach (XmlNode camera in cameras)
                {
                    try
                    {
                        string label = camera.Attributes["label"].Value;
                        baseRunTime = LabelToTime(label);
                        // The label is recorded before the transform check, so cameras that carry
                        // only a reference are still mapped to an image path.
                        saveLabel(pathToFile, groupLabel, baseRunTime, label);
                        EMatrix mat0 = getReferenceTransform(camera);
                        if (mat0 != null)
                            refMat = mat0;
                        if (camera.SelectSingleNode("transform") == null)
                            continue; // this is for the group itslef
                        // Split(' ') keeps empty strings between repeated spaces. double.Parse
                        // rejects them, so the camera falls into the catch below.
                        string[] transformString = camera.SelectSingleNode("transform").InnerText.Split(' ');
                        SE3.TF mat = new SE3.TF();
                        foreach (var val in transformString)
                        {
                            ((EMatrix)mat).Add(double.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        // The camera transform is applied on the left of the current group
                        // reference.
                        EMatrix mat2 = (EMatrix)mat * (EMatrix)refMat;
                        trackRecords.Add(new NaviModel.TrackRecord(mat2, baseRunTime));
                    }
                    catch (Exception e)
                    {
                        // A failing camera is logged and skipped; the remaining cameras in the
                        // group still load.
                        GlobalSingleton.LogError(e.ToString());
                        GlobalSingleton.LogError(e.StackTrace);
                    }
                }

                // The track is added even when the group produced no records.
                ETrack track = new ETrack() { EModel = { Name = groupLabel } };
                track.addData(trackRecords);
                track.addToProject();
            }
        }


        /// <summary>
        /// Maps group label, then capture time, to an image path. It is static, so it is shared by
        /// every loader and keeps growing across loads; nothing here removes entries.
        /// </summary>
        static private Dictionary<string, Dictionary<DateTime, string>> camera_file = new Dictionary<string, Dictionary<DateTime, string>>();
    }


    public class StillImagesDisplay : EDockForm
    {
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel;
        private System.ComponentModel.IContainer components;

        public StillImagesDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces the panel's contents with one zoomed 480x270 box per path. The Bitmap
        /// constructor throws for a missing or unreadable file, which stops the loop and leaves
        /// only the earlier boxes. Boxes appear in the set's enumeration order, which HashSet does
        /// not define.
        /// </summary>
        public void LoadImages(HashSet<string> imgPaths)
        {
            flowLayoutPanel.Controls.Clear();

            foreach (var imgPath in imgPaths)
            {
                var pictureBox = new PictureBox
                {
                    Image = new Bitmap(imgPath),
                    SizeMode = PictureBoxSizeMode.Zoom,
                    Width = 480,
                    Height = 270,
                    Margin = new Padding(1, 10, 1, 10)
                };
                flowLayoutPanel.Controls.Add(pictureBox);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ShowHint DockRight makes the docking library place the window on the right by default.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Size = new System.Drawing.Size(800, 600);
            this.Text = "Still Images Display Window";
            this.ShowInTaskbar = false;
            this.ShowHint = DockState.DockRight;

            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                WrapContents = true
            };

            this.Controls.Add(this.flowLayoutPanel);
        }
    }

    public static class Utilities
    {
        /// <summary>The point (metres) as a homogeneous column (x, y, z, 1).</summary>
        public static EMatrix ToEPoint(this Alvetro.Common.BasicStructure.Helpers.CameraCoveragePoint p)
        {
            return new EMatrix(p.ToEVector3D_m(), false).homogeneous();
        }

        public class BoxEqualityComparer : IEqualityComparer<EBoundingBox>
        {
            public bool Equals(EBoundingBox a, EBoundingBox b)
            {
                // Boxes are equal only when all six bounds match exactly as floating-point values.
                return a.xmin == b.xmin && a.xmax == b.xmax && a.ymin == b.ymin && a.ymax == b.ymax && a.zmin == b.zmin && a.zmax == b.zmax;
            }

            public int GetHashCode(EBoundingBox obj)
            {
                // Only the min corner is hashed. Equal boxes share it, so hashing stays consistent
                // with Equals, while boxes differing only in their max corner collide.
                return obj.xmin.GetHashCode() ^ obj.ymin.GetHashCode() ^ obj.zmin.GetHashCode();
            }
        }
        /// <summary>
        /// Returns numColors labels "Images 0", "Images 1", and so on; 0 gives an empty list. A
        /// negative count makes the List capacity constructor throw.
        /// </summary>
        public static List<string> GetCamCoverageLabels(int numColors)
        {
            List<string> labels = new List<string>(numColors);
            string baseLabel = "Images";
            int colorIndex = 0;
            for (int i=0; i< numColors; i++)
            {
                    labels.Add(baseLabel + string.Format(" {0}",colorIndex));
                    colorIndex++;
            }
            return labels;
        }
        public class DatabaseRecordPair
        {
            public IEnumerable<CameraCoveragePoint> databaseRecords;
            public bool HavePoints;
        }

        public class CountCoveredPoints
        {
            public long pointsCovered;
        }

        public class Voxelizer
        {

            /// <summary>
            /// Returns size layers of voxel boxes, ordered from the narrowest layer at the camera
            /// outward. Layer k sits k voxels from the origin along the second axis and spans k + 2
            /// voxel centres on each of the other two, so it holds (k + 2)^2 boxes.
            /// </summary>
            public static List<List<EBoundingBox>> VoxelizePyramid(int size, EVector3D cameraOrigin, float voxelSize = 1.0f)
            {
                List<List<EBoundingBox>> voxels_list = new List<List<EBoundingBox>>();
                for (int i = size - 1; i >= 0; i--)
                {
                    List<EBoundingBox> voxels = new List<EBoundingBox>();
                    int currentBaseSize = size - i;

                    // Base b gives centres from -b/2 to b/2 in unit steps, which is b + 1 values.
                    // For b = 1 that is -0.5 and 0.5, and for b = 2 it is -1, 0 and 1.
                    for (float x = -currentBaseSize / 2f; x <= currentBaseSize / 2f; x++)
                    {
                        for (float z = -currentBaseSize / 2f; z <= currentBaseSize / 2f; z++)
                        {

                            // The layer height size - 1 - i equals currentBaseSize - 1. Centres
                            // are scaled by voxelSize and then shifted to the camera origin.
                            var voxelCenter = new EVector3D(x, size - 1 - i, z);
                            voxelCenter.Scale(voxelSize);
                            var cameraCenteredVoxel = voxelCenter + cameraOrigin;
                            var halfVoxelSize = voxelSize / 2;
                            EVector3D voxelRad = new EVector3D(halfVoxelSize, halfVoxelSize, halfVoxelSize);
                            EVector3D voxelMin = cameraCenteredVoxel - voxelRad;
                            EVector3D voxelMax = cameraCenteredVoxel + voxelRad;
                            EBoundingBox voxelBox = new EBoundingBox();
                            voxelBox.Add(voxelMin);
                            voxelBox.Add(voxelMax);
                            voxels.Add(voxelBox);
                        }
                    }
                    voxels_list.Add(voxels);
                }

                return voxels_list;
            }

            /// <summary>
            /// Tests a point against a pyramid centred at (baseSize/2, baseSize/2) whose
            /// cross-section shrinks linearly with y. baseSize/2 uses integer division, so 5 gives
            /// 2. For baseSize 4 and height 2: level = 1, and at y = 1 the half width is 1, so x
            /// and z must lie in [1, 3].
            /// </summary>
            private static bool IsVoxelInsidePyramid(float x, float y, float z, int baseSize, int height)
            {
                if (y > height)
                    return false;

                // Calculate the half extents of the pyramid's cross-section at the current height
                float level = ((float)baseSize) / (2 * height);
                float halfWidth = (baseSize / 2) - (level * y);
                float halfDepth = (baseSize / 2) - (level * y);

                if (x >= (baseSize / 2 - halfWidth) && x <= (baseSize / 2 + halfWidth) &&
                    z >= (baseSize / 2 - halfDepth) && z <= (baseSize / 2 + halfDepth))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// Ten layers with voxelSize 1 give 2^2 + 3^2 + ... + 11^2 = 505 boxes.
            /// </summary>
            public static List<List<EBoundingBox>> Main(EVector3D translation)
            {
                return VoxelizePyramid(10, translation);
            }
        }
    }

}
