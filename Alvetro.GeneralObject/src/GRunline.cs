/*
 * Models a runline as a chain of waypoints and segments held in the container's object list, and
 * maps between KP (scale point) values and 2D or 3D positions along it. Add keeps the chain
 * alternating, and Finalise must run after the atoms are added: it numbers the atoms, lets each
 * segment build its geometry and derive its KP scale from the neighbouring waypoints, and indexes
 * one bounding box per segment in a box tree. PositionToKp searches that tree for candidate
 * segments and waypoints and picks the best projection, while KpToPosition bisects the list by KP.
 * Waypoints and segments find their neighbours and the runline depth through their Parent
 * container, so they only work once added. createParallel builds an offset copy atom by atom and
 * finalises it.
 */
using System;
using System.Collections.Generic;


using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace Alvetro.GeneralObject
{
    /// <summary>
    /// A runline is itself a KP provider and comparable by KP, so runlines can be ordered and
    /// searched the same way their atoms are.
    /// </summary>
    public class GRunline : Container, IRunlineAtom, IKpProvider, IKpComparable
    {
        public string Name;

        /// <summary>
        /// Every 3D coordinate produced by waypoints and segments takes its z from this value
        /// through the parent's Depth, so it acts as the runline-wide depth.
        /// </summary>
        protected float _depth = 0f;

        public double _linespace;
        /// <summary>
        /// Written by createParallel with the offset the parallel copy was built at.
        /// </summary>
        public double _parallelOffset;
        public double _laybackDistance;
        public double _crosslineKpOffset;
        public double _angleOffset;

        /// <summary>
        /// Horizontal plane through the start waypoint at the runline depth, built by Finalise;
        /// LineToKp intersects rays with it and returns null while it is still unset.
        /// </summary>
        private EPlane _plane;

        /// <summary>
        /// Built by Finalise from one box per segment in list order, so tree node n belongs to the
        /// n-th segment, which sits at list index 2n+1 when the chain alternates; PositionToKp
        /// depends on that mapping.
        /// </summary>
        public EBoxTree _boxTree;
 
        /// <summary>
        /// The values are bit masks meant to be combined with |; a new runline starts as STRAIGHT,
        /// and createParallel ORs PARALLEL and STRAIGHT into the existing type.
        /// </summary>
        [Flags]
        public enum RunlineTypes : uint
        {
            NONE = 0,
            REFERENCE = 1u << 0,
            STAR = 1u << 1,
            PARALLEL = 1u << 3,
            CROSS = 1u << 4,
            WAYPOINT = 1u << 5,
            STRAIGHT = 1u << 6,
            ARC = 1u << 7,
            WAVE = 1u << 8,
            BARGE = 1u << 9,
            ACTIVE = 1u << 10,
            CLIPPED = 1u << 11,
            AUTOPILOT = 1u << 12,
            GREATCIRCLE = 1u << 13,
            RHUMBLINE = 1u << 14,
            SPLIT = 1u << 15,
            AS_PLANNED = 1u << 27,
            AS_FACTUAL = 1u << 28,
            // Flags the program's runlines carry beside the ones above (no file shows their bits;
            // these are this program's own, in the bits left free).
            HAS_OFFSETS = 1u << 2,
            HAS_LINESPACE = 1u << 16,
            LAYBACK_RUNLINE = 1u << 17,
            VIRTUAL_RUNLINE = 1u << 18,
            Angle_runline = 1u << 19,
            SURVEY_RUNLINE = 1u << 20,
            Line_segment = 1u << 21,
            TransitEndOfSegment = 1u << 22,
            ContinueToNextSegment = 1u << 23,
            ToBeSaved = 1u << 24,
            SwitchFirstLast = 1u << 25,
            Centerline = 1u << 26,
            ProductionLine = 1u << 29,
            MainLine = 1u << 30
        }

        /// <summary>
        /// Row types of imported line files: a plain waypoint, or the rows of an arc (turn
        /// direction, or circle start, centre and circle on the spot). The codes are this
        /// program's own; no file shows them.
        /// </summary>
        public enum ArcType
        {
            NoArc = 0,
            LeftTurn = 1,
            RightTurn = 2,
            Circle = 3,
            Arc = 4,
            CircleOnSpot = 5
        }

        public enum ClockwiseType
        {
            counterclockwise = 0,
            clockwise = 1
        }

        /// <summary>
        /// Defaults to STRAIGHT, so a fresh runline carries that flag before any other is set.
        /// </summary>
        private RunlineTypes _type = RunlineTypes.STRAIGHT;

        public RunlineTypes Type
        {
            get => _type;
            set => _type = value;

        }

        /// <summary>
        /// The base ID is held as a string: the setter pads it to at least three digits (7 becomes
        /// "007", -1 becomes "-001"), and the getter parses it back with int.Parse, which throws if
        /// the string is not numeric.
        /// </summary>
        public int ID
        {
            get { return int.Parse(base.ID); }
            set { base.ID = value.ToString("D3"); }
        }

        /// <summary>
        /// Sums the Length of every atom; waypoints report 0, so the result is the total of the
        /// segment lengths. Every object must implement IRunlineAtom, or the foreach cast throws
        /// InvalidCastException.
        /// </summary>
        public double Length
        {
            get
            {
                double length = 0.0;

                foreach (IRunlineAtom obj in _objectList)
                {
                    length += obj.Length;
                }

                return length;
            }
        }

        /// <summary>
        /// Add never lets a segment come first, so this is the first waypoint, or null when the
        /// list is empty.
        /// </summary>
        public Waypoint Start
        {
            get
            {
                if (_objectList.Count > 0)
                {
                    BaseObject bo = _objectList[0];
                    if (bo is Waypoint wp)
                    {
                        return wp;
                    }
                }

                return null;
            }
        }

        public Waypoint End
        {
            get
            {
                if (_objectList.Count > 0)
                {
                    BaseObject bo = _objectList[_objectList.Count - 1];
                    if (bo is Waypoint wp)
                    {
                        return wp;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// KP of the first waypoint, or 0 for an empty runline.
        /// </summary>
        public double StartKP
        {
            get
            {
                if (Start is null)
                {
                    return 0;
                }

                return Start.StartKP;
            }
        }

        /// <summary>
        /// KP of the last waypoint, or 0 when the runline has no start waypoint.
        /// </summary>
        public double EndKP
        {
            get
            {
                if (Start is null)
                {
                    return 0;
                }

                return End.EndKP;
            }
        }

        public float Depth
        {
            get => _depth;
            // Changing the depth moves every 3D coordinate and the KP plane, so the whole runline
            // is finalised again, with KPs carried forward from the start (inverted false).
            set
            {
                _depth = value;
                Finalise(false);
            }
        }

        /// <summary>
        /// The ID setter turns -1 into "-001", which marks a runline that has no real number yet.
        /// </summary>
        public GRunline()
        {
            ID = -1;
        }

        /// <summary>
        /// Returns the live list itself, not a copy, so items added through it skip Add's ordering
        /// checks and get no NO or Parent.
        /// </summary>
        public List<BaseObject> Atoms => _objectList;

        /// <summary>
        /// Appends an atom while keeping the chain alternating: waypoint, segment, waypoint. It
        /// throws on null, on a segment as the first item, and on a segment directly after a
        /// segment.
        /// </summary>
        public override void Add(BaseObject obj)
        {
            if (obj == null)
            {
                throw new NullReferenceException("Runline.Add(null)!");
            }

            // make sure that there are not two Segments or two Waypoints in a row
            if (_objectList.Count > 0)
            {
                BaseObject bo = _objectList[_objectList.Count - 1];            // previous object
                // Two waypoints in a row: the recursive Add first inserts a Straight with scale
                // factor 0, so [WP] plus WP becomes [WP, Straight, WP]. Scale factor 0 makes
                // ResetKP later derive the scale from the two waypoints' KPs, or fall back to 1 if
                // either KP is unknown.
                if (obj is Waypoint wp && bo is Waypoint)
                {

                    // two waypoints in a row: add a default Straight Segment in between
                    Add(new Straight(0.0));
                }
                else if (obj is Segment && bo is Segment)
                {

                    // two segments in a row: WRONG
                    throw new ArgumentException("Successive segments are not allowed");
                }
            }
            else
            {
                // the first object is not allowed to be a segment
                if (obj is Segment)
                {
                    // The list is empty here, so a segment would become the first atom, which is
                    // not allowed.
                    throw new ArgumentException();
                }
            }

            // add object to list
            obj.NO = (uint)_objectList.Count;
            // NO is the 0-based list index at insertion. Atoms pass it into their
            // OrthogonalProjection results, and PositionToKp and GetNearestSegment index
            // _objectList with the projection's ID.
            obj.Parent = this;
            // Parent has to be set because waypoints and segments find their neighbours and the
            // depth through it.
            _objectList.Add(obj);
        }

        /// <summary>
        /// Recomputes everything derived from the atoms; inverted selects whether each segment
        /// derives its start KP from its end KP or the end from the start. It returns early with
        /// nothing built when the list is null or empty.
        /// </summary>
        public void Finalise(bool inverted)
        {
            if (_objectList == null)
            {
                return;
            }

            // reset _id to 1. for every runline
            if (_objectList.Count == 0)
            {
                return;
            }

            // id equals to the index of atom in list, where the first is 1.
            int startid = 0;
            // Each atom receives a 1-based ID, unlike the 0-based NO. Processing in list order
            // carries KPs forward: a segment writes its end waypoint's KP before the next segment
            // reads it. Example: start KP 0, a 500 m straight with factor 1 gives KP 0.5, which
            // then seeds the following segment.
            List<EBoundingBox> bbox = new List<EBoundingBox>();
            foreach (IRunlineAtom atom in _objectList)
            {
                atom.ID = ++startid;
                // Each atom is finalised before it is partitioned, because segment bounding boxes
                // read the geometry (_line, _arc) that Finalise builds.
                atom.Finalise(inverted);
                atom.Partition(bbox);
            }

            // The plane passes through the start waypoint's 3D point, which includes the depth,
            // and has a vertical normal, so it is the horizontal plane at runline depth.
            _plane = new EPlane(Start.Coordinate3D, new EVector3D(0, 0, 1));
            _boxTree = new EBoxTree();
            _boxTree.SetNodeBoxes(bbox);
        }

        /// <summary>
        /// Unions the boxes of all atoms with the += operator; waypoints add their own point and
        /// segments add their extents.
        /// </summary>
        public EBoundingBox BoundingBox()
        {
            EBoundingBox box = new EBoundingBox();
            foreach (IRunlineAtom obj in _objectList)
            {
                box += obj.BoundingBox();
            }

            return box;
        }

        /// <summary>
        /// Collects parameterised points in list order: each waypoint adds its position and KP,
        /// arcs add interior points spaced to stay within maxDeviation, and straights add nothing,
        /// since their ends are already waypoints.
        /// </summary>
        public void Partition(List<ParamPoint3D> poiList, double maxDeviation)
        {
            foreach (BaseObject obj in _objectList)
            {
                ((IRunlineAtom)obj).Partition(poiList, maxDeviation);
            }
        }

        /// <summary>
        /// Only segments add a box, one each in list order, which gives the node-to-segment mapping
        /// the box tree relies on.
        /// </summary>
        public void Partition(List<EBoundingBox> boxList)
        {
            foreach (BaseObject obj in _objectList)
            {
                ((IRunlineAtom)obj).Partition(boxList);
            }
        }

        /// <summary>
        /// The direction comes from the first waypoint, which asks its next segment whether the
        /// scale factor is negative; an empty runline counts as ascending.
        /// </summary>
        public bool DescendingKP()
        {
            IRunlineAtom atom = Start;
            return atom != null && atom.DescendingKP();
        }

        /// <summary>
        /// Returns 1 when the whole runline lies after kp in its direction of travel, -1 when it
        /// lies before, and 0 when kp falls between or on its end KPs. Example, ascending KP 2.0 to
        /// 3.5: kp 1.0 gives 1, kp 4.0 gives -1, kp 2.7 gives 0; a descending runline swaps the
        /// signs.
        /// </summary>
        public int CompareTo(double kp)
        {
            // compares the KP of this runline to the run-time KP
            // modified to respect the direction of increasing KP
            double start = StartKP;
            double end = EndKP;
            if (start > kp && end > kp)
            {
                // both ends lie above the runtime KP
                if (!DescendingKP())
                {
                    return 1;
                }

                return -1;
            }

            if (start < kp && end < kp)
            {
                // both ends lie below the runtime KP
                if (!DescendingKP())
                {
                    return -1;
                }

                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Intersects the ray from p along v with the runline's horizontal plane and projects the
        /// 2D part of the hit onto the runline. It returns null for a null p or v, before Finalise
        /// has built the plane, or when RayIntersection3D reports no hit.
        /// </summary>
        public OrthogonalProjection LineToKp(EVector3D p, EVector3D v)
        {
            if (p == null)
            {
                return null;
            }

            if (v == null)
            {
                return null;
            }

            if (_plane == null)
            {
                return null;
            }

            EVector3D i = null;
            if (_plane.RayIntersection3D(p, v, ref i))
            {
                return PositionToKp((EVector2D)i);
            }

            return null;

        }

        /// <summary>
        /// When the best projection lands on a waypoint, the choice falls to one of its two
        /// neighbouring segments; otherwise the projected atom is already a segment.
        /// </summary>
        public Segment GetNearestSegment(EVector2D p)
        {
            // modify to search for the nearest segment rather than the first segment or waypoint;

            OrthogonalProjection pos2kp = PositionToKp(p);
            if (pos2kp == null)
            {
                return null;
            }

            // The projection's ID is the NO of the atom it came from, so it can be used directly
            // as a list index.
            BaseObject bo = _objectList[(int)pos2kp.ID];
            if (bo is Waypoint start)
            {
                return GetClosestSegment(start.Previous, start.Next, start, p);
            }

            return (Segment)_objectList[(int)pos2kp.ID];
        }

        /// <summary>
        /// Decides between two segments that share a waypoint by measuring from the position to
        /// each segment's far end, not to the segment itself. Example: far ends 100 m and 40 m away
        /// return segment2; on a tie segment2 also wins. A null segment returns the other one.
        /// </summary>
        private Segment GetClosestSegment(Segment segment1, Segment segment2, Waypoint sharedWaypoint, EVector2D position)
        {


            if (segment1 == null)
            {
                return segment2;
            }

            if (segment2 == null)
            {
                return segment1;
            }

            Waypoint wpOtherEnd1 = segment1.Start;
            // The operator == compares coordinates, so a different waypoint object at the same
            // coordinate also counts as the shared end.
            if (wpOtherEnd1 == sharedWaypoint)
            {
                wpOtherEnd1 = segment1.End;
            }

            Waypoint wpOtherEnd2 = segment2.Start;
            if (wpOtherEnd2 == sharedWaypoint)
            {
                wpOtherEnd2 = segment2.End;
            }

            double distance1 = position.Distance(wpOtherEnd1.Coordinate);

            double distance2 = position.Distance(wpOtherEnd2.Coordinate);

            if (distance1 < distance2)
            {
                return segment1;
            }
            else
            {
                return segment2;
            }
        }

        /// <summary>
        /// Works in three phases: the nearest orthogonal projection onto candidate segments from
        /// the box tree, then the nearest candidate waypoint, then a choice among that waypoint's
        /// two neighbouring segments by projection class. It returns null until Finalise has built
        /// the box tree, or when the tree finds no nodes.
        /// </summary>
        public OrthogonalProjection PositionToKp(EVector2D p)
        {
            // where k is a 2N vector, N is the no. of node;
            // Max depth, h, is user preset number;
            // From the root, search 2N matrix
            // when d falls in K[0,1], search child nodes; set node count number;
            //      Set count = count + 1;
            //      if (count == h) it turns to brute force searching
            // when d falls out of the nearest child nodes, break search

            if (_boxTree == null)
            {
                return null;
            }

            List<int> nodes = _boxTree.FindNearestNodes(p);
            if (nodes.Count == 0)
            {
                return null;
            }

            OrthogonalProjection ortProj = null;

            // find the first nearest / projecteble segment among all projected segments 
            // near the first nearest bounding box or the 2nd
            foreach (int node in nodes)
            {
                // Node n maps to the segment at list index 2n+1 (node 0 to index 1, node 3 to
                // index 7). This holds only while waypoints and segments strictly alternate.
                int i = node * 2 + 1;
                Segment seg = (Segment)_objectList[i];
                OrthogonalProjection proj = seg.PositionToKp(p);
                // Only projections whose foot lies inside a segment count here; among those the
                // smallest Distance wins, and on a tie the earlier node is kept.
                if (proj.IsOrthogonal)
                {
                    if (ortProj == null)
                    {
                        ortProj = proj;
                        continue;
                    }

                    if (proj.Distance < ortProj.Distance)
                    {
                        ortProj = proj;
                    }
                }
            }

            // found the first nearest/projectible segment between the 2 most near bounding boxes            
            // if the corresponding projection is not orthogonal, search among all projected waypoints near the nearest bounding box 
            OrthogonalProjection bestProj;

            // Seeds the waypoint search with the end waypoint of the last node's segment. Example:
            // nodes [2, 5] start with index 12, the waypoint after segment 11.
            int j = nodes[nodes.Count - 1] * 2 + 2;
            Waypoint start = (Waypoint)_objectList[j];
            bestProj = start.PositionToKp(p);
            foreach (int node in nodes)
            {
                // Index 2n is the start waypoint of node n's segment, so every candidate segment
                // contributes its start and the last also its end; the closest by Distance becomes
                // bestProj.
                j = node * 2 + 0;
                start = (Waypoint)_objectList[j];
                OrthogonalProjection proj = start.PositionToKp(p);
                if (proj != null)
                {
                    if (bestProj == null)
                    {
                        bestProj = proj;
                    }
                    else
                    {
                        if (proj.Distance < bestProj.Distance)
                        {
                            bestProj = proj;
                        }
                    }
                }
            }

            // projected on the first nearest waypoint / the second waypoint between the 2 nearest bounding boxes
            j = (int)bestProj.ID;
            // Waypoint projections carry the waypoint's NO, so bestProj.ID selects the winning
            // waypoint.
            start = (Waypoint)_objectList[j];


            // proj1 comes from the segment entering the waypoint and proj2 from the one leaving
            // it; either is null at the first or last waypoint.
            Segment seg1 = start.Previous;
            OrthogonalProjection proj1 = seg1?.PositionToKp(p);

            Segment seg2 = start.Next;
            OrthogonalProjection proj2 = seg2?.PositionToKp(p);

            if (proj1 != null && proj2 != null)
            {
                // A segment projection found in the first phase wins when it is no farther than
                // both neighbour projections.
                if (ortProj != null && ortProj.Distance <= proj1.Distance && ortProj.Distance <= proj2.Distance)
                {

                    return ortProj;
                }
                else
                {
                    // the first segment proved to be orthogonal image
                    if (proj1.Projection == proj2.Projection)
                    {
                        // Both neighbours give the same class: if both are orthogonal, the nearer
                        // wins; two ExtrapolatedBefore results return proj1 and two
                        // ExtrapolatedAfter results return proj2. Any other shared class falls
                        // through to the checks below.
                        if (proj2.IsOrthogonal)
                        {
                            if (proj1.Distance < proj2.Distance)
                            {
                                return proj1;
                            }
                            else
                            {
                                return proj2;
                            }
                        }

                        if (proj1.Projection == OrthogonalProjection.Orthogonality.ExtrapolatedBefore)
                        {
                            return proj1;
                        }

                        if (proj2.Projection == OrthogonalProjection.Orthogonality.ExtrapolatedAfter)
                        {
                            return proj2;
                        }
                    }

                    else if (proj1.Projection == OrthogonalProjection.Orthogonality.ExtrapolatedBefore &&
                             proj2.Projection == OrthogonalProjection.Orthogonality.ExtrapolatedAfter)
                    {
                        // The point lies before the incoming segment and beyond the outgoing one,
                        // so the nearer of the two extrapolations is used.
                        if (proj1.Distance < proj2.Distance)
                        {
                            return proj1;
                        }
                        else
                        {
                            return proj2;
                        }
                    }
                    else if (proj1.Projection == OrthogonalProjection.Orthogonality.ExtrapolatedAfter &&
                             proj2.Projection == OrthogonalProjection.Orthogonality.ExtrapolatedBefore)
                    {
                        // waypoint was projected before and after at the same time
                        // THIS IS A VERY SPECIAL CASE!!!

                        double bearing = (p - start.Coordinate).anglexRAD() + 2 * Math.PI;

                        // The point lies past the end of the incoming segment and before the start
                        // of the outgoing one, in the wedge on the outer side of the corner. The
                        // bearing from the waypoint to the point, shifted by 2π, is compared
                        // against a bisector that starts at half the angle between the two segment
                        // normals.
                        double bisectRAD = proj1.Normal.angleRAD(proj2.Normal) * 0.5;

                        // the turn was to the right
                        if (proj1.DOL < 0)
                        {
                            // Negative DOL on the incoming projection takes the right-turn branch:
                            // the bisector is measured from the outgoing normal's angle, and
                            // shifted by 2π when it is more than π from the bearing so both lie in
                            // the same turn.
                            bisectRAD += proj2.Normal.anglexRAD();
                            if (Math.Abs(bisectRAD - bearing) > Math.PI)
                            {
                                bisectRAD += 2 * Math.PI;
                            }

                            // A point on the far side of the bisector gets a KP 1e-10 below the
                            // waypoint's scale point, so it resolves to the incoming side of the
                            // corner rather than exactly on the waypoint.
                            if (bearing > bisectRAD)
                            {
                                // check alternative, to the right side of this point
                                bestProj.KP = start.ScalePoint - 1e-10;
                            }
                        }

                        // the turn was to the left
                        else
                        {
                            // Left turn: the bisector is measured from the incoming normal rotated
                            // by π, with the same 2π shift as the right-turn branch.
                            bisectRAD += proj1.Normal.anglexRAD() + Math.PI;
                            if (Math.Abs(bisectRAD - bearing) > Math.PI)
                            {
                                bisectRAD += 2 * Math.PI;
                            }

                            if (bearing < bisectRAD)
                            {
                                // check alternative, to the left side of this point
                                bestProj.KP = start.ScalePoint - 1e-10;
                            }
                        }

                        // Returns the waypoint projection, with its KP nudged or unchanged.
                        return bestProj;
                    }
                }
            }

            // Reached when a neighbour is missing or no case above matched. An orthogonal proj1
            // competes with ortProj, and proj1 wins ties. If the waypoint is the last one (proj2
            // null), proj1 is compared with ortProj, and ortProj wins ties.
            if (proj1 != null)
            {
                if (proj1.IsOrthogonal)
                {
                    if (ortProj != null)
                    {
                        if (ortProj.Distance < proj1.Distance)
                        {
                            return ortProj;
                        }
                        else
                        {
                            return proj1;
                        }
                    }

                    return proj1;
                }

                if (proj2 == null)
                {
                    if (ortProj != null)
                    {
                        if (proj1.Distance < ortProj.Distance)
                        {
                            return proj1;
                        }
                        else
                        {
                            return ortProj;
                        }
                    }

                    return proj1;
                }
            }

            // Mirror of the proj1 checks for the outgoing segment, used for the first waypoint or
            // when proj1 was not orthogonal.
            if (proj2 != null)
            {
                if (proj2.IsOrthogonal)
                {
                    if (ortProj != null)
                    {
                        if (ortProj.Distance < proj2.Distance)
                        {
                            return ortProj;

                        }
                        else
                        {
                            return proj2;
                        }
                    }

                    return proj2;
                }

                if (proj1 == null)
                {
                    if (ortProj != null)
                    {
                        if (proj2.Distance < ortProj.Distance)
                        {
                            return proj2;
                        }
                        else
                        {
                            return ortProj;
                        }
                    }

                    return proj2;
                }
            }

            // Last resort when neither neighbour projection was accepted: the best orthogonal
            // segment projection, or null when there is none.
            if (ortProj != null)
            {
                return ortProj;
            }

            return null;
        }

        /// <summary>
        /// Bisects the list by KP with lower and upper indices; each probe's CompareTo says whether
        /// the atom lies before (-1), on (0) or after (1) kp in the runline's direction. With fewer
        /// than three atoms the loop never runs and the result is null.
        /// </summary>
        public OrthogonalDisplacement KpToPosition(double kp, EVector2D dolv)
        {
            // if we use a monotonic search, then access an random element should be O(logN)
            // see https://en.wikipedia.org/wiki/Monotonic_function

            OrthogonalDisplacement dol2pos = null;
            int lower = 0;
            int upper = _objectList.Count - 1;
            while (upper - lower > 1)
            {
                int idx = (lower + upper) / 2;
                IRunlineAtom atom = (IRunlineAtom)_objectList[idx];
                switch (atom.CompareTo(kp))
                {
                    case -1:
                        {
                            lower = idx;
                            break;
                        }

                    case 0:
                        {
                            // An exact hit sets upper equal to lower, which ends the loop, so this
                            // atom's displacement is returned.
                            upper = lower = idx;
                            dol2pos = atom.KpToPosition(kp, dolv);
                            break;
                        }

                    case 1:
                        {
                            upper = idx;
                            break;
                        }
                }

                // Once the bracket is two adjacent atoms, one of them is a segment. If the last
                // probe was a waypoint, the segment among lower and upper is used instead.
                // Example: [WP, S, WP] with kp inside S probes index 1 first, lower becomes 1, and
                // S computes the position.
                if (upper - lower == 1)
                {
                    // the waypoint overlaps the segment match where
                    // if the waypoint before subject to the last segment used
                    // if the waypoint after subject to the next segment
                    // but if both waypoint and segment before subject to segment before
                    // vice versa
                    if (atom is Waypoint)
                    {
                        atom = (IRunlineAtom)_objectList[idx = lower];
                        if (atom is Waypoint)
                        {
                            atom = (IRunlineAtom)_objectList[idx = upper];
                        }
                    }

                    dol2pos = atom.KpToPosition(kp, dolv);
                    break;
                }
            }

            return dol2pos;
        }

        public EVector3D KpToPosition(double kp, double dcc_m)
        {
            OrthogonalDisplacement pos2kp = KpToPosition(kp, new EVector2D(0.0, 0.0));

            // Moves the projected point along the negated normal by dcc_m; the first overload is
            // called with a zero offset vector, so only this shift is applied.
            return pos2kp.ProjectedPoint + (pos2kp.Normal * (-1.0 * dcc_m));
        }

        /// <summary>
        /// Builds a parallel runline offset by dol_m, keeping only atoms whose whole KP range lies
        /// within [min, max]. When min and max are within 1e-3 of each other no filter applies, so
        /// createParallel(d, 0, 0) copies every atom.
        /// </summary>
        public BaseObject createParallel(double dol_m, double min, double max)
        {
            GRunline para = new GRunline();

            for (int i = 0; i < Objects.Count; i++)
            {
                IRunlineAtom atom = Objects[i] as IRunlineAtom;
                if (atom != null)
                {
                    // Kept atoms pass through Add, so two kept waypoints that end up adjacent get
                    // a default Straight between them. Each parallel waypoint is still computed
                    // from its neighbours in this runline, not in the copy.
                    if (!(Math.Abs(min - max) > 1e-3) || (!(atom.StartKP < min) && !(atom.EndKP > max)))
                    {
                        BaseObject paraAtom = atom.createParallel(dol_m);
                        para.Add(paraAtom);

                        // Set on every kept atom with the same value, so the copy records the
                        // offset once any atom is kept.
                        para._parallelOffset = dol_m;
                    }

                }
            }

            para.Type |= RunlineTypes.PARALLEL | RunlineTypes.STRAIGHT;
            // Copied waypoints keep their KPs while the new segments have no scale factor yet, so
            // Finalise derives it from those KPs and the new lengths. Example: KPs 1.0 and 1.5
            // over a 520 m parallel straight give a factor of 500/520, about 0.96.
            para.Finalise(false);

            return para;
        }

        /// <summary>
        /// Unfiltered variant: every object is copied and must be an IRunlineAtom.
        /// </summary>
        public BaseObject createParallel(double dol_m)
        {
            GRunline para = new GRunline();

            for (int i = 0; i < Objects.Count; i++)
            {
                BaseObject obj = (Objects[i] as IRunlineAtom).createParallel(dol_m);
                para.Add(obj);

                para._parallelOffset = dol_m;
            }

            para.Type |= RunlineTypes.PARALLEL | RunlineTypes.STRAIGHT;
            para.Finalise(false);

            return para;
        }

        /// <summary>
        /// A point of the runline carrying its KP as a scale point; it has zero length, and its
        /// neighbouring segments are found through the parent container.
        /// </summary>
        public class Waypoint : BaseObject, IRunlineAtom, IKpProvider, IKpComparable
        {
            private EVector2D _crd;

            /// <summary>
            /// double.MaxValue marks a KP that is not known yet; ResetKP checks for it and replaces
            /// it with a derived value.
            /// </summary>
            public double _scalePoint = double.MaxValue;

            public int ID
            {
                get { return int.Parse(base.ID); }
                set { base.ID = value.ToString("D3"); }
            }

            public double Length => 0.0;

            /// <summary>
            /// Asks the parent for the sibling before this waypoint and returns it when it is a
            /// segment; returns null at the start of the runline. It needs Parent, which Add sets.
            /// </summary>
            public Segment Previous
            {
                get
                {
                    BaseObject bo;
                    while ((bo = Parent.GetPrevSibling(this)) != null)
                    {
                        if (bo is Segment seg)
                        {
                            return seg;
                        }
                    }

                    return null;
                }
            }

            /// <summary>
            /// Same as Previous but looks forward; returns null at the end of the runline.
            /// </summary>
            public Segment Next
            {
                get
                {
                    BaseObject bo;
                    while ((bo = Parent.GetNextSibling(this)) != null)
                    {
                        if (bo is Segment seg)
                        {
                            return seg;
                        }
                    }

                    return null;
                }
            }

            public EVector2D Coordinate => _crd;

            public EVector3D Coordinate3D
            {
                // The z value is the owning runline's depth, so the parent must be a GRunline; the
                // setter stores only the 2D part and keeps no depth of its own.
                get => new EVector3D(_crd.x, _crd.y, ((GRunline)_parent).Depth);
                set => _crd = new EVector2D(value);
            }

            public double Easting
            {
                get => _crd.x;
                set => _crd.x = value;
            }

            public double Northing
            {
                get => _crd.y;
                set => _crd.y = value;
            }

            public double ScalePoint
            {
                get => _scalePoint;
                set => _scalePoint = value;
            }

            /// <summary>
            /// StartKP and EndKP are both the scale point, so a waypoint is a single point on the
            /// KP axis.
            /// </summary>
            public double StartKP
            {
                get { return _scalePoint; }
            }

            public double EndKP
            {
                get { return _scalePoint; }
            }

            /// <summary>
            /// Without a KP the scale point stays double.MaxValue, and the adjacent segment fills
            /// it in during Finalise.
            /// </summary>
            public Waypoint(double x, double y)
            {
                _crd = new EVector2D(x, y);
            }

            public Waypoint(double x, double y, double scalePoint)
            {
                _crd = new EVector2D(x, y);
                _scalePoint = scalePoint;
            }

            public Waypoint(EVector2D coordinate, double scalePoint)
            {
                _crd = new EVector2D(coordinate);
                _scalePoint = scalePoint;
            }

            /// <summary>
            /// Takes its direction from the outgoing segment, or the incoming one at the end of the
            /// runline; a waypoint with neither counts as ascending.
            /// </summary>
            public bool DescendingKP()
            {
                Segment segment = Next;
                if (segment != null)
                {
                    return segment.DescendingKP();
                }

                segment = Previous;
                return segment != null && segment.DescendingKP();
            }

            /// <summary>
            /// Returns 1 when this waypoint lies after kp in the direction of travel, -1 when
            /// before, and 0 on equality. Example: scale point 2.5 with kp 3.0 gives -1 when
            /// ascending and 1 when descending.
            /// </summary>
            public int CompareTo(double kp)
            {
                // compares the KP of this atom to the given KP
                // modified to respect the direction of increasing KP
                if (!DescendingKP())
                {
                    if (_scalePoint > kp)
                    {
                        return 1;
                    }

                    if (_scalePoint < kp)
                    {
                        return -1;
                    }
                }
                else
                {
                    if (_scalePoint < kp)
                    {
                        return 1;
                    }

                    if (_scalePoint > kp)
                    {
                        return -1;
                    }
                }

                return 0;
            }

            /// <summary>
            /// A null waypoint makes both KP comparisons false, so in Segment.CompareTo a missing
            /// start or end never decides the result.
            /// </summary>
            public static bool operator >(Waypoint wp, double kp)
            {
                if (wp is null)
                {
                    return false;
                }

                return wp.ScalePoint > kp;
            }

            public static bool operator <(Waypoint wp, double kp)
            {
                if (wp is null)
                {
                    return false;
                }

                return wp.ScalePoint < kp;
            }
    public static bool operator !=(Waypoint wp, EVector2D crd) => !(wp == crd);
            /// <summary>
            /// Equality is by coordinate only; a null waypoint equals only a null coordinate.
            /// </summary>
            public static bool operator ==(Waypoint wp, EVector2D crd)
            {
                if (wp is null && crd is null)
                {
                    return true;
                }

                if (wp is null || crd is null)
                {
                    return false;
                }

                return wp.Coordinate == crd;
            }

            public static bool operator !=(Waypoint wp1, Waypoint wp2) => !(wp1 == wp2);
            /// <summary>
            /// Two waypoints are equal when their coordinates match, whatever their KPs; both null
            /// count as equal.
            /// </summary>
            public static bool operator ==(Waypoint wp1, Waypoint  wp2)
            {
                if (wp1 is null && wp2 is null)
                {
                    return true;
                }

                if (wp1 is null || wp2 is null)
                {
                    return false;
                }

                return wp1.Coordinate == wp2.Coordinate;
            }

            public override bool Equals(object ob)
            {
                // Needs the exact runtime type Waypoint, so instances of derived types never
                // compare equal here.
                if (ob.GetType() != typeof(Waypoint)){
                    return false;
                }
                Waypoint wpb = (Waypoint)ob;

                return this == wpb;
            }

            public override int GetHashCode()
            {
                // Truncates both coordinates to int and XORs them, so waypoints equal by
                // coordinate hash the same. Example: (10.7, 3.2) gives 10 ^ 3 = 9.
                return (int)_crd.x ^ (int)_crd.y;
            }

            /// <summary>
            /// Nothing to do: a waypoint's KP is written by the segments on either side during
            /// their ResetKP.
            /// </summary>
            public virtual void Finalise(bool inverted)
            {
            }

            public virtual void Partition(List<ParamPoint3D> poiList, double maxDeviation)
            {
                // Adds the waypoint's own point with the runline depth and its KP.
                poiList.Add(new ParamPoint3D(_crd.x, _crd.y, ((GRunline)_parent).Depth, _scalePoint));
            }

            /// <summary>
            /// Adds no box, so the box tree holds segments only, which keeps the node-to-index
            /// mapping exact.
            /// </summary>
            public virtual void Partition(List<EBoundingBox> boxList)
            {
            }

            public EBoundingBox BoundingBox()
            {
                EBoundingBox box = new EBoundingBox();
                box.Add(Coordinate3D);
                return box;
            }

            /// <summary>
            /// The direction comes from the incoming segment's outgoing bearing, or from the
            /// outgoing segment's incoming bearing at the first waypoint, as the unit vector (sin
            /// b, cos b). The result is marked Clamped with dal 0 and the waypoint's own KP.
            /// </summary>
            public virtual OrthogonalProjection PositionToKp(EVector2D p)
            {
                Segment pre = Previous;
                double bearing = pre != null ? pre.BearingOUT : Next.BearingIN;
                EVector2D normal = new EVector2D(Math.Sin(bearing), Math.Cos(bearing));
                normal = normal.hat();

                OrthogonalProjection result = new OrthogonalProjection(NO, p);
                result.SetProjectionResults(Coordinate3D, normal, OrthogonalProjection.Orthogonality.Clamped,
                                            0.0, _scalePoint);
                return result;
            }

            /// <summary>
            /// Returns the waypoint's own position whatever kp is, with the same bearing choice as
            /// PositionToKp.
            /// </summary>
            public virtual OrthogonalDisplacement KpToPosition(double kp, EVector2D dolv)
            {
                Segment pre = Previous;
                double bearing = pre != null ? pre.BearingOUT : Next.BearingIN;
                OrthogonalDisplacement result = new OrthogonalDisplacement(NO, kp, dolv, bearing);
                result.SetDisplacementResults(Coordinate3D);
                return result;
            }

            /// <summary>
            /// Passes neighbour coordinates to Geometry.getParallel only when the neighbouring
            /// segment is a Straight (the start of the previous one, the end of the next one);
            /// other neighbours pass null. The copy keeps this waypoint's KP.
            /// </summary>
            public BaseObject createParallel(double dol_m)
            {
                EVector2D crd1 = (Previous is Straight)? ((Straight)Previous).Start.Coordinate:null;
                EVector2D crd = Coordinate;
                EVector2D crd2 = (Next is Straight)? ((Straight)Next).End.Coordinate : null;

                EVector2D crdPara = Geometry.getParallel(crd1, crd, crd2, dol_m);

                return new Waypoint(crdPara.x, crdPara.y, _scalePoint);
            }
        }

        /// <summary>
        /// Link between two waypoints that turns distance along it into KP: KP changes by Length *
        /// ScaleFactor / _scaleUnit from start to end. A negative factor means KP descends along
        /// the runline.
        /// </summary>
        public abstract class Segment : BaseObject, IRunlineAtom, IKpProvider, IKpComparable
        {
            /// <summary>
            /// Divides length times scale factor, so a factor of 1 advances KP by 1 for every 1000
            /// length units.
            /// </summary>
            protected double _scaleUnit = 1000;

            /// <summary>
            /// double.MaxValue marks an unknown factor, 0 asks ResetKP to derive it from the
            /// waypoint KPs, and any other value is used as given.
            /// </summary>
            protected double _scaleFactor = double.MaxValue;

            public int ID
            {
                get { return int.Parse(base.ID); }
                set { base.ID = value.ToString("D3"); }
            }

            public virtual double LineBearingOrArcLength => 0.0;

            public virtual double Length => 0.0;

            /// <summary>
            /// Walks back through the parent to the waypoint before this segment; returns null when
            /// there is none.
            /// </summary>
            public Waypoint Start
            {
                get
                {
                    BaseObject bo;
                    while ((bo = Parent.GetPrevSibling(this)) != null)
                    {
                        if (bo is Waypoint start)
                        {
                            return start;
                        }
                    }

                    return null;
                }
            }

            public Waypoint End
            {
                get
                {
                    BaseObject bo;
                    while ((bo = Parent.GetNextSibling(this)) != null)
                    {
                        if (bo is Waypoint end)
                        {
                            return end;
                        }
                    }

                    return null;
                }
            }

            public double ScaleFactor
            {
                get => _scaleFactor;
                set => _scaleFactor = value;
            }

            /// <summary>
            /// Both KP properties read the neighbouring waypoints, so they need the segment to sit
            /// between two waypoints.
            /// </summary>
            public double StartKP
            {
                get { return Start.StartKP; }
            }

            public double EndKP
            {
                get { return End.EndKP; }
            }

            public Segment()
            {
            }

            public Segment(double scalefactor)
            {
                _scaleFactor = scalefactor;
            }

            /// <summary>
            /// Settles either the scale factor or a waypoint KP, depending on what is known.
            /// Unknown factor: derive it or fall back to ±1, then recurse. Factor 0: derive it from
            /// both KPs, or fall back to 1. Known factor: propagate a KP across the segment's
            /// Length.
            /// </summary>
            public void ResetKP(bool inverted, Waypoint start, Waypoint end)
            {
                // Math.Abs also catches -double.MaxValue, so an unknown descending factor takes
                // this branch too.
                if (Math.Abs(_scaleFactor) == double.MaxValue)
                {
                    // current scale factor is not valid: attempt to recompute
                    // the waypoints have valid scalepoints:
                    // --> create segment with scale factor == 0
                    // otherwise:
                    // --> calculate scale factor
                    if (start.ScalePoint != double.MaxValue && end.ScalePoint != double.MaxValue)
                    {
                        // Equal KPs would give a factor of 0, so they are pushed 2e-7 apart.
                        // Example: both 2.0 become 1.9999999 and 2.0000001, and over 100 m the
                        // recursion derives a factor of 2e-6.
                        if (Math.Abs(start.ScalePoint - end.ScalePoint) < 1e-8)
                        {
                            // but for extreme cases of a straight arc, the constant 1e-7 is not suitable
                            start.ScalePoint -= 1e-7;
                            end.ScalePoint += 1e-7;
                        }

                        _scaleFactor = 0.0;
                    }
                    else
                    {
                        // With a KP missing, the unknown factor collapses to ±1 by its sign
                        // (+MaxValue gives 1), and the recursion then propagates KP along the
                        // length.
                        if (_scaleFactor < 0)
                        {
                            _scaleFactor = -1.0;
                        }
                        else
                        {
                            _scaleFactor = 1.0;
                        }
                    }

                    ResetKP(inverted, start, end);
                }
                else if (_scaleFactor == 0.0)
                {
                    // segment is a dummy: assume distance == 0 m / 100 M
                    // calculate what the correct scale factor must be (involve scale here)

                    if (start.ScalePoint == double.MaxValue || end.ScalePoint == double.MaxValue)
                    {
                        // A dummy factor with a missing KP falls back to 1 and propagates, so a
                        // default Straight between two new waypoints spaces their KPs by length.
                        _scaleFactor = 1;
                        ResetKP(inverted, start, end);
                    }
                    else
                    {
                        // Example: start 1.0, end 1.5, length 500 gives (0.5 * 1000) / 500 = 1.0.
                        // For a zero length the factor stays 0, which the KpToPosition methods
                        // treat as no movement along the segment.
                        double dist = Length;
                        if (dist > 0)
                        {
                            _scaleFactor = ((end.ScalePoint - start.ScalePoint) * _scaleUnit / dist); // kp per km integer (ex. from kp minus to kp plus )
                        }
                    }

                }
                else
                {
                    // Inverted: the start KP is derived from the end, with a missing end KP taken
                    // as 0. Example: end 0, length 250, factor 1 gives start -0.25.
                    if (inverted)
                    {
                        if (end.ScalePoint == double.MaxValue)
                        {
                            end.ScalePoint = 0;
                        }

                        start.ScalePoint = end.ScalePoint - ((Length) * _scaleFactor / _scaleUnit); // meter * kp-per-meter
                    }
                    else
                    {
                        // Forward: a missing start KP becomes 0. Example: length 750 with factor 1
                        // gives end 0.75; with factor -1 it gives -0.75.
                        if (start.ScalePoint == double.MaxValue)
                        {
                            start.ScalePoint = 0;
                        }

                        end.ScalePoint = start.ScalePoint + ((Length) * _scaleFactor / _scaleUnit); // meter * kp-per-meter
                    }
                }
            }

            /// <summary>
            /// KP at distance dal along the segment, measured from the start, or from the end when
            /// inverted. Example: start 3.0, factor 1, dal 200 gives 3.2. Values within 1e-10 of
            /// zero are snapped to 0.
            /// </summary>
            public double InterpolateKP(bool inverted, double dal)
            {
                double kp = 0;

                if (inverted)
                {
                    kp = End.ScalePoint - (dal * _scaleFactor / _scaleUnit);
                }
                else
                {
                    kp = Start.ScalePoint + (dal * _scaleFactor / _scaleUnit);
                }

                if (Math.Abs(kp) < 1e-10)
                {
                    kp = 0;
                }

                return kp;
            }

            /// <summary>
            /// Returns 1 when the whole segment lies after kp in the direction of travel, -1 when
            /// before, and 0 when kp lies within or on its ends. Example, ascending 1.0 to 1.5: kp
            /// 1.2 gives 0 and kp 0.8 gives 1.
            /// </summary>
            public int CompareTo(double kp)
            {
                // compares the KP of this atom to the given KP
                // modified to respect the direction of increasing KP

                if (!DescendingKP())
                {
                    if (Start > kp)
                    {
                        return 1;
                    }

                    if (End < kp)
                    {
                        return -1;
                    }
                }
                else
                {
                    if (Start < kp)
                    {
                        return 1;
                    }

                    if (End > kp)
                    {
                        return -1;
                    }
                }

                return 0;
            }

            // the bearing when progressing INTO and OUT of this segment
            public abstract double BearingIN { get; }
            public abstract double BearingOUT { get; }

            public abstract BaseObject createParallel(double dol_m);

            public virtual OrthogonalProjection PositionToKp(EVector2D p)
            {
                throw new NotImplementedException();
            }

            public virtual OrthogonalDisplacement KpToPosition(double kp, EVector2D dolv)
            {
                throw new NotImplementedException();
            }

            /// <summary>
            /// The base version only settles KPs; derived types build their geometry first, because
            /// ResetKP reads Length.
            /// </summary>
            public virtual void Finalise(bool inverted)
            {
                Waypoint start = Start;
                Waypoint end = End;
                ResetKP(inverted, start, end);
            }

            public virtual EBoundingBox BoundingBox()
            {
                throw new NotImplementedException();
            }

            public virtual void Partition(List<ParamPoint3D> poiList, double maxDeviation)
            {
                throw new NotImplementedException();
            }

            public virtual void Partition(List<EBoundingBox> boxList)
            {
                // One box per segment, added in list order; the box tree's node-to-index mapping
                // relies on this.
                boxList.Add(BoundingBox());
            }

            protected EVector3D Coordinate3D(EVector2D p)
            {
                // Lifts a 2D point to the parent runline's depth, so the parent must be a
                // GRunline.
                return new EVector3D(p.x, p.y, ((GRunline)_parent).Depth);
            }

            public bool DescendingKP()
            {
                // Only a negative factor counts as descending, so an unknown factor (+MaxValue) or
                // a dummy 0 counts as ascending.
                return _scaleFactor < 0;
            }

        }

        /// <summary>
        /// Straight segment stored as an implicit line from the start to the end waypoint, rebuilt
        /// on each Finalise.
        /// </summary>
        public class Straight : Segment
        {
            private ELine2D _line;

            public override double LineBearingOrArcLength => BearingOUT;

            /// <summary>
            /// Length is the magnitude of the line's direction vector, so it is only valid after
            /// Finalise has built _line.
            /// </summary>
            public override double Length => _line.Direction.len();

            public Straight()
            {
            }

            public Straight(double scaleFactor) : base(scaleFactor)
            {
            }


            /// <summary>
            /// A straight keeps one direction, so the incoming and outgoing bearings match: the
            /// x-axis angle of the direction converted with Stadef.AngleToBearing.
            /// </summary>
            public override double BearingIN
            {
                get
                {
                    EVector2D vIN = _line.Direction;
                    double angle = vIN.anglexRAD();
                    return Stadef.AngleToBearing(angle);
                }
            }

            public override double BearingOUT
            {
                get
                {
                    EVector2D vOUT = _line.Direction;
                    double angle = vOUT.anglexRAD();
                    return Stadef.AngleToBearing(angle);
                }
            }

            /// <summary>
            /// The line is rebuilt before ResetKP because ResetKP reads Length, which comes from
            /// _line.
            /// </summary>
            public override void Finalise(bool inverted)
            {
                Waypoint start = Start;
                Waypoint end = End;

                // straight is specified as an implicit line (start, end) -- faster calculations
                _line = new ELine2D(start.Coordinate, end.Coordinate);

                ResetKP(inverted, start, end);
            }

            public override void Partition(List<ParamPoint3D> poiList, double maxDeviation)
            {
                // a straight segment requires no more than 2 points which are created anyway
            }

            /// <summary>
            /// The two end waypoints bound the straight, at the runline depth.
            /// </summary>
            public override EBoundingBox BoundingBox()
            {
                EBoundingBox box = new EBoundingBox();
                box.Add(Start.Coordinate3D);
                box.Add(End.Coordinate3D);
                return box;
            }

            /// <summary>
            /// The line parameter fac of the foot point sets the class: below 0 the foot lies
            /// before the start and dal is negative, above 1 it lies after the end, otherwise on
            /// the segment. Example: a foot 20 m past the end of a 100 m straight gives
            /// ExtrapolatedAfter with dal 120.
            /// </summary>
            public override OrthogonalProjection PositionToKp(EVector2D p)
            {
                // turn back into classic straight
                Waypoint start = Start;
                OrthogonalProjection.Orthogonality onSegment = OrthogonalProjection.Orthogonality.Orthogonal;
                double dal = 0.0;

                double fac = _line.t(p);
                EVector2D ep = _line.f(fac);
                if (fac < 0)
                {
                    // the projection of the point onto the straight line is outside the segment:
                    onSegment = OrthogonalProjection.Orthogonality.ExtrapolatedBefore;
                    dal = -(ep - start.Coordinate).len();
                }
                else if (fac > 1)
                {
                    onSegment = OrthogonalProjection.Orthogonality.ExtrapolatedAfter;
                    dal = (ep - start.Coordinate).len();
                }
                else
                {
                    dal = (ep - start.Coordinate).len();
                }

                OrthogonalProjection result = new OrthogonalProjection(NO, p);

                // KP is always interpolated from the start waypoint, which has a valid KP whether
                // the runline was finalised forward or inverted.
                double kp = InterpolateKP(false, dal);

                result.SetProjectionResults(Coordinate3D(ep), _line.Normal, onSegment, dal, kp);
                return result;
            }

            public override OrthogonalDisplacement KpToPosition(double kp, EVector2D dolv)
            {
                Waypoint start = Start;

                // Converts the KP difference back into distance from the start. Example: start
                // 2.0, factor 1, kp 2.3 gives 300 m; a factor of 0 gives 0 m, which returns the
                // start point.
                double distance = _scaleFactor != 0 ? (kp - start.ScalePoint) / _scaleFactor * _scaleUnit : 0;

                EVector2D pos = new EVector2D();
                double bearing = BearingIN;
                // Steps along the bearing with sin for easting and cos for northing, which treats
                // the bearing as measured from north.
                pos.x = start.Easting + distance * Math.Sin(bearing);
                pos.y = start.Northing + distance * Math.Cos(bearing);
                OrthogonalDisplacement result = new OrthogonalDisplacement(NO, kp, dolv, bearing);
                result.SetDisplacementResults(Coordinate3D(pos));
                return result;
            }

            public override BaseObject createParallel(double dol_m)
            {
                // The copy has no scale factor and no line until Finalise in the parallel runline
                // builds both from the new waypoints around it.
                return new Straight();
            }
        }

        /// <summary>
        /// Circular arc between two waypoints with a given radius and turn direction; its centre
        /// and central angle are solved from the chord in Finalise.
        /// </summary>
        public class Arc : Segment
        {
            private double _radius;
            private double _centralAngle;
            /// <summary>
            /// True for clockwise arcs; it selects which side of the chord the centre falls on and
            /// the sign of every tangent and radial offset.
            /// </summary>
            private bool _cw = true;

            private EVector2D _center;
            private EArc2D _arc;
            private ERay2D _rayFromStart;
            private ERay2D _rayFromEnd;

            public EVector2D Center => _center;

            public double Radius => _radius;

            public bool CW => _cw;

            public bool CCW => !_cw;

            /// <summary>
            /// Returns the central angle in radians rather than a length; an angle of 2π or more,
            /// the major-arc marker set by the constructors, reports 0.
            /// </summary>
            public double ArcLength
            {
                get
                {
                    if (_centralAngle >= 2 * Math.PI)
                    {
                        return 0.0;
                    }

                    return _centralAngle;
                }
            }

            /// <summary>
            /// Signed turn angle: positive for counter-clockwise arcs and negative for clockwise
            /// ones.
            /// </summary>
            public override double LineBearingOrArcLength
            {
                get
                {
                    if (!CW)
                    {
                        return ArcLength;
                    }

                    return -ArcLength;
                }
            }

            /// <summary>
            /// Arc length is the angle times the radius. Example: radius 200 with angle π/2 gives
            /// about 314.16.
            /// </summary>
            public override double Length => ArcLength * _radius;

            public double AngleToSTART => (Start.Coordinate - _center).anglexRAD();

            public double AngleToEND => (End.Coordinate - _center).anglexRAD();

            public double BearingToSTART => Stadef.AngleToBearing(AngleToSTART);

            public double BearingToEND => Stadef.AngleToBearing(AngleToEND);

            /// <summary>
            /// The tangent at the start is the radial angle turned by -π/2 for clockwise and +π/2
            /// for counter-clockwise arcs, then converted to a bearing; BearingOUT does the same at
            /// the end.
            /// </summary>
            public override double BearingIN =>
                Stadef.AngleToBearing(AngleToSTART + ((CW) ? (-0.5 * Math.PI) : (0.5 * Math.PI)));

            public override double BearingOUT =>
                Stadef.AngleToBearing(AngleToEND + ((CW) ? (-0.5 * Math.PI) : (0.5 * Math.PI)));

            public Arc(double radius)
            {
                // The sign of the radius selects the direction: positive is clockwise, negative
                // counter-clockwise, and the stored radius is always the magnitude.
                _cw = radius > 0.0;
                _radius = Math.Abs(radius);
            }

            public Arc(double radius, bool clockWise)
            {
                _cw = clockWise;
                _radius = Math.Abs(radius);
            }

            public Arc(double radius, bool clockWise, double scaleFactor) : base(scaleFactor)
            {
                _cw = clockWise;
                _radius = Math.Abs(radius);
            }

            public Arc(double radius, bool clockWise, bool majorArc)
            {
                _cw = clockWise;
                _radius = Math.Abs(radius);
                if (majorArc)
                {
                    // A central angle of 2π marks the arc as major, so Finalise takes the solution
                    // above π.
                    _centralAngle = 2 * Math.PI;
                }
            }

            public Arc(double radius, bool clockWise, bool majorArc, double scaleFactor) : base(scaleFactor)
            {
                _cw = clockWise;
                _radius = Math.Abs(radius);
                if (majorArc)
                {
                    _centralAngle = 2 * Math.PI;
                }
            }

            /// <summary>
            /// Solves the centre from the chord: h is half the chord, d = sqrt(r² - h²) is the
            /// distance from the chord midpoint to the centre, and the centre is moved d from the
            /// midpoint along crd1.hat(). The chord is reversed for clockwise arcs to pick the
            /// side. The chord must not exceed 2r, or d is NaN.
            /// </summary>
            private void ComputeMinorArc(EVector2D start, EVector2D end)
            {
                // use the triangle properties of the circle segment to find the middle point of the arc
                // the start point is the opposite end of the diameter

                // calculate a vector perpendicular to the chord and with norm equal to
                // the distance from the mid point of the chord to the center of the circle                
                EVector2D crd1 = end - start;
                if (CW)
                {
                    crd1 = start - end;
                }

                EVector2D vec = crd1.hat();

                double h = crd1.len() / 2.0;
                double d = Math.Sqrt(_radius * _radius - (h * h));
                vec.normalize(d);

                // middle point of the chord
                _center = start.MidPoint(end);

                // triangle median is 
                _center += vec;

                // Example: radius 100 and chord 120 give h 60, d 80, and a central angle of 2 *
                // atan(0.75), about 1.287 rad.
                _centralAngle = Math.Atan(h / d) * 2.0;
            }

            private void ComputeMajorArc(EVector2D start, EVector2D end)
            {
                // use the triangle properties of the circle segment to find the middle point of the arc
                // the start point is the opposite end of the diameter

                // calculate a vector perpendicular to the chord and with norm equal to
                // the distance from the mid point of the chord to the center of the circle

                EVector2D crd1 = end - start;
                // The side is the opposite of the minor arc, putting the centre on the far side so
                // the arc covers more than π.
                if (!CW)
                {
                    crd1 = start - end;
                }

                EVector2D vec = crd1.hat();

                double h = crd1.len() / 2.0;
                double d = Math.Sqrt(_radius * _radius - (h * h));
                vec.normalize(d);

                // middle point of the chord
                _center = start.MidPoint(end);

                // triangle median is 
                _center += vec;

                // Example: with the same radius 100 and chord 120, the major angle is 2π - 1.287,
                // about 4.996 rad.
                _centralAngle = (2 * Math.PI) - (Math.Atan(h / d) * 2.0);
            }

            /// <summary>
            /// After the first solve a major arc keeps an angle above π, so calling Finalise again
            /// picks the same solution. The geometry must be set before ResetKP, which reads
            /// Length.
            /// </summary>
            public override void Finalise(bool inverted)
            {
                Waypoint start = Start;
                Waypoint end = End;

                // there are two solutions for the circle center and arc length
                if (_centralAngle > Math.PI)
                {
                    ComputeMajorArc(start.Coordinate, end.Coordinate);
                }
                else
                {
                    ComputeMinorArc(start.Coordinate, end.Coordinate);
                }

                ResetKP(inverted, start, end);

                // since central angle and the bearings of either start or end waypoints
                // known, the center can be computed using the r, theta, i.e. polar coordinate
                // system!, a much faster implementation can by introducing a 
                // EPolarCircle2D and EPolarArc2D

                if (CW)
                {
                    // after fixing both _center and _centralAngle, we have our circle geometry
                    _arc = new EArc2D(_center, _radius, end.Coordinate, _centralAngle);

                    // if the POI projects outside the arc rim, project between the perpendicular normals through 
                    // the start and the end points  
                    _rayFromStart = new ERay2D(Start.Coordinate, AngleToSTART + (0.5 * Math.PI));
                    _rayFromEnd = new ERay2D(End.Coordinate, AngleToEND - (0.5 * Math.PI));
                }
                else
                {
                    // after fixing both _center and _centralAngle, we have our circle geometry
                    _arc = new EArc2D(_center, _radius, start.Coordinate, _centralAngle);

                    // if the POI projects outside the arc rim, project between the perpendicular normals through 
                    // the start and the end points  
                    _rayFromStart = new ERay2D(Start.Coordinate, AngleToSTART - (0.5 * Math.PI));
                    _rayFromEnd = new ERay2D(End.Coordinate, AngleToEND + (0.5 * Math.PI));
                }
            }

            /// <summary>
            /// Tries the rim first, then the ray before the start, then the ray after the end. If
            /// none of them applies, the point itself is used with no normal and dal 0, so its KP
            /// is the start KP.
            /// </summary>
            public override OrthogonalProjection PositionToKp(EVector2D p)
            {
                OrthogonalProjection.Orthogonality onSegment = OrthogonalProjection.Orthogonality.Orthogonal;
                double dal = 0.0;

                EVector2D v = null;
                EVector2D normal = null;
                if (_arc.Project(p, ref v))
                {
                    EVector2D radial = v - _center;
                    double angle = radial.anglexRAD();
                    // Angles within 1e-8 of an end are snapped to that end, so the wrap-around
                    // below cannot flip them by 2π.
                    if (Math.Abs(angle - AngleToSTART) < 1e-8)
                    {
                        angle = AngleToSTART;
                    }
                    else if (Math.Abs(angle - AngleToEND) < 1e-8)
                    {
                        angle = AngleToEND;
                    }

                    // AngleToSTART > 0, when CW; AngleToSTART<0, when aCW
                    if (CCW)
                    {
                        // Counter-clockwise: the angle is unwrapped to lie at or above the start
                        // angle. Example: start 3.0, foot at -3.0 becomes 3.283, so dal is 0.283
                        // times the radius.
                        if (angle < AngleToSTART)
                        {
                            angle += 2 * Math.PI;
                        }

                        dal = (angle - AngleToSTART) * _radius;

                        normal = radial.invert();
                    }
                    else
                    {
                        // Clockwise mirror: the angle is unwrapped to lie at or below the start
                        // angle, and dal grows as the angle decreases.
                        if (angle > AngleToSTART)
                        {
                            angle -= 2 * Math.PI;
                        }

                        dal = (AngleToSTART - angle) * _radius;

                        normal = radial;
                    }

                    // Snaps dal within 1e-6 of 0 or of Length to the exact value, so KPs at the
                    // ends match the waypoint KPs.
                    if (Math.Abs(dal - 0.0) < 1e-6)
                    {
                        dal = 0.0;
                    }
                    else if (Math.Abs(dal - Length) < 1e-6)
                    {
                        dal = Length;
                    }

                }
                else if (_rayFromStart.Project(p, ref v))
                {
                    onSegment = OrthogonalProjection.Orthogonality.ExtrapolatedBefore;
                    // Before the start, dal is minus the distance along the start ray, so KP
                    // extrapolates below the start KP.
                    dal = -(v - Start.Coordinate).len();
                    normal = _rayFromStart.Normal.invert();
                }
                else if (_rayFromEnd.Project(p, ref v))
                {
                    onSegment = OrthogonalProjection.Orthogonality.ExtrapolatedAfter;
                    // After the end, dal is Length plus the distance along the end ray.
                    dal = Length + (End.Coordinate - v).len();
                    normal = _rayFromEnd.Normal;
                }
                else
                {
                    v = p;
                }

                OrthogonalProjection result = new OrthogonalProjection(NO, p);

                double kp = InterpolateKP(false, dal);
                result.SetProjectionResults(Coordinate3D(v), normal, onSegment, dal, kp);
                return result;
            }

            public override OrthogonalDisplacement KpToPosition(double kp, EVector2D dolv)
            {
                Waypoint start = Start;

                // Turns the KP difference into distance along the arc; distance / radius is the
                // angle turned. Example: 100 m on radius 200 turns 0.5 rad.
                double distance = _scaleFactor != 0 ? (kp - start.ScalePoint) / _scaleFactor * _scaleUnit : 0;

                // determine the distance from this segment to the center of the curvature
                double radial = BearingIN;
                // Bearing of the radius from the centre to the point: the incoming tangent turned
                // back to the start radius (∓π/2), then advanced by the turned angle in the arc's
                // direction, and normalised with Stadef.ClampToTWOPI.
                radial += ((CW) ? (-0.5 * Math.PI + distance / _radius) : (0.5 * Math.PI - distance / _radius));
                radial = Stadef.ClampToTWOPI(radial);

                // move towards the center of the curvature by the given radius
                EVector2D pos = new EVector2D();
                pos.x = _center.x + _radius * Math.Sin(radial);
                pos.y = _center.y + _radius * Math.Cos(radial);

                // The tangent bearing at the point is the incoming bearing turned by +distance/r
                // for clockwise and -distance/r for counter-clockwise arcs.
                double bearing = ((CW) ? (distance / _radius) : (-distance / _radius)) + BearingIN;
                bearing = Stadef.ClampToTWOPI(bearing);

                OrthogonalDisplacement result = new OrthogonalDisplacement(NO, kp, dolv, bearing);
                result.SetDisplacementResults(Coordinate3D(pos));
                return result;
            }

            /// <summary>
            /// Adds interior points so that each chord between them stays within maxDeviation of
            /// the arc; the end points come from the waypoints. Nothing is added for a deviation of
            /// 1e-3 or less.
            /// </summary>
            public override void Partition(List<ParamPoint3D> poiList, double maxDeviation)
            {
                if (maxDeviation > 1e-3)
                {
                    double depth = ((GRunline)_parent).Depth;

                    // total arc length: ArcLength
                    // maximum deviation is: h

                    // we will approx this circular segment with an interior arc that touches
                    // the h-offset bounding circle at theta points.

                    // if two secant lines OD1 and OD2 pass thru the center O and touch the outer arc D1 and D2 
                    // the angle alpha between the two lines is //2*Acos( (R-h)/R ). Thus:            

                    // check if max deviation is valid
                    double radius = _radius;
                    // alpha is the angle spanned by a chord whose sagitta equals maxDeviation.
                    // Example: radius 100 with deviation 0.5 gives 2 * acos(0.995), about 0.2 rad;
                    // an arc of 1.0 rad then gives ceil(5) = 5 pieces and 4 interior points.
                    double alpha = Math.Acos((_radius - maxDeviation) / radius) * 2.0;
                    if (alpha == 0)
                    {
                        return;
                    }

                    // calculate the number of points to achieve this
                    double num = ArcLength / alpha;
                    // A deviation above the diameter puts the acos argument below -1, so alpha and
                    // num are NaN and no points are added.
                    if (double.IsNaN(num))
                    {
                        return;
                    }

                    int points = (int)Math.Ceiling(num);
                    double startRAD = BearingIN + ((CW) ? (-0.5 * Math.PI) : (0.5 * Math.PI));

                    double startKP = StartKP;
                    double endKP = EndKP;
                    double alphaIncement = (CW) ? ArcLength : -ArcLength;
                    // calculate intermediate point coordinates
                    for (int nodeIdx = 1; nodeIdx <= points - 1; nodeIdx++)
                    {
                        // compute current radial direction
                        double currRAD = startRAD + ((nodeIdx) * alphaIncement / points);

                        // KPs are spread evenly by the point index between the start and end KP,
                        // matching the even angular spacing.
                        double currKP = startKP + (((nodeIdx) * (endKP - startKP)) / points);

                        double x = _center.x + radius * Math.Sin(currRAD);
                        double y = _center.y + radius * Math.Cos(currRAD);

                        try
                        {
                            poiList.Add(new ParamPoint3D(x, y, depth, currKP));
                        }
                        catch (Exception e)
                        {
                            // Any exception from Add is caught and discarded, so that point is
                            // skipped and the loop carries on.
                            string s = e.Message;
                        }
                    }
                }
            }

            /// <summary>
            /// Starts from the centre and both ends, then adds every axis extreme (multiples of
            /// π/2) that lies strictly inside the arc's angular range, so a bulging arc is covered.
            /// </summary>
            public override EBoundingBox BoundingBox()
            {

                EBoundingBox box = new EBoundingBox();
                box.Add(Coordinate3D(_center));
                box.Add(Start.Coordinate3D);
                box.Add(End.Coordinate3D);

                double startAngle = _arc.StartAngle;
                double endAngle = _arc.EndAngle;
                // Unwraps an end angle below the start by 2π, and the loop runs to 4π so wrapped
                // ranges are tested too. Example: start 300° and end 30° become 300° to 390°,
                // which takes in 360° and adds the point one radius along +x from the centre.
                if (endAngle < startAngle)
                {
                    endAngle = endAngle + 2 * Math.PI;
                }

                double depth = ((GRunline)_parent).Depth;
                for (double angle = 0; angle < 4 * Math.PI; angle += 0.5 * Math.PI)
                {
                    if (startAngle < angle && angle < endAngle)
                    {
                        // expand to include the quadrant
                        double x = _center.x + (_radius * Math.Cos(angle));
                        double y = _center.y + (_radius * Math.Sin(angle));
                        box.Add(x, y, depth);
                    }
                }

                return box;
            }

            public override BaseObject createParallel(double d_m)
            {
                // A clockwise arc shrinks by the offset and a counter-clockwise one grows, with
                // the same turn direction. Example: radius 200, clockwise, offset 10 gives 190.
                // The scale factor is left unknown, so the parallel runline's Finalise derives it.
                return new Arc(_radius + (_cw ? -d_m : d_m), _cw);
            }
        }

        /// <summary>
        /// Segment that wraps a whole nested runline; its length and finalisation come from that
        /// runline.
        /// </summary>
        public class Overlength : Segment
        {
            private GRunline _runline;

            // overlenght is specified as a list of waypoints and segments and used for planning reverse operations
            public GRunline Runline => _runline;

            public override double LineBearingOrArcLength => 0.0;

            /// <summary>
            /// The nested runline's total length, or 0 when none is set.
            /// </summary>
            public override double Length
            {
                get
                {
                    if (_runline != null)
                    {
                        return _runline.Length;
                    }

                    return 0;
                }
            }

            /// <summary>
            /// Starts with a scale factor of 0, the dummy value that ResetKP would derive from the
            /// waypoint KPs.
            /// </summary>
            public Overlength() : base(0)
            {
            }


            // the bearing when progressing OUT of and INTO this segment
            public override double BearingIN => 0.0;

            public override double BearingOUT => 0.0;

            /// <summary>
            /// Finalises only the nested runline and never calls ResetKP, so its own scale factor
            /// stays 0 and the surrounding waypoints get no KP from it.
            /// </summary>
            public override void Finalise(bool inverted)
            {
                if (_runline != null)
                {
                    _runline.Finalise(inverted);
                }
            }

            public override void Partition(List<ParamPoint3D> poiList, double maxDeviation)
            {
                // no need to partition Overlength segments, desired to have them partitioned on construction?
            }

            public override BaseObject createParallel(double d_m)
            {
                throw new NotImplementedException();
            }
        }
    }
}
