/*
 * Builds fixed test scenes in the shared data model for checking how routes, runlines and grids
 * relate to exclusion zones. Each public Setup or AutoCreation method first turns one or more
 * hand-placed polylines into digitized lines, registers and selects them through the LinesManager,
 * and wraps each in a cylindrical exclusion zone. Only after that does it create the routes,
 * runline or grid that sit against those zones. The class keeps no state of its own: everything it
 * builds lives in GlobalSingleton.DataModel. Methods that take an offset add it to every point, so
 * the same layout can be placed elsewhere.
 */
using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using System;
using System.Collections.Generic;
using System.Linq;
using NaviModel.Geofences;
using NaviModel.ProjectTree;
using SelroNor;

namespace NaviModel.MissionPlan.GeoFenceManagement
{

    /// <summary>
    /// Holds no fields, and every helper works through GlobalSingleton.DataModel and its managers.
    /// What a method ends up changing therefore depends on what is already in the model when it
    /// runs.
    /// </summary>
    internal static class AutomatedTestsExclusionRoute
    {

        #region Push route left
        /// <summary>
        /// The zone is the vertical segment x = -1000, y 0 to 1000, with radius 2, and the route
        /// runs west to east. With zero offset, the first leg from (-1400,200) to (-800,300) meets
        /// x = -1000 at t = 400/600 = 2/3. There y = 200 + 100·2/3 ≈ 266.7, inside the segment's
        /// span.
        /// </summary>
        public static void SetupTestEdgeSegmentTouchingExclusionZoneReversed(EVector3D offset)
        {
            // The line is built first, then the zone: CreateHackerRunlineDigitizedLine registers
            // and selects the line, and the zone is built around that same object with radius 2
            // instead of the default 1.
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestEdgeSegmentTouchingExclusionZoneReversed", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);

            // The runline manager is fetched from the data model with the argument true and used
            // through IRouteManager. Every Setup method creates its routes through this same call.
            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            // A fresh Guid per route keeps route ids distinct even when the same scenario is set
            // up more than once.
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestEdgeSegmentTouchingExclusionZoneReversed", new List<EVector3D>
            {
                new EVector3D(-1400,200,00) + offset,
                new EVector3D(-800,300,00) + offset,
                new EVector3D(-700,500,00) + offset
            }, routeId);
        }

        /// <summary>
        /// Same zone as the previous scenario. Every vertex of this route lies east of the zone
        /// line; the middle vertex (-800,200) is the nearest, at 200 units, far outside radius 2.
        /// </summary>
        public static void SetupTestSinglePointTouchingExclusionZone(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestSinglePointTouchingExclusionZone", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestSinglePointTouchingExclusionZone", new List<EVector3D>
            {
                new EVector3D(-700,400,00) + offset,
                new EVector3D(-800,200,00) + offset,
                new EVector3D(-700,100,00) + offset
            }, routeId);
        }
        /// <summary>
        /// Uses the same three route points as SetupTestEdgeSegmentTouchingExclusionZoneReversed in
        /// reverse order. The crossing near (-1000,266.7) therefore falls on the last leg,
        /// travelling east to west.
        /// </summary>
        public static void SetupTestEdgeSegmentTouchingExclusionZone(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestEdgeSegmentTouchingExclusionZone", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestEdgeSegmentTouchingExclusionZone", new List<EVector3D>
            {
                new EVector3D(-700,500,00) + offset,
                new EVector3D(-800,300,00) + offset,
                new EVector3D(-1400,200,00) + offset
            }, routeId);
        }
        /// <summary>
        /// The zone is the open polyline (0,2000)-(0,3000)-(1000,2000). The leg from (-190,2400) to
        /// (190,2400) crosses the vertical zone segment at (0,2400), and the vertex pairs at x =
        /// ±210 and ±190 sit 20 units apart on either side of it. The final leg from (210,2400) to
        /// (700,1900) keeps x + y between 2610 and 2600, so it never reaches the diagonal x + y =
        /// 3000.
        /// </summary>
        public static void SetupTestMovedPoints2(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestMovedPoints2", new List<EVector3D>
            {
                new EVector3D(0,2000,0) + offset,
                new EVector3D(0,3000,0) + offset,
                new EVector3D(1000,2000,0) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestMovedPoints2", new List<EVector3D>
            {
                new EVector3D(-700, 2300, 0) + offset,
                new EVector3D(-210,2400,0) + offset,
                new EVector3D(-190,2400,0) + offset,
                new EVector3D(190,2400,0) + offset,
                new EVector3D(210,2400,0) + offset,
                new EVector3D(700,1900,0) + offset
            }, routeId);
        }


        /// <summary>
        /// Same zone as above. The route is one short leg from (-800,200) to (-900,100), lying
        /// entirely east of x = -1000.
        /// </summary>
        public static void SetupTestRouteStartingOnEdgeStayingInside(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestRouteStartingOnEdgeStayingInside", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestRouteStartingOnEdgeStayingInside", new List<EVector3D>
            {
                new EVector3D(-800,200,00) + offset,
                new EVector3D(-900,100,00) + offset
            }, routeId);
        }

        /// <summary>
        /// The single leg runs from (-800,200) eastward to (500,100), away from the zone line.
        /// </summary>
        public static void SetupTestRouteStartingOnEdgeLeavingOut(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestRouteStartingOnEdgeLeavingOut", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestRouteStartingOnEdgeLeavingOut", new List<EVector3D>
            {
                new EVector3D(-800,200,00) + offset,
                new EVector3D(500,100,00) + offset
            }, routeId);
        }

        /// <summary>
        /// Two parallel zones, at x = -1000 and x = -500, each spanning y 0 to 1000. With zero
        /// offset, the leg from (-800,200) to (500,100) meets x = -500 at t = 300/1300 ≈ 0.23,
        /// where y ≈ 176.9. It crosses the second zone's line but not the first.
        /// </summary>
        public static void SetupTestRouteStartingOnEdgeLeavingIntersectionOtherEZ(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestRouteStartingOnEdgeLeavingIntersectionOtherEZ", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);
            // The second zone's line gets its own name, with a trailing 2, so the LinesManager
            // holds two separate digitized lines.
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestRouteStartingOnEdgeLeavingIntersectionOtherEZ2", new List<EVector3D>
            {
                new EVector3D(-500,0,0) + offset,
                new EVector3D(-500,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestRouteStartingOnEdgeLeavingIntersectionOtherEZ", new List<EVector3D>
            {
                new EVector3D(-800,200,00) + offset,
                new EVector3D(500,100,00) + offset
            }, routeId);
        }

        /// <summary>
        /// The route is a north-south leg at x = -800 from y 200 to 100, parallel to the zone line
        /// and 200 units from it.
        /// </summary>
        public static void SetupTestRouteStartingOnEdgeStayingInsideOnEdge(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestRouteStartingOnEdgeStayingInsideOnEdge", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestRouteStartingOnEdgeStayingInsideOnEdge", new List<EVector3D>
            {
                new EVector3D(-800,200,00) + offset,
                new EVector3D(-800,100,00) + offset
            }, routeId);
        }

        /// <summary>
        /// Like the previous leg, but extended to y = -100, past the zone line's lower end at y =
        /// 0.
        /// </summary>
        public static void SetupTestRouteStartingOnEdgeExitingOnBase(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestRouteStartingOnEdgeExitingOnBase", new List<EVector3D>
            {
                new EVector3D(-1000,0,0) + offset,
                new EVector3D(-1000,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestRouteStartingOnEdgeExitingOnBase", new List<EVector3D>
            {
                new EVector3D(-800,200,00) + offset,
                new EVector3D(-800,-100,00) + offset
            }, routeId);
        }
        #endregion
        #region Tests line touching perfectly the exclusion zone

        /// <summary>
        /// The zone matches SetupTestMovedPoints2, but its line takes the name of the WeirdCase
        /// scenario. The route runs along y = 2500 and crosses x = 0 at (0,2500). Its last leg,
        /// from (210,2500) to (700,2700), crosses the diagonal x + y = 3000 at t = 290/690 ≈ 0.42,
        /// near (416,2584).
        /// </summary>
        public static void SetupTestMovedPointsCrossing(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestMovedPointsCrossingWeirdCase", new List<EVector3D>
            {
                new EVector3D(0,2000,0) + offset,
                new EVector3D(0,3000,0) + offset,
                new EVector3D(1000,2000,0) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestMovedPointsCrossing", new List<EVector3D>
            {
                new EVector3D(-700, 2400, 0) + offset,
                new EVector3D(-210,2500,0) + offset,
                new EVector3D(-190,2500,0) + offset,
                new EVector3D(190,2500,0) + offset,
                new EVector3D(210,2500,0) + offset,
                new EVector3D(700,2700,0) + offset
            }, routeId);
        }

        /// <summary>
        /// Same zone and outline as SetupTestMovedPointsCrossing, but each vertex near x = ±210
        /// becomes a pair about 0.07 to 0.13 apart, e.g. -210.034 and -209.965. Some of these have
        /// tiny y departures from 2500, which gives near-duplicate points at both ends of the flat
        /// stretch.
        /// </summary>
        public static void SetupTestMovedPointsCrossingWeirdCase(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestMovedPointsCrossingWeirdCase", new List<EVector3D>
            {
                new EVector3D(0,2000,0) + offset,
                new EVector3D(0,3000,0) + offset,
                new EVector3D(1000,2000,0) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestMovedPointsCrossingWeirdCase", new List<EVector3D>
            {
                new EVector3D(-700, 2400, 0) + offset,
                new EVector3D(-210.0341933310801,2499.9930217691676,0) + offset,
                new EVector3D(-209.9651018683035,2500,0) + offset,
                new EVector3D(-190,2500,0) + offset,
                new EVector3D(190,2500,0) + offset,
                new EVector3D(209.93219952319234,2500,0) + offset,
                new EVector3D(210.06277291169377,2500.0256215966097,0) + offset,
                new EVector3D(700,2700,0) + offset
            }, routeId);
        }

        /// <summary>
        /// The zone is a four-point polyline whose last segment crosses its first, near
        /// (-2360,3120). The route is a single leg from about (-1838,3798) to (-2047,1851).
        /// </summary>
        public static void SetupTestWeirdCaseFromMfsTroublesomeLine(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestWeirdCaseFromMfsTroublesomeLine", new List<EVector3D>
            {
                new EVector3D(-3055.26117031563,2964.2100039376,0) + offset,
                new EVector3D(-989.785358660725,3428.376023163,0) + offset,
                new EVector3D(-1981.3033363212,2256.30646883256,0) + offset,
                new EVector3D(-2821.78307219312,4170.15533461202,0) + offset
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestWeirdCaseFromMfsTroublesomeLine", new List<EVector3D>
            {
                new EVector3D(-1838.30512578117,3797.60572292357,0) + offset,
                new EVector3D(-2047.37616049863,1851.39924025228,0) + offset
            }, routeId);
        }

        /// <summary>
        /// The zone reuses both the name and the points of the first zone in
        /// SetupTestExactllyOverlappingExclusionZones. The route starts with the same leg as
        /// SetupTestWeirdCaseFromMfsTroublesomeLine and continues for four more vertices.
        /// </summary>
        public static void SetupTestWeirdCaseFromMfs(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestExactllyOverlappingExclusionZones1", new List<EVector3D>
            {
                new EVector3D(-3055.26117031563,2964.2100039376,0) + offset,
                new EVector3D(-989.785358660725,3428.376023163,0) + offset,
                new EVector3D(-1981.3033363212,2256.30646883256,0) + offset,
                new EVector3D(-2821.78307219312,4170.15533461202,0) + offset
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestWeirdCaseFromMfs", new List<EVector3D>
            {
                new EVector3D(-1838.30512578117, 3797.60572292357, 0) + offset,
                new EVector3D(-2047.37616049863,1851.39924025228,0) + offset,
                new EVector3D(-983.076644823173,2906.78576909925,0) + offset,
                new EVector3D(-1345.93367684858,3837.3718635432297,0) + offset,
                new EVector3D(-234.66721030555,3656.2434730977,0) + offset,
                new EVector3D(-2551.65249636111,2400.66475857645,0) + offset
            }, routeId);


        }

        /// <summary>
        /// Three zones share their last two points, so their final segments, from (-1981.3,2256.3)
        /// to (-2821.8,4170.2), lie exactly on top of each other; zones 2 and 3 also share the
        /// vertex (989.8,3428.4). The route is the six-point route of SetupTestWeirdCaseFromMfs
        /// with two vertices added before it and one after.
        /// </summary>
        public static void SetupTestExactllyOverlappingExclusionZones(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestExactllyOverlappingExclusionZones1", new List<EVector3D>
            {
                new EVector3D(-3055.26117031563,2964.2100039376,0) + offset,
                new EVector3D(-989.785358660725,3428.376023163,0) + offset,
                new EVector3D(-1981.3033363212,2256.30646883256,0) + offset,
                new EVector3D(-2821.78307219312,4170.15533461202,0) + offset
            }), 2);
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestExactllyOverlappingExclusionZones2", new List<EVector3D>
            {
                new EVector3D(2055.26117031563,1964.2100039376,0) + offset,
                new EVector3D(989.785358660725,3428.376023163,0)+offset,
                new EVector3D(-1981.3033363212,2256.30646883256,0) + offset,
                new EVector3D(-2821.78307219312,4170.15533461202,0) + offset
            }), 2);
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestExactllyOverlappingExclusionZones3", new List<EVector3D>
            {
                new EVector3D(3055.26117031563,2964.2100039376,0) + offset,
                new EVector3D(989.785358660725,3428.376023163,0)+offset,
                new EVector3D(-1981.3033363212,2256.30646883256,0) + offset,
                new EVector3D(-2821.78307219312,4170.15533461202,0) + offset
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestExactllyOverlappingExclusionZones", new List<EVector3D>
            {
                new EVector3D(-2690.91798513553,2643.99100310915,0) + offset,
                new EVector3D(-3011.14455861821,3477.37561865558,0) + offset,

                new EVector3D(-1838.30512578117,3797.60572292357,0) + offset,
                new EVector3D(-2047.37616049863,1851.39924025228,0) + offset,
                new EVector3D(-983.076644823173,2906.78576909925,0) + offset,
                new EVector3D(-1345.93367684858,3837.3718635432297,0) + offset,
                new EVector3D(-234.66721030555,3656.2434730977,0) + offset,
                new EVector3D(-2551.65249636111,2400.66475857645,0) + offset,

                new EVector3D(-2098.24103694507,3519.10601506112,0) + offset,
            }, routeId);
        }

        #endregion
        #region Tests line overlapping exclusion zones

        /// <summary>
        /// Two vertical zones at x = 0 and x = 500, each spanning y 0 to 1000. The straight route
        /// at y = 300 from x = -400 to 1500 crosses both, at (0,300) and (500,300).
        /// </summary>
        public static void SetupTestDoubleIntersection(EVector3D offset)
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestDoubleIntersection1", new List<EVector3D>
            {
                new EVector3D(0,0,0) + offset,
                new EVector3D(0,1000,00) + offset,
            }), 2);

            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestDoubleIntersection2", new List<EVector3D>
            {
                new EVector3D(500,0,0) + offset,
                new EVector3D(500,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);
            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("TestDoubleIntersection", new List<EVector3D>
            {
                new EVector3D(-400,300,00) + offset,
                new EVector3D(1500,300,00) + offset
            }, routeId);
        }

        #endregion

        /// <summary>
        /// The zone is the vertical segment x = 1000, y 0 to 1000. All three routes stay between
        /// about x = -215 and 282, well west of it.
        /// </summary>
        public static void SetupTestTouchingLineUnpredictable(EVector3D offset)
        {

            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("SetupTestTouchingLineUnpredictable", new List<EVector3D>
            {
                new EVector3D(1000,0,0) + offset,
                new EVector3D(1000,1000,00) + offset,
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);

            // Route 1
            Guid routeId = Guid.NewGuid();
            // The first two vertices differ by 1e-7 in x and by 200 in z, so the first leg is
            // almost, but not exactly, vertical.
            routeManager.CreateNewRoute("TestTouchingLineUnpredictable1", new List<EVector3D>
            {
                new EVector3D(-215,282.84271247461,000) + offset,
                new EVector3D(-214.9999999,282.84271247461,200) + offset,
                new EVector3D(234.571699711,302.471436789,200) + offset,
                new EVector3D(215,282.842712474619,0) + offset,
            }, routeId);

            // Route 2
            Guid routeId2 = Guid.NewGuid();
            // Here the first two vertices have identical x, and y differs only in the tenth
            // decimal place, so the first leg climbs 200 units in z with practically no horizontal
            // change.
            routeManager.CreateNewRoute("TestTouchingLineUnpredictable2", new List<EVector3D>
            {
                new EVector3D(-215,282.842712474,000) + offset,
                new EVector3D(-215,282.8427124746,200) + offset,
                new EVector3D(281.2730758206,343.7773841771,200) + offset,
                new EVector3D(215,282.842712474,0) + offset,
            }, routeId2);

            // Route 3's first point is about one hundredth of route 1's first x and y, with z = 2.
            Guid routeId3 = Guid.NewGuid();
            routeManager.CreateNewRoute("TestTouchingLineUnpredictable3", new List<EVector3D>
            {
                new EVector3D(-2.15,2.82842712474619,2) + offset,
                new EVector3D(2.3498286537887707,2.867696534488871,2) + offset,
            }, routeId3);

        }
        /// <summary>
        /// Two zones built around vertical lines, each at a single x,y position spanning depth: Wp1
        /// runs from z 0 to -300 with radius 4, and Wp2 from z 0 to -500 with radius 2. No offset
        /// is applied in this scenario.
        /// </summary>
        public static void SetupAutomatedTestGrid3D_2()
        {

            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("Wp1", new List<EVector3D>
            {
                new EVector3D(1048.32990206005, 61.7068544119771,0),
                new EVector3D(1048.32990206005, 61.7068544119771,-300),
            }), 4);
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("Wp2", new List<EVector3D>
            {
                new EVector3D(798.442239361665, -204.891218459317,0),
                new EVector3D(798.442239361665, -204.891218459317,-500),
            }), 2);
            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);

            Guid id = Guid.NewGuid();
            // After three lead-in points at x 14.036, the route visits four corners, about
            // (13.65,4.48), (6.62,3.79), (7.31,-3.25) and (14.35,-2.55). Along each side it steps
            // between z levels -3 and 2.
            var points = new List<EVector3D>
            {
                new EVector3D(14.036126283172*1, 0.617068544119759, 0)*1,
new EVector3D(14.036126283172, -0.983430578999194, 0),
new EVector3D(14.036126283172, -2.58392970211815, 0),
new EVector3D(13.6532114426482, 4.48380557119412, -3),
new EVector3D(6.61656199352613, 3.78698096616746, -3),
new EVector3D(6.61656199352613, 3.78698096616746, -2),
new EVector3D(13.6532114426482, 4.48380557119412, -2),
new EVector3D(13.6532114426482, 4.48380557119412, -1),
new EVector3D(6.61656199352613, 3.78698096616746, -1),
new EVector3D(6.61656199352613, 3.78698096616746, 0),
new EVector3D(13.6532114426482, 4.48380557119412, 0),
new EVector3D(13.6532114426482, 4.48380557119412, 1),
new EVector3D(6.61656199352613, 3.78698096616746, 1),
new EVector3D(6.61656199352613, 3.78698096616746, 2),
new EVector3D(13.6532114426482, 4.48380557119412, 2),
new EVector3D(6.61656199352613, 3.78698096616746, -3),
new EVector3D(7.31338659855278, -3.24966848295457, -3),
new EVector3D(7.31338659855278, -3.24966848295457, -2),
new EVector3D(6.61656199352613, 3.78698096616746, -2),
new EVector3D(6.61656199352613, 3.78698096616746, -1),
new EVector3D(7.31338659855278, -3.24966848295457, -1),
new EVector3D(7.31338659855278, -3.24966848295457, 0),
new EVector3D(6.61656199352613, 3.78698096616746, 0),
new EVector3D(6.61656199352613, 3.78698096616746, 1),
new EVector3D(7.31338659855278, -3.24966848295457, 1),
new EVector3D(7.31338659855278, -3.24966848295457, 2),
new EVector3D(6.61656199352613, 3.78698096616746, 2),
new EVector3D(7.31338659855278, -3.24966848295457, -3),
new EVector3D(14.3500360476748, -2.55284387792792, -3),
new EVector3D(14.3500360476748, -2.55284387792792, -2),
new EVector3D(7.31338659855278, -3.24966848295457, -2),
new EVector3D(7.31338659855278, -3.24966848295457, -1),
new EVector3D(14.3500360476748, -2.55284387792792, -1),
new EVector3D(14.3500360476748, -2.55284387792792, 0),
new EVector3D(7.31338659855278, -3.24966848295457, 0),
new EVector3D(7.31338659855278, -3.24966848295457, 1),
new EVector3D(14.3500360476748, -2.55284387792792, 1),
new EVector3D(14.3500360476748, -2.55284387792792, 2),
new EVector3D(7.31338659855278, -3.24966848295457, 2),
new EVector3D(14.3500360476748, -2.55284387792792, -3),
new EVector3D(13.6532114426482, 4.48380557119412, -3),
new EVector3D(13.6532114426482, 4.48380557119412, -2),
new EVector3D(14.3500360476748, -2.55284387792792, -2),
new EVector3D(14.3500360476748, -2.55284387792792, -1),
new EVector3D(13.6532114426482, 4.48380557119412, -1),
new EVector3D(13.6532114426482, 4.48380557119412, 0),
new EVector3D(14.3500360476748, -2.55284387792792, 0),
new EVector3D(14.3500360476748, -2.55284387792792, 1),
new EVector3D(13.6532114426482, 4.48380557119412, 1),
new EVector3D(13.6532114426482, 4.48380557119412, 2),
new EVector3D(14.3500360476748, -2.55284387792792, 2),
            };
            // Scales every point by 100. For example, the first point (14.036126283172,
            // 0.617068544119759, 0) becomes about (1403.61, 61.7069, 0), whose y agrees with Wp1's
            // y to about ten decimal places. ToList is needed because RouteMToCm returns IList.
            points = RouteMToCm(points).ToList();
            // The route is created only after scaling, so it holds the scaled coordinates.
            routeManager.CreateNewRoute("Grid", points, id);
        }

        /// <summary>
        /// Builds a single zone on x = 0, y 0 to 1000, then the Hacker Grid and its route from
        /// CreateHackerGrid. Unlike AutoCreationHack, this method does not call RemoveDefaultGrid.
        /// </summary>
        public static void SetupAutomatedTestGrid3D()
        {

            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("Exclusion zone grid", new List<EVector3D>
            {
                new EVector3D(0,0,0),
                new EVector3D(0,1000,00),
            }), 2);
            CreateHackerGrid();
        }

        /// <summary>
        /// Same zone as SetupTestMovedPoints2 but with no offset, and three routes at once; the
        /// first two repeat SetupTestMovedPointsCrossing and SetupTestMovedPoints2. The third leg,
        /// from (-700,2000) to (1000,2700), crosses x = 0 at about (0,2288). It crosses the
        /// diagonal x + y = 3000 at t = 1700/2400 ≈ 0.71, near (504,2496).
        /// </summary>
        public static void SetupAutomatedEdgeCases2()
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("Exclusion zone edgecase2", new List<EVector3D>
            {
                new EVector3D(0,2000,0),
                new EVector3D(0,3000,0),
                new EVector3D(1000,2000,0),
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);

            Guid routeId1 = Guid.NewGuid();
            routeManager.CreateNewRoute("EdgeCase-moving-cross", new List<EVector3D>
            {
                new EVector3D(-700, 2400, 0),
                new EVector3D(-210,2500,0),
                new EVector3D(-190,2500,0),
                new EVector3D(190,2500,0),
                new EVector3D(210,2500,0),
                new EVector3D(700,2700,0)
            }, routeId1);

            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("EdgeCase-moving", new List<EVector3D>
            {
                new EVector3D(-700, 2300, 0),
                new EVector3D(-210,2400,0),
                new EVector3D(-190,2400,0),
                new EVector3D(190,2400,0),
                new EVector3D(210,2400,0),
                new EVector3D(700,1900,0)
            }, routeId);

            Guid routeId2 = Guid.NewGuid();
            routeManager.CreateNewRoute("EdgeCase-crossing", new List<EVector3D>
            {
                new EVector3D(-700,2000,0),
                new EVector3D(1000,2700,0),
            }, routeId2);
        }

        /// <summary>
        /// The zone is at x = -1000, y 0 to 1000, with five routes, several of which repeat the
        /// single-route scenarios above without offset.
        /// </summary>
        public static void SetupAutomatedEdgeCases()
        {

            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("Exclusion zone edgecase", new List<EVector3D>
            {
                new EVector3D(-1000,0,0),
                new EVector3D(-1000,1000,00),
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);

            Guid routeId0 = Guid.NewGuid();
            // The same shape as the SetupTestEdgeSegmentTouchingExclusionZoneReversed route
            // shifted 500 north. Its first leg meets the zone line at about (-1000,766.7).
            routeManager.CreateNewRoute("EdgeCase0-reverse", new List<EVector3D>
            {
                new EVector3D(-1400,700,00),
                new EVector3D(-800,800,00),
                new EVector3D(-700,1000,00)
            }, routeId0);

            Guid routeId = Guid.NewGuid();
            // Identical to the route of SetupTestEdgeSegmentTouchingExclusionZone with zero
            // offset.
            routeManager.CreateNewRoute("EdgeCase0", new List<EVector3D>
            {
                new EVector3D(-700,500,00),
                new EVector3D(-800,300,00),
                new EVector3D(-1400,200,00)
            }, routeId);

            Guid routeId1 = Guid.NewGuid();
            // Identical to the SetupTestSinglePointTouchingExclusionZone route with zero offset.
            routeManager.CreateNewRoute("EdgeCase1", new List<EVector3D>
            {
                new EVector3D(-700,400,00),
                new EVector3D(-800,200,00),
                new EVector3D(-700,100,00)
            }, routeId1);

            Guid routeId2 = Guid.NewGuid();
            // Stays west of the zone line, since x never exceeds -1200, and its last leg continues
            // south to y = -500.
            routeManager.CreateNewRoute("EdgeCase2", new List<EVector3D>
            {
                new EVector3D(-1300,500,00),
                new EVector3D(-1200,300,0),
                new EVector3D(-1200,-500,0)
            }, routeId2);

            Guid routeId3 = Guid.NewGuid();
            // The last leg runs along y = 0 from x = -900 to -1500. It passes through (-1000,0),
            // the lower end point of the zone line.
            routeManager.CreateNewRoute("EdgeCase3", new List<EVector3D>
            {
                new EVector3D(-700,-100,00),
                new EVector3D(-900,0,0),
                new EVector3D(-1500,0,0)
            }, routeId3);

        }


        /// <summary>
        /// The zone is at x = 1000, y 0 to 1000, with four routes that meet that line in different
        /// ways.
        /// </summary>
        public static void SetupAutomatedTestScenarios()
        {

            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine("Exclusion zone testscenarious", new List<EVector3D>
            {
                new EVector3D(1000,0,0),
                new EVector3D(1000,1000,00),
            }), 2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);

            Guid routeId = Guid.NewGuid();
            // Goes from x = 900 to 1100, and its second vertex (1000,500) lies exactly on the zone
            // line.
            routeManager.CreateNewRoute("Beginning Polyline", new List<EVector3D>
            {
                new EVector3D(900,300,00),
                new EVector3D(1000,500,00),
                new EVector3D(1100,600,0),
                new EVector3D(1500,700,0)
            }, routeId);

            Guid routeId1 = Guid.NewGuid();
            // Runs east to west, and its third vertex (1000,600) lies exactly on the zone line.
            routeManager.CreateNewRoute("End Polyline", new List<EVector3D>
            {
                new EVector3D(1500,800,00),
                new EVector3D(1100,700,00),
                new EVector3D(1000,600,00),
                new EVector3D(900,400,00)
            }, routeId1);

            Guid routeId2 = Guid.NewGuid();
            // Its first leg crosses the line at (1000,900), its second leg ends on the line at
            // (1000,800), and from there it heads back west.
            routeManager.CreateNewRoute("Irresolvable Polyline", new List<EVector3D>
            {
                new EVector3D(900,900,00),
                new EVector3D(1100,900,00),
                new EVector3D(1000,800,00),
                new EVector3D(900,600,00)
            }, routeId2);

            Guid routeId3 = Guid.NewGuid();
            // Crosses the line once, on the middle leg from (1100,200) to (900,200), at
            // (1000,200).
            routeManager.CreateNewRoute("Valid Polyline", new List<EVector3D>
            {
                new EVector3D(1300,100,00),
                new EVector3D(1100,200,00),
                new EVector3D(900,200,00),
                new EVector3D(500,100,00)
            }, routeId3);
        }
         /// <summary>
         /// Builds the same zone and nine-point route as the first zone and route of
         /// SetupTestExactllyOverlappingExclusionZones, without offset.
         /// </summary>
         public static void SetupAutomatedEdgeCases3()
        {

            CreateHackerExclusionZone(
                CreateHackerRunlineDigitizedLine(
                    "Exclusion zone Edge Case 3",
                    new List<EVector3D>
                    {
                new EVector3D(-3055.26117031563,2964.2100039376,0),
                new EVector3D(-989.785358660725,3428.376023163,0),
                new EVector3D(-1981.3033363212,2256.30646883256,0),
                new EVector3D(-2821.78307219312,4170.15533461202,0)
                    }),
                2);

            IRouteManager routeManager = GlobalSingleton.DataModel.GetRunlineManager(true);

            Guid routeId = Guid.NewGuid();
            routeManager.CreateNewRoute("Edge Case 3", new List<EVector3D>
            {
                new EVector3D(-2690.91798513553,2643.99100310915,0),
                new EVector3D(-3011.14455861821,3477.37561865558,0),
                new EVector3D(-1838.30512578117,3797.60572292357,0),
                new EVector3D(-2047.37616049863,1851.39924025228,0),
                new EVector3D(-983.076644823173,2906.78576909925,0),
                new EVector3D(-1345.93367684858,3837.3718635432297,0),
                new EVector3D(-234.66721030555,3656.2434730977,0),
                new EVector3D(-2551.65249636111,2400.66475857645,0),
                new EVector3D(-2098.24103694507,3519.10601506112,0)
            }, routeId);
        }
         /// <summary>
         /// Creates only a zone, with no route. The zone uses the points of the third zone of
         /// SetupTestExactllyOverlappingExclusionZones and the same line name as
         /// SetupAutomatedEdgeCases3.
         /// </summary>
         public static void SetupAutomatedEdgeCases4()
        {

            CreateHackerExclusionZone(
                CreateHackerRunlineDigitizedLine(
                    "Exclusion zone Edge Case 3",
                    new List<EVector3D>
                    {
                            new EVector3D(3055.26117031563,2964.2100039376,0),
                            new EVector3D(989.785358660725,3428.376023163,0),
                            new EVector3D(-1981.3033363212,2256.30646883256,0),
                            new EVector3D(-2821.78307219312,4170.15533461202,0)
                    }),
                2);
        }
        #region Creation of easy grid
        /// <summary>
        /// Builds the fixed Hacker Line (0,0)-(0,500) with the default radius 1. It then adds a
        /// runline at y = 300 from x = -200 to 200, which crosses that line at (0,300), and finally
        /// removes a grid named Grid3 D if one exists.
        /// </summary>
        public static void AutoCreationHackRunline()
        {
            CreateHackerExclusionZone(CreateHackerRunlineDigitizedLine());
            // This method goes through RunlineManager via GetManager rather than IRouteManager,
            // and CreateNewRunline takes no Guid.
            var runlineManager = GlobalSingleton.DataModel.GetManager<RunlineManager>(true);
            runlineManager.CreateNewRunline("Hacker Runline", new List<EVector3D> { new EVector3D(-200,300), new EVector3D(200,300) }, 0, false, false);

            RemoveDefaultGrid();

        }

        /// <summary>
        /// The order matters for RemoveDefaultGrid. The Hacker Grid is built and attached first,
        /// and the later removal matches only the name Grid3 D, so the new grid stays in place and
        /// is returned.
        /// </summary>
        public static Grid3D AutoCreationHack()
        {
            var grid = CreateHackerGrid();
            // The zone wraps the seven-point line from GetHackerDigitizedLinePoints with the
            // default radius 1.
            CreateHackerExclusionZone(CreateHackerDigitizedLine());
            RemoveDefaultGrid();

            return grid;
        }


        /// <summary>
        /// Builds a Grid3D from the fixed models and places it under a mission named Mission 1. It
        /// then runs Hack on the grid and turns its route points into a route in the first
        /// MissionPlan found among the route managers.
        /// </summary>
        private static Grid3D CreateHackerGrid()
        {
            var grid = new Grid3D();
            grid.EModel.Name = "Hacker Grid";
            grid.SetGridModel(GetGridModel());
            grid.SetGridZModel(GetGridZModel());

            // First throws InvalidOperationException when no MissionPlan route manager exists, so
            // one must already be present.
            IRouteManager planRouteManager = (MissionPlan)RouteManagerUtility.GetAllRouteManagers().Where(m => m is MissionPlan).First();
            var missionPlans = RouteManagerUtility.GetAllRouteManagers().Where(m => m is MissionPlan).FirstOrDefault() as MissionPlan;
            var vehicle = GlobalSingleton.DataModel.getSelectable<MissionVehicle>();
            // A new FlatFish mission is created on every call and added under the MissionVehicle
            // taken from the data model. Repeated calls therefore add further missions, all named
            // Mission 1.
            Mission mission = new NaviModel.MissionPlan.MissionTypes.FlatFish();
            mission.EModel.Name = "Mission 1";

            vehicle.AddChild(mission);

            // The grid goes to the first mission named Mission 1 in enumeration order, which may
            // be one left by an earlier call rather than the one just added. If no name matches,
            // the grid stays unattached but still goes through the steps below.
            var missions = GlobalSingleton.DataModel.getSelectables<Mission>();
            if (missions.Any())
            {
                foreach (var m in missions)
                {
                    if (m.EModel.Name == "Mission 1")
                    {
                        m.AddChild(grid);
                        break;
                    }
                }
            }

            // Hack runs after both models are set and the grid is attached, and the route is built
            // from GetRoutePoints only after Hack.
            grid.Hack();

            var routeId = Guid.NewGuid();
            planRouteManager.CreateNewRoute("Hacker Grid", grid.GetRoutePoints(), routeId);
            return grid;
        }

        /// <summary>
        /// Polygon grid settings: four sides, heading 45 degrees, surveyed leg length 4, step width
        /// 1, two legs.
        /// </summary>
        private static NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model.GridModel GetGridModel()
        {
            return new NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model.GridModel
            {
                NoOfSides = 4,
                Heading_deg = 45,
                SurveyedLegLength = 4,
                StepWidth = 1,
                NoOfLegs = 2,
                UsePolygon = true
            };
        }

        /// <summary>
        /// Only Height is set, to 1.
        /// </summary>
        private static NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model.GridZModel GetGridZModel()
        {
            return new NaviModel.MissionPlan.MissionItems.MobulaMissionItems.Model.GridZModel
            {
                Height = 1
            };
        }

        /// <summary>
        /// Starts with three points on x = 2 built with the two-argument constructor. It then walks
        /// a square with corners (±4,0) and (0,±4) at z levels from 0 to 1.
        /// </summary>
        private static List<EVector3D> GetHackerGridPoints()
        {

            return new List<EVector3D>
            {
            new EVector3D(2, 2),
            new EVector3D(2, 0),
            new EVector3D(2, -2),
            new EVector3D(4, 0,0),
            new EVector3D(00, 4,0),
            new EVector3D(0, 4,0.5),
            new EVector3D(4, 0,0.5),
            new EVector3D(4, 0,1),
            new EVector3D(0, 4,1),
            new EVector3D(0, 4,0),
            new EVector3D(-4, 0,0),
            new EVector3D(-4, 0,0.5),
            new EVector3D(0, 4,0.5),
            new EVector3D(0, 4,1),
            new EVector3D(-4, 0,1),
            new EVector3D(-4, 0,0),
            new EVector3D(0,-4,0),
            new EVector3D(0,-4,0.5),
            new EVector3D(-4, 0,0.5),
            new EVector3D(-4, 0,1),
            new EVector3D(0,-4,1),
            new EVector3D(0,-4,0),
            new EVector3D(4, 0,0),
            new EVector3D(4, 0,0.5),
            new EVector3D(00,-4,0.4),
            new EVector3D(00,-4,1),
            new EVector3D(4, 0,1),
        };

        }

        #endregion

        /// <summary>
        /// Every zone in the Setup methods is built on a line made here. The line is named, added
        /// to the LinesManager obtained with GetManager(true), and selected in the data model. It
        /// is then returned to the caller for CreateHackerExclusionZone.
        /// </summary>
        private static EDigitizedLine CreateHackerRunlineDigitizedLine(string name, List<EVector3D> points)
        {
            // The second constructor argument is 1 in all three line builders.
            var digitizedLine = new EDigitizedLine(points, 1);
            digitizedLine.EModel.Name = name;

            var linesManager = GlobalSingleton.DataModel.GetManager<LinesManager>(true);
            linesManager.AddChild(digitizedLine, true);
            // Because selection happens after AddChild, the line is already in the model when it
            // becomes the selection.
            GlobalSingleton.DataModel.Select(digitizedLine);
            return digitizedLine;
        }

        /// <summary>
        /// Same steps as the named overload, with a fixed two-point line (0,0)-(0,500) named Hacker
        /// Line.
        /// </summary>
        private static EDigitizedLine CreateHackerRunlineDigitizedLine()
        {
            var digitizedLine = new EDigitizedLine(
                new List<EVector3D>
                {
                    new EVector3D(0,0,0),
                    new EVector3D(0,500,0)
                },
                1);
            digitizedLine.EModel.Name = "Hacker Line";

            var linesManager = GlobalSingleton.DataModel.GetManager<LinesManager>(true);
            linesManager.AddChild(digitizedLine, true);
            GlobalSingleton.DataModel.Select(digitizedLine);
            return digitizedLine;
        }

        /// <summary>
        /// Same steps again, with the seven points from GetHackerDigitizedLinePoints; the name
        /// Hacker Line is the same one the parameterless overload above uses.
        /// </summary>
        private static EDigitizedLine CreateHackerDigitizedLine()
        {
            var digitizedLine = new EDigitizedLine(GetHackerDigitizedLinePoints(), 1);
            digitizedLine.EModel.Name = "Hacker Line";

            var linesManager = GlobalSingleton.DataModel.GetManager<LinesManager>(true);
            linesManager.AddChild(digitizedLine, true);
            GlobalSingleton.DataModel.Select(digitizedLine);
            return digitizedLine;
        }

        /// <summary>
        /// Seven points at z = 0, running from about (402,2018) in the north-east down to
        /// (-1814,-1665) in the south-west.
        /// </summary>
        private static List<EVector3D> GetHackerDigitizedLinePoints()
        {
            return new List<EVector3D>
            {
                new EVector3D(402.402,2017.602,0),
                new EVector3D(689.303,1140.879,0),
                new EVector3D(417.967,292.5388,0),
                new EVector3D(-164.76,-240.468,0),
                new EVector3D(-689.01,-1060.259,0),
                new EVector3D(-1092.777,-1658.201,0),
                               new EVector3D(-1813.859,-1665.237,00),
            };
        }

        /// <summary>
        /// Callers pass radius 2 or 4, except AutoCreationHackRunline and AutoCreationHack, which
        /// use the default 1. The settings point the zone's boundary at the given line and set
        /// AsACylinder, and ExclusionZoneUtility.CreateExclusionZone builds the zone from them.
        /// </summary>
        private static void CreateHackerExclusionZone(EDigitizedLine digitizedLine, double radius = 1)
        {
            var ezSettings = new ExclusionZone.ExclusionZoneSettings
            {
                boundary = { Target = digitizedLine },
                AsACylinder = true,
                Radius = radius
            };

            ExclusionZoneUtility.CreateExclusionZone(ezSettings);
        }

        /// <summary>
        /// Removes at most one Grid3D named Grid3 D, from the first mission in the data model's
        /// selectables that has one. The removal raises both the Notify and Remove events.
        /// </summary>
        private static void RemoveDefaultGrid()
        {
            var missions = GlobalSingleton.DataModel.getSelectables<Mission>();
            if (missions.Any())
            {
                bool found = false;

                foreach (var m in missions)
                {
                    var grids = m.GetChildren<Grid3D>();

                    foreach (var grid in grids)
                    {
                        // Uses an exact, case-sensitive name match, including the space.
                        if (grid.EModel.Name == "Grid3 D")
                        {
                            // Breaking right after RemoveChild stops the iteration over that
                            // mission's grids as soon as one is removed.
                            m.RemoveChild(grid, ESelectable.RemoveEvents.Notify | ESelectable.RemoveEvents.Remove);
                            found = true;
                            break;
                        }
                    }
                    // The found flag carries the inner break out to the mission loop, so later
                    // missions keep any grid with that name.
                    if (found)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list in which each point is multiplied by 100; the compound assignment in
        /// the lambda yields p * 100 for that list. Empty input gives an empty list.
        /// </summary>
        private static IList<EVector3D> RouteMToCm(IList<EVector3D> routeInCm)
        {
            return routeInCm.Select(p => p *= 100).ToList();
        }

    }

}
