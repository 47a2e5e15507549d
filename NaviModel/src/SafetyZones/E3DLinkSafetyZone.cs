/*
 * Makes a 3D link act as a safety zone represented by one point, the link's end position from
 * GetPositionEND_cm. TryGetHostPositionsAndName resolves the weakly referenced host into that
 * point and its name. AreYouTooClose calls it on each check and measures every valid sender
 * position against the point, either in 3D or horizontally. Each sender position within the larger
 * of the warning and alert distances produces its own SafetyZonePositionSet, marked as an alert
 * when it is within the alert distance.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.SafetyZones
{
    public class E3DLinkSafetyZone : SafetyZone2
    {
        /// <summary>
        /// Returns false, with no points and the name "Unknown", when the host has been collected
        /// or is not an E3DLink; on success the list holds exactly one point.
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

            // Check if host is right type, if so - collect its position
            if (r is E3DLink e3dLink)
            {

                perimeterPositions.Add(e3dLink.GetPositionEND_cm());
                name = e3dLink.Name;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false on a null sender list, on both distances being exactly 0, or on a missing
        /// host; otherwise it returns true whether or not any position was in range.
        /// </summary>
        public override bool AreYouTooClose(List<EVector3D> senderPerimeterPositions, double warningdistance_cm, double alertDistance_cm, out List<SafetyZonePositionSet> pointsInsideRange, out string targetName, bool senderPosIs2D = false)
        {
            pointsInsideRange = new List<SafetyZonePositionSet>();
            targetName = "Unknown";

            if (senderPerimeterPositions == null || (warningdistance_cm.Equals(0) && alertDistance_cm.Equals(0)) ||
                !TryGetHostPositionsAndName(out List<EVector3D> targetPositions, out targetName) || !targetPositions.Any()) // Check if we have a position to compare against, and that our target is valid
            {
                return false;
            }

            double calcIfLessThan = warningdistance_cm;
            if (warningdistance_cm <= alertDistance_cm) // Calculate against alert distance if it is bigger than the warning
            {
                calcIfLessThan = alertDistance_cm;
            }

            // Only this first point is compared, so each sender position in range gets its own
            // set, all pointing at this same target object.
            EVector3D targetPos = targetPositions[0];

            foreach (EVector3D senderPos in senderPerimeterPositions)
            {
                if (EVector3D.isValid(senderPos))
                {
                    if (senderPosIs2D)
                    {
                        // In 2D mode the shared target point's Z takes the current sender's Z
                        // before the horizontal distance is measured.
                        targetPos.Z = senderPos.Z;
                        double distance = senderPos.horizontalDistance(targetPos);
                        if (calcIfLessThan >= distance)
                        {
                            SafetyZonePositionSet sp = new SafetyZonePositionSet();
                            sp.hostPerimiterPosition = senderPos;
                            sp.positionsTooClose.Add(targetPos);
                            sp.IsAlert = (distance <= alertDistance_cm);
                            pointsInsideRange.Add(sp);
                        }
                    }
                    else
                    {
                        double distance = senderPos.Distance(targetPos);
                        if (calcIfLessThan >= distance)
                        {
                            SafetyZonePositionSet sp = new SafetyZonePositionSet();
                            sp.hostPerimiterPosition = senderPos;
                            sp.positionsTooClose.Add(targetPos);
                            sp.IsAlert = (distance <= alertDistance_cm);
                            pointsInsideRange.Add(sp);
                        }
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
            return "E3DLINK_SAFETYZONE";
        }
    }
}
