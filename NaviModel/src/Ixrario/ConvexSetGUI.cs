/*
 * Shows a convex hull of point-cloud records as a selectable scene object and offers routines that
 * work on such a hull. The constructor builds the hull at once through ConvexSet.processPoints.
 * DrawGL outlines each face and draws its normal, and it can highlight the faces that the
 * enumerator's current record would see. GetInspectionPath orders faces with the A*-style
 * GetTravelPath and turns them into a timed camera track. decimate subdivides long edges at their
 * midpoints. s_ontest1 creates one instance for the selected point cloud.
 */
using CaltaTec;
using Alvetro.Common.MGeometry;
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using System.Linq;
using Alvetro.Common.Utils;
using NaviModel.Pointcloud.Database;
using System;
using Alvetro.Common.SystemExtensions;

namespace NaviModel.Ixrario
{
    public class ConvexSetGUI: ENMSelectable
    {
        IEnumerator<DatabaseRecord> tobeProcessed;
        int maxStep = 1000;
        int step = 0;
        bool done = false;
        EBoundingBox bb = new EBoundingBox();
        ConvexSet<DatabaseRecord> convexSet = new ConvexSet<DatabaseRecord>();

        /// <summary>
        /// The hull is computed synchronously here, so construction costs as much as the whole hull
        /// build.
        /// </summary>
        public ConvexSetGUI(IEnumerable<DatabaseRecord> records)
        {
            convexSet.processPoints(records);
            done = true;
            tobeProcessed = records.GetEnumerator();
        }

        public override bool OnTimer(int ticks)
        {
            return base.OnTimer(ticks);
        }

        public override void DrawGL(GLParameters Glp)
        {
            var convHF = new Alvetro.Common.MGeometry.SE3.TF();
            // Moves the drawing frame to the camera target, converted from centimetres to metres
            // by the division by 100.
            convHF.block(3, 1)[0, 3] = new EMatrix(Glp.Camera.TargetENZ_cm, false) / 100;
            Glp.drawInHFrame(convHF, () =>
            {
                DatabaseRecord fNextPoint;
                foreach (var face in convexSet.faces)
                {
                    eGl.glColor(255, 255, 255);

                    eGl.BeginLineLoop();
                    eGl.glVertex(face.a.ToEVector3D_cm());
                    eGl.glVertex(face.b.ToEVector3D_cm());
                    eGl.glVertex(face.c.ToEVector3D_cm());
                    eGl.End();

                    var normN = new Alvetro.Common.MGeometry.EVector3D(face.norm);
                    normN.normalize(1e-2);

                    // Face means are scaled by 100 so the arrow uses the same centimetre units as
                    // the vertices drawn above.
                    Glp.DrawArrowStatic(face.getMean() * 100, (face.getMean() + normN) * 100);
                }

                // Preview mode: fills the faces visible from the enumerator's current record in
                // dark red and marks that record with a sphere.
                if (!done)
                {
                    fNextPoint = tobeProcessed.Current;

                    var cs = new CSBoundary<DatabaseRecord>(new DatabaseRecordIdCompare());

                    foreach (var f in convexSet.GetVisibleFaces(fNextPoint))
                    {
                        cs.Add(f);
                        eGl.glColor(25, 0, 0);
                        eGl.BeginPolygon();
                        eGl.glVertex(f.a.ToEVector3D_cm());
                        eGl.glVertex(f.b.ToEVector3D_cm());
                        eGl.glVertex(f.c.ToEVector3D_cm());
                        eGl.End();
                    }

                    Glp.DrawSphere(fNextPoint.ToEVector3D_cm(), new Alvetro.Common.MGeometry.EVector3D(0,0,0), 0.1);
                }
            });
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Adds grid entries named after the maxStep and step fields.
            dgc.addInt("Step", "maxStep", "", 1);
            dgc.addInt("Current Step", "step", "", 1);
        }

        public override EBoundingBox GetBoundingBox()
        {
            return bb;
        }

        /// <summary>
        /// Searches backwards from end toward start, so each face stores its predecessor on the way
        /// to end. Walking those links from start then yields the faces in order from start to end.
        /// For example, with start equal to end, the walk adds start, follows its self-link back to
        /// end and appends it again, giving [start, start].
        /// </summary>
        private List<CSFace<DatabaseRecord>> GetTravelPath(CSFace<DatabaseRecord> start, CSFace<DatabaseRecord> end, ConvexSet<DatabaseRecord> convexSet)
        {
            Dictionary<CSFace<DatabaseRecord>, Tuple<CSFace<DatabaseRecord>, double>> path = new Dictionary<CSFace<DatabaseRecord>, Tuple<CSFace<DatabaseRecord>, double>>();
            path.Add(end, new Tuple<CSFace<DatabaseRecord>, double>(end, 0));
            var agency = convexSet.GetConnectivity();

            var tobevisited = new List<CSFace<DatabaseRecord>>() { end };

            while (tobevisited.Any())
            {
                var curr = tobevisited[0];
                if (curr == start)
                {
                    var retval = new List<CSFace<DatabaseRecord>>();
                    curr = start;
                    do
                    {
                        retval.Add(curr);
                        curr = path[curr].Item1;
                    }
                    while (curr != end);

                    retval.Add(curr);
                    return retval;
                }

                foreach (var n in convexSet.getNeighbours(curr, agency))
                {
                    // The step cost is the distance between points pushed out from each face's
                    // mean along its normal, not the distance between the means.
                    var distance = (curr.getMean() + curr.norm - (n.getMean() + n.norm)).len();
                    var dist = path[curr].Item2 + distance;

                    if (path.ContainsKey(n))
                    {
                        if (path[n].Item2 > dist)
                        {
                            path[n] = new Tuple<CSFace<DatabaseRecord>, double>(curr, dist);
                            // A cheaper route re-queues a face even if it was already expanded.
                            tobevisited.Add(n);
                        }
                    }
                    else
                    {
                        path.Add(n, new Tuple<CSFace<DatabaseRecord>, double>(curr, dist));
                        tobevisited.Add(n);
                    }
                }
                tobevisited.Remove(curr);

                // The queue is ordered by cost so far plus the straight-line distance from the
                // face's mean to start's mean, so faces heading toward start are expanded first.
                tobevisited.Sort((lhs, rhs) => {
                    var lhsd = path[lhs].Item2 + (start.getMean() - lhs.getMean()).len();
                    var rhsd = path[rhs].Item2 + (start.getMean() - rhs.getMean()).len();
                    return lhsd.CompareTo(rhsd);
                });
            }

            // Reached only when start is not connected to end through the graph.
            return new List<CSFace<DatabaseRecord>>() { start };
        }

        /// <summary>
        /// Greedy tour: from the current face, go to the nearest unvisited face by mean distance
        /// and add every face on the travel path to it. Needs at least one face, since index 0 is
        /// read at once.
        /// </summary>
        private ETrack GetInspectionPath(ConvexSet<DatabaseRecord> convexSet)
        {
            var remainingFaces = new List<CSFace<DatabaseRecord>>(convexSet.faces);
            var facesInOrder = new List<CSFace<DatabaseRecord>>() { remainingFaces[0] };
            var currentFace = remainingFaces[0];
            remainingFaces.RemoveAll(x => facesInOrder.Contains(x));
            while (remainingFaces.Any())
            {
                remainingFaces.Sort((lhs, rhs) => (currentFace.getMean() - lhs.getMean()).squaredlen().CompareTo((currentFace.getMean() - rhs.getMean()).squaredlen() ));
                facesInOrder.AddRange(GetTravelPath(currentFace, remainingFaces[0], convexSet));
                currentFace = remainingFaces[0];
                // Faces passed on the way also count as visited; the face at each junction appears
                // twice, once as path end and once as the next path start.
                remainingFaces.RemoveAll(x => facesInOrder.Contains(x));
            }

            var list = new List<TrackRecord>();
            var time = DateTime.Now;
            // Track records are spaced one second apart, starting one second after now.
            var delta = new TimeSpan(0, 0, 1);
            foreach (var f in facesInOrder)
            {
                time += delta;
                var tf = new Alvetro.Common.MGeometry.SE3.TF();
                // The pose sits 0.1 along the normal in front of the face mean, and the
                // translation is negated.
                tf.block(3, 1)[0, 3] = -new EMatrix(f.getMean() + f.norm * 0.1, false);
                list.Add(new TrackRecord(tf, 0, time));
            }

            var track = new ETrack();
            track.addData(list);
            track.addToProject();

            return track;
        }

        /// <summary>
        /// Subdivides in up to four passes: in each pass, every edge longer than maxDim gets a new
        /// record at its midpoint, and its two faces are replaced by a fan to that point. For
        /// example, an edge of length 10 with maxDim 1 has pieces of 5, 2.5, 1.25 and then 0.625.
        /// </summary>
        public ConvexSet<DatabaseRecord> decimate(double maxDim, ConvexSet<DatabaseRecord> input)
        {
            var ai = new AttributesInfo();

            var cs = new ConvexSet<DatabaseRecord>();
            // The face objects are shared with input; only the list and map are new.
            cs.AddRangeFaces(new List<CSFace<DatabaseRecord>>(input.faces));
            cs.initialRec = input.initialRec;
            cs.initialEdge = input.initialEdge;

            var toHalf = new List<CSEdge<DatabaseRecord>>();
            for (int i = 0; i < 4; ++i)
            {
                var graph = cs.GetConnectivity();
                toHalf.Clear();
                foreach (var e in graph.Keys)
                {
                    if (e.length() > maxDim)
                    {
                        toHalf.Add(e);
                    }
                }

                foreach (var e in toHalf)
                {
                    var m = e.getMean();
                    var newPoint = new DatabaseRecord(m.X, m.Y, m.Z, new AttributesBuffer(1, ai));
                    var tobedistribute = new CSBoundary<DatabaseRecord>(new DatabaseRecordIdCompare());
                    // graph is the set's live map, so this reads the faces as earlier splits in
                    // the same pass left them. The edge must have at least two faces, since
                    // indexes 0 and 1 are read.
                    var faces2Divide = new List<CSFace<DatabaseRecord>>(graph[e]);

                    tobedistribute.Add(faces2Divide[0]);
                    tobedistribute.Add(faces2Divide[1]);

                    cs.RemoveRangeFaces(faces2Divide);

                    cs.AddRangeFaces(tobedistribute.GetFaces(newPoint));
                }
            }

            return cs;
        }

        /// <summary>
        /// Does nothing without a point cloud and creates the hull object only once; it queries
        /// records inside a box of ±1e7 in each axis and adds the object to the project.
        /// </summary>
        public static void s_ontest1(logWindowParams parameters)
        {
            var pc = GlobalSingleton.DataModel.getSelectable<DatabasePointcloud>();
            if (pc == null)
            {
                return;
            }

            var gui = GlobalSingleton.DataModel.getSelectable<ConvexSetGUI>();

            if (gui == null)
            {
                var bb = new EBoundingBox();
                bb.Add(-1e7, -1e7, -1e7);
                bb.Add(1e7, 1e7, 1e7);
                gui = new ConvexSetGUI(pc.GetRecordsByBoundingBox(bb));
                var tProject = GlobalSingleton.DataModel.getSelectable<EProject>();
                tProject.AddChild(gui);
                tProject.Refresh(gui);
            }
        }
    }
}
