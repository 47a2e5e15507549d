/*
 * Imports dropped XML files: receiver drops become waypoints, and tow lines become two-point
 * runlines. CanReadFile picks files by extension and second line, and _GetDropActions registers
 * Load for them. Load parses each file into a receiver list and a tow line list and hands them to
 * CreateWaypoints and CreateRunlines. Each of those reuses or creates a container named after the
 * file with an "_Rx" or "_Tx" suffix. Positions holds integer northing, easting and depth parsed
 * from attribute text.
 */
using Alvetro.Utils;
using NaviModel.ProjectTree;
using NaviModel.Runline;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace NaviModel
{
    public class RxTxXML
    {
        /// <summary>
        /// Accepts only a ".xml" extension with at least two lines, where the second starts with
        /// "&lt;sls". Only those two lines are read, and the reader is disposed on both paths.
        /// </summary>
        public static bool CanReadFile(EFileInfo fi)
        {
            if (fi.FileExtension == ".xml")
            {
                var reader = EFile.readTextFile(fi.fn);
                if (reader != null)
                {
                    var first = reader.ReadLine();
                    var second = reader.ReadLine();

                    if (first != null && second != null && second.StartsWith("<sls"))
                    {
                        reader.Dispose();
                        return true;
                    }

                    reader.Close();
                    reader.Dispose();
                }
            }
            return false;
        }

        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            // Files that fail the check are left out. The action is registered with whatever list
            // results, which may be empty.
            List<EFileInfo> files = new List<EFileInfo>();
            foreach (var fi in di.Files)
            {
                if (CanReadFile(fi))
                {
                    files.Add(fi);
                }
            }
            da.Add(files, "WaypointsRunlines XML file", Load);
        }

        private static void Load(IEnumerable<EFileInfo> files)
        {
            var strFiles = files.Select(res => res.fn);

            foreach (string s in strFiles)
            {
                List<Positions> rx_pos = new List<Positions>();
                List<Positions[]> tx_pos = new List<Positions[]>();
                // Fills both lists, which stay empty when the file lacks either section.
                ParseXML(s, rx_pos, tx_pos);

                WaypointManager wayMgr = GlobalSingleton.DataModel.GetWaypointManager();
                CreateWaypoints(rx_pos, wayMgr, s);

                RunlineManager runMgr = GlobalSingleton.DataModel.GetRunlineManager(true);
                CreateRunlines(tx_pos, runMgr, s);
            }
        }

        private static void CreateRunlines(List<Positions[]> tx, RunlineManager runMgr, string filepath)
        {
            // Example: "lineA.xml" gives "lineA_Tx". Importing the same file again appends
            // runlines to the existing container.
            string RunlineName = Path.GetFileNameWithoutExtension(filepath) + "_Tx";
            NMRunlineContainer runC = runMgr.getSelectables<NMRunlineContainer>().FirstOrDefault(o => o.Name == RunlineName);
            if (runC == null)
            {
                runC = new NMRunlineContainer(RunlineName);
                GlobalSingleton.DataModel.GetRunlineManager(true).AddChild(runC);
            }

            foreach (var coor in tx)
            {
                // Element 0 is the start of line and element 1 the end. Depth is always 0 here,
                // because ParseXML passes no depth.
                Alvetro.Common.MGeometry.EVector3D start = new Alvetro.Common.MGeometry.EVector3D(coor[0].easting, coor[0].northing, coor[0].depth);
                Alvetro.Common.MGeometry.EVector3D end = new Alvetro.Common.MGeometry.EVector3D(coor[1].easting, coor[1].northing, coor[1].depth);

                var coord = new List<Alvetro.Common.MGeometry.EVector3D>() { start, end };

                // Each tow line's id is passed with its segment.
                runC.AddNewRunlineFromPoints(Alvetro.Common.MGeometry.Geometry.scale(coord, 100), 1e300, 1e300, Alvetro.GeneralObject.GRunline.RunlineTypes.TransitEndOfSegment | Alvetro.GeneralObject.GRunline.RunlineTypes.ContinueToNextSegment, 0, coor[0].id, true);
            }

            // Makes the container's first runline the KP provider, when the container has
            // at least one runline.
            if (runC.m_Children.Count > 0)
                GlobalSingleton.DataModel.SetKpProvider(runC.m_Children[0] as NMRunline);

            runMgr.Refresh();
        }


        private static void CreateWaypoints(List<Positions> rx, WaypointManager wayMgr, string filepath)
        {
            // A container found by name is reused without becoming current. Only a newly created
            // one is made the current waypoint container.
            string fileName = Path.GetFileNameWithoutExtension(filepath) + "_Rx";
            WaypointFile waypointF = wayMgr.getSelectables<WaypointFile>().FirstOrDefault(o => o.Name == fileName);
            if (waypointF == null)
            {
                waypointF = wayMgr.CreateNewWaypointFile(fileName);
                GlobalSingleton.DataModel.SetCurrentWaypointContainer(waypointF);
                wayMgr.Refresh();
            }

            // Waypoints are appended on every import, so loading a file twice adds its receivers
            // twice.
            foreach (Positions wp in rx)
            {
                Alvetro.Common.MGeometry.EVector3D position = new Alvetro.Common.MGeometry.EVector3D(wp.easting, wp.northing, wp.depth);
                Waypoint rxpos = new Waypoint(position, null);
                rxpos.EModel.Name = wp.id;
                waypointF.AddChild(rxpos);
            }

            waypointF.Refresh();
        }

        private static void ParseXML(string sFile, List<Positions> rx, List<Positions[]> tx)
        {
            simpleXMLReader xmlR = new simpleXMLReader(sFile);
            string towlines = "towlines";
            string receivers = "receiverdrops";

            // Both sections must exist, otherwise nothing is parsed.
            if (xmlR.findChild(receivers) == null) return;
            if (xmlR.findChild(towlines) == null) return;

            simpleXMLTag receiversTag = xmlR.findChild(receivers);
            for (int i = 0; i < receiversTag.subTags.Count; i++)
            {
                var receiverP = receiversTag.subTags[i];
                string wpid = receiverP.getParam("id");
                // Only ids containing "Rx" are kept, with case-sensitive matching: "Rx12" is kept,
                // "rx12" is not.
                if (wpid.Contains("Rx"))
                {
                    var posTag = receiverP.findChild("position");
                    // The constructor takes northing before easting, matching the attribute names
                    // read here.
                    Positions r = new Positions(wpid, posTag.getParam("northing"), posTag.getParam("easting"));
                    rx.Add(r);
                }
            }

            var towlinesTag = xmlR.findChild(towlines);
            for (int i = 0; i < towlinesTag.subTags.Count; i++)
            {
                var towP = towlinesTag.subTags[i];

                // Each tow line needs "sol" and "eol" children, each holding a "position" tag with
                // the coordinates.
                var sol = towP.findChild("sol").findChild("position");
                var eol = towP.findChild("eol").findChild("position");

                string id = towP.getParam("id");

                Positions rStart = new Positions(id, sol.getParam("northing"), sol.getParam("easting"));
                Positions rEnd = new Positions(id, eol.getParam("northing"), eol.getParam("easting"));
                tx.Add(new Positions[] { rStart, rEnd });
            }

        }

        /// <summary>
        /// Integer grid position with an id. Text that long.TryParse rejects gives 0: "123.4" fails
        /// under NumberStyles.Integer and becomes 0.
        /// </summary>
        private class Positions
        {
            public long northing;
            public long easting;
            public long depth;
            public string id;

            public Positions(string id, string northing, string easting, string depth = null)
            {
                this.id = id;
                long.TryParse(northing, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.northing);
                long.TryParse(easting, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.easting);
                if (depth == null)
                {
                    // Without depth text the depth is 0.
                    this.depth = 0;
                }
                else
                {
                    long.TryParse(depth, NumberStyles.Integer, CultureInfo.InvariantCulture, out this.depth);
                }
            }
        }
    }
}
