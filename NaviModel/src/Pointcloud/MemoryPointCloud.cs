/*
 * Holds nested helper types of the in-memory point cloud: a reader wrapper that streams points out
 * of a LAS/LAZ reader, an export command that writes normalised coordinates, attribute
 * descriptors, per-point records and the octree node. Points read from a file become MempcPoint
 * values whose attribute values reference shared PointAttribute descriptors, and the reader widens
 * the intensity min/max on those descriptors as it goes. Octree nodes take rgbiPoint values
 * through AddPointParallel and queue them until a node is full enough to hand its points to eight
 * children. PreparePointsParrallelDb then packs each leaf's queued points into flat arrays stored
 * relative to the node centre. GetAllrgbiPoints, GetAllxyzPoints and GetAllPointIDs rebuild world
 * positions from those arrays by rotating about the root cloud's manipulator position, so they
 * only see points after the prepare step has run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using static Alvetro.Utils.EventSender;

namespace NaviModel.Pointcloud
{
    namespace Memory
    {
        using laszip.net;
        using CaltaTec;

        /// <summary>
        /// Point cloud with data located in range (float) stored in main memory. Additionally it stores intensity of points (if available).
        /// </summary>
        public partial class MemoryPointCloud : ETopping, Importable, IManipulatable,
                                        Listener, IPointcloudToolbar, IPaletteHost
        {
            private partial class LasFile
        {
            /// <summary>
            /// Enumerates the points
            /// </summary>
            /// <returns></returns>
            // You have to be careful when loading large number of points,
            // it can throw an out of memory exception.
            internal IEnumerable<MempcPoint> LoadPoints(List<PointAttribute> attributes)
            {
                // try loading the whole thing (i.e. fill up memory)
                if (Alvetro.Utils.Recent.getBool("SquidSinglePass", false) || _numberOfPoints < 1000000 )
                {
                    // Single pass in file order, used when the stored setting asks for it or the
                    // file has fewer than 1,000,000 points; each successful read yields exactly
                    // one point.
                    for (ulong pointIndex = 0; pointIndex < _numberOfPoints; ++pointIndex)
                    {
                        // laszip_read_point returns 0 on success, so any non-zero result ends the
                        // enumeration early.
                        if (_lazReader.laszip_read_point() == 0)
                        {
                            yield return GetPoint(attributes);
                        }
                        else
                        {
                            _lazReader.laszip_get_error();
                            // Stops at the first failed read, so fewer than _numberOfPoints points
                            // may come out; the close call after the loops still runs.
                            break;
                        }
                    }
                }
                // big file collect samples at all around the given area 
                else
                {
                    // Integer division gives the sampling stride, e.g. 5,500,000 points gives
                    // passSize 5, so points 0, 5, 10 and so on come first (1,100,000 of them);
                    // this branch is only reached from 1,000,000 points upward unless the setting
                    // forces the single pass, so the stride is at least 1 here.
                    uint passSize = System.Convert.ToUInt32(_numberOfPoints) / 1000000;
                    // Sampling pass: seeks to each passSize-th point so an evenly spread subset of
                    // the whole file is produced before the rest.
                    for (uint pointIndex = 0; pointIndex < _numberOfPoints; pointIndex+= passSize)
                    {
                        // Seek positions the reader on the sampled point; the following read loads
                        // it into _lazReader.point, which GetPoint then consumes.
                        _lazReader.laszip_seek_point(pointIndex);
                        _lazReader.laszip_read_point();

                        yield return GetPoint(attributes);
                    }

                    // Read all points again, returning only those not returned by the sampling pass
                    _lazReader.laszip_seek_point(0);
                    // Second pass rereads the file from the start; every point has to be read,
                    // even the skipped ones, because each read advances the reader by one.
                    for (uint pointIndex = 0; pointIndex < _numberOfPoints; ++pointIndex)
                    {
                        MempcPoint mempcPoint;
                        // skip every passSize'th point, it was already returned
                        if (pointIndex % passSize == 0 )
                        {
                            // Advances past a point already produced by the sampling pass; with
                            // passSize 5, indices 0, 5, 10 are read here and dropped while 1 to 4
                            // and 6 to 9 are yielded, so each point comes out once in total.
                            _lazReader.laszip_read_point();

                            continue;
                        }
                        _lazReader.laszip_read_point();

                        mempcPoint = GetPoint(attributes);
                        yield return mempcPoint;
                    }
                }
                // As this sits after the last yield in an iterator, it only runs when the caller
                // enumerates to the end.
                _lazReader.laszip_close_reader();
            }

            /// <summary>
            /// Builds one point from the record last read into _lazReader.point; attributes must
            /// contain "Classification", and also "R", "G" and "B" when HasColor is set, because
            /// First throws InvalidOperationException when no name matches.
            /// </summary>
            private MempcPoint GetPoint(List<PointAttribute> attributes)
            {
                double[] coordinates = new double[3];
                List<MempcAttribute> attributesByPoint = new List<MempcAttribute>();

                ///local coordinates
                _lazReader.laszip_get_coordinates(coordinates);
                ///Intensity
                NumericAttribute intensityAttribute =
                    attributes.FirstOrDefault(x => x.Name == "Intensity") as NumericAttribute;
                // Intensity is optional: when a numeric "Intensity" descriptor exists, its range
                // is widened so that after loading it spans every point read, and the value is
                // appended first in the per-point array.
                if (intensityAttribute != null)
                {
                    // The descriptor starts with MaxValue at Double.MinValue and MinValue at
                    // double.MaxValue, so the first point sets both bounds.
                    intensityAttribute.MaxValue = Math.Max(intensityAttribute.MaxValue, _lazReader.point.intensity);
                    intensityAttribute.MinValue = Math.Min(intensityAttribute.MinValue, _lazReader.point.intensity);

                    attributesByPoint.Add(new MempcAttribute(_lazReader.point.intensity, intensityAttribute));
                }
                ///RGB
                if (HasColor)
                {
                    // Despite its name this array holds the red, green and blue components of the
                    // current record.
                    ushort[] intensity = _lazReader.point.rgb;

                    // Colour values are appended after intensity, so a point's colour sits at
                    // positions 1 to 3 when intensity exists and 0 to 2 when it does not.
                    attributesByPoint.Add(new MempcAttribute(intensity[0],
                        attributes.First((x) => x.Name == "R")));
                    attributesByPoint.Add(new MempcAttribute(intensity[1],
                        attributes.First((x) => x.Name == "G")));
                    attributesByPoint.Add(new MempcAttribute(intensity[2],
                        attributes.First((x) => x.Name == "B")));
                }
                /// Classification
                attributesByPoint.Add(new MempcAttribute(_lazReader.point.classification,
                    attributes.First((x) => x.Name == "Classification")));
                double px, py, pz;
                t.transform2m(coordinates[0], coordinates[1], coordinates[2], out px, out py, out pz);

                // The three transformed coordinates are multiplied by 100 before storing, e.g.
                // 1.25 becomes 125.
                return new MempcPoint(px * 100, py * 100, pz * 100, attributesByPoint.ToArray());
            }

            public UInt64 PointCount => _numberOfPoints;
        }

            /// <summary>
            /// Exports the points as an .xyz file with coordinates normalised to the range -1..1.
            /// </summary>
            private class ExportNormalisedXYZ : Command
            {
                /// <summary>
                /// Points are captured at construction and only enumerated when Execute runs.
                /// </summary>
                private eList<rgbiPoint> _points;
                private String _filename;

                public ExportNormalisedXYZ(eList<rgbiPoint> points, String filename) : base("Export normalised .xyz")
                {
                    _points = points;
                    _filename = filename;
                }

                public override void Execute()
                {
                    // A null or empty filename returns without normalising, reporting progress or
                    // writing anything.
                    if (_filename == null || _filename == String.Empty)
                    {
                        return;
                    }
                    OnProgressChanged(-1, "Point cloud export: Normalising point cloud");

                    // Each axis is projected into its own list; with no points, Max inside
                    // NormalisePoints throws InvalidOperationException before any file is opened.
                    var (xValues, yValues, zValues) = NormalisePoints(
                        _points.Select(x => x.x).ToList(),
                        _points.Select(x => x.y).ToList(),
                        _points.Select(x => x.z).ToList(),
                        -1, 1);

                    using (var sw = new StreamWriter(_filename))
                    {
                        for (var i = 0; i < xValues.Count; i++)
                        {
                            double xVal = xValues[i];
                            double yVal = yValues[i];
                            double zVal = zValues[i];

                            // Invariant culture keeps '.' as the decimal separator whatever the
                            // machine's locale, giving lines such as "-1.000000 0.250000
                            // 1.000000".
                            string formattedLine = xVal.ToString("0.000000", CultureInfo.InvariantCulture) + " " + yVal.ToString("0.000000", CultureInfo.InvariantCulture) + " " + zVal.ToString("0.000000", CultureInfo.InvariantCulture);
                            sw.WriteLine(formattedLine);
                            // Progress runs from 0 up to just under 1, as i stops one short of the
                            // count.
                            OnProgressChanged((double)i / xValues.Count, "Point Cloud export: Writing normalised .xyz file");
                        }
                    }
                }

                /// <summary>
                /// Normalises XYZ values to all be on the same axis and a uniform range, between the min and max values
                /// </summary>
                /// <param name="xList"></param>
                /// <param name="yList"></param>
                /// <param name="zList"></param>
                /// <param name="min"></param>
                /// <param name="max"></param>
                /// <returns></returns>
                public static (List<double> , List<double> , List<double>)  NormalisePoints(List<double> xList, List<double> yList, List<double> zList, double min, double max)
                {
                    // Each axis's own minimum becomes its origin, so every axis starts exactly at
                    // min after mapping.
                    double xMax = xList.Max();
                    double yMax = yList.Max();
                    double zMax = zList.Max();
                    double xMin = xList.Min();
                    double yMin = yList.Min();
                    double zMin = zList.Min();

                    double xRange = xMax - xMin;
                    double yRange = yMax - yMin;
                    double zRange = zMax - zMin;

                    // One shared divisor, the largest of the three spans, keeps the cloud's
                    // proportions; only the longest axis reaches max. Example: x 0..10, y 0..5, z
                    // 0..2 with min -1 and max 1 gives rangeMax 10, so y=5 scales to 0.5 and maps
                    // to 0, and y spans -1..0. If every point is identical, rangeMax is 0 and 0/0
                    // gives NaN for all values.
                    var rangeMax = new[] { xRange, yRange, zRange }.Max();

                    var xScaled = xList.Select(d => (d - xMin) / rangeMax).ToList();
                    // Linear map from 0..1 onto min..max: n=0 gives min, n=1 gives max, n=0.25
                    // with -1..1 gives -0.5.
                    var xNorm = xScaled.Select(n => (1.0 - n) * min + n * max).ToList();

                    var yScaled = yList.Select(d => (d - yMin) / rangeMax).ToList();
                    var yNorm = yScaled.Select(n => (1.0 - n) * min + n * max).ToList();

                    var zScaled = zList.Select(d => (d - zMin) / rangeMax).ToList();
                    var zNorm = zScaled.Select(n => (1.0 - n) * min + n * max).ToList();

                    return (xNorm, yNorm, zNorm);
                }
            }


            [DebuggerDisplay("{Name} Attribute: {DataType}")]
            private abstract class PointAttribute
            {
                public String Name;
                public int Index;
                public NumericTypes DataType;

                protected PointAttribute(String name, NumericTypes dataType, int index)
                {
                    this.Name = name;
                    this.DataType = dataType;
                    this.Index = index;
                }

                /// <summary>
                /// Byte width of one value of DataType; any type not listed returns 0.
                /// </summary>
                public int GetDataSize()
                    {
                        switch (DataType)
                        {
                            case NumericTypes.Byte:
                                return 1;
                            case NumericTypes.Short:
                                return 2;
                            case NumericTypes.UShort:
                                return 2;
                            case NumericTypes.Int:
                                return 4;
                            case NumericTypes.UInt:
                                return 4;
                            case NumericTypes.Long:
                                return 8;
                            case NumericTypes.Ulong:
                                return 8;
                            case NumericTypes.Float:
                                return 4;
                            case NumericTypes.Double:
                                return 8;
                            default:
                                return 0;
                        }
                    }

            }

            private class NumericAttribute : PointAttribute
            {
                /// <summary>
                /// Sentinels chosen so the first SetMinMax call sets both bounds; until a value
                /// arrives MinValue is greater than MaxValue.
                /// </summary>
                public double MinValue = double.MaxValue;
                public double MaxValue = Double.MinValue;
                public int MaxDecimals;

                public NumericAttribute(String name, NumericTypes dataType, int index) : base(name, dataType, index)
                {
                }

                public void SetMinMax(double val)
                {
                    MinValue = Math.Min(MinValue, val);
                    MaxValue = Math.Max(MaxValue, val);
                }
            }



            private class NamedValueAttribute : PointAttribute
            {
                public bool IsFlags;
                public Dictionary<int, String> ValueNames = new Dictionary<int, String>();

                public NamedValueAttribute(String name, NumericTypes dateType, int index, Dictionary<int, String> valueNames)
                    : base(name, dateType, index)
                {
                    // Float and double types are rejected before any names are copied, so a failed
                    // construction leaves no partial mapping.
                    if (dateType == NumericTypes.Float || dateType == NumericTypes.Double)
                    {
                        throw new NotSupportedException("Only integer type numerics are supported by NamedValue Attributes");
                    }

                    // Copies the caller's pairs into this instance's own dictionary, so later
                    // changes to the passed dictionary do not affect it; the source keys are
                    // unique, so Add cannot hit a duplicate.
                    foreach (var nameValuePair in valueNames)
                    {
                        ValueNames.Add(nameValuePair.Key, nameValuePair.Value);
                    }
                }

                /// <summary>
                /// Unmapped values fall back to their decimal text, e.g. 7 with no entry returns
                /// "7".
                /// </summary>
                public String GetName(int attributeValue)
                {
                    String name;
                    if (ValueNames.TryGetValue(attributeValue, out name))
                    {
                        return name;
                    }
                    else
                    {
                        return attributeValue.ToString();
                    }
                }
            }

             struct MempcPoint
            {
                public double X;
                public double Y;
                public double Z;
                public MempcAttribute[] PointAttributes;

                /// <summary>
                /// Passes a null array, so a point made this way has PointAttributes set to null
                /// rather than an empty array.
                /// </summary>
                public MempcPoint(double x, double y, double z)
                    : this(x, y, z, null)
                {
                }

                public MempcPoint(double x, double y, double z, params MempcAttribute[] attributes)
                {
                    X = x;
                    Y = y;
                    Z = z;
                    PointAttributes = attributes;
                }
            }

            /// <summary>
            /// Pairs one raw value (Item1) with the descriptor it belongs to (Item2); many points
            /// share the same descriptor object.
            /// </summary>
            class MempcAttribute
            {
                public double Item1;
                public MemoryPointCloud.PointAttribute Item2;

                public MempcAttribute(double a, PointAttribute b)
                {
                    Item1 = a;
                    Item2 = b;
                }
            }

            public class TouchedNode
            {
                public EVector3D point;
                public OcNode node;

                public TouchedNode(EVector3D _point, OcNode _node)
                {
                    point = _point;
                    node = _node;
                }
            }

            /// <summary>
            /// Represent node in octree
            /// </summary>
            public partial class OcNode
            {
                /// <summary>
                /// Edge length of the node's cube: the constructor places its corners at center
                /// plus or minus size/2 on each axis.
                /// </summary>
                public uint size;
                public Alvetro.Common.MGeometry.EVector3D center;
                public Alvetro.Common.MGeometry.EBoundingBox RotatedBoundingBox;

                /// <summary>
                /// The top-most cloud for this node.
                /// </summary>
                private MemoryPointCloud rootCloud;
                /// <summary>
                /// The down vector, used for fustrum selecting
                /// </summary>
                EVector3D _downVec;
                /// <summary>
                /// The rotated oc node corners, used to know if it should be drawn
                /// </summary>
                private EVector3D[] _rotatedOcCorners;
                private EVector3D _rotatedOcCenter;
                private double _rotatedOcRadius;

                /// <summary>
                /// Translates the current node and all of its children by the given amount
                /// </summary>
                /// <param name="dir"></param>
                public void Translate(EVector3D dir)
                {
                    // Point arrays are stored relative to center, so moving the box and centres is
                    // enough to shift every stored point without touching glPoints.
                    m_boundingBox.Move(dir);
                    center.Add(dir);
                    _rotatedOcCenter.Add(dir);

                    if (children != null)
                    {
                        foreach (var child in children)
                        {
                            if (child != null)
                            {
                                child.Translate(dir);
                            }
                        }
                    }
                }
                /// <summary>
                /// Parents sum their non-null children recursively, leaves count coordinate
                /// triples, e.g. a glPoints length of 60,000 gives 20,000; a node with no children
                /// array and no packed points gives 0.
                /// </summary>
                public int GetNumberOfPoints()
                {
                    return children?.Where(child => child != null).Sum(child => child.GetNumberOfPoints()) ??
                           glPoints?.Length / 3 ?? 0;
                }

                /// <summary>
                /// Gets the rgb and i points across all child nodes or its own if it has no child
                /// </summary>
                /// <returns></returns>
                public IEnumerable<rgbiPoint> GetAllrgbiPoints()
                {
                    // A node counts as a parent while its children array exists; a node that never
                    // split only becomes a leaf once PreparePointsParrallelDb replaces its
                    // all-null array with null, so before that step nothing is yielded.
                    if (children != null) // if node is not leaf
                    {
                        // get all nodes which are not null
                        foreach (OcNode childNode in children)
                        {
                            if (childNode != null) // if node exists
                            {
                                foreach (rgbiPoint p in childNode.GetAllrgbiPoints())
                                {
                                    yield return p;
                                }
                            }
                        }
                    }

                    if (glPoints != null && children == null) // if node is leaf
                    {
                        var manipPosition = rootCloud.GetManipulatorPosition();
                        #region add all points to list
                        var rotationMatrix = rootCloud.rotation;
                        var rotationTransform = new EVector3D();
                        // rotationTransform becomes R(c-m) - (c-m) for centre c and manipulator m,
                        // so adding it to R·p + c gives m + R(c + p - m): the point rotated about
                        // the manipulator position.
                        rotationMatrix.multiply((center - manipPosition), rotationTransform);
                        rotationTransform.Sub((center - manipPosition));
                        var newpoint = new EVector3D();

                        var point = new EVector3D();
                        int numpoints = glPoints.Length / 3;
                        for (int i = 0; i < numpoints; i++)
                        {
                            //unrotate back
                            point.x = glPoints[i * 3];
                            point.y = glPoints[i * 3 + 1];
                            point.z = glPoints[i * 3 + 2];
                            // The stored offset from the node centre is rotated first; the centre
                            // and the correction term are added afterwards.
                            rotationMatrix.multiply(point, newpoint);
                            newpoint += center;
                            newpoint += rotationTransform;

                            rgbiPoint p = default(rgbiPoint);
                            p.x = newpoint.x;
                            p.y = newpoint.y;
                            p.z = newpoint.z;
                            if (glColors != null)
                            {
                                p.r = glColors[i * 3];
                                p.g = glColors[i * 3 + 1];
                                p.b = glColors[i * 3 + 2];
                            }
                            if (glIntensities != null)
                            {
                                // The stored 0..1 value is turned back into a real intensity by
                                // the root cloud, the counterpart of IntensityToGl used when
                                // packing.
                                p.i = rootCloud.GlIntensityToReal(glIntensities[i]);
                            }

                            yield return p;
                        }
                        #endregion
                    }
                }

                /// <summary>
                /// Flat x, y, z floats per point, each relative to center; glColors holds three
                /// bytes per point and glIntensities one value per point, all in the same point
                /// order.
                /// </summary>
                internal float[] glPoints;
                private byte[] glColors;
                private float[] glTexCoordinates;
                internal float[] glIntensities;
                private int[] tagset;

                public EBoundingBox m_boundingBox = new EBoundingBox();
                /// <summary>
                /// Starts as eight empty slots; the slot index sets bit 1 for the upper x half, bit
                /// 2 for the upper y half and bit 4 for the upper z half.
                /// </summary>
                private OcNode[] children = new OcNode[8];
                /// <summary>
                /// Concurrent queues let several threads call AddPointParallel on the same node.
                /// </summary>
                private ConcurrentQueue<rgbiPoint> _parrallelPoints = new ConcurrentQueue<rgbiPoint>();
                /// <summary>
                /// Once set, the node sends every further point to its children and keeps none of
                /// its own.
                /// </summary>
                private bool isParent = false;
                private Object parLock2 = new object();

                // for serialized points
                private ConcurrentQueue<Tuple<rgbiPoint, int>> _parrallelPointsDb = new ConcurrentQueue<Tuple<rgbiPoint, int>>();
                /// <summary>
                /// Filled in packing order, so entry k is the raw index of the point at
                /// glPoints[3k].
                /// </summary>
                private List<int> _dbRawIndexes = new List<int>();

                /// <summary>
                /// If the points can be used to draw now
                /// </summary>
                private bool pointsReady = false;

                private bool _drawselected = true;

                /// <summary>
                /// The number of queued points at which a node hands its points on to eight children
                /// (the program's own choice: leaves stay small enough to be drawn and picked one by one).
                /// </summary>
                private const int splitSize = 20000;

                internal bool _selected = false;
                internal bool _partlySelected = false;

                private List<int> optToBeDeleted = new List<int>();
                private List<int> _selectedIds = null;
                private int OpimizedPointsCount = 0;

                // ================= constructors
                public OcNode(uint _size, EVector3D _center, MemoryPointCloud root)
                {
                    size = _size;
                    center = _center;

                    rootCloud = root;

                    // Axis-aligned cube around the centre, e.g. size 100 at the origin gives
                    // corners at plus or minus 50 on each axis.
                    EBoundingBox temp = new EBoundingBox();
                    EVector3D locationVec = new EVector3D((float)this.size / 2f, (float)this.size / 2f,
                        (float)this.size / 2f);
                    temp.Add(center + locationVec);
                    temp.Add(center - locationVec);
                    _rotatedOcCorners = temp.GetCorners();
                    _rotatedOcCenter = new EVector3D(center);
                    _downVec = new EVector3D(0, 0, 1);
                }

                // ================= construction methods

                /// <summary>
                /// Convenience that turns this cell into a parent, then adds the newpoint to its children
                /// </summary>
                /// <param name="point"></param>
                public void AddPointParallel(rgbiPoint point)
                {
                    // && binds tighter than ||, so the test reads: already a parent, or (20,000
                    // queued and edge above 64), or edge at least 100,000. A node of size 128
                    // holding 20,000 points splits on the next point, a node of size 64 never
                    // splits by count, and nodes of size 100,000 or more always pass points down.
                    if (isParent || _parrallelPoints.Count >= splitSize && size > 64 || size >= 100000)
                    {
                        isParent = true;

                        //transfer existing points to the new kids
                        rgbiPoint transferPoint;
                        // Drains the node's own queue into the children so a parent keeps no
                        // points itself.
                        while (_parrallelPoints.TryDequeue(out transferPoint))
                        {
                            AddToChildParallel(transferPoint);
                        }

                        AddToChildParallel(point);
                    }
                    else
                        _parrallelPoints.Enqueue(point);

                }

                /// <summary>
                /// Adds the point to this node's own queue without splitting the node.
                /// </summary>
                /// <param name="point"></param>
                public void AddPoint(rgbiPoint point)
                {
                    // Queues without checking the split rule, so points added here stay on this
                    // node whatever its count.
                    _parrallelPoints.Enqueue(point);
                }

                /// <summary>
                /// Hands the point off to the child specified by its location. Creates that child then adds the point there if it doesn't exist
                /// </summary>
                /// <param name="point"></param>
                private void AddToChildParallel(rgbiPoint point)
                {
                    // Octant from the three comparisons, e.g. x ≥ center.X, y < center.Y, z ≥
                    // center.Z gives 1 + 4 = 5; a point exactly on a centre plane goes to the
                    // upper side.
                    int oc_index = 0;
                    if (point.x >= center.X)
                        oc_index += 1;
                    if (point.y >= center.Y)
                        oc_index += 2;
                    if (point.z >= center.Z)
                        oc_index += 4;

                    // tries parallel
                    if (children[oc_index] != null)
                    {
                        // Existing child: recurse without taking the lock.
                        children[oc_index].AddPointParallel(point);
                    }
                    else
                    {
                        //only lock if we really need to
                        lock (parLock2)
                        {
                            // Checked again inside the lock so two threads that both saw an empty
                            // slot create only one child.
                            if (children[oc_index] == null)
                            {
                                // A child has half the parent's edge, so its centre lies a quarter
                                // edge away, e.g. size 128 at x=0 gives child centres at x=±32
                                // covering 0..64 or -64..0; integer division truncates for odd
                                // quarters.
                                int halfsize = (int)size / 4;
                                double newx = center.X + (point.x >= center.X ? halfsize : -halfsize);
                                double newy = center.Y + (point.y >= center.Y ? halfsize : -halfsize);
                                double newz = center.Z + (point.z >= center.Z ? halfsize : -halfsize);
                                children[oc_index] = new OcNode(size / 2, new EVector3D(newx, newy, newz),
                                    rootCloud); //make child node
                            }
                            // The add into the new child happens while this node's lock is held,
                            // so adds arriving here for missing children on this node run one at a
                            // time.
                            children[oc_index].AddPointParallel(point);
                        }
                    }
                }

                /// <summary>
                /// Convenience that turns this cell into a parent, then adds the newpoint to its children
                /// </summary>
                /// <param name="point"></param>
                public void AddPointParallel(rgbiPoint point, int rawdbIdx)
                {
                    // Same split rule as the plain overload, but counting the indexed queue, so
                    // the raw index travels with its point.
                    if (isParent || _parrallelPointsDb.Count >= splitSize && size > 64 || size >= 100000)
                    {
                        isParent = true;

                        //transfer existing points to the new kids
                        Tuple<rgbiPoint, int> transferPoint;
                        while (_parrallelPointsDb.TryDequeue(out transferPoint))
                        {
                            AddToChildParallel(transferPoint);
                        }

                        // The point and its raw index stay paired as a tuple all the way down to
                        // the leaf that finally keeps them.
                        AddToChildParallel(Tuple.Create(point, rawdbIdx));
                    }
                    else
                        _parrallelPointsDb.Enqueue(Tuple.Create(point, rawdbIdx));

                }

                /// <summary>
                /// Hands the point off to the child specified by its location. Creates that child then adds the point there if it doesn't exist
                /// </summary>
                /// <param name="rgbiTuple"></param>
                private void AddToChildParallel(Tuple<rgbiPoint, int> rgbiTuple)
                {
                    // Same octant bits as the plain overload: 1 for x, 2 for y, 4 for z.
                    int oc_index = 0;
                    if (rgbiTuple.Item1.x >= center.X)
                        oc_index += 1;
                    if (rgbiTuple.Item1.y >= center.Y)
                        oc_index += 2;
                    if (rgbiTuple.Item1.z >= center.Z)
                        oc_index += 4;

                    // tries parallel
                    if (children[oc_index] != null)
                    {
                        children[oc_index].AddPointParallel(rgbiTuple.Item1, rgbiTuple.Item2);
                    }
                    else
                    {
                        //only lock if we really need to
                        lock (parLock2)
                        {
                            if (children[oc_index] == null)
                            {
                                int halfsize = (int)size / 4;
                                double newx = center.X +
                                              (rgbiTuple.Item1.x >= center.X ? halfsize : -halfsize);
                                double newy = center.Y +
                                              (rgbiTuple.Item1.y >= center.Y ? halfsize : -halfsize);
                                double newz = center.Z +
                                              (rgbiTuple.Item1.z >= center.Z ? halfsize : -halfsize);
                                // Same child geometry as the plain overload: half the edge, centre
                                // a quarter of the parent edge away.
                                children[oc_index] = new OcNode(size / 2, new EVector3D(newx, newy, newz), rootCloud); //make child node
                            }
                            children[oc_index].AddPointParallel(rgbiTuple.Item1, rgbiTuple.Item2);
                        }
                    }
                }

                /// <summary>
                /// Groups the point references into an array for easier use.
                /// </summary>
                public void PreparePointsParrallelDb()
                {
                    // A node whose eight slots all stayed null is turned into a leaf by dropping
                    // the array, which is what GetAllLeafNodes, GetAllrgbiPoints and
                    // GetAllxyzPoints test for.
                    if (children != null)
                    {
                        if (children.All(x => x == null))
                        {
                            children = null;
                        }
                    }

                    // Only nodes still holding queued indexed points build arrays; parents drained
                    // their queue, and a second call finds the queue already set to null and skips
                    // packing.
                    if (_parrallelPointsDb != null && _parrallelPointsDb.Any())
                    {
                        // All adds must be finished before this runs, as the array length comes
                        // from Count while the points come from this snapshot.
                        var points = _parrallelPointsDb.ToArray();
                        int size = _parrallelPointsDb.Count;

                        glPoints = new float[size * 3]; //x, y, z
                        // Colour and intensity arrays exist only when the root cloud's type flags
                        // include them; otherwise those arrays stay null and readers skip them.
                        if (rootCloud._pointCloudType.HasFlag(PointCloudType.RGB)) glColors = new byte[size * 3]; // r, g, b
                        if (rootCloud._pointCloudType.HasFlag(PointCloudType.Intensity)) glIntensities = new float[size];

                        int index = 0;
                        foreach (var point in points)
                        {
                            // The box grows in absolute coordinates from the points really stored,
                            // not from the cube's nominal extent.
                            m_boundingBox.Add(point.Item1.x, point.Item1.y, point.Item1.z);
                            _dbRawIndexes.Add(point.Item2);

                            // Subtracting the centre keeps the stored magnitudes small, so
                            // single-precision floats keep more of the coordinate's detail.
                            glPoints[index] = (float)(point.Item1.x - center.X);
                            glPoints[index + 1] = (float)(point.Item1.y - center.Y);
                            glPoints[index + 2] = (float)(point.Item1.z - center.Z);
                            if (glColors != null)
                            {
                                glColors[index] = point.Item1.r;
                                glColors[index + 1] = point.Item1.g;
                                glColors[index + 2] = point.Item1.b;
                            }
                            if (glIntensities != null)
                            {
                                double tmpI = 0;
                                tmpI = rootCloud.IntensityToGl(point.Item1.i);

                                // Clamped to 0..1, e.g. a converted value of 1.3 is stored as 1
                                // and -0.2 as 0.
                                if (tmpI > 1)
                                    tmpI = 1;
                                else if (tmpI < 0)
                                    tmpI = 0;

                                // index advances by 3 per point, so index / 3 is the point number.
                                glIntensities[index / 3] = (float)tmpI;
                            }

                            index += 3;
                        }
                        //save ram
                        _parrallelPointsDb = null;


                        // Set only for nodes that actually packed points.
                        pointsReady = true;
                    }
                    // Runs for every node; the corners now come from m_boundingBox, replacing the
                    // full-cube corners set in the constructor.
                    _rotatedOcCorners = m_boundingBox.GetCorners();
                }

                /// <summary>
                /// Enumerates all nodes under and including this one
                /// </summary>
                /// <param name="nodes"></param>
                public void GetAllNodes(ref List<OcNode> nodes)
                {
                    // Pre-order: each node is added before its children, so the list starts with
                    // this node.
                    nodes.Add(this);
                    if (children != null)
                    {
                        // get all nodes which are not null
                        foreach (OcNode childNode in children)
                        {
                            if (childNode != null) // if node exists
                            {
                                childNode.GetAllNodes(ref nodes);
                            }
                        }
                    }
                }

                
                /// <summary>
                /// Enumerates all childless nodes under and including this one
                /// </summary>
                /// <param name="nodes"></param>
                public void GetAllLeafNodes(ref List<OcNode> nodes)
                {
                    // A node whose children array still exists but is all null adds nothing, so
                    // before PreparePointsParrallelDb prunes such arrays this finds no leaves.
                    if (children == null)
                    {
                        nodes.Add(this);
                    }
                    else
                    {
                        // get all nodes which are not null
                        foreach (OcNode childNode in children)
                        {
                            if (childNode != null) // if node exists
                            {
                                childNode.GetAllLeafNodes(ref nodes);
                            }
                        }
                    }
                }
                
                /// <summary>
                /// Gets all xyz points
                /// </summary>
                /// <param name="xyzPoints"></param>
                public void GetAllxyzPoints(List<EVector3D> xyzPoints, MemoryPointCloud parent, Func<EVector3D, bool> condition = null, bool includeChilden = true)
                {
                    //get all xyzpoints from children
                    if (children != null && includeChilden) // if node is not leaf
                    {
                        foreach (var childNode in children)
                        {
                            if (childNode != null )// if node exists
                            {
                                // The recursive call leaves includeChilden at its default of true,
                                // so the flag only applies at the top node.
                                childNode.GetAllxyzPoints(xyzPoints, parent, condition);
                            }
                        }
                    }

                    // Only leaves with packed points contribute; parents return after recursing.
                    if (children != null || glPoints == null) // if node is not leaf or has no points
                    {
                        return;
                    }
                    #region add all points to list
                    var manipPosition = parent.GetManipulatorPosition();
                    var rotationMatrix = parent.rotation;
                    var rotationTransform = new EVector3D();
                    rotationMatrix.multiply((center - manipPosition), rotationTransform);
                    rotationTransform.Sub((center - manipPosition));
                    var newpoint = new EVector3D();

                    var xyzPointsList = new List<EVector3D>(glPoints.Length / 3);
                    var point = new EVector3D();

                    for (var i = 0; i < glPoints.Length; i += 3)
                    {
                        // set reads three values while i advances by two, and i -= 2 puts it back,
                        // so the loop's step of 3 still lands on the next point: i=0 reads 0, 1, 2
                        // and returns to 0.
                        point.set(glPoints[i++], glPoints[i++], glPoints[i]);
                        i -= 2;
                        //unrotate back
                        rotationMatrix.multiply(point, newpoint);
                        newpoint += center;
                        newpoint += rotationTransform;

                        // A fresh vector per point is needed because point and newpoint are reused
                        // across iterations.
                        var p = new EVector3D();
                        p.x = newpoint.x;
                        p.y = newpoint.y;
                        p.z = newpoint.z;

                        //apply condition if exists
                        if (condition == null || condition(p))
                        {
                            xyzPointsList.Add(p);
                        }
                    }

                    // With a null list the points are still rebuilt and tested but not handed out.
                    if (xyzPoints != null)
                        xyzPoints.AddRange(xyzPointsList);
                    #endregion
                }
                /// <summary>
                /// Gets all IDs of the points which meet the given condition
                /// </summary>
                /// <param name="condition"></param>
                /// <returns></returns>
                private List<int> GetAllPointIDs(Func<EVector3D, bool> condition)
                {
                    //if there's no gl points, return nothing
                    if (glPoints == null)
                       return new List<int>();

                    // Same rotation about the manipulator position as GetAllxyzPoints, applied
                    // with RotateVector.
                    var manipPosition = rootCloud.GetManipulatorPosition();
                    var rotationMatrix = rootCloud.rotation;

                    //Rotate the offset between the center and the manipulator using the same matrix used to rotate the pointcloud itself.
                    var offset = rotationMatrix.RotateVector(center, manipPosition);

                    var rotationTransform = new EVector3D();
                    rotationMatrix.multiply((center - manipPosition), rotationTransform);
                    rotationTransform.Sub((center - manipPosition));
                    // The offset used below is R(c-m) - (c-m), so point + center + offset equals m
                    // + R(c + p - m).
                    offset = rotationTransform;

                    var idList = new List<int>();
                    var point = new EVector3D();

                    for (var i = 0; i < glPoints.Length; i = i + 3)
                    {
                        point.set(glPoints[i], glPoints[i + 1], glPoints[i + 2]);

                        //unrotate the point
                        point = rotationMatrix.RotateVector(point);

                        //re-offset it to its true position
                        point += center;
                        point += offset;

                            // The stored id is the array offset of the point's x value, so the
                            // k-th point is reported as 3k.
                            if (condition(point))
                        {
                            idList.Add(i);
                        }
                    }
                    return idList;
                }
                
                /// <summary>
                /// Same selection as the single-argument overload, but the condition also gets the
                /// point's raw 0..1 intensity and its colour.
                /// </summary>
                private List<int> GetAllPointIDs(Func<EVector3D, float?, EVector3D, bool> condition)
                {
                    var manipPosition = rootCloud.GetManipulatorPosition();
                    var rotationMatrix = rootCloud.rotation;

                    //Rotate the offset between the center and the manipulator using the same matrix used to rotate the pointcloud itself.
                    var offset = rotationMatrix.RotateVector(center, manipPosition);

                    var rotationTransform = new EVector3D();
                    rotationMatrix.multiply((center - manipPosition), rotationTransform);
                    rotationTransform.Sub((center - manipPosition));
                    offset = rotationTransform;

                    var idList = new List<int>();
                    var point = new EVector3D();
                    // Stays null when the node has no colours, so the condition receives null for
                    // colour.
                    EVector3D color = null;
                    if (glColors != null)
                        color = new EVector3D();

                    // Stays null when the node has no intensities; otherwise it carries the stored
                    // 0..1 value, not the converted real intensity.
                    float? intensity = null;

                    for (var i = 0; i < glPoints.Length; i = i + 3)
                    {
                        point.set(glPoints[i], glPoints[i + 1], glPoints[i + 2]);

                        // Colour components are passed as their byte values 0..255.
                        color?.set(glColors[i], glColors[i + 1], glColors[i + 2]);
                        if (glIntensities != null)
                        {
                            // i / 3 maps the coordinate offset back to the point number in
                            // glIntensities.
                            intensity = glIntensities[i/3];
                        }
                        //unrotate the point
                        point = rotationMatrix.RotateVector(point);

                        //re-offset it to its true position
                        point.Add(center);
                        point.Add(offset);

                        // Ids follow the same rule as the other overload: offset 3k for the k-th
                        // point.
                        if (condition(point, intensity, color))
                        {
                            idList.Add(i);
                        }
                    }
                    return idList;
                }
            }
        }
    }
}
