using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel.SafetyZones
{
    /// <summary>
    /// Safety zone around a BaseSurvey surface; it only answers distance queries and never observes
    /// others.
    /// </summary>
    public class BaseSurveySafetyZone : SafetyZone2
    {
        public override bool CanBeObserver()
        {
            return false;
        }

        /// <summary>
        /// Returns true for any live host, even one that is not a BaseSurvey, and always returns an
        /// empty position list.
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

            // Check if host is right type
            if (r is BaseSurvey)
            {
                name = r.EModel.Name;
            }

            return true;
        }

        public override bool AreYouTooClose(List<EVector3D> senderPerimeterPositions, double warningDistance_cm, double alertDistance_cm, out List<SafetyZonePositionSet> pointsInsideRange, out string targetName, bool senderPosIs2D = false)
        {
            pointsInsideRange = new List<SafetyZonePositionSet>();
            targetName = "Unknown";

            // Zero warning and zero alert distances turn the check off; a null sender list counts
            // as nothing to check.
            if (senderPerimeterPositions == null || (warningDistance_cm.Equals(0) && alertDistance_cm.Equals(0))) // No position and will not calculate if warning distance are 0
            {
                return false;
            }

            // Uses the larger of the two distances as the cutoff; with warning 500 and alert 200
            // the cutoff is 500, and any hit at 200 or less is an alert.
            double calcIfLessThan = warningDistance_cm;
            if (warningDistance_cm <= alertDistance_cm) // Calculate against alert distance if it is bigger than the warning
            {
                calcIfLessThan = alertDistance_cm;
            }

            // Must check if host is null or not to determine if we can calculate an intersection point
            if (!hostRef.TryGetTarget(out ENMSelectable r))
            {
                return false;
            }

            // Check if host is right type, if so - calc intersection for all items in range
            if (r is BaseSurvey baseSurvey)
            {
                // Returns true once the host is a BaseSurvey, even if no position came within
                // range.
                targetName = baseSurvey.Label;

                EVector3D pos = new EVector3D(0, 0, 0);
                foreach (EVector3D senderPos in senderPerimeterPositions)
                {
                    if (EVector3D.isValid(senderPos))
                    {
                        // The surface point directly above or below the sender is used, so this is
                        // a vertical distance: a sender at Z=-300 over a surface at Z=-1000 is 700
                        // away.
                        pos = new EVector3D(senderPos.X, senderPos.Y, 0);
                        pos.Z = baseSurvey.GetFastZ(senderPos.X, senderPos.Y);

                        double distance = pos.Distance(senderPos);
                        if (calcIfLessThan >= distance)
                        {
                            SafetyZonePositionSet sp = new SafetyZonePositionSet();
                            sp.hostPerimiterPosition = senderPos;
                            sp.positionsTooClose.Add(pos);
                            sp.IsAlert = (distance <= alertDistance_cm);
                            pointsInsideRange.Add(sp);
                        }
                    }
                }

                return true;
            }

            return false;
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "BASESURVEY_SAFETYZONE";
        }
    }
}
