using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using NaviModel.UI;

namespace NaviModel.Event
{
    /// <summary>
    /// Exporter class to support export of events in Shape (.shp) format.
    /// </summary>
    public class ShapeExport
    {

        /// <summary>
        /// Entry point for the SHP export command. It reports every file written, which can be up
        /// to three.
        /// </summary>
        public static void onExportAsSHP(ENMSelectable root)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EventingExportShp, null))
                return;
            string filename = UI.GUI.saveFileDialog(root, ".shp", "Export shp");
            if (filename == null)
                return;

            showFileReadyMessage(ExportSHP(filename, getItems(root)));
        }


        /// <summary>
        /// Representation of Event ready to be exported as a ShapeItem
        /// </summary>
        public class ShapeItem
        {
            /// <summary>
            /// Attributes to export as a dict of column name and value
            /// </summary>
            public Dictionary<string, string> attributes;
            /// <summary>
            /// Exportable shape geometry
            /// </summary>
            public Alvetro.Utils.ShapeFile.ShapeItem si;

            public ShapeItem(Alvetro.Utils.ShapeFile.ShapeItem si, Dictionary<string, string> attributes)
            {
                this.attributes = attributes;
                this.si = si;
            }

        }

        /// <summary>
        /// Get all items that should be exported
        /// </summary>
        /// <param name="root">Root object. Events in object including all nested objects will be collected and converted into ShapeItems</param>
        /// <returns></returns>
        public static List<ShapeItem> getItems(ENMSelectable root)
        {
            var evsAll = NaviModel.Event.EventHelp.getEventsUnder(root);
            //gather items
            List<ShapeItem> items = new List<ShapeItem>();
            foreach (var ev in evsAll)
            {
                items.Add(new ShapeItem(GetShapeItem(ev), GetAttributes(ev)));
            }
            return items;
        }
        /// <summary>
        /// Export items to .shp files
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="items"></param>
        /// <returns>List of files that have been written.</returns>
        public static List<string> ExportSHP(string filename, List<ShapeItem> items)
        {
            //Sort items
            List<ShapeItem> vPolygons = items.Where(k => k.si is ShapeFile.PolygonType).ToList();
            List<ShapeItem> vPolylines = items.Where(k => k.si is ShapeFile.PolylineType).ToList();
            List<ShapeItem> vPoints = items.Where(k => k.si is ShapeFile.PointType).ToList();
            //omit postfix if only one type is present
            bool hasPolygon = vPolygons.Count > 0;
            bool hasPolyline = vPolylines.Count > 0;
            bool hasPoints = vPoints.Count > 0;
            // The suffix is dropped only when this is the sole type present. For example, with
            // points only, "a.shp" is written unchanged; with points and lines, "a.points.shp" and
            // "a.lines.shp" are written.
            string postfixPolygon = hasPolygon && !hasPolyline && !hasPoints ? "" : ".polygons";
            string postfixLine = !hasPolygon && hasPolyline && !hasPoints ? "" : ".lines";
            string postfixPoint = !hasPolygon && !hasPolyline && hasPoints ? "" : ".points";

            List<string> vFiles = new List<string>();
            //export to individual files
            saveshape(vPolygons, filename, postfixPolygon, vFiles);
            saveshape(vPolylines, filename, postfixLine, vFiles);
            saveshape(vPoints, filename, postfixPoint, vFiles);
            return vFiles;
        }


        private static void saveshape(List<ShapeItem> items, string filename, string type, List<string> vFiles)
        {
            // Empty groups produce no file and are not added to the reported list.
            if (items.Count == 0)
            {
                return;
            }

            ShapeFile shapefile = new ShapeFile();

            //assign items to shapefile
            foreach (var item in items)
            {
                // The index of the item just added is used to tie its attribute row to it.
                var iIndex = shapefile.m_vItems.Count;
                shapefile.m_vItems.Add(item.si);

                //assign attributes for shape item
                foreach (var attribute in item.attributes)
                {
                    shapefile.setAttribute(iIndex, attribute.Key, attribute.Value);
                }
            }

            //create seperate export type filenames
            var dir = Path.GetDirectoryName(filename);
            var name = Path.GetFileNameWithoutExtension(filename);
            var ext = Path.GetExtension(filename);
            // The type suffix is inserted before the extension, so "survey.shp" with ".lines"
            // becomes "survey.lines.shp".
            var file = Path.Combine(dir, name + type + ext);

            shapefile.save(file, DBSurvey.Helper.GetSimpleGeodesy());
            vFiles.Add(file);
        }

        private static void showFileReadyMessage(List<string> vFiles)
        {
            // A single file uses the standard ready message. Multiple files get a custom dialog
            // that lists them all.
            if (vFiles.Count == 0)
            {
                EMessageBox.Show("No events were found to export.", "Export shp", "OK", MessageIcon.Information);
                return;
            }
            if (vFiles.Count == 1)
            {
                EUtil.showFileReadyMessage(vFiles.First(), null, false, true);
                return;
            }

            string buttons = "OK|Open in default editor{.shp}|Open containing folder{folder}";
            int res = EMessageBox.Show($"The following files have been exported:{System.Environment.NewLine}{string.Join(System.Environment.NewLine, vFiles)}"
                , "Files ready", buttons, MessageIcon.Information);

            // Button indices follow the order in the buttons string: 0 is OK, 1 opens the files, 2
            // opens the folder.
            if (res == 1)
            {
                string s = string.Empty;
                try
                {
                    // s tracks the file being started so the error names it. The first failure
                    // stops the remaining files from opening.
                    foreach (string file in vFiles)
                        EProcess.Start(s = file);
                }
                catch (System.Exception e)
                {
                    EMessageBox.Show(s + "\n\n" + e.Message, "Couldn't start process", "OK", MessageIcon.Error);
                }
            }

            if (res == 2)
            {
                EUtil.OpenFolder(vFiles.First());
            }
        }


        /// <summary>
        /// Generate export item for event in representation ready to be exported depending on the event type:
        /// - Polygon
        /// - Polyline
        /// - Point
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        private static ShapeFile.ShapeItem GetShapeItem(NaviModel.Event.Event ev)
        {

            if (ev is NaviModel.Event.IShapeGeometry item)
            {
                var points_cm = item.getShape_abs_cm();
                var points_m = points_cm.Select(q => q * 0.01).ToList();
                // Any closed loop makes the event a polygon whose parts are the loops; otherwise
                // all points form a single polyline part.
                var loops = Geometry.getLoops(points_m); //get loops
                if (loops.Count > 0) // polygon when loops
                {
                    // 15, 13 and 11 are passed through as the shape type codes of each item type.
                    return new ShapeFile.PolygonType(15)
                    {
                        parts = loops
                    };
                }
                else //polyline when not a loop
                {
                    return new ShapeFile.PolylineType(13)
                    {
                        parts = new List<List<EVector3D>>() { points_m }
                    };
                }
            }
            else
            {
                return new ShapeFile.PointType(11)
                {
                    point = ev.Location_m //point in local coder coordinates
                };
            }
        }

        /// <summary>
        /// Get attributes for an event including properties used in button column (Length, Width, Height ...)
        /// </summary>
        /// <param name="ev"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetAttributes(NaviModel.Event.Event ev)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes["Name"] = ev.EModel.Name;
            foreach (var item in ev.GetStaticValues())
                attributes[item.Key + "(S)"] = item.Value;
            foreach (var item in ev.GetDynamicNameKeyPairs())
                attributes[item.Key + "(D)"] = ev.GetDynamicValueStringForExport(item.Value);

            // Property values are written last and overwrite any static or dynamic key already
            // named Length, Width and so on.
            AssignPropertiesValues(attributes, ev);
            return attributes;
        }

        private static void AssignPropertiesValues(Dictionary<string, string> attributes, NaviModel.Event.Event ev)
        {
            //add attributes from Properties view
            attributes["Length"] = ev.Length.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["Width"] = ev.Width.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["Height"] = ev.Height.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["Rotation"] = ev.Rotation.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["Area"] = ev.Area.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["Volume"] = ev.Volume.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["LinkedLength"] = ev.LinkedLength.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["LinkWidth_m"] = ev.LinkWidth_m.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["LinkedHeight"] = ev.LinkedHeight.ToString(System.Globalization.CultureInfo.CurrentCulture);
            attributes["LinkedHeight_KP"] = ev.LinkedHeight_KP.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }
    }
}
