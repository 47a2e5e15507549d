/*
 * Shows a stored Thu layer through the shared ColMode_Layer.CreateTextureMap. The model's
 * mapScale, palette bounds and fade are passed on unchanged. Holes are filled from the 3x3
 * neighbour mean before scaling.
 */
using System;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	/// <summary>
	/// Thu view that uses the shared layer colouring.
	/// </summary>
	public class ColMode_Thu : ColorMapDisplayer
	{
		private ColorModeThu CModel { get; set; }

		public ColMode_Thu(ColorModeThu model)
		{
			CModel = model;
		}

		public override string ColorMap()
		{
			return CModel.mapName;
		}
		public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
		{
			// A mapScale of 0 makes the shared divisor infinite, so the model needs a nonzero
			// scale.
			ColMode_Layer.CreateTextureMap(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc, CModel.mapScale, CModel.palette_from, CModel.palette_to, CModel.fade);
		}

		/// <summary>
		/// A reload happens only when mapName changes.
		/// </summary>
		public override bool needsReload()
		{
			// Only the layer name counts toward this check, so palette settings are not compared.
			return DirtyCheck.begin(this, "mapName").add(CModel.mapName).isDirty();
		}
	}
}
