/*
 * Colors geometry cells with total propagated uncertainty values from an external TPUCalculation,
 * which must be assigned to m_TPUCalculation before CreateTextureMap runs. The calculation gets
 * the mesh origin and per-cell step vectors and returns an integer grid, which is divided by
 * m_TPUScale and mapped through the palette between From_m and To_m. A null grid is treated as all
 * zeros. Cells flagged int.MinValue get a fixed partly transparent color.
 */
using System;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public class ColMode_TPU : ColorMapDisplayer
	{
		#region members

		public TPUCalculation m_TPUCalculation;
		public ColorModeTpu CModel { get; set; }
		public bool m_FadeColors = true;
		/// <summary>
		/// Divisor for the integers returned by the calculation: 2,500,000 becomes 2.5.
		/// </summary>
		public int m_TPUScale = 1_000_000;

		#endregion

		/// <summary>
		/// This interface is intended to follow the functions that need to be initialized externally
		/// </summary>
		public interface TPUCalculation
		{
			/// <summary>
			/// Returns a grid indexed [x, y] of integer values for numberOfPixel_W by
			/// numberOfPixel_H cells, starting at position and stepping by the two vectors.
			/// </summary>
			int[,] GetGeoTPUColors(EVector2D position, EVector2D bottomVector, EVector2D topVector, int numberOfPixel_H, int numberOfPixel_W);
		}


		public ColMode_TPU(ColorModeTpu model)
		{
			CModel = model;
		}


		public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
		{
			// Bounds beyond 1e10 are reset to 0 on the shared model itself.
			if (Math.Abs(CModel.From_m) > 10_000_000_000)
				CModel.From_m = 0;

			if (Math.Abs(CModel.To_m) > 10_000_000_000)
				CModel.To_m = 0;

			int idx = 0;
			double reolutionCM = mesh.cellSize_cm;
			EVector2D Initial_position_Center = new EVector2D(mesh.m_nE0_cm, mesh.m_nN0_cm);

			//Tpu map
			textureSize = db.m_mapInfo.mapsize;
			textureData = new int[textureSize * textureSize];

			EVector2D bottomVector = new EVector2D(reolutionCM, 0);
			EVector2D topVector = new EVector2D(0, reolutionCM);
			int[,] colorsArr = m_TPUCalculation.GetGeoTPUColors(Initial_position_Center, bottomVector, topVector, db.m_mapInfo.mapsize, db.m_mapInfo.mapsize);

			if (colorsArr == null)
			{
				colorsArr = new int[db.m_mapInfo.mapsize, db.m_mapInfo.mapsize];
			}


			// x is the outer loop here, so idx advances with y fastest and equals x * mapsize + y.
			for (int x = 0; x < db.m_mapInfo.mapsize; x++)
			{
				for (int y = 0; y < db.m_mapInfo.mapsize; y++)
				{
					if (mesh.geometryMap[idx] != int.MinValue)
					{
						double value = (double)colorsArr[x, y] / m_TPUScale;
						// Multiplying back recovers the original integer, so only the int.MinValue
						// marker takes this branch.
						if (value * m_TPUScale == int.MinValue)
						{
							textureData[idx] = unchecked((int)0xaa7f7f7f);
						}
						else
						{
							EVector3D color = getPaletteColor(value, colors, CModel.From_m, CModel.To_m, m_FadeColors);
							EVector3D color1 = applyLightFunc(color, angleMap[idx]);
							textureData[idx] = color1.GetColor() | unchecked((int)0xff000000);
						}
					}
					idx++;
				}
			}

		}
	}
}
