/*
 * Groups three loosely related model types: an export settings object whose unit tag becomes an XY
 * output scale, two selectable model entries, and a simple octree node for bucketing 3D points or
 * database records. The camera entry carries position, orientation, sensor and lens-distortion
 * values, which it serializes and lays out in a property grid. Its sensor properties keep pixel
 * size, pixel count and sensor area consistent when any one of them is set. Each octree node
 * queues points and, once over its threshold or too large, drains the queue into eight lazily
 * created children, using Interlocked so concurrent inserts share one child per octant. After
 * insertion, PreparePoints copies a node's queue into dataPoints, which the counting and fetch
 * methods read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.Utils;

namespace NaviModel
{
    public class ObjOptions : ISettingsObject
    {
        public String unit = "";
        public string  exportOrder = "NaviModel";
        /// <summary>
        /// Registers both fields with the settings file under the keys ObjUnit and exportOrder,
        /// with the project unit tag and NaviModel supplied as defaults.
        /// </summary>
        public void ListSettings(Alvetro.Utils.ESettingsFile sf)
        {
            sf.String(ref unit, "ObjUnit", GlobalUnitScheme.ProjectUnitTag);
            sf.String(ref exportOrder, "exportOrder", "NaviModel");
        }

        /// <summary>
        /// Looks up the scale for the stored unit tag from the global unit scheme, using its
        /// horizontal (XY) scale.
        /// </summary>
        public Double getOutputScale()
        {
            return GlobalUnitScheme.GetXYUnitScale( unit );
        }
    }
    /// <summary>
    /// Selectable model entry that reports its type name as CameraSetup and stores a camera's
    /// offset from the reference point, its heading, pitch and roll, sensor geometry and lens
    /// distortion terms.
    /// </summary>
    class obsoleteCameraType : ENMSelectable
    {
        public double picturecentreHeightTranslation_pixel;
        public double picturecentreWidthTranslation_pixel;
        public bool SinglePictureCalibration;
        public double k1;
        public double k2;
        public double k3;
        public double p1;
        public double p2;
        public double shear;
        public double affinity;
        public double posx_m;
        public double posy_m;
        public double posz_m;

        /// <summary>
        /// picturePaths is serialized and counted in the grid header; picturesInUseString is
        /// neither serialized nor shown here.
        /// </summary>
        public List<String> picturePaths = new List<String>();
        public List<String> picturesInUseString = new List<String>();

        public double heading;
        public double roll;
        public double pitch = -45.0;

        public double focallength_cm = 2.00;
        /// <summary>
        /// The underscore fields back the sensor properties below; writing them directly skips the
        /// recalculation those setters do.
        /// </summary>
        public double _CCDAreaWidth_mm = 10.00;
        public double _CCDAreaHeight_mm = 10.00;
        public double _CCDInvPixelWidth_mm = 0.01;
        public double _CCDInvPixelHeight_mm = 0.01;
        public double _CCDPixelWidth_mum = 100.0;
        public double _CCDPixelHeight_mum = 100.0;
        public int    _NumberOfPixelHeight = 720;
        public int    _NumberOfPixelWidth = 520;

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "CameraSetup";
        }

        /// <summary>
        /// Setting the pixel height stores its reciprocal only when nonzero, otherwise the old
        /// reciprocal stays, and rescales the sensor height to pixel height times row count
        /// converted to millimetres: 100 µm × 720 rows × 1e-3 gives 72 mm.
        /// </summary>
        public double CCDPixelHeight_mum
        {
            set
            {
                _CCDPixelHeight_mum = value;
                if (_CCDPixelHeight_mum != 0.0)
                    _CCDInvPixelHeight_mm = 1.0 / _CCDPixelHeight_mum;
                _CCDAreaHeight_mm = _CCDPixelHeight_mum * NumberOfPixelHeight * 1.0e-3;
            }
            get { return _CCDPixelHeight_mum; }
        }

        /// <summary>
        /// Same for width: 100 µm × 520 columns × 1e-3 gives 52 mm.
        /// </summary>
        public double CCDPixelWidth_mum
        {
            set
            {
                _CCDPixelWidth_mum = value;
                if (_CCDPixelWidth_mum != 0.0)
                    _CCDInvPixelWidth_mm = 1.0 / _CCDPixelWidth_mum;
                _CCDAreaWidth_mm = _CCDPixelWidth_mum * NumberOfPixelWidth * 1.0e-3;
            }
            get { return _CCDPixelWidth_mum; }
        }

        /// <summary>
        /// Changing the row count keeps the sensor height fixed and derives a new pixel height from
        /// it: 10 mm / (720 × 1e-3) gives about 13.89 µm. A count of zero divides by zero in
        /// floating point, giving an infinite pixel height, or NaN when the sensor height is also
        /// zero.
        /// </summary>
        public int NumberOfPixelHeight
        {
            set
            {
                _NumberOfPixelHeight = value;
                _CCDPixelHeight_mum = _CCDAreaHeight_mm / ((double)NumberOfPixelHeight * 1.0e-3);
                if (_CCDPixelHeight_mum != 0.0)
                    _CCDInvPixelHeight_mm = 1.0 / _CCDPixelHeight_mum;
            }
            get { return _NumberOfPixelHeight; }
        }

        /// <summary>
        /// Mirror of the row case for columns: the sensor width stays fixed, so 10 mm / (520 ×
        /// 1e-3) gives about 19.23 µm.
        /// </summary>
        public int NumberOfPixelWidth
        {
            set
            {
                _NumberOfPixelWidth = value;
                _CCDPixelWidth_mum = _CCDAreaWidth_mm / ((double)NumberOfPixelWidth * 1.0e-3);
                if (_CCDPixelWidth_mum != 0.0)
                    _CCDInvPixelWidth_mm = 1.0 / _CCDPixelWidth_mum;
            }
            get { return _NumberOfPixelWidth; }
        }

        /// <summary>
        /// Reads or writes the camera through the serializer, one key per value; the name goes
        /// through getter and setter lambdas because it lives on EModel rather than in a field. The
        /// sensor values are bound to backing fields, so loading them does not run the property
        /// setters: pixel counts and reciprocals are not serialized and are not recomputed from
        /// what was loaded.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            ser.SerializeString(() => this.EModel.Name, (n) => this.EModel.Name = n, "NAME", "NO NAME");
            ser.SerializeDouble(ref posx_m, "posx", 0.0);
            ser.SerializeDouble(ref posy_m, "posy", 0.0);
            ser.SerializeDouble(ref posz_m, "posz", 0.0);
            ser.SerializeDouble(ref heading, "heading", 0.0);
            ser.SerializeDouble(ref pitch, "pitch", -45.0);
            ser.SerializeDouble(ref roll, "roll", 0.0);

            ser.SerializeStringList(ref picturePaths, "picturePaths");

            ser.SerializeDouble(ref focallength_cm, "focallength_cm", 2.00);
            ser.SerializeDouble(ref _CCDPixelHeight_mum, "CCDPixelHeight_mum", 0.1);
            ser.SerializeDouble(ref _CCDPixelWidth_mum, "CCDPixelWidth_mum", 0.1);
            ser.SerializeDouble(ref _CCDAreaHeight_mm, "CCDAreaHeight_mm", 0.1);
            ser.SerializeDouble(ref _CCDAreaWidth_mm, "CCDAreaWidth_mm", 0.1);

            ser.SerializeDouble(ref picturecentreHeightTranslation_pixel, "picturecentreHeightTranslation_pixel", 0.0);
            ser.SerializeDouble(ref picturecentreWidthTranslation_pixel, "picturecentreWidthTranslation_pixel", 0.0);
            ser.SerializeDouble(ref k1, "k1", 0.0);
            ser.SerializeDouble(ref k2, "k2", 0.0);
            ser.SerializeDouble(ref k3, "k3", 0.0);
            ser.SerializeDouble(ref p1, "p1", 0.0);
            ser.SerializeDouble(ref p2, "p2", 0.0);
            ser.SerializeDouble(ref shear, "shear", 0.0);
            ser.SerializeDouble(ref affinity, "affinity", 0.0);

        }

        /// <summary>
        /// Adds rows after the base class's own. For the offset, angle, focal length, distortion
        /// and correction rows the second argument matches a field of this class, so renaming such
        /// a field needs the string changed too. The pixel rows name the CCDPixel properties, whose
        /// setters recalculate the reciprocal and area. The first category embeds the picture count
        /// as it is when the grid is built.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("Number of Pictures " + picturePaths.Count.ToString());
            dgc.addCategory("Video Camera Location (Offset)");
            dgc.addDoubleWithXYUnit("Offset X", "posx_m", 1, "Distance from reference point. Positive and negative values are accepted. Negative values to the left of the CRP, positive value to the right.");
            dgc.addDoubleWithXYUnit("Offset Y", "posy_m", 1, "Distance from reference point. Positive and negative values are accepted. Negative values behind the CRP, positive values in front.");
            dgc.addDoubleWithZUnit("Offset Z", "posz_m", 1, "Distance from reference point. Positive and negative values are accepted. Negative values above the CRP, potitive values below.");
            dgc.addCategory("Video Camera Orientation (Angles)");
            dgc.addDouble("Heading", "heading", "°", 1, "");
            dgc.addDouble("Pitch", "pitch", "°", 1, "");
            dgc.addDouble("Roll", "roll", "°", 1, "");
            dgc.addCategory("Physical camera parameters");
            dgc.addDouble("Focal length", "focallength_cm", "cm", 1, @"Distance from the camera lens to the CCD.");
            dgc.addDouble("CCD pixel height", "CCDPixelHeight_mum", "μm", 1, 2, @"Physical height of a single CCD pixel.");
            dgc.addDouble("CCD pixel width", "CCDPixelWidth_mum", "μm", 1, 2, @"Physical width of a single CCD pixel.");
            dgc.addDouble("CCD length", "CCDAreaHeight_mm", "mm", 1, 2, "Physical height of the CCD pixels. Number of pixels times the pixel height.");
            dgc.addDouble("CCD height", "CCDAreaWidth_mm", "mm", 1, 2, "Physical width of the CCD pixels. Number of pixels times the pixel width.");

            dgc.addCategory("Image distortion parameters");
            dgc.addDouble("k1", "k1", "", 1, "To compensate for radial distortions using the Brown-Conrady model.");
            dgc.addDouble("k2", "k2", "", 1, "To compensate for radial distortions using the Brown-Conrady model.");
            dgc.addDouble("k3", "k3", "", 1, "To compensate for radial distortions using the Brown-Conrady model.");
            dgc.addDouble("p1", "p1", "", 1, "To compensate for tangantial distortions.");
            dgc.addDouble("p2", "p2", "", 1, "To compensate for tangantial distortions.");


            dgc.addCategory("Image correction parameters");
            dgc.addDouble("shear", "shear", "", 1, "To compensate for shear in the image.");
            dgc.addDouble("affinity", "affinity", "", 1, "To compensate for affinity in the image.");
            dgc.addDouble("Height translation", "picturecentreHeightTranslation_pixel", "", 1, "Translate the center of the image this number of pixels in the height.");
            dgc.addDouble("Width translation", "picturecentreWidthTranslation_pixel", "", 1, "Translate the center of the image this number of pixels in the width.");

            dgc.addCategory("Picture resolution");
        }
    }

    /// <summary>
    /// Selectable entry with no state of its own that only reports the type name Images.
    /// </summary>
    class obsoletePhotoSeriesProjection : ENMSelectable
    {
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "Images";
        }
    }

    class OcNodeSimple
    {
        /// <summary>
        /// Static, so one queue threshold applies to every node of every tree, including trees
        /// being built at the same time.
        /// </summary>
        public static uint splitSize = 10000;
        public uint size;
        public uint maxBoxSize;
        public EVector3D center;
        public EBoundingBox m_boundingBox = new EBoundingBox();
        /// <summary>
        /// Eight octant slots; the index gets bit 1 for x, 2 for y and 4 for z when the point is at
        /// or above the centre on that axis. OptimizeOcTree may replace this array with null.
        /// </summary>
        OcNodeSimple[] children = new OcNodeSimple[8];

        /// <summary>
        /// Two independent queues: EVector3D points and database records each have their own
        /// threshold check and routing, though they share the same children.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentQueue<EVector3D> _parrallelPoints = new System.Collections.Concurrent.ConcurrentQueue<EVector3D>();
        public System.Collections.Concurrent.ConcurrentQueue<Alvetro.Common.BasicStructure.DatabaseRecord> _parrallelDBPoints = new System.Collections.Concurrent.ConcurrentQueue<Alvetro.Common.BasicStructure.DatabaseRecord>();
        /// <summary>
        /// Snapshot filled by PreparePoints; counting and the OpenCL fetch read this list, not the
        /// queues.
        /// </summary>
        internal List<EVector3D> dataPoints = new List<EVector3D>();

        /// <summary>
        /// The bounding box spans centre ± size/2 on each axis; size/2 is unsigned integer
        /// division, so an odd size of 7 gives a half-width of 3.
        /// </summary>
        public OcNodeSimple( uint _size, uint _maxBoxSize, EVector3D _center )
        {
            size = _size;
            center = _center;
            maxBoxSize = _maxBoxSize;
            {
                EBoundingBox box = m_boundingBox;
                EVector3D c = new EVector3D( size / 2, size / 2, size / 2 );
                box.Add( center + c );
                box.Add( center - c );
            }
        }

        /// <summary>
        /// Returns the node to use in place of this one. Leaves get a null children array; nodes
        /// with two or more children keep themselves and optimise each child; a node with exactly
        /// one child is replaced by that child's optimised result, so points still queued at that
        /// node are not in the returned subtree. Insertion indexes the children array, so points
        /// are added before this runs.
        /// </summary>
        public OcNodeSimple OptimizeOcTree()
        {
            if (children == null || children.All((x) => { return x == null; } ))
            {
                children = null;
                return this;
            }
            if (children.Count( (x) => { return x != null; } ) > 1)
            {
                for (int i = 0; i < children.Count(); i++)
                {
                    if (children[i] != null)
                        children[i] = children[i].OptimizeOcTree();
                }
                return this;
            }
            return children.First((x) => { return x != null; } ).OptimizeOcTree();
        }
        /// <summary>
        /// A node keeps queuing while it holds fewer than splitSize points, or while its size is 64
        /// or less, unless its size has reached maxBoxSize, in which case nothing is kept here.
        /// When the threshold is hit, the whole queue plus the new point is routed to children; the
        /// count then drops to zero, so later points queue here again until the threshold is
        /// reached anew.
        /// </summary>
        public void AddPointParallel(EVector3D point )
        {
            if ((_parrallelPoints.Count >= splitSize && size > 64) || size >= maxBoxSize)
            {
                EVector3D p;
                while (_parrallelPoints.TryDequeue(out p))
                {
                    AddToChildParallel(p);
                }
                AddToChildParallel(point);
                return;
            }
            _parrallelPoints.Enqueue(point);
        }

        /// <summary>
        /// Same rule for database records, using their own queue and routing by E_cm, N_cm and
        /// depth_cm.
        /// </summary>
        public void AddPointParallel(Alvetro.Common.BasicStructure.DatabaseRecord  point)
        {
            if ((_parrallelDBPoints.Count >= splitSize && size > 64) || size >= maxBoxSize)
            {
                Alvetro.Common.BasicStructure.DatabaseRecord p;
                while (_parrallelDBPoints.TryDequeue(out p))
                {
                    AddToChildDBPoint(p);
                }
                AddToChildDBPoint(point);
                return;
            }
            _parrallelDBPoints.Enqueue(point);
        }

        /// <summary>
        /// Pre-order walk that appends each node holding queued database records; nodes with an
        /// empty record queue are not added, but their children are still visited. The caller
        /// supplies the list, which is appended to and not cleared.
        /// </summary>
        public void GetAllNodes(ref List<OcNodeSimple> nodes)
        {
            if (_parrallelDBPoints.Any())
                nodes.Add(this);
            if (children == null)
                return;
            foreach (var child in children)
            {
                if (child == null)
                    continue;
                child.GetAllNodes(ref nodes);
            }
        }

        /// <summary>
        /// Affects only this node, not its children. It copies without dequeuing, so the queue
        /// keeps its points, and an empty queue leaves dataPoints as it was.
        /// </summary>
        public void PreparePoints()
        {
            if (_parrallelPoints != null && _parrallelPoints.Any())
                dataPoints = _parrallelPoints.ToList();

        }

        /// <summary>
        /// Picks the octant by comparing E_cm, N_cm and depth_cm with the centre's X, Y and Z, then
        /// forwards to that child, creating it first if absent.
        /// </summary>
        void AddToChildDBPoint( Alvetro.Common.BasicStructure.DatabaseRecord point )
        {
            int chIndex = 0;
            if (point.E_cm >= center.X) chIndex |= 1;
            if (point.N_cm >= center.Y) chIndex |= 2;
            if (point.depth_cm >= center.Z) chIndex |= 4;

            if (children[chIndex] != null)
            {
                children[chIndex].AddPointParallel( point );
                return;
            }
            else if (children[chIndex] == null)
            {
                // The child edge is size/2 and its centre sits size/4 from this centre toward the
                // point on each axis. For size 1024 at the origin and a point with E above, N
                // below and depth above: index 1|4 = 5, child centre (256, −256, 256), child size
                // 512.
                int newSize = (int)(size / 4);
                double newCentreX = center.X + (point.E_cm >= center.X ? newSize : -newSize);
                double newCentreY = center.Y + (point.N_cm >= center.Y ? newSize : -newSize);
                double newCentreZ = center.Z + (point.depth_cm >= center.Z ? newSize : -newSize);
                // CompareExchange installs the new node only if the slot is still null, so threads
                // racing on the same octant all end up using whichever node won; a losing node is
                // discarded, which is why the slot is read again below instead of using the new
                // instance.
                System.Threading.Interlocked.CompareExchange(ref children[chIndex], new OcNodeSimple(size / 2, maxBoxSize, new EVector3D( newCentreX, newCentreY, newCentreZ )), null);

            }
            children[chIndex].AddPointParallel(point);

        }

        /// <summary>
        /// Same routing for EVector3D points, using x, y and z.
        /// </summary>
        void AddToChildParallel( EVector3D point )
        {
            int chIndex = 0;
            if (point.x >= center.X) chIndex |= 1;
            if (point.y >= center.Y) chIndex |= 2;
            if (point.z >= center.Z) chIndex |= 4;

            if (children[chIndex] != null)
            {
                children[chIndex].AddPointParallel( point );
                return;
            }
            else if (children[chIndex] == null)
            {
                // Worked case: size 256, centre (100, 100, 100), point (50, 120, 90) gives index
                // 2, newSize 64, child centre (36, 164, 36) and child size 128.
                int newSize = (int)(size / 4);
                double newCentreX = center.X + (point.x >= center.X ? newSize : -newSize);
                double newCentreY = center.Y + (point.y >= center.Y ? newSize : -newSize);
                double newCentreZ = center.Z + (point.z >= center.Z ? newSize : -newSize);
                System.Threading.Interlocked.CompareExchange(ref children[chIndex], new OcNodeSimple(size / 2, maxBoxSize, new EVector3D( newCentreX, newCentreY, newCentreZ )), null);
            }
            children[chIndex].AddPointParallel(point);
        }
        /// <summary>
        /// The result is the sum over the children, if the children array exists, plus this
        /// node's own dataPoints.
        /// </summary>
        public int GetNumberOfPoints()
        {
            // Counts only dataPoints, so a node contributes zero for its own share until
            // PreparePoints has run on it.
            return (children?.Where(child => child != null)
                   .Sum(child => child.GetNumberOfPoints())
                   ??
                   0)
                   +
                   (dataPoints?.Count 
                   ?? 
                   0);
        }

        /// <summary>
        /// Adds the queued EVector3D counts of this subtree onto cnt and returns the total. cnt is
        /// accumulated, not reset, so starting it at 0 gives the subtree count; queues of 5 and 3
        /// give 8.
        /// </summary>
        public int GetTest( ref int cnt )
        {
            if (_parrallelPoints.Count > 0)
                cnt += _parrallelPoints.Count;
            foreach (var c in children)
            {
                if (c != null)
                    c.GetTest( ref cnt );
            }
            return cnt;
        }
        /// <summary>
        /// For each node with prepared points, collects a 20-slot descriptor paired with that
        /// node's dataPoints list, then recurses into the children. The bag type accepts concurrent
        /// adds.
        /// </summary>
        public void FetchPointsForNoiseRemoveOpenCL(System.Collections.Concurrent.ConcurrentBag<Tuple<double[], List<EVector3D>>> _AcceptedPoints)
        {
            // A node with any of these null, including a children array nulled by OptimizeOcTree,
            // contributes nothing, and its subtree is not visited.
            if (dataPoints == null || center == null|| m_boundingBox == null || children == null)
            {
                return;
            }

            if (dataPoints.Count > 0)
            {
                int cnt = dataPoints.Count;
                // Descriptor layout: 0–2 centre, 3 point count, 6–11 bounding box max/min for x, y
                // and z, 12 size; slots 4, 5 and 13–19 stay zero.
                double[] dxbox = new double[20];
                dxbox[0] = center.x;
                dxbox[1] = center.y;
                dxbox[2] = center.z;
                dxbox[3] = cnt;
                dxbox[6] = m_boundingBox.xmax;
                dxbox[7] = m_boundingBox.xmin;
                dxbox[8] = m_boundingBox.ymax;
                dxbox[9] = m_boundingBox.ymin;
                dxbox[10] = m_boundingBox.zmax;
                dxbox[11] = m_boundingBox.zmin;
                dxbox[12] = size;
                // The tuple holds the same list object as dataPoints, not a copy. A later
                // PreparePoints on this node assigns a new list to the field and leaves the list
                // held here unchanged.
                _AcceptedPoints.Add( new Tuple<double[], List<EVector3D>>( dxbox, dataPoints ) );
            }

            foreach (var c in children)
            {
                if (c != null)
                {
                    c.FetchPointsForNoiseRemoveOpenCL(_AcceptedPoints);
                }
            }
        }
    }
}
