using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Alvetro.Common.DTM;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Checks and reports of a survey database (the survey's Diagnostics menu): a consistency check of
    /// its surfaces against its depth surface, one tile written as text, and a summary of the database.
    /// </summary>
    public static class DBSurveyDiagnostics
    {
        /// <summary>Logs, per surface, the detail tiles (level 32) it lacks or has beyond the depth surface's, and the file ids without a name.</summary>
        public static void onCheckSanity(NaviModelBaseDB db)
        {
            int depthID = db.getFileID("depth.map", false);
            var depthTiles = new HashSet<Tuple<int, int>>(db.getAllMaps(depthID, 32).Select(t => Tuple.Create(t[0], t[1])));
            int problems = 0;
            foreach (string surface in db.getAllSurfacesThatActuallyHaveTiles())
            {
                var tiles = new HashSet<Tuple<int, int>>(db.getAllMaps(db.getFileID(surface, false), 32).Select(t => Tuple.Create(t[0], t[1])));
                int missing = depthTiles.Count(t => !tiles.Contains(t));
                int extra = tiles.Count(t => !depthTiles.Contains(t));
                if (missing + extra > 0 && !NaviModelBaseDB.isIntensityLayer(surface, ".sidescan"))
                {
                    GlobalSingleton.LogError("Sanity: " + surface + " lacks " + missing + " and has " + extra + " detail tiles beyond depth.map");
                    problems++;
                }
            }
            for (int id = 0; id <= db.getMaxFileID(); id++)
                if (string.IsNullOrEmpty(db.getFileName(id)) && db.getAllMaps(id).Count > 0)
                {
                    GlobalSingleton.LogError("Sanity: file id " + id + " has tiles but no name");
                    problems++;
                }
            GlobalSingleton.LogMessage("Sanity check of " + db.FileName + ": " + (problems == 0 ? "OK" : problems + " problems"));
        }

        /// <summary>Writes the cells of one tile (tile x, tile y of level 32) of a chosen surface as "column row value" lines.</summary>
        public static void onSaveTile(NaviModelBaseDB db)
        {
            List<string> surfaces = db.getAllSurfacesThatActuallyHaveTiles();
            List<int> selected = EUtil.listSelectMultiple(surfaces, "Surface");
            if (selected == null || selected.Count == 0)
                return;
            List<double> xy = EUtil.GetUserDoubles("Tile to save (level 32)", "Save tile", "Tile x,Tile y", "DBSurveyDiagnosticsTile");
            if (xy == null)
                return;
            string surface = surfaces[selected[0]];
            int[] map = db.loadMap(db.getFileID(surface, false), (int)xy[0], (int)xy[1], 32);
            if (map == null)
            {
                EMessageBox.ShowError("No tile " + xy[0] + "," + xy[1] + " in " + surface, "Save tile");
                return;
            }
            int size = db.m_mapInfo.mapsize;
            var sb = new StringBuilder();
            for (int i = 0; i < map.Length; i++)
                sb.AppendLine((i % size) + " " + (i / size) + " " + (map[i] == int.MinValue ? "-" : map[i].ToString()));
            string fn = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(surface) + "_" + xy[0] + "_" + xy[1] + ".txt");
            File.WriteAllText(fn, sb.ToString());
            if (EMessageBox.Show(fn, "Save tile", "OK|Open folder") == 1)
                EUtil.OpenFolder(fn);
        }

        /// <summary>Writes the database's cell and map size, its files and its surfaces with their tile counts to a text file.</summary>
        public static void onSaveSummary(NaviModelBaseDB db)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Database: " + db.FileName);
            sb.AppendLine("Cell size (cm): " + db.cellSize);
            sb.AppendLine("Map size (cells): " + db.m_mapInfo.mapsize);
            sb.AppendLine("Files:");
            for (int id = 0; id <= db.getMaxFileID(); id++)
            {
                string name = db.getFileName(id);
                if (!string.IsNullOrEmpty(name))
                    sb.AppendLine("  " + id + " " + name + " " + db.getExternalPath(id));
            }
            sb.AppendLine("Surfaces:");
            foreach (string surface in db.getAllSurfacesThatActuallyHaveTiles())
                sb.AppendLine("  " + surface + " " + db.getAllMaps(db.getFileID(surface, false)).Count + " tiles");
            string fn = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(db.FileName) + "-summary.txt");
            File.WriteAllText(fn, sb.ToString());
            if (EMessageBox.Show(fn, "Save summary", "OK|Open folder") == 1)
                EUtil.OpenFolder(fn);
        }
    }
}
