/*
 * Displays the layer named by a ColorModeDeletedCount model the same way as the backscatter
 * displayers: ColMode_Layer.CreateTextureMap builds the texture from the model's map scale,
 * palette bounds and fade flag, and the model's map name is the color map.
 */
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_DeletedCount : ColorMapDisplayer
    {
        ColorModeDeletedCount CModel { get; set; }
        public ColMode_DeletedCount(ColorModeDeletedCount model)
        {
            CModel = model;
        }

        public override string ColorMap()
        {
            return CModel.mapName;
        }

        public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            ColMode_Layer.CreateTextureMap(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc, CModel.mapScale, CModel.palette_from, CModel.palette_to, CModel.fade);
        }
        public override bool needsReload()
        {
            // Only a changed map name, checked by DirtyCheck under "mapName" for this instance,
            // requires a reload.
            if (Utils.DirtyCheck.begin(this, "mapName")
                .add(CModel.mapName)
                .isDirty())
                return true;
            return false;
        }
    }
}
