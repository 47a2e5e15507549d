/*
 * Lets the user pick one or more surfaces that have stored tiles. For each pick it counts every
 * valid cell value across all of that surface's tiles into a histogram and shows the result in a
 * window docked at the bottom of the main form.
 */
using Alvetro.Common.DTM;
using SelroNor;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Maps = Alvetro.Common.DTM.Maps;

namespace NaviModel
{
    public class SurfaceHistogram
    {
        public static void onSurfaceHistogram(NaviModelBaseDB db)
        {
            // get a list of known surfaces
            List<string> surfacenames = db.getAllSurfacesThatActuallyHaveTiles();

            // remove the prefixed / postfixed surface tags
            surfacenames = surfacenames.Select(k => Maps.StockSurface.getHumaReadableSurfaceName(k)).Where(k => k != null).ToList();

            // choose one
            List<int> selected = EUtil.listSelectMultiple(surfacenames, "Surface");
            // A null selection ends the command without any histograms; the selected indices refer
            // to the filtered list of readable names.
            if (selected == null) return;

            foreach (int sel in selected)
            {
                string surfname = surfacenames[sel];
                Maps.StockSurface.SurfaceInfo surfaceinfo = Maps.StockSurface.getInfo(surfname);
                buildHistogram(db.getFileID(surfaceinfo.mapfn, false), surfaceinfo.mapscale, surfname, db);
            }
        }

        private static void buildHistogram(int mapid, int labelscale, string caption, NaviModelBaseDB db)
        {
            // A file id of 0 is treated as having no map, so no window is shown.
            if (mapid == 0) return;
            Histogram h = new Alvetro.Common.MGeometry.Histogram();
            foreach (int[] t in db.getAllMaps(mapid, 32))
            {
                int[] tile = db.loadMap(mapid, t);
                for (int i = 0; i < tile.Length; i++)
                {
                    // Cells holding int.MinValue are left out of the counts.
                    if (tile[i] != int.MinValue) h.add(tile[i]);
                }
            }
            HistogramForm nhf = new HistogramForm();
            // The factor passed is 1/mapscale, for example 0.01 when mapscale is 100.
            nhf.setup(h, caption, false, 1.0 / labelscale, false);
            MainForm.setDocking(nhf, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
            // With HideOnClose false, closing the window closes it rather than hiding it.
            nhf.HideOnClose = false;
            nhf.Show(GlobalSingleton.MF.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
        }
    }
}
