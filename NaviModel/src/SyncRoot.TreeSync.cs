/*
 * Compares the Master project XML with the Remote project's selectable tree and brings the Remote
 * tree in line with it. CommonSelectablesBetweenRemoteAndMasterDiffer decides whether a resync is
 * needed. It checks for GUIDs missing on Remote, revision numbers that differ, and Remote subtrees
 * with fewer descendants than Master. SyncProcedure then syncs the model manager, the NaviPac
 * connection, the vehicle manager and the remaining managers through SyncManager, which either
 * loads a missing node from XML or recurses through a matched node's children. Every path first
 * consults the shared preventResyncSelectables roots and raises preventUpdateRevision. Calls that
 * touch the DataModel are marshalled to the UI thread through MF_Invoke.
 */
#define M_DIAGNOSTICS_DISABLED

using System.Collections.Concurrent;
using System.Collections.Generic;
using Alvetro.Common.Model;
using Alvetro.Utils;
using JaldaZa;
using NaviModel.Vehicles;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DataIO;
using NaviModel;
using IxbeLia.Dto;

namespace NaviModel
{
    public partial class SyncRoot : ENMSelectable
    {
        /// <summary>
        /// Returns true at the first Master GUID needing a resync. That is a GUID missing on Remote
        /// and not on the prevention list, a differing revision number for a non-supervisor, or a
        /// Remote subtree with fewer descendants than Master lists under CHILDREN. Returns false
        /// when every GUID passes or none remain after filtering.
        /// </summary>
        private bool CommonSelectablesBetweenRemoteAndMasterDiffer(Dictionary<string, SelectablesInfo> projectSelectables, List<XElement> masterElementGuids)
        {
            // Removes entries from the caller's list in place, so the list is shorter after this
            // call returns.
            RemoveGuidsThatNoNeedToCompare(masterElementGuids);
            foreach (var xElementGuid in masterElementGuids)
            {
                if (xElementGuid == null)
                    continue;
                var guid = xElementGuid.Value;

                SelectablesInfo selInfo = null;
                bool alreadyTested = false;
                // alreadyTested is not read afterwards in this method; only selInfo decides the
                // outcome.
                GetSelectableInfoByGuid(guid, projectSelectables, ref selInfo, ref alreadyTested);
                if (selInfo == null)
                {
                    var doNotResync = false;
                    // Each prevention root is searched recursively, and the flag is only ever set
                    // to true, so one match across all roots is enough to skip this GUID.
                    foreach (var sel in preventResyncSelectables)
                    {
                        CheckIfReSync(guid, ref doNotResync, sel); // prevent some selectables to determine that for some reason Master and Remote are not in sync
                    }

                    if (doNotResync)
                    {
                        WriteInDiagnostics(
                            $"Selectable with GUID: {guid} is part of the prevention syncing list so no need to be checked if it differs from Master.");
                        // A GUID on the prevention list is skipped, and the check goes on with
                        // the GUIDs later in the list.
                        continue;
                    }

                    WriteInDiagnostics(
                        $"Selectable with GUID: {guid} couldn't be retrieved from Remote which means that either it has been deleted on Remote or for some reason never been created so we need to sync it.");
                    return true;
                }

                // The GUID's parent is the selectable's own element, which holds its File or
                // DBFile, RevisionNumber and CHILDREN nodes.
                var parent = xElementGuid.Parent;
                string filename = parent?.Element("File")?.Value;
                if (string.IsNullOrEmpty(filename))
                    filename = parent?.Element("DBFile")?.Value;

                // Both an empty name and the "$NULL" marker mean the selectable has no file, so
                // the blacklist test runs only for real file names.
                if (!(string.IsNullOrEmpty(filename) ||
                    filename == "$NULL"))
                {
                    // An item whose file name hits the blacklist is skipped, and the comparison
                    // goes on with the next item.
                    if (FileUtils.FilterBlacklistsWord(filename))
                        continue;
                }

                // A missing or non-numeric RevisionNumber reads as 0, so it matches a Remote
                // revision of 0.
                var revisionNumber = GetRevisionNumber(parent);
                // Descendants collects every GUID below the first CHILDREN node, grandchildren
                // included, which is why it is compared with a recursive count below.
                var shouldSyncChildren = parent?.Descendants("CHILDREN")?.FirstOrDefault()?.Descendants("GUID")?.ToList();

                // A supervisor never triggers a resync on revision mismatch, but still falls
                // through to the child count check.
                if (revisionNumber != selInfo.revisionNumber &&
                    !IsSupervisor())
                {
                    WriteInDiagnostics(
                        $"Selectable {selInfo.name} with GUID: {selInfo.type} has different revision number from Master so it has to be synced again. Master revision nr: {revisionNumber} vs Remote revision nr: {selInfo.revisionNumber}");
                    return true;
                }

                // Example: a Remote node with 2 children, one of which has 3 children of its own,
                // gives childrenCount 5. Master listing 6 GUIDs under CHILDREN makes 5 < 6 true.
                // With no CHILDREN node the count is null and the lifted comparison is false.
                int childrenCount = 0;
                CollectAllChildren(selInfo, ref childrenCount);
                if (childrenCount < shouldSyncChildren?.Count())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds the direct children count and then recurses into each child, so the total covers
        /// all descendants but not the node itself.
        /// </summary>
        private void CollectAllChildren(SelectablesInfo selInfo, ref int childrenAmount)
        {
            childrenAmount += selInfo.children.Count();
            foreach (var selectablesInfo in selInfo.children)
                CollectAllChildren(selectablesInfo.Value, ref childrenAmount);
        }

        /// <summary>
        /// Depth-first search for missingGUID below selectableToCheck. It stops descending once the
        /// node itself matches. A null root leaves the flag unchanged, and the flag is never reset,
        /// so callers can accumulate over several roots.
        /// </summary>
        private void CheckIfReSync(string missingGUID, ref bool doNotResync, SelectablesInfo selectableToCheck)
        {
            if (selectableToCheck == null)
                return;

            if (selectableToCheck.Guid == missingGUID)
                doNotResync = true;
            else
                foreach (var children in selectableToCheck.children.Values)
                    CheckIfReSync(missingGUID, ref doNotResync, children);
        }

        /// <summary>
        /// Collects GUID elements into the bag in post-order, with children before their parent,
        /// plus the GUIDs found in external waypoint and route files. An element's GUID is the
        /// first GUID descendant in document order, and elements without one add nothing of their
        /// own.
        /// </summary>
        private static void GetAllCorrectMasterGuids(ConcurrentBag<XElement> masterElementGuids, List<XElement> elements)
        {
            // recurse over master elements and collect all correct selectables
            if (elements != null)
            {
                foreach (var projectSelectableMasterElement in elements)
                {
                    var extRefs = GetPossibleRelativePathForAFile(projectSelectableMasterElement);
                    CheckExternalReferences(extRefs, masterElementGuids);

                    // Only the first CHILDREN node in document order is followed; its direct child
                    // elements become the next recursion level.
                    var children = projectSelectableMasterElement?.Descendants("CHILDREN")
                        ?.FirstOrDefault()
                        ?.Elements().ToList();

                    var masterElementGuid = projectSelectableMasterElement?.Descendants("GUID")?.FirstOrDefault();
                    if (masterElementGuid != null)
                    {
                        if (children == null)
                        {
                            masterElementGuids.Add(masterElementGuid);
                        }
                        else
                        {
                            // Recursing before adding keeps the post-order, so a parent's GUID
                            // lands after all of its descendants'.
                            GetAllCorrectMasterGuids(masterElementGuids, children);
                            masterElementGuids.Add(masterElementGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each referenced path whose extension contains "wp" or "rl", reads the file relative
        /// to the project path for services. It adds the GUID sibling of every RevisionNumber
        /// element found in it.
        /// </summary>
        public static void CheckExternalReferences(List<string> externalReferences,
            ConcurrentBag<XElement> masterElementGuids)
        {
            foreach (var extRef in externalReferences)
            {
                var currentExtension = Path.GetExtension(extRef);
                // Path.GetExtension returns an empty string for a path with no extension, which
                // contains neither marker, so such paths are skipped.
                if (!currentExtension.Contains("wp") && !currentExtension.Contains("rl"))
                    continue;
                //external for waypoint and routes
                var doc = ReadXMLFile(Path.Combine(
                    GetProjectPathForServices(), extRef));

                // ReadXMLFile returns null on a read failure, so an unreadable file contributes
                // nothing.
                var extRefRevNrs = doc?.Descendants("RevisionNumber").ToList();
                if (extRefRevNrs != null)
                {
                    foreach (XElement extRefRevNr in extRefRevNrs)
                    {
                        var extRefGuid = extRefRevNr.Parent.Element("GUID");
                        if (extRefGuid != null) masterElementGuids.Add(extRefGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Drops, in place, GUIDs whose owner is the project, the NaviPac connection, the vehicle
        /// manager or a sensor, plus qualifying DBSurvey entries.
        /// </summary>
        public static void RemoveGuidsThatNoNeedToCompare(List<XElement> masterElementGuidsElement)
        {
            for (int i = 0; i < masterElementGuidsElement.Count; i++)
            {
                var parentName = masterElementGuidsElement[i]?.Parent?.Name.ToString();
                if (parentName == "PROJECT" || parentName == NaviPacConnectionNode.s_GetTypeName() ||
                    parentName == VehicleManager.s_GetTypeName() ||
                    parentName == EUSensor.s_GetTypeName())
                {
                    // Decrementing i after RemoveAt makes the loop re-examine the element that
                    // shifted into slot i. Example: [A under PROJECT, B] removes A at i = 0, i
                    // becomes -1 and then 0, and B is checked.
                    masterElementGuidsElement.RemoveAt(i);
                    i--;
                    continue;
                }

                if (parentName == DBSurvey.s_GetTypeName())
                {
                    string dbFileName = masterElementGuidsElement[i]?.Parent?.Descendants("DBFile")?.FirstOrDefault()
                        ?.Value;
                    // A DBSurvey is dropped only when it names a DB file, that name is not "NULL",
                    // and FileIsOnNetworkOrNotRelative returns false for it.
                    if (!string.IsNullOrEmpty(dbFileName) && dbFileName != "NULL" && !FileIsOnNetworkOrNotRelative(dbFileName))
                    {
                        masterElementGuidsElement.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Runs ModelManager first, then the NaviPac and vehicle manager nodes, then every other
        /// manager; SyncAllManagerNodes skips the types handled earlier. An exception here ends the
        /// remaining steps and is written to the crash log.
        /// </summary>
        private void SyncProcedure(Dictionary<string, SelectablesInfo> projectSelectables)
        {
            try
            {
                var syncManager = CurrentMasterProjectFile.Root?.Descendants("ModelManager")?.FirstOrDefault();
                if (syncManager != null)
                {
                    WriteInDiagnostics("Synchronnizing Model manger");
                    SyncManager(syncManager, projectSelectables);
                }

                WriteInDiagnostics("Synchronizing NaviPac objects");
                SyncNavipacObjects(projectSelectables);

                WriteInDiagnostics("Synchronizing NaviScan objects");
                SyncNaviscanObjects(projectSelectables);
                
                WriteInDiagnostics("Synchronizing all other managers");
                SyncAllManagerNodes(projectSelectables);
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine(e.ToString());
            }
        }

        /// <summary>
        /// Each path gets its own lock object from fileLockers, so reads of the same file are
        /// serialized while different files can be read in parallel.
        /// </summary>
        public static XDocument ReadXMLFile(String filepath)
        {
            lock (fileLockers.GetOrAdd(filepath, x => new object()))
            {

                try
                {
                    using (var sr = new StreamReader(filepath))
                    {
                        return XDocument.Load(sr);
                    }
                }
                catch (Exception e)
                {
                    // On failure the diagnostic is posted asynchronously to the UI thread and the
                    // caller gets null.
                    GlobalSingleton.MF_BeginInvoke(() =>
                    {
                        GlobalSingleton.DataModel.GetSyncRoot(false)?.WriteInDiagnostics(string.Format("Failed to read xml file: {0}\n{1}", filepath, e));
                    });
                    return null;
                }
            }
        }

        /// <summary>
        /// Asks the user which Master selectables should sync visibility. It enables syncing over
        /// the whole ordered manager tree and then disables it on every unchosen selectable. A
        /// cancelled prompt (null) changes nothing.
        /// </summary>
        public static void onSyncVisibility()
        {
            var managerElements = GetManagerElements(CurrentMasterProjectFile);
            if (managerElements == null)
                return;

            List<ENMSelectable> masterSelectables = new List<ENMSelectable>();
            GetAllSyncSelectables(managerElements, masterSelectables);
            var sels = GlobalSingleton.DataModel.getSelectablesFromUser<ENMSelectable>("Sync visibility with the Master", null, sel => sel.vs.EModel.syncVisibility, masterSelectables);
            if (sels == null)
                return;
            // Holds the Master selectables the user left unchosen.
            var nonSels = masterSelectables.Except(sels).ToList();

            List<ENMSelectable> orderedSelectables = new List<ENMSelectable>();
            // For the NaviPac connection manager only its direct children's subtrees are added,
            // not the manager itself. Other managers found by GUID contribute themselves and all
            // their descendants.
            foreach (var ele in managerElements)
            {
                var guid = GetElementGuid(ele);
                var managerSelByGuid = GlobalSingleton.DataModel.GetSelectableByGUID(guid);
                if (ele.Name.ToString().Contains(NaviPacConnectionNode.s_GetTypeName()))
                {
                    var navisuiteConnChildren = ele.Descendants("CHILDREN").FirstOrDefault()?.Elements().ToList();
                    if (navisuiteConnChildren != null)
                    {
                        foreach (var child in navisuiteConnChildren)
                        {
                            var childGuid = GetElementGuid(child);
                            var selByGuid = GlobalSingleton.DataModel.GetSelectableByGUID(childGuid);
                            if (selByGuid != null)
                            {
                                GetOrderedSelectablesFromSelectable(selByGuid, orderedSelectables);
                            }
                        }
                    }
                }
                else if (managerSelByGuid != null)
                {
                    GetOrderedSelectablesFromSelectable(managerSelByGuid, orderedSelectables);
                }
            }

            foreach (var ordSelectable in orderedSelectables)
            {
                ordSelectable?.EnableSyncVisibility();
            }

            // Disabling runs after enabling, so an unchosen selectable that was also in the
            // ordered list ends up disabled.
            foreach (var nonSel in nonSels)
            {
                nonSel?.DisableSyncVisibility();
            }
        }

        /// <summary>
        /// Pre-order walk: each selectable is added before its children.
        /// </summary>
        private static void GetOrderedSelectablesFromSelectable(ENMSelectable m,
            List<ENMSelectable> orderedSelectables)
        {
            orderedSelectables.Add(m);
            foreach (ENMSelectable child in m.m_Children)
            {
                GetOrderedSelectablesFromSelectable(child, orderedSelectables);
            }
        }

        /// <summary>
        /// Post-order walk over the Master elements, like GetAllCorrectMasterGuids, resolving each
        /// element to its live selectable.
        /// </summary>
        private static void GetAllSyncSelectables(List<XElement> managers, List<ENMSelectable> masterSelectables)
        {
            foreach (var ele in managers)
            {
                var children = ele?.Descendants("CHILDREN")?.FirstOrDefault()?.Elements()?.ToList();
                if (children == null)
                {
                    FindAndAddSelectable(masterSelectables, ele);
                }
                else
                {
                    GetAllSyncSelectables(children, masterSelectables);
                    FindAndAddSelectable(masterSelectables, ele);
                }
            }
        }

        /// <summary>
        /// Elements without a GUID are skipped. The lookup runs synchronously on the UI thread, and
        /// only selectables found there are added.
        /// </summary>
        private static void FindAndAddSelectable(List<ENMSelectable> masterSelectables, XElement ele)
        {
            var guidEl = ele?.Descendants("GUID")?.FirstOrDefault();
            if (guidEl == null) return;
            var selectableGuid = ele?.Descendants("GUID")?.FirstOrDefault()?.Value;
            ENMSelectable sel = null;
            GlobalSingleton.MF_Invoke(() =>
            {
                sel = GlobalSingleton.DataModel.GetSelectableByGUID(selectableGuid);
            });
            
            if (sel != null) masterSelectables.Add(sel);
        }

        private void SyncNavipacObjects(Dictionary<string, SelectablesInfo> projectSelectables)
        {
            var navisuiteConnType = NaviPacConnectionNode.s_GetTypeName();
            SyncNavisuitNode(navisuiteConnType, projectSelectables);
        }

        private void SyncNaviscanObjects(Dictionary<string, SelectablesInfo> projectSelectables)
        {
            var navisuiteConnType = VehicleManager.s_GetTypeName();
            SyncNavisuitNode(navisuiteConnType, projectSelectables);
        }

        /// <summary>
        /// Finds the first Master element named nodeName and matches each of its direct children on
        /// Remote, first by GUID and then by type plus name. Matched children are synced through
        /// SyncManager, and unmatched ones are skipped.
        /// </summary>
        private void SyncNavisuitNode(string nodeName, Dictionary<string, SelectablesInfo> projectSelectables)
        {
            var navisuiteConnection = CurrentMasterProjectFile
                ?.Descendants(nodeName)
                ?.FirstOrDefault();

            if (navisuiteConnection == null)
            {
                WriteInDiagnostics("NaviSuite connection object was null so it is not going to be synchronized");
                return;
            }

            // The flag is raised before any loading and is not reset in this method.
            preventUpdateRevision = true;

            var navisuiteChildren = navisuiteConnection
                .Descendants("CHILDREN")
                ?.FirstOrDefault()
                ?.Elements().ToList();
            WriteInDiagnostics(
                "Got all NaviPac connection children and we shoud check if they exist on remote project tree either by GUID or by name");
            if (navisuiteChildren == null)
                return;
            foreach (var navisuiteChild in navisuiteChildren)
            {
                Guid guid = GetElementGuid(navisuiteChild);
                string elementName = "";
                SelectablesInfo correspondingSelectable = null;
                bool alreadyTested = false;
                GetSelectableInfoByGuid(guid.ToString(), projectSelectables, ref correspondingSelectable,
                    ref alreadyTested);
                if (correspondingSelectable == null)
                {
                    var type = navisuiteChild?.Name.ToString();
                    elementName = navisuiteChild?.Descendants("NAME")?.FirstOrDefault()?.Value;
                    List<SelectablesInfo> correspondingSelectables = new List<SelectablesInfo>();
                    GetSelectableInfoByType(type, projectSelectables, correspondingSelectables);
                    if (correspondingSelectables == null)
                        continue;

                    // The first Remote selectable of the same type and name wins. It takes
                    // Master's GUID on both the live object and its info, synchronously, so the
                    // GUID lookup inside SyncManager then finds it.
                    foreach (var sel in correspondingSelectables)
                    {
                        if (sel.name == elementName)
                        {
                            correspondingSelectable = sel;

                            GlobalSingleton.MF_Invoke(() =>
                            {
                                var navipacObject = GlobalSingleton.DataModel.GetSelectableByGUID(sel.Guid);

                                if (navipacObject == null)
                                    return;

                                navipacObject.SetGUID(guid);
                                sel.SetGUID(guid);
                            });

                            break;
                        }
                    }
                }

                if (correspondingSelectable != null)
                {
                    WriteInDiagnostics("We found child so we are going to synchronize it using SyncManager method.");
                    SyncManager(navisuiteChild, projectSelectables);
                }
            }
        }

        /// <summary>
        /// Skips the types synced earlier by SyncProcedure. Each manager's exception is caught
        /// separately, so one failing manager does not stop the rest.
        /// </summary>
        private void SyncAllManagerNodes(Dictionary<string, SelectablesInfo> projectSelectables)
        {
            var managerElements = GetManagerElements(CurrentMasterProjectFile);
            if (managerElements == null)
                return;

            preventUpdateRevision = true;

            foreach (var managerElement in managerElements)
            {
                if (managerElement.Name.ToString().Contains(NaviPacConnectionNode.s_GetTypeName()) ||
                    managerElement.Name.ToString().Contains("ModelManager") ||
                    managerElement.Name.ToString().Contains(VehicleManager.s_GetTypeName()) ||
                    managerElement.Name.ToString().Contains(EUSensor.s_GetTypeName()))
                {
                    continue;
                }
                try
                {
                    SyncManager(managerElement, projectSelectables);
                }
                catch (Exception e)
                {
                    ECrashLog.writeLogLine(
                        "Failed to SyncElement with this message: " +
                        e.ToString());
                }
            }
        }

        /// <summary>
        /// Does nothing without the remote service or for GUIDs under the prevention roots.
        /// Otherwise it either loads a manager that Remote lacks or syncs the matched manager
        /// recursively.
        /// </summary>
        private void SyncManager(XElement xElement, Dictionary<string, SelectablesInfo> projectSelectables)
        {
            if (xElement == null)
                return;
            if (!UsesRemoteService())
                return;

            var guid = GetElementGuid(xElement);
            // Despite its name, guidStr holds the element name, which TryGetManager uses as the
            // type for its fallback lookup.
            var guidStr = xElement?.Name.ToString();
            bool doNotResync = false;
            foreach (var sel in preventResyncSelectables)
            {
                CheckIfReSync(guid.ToString(), ref doNotResync, sel); // prevent some selectables to determine that for some reason Master and Remote are not in sync
            }

            if (doNotResync)
                return;  

            //try getting manager from Remote by Guid declared in xml file from Master
            preventUpdateRevision = true;
            var manager = TryGetManager(guid, guidStr, projectSelectables);

            if (manager == null)
            {
                //it is possible that Master had some additional Managers that Remote does not contain
                //for example: RadarManager, CrewLogBook and so on.
                SyncManagerNotInTree(xElement, projectSelectables);
            }
            else
            {
                //sync that manager and if there is any difference it needs to be solved
                SyncSelectableInTree(xElement, manager, projectSelectables);
            }
        }

        /// <summary>
        /// Looks up the Master GUID first and otherwise falls back to the first Remote selectable
        /// of the given type. In that fallback case it copies the Master GUID onto the live object
        /// and its info. Returns null when neither lookup finds anything.
        /// </summary>
        private static SelectablesInfo TryGetManager(Guid guid, string managerName,
            Dictionary<string, SelectablesInfo> projectSelectables)
        {
            string guidStr = guid.ToString();

            //try getting manager from Remote by Guid declared in xml file from Master
            SelectablesInfo managerToSync = null;
            bool alreadyTested = false;
            GetSelectableInfoByGuid(guidStr, projectSelectables, ref managerToSync, ref alreadyTested);

            if (managerToSync != null)
                return managerToSync;

            //get the first manager of this type if firstly it was not found
            List<SelectablesInfo> managers = new List<SelectablesInfo>();
            GetSelectableInfoByType(managerName, projectSelectables, managers);

            int managersCount = managers.Count;

            if (managersCount > 0)
            {
                managerToSync = managers[0];

                GlobalSingleton.MF_Invoke(() =>
                {
                    var navipacObject = GlobalSingleton.DataModel.GetSelectableByGUID(managerToSync.Guid);

                    if (navipacObject == null)
                        return;

                    navipacObject.SetGUID(guid);
                    managerToSync.SetGUID(guid);
                });
            }

            return managerToSync;
        }

        /// <summary>
        /// Loads the Master element as a new child of the first entry in projectSelectables, which
        /// is expected to be the project.
        /// </summary>
        private void SyncManagerNotInTree(XElement xElement, Dictionary<string, SelectablesInfo> projectSelectables)
        {
            var guid = GetElementGuid(xElement);
            var guidStr = xElement?.Name.ToString();
            var guiName = xElement?.Element("NAME")?.Value;
            guiName = string.IsNullOrWhiteSpace(guiName) ? guidStr : guiName;

            //must be manager that does not exist in local DataModel and must be added
            var Projectmanager = projectSelectables?.First().Value;
            if (Projectmanager == null)
            {
                GlobalSingleton.MF_Invoke(() =>
                {
                    GlobalSingleton.LogError("For some reason project selectables ended not having EProject selectable as their first item");
                });
                return;
            }

            SerializeSelectable(null, xElement, Projectmanager);
        }

        /// <summary>
        /// Loads the element on the UI thread, synchronously, unless its files are unavailable. The
        /// new selectable gets the Master GUID. With no parent, an element naming File, DBFile or
        /// File1 returns right after loading; otherwise it is added to the DataModel root when
        /// selectableInfo is null.
        /// </summary>
        private void SerializeSelectable(SelectablesInfo selectableInfo, XElement xElement,
            SelectablesInfo parent = null)
        {
            if (!FilesAreAvailable(xElement))
                return;
            GlobalSingleton.MF_Invoke(() =>
            {
                preventUpdateRevision = true;
                var sel = GlobalSingleton.DataModel.LoadSelectable(xElement, null, ENMSelectable.ch_max_byte_array_length,
                    DisableSyncBoth: false);
                sel.SetGUID(GetElementGuid(xElement));

                if (parent == null)
                {
                    var navisuiteConnChildren = xElement?.Element("File")?.Value;
                    if (string.IsNullOrEmpty(navisuiteConnChildren))
                        navisuiteConnChildren = xElement?.Element("DBFile")?.Value;
                    if (string.IsNullOrEmpty(navisuiteConnChildren))
                        navisuiteConnChildren = xElement?.Element("File1")?.Value;

                    // This return skips loading sub-selectables, PostLoadData and resetting
                    // preventUpdateRevision.
                    if (!string.IsNullOrEmpty(navisuiteConnChildren))
                        return;

                    //Project is a directory so need to add it as a child if it does not have a parent
                    if (selectableInfo is null)
                        GlobalSingleton.DataModel.m_Children.Add(sel);
                }

                // Sub-selectables are loaded before the node is attached to its parent and before
                // PostLoadData runs.
                sel.LoadSubSelectables(false, sel is EProject);
                parent?.sel?.AddChild(sel);
                if (sel is EUConnection euConnection)
                {
                    // A loaded EUConnection is started or stopped through StartStop right after
                    // loading.
                    bool isBoth = euConnection.StartStop();
                }

                sel.PostLoadData();
                preventUpdateRevision = false;
            });
        }

        private bool SelectableAlreadyInserted(ENMSelectable sel)
        {
            if (GlobalSingleton.DataModel.GetSelectableByGUID(sel.GUID) != null)
                return true;
            else return false;
        }

        /// <summary>
        /// Recursively syncs one Master element. If Remote lacks its GUID, NaviPac connection nodes
        /// and empty GUIDs are ignored and anything else is loaded under parent. If Remote has it,
        /// the node is reloaded on a revision mismatch, its external references are checked, and
        /// the method recurses into its children.
        /// </summary>
        private void SyncSelectableInTree(XElement xElement, SelectablesInfo parent,
            Dictionary<string, SelectablesInfo> projectSelectables)
        {
            var guid = GetElementGuid(xElement);
            bool doNotResync = false;
            foreach (var sel in preventResyncSelectables)
            {
                CheckIfReSync(guid.ToString(), ref doNotResync, sel); // prevent some selectables to determine that for some reason Master and Remote are not in sync
            }

            if (doNotResync)
                return;

            SelectablesInfo correspondingSelectable = null;
            bool alreadyTested = false;
            GetSelectableInfoByGuid(guid.ToString(), projectSelectables, ref correspondingSelectable, ref alreadyTested);
            if (correspondingSelectable == null)
            {
                string node_name = xElement?.Name.ToString();
                if (node_name == "NaviPacConnectionType" || node_name == "NaviPacConnectionObject")
                    return;

                // some selectables do not need to have Guid
                if (guid == Guid.Empty)
                {
                    return;
                }

                if (parent == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() =>
                    {
                        GlobalSingleton.LogError(string.Format(
                            "For some reason child, {0}, selectable was trying to be added to parent manager that not exists in project tree",
                            xElement.Name));
                    });
                    return;
                }

                SerializeSelectable(correspondingSelectable, xElement, parent);
            }
            else
            {
                var revisionNumber = GetRevisionNumber(xElement);
                if (correspondingSelectable.revisionNumber != revisionNumber)
                {
                    // No parent is passed here, so the reloaded selectable is not attached as a
                    // child again.
                    SerializeSelectable(correspondingSelectable, xElement);
                }

                var extRefs = GetPossibleRelativePathForAFile(xElement);

                // A fresh bag per element means only this element's own external references are
                // checked.
                ConcurrentBag<XElement> extRefRevNrs = new ConcurrentBag<XElement>();
                CheckExternalReferences(extRefs, extRefRevNrs);

                //get external refereces and check revision number
                foreach (var extRef in extRefRevNrs)
                {
                    SelectablesInfo externalSelectable = null;
                    alreadyTested = false;
                    GetSelectableInfoByGuid(extRef.Value, projectSelectables, ref externalSelectable, ref alreadyTested);
                    var externalSelectableEl = extRef.Parent;
                    var externalRev = GetRevisionNumber(externalSelectableEl);

                    // An external selectable missing on Remote is loaded under the corresponding
                    // selectable. One with a different revision number is reloaded without a
                    // parent.
                    if (externalSelectable == null || externalRev != externalSelectable.revisionNumber)
                    {
                        DoSerialization(correspondingSelectable, externalSelectableEl,
                            externalSelectable);
                    }
                }

                var children = xElement
                    ?.Descendants("CHILDREN")
                    ?.FirstOrDefault()?.Elements()?.ToList();
                if (children == null)
                    return;
                foreach (var child in children)
                {
                    SyncSelectableInTree(child, correspondingSelectable, projectSelectables);
                }
            }
        }

        /// <summary>
        /// For a NaviPacStaticObjectFile parent, the live object is reloaded and its revision
        /// number reset instead of loading the element, whatever externalSelectable is. Other
        /// parents go through SerializeSelectable.
        /// </summary>
        private void DoSerialization(SelectablesInfo parentSelectable, XElement masterElement,
            SelectablesInfo externalSelectable)
        {
            if (parentSelectable.type == "NaviPacStaticObjectFile")
            {
                GlobalSingleton.MF_Invoke(() =>
                {
                    NaviPacStaticObjectFile obj =
                        (NaviPacStaticObjectFile)GlobalSingleton.DataModel.GetSelectableByGUID(parentSelectable.Guid);
                    obj.Reload();
                    obj.ResetRevisionNumber();
                });
            }
            else if (externalSelectable == null)
            {
                SerializeSelectable(externalSelectable, masterElement, parentSelectable);
            }
            else
            {
                SerializeSelectable(externalSelectable, masterElement);
            }
        }

        /// <summary>
        /// Example: &lt;RevisionNumber&gt;7&lt;/RevisionNumber&gt; gives 7, while "abc", a missing
        /// element or a null element gives 0, because casting a null XElement to string yields null
        /// and TryParse fails.
        /// </summary>
        private static int GetRevisionNumber(XElement element)
        {
            if (!int.TryParse((string)element?.Element("RevisionNumber"), out var localRev))
            {
                localRev = 0;
            }

            return localRev;
        }
    }
}
