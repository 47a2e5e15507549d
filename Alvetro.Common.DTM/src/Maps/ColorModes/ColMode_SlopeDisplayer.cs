/*
 * Computes a slope angle for each cell that has depth, using central differences of its four
 * neighbours. The angle is coloured through getPaletteColor from 0 to CModel.dMax_deg with
 * CModel.Fade, then lit with angleMap. The raw angle is also stored in mesh.colorMapValues. Cells
 * without depth are skipped and keep a zero texture value.
 */
using System;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	/// <summary>
	/// Colours each cell by its absolute slope angle between 0 and dMax_deg.
	/// </summary>
	public class ColMode_SlopeDisplayer : ColorMapDisplayer
	{

		private ColorModeSlope CModel { get; set; }

		public ColMode_SlopeDisplayer(ColorModeSlope model)
		{
			CModel = model;
		}

		public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
		{
			mapInfo m = db.m_mapInfo;

			textureSize = m.mapsize;
			textureData = new int[textureSize * textureSize];



			// up points along negative z, like norm.z, so a flat cell gives an angle of 0. With a
			// cell size of 100 and z_p1 - z_m1 = 200, norm is (200, 0, -200), which is 45 degrees
			// from up.
			EVector3D tmpColor = new EVector3D(), up = new EVector3D(0,0,-1), norm = new EVector3D();
			int idx = 0;


			// This must run before the loop, which writes colorMapValues[idx] for every cell that
			// has depth.
			mesh.allocateColorMapValues();




			for (int y = 0; y < m.mapsize; y++)
			{

				for (int x = 0; x < m.mapsize; x++)
				{
					int z = mesh.geometryMap[idx];
					if (z != int.MinValue)
					{

						int z_m1 = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, x - 1, y, m);
						int z_p1 = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, x + 1, y, m);
						int z_pNorth = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, x, y + 1, m);
						int z_mNorth = GeometryMapDisplayer.neighborDownscale1(mesh, mesh.geometryMap, x, y - 1, m);


						// A neighbour with no depth takes the centre depth, so that direction adds
						// no tilt.
						if (z_m1 == int.MinValue) z_m1 = z;
						if (z_p1 == int.MinValue) z_p1 = z;
						if (z_mNorth == int.MinValue) z_mNorth = z;
						if (z_pNorth == int.MinValue) z_pNorth = z;


						norm.x = (z_p1 - z_m1);
						norm.y = (z_pNorth - z_mNorth);
						// The normal uses depth differences over two cells, the same way as the
						// relative slope view.
						norm.z = -(2 * mesh.cellSize_cm);

						double angle = norm.Angle(up);

						EVector3D color = getPaletteColor(angle, colors, 0, CModel.dMax_deg, CModel.Fade);

						EVector3D color1 = applyLightFunc(color, angleMap[idx]);
						// The alpha byte is forced to full, so lit cells are always opaque.
						textureData[idx] = color1.GetColor() | unchecked((int)0xff000000);
						mesh.colorMapValues[idx] = angle;


					}
					idx++;
				}

			}

		}
	}
}
