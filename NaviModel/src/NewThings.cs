#region Using directives

using System;

using System.Windows.Forms;

using Alvetro;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using CaltaTec;
using Alvetro.MGeodesy;
using NaviModel.ProjectTree;

#endregion

namespace NaviModel
{
    internal class NewThings
    {
        /// <summary>
        /// Make a new Digitized Line
        /// </summary>
        /// <returns></returns>
        public static EDigitizedLine onNewDigitizedLine(ENMSelectable parent)//get root if no container/file has been selected
        {
            //Ask for line name
            string numberlessName = getNewObjectName(parent, "Line");
            // A null result means the prompt was cancelled, and then nothing is created.
            string waypointName = EUtil.GetUserString("Name", "New Line", numberlessName);
            if (waypointName == null) return null;

            // The default manager is fetched only after the user confirms, so cancelling the name
            // prompt does not create it.
            if (parent == null)
                parent = (ENMSelectable)GlobalSingleton.DataModel.GetDigitizedLineManager(true);

            EDigitizedLine line = new EDigitizedLine();
            line.EModel.Name = waypointName;

            // If digitizing does not start, the line is never added to the tree, so cancelling
            // leaves nothing behind.
            if (!line.StartDigitizing())
                return null;

            parent.AddChild(line);
            GlobalSingleton.DataModel.Select(line);
            return line;
        }

        /// <summary>
        /// Creates a new waypoint from the current settings
        /// </summary>
        /// <param name="parent">Should this be a waypoint to a specific folder or just to the main folder</param>
        /// <returns></returns>
        public static Waypoint onNewWaypoint(WaypointFile parent) //get root if no folder/file has been selected
        {
            //Ask for Waypoint name
            WaypointFile.NewWaypointSettings ws = new WaypointFile.NewWaypointSettings(getNewObjectName(parent, "Waypoint"), 
                GlobalSingleton.getTargetENZ_m());
            AutoForm af = new AutoForm(ws, "New Waypoint");
            if (!af.ShowDialog(GlobalSingleton.MF)) return null;
            // The entered settings are stored only after the dialog is confirmed, so a cancelled
            // dialog leaves the recent settings unchanged.
            ws.SetRecentSettings();

            // A waypoint with no folder gets a new, uniquely named waypoint group of its own
            // instead of going straight into the manager.
            if (parent == null)
            {
                WaypointManager manager = GlobalSingleton.DataModel.GetWaypointManager(true);
                parent = manager.AddContainer(getNewObjectName(manager, "Waypoints"));
            }

            Waypoint w = new Waypoint(ws.GetLocation(), ws.GetOrientation());
            w.EModel.Name = ws.name;
            parent.AddWayPoint(w);
            // The view moves to the new waypoint only after it has been added to its folder.
            w.onMoveTo();

            GlobalSingleton.DataModel.Select(w);
            return w;
        }

        /// <summary>
        /// Generate a new chart 
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static Chart onNewChart(ChartSeries parent)//get root if no folder/file has been selected
        {
            // The chart name root is empty, so without a parent the suggestion is just "1",
            // because Trim drops the leading space.
            string numberlessName = getNewObjectName(parent, "");
            //Ask for the name of the new chart
            string chartName = EUtil.GetUserString("Name", "New Chart", numberlessName);
            if (chartName == null) return null;

            if (parent == null)
            {
                ChartManager manager = GlobalSingleton.DataModel.GetChartManager(true);
                parent = new ChartSeries();
                parent.EModel.Name = getNewObjectName(manager, "Charts");
                manager.AddChild(parent);
            }

            ECamera camera = GlobalSingleton.glp.Camera;
            EVector3D npos = camera.TargetENZ_cm;
            double wpx = camera.m_nWindowSizeX_px;
            double hpx = camera.m_nWindowSizeY_px;
            double wcm = camera.LogicSize_cm(wpx, npos);
            double hcm = camera.LogicSize_cm(hpx, npos);

            // Half the view extent, scaled by 0.49 rather than 0.5, so the chart frame sits just
            // inside the visible window on each side. For a 1000 cm wide view, wrcm is 490 cm,
            // giving a 980 cm wide box.
            double wrcm = wcm * 0.49;
            double hrcm = hcm * 0.49;

            EBoundingBox bbox = new EBoundingBox();
            bbox.Add(npos.x - wrcm, npos.y - hrcm, 0);
            bbox.Add(npos.x + wrcm, npos.y + hrcm, 0);

            // The bearing is the negated camera Z angle, wrapped into the range -180 to 180. A
            // camera angle of 270 gives -270, which becomes 90.
            double bearing = -camera.ZAngle_deg;
            while (bearing < -180)
                bearing += 360;
            while (bearing > 180)
                bearing -= 360;
            Chart c = new Chart(bbox, chartName, bearing, 0);

            // TargetENZ_cm is in centimetres while the chart depth is in metres. A z of 1500 cm
            // gives 15 m.
            c.m_dDepth_m = npos.z * 0.01;

            parent.AddChild(c);
            GlobalSingleton.DataModel.Select(c);
            return c;
        }

        public static string getNewObjectName(ENMSelectable parent, string nameroot)
        {
            // Without a parent there are no siblings to compare against, so numbering starts at 1.
            // For example, "Line" gives "Line 1".
            if (parent == null)
                return (nameroot + " 1").Trim();

            return parent.getUniqueChildName(nameroot);
        }

        internal static void onNewRunline(RunlineManager parent)
        {
            // Runlines can only be created with master capabilities. Otherwise the method returns
            // silently, before any prompt is shown.
            if (!SyncRoot.HasMasterCapabilities())
                return;

            string numberlessName = getNewObjectName(parent, "Runline");
            //Ask for the name of the new rl
            string rlName = EUtil.GetUserString("Name", "New Runline", numberlessName);
            if (rlName == null) return;

            if (parent == null)
                parent = GlobalSingleton.DataModel.GetRunlineManager(true);

            parent.CreateNewRunline(rlName);
        }

        internal static void onNewChartSeries()
        {
            ChartManager chartManager = GlobalSingleton.DataModel.GetChartManager(true);
            string numberlessName = getNewObjectName(chartManager, "Charts");
            //Ask for the name of the new ch_ folder
            string ch_Name = EUtil.GetUserString("Name", "New chart series", numberlessName);
            if (ch_Name == null) return;
            ChartSeries charts = new ChartSeries();
            charts.EModel.Name = ch_Name;
            chartManager.AddChild(charts);
            GlobalSingleton.DataModel.Select(charts);
        }

        internal static void onNewWaypointGroup()
        {
            WaypointManager manager = GlobalSingleton.DataModel.GetWaypointManager(true);
            string numberlessName = getNewObjectName(manager, "Waypoints");
            //Ask for the name of the new wp_ folder
            string wp_Name = EUtil.GetUserString("Name", "New waypoint group", numberlessName);
            if (wp_Name == null) return;
            WaypointFile files = manager.AddContainer(wp_Name);
            // to be able to add waypoints immediately afterwards
            GlobalSingleton.DataModel.Select(files);
        }
    }
}
