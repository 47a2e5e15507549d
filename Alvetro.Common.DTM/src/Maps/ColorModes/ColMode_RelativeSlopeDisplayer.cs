/*
 * Builds a texture that shows how much steeper or flatter each cell is than its surroundings. The
 * first pass takes central height differences from the four direct neighbours and stores, in
 * slopeMap, the angle between the resulting normal and a fixed up vector. The second pass
 * subtracts from each angle the mean angle of valid cells two to three cells away. It then turns
 * that difference into a palette index scaled by dMax_deg. The relative value is also stored in
 * colorMapValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;

namespace Alvetro.Common.DTM.Maps.ColorModes
{
	public class ColMode_RelativeSlopeDisplayer : ColorMapDisplayer
	{
		private ColorModeRelativeSlope CModel { get; set; }

		public ColMode_RelativeSlopeDisplayer(ColorModeRelativeSlope model)
		{
			CModel = model;
		}

		public override void CreateTextureMap(NaviModelBaseDB db, DBMeshInfo mesh, out int[] textureData, out int textureSize, int[] colors, int[] angleMap, Func<EVector3D, double, EVector3D> applyLightFunc)
		{
			mapInfo m = db.m_mapInfo;

			textureSize = m.mapsize;
			textureData = new int[textureSize * textureSize];


			int backgroundColor = unchecked((int)0xff000000);

			// The normal uses negative z, and so does the up vector.
			EVector3D tmpColor = new EVector3D(), up = new EVector3D(0, 0, -1), norm = new EVector3D();

			int idx = 0;


			mesh.allocateColorMapValues();

			double[,] slopeMap = new double[m.mapsize,m.mapsize];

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


						// A missing neighbour is replaced by the cell's own height, so that axis
						// uses only the other side, still over the two-cell span.
						if (z_m1 == int.MinValue) z_m1 = z;
						if (z_p1 == int.MinValue) z_p1 = z;
						if (z_mNorth == int.MinValue) z_mNorth = z;
						if (z_pNorth == int.MinValue) z_pNorth = z;


						norm.x = (z_p1 - z_m1);
						norm.y = (z_pNorth - z_mNorth);
						// The central difference spans two cells, so the horizontal run is 2 *
						// cellSize_cm.
						norm.z = -(2 * mesh.cellSize_cm);

						double angle = norm.Angle(up);

						// slopeMap is indexed [x, y], while idx runs row-major, and int.MinValue
						// marks cells without geometry.
						slopeMap[x, y] = angle;
					}
					else
					{
						slopeMap[x, y] = int.MinValue;
					}
					idx++;


				}

			}





			idx = 0;
			for (int y = 0; y < m.mapsize; y++)
			{
				for (int x = 0; x < m.mapsize; x++)
				{
					if (slopeMap[x, y] != int.MinValue)
					{
						
						double slope = GetSlope(mesh, slopeMap, x, y, 3);

						int idxColor = 0;

						if (CModel.dMax_deg != 0)
						{
							// Example: with 10 colors, dMax_deg 20 and slope 7, the index is 3;
							// negative slopes clamp to 0 and large ones to the last color.
							idxColor = (int)((slope) * colors.Length / CModel.dMax_deg);
						}


						if (idxColor < 0) idxColor = 0;
						if (idxColor >= colors.Length) idxColor = colors.Length - 1;

						tmpColor.SetColor(colors[idxColor]);


						tmpColor = applyLightFunc(tmpColor, angleMap[idx]);
						textureData[idx] = tmpColor.GetColor() | backgroundColor;

						mesh.colorMapValues[idx] = slope;
					}
					idx++;
				}
			}


		}

		/// <summary>
		/// Returns the cell's angle minus the mean of the valid angles in the ring of offsets
		/// beyond the direct neighbours, or 0 when the cell or the whole ring has no data.
		/// </summary>
		private double GetSlope(DBMeshInfo mesh, double[,] angleValues, int x, int y, int wavesOfNeighbors)
		{
			double val = angleValues[x, y];
			if (val == int.MinValue) return 0;

			// Valid Neighbors List
			List<double> values = new List<double>();

			//outer list covers waves of neighbors
			List<EPoint> outer = new List<EPoint>();

			//inner list covers neighbors of the current cell
			List<EPoint> inner = new List<EPoint>();

			// With wavesOfNeighbors 3 this gives the 49 offsets of a 7x7 block.
			for (int i = -wavesOfNeighbors; i <= wavesOfNeighbors; i++)
			{
				for (int j = -wavesOfNeighbors; j <= wavesOfNeighbors; j++)
				{
					outer.Add(new EPoint(j, i));
				}
			}

			for (int i = -1; i <= 1; i++)
			{
				for (int j = -1; j <= 1; j++)
				{
					inner.Add(new EPoint(j, i));
				}
			}

			// neighbors cells outside of the waves covered by the inner list
			List<EPoint> selTiles = outer.Except(inner).ToList();

			foreach (EPoint p in selTiles)
			{
				int neighborTileX = x + p.X;
				int neighborTileY = y + p.Y;

				double neighborValue = int.MinValue;
				// GetLength(0) serves both axes because slopeMap is square.
				if (neighborTileX >= 0 && neighborTileX < angleValues.GetLength(0)
								 && neighborTileY >= 0 && neighborTileY < angleValues.GetLength(0))
				{
					neighborValue = angleValues[neighborTileX, neighborTileY];
				}

				if (neighborValue != int.MinValue)
				{
					values.Add(neighborValue);
				}
			}

			if (!values.Any()) return 0;

			// Example: an angle of 12 against a ring average of 9 gives 3.
			return val - values.Average();

		}
	}
}
