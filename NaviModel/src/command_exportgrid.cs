/*
 * Exports one gridded surface from a NaviModel database as a text file with one formatted x, y, z
 * line per grid cell. execute reads and checks the parameters, prepares the output path, resolves
 * the surface to a file id and picks the z scale for that surface. It then derives a sampling
 * level and a set of 64×64-cell tiles that covers the surface's maps. Each tile is written in turn
 * through writeTile, which samples interpolated values from a shared TileCache.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using System;
using System.IO;

namespace NaviModel
{
    public class command_exportgrid
    {        
        /// <summary>
        /// Command parameters with their defaults; expose binds each field to its key in the
        /// command file.
        /// </summary>
        class ExportGrid_parameters
        {
            public string dbfile = string.Empty;
            public string Surface = "Average";
            public double CellSize = 1;
            public string outfile = string.Empty;
            public bool OverwriteExistingFile = true;
            public string separator = ",";
            public double scalexy = 1;
            public double scalez = 1;
            public int numdecimalsxy = 2;
            public int numdecimalsz = 2;
        }
        static void expose(ExportGrid_parameters p, CliSerializer q)
        {
            q.AttributeString("dbfile", ref p.dbfile);
            q.AttributeString("Surface", ref p.Surface);     
            // The cell size key lists two spellings separated by a bar.
            q.AttributeDouble("CellSize|CelSize", ref p.CellSize);
            q.AttributeString("Outfile", ref p.outfile);
            q.AttributeBool("OverwriteExistingFile", ref p.OverwriteExistingFile);
            q.AttributeString("separator",ref p.separator);
            q.AttributeDouble("scalexy", ref p.scalexy);
            q.AttributeDouble("scalez", ref p.scalez);
            q.AttributeInt("numdecimalsxy", ref p.numdecimalsxy);
            q.AttributeInt("numdecimalsz", ref p.numdecimalsz);
        }
        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            var p = CommandUtil.getAndLogParameter<ExportGrid_parameters>(xml_file, "ExportGrid", expose);                
            veryfyInput(p);
            // The output path is prepared before the database is opened, so a path that cannot be
            // written stops the command before any reading work.
            CommandUtil.ensurePathReady(p.outfile, p.OverwriteExistingFile);
            NaviModelBaseDB db = DbFactory.opendb(p.dbfile);
            // The translated name, not the raw parameter, feeds both the z converter choice and
            // the file id lookup; the error message below still quotes the raw parameter.
            string surfaceName = CommandUtil.translateSurfaceName(p.Surface, db);
            ITileValueConverter tileValueConverter = createzconverter(surfaceName);

            int fileid = db.getFileID(surfaceName, false);
            if (fileid == -1)
                throw new Exception("Surface " + p.Surface + " does not exist in the db file " + p.dbfile + ". Available surfaces are " + CommandUtil.getAvailableSurfaces(db));

            const int numCellsInTile = 64; 
            // Cell size arrives in metres and is rounded to whole centimetres, e.g. 0.5 gives 50
            // cm and a tile of 64 × 50 = 3200 cm.
            int cellsize_cm = (int)Math.Round(p.CellSize * 100); 
            int tilesize_cm = numCellsInTile * cellsize_cm;
            // The sampling level is chosen from the requested cell size and the database's own
            // cell size, and the map tiles below are read at that level.
            int level = Geometry.findSamplingLevel(cellsize_cm, db.cellSize);
            int maptileSize_cm = (int)db.mapSize_cm(level);

            var tileset = Geometry.getBoundingTileset(
                db.getMapsByLookup(fileid, level),
                maptileSize_cm,
                tilesize_cm);

            TileCache tc = new TileCache(db, level, surfaceName);
            // The whole file is written in tile order, so lines are grouped by tile rather than
            // sorted over the full extent.
            StreamWriter sw = new StreamWriter(p.outfile);
            for (int i = 0; i < tileset.Count; i++)
            {
                int[] tile = tileset[i];
                writeTile(tile, tilesize_cm, cellsize_cm, tc, sw, tileValueConverter, p);
                progress.onProgress((i + 1.0) / tileset.Count, null);
            }
            sw.Close();
        }

        /// <summary>
        /// Tile indices are scaled by the tile size, e.g. tile [3, 1] with 3200 cm tiles covers x
        /// 9600–12800 and y 3200–6400 cm. The upper bounds are exclusive, so each tile yields at
        /// most 64 × 64 lines, filled row by row.
        /// </summary>
        private static void writeTile(int[] tile, double tilesize_cm, double cellsize_cm, TileCache tc, StreamWriter sw, ITileValueConverter zc, ExportGrid_parameters p)
        {
            double startx_cm = tile[0] * tilesize_cm;
            double starty_cm = tile[1] * tilesize_cm;
            double endx_cm = startx_cm + tilesize_cm;
            double endy_cm = starty_cm + tilesize_cm;

            xyzformater f = new xyzformater(p.scalexy, p.scalez, p.numdecimalsxy, p.numdecimalsz, p.separator);
            
            for (double y_cm = starty_cm; y_cm < endy_cm; y_cm += cellsize_cm)
            {
                for (double x_cm = startx_cm; x_cm < endx_cm; x_cm += cellsize_cm)
                {
                    double z_cm = tc.getInterpolatedz(x_cm, y_cm);
                    // Cells where getInterpolatedz returns exactly this value produce no line.
                    if (z_cm != -2147483648.0)
                    {
                        // Centimetre coordinates are divided by 100; any further scaling and the
                        // rounding come from the formatter.
                        double x = x_cm * 0.01;
                        double y = y_cm * 0.01;                        
                        double z = zc.tohumanvalue(z_cm);
                        string s = f.tostring(x, y, z);
                        sw.WriteLine(s);
                    }
                }
            }
        }

        
        /// <summary>
        /// Turns a stored surface value into the value written to the file.
        /// </summary>
        interface ITileValueConverter { double tohumanvalue(double mapval); }                
        
        class scaleconverter : ITileValueConverter
        {           
            readonly double scale;            
            public scaleconverter(double scale) { this.scale = scale; }
            public double tohumanvalue(double mapval)
            {
                return mapval * scale;
            }
        }

        /// <summary>
        /// Matching ignores case. Depth, min and max maps, and any unlisted surface, are scaled by
        /// 0.01 (stored 1234 becomes 12.34); count values pass through unchanged; std values are
        /// scaled by 0.001.
        /// </summary>
        private static ITileValueConverter createzconverter(string surface)
        {            
            if (surface.ToLower() == "depth.map") return new scaleconverter(0.01);
            if (surface.ToLower() == "min.map") return new scaleconverter(0.01);
            if (surface.ToLower() == "max.map") return new scaleconverter(0.01);
            if (surface.ToLower() == "count.map") return new scaleconverter(1);
            if (surface.ToLower() == "std.map") return new scaleconverter(0.001);
            
            return new scaleconverter(0.01);
        }
        /// <summary>
        /// Only the database file is checked; the output path is handled by ensurePathReady.
        /// </summary>
        private static void veryfyInput(ExportGrid_parameters p)
        {
            if (File.Exists(p.dbfile) == false) 
                throw new Exception("File does not exist: " + p.dbfile);            
        }
    }
}
