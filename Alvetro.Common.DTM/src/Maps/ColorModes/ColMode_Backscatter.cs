/*
 * Displays a backscatter layer by handing texture building to ColMode_Layer.CreateTextureMap with
 * the model's map scale, palette bounds and fade flag, and reports the model's map name as its
 * color map.
 */
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
    public class ColMode_Backscatter : ColorMapDisplayer
    {
        ColorModeBackscatter CModel { get; set; }

        public ColMode_Backscatter(ColorModeBackscatter model)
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
            // Only a change of the model's map name, checked by DirtyCheck for this instance under
            // the "mapName" key, asks for a reload; other model fields are not fed into the check.
            if (Utils.DirtyCheck.begin(this, "mapName")
                .add(CModel.mapName)
                .isDirty())
                return true;
            return false;
        }
    }
}
