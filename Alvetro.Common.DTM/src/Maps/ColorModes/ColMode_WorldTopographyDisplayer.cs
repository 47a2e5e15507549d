using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    /// <summary>
    /// Colours each cell by its depth over the fixed world topography range, as the depth view does.
    /// </summary>
    public class ColMode_WorldTopographyDisplayer : ColorMapDisplayer
    {
        ColorModeWorldTopography CModel { get; set; }
        public ColMode_WorldTopographyDisplayer(ColorModeWorldTopography model)
        {
            CModel = model;
        }
        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            CModel.m_nNumColors = ColMode_DepthDisplayer.CreateTextureMap(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc, CModel.from_cm, CModel.to_cm, CModel.bFadeColors);
        }
    }
}
