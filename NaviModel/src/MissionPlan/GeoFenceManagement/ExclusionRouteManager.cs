/*
 * Finds where editable routes cross exclusion zones, keeps a list of IntersectionMarker objects
 * per crossing route, and rebuilds a route when a marker reports a valid detour or when crossings
 * lie only at its ends. The constructor hooks route-manager creation and exclusion-zone creation
 * and initializes existing managers; later route-change, removal and creation events drop the
 * affected markers and recompute them through CheckIntersectionWithExclusionZones. ogToRemadeGuids
 * links an original route to the Guid of the route that replaced it, with Guid.Empty meaning not
 * yet replaced. On load, these links come back as text into ogToRemadeGuidsSerialize and are
 * matched to live routes in Enable. The isDisabled flag gates every recomputation, while Draw and
 * GetTouchedObject only read the marker dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using CaltaTec;
using NaviModel.GeoFences.NoGoZones;
using NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm;
using NaviModel.ProjectTree;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    /// <summary>
    /// This class manages everything in regards to <see cref="Intersection"/> and <see cref="ExclusionZone"/>.
    /// </summary>
    public class ExclusionRouteManager
    {
        /// <summary>
        /// This conversion is used because all points should be represented in centimeters
        /// </summary>
        private const int UnitConversion_m_cm = 100;

        /// <summary>
        /// Used by PointWithinLineSegment both as the limit on the cross-product length (how close
        /// to the line the point must be) and as the bound on the two dot products.
        /// </summary>
        private const double TwoPointsMatch_Tolerance = 1e-06;

        /// <summary>
        /// Numbers marker names "I 1", "I 2" and so on. It is static, so all instances share it,
        /// and Disable resets it to 1. TryGetOGRoute later finds a marker's route by this name and
        /// takes the first match.
        /// </summary>
        private static int Counter = 1;

        private readonly IRouteManagerCreationNotifier routeManagerCreationNotifier;
        /// <summary>
        /// Keyed by route instance. An entry is removed when its route changes, is removed or is
        /// replaced, and the whole dictionary is cleared on Disable, on load and when a zone is
        /// created.
        /// </summary>
        private readonly Dictionary<IRoute, IList<IntersectionMarker>> intersectionSegments = new Dictionary<IRoute, IList<IntersectionMarker>>();
        /// <summary>
        /// Original route to the Guid of its replacement. Guid.Empty marks a route that is recorded
        /// but not yet remade, and a non-empty value makes Enable and zone creation skip the route.
        /// </summary>
        private readonly Dictionary<IRoute, Guid> ogToRemadeGuids = new Dictionary<IRoute, Guid>();
        /// <summary>
        /// Pairs read by Serialize on load that wait to be matched to live routes.
        /// PopulateOgToRemadeGuids removes each pair it matches, and unmatched pairs are written
        /// back on the next save.
        /// </summary>
        private readonly Dictionary<Guid, Guid> ogToRemadeGuidsSerialize = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Lets Enable avoid hooking a manager twice, since Disable leaves these subscriptions in
        /// place.
        /// </summary>
        private readonly IList<IRouteManager> subscribedManagers = new List<IRouteManager>();
        private readonly IIntersectionAlgorithm intersectionAlgorithm;

        public ExclusionRouteManager(IIntersectionAlgorithm intersectionAlgorithm, IRouteManagerCreationNotifier routeManagerCreationNotifier)
        {
            this.intersectionAlgorithm = intersectionAlgorithm;
            this.routeManagerCreationNotifier = routeManagerCreationNotifier;
            this.routeManagerCreationNotifier.OnRouteManagerCreated += RouteManagerCreationNotifier_OnRouteManagerCreated;
            this.routeManagerCreationNotifier.OnRouteManagerDone += RouteManagerCreationNotifier_OnRouteManagerDone;

            // Managers that already exist are initialized here. Managers created later arrive
            // through OnRouteManagerCreated until OnRouteManagerDone unhooks both notifier
            // handlers.
            var routeManagers = RouteManagerUtility.GetAllRouteManagers();
            foreach (var routeManager in routeManagers)
            {
                InitializeRouteManager(routeManager);
            }

            // Any new zone triggers a full recheck of all routes not yet remade.
            ExclusionManagement_Helper.GetExclusionZoneManager().OnExclusionZoneCreated += ExclusionZoneManager_OnExclusionZoneCreated;
            
            //This can be used to run automated tests
            RunAutomatedTests(); 
        }

        /// <summary>
        /// Clears all current intersection data and recalculates intersections based on current map setup.
        /// </summary>
        public void Reset()
        {
            // A disabled manager stays disabled; Reset only recomputes when the logic is currently
            // on.
            if (isDisabled)
            {
                return;
            }

            Disable();
            Enable();
        }

        /// <summary>
        /// Enables the intersection logic and recalculates intersections based on current map setup.
        /// </summary>
        public void Enable()
        {
            // The flag is cleared first because CheckIntersectionWithExclusionZones returns at
            // once while it is set. PopulateOgToRemadeGuids runs before the loop so that routes
            // already replaced before a load are known and skipped.
            isDisabled = false;
            var routeManagers = RouteManagerUtility.GetAllRouteManagers();
            PopulateOgToRemadeGuids(routeManagers);
            foreach (var routeManager in routeManagers)
            {
                if (!subscribedManagers.Contains(routeManager))
                {
                    SubscribeRouteManagerEvents(routeManager);
                }

                var changeableRoutes = routeManager.GetChangeableRoutes();
                foreach (var route in changeableRoutes)
                {
                    // Only routes without a non-empty replacement Guid get markers.
                    if (ogToRemadeGuids.TryGetValue(route, out var value) && value != Guid.Empty)
                    {
                        continue;
                    }

                    CheckIntersectionWithExclusionZones(route);
                }
            }
        }

        /// <summary>
        /// Clears all current intersection data and disables the intersection logic.
        /// </summary>
        public void Disable()
        {
            // Markers and the name counter are reset, but ogToRemadeGuids and every event
            // subscription are kept, so Enable can resume from them.
            intersectionSegments.Clear();
            Counter = 1;
            isDisabled = true;
        }

        /// <summary>
        /// Since serialize can't save the exact GUIDS from the routes and then give them back, when the loads.
        /// A dictionary is used; it is deserialized into a list, which then is used here to set the correct routes.
        /// </summary>
        /// <param name="routeManagers">List of RouteManagers</param>
        private void PopulateOgToRemadeGuids(IList<IRouteManager> routeManagers)
        {
            // With nothing pending from a load, the in-memory mapping is left untouched. Otherwise
            // it is rebuilt only from the pending pairs, since the Clear below drops any existing
            // entries.
            if (!ogToRemadeGuidsSerialize.Any())
            {
                return;
            }

            ogToRemadeGuids.Clear();
            foreach (var routeManager in routeManagers)
            {
                var changeableRoutes = routeManager.GetChangeableRoutes();

                foreach (var route in changeableRoutes)
                {
                    // Stays Guid.Empty when no pending pair matches this route.
                    var removeGuid = Guid.Empty;
                    
                    foreach (var pair in ogToRemadeGuidsSerialize)
                    {
                        var ogRouteGuid = pair.Key;
                        var remadeRouteGuid = pair.Value;
                        
                        if (ogRouteGuid == route.GetGuid())
                        {
                            ogToRemadeGuids.Add(route, remadeRouteGuid);
                            removeGuid = ogRouteGuid;
                            break;
                        }
                    }
                    
                    // A matched pair leaves the pending set. Pairs for routes that do not exist
                    // stay pending and are saved again by Serialize.
                    ogToRemadeGuidsSerialize.Remove(removeGuid);
                }
            }
        }

        /// <summary>
        /// Draws a marker for every segment of route that intersects an ExclusionZone
        /// </summary>
        /// <param name="glp"></param>
        public void Draw(GLParameters Glp)
        {
            if (!intersectionSegments.Any())
            {
                return;
            }

            foreach(var segmentMarkers in intersectionSegments.Values)
            {
                foreach (var segmentMarker in segmentMarkers)
                {
                    segmentMarker.DrawGL(Glp);
                }
            }
        }

        /// <summary>
        /// Checks if any of the markers in intersectionSegments have been clicked
        /// </summary>
        /// <param name="glp"></param>
        public TouchedObject GetTouchedObject(GLParameters glp)
        {
            if (!intersectionSegments.Any())
            {
                return null;
            }

            foreach(var segmentMarkers in intersectionSegments.Values)
            {
                foreach(var segmentMarker in segmentMarkers)
                {
                    // The first marker that reports a hit is returned, following dictionary
                    // enumeration order.
                    var touchedObject = segmentMarker.GetMouseTouchPoint(glp);
                    if (touchedObject != null)
                    {
                        return touchedObject;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Defaults to false, so a new manager starts with intersection checks enabled.
        /// </summary>
        private Boolean isDisabled;

        
        
        /// <summary>
        /// Serializes the intersection logic state and the mapping from original to remade routes.
        /// </summary>
        /// <param name="ser"></param>
        public void Serialize(ESerializer ser)
        {
            // Pending loaded pairs are kept on save and replaced on load.
            ser.SerializeBool(ref isDisabled, "Intersection_logic_disabled");
            // On save this builds "og€remade" entries joined by commas, then trims the trailing
            // comma. For example, two pairs give "g1€r1,g2€r2".
            var a = String.Empty;
            if (ser.IsSaving())
            {
                foreach(var pair in ogToRemadeGuids)
                {
                    var ogGuid = pair.Key.GetGuid();
                    // A live pair whose original Guid is also pending is skipped here; the pending
                    // pair written below is saved instead, so each original Guid appears once in
                    // the text.
                    if (ogToRemadeGuidsSerialize.ContainsKey(ogGuid))
                        continue;
                    var remadeGuid = pair.Value;
                    a += $"{ogGuid}€{remadeGuid},";
                }
                foreach(var pair in ogToRemadeGuidsSerialize)
                {
                    a += $"{pair.Key}€{pair.Value},";
                }
                if (!String.IsNullOrEmpty(a))
                    a = a.Substring(0, a.Length - 1);
            }

            // When loading and the key is absent, "ERROR" comes back and is treated like an empty
            // mapping.
            ser.SerializeString(ref a, "Intersection_og_to_remade_guids", "ERROR");
            if (ser.IsLoading())
            {
                // Loading replaces any pending pairs and drops all markers; no markers are
                // recomputed in this method.
                ogToRemadeGuidsSerialize.Clear();
                intersectionSegments.Clear();
                if (a == "" || a == "ERROR")
                {
                    return;
                }

                // Each entry is split at '€', and its first and last parts are parsed as Guids.
                // new Guid throws on malformed text, and a repeated original Guid makes Add throw.
                var allPairings = a.Split(',');
                foreach(var s in allPairings)
                {
                    var records = s.Split('€');
                    var ogGuidS = records.First();
                    var remadeGuidS = records.Last();
                    ogToRemadeGuidsSerialize.Add(new Guid(ogGuidS), new Guid(remadeGuidS));
                }
            }
        }


        /// <summary>
        /// Run automated unit tests here
        /// </summary>
        private void RunAutomatedTests()
        {
        }

        #region Create Intersection based on scenarios 

        private void ExclusionZoneManager_OnExclusionZoneCreated(ICollidableObject collidable)
        {
            // A new zone can affect any route, so all markers are cleared and every route not yet
            // rebuilt is checked again.
            intersectionSegments.Clear();
            var routeManagers = RouteManagerUtility.GetAllRouteManagers();
            var allChangeableRoutes = new List<IChangeableRoute>();
            foreach (var routeManager in routeManagers)
            {
                allChangeableRoutes.AddRange(routeManager.GetChangeableRoutes());
            }

            foreach(var chageableRoute in allChangeableRoutes)
            {
                if (ogToRemadeGuids.TryGetValue(chageableRoute, out var value) && value != Guid.Empty)
                {
                    continue;
                }

                CheckIntersectionWithExclusionZones(chageableRoute);
            }
        }

        private void RouteManagerCreationNotifier_OnRouteManagerCreated(IRouteManager routeManager)
        {
            InitializeRouteManager(routeManager);
        }

        /// <summary>
        /// Once the notifier signals that it is done, managers created afterwards are no longer
        /// initialized by this class.
        /// </summary>
        private void RouteManagerCreationNotifier_OnRouteManagerDone()
        {
            routeManagerCreationNotifier.OnRouteManagerCreated -= RouteManagerCreationNotifier_OnRouteManagerCreated;
            routeManagerCreationNotifier.OnRouteManagerDone -= RouteManagerCreationNotifier_OnRouteManagerDone;
        }

        /// <summary>
        /// A null manager is ignored. Each existing route gets change and removal hooks plus a
        /// check before the manager itself is hooked, and these routes are not added to
        /// ogToRemadeGuids.
        /// </summary>
        private void InitializeRouteManager(IRouteManager routeManager)
        {
            if (routeManager == null)
            {
                return;
            }

            var allChangeableRoutes = routeManager.GetChangeableRoutes();
            foreach (var changeableRoute in allChangeableRoutes)
            {
                SubscribeToChangeableEvents(changeableRoute);
                CheckIntersectionWithExclusionZones(changeableRoute);
            }

            SubscribeRouteManagerEvents(routeManager);
        }

        private void SubscribeRouteManagerEvents(IRouteManager routeManager)
        {
            routeManager.OnChangeableRouteCreated += RouteManager_OnChangeableRouteCreated;
            routeManager.OnRouteManagerRemoved += RouteManager_OnRouteManagerRemoved;
            // Recorded so that Enable does not subscribe this manager a second time.
            subscribedManagers.Add(routeManager);
        }

        private void UnsubscribeRouteManagerEvents(IRouteManager routeManager)
        {
            routeManager.OnChangeableRouteCreated -= RouteManager_OnChangeableRouteCreated;
            routeManager.OnRouteManagerRemoved -= RouteManager_OnRouteManagerRemoved;
            subscribedManagers.Remove(routeManager);
        }

        private void RouteManager_OnRouteManagerRemoved(IRouteManager routeManager)
        {
            UnsubscribeRouteManagerEvents(routeManager);
        }

        private void RouteManager_OnRouteCreated(IRoute route)
        {
            AddToOgToRemade(route);
            CheckIntersectionWithExclusionZones(route);
        }

        /// <summary>
        /// The route is recorded as an original, unless it is itself a remade route, before it is
        /// hooked and checked.
        /// </summary>
        private void RouteManager_OnChangeableRouteCreated(IChangeableRoute changeableRoute)
        {
            AddToOgToRemade(changeableRoute);
            SubscribeToChangeableEvents(changeableRoute);
            CheckIntersectionWithExclusionZones(changeableRoute);
        }

        private void ChangeableRoute_OnChanged(object sender, IChangeableRoute changeableRoute)
        {
            UpdateOgToRemade(changeableRoute);
            // Keys are matched by Guid, not by reference, and collected first because removing
            // entries while enumerating the dictionary's keys would throw.
            var intersectionsToRemove = new List<IRoute>();
            foreach (var route in intersectionSegments.Keys.Where(route => route.GetGuid() == changeableRoute.GetGuid()))
            {
                intersectionsToRemove.Add(route);
            }

            foreach (var route in intersectionsToRemove)
            {
                intersectionSegments.Remove(route);
            }

            CheckIntersectionWithExclusionZones(changeableRoute);
        }

        /// <summary>
        /// Checks if the given <see cref="IRoute"/> intersects any of the <see cref="CollidableObject"/>s in the exclusion zones.
        /// </summary>
        /// <param name="route"></param>
        private void CheckIntersectionWithExclusionZones(IRoute route)
        {
            if (isDisabled)
            {
                return;
            }
            
            // A disabled manager or a route with no points adds no entry, so the route simply has
            // no markers.
            if (!route.GetRoutePoints().Any())
            {
                return;
            }
            
            var tempIntersectionSegments = new List<IntersectionMarker>();

            //Get all exclusion zones
            IList<ICollidableObject> collidableObjects = ExclusionManagement_Helper.GetCollidableObjects();

            //Gets all the segments that intersects with the CollidableObjects.
            IList<IStatefulPolyline> intersectingLines =
                intersectionAlgorithm.CalculateStatefulPolylines(collidableObjects, route).ToList();


            //Intersections only at the beginning or end of the route are resolved directly.
            if (intersectingLines.Any())
            {
                // The direct path is taken only when no crossing is interior. If even one interior
                // crossing exists, markers are made for every crossing, including the ones at the
                // ends.
                if (!intersectingLines.Where(segment => !segment.IsBeginingPolyline() && !segment.IsEndPolyline()).Any())
                {
                    ResolveBeginEndPolylines(intersectingLines, route);
                    return;
                }
            }

            //Create a marker for every intersection
            foreach (var intersectingLine in intersectingLines)
            {
                // The name is the only link from the marker back to this route, used by
                // TryGetOGRoute when the marker later reports a valid route.
                var intersectionMarker = new IntersectionMarker(intersectingLine, $"I {Counter++}", intersectionAlgorithm);

                intersectionMarker.OnValidRouteCreated += IllegalSegmentMarker_OnValidRouteCreated;
                
                tempIntersectionSegments.Add(intersectionMarker);
            }

            // Add throws if the route already has an entry, so the change handler and zone
            // creation remove or clear entries before calling this.
            intersectionSegments.Add(route, tempIntersectionSegments);
        }

        private void IllegalSegmentMarker_OnValidRouteCreated(IntersectionMarker intersectionMarker, IRoute validRoute)
        {
            IRoute ogRoute = null;
            // If the markers were cleared since this one was made, no route is found and the
            // detour is ignored.
            if (!TryGetOGRoute(intersectionMarker.Name, out ogRoute))
            {
                return;
            }
            MergeRoute(ogRoute, validRoute, intersectionMarker.Position, intersectionMarker.EndPoint.Position);
        }

        /// <summary>
        /// The new point list is the original points up to the start position, then the detour's
        /// inner points, then the end position and the original points after it, all scaled by 100.
        /// For example, with A,B,C,D, a start S on AB and an end E on CD, the list becomes
        /// A,S,detour,E,D. The result is created as a new route and the original is hidden.
        /// </summary>
        private void MergeRoute(IRoute ogRoute, IRoute validRoute, EVector3D startPosition, EVector3D endPosition)
        {
            var newRoute = new List<EVector3D>();

            var ogPoints = ogRoute.GetRoutePoints();
            var i = 0;
            // The index of the segment that contains the start position is passed on, so the
            // search for the end position begins at that segment.
            AddPreIntersectionPoints(startPosition, out i, ref ogPoints, ref newRoute);
            AddNewRouteBetweenPoints(validRoute, ref newRoute);
            AddRemainingPoints(i, ogPoints, endPosition, ref newRoute);

            CreateNewRoute(ogRoute, newRoute);
            RemoveRoute(ref ogRoute);
        }

        /// <summary>
        /// Points are scaled to centimeters. A beginning polyline of n points removes the first n−1
        /// route points and puts its own last point in front, and an end polyline does the mirror
        /// at the back. For example, a 3-point beginning polyline drops two points and prepends its
        /// third. The result replaces the route.
        /// </summary>
        private void ResolveBeginEndPolylines(IList<IStatefulPolyline> illegalEndings, IRoute route)
        {

            if (!illegalEndings.Any())
            {
                return;
            }
            
            var ogPoints = route.GetRoutePoints();
            for (var i = 0; i < ogPoints.Count; i++)
            {
                ogPoints[i] *= UnitConversion_m_cm;
            }

            IList<EVector3D> beginEndingsPolyLine = null;
            IList<EVector3D> endEndingsPolyLine = null;
            
            
            // Only the first polyline is tested as a beginning and only the last one as an end.
            if (illegalEndings.First().IsBeginingPolyline())
            {
                beginEndingsPolyLine = illegalEndings.First().GetRoutePoints();

                for (int i = 0; i < beginEndingsPolyLine.Count; i++)
                {
                    if (i == beginEndingsPolyLine.Count - 1)
                    {
                        ogPoints.Insert(0, beginEndingsPolyLine.Last() * UnitConversion_m_cm);
                    }
                    else
                    {
                        ogPoints.RemoveAt(0);
                    }
                }
            }

            if (illegalEndings.Last().IsEndPolyline())
            {
                endEndingsPolyLine = illegalEndings.Last().GetRoutePoints();

                for (int i = endEndingsPolyLine.Count - 1; i > -1; i--)
                {
                    if (i == 0)
                    {
                        ogPoints.Add(endEndingsPolyLine.First() * UnitConversion_m_cm);
                    }
                    else
                    {
                        ogPoints.RemoveAt(ogPoints.Count - 1);
                    }
                }
            }
            
            CreateNewRoute(route, ogPoints.ToList());
            RemoveRoute(ref route);
        }

        private bool TryGetOGRoute(string intersectionMarkerName, out IRoute ogRoute)
        {
            foreach (var pair in intersectionSegments)
            {
                foreach (var marker in pair.Value)
                {
                    if (marker.Name == intersectionMarkerName)
                    {
                        ogRoute = pair.Key;
                        return true;
                    }
                }
            }

            ogRoute = null;
            return false;
        }

        /// <summary>
        /// The comparison uses unscaled points, and only values written to newRoute are multiplied.
        /// If no segment contains the position, index ends at Count and every original point is
        /// copied without the start position.
        /// </summary>
        private void AddPreIntersectionPoints(EVector3D intersectionMarkerPosition, out int index, ref IList<EVector3D> ogPoints, ref List<EVector3D> newRoute)
        {
            index = 0;
            while (index < ogPoints.Count)
            {
                newRoute.Add(ogPoints[index] * UnitConversion_m_cm);
                // Reads ogPoints[index + 1] only while a next point exists.
                if (index + 1 < ogPoints.Count && PointWithinLineSegment(intersectionMarkerPosition, ogPoints[index], ogPoints[index + 1]))
                {
                    newRoute.Add(intersectionMarkerPosition * UnitConversion_m_cm);
                    break;
                }
                index++;
            }
        }

        private void AddNewRouteBetweenPoints(IRoute validRoute, ref List<EVector3D> newRoute)
        {
            // The first and last detour points are dropped because MergeRoute adds the start and
            // end positions from the original route instead.
            var valdiPoints = validRoute.GetRoutePoints();
            valdiPoints.Remove(valdiPoints.First());
            valdiPoints.Remove(valdiPoints.Last());
            valdiPoints.Reverse().ToList();
            newRoute.AddRange(valdiPoints.Select(p => p * UnitConversion_m_cm).ToList());
        }

        /// <summary>
        /// Nothing is copied until the segment j..j+1 contains the end position. Then that position
        /// is added, followed by every later original point. If no segment matches, nothing is
        /// appended.
        /// </summary>
        private void AddRemainingPoints(int i, IList<EVector3D> ogPoints, EVector3D endPointPosition, ref List<EVector3D> newRoute)
        {
            var isAdded = false;
            for (int j = i; j < ogPoints.Count; j++)
            {
                if (!isAdded && j + 1 < ogPoints.Count && PointWithinLineSegment(endPointPosition, ogPoints[j], ogPoints[j + 1]))
                {
                    newRoute.Add(endPointPosition * UnitConversion_m_cm);
                    isAdded = true;
                }
                else if (isAdded)
                {
                    newRoute.Add(ogPoints[j] * UnitConversion_m_cm);
                }
            }
        }

        /// <summary>
        /// If no manager holds the route, nothing is created and the mapping is unchanged. The new
        /// Guid is stored on the route's own entry or, when the route is itself a replacement, on
        /// the original that points to it. So a route remade twice, A→B→C, ends up as A→C.
        /// </summary>
        private void CreateNewRoute(IRoute route, List<EVector3D> newRoute)
        {
            if (!RouteManagerUtility.TryGetRouteManagerWithRoute(route, out var routeManager))
            {
                return;
            }

            var newGuid = Guid.NewGuid();
            if (ogToRemadeGuids.ContainsKey(route))
            {
                ogToRemadeGuids[route] = newGuid;
            }
            else
            {
                foreach (var pair in ogToRemadeGuids)
                {
                    var tempRoute = pair.Key;
                    var tempRemadedGuid = pair.Value;
                    if (route.GetGuid() == tempRemadedGuid)
                    {
                        ogToRemadeGuids[tempRoute] = newGuid;
                        break;
                    }
                }
            }

            routeManager.CreateNewRoute("Remade Route", newRoute, newGuid);
        }

        /// <summary>
        /// The route is hidden, its markers are dropped and the digitization polyline is removed.
        /// It is deleted from its manager only when it is not a key in ogToRemadeGuids, so tracked
        /// originals stay invisible instead.
        /// </summary>
        private void RemoveRoute(ref IRoute route)
        {
            if (!RouteManagerUtility.TryGetRouteManagerWithRoute(route, out var routeManager))
            {
                return;
            }

            if (route != null)
            {
                intersectionSegments.Remove(route);
                routeManager.MakeRouteInvisible(route);
            }
            

            RemoveDigitizationPolyline();

            if (ogToRemadeGuids.ContainsKey(route))
            {
                return;
            }
            
            RemoveRoute(route, routeManager);
        }

        private void RemoveDigitizationPolyline()
        {
            var runlineManager = GlobalSingleton.DataModel.GetManager<RunlineManager>(true);
            runlineManager.Remove3DDigitizationPolyline();
        }

        /// <summary>
        /// Removes an <see cref="IRoute"/> from an <see cref="IRouteManager"/>.
        /// </summary>
        private void RemoveRoute(IRoute route, IRouteManager routeManager)
        {
            routeManager.RemoveRoute(route);
        }

        /// <summary>
        /// Collinear means that (P−A)×(B−A) is shorter than the tolerance. dot(B−A, P−A) above the
        /// tolerance means P is past A, and dot(B−A, P−B) below it means P is not past B. For
        /// example, with A=(0,0,0), B=(10,0,0) and P=(4,0,0): the cross product is 0, dotStart is
        /// 40 and dotEnd is −60, so the result is true. P=A gives dotStart 0 and is rejected, while
        /// P=B gives dotEnd 0 and is accepted.
        /// </summary>
        private bool PointWithinLineSegment(EVector3D point, EVector3D segmentStartPoint, EVector3D segmentEndPoint)
        {
            var startE = segmentEndPoint - segmentStartPoint;
            bool toleranceForTwoPointsMatch = (point - segmentStartPoint).cross(startE).Length < TwoPointsMatch_Tolerance;
            double dotStart = startE.dot(point - segmentStartPoint);
            double dotEnd = startE.dot(point - segmentEndPoint);
            return toleranceForTwoPointsMatch && dotStart > TwoPointsMatch_Tolerance && dotEnd < TwoPointsMatch_Tolerance;
        }
        #endregion


        #region Subscribe / Unsubscribe to ChangeableRoute events

        private void SubscribeToChangeableEvents(IChangeableRoute changeableRoute)
        {
            changeableRoute.OnRouteChanged += ChangeableRoute_OnChanged;
            changeableRoute.OnRouteRemoved += ChangeableRoute_OnRouteRemoved;
        }

        private void UnsubscribeToChangeableEvents(IChangeableRoute changeableRoute)
        {
            changeableRoute.OnRouteChanged -= ChangeableRoute_OnChanged;
            changeableRoute.OnRouteRemoved -= ChangeableRoute_OnRouteRemoved;
        }

        private void ChangeableRoute_OnRouteRemoved(object sender, IChangeableRoute removedRoute)
        {
            // Matched by Guid. Only the first matching entry is removed, and the route's hooks are
            // removed even when it has no markers.
            IRoute intersectionToRemove = null;

            foreach (var intersectionRoute in intersectionSegments.Keys)
            {
                if (intersectionRoute.GetGuid() == removedRoute.GetGuid())
                {
                    intersectionToRemove = intersectionRoute;
                    break;
                }
            }

            UnsubscribeToChangeableEvents(removedRoute);

            if (intersectionToRemove != null)
            {
                intersectionSegments.Remove(intersectionToRemove);
            }
        }

        #endregion


        #region Dictionary Handling

        /// <summary>
        /// True when the route's Guid is the non-empty replacement value of some entry.
        /// </summary>
        private bool IsRemadeRoute(IRoute route)
        {
            //Remaked routes don't have a companion.
            foreach (var remadeGuid in ogToRemadeGuids.Values)
            {
                if (remadeGuid == Guid.Empty)
                    continue;

                if (remadeGuid == route.GetGuid())
                {
                    return true;
                }
            }

            return false;
        }

        private void AddToOgToRemade(IRoute route)
        {
            if (IsRemadeRoute(route))
                return;

            // Guid.Empty marks an original that has no replacement yet. Dictionary.Add throws if
            // the route is already a key.
            ogToRemadeGuids.Add(route, Guid.Empty);
        }

        private void UpdateOgToRemade(IRoute updatedRoute)
        {
            // Nothing happens when ogToRemadeGuids is empty. Otherwise, a changed remade route
            // that is not yet a key is added once with Guid.Empty. After that, CreateNewRoute
            // updates its own entry, and RemoveRoute only hides it instead of deleting it.
            foreach (var route in ogToRemadeGuids.Keys)
            {
                //If an updated route that is remade, gets updated and isn't, a remede variant already exists.
                if (IsRemadeRoute(updatedRoute) && !ogToRemadeGuids.ContainsKey(updatedRoute))
                {
                    ogToRemadeGuids.Add(updatedRoute, Guid.Empty);
                    return;
                }
            }
        }
        #endregion
    }
}
