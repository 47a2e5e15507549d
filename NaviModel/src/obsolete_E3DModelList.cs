/*
 * Acts as a selectable waypoint list that imports waypoints from text files. The static load
 * checks that the file exists and that the LoadWayPoint feature is allowed, fetches the data
 * model's list and picks a reader by extension: .wpt, .wp2 or .cir. Each reader walks the file
 * line by line, splits each line with EUtil.SplitString, and adds lines with a name and three
 * invariant-culture numbers as Waypoint children without logging, then calls Refresh once at the
 * end. Lines that do not parse are skipped silently, and a reader returns true even if it added
 * nothing.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using CaltaTec.ExtensionMethods;

namespace NaviModel
{
    public class obsolete_E3DModelList : ENMSelectable
    {
        /// <summary>
        /// Static, so the type name is available without an instance; the override returns the same
        /// string.
        /// </summary>
        public static string s_GetTypeName()    { return "STATICOBJECTS"; }
        public override string GetTypeName()    { return s_GetTypeName(); }

        public obsolete_E3DModelList() : base("Waypoints")
        {
        }

        /// <summary>
        /// RGB values without alpha for the wp2 colour field, picked by index 0 to 16; fetchColor
        /// adds full opacity.
        /// </summary>
        static public int[] HD_Waypoint_Colors = new int[] {
            0x000000,
            0xffffff,
            0xdb0008,
            0xff6600,
            0x008708,
            0x96d1b2,

            0x0046bb,
            0xb7f3ff,

            0xd0f0ff,
            0xeff5ff,
            0xffc300,
            0xffd300,

            0xdddbb4,
            0xa36a42,

            0xff00b7,
            0xffabcb,
            0xc3c393
        };


        /// <summary>
        /// Returns false for a missing file, a denied feature, no list in the data model or an
        /// unknown extension. The extension check ignores case.
        /// </summary>
        public static bool load(string fn)
        {
            if (!File.Exists(fn)) { return false; }
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint, null) == false) { return false; }

            var obsolete_E3DModelList = GlobalSingleton.DataModel.GetObsoleteWaypoint_EModelList();
            if (obsolete_E3DModelList == null) {  return false; }

            string lcFN = fn.ToLower();
            if (lcFN.EndsWith(".wpt")) { return obsolete_E3DModelList.loadWpt(fn); }
            if (lcFN.EndsWith(".wp2")) { return obsolete_E3DModelList.loadWp2(fn); }
            if (lcFN.EndsWith(".cir")) { return obsolete_E3DModelList.loadCir(fn); }
            return false;
        }
        /// <summary>
        /// CIR lines place the waypoint at height 0 and use the third number as its radius. Each
        /// line needs at least four fields and a name that is not empty after trimming.
        /// </summary>
        bool loadCir(string fn)
        {
            StreamReader stream = EFile.readTextFile(fn);
            if (stream == null) { return false; }
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint, null) == false) { return false; }
            while (true)
            {
                string lcLine = stream.ReadLine();
                if (lcLine == null) { break; }
                var items = EUtil.SplitString(lcLine);
                if (items.Length >= 4)
                {
                    string name = items[0].Trim();
                    if ((
                        name.Length > 0 &&
                        double.TryParse(items[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                        double.TryParse(items[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double y) &&
                        double.TryParse(items[3], NumberStyles.Any, CultureInfo.InvariantCulture, out double z)))
                    {
                        var wp = new Waypoint(new EVector3D(x, y, 0), null);
                        wp.EModel.Name = name;
                        wp.setRadius(z);
                        AddChildNoLog(wp);
                    }
                }
            }

            stream.Close();
            Refresh();
            return true;
        }
        /// <summary>
        /// Reads field 5 as a colour index rounded to one decimal place and then truncated. For
        /// example, 3.96 gives 40 and index 4, 3.94 gives 39 and index 3, and -0.5 gives -5 and
        /// index 0, because integer division truncates toward zero. An index outside the table
        /// leaves the colour unchanged.
        /// </summary>
        static void fetchColor(string[] wp2Record, Waypoint so)
        {
            if (wp2Record.Length < 6) { return; }
            if (double.TryParse(wp2Record[5], NumberStyles.Number, CultureInfo.InvariantCulture, out double value))
            {
                int c = (int)Math.Round(value * 10);
                int cIndex = c / 10;
                if (0 <= cIndex && cIndex < HD_Waypoint_Colors.Length)
                {
                    so.WPColor = Color.FromArgb(unchecked((int)0xff000000) | HD_Waypoint_Colors[cIndex]);
                }
            }
        }
        /// <summary>
        /// Field 14 sets the radius only when it parses as a number greater than 0; shorter records
        /// or other values keep the default radius.
        /// </summary>
        static void fetchSafetyZone(string[] wp2Record, Waypoint so)
        {
            if (wp2Record.Length < 15) { return; }
            if (double.TryParse(wp2Record[14], NumberStyles.Number, CultureInfo.InvariantCulture, out double sz))
            {
                if (sz > 0)
                {
                    so.setRadius(sz);
                }
            }
        }
        /// <summary>
        /// WP2 records keep all three coordinates and take colour and safety zone from optional
        /// later fields.
        /// </summary>
        bool loadWp2(string fn)
        {
            StreamReader stream = EFile.readTextFile(fn);
            if (stream == null) { return false; }
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint, null) == false) { return false; }
            while (true)
            {
                string lcLine = stream.ReadLine();
                if (lcLine == null) { break; }
                string[] items = EUtil.SplitString(lcLine);
                if (items.Length >= 4)
                {
                    string name = items[0].Trim();
                    if ((
                        name.Length > 0 &&
                        double.TryParse(items[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                        double.TryParse(items[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double y) &&
                        double.TryParse(items[3], NumberStyles.Any, CultureInfo.InvariantCulture, out double z)))
                    {
                        var wp = new Waypoint(new EVector3D(x, y, z), null);
                        wp.EModel.Name = name;
                        fetchColor(items, wp);
                        fetchSafetyZone(items, wp);
                        AddChildNoLog(wp);
                    }
                }
            }

            stream.Close();
            Refresh();
            return true;
        }
        /// <summary>
        /// WPT lines need exactly four fields. The name is used untrimmed and may be whitespace,
        /// since only null or empty is rejected.
        /// </summary>
        bool loadWpt(string fn)
        {
            StreamReader stream = EFile.readTextFile(fn);
            if (stream == null) { return false; }
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadWayPoint, null) == false) { return false; }
            while (true)
            {
                string lcLine = stream.ReadLine();
                if (lcLine == null) { break; }
                var items = EUtil.SplitString(lcLine);
                if (items.Length == 4)
                {
                    if ((
                        !string.IsNullOrEmpty(items[0]) &&
                        double.TryParse(items[1], NumberStyles.Any, CultureInfo.InvariantCulture, out double x) &&
                        double.TryParse(items[2], NumberStyles.Any, CultureInfo.InvariantCulture, out double y) &&
                        double.TryParse(items[3], NumberStyles.Any, CultureInfo.InvariantCulture, out double z)))
                    {
                        var wp = new Waypoint(new EVector3D(x, y, z), null);
                        wp.EModel.Name = items[0];
                        AddChildNoLog(wp);
                    }
                }
            }
            stream.Close();
            Refresh();
            return true;
        }

        /// <summary>
        /// Any child may be removed.
        /// </summary>
        public override bool CanRemoveChild(ESelectable selectedObject)
        {
            return true;
        }

        /// <summary>
        /// Runs the feature check with false first; load then repeats it with true.
        /// </summary>
        public static bool OnDrop(string vFile)
        {
            if(DataModel.CheckProgramFeature(false, DataModel.programFeatures.LoadWayPoint, null) == false)
            {
                return false;
            }
            return load(vFile);
        }
    }
}
