/*
 * A waypoint placed at the first point of a polyline that crosses an illegal zone, paired with a
 * second marker at its last point, with the crossing drawn as a red line between them. The
 * polyline's begin, end or irresolvable flag decides the colors and whether each marker is drawn
 * or can be touched. Selecting the marker asks the runline manager for a 3D digitization polyline
 * between the two markers, tagged with a fresh guid. When that route ends at the end marker and
 * crosses no collidable object, both markers turn neutral and OnValidRouteCreated hands the route
 * on. Otherwise the digitization polyline is removed.
 */
using CaltaTec;
using Alvetro.Common.MGeometry;
using NaviModel.GeoFences.NoGoZones;
using NaviModel.MissionPlan.GeoFenceManagement.IntersectionAlgorithm;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.Model;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    internal class IntersectionMarker : Waypoint
    {
        /// <summary>
        /// The marker at the polyline's last point, built by the private constructor; it has no
        /// EndPoint and no polyline of its own.
        /// </summary>
        public readonly IntersectionMarker EndPoint;
        private const string SolverName = "Solver";
        /// <summary>
        /// Positions are multiplied by this before they are drawn or passed to the digitization
        /// polyline, while WithinDeadZone compares against the unscaled EndPoint.Position.
        /// </summary>
        private const int ToCentimeter = 100;

        private readonly
            IIntersectionAlgorithm intersectionAlgorithm;

        private readonly IStatefulPolyline statefulPolyline;

        /// <summary>
        /// Guid of the digitization polyline requested by the latest selection; it starts as
        /// Guid.Empty, and Manger_OnNewRouteCreated ignores routes with any other guid.
        /// </summary>
        private Guid solverGuid = Guid.Empty;

        public delegate void ValidRouteCreated(IntersectionMarker marker, IRoute validRoute);

        public event ValidRouteCreated OnValidRouteCreated;

        private List<EVector3D> intermediatePoints;
        private bool isDigitizationStarted = false;

        private bool shouldDrawEndPoint = false;
        private bool shouldDrawIntersectionLine = true;

        /// <summary>
        /// Chains to the private constructor with the first route point as this marker's position
        /// and a new end marker at the last point; the end marker is named "Resolve" there, and
        /// this marker's name is set afterwards.
        /// </summary>
        public IntersectionMarker(IStatefulPolyline statefulPolyline, string name, IIntersectionAlgorithm intersectionAlgorithm)
           : this(statefulPolyline.GetRoutePoints().FirstOrDefault(), new IntersectionMarker(statefulPolyline.GetRoutePoints().LastOrDefault()))
        {
            this.statefulPolyline = statefulPolyline;
            EModel.Name = name;
            InitializeIntermediatePoints(statefulPolyline.GetRoutePoints());
            InitializeMarkerState(statefulPolyline);
            this.intersectionAlgorithm = intersectionAlgorithm;
        }

        /// <summary>
        /// The end marker is built with endPoint null and never gets a statefulPolyline, so both
        /// ShouldTouchBase and ShouldDrawBase return true for it.
        /// </summary>
        private IntersectionMarker(EVector3D point, IntersectionMarker endPoint = null) : base(point, null)
        {
            EndPoint = endPoint;
            if (EndPoint != null)
            {
                EndPoint.EModel.Name = "Resolve";
            }
        }

        private void InitializeIntermediatePoints(IList<EVector3D> routePoints)
        {
            intermediatePoints = new List<EVector3D>();

            if (routePoints.Count < 2)
            {
                return;
            }

            // Copies only the interior points, so for five points indices 1, 2 and 3 are kept. A
            // polyline with two points, or with fewer because of the early return, leaves the list
            // empty.
            for (int idx = 1; idx < routePoints.Count - 1; idx++)
            {
                intermediatePoints.Add(routePoints[idx]);
            }
        }

        /// <summary>
        /// The flags are checked in order and the first match wins, so begin outranks end. With no
        /// flag set, the field defaults stay as they are.
        /// </summary>
        private void InitializeMarkerState(IStatefulPolyline statefulPolyline)
        {
            if (statefulPolyline.IsBeginingPolyline())
            {
                HandleBeginCase();
                return;
            }

            if (statefulPolyline.IsEndPolyline())
            {
                HandleEndCase();
                return;
            }

            if (statefulPolyline.IsIrresolvable())
            {
                HandleIrresolvableCase();
            }
        }

        /// <summary>
        /// For a begin polyline only the end marker is shown, colored and unnamed, because
        /// ShouldDrawBase hides this marker.
        /// </summary>
        private void HandleBeginCase()
        {
            SetColor(EndPoint, Color.Green);
            SetName(EndPoint, "");
            shouldDrawEndPoint = true;
        }

        /// <summary>
        /// For an end polyline this marker is drawn, colored and unnamed, while the end marker
        /// stays hidden.
        /// </summary>
        private void HandleEndCase()
        {
            SetColor(this, Color.Red);
            SetName(this, "");
            shouldDrawEndPoint = false;
        }

        private void HandleIrresolvableCase()
        {
            shouldDrawEndPoint = false;
        }

        private void SetColor(
            IntersectionMarker marker,
            Color color)
        {
            marker.WPColor = color;
        }

        private void SetName(IntersectionMarker marker, string name)
        {
            marker.EModel.Name = name;
        }

        /// <summary>
        /// Callback passed to CreateNew3DDigitizationPolyline. A route is accepted only when its
        /// last point lies within the dead zone of EndPoint and it crosses no collidable object. A
        /// rejection removes the digitization polyline and hides the end marker, while an
        /// acceptance leaves that polyline in place.
        /// </summary>
        private void Manger_OnNewRouteCreated(IRoute route)
        {
            if (route.GetGuid() != solverGuid)
            {
                return;
            }

            isDigitizationStarted = false;

            IList<EVector3D> newTempRoute = route.GetRoutePoints();
            if (!WithinDeadZone(newTempRoute.Last()))
            {
                CleanUp();
                return;
            }

            if (AnyIntersections(newTempRoute))
            {
                CleanUp();
                return;
            }

            SetColorAndStatesToNeutral();

            OnValidRouteCreated?.Invoke(this, route);
        }

        /// <summary>
        /// Each axis must differ from EndPoint's position by less than 0.05. For example, a last
        /// point (10.02, 5.00, 0) against (10.00, 5.04, 0) gives 0.02, 0.04 and 0 and passes, while
        /// a difference of 0.05 on any axis fails.
        /// </summary>
        private bool WithinDeadZone(EVector3D lastPoint)
        {
            if (lastPoint == null)
            {
                return false;
            }

            if (
                !(Math.Abs(lastPoint.X - EndPoint.Position.X) < 0.05)
                || !(Math.Abs(lastPoint.Y - EndPoint.Position.Y) < 0.05)
                || !(Math.Abs(lastPoint.Z - EndPoint.Position.Z) < 0.05)
            )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the intersection algorithm again on the new points against every collidable object;
        /// any stateful polyline in the result means part of the route still crosses a zone.
        /// </summary>
        private bool AnyIntersections(IList<EVector3D> points)
        {
            IList<ICollidableObject> collidableObjs = ExclusionManagement_Helper.GetCollidableObjects();
            List<IStatefulPolyline> test = intersectionAlgorithm.CalculateStatefulPolylines(collidableObjs, points).ToList();

            return test.Any();
        }

        private void CleanUp()
        {
            RemoveDigitizationPolyline();
            shouldDrawEndPoint = false;
        }

        private void SetColorAndStatesToNeutral()
        {
            WPColor = Color.White;
            EndPoint.WPColor = Color.White;
            shouldDrawEndPoint = false;
            shouldDrawIntersectionLine = false;
        }

        private void RemoveDigitizationPolyline()
        {
            GlobalSingleton.DataModel.GetRunlineManager(true).Remove3DDigitizationPolyline();
        }

        /// <summary>
        /// Each selection makes a new guid, so callbacks from earlier digitizations fail the guid
        /// check in Manger_OnNewRouteCreated.
        /// </summary>
        private void StartDigitizingResolverLine()
        {
            solverGuid = Guid.NewGuid();
            GlobalSingleton.DataModel.GetRunlineManager(true)
                .CreateNew3DDigitizationPolyline(
                    SolverName,
                    solverGuid, // One way to signal which polyline that was created.
                    Position * ToCentimeter,
                    EndPoint.Position * ToCentimeter,
                    Manger_OnNewRouteCreated,
                    true);
            isDigitizationStarted = true;
        }

        private void UpdateColorAndStates()
        {
            this.WPColor = Color.FromArgb(255, 192, 203);
            if (EndPoint == null)
            {
                return;
            }
            EndPoint.WPColor = Color.FromArgb(0, 0, 255);
            shouldDrawEndPoint = true;
        }

        private void DrawEndPoint(GLParameters glp)
        {
            if (EndPoint == null)
            {
                return;
            }
            EndPoint.DrawGL(glp);
        }

        /// <summary>
        /// Draws connected segments from this marker through each intermediate point to EndPoint.
        /// With start A, intermediates B and C, and end D, the segments are A-B, B-C and C-D; with
        /// no intermediates there is only A-D.
        /// </summary>
        private void DrawIntersectionLine(GLParameters glp)
        {
            if (EndPoint == null)
            {
                return;
            }

            EVector3D startPoint = Position;

            for (int idx = 0; idx < intermediatePoints.Count; idx++)
            {
                EVector3D endPoint = intermediatePoints[idx];
                glp.DrawLine(startPoint * ToCentimeter, endPoint * ToCentimeter, Color.Red, 10d);
                startPoint = endPoint;
            }

            glp.DrawLine(startPoint * ToCentimeter, EndPoint.Position * ToCentimeter, Color.Red, 10d);
        }

        /// <summary>
        /// A marker without a polyline, which is the end marker, can be touched. A marker whose
        /// polyline is flagged begin, end or irresolvable cannot.
        /// </summary>
        private bool ShouldTouchBase()
        {
            if (statefulPolyline == null)
            {
                return true;
            }
            if (statefulPolyline.IsIrresolvable())
            {
                return false;
            }
            if (statefulPolyline.IsBeginingPolyline())
            {
                return false;
            }
            if (statefulPolyline.IsEndPolyline())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike touching, a marker for an end polyline is still drawn; those for begin and
        /// irresolvable polylines are not.
        /// </summary>
        private bool ShouldDrawBase()
        {
            if (statefulPolyline == null)
            {
                return true;
            }
            if (statefulPolyline.IsIrresolvable())
            {
                return false;
            }
            if (statefulPolyline.IsBeginingPolyline())
            {
                return false;
            }
            return true;
        }

        public override void OnSelected()
        {
            StartDigitizingResolverLine();
            UpdateColorAndStates();
        }

        /// <summary>
        /// While digitizing, the end marker is hit-tested first with a 50-pixel radius, so it wins
        /// over this marker's 30-pixel test when both are near the cursor.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            if (!ShouldTouchBase())
            {
                return null;
            }

            if (EndPoint != null && isDigitizationStarted)
            {
                TouchedObject touch = EndPoint.GetMouseTouchPointWithinPixelRadius(glp, 50);
                if (touch != null)
                {
                    return touch;
                }
            }

            return GetMouseTouchPointWithinPixelRadius(glp, 30);
        }

        /// <summary>
        /// The end marker and the crossing line are drawn before the base waypoint, and they are
        /// drawn even when ShouldDrawBase hides this marker.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            if (shouldDrawEndPoint)
            {
                DrawEndPoint(Glp);
            }

            if (shouldDrawIntersectionLine)
            {
                DrawIntersectionLine(Glp);
            }

            if (!ShouldDrawBase())
            {
                return;
            }
            base.DrawGL(Glp);
        }
    }

}
