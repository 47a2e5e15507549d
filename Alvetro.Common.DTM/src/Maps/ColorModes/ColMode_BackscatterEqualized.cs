/*
 * Follows the same path as the plain backscatter displayer: textures come from
 * ColMode_Layer.CreateTextureMap using the ColorModeBackscatter model's map scale, palette bounds
 * and fade flag, and ColorMap returns the model's map name.
 */
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_BackscatterEqualized : ColorMapDisplayer
    {
        ColorModeBackscatter CModel { get; set; }
        public ColMode_BackscatterEqualized(ColorModeBackscatter model)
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
            // A reload is reported only when DirtyCheck, begun for this instance under "mapName"
            // with the current map name, says dirty; palette or scale changes alone do not trigger
            // one.
            if (Utils.DirtyCheck.begin(this, "mapName")
                .add(CModel.mapName)
                .isDirty())
                return true;
            return false;
        }
    }
}
