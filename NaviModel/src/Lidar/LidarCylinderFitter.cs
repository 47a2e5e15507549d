/*
 * Fits one cylinder of known diameter to a lidar scan, and keeps the result steady from one scan
 * to the next. Each scan line is processed in parallel into weighted candidate axis points. A
 * RANSAC step then picks a line through candidates from different lines, preferring lines close to
 * the z axis. The result is checked against how far the last accepted fit can plausibly move and
 * turn. The stabilization history is shared state between calls: its direction is both the axis
 * each new cross-section search assumes and the reference for the rate limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using System.Threading.Tasks;

namespace NaviModel.Lidar
{
    public class LidarCylinderFitter : ESerializable
    {

        public DateTime Time { get; private set; }

        /// <summary>
        /// Reset to time zero, origin and the +z axis, so the first fit after a reset has a huge
        /// time gap and passes both rate checks.
        /// </summary>
        private (DateTime lastFitTime, EVector3D barycenter, EVector3D direction) stabilizationHistory;  // Last position/rotation, only used for stabilization.

        /// <summary>
        /// Every surviving cross-section candidate from the last fit, across all scan lines.
        /// </summary>
        public List<EVector3D> CandidateCenters { get; private set; }
        /// <summary>
        /// Only the candidates that the winning RANSAC line used, which are also the points the
        /// segment is built from.
        /// </summary>
        public List<EVector3D> ConsensusCenters { get; private set; }

        /// <summary>
        /// Is assigned on every call to Fit, even when stabilization rejected the fit and passed
        /// null center and direction on.
        /// </summary>
        public LineSegment Cylinder { get; private set; }


        /// <summary>
        /// Together with SurfaceNoiseThreshold_m, this sets the RANSAC inlier distance: 0.2 + 2 ×
        /// 0.01 = 0.22 m.
        /// </summary>
        public double Diameter_m = 0.200;
        public double SurfaceNoiseThreshold_m = 0.01;

        /// <summary>
        /// Rate limits for accepting a new fit; values at or below 0.01 m/s and 0.1 °/s turn the
        /// respective check off.
        /// </summary>
        public double StabilizationMovementRate_mps = 20.0;
        public double StabilizationRotationRate_degps = 30;

        /// <summary>
        /// Score added per neighbouring return: a return on the surface counts +1, and one in front
        /// of or inside the cylinder counts −1. A return behind the cylinder costs only −0.5, since
        /// the cylinder itself can hide the background.
        /// </summary>
        private readonly double weightPointsOnCylinder = 1.0;
        private readonly double weightPointsCoveringCylinder = -1.0;
        private readonly double weightPointsWithinCylinder = -1.0;
        private readonly double weightPointsBehindCylinder = -0.5;


        public LidarCylinderFitter()
        {
            ResetStabilizationHistory();
        }

        /// <summary>
        /// Results are published through properties, and the optional callback runs once they are
        /// all set. Because the method is async void, callers can only learn that it has finished
        /// through that callback.
        /// </summary>
        public async void Fit(LidarScan scan, Action callBackWhenDone = null)
        {
            var partialCenters = new List<Task<List<(EVector3D center, double weight)>>>();
            foreach (var line in scan.data.Values)
            {
                partialCenters.Add(Task.Run(() =>
                {
                    // Every task reads the stabilized direction left by the previous fit, so this
                    // scan's cross-sections assume the last accepted axis.
                    return FitCylinderCrosssections(line, Diameter_m / 2.0, stabilizationHistory.direction);
                }));
            }

            // Lines that gave no candidates are removed, so every group handed to RANSAC is
            // non-empty, which its group-picking loop relies on.
            var partialCentersResult = (await Task.WhenAll(partialCenters)).Where(centers => centers.Any()).ToList();

            // No preferred direction is passed, so RANSAC scores lines by how closely they align
            // with +z.
            var lineFit = FitLineBetweenGroupsRANSAC(partialCentersResult, 1000, Diameter_m + 2.0 * SurfaceNoiseThreshold_m);

            var center = lineFit.line_p;
            var direction = lineFit.line_v;
            var consensus = lineFit.weightedPoints;

            CandidateCenters = partialCentersResult.SelectMany(c => c).Select(c => c.center).ToList();
            ConsensusCenters = consensus.Select(c => c.Item1).ToList();

            // The scan timestamp is stored before stabilization, which uses it for the rate
            // checks.
            Time = scan.instrument.TimeUTC;
            (center, direction) = TrackingStabilization(center, direction, Time);

            // The segment is built from the (possibly null) stabilized line and spans the
            // consensus centers.
            Cylinder = LineSegment.FromLineAndPoints(center, direction, ConsensusCenters);

            callBackWhenDone?.Invoke();
        }


        /// <summary>
        /// Returns the new center and direction only if both pass their rate checks, and otherwise
        /// returns (null, null). Rejected fits still move the stored history part of the way toward
        /// the new measurement, so a real fast motion is followed over several scans. Example: a
        /// rate of 30 °/s, a 0.1 s gap and a 10° jump give 100 °/s, so the stored axis turns 30 ×
        /// 0.1 × 0.5 = 1.5° and the fit is rejected.
        /// </summary>
        private (EVector3D center, EVector3D direction) TrackingStabilization(EVector3D center, EVector3D direction, DateTime time)
        {
            if (direction != null)
            {
                direction = direction.normalize();
                // Flips the axis so its z component is non-negative, so an axis and its reverse
                // give the same angle against the history.
                direction *= Math.Sign(direction.z);   //Forcing downwards pointing.
            }
            var deltaT = (time - stabilizationHistory.lastFitTime).TotalSeconds;

            // The turn rate is the angle between the new and stored unit axes divided by the time
            // gap.
            if (direction != null && StabilizationRotationRate_degps > 0.1 && Math.Abs(Math.Acos(direction * stabilizationHistory.direction) * 180.0 / Math.PI / deltaT) > StabilizationRotationRate_degps)
            {
                var axis = direction.cross(stabilizationHistory.direction);
                // The rotation axis is perpendicular to both the measured and the stored
                // direction, and the step is half of what the rate allows over deltaT.
                stabilizationHistory.direction = stabilizationHistory.direction.rotate(StabilizationRotationRate_degps * deltaT * 0.5, axis);
                direction = null;
            }
            if (center != null && StabilizationMovementRate_mps > 0.01)
            {
                var distance = center - stabilizationHistory.barycenter;
                // Example at 20 m/s with a 0.1 s gap: a jump of more than 2 m is rejected, and the
                // stored barycenter moves 1 m along the jump.
                if (distance.Length / deltaT > StabilizationMovementRate_mps)
                {
                    var direction_m = distance.normalize();
                    stabilizationHistory.barycenter = stabilizationHistory.barycenter + direction_m * StabilizationMovementRate_mps * deltaT * 0.5;
                    center = null;
                }
            }
            // The timestamp is updated whether or not the fit is accepted, so the next check
            // measures rate from this scan.
            stabilizationHistory.lastFitTime = time;

            // The history is replaced only when both center and direction survive.
            if (center != null && direction != null)
            {
                stabilizationHistory.barycenter = center;
                stabilizationHistory.direction = direction;
                return (center, direction);
            }
            else
            {
                return (null, null);
            }
        }

        private void ResetStabilizationHistory()
        {
            stabilizationHistory = (
                lastFitTime: new DateTime(), 
                barycenter: new EVector3D(0, 0, 0), 
                direction: new EVector3D(0, 0, 1)
            );
        }

        /// <summary>
        /// Walks one scan line and turns each return into a possible point on the cylinder axis.
        /// Each point is scored by how its bearing neighbours agree with a cylinder of the given
        /// radius around it. Returns an empty list when the radius or direction is zero or missing.
        /// Candidates closer than one diameter along the axis to the previous kept one are merged,
        /// keeping the heavier.
        /// </summary>
        private List<(EVector3D center, double weight)> FitCylinderCrosssections(List<LidarReturn> lineData, double targetRadius_m, EVector3D targetDirection)
        {
            var candidateCenters = new List<(EVector3D center, double weight)>();

            if (targetRadius_m == 0.0 || targetDirection == null || targetDirection.Length == 0.0)
            {
                return candidateCenters;
            }
            targetDirection = targetDirection.normalize();

            // The first and last returns are skipped as centers, but they can still be neighbours.
            for (int i = 1; i < lineData.Count() - 1; i++)
            {
                var c = new EVector3D(lineData[i].x_m, lineData[i].y_m, lineData[i].z_m);
                // Angle between the line of sight to the return and the assumed axis.
                var angleOnSurface = Math.Acos(targetDirection * c / c.Length);
                // Pushes the surface point outward along its ray by r / sin(angle), so it lands on
                // the axis. Example: r = 0.1 m at 90° adds 0.1 m, and at 30° it adds 0.2 m.
                c *= (c.Length + targetRadius_m / Math.Sin(angleOnSurface)) / c.Length;

                var lidarBearing = lineData[i].bearing_deg;
                // The bearing window within which neighbours can belong to this cross-section,
                // widened by the noise threshold.
                var deltaAngle_deg = CrossSectionWidthAngle(c, targetDirection, targetRadius_m + SurfaceNoiseThreshold_m);

                var weightCandidate = weightPointsOnCylinder;

                // At most 49 neighbours are checked on each side, and the window is closed by
                // bearing, so returns are taken to be ordered by bearing.
                for (int j = i - 1; j > Math.Max(i - 50, 0); j--)  //Check in negative bearing direction
                {
                    if (lineData[j].bearing_deg < lidarBearing - deltaAngle_deg)
                    {
                        break;   //Out of angle range
                    }
                    var p = new EVector3D(lineData[j].x_m, lineData[j].y_m, lineData[j].z_m);
                    var d = p.DistanceToLine(c, targetDirection);
                    // The neighbour's distance to the candidate axis sorts it into one of three
                    // bands. It lies outside if beyond r plus the noise threshold, inside if
                    // nearer than r minus it, and on the surface otherwise.
                    if (d - targetRadius_m > SurfaceNoiseThreshold_m)
                    {
                        // Outside returns nearer to the sensor than the candidate center occlude
                        // it, while farther ones lie behind it.
                        if (p.Length < c.Length)
                        {
                            weightCandidate += weightPointsCoveringCylinder;
                        }
                        else
                        {
                            weightCandidate += weightPointsBehindCylinder;
                        }
                    }
                    else if (targetRadius_m - d > SurfaceNoiseThreshold_m)
                    {
                        weightCandidate += weightPointsWithinCylinder;
                    }
                    else
                    {
                        weightCandidate += weightPointsOnCylinder;
                    }
                }

                for (int j = i + 1; j < Math.Min(lineData.Count(), i + 50); j++)  //Check in positive bearing direction
                {
                    if (lineData[j].bearing_deg > lidarBearing + deltaAngle_deg)
                    {
                        break;   //Out of angle range
                    }
                    var p = new EVector3D(lineData[j].x_m, lineData[j].y_m, lineData[j].z_m);
                    var d = p.DistanceToLine(c, targetDirection);
                    if (d - targetRadius_m > SurfaceNoiseThreshold_m)
                    {
                        if (p.Length < c.Length)
                        {
                            weightCandidate += weightPointsCoveringCylinder;
                        }
                        else
                        {
                            weightCandidate += weightPointsBehindCylinder;
                        }
                    }
                    else if (targetRadius_m - d > SurfaceNoiseThreshold_m)
                    {
                        weightCandidate += weightPointsWithinCylinder;
                    }
                    else
                    {
                        weightCandidate += weightPointsOnCylinder;
                    }
                }
                
                // Only candidates with net positive support are kept.
                if (weightCandidate > 0.0)
                {
                    // Scaling by range makes up for far cross-sections having fewer returns: a
                    // score of 3 at 10 m becomes 30.
                    weightCandidate *= c.Length;
                    var pCand = (c, weightCandidate);
                    if (candidateCenters.Any())
                    {
                        var pPrev = candidateCenters[candidateCenters.Count - 1];
                        // Compares only the offset along the axis against one diameter, so
                        // candidates from the same slice are merged into one.
                        if (Math.Abs((pCand.c - pPrev.center) * targetDirection) < targetRadius_m * 2.0)
                        {
                            // When weights are equal, the newer candidate replaces the stored one.
                            if (pCand.weightCandidate < pPrev.weight)
                            {
                                continue;  //The previous was better
                            }
                            candidateCenters[candidateCenters.Count - 1] = pCand;
                            continue;
                        }
                    }
                    candidateCenters.Add(pCand);
                }
            }
            return candidateCenters;
        }

        /// <summary>
        /// Algebraic circle fit, which solves x² + y² = D0·x + D1·y + D2 in the least-squares
        /// sense; the center is (D0/2, D1/2). Example: points on the unit circle around (1, 2) give
        /// D = (2, 4, −4). The radius is the mean distance from the points to that center, rather
        /// than being derived from D2. Returns (null, NaN) for fewer than three points or an
        /// unexpected solution size.
        /// </summary>
        public static (EVector2D center, double radius) LinearLeastSquares2DCircleFit(List<EVector2D> points)
        {
            int nPts = points.Count;
            if (nPts < 3 )
            {
                return (null, double.NaN);
            }

            var A = new EMatrix(nPts, 2);
            // The third column of B stays at one, for the constant term D2.
            var B = EMatrix.Ones(nPts, 3);
            var C = new EMatrix(nPts, 1);
            for (int i = 0; i < nPts; i++)
            {
                var p = points[i];
                A[i, 0] = p.x; A[i, 1] = p.y;
                B[i, 0] = p.x; B[i, 1] = p.y;
                C[i, 0] = p.x * p.x + p.y * p.y;
            }
            var D = EMatrix.pinv(B, double.Epsilon) * C;
            if (D.Count() != 3)
            {
                return (null, double.NaN);
            }
            var centerResult = new EVector2D(D[0, 0] / 2.0, D[1, 0] / 2.0);
            var radius = 0.0;

            for (int i = 0; i < nPts; i++)
            {
                radius += (points[i] - centerResult).Length / nPts;
            }
            return (centerResult, radius);
        }

        /// <summary>
        /// Estimates the half-width in bearing, in degrees, of a cylinder cross-section of the
        /// given radius seen at center_m, capped at 20°. Degenerate input (no center, a center
        /// inside the radius, no axis or an axis with no z component) returns the cap. Example: r =
        /// 0.11 m at 10 m, with the axis upright in the view plane, gives atan(0.011) ≈ 0.63°.
        /// </summary>
        private static double CrossSectionWidthAngle(EVector3D center_m, EVector3D direction, double radius_m)
        {
            var maxAngle_deg = 20.0;

            if (center_m == null || center_m.Length < radius_m || direction == null || direction.Length == 0.0 || direction.z == 0.0)
            {
                return maxAngle_deg;
            }

            var centerDir = new EVector3D(center_m).normalize();
            // Removes the line-of-sight component from the axis, so what is left lies in the plane
            // seen by the sensor.
            var normal = (direction - centerDir * (direction * centerDir)) / direction.z;
            var xAxis = new EVector3D(0, 0, 1);
            // Projects the vertical unit vector into the same plane; the angle between the two
            // projections is how much the axis leans in view.
            var normal2 = xAxis - centerDir * (xAxis * centerDir);
            var angle = Math.Acos(normal2 * normal / (normal2.Length * normal.Length));
            if (angle < -1.55 || angle > 1.55)
            {
                return maxAngle_deg;
            }

            // A leaning axis cuts a wider slice, so the radius is divided by cos(angle) before
            // taking the angular size at that range.
            var angle_deg = Math.Atan(radius_m / Math.Cos(angle) / center_m.Length);
            return Math.Min(maxAngle_deg, angle_deg * 180 / Math.PI);  //Angle of the cross-section
        }

        /// <summary>
        /// Applies RANSAC sampling of a line through one point from each of two groups, adds the best inliers of the other groups and keeps the line with the largest weight sum along the preferred direction
        /// </summary>
        /// <param name="pointGroups">The weighted points, grouped</param>
        /// <param name="iterations">The number of RANSAC iterations</param>
        /// <param name="outlier_threshold">Distance from points to line distance</param>
        private static (EVector3D line_p, EVector3D line_v, List<(EVector3D, double)> weightedPoints) FitLineBetweenGroupsRANSAC(List<List<(EVector3D, double)>> pointGroups, int iterations = 1000, double outlier_threshold = 0.05, EVector3D preferDirection = null)
        {
            EVector3D line_p = null;
            EVector3D line_v = null;
            var weightedPoints = new List<(EVector3D, double)>();
            // The best score so far: weight sum × |cos| of the angle to the preferred direction.
            // Starting at zero, the first sample with three or more points and a non-negative
            // score is accepted.
            double maxCrossRadiuses = 0.0;
            // Counts groups, not non-empty groups. The sampling loop below needs at least two
            // distinct non-empty groups to exit.
            if (pointGroups.Select(g => g.Any()).ToList().Count < 3)
            {
                return (line_p, line_v, weightedPoints);
            }

            // Without a usable preferred direction, +z is used, so with weight sum 50 a line
            // tilted 60° from vertical scores 25.
            preferDirection = preferDirection != null && preferDirection.Length > 0.0 ? preferDirection.normalize() : new EVector3D(0, 0, 1);
            var rnd = new Random();
            for (int k = 0; k < iterations; ++k)
            {
                var i1 = 0;
                var i2 = 0;
                // Draws group pairs until the two indices differ and both groups have points.
                while (i1 == i2 || !pointGroups[i1].Any() || !pointGroups[i2].Any())
                {
                    i1 = rnd.Next(pointGroups.Count);
                    i2 = rnd.Next(pointGroups.Count);
                }
                var rs = new List<(EVector3D, double)>
                {
                    pointGroups[i1][rnd.Next(pointGroups[i1].Count)],
                    pointGroups[i2][rnd.Next(pointGroups[i2].Count)]
                };

                (var init_p, var init_v) = Geometry.LineBetween(rs[0].Item1, rs[1].Item1);
                for (int g = 0; g < pointGroups.Count; ++g)
                {
                    if (g != i1 && g != i2)
                    {
                        // Each other group adds at most its single heaviest point within the
                        // threshold of the sampled line.
                        rs.AddRange(BestInliersWithWeigths(init_p, init_v, pointGroups[g], outlier_threshold));
                    }
                }

                var weightSum = rs.Sum(p => p.Item2);
                // Rejects the sample before the least-squares refit if it is already beaten, and
                // checks again after the refit since the direction changes.
                if (rs.Count < 3 || weightSum * Math.Abs(preferDirection * init_v) < maxCrossRadiuses)
                {
                    continue;
                }
                (init_p, init_v) = Geometry.FitLineLeastSquares(rs.Select(c => c.Item1).ToList());
                if (weightSum * Math.Abs(preferDirection * init_v) < maxCrossRadiuses)
                {
                    continue;
                }

                maxCrossRadiuses = weightSum * Math.Abs(preferDirection * init_v);
                weightedPoints = rs;
                line_v = init_v;
                line_p = init_p;
            }
            // If no sample won, the line point and direction are null and the point list is empty.
            return (line_p, line_v, weightedPoints);
        }

        /// <summary>
        /// Takes the points within a threshold distance of the line, ordered by weight.
        /// </summary>
        /// <param name="points">Set of points</param>
        /// <param name="threshold">Threshold distance for linearity of inliers</param>
        /// <param name="top_k">Number of points to take</param>
        private static List<(EVector3D point, double weight)> BestInliersWithWeigths(EVector3D center, EVector3D direction, List<(EVector3D point, double weight)> points, double threshold, int top_k = 1)
        {
            // Descending order with a take count of 1 picks the highest-weighted inlier.
            return points
                .Where(point => Geometry.LineProjection(center, direction, point.point).Length < threshold)
                .OrderByDescending(point => point.weight)
                .Take(top_k).ToList();
        }

        /// <summary>
        /// Reads or writes the four tunable parameters. The defaults given here apply only when the
        /// serializer supplies them, and they differ from the field initializers for diameter and
        /// noise threshold.
        /// </summary>
        public void Serialize(ESerializer ser)  // ESerializable.serialize Implementation
        {
            ser.SerializeDouble(ref Diameter_m, "diameter_m", 0.3);
            ser.SerializeDouble(ref SurfaceNoiseThreshold_m, "surfaceNoiseThreshold_m", 0.02);
            ser.SerializeDouble(ref StabilizationMovementRate_mps, "stabilizationMovementRate_mps", 20.0);
            ser.SerializeDouble(ref StabilizationRotationRate_degps, "stabilizationRotationRate_degps", 30.0);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)  // ESerializable.serializeList Implementation
        {
        }

        public string GetTypeName()  // ESerializable.getTypeName Implementation: Returns the type name of this object
        {
            return "LidarCylinderFitter";
        }
    }
}
