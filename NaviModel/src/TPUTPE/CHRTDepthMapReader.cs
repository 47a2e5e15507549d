/*
 * Reads a text depth grid in which each coarse cell can carry a block of finer cells, and
 * resamples it onto the tiles of the first survey's existing depth map to build new surfaces. The
 * constructor runs readDepthFileInterpolated, which builds a list of coarse LowResolutionResult
 * entries holding their fine cells, then hands that list to GetHighResolutionMaps. That method
 * walks each leaf tile of "depth.map" and calls GetChrtValuesFromMap for every tile cell, which
 * finds the nearest coarse entry and then interpolates or copies its fine-cell values. The results
 * fill five lists of per-tile integer arrays, kept index-aligned with Maps, and generateSurface
 * then registers and queues one surface per flag set. The closestNode field is state carried from
 * one cell lookup to the next.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NaviModel.TPUTPE
{
	internal class CHRTDepthMapReader
	{
		/// <summary>
		/// Holds one grid cell. A coarse entry has its centre in centimetres and its fine cells in
		/// HighResolutionCellList; a fine entry has its centre in metres and an empty list.
		/// </summary>
		public class LowResolutionResult
		{
			public int Row;

			public int Column;

			public double Depth_m;

			public double UncertaintyVariance;

			public EVector3D CellCenter;

			public int hypothesisCount;

			public double hypothesisStrength;

			public int primaryHypothesisSoundingCount;

			public int highResolutionCellNumber;

			public double highCUBECellResolution;

			/// <summary>
			/// Half the width of the fine block in metres, 0.5 × resolution × count, e.g. 0.5 × 0.5
			/// × 8 = 2.
			/// </summary>
			public double highCUBECellSize;

			/// <summary>
			/// Filled only for coarse entries, with the fine lines read after their sub-grid line.
			/// </summary>
			public List<LowResolutionResult> HighResolutionCellList = new List<LowResolutionResult>();
		}

		/// <summary>
		/// Coarse cell size in metres; multiplying by 100 gives centimetres, the unit of the file
		/// origin and of tile coordinates.
		/// </summary>
		private double m_CUBEMaxResolution;

		/// <summary>
		/// Cells per tile side; each tile array holds m_NMMapSize × m_NMMapSize values.
		/// </summary>
		private int m_NMMapSize;

		private int m_cellSize_cm;

		/// <summary>
		/// Coarse entry found by the previous lookup in GetChrtValuesFromMap; reused while the next
		/// cell stays close to it, so the scan of all entries is skipped.
		/// </summary>
		private LowResolutionResult closestNode;

		private string m_strfilePath = "";

		/// <summary>
		/// Tile IDs as {x, y, level}; after reading, entry i names the tile whose arrays sit at
		/// index i of each surfaceMapsHigh list, and generateSurface passes it along with each of
		/// them.
		/// </summary>
		private List<int[]> Maps = new List<int[]>();

		private List<int[]> surfaceMapsLowRes = new List<int[]>();

		private List<int[]> surfaceMapsHighRes = new List<int[]>();

		private List<int[]> surfaceMapsHighHypothsisCount = new List<int[]>();

		private List<int[]> surfaceMapsHighVariance = new List<int[]>();

		private List<int[]> surfaceMapsHighHypothsisStrength = new List<int[]>();

		private List<int[]> surfaceMapsHighSoundingCount = new List<int[]>();

		/// <summary>
		/// Surveys; only the first one is used, for its tree, database and leaf maps.
		/// </summary>
		private List<DBSurvey> v = new List<DBSurvey>();

		public List<EVector3D> position = new List<EVector3D>();

		public CHRTDepthMapReader(string filePath, double CUBEMinResolution, double CUBEMaxResolution, int NMMapSizeNumber, int NMCellSize_cm, bool CHRTdepth, bool CHRTVariance, bool CHRTHypothsis, bool CHRTStrength, bool CHRTsoundingCount, List<DBSurvey> surveyList, string DepthCHRTname, string VarianceCHRTname, string HypothsisnumberCHRTname, string HypothsisstrengthCHRTname, string SoundingcountCHRTname)
		{
			m_strfilePath = filePath;
			m_CUBEMaxResolution = CUBEMaxResolution;
			m_NMMapSize = NMMapSizeNumber;
			m_cellSize_cm = NMCellSize_cm;
			v = surveyList;
			// Reading must run first: it fills Maps and the attribute lists as a side effect, and
			// generateSurface hands those lists on.
			position = readDepthFileInterpolated();
			if (position.Count >= 0)
			{
				if (CHRTdepth)
				{
					// Every surface uses the same Maps IDs, since all five lists were filled in
					// step with it.
					generateSurface(surfaceMapsHighRes, Maps, DepthCHRTname + ".map");
				}
				if (CHRTVariance)
				{
					generateSurface(surfaceMapsHighVariance, Maps, VarianceCHRTname + ".map");
				}
				if (CHRTHypothsis)
				{
					generateSurface(surfaceMapsHighHypothsisCount, Maps, HypothsisnumberCHRTname + ".map");
				}
				if (CHRTStrength)
				{
					generateSurface(surfaceMapsHighHypothsisStrength, Maps, HypothsisstrengthCHRTname + ".map");
				}
				if (CHRTsoundingCount)
				{
					generateSurface(surfaceMapsHighSoundingCount, Maps, SoundingcountCHRTname + ".map");
				}
			}
		}

		/// <summary>
		/// Turns a raster centre into the centre of its first pixel. E.g. centre 100, width 5,
		/// resolution 2 gives x0 = 100 − 4 × 2 / 2 = 96.
		/// </summary>
		public void TranslateGeoref(double centre_x, double centre_y, int width, int height, double resolution, out double x0, out double y0)
		{
			x0 = centre_x - (double)(width - 1) * resolution / 2.0;
			y0 = centre_y - (double)(height - 1) * resolution / 2.0;
		}

		/// <summary>
		/// Weights each corner by the area of the opposite sub-rectangle: z11 sits at (x1,y1), z12
		/// at (x1,y2), z21 at (x2,y1), z22 at (x2,y2). At the exact midpoint each weight is a
		/// quarter, so the result is the mean of the four.
		/// </summary>
		private double BilinearInterpolation(double x, double y, double x1, double x2, double y1, double y2, double z11, double z12, double z21, double z22)
		{
			return 1.0 / ((x2 - x1) * (y2 - y1)) * (z11 * (x2 - x) * (y2 - y) + z21 * (x - x1) * (y2 - y) + z12 * (x2 - x) * (y - y1) + z22 * (x - x1) * (y - y1));
		}

		/// <summary>
		/// Needs at least one survey. The surface file is registered on the main thread through
		/// MF_Invoke, and only if that succeeds is the tile build queued as a "Creating Surface"
		/// command with the arrays, name and tile IDs, followed by the created notice.
		/// </summary>
		public void generateSurface(List<int[]> surfaceMaps, List<int[]> MapsIDs, string surfaceName)
		{
			if (v.Count > 0)
			{
				_ = v[0].tree.db.m_mapInfo;
				bool result = true;
				// Splits the name into the two parts addExtraSurface takes.
				GeometryMapDisplayer.getnames(surfaceName, out var per, out var fn);
				GlobalSingleton.MF_Invoke(delegate
				{
					result = SurfaceBuilding.addExtraSurface(fn, per, v[0].tree.db, false, false);
				});
				if (result)
				{
					GlobalSingleton.CmdManager.Add("Creating Surface", v[0].wCreateSurfaceFromTiles, new object[] { surfaceMaps, surfaceName, MapsIDs });
					GlobalSingleton.MF_Invoke(delegate
					{
						v[0].onSurfaceCreated(surfaceName, true);
					});
				}
			}
			else
			{
				EMessageBox.Show("No survey node in three.", "Error");
			}
		}

		/// <summary>
		/// Expects space-separated lines: a first line whose fields 2 and 3 give the origin in
		/// metres, a second line that is skipped, then data lines of at least seven numbers. A
		/// coarse line (row, column, depth, variance, hypothesis count, strength, sounding count)
		/// may be followed by a sub-grid line with the same row and column and a zero last field,
		/// then as many fine lines as that line announces. Returns an empty list at once if the
		/// file does not exist.
		/// </summary>
		public List<EVector3D> readDepthFileInterpolated()
		{
			List<EVector3D> depthPoints = new List<EVector3D>();
			if (!File.Exists(m_strfilePath))
			{
				return depthPoints;
			}
			StreamReader streamReader = new StreamReader(m_strfilePath);
			bool firstLine = true;
			double originX = 0.0;
			double originY = 0.0;
			int headerLineCount = 0;
			// int.MaxValue keeps the first data line from matching as a sub-grid line.
			int lastCol0 = int.MaxValue;
			int lastCol1 = int.MaxValue;
			// This blank entry, with no CellCenter, is the first one added to lowResEntries, which
			// is why later loops skip entries whose CellCenter is null.
			LowResolutionResult cHRTChartEntry = new LowResolutionResult();
			List<LowResolutionResult> lowResEntries = new List<LowResolutionResult>();
			double highCellResolution = 0.0;
			int highCellCount = 1;
			// Counts fine lines still to read; while above zero, every data line goes to the
			// current coarse entry.
			int remainingHighCells = -1;
			int[] lowResTile = new int[0];
			int[] emptyTile = new int[0];
			EVector3D eVector3D = new EVector3D();
			double cornerX = 0.0;
			double cornerY = 0.0;
			string line;
			while ((line = streamReader.ReadLine()) != null)
			{
				string[] parts = line.Split(' ');
				double col0 = Math.Round(Convert.ToDouble(parts[0], CultureInfo.InvariantCulture), 6);
				double col1 = Math.Round(Convert.ToDouble(parts[1], CultureInfo.InvariantCulture), 6);
				double col2 = Math.Round(Convert.ToDouble(parts[2], CultureInfo.InvariantCulture), 6);
				double col3 = Math.Round(Convert.ToDouble(parts[3], CultureInfo.InvariantCulture), 6);
				double col4 = Math.Round(Convert.ToDouble(parts[4], CultureInfo.InvariantCulture), 6);
				double col5 = Math.Round(Convert.ToDouble(parts[5], CultureInfo.InvariantCulture), 6);
				if (firstLine)
				{
					// Origin stored in centimetres, e.g. 1234.5 m becomes 123450.
					originX = Math.Round(Convert.ToDouble(parts[2], CultureInfo.InvariantCulture), 6) * 100.0;
					originY = Math.Round(Convert.ToDouble(parts[3], CultureInfo.InvariantCulture), 6) * 100.0;
					firstLine = false;
					headerLineCount++;
					continue;
				}
				if (headerLineCount == 1)
				{
					headerLineCount++;
					continue;
				}
				// Field 6 is read only after the two header lines, which may be shorter.
				double col6 = Math.Round(Convert.ToDouble(parts[6], CultureInfo.InvariantCulture), 4);
				if (remainingHighCells > 0)
				{
					int row = (int)col1;
					// Fine lines take field 1 as Row and Row drives the X offset, just as field 1
					// drives X for coarse lines.
					int column = (int)col0;
					double depth_m = col2;
					double uncertaintyVariance = col3;
					int hypothesisCount = (int)col4;
					double hypothesisStrength = col5;
					int primaryHypothesisSoundingCount = (int)col6;
					// cornerX/cornerY are the low-resolution cell corner in centimetres, so 0.01 turns
					// them into metres. For example, a corner of 1000 cm, row 2 and spacing 0.5 m
					// give 10 + 2.5 × 0.5 = 11.25 m. High-resolution centres are therefore in
					// metres, while low-resolution centres are in centimetres.
					double centerX = cornerX * 0.01 + ((double)row + 0.5) * highCellResolution;
					double centerY = cornerY * 0.01 + ((double)column + 0.5) * highCellResolution;
					LowResolutionResult item = new LowResolutionResult
					{
						CellCenter = new EVector3D(centerX, centerY, depth_m),
						Row = row,
						Column = column,
						Depth_m = depth_m,
						hypothesisCount = hypothesisCount,
						UncertaintyVariance = uncertaintyVariance,
						hypothesisStrength = hypothesisStrength,
						primaryHypothesisSoundingCount = primaryHypothesisSoundingCount,
						highCUBECellResolution = highCellResolution
					};
					cHRTChartEntry.HighResolutionCellList.Add(item);
					remainingHighCells--;
				}
				else if (Math.Abs(col0 - (double)lastCol0) < 0.01 && Math.Abs(col1 - (double)lastCol1) < 0.01 && col6 == 0.0)
				{
					// Sub-grid line: field 2 is the fine spacing in metres, field 3 the count used
					// for highCUBECellSize, field 5 how many fine lines follow.
					highCellResolution = col2;
					highCellCount = (int)col3;
					remainingHighCells = (int)col5;
					cHRTChartEntry.highResolutionCellNumber = remainingHighCells;
				}
				else
				{
					if (emptyTile.Length > 1 && Math.Abs(highCellResolution) < 1E-10)
					{
						lastCol0 = (int)col0;
						lastCol1 = (int)col1;
						continue;
					}
					// Tile index is the position in centimetres divided by the tile width in
					// centimetres, with integer division. E.g. 123456 cm with 64 cells of 50 cm
					// (3200 cm) gives tile 38.
					int positionXCm = (int)(col1 * m_CUBEMaxResolution * 100.0 + originX);
					eVector3D.X = positionXCm / (m_NMMapSize * m_cellSize_cm);
					eVector3D.Y = (int)(col0 * m_CUBEMaxResolution * 100.0 + originY) / (m_NMMapSize * m_cellSize_cm);
					eVector3D.Z = 32.0;
					lowResTile = new int[m_NMMapSize * m_NMMapSize];
					for (int i = 0; i < lowResTile.Length; i++)
					{
						// The cast binds before the multiply, so a depth of 12.7 m gives 1200.
						lowResTile[i] = (int)col2 * 100;
					}
					Maps.Add(new int[3] { (int)eVector3D.x, (int)eVector3D.y, (int)eVector3D.z });
					surfaceMapsLowRes.Add(lowResTile);
					lastCol0 = (int)col0;
					lastCol1 = (int)col1;
					int lowRow = (int)col0;
					int lowColumn = (int)col1;
					double depth_m = col2;
					double uncertaintyVariance = col3;
					int hypothesisCount = (int)col4;
					double hypothesisStrength = col5;
					int lowSoundingCount = (int)col6;
					// The corner sits half a coarse cell before the cell index. E.g. origin 100000
					// cm, column 3, 4 m cells: 100000 + 2.5 × 400 = 101000 cm.
					cornerX = originX + ((double)lowColumn - 0.5) * m_CUBEMaxResolution * 100.0;
					cornerY = originY + ((double)lowRow - 0.5) * m_CUBEMaxResolution * 100.0;
					// Closes the previous coarse entry, with its fine cells, before starting the
					// new one.
					lowResEntries.Add(cHRTChartEntry);
					cHRTChartEntry = new LowResolutionResult
					{
						CellCenter = new EVector3D(cornerX, cornerY, depth_m),
						Row = lowRow,
						Column = lowColumn,
						Depth_m = depth_m,
						hypothesisCount = hypothesisCount,
						UncertaintyVariance = uncertaintyVariance,
						hypothesisStrength = hypothesisStrength,
						primaryHypothesisSoundingCount = lowSoundingCount,
						highCUBECellResolution = highCellResolution,
						highCUBECellSize = 0.5 * highCellResolution * (double)highCellCount
					};
				}
			}
			// Adds the last coarse entry, which no later coarse line closes.
			lowResEntries.Add(cHRTChartEntry);
			// The out arguments are the fields themselves, so this replaces Maps and the five
			// attribute lists with the lists built there.
			GetHighResolutionMaps(lowResEntries, m_CUBEMaxResolution, out surfaceMapsHighRes, out surfaceMapsHighHypothsisCount, out surfaceMapsHighVariance, out surfaceMapsHighHypothsisStrength, out surfaceMapsHighSoundingCount, out Maps);
			streamReader.Close();
			return depthPoints;
		}

		/// <summary>
		/// Output lists are created fresh and filled together: each kept tile adds one ID to maps
		/// and one array to each attribute list, keeping indices aligned. With no survey there are
		/// no leaf maps and all lists stay empty.
		/// </summary>
		private void GetHighResolutionMaps(List<LowResolutionResult> results, double highResolution, out List<int[]> surfaceMapsHighRes1, out List<int[]> surfaceMapsHighHypothsisCount1, out List<int[]> surfaceMapsHighVariance1, out List<int[]> surfaceMapsHighHypothsisStrength1, out List<int[]> surfaceMapsHighSoundingCount1, out List<int[]> maps)
		{
			surfaceMapsHighRes1 = new List<int[]>();
			surfaceMapsHighHypothsisCount1 = new List<int[]>();
			surfaceMapsHighVariance1 = new List<int[]>();
			surfaceMapsHighHypothsisStrength1 = new List<int[]>();
			surfaceMapsHighSoundingCount1 = new List<int[]>();
			maps = new List<int[]>();
			// Moves each coarse corner forward by half a cell, to the cell centre in centimetres.
			// In the earlier example 101000 + 200 = 101200 cm, which is 100000 + 3 × 400.
			foreach (LowResolutionResult result in results)
			{
				if (result.CellCenter != null)
				{
					result.CellCenter.x += m_CUBEMaxResolution * 50.0;
					result.CellCenter.y += m_CUBEMaxResolution * 50.0;
				}
			}
			List<int[]> leafMaps = new List<int[]>();
			if (v.Count > 0)
			{
				int fileID = v[0].tree.db.getFileID("depth.map", create: false);
				leafMaps = v[0].getLeafMaps(fileID);
			}
			bool insideMap = false;
			// Built only so GetNodeData can be queried; the returned values are read just to see
			// which cells hold data.
			ColorModeSlope cMap = new ColorModeSlope
			{
				Id = Guid.NewGuid(),
				RevisionNumber = 0,
				Name = "Slope",
				dMax_deg = 45.0
			};
			foreach (int[] item in leafMaps)
			{
				double[] nodeData = v[0].tree.GetNodeData(item[0], item[1], item[2], new ColMode_SlopeDisplayer(cMap));
				int retryCount = 0;
				// Node data may not be ready on the first request. The call is retried up to 25
				// more times, and the tile is left out, ID and arrays alike, if it stays null.
				while (nodeData == null && retryCount < 25)
				{
					nodeData = v[0].tree.GetNodeData(item[0], item[1], item[2], new ColMode_SlopeDisplayer(cMap));
					retryCount++;
				}
				if (nodeData == null)
				{
					continue;
				}
				// The ID is added only after data arrives, so a skipped tile shifts no index.
				maps.Add(item);
				int[] depthMap = new int[m_NMMapSize * m_NMMapSize];
				int[] strengthMap = new int[m_NMMapSize * m_NMMapSize];
				int[] hypothesisCountMap = new int[m_NMMapSize * m_NMMapSize];
				int[] varianceMap = new int[m_NMMapSize * m_NMMapSize];
				int[] soundingCountMap = new int[m_NMMapSize * m_NMMapSize];
				for (int i = 0; i < depthMap.Length; i++)
				{
					depthMap[i] = int.MinValue;
					strengthMap[i] = int.MinValue;
					hypothesisCountMap[i] = int.MinValue;
					varianceMap[i] = int.MinValue;
					soundingCountMap[i] = int.MinValue;
				}
				bool onEdge = true;
				for (int j = 0; j < m_NMMapSize; j++)
				{
					for (int k = 0; k < m_NMMapSize; k++)
					{
						// nodeData is laid out row by row along k, the same order used for the
						// output arrays. A value other than int.MinValue marks a cell the existing
						// surface covers, which relaxes the support test in GetChrtValuesFromMap.
						insideMap = (int)nodeData[k * m_NMMapSize + j] != int.MinValue;
						if (j == 0 || k == 0 || j == m_NMMapSize - 1 || k == m_NMMapSize - 1)
						{
							onEdge = true;
						}
						else
						{
							onEdge = false;
						}
						// Cell centre in centimetres from tile index, cell index and cell size.
						// E.g. tile 38, 64 cells of 50 cm, j = 0: 38 × 3200 + 25 = 121625 cm.
						double cellEasting = ((double)item[0] * (double)m_NMMapSize * (double)m_cellSize_cm) + ((double)j + 0.5) * (double)m_cellSize_cm;
						double cellNorthing = ((double)item[1] * (double)m_NMMapSize * (double)m_cellSize_cm) + ((double)k + 0.5) * (double)m_cellSize_cm;
						GetChrtValuesFromMap(results, insideMap, onEdge, cellEasting, cellNorthing, out var depth, out var hypoCount, out var variance, out var hypoStrength, out var soundingCount);
						// Stored as integers: depth, strength and counts in hundredths, variance
						// in ten-thousandths, so 12.34 m becomes 1234 and a variance of 0.0025
						// becomes 25.
						depthMap[j + m_NMMapSize * k] = (int)(depth * 100.0);
						strengthMap[j + m_NMMapSize * k] = (int)(hypoStrength * 100.0);
						hypothesisCountMap[j + m_NMMapSize * k] = (int)(hypoCount * 100.0);
						varianceMap[j + m_NMMapSize * k] = (int)(variance * 10000.0);
						soundingCountMap[j + m_NMMapSize * k] = (int)(soundingCount * 100.0);
					}
				}
				surfaceMapsHighRes.Add(depthMap);
				surfaceMapsHighHypothsisCount.Add(hypothesisCountMap);
				surfaceMapsHighVariance.Add(varianceMap);
				surfaceMapsHighHypothsisStrength.Add(strengthMap);
				surfaceMapsHighSoundingCount.Add(soundingCountMap);
			}
		}

		/// <summary>
		/// Outputs start at double.MinValue and stay there when no coarse entry has a centre or the
		/// nearest fine cell fails the tests below. Coordinates are in centimetres, like coarse
		/// centres; fine centres are in metres and are scaled by 100 here.
		/// </summary>
		private void GetChrtValuesFromMap(List<LowResolutionResult> results, bool insideMap, bool onEdge, double Easting_cm, double Northing_cm, out double depth, out double hypoCount, out double variance, out double hypoStrength, out double soundingCount)
		{
			depth = double.MinValue;
			hypoCount = double.MinValue;
			variance = double.MinValue;
			hypoStrength = double.MinValue;
			soundingCount = double.MinValue;
			double closestDistance = double.MaxValue;
			bool searchAgain = false;
			// The cached entry is kept only while both margins, the half-width in centimetres less
			// the offset and half a map cell, are positive and below highCUBECellSize; otherwise
			// every entry is searched again by Euclidean distance.
			if (closestNode != null)
			{
				double offsetX = Math.Abs(closestNode.CellCenter.x - Easting_cm);
				double offsetY = Math.Abs(closestNode.CellCenter.y - Northing_cm);
				double marginX = closestNode.highCUBECellSize * 100.0 - offsetX - 0.5 * (double)m_cellSize_cm;
				double marginY = closestNode.highCUBECellSize * 100.0 - offsetY - 0.5 * (double)m_cellSize_cm;
				bool positiveMargins = marginX > 0.0 && marginY > 0.0;
				bool smallMargins = marginX < closestNode.highCUBECellSize && marginY < closestNode.highCUBECellSize;
				if (!(positiveMargins && smallMargins))
				{
					searchAgain = true;
				}
			}
			if (searchAgain || closestNode == null)
			{
				foreach (LowResolutionResult result in results)
				{
					if (result != null && result.CellCenter != null)
					{
						double deltaX = result.CellCenter.x - Easting_cm;
						double deltaY = result.CellCenter.y - Northing_cm;
						double distance = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
						if (distance < closestDistance)
						{
							closestDistance = distance;
							closestNode = result;
						}
					}
				}
			}
			double nearestCellDistance = double.MaxValue;
			LowResolutionResult nearestCell = null;
			// Reached only when no entry has a CellCenter.
			if (closestNode == null)
			{
				return;
			}
			LowResolutionResult lowerLeft = null;
			LowResolutionResult upperLeft = null;
			LowResolutionResult lowerRight = null;
			LowResolutionResult upperRight = null;
			double minSpacing = double.MaxValue;
			// minSpacing is the smallest Chebyshev spacing among the first five high-resolution cells,
			// in metres. It stays double.MaxValue when fewer than two cells exist.
			for (int i = 0; i < Math.Min(5, closestNode.HighResolutionCellList.Count); i++)
			{
				LowResolutionResult firstCell = closestNode.HighResolutionCellList[i];
				for (int j = 0; j < Math.Min(5, closestNode.HighResolutionCellList.Count); j++)
				{
					if (i != j)
					{
						LowResolutionResult secondCell = closestNode.HighResolutionCellList[j];
						double spacing = Math.Max(Math.Abs(firstCell.CellCenter.x - secondCell.CellCenter.x), Math.Abs(firstCell.CellCenter.y - secondCell.CellCenter.y));
						if (spacing < minSpacing)
						{
							minSpacing = spacing;
						}
					}
				}
			}
			double centerOffsetX = closestNode.CellCenter.x - Easting_cm;
			double centerOffsetY = closestNode.CellCenter.y - Northing_cm;
			// A point more than 32 map cells from the coarse centre, less half a fine spacing,
			// counts as edge. E.g. 50 cm cells and 0.5 m spacing: 1600 − 25 = 1575 cm.
			double edgeLimit = (double)m_cellSize_cm * 32.0 - 0.5 * minSpacing * 100.0;
			if (centerOffsetX > edgeLimit || centerOffsetY > edgeLimit)
			{
				onEdge = true;
			}
			// Each fine cell within one spacing (Chebyshev) is sorted into its quadrant relative
			// to the point, a later cell replacing an earlier one in the same quadrant. The
			// nearest cell by Euclidean distance is tracked in the same pass.
			foreach (LowResolutionResult highResolutionCell in closestNode.HighResolutionCellList)
			{
				double cellDx = highResolutionCell.CellCenter.x * 100.0 - Easting_cm;
				double cellDy = highResolutionCell.CellCenter.y * 100.0 - Northing_cm;
				double chebyshevDistance = Math.Max(Math.Abs(cellDx), Math.Abs(cellDy));
				if (chebyshevDistance <= minSpacing * 100.0)
				{
					// A zero offset takes the first branch that allows it, so a cell exactly on
					// the point counts as lowerLeft.
					if (cellDx <= 0.0 && cellDy <= 0.0)
					{
						lowerLeft = highResolutionCell;
					}
					else if (cellDx >= 0.0 && cellDy <= 0.0)
					{
						lowerRight = highResolutionCell;
					}
					else if (cellDx <= 0.0 && cellDy >= 0.0)
					{
						upperLeft = highResolutionCell;
					}
					else if (cellDx >= 0.0 && cellDy >= 0.0)
					{
						upperRight = highResolutionCell;
					}
				}
				double cellDistance = Math.Sqrt(cellDx * cellDx + cellDy * cellDy);
				if (cellDistance < nearestCellDistance)
				{
					nearestCellDistance = cellDistance;
					nearestCell = highResolutionCell;
				}
			}
			int cornerCount = 0;
			if (lowerLeft != null)
			{
				cornerCount++;
			}
			if (lowerRight != null)
			{
				cornerCount++;
			}
			if (upperLeft != null)
			{
				cornerCount++;
			}
			if (upperRight != null)
			{
				cornerCount++;
			}
			// Interpolation needs all four corners. lowerLeft supplies (x1,y1) and upperRight
			// supplies (x2,y2).
			if (cornerCount == 4)
			{
				depth = BilinearInterpolation(Easting_cm, Northing_cm, lowerLeft.CellCenter.x * 100.0, upperRight.CellCenter.x * 100.0, lowerLeft.CellCenter.y * 100.0, upperRight.CellCenter.y * 100.0, lowerLeft.Depth_m, upperLeft.Depth_m, lowerRight.Depth_m, upperRight.Depth_m);
				hypoCount = BilinearInterpolation(Easting_cm, Northing_cm, lowerLeft.CellCenter.x * 100.0, upperRight.CellCenter.x * 100.0, lowerLeft.CellCenter.y * 100.0, upperRight.CellCenter.y * 100.0, lowerLeft.hypothesisCount, upperLeft.hypothesisCount, lowerRight.hypothesisCount, upperRight.hypothesisCount);
				variance = BilinearInterpolation(Easting_cm, Northing_cm, lowerLeft.CellCenter.x * 100.0, upperRight.CellCenter.x * 100.0, lowerLeft.CellCenter.y * 100.0, upperRight.CellCenter.y * 100.0, lowerLeft.UncertaintyVariance, upperLeft.UncertaintyVariance, lowerRight.UncertaintyVariance, upperRight.UncertaintyVariance);
				hypoStrength = BilinearInterpolation(Easting_cm, Northing_cm, lowerLeft.CellCenter.x * 100.0, upperRight.CellCenter.x * 100.0, lowerLeft.CellCenter.y * 100.0, upperRight.CellCenter.y * 100.0, lowerLeft.hypothesisStrength, upperLeft.hypothesisStrength, lowerRight.hypothesisStrength, upperRight.hypothesisStrength);
				// With a known spacing the sounding count is divided by its square to give
				// soundings per square metre, e.g. 8 at 0.5 m gives 32; with fewer than two fine
				// cells the raw count is used.
				if (minSpacing < double.MaxValue)
				{
					soundingCount = BilinearInterpolation(Easting_cm, Northing_cm, lowerLeft.CellCenter.x * 100.0, upperRight.CellCenter.x * 100.0, lowerLeft.CellCenter.y * 100.0, upperRight.CellCenter.y * 100.0, lowerLeft.primaryHypothesisSoundingCount, upperLeft.primaryHypothesisSoundingCount, lowerRight.primaryHypothesisSoundingCount, upperRight.primaryHypothesisSoundingCount) / (minSpacing * minSpacing);
				}
				else
				{
					soundingCount = BilinearInterpolation(Easting_cm, Northing_cm, lowerLeft.CellCenter.x * 100.0, upperRight.CellCenter.x * 100.0, lowerLeft.CellCenter.y * 100.0, upperRight.CellCenter.y * 100.0, lowerLeft.primaryHypothesisSoundingCount, upperLeft.primaryHypothesisSoundingCount, lowerRight.primaryHypothesisSoundingCount, upperRight.primaryHypothesisSoundingCount);
				}
			}
			else if (nearestCell != null && nearestCellDistance < minSpacing * 100.0)
			{
				// Outside the existing surface the nearest value is used only with enough corners
				// nearby. With 50 cm map cells: three corners need a spacing under 100.5 cm; an
				// edge cell needs two corners or a spacing under 100.5 cm; otherwise one corner
				// and a spacing under 50.5 cm. Three corners with wider spacing are rejected even
				// on an edge.
				if (!insideMap)
				{
					bool enoughSupport = false;
					if (cornerCount == 3)
					{
						if (minSpacing * 100.0 < (double)m_cellSize_cm * 2.01)
						{
							enoughSupport = true;
						}
					}
					else if (onEdge && (cornerCount >= 2 || minSpacing * 100.0 < (double)m_cellSize_cm * 2.01))
					{
						enoughSupport = true;
					}
					else if (minSpacing * 100.0 < (double)m_cellSize_cm * 1.01 && cornerCount >= 1)
					{
						enoughSupport = true;
					}
					if (!enoughSupport)
					{
						return;
					}
				}
				// Copies the nearest fine cell's values without interpolation; its distance is
				// already under one spacing.
				depth = nearestCell.Depth_m;
				hypoCount = nearestCell.hypothesisCount;
				variance = nearestCell.UncertaintyVariance;
				hypoStrength = nearestCell.hypothesisStrength;
				// Same density rule as in the interpolated case.
				if (minSpacing < double.MaxValue)
				{
					soundingCount = (double)nearestCell.primaryHypothesisSoundingCount / (minSpacing * minSpacing);
				}
				else
				{
					soundingCount = nearestCell.primaryHypothesisSoundingCount;
				}
			}
		}
	}
}
