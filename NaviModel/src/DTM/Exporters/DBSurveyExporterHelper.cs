/*
 * Static helpers shared by the DTM exporters. They build save-dialog filter strings, GDAL-style
 * raster geotransforms and tile extents. They also flip and merge integer tiles, where
 * int.MinValue marks a cell without data. Tiles are addressed by three-element arrays of tile X,
 * tile Y and level, with comparers for deduplicating and sorting them.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.GDAL.Raster;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.DTM.Exporters
{
	public class DBSurveyExporterHelper
	{
		/// <summary>
		/// Puts the filter matching defaultExtension first and the rest after it in their original
		/// order. For example, Las with ".laz" gives "LAZ File (*.laz)|*.laz|LAS File
		/// (*.las)|*.las|All Files (*.*)|*.*". The extension must include the dot. An unmatched or
		/// empty extension keeps the first entry first. RasterNaviEdit and Undef get only the All
		/// Files entry.
		/// </summary>
		public static string GetSaveDialogFilters(DBSurveExporterFactory.ExporterTypes exporterType, string defaultExtension = "")
		{
			List<string> fileExtDescList = new List<string>();
			List<string> fileExtList = new List<string>();

			switch (exporterType)
			{
				case DBSurveExporterFactory.ExporterTypes.Raster:
					fileExtDescList.Add("Tif Image File (*.tif)"); fileExtList.Add("*.tif");
					break;
				case DBSurveExporterFactory.ExporterTypes.Las:
					fileExtDescList.Add("LAS File (*.las)"); fileExtList.Add("*.las");
					fileExtDescList.Add("LAZ File (*.laz)"); fileExtList.Add("*.laz");
					break;
			}
			fileExtDescList.Add("All Files (*.*)"); fileExtList.Add("*.*");
			int filterIndex = (string.IsNullOrEmpty(defaultExtension)) ? 0 : fileExtList.IndexOf($"*{defaultExtension}");
			if (filterIndex < 0)
			{ filterIndex = 0; }

			string defaultFilterPair = $"{fileExtDescList[filterIndex]}|{fileExtList[filterIndex]}";
			string otherFilterPairs = "";
			for (int filterIdx = 0; filterIdx < fileExtDescList.Count; filterIdx++)
			{
				if (filterIdx != filterIndex)
				{ otherFilterPairs += $"|{fileExtDescList[filterIdx]}|{fileExtList[filterIdx]}"; }
			}
			return defaultFilterPair + otherFilterPairs;
		}

		/// <summary>
		/// The six values follow GDAL's order: origin X, pixel width, row rotation, origin Y,
		/// column rotation and pixel height. Y is negated so rows run downward. With rotation 0,
		/// top left (100, 200) and 2 m cells, it gives [100, 2, 0, 200, 0, -2].
		/// </summary>
		public static double[] CreateRasterGeoTransform(double rotation_deg, double topLeftX, double topLeftY, 
			double cellSizeX, double cellSizeY, bool useGrid = true)
		{
			double rotation_rad = rotation_deg * Math.PI / 180.0;
			double[] adfGeoTransform = new double[6];
			adfGeoTransform[0] = topLeftX;                                      /* x_0 top left corner  */
			adfGeoTransform[1] = Math.Cos(rotation_rad) * cellSizeX;            /* dX                   */
			adfGeoTransform[2] = -Math.Sin(rotation_rad) * cellSizeX;           /* rotation             */
			adfGeoTransform[3] = topLeftY;                                      /* y_0 top left corner  */
			adfGeoTransform[4] = Math.Sin(rotation_rad) * cellSizeY;            /* rotation             */
			adfGeoTransform[5] = Math.Cos(rotation_rad) * cellSizeY * (-1.0);   /* dY                   */

			// With useGrid the given corner is taken as a cell centre and moved half a cell
			// outward to the cell edge. The previous example then becomes origin (99, 201). This
			// shift is applied along the unrotated axes.
			if (useGrid)
			{
				adfGeoTransform[0] -= cellSizeX * 0.5; 
				adfGeoTransform[3] += cellSizeY * 0.5;
			}

			return adfGeoTransform;
		}

		public static int[] CreateNoDataValueTile(int tileMapSize_px, int tileNoDataValue)
		{
			int[] tile = new int[tileMapSize_px*tileMapSize_px];
			for (int pixelNo = 0; pixelNo < tile.Length; pixelNo++)
			{ tile[pixelNo] = tileNoDataValue; }

			return tile;
		}

		/// <summary>
		/// tileMap holds tile X, tile Y and level. The box spans from the tile's top-left
		/// easting/northing, adding mapsize × cellSize on both axes.
		/// </summary>
		public static EBoundingBox CalculateTileBoundings(int[] tileMap, NaviModelBaseDB naviModelDb, int mapId)
		{
			EBoundingBox tileBb = new EBoundingBox();
			int      tileSize_px = naviModelDb.m_mapInfo.mapsize;
			DTMTileInfo ti = new DTMTileInfo() { tX = tileMap[0], tY = tileMap[1], level = tileMap[2], mapID = mapId };
			long tileTopLeft_en = -1, tileTopLeft_ns = -1, tileBottomRight_en = -1, tileBottomRight_ns = -1;
			
			if (naviModelDb.loadMap(ti) == null)
			{ CreateNoDataValueTile(tileSize_px, int.MinValue); }

			naviModelDb.tile2en(ti.tX, ti.tY, ti.level, out tileTopLeft_en, out tileTopLeft_ns);
			int cellSize = naviModelDb.cellSize;
			tileBottomRight_en = tileTopLeft_en + (tileSize_px*cellSize);
			tileBottomRight_ns = tileTopLeft_ns + (tileSize_px*cellSize);
			tileBb.Add(new EVector2D(tileTopLeft_en, tileTopLeft_ns));
			tileBb.Add(new EVector2D(tileBottomRight_en, tileBottomRight_ns));
			return tileBb;
		}

		/// <summary>
		/// Swaps rows in place from the outside in, mirroring the tile vertically. With an odd size
		/// the middle row stays where it is.
		/// </summary>
		public static void flipTileY(int[] tile,
									 int tilesize_px)
		{
			if (tile == null)
				return;

			int halfSize = tilesize_px / 2;

			for (int top = 0; top < halfSize; top++)
			{
				int topOffset = tilesize_px * top;
				int bottomOffset = tilesize_px * (tilesize_px - top - 1);

				for (int x = 0; x < tilesize_px; x++)
				{
					int tmp = tile[topOffset];
					int bmp = tile[bottomOffset];
					tile[bottomOffset++] = tmp;
					tile[topOffset++] = bmp;
				}
			}
		}

		/// <summary>
		/// Flattens the per-map lists and drops tiles with the same three indexes. For example, 5
		/// entries with 3 distinct tiles give 3 tiles and removedCount 2.
		/// </summary>
		public static List<int[]> CalculateUniqueLeavesFrom(List<List<int[]>> mapTilesList, out int removedCount)
		{
			removedCount = 0;
			List<int[]> mapTilesRaw = new List<int[]>();
			
			foreach (var mapEntry in mapTilesList)
			{ mapTilesRaw.AddRange(mapEntry); }

			List<int[]> mapTiles = mapTilesRaw.Distinct(new DistinctTileArrayComparer()).ToList();
			removedCount = mapTilesRaw.Count - mapTiles.Count;
			return mapTiles;
		}

		public static int CountMapTiles(List<List<int[]>> mapTilesList)
		{
			int countTiles = 0;
			foreach(var mapEntry in mapTilesList)
			{ countTiles += mapEntry.Count; }
			return countTiles;
		}

		public static double CM2M { get => 0.01; }

		public static double M2CM { get => 100.0; }

		/// <summary>
		/// Arrays count as equal only when both have exactly three elements and all three match.
		/// The hash mixes the first three elements from a constant seed.
		/// </summary>
		public class DistinctTileArrayComparer : IEqualityComparer<int[]>
		{
			public bool Equals(int[] x, int[] y)
			{
				if (x.Length != y.Length)
				{ return false; }
				if (x.Length != 3 || y.Length != 3)
				{ return false; }

				return ((x[0] == y[0]) && (x[1] == y[1]) && (x[2] == y[2]));
			}

			public int GetHashCode(int[] obj)
			{
				int result = unchecked(11 * 29);
				result += obj[0].GetHashCode();
				result = (result * 29) + obj[1].GetHashCode();
				result = (result * 29) + obj[2].GetHashCode();
				return result;
			}
		}

		/// <summary>
		/// Orders tiles by their first element, then the second, then the third.
		/// </summary>
		public class TileComparer : IComparer<int[]>
		{
			public int Compare(int[] x, int[] y)
			{
				if (x[0].CompareTo(y[0]) != 0)
				{ return x[0].CompareTo(y[0]); }
				if (x[1].CompareTo(y[1]) != 0)
				{ return x[1].CompareTo(y[1]); }
				if (x[2].CompareTo(y[2]) != 0)
				{ return x[2].CompareTo(y[2]); }
				return 0;
			}
		}

		/// <summary>
		/// One DTMTileInfo is reused, and only its map ID changes per map. Maps without a loaded
		/// tile are skipped before the merge.
		/// </summary>
		public static int[] GenerateTileFromMaps(NaviModelBaseDB db, int tx, int ty, int tz, List<int> mapIdList)
		{
			List<int[]> mapTiles = new List<int[]>();
			DTMTileInfo ti = new DTMTileInfo();
			ti.tX = tx;
			ti.tY = ty;
			ti.level = tz;

			foreach (var mapId in mapIdList)
			{
				ti.mapID = mapId;
				if (db.tryLoadMap(ti, out int[] tile) && (tile != null))
				{ mapTiles.Add(tile); }
			}

			return CalculateTileMerge(mapTiles, db.m_mapInfo.mapsize);
		}

		/// <summary>
		/// A single tile is returned as the same array, not a copy. Otherwise each cell becomes the
		/// integer mean of the tiles' valid values, so 10, no-data and 15 give 25 / 2 = 12. Cells
		/// with no valid value, and every cell of an empty list, stay int.MinValue.
		/// </summary>
		public static int[] CalculateTileMerge(List<int[]> tileListFromMaps, int mapSize)
		{
			if (tileListFromMaps.Count == 1)
			{ return tileListFromMaps.First(); }

			int[] mapTile = CreateNoDataValueTile(mapSize, int.MinValue);
			for (int x = 0; x < mapTile.Length; x++)
			{
				int num = 0;
				int accumulator = 0;

				foreach (var tile in tileListFromMaps)
				{
					if (tile[x] != int.MinValue)
					{
						accumulator += tile[x];
						num++;
					}
				}
				if (num > 0)
				{ mapTile[x] = (accumulator / num); }
			}
			return mapTile;
		}
	}
}
