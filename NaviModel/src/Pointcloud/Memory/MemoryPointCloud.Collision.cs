using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using OpenTK;

namespace NaviModel.Pointcloud.Memory
{
    /// <summary>
    /// The octree's points as the select tool's volume tests take them: one CollisionRecord per leaf, its points
    /// placed as GetAllrgbiPoints places them (rotated about the cloud's manipulator position) and held relative
    /// to DataModel.PtCloudLocRef; the points inside a view volume or inside selection boxes, and their removal.
    /// </summary>
    public partial class MemoryPointCloud
    {
        /// <summary>Writes the world position of p (given relative to DataModel.PtCloudLocRef) into res (x, y, z).</summary>
        public void GetPointsTransform(Vector3 p, double[] res)
        {
            var world = (EVector3D)GetDataModel().GetTransform().invoke(p);
            res[0] = world.x;
            res[1] = world.y;
            res[2] = world.z;
        }

        /// <summary>
        /// The side faces of the view volume: the rays through the corners of the 3D window, from the camera to
        /// the camera distance, relative to locRef.
        /// </summary>
        public EQuad[] GetSelActionViewQuad(EVector3D locRef)
        {
            var camera = GlobalSingleton.glp.Camera;
            int w = camera.m_nWindowSizeX_px, h = camera.m_nWindowSizeY_px;
            int[,] corners = { { 0, 0 }, { w, 0 }, { w, h }, { 0, h } };
            var near = new EVector3D[4];
            var far = new EVector3D[4];
            for (int i = 0; i < 4; i++)
            {
                EVector3D pos = null, dir = null;
                camera.getMouseRay(corners[i, 0], corners[i, 1], ref pos, ref dir);
                near[i] = pos - locRef;
                far[i] = pos + dir * camera.CameraDistance_cm - locRef;
            }
            var faces = new EQuad[4];
            for (int i = 0; i < 4; i++)
                faces[i] = new EQuad(near[i], far[i], far[(i + 1) % 4], near[(i + 1) % 4]);
            return faces;
        }

        public partial class MPCSelectTool
        {
            /// <summary>The matchType of a point that lies inside a selection box.</summary>
            private const int MATCH_SELECTED = 1;

            /// <summary>The centre of the cloud the tool selects in.</summary>
            private EVector3D CenterPoint => cloud.Center;

            /// <summary>The selection boxes placed with the tool.</summary>
            private readonly eList<SelectionBox> selectItems = new eList<SelectionBox>();

            /// <summary>The leaves' points inside the selection box these corner coordinates give.</summary>
            private IEnumerable<OcNode.CollisionRecord> constrainedCollisionFromVolume(EQuad box)
            {
                var reference = GetDataModel().PtCloudLocRef;
                return m_rootNode.collide(p => box.BoxContains(p + reference));
            }
        }

        public partial class OcNode
        {
            /// <summary>The kind of data a node's points come from: plain points in memory (PCptype) or a gzip point file (PCgzptype).</summary>
            public const string PCptype = "pcp";
            public const string PCgzptype = "pcgz";

            /// <summary>A memory cloud's nodes hold their points in memory.</summary>
            public string typeString => PCptype;

            /// <summary>The points of one leaf (relative to DataModel.PtCloudLocRef); ids holds each point's index in glPoints (its x).</summary>
            public class CollisionRecord
            {
                public OcNode node;
                public List<PointInfo> m_points = new List<PointInfo>();
                public List<int> ids = new List<int>();

                public int len => m_points.Count;
            }

            /// <summary>The eight child slots; null for a leaf.</summary>
            internal OcNode[] m_Children => children;

            /// <summary>One record per leaf under this node (this node itself when it is a leaf) with all its points.</summary>
            public IEnumerable<CollisionRecord> CollisionPoints => collide(p => true);

            /// <summary>The leaves' points inside the volume the faces bound (positions relative to DataModel.PtCloudLocRef).</summary>
            public eList<CollisionRecord> constrainedCollisionFromVolume(EQuad[] faces)
            {
                var inside = new EVector3D();
                foreach (var face in faces)
                {
                    inside.Add(face.A()); inside.Add(face.B()); inside.Add(face.C()); inside.Add(face.D());
                }
                inside.Multiply(1.0 / (4 * faces.Length));
                var ret = new eList<CollisionRecord>();
                ret.AddRange(collide(p => faces.All(f => f.SameSide(p, inside))));
                return ret;
            }

            /// <summary>Removes the points that lie inside any of the boxes from the leaves under this node.</summary>
            public void removePointsFromCollisionList(SelectionBox[] boxes)
            {
                var reference = GlobalSingleton.DataModel.PtCloudLocRef;
                var ids = new ConcurrentDictionary<string, List<int>>();
                foreach (var record in collide(p => boxes.Any(b => b.getCornerCoordinates().BoxContains(p + reference))))
                {
                    var c = record.node.center;
                    // The key RemovePointsFromIDs looks each leaf up by.
                    ids["E" + ((int)c.x).ToString() + "N" + ((int)c.y).ToString() + "Z" + ((int)c.z).ToString()] = record.ids;
                }
                RemovePointsFromIDs(ids);
            }

            /// <summary>Per leaf, the points whose position relative to DataModel.PtCloudLocRef passes the test.</summary>
            internal IEnumerable<CollisionRecord> collide(Func<EVector3D, bool> test)
            {
                if (children != null)
                {
                    foreach (var child in children.Where(x => x != null))
                        foreach (var r in child.collide(test))
                            yield return r;
                    yield break;
                }
                if (glPoints == null)
                    yield break;

                var reference = GlobalSingleton.DataModel.PtCloudLocRef;
                var pivot = rootCloud.GetManipulatorPosition();
                var rot = rootCloud.rotation;
                var shift = new EVector3D();
                rot.multiply(center - pivot, shift);
                shift.Sub(center - pivot);
                shift.Add(center);
                shift.Sub(reference);
                var record = new CollisionRecord { node = this };
                var local = new EVector3D();
                var p = new EVector3D();
                for (int j = 0; j < glPoints.Length; j += 3)
                {
                    local.set(glPoints[j], glPoints[j + 1], glPoints[j + 2]);
                    rot.multiply(local, p);
                    p.Add(shift);
                    if (!test(p))
                        continue;
                    var point = new PointInfo { three = new Vector3((float)p.x, (float)p.y, (float)p.z) };
                    if (glIntensities != null)
                        point.I = rootCloud.GlIntensityToReal(glIntensities[j / 3]);
                    if (glColors != null)
                    {
                        point.R = glColors[j];
                        point.G = glColors[j + 1];
                        point.B = glColors[j + 2];
                    }
                    record.m_points.Add(point);
                    record.ids.Add(j);
                }
                if (record.len > 0)
                    yield return record;
            }
        }
    }
}
