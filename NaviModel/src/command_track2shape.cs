/*
 * Exports track lines from external database blocks to a PolylineZ shapefile, one feature per
 * block. Each block file is read with WReader, whose track callback collects e, n, depth and kp
 * values. These become the polyline's XYZ vertices and its M values. Feature attributes come from
 * the block's metadata and from its parsed external path, and the shapefile is saved once at the
 * end with the configured geodesy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System.Xml.Linq;
using ReaderLib;

namespace NaviModel
{
    class command_track2shape
    {
        private class track2shape_parameters
        {
            public List<string> files;
            public string shapefn;
            public bool overwrite;
            public SimpleGeodesy geodesy;

        }
        public static void execute(string xml_file)
        {
            track2shape_parameters p = getParameters_trackshape(xml_file);
            CommandUtil.ensurePathReady(p.shapefn, p.overwrite);
            var shp = new ShapeFile();
            foreach (var file in p.files)
            {

                // ni may be null, and the ?. below then leaves Name, StartTime and EndTime null
                // rather than failing.
                var ni = NEDBAccess.openBlock(file, false);

                List<trackrec> recs = new List<trackrec>();
                WReader wreader = new WReader();
                // Each record the reader raises is appended in the order it arrives, which becomes
                // the vertex order of the line.
                wreader.onTrackData += (e, n, depth, kp, heading, pitch, roll, tide, time) =>
                {
                    recs.Add(new trackrec(e, n, depth, kp));
                };
                wreader.readFile(file, "");

                ShapeFile.PolylineType polyline = new ShapeFile.PolylineType(ShapeFile.ShapeType.PolylineZ);
                // The track becomes a single part, and vm gets one kp per vertex, so both lists
                // have the same length.
                polyline.parts.Add(recs.Select(x => new EVector3D(x.e, x.n, x.depth)).ToList());
                polyline.vm.AddRange(recs.Select(x => x.kp).ToList());

                shp.m_vItems.Add(polyline);
                NaviEditExternalPath neExternalPath = new NaviEditExternalPath(file);
                var runlineName = getRunlineName(neExternalPath);

                // Count - 1 is the index of the polyline just added, which ties these attributes
                // to that feature.
                shp.setAttribute(shp.m_vItems.Count - 1, "Name", ni?.name);
                shp.setAttribute(shp.m_vItems.Count - 1, "Runline", runlineName);
                shp.setAttribute(shp.m_vItems.Count - 1, "Server", neExternalPath.server);
                shp.setAttribute(shp.m_vItems.Count - 1, "Database", neExternalPath.database);
                shp.setAttribute(shp.m_vItems.Count - 1, "Blockid", neExternalPath.block);
                shp.setAttribute(shp.m_vItems.Count - 1, "StartTime", ni?.StartTime.ToStringEE());
                shp.setAttribute(shp.m_vItems.Count - 1, "EndTime", ni?.EndTime.ToStringEE());

            }
            shp.save(p.shapefn, p.geodesy);

        }

        /// <summary>
        /// Reopens the block from the path's string form. Any exception is logged and gives null,
        /// so an unreachable database leaves Runline empty without stopping the export.
        /// </summary>
        private static string getRunlineName(NaviEditExternalPath neExternalPath)
        {
            try
            {
                var neDB = NEDBAccess.openBlock(neExternalPath.ToString(), false);
                if (neDB != null)
                {
                    return neDB.getRunlineName(neDB.FolderID);
                }
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage("Unable to connect to NaviEdit Database " + neExternalPath.ToString() + ". Cannot get runline name. Error: " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Shape/path and Shape/OverwriteExistingFile are read through the slash-path lookup in
        /// XElementExtensions. Geodesy and Database must exist because getElement defaults to
        /// required.
        /// </summary>
        private static track2shape_parameters getParameters_trackshape(string xml_file)
        {
            XDocument doc = XDocument.Load(xml_file);
            return new track2shape_parameters()
            {
                shapefn = doc.Root.getAttributeString("Shape/path"),
                overwrite = doc.Root.getAttributeBool("Shape/OverwriteExistingFile"),
                geodesy = CommandUtil.readGeodesy(doc.Root.getElement("Geodesy")),
                files = CommandUtil.readExternalPathsFromDatabaseBlock(doc.Root.getElement("Database")),
            };
        }

        /// <summary>
        /// One track sample; e, n and depth become a vertex, and kp becomes its M value.
        /// </summary>
        class trackrec
        {
            public double e;
            public double n;
            public double depth;
            public double kp;
            public trackrec(double e, double n, double depth, double kp)
            {
                this.e = e;
                this.n = n;
                this.depth = depth;
                this.kp = kp;
            }
        }
    }
}
