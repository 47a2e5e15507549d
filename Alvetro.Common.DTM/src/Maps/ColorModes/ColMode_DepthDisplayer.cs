/*
 * Colors each valid cell by its geometry value, taken as a depth, across a palette spanning
 * from_cm to to_cm, then shades it by the cell's angle and makes it opaque. The instance method
 * runs the static one with the model's settings and writes the returned color count back into the
 * model.
 */
using Alvetro.Common.DTM.Maps.DAL;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_DepthDisplayer : ColorMapDisplayer
    {
        ColorModeDepth CModel { get; set; }
        public ColMode_DepthDisplayer(ColorModeDepth model)
        {
            CModel = model;
        }
        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            CModel.m_nNumColors = CreateTextureMap(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc, CModel.from_cm, CModel.to_cm, CModel.bFadeColors);
        }
        public static int CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc, double from_cm, double to_cm, bool bFadeColors)
        {
            // Returns the palette size, or -1 when no colors are given; the count is worked out
            // before any early exit.
            int retVal = (colors == null || colors.Length == 0) ? -1 : colors.Length;

            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize * textureSize];

            // With too short an angle map, the texture comes back all zero and colorMapValues is
            // not allocated.
            if (angleMap.Length < db.m_mapInfo.mapsizeSQ) return retVal;

            mesh.allocateColorMapValues();


            int opaque = unchecked((int)0xff000000);


            EVector3D coord = new EVector3D();

            int i = 0;
            for (int row = 0; row < db.m_mapInfo.mapsize; row++)
            {
                for (int column = 0; column < db.m_mapInfo.mapsize; column++)
                {
                    int depth = mesh.geometryMap[i];
                    if (depth != pixelHandler.invalidPixel)
                    {
                        coord = getPaletteColor(depth, colors, from_cm, to_cm, bFadeColors);
                        coord = applyLightFunc(coord, (double)angleMap[i]);
                        textureData[i] = coord.GetColor() | opaque;
                        // The raw depth, not the palette position, is kept as the cell's value.
                        mesh.colorMapValues[i] = depth;
                    }
                    i++;
                }
            }

            return retVal;
        }
    }
}
