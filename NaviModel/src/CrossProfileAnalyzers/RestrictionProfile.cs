/*
 * Wraps another profile and drops points lying farther than a set horizontal distance from a
 * curved axis. For each point, findNearestAlong gives the closest point on the axis, and the
 * horizontal distance between the two is compared with the limit, all in cm. Full database records
 * are in metres, so their vectors are scaled by 100 first. Port and starboard points are filtered
 * only when the wrapped profile is a ScanProfileCacheResult; otherwise they come back empty. The
 * center point and plane pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.CrossProfileAnalyzers
{
    public class RestrictionProfile : Profile
    {
        double _RestrictionDistance;
        CurvedAxis _RestrictionLine;
        Profile orginalProfile;
        /// <summary>
        /// line_cm and dist_cm must both be in centimetres to match the point coordinates they are
        /// compared with.
        /// </summary>
        public RestrictionProfile(CurvedAxis line_cm, double dist_cm, Profile profile)
        {
            _RestrictionLine = line_cm;
            _RestrictionDistance = dist_cm;
            orginalProfile = profile;
        }

        public IEnumerable<DatabaseRecord> GetFullProfilePoints(bool bIgnoreRejectedDeletedAndFiltered = false)
        {
            // A point exactly at the limit distance is kept, since the test is <=. The filter is
            // lazy and runs again on every enumeration.
            return orginalProfile.GetFullProfilePoints(bIgnoreRejectedDeletedAndFiltered).Where(x => { return Math.Abs(_RestrictionLine.findNearestAlong(x.ToEVector3D_m() * 100).alongPoint.horizontalDistance(x.ToEVector3D_m() * 100)) <= _RestrictionDistance; });
        }

        public IEnumerable<EVector3D> GetSimpleProfilePoints_cm()
        {
            return  orginalProfile.GetSimpleProfilePoints_cm().Where(x => { return Math.Abs(_RestrictionLine.findNearestAlong(x).alongPoint.horizontalDistance(x)) <= _RestrictionDistance; }) .Select(x => { return x; });
        }

        public IEnumerable<EVector3D> GetSimpleProfilePortPoints_cm()
        {
            if(orginalProfile is global::NaviModel.Profiles.ScanProfileCacheResult)
                return (orginalProfile as global::NaviModel.Profiles.ScanProfileCacheResult).GetPortPoints_cm().Where(x => { return Math.Abs(_RestrictionLine.findNearestAlong(x).alongPoint.horizontalDistance(x)) <= _RestrictionDistance; }).Select(x => { return x; });
            return new List<EVector3D>();
        }

        public IEnumerable<EVector3D> GetSimpleProfileStarboardPoints_cm()
        {
            if (orginalProfile is global::NaviModel.Profiles.ScanProfileCacheResult)
                return (orginalProfile as global::NaviModel.Profiles.ScanProfileCacheResult).GetstarboardPoints_cm().Where(x => { return Math.Abs(_RestrictionLine.findNearestAlong(x).alongPoint.horizontalDistance(x)) <= _RestrictionDistance; }).Select(x => { return x; });
            return new List<EVector3D>();
        }

        public EVector3D GetProfileCenterPoint_cm()
        {
            return orginalProfile.GetProfileCenterPoint_cm();
        }

        public EPlane GetProfileCenterPlane_cm()
        {
            return orginalProfile.GetProfileCenterPlane_cm();
        }
    }
}
