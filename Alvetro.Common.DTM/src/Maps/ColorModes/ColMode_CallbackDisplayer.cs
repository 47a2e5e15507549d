/*
 * Builds a texture by asking a caller-supplied callback for the color of each valid map cell,
 * visiting cells row by row at their center coordinates in centimeters, then shading that color
 * with the light function and the cell's angle. The callback may also write a per-cell value,
 * which is kept in the mesh's color map values.
 */
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_CallbackDisplayer : ColorMapDisplayer
    {
        /// <summary>
        /// Receives the easting and northing of the cell center in cm plus the cell's geometry
        /// value; colorvalue starts at double.MaxValue, so a callback that leaves it alone stores
        /// that value.
        /// </summary>
        public delegate EVector3D colorMethod(long e, long n, Int32 z, ref double colorvalue);
        colorMethod getColor;

        public ColMode_CallbackDisplayer(colorMethod getColor)
        {
            this.getColor = getColor;
        }
        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize * textureSize];
            mesh.allocateColorMapValues();

            int i = 0;
            int opaque = unchecked((int)0xff000000);
            long py, px;

            // Add offset so the colors are the same as that we use to 
            // cast sounding into map-cell-values, see supportFunctions.closestEN()
            py = mesh.m_nN0_cm + mesh.cellSize_cm / 2;
            for (int row = 0; row < db.m_mapInfo.mapsize; row++)
            {
                px = mesh.m_nE0_cm + mesh.cellSize_cm / 2;
                for (int column = 0; column < db.m_mapInfo.mapsize; column++)
                {
                    Int32 z = mesh.geometryMap[i];

                    // Invalid cells are skipped, so their texture word stays 0 from the new array.
                    if (z != pixelHandler.invalidPixel)
                    {
                        double colval = double.MaxValue;


                        EVector3D coord = getColor(px, py, z, ref colval);

                        coord = applyLightFunc(coord, (double)angleMap[i]);

                        textureData[i] = coord.GetColor() | opaque;
                        mesh.colorMapValues[i] = colval;

                    }
                    // Example: with E0 at 1000 cm and 50 cm cells, columns sample at 1025, 1075
                    // and 1125 cm.
                    px += mesh.cellSize_cm;
                    i++;
                }

                py += mesh.cellSize_cm;
            }

        }

    }
}
