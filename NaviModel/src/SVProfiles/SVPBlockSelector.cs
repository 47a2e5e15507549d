/*
 * Finds the survey blocks whose raw points lie along a polyline and links each block to the
 * selected profiles that the data sources tie to it. Each segment becomes a rectangle, and every
 * survey is queried for raw points inside it. Those points are folded into SVPBlockNM objects in a
 * dictionary keyed by source ID, which is rebuilt on each call. Once all points are in, the blocks
 * get their linked profiles and are returned sorted by distance from the line's start.
 */
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.MGeometry;
using Alvetro.SVProfiles;

namespace NaviModel.SVProfiles
{
    public class SVPBlockSelector : ISVPBlockSelector
    {
        private List<DBSurvey> _surveyList = new List<DBSurvey>();
        private List<ISVPDataSource> _dataSourceList = new List<ISVPDataSource>();
        private SortedDictionary<int, ISVPBlock> _blockSelectorBlocks = new SortedDictionary<int, ISVPBlock>();
        private List<NMSVProfile> _svProfilesSelectedForProcessingList = new List<NMSVProfile>();

        /// <summary>
        /// The caller's lists are copied into the selector's own lists, and only the survey list
        /// can be replaced later, through UpdateSurveyList.
        /// </summary>
        public SVPBlockSelector(List<ISVPDataSource> dataSourceList, List<DBSurvey> surveyList, List<NMSVProfile> svProfilesSelectedForProcessingList)
        {
            _dataSourceList.AddRange(dataSourceList);
            _surveyList.AddRange(surveyList);
            _svProfilesSelectedForProcessingList.AddRange(svProfilesSelectedForProcessingList);
        }

        public void UpdateSurveyList(List<DBSurvey> surveyList)
        {
            _surveyList.Clear();
            _surveyList.AddRange(surveyList);
        }

        public List<ISVPBlock> SelectBlocksFromProfileLine(List<EVector3D> linePoints, double lineWidth_m)
        {
            List<ISVPBlock> emptyResult = new List<ISVPBlock>();
            int pointCount = linePoints.Count;
            // This returns before the dictionary is cleared, so the blocks from the previous call
            // are kept.
            if (pointCount < 2)
                return emptyResult;

            List<ERect> segmentRects = new List<ERect>();
            for (int i = 0; i < pointCount - 1; i++)
            {
                EVector2D segmentStart = linePoints[i].to2D();
                EVector2D segmentVector = linePoints[i + 1].to2D() - segmentStart;
                // The rectangle is centred on the segment midpoint, is as long as the segment, is
                // turned by the segment's angle in degrees and is lineWidth_m times 100 wide.
                // Example: the points (0,0) and (10,0) give a centre of (5,0) and a length of 10.
                ERect rect = new ERect(segmentStart + segmentVector * 0.5, segmentVector.Length, lineWidth_m * 100d, segmentVector.anglexDEG());
                segmentRects.Add(rect);
            }

            _blockSelectorBlocks.Clear();
            foreach (DBSurvey survey in _surveyList)
            {
                foreach (ERect rect in segmentRects)
                {
                    // Neighbouring rectangles can overlap, so the same point may arrive twice,
                    // which leaves the block's ranges as they were.
                    foreach (DatabaseRecord rawPoint in survey.GetRawPoints(rect))
                    {
                        rawPointInfo rawPointInfo = survey.tree.db.getRawPointInfo(rawPoint);
                        BuildBlockSelectDataStructure(survey, rawPoint, rawPointInfo);
                    }
                }
            }

            UpdateSvprofileForSelectedBlocks(_blockSelectorBlocks, _svProfilesSelectedForProcessingList);
            return GetBlockSelectDataStructureSorted(linePoints);
        }

        private void UpdateSvprofileForSelectedBlocks(SortedDictionary<int, ISVPBlock> blockSelectorBlocks, List<NMSVProfile> svProfilesSelectedForProcessingList)
        {
            foreach (KeyValuePair<int, ISVPBlock> entry in blockSelectorBlocks)
            {
                int blockId = entry.Value.ID;
                List<NMSVProfile> linkedProfiles = GetSvProfilesForSurveyBlockId(_dataSourceList, svProfilesSelectedForProcessingList, blockId);
                entry.Value.UpdateLinkedSVProfiles(linkedProfiles.Select(p => (object)p).ToList());
            }
        }

        /// <summary>
        /// Joins the profile IDs from every data source, with the set removing IDs that several
        /// sources report, and keeps the selected profiles in their own order.
        /// </summary>
        private List<NMSVProfile> GetSvProfilesForSurveyBlockId(List<ISVPDataSource> dataSourceList, List<NMSVProfile> svProfilesSelectedForProcessingList, int fileId)
        {
            HashSet<int> linkedIds = new HashSet<int>();
            foreach (ISVPDataSource dataSource in dataSourceList)
            {
                foreach (int profileId in dataSource.GetLinkedProfileIDList(fileId))
                    linkedIds.Add(profileId);
            }

            return svProfilesSelectedForProcessingList.Where(p => linkedIds.Contains(p.GetId())).ToList();
        }

        private List<ISVPBlock> GetBlockSelectDataStructureSorted(List<EVector3D> linePoints)
        {
            EVector2D startPoint2D = linePoints.First().to2D();
            // Squared distances keep the order of true distances. Example: block centres 3 and 5
            // units away sort by 9 and 25, and equal distances fall back to ascending ID.
            return _blockSelectorBlocks.Values
                .OrderBy(block => startPoint2D.SquaredDistance(block.BeamsInProfileBoundingBox.Center.to2D()))
                .ThenBy(block => block.ID)
                .ToList();
        }

        private void BuildBlockSelectDataStructure(DBSurvey survey, DatabaseRecord rawPoint, rawPointInfo rawPointInfo)
        {
            // The cast to object makes this a reference test that bypasses any == defined on
            // DatabaseRecord.
            if ((object)rawPoint == null)
                return;

            if (_blockSelectorBlocks.TryGetValue(rawPoint.sourceID, out ISVPBlock block))
            {
                block.TryUpdate(rawPoint, rawPointInfo);
                return;
            }

            // The constructor already folds this point into the new block, so no TryUpdate call is
            // needed here.
            block = new SVPBlockNM(survey, rawPoint, rawPointInfo);
            _blockSelectorBlocks.Add(block.ID, block);
        }
    }
}
