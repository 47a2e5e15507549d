/*
 * Displays a layer map chosen by name in the model, handing the whole texture build to
 * ColMode_Layer.CreateTextureMap along with the model's scale, palette bounds and fade setting.
 * ColorMap reports the chosen name, and needsReload ties reloading to changes of that name through
 * DirtyCheck.
 */
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;
using System;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public class ColMode_FileCount : ColorMapDisplayer
	{
		private ColorModeFileCount CModel { get; set; }

		public ColMode_FileCount(ColorModeFileCount model)
		{
			this.CModel = model;
		}

        public override string ColorMap()
        {
            return CModel.mapName;
        }

		public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData,
                                              out int textureSize, int[] colors, int[] angleMap,
                                              Func<EVector3D, double, EVector3D> applyLightFunc)
        {
            ColMode_Layer.CreateTextureMap(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc, CModel.mapScale, CModel.palette_from, CModel.palette_to, CModel.fade);
		}

		public override bool needsReload()
		{
			// Only mapName is tracked, so changing the scale, palette or fade alone does not
			// request a reload here.
			return DirtyCheck.begin(this, "mapName").add(CModel.mapName).isDirty();
		}
	}
}
