/*
 * Declares the contracts for cross-section profiles and the sets that hold them. A Profile yields
 * its points and its centre point and plane in centimetres. A ProfileSet pages, selects, restricts
 * and labels its profiles.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.CrossProfileAnalyzers
{
    public interface Profile
    {
        IEnumerable<DatabaseRecord> GetFullProfilePoints(bool bIgnoreRejectedDeletedAndFiltered = false);
        IEnumerable<EVector3D> GetSimpleProfilePoints_cm();
        EVector3D GetProfileCenterPoint_cm();
        EPlane GetProfileCenterPlane_cm();
    }

    public interface ProfileSet
    {
        /// <summary>
        /// nStart and count pick the window of profiles returned for preview.
        /// </summary>
        IEnumerable<Profile> GetPreviewProfiles(int nStart, int count);
        IEnumerable<Profile> GetSelectedProfiles();
        int Count();
        void SetRestriction(List<EVector3D> list, double dist);
        void ResetRestriction();
        string GetLabel();
        int GetIndexForProfileAroundCameraTarget();
        string GetGUID();
        EProfile GetProfile();
    }

}
