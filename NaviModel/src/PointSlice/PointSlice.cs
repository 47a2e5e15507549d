/*
 * Holds one slice of points taken across a profile plane: the full database records, a list of
 * positions in centimetres, and the plane itself. The constructor fixes all three, and the getters
 * hand them back unchanged. Only GetFullProfilePoints does any work, building a filtered copy when
 * asked.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using NaviModel.CrossProfileAnalyzers;

namespace NaviModel.PointSlice
{
    public class PointSlice : Profile
    {
        /// <summary>
        /// The sequences are stored as references, so later changes to a source collection show
        /// through the getters.
        /// </summary>
        public PointSlice(IEnumerable<DatabaseRecord> fullData, IEnumerable<EVector3D> simpleData_cm, EPlane profilePlane_cm)
        {
            vFullData = fullData;
            vSimpleData_cm = simpleData_cm;
            _profilePlane_cm = profilePlane_cm;
        }

        /// <summary>
        /// Get the full database record for each point in this point slice. Use flags to ignore points that are rejected, deleted or filtered out.
        /// </summary>
        /// <param name="bIgnoreRejectedDeletedAndFiltered"></param>
        /// <returns></returns>
        public IEnumerable<DatabaseRecord> GetFullProfilePoints(bool bIgnoreRejectedDeletedAndFiltered = false)
        {
            if (!bIgnoreRejectedDeletedAndFiltered)
                return vFullData;

            // With the flag set, a new list keeps only records whose IsRejected is false. With it
            // clear, the stored sequence itself is returned.
            var filteredList = new List<DatabaseRecord>();
            foreach (var DBRecord in vFullData)
            {
                if (!DBRecord.IsRejected)
                    filteredList.Add(DBRecord);
            }
            return filteredList;
        }


        public IEnumerable<EVector3D> GetSimpleProfilePoints_cm()
        {
            return vSimpleData_cm;
        }

        public EVector3D GetProfileCenterPoint_cm()
        {
            return _profilePlane_cm.m_P;
        }

        public EPlane GetProfileCenterPlane_cm()
        {
            return _profilePlane_cm;
        }

        IEnumerable<DatabaseRecord> vFullData;
        IEnumerable<EVector3D> vSimpleData_cm;
        EPlane _profilePlane_cm;
    }
}
