/*
 * Estimates the depth offset between two overlapping survey lines by gridding their soundings and
 * fitting least squares over the cells both lines occupy. Callers register blocks with AddBlock,
 * load soundings with LoadOverlapData, may set test or cell-size overrides, then call
 * ComputeCrossCheck. That call sizes a grid from the loaded extents, bins points into per-line
 * cells, narrows the grid to the shared cells and bins again, then averages the cells and computes
 * roughness. The shared cells build a packed normal matrix that LeastSquares solves in place, and
 * the values are scaled into a CrossCheckResults. Source points and loading statistics persist
 * across calls.
 */
namespace Alvetro.SVToolbox.CrossCheckCalculator
{
    using System;
    using System.Collections.Generic;
    using Alvetro.Common.MGeometry;
    
    /// <summary>
    /// Cross Check Calculations
    /// </summary>
    public class CrossCheckCalculations : ICrossCheckCalculations
    {
        /// <summary>
        /// Once ConfigureTestParameters sets this, no shown code clears it. While it is true, the
        /// grid comes from _testConfiguration and ComputeCrossCheck skips its no-overlap early
        /// exit.
        /// </summary>
        private bool _useTestParameters;
        private DataConfiguration _testConfiguration;
        /// <summary>
        /// Cell size in centimetres. Only values above zero replace the size derived from mean
        /// depth, and the floor of 10 still applies afterwards.
        /// </summary>
        private int _overRideCellSize;
        /// <summary>
        /// Raw soundings keyed by block ID. AddBlock and LoadOverlapData fill it, and every
        /// PopulateDTM pass replays it into the grid.
        /// </summary>
        private Dictionary<int, overlapArea> sourceData = new Dictionary<int, overlapArea>();
        /// <summary>
        /// Degrees-to-radians factor for the beam angles used in AddPointToDTM.
        /// </summary>
        private double conversion = Math.PI / 180.0;

        /// <summary>
        /// Running count, depth sum and extents of the loaded soundings. ConfigureOverlapDTM sizes
        /// the grid from it, and ComputeCrossCheck swaps it for overlap-only statistics during a
        /// call.
        /// </summary>
        private dataParser loadingData = new dataParser();
        /// <summary>
        /// Grid configuration plus per-line cell dictionaries, rebuilt by every ComputeCrossCheck
        /// call.
        /// </summary>
        private OverLap _overLap = new OverLap();

        /// <summary>
        /// Indexed by block ID in AddPointToDTM; only block IDs 0 and 1 are recorded here.
        /// </summary>
        private int[] testE = new int[2];

        /// <summary>
        /// Configure Test Parameters
        /// </summary>
        /// <param name="inConfig">Input Configuration Data</param>
        public void ConfigureTestParameters(DataConfiguration inConfig)
        {
            // A null input leaves the previous test state, if any, unchanged.
            if (inConfig == null) return;

            // Copied, so later changes to the caller's object do not alter the grid used here.
            _testConfiguration = new DataConfiguration(inConfig);

            _useTestParameters = true;
        }

        /// <summary>
        /// Overridden Cell Size
        /// </summary>
        /// <param name="inSize">Cell Size in Centimetres</param>
        public void OverRideCellSize(int inSize)
        {
            _overRideCellSize = inSize;
        }

        /// <summary>
        /// Compute Cross Check
        /// </summary>
        /// <param name="baseLine">Base Line</param>
        /// <param name="checkLine">Check Line</param>
        /// <returns>Cross Check Results</returns>
        public CrossCheckResults ComputeCrossCheck(int baseLine, int checkLine)
        {
            _overLap.SurveyLine.Clear();

            // Pass 0 replaces loadingData with statistics of the overlapping points only. This
            // reference restores the full data set afterwards, so a later call with other lines
            // starts again from all soundings.
            dataParser originalLoadingData = loadingData;

            // Pass 0 grids all soundings over their full extent to find the cells both lines
            // occupy. Pass 1 resizes the grid to the extent and mean depth of the points in those
            // shared cells and bins again, so the final grid covers only the overlap.
            for (int i = 0; i < 2; i++)
            {
                ConfigureOverlapDTM();

                PopulateDTM();

                if (i == 0)
                {
                    // Both lines must have at least one point inside the pass-0 grid. Otherwise
                    // the dictionary lookups inside throw KeyNotFoundException, outside the try
                    // below.
                    ReConfigDTMwithOverlappingData(baseLine, checkLine);
                    // With no shared cells, this restores the full statistics and returns a
                    // default result; without it, pass 1 would divide by a zero count in
                    // ConfigureOverlapDTM. Test parameters skip the check because their grid needs
                    // no count.
                    if (loadingData.count == 0 && !_useTestParameters)
                    {
                        loadingData = originalLoadingData;
                        return new CrossCheckResults();
                    }
                }
            }

            loadingData = originalLoadingData;
            
            // Runs after pass 1, so Depth and Curvature are averages over the final grid.
            FinaliseDTM();

            CrossCheckResults results = new CrossCheckResults();

            // Either line may have no points inside the pass-1 grid. The result then keeps its
            // initial Status of 1 and zero values.
            if (!_overLap.SurveyLine.ContainsKey(baseLine)) return results;

            if (!_overLap.SurveyLine.ContainsKey(checkLine)) return results;

            int Counter = 0;

            double Curvature1;
            double Curvature2;
            double Sum_of_Curvature2 = 0.0;
            double Sum_of_DepthDiff2                = 0.0;
            int CentroidN                           = 0;
            int CentroidE                           = 0;

            //Least Squares Computations
            List<double> depthDifference            = new List<double>();
            // Packed upper triangle of the 4×4 augmented normal matrix for the model d = x0·a +
            // x1·b + x2. Here a and b are the base and check cell curvature terms and d is the
            // depth difference. Columns are stored in order: N[0] holds Σa², N[1..2] the b column,
            // N[3..5] the constant column ending in the count, and N[6..9] the right-hand side
            // Σad, Σbd, Σd and Σd².
            double[] N                              = new double[10];

            // These counts come from the pass-1 grid, so they cover only points inside the
            // narrowed grid.
            results.LinePointCount                  = _overLap.SurveyLine[baseLine].PointCount;
            results.LineCellCount                   = _overLap.SurveyLine[baseLine].Data.Count;
            results.CrossPointCount                 = _overLap.SurveyLine[checkLine].PointCount;
            results.CrossCellCount                  = _overLap.SurveyLine[checkLine].Data.Count;

            try
            {
                //loop through all cells in Cross Line
                foreach (KeyValuePair<int, CellData> kvp in _overLap.SurveyLine[checkLine].Data)
                {
                    // Only cells occupied by both lines count as observations.
                    if (_overLap.SurveyLine[baseLine].Data.ContainsKey(kvp.Key))//if cell is in overlapping area
                    {
                        Counter++;
                        // Keys are row-major (row × DTM_Cols + column), so division gives the row
                        // and the remainder gives the column; e.g. with 10 columns, key 23 is row
                        // 2, column 3.
                        CentroidN += Convert.ToInt32(kvp.Key / _overLap.Configuration.DTM_Cols);
                        CentroidE += Convert.ToInt32(kvp.Key % _overLap.Configuration.DTM_Cols);

                        // The check line's averaged, negated curvature term, the regressor b.
                        Curvature2 = kvp.Value.Curvature;
                        // Despite its name, this holds the cell's depth difference, base minus
                        // check, which is the observation d of the fit.
                        Curvature1 = _overLap.SurveyLine[baseLine].Data[kvp.Key].Depth - kvp.Value.Depth;

                        depthDifference.Add(Curvature1);
                        // Accumulates base-line depth only; it later becomes the mean depth below
                        // the transducer.
                        Sum_of_Curvature2           += _overLap.SurveyLine[baseLine].Data[kvp.Key].Depth;
                        Sum_of_DepthDiff2           += Curvature1;

                        //Least Squares Processing
                        N[0]                        += (_overLap.SurveyLine[baseLine].Data[kvp.Key].Curvature * _overLap.SurveyLine[baseLine].Data[kvp.Key].Curvature);
                        N[1]                        += (_overLap.SurveyLine[baseLine].Data[kvp.Key].Curvature * Curvature2);
                        N[2]                        += (Curvature2 * Curvature2);
                        N[3]                        += _overLap.SurveyLine[baseLine].Data[kvp.Key].Curvature;
                        N[4]                        += (Curvature2);
                        N[5]                        ++;
                        N[6]                        += (_overLap.SurveyLine[baseLine].Data[kvp.Key].Curvature * Curvature1);
                        N[7]                        += (Curvature2 * Curvature1);
                        N[8]                        += (Curvature1);
                        N[9]                        += (Curvature1 * Curvature1);
                    }
                }

                // If no cells are shared after finalisation, Status stays at its initial value of
                // 1.
                if (Counter == 0) return results;

                // Must be computed here, because LeastSquares overwrites N in place. mag is the
                // 2×2 minor of the curvature terms and detN the determinant of the 3×3 normal
                // matrix, so mag / detN is the inverse's diagonal element for the constant term
                // x2.
                var mag = N[0] * N[2] - N[1] * N[1];
                var detN = N[0] * N[2] * N[5] + 2.0 * N[1] * N[4] * N[3] - (N[2] * N[3] * N[3] + N[1] * N[1] * N[5] + N[4] * N[4] * N[0]);

                results.Observations = Counter;

                // Integer division truncates the mean cell index; e.g. a column sum of 7 over 2
                // cells gives column 3.
                CentroidE /= Counter;
                CentroidN /= Counter;
                // Grid units are centimetres, scaled to metres by 0.01; e.g. column 3, cell size
                // 200 and base easting 50000 give (600 + 50000) × 0.01 = 506.
                double LonCentroidPosition = ((CentroidE * _overLap.Configuration.CellSize) + _overLap.Configuration.DTM_BaseE) * 0.01;
                double LatCentroidPosition = ((CentroidN * _overLap.Configuration.CellSize) + _overLap.Configuration.DTM_BaseN) * 0.01;
                results.Position_m = new EVector3D(LonCentroidPosition, LatCentroidPosition, 0);

                //based on average depth of line we must adjust the exclusion cell radius - remembering to ensure we are taking it wrt to transducer depth
                Sum_of_Curvature2 /= Counter;
                // Mean base-line depth minus the base line's transducer depth.
                Sum_of_Curvature2 -= _overLap.SurveyLine[baseLine].TxDepth;
                double Theta = 2.0 * Math.Tan(Math.PI / 3.0);
                // Rounded to a cell count, then squared; e.g. a mean depth below the transducer of
                // 4000 with cell size 200 gives 0.7 × 3.464 × 20 ≈ 48.497, which Convert.ToInt32
                // rounds to 48, so 2304.
                int adjustRadius = Convert.ToInt32(0.7 * Theta * Sum_of_Curvature2 / _overLap.Configuration.CellSize);
                adjustRadius *= adjustRadius;
                results.MinAdjustedCells = adjustRadius;

                Sum_of_DepthDiff2 /= Counter;
                
                long[] Covar = new long[10];
                double Variance;
                // Returns the residual sum of squares of the fit and leaves the solution x0, x1,
                // x2 in N[6], N[7] and N[8].
                Variance = LeastSquares(ref N, 4, 15, ref Covar);
                // Three unknowns are fitted, leaving Counter − 3 degrees of freedom. With three or
                // fewer observations, this double division yields infinity, NaN or a negative
                // value rather than throwing.
                Variance /= (Counter - 3);
                // A non-positive determinant leaves the variance at zero, and so the standard
                // deviation below is also zero.
                if (detN > 0.0) results.VarianceDepthDifference = Variance * mag / detN * 0.01;
                results.StdDevDepthDifference = Math.Sqrt(results.VarianceDepthDifference) * 0.01;

                results.CellSize_m = _overLap.Configuration.CellSize * 0.01;

                // N[6] now holds the solved base-line coefficient x0. It is scaled by mean depth
                // below the transducer for the centre error and by 1465 for the speed error.
                results.LineCentreError_m = N[6] * Sum_of_Curvature2 * 0.01;
                results.LineSVError_mps = N[6] * 1465.0;
                results.LineRoughness_m = _overLap.SurveyLine[baseLine].Roughness * 0.01;

                // The same scaling applied to the check-line coefficient x1, held in N[7].
                results.CrossCentreError_m = N[7] * Sum_of_Curvature2 * 0.01;
                results.CrossSVError_mps = N[7] * 1465.0;
                results.CrossRoughness_m = _overLap.SurveyLine[checkLine].Roughness * 0.01;
                results.StdDev = Math.Sqrt(Variance) * 0.01;

                // The solved constant x2, the depth offset between the lines, in metres.
                results.DepthDifference_m = N[8] * 0.01;
                results.Status = 0;
            }
            catch { results.Status = 1; }

            return results;
        }

        /// <summary>
        /// Data Count
        /// </summary>
        /// <param name="baseLine">Base LIne</param>
        /// <returns>Data Count</returns>
        public int DataCount(int baseLine)
        {
            // Valid only after a ComputeCrossCheck pass has built the line; an unknown ID throws
            // KeyNotFoundException.
            return _overLap.SurveyLine[baseLine].Data.Count;
        }

        /// <summary>
        /// In-place Cholesky factorisation of the packed upper-triangular matrix N of order n,
        /// followed by back substitution. The last column is the right-hand side augmented onto the
        /// normal matrix, so its diagonal ends up as the residual. Each pivot shifts a bit into
        /// singularity, and the bit is set when the pivot is rejected.
        /// </summary>
        private double LeastSquares(ref double[] N, int n, int exponentLimit, ref long[] singularity)
        {
            double sum = 0.0;
            double sdum = 0.0;
            long kk = (n * (n - 1) >> 1) - 1;
            long indexi;
            long j;
            long ii;
            long jj;
            long ll;
            long mostSings = 0;
            long minSingsIndex = 4;
            long currentSingsIndex = 1;
            long currentSings = 0;
            mostSings = long.MinValue + 2;

            // Column j starts at packed offset jj = j(j+1)/2, and kk walks its elements (i, j) for
            // i = 0..j.
            for (j = 0; j < n; j++)
            {
                /* Normalise  row j */
                jj = (j * (j + 1)) >> 1;
                kk = jj - 1;
                for (indexi = 0; indexi < (j + 1); indexi++)
                {
                    /* Fill in jth column (stored as row j upper triangle form ) */
                    sum = 0.0;
                    ii = (indexi * (indexi + 1)) >> 1;
                    kk++;

                    // Subtracts the dot product of the already factorised columns i and j above
                    // row i.
                    for (ll = 0; ll < indexi; ll++) sum -= (N[jj + ll] * N[ii + ll]);

                    sdum = N[kk];
                    // Off-diagonal element: after subtracting the dot product, divide by the
                    // factorised diagonal of column i.
                    if (j != indexi)
                    {
                        N[kk] = (sdum + sum) / N[ii + indexi];

                    }
                    else if (j != (n - 1))
                    {
                        // Diagonal of any column except the last. Each pivot moves to the next
                        // singularity slot after every minSingsIndex pivots; with n = 4 only three
                        // pivots occur, so only slot 1 is used.
                        currentSings++;
                        if (currentSings > minSingsIndex)
                        {
                            currentSingsIndex++;
                            currentSings = 1;
                        }
                        singularity[currentSingsIndex] <<= 1;

                        // The frexp_exponent values before and after subtracting the accumulated
                        // squares measure how many binary digits cancel. A drop above
                        // exponentLimit, or a non-positive remainder, sets the pivot to
                        // double.MaxValue, so later divisions by it come out near zero.
                        long e1 = AdditionalMathsFunctions.frexp_exponent(sdum);
                        sdum += sum;
                        long e2 = AdditionalMathsFunctions.frexp_exponent(sdum);

                        long diff = e1 - e2;
                        if ((diff <= exponentLimit) && (sdum > 0.0))
                        {
                            N[kk] = Math.Sqrt(sdum);
                        }
                        else
                        {
                            N[kk] = double.MaxValue;
                            singularity[currentSingsIndex]++;
                        }
                        if (diff > mostSings) mostSings = diff;
                    }
                }
            }

            // The loop skips the last column's diagonal, so its remainder is formed here: the
            // right-hand side's sum of squares minus its squared projections, which is the
            // residual sum of squares.
            sdum += sum;
            double Variance = sdum;

            var tol = mostSings / 2048.0;

            /* Backsubstitution */

            for (ii = n - 1; ii > 0; ii--)
            {
                // Solves R x = z from the last unknown upward. kk steps from the last diagonal to
                // the right-hand-side entry of row ii − 1, and ll steps to that row's diagonal.
                kk--;
                jj = kk;
                ll = ((ii * (ii + 1)) >> 1) - 1;
                N[kk] /= N[ll];
                // Removes the just-solved unknown from the right-hand-side entries of the rows
                // above; e.g. with n = 4, the first pass divides N[8] by N[5], then updates N[7]
                // using N[4] and N[6] using N[3].
                for (j = ii - 1; j > 0; j--)
                {
                    jj--;
                    ll--;
                    N[jj] -= (N[kk] * N[ll]);
                }
            }

            return Variance;

        }

        /// <summary>
        /// DTM Data
        /// </summary>
        internal class DTM_Data
        {
            /// <summary>
            /// Survey Line Roughness
            /// </summary>
            public double Roughness { get; set; }

            /// <summary>
            /// Tx Depth
            /// </summary>
            public int TxDepth { get; set; }

            /// <summary>
            /// Point Count
            /// </summary>
            public int PointCount { get; set; }

            /// <summary>
            /// Cell Data Dictionary
            /// </summary>
            public Dictionary<int, CellData> Data { get; set; } = new Dictionary<int, CellData>();

            /// <summary>
            /// DTM DataConstructor
            /// </summary>
            public DTM_Data()
            { 
            }
        }

        /// <summary>
        /// Cell Data
        /// </summary>
        internal class CellData
        {
            /// <summary>
            /// Sum of Depths
            /// </summary>
            public double Sum_of_Depths { get; set; }

            /// <summary>
            /// Sum of Curvature
            /// </summary>
            public double Sum_of_Curvature { get; set; }

            /// <summary>
            /// Depth
            /// </summary>
            public double Depth { get; set; }

            /// <summary>
            /// Curvature
            /// </summary>
            public double Curvature { get; set; }

            /// <summary>
            /// Count
            /// </summary>
            public int Count { get; set; }

            /// <summary>
            /// Cell Data Constructor
            /// </summary>
            public CellData()
            {
            }
        }

        /// <summary>
        /// Data Configuration
        /// </summary>
        public class DataConfiguration
        {
            /// <summary>
            /// Data Configuration Constructor
            /// </summary>
            public DataConfiguration()
            {
            }

            /// <summary>
            /// Data Configuration Constructor
            /// </summary>
            /// <param name="inConfig">Input Configuration</param>
            public DataConfiguration(DataConfiguration inConfig)
            {
                // Copies all five values, so the new configuration is independent of inConfig; a
                // null inConfig throws here.
                CellSize    = inConfig.CellSize;
                DTM_Rows    = inConfig.DTM_Rows;
                DTM_Cols    = inConfig.DTM_Cols;
                DTM_BaseE   = inConfig.DTM_BaseE;
                DTM_BaseN   = inConfig.DTM_BaseN;
            }

            /// <summary>
            /// Cell Size Centimetres
            /// </summary>
            public int CellSize { get; set; }

            /// <summary>
            /// DTM Rows (North)
            /// </summary>
            public int DTM_Rows { get; set; }

            /// <summary>
            /// DTM Columns (East)
            /// </summary>
            public int DTM_Cols { get; set; }

            /// <summary>
            /// Base Easting
            /// </summary>
            public int DTM_BaseE { get; set; }

            /// <summary>
            /// Base Northing
            /// </summary>
            public int DTM_BaseN { get; set; }
        }

        /// <summary>
        /// Over Lap
        /// </summary>
        internal class OverLap
        {
            /// <summary>
            /// Over Lap Constructor
            /// </summary>
            public OverLap()
            {
            }

            /// <summary>
            /// Configuration values
            /// </summary>
            public DataConfiguration Configuration { get; set; } = new DataConfiguration();

            /// <summary>
            /// Dictionary of survey lines
            /// </summary>
            public Dictionary<int, DTM_Data> SurveyLine = new Dictionary<int, DTM_Data>();
        }

        /// <summary>
        /// Holds a running count, depth sum and min/max extents. Minimums start at MaxValue and
        /// maximums at MinValue, so the first point sets both.
        /// </summary>
        internal class dataParser
        {
            public int count { get; set; }

            /// <summary>
            /// A long, which holds depth sums beyond the int range.
            /// </summary>
            public long accumulativeDepth { get; set; }

            public int minD { get; set; } = Int32.MaxValue;

            public int maxD { get; set; } = Int32.MinValue;

            public int minE { get; set; } = Int32.MaxValue;

            public int maxE { get; set; } = Int32.MinValue;

            public int minN { get; set; } = Int32.MaxValue;

            public int maxN { get; set; } = Int32.MinValue;

            public float minBAngle { get; set; } = float.MaxValue;

            public float maxBAngle { get; set; } = float.MinValue;
        }

        /// <summary>
        /// Compute DTM from data in various sources.
        /// </summary>
        private void PopulateDTM()
        {
            // Clears every line's cells, so each pass bins from scratch with the current
            // configuration.
            _overLap.SurveyLine.Clear();

            foreach (KeyValuePair<int, overlapArea> kvp in sourceData)
            {
                foreach (overlapDataPoint p in kvp.Value.Data)
                {
                    // AddPointToDTM returns false for points outside the current grid, and those
                    // points are dropped.
                    AddPointToDTM(kvp.Key, p.Easting, p.Northing, p.Depth, p.BeamAngle, kvp.Value.TxDepth);
                }
            }
        }

        /// <summary>
        /// Add Point To DTM
        /// </summary>
        /// <param name="BlockID">Block ID</param>
        /// <param name="Easting">Easting</param>
        /// <param name="Northing">Northing</param>
        /// <param name="Depth">Depth</param>
        /// <param name="beamAngle">Beam Angle</param>
        /// <param name="TxDepth">Tx Depth</param>
        /// <returns>Bool</returns>
        public bool AddPointToDTM(int BlockID, int Easting, int Northing, int Depth, float beamAngle, int TxDepth)
        {
            int rowsN;
            int colsE;
            int index;

            // Integer division truncates toward zero, so offsets between −CellSize and 0 still
            // land in row 0. Only offsets of a full cell or more below the base are rejected.
            rowsN = (Northing - _overLap.Configuration.DTM_BaseN) / _overLap.Configuration.CellSize;

            if (rowsN < 0) return false;

            if (rowsN >= _overLap.Configuration.DTM_Rows) return false;

            colsE = (Easting - _overLap.Configuration.DTM_BaseE) / _overLap.Configuration.CellSize;

            if (colsE < 0) return false;

            if (colsE >= _overLap.Configuration.DTM_Cols) return false;

            // The transducer depth is taken from a block's first accepted point; later values for
            // the same block are ignored.
            if (!_overLap.SurveyLine.ContainsKey(BlockID))
            {
                _overLap.SurveyLine.Add(BlockID, new DTM_Data());
                _overLap.SurveyLine[BlockID].TxDepth = TxDepth;
            }

            // Row-major key; e.g. row 2, column 3 with 10 columns gives 23.
            index = colsE + (rowsN * _overLap.Configuration.DTM_Cols);

            // Counts every accepted point, whereas Data.Count counts occupied cells.
            _overLap.SurveyLine[BlockID].PointCount++;

            if (!_overLap.SurveyLine[BlockID].Data.ContainsKey(index))
            {
                _overLap.SurveyLine[BlockID].Data.Add(index, new CellData());
            }

            if (BlockID >= 0 && BlockID < testE.Length && Easting > testE[BlockID]) testE[BlockID] = Easting;

            _overLap.SurveyLine[BlockID].Data[index].Count++;
            _overLap.SurveyLine[BlockID].Data[index].Sum_of_Depths += Depth;

            // The beam angle is in degrees. The factor 1 − tan²θ is 1 at nadir, 2/3 at 30°, 0 at
            // 45° and negative beyond.
            double tanBeamAngle = Math.Tan(beamAngle * conversion);
            double sD = (Depth - TxDepth) * (1.0 - (tanBeamAngle * tanBeamAngle));
            _overLap.SurveyLine[BlockID].Data[index].Sum_of_Curvature += sD;

            return true;
        }

        /// <summary>
        /// Finalise DTM
        /// </summary>
        private void FinaliseDTM()
        {
            foreach (KeyValuePair<int, DTM_Data> kvp in _overLap.SurveyLine)
            {
                int blockId = kvp.Key;

                foreach (KeyValuePair<int, CellData> cell in kvp.Value.Data)
                {
                    int index = cell.Key;
                    // Every cell has Count ≥ 1, because cells are created only when a point is
                    // added. Setting properties on the values leaves the dictionaries unchanged,
                    // so the enumeration stays valid.
                    _overLap.SurveyLine[blockId].Data[index].Depth = _overLap.SurveyLine[blockId].Data[index].Sum_of_Depths / _overLap.SurveyLine[blockId].Data[index].Count;
                    // Curvature is stored as the negated mean.
                    _overLap.SurveyLine[blockId].Data[index].Curvature = -1.0 * _overLap.SurveyLine[blockId].Data[index].Sum_of_Curvature / _overLap.SurveyLine[blockId].Data[index].Count;
                }

                // Uses the depths just averaged above, so it must follow the cell loop.
                _overLap.SurveyLine[blockId].Roughness = ComputeSurveyRoughness(blockId);
            }
        }

        /// <summary>
        /// Compute Survey Line Roughness
        /// </summary>
        /// <param name="BlockID">Block ID</param>
        /// <returns>double </returns>
        private double ComputeSurveyRoughness(int BlockID)
        {
            double Sum_of_Diff = 0.0;
            double Roughness = 0.0;
            double Diff;
            int N = 0;

            // Scans all Rows × Cols keys and, wherever a cell and the one before it in the same
            // row are both occupied, adds the squared depth difference.
            for (int r = 0; r < _overLap.Configuration.DTM_Rows; r++)
            {
                int index = r * _overLap.Configuration.DTM_Cols;
                for (int c = 1; c < _overLap.Configuration.DTM_Cols; c++)
                {
                    if (_overLap.SurveyLine[BlockID].Data.ContainsKey(index + c - 1) && _overLap.SurveyLine[BlockID].Data.ContainsKey(index + c))
                    {
                        N++;
                        Diff = _overLap.SurveyLine[BlockID].Data[index + c - 1].Depth - _overLap.SurveyLine[BlockID].Data[index + c].Depth;
                        Sum_of_Diff += (Diff * Diff);
                    }
                }
            }

            if (N > 0) Roughness = Sum_of_Diff / N;

            N = 0;
            Sum_of_Diff = 0.0;

            // The same for vertically adjacent cells, column by column.
            for (int c = 0; c < _overLap.Configuration.DTM_Cols; c++)
            {
                for (int r = 1; r < _overLap.Configuration.DTM_Rows; r++)
                {
                    if (_overLap.SurveyLine[BlockID].Data.ContainsKey(c + ((r - 1) * _overLap.Configuration.DTM_Cols)) && _overLap.SurveyLine[BlockID].Data.ContainsKey(c + (r * _overLap.Configuration.DTM_Cols)))
                    {
                        N++;
                        Diff = _overLap.SurveyLine[BlockID].Data[c + ((r - 1) * _overLap.Configuration.DTM_Cols)].Depth - _overLap.SurveyLine[BlockID].Data[c + (r * _overLap.Configuration.DTM_Cols)].Depth;
                        Sum_of_Diff += (Diff * Diff);
                    }
                }
            }

            // The two mean squared differences are added, not averaged, before scaling.
            if (N > 0) Roughness += Sum_of_Diff / N;

            // E.g. a row-wise mean of 48 with no vertical pairs gives √(48 / 24) = √2 ≈ 1.41. A
            // line with no adjacent pairs gets 0.
            Roughness = Math.Sqrt(Roughness / 24.0);

            return Roughness;
        }

        /// <summary>
        /// Add Block
        /// </summary>
        /// <param name="BlockID">Block ID</param>
        /// <param name="TxDepth">Tx Depth</param>
        public void AddBlock(int BlockID, int TxDepth)
        {
            // A duplicate ID is ignored, keeping the first transducer depth and any points already
            // loaded.
            if (!sourceData.ContainsKey(BlockID))
            {
                sourceData.Add(BlockID, new overlapArea(TxDepth));
            }
        }

        /// <summary>
        /// Load Overlap Data
        /// </summary>
        /// <param name="BlockID">Block ID</param>
        /// <param name="E">Easting</param>
        /// <param name="N">Northing</param>
        /// <param name="D">Depth</param>
        /// <param name="BAngle">Beam Angle</param>
        public void LoadOverlapData(int BlockID, double E, double N, double D, float BAngle)
        {
            // Rounds coordinates and depth to whole units and the beam angle to two decimals; e.g.
            // 12.3456° becomes 1234.56, rounds to 1235, then 12.35. Values outside the int range
            // throw OverflowException.
            LoadOverlapData(BlockID, Convert.ToInt32(E), Convert.ToInt32(N), Convert.ToInt32(D), Convert.ToSingle(Convert.ToInt32(BAngle * 100.0f) * 0.01));
        }

        /// <summary>
        /// Load Overlap Data
        /// </summary>
        /// <param name="BlockID">Block ID</param>
        /// <param name="E">Easting</param>
        /// <param name="N">Northing</param>
        /// <param name="D">Depth</param>
        /// <param name="BAngle">Beam Angle</param>
        public void LoadOverlapData(int BlockID, int E, int N, int D, float BAngle)
        {
            // The BlockID must already exist through AddBlock, or the dictionary lookup below
            // throws KeyNotFoundException.
            loadingData.count++;
            loadingData.accumulativeDepth += D;
            testLimits(ref loadingData, E, N, D, BAngle);

            sourceData[BlockID].Data.Add(new overlapDataPoint(E, N, D, BAngle));
        }

        /// <summary>
        /// Widens the extents in limits to include this point.
        /// </summary>
        private void testLimits(ref dataParser limits, int E, int N, int D, float BAngle)
        {
            if (D > limits.maxD) limits.maxD = D;
            if (D < limits.minD) limits.minD = D;
            if (E > limits.maxE) limits.maxE = E;
            if (E < limits.minE) limits.minE = E;
            if (N > limits.maxN) limits.maxN = N;
            if (N < limits.minN) limits.minN = N;
            if (BAngle < limits.minBAngle) limits.minBAngle = BAngle;
            if (BAngle > limits.maxBAngle) limits.maxBAngle = BAngle;
        }

        /// <summary>
        /// Configure Overlap DTM
        /// </summary>
        private void ConfigureOverlapDTM()
        {
            // Test parameters replace the derived grid entirely, bypassing both the override and
            // the minimum cell size.
            if (_useTestParameters)
            {
                _overLap.Configuration = new DataConfiguration(_testConfiguration);
                return;
            }

            // Throws DivideByZeroException if no points were counted.
            long Dmean = loadingData.accumulativeDepth / loadingData.count;

            // The cell size is one twentieth of the mean depth, by integer division; e.g. a mean
            // of 4000 gives 200.
            _overLap.Configuration.CellSize = Convert.ToInt32(Dmean / 20);
            
            if (_overRideCellSize > 0)
            {
                _overLap.Configuration.CellSize = _overRideCellSize;
            }

            // The 10-unit floor applies to overrides as well.
            if (_overLap.Configuration.CellSize < 10) _overLap.Configuration.CellSize = 10;

            // The grid origin is the minimum loaded easting and northing.
            _overLap.Configuration.DTM_BaseE = loadingData.minE;
            _overLap.Configuration.DTM_BaseN = loadingData.minN;
            // Rows and columns are the floored extent over the cell size, so points in the final
            // partial cell, including the one at the maximum coordinate, lie outside. E.g. a
            // northing extent of 1000 with cell size 200 gives 5 rows, and the point at 1000 would
            // fall in row 5. An extent under one cell gives zero rows, and no point is accepted.
            _overLap.Configuration.DTM_Rows = Convert.ToInt32((loadingData.maxN - _overLap.Configuration.DTM_BaseN) / _overLap.Configuration.CellSize);
            _overLap.Configuration.DTM_Cols = Convert.ToInt32((loadingData.maxE - _overLap.Configuration.DTM_BaseE) / _overLap.Configuration.CellSize);
        }

        /// <summary>
        /// Rebins every source point of every block with the pass-0 grid. It keeps statistics only
        /// for points whose cell holds data from both lines, and these replace loadingData so pass
        /// 1 sizes its grid from the overlap only.
        /// </summary>
        private void ReConfigDTMwithOverlappingData(int baseLine, int checkLine)
        {
            int rowsN;
            int colsE;
            int index;

            dataParser newLoadingData = new dataParser();

            foreach (KeyValuePair<int, overlapArea> kvp in sourceData)
            {
                foreach (overlapDataPoint p in kvp.Value.Data)
                {
                    rowsN = (p.Northing - _overLap.Configuration.DTM_BaseN) / _overLap.Configuration.CellSize;
                    if ((rowsN >= 0) && (rowsN < _overLap.Configuration.DTM_Rows))
                    {
                        colsE = (p.Easting - _overLap.Configuration.DTM_BaseE) / _overLap.Configuration.CellSize;
                        if ((colsE >= 0) && (colsE < _overLap.Configuration.DTM_Cols))
                        {
                            index = colsE + (rowsN * _overLap.Configuration.DTM_Cols);
                            if (_overLap.SurveyLine[baseLine].Data.ContainsKey(index) && _overLap.SurveyLine[checkLine].Data.ContainsKey(index))
                            {
                                newLoadingData.count++;
                                newLoadingData.accumulativeDepth += p.Depth;
                                testLimits(ref newLoadingData, p.Easting, p.Northing, p.Depth, p.BeamAngle);
                            }
                        }
                    }

                }
            }

            loadingData = newLoadingData;
        }

        /// <summary>
        /// One sounding as loaded: grid coordinates, depth and beam angle in degrees.
        /// </summary>
        internal class overlapDataPoint
        {
            public int Easting { get; set; }

            public int Northing { get; set; }

            public int Depth { get; set; }

            public float BeamAngle { get; set; }

            /// <summary>
            /// Over Lap Data Point
            /// </summary>
            /// <param name="E">Easting</param>
            /// <param name="N">Northing</param>
            /// <param name="D">Depth</param>
            /// <param name="BAngle">Beam Angle</param>
            public overlapDataPoint(int E, int N, int D, float BAngle)
            {
                Easting = E; 
                Northing = N; 
                Depth = D;
                BeamAngle = BAngle;
            }
        }

        /// <summary>
        /// Per-block transducer depth and the raw soundings loaded for that block.
        /// </summary>
        internal class overlapArea
        {
            public int TxDepth;
            public List<overlapDataPoint> Data { get; set; } = new List<overlapDataPoint>();

            /// <summary>
            /// Overlap Area Constructor
            /// </summary>
            public overlapArea()
            {
            }

            /// <summary>
            /// Overlap Area Item Constructor
            /// </summary>
            /// <param name="inTxDepth">Input Transducer Depth</param>
            public overlapArea(int inTxDepth)
            {
                TxDepth = inTxDepth;
            }
        }
    }
}
