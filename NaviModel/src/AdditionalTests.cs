using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using NaviModel.Runline;
using System.Collections.Generic;
namespace NaviModel
{
    /// <summary>
    /// Quick checks of nearest and next-segment lookup on a straight runline. Each method returns
    /// the bool from the Vessel test helper, which compares its result with the expected values
    /// passed in.
    /// </summary>
    public class RunlineSegmentQuickTest
    {

        /// <summary>
        /// Five points from 0 to 400 along X, scaled by 100, so points are 100 units apart in the
        /// test coordinates before scaling. The expected indices 2, 4, 6, 8 suggest each point
        /// spans two indices in the created runline.
        /// </summary>
        public static NMRunline GetRunline()
        {
            List<EVector3D> pathClassic = new List<EVector3D>();
            Alvetro.Utils.LocalGeometry.Add(pathClassic, 0, 0, 0);
            Alvetro.Utils.LocalGeometry.Add(pathClassic, 100, 0, 0);
            Alvetro.Utils.LocalGeometry.Add(pathClassic, 200, 0, 0);
            Alvetro.Utils.LocalGeometry.Add(pathClassic, 300, 0, 0);
            Alvetro.Utils.LocalGeometry.Add(pathClassic, 400, 0, 0);
            // Scaling happens before the runline is built, so the vessel positions in the tests
            // stay in the unscaled units while the runline is stored scaled.
            pathClassic = Geometry.scale(pathClassic, 100);

            return NMRunlineContainer.CreateNewRunlineFromPoints(new RunlineContainer(), pathClassic, 0, 0.4, "Runline", new NaviModelOptions.RunlineSettings());
        }

        /// <summary>
        /// Should be the first segment since it was the first segmen the Runline
        /// </summary>
        public static bool TestPreFirstSegment()
        {
            // Vessel at -50 lies before the first point, so the expected index is the first
            // segment, 2.
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(-50, 0, 0), 2);
        }


        /// <summary>
        /// Should be the second segment since its the one the vessel is allready sitting on
        /// </summary>
        public static bool TestSecondSegmentStartAtomSegment()
        {
            // At exactly 100 the vessel is on the shared point of two segments; the expected
            // answer is 2.
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(100, 0, 0), 2);
        }

        /// <summary>
        /// Second segment is closer, and should thus be the first
        /// </summary>
        public static bool TestFirstSegment()
        {
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(50, 0, 0), 2);
        }


        /// <summary>
        /// First segment is closest, and should thus be the first
        /// </summary>
        public static bool TestSecondSegment()
        {
            // At 150 the vessel is halfway along the second span, so 4 is expected.
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(150, 0, 0), 4);
        }

        /// <summary>
        /// Should find the closest segment, because because vessel is placed on both, but the second segment is closer
        /// </summary>
        public static bool TestSecondOnAtomSegment()
        {
            // At 300 the vessel sits on a shared point, and the expected result is 6, the later
            // segment.
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(300, 0, 0), 6);
        }


        /// <summary>
        /// Last sequential segment is [5-7], and the last point distance considers the distance between point 7 and the vessel
        /// </summary>
        public static bool TestPostLastSegment()
        {
            // Past the end at 500 the nearest is the last segment, index 8.
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(500, 0, 0), 8);
        }

        /// <summary>
        /// Next segment from first segment is [2-4]
        /// </summary>
        public static bool TestNextSegmentBeforeRunline()
        {
            // The arguments after the position are current segment, expected next segment,
            // inverted direction and an expected distance. From -50 the expected distance is 150,
            // which matches 100 to the next boundary plus the 50 before the start.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(-50, 0, 0), 2, 2, false, 150);
        }

        /// <summary>
        /// Next Segment is [4-6] even though it also considers the vessel is the on current sequential segment
        /// </summary>
        public static bool TestNextSegmentOnFirstSegment()
        {
            // Vessel at 50 on the first segment; the expected distance 50 is the remainder to the
            // point at 100.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(50, 0, 0), 2, 2, false, 50);
        }

        /// <summary>
        /// Next Segment is [4-6] since it is the segmemnt the vessel is currently traveling closest too
        /// </summary>
        public static bool TestNextSegmentToSecondSegment()
        {
            // A negative expected distance means the vessel has already passed the reference
            // point: 150 is 50 beyond 100.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(150, 0, 0), 2, 4, false, -50);
        }

        /// <summary>
        /// Nextsegment after the last segment is the last segment
        /// </summary>
        public static bool TestNextSegmentPastLastSegment()
        {
            // Beyond the end the next segment stays the last one and the distance grows negative,
            // here -200.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(500, 0, 0), 2, 4, false, -200);
        }

        /// <summary>
        /// Previous segment from first segment is [2-0]
        /// </summary>
        public static bool TestNextSegmentBeforeRunlineInvert()
        {
            // With invert set, direction runs toward the start, so -50 before the start gives -50.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(-50, 0, 0), 2, 2, true, -50);
        }

        /// <summary>
        /// Next Segment is [0-2] even though it also considers the vessel is the on current sequential segment
        /// </summary>
        public static bool TestNextSegmentOnFirstSegmentInvert()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(50, 0, 0), 4, 2, true, -50);
        }

        /// <summary>
        /// Previous Segment is [0-2] since it is the segmemnt the vessel is currently traveling closest too
        /// </summary>
        public static bool TestNextSegmentToSecondSegmentInvert()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(150, 0, 0), 4, 4, true, 50);
        }

        /// <summary>
        /// Next segment after the last segment is the last segment
        /// </summary>
        public static bool TestNextSegmentPastLastSegmentInvert()
        {
            // Inverted from segment 8 at 500: expects segment 6 and distance -250.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(500, 0, 0), 8, 6, true, -250);
        }
    }

    /// <summary>
    /// Same checks on a path with rounded corners, so segment indices no longer map to the simple
    /// 100-unit spacing.
    /// </summary>
    public class RunlineSegmenWithRoundedCornerstQuickTest
    {

        public static NMRunline GetRunline()
        {
            // Four corner points are rounded with the integer argument 200 / 40, which is 5.
            List<EVector3D> pathClassic = Geometry.RoundCornersPerfectlyProneToErrors(new List<EVector3D> { new EVector3D(0, 0, 0), new EVector3D(400, 0, 0), new EVector3D(400, 100, 0), new EVector3D(200, 100, 0) }, 200 / 40);

            // Scaling is applied after rounding, so the corner rounding works in unscaled units.
            pathClassic = Geometry.scale(pathClassic, 100);

            return NMRunlineContainer.CreateNewRunlineFromPoints(new RunlineContainer(), pathClassic, 0, 0.7, "Runline2", new NaviModelOptions.RunlineSettings());
        }


        /// <summary>
        /// Should be the first segment since it was the first segmen the Runline
        /// </summary>
        public static bool TestPreFirstSegment()
        {
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(-50, 0, 0), 2);
        }


        /// <summary>
        /// First segment is closest, and should thus be the first
        /// </summary>
        public static bool TestFirstSegment()
        {
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(50, 0, 0), 2);
        }


        /// <summary>
        /// First segment is closest, and should thus be the first
        /// </summary>
        public static bool TestSecondSegment()
        {
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(410, 0, 0), 4);
        }

        /// <summary>
        /// Last sequential segment is [5-7], and the last point distance considers the distance between point 7 and the vessel
        /// </summary>
        public static bool TestPostLastSegment()
        {
            return Vessel.Test_GetNearestSegment(GetRunline(), new EVector3D(550, 50, 0), 6);
        }

        /// <summary>
        /// Next segment from first segment is [2-4]
        /// </summary>
        public static bool TestNextSegmentBeforeRunline()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(-50, 0, 0), 2, 2, false, 150);
        }

        /// <summary>
        /// Next Segment is [3-4] even though it also considers the vessel is the on current sequential segment
        /// </summary>
        public static bool TestNextSegmentOnFirstSegment()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(50, 0, 0), 2, 2, false, 50);
        }

        /// <summary>
        /// Next Segment is [3-4] even though it also considers the vessel is the on current sequential segment
        /// </summary>
        public static bool TestNextSegmentOnFirstSegmentCloserToLastSegment()
        {
            // Point (300, 75) lies between the first leg and the return leg; the test expects the
            // next segment to stay 2 with distance 100.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(300, 75, 0), 2, 2, false, 100);
        }

        /// <summary>
        /// Next Segment is [4-6]
        /// </summary>
        public static bool TestNextSegmentToSecondSegment()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(450, 0, 0), 2, 4, false, -50);
        }

        /// <summary>
        /// Nextsegment after the last segment is the last segment
        /// </summary>
        public static bool TestNextSegmentPastLastSegment()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(550, 50, 0), 4, 6, false, -50);
        }

        /// <summary>
        /// Previous segment from first segment is [2-0]
        /// </summary>
        public static bool TestNextSegmentBeforeRunlineInvert()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(-50, 0, 0), 2, 2, true, -50);
        }

        /// <summary>
        /// Next Segment is [0-2] even though it also considers the vessel is the on current sequential segment
        /// </summary>
        public static bool TestNextSegmentOnFirstSegmentInvert()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(350, 0, 0), 4, 2, true, -50);
        }

        /// <summary>
        /// Previous Segment is [0-2] since it is the segmemnt the vessel is currently traveling closest too
        /// </summary>
        public static bool TestNextSegmentToSecondSegmentInvert()
        {
            // Inverted at 450, just past the corner start; expected distance is the small positive
            // value 5.
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(450, 0, 0), 4, 4, true, 5);
        }

        /// <summary>
        /// Next segment after the last segment is the last segment
        /// </summary>
        public static bool TestNextSegmentPastLastSegmentInvert()
        {
            return Vessel.Test_GetNextSequentialSegment(GetRunline(), new EVector3D(550, 50, 0), 8, 6, true, -50);
        }
    }
}
