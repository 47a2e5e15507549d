/*
 * Builds a 3D convex hull from records that convert to 3D vectors, keeping the triangles in faces
 * and an edge-to-faces map in graph that AddFace and RemoveFace keep in step. Each point added
 * runs the same cycle: find the faces it sees, hand them to a CSBoundary, remove them, then add
 * the fan of new faces that the boundary builds to the point. The single-point processPoints seeds
 * the hull over its first three calls and then grows it one point at a time. The bulk overload
 * seeds with six axis extremes, then repeatedly takes the farthest point assigned to a face. Both
 * overloads mutate the same fields, so a set is filled by calls in sequence.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel.Ixrario
{
    public class ConvexSet<DataRecord> where DataRecord: IVector3DConvertable
    {
        public List<CSFace<DataRecord>> faces = new List<CSFace<DataRecord>>();
        /// <summary>
        /// Points that see no face while the hull is still the flat two-sided starting triangle;
        /// each later successful insertion retries one of them.
        /// </summary>
        public List<DataRecord> unprocessedPoints = new List<DataRecord>();
        public DataRecord initialRec;
        public CSEdge<DataRecord> initialEdge = null;
        public IEqualityComparer<DataRecord> comparer = null;
        /// <summary>
        /// Each edge maps to the faces that contain it. getNeighbours and the flood fill read it,
        /// so it must always match faces, which only AddFace and RemoveFace guarantee.
        /// </summary>
        public Dictionary<CSEdge<DataRecord>, List<CSFace<DataRecord>>> graph = new Dictionary<CSEdge<DataRecord>, List<CSFace<DataRecord>>>();

        public ConvexSet()
        {
            comparer = DefaultComparer<DataRecord>.getDefaultComparer();
        }

        public ConvexSet(IEqualityComparer<DataRecord> comparer)
        {
            this.comparer = comparer;
        }

        /// <summary>
        /// Brute-force visibility test against every face, used while the hull is built one point
        /// at a time.
        /// </summary>
        public List<CSFace<DataRecord>> GetVisibleFaces(DataRecord p)
        {
            var visibleFaces = new List<CSFace<DataRecord>>();
            foreach (var face in faces)
            {
                if (face.isVisible(p))
                {
                    visibleFaces.Add(face);
                }
            }
            return visibleFaces;
        }

        /// <summary>
        /// Flood fill over the adjacency graph from start, expanding only through faces that p
        /// sees, so the result is the visible region connected to start. If start itself is not
        /// visible the result is empty.
        /// </summary>
        public List<CSFace<DataRecord>> GetVisibleFaces(DataRecord p, CSFace<DataRecord> start)
        {
            var faceToVisit = new List<CSFace<DataRecord>>() { start };
            var visibleFaces = new List<CSFace<DataRecord>>();
            var notVisibleFaces = new List<CSFace<DataRecord>>();

            while (faceToVisit.Any())
            {
                var curr = faceToVisit.First();
                faceToVisit.Remove(curr);

                if (curr.isVisible(p))
                {
                    visibleFaces.Add(curr);
                    var neighbours = getNeighbours(curr, graph);
                    // Skipping faces already classified or already queued keeps each face from
                    // being tested again through another shared edge.
                    neighbours.RemoveAll(x => visibleFaces.Contains(x));
                    neighbours.RemoveAll(x => notVisibleFaces.Contains(x));
                    neighbours.RemoveAll(x => faceToVisit.Contains(x));
                    faceToVisit.AddRange(neighbours);
                }
                else
                {
                    notVisibleFaces.Add(curr);
                }
            }

            return visibleFaces;
        }

        public void processPoints(IEnumerable<DataRecord> eAllPoints)
        {
            // We will estimate the farthest points in following heuristic manner and mark them as starting points
            //   1. The points will lie max distance in +ive and -ive direction to X, Y and Z axis in the beginning

            var allPoints = eAllPoints.ToList();

            // With fewer than ten points the points are inserted one by one, because the
            // extreme-point seeding below needs six distinct points plus enough left over to be
            // worth distributing.
            if (allPoints.Count < 10)
            {
                foreach (var p in allPoints)
                {
                    processPoints(p);
                }
                return;
            }

            // Each extreme is removed before the next pick, so the six seeds are distinct records
            // even when one point is extreme on several axes.
            var maxX = allPoints.MaxBy(p => p.ToEVector3D_m().x);
            allPoints.Remove(maxX);
            var minX = allPoints.MinBy(p => p.ToEVector3D_m().x);
            allPoints.Remove(minX);

            var maxY = allPoints.MaxBy(p => p.ToEVector3D_m().y);
            allPoints.Remove(maxY);
            var minY = allPoints.MinBy(p => p.ToEVector3D_m().y);
            allPoints.Remove(minY);

            var maxZ = allPoints.MaxBy(p => p.ToEVector3D_m().z);
            allPoints.Remove(maxZ);
            var minZ = allPoints.MinBy(p => p.ToEVector3D_m().z);
            allPoints.Remove(minZ);

            processPoints(maxX);
            processPoints(minX);
            processPoints(maxY);
            processPoints(minY);
            processPoints(maxZ);
            processPoints(minZ);

            var unvisitedFaces = new List<CSFace<DataRecord>>(faces);
            var unprocessedFaces = new List<CSFace<DataRecord>>(faces);

            //   2. Build from these unit tetrahedron
            while (allPoints.Any() && unvisitedFaces.Any())
            {
                // Each face writes only its own visibleRecords, so the faces can be filled in
                // parallel; one point may be recorded on several faces it lies in front of.
                Parallel.ForEach(unvisitedFaces, f => 
                {
                    foreach (var p in allPoints)
                    {
                        var distance = f.distanceTo(p);
                        // Points within 1e-10 of the plane, including the hull's own vertices,
                        // count as not outside.
                        if (distance > 1e-10)
                        {
                            f.visibleRecords.Add(new Tuple<double, DataRecord>(distance, p));
                        }
                    }
                });
                // Only points gathered from the removed faces are redistributed, and only to the
                // new faces; points outside untouched faces are still recorded on those faces.
                allPoints.Clear();
                unvisitedFaces.Clear();

                CSFace<DataRecord> currFace = null;
                // Discards queued faces that have no outside points; when the queue runs out,
                // every remaining point is inside and the loop ends.
                do
                {
                    if (!unprocessedFaces.Any())
                    {
                        currFace = null;
                    }
                    else
                    {
                        currFace = unprocessedFaces[0];
                        unprocessedFaces.RemoveAt(0);
                    }
                }
                while (currFace != null && !currFace.visibleRecords.Any());

                if (currFace == null)
                {
                    break;
                }

                // The point farthest in front of the face is always a hull vertex, so adding it
                // never has to be undone.
                var farthestPoint = currFace.visibleRecords.MaxBy(q => q.Item1).Item2;
                var visibleFaces = GetVisibleFaces(farthestPoint, currFace);
                var cs = new CSBoundary<DataRecord>(comparer);

                //   3. Take farthest external pixel and determine which of faces it is lying in the outside region
                foreach (var f in visibleFaces)
                {
                    cs.Add(f);

                    allPoints.AddRange(f.visibleRecords.ConvertAll(i => i.Item2));
                }

                // The same point can come from several removed faces, so duplicates are dropped
                // before redistribution.
                allPoints = allPoints.Distinct().ToList();

                RemoveRangeFaces(visibleFaces);
                // Removed faces may still be waiting in the queue and must not be picked later.
                unprocessedFaces.RemoveAll(f => visibleFaces.Contains(f));

                //   4. Build new set of faces, ie remove faces in outside region, add edges from the faces of the region boundary to the points
                var newFaces = cs.GetFaces(farthestPoint);

                unvisitedFaces.AddRange(newFaces);
                unprocessedFaces.AddRange(newFaces);
                AddRangeFaces(newFaces);
            }
        }

        /// <summary>
        /// The first call only stores the point and the second only forms initialEdge. The third
        /// builds a triangle plus its flipped copy, so both sides of the flat start have an outward
        /// face.
        /// </summary>
        public void processPoints(DataRecord p)
        {
            if (initialRec == null)
            {
                initialRec = p;
                return;
            }
            if (initialEdge == null)
            {
                initialEdge = new CSEdge<DataRecord>(initialRec, p, comparer);
                return;
            }

            if (!faces.Any())
            {
                var face = new CSFace<DataRecord>(initialEdge, p, comparer);
                AddFace(face);
                AddFace(face.fliped());
                return;
            }

            var visibleFaces = GetVisibleFaces(p);
            // A point that sees neither side of the starting triangle lies in its plane, so it is
            // held until the hull has volume.
            if (!visibleFaces.Any() && faces.Count == 2)
            {
                // A case when added point is in between initialEdge and there are only two faces defined
                unprocessedPoints.Add(p);
                return;
            }

            var cs = new CSBoundary<DataRecord>(comparer);

            //   3. Take farthest external pixel and determine which of faces it is lying in the outside region
            foreach (var f in visibleFaces)
            {
                cs.Add(f);
            }

            RemoveRangeFaces(visibleFaces);

            AddRangeFaces(cs.GetFaces(p));

            // Each successful insertion retries one held point recursively, so held points are
            // drained one per call.
            if (unprocessedPoints.Any())
            {
                var up = unprocessedPoints.First();
                unprocessedPoints.Remove(up);
                processPoints(up);
            }
        }

        /// <summary>
        /// Yields the three vertices of each face, so a vertex shared by several faces is returned
        /// several times.
        /// </summary>
        public IEnumerable<DataRecord> getPoints()
        {
            foreach (var face in faces)
            {
                yield return face.a;
                yield return face.b;
                yield return face.c;
            }
        }

        public void AddRangeFaces(IEnumerable<CSFace<DataRecord>> faces)
        {
            foreach (var face in faces)
            {
                AddFace(face);
            }
        }

        public void RemoveRangeFaces(IEnumerable<CSFace<DataRecord>> faces)
        {
            foreach (var face in faces)
            {
                RemoveFace(face);
            }
        }

        /// <summary>
        /// Registers the face under each of its edges, creating the edge's list on first use.
        /// </summary>
        public void AddFace(CSFace<DataRecord> face)
        {
            faces.Add(face);
            foreach(var e in face.GetEdges())
            {
                if (!graph.ContainsKey(e))
                {
                    graph.Add(e, new List<CSFace<DataRecord>>());
                }
                graph[e].Add(face);
            }
        }

        /// <summary>
        /// Drops an edge from the map once no face uses it; the face must have been added through
        /// AddFace, since the indexer is used.
        /// </summary>
        public void RemoveFace(CSFace<DataRecord> face)
        {
            faces.Remove(face);
            foreach (var e in face.GetEdges())
            {
                graph[e].Remove(face);
                if (!graph[e].Any())
                {
                    graph.Remove(e);
                }
            }
        }

        /// <summary>
        /// Returns the live map, not a copy, so later face changes show through it.
        /// </summary>
        public Dictionary<CSEdge<DataRecord>, List<CSFace<DataRecord>>> GetConnectivity()
        {
            return graph;
        }

        /// <summary>
        /// Collects the faces on every edge of face except face itself. Each edge must be a key of
        /// agency, because the indexer throws on a missing key.
        /// </summary>
        public List<CSFace<DataRecord>> getNeighbours(CSFace<DataRecord> face, Dictionary<CSEdge<DataRecord>, List<CSFace<DataRecord>>> agency)
        {
            var neighbours = new List<CSFace<DataRecord>>();
            
            foreach (var e in face.GetEdges())
            {
                neighbours.AddRange(agency[e]);
            }

            neighbours.RemoveAll(x => x == face);

            return neighbours;
        }

        internal List<EPlane> GetEPlanes()
        {
            var planes = new List<EPlane>();

            foreach (var f in faces)
            {
                planes.Add(f.GetEPlane());
            }

            return planes;
        }
    }
}
