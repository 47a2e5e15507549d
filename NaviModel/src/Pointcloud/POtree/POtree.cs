/*
 * Builds an octree of points in the layout used by Potree, and streams each node's points to and
 * from binary files under the output folder's data directory. PWNode.Add routes a point down the
 * tree. At a node with a Children array, a sparse grid with a spacing-based distance check decides
 * whether that node keeps the point. Otherwise the point moves to the octant child picked by
 * PotreeConverter.nodeIndex, whose bounds come from CreateChildBb. Flush writes changed nodes
 * through BinFile.WritePoints and releases the memory of unchanged ones, and a later Add reloads
 * them through BinFile.GetPoints. The converter object holds the settings every node shares:
 * output path, spacing, scale, attribute list, depth limit and hierarchy step size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Pointcloud.POtree
{
    public class Potree
    {
        /// <summary>
        /// One point in world coordinates; the binary reader and writer below neither fill nor
        /// write Attributes.
        /// </summary>
        public struct Point
        {
            public double X;
            public double Y;
            public double Z;
            public object[] Attributes;
        }

        /// <summary>
        /// Per-point record fields; their order in an attribute list fixes the byte layout of each
        /// record in a node file.
        /// </summary>
        public enum PotreeAttributes
        {
            POSITION_CARTESIAN,
            COLOR_PACKED,
            INTENSITY,
            CLASSIFICATION,
            NORMAL_SPHEREMAPPED,
            NORMAL_OCT16,
            NORMAL
        }
        /// <summary>
        /// Reads and writes node files as a headerless run of fixed-size records, each made of the
        /// listed attributes in list order.
        /// </summary>
        class BinFile
        {
            /// <summary>
            /// Yields points lazily, so the file stays open until enumeration ends or the
            /// enumerator is disposed. The record size is summed from the attribute list first:
            /// POSITION_CARTESIAN plus COLOR_PACKED gives 12 + 4 = 16 bytes, so a 160-byte file
            /// holds 10 points.
            /// </summary>
            public static IEnumerable<Point> GetPoints(String filePath, List<PotreeAttributes> attributes, double scale, EVector3D offset)
            {
                // FileShare.ReadWrite lets other handles keep writing the same file while it is
                // read.
                using (var br = new BinaryReader(EUtil.FileStreamWhenReady(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1)))
                {
                    long fileSize = br.BaseStream.Length;
                    int sizeOfPoint = 0;
                    foreach (var attr in attributes)
                        switch (attr)
                        {
                            case PotreeAttributes.POSITION_CARTESIAN:
                                sizeOfPoint += 3 * sizeof(int);
                                break;
                            case PotreeAttributes.COLOR_PACKED:
                                sizeOfPoint += 4 * sizeof(byte);
                                break;
                            // Intensity takes two bytes, matching the ushort read and written
                            // below.
                            case PotreeAttributes.INTENSITY:
                                sizeOfPoint += 2 * sizeof(byte);
                                break;
                            case PotreeAttributes.CLASSIFICATION:
                                sizeOfPoint += sizeof(byte);
                                break;
                            case PotreeAttributes.NORMAL_SPHEREMAPPED:
                                sizeOfPoint += 2 * sizeof(byte);
                                break;
                            case PotreeAttributes.NORMAL_OCT16:
                                sizeOfPoint += 2 * sizeof(byte);
                                break;
                            case PotreeAttributes.NORMAL:
                                sizeOfPoint += 3 * sizeof(float);
                                break;
                            // Because this is an iterator, an attribute value outside the enum
                            // throws on the first MoveNext, before any point is produced.
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                    // Integer division drops a trailing partial record; an empty attribute list
                    // makes sizeOfPoint zero, and this division then throws.
                    long numPoints = fileSize / sizeOfPoint;
                    for (int i = 0; i < numPoints; i++)
                    {
                        var p = new Point();
                        foreach (var attr in attributes)
                            switch (attr)
                            {
                                // Positions are stored as integers in scale units relative to
                                // offset; with scale 0.001 and offset X of 10, a stored 2500
                                // becomes 12.5.
                                case PotreeAttributes.POSITION_CARTESIAN:
                                    p.X = br.ReadInt32() * scale + offset.X;
                                    p.Y = br.ReadInt32() * scale + offset.y;
                                    p.Z = br.ReadInt32() * scale + offset.z;
                                    break;
                                // Attributes other than position are read only to move the stream
                                // past them, and their values are discarded.
                                case PotreeAttributes.COLOR_PACKED:
                                    br.ReadByte();
                                    br.ReadByte();
                                    br.ReadByte();
                                    br.ReadByte();
                                    break;
                                case PotreeAttributes.INTENSITY:
                                    {
                                        var f = br.ReadUInt16();
                                        break;
                                    }
                                case PotreeAttributes.CLASSIFICATION:
                                    br.ReadByte();
                                    break;
                                case PotreeAttributes.NORMAL_SPHEREMAPPED:
                                    br.ReadByte();
                                    br.ReadByte();
                                    break;
                                case PotreeAttributes.NORMAL_OCT16:
                                    br.ReadByte();
                                    br.ReadByte();
                                    break;
                                case PotreeAttributes.NORMAL:
                                    br.ReadSingle();
                                    br.ReadSingle();
                                    br.ReadSingle();
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }

                        yield return p;
                    }
                }
            }

            /// <summary>
            /// Writes each point as one record in attribute-list order and returns how many points
            /// were written; append adds records to the end of an existing file, otherwise the file
            /// is recreated.
            /// </summary>
            public static int WritePoints(String filePath, List<PotreeAttributes> attributes, IEnumerable<Point> points, double scale, EVector3D offset, bool append)
            {
                var count = 0;
                FileMode mode = append ? FileMode.Append : FileMode.Create;
                // FileShare.Read lets readers open the file while writing is in progress.
                using (var writer = new BinaryWriter(EUtil.FileStreamWhenReady(filePath, mode, FileAccess.Write, FileShare.Read, 1)))
                {
                    foreach (var p in points)
                    {
                        foreach (var attr in attributes)
                            switch (attr)
                            {
                                case PotreeAttributes.POSITION_CARTESIAN:
                                    // Encoding divides by scale, and GetPoints multiplies by scale.
                                    // With scale 0.001, offset 0 and X = 5, the stored value is
                                    // 5000 and it reads back as 5.
                                    writer.Write((int)Math.Round((p.X - offset.X) / scale));
                                    writer.Write((int)Math.Round((p.Y - offset.Y) / scale));
                                    writer.Write((int)Math.Round((p.Z - offset.Z) / scale));
                                    break;
                                // Every attribute other than position is written as zeros, which
                                // keeps the record size GetPoints expects.
                                case PotreeAttributes.COLOR_PACKED:
                                    writer.Write((byte)0);
                                    writer.Write((byte)0);
                                    writer.Write((byte)0);
                                    writer.Write((byte)0);
                                    break;
                                case PotreeAttributes.INTENSITY:
                                    writer.Write((ushort)0);
                                    break;
                                case PotreeAttributes.CLASSIFICATION:
                                    writer.Write((byte)0);
                                    break;
                                case PotreeAttributes.NORMAL_SPHEREMAPPED:
                                    writer.Write((byte)0);
                                    writer.Write((byte)0);
                                    break;
                                case PotreeAttributes.NORMAL_OCT16:
                                    writer.Write((byte)0);
                                    writer.Write((byte)0);
                                    break;
                                case PotreeAttributes.NORMAL:
                                    writer.Write(0.0f);
                                    writer.Write(0.0f);
                                    writer.Write(0.0f);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }

                        ++count;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Settings shared by every node of one tree, plus the helper that picks a child octant.
        /// </summary>
        public class PotreeConverter
        {
            /// <summary>
            /// Root folder of the output; node files go under its data subfolder.
            /// </summary>
            internal string _outPath;
            /// <summary>
            /// Base minimum point distance; each PWNode scales it by its level.
            /// </summary>
            public float _spacing = 0.0f;
            /// <summary>
            /// With the value -1 the depth check in PWNode.Add is skipped.
            /// </summary>
            public readonly int _maxDepth = -1;
            public readonly float _scale = 0.001f; // if positions are stored in mm, scale becomes 0.001, which produces coordinates in m
            /// <summary>
            /// Number of name digits per folder level in PWNode.hierarchyPath.
            /// </summary>
            public int hierarchyStepSize = 5;
            public bool LoadCompleted = false;
            /// <summary>
            /// The order here sets the record layout of every node file written or read.
            /// </summary>
            public List<PotreeAttributes> Attributes = new List<PotreeAttributes>();

            /// <summary>
            /// Maps a point to one of eight octants: each axis gives 0 for the lower half and 1 for
            /// the upper half, packed as x in bit 2, y in bit 1 and z in bit 0. For a box from 0 to
            /// 10 on each axis, the point (7, 2, 6) gives indices 1, 0, 1 and octant 5.
            /// </summary>
            public static int nodeIndex(EBoundingBox bb, Point point)
            {
                int xIndex = (int)(2.0 * (point.X - bb.MinVector.x) / bb.dx);
                int yIndex = (int)(2.0 * (point.Y - bb.MinVector.y) / bb.dy);
                int zIndex = (int)(2.0 * (point.Z - bb.MinVector.z) / bb.dz);
                // Min is necessary because point can be on the exact maximum of the bb, which would result in an index of 2 in that dimension.
                xIndex = Math.Min(xIndex, 1);
                yIndex = Math.Min(yIndex, 1);
                zIndex = Math.Min(zIndex, 1);
                // This bit layout is the one CreateChildBb decodes, so a point lands in the child
                // box that contains it.
                return (xIndex << 2) | (yIndex << 1) | zIndex;
            }
        }

        /// <summary>
        /// This class represents a node of a octree
        /// </summary>
        private class PWNode
        {
            public PotreeConverter _writer;
            /// <summary>
            /// Holds every point of a node without a Children array; Flush rewrites these in full.
            /// </summary>
            private List<Point> _store = new List<Point>();
            /// <summary>
            /// The next Flush appends these accepted points to the node file and then empties the
            /// list.
            /// </summary>
            private List<Point> _cache = new List<Point>(); // stores mapped points while adding
            /// <summary>
            /// Grows to cover the points this node accepted through its grid.
            /// </summary>
            public EBoundingBox acceptedAABB = new EBoundingBox();
            public int numAccepted = 0;
            /// <summary>
            /// A store holding more than this many points triggers Split.
            /// </summary>
            private int _storeLimit = 20000;
            /// <summary>
            /// Octant number in the parent, 0 to 7, which name() appends to the parent's name; the
            /// root's name is r whatever its index.
            /// </summary>
            public int _index = -1;
            /// <summary>
            /// Grid cells per axis for the sparse grid.
            /// </summary>
            public int _size;
            /// <summary>
            /// False after Flush released the node's points; the next Add reloads them from disk.
            /// </summary>
            public bool isInMemory = true;
            /// <summary>
            /// Tells Flush whether this node changed and must be written.
            /// </summary>
            public bool addCalledSinceLastFlush = false;
            public bool addedSinceLastFlush = true;
            public PWNode Parent;
            public PWNode[] Children = new PWNode[8];
            public int _level;
            /// <summary>
            /// Keys pack the three cell indices in 20-bit fields; see AddToGrid.
            /// </summary>
            private Dictionary<long, GridCell> SparseGrid;
            /// <summary>
            /// Squared minimum distance, so distance checks need no square roots.
            /// </summary>
            private readonly double _squaredSpacing;
            public EBoundingBox aabb;
            
            /// <summary>
            /// Spacing halves with each level: with _spacing 0.1 the root (level 0) uses 1.5 and
            /// level 2 uses 0.375. The grid has one cell per five spacings, so a root box 30 wide
            /// with spacing 1.5 gets 4 cells per axis.
            /// </summary>
            public PWNode(PotreeConverter writer, int index, EBoundingBox bb, int level)
            {
                _level = level;
                _writer = writer;
                aabb = bb;
                _index = index;
                var spacing = _writer._spacing * 15 / Math.Pow( 2 ,_level );
                _squaredSpacing = spacing * spacing;
                // The cast truncates, and the x extent alone sets the count used on all three
                // axes.
                _size = (int)(bb.dx / (spacing * 5));
                SparseGrid = new Dictionary<long, GridCell>();
            }

            /// <summary>
            /// Children starts as an eight-slot array, so a new node does not count as a leaf.
            /// </summary>
            public bool IsLeafNode => Children == null;

            /// <summary>
            /// Adds this point to the current node or one of its descendants.
            /// </summary>
            /// <param name="point"></param>
            /// <returns>The node the point was added to - or null - if the point was in the wrong spot.</returns>
            public PWNode Add(Point point)
            {
                // Set first so the next Flush treats this node as changed even when the point
                // passes to a child.
                addCalledSinceLastFlush = true;
                // Released points are reloaded first, so the grid check sees every earlier
                // accepted point.
                if (!isInMemory)
                    LoadFromDisk();

                if (IsLeafNode)
                {
                    _store.Add(point);

                    // Once the store passes _storeLimit points, Split sends them all back through
                    // Add.
                    if (_store.Count > _storeLimit)
                        Split();

                    return this;
                }
                // A node with children keeps the point only when no stored point closer than the
                // spacing lies in its cell or the neighbouring cells; kept points wait in _cache
                // for the next Flush.
                if (AddToGrid(point))
                {
                    _cache.Add(point);
                    acceptedAABB.Add(point.X, point.Y, point.Z);
                    numAccepted++;
                    return this;
                }

                // When a depth limit is set, a point rejected here at a level beyond it is dropped
                // and null is returned.
                if (_writer._maxDepth != -1 && _level > _writer._maxDepth)
                    return null;

                var childIndex = PotreeConverter.nodeIndex(aabb, point);
                // A negative octant, which a coordinate far enough below the box minimum can
                // produce, ends in null.
                if (childIndex >= 0)
                {
                    if (IsLeafNode)
                        Children = new PWNode[8];

                    var child = Children[childIndex];
                    if (child == null)
                        child = CreateChild(childIndex);

                    // The recursion returns the node that finally took the point.
                    return child.Add(point);
                }
                else
                    return null;
            }

            /// <summary>
            /// Reads this node's file back with the box minimum as offset, the same offset
            /// writeToDisk used, so coordinates return up to rounding to the scale. Points of a
            /// node with children go back into the grid without the distance check, since they were
            /// accepted before.
            /// </summary>
            private void LoadFromDisk()
            {
                foreach (var p in BinFile.GetPoints(_writer._outPath + "/data/" + Path(), _writer.Attributes, _writer._scale, aabb.MinVector))
                {
                    if (IsLeafNode)
                        _store.Add(p);
                    else
                        AddToGrid(p, false);
                }
                isInMemory = true;
            }

            /// <summary>
            /// Builds the child for one octant with the halved box and the next level, links it to
            /// this node and stores it in its slot.
            /// </summary>
            private PWNode CreateChild(int childIndex)
            {
                var childBb = CreateChildBb(aabb, childIndex);
                var node = new PWNode(_writer, childIndex, childBb, _level + 1);
                node.Parent = this;
                Children[childIndex] = node;
                return node;
            }

            /// <summary>
            /// Gives the node a Children array first, so the re-added points take the grid path of
            /// Add; the old file is removed because it held the store contents. Each re-added point
            /// is either kept in this node's grid or passed to a child.
            /// </summary>
            private void Split()
            {
                Children = new PWNode[8];
                var filePath = _writer._outPath + "/data/" + Path();
                if (File.Exists(filePath))
                    File.Delete(filePath);

                foreach (var point in _store)
                    Add(point);

                // The store is cleared only after the loop has iterated it, and Add no longer
                // appends to _store once Children is set.
                _store.Clear();
            }

            /// <summary>
            /// Relative file path of the node: folder parts from hierarchyPath, then the name and
            /// .bin.
            /// </summary>
            private string Path()
            {
                return hierarchyPath() + "/" + name() + ".bin";
            }

            /// <summary>
            /// Splits the digits after the leading r into folders of hierarchyStepSize digits and
            /// drops any incomplete last group. With step 5, node r0123456 has the digits 0123456
            /// and gets r/01234/, so its file is r/01234/r0123456.bin.
            /// </summary>
            public string hierarchyPath()
            {
                var path = "r/";
                var hierarchyStepSize = _writer.hierarchyStepSize;
                var indices = name().Substring(1);

                var numParts = (int)Math.Floor(((float)indices.Length) / hierarchyStepSize);
                for (var i = 0; i < numParts; i++)
                    path += indices.Substring(i * hierarchyStepSize, hierarchyStepSize) + "/";

                return path;
            }

            /// <summary>
            /// The root is r and each level appends its octant digit, so the child in octant 1 and
            /// its child in octant 4 give r14.
            /// </summary>
            public string name()
            {
                if (Parent == null)
                    return "r";
                else
                    return Parent.name() + _index;
            }

            /// <summary>
            /// Maps the point to a cell of this node's grid and creates the cell if needed. With
            /// doCheck false the point is stored without a distance test, as when reloading;
            /// otherwise it is stored only when isDistantInGrid finds no stored point nearer than
            /// the spacing. With _size 4 and a box x from 0 to 8, x = 5 gives cell 2.
            /// </summary>
            private bool AddToGrid(Point point, bool doCheck = true)
            {
                var cellPoint = new System.Windows.Media.Media3D.Point3D(point.X, point.Y, point.Z);
                var xIndex = (int)(_size * (cellPoint.X - aabb.xmin) / aabb.dx);
                var yIndex = (int)(_size * (cellPoint.Y - aabb.ymin) / aabb.dy);
                var zIndex = (int)(_size * (cellPoint.Z - aabb.zmin) / aabb.dz);

                // Min needed because a point can be exactly on the border which would result in an index equal to 'size' instead of the desired 'size - 1'
                xIndex = Math.Min(xIndex, _size - 1);
                yIndex = Math.Min(yIndex, _size - 1);
                zIndex = Math.Min(zIndex, _size - 1);

                // The y index moves up 20 bits and z 40 bits. The shifts happen in long.
                long key = ((long)xIndex) | ((long)yIndex << 20) | ((long)zIndex << 40);

                GridCell cell;
                if (!SparseGrid.TryGetValue(key, out cell))
                {
                    // The new cell finds and links its existing neighbours in its constructor,
                    // before it goes into the grid.
                    cell = new GridCell(this, xIndex, yIndex, zIndex);
                    SparseGrid.Add(key, cell);
                }
                if (!doCheck)
                {
                    cell.Add(cellPoint);
                    return true;
                }
                // if there is no point in current or neighboring 26 cells that is below threshold distance, accept
                if (isDistantInGrid(cellPoint, cell))
                {
                    cell.Add(cellPoint);
                    numAccepted++;
                    return true;
                }
                // a point is sampled if there is no point in the 3x3x3 block around its cell that is below threshold distance.
                return false;
            }

            /// <summary>
            /// Checks the point's own cell first, then each linked neighbour, and stops at the
            /// first stored point nearer than the spacing.
            /// </summary>
            private bool isDistantInGrid(System.Windows.Media.Media3D.Point3D p, GridCell cell)
            {
                var squaredDistance = _squaredSpacing;
                var isDistant = cell.IsDistant(p, squaredDistance);
                if (!isDistant)
                {
                    return false;
                }
                foreach (var other in cell.neighbours)
                {
                    isDistant = other.IsDistant(p, squaredDistance);
                    if (!isDistant)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Saves the node once it will remain unchanged - no points are added.
            /// Recursive - does the same for its children.
            /// </summary>
            public void Flush()
            {
                // A leaf rewrites its whole store when it changed; an unchanged leaf drops its
                // points and is marked to reload on the next Add.
                if (IsLeafNode)
                {
                    if (addCalledSinceLastFlush)
                    {
                        writeToDisk(_store, false);
                    }
                    else if (!addCalledSinceLastFlush && isInMemory)
                    {
                        _store = new List<Point>();
                        isInMemory = false;
                    }
                }
                else
                {
                    // A node with children appends only the points accepted since the last flush
                    // and then starts a fresh cache; an unchanged one drops its grid.
                    if (addCalledSinceLastFlush)
                    {
                        writeToDisk(_cache, true);
                        _cache = new List<Point>();
                    }
                    else if (!addCalledSinceLastFlush && isInMemory)
                    {
                        SparseGrid = new Dictionary<long, GridCell>();
                        isInMemory = false;
                    }
                }

                // Reset so that a node left untouched until the next Flush is released from memory
                // then.
                addCalledSinceLastFlush = false;

                if (!IsLeafNode)
                {
                    foreach (var child in Children)
                        child?.Flush();
                }
            }

            /// <summary>
            /// Creates the folders on the node's path, then writes with the box minimum as offset,
            /// the same offset LoadFromDisk reads with.
            /// </summary>
            private void writeToDisk(IEnumerable<Point> points, bool append)
            {
                var path = _writer._outPath + "/data/" + Path();
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                BinFile.WritePoints(path, _writer.Attributes, points, _writer._scale, aabb.MinVector, append);
            }

            /// <summary>
            /// Pre-order walk: this node first, then each existing child subtree.
            /// </summary>
            public void traverse(Action<PWNode> a)
            {
                a(this);
                foreach (var node in Children.Where(x => x != null))
                    node.traverse(a);
            }

            /// <summary>
            /// Calls traverse on each existing child, so a sees each child subtree root first, and
            /// this node last.
            /// </summary>
            public void traverseDepthFirst(Action<PWNode> a)
            {
                foreach (var node in Children.Where(x => x != null))
                    node.traverse(a);
                a(this);
            }


            /// <summary>
            /// One cell of a node's sparse grid, holding its stored points and links to adjacent
            /// cells that already exist.
            /// </summary>
            private class GridCell
            {
                public List<GridCell> neighbours;
                List<System.Windows.Media.Media3D.Point3D> points = new List<System.Windows.Media.Media3D.Point3D>();

                /// <summary>
                /// Scans the up to 3x3x3 block around the cell, clipped at the grid edges, and
                /// links both ways with each cell already in the grid. Cells created later link
                /// back to this one in their own constructor, so the lists stay symmetric.
                /// </summary>
                public GridCell(PWNode node, int iIndex, int jIndex, int kIndex)
                {
                    neighbours = new List<GridCell>(26);
                    for (int ii = Math.Max(iIndex - 1, 0); ii <= Math.Min(node._size - 1, iIndex + 1); ii++)
                    {
                        for (int jj = Math.Max(jIndex - 1, 0); jj <= Math.Min(node._size - 1, jIndex + 1); jj++)
                        {
                            for (int kk = Math.Max(kIndex - 1, 0); kk <= Math.Min(node._size - 1, kIndex + 1); kk++)
                            {
                                long key = ((long)ii) | ((long)jj << 20) | ((long)kk << 40);
                                GridCell neighbour;
                                if (node.SparseGrid.TryGetValue(key, out neighbour))
                                {
                                    if (neighbour != this)
                                    {
                                        neighbours.Add(neighbour);
                                        neighbour.neighbours.Add(this);
                                    }
                                }
                            }
                        }
                    }
                }

                public void Add(System.Windows.Media.Media3D.Point3D p)
                {
                    points.Add(p);
                }

                double SquaredDist(System.Windows.Media.Media3D.Point3D p1, System.Windows.Media.Media3D.Point3D p2)
                {
                    double x = p2.X - p1.X;
                    double y = p2.Y - p1.Y;
                    double z = p2.Z - p1.Z;

                    return x * x + y * y + z * z;
                }

                /// <summary>
                /// True when every stored point is at least the given squared distance away; an
                /// empty cell is always distant.
                /// </summary>
                public bool IsDistant(System.Windows.Media.Media3D.Point3D p, double squaredDistance_cm)
                {
                    foreach (var other in points)
                    {
                        if (SquaredDist(p, other) < squaredDistance_cm)
                            return false;
                    }
                    return true;
                }
            }
        }

        /// <summary>
        /// Halves the box on each axis and keeps the half picked by the octant bits: bit 0 for
        /// upper z, bit 1 for upper y, bit 2 for upper x, matching nodeIndex. For a 0..10 box,
        /// index 5 gives x 5..10, y 0..5, z 5..10.
        /// </summary>
        public static EBoundingBox CreateChildBb(EBoundingBox bb, int index)
        {
            var minVec = bb.MinVector;
            var maxVec = bb.MaxVector;

            if ((index & 0b001) > 0)
                minVec.z += bb.dz / 2;
            else
                maxVec.z -= bb.dz / 2;

            if ((index & 0b010) > 0)
                minVec.y += bb.dy / 2;
            else
                maxVec.y -= bb.dy / 2;

            if ((index & 0b100) > 0)
                minVec.x += bb.dx / 2;
            else
                maxVec.x -= bb.dx / 2;

            // The child box is built from the two adjusted corners through Add.
            var childBB = new EBoundingBox();
            childBB.Add(minVec);
            childBB.Add(maxVec);
            return childBB;
        }
    }
}
