/*
 * Finds where survey-file outlines overlap and keeps both the outlines and the overlaps so they
 * can be saved with a project. Outlines are built asynchronously: one perimeter command per survey
 * file runs through an SVTCommandHandler. A completion callback then fills the item list with the
 * non-empty outlines and calls the caller's callback. Overlap areas are built from pairs of those
 * items, either for all pairs or only for pairs that touch a set of new item ids. After loading,
 * OnNotifyProjectLoadInitializeSettings must run to turn saved file ids back into survey files and
 * relink items and areas to the live database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro;
using Alvetro.Common;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;
using Alvetro.Common.DTM;
using Alvetro.Utils;

namespace NaviModel.SVToolbox
{
    public class OverlapFinder : ESerializable
    {
        private NaviModelBaseDB _surveySelected;
        private List<DBSurveyFile> _surveyFileList;
        /// <summary>
        /// Also serves as the lock object for writes made by the command completion callbacks and
        /// by cleanup.
        /// </summary>
        private List<IOverlapItem> _overlapItemList = new List<IOverlapItem>();
        /// <summary>
        /// The full rebuild replaces this list, the id-based rebuild appends to it and cleanup
        /// trims it. Those writes lock on the list itself.
        /// </summary>
        private List<IOverlapArea> _overlapAreaList = new List<IOverlapArea>();
        /// <summary>
        /// Holds the caller callback from the most recent ConstructOutlines or
        /// ConstructAndAppendOutlinesFor call. Whichever completion handler runs invokes it.
        /// </summary>
        private Action<List<object>> _outlinesConstructedAction;
        /// <summary>
        /// File ids kept for saving. They are filled from the constructor's list or from a load,
        /// and resolved back to survey files at project load.
        /// </summary>
        private List<int> _serializeSurveyFileIdList = new List<int>();
        /// <summary>
        /// Scratch value for the serializer. It is set from the id list before saving and read back
        /// as the array length when loading.
        /// </summary>
        private int _serializeSurveyFileIdCount = -1;


        /// <summary>
        /// Leaves no survey selected and an empty file list, so a loaded instance starts from
        /// nothing until project load fills it.
        /// </summary>
        public OverlapFinder()
        {
            _surveySelected = null;
            _surveyFileList = new List<DBSurveyFile>();
        }

        public OverlapFinder(NaviModelBaseDB surveySelected, List<DBSurveyFile> surveyList)
        {
            InitializeSettings(surveySelected, surveyList);
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes to that list show
        /// through SurveyFileList. Each file's id is also appended for saving.
        /// </summary>
        private void InitializeSettings(NaviModelBaseDB surveySelected, List<DBSurveyFile> surveyList)
        {
            _surveySelected = surveySelected;
            _surveyFileList = surveyList;
            foreach (var surveyFile in surveyList)
            {
                _serializeSurveyFileIdList.Add(surveyFile.fileID);
            }
        }

        /// <summary>
        /// Resolves each saved file id to the first child survey file with the same fileID, in
        /// saved order; ids with no match are skipped. It then hands the survey's database to every
        /// item and gives each area a Guid-keyed map of the items so the areas can relink their
        /// references. Dictionary.Add throws if two items share an Id. The method always returns
        /// true.
        /// </summary>
        public bool OnNotifyProjectLoadInitializeSettings(DBSurvey dbSurveyFile)
        {
            _surveySelected = dbSurveyFile.tree.db;

            var nextPossibleSurveyFileList = dbSurveyFile.getChildren<DBSurveyFile>();
            
            foreach (var surveyFileId in _serializeSurveyFileIdList)
            {
                foreach (var nextPossibleSurveyFile in nextPossibleSurveyFileList)
                {
                    if (nextPossibleSurveyFile.fileID == surveyFileId)
                    {
                        _surveyFileList.Add(nextPossibleSurveyFile);
                        break;
                    }
                }
            }
            
            var postProject = new Dictionary<Guid,IOverlapItem>();
            foreach (var overlapItemOld in OverlapItemList)
            {
                overlapItemOld.AssignBaseDb(dbSurveyFile.tree.db);
                postProject.Add(overlapItemOld.Id, overlapItemOld);
            }

            // Areas are relinked only after every item is in the map, since any area may reference
            // any item.
            foreach (var overlapArea in _overlapAreaList)
            {
              overlapArea.AssignOverlapItems(postProject);
            }

            return true;
        }

        public NaviModelBaseDB SurveySelected
        {
            get { return _surveySelected; }
        }

        public List<DBSurveyFile> SurveyFileList
        {
            get { return _surveyFileList; }
        }

        /// <summary>
        /// Queues one SVTFindPerimeterCommand per survey file and runs them all in one handler.
        /// Results arrive later through ConstructOutlinesCompletedAction, which replaces the item
        /// list.
        /// </summary>
        public void ConstructOutlines(Action<List<object>> OutlinesConstructedAction)
        {
            _outlinesConstructedAction = OutlinesConstructedAction;

            var surveyFileListSverige = _surveyFileList.Count;
            var findPerimeterCommandList = new List<SVTAbstractCommand>();
            foreach (var surveyFile in _surveyFileList)
            {
                
                var findPerimeterCommand = new SVTFindPerimeterCommand("Finding perimeter for " + surveyFile.Label, _surveySelected,
                    surveyFile);
                
                findPerimeterCommandList.Add(findPerimeterCommand);
            }

            var commandHandler = new SVTCommandHandler("Finding block perimeters", findPerimeterCommandList,
                ConstructOutlinesCompletedAction);
            commandHandler.Execute();
        }

        /// <summary>
        /// Clears and refills the item list under its lock, keeping only results whose outline has
        /// at least one loop. The caller's callback still receives the full result list, empty
        /// outlines included. Every element must be an SVTFindPerimeterCommandResult, or the cast
        /// in the foreach throws.
        /// </summary>
        private void ConstructOutlinesCompletedAction(bool executedSuccessfully, List<object> resultList)
        {
            lock (_overlapItemList)
            {
                _overlapItemList.Clear();
                foreach (SVTFindPerimeterCommandResult result in resultList)
                {
                    if (result.OverlapItem.Outline.Count != 0)
                        _overlapItemList.Add(result.OverlapItem);
                }
            }

            _outlinesConstructedAction?.Invoke(resultList);
        }

        /// <summary>
        /// Rebuilds every area from scratch over all current items and replaces the stored list.
        /// With n items up to n(n-1)/2 pairs are tested; for example, 4 items give 6. The returned
        /// list is the stored list itself.
        /// </summary>
        public List<IOverlapArea> ConstructOverlapAreas(IOverlapFilter filter, progressCallback cb)
        {
            _overlapAreaList = ConstructOverlapAreas2(_overlapItemList, filter, 0, _overlapItemList.Count, cb);

            return _overlapAreaList;
        }

        private void ConstructOverlapAreas(IOverlapFilter filter, int index, int itemCount, progressCallback cb)
        {
            IProgressIndicator progIndicator = new ProgressIndicator(cb);
            if (cb == null)
                progIndicator = new ProgressIndicatorNullImpl();
            var progessMsg = "Constructing overlap areas.";
            var itemsTotalCount = (double)_overlapItemList.Count;

            var indexNext = index + 1;
            //If we reach last element (break recursion)
            if(indexNext >= itemCount)
            {
                progIndicator.IssueProgress(1d, progessMsg);
                return;
            }             

            //Traverse for [index] with all others in internal overlapItems
            for (int j = index; j < itemCount - 1; j++)
            {
                progIndicator.IssueProgress(index / itemsTotalCount, progessMsg);
                var overlapArea = new OverlapArea(_overlapItemList[index], _overlapItemList[j + 1], filter);

                if (!overlapArea.ValidOverlapFilter || !overlapArea.HasOverlap) continue;
                lock (_overlapAreaList)
                {
                    _overlapAreaList.Add(overlapArea);
                }

            }

            //Recurse next index [index + 1], in overlapItems
            ConstructOverlapAreas(filter, indexNext, itemCount, cb);

        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers affect the finder.
        /// </summary>
        public List<IOverlapItem> OverlapItemList
        {
            get { return _overlapItemList; }
        }

        public int OverlapItemsCount
        {
            get { return _overlapItemList.Count; }
        }

        public int OverlapAreasCount
        {
            get { return _overlapAreaList.Count; }
        }

        public List<IOverlapArea> OverlapAreaList
        {
            get { return _overlapAreaList; }
        }

        /// <summary>
        /// Forwards progress straight to the callback. It is chosen only when a callback is given.
        /// </summary>
        private class ProgressIndicator : IProgressIndicator
        {
            private readonly progressCallback _cb;

            public ProgressIndicator(progressCallback cb)
            {
                _cb = cb;
            }
            public void IssueProgress(double fraction, string msg)
            {
                _cb(fraction, msg);
            }
        }

        /// <summary>
        /// Null object chosen when no callback is given, so the loops can report progress without
        /// null checks.
        /// </summary>
        private class ProgressIndicatorNullImpl : IProgressIndicator
        {
            public void IssueProgress(double fraction, string msg)
            {
            }

        }

        private interface IProgressIndicator
        {
            void IssueProgress(double fraction, string msg);
        }

        /// <summary>
        /// Writes or reads the id count, the id array, the item list and the area list, in this
        /// fixed order. Loading depends on the same order and names. When saving, the count is
        /// first refreshed from the list; when loading, it is read and then sizes the array.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            _serializeSurveyFileIdCount = _serializeSurveyFileIdList.Count;
            
            ser.SerializeInt(ref _serializeSurveyFileIdCount, "SerializeSurveyFileIdCount",
                _serializeSurveyFileIdList.Count);

            if (ser.IsSaving())
            {
                var arrayTmp = _serializeSurveyFileIdList.ToArray();
                ser.SerializeArray(ref arrayTmp, _serializeSurveyFileIdCount, "SerializeSurveyFileIdList");
            }
            else
            {
                // The array is allocated to the count just read, so that count must be read before
                // the array.
                var surveyIdArray = new int[_serializeSurveyFileIdCount];
                ser.SerializeArray(ref surveyIdArray, _serializeSurveyFileIdCount, "SerializeSurveyFileIdList");
                _serializeSurveyFileIdList = new List<int>(_serializeSurveyFileIdCount);

                for (var i = 0; i < _serializeSurveyFileIdCount; i++)
                {
                    _serializeSurveyFileIdList.Add(surveyIdArray[i]);
                }
            }

            SerializeIOverlapItemList(ser);

            SerializeIOverlapAreaList(ser);
        }

        private void SerializeIOverlapItemList(ESerializer ser)
        {
            ser.SerializeList(ref _overlapItemList, "OverlapItemList");
        }

        private void SerializeIOverlapAreaList(ESerializer ser)
        {
            ser.SerializeList(ref _overlapAreaList, "OverlapAreaList");
        }

        /// <summary>
        /// Not supported here. The serializer handles the lists through SerializeIOverlapItemList
        /// and SerializeIOverlapAreaList.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            throw new NotSupportedException("SerializeList(...) is not supported by OverlapFinder.");
        }

        public string GetTypeName()
        {
            return "OverlapFinder";
        }

        /// <summary>
        /// Collects every area between the item at index and each later item below itemCount, then
        /// recurses on index + 1 and appends what that returns. For A, B, C, D this tests AB, AC,
        /// AD, then BC, BD, then CD, and stops once index + 1 reaches itemCount. A pair is kept
        /// only when the filter is valid for it and the outlines overlap. Progress is reported as
        /// index divided by the finder's own item count, and as 1 when recursion ends. With zero or
        /// one item the result is empty.
        /// </summary>
        private List<IOverlapArea> ConstructOverlapAreas2(List<IOverlapItem> overlapItemList, IOverlapFilter filter, int index, int itemCount, progressCallback cb)
        {
            var overlapAreas = new List<IOverlapArea>();

            IProgressIndicator progIndicator = new ProgressIndicator(cb);
            if (cb == null)
                progIndicator = new ProgressIndicatorNullImpl();
            var progessMsg = "Constructing overlap areas.";
            var itemsTotalCount = (double)_overlapItemList.Count;

            var indexNext = index + 1;
            //If we reach last element (break recursion)
            if (indexNext >= itemCount)
            {
                progIndicator.IssueProgress(1d, progessMsg);
                return overlapAreas;
            }

            //Traverse for [index] with all others in internal overlapItems
            for (var j = index; j < itemCount - 1; j++)
            {
                progIndicator.IssueProgress(index / itemsTotalCount, progessMsg);
                
                var overlapArea = new OverlapArea(overlapItemList[index], overlapItemList[j + 1], filter);

                if (!overlapArea.ValidOverlapFilter || !overlapArea.HasOverlap) continue;
                overlapAreas.Add(overlapArea);
            }

            //Recurse next index [index + 1], in overlapItems
            overlapAreas.AddRange(ConstructOverlapAreas2(overlapItemList, filter, indexNext, itemCount, cb));

            return overlapAreas;
        }

        /// <summary>
        /// This constructs the overlap areas among the items whose ids are in newItemGuidList, and between
        /// each of those and the remaining (existing) items. Overlaps among the existing items are not rebuilt.
        ///     i 
        /// dx  ^[AB][AC][AD]....................[BC][BD]....[CD][BE][CE][DE]_ _ _ _
        ///     |[ ][AC][AD].
        ///     |[ ][ ][AD].
        ///     |[ ][ ][ ] .
        ///   
        /// *   |[ ][ ][ ] .
        ///     |[ ][ ][ ] .
        ///     |[ ][ ][ ] .
        ///     |[ ][ ][ ] .
        /// dy  |[--------------------------]............[BE][CE][DE]_ _ _ _
        ///     : j left to right --->
        /// 
        /// By iterating over j, the construction with the existing set of outlines can be avoided.
        /// </summary>
        public List<IOverlapArea> ConstructOverlapAreas(IOverlapFilter overlapFilter, progressCallback cb,
            List<Guid> newItemGuidList)
        {
            // With no items there is nothing to pair, and the stored area list is left unchanged.
            if (_overlapItemList.Count < 1)
            {
                return new List<IOverlapArea>();
            }

            IProgressIndicator progIndicator = new ProgressIndicator(cb);
            if (cb == null)
                progIndicator = new ProgressIndicatorNullImpl();

            // The Guid set makes the membership tests below constant time and absorbs duplicate
            // ids.
            var newItemGuidSet = new HashSet<Guid>(newItemGuidList);
            //1th indices
            var listIndicesOld = _overlapItemList
                .Select((item, index) => new { Id = item.Id, Index = index })
                .Where(indexed => !newItemGuidSet.Contains(indexed.Id))
                .Select(indexed => indexed.Index)
                .ToList();
            // newItemList receives the items whose ids are not in the given set, in their list
            // order.
            var newItemList = new List<IOverlapItem>();
            foreach (var itemIndex in listIndicesOld)
            {
                newItemList.Add(_overlapItemList[itemIndex]);
            }

            //2th
            var oldItemList = (from item in _overlapItemList
                               select item
                          into olditem
                               where newItemGuidSet.Contains(olditem.Id)
                               select olditem).ToList();

            // oldItemList, built just above, holds the items whose ids are in the set. Progress is
            // a percentage per tested pair: with 3 items outside the set and 2 inside, each pair
            // adds 100 / 6 ≈ 16.7 and the last pair reports 100.
            var progressPct = 100d / (newItemList.Count * oldItemList.Count);
            const string progMsg = "Constructing overlaps.";

            // Pairs inside the set come first, from ConstructOverlapAreas2, which reports its own
            // 0-to-1 fractions through the same callback. For A, B, C outside and D, E inside,
            // this gives DE, and the loop below adds AD, AE, BD, BE, CD and CE; AB, AC and BC are
            // not rebuilt.
            var overlapAreas = ConstructOverlapAreas2(oldItemList, overlapFilter, 0, oldItemList.Count, cb);
            var overlapCount = 1;
            foreach (var newListItem in newItemList)
            {
                foreach (var oldListItem in oldItemList)
                {
                    var overlapArea = new OverlapArea(newListItem, oldListItem, overlapFilter);

                    //Check if overlap criteria is fulfilled   
                    if (overlapArea.ValidOverlapFilter && overlapArea.HasOverlap)
                    {
                        overlapAreas.Add(overlapArea);
                    }

                    //Report to outside observer
                    progIndicator.IssueProgress(progressPct * overlapCount, progMsg);
                    overlapCount++;
                }
            }
            

            // Results are appended to the stored areas under their lock rather than replacing
            // them, and the same results are returned to the caller.
            if (overlapAreas.Count > 0)
            {
                lock (_overlapAreaList)
                {
                    _overlapAreaList.AddRange(overlapAreas);
                }
            }
            return overlapAreas;
        }
        

        /// <summary>
        /// Builds the outlines for the given survey files and appends them, replacing existing items
        /// (and their overlap areas) that have the same label.
        /// </summary>
        /// <param name="surveyFileList2Add"></param>
        /// <param name="filterSelected"></param>
        /// <param name="outlinesConstructedAction"></param>
        public void ConstructAndAppendOutlinesFor(List<DBSurveyFile> surveyFileList2Add, NMFilterSettings filterSelected,
            Action<List<object>> outlinesConstructedAction)
        {
            int itemsRemovedCount, areasRemovedCount;
            // Cleanup runs before the new commands start, so old items with a matching label, and
            // every area that used them, are gone before their replacements arrive.
            PerformCleanupOverlapItemsAndAresToBeReplaced(surveyFileList2Add, out itemsRemovedCount, out areasRemovedCount);
            //All areas are replaced, that contains an Item with ID, that has now been
            //changed due to refitting. 

            _outlinesConstructedAction = outlinesConstructedAction;
            var surveyFileListSverige = _surveyFileList.Count;
            var findPerimeterCommandList = new List<SVTAbstractCommand>();
            // Only the given files get perimeter commands, and existing items stay as they are. No
            // areas are built here; the new items carry fresh Ids that the Guid-list overload of
            // ConstructOverlapAreas can pair with the rest.
            foreach (var surveyFile in surveyFileList2Add)
            {

                var findPerimeterCommand = new SVTFindPerimeterCommand("Finding perimeter for " + surveyFile.Label, _surveySelected,
                    surveyFile);

                findPerimeterCommandList.Add(findPerimeterCommand);
            }

            var commandHandler = new SVTCommandHandler("Finding block perimeters", findPerimeterCommandList,
                ConstructAndAppendOutlinesForCompletedAction);
            commandHandler.Execute();
        }

        /// <summary>
        /// Removes each item whose Label equals a given file's Label, using a case-sensitive
        /// invariant-culture comparison. It walks backwards so RemoveAt does not shift entries
        /// still to be visited. The removed items' Ids then drive the removal of every area for
        /// which IsItemInOverlap is true. The two locks are taken one after the other, never
        /// nested. An area holding two removed items is counted once, since it is gone after the
        /// first matching id.
        /// </summary>
        private void PerformCleanupOverlapItemsAndAresToBeReplaced(List<DBSurveyFile> surveyFileList2Add, out int itemsRemovedCount, out int areasRemovedCount)
        {
            var refitedSurveyFileNameList = new List<Guid>();
            itemsRemovedCount = 0;

            lock (_overlapItemList)
            {
                //Remove all existing items that have the same Label 
                foreach (var surveyFile in surveyFileList2Add)
                {
                    var idx = _overlapItemList.Count - 1;
                    var fileName = surveyFile.Label;

                    for (var i = idx; i >= 0; i--)
                    {
                        //Compare to filename
                        if (!string.Equals(_overlapItemList[i].Label, fileName, StringComparison.InvariantCulture))
                            continue;
                        refitedSurveyFileNameList.Add(_overlapItemList[i].Id); //For removal of associated overlaps
                        _overlapItemList.RemoveAt(i);
                        itemsRemovedCount++;
                    }
                }
            }
            lock (_overlapAreaList)
            {
                //Remove all existing areas that have a reference to the replaced left/right side sourceId id
                areasRemovedCount = 0;
                foreach (var itemId in refitedSurveyFileNameList)
                {
                    var size = _overlapAreaList.Count - 1;

                    for (var i = size; i >= 0; i--)
                    {
                        if (!_overlapAreaList[i].IsItemInOverlap(itemId))
                            continue;
                        _overlapAreaList.RemoveAt(i);
                        areasRemovedCount++;
                    }
                }
            }
        }

        /// <summary>
        /// When the handler reports failure, neither the items nor the caller's callback are
        /// touched. Otherwise non-empty outlines are appended to the existing items, whereas the
        /// full build clears the list first.
        /// </summary>
        private void ConstructAndAppendOutlinesForCompletedAction(bool executedSuccessfully, List<object> resultList)
        {
            if (!executedSuccessfully)
                return;
            lock (_overlapItemList)
            {
                //Append additional _overlapItems
                foreach (SVTFindPerimeterCommandResult result in resultList)
                {
                    if (result.OverlapItem.Outline.Count != 0)
                        _overlapItemList.Add(result.OverlapItem);
                }
            }

            _outlinesConstructedAction?.Invoke(resultList);
        }
    }
}
