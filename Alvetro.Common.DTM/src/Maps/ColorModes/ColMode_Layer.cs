/*
 * Colors each geometry cell from a per-cell layer value read from the mesh's first color-mode data
 * array, multiplied by 1/mapScale and mapped through the palette between palette_from and
 * palette_to. Cells with no geometry, or with no layer value and no valid value in the surrounding
 * 3x3 block, keep texture value 0. The instance override passes the model's settings to the static
 * worker, and needsReload reports a change when the model's map name changes.
 */
using System;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public class ColMode_Layer : ColorMapDisplayer
	{
		private ColorModeLayer CModel { get; set; }

		public ColMode_Layer(ColorModeLayer model)
		{
			CModel = model;
		}

		public override string ColorMap()
		{
			return CModel.mapName;
		}

		public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
		{
			CreateTextureMap(db, mesh, out textureData, out textureSize, colors, angleMap, applyLightFunc, CModel.mapScale, CModel.palette_from, CModel.palette_to, CModel.fade);
		}
		public static void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc, double mapScale, double palette_from, double palette_to, bool fade)
		{

			// The texture is mapsize by mapsize in row-major order, and idx walks geometryMap,
			// angleMap, textureData and colorMapValues together.
			textureSize = db.m_mapInfo.mapsize;
			textureData = new int[textureSize * textureSize];

			mesh.allocateColorMapValues();

			// Without a data array every valid cell takes the neighbour-averaging branch.
			int[] map = mesh?.colorModeData?[0];

			int backgroundColor = unchecked((int)0xff000000);
			int idx = 0;

			// With mapScale 100, a raw value of 2500 becomes 25.
			double DCONV_LAYER = 1.0 / mapScale;


			for (int y = 0; y < db.m_mapInfo.mapsize; y++)
			{
				for (int x = 0; x < db.m_mapInfo.mapsize; x++)
				{
					if (mesh.geometryMap[idx] != int.MinValue)
					{
						double value = map == null ? int.MinValue : map[idx];




						if (value == int.MinValue)
						{
							int sum = 0;
							int num = 0;
							// The 3x3 block includes the cell itself, and pickColor may be asked
							// for coordinates -1 or mapsize at the borders.
							for (int py = y - 1; py <= y + 1; py++)
							{
								for (int px = x - 1; px <= x + 1; px++)
								{
									int val1 = mesh.pickColor(px, py);
									if (val1 != int.MinValue)
									{
										sum += val1;
										num++;
									}
								}
							}
							// This is integer division, so neighbours 10 and 11 give 21 / 2 = 10.
							if (num > 0) value = sum / num;
						}



						if (value != int.MinValue)
						{


							value *= DCONV_LAYER;

							EVector3D color = getPaletteColor(value, colors, palette_from, palette_to, fade);
							EVector3D color1 = applyLightFunc(color, angleMap[idx]);
							// ORing in the top byte forces full alpha whatever GetColor returns.
							textureData[idx] = color1.GetColor() | backgroundColor;
							mesh.colorMapValues[idx] = value;
						}

					}
					idx++;
				}
			}

		}

		public override bool needsReload()
		{
			return DirtyCheck.begin(this, "mapName").add(CModel.mapName).isDirty();
		}
	}
}
