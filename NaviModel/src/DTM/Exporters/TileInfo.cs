/*
 * Samples one stored surface onto a regular grid of integer cell values read from its tiles at
 * level 32. The constructor resolves the surface's file id, loads its tile list and sorts it,
 * unions the tile bounding boxes into SurfaceBoundingBox, and opens a TileCache for the same level
 * and surface. GetBlock3 converts a grid corner and cell sizes from metres to centimetres and
 * reads each cell centre from the cache, leaving cells the cache cannot supply at the int minimum
 * value. GetTilesForBlock finds which listed tiles a block overlaps by binary search in the sorted
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.DTM.Exporters
{
	public class TileInfo
	{
		private readonly DtmInfo _dtmInfo;
		private readonly List<int[]> _tileList;

		private readonly int _tileResolution_px;
		private readonly double _tileCellSize_m;
		private readonly double _tileCellSizeIntensity_m;

		private const int _tileLevel = 32;
		/// <summary>
		/// Equals int.MinValue. It is exposed as NoDataValue, prefills every result, and is how
		/// empty cache cells are recognised.
		/// </summary>
		private const int _noDataValue = -2147483648;

		private readonly TileCache _tileCache;

		private readonly int _fileId = -1;
		private readonly EBoundingBox _surfaceBB;

		public TileInfo(DtmInfo dtmInfo, string surfaceName)
		{
			this._dtmInfo = dtmInfo;
			this._fileId = dtmInfo.sur.tree.db.getFileID(surfaceName, false);
			this._tileList = dtmInfo.sur.getMaps(TileInfo._tileLevel, this._fileId);
			// The sort is required because GetTilesForBlock binary-searches this list with the
			// same comparer; an unsorted list would make that search miss tiles.
			this._tileList.Sort(new DBSurveyExporterHelper.TileComparer());

			this._surfaceBB = new EBoundingBox(surfaceName);
			// SurfaceBoundingBox is the union of every tile of the surface, while BoundingBox
			// comes from the DtmInfo instead.
			foreach (var tile in this._tileList)
			{
				this._surfaceBB.Add(dtmInfo.sur.tree.db.getMapBoundingBox(tile));
			}

			this._tileResolution_px = dtmInfo.sur.tree.getTileResolution_px();
			// Database cell sizes are converted from centimetres to metres here.
			this._tileCellSize_m = dtmInfo.sur.tree.db.cellSize * DBSurveyExporterHelper.CM2M;
			this._tileCellSizeIntensity_m = dtmInfo.sur.tree.db.cellSizeIntensity * DBSurveyExporterHelper.CM2M;

			this._tileCache = new TileCache(this._dtmInfo.sur.tree.db, TileInfo._tileLevel, surfaceName);
		}

		public double CellSize_m => this._dtmInfo.cellsize_cm * DBSurveyExporterHelper.CM2M;

		public int NoDataValue => TileInfo._noDataValue;

		public EBoundingBox BoundingBox => this._dtmInfo.bb;

		public EBoundingBox SurfaceBoundingBox => this._surfaceBB;

		/// <summary>
		/// (e_m, n_m) is the top left corner. The result is row-major, with widthX cells east per
		/// row and heightY rows running south.
		/// </summary>
		public int[] GetBlock3(double e_m, double n_m, uint widthX, uint heightY, double cellsizeX_m, double cellsizeY_m)
		{
			var result = new int[widthX * heightY];
			for (var i = 0; i < result.Length; i++)
			{
				result[i] = TileInfo._noDataValue;
			}

			// Convert.ToInt32 rounds to the nearest whole centimetre, with halves going to even.
			var e_cm = Convert.ToInt32(e_m * DBSurveyExporterHelper.M2CM);
			var n_cm = Convert.ToInt32(n_m * DBSurveyExporterHelper.M2CM);
			var cellSizeX_cm = Convert.ToInt32(cellsizeX_m * DBSurveyExporterHelper.M2CM);
			var cellSizeY_cm = Convert.ToInt32(cellsizeY_m * DBSurveyExporterHelper.M2CM);
			var cellSizeX2_cm = Convert.ToInt32(cellsizeX_m * 0.5 * DBSurveyExporterHelper.M2CM);
			var cellSizeY2_cm = Convert.ToInt32(cellsizeY_m * 0.5 * DBSurveyExporterHelper.M2CM);

			var index = 0;
			// Row j lies j cells south of n, and column i lies i cells east of e, each sampled at
			// its centre. With e 100 m, n 200 m and 1 m cells, cell (i 2, j 1) reads (10250 cm,
			// 19850 cm).
			for (var j = 0; j < heightY; j++)
			{
				var tmpN = n_cm - (j * cellSizeY_cm) - cellSizeY2_cm;
				for (var i = 0; i < widthX; i++)
				{
					var tmpE = e_cm + (i * cellSizeX_cm) + cellSizeX2_cm;
					var z_cm = this._tileCache.getCell(tmpE, tmpN);
					// The index still advances so that later cells stay aligned, and the prefilled
					// NoDataValue stays in place.
					if (z_cm == TileInfo._noDataValue)
					{
						index++;
						continue;
					}

					result[index++] = z_cm;
				}
			}

			return result;
		}

		private List<int[]> GetTilesForBlock(
			double e_m,
			double n_m,
			uint widthX,
			uint heightY,
			double cellsizeX_m,
			double cellsizeY_m)
		{
			// The block extent runs widthX cells east and heightY cells south of the top left
			// corner (e_m, n_m).
			var minE = e_m;
			var minN = n_m - (heightY * cellsizeY_m);

			var maxE = e_m + (widthX * cellsizeX_m);
			var maxN = n_m;

			var tmpBoundingBox = new EBoundingBox();
			tmpBoundingBox.AddXY(minE, minN);
			tmpBoundingBox.AddXY(maxE, maxN);

			var tile1 = new[] {0, 0, TileInfo._tileLevel};
			var tile2 = new[] {0, 0, TileInfo._tileLevel};

			// these conversion need to be in cm
			this._dtmInfo.sur.tree.db.en2tile(
				Convert.ToInt32(DBSurveyExporterHelper.M2CM * minE),
				Convert.ToInt32(DBSurveyExporterHelper.M2CM * minN),
				TileInfo._tileLevel, out tile1[0],
				out tile1[1]);

			this._dtmInfo.sur.tree.db.en2tile(
				Convert.ToInt32(DBSurveyExporterHelper.M2CM * maxE),
				Convert.ToInt32(DBSurveyExporterHelper.M2CM * maxN),
				TileInfo._tileLevel, out tile2[0],
				out tile2[1]);

			// Integer box spanning the two corner tiles, so every tile index between them is
			// tested, not just the corners.
			var tilesBoundingBox = new EBoundingBoxi();
			tilesBoundingBox.add(tile1.ToArray());
			tilesBoundingBox.add(tile2.ToArray());

			var tmpTile = new[] {TileInfo._noDataValue, TileInfo._noDataValue, TileInfo._tileLevel};
			var tiles = new List<int[]>();
			var tileComparer = new DBSurveyExporterHelper.TileComparer();
			for (var layerX = tilesBoundingBox.xmin; layerX <= tilesBoundingBox.xmax; layerX++)
			{
				for (var layerY = tilesBoundingBox.ymin; layerY <= tilesBoundingBox.ymax; layerY++)
				{
					tmpTile[0] = layerX;
					tmpTile[1] = layerY;
					// Only tiles present in the sorted surface list are kept; the comparer matches
					// on the tile index fields set just above.
					if (this._tileList.BinarySearch(tmpTile, tileComparer) >= 0)
					{
						var tileArray = new int[3];
						// A copy is needed because tmpTile is reused on every iteration; adding it
						// directly would make all entries the same array.
						System.Array.Copy(tmpTile, tileArray, 3);
						tiles.Add(tileArray);
					}
				}
			}

			return tiles;
		}
	}
}
