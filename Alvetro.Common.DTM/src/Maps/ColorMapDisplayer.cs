/*
 * Builds per-cell inputs for coloured, shaded terrain textures from a height grid. CreateLightMap
 * turns heights into a grid of light angles, getPaletteColor maps a scalar onto a colour palette,
 * and subclasses combine such data in CreateTextureMap. If a subclass names a stored colour map
 * through ColorMap, loadColorMap reads it tile by tile from the database. needsRecreateTextureMap
 * ties texture rebuilding to settingsCode.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.DTM.Maps.Helpers;

namespace Alvetro.Common.DTM.Maps
{
    public abstract class ColorMapDisplayer
    {
        /// <summary>
        /// This is the only value the default needsRecreateTextureMap passes to its dirty check.
        /// </summary>
        public int settingsCode;
        
        public abstract void CreateTextureMap( NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D,double,EVector3D> applyLightFunc);
        /// <summary>
        /// Returns one angle per cell in row-major order, scaled so 0..π maps to 0..s_iAngleMax.
        /// The angle lies between the light vector and a normal estimated from the four neighbour
        /// heights. A cell whose height is int.MinValue keeps int.MinValue as its angle.
        /// </summary>
        public static int[] CreateLightMap(DBMeshInfo mesh, EVector3D light, mapInfo mapInfo, int s_iAngleMax = 4095)
        {
            int[] angleMap = new int[mapInfo.mapsizeSQ];
            int k = 0;
            EVector3D n = new EVector3D();
            double a_u = s_iAngleMax / Math.PI;
            for (int j = 0; j < mapInfo.mapsize; j++)
            {
                for (int i = 0; i < mapInfo.mapsize; i++)
                {
                    int h = mesh.geometryMap[k];
                    int angle = int.MinValue;
                    if (h != int.MinValue)
                    {
                        int hw = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, i - 1, j, mapInfo);
                        int he = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, i + 1, j, mapInfo);
                        int hn = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, i, j + 1, mapInfo);
                        int hs = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, i, j - 1, mapInfo);

                        // A missing neighbour takes the centre height, so an edge or hole gives
                        // zero slope on that side instead of a huge step.
                        if (hw == int.MinValue) hw = h;
                        if (he == int.MinValue) he = h;
                        if (hs == int.MinValue) hs = h;
                        if (hn == int.MinValue) hn = h;

                        // The differences span two cells, so z uses twice the cell size. On flat
                        // ground n is (0,0,-2·cellSize) and the dot becomes -light.z.
                        n.x = he - hw;
                        n.y = hn - hs;
                        n.z = -2 * mesh.cellSize_cm;
                        double dot_f = (light.x * n.x + light.y * n.y + light.z * n.z) / n.len();
                        // Math.Acos returns NaN outside [-1,1], so the ratio is kept inside that
                        // domain.
                        if (dot_f <= -1) dot_f = -1;
                        if (dot_f >= 1) dot_f = 1;
                        angle = (int)(Math.Acos(dot_f) * a_u);
                    }
                    angleMap[k] = angle;
                    k++;
                }
            }
            return angleMap;
        }


        public virtual string ColorMap()
        {
            return null;
        }
        public virtual bool needsReload()
        {
            return false;
        }

        public virtual bool needsRecreateTextureMap()
        {
            return DirtyCheck.begin(this, "sc").add(settingsCode).isDirty();
        }
        /// <summary>
        /// Returns gray 0x7F7F7F for an int.MinValue or NaN value, an empty palette, or mink ==
        /// maxk, which would divide by zero. Without fade, the range splits into colors.Length
        /// equal bands. With fade, the two nearest colours are blended per channel into 0..255
        /// components.
        /// </summary>
        public static EVector3D getPaletteColor(double k, int[] colors, double mink, double maxk, bool fade)
        {

            if (k == int.MinValue || colors == null || colors.Length == 0 || mink == maxk || Double.IsNaN(k))
            {
                return new EVector3D(0x7F7F7F);
            }
            else
            {
                if (fade == false)
                {
                    // Rounding to 8 decimals before the int cast lifts a quotient like
                    // 1.9999999999 into band 2. Example with 4 colours over 0..100: k=50 gives
                    // index 2, and k=100 gives 4, which is clamped to 3.
                    int ik = (int)Math.Round((double)(colors.Length * (k - mink) / (maxk - mink)), 8);
                    if (ik < 0) ik = 0;
                    if (ik >= colors.Length) ik = colors.Length - 1;
                    return new EVector3D(colors[ik]);
                }
                else
                {
                    double ik = ((double)(colors.Length - 1) * (k - mink) / (maxk - mink));
                    if (ik <= 0)
                        return new EVector3D(colors[0]);
                    if (ik >= colors.Length - 1)
                        return new EVector3D(colors[colors.Length - 1]);
                    // Example with 3 colours and k three quarters of the way from mink to maxk: ik
                    // = 1.5, so i0 = 1, i1 = 2, f = 0.5. i1 stays in range because the clamp above
                    // already returned for ik >= colors.Length - 1.
                    int i0 = (int)Math.Floor(ik);
                    double f = (ik - i0);
                    int i1 = i0 + 1;

                    double r0 = (colors[i0] >> 16) & 0xff;
                    double g0 = (colors[i0] >> 8) & 0xff;
                    double b0 = (colors[i0] >> 0) & 0xff;

                    double r1 = (colors[i1] >> 16) & 0xff;
                    double g1 = (colors[i1] >> 8) & 0xff;
                    double b1 = (colors[i1] >> 0) & 0xff;

                    double r = (r1 - r0) * f + r0;
                    double g = (g1 - g0) * f + g0;
                    double b = (b1 - b0) * f + b0;
                    return new EVector3D(r, g, b);
                }
            }
        }

        /// <summary>
        /// Looks up the file ID of the map named by ColorMap and loads tile pX, pY at level pZ from
        /// it. Returns null when no map is named or the load yields null.
        /// </summary>
        public virtual  List<int[]> loadColorMap(int pX, int pY, int pZ, NaviModelBaseDB db)
        {
            string map = ColorMap();
            if (map == null)
                return null;
            int mapID = db.getFileID(map, false);
            DTMTileInfo ci = new DTMTileInfo();
            ci.tX = pX;ci.tY = pY; ci.level = pZ;ci.mapID = mapID;
            int[] colorMap = db.loadMap(ci);
            if (colorMap == null) return null;
            return new List<int[]>() { colorMap };
        }
    }
}
