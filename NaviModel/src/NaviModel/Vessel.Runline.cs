using System;
using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using NaviModel.Runline;

namespace NaviModel
{
    /// <summary>
    /// Runline following: the segment the vessel is sailing (sequential: it only moves on to the next segment
    /// once the vessel has passed the end of the current one in the direction of travel), the next-segment and
    /// next-parallel commands of the vehicle control window, and the next-segment figures the autopilot message
    /// carries (NaviScanVehicle: next_length / next_segExitHeading / next_arcRadius).
    /// </summary>
    public partial class Vessel
    {
        /// <summary>The runline segment being sailed (null: no runline).</summary>
        protected GRunline.Segment _currentRunlineSegment;

        /// <summary>Offset of the next parallel line from the current one, m (NMRunline.CreateParallelLine's default).</summary>
        public double ParallelStep_m { get; set; } = 10;

        private NextRunlineHelper _nextRunlineHelper;

        /// <summary>The next runline panel of this vessel, made on first use.</summary>
        public NextRunlineHelper NextRunlineHelper => _nextRunlineHelper ?? (_nextRunlineHelper = new NextRunlineHelper(this));

        /// <summary>Signed along-track distance to the end of the current segment (negative: passed), runline units.</summary>
        public double DistanceToEndOfSegment { get; protected set; } = double.NaN;

        /// <summary>
        /// Direction of travel (unit vector, east/north) at the travel end of the segment, and that end's point:
        /// the End waypoint and the outgoing bearing, or, running the line inverted, the Start waypoint and the
        /// reversed incoming bearing (bearings in radians from north, as GRunline's waypoint projection uses them).
        /// </summary>
        static void TravelEnd(GRunline.Segment segment, bool inverted, out EVector2D end, out EVector2D direction)
        {
            double bearing = inverted ? segment.BearingIN : segment.BearingOUT;
            direction = new EVector2D(Math.Sin(bearing), Math.Cos(bearing));
            if (inverted)
                direction = new EVector2D(-direction.x, -direction.y);
            end = inverted ? segment.Start.Coordinate : segment.End.Coordinate;
        }

        /// <summary>Signed along-track distance from the position to the travel end of the segment (negative once passed).</summary>
        public static double DistanceToSegmentEnd(GRunline.Segment segment, EVector3D position, bool inverted)
        {
            TravelEnd(segment, inverted, out EVector2D end, out EVector2D dir);
            return (end.x - position.x) * dir.x + (end.y - position.y) * dir.y;
        }

        /// <summary>The segment after this one in the direction of travel (the same one at the runline's end).</summary>
        static GRunline.Segment FollowingSegment(GRunline.Segment segment, bool inverted)
        {
            GRunline.Waypoint end = inverted ? segment.Start : segment.End;
            GRunline.Segment next = inverted ? end?.Previous : end?.Next;
            return next ?? segment;
        }

        /// <summary>
        /// Next sequential segment from the current one: the current segment while its travel end is still ahead,
        /// else the one after it (one step per call). distance = the signed along-track distance to the current
        /// segment's travel end. No current segment: the nearest one (RunlineSegmentQuickTest's start).
        /// </summary>
        public static GRunline.Segment GetNextSequentialSegment(NMRunline runline, GRunline.Segment current, EVector3D position,
                                                               bool inverted, out double distance)
        {
            distance = double.NaN;
            if (runline == null || position == null)
                return null;
            current = current ?? runline.GetNearestSegment(position);
            if (current == null)
                return null;
            distance = DistanceToSegmentEnd(current, position, inverted);
            return distance >= 0 ? current : FollowingSegment(current, inverted);
        }

        /// <summary>
        /// RunlineSegmentQuickTest's check: from the segment with currentSegmentId, the next sequential segment is
        /// expectedNextSegmentId and the signed distance to the current segment's travel end is expectedDistance
        /// (within 1e-6 of the runline's units).
        /// </summary>
        public static bool Test_GetNextSequentialSegment(NMRunline runline, EVector3D position, int currentSegmentId,
                                                         int expectedNextSegmentId, bool inverted, double expectedDistance)
        {
            var current = runline?.GetSegments()?.Find(s => s.ID == currentSegmentId);
            if (current == null)
                return false;
            var next = GetNextSequentialSegment(runline, current, position, inverted, out double distance);
            return next?.ID == expectedNextSegmentId && Math.Abs(distance - expectedDistance) < 1e-6;
        }

        /// <summary>Moves the current segment on as the vessel passes segment ends; call with each new position.</summary>
        public void UpdateCurrentRunlineSegment(EVector3D position)
        {
            var runline = Runline;
            if (runline == null)
            {
                _currentRunlineSegment = null;
                DistanceToEndOfSegment = double.NaN;
                return;
            }
            _currentRunlineSegment = GetNextSequentialSegment(runline, _currentRunlineSegment, position, InverseRunline,
                                                              out double distance);
            DistanceToEndOfSegment = _currentRunlineSegment == null ? double.NaN
                                   : DistanceToSegmentEnd(_currentRunlineSegment, position, InverseRunline);
        }

        /// <summary>The first segment to sail on a new runline: the first one, or the last one running it inverted.</summary>
        protected void ResetCurrentRunlineSegment()
        {
            var runline = Runline;
            var segments = runline?.GetSegments();
            _currentRunlineSegment = segments == null || segments.Count == 0 ? null
                                   : InverseRunline ? segments[segments.Count - 1] : segments[0];
            DistanceToEndOfSegment = double.NaN;
        }

        GRunline.Segment NextRunlineSegment =>
            _currentRunlineSegment == null ? null : FollowingSegment(_currentRunlineSegment, InverseRunline);

        /// <summary>Length of the segment after the current one (0: none, or the current one is the last).</summary>
        protected double lengthOfNextSegment
        {
            get
            {
                var next = NextRunlineSegment;
                return next == null || next == _currentRunlineSegment ? 0 : next.Length;
            }
        }

        /// <summary>Heading (degrees 0..360) at which the vessel leaves the segment after the current one.</summary>
        protected double exitHeadingOfNextSegment
        {
            get
            {
                var next = NextRunlineSegment;
                if (next == null)
                    return 0;
                double bearing = InverseRunline ? next.BearingIN + Math.PI : next.BearingOUT;
                double deg = bearing * Geometry.RAD2DEG % 360.0;
                return deg < 0 ? deg + 360.0 : deg;
            }
        }

        /// <summary>Turn radius of the segment after the current one when it is an arc, else 0 (straight).</summary>
        protected double arcRadiusOfNextSegment
        {
            get
            {
                var next = NextRunlineSegment;
                return next is GRunline.Arc arc && next != _currentRunlineSegment ? arc.Radius : 0;
            }
        }

        /// <summary>Vehicle control window "next segment": skip to the segment after the current one and tell the vehicle.</summary>
        public void OnNextSegmentCommand()
        {
            if (Runline == null)
                return;
            if (_currentRunlineSegment == null)
                ResetCurrentRunlineSegment();
            else
                _currentRunlineSegment = FollowingSegment(_currentRunlineSegment, InverseRunline);
            DistanceToEndOfSegment = double.NaN;
            TransmitUpdateRunline(Runline);
        }

        /// <summary>
        /// Vehicle control window "next parallel": a line parallel to the current one, ParallelStep_m away on the
        /// ParallelStepDirection side, becomes the runline (same surveying state and direction).
        /// </summary>
        public void OnNextParallel()
        {
            var runline = Runline;
            if (runline == null)
                return;
            double offset = ParallelStepDirection == ParallelDirection.Increasing ? ParallelStep_m : -ParallelStep_m;
            NMRunline parallel = runline.onCreateParallelLine(offset);
            if (parallel == null)
                return;
            OnNewRunline(parallel, CurrentSurveyingState, InverseRunline);
        }
    }
}
