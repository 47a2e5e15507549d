/*
 * Paints each valid cell of a tile light grey, tinted by every cleaned region that contains the
 * cell's center, then applies the light function and forces full opacity. Regions are fetched once
 * for the tile's extent in centimeters before the cell loop, and cells are walked row by row with
 * centers offset by half a cell.
 */
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_CleanRegionDisplayer : ColorMapDisplayer
    {
        ColorModeCleanRegion CModel { get; set; }
        public ColMode_CleanRegionDisplayer(ColorModeCleanRegion model)
        {
            CModel = model;
        }
        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize * textureSize];

            long mapSize_cm = mesh.cellSize_cm * db.m_mapInfo.mapsize;
            // The query box spans mapsize cells from the tile origin in each direction; for
            // example, 256 cells of 50 cm give 12800 cm.
            var regions = db.getCleanedRegions(mesh.m_nE0_cm, mesh.m_nN0_cm, mesh.m_nE0_cm + mapSize_cm, mesh.m_nN0_cm + mapSize_cm);

            EVector3D coord = new EVector3D();
            int i = 0;
            long py, px;
            int opaque = unchecked((int)0xff000000);

            // Add offset so the colors are the same as that we use to 
            // cast sounding into map-cell-values, see supportFunctions.closestEN()
            py = mesh.m_nN0_cm + mesh.cellSize_cm / 2;
            for (int row = 0; row < db.m_mapInfo.mapsize; row++)
            {
                px = mesh.m_nE0_cm + mesh.cellSize_cm / 2;
                for (int column = 0; column < db.m_mapInfo.mapsize; column++)
                {
                    Int32 z = mesh.geometryMap[i];

                    if (z != pixelHandler.invalidPixel)
                    {
                        int r, g, b;
                        // Overlapping regions all add their colors on top of the 192 grey base, so
                        // two regions tint more strongly than one.
                        r = g = b = 192;

                        foreach (CleanedRegion dc in regions)
                        {
                            if (dc.pixelInside(px, py))
                            {
                                r += dc.color.R;
                                g += dc.color.G;
                                b += dc.color.B;
                            }
                        }

                        // Scales all three channels by 200/256 until none exceeds 255, roughly
                        // keeping their ratio; one pure red region gives 447,192,192, then
                        // 349,150,150, then 272,117,117 and finally 212,91,91.
                        while (r > 255 || g > 255 || b > 255)
                        {
                            r = (r * 200) >> 8;
                            g = (g * 200) >> 8;
                            b = (b * 200) >> 8;
                        }


                        int col = (r << 16) + (g << 8) + b;
                        coord.SetColor(col);

                        coord = applyLightFunc(coord, (double)angleMap[i]);
                        textureData[i] = coord.GetColor() | opaque;
                    }
                    px += mesh.cellSize_cm;
                    i++;
                }

                py += mesh.cellSize_cm;
            }

        }
    }
}
