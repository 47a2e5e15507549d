/*
 * Makes an online catenary line segment act as a safety zone by interpolating its polylines into
 * points and testing each valid sender position against them. TryGetHostPositionsAndName resolves
 * the weakly referenced host, takes the name from the segment's parent model and builds the point
 * list. AreYouTooClose calls it on every check. For each sender position within the larger of the
 * warning and alert distances of a target point, it keeps the nearest such point in a
 * SafetyZonePositionSet, flagged as an alert when that point is within the alert distance.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.SafetyZones
{
    public class OnlineCatSafetyZone : SafetyZone2
    {
        /// <summary>
        /// Returns false when the host has been collected or is not an OnlineCatenaryLineSegment.
        /// When m_Parent is null the name stays "Unknown", yet the method still returns true.
        /// </summary>
        protected override bool TryGetHostPositionsAndName(out List<EVector3D> perimeterPositions, out string name)
        {
            perimeterPositions = new List<EVector3D>();
            name = "Unknown";

            // Must check if host is null or not to determine if we can calculate an intersection point
            if (!hostRef.TryGetTarget(out ENMSelectable r))
            {
                return false;
            }

            // Check if host is right type, if so - collect its positions
            if (r is NaviModel.NaviCat.OnlineCatenaryLineSegment onlineCat)
            {
                if (onlineCat.m_Parent != null)
                {
                    name = onlineCat.m_Parent.EModel.Name;
                }

                PolylineCollectionParameters PL = onlineCat.getPolylines(null);
                // The interpolated points are scaled by 100 below, putting them on the same scale
                // as the centimetre distances they are tested against.
                List<EVector3D> positions = Geometry.interpolatePolyline(PL.getAllPoints(), 10);

                for (int p = 0; p < positions.Count; p++)
                {
                    perimeterPositions.Add(new EVector3D(positions[p] * 100));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false on a null sender list, on both distances being exactly 0, on a missing or
        /// wrong host, or on an empty point list; otherwise it returns true, even if nothing was in
        /// range.
        /// </summary>
        public override bool AreYouTooClose(List<EVector3D> senderPerimeterPositions, double warningDistance_cm, double alertDistance_cm, out List<SafetyZonePositionSet> pointsInsideRange, out string targetName, bool senderPosIs2D = false)
        {
            pointsInsideRange = new List<SafetyZonePositionSet>();
            targetName = "Unknown";

            if (senderPerimeterPositions == null || (warningDistance_cm.Equals(0) && alertDistance_cm.Equals(0)) ||
                !TryGetHostPositionsAndName(out List<EVector3D> targetPositions, out targetName) || !targetPositions.Any()) // Check if we have a position to compare against, and that our target is valid
            {
                return false;
            }

            // With warning 300 and alert 800 the range becomes 800. Every reported point is then
            // within the alert distance, so each set is flagged as an alert.
            double calcIfLessThan = warningDistance_cm;
            if (warningDistance_cm <= alertDistance_cm) // Calculate against alert distance if it is bigger than the warning
            {
                calcIfLessThan = alertDistance_cm;
            }

            foreach (EVector3D senderPos in senderPerimeterPositions)
            {
                if (EVector3D.isValid(senderPos))
                {
                    double closestDistance = double.MaxValue;
                    SafetyZonePositionSet closestPositionSet = null;
                    bool needToAddClosestPosition = false;

                    foreach (EVector3D targetPos in targetPositions)
                    {
                        if (senderPosIs2D)
                        {
                            // In 2D mode the target point's Z is replaced by the sender's before
                            // the horizontal distance is taken, so the stored point sits at the
                            // sender's height.
                            targetPos.Z = senderPos.Z;
                            double distance = senderPos.horizontalDistance(targetPos);
                            if (calcIfLessThan >= distance)
                            { 
                                // Only the closest position is output
                                needToAddClosestPosition = true;
                                // Only a strictly closer in-range point replaces the current set,
                                // so on ties the first point found is kept.
                                if (distance < closestDistance)
                                {
                                    closestPositionSet = new SafetyZonePositionSet();
                                    closestDistance = distance;
                                    closestPositionSet.hostPerimiterPosition = senderPos;
                                    closestPositionSet.positionsTooClose.Add(targetPos);
                                    closestPositionSet.IsAlert = (distance <= alertDistance_cm);
                                }
                            }
                        }
                        else
                        {
                            double distance = senderPos.Distance(targetPos);
                            if (calcIfLessThan >= distance)
                            {
                                needToAddClosestPosition = true;
                                if (distance < closestDistance)
                                {
                                    closestPositionSet = new SafetyZonePositionSet();
                                    closestDistance = distance;
                                    closestPositionSet.hostPerimiterPosition = senderPos;
                                    closestPositionSet.positionsTooClose.Add(targetPos);
                                    closestPositionSet.IsAlert = (distance <= alertDistance_cm);
                                }
                            }
                        }

                        // With exactly one sender position, each new set is added at once and the
                        // tracking is reset, so every in-range target point is reported in list
                        // order rather than only the nearest. The check after the loop then has
                        // nothing left to add.
                        if (senderPerimeterPositions.Count == 1 && needToAddClosestPosition && closestPositionSet != null)
                        {
                            pointsInsideRange.Add(closestPositionSet);
                            closestDistance = double.MaxValue; // Reset for next iteration
                            closestPositionSet = null;
                        }
                    }

                    if (needToAddClosestPosition && closestPositionSet != null)
                    {
                        pointsInsideRange.Add(closestPositionSet);
                        closestDistance = double.MaxValue; // Reset for next iteration
                        closestPositionSet = null;
                    }
                }
            }

            return true;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "ONLINECAT_SAFETYZONE";
        }
    }
}
