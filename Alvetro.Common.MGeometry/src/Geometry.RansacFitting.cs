/*
 * Geometry helpers for point clouds and polylines. calculateBestFitPlaneRansac fits a plane in
 * three stages: getAngleMatrix votes random triangle normals into an azimuth/polar grid,
 * getNormalVectorsFromIndex refines the winning bin, and a final sampling loop averages points
 * whose triangles share that normal. PCA feeds FitLineLeastSquares. GetAllPossibleUniqueTriangles
 * enumerates index triples using GetUniqueValue. quadSort and sortOc reorder points in place into
 * quadtree or octree cell order: sortQuad uses sortx/sorty, and sortOc uses SortOc over parallel
 * flat arrays. The rest covers XYZ text I/O, polygon normals, ring points, corner rounding and
 * joining polylines, where joinAdjacentLines uses dontConsiderAlreadyClosedPolygons and isclosed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace Alvetro.Common.MGeometry
{
    public static partial class Geometry
    {
        #region RANSAC



        /// <summary>
        /// Each stage creates its own Random, so two calls on the same points can return slightly
        /// different planes.
        /// </summary>
        public static EPlane calculateBestFitPlaneRansac(List<EVector3D> v)
        {
            // Assuming TWOPI is a full turn, 1440 azimuth bins make each bin 0.25 degrees, and 360
            // polar bins over π make each bin 0.5 degrees.
            int NrdeltaTheta = 360 * 4;
            int NrdeltaPhi = 180 * 2;
            int maxNumberOfTriangles = 25000;

            // maxNumberOfTriangles limits only the polar-cap branch of getNormalVectorsFromIndex.
            // getAngleMatrix keeps sampling until one bin reaches 1000 votes.
            int[,] angleMatrix = getAngleMatrix(v, NrdeltaTheta, NrdeltaPhi, maxNumberOfTriangles);

            // Find indicies of max:
            Random r = new Random();
            int maxVote = 0;
            int maxi = 0;
            int maxj = 0;
            for (int i = 0; i < NrdeltaTheta; i++)
            {
                for (int j = 0; j < NrdeltaPhi; j++)
                {

                    // getAngleMatrix stops as soon as one bin reaches 1000, so exactly one bin
                    // holds 1000 and every other bin holds less. This scan therefore finds that
                    // bin.
                    if (angleMatrix[i, j] > maxVote)
                    {
                        maxVote = angleMatrix[i, j];
                        maxi = i;
                        maxj = j;
                    }

                }
            }

            


            // getNormalVectorsFromIndex refines one bin per list entry and writes one result
            // column per entry. Here a single bin is passed, so column 0 is the only one.
            List<int> thetaIndex = new List<int>();
            thetaIndex.Add(maxi);

            List<int> phiIndex = new List<int>();
            phiIndex.Add(maxj);

            double[,] nv = getNormalVectorsFromIndex(v, NrdeltaTheta, NrdeltaPhi, maxNumberOfTriangles, thetaIndex, phiIndex);
            // Нормальный вектор
            double X = nv[0, 0];
            double Y = nv[1, 0];
            double Z = nv[2, 0];
            // Rows 3 and 4 hold the bin position after refinement. In the non-polar path that
            // position has a fractional part, which the cast drops.
            maxi = (int)nv[3, 0];
            maxj = (int)nv[4, 0];


            EVector3D NV = new EVector3D(X, Y, Z);

            // The mean is built from p1 of each accepted triple, so at least one triple must pass
            // before the division below.
            EVector3D center = new EVector3D();

            //Найдем центр масс:
            int acceptedPoints = 0;
            int tryPoints = 0;
            while (acceptedPoints < 100)
            {
                tryPoints++;
                // Once past a million tries, the next check that finds any accepted point ends the
                // loop. If none were accepted, a random point becomes the center with a count of
                // one, and the following pass exits.
                if (tryPoints > 1000000)
                {
                    if (acceptedPoints > 0)
                    {
                        break;
                    }

                    acceptedPoints = 1;
                    // Random.Next's upper bound is exclusive, so v.Count lets every point of v
                    // be chosen here and in the samples below.
                    center = v[r.Next(0, v.Count)];
                }

                EVector3D p1 = v[r.Next(0, v.Count)];
                EVector3D p2 = v[r.Next(0, v.Count)];
                EVector3D p3 = v[r.Next(0, v.Count)];

                double ratio = (p1 - p2).Length / (p3 - p2).Length;
                // Keeps only triples whose two sides at p2 differ by a factor of two or more. For
                // example, side lengths 1 and 3 give a ratio of 0.33 and pass, while 1 and 1.5
                // give 0.67 and are skipped.
                if (!(ratio > 0.5 && ratio < 2))
                {
                    EVector3D Normal = (p3 - p1).cross(p2 - p1);
                    Normal.normalize();
                    // Unlike the voting stages, this normal is not flipped into z ≥ 0. Only
                    // triples whose winding gives a normal within 0.001 of NV itself are counted.
                    if ((NV - Normal).Length < 0.001)
                    {
                        center += p1;
                        acceptedPoints++;
                    }
                }
            }

            // The divisor is the accepted count, so the center is the mean of the accepted
            // points.
            center /= acceptedPoints;

            return new EPlane(center, NV);
        }


        #region kurvetilpasning

        /// <summary>
        /// Returns the point first and then the direction: the centroid and the first basis vector
        /// that PCA returns.
        /// </summary>
        public static (EVector3D, EVector3D) FitLineLeastSquares(List<EVector3D> points)
        {
            var (basisVectors, singularValues, meanPoint) = PCA(points);
            var direction = basisVectors[0]; // Первый главный компонент
            var pointOnLine = meanPoint; // Центр масс является точкой на прямой
            return (pointOnLine, direction);
        }

        public static (EVector3D center, EVector3D direction) LineBetween(EVector3D p1, EVector3D p2)
        {
            // The direction is kept at full length until the center has been taken. For p1 =
            // (4,0,0) and p2 = (0,0,0), the center is (2,0,0), the midpoint.
            var direction = p1 - p2;
            var center = p1 - direction * 0.5;
            // Normalizing after the center step gives (1,0,0) in that example without moving the
            // midpoint.
            direction.normalize();
            return (center, direction);
        }

        #endregion
        #endregion
        #region permutations


        /// <summary>
        /// Centers the points on their mean and runs EMatrix.SVD on the n×3 matrix. Basis vector k
        /// is column k of VT, and singular value k is Sigma[k,k]. An empty list makes
        /// Enumerable.Average throw InvalidOperationException.
        /// </summary>
        public static (List<EVector3D>, List<double>, EVector3D) PCA(List<EVector3D> points)
        {
            // Рассчитываем среднее (центр масс)
            var meanPoint = new EVector3D(
                points.Average(p => p.x),
                points.Average(p => p.y),
                points.Average(p => p.z)
            );

            // Создаем матрицу центрированных точек
            EMatrix centeredPointsMatrix = new EMatrix(points.Count, 3);
            // Subtracting the mean lets the SVD describe the spread around the centroid rather
            // than the offset from the origin.
            for (int i = 0; i < points.Count; i++)
            {
                centeredPointsMatrix[i, 0] = points[i].x - meanPoint.x;
                centeredPointsMatrix[i, 1] = points[i].y - meanPoint.y;
                centeredPointsMatrix[i, 2] = points[i].z - meanPoint.z;
            }

            // Выполняем SVD-разложение
            centeredPointsMatrix.SVD(out EMatrix U, out EMatrix Sigma, out EMatrix VT);

            // Извлекаем базисные векторы
            var basisVectors = new List<EVector3D>
    {
        new EVector3D(VT[0, 0], VT[1, 0], VT[2, 0]), // Первый базисный вектор
        new EVector3D(VT[0, 1], VT[1, 1], VT[2, 1]), // Второй базисный вектор
        new EVector3D(VT[0, 2], VT[1, 2], VT[2, 2])  // Третий базисный вектор
    };

            // Извлекаем сингулярные значения
            var singularValues = Enumerable.Range(0, 3).Select(i => Sigma[i, i]).ToList();

            // Возвращаем базисные векторы и сингулярные значения
            return (basisVectors, singularValues, meanPoint);
        }

        public static EVector3D LineProjection(EVector3D center, EVector3D direction, EVector3D point)
        {
            // (center − point) * direction is used as a scalar. With a unit direction, the result
            // is the offset from point to its closest point on the line. For center (0,0,0),
            // direction (1,0,0) and point (3,2,0), it returns (0,−2,0).
            return center - point - direction * ((center - point) * direction);
        }

        /// <summary>
        /// Computes N! / (K!·(N−K)!) directly, for example 5! / (3!·2!) = 10. Factorial returns int
        /// and 13! already exceeds int.MaxValue, so the result is exact only for N up to 12.
        /// </summary>
        public static int UnigueCombinationsNbyK(int N, int K)
        {
            // Используйте формулу биномиального коэффициента (N choose K):
            // НСК(n, k) = n! / (k! * (n - k)!)

            int factorial_N = Factorial(N);
            int factorial_K = Factorial(K);
            int factorial_N_K = Factorial(N - K);

            return factorial_N / (factorial_K * factorial_N_K);
        }

        /// <summary>
        /// Steps value forward by one and wraps to 0 at max, skipping n1 and n2 by recursion. For
        /// n1 = 0, n2 = 1, max = 4 and value = 3, it goes 0, then 1, then returns 2. There must be
        /// some value in 0..max−1 other than n1 and n2.
        /// </summary>
        public static int GetUniqueValue(int n1, int n2, int max, int value)
        {
            value++;
            if (value >= max)
            {
                value = 0;
            }

            if (value == n1 || value == n2)
            {
                return GetUniqueValue(n1, n2, max, value);
            }

            return value;
        }

        /// <summary>
        /// Collects up to maxCombinations unordered triples of distinct indices below
        /// amountOfPoints, starting with (0,1,2). With amountOfPoints = 4 it yields the sets
        /// {0,1,2}, {0,1,3}, {0,2,3} and {1,2,3} in that order.
        /// </summary>
        public static List<int[]> GetAllPossibleUniqueTriangles(int maxCombinations, int amountOfPoints)
        {
            List<int[]> combinations = new List<int[]>();
            int point1 = 0;
            int point2 = 1;
            int point3 = 2;
            combinations.Add(new int[] { point1, point2, point3 });
            while (combinations.Count < maxCombinations)
            {
                bool found = false;
                // Compares the current triple as a set against every stored triple, so (0,3,2)
                // matches a stored (0,2,3).
                foreach (int[] com in combinations)
                {
                    bool fp1 = false;
                    bool fp2 = false;
                    bool fp3 = false;
                    foreach (int c in com)
                    {
                        if (c == point1)
                        {
                            fp1 = true;
                        }
                        else if (c == point2)
                        {
                            fp2 = true;
                        }
                        else if (c == point3)
                        {
                            fp3 = true;
                        }
                    }

                    if (fp1 & fp2 & fp3) found = true;
                }

                // A duplicate advances the triple like an odometer, point3 first. A new triple is
                // stored and then seen as a duplicate on the next pass, which moves it on.
                if (found)
                {
                    int before = point3;
                    point3++;
                    if (point3 == point1 || point3 == point2) point3 = GetUniqueValue(point1, point2, amountOfPoints, point3);
                    if (point3 >= amountOfPoints)
                    {
                        point3 = 0;
                        if (point3 == point1 || point3 == point2) point3 = GetUniqueValue(point1, point2, amountOfPoints, point3);
                    }

                    // The carry to point2 happens only when point3 wrapped below its previous
                    // value. Otherwise the loop rechecks the new triple.
                    if (point3 >= before) continue;
                    before = point2;
                    point2++;
                    if (point2 == point1 || point2 == point3) point2 = GetUniqueValue(point1, point3, amountOfPoints, point2);
                    if (point2 >= amountOfPoints)
                    {
                        point2 = 0;
                        if (point2 == point1 || point2 == point3) point2 = GetUniqueValue(point1, point3, amountOfPoints, point2);
                    }

                    if (point2 >= before) continue;
                    before = point1;
                    point1++;
                    if (point1 == point2 || point1 == point3) point1 = GetUniqueValue(point2, point3, amountOfPoints, point1);
                    // Running point1 past the last index ends the search, even if fewer than
                    // maxCombinations triples were found.
                    if (point1 >= amountOfPoints) break;
                }
                else
                {
                    combinations.Add(new int[] { point1, point2, point3 });
                }
            }

            return combinations;
        }

        /// <summary>
        /// Votes normals of random triples into a (theta, phi) grid and returns as soon as any bin
        /// reaches 1000 votes. The loop has no other exit.
        /// </summary>
        private static int[,] getAngleMatrix(List<EVector3D> v, int NrdeltaTheta, int NrdeltaPhi,
                                             int maxNumberOfTriangles)
        {
            Random rnd = new Random();

            // The extra row and column hold the upper edges. The theta value reaches NrdeltaTheta
            // exactly when Math.Atan2 returns π.
            int[,] angleMatrix = new int[NrdeltaTheta + 1, NrdeltaPhi + 1];

            double PhiAngle = 0.0;
            double ThetaAngle = 0.0;
            while (true)
            {
                EVector3D p1 = v[rnd.Next(v.Count)];
                EVector3D p2 = v[rnd.Next(v.Count)];
                EVector3D p3 = v[rnd.Next(v.Count)];
                EVector3D Normal = (p3 - p1).cross(p2 - p1);
                Normal.normalize();
                // Point order decides the sign of the cross product. Flipping into z ≥ 0 makes n
                // and −n vote for the same bin.
                if (Normal.z < 0) Normal *= -1; // To current half-sphere
                if (Normal.Length == 0) continue; // if cross product is 0
                // Math.Atan2 plus π gives an angle from 0 to a full turn, scaled to bin units. A
                // normal of (1,0,0) or (0,0,1) lands in theta bin 720 when TWOPI is 2π.
                ThetaAngle = (NrdeltaTheta / (TWOPI)) * (Math.Atan2(Normal.y, Normal.x) + Math.PI);
                // Polar bin from Math.Acos(z). With z ≥ 0 the index runs from 0 at (0,0,1) to 180
                // at the equator.
                PhiAngle = (NrdeltaPhi / Math.PI) * (Math.Acos(Normal.z));
                angleMatrix[(int)ThetaAngle, (int)PhiAngle]++;
                if (angleMatrix[(int)ThetaAngle, (int)PhiAngle] >= 1000) break;
            }

            return angleMatrix;
        }

        /// <summary>
        /// For each (ThetaIndex[n], PhiIndex[n]) pair, fills column n of a 5×count array. Rows 0–2
        /// hold the refined unit normal and rows 3–4 the theta and phi bin positions. Bins near a
        /// pole are refined by voting on the normal's x and y components; all others by a finer
        /// vote inside the bin.
        /// </summary>
        private static double[,] getNormalVectorsFromIndex(List<EVector3D> v, int NrdeltaTheta, int NrdeltaPhi,
                                                           int maxNumberOfTriangles, List<int> ThetaIndex,
                                                           List<int> PhiIndex)
        {
            Random rnd = new Random();
            double[,] ans = new double[5, ThetaIndex.Count];
            // A 1000×1000 vote grid indexed by x and y components in steps of 0.001, centered on
            // row and column 500.
            int matrixSize = 1000;
            EMatrix m = new EMatrix(matrixSize, matrixSize);

            double angleVal, angleTheta;
            angleVal = angleTheta = 0.0;
            bool init = false;
            double totalArea, x, y, X, Y, Z;
            totalArea = x = y = X = Y = Z = 0.0;
            int triangles;
            int maxVote = 0;
            for (int n = 0; n < ThetaIndex.Count; n++)
            {
                int theta = ThetaIndex[n];
                int phi = PhiIndex[n];
                // Within 10 polar bins of a pole (5 degrees with 360 bins), a small tilt of the
                // normal moves its azimuth a long way, so x and y are voted on instead.
                if ((phi < 10) || (phi > NrdeltaPhi - 10))
                {
                    init = true;
                    // The sample count is the smaller of count² and maxNumberOfTriangles. For
                    // example, 100 points give 10000 triples, while 1000 points are capped at
                    // 25000.
                    for (int i = 0;
                        i < Math.Min(Math.Pow(v.Count, 2), maxNumberOfTriangles); i++)
                    {
                        EVector3D p1 = v[rnd.Next(0, v.Count)];
                        EVector3D p2 = v[rnd.Next(0, v.Count)];
                        EVector3D p3 = v[rnd.Next(0, v.Count)];
                        double ratio = (p1 - p2).Length / (p3 - p2).Length;
                        if (!(ratio > 0.5 && ratio < 2))
                        {
                            // Only triples that pass the ratio test and fall in the first 100
                            // iterations add half the product of their two sides to totalArea.
                            if (i < 100) totalArea += (p1 - p2).Length * (p3 - p2).Length / 2.0;
                            // After iteration 100, a triple votes only if that value is at least
                            // 0.6·totalArea/100. For example, totalArea = 50 gives a cutoff of
                            // 0.3.
                            if (!((i >= 100) && ((p1 - p2).Length * (p3 - p2).Length / 2.0 < 0.6 * totalArea / 100))
                            )
                            {
                                EVector3D Normal = (p3 - p1).cross(p2 - p1);
                                Normal.normalize();
                                if (Normal.z < 0) Normal *= -1;
                                if (Normal.Length == 0) continue; // if cross product is 0

                                // init is set true before this loop, so x and y are the normal's
                                // components times 10000.
                                if (init)
                                {
                                    x = Normal.x * 10000;
                                    y = Normal.y * 10000;
                                }
                                else
                                {
                                    x = (Normal.x - X) * 10000;
                                    y = (Normal.y - Y) * 10000;
                                }

                                // Components beyond ±0.1 are dropped, so votes land in rows and
                                // columns 400..600.
                                if ((Math.Abs(x) > 1000) || (Math.Abs(y) > 1000)) continue;
                                if (Math.Abs(x / 10) >= 500) continue;
                                if (Math.Abs(y / 10) >= 500) continue;

                                // Each cell is 0.001 wide. For example, Normal.x = 0.0123 gives x
                                // = 123 and row 512.
                                m[(int)((x / 10) + matrixSize / 2), (int)((y / 10) + matrixSize / 2)]++;
                            }
                        }
                    }

                    // m and maxVote are declared outside the loop over ThetaIndex and keep their
                    // values between entries. With the single entry from
                    // calculateBestFitPlaneRansac, this finds the peak of one histogram.
                    for (int i = 0; i < matrixSize; i++)
                        for (int j = 0; j < matrixSize; j++)
                        {
                            if (m[i, j] > maxVote)
                            {
                                maxVote = (int)m[i, j];
                                x = i;
                                y = j;
                            }
                        }

                    X = (x - matrixSize / 2) / 1000.0;
                    Y = (y - matrixSize / 2) / 1000.0;
                    // For the peak cell (512, 495), X = 0.012, Y = −0.005 and Z = √(1 − 0.000169)
                    // ≈ 0.99992. This path always gives z ≥ 0.
                    Z = Math.Sqrt(1.0 - (Math.Pow(X, 2) + Math.Pow(Y, 2)));

                    EVector3D detnorm = new EVector3D(X, Y, Z);
                    detnorm.normalize();
                    ans[0, n] = detnorm.x;
                    ans[1, n] = detnorm.y;
                    ans[2, n] = detnorm.z;
                    // The polar path reports the coarse bin indices unchanged.
                    ans[3, n] = theta;
                    ans[4, n] = phi;
                }
                else
                {
                    List<double> Theta = new List<double>(); Theta.Clear();
                    List<double> Phi = new List<double>(); Phi.Clear();

                    angleVal = 0.0;
                    angleTheta = 0.0;
                    // Covers coarse bins theta−1..theta+2 and phi−1..phi+2 at 40 sub-bins per bin,
                    // each 0.025 of a bin wide.
                    int[,] his = new int[120, 120];
                    // Has no sample limit and exits only when some sub-bin gets its sixth vote.
                    for (triangles = 0;; triangles++)
                    {
                        EVector3D p1 = v[rnd.Next(v.Count)];
                        EVector3D p2 = v[rnd.Next(v.Count)];
                        EVector3D p3 = v[rnd.Next(v.Count)];
                        EVector3D Normal = (p3 - p1).cross(p2 - p1);
                        Normal.normalize();
                        if (Normal.z < 0) Normal *= -1; // To current half-sphere
                        if (Normal.Length == 0) continue; // if cross product is 0

                        angleTheta = (NrdeltaTheta / (TWOPI)) * (Math.Atan2(Normal.y, Normal.x) + Math.PI);
                        angleVal = (NrdeltaPhi / Math.PI) * (Math.Acos(Normal.z));

                        // The strict bounds keep (angle − (bin−1))·40 strictly between 0 and 120.
                        // For theta = 700 and angleTheta = 700.3, the sub-bin index is (700.3 −
                        // 699)·40 = 52.
                        if (angleTheta <= theta - 1) continue;
                        if (angleTheta >= theta + 2) continue;
                        if (angleVal <= phi - 1) continue;
                        if (angleVal >= phi + 2) continue;
                        Theta.Add(angleTheta);
                        Phi.Add(angleVal);
                        his[(int)((angleTheta - (theta - 1)) * 40), (int)((angleVal - (phi - 1)) * 40)]++;
                        if (his[(int)((angleTheta - (theta - 1)) * 40), (int)((angleVal - (phi - 1)) * 40)] > 5) break;
                    }

                    int maxHisVote = 0;
                    int maxi = 0;
                    int maxj = 0;
                    for (int i = 0; i < 120; i++)
                        for (int j = 0; j < 120; j++)
                        {
                            if (his[i, j] > maxHisVote)
                            {
                                maxHisVote = his[i, j];
                                maxi = i;
                                maxj = j;
                            }
                        }

                    // The lower edge of the winning sub-bin in coarse-bin units. For maxi = 52 and
                    // theta = 700, totalTheta is 699 + 1.3 = 700.3.
                    double totalPhi = (phi - 1) + maxj * 0.025;
                    double totalTheta = theta - 1 + maxi * 0.025;
                    // The theta value carries the +π shift from Math.Atan2 and Z is negated, so
                    // this gives the opposite of the voted normal. A voted (0.6, 0, 0.8) comes
                    // back as about (−0.6, 0, −0.8), with z ≤ 0, unlike the polar path.
                    X = Math.Sin(Math.PI / NrdeltaPhi * ((phi - 1) + maxj * 0.025)) *
                        Math.Cos((TWOPI / NrdeltaTheta) * ((theta - 1) + maxi * 0.025));
                    Y = Math.Sin(Math.PI / NrdeltaPhi * ((phi - 1) + maxj * 0.025)) *
                        Math.Sin((TWOPI / NrdeltaTheta) * ((theta - 1) + maxi * 0.025));
                    Z = -Math.Cos(Math.PI / NrdeltaPhi * ((phi - 1) + maxj * 0.025));
                    EVector3D detnorm1 = new EVector3D(X, Y, Z);
                    detnorm1.normalize();
                    ans[0, n] = detnorm1.x;
                    ans[1, n] = detnorm1.y;
                    ans[2, n] = detnorm1.z;
                    ans[3, n] = totalTheta;
                    ans[4, n] = totalPhi;
                }
            }

            return ans;
        }

        /// <summary>
        /// Writes one line per point: "x,y,z", or "x,y,z,i" when intensities are given. Values use
        /// two decimals and the invariant culture. Returns false when fn is null or the
        /// StreamWriter cannot be created.
        /// </summary>
        public static bool saveAsXyz(IEnumerable<EVector3D> v, string fn, IEnumerable<double> vIntensity = null,
                                     double scalexy = 1, double scalez = 1)
        {
            if (fn == null) return false;

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(fn);
            }
            catch (Exception ex)
            {
                // ignored
            }

            if (sw == null) return false;

            // Zip pairs points and intensities by position and stops at the shorter sequence, so
            // unmatched items are not written.
            var ipp = vIntensity == null ? v.Select(x => new pp { vector = x })
                          : v.Zip(vIntensity, (vector3D, intensity) => new pp { vector = vector3D, intensity = intensity });

            foreach (var p in ipp)
            {
                // x and y are scaled by scalexy and z by scalez. For example, x = 1.234 with
                // scalexy = 100 is written as "123.40".
                string Xstr = (p.vector.x * scalexy).ToString("F2", CultureInfo.InvariantCulture);
                string Ystr = (p.vector.y * scalexy).ToString("F2", CultureInfo.InvariantCulture);
                string Zstr = (p.vector.z * scalez).ToString("F2", CultureInfo.InvariantCulture);
                string IStr = string.Empty;
                if (vIntensity != null)
                {
                    // A null intensity makes IStr null, which concatenates as empty and leaves a
                    // trailing comma, as in "1.00,2.00,3.00,".
                    IStr = p.intensity?.ToString("F2", CultureInfo.InvariantCulture);
                    sw.WriteLine(Xstr + "," + Ystr + "," + Zstr + "," + IStr);
                }
                else
                {
                    sw.WriteLine(Xstr + "," + Ystr + "," + Zstr);
                }
            }

            sw.Close();
            return true;
        }

        /// <summary>
        /// Reads the file line by line. Only lines that parseLine turns into exactly three numbers
        /// become points; all other lines are skipped without error.
        /// </summary>
        public static List<EVector3D> readXyzFile(string fn)
        {
            StreamReader sr = new StreamReader(fn);
            if (sr == null) return null;

            List<EVector3D> result = new List<EVector3D>();

            while (true)
            {
                string ls = sr.ReadLine();
                if (ls == null) break;
                List<double> parsedLs = parseLine(ls);
                if (parsedLs.Count != 3) continue;
                EVector3D add = new EVector3D(parsedLs);
                result.Add(add);
            }

            sr.Close();
            return result;
        }

        /// <summary>
        /// ConditionalAttribute removes calls to this method when DEBUG is not defined where the
        /// call is compiled. Otherwise a false argument breaks into an attached debugger and does
        /// nothing without one.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool something)
        {
            if (something == false)
                if (Debugger.IsAttached)
                    Debugger.Break();
        }

        // quadSort //
        public static List<EVector3D> quadSort(List<EVector3D> v, int leafSize = 1)
        {
            // make copy of original so original will not be the resulting sorted list
            v = v.GetRange(0, v.Count);

            // The root node is centered at (0,0). Points end up grouped y < 0 before y ≥ 0, x < 0
            // before x ≥ 0 within each half, and each quadrant is reordered the same way around
            // its own center.
            sortQuad(0, 0, findRootSize(leafSize), leafSize, v, 0, v.Count);

            return v;
        }

        /// <summary>
        /// Returns the largest cellSize·2^k not above 2^30. For cellSize = 3 that is 3·2^28 =
        /// 805306368, and for cellSize = 1 it is 2^30.
        /// </summary>
        private static int findRootSize(int cellSize)
        {
            // negative leaf size is implied
            if (cellSize <= 0) return 1073741824;
            // non-negative leaf size
            long size = cellSize;
            // size is a long so that the final doubling past 2^30 cannot overflow int.
            do
            {
                size <<= 1;
            } while (size <= 1073741824);

            size >>= 1;

            return (int)size;
        }

        /// <summary>
        /// Each node has center (x, y) and edge nodeSize. Children are offset by d = nodeSize/4 and
        /// have edge nodeSize/2. The y split comes first, then x on each half.
        /// </summary>
        private static void sortQuad(int x, int y, int nodeSize, int leafSize,
                                     List<EVector3D> v, int i0, int i4)
        {
            // A range of fewer than two points is already in order.
            if (i4 - i0 < 2) return;
            int i2 = sorty(y, v, i0, i4);
            int i1 = sortx(x, v, i0, i2);
            int i3 = sortx(x, v, i2, i4);
            int d = nodeSize / 4;
            int r = nodeSize / 2;
            // The check comes after partitioning, so the last level still gets its four-way split.
            // With leafSize = 1 and root 2^30, the last split is at nodes of edge 4.
            if (d == leafSize) return;
            // The child ranges match the splits: [i0,i1) low x and low y, [i1,i2) high x and low
            // y, [i2,i3) low x and high y, [i3,i4) high x and high y.
            sortQuad(x - d, y - d, r, leafSize, v, i0, i1);
            sortQuad(x + d, y - d, r, leafSize, v, i1, i2);
            sortQuad(x - d, y + d, r, leafSize, v, i2, i3);
            sortQuad(x + d, y + d, r, leafSize, v, i3, i4);
        }

        /// <summary>
        /// Partitions v[ia..ib) in place so that points with y below the pivot come first, and
        /// returns the start of the rest. It does not keep the original order: y values [3,−1,2,−5]
        /// with pivot 0 become [−5,−1,2,3] and it returns 2.
        /// </summary>
        private static int sorty(int y, List<EVector3D> v, int ia, int ib)
        {
            while (ia < ib)
            {
                if (v[ia].y < y) ia++;
                else
                {
                    ib--;
                    EVector3D t = v[ib];
                    v[ib] = v[ia];
                    v[ia] = t;
                }
            }

            return ia;
        }

        /// <summary>
        /// Same partition as sorty, but on x.
        /// </summary>
        private static int sortx(int x, List<EVector3D> v, int ia, int ib)
        {
            while (ia < ib)
            {
                if (v[ia].x < x) ia++;
                else
                {
                    ib--;
                    EVector3D t = v[ib];
                    v[ib] = v[ia];
                    v[ia] = t;
                }
            }

            return ia;
        }

        #region Octree

        /// <summary>
        /// Reorders points in place into octree order over the parallel arrays and returns the node
        /// tree. Each node records its index range [From, To) and a box of edge nodeSize around the
        /// center.
        /// </summary>
        public static OcIndex sortOc(int centerX, int centerY, int centerZ, int nodeSize,
                                     int leafSize, float[] glPoints, float[] glIntensities,
                                     byte[] glColors, int[] indexes, int indexFrom, int indexTo)
        {
            int childNodeSizeHalf = nodeSize / 4;
            int childNodeSize = nodeSize / 2;
            EVector3D center = new EVector3D(centerX, centerY, centerZ);
            // Half the node edge on each axis, so the box spans center ± nodeSize/2.
            EVector3D diag = new EVector3D(childNodeSize, childNodeSize, childNodeSize);
            EBoundingBox bb = new EBoundingBox();
            bb.Add(center + diag);
            bb.Add(center - diag);
            OcIndex result = new OcIndex()
            {
                From = indexFrom, To = indexTo, Children = null, BB = bb
            };
            // Nodes with fewer than 100 points are leaves and their ranges are left unsorted.
            if (indexTo - indexFrom < 100) return result;

            // Splits on x first, then on y within each half, then on z within each quarter, giving
            // eight contiguous runs. The names give x, y, z bits, but 100 and 010 are the y splits
            // of the low-x and high-x halves.
            int indexSplit000 = SortOc(centerX, glPoints, glIntensities, glColors, indexes, 0, indexFrom, indexTo);
            int indexSplit100 = SortOc(centerY, glPoints, glIntensities, glColors, indexes, 1, indexFrom,
                                       indexSplit000);
            int indexSplit010 = SortOc(centerY, glPoints, glIntensities, glColors, indexes, 1, indexSplit000, indexTo);
            int indexSplit001 = SortOc(centerZ, glPoints, glIntensities, glColors, indexes, 2, indexFrom,
                                       indexSplit100);
            int indexSplit101 = SortOc(centerZ, glPoints, glIntensities, glColors, indexes, 2, indexSplit100,
                                       indexSplit000);
            int indexSplit011 = SortOc(centerZ, glPoints, glIntensities, glColors, indexes, 2, indexSplit000,
                                       indexSplit010);
            int indexSplit111 = SortOc(centerZ, glPoints, glIntensities, glColors, indexes, 2, indexSplit010, indexTo);

            // When the next level would not exceed leafSize, the range is already ordered into
            // eight octant runs but the node keeps Children null.
            if (childNodeSizeHalf <= leafSize) return result;

            // Child k covers high x when k ≥ 4, high y when bit 1 of k is set, and high z when bit
            // 0 is set.
            OcIndex[] children = new OcIndex[8];
            children[0] = sortOc(centerX - childNodeSizeHalf, centerY - childNodeSizeHalf, centerZ - childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexFrom,
                                 indexSplit001);
            children[1] = sortOc(centerX - childNodeSizeHalf, centerY - childNodeSizeHalf, centerZ + childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexSplit001,
                                 indexSplit100);
            children[2] = sortOc(centerX - childNodeSizeHalf, centerY + childNodeSizeHalf, centerZ - childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexSplit100,
                                 indexSplit101);
            children[3] = sortOc(centerX - childNodeSizeHalf, centerY + childNodeSizeHalf, centerZ + childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexSplit101,
                                 indexSplit000);
            children[4] = sortOc(centerX + childNodeSizeHalf, centerY - childNodeSizeHalf, centerZ - childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexSplit000,
                                 indexSplit011);
            children[5] = sortOc(centerX + childNodeSizeHalf, centerY - childNodeSizeHalf, centerZ + childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexSplit011,
                                 indexSplit010);
            children[6] = sortOc(centerX + childNodeSizeHalf, centerY + childNodeSizeHalf, centerZ - childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexSplit010,
                                 indexSplit111);
            children[7] = sortOc(centerX + childNodeSizeHalf, centerY + childNodeSizeHalf, centerZ + childNodeSizeHalf,
                                 childNodeSize, leafSize, glPoints, glIntensities, glColors, indexes, indexSplit111,
                                 indexTo);

            result.Children = children;
            return result;
        }

        /// <summary>
        /// Partitions [ia, ib) on coordinate index of the xyz triplets. It swaps the index, the
        /// point triplet, the intensity and the RGB triplet together, so row i stays consistent
        /// across all arrays. glIntensities and glColors may be null and are then skipped.
        /// </summary>
        private static int SortOc(int val, float[] glPoints, float[] glIntensities, byte[] glColors, int[] indexes,
                                  int index, int ia, int ib)
        {
            // index: 0->x, 1->y, 2->z
            // ia - start point of volumeThatISstillConsidering
            // ib - final point of volumeThatISstillConsidering
            // point to compare with is passed as (val)
            while (ia < ib)
            {
                // The float coordinate is compared with the int pivot. Values equal to the pivot
                // go to the upper part.
                if (glPoints[ia * 3 + index] < val) ia++;
                else
                {
                    ib--;
                    int temp = indexes[ib];
                    indexes[ib] = indexes[ia];
                    indexes[ia] = temp;
                    for (int i = 0; i < 3; ++i)
                    {
                        float temp3 = glPoints[ib * 3 + i];
                        glPoints[ib * 3 + i] = glPoints[ia * 3 + i];
                        glPoints[ia * 3 + i] = temp3;
                    }

                    if (glIntensities != null)
                    {
                        float temp1 = glIntensities[ib];
                        glIntensities[ib] = glIntensities[ia];
                        glIntensities[ia] = temp1;
                    }

                    if (glColors != null)
                    {
                        for (int i = 0; i < 3; ++i)
                        {
                            byte temp1 = glColors[ib * 3 + i];
                            glColors[ib * 3 + i] = glColors[ia * 3 + i];
                            glColors[ia * 3 + i] = temp1;
                        }
                    }
                }
            }

            return ia;
        }

        #endregion

        // returns cm with rounding
        public static int roundToCentimeters(double E_m)
        {
            // Math.Round works in micrometres with its default to-even midpoint rule, and the
            // integer division then truncates toward zero. So 1.23456 m gives 123, and 1.2399 m
            // also gives 123.
            return (int)((long)Math.Round(E_m * 1000000.0) / 10000);
        }

        /// <summary>
        /// Sums, at each vertex, (next − current) × (previous − current) and normalizes the total.
        /// For the counter-clockwise triangle (0,0,0), (1,0,0), (0,1,0) the vertex-0 term is
        /// (0,0,1).
        /// </summary>
        public static EVector3D PolygonAvrgNormal(List<EVector3D> vertices)
        {
            EVector3D result = new EVector3D();

            for (int i = 0; i < vertices.Count; i++)
            {
                EVector3D avrgnorm = new EVector3D();
                EVector3D v2 = new EVector3D();

                // The first vertex takes the last one as its previous, and the last vertex takes
                // the first as its next. Index i + 1 needs at least two vertices.
                if (i == 0)
                {
                    EVector3D ab = vertices[i + 1] - vertices[i];
                    v2 = vertices[vertices.Count - 1] - vertices[i];
                    avrgnorm = ab.cross(v2);
                    result += avrgnorm;
                }
                else if (i == vertices.Count - 1)
                {
                    EVector3D ab = vertices[0] - vertices[i];
                    v2 = vertices[i - 1] - vertices[i];
                    avrgnorm = ab.cross(v2);
                    result += avrgnorm;
                }
                else
                {
                    EVector3D ab = vertices[i + 1] - vertices[i];
                    v2 = vertices[i - 1] - vertices[i];
                    avrgnorm = ab.cross(v2);
                    result += avrgnorm;
                }
            }

            // Dividing by the count does not change the direction that normalize keeps.
            result /= vertices.Count;
            result.normalize();
            return result;
        }

        #region plane points

        public static EVector3D PerpendicularTo(EVector3D dir)
        {
            ECoordSystem3D temp = new ECoordSystem3D();

            ushort m;

            // m picks the axis with the largest absolute component. All branches build the same
            // vector: (d×y)×d and d×(y×d) both equal y(d·d) − d(d·y). That is the part of temp.Z
            // perpendicular to dir, scaled by |dir|², and it is zero when dir is parallel to
            // temp.Z.
            if (Math.Abs(dir.x) > Math.Abs(dir.y))
            {
                if (Math.Abs(dir.x) > Math.Abs(dir.z))
                {
                    m = 0;
                }
                else
                {
                    m = 2;
                }
            }
            else if (Math.Abs(dir.y) > Math.Abs(dir.z))
            {
                m = 1;
            }
            else
            {
                m = 2;
            }

            switch (m)
            {
                case 0:
                {
                    EVector3D x = dir;
                    EVector3D y = new EVector3D(temp.Z);
                    EVector3D z = x.cross(y).cross(x);
                    return z;
                }
                case 1:
                {
                    EVector3D x = dir;
                    EVector3D y = new EVector3D(temp.Z);
                    EVector3D z = x.cross(y).cross(x);
                    return z;
                }
                case 2:
                {
                    EVector3D x = dir;
                    EVector3D y = new EVector3D(temp.Z);
                    EVector3D z = y.cross(x);
                    return x.cross(z);
                }
                default:
                    return new EVector3D(0, 0, 0);
            }
        }

        /// <summary>
        /// Returns segments points spaced evenly on a circle of radius radius_m around center, in
        /// the plane that LocalCoordAxis sets from center and dir. Zero segments gives an empty
        /// list.
        /// </summary>
        public static List<EVector3D> PointsInRing(EVector3D dir, EVector3D center, double radius_m, ushort segments)
        {
            List<EVector3D> result = new List<EVector3D>();

            EPlaneCoordinateSystem pcs = new EPlaneCoordinateSystem();

            pcs.LocalCoordAxis(center, dir);

            EVector2D center2D = pcs.to2D(center);

            for (int i = 0; i < segments; i++)
            {
                // Angles are computed in float. For 4 segments they are 0, π/2, π and 3π/2, so the
                // start point is not repeated at the end.
                float radian = (float)((float)(i) / (float)segments * 2f * Math.PI);

                double x = center2D.x + radius_m * Math.Cos(radian);
                double y = center2D.y + radius_m * Math.Sin(radian);

                EVector2D v = new EVector2D(x, y);

                result.Add(pcs.to3D(v));
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Replaces each interior vertex with an arc of radius circleRadius tangent to both
        /// adjacent edges. The first and last points are kept as they are, and fewer than three
        /// distinct points are returned unchanged.
        /// </summary>
        public static List<EVector3D> RoundCornersPerfectlyProneToErrors(List<EVector3D> v, double circleRadius)
        {
            v = removeDoublets(v);
            if (v.Count < 3) return v;

            List<EVector3D> result = new List<EVector3D>();
            result.Add(v[0]);

            double minRadius = circleRadius / 10;
            double circunference = TWOPI * circleRadius / minRadius;
            // circunference is 10·TWOPI for any radius, so part, the angular step for arcs, is
            // always 0.1 rad.
            double part = TWOPI / circunference;

            for (int i = 1; i <= v.Count - 2; i++)
            {
                // A local plane through the corner and its two neighbours lets the arc be built in
                // 2D.
                EPlaneCoordinateSystem pcs = new EPlaneCoordinateSystem(v[i], v[i - 1], v[i + 1]);

                EVector2D pcur = pcs.to2D(v[i]);
                EVector2D pprev = pcs.to2D(v[i - 1]);
                EVector2D pnext = pcs.to2D(v[i + 1]);


                double angle = pprev.angleRAD(pnext);

                // For a right angle with radius 2, the tangent length dbase is 2/tan(π/4) = 2.
                double dbase = circleRadius / Math.Tan(angle * 0.5); // length from current point to circle base
                double da = pcur.Distance(pprev); // distance between previous point
                double db = pcur.Distance(pnext); // distance between two current points ;

                // O is placed √(dbase² + r²) along x and rotated by half the corner angle, which
                // is 2√2 in the example. circlebase then becomes the tangent point's offset from
                // O.
                EVector2D O = new EVector2D(Math.Sqrt(dbase * dbase + circleRadius * circleRadius), 0);
                O.rotateRAD(angle * 0.5);
                EVector2D circlebase = new EVector2D(dbase, 0);
                circlebase.sub(O); // circle center with transformed axis
                // If HALFPI is π/2, the arc sweep is π − angle, which is π/2 for a right angle.
                angle = (Math.PI - angle * 0.5 - HALFPI) * 2;

                // A sweep of π/2 gives (int)(15.7 + 2) = 17 points. At least three points are
                // always used.
                int circleSegments = (int)(angle / part + 2);
                if (circleSegments < 3) circleSegments = 3;

                for (int j = 0; j < circleSegments; j++)
                {
                    EVector2D vci = new EVector2D(circlebase);
                    // j runs up to circleSegments − 1, so both arc ends, the two tangent points,
                    // are emitted.
                    double radians = j * (angle) / (circleSegments - 1);
                    vci.rotateRAD(-radians);
                    vci.add(O);
                    EVector3D vci3 = pcs.to3D(vci);
                    result.Add(vci3);
                }
            }

            result.Add(v[v.Count - 1]);

            EVector2D dd = new EVector2D(1, 0);
            dd.rotateRAD(part);

            return result;
        }

        /// <summary>
        /// Rounds every interior corner with a radius-1 arc as in
        /// RoundCornersPerfectlyProneToErrors, then thins out points where the path turns sharply.
        /// Unlike that method, it returns null when fewer than three distinct points remain.
        /// </summary>
        public static List<EVector3D> CurveALineWithCorners(List<EVector3D> points)
        {

            List<EVector3D> v = points;
            v = removeDoublets(v);
            if (v.Count < 3) return null;

            List<EVector3D> result = new List<EVector3D>();
            result.Add(v[0]);

            double circleRadius = 1;
            double minRadius = circleRadius / 10;
            double circunference = TWOPI * circleRadius / minRadius;
            var part = TWOPI / circunference;

            for (int i = 1; i <= v.Count - 2; i++)
            {
                EPlaneCoordinateSystem pcs = new EPlaneCoordinateSystem(v[i], v[i - 1], v[i + 1]);

                EVector2D pcur = pcs.to2D(v[i]);
                EVector2D pprev = pcs.to2D(v[i - 1]);
                EVector2D pnext = pcs.to2D(v[i + 1]);


                double angle = pprev.angleRAD(pnext);

                double dbase = circleRadius / Math.Tan(angle * 0.5); // length from current point to circle base
                double da = pcur.Distance(pprev); // distance between previous point
                double db = pcur.Distance(pnext); // distance between two current points ;

                EVector2D O = new EVector2D(Math.Sqrt(dbase * dbase + circleRadius * circleRadius), 0);
                O.rotateRAD(angle * 0.5);
                EVector2D circlebase = new EVector2D(dbase, 0);
                circlebase.sub(O); // circle center with transformed axis
                angle = (Math.PI - angle * 0.5 - HALFPI) * 2;

                EVector3D cpoint3D = pcs.to3D(O);

                int circleSegments = (int)(angle / part + 2);
                if (circleSegments < 3) circleSegments = 3;


                for (int j = 0; j < circleSegments; j++)
                {
                    EVector2D vci = new EVector2D(circlebase);
                    double radians = j * (angle) / (circleSegments - 1);
                    vci.rotateRAD(-radians);
                    vci.add(O);
                    EVector3D vci3 = pcs.to3D(vci);
                    result.Add(vci3);
                }
            }
            result.Add(v[v.Count - 1]);

            EVector2D dd = new EVector2D(1, 0);
            dd.rotateRAD(part);

            // Rotating (1,0) by part leaves cos(0.1) ≈ 0.995 in x, so turns sharper than 0.1 rad
            // fall below this threshold.
            var threshold = dd.x;

            // The list is edited while it is walked, so i is adjusted by hand after each removal.
            for (var i = 1; i <= result.Count - 2; i++)
            {
                var dot = getPointDotAngle(result, i);
                if (dot >= threshold) continue;
                var p1 = result[i];
                var p2 = result[i + 1];
                // Removes the sharp point and the point after it. Both RemoveAt calls use i
                // because the second point shifts into place.
                result.RemoveAt(i);
                result.RemoveAt(i);
                // Steps back two (but not below 1) to measure the turn at an earlier point.
                i = i - 2;
                if (i < 1) i = 1;
                // The removal is kept only when the turn measured there is straighter than the
                // sharp one. Otherwise the two points are put back.
                if (getPointDotAngle(result, i) > dot) continue;
                i = i + 2;
                result.Insert(i, p2);
                result.Insert(i, p1);
            }

            return result;
        }

        /// <summary>
        /// Returns the cosine of the turn at index. It is 1 for a straight run, 0 for a right angle
        /// and −1 for a reversal. index must have a neighbour on each side.
        /// </summary>
        public static double getPointDotAngle(List<EVector3D> v, int index)
        {
            EVector3D c = v[index];
            EVector3D p = v[index - 1];
            EVector3D n = v[index + 1];
            EVector3D A = c - p;
            EVector3D B = n - c;
            A.normalize(1);
            B.normalize(1);
            return A.dot(B);
        }

        /// <summary>
        /// Empties vv into the result. Closed polylines go first, then each remaining line is
        /// joined with any later lines that join accepts.
        /// </summary>
        public static List<List<EVector3D>> joinAdjacentLines(List<List<EVector3D>> vv)
        {
            List<List<EVector3D>> result = new List<List<EVector3D>>();

            dontConsiderAlreadyClosedPolygons(vv, result);

            // Each pass takes the first remaining line as the seed and removes every line that
            // join accepts against it.
            while (vv.Count > 0)
            {
                result.Add(vv[0]);
                vv.RemoveAt(0);
                for (int i = 0; i < vv.Count; i++)
                {
                    // Each seed makes one pass over vv. A line that could only attach after a
                    // later join is not revisited for that seed.
                    if (!join(result[result.Count - 1], vv[i])) continue;
                    vv.RemoveAt(i);
                    i--;
                }
            }

            return result;
        }

        private static void dontConsiderAlreadyClosedPolygons(List<List<EVector3D>> vv, List<List<EVector3D>> k)
        {
            // don't consider allready closed polygons.
            for (int i = 0; i < vv.Count; i++)
            {
                if (!isclosed(vv[i])) continue;
                k.Add(vv[i]);
                vv.RemoveAt(i);
                // Stepping back after RemoveAt keeps the item that shifted into index i from being
                // skipped.
                i--;
            }
        }

        private static bool isclosed(List<EVector3D> v)
        {
            // An empty list makes First throw InvalidOperationException.
            EVector3D first = v.First();
            EVector3D last = v.Last();
            
            // equalTo decides whether the ends match, so its tolerance decides which polylines
            // count as closed.
            return (first.equalTo(last));
        }
        #endregion
    }
}
