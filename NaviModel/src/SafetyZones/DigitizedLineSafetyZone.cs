/*
 * Makes a digitized line act as a safety zone by interpolating the host line's polylines into
 * points and checking each valid sender position against them. TryGetHostPositionsAndName resolves
 * the weakly referenced host and builds the target point list. AreYouTooClose calls it on every
 * check, so the points reflect the line's shape at that moment. A sender position within the
 * larger of the warning and alert distances of some target point yields a SafetyZonePositionSet
 * holding the nearest such point, flagged as an alert when it is within the alert distance.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.SafetyZones
{
    public class DigitizedLineSafetyZone : SafetyZone2
    {
        /// <summary>
        /// Returns false, with an empty list and the name "Unknown", when the host has been
        /// collected or is not an EDigitizedLine; otherwise it returns true with the line's label,
        /// even if the polyline yields no points.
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
            if (r is EDigitizedLine eDigiLine)
            {
                name = eDigiLine.Label;

                PolylineCollectionParameters PL = eDigiLine.getPolylines(null);
                // The points are interpolated with the argument 10 and then scaled by 100 below,
                // which puts them on the same scale as the centimetre distances they are compared
                // against.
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
        /// Returns false when there is nothing to test: a null sender list, both distances exactly
        /// 0, a missing or wrong host, or no target points. Otherwise it returns true, even if no
        /// set was produced.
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

            // The range test uses the larger of the two distances. With warning 500 and alert 200,
            // a point 300 away is reported with IsAlert false and one 150 away with IsAlert true.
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
                            // In 2D mode the target point's Z is overwritten with the sender's
                            // before the horizontal distance is taken, so the reported point
                            // carries the sender's height.
                            targetPos.Z = senderPos.Z;
                            double distance = senderPos.horizontalDistance(targetPos);
                            if (calcIfLessThan >= distance)
                            {
                                // Only the closest position is output
                                needToAddClosestPosition = true;
                                // A set is replaced only by a strictly closer in-range point, so
                                // on ties the first point found is kept.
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

                        // With exactly one sender position, each set is added as soon as it is
                        // made and the tracking is reset. Every in-range target point is then
                        // reported in list order instead of only the nearest, and the check after
                        // the loop finds nothing left to add.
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
            return "DIGITIZEDLINE_SAFETYZONE";
        }
    }
}
