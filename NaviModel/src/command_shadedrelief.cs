/*
 * Renders a hillshade of one surface in a model database as a tiled, deflate-compressed ARGB
 * GeoTIFF, then writes georeference side files. execute covers the bounding box of every tile in
 * the surface and writes tiles from the top row down. Each cell takes its depth, optionally
 * filling gaps from neighbours within Outlines cells. The cell is shaded by the angle between the
 * light vector and a slope vector built from its four neighbours, then tinted by a ColorMode.
 * ColorMode gives either flat grey or a grey level from intensity layers stretched between two
 * histogram levels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using static Alvetro.Utils.TiffWriter;

namespace NaviModel
{
    public class command_shadedrelief
    {
        /// <summary>
        /// The initial field values are what exposeQ receives by reference when the parameters are
        /// read.
        /// </summary>
        private class ShadedRelief_parameters
        {
            public SimpleGeodesy geodesy;
            public string dbfile = @"c:\temp\default.db";
            public string surface = "Average";
            public string color = "Grey";
            public double scalez = 1;
            public bool overwrite = true;
            public string imagefile = @"c:\temp\default.db.tiff";
            public int outlines = 1;
        }

        public static void execute(string xml_file)
        {
            ConsoleProgress pr = new ConsoleProgress();
            // exposeQ maps each XML path onto a field of p, and the values are logged as they are
            // read.
            ShadedRelief_parameters p = CommandUtil.getAndLogParameter<ShadedRelief_parameters>(xml_file, "ShadedRelief", exposeQ);
            veryfyInput(p);
            CommandUtil.ensurePathReady(p.imagefile, p.overwrite);

            var db = DbFactory.opendb(p.dbfile);

            string surfaceName = CommandUtil.translateSurfaceName(p.surface, db);
            // getFileID returning -1 means the translated surface name is not a layer in this db.
            if (db.getFileID(surfaceName, false) == -1)
                throw new Exception("Surface " + p.surface + " does not exist in the db file " + p.dbfile + ". Available surfaces are " + CommandUtil.getAvailableSurfaces(db));

            int cellsize = db.cellSize;
            int mapsize = db.m_mapInfo.mapsize; // Tile size in pixels

            TileCache tcache = new TileCache(db, 32, surfaceName);

            EBoundingBoxi alltiles = new EBoundingBoxi(tcache.getMaps());
            // Tile indices become cell indices by multiplying by mapsize, and the upper bounds are
            // exclusive, hence the +1. For example, tiles with x from 2 to 4 and mapsize 256 give
            // cells 512..1280, an image 768 pixels wide.
            int cMinX = alltiles.xmin * db.m_mapInfo.mapsize;
            int cMaxX = (alltiles.xmax + 1) * db.m_mapInfo.mapsize;
            int cMinY = alltiles.ymin * db.m_mapInfo.mapsize;
            int cMaxY = (alltiles.ymax + 1) * db.m_mapInfo.mapsize;
            // Cell size in cm from the tile cache. Metres are cells × cellsize × 0.01, so 4000
            // cells at 50 cm span 2000 m.
            cellsize = tcache.CellSize_cm;
            double minx_m = (cMinX * cellsize * 0.01);
            double maxx_m = (cMaxX * cellsize * 0.01);
            double miny_m = (cMinY * cellsize * 0.01);
            double maxy_m = (cMaxY * cellsize * 0.01);

            // The image size is given as rows (Y span) then columns (X span), and the TIFF tiles
            // match the db tiles one to one.
            TiffOptions options = new TiffOptions(cMaxY - cMinY, cMaxX - cMinX)
            {
                storageType = StorageTypes.TILES,
                TileWidth = mapsize,
                TileHeight = mapsize,
                pixelFormat = PixelFormats.ARGB,
                sampleFormat = SampleFormats.BYTE,
                CompressionType = CompressionTypes.Deflate
            };

            var coordSys = GeodesyCalculator.create(p.geodesy.GetAlvetroReferenceSystem().EpsgSystem);

            // The anchor is the top-left corner (min X, max Y) because rows are written north to
            // south. The pixel size is the cell size in metres on both axes.
            options.addGeoTiffInfo(new EVector2D(cMinX * cellsize * 0.01, cMaxY * cellsize * 0.01), new EVector2D(cellsize * 0.01, cellsize * 0.01), coordSys);
            Stream stream = new FileStream(p.imagefile, FileMode.Create);
            TiffWriter tw = new TiffWriter(options, stream);

            int emptyargb = 0;
            // Compressed once and reused for every missing tile. ARGB value 0 has zero alpha, so
            // those areas are transparent.
            byte[] emptystuff = tw.compressEmptyTile(emptyargb);
            LightSettings ls = new LightSettings();
            EVector3D lv = ls.getLightVector();
            ColorMode cm = getColorMode(p.color, db);

            // The progress total includes missing tiles, since each grid position advances numtile
            // once.
            int totnumtiles = (alltiles.xmax - alltiles.xmin + 1) * (alltiles.ymax - alltiles.ymin + 1);
            int numtile = 0;
            // The writer receives tiles one after another, so this loop order (largest y first,
            // then x ascending) fixes where each tile lands in the image.
            for (int y = alltiles.ymax; y >= alltiles.ymin; y--)
            {

                for (int x = alltiles.xmin; x <= alltiles.xmax; x++)
                {
                    if (tcache.getTile(x, y) == null)
                    {
                        tw.addPackedTile(emptystuff);
                    }
                    else
                    {
                        // Tile bounds in cm: cell index × cellsize, matching the coordinates
                        // tcache.getCell expects.
                        int minx = x * mapsize * cellsize;
                        int miny = y * mapsize * cellsize;
                        int maxx = (x + 1) * mapsize * cellsize;
                        int maxy = (y + 1) * mapsize * cellsize;

                        EVector3D v = new EVector3D();
                        int cnt = 0;
                        int[] argbs = new int[mapsize * mapsize];
                        // Starting at maxy - 1 makes the tile's top row come first, matching the
                        // north-up image. argbs is filled row by row, with mapsize × mapsize
                        // entries in total.
                        for (int i = maxy - 1; i >= miny; i -= cellsize) // Rows first, and then columns.
                            for (int j = minx; j < maxx; j += cellsize)
                            {
                                int depth = tcache.getCell(j, i);
                                int argb = emptyargb;
                                // Only empty cells are filled, and only when Outlines is above 0;
                                // a cell with no depth nearby stays transparent.
                                if (p.outlines > 0 && depth == int.MinValue)
                                    depth = GetInterpolatedCellDepth(j, i, p.outlines, cellsize, tcache);

                                if (depth != int.MinValue)
                                    argb = CalculateCellColor(tcache, j, i, cellsize, depth, v, p, lv, ls, cm);

                                argbs[cnt++] = argb;
                            }
                        tw.addTile(argbs);
                    }
                    numtile++;
                    pr.onProgress((double)numtile / totnumtiles, null);
                }
            }
            // Done must finish the TIFF structure before the stream is closed.
            tw.Done();
            stream.Close();

            CommandUtil.writeGeoreferenceFiles(minx_m, miny_m, maxx_m, maxy_m, cellsize, p.geodesy, p.imagefile);
        }

        /// <summary>
        /// Function that samples all pixels within a given range (outlines) of a pixel (x,y) and then returns the average of them.
        /// </summary>
        /// <param name="x">X- position in utm</param>
        /// <param name="y">Y- position in utm</param>
        /// <param name="outlines">How far away (in pixels) to scan for known depths</param>
        /// <param name="cellSize_cm">Size of each cell in cm</param>
        /// <param name="tcache">Tilecache of all map depth data</param>
        /// <returns>Interpolated depth as int in centimeters. If no relevant depth is found return int.MinValue.</returns>
        public static int GetInterpolatedCellDepth(int x, int y, int outlines, int cellSize_cm, ISurface tcache)
        {
            // Scans a square of (2 × outlines + 1)² cells, stepping one cellsize at a time, so
            // outlines 1 checks 9 cells including the centre. Any lookup that throws is skipped.
            var depths = new List<int>();
            for (int testY = y + outlines * cellSize_cm; testY >= y - outlines * cellSize_cm; testY -= cellSize_cm)
            {
                for (int testX = x - outlines * cellSize_cm; testX <= x + outlines * cellSize_cm; testX += cellSize_cm)
                {
                    try
                    {
                        int testDepth = tcache.getCell(testX, testY);
                        if (testDepth != int.MinValue)
                            depths.Add(testDepth);
                    }
                    catch
                    {
                    }
                }
            }

            var depth = int.MinValue;
            if (depths.Any())
                depth = (int)depths.Average();
            return depth;
        }

        /// <summary>
        /// Builds the slope vector from central differences: x is east minus west, y is north minus
        /// south, and z is the two-cell span scaled by ScaleZ and negated. A missing neighbour
        /// takes the cell's own depth, which flattens that axis. t is a scratch vector passed in
        /// and overwritten for every cell. The lit colour is forced to alpha 255, so every covered
        /// cell is opaque.
        /// </summary>
        private static int CalculateCellColor(TileCache tcache, int x, int y, int cellSize_cm, int cellDepth, EVector3D t, ShadedRelief_parameters p, EVector3D lightvector, LightSettings ls, ColorMode cm)
        {
            int n = tcache.getCell(x, y + cellSize_cm);
            int s = tcache.getCell(x, y - cellSize_cm);
            int e = tcache.getCell(x + cellSize_cm, y);
            int w = tcache.getCell(x - cellSize_cm, y);
            if (w == int.MinValue) w = cellDepth;
            if (e == int.MinValue) e = cellDepth;
            if (s == int.MinValue) s = cellDepth;
            if (n == int.MinValue) n = cellDepth;
            t.x = e - w;
            t.y = n - s;
            t.z = -(2 * cellSize_cm) * p.scalez;
            // The normalised dot product is the cosine of the angle. Clamping keeps rounding just
            // outside [-1, 1] from making Acos return NaN.
            double lightprod = (lightvector.x * t.x + lightvector.y * t.y + lightvector.z * t.z) / t.len();
            if (lightprod <= -1) lightprod = -1;
            if (lightprod >= 1) lightprod = 1;
            double lightangle = Math.Acos(lightprod) * 180 / Math.PI; // 0 = straight light, 90 = sidelight, 180 = backlight
                                                                      // The further on the sidelights, the more noise we get
            return ls.applyLight(cm.getColor(x, y), lightangle).toArgb() & 0xffffff | unchecked((int)0xff000000);
        }

        /// <summary>
        /// Any value other than "intensity", in any letter case, gives grey; veryfyInput already
        /// limits input to those two.
        /// </summary>
        private static ColorMode getColorMode(string color, NaviModelBaseDB db)
        {
            if (color.ToLower() == "intensity")
                return new IntensityColorMode(db);
            return new GreyColorMode();
        }

        /// <summary>
        /// Each call ties an XML path, relative to the document root, to the field passed by ref.
        /// </summary>
        private static void exposeQ(ShadedRelief_parameters p, CliSerializer q)
        {
            q.AttributeString("Input/dbfile", ref p.dbfile);
            q.AttributeString("Input/ImageFile", ref p.imagefile);
            q.AttributeString("Input/Surface", ref p.surface);
            q.AttributeString("Input/Color", ref p.color);
            q.AttributeDouble("Input/ScaleZ", ref p.scalez);
            q.AttributeInt("Input/Outlines", ref p.outlines);
            q.AttributeBool("Input/OverwriteExistingFile", ref p.overwrite);
            q.AttributeGeodesy("Geodesy", ref p.geodesy);
        }

        private static void veryfyInput(ShadedRelief_parameters p)
        {
            if (!File.Exists(p.dbfile))
                throw new Exception("File does not exist: " + p.dbfile);
            // EndsWith is case-sensitive here, so ".TIF" and ".tiff" are rejected.
            if (!p.imagefile.EndsWith(".tif"))
                throw new Exception("ImageFile must be of type .tif");
            if (p.color.ToLower() != "intensity" && p.color.ToLower() != "grey")
                throw new Exception("Color must be grey or intensity");
            if (p.outlines < 0)
                throw new Exception("Outlines must be larger than 0");

        }
    }

    /// <summary>
    /// Gives an RGB colour, each component 0..255, for the cell at the cm coordinates passed from
    /// CalculateCellColor.
    /// </summary>
    internal abstract class ColorMode
    {
        public abstract EVector3D getColor(int e, int n);
    }

    internal class GreyColorMode : ColorMode
    {
        public override EVector3D getColor(int e, int n)
        {
            // The same mid-grey for every cell, so only the lighting varies.
            return new EVector3D(200, 200, 200);
        }
    }

    /// <summary>
    /// Holds one TileCache per intensity layer in the db. The stretch bounds minI and maxI are
    /// fixed once at construction.
    /// </summary>
    internal class IntensityColorMode : ColorMode
    {
        private NaviModelBaseDB db;
        private double minI;
        private double maxI;
        private List<TileCache> tilecaches = new List<TileCache>();
        public IntensityColorMode(NaviModelBaseDB db)
        {
            this.db = db;
            foreach (string f in db.getFileNames())
                if (NaviModelBaseDB.isIntensityLayer(f, ".sidescanI"))
                {
                    var tcache = new TileCache(db, 32, f);
                    tilecaches.Add(tcache);
                }
            findminmax();
        }

        /// <summary>
        /// Feeds every non-empty value from every tile of every layer into one histogram. The 0.05
        /// and 0.95 points become the stretch bounds, which keeps extreme values from setting the
        /// range.
        /// </summary>
        private void findminmax()
        {
            Histogram hist = new Histogram();
            foreach (TileCache a in tilecaches)
                foreach (int[] map in a.getMaps())
                {
                    int[] xyi = a.getTile(map[0], map[1]);
                    foreach (int I in xyi)
                        if (I != int.MinValue)
                            hist.add(I);
                }
            minI = hist.getMedian(0.05);
            maxI = hist.getMedian(0.95);
        }


        /// <summary>
        /// Averages the layers that have a value at this cell; a cell with none gets grey 140. The
        /// mapping is inverted, so minI maps to 255 and maxI to 0. For example, with minI 100, maxI
        /// 300 and v 150, the level is 255 − 255 × 50 / 200 = 191.25. Results outside 0..255 are
        /// clamped.
        /// </summary>
        public override EVector3D getColor(int e, int n)
        {
            int totI = 0;
            int numInI = 0;
            for (int i = 0; i < tilecaches.Count; i++)
            {
                int I = tilecaches[i].getCell(e, n);
                if (I != int.MinValue)
                {
                    totI += I;
                    numInI++;
                }
            }
            if (numInI == 0)
                return new EVector3D(140, 140, 140);
            double v = totI / numInI;
            double ival = 255 - 255 * (v - minI) / (maxI - minI);
            if (ival > 255) ival = 255;
            if (ival < 0) ival = 0;
            return new EVector3D(ival, ival, ival);
        }
    }
}
