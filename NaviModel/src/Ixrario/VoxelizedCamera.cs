/*
 * Models a pinhole camera over a coarse pixel grid and turns what it sees into boxes, corner
 * points and planes, for querying and filtering 3D records. cache() derives the intrinsics from
 * the camera's angles of view and precomputes a ray of camera-frame points for each grid corner.
 * The voxel, frustum and bounding methods carry these points into the outer frame through the
 * inverse of the camera pose times a caller-supplied transform. The filters apply the non-inverted
 * product to records to get depth and pixel position. cache() must run again after the camera,
 * resolution or grid size changes; the constructor and the property-grid callbacks do this.
 */
using static NaviModel.Ixrario.Utilities;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using System.Collections.Generic;
using System;
using System.Linq;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure.Helpers;
using System.Collections.Concurrent;

namespace NaviModel.Ixrario
{
    public class VoxelizedCamera
    {
        /// <summary>
        /// Public and replaceable; the derived matrices and rays only reflect a new value after
        /// cache() runs again.
        /// </summary>
        public CameraParameters camera = new CameraParameters();
        /// <summary>
        /// Focal lengths in units of the coarse ray grid below, not of the camera's own pixel
        /// count.
        /// </summary>
        private double focal_length_x;
        private double focal_length_y;
        /// <summary>
        /// Voxel edge length in getCameraVoxels; rays are also sampled at half this step along
        /// depth.
        /// </summary>
        private double resolution = 0.05;

        /// <summary>
        /// Size of the coarse grid that approximates the image; rays go through every grid corner,
        /// so there are resolution_x+1 columns of rays.
        /// </summary>
        private int resolution_x = 10;
        private int resolution_y = 10;

        private EMatrix cameraMatrix;
        private EMatrix iCameraMatrix;
        /// <summary>
        /// Camera pose built from the CameraParameters in cache(); every frame change in this class
        /// combines it with a caller-supplied transform.
        /// </summary>
        private EMatrix H_frutsum_track;

        /// <summary>
        /// Per-list budget of extra boxes with records in GetRecordsByCameraBoundingBoxes; the
        /// FilterByObscurance and getBoundingFrustum locals of the same name hide it and leave it
        /// unchanged.
        /// </summary>
        private int maxDepth = 1;

        /// <summary>
        /// One 4 x range matrix per grid corner, stored x-major: corner (x, y) is at index
        /// x*(resolution_y+1)+y, which getCameraVoxelsTight relies on.
        /// </summary>
        List<EMatrix> chachedRays = new List<EMatrix>();


        public VoxelizedCamera(CameraParameters cp, double resolution)
        {
            camera = cp;
            this.resolution = resolution;
            // Runs after both fields are assigned because cache() reads camera and resolution.
            cache();
        }

        public void cache()
        {
            camera.updateWithFocal();
            //we keep it simple for now
            focal_length_y = resolution_y/Math.Tan(camera.aovv / 2 / 180 * Math.PI)/2;
            focal_length_x = resolution_x/ Math.Tan(camera.aovh / 2 / 180 * Math.PI) / 2;
            chachedRays.Clear();
            cameraMatrix= new EMatrix(3, 3) {focal_length_x, 0,resolution_x /2d,
                                             0, focal_length_y, resolution_y/2d,
                                        0, 0, 1};

            // The matrix has last row 0,0,1, so back-projecting [u, v, 1] gives a direction whose
            // z is 1; scaling it by d yields the camera-frame point at depth d.
            iCameraMatrix = EMatrix.pinv(cameraMatrix);
            // Number of samples per ray: view_depth 2 and resolution 0.5 give 4*2+1 = 9.
            int range = ((int)Math.Floor(camera.view_depth / resolution)) * 2+1;
            H_frutsum_track =  SE3.TF.H_waypoint_world(camera.roll, camera.pitch, camera.heading, camera.posx_m, camera.posy_m, camera.posz_m);
            // Both bounds are inclusive, so the default 10 x 10 grid gives 11 x 11 = 121 rays.
            for (double x = 0; x <= resolution_x; x++)
            {
                for (double y = 0; y <= resolution_y; y++)
                {
                    EMatrix px_center = new EMatrix(3, 1) { x , y, 1 };
                    EMatrix frustumRays = new EMatrix(4, range);
                    for (int i = 0; i < range; i++)
                    {
                        // Column i lies at depth resolution*i/2; with resolution 0.5 and 9 samples
                        // that is 0, 0.25, ... up to 2, so column 0 is the camera centre.
                        frustumRays.block(4, 1)[0, i] = (iCameraMatrix * px_center * resolution*((double)i/2)).homogeneous();
                    }
                    chachedRays.Add(frustumRays);
                }
            }
        }
        public List<List<EBoundingBox>> getCameraVoxels(SE3.TF H_track_world)
        {
            List<List<EBoundingBox>> ret = new List<List<EBoundingBox>>();
            // The product maps outer-frame points into the camera frame, as FilterByFrustum uses
            // it; inverting it carries the camera-frame rays outwards.
            SE3.TF H_World_Cam = SE3.invH(H_frutsum_track * H_track_world);//<-This is wired
            foreach (var frustumRays in chachedRays) {
                var transformedRayPoints = H_World_Cam * frustumRays;
                List<EBoundingBox> voxels = new List<EBoundingBox>();
                for (int i = 0; i < transformedRayPoints.X; i++)
                {
                    // The first three rows of column i, the point with its homogeneous row
                    // dropped.
                    EMatrix voxel_center = transformedRayPoints.block(3, 1)[0, i];
                    // Step 2: Align into voxel
                    var res = resolution;
                    // Snaps each coordinate down to the voxel grid: with resolution 0.05, 0.123
                    // gives floor(2.46)*0.05 = 0.10 and the box spans 0.10 to 0.15. Samples are
                    // half a voxel apart, so neighbouring samples can yield boxes with the same
                    // bounds.
                    EMatrix bounding_min = elementWise(voxel_center, (double x) => Math.Floor(x / res) * res);
                    EMatrix bounding_max = elementWise(bounding_min, (double x) => x + res);
                    EVector3D min = bounding_min;
                    EVector3D max = bounding_max;
                    EBoundingBox voxel = new EBoundingBox();
                    voxel.Add(min);
                    voxel.Add(max);
                    voxels.Add(voxel);
                }
                if (voxels.Count > 0)
                {
                    ret.Add(voxels);
                }
            }
            return ret;
        }
        public static ConcurrentQueue<EBoundingBox> checkedBoxes = new ConcurrentQueue<EBoundingBox>();
        /// <summary>
        /// Walks each inner list as one ray, nearest first, and gathers coverage points from boxes
        /// in the order met. Each box is queried once per call through a lookup keyed by the box as
        /// passed in, using EBoundingBox's own equality; a box met again adds no records.
        /// </summary>
        public List<CameraCoveragePoint> GetRecordsByCameraBoundingBoxes(IEnumerable<IEnumerable<EBoundingBox>> boundingBoxes, ICameraCoverage camCoverageTarget)
        {
            // checkedBoxes is static, so this reset replaces the queue that every instance shares.
            checkedBoxes = new ConcurrentQueue<EBoundingBox>();
            var tperRO = 0.0;
            int counter = 0;
            int dbQueryCount = 0;

            var t0 = DateTime.Now;

            var res = new List<CameraCoveragePoint>();

            var internalLut = new Dictionary<EBoundingBox, DatabaseRecordPair>();

            foreach (var floorBB in boundingBoxes)
            {
                // The budget restarts for each ray.
                int remainingFrustum = maxDepth;
                foreach (var testBox in floorBB)
                {
                    // Only this copy, scaled by 100 per axis, goes into checkedBoxes; the query
                    // uses the unscaled box.
                    var testBoxCopy = new EBoundingBox(testBox);
                    testBoxCopy.Scale(100, 100, 100); 
                    counter++;
                    var ta = DateTime.Now;
                    {//Poll the docoment
                        if (!internalLut.ContainsKey(testBox))
                        {
                            var bb = testBox;
                            var databaseRecords = camCoverageTarget.GetCameraCoveragePointsByBoundingBox(bb);
                            dbQueryCount++;
                            checkedBoxes.Enqueue(testBoxCopy);
                            var hasRecords = databaseRecords.Any();
                            
                            internalLut[testBox] = new DatabaseRecordPair();
                            internalLut[testBox].databaseRecords = databaseRecords;
                            internalLut[testBox].HavePoints = hasRecords;
                            // Boxes without records are skipped and do not use up the budget.
                            if (!hasRecords) { continue; }
                            else { res.AddRange(databaseRecords); }
                            // Records are added before this check, so a ray stops after maxDepth+1
                            // boxes with records: with maxDepth 1, the first hit leaves 0 and the
                            // second hit breaks; with maxDepth 0 the first hit breaks.
                            if (remainingFrustum-- == 0) { break; }
                        }
                        else
                        {
                            // A box already queried adds nothing again, but if it had records it
                            // still uses up this ray's budget.
                            if (internalLut[testBox].HavePoints)
                            {
                                if (remainingFrustum-- == 0) { break; }        
                            }
                        }
                    }

                    var tref = DateTime.Now - ta;
                    tperRO += tref.TotalSeconds;
                }
            }
            return res;  
        }
        public IsPointsVisibleResult isPointsVisible(
            SE3.TF H_kf_0,
            List<DatabaseRecord> listSelectedRec,
            EBoundingBox selectedBB,
            ICameraCoverage pointAccessor)
        {
            var isVisible = new IsPointsVisibleResult();
            
            
            return isVisible;
        }
        /// <summary>
        /// Box around the camera centre and the four image-corner points at view_depth, enclosing
        /// the whole view pyramid.
        /// </summary>
        public EBoundingBox getBoundingBox(SE3.TF H_track_world)
        {
            EBoundingBox ret = new EBoundingBox();
            SE3.TF H_Cam_World = SE3.invH(H_frutsum_track * H_track_world);//<-This is wired

            EMatrix near_Cam_fr = H_Cam_World * new EMatrix(4, 1) {0,0,0,1 };//This is the camera pos in world
            // Pixel (0,0) is an image corner because the principal point sits at the grid centre;
            // the back-projected point lies at depth view_depth.
            EMatrix near_0 = H_Cam_World * (iCameraMatrix * new EMatrix(3, 1) {0,0,1 } * camera.view_depth).homogeneous();
            EMatrix near_1 = H_Cam_World * (iCameraMatrix * new EMatrix(3, 1) {resolution_x,0,1 }* camera.view_depth).homogeneous();
            EMatrix near_2 = H_Cam_World * (iCameraMatrix * new EMatrix(3, 1) {0, resolution_y, 1} * camera.view_depth).homogeneous();
            EMatrix near_3 = H_Cam_World * (iCameraMatrix * new EMatrix(3, 1) {resolution_x, resolution_y, 1} * camera.view_depth).homogeneous();

            ret.Add(near_0.hnormalized());
            ret.Add(near_1.hnormalized());
            ret.Add(near_2.hnormalized());
            ret.Add(near_3.hnormalized());
            ret.Add(near_Cam_fr.hnormalized());
            return ret;
        }
        /// <summary>
        /// Builds one list per grid cell instead of per ray: each box encloses the segment of the
        /// four corner rays of that cell between two consecutive depth samples, so cells tile the
        /// view without gaps.
        /// </summary>
        public IEnumerable<IEnumerable<EBoundingBox>> getCameraVoxelsTight(SE3.TF H_track_world)
        {
            List<List<EBoundingBox>> ret = new List<List<EBoundingBox>>();
            SE3.TF H_World_Cam = SE3.invH(H_frutsum_track * H_track_world);//<-This is wired
            List<EMatrix> transformed = new List<EMatrix>();
            foreach (var frustumRays in chachedRays)
            {
                transformed.Add(H_World_Cam * frustumRays);
            }
            
            // Starting at 1 lets each cell use the rays at x-1 and y-1 as its other corners,
            // giving resolution_x*resolution_y cells.
            for (double x = 1; x <= resolution_x; x++)
            {
                for (double y = 1; y <= resolution_y; y++)
                {
                    // With resolution_y 10, cell (1,1) uses ray 12 here and rays 1, 11 and 0 as
                    // its neighbours.
                    var transformedRayPoints = transformed[(int)(x * (1 + resolution_y) + y)];
                    List<EBoundingBox> voxels = new List<EBoundingBox>();
                    //We need to reconstruct the two dimentions returnened
                    for (int i = 1; i < transformedRayPoints.X; i++) //<- This excludes the origingal camera position which we want ignored
                    {
                        // The four corner rays at sample i, the far face of the slab.
                        var p_center = transformed[(int)(x * (1 + resolution_y) + y)].block(3, 1)[0, i];
                        var p_center_x = transformed[(int)((x-1) * (1 + resolution_y) + y)].block(3, 1)[0, i];
                        var p_center_y = transformed[(int)(x * (1 + resolution_y) + (y-1))].block(3, 1)[0, i];
                        var p_center_xy = transformed[(int)((x-1) * (1 + resolution_y) + (y-1))].block(3, 1)[0, i];
                        // The same four rays at sample i-1, the near face.
                        var origin_center = transformed[(int)(x * (1 + resolution_y) + y)].block(3, 1)[0, i-1];
                        var origin_center_x = transformed[(int)((x-1) * (1 + resolution_y) + y)].block(3, 1)[0, i-1];
                        var origin_center_y = transformed[(int)(x * (1 + resolution_y) + (y - 1))].block(3, 1)[0, i-1];
                        var origin_center_xy = transformed[(int)((x - 1) * (1 + resolution_y) + (y - 1))].block(3, 1)[0, i - 1];

                        EBoundingBox bb = new EBoundingBox();
                        bb.Add(origin_center);
                        bb.Add(origin_center_x);
                        bb.Add(origin_center_y);
                        bb.Add(origin_center_xy);
                        bb.Add(p_center);
                        bb.Add(p_center_x);
                        bb.Add(p_center_y);
                        bb.Add(p_center_xy);
                        voxels.Add(bb);
                    }
                    // Added even when empty, unlike getCameraVoxels, so the list count stays
                    // resolution_x*resolution_y.
                    ret.Add(voxels);
                    
                }
            }
            return ret;
        }
        /// <summary>
        /// Fills a same-sized matrix by adding op of each element in enumeration order, the same
        /// way the collection initializers in this class fill matrices.
        /// </summary>
        private EMatrix elementWise(EMatrix input, Func<double,double> op)
        {
            EMatrix res = new EMatrix(input.Y, input.X);
            foreach (var ele in input)
            {
                res.Add(op(ele));
            }
            return res;
        }

        /// <summary>
        /// This function doesnt implement occlusion behind
        /// </summary>
        internal IEnumerable<DataRecord> FilterByFrustum<DataRecord>(IEnumerable<DataRecord> records, SE3.TF H_track_0,double widder = 0) where DataRecord : IVector3DConvertable
        {
            var internal_data = new List<DataRecord>();

            // The non-inverted product brings record positions into the camera frame, where row 2
            // is depth.
            SE3.TF H_ned_0 = new SE3.TF(H_frutsum_track * H_track_0);//<-This is wired
            foreach (var rec in records)
            {
                EMatrix ned_rec = new EMatrix(rec.ToEVector3D_m()).homogeneous();
                EMatrix local_rec = H_ned_0 * ned_rec;
                // Keeps only points strictly in front of the camera and nearer than view_depth;
                // this also keeps depth nonzero before dividing by it.
                if (0 < local_rec[2, 0] && local_rec[2, 0] < camera.view_depth)
                {
                    // Dividing by depth turns the camera-frame point into grid pixel coordinates.
                    EMatrix px_loc = (cameraMatrix * local_rec).hnormalized();
                    // widder widens the pixel window by a fraction of the image on each side. With
                    // resolution_x 10 and widder 0.1, x is accepted in (-1, 11). The bounds use
                    // the resolution_x field the matrix was built with.
                    var horizontalBounds = (0 - resolution_x * widder) < px_loc[0, 0] && px_loc[0, 0] < (resolution_x + resolution_x * widder);
                    // Same widened window as the horizontal test, against resolution_y.
                    var vecticalBounds = 0 - resolution_y * widder < px_loc[1, 0] && px_loc[1, 0] < resolution_y + resolution_y * widder;
                    if (horizontalBounds && vecticalBounds)
                    {
                        internal_data.Add(rec);
                    }
                }
            }
            return internal_data;
        }
        /// <summary>
        /// An iterator, so nothing runs until it is enumerated, and records is enumerated three
        /// times, so a lazy source is re-run each time. Points are flipped outwards about a sphere
        /// around the camera, and the records kept by the ConvexSet built from them are returned.
        /// </summary>
        internal IEnumerable<CameraCoveragePoint> FilterByObscurance(IEnumerable<CameraCoveragePoint> records, SE3.TF H_track_0)
        {
            SE3.TF H_ned_0 = new SE3.TF(H_frutsum_track * H_track_0);//<-This is wired
            // Starting from twice view_depth, a point only becomes the candidate if it is nearer
            // than that.
            var closestPointDistance = camera.view_depth * 2;
            var farestPoint = 0.0;
            CameraCoveragePoint closestPointCandidate = null;
            foreach (var rec in records)
            {
                var local_rec = H_ned_0 * rec.ToEPoint();
                // Distance from the camera, measured in the camera frame.
                double l2norm = local_rec.hnormalized().l2norm();
                if (farestPoint < l2norm) //<-Delimiting new frustum as the extent of the data
                {
                    farestPoint = l2norm;
                }
                if (l2norm < closestPointDistance)
                {
                    closestPointDistance = l2norm;
                    closestPointCandidate = rec;
                }   
            }

            // Smallest distance from the closest point to any other record, taken on the
            // untransformed record positions.
            double neigborhood = camera.view_depth * 2;
            foreach(var rec in records)
            {
                if(rec == closestPointCandidate) { continue; }
                double dist = ( closestPointCandidate.ToEPoint().hnormalized()- rec.ToEPoint().hnormalized()).l2norm();
                if (dist < neigborhood) { neigborhood = dist; }
            }
            var depth_diff = farestPoint - closestPointDistance;
            var average_depth = (farestPoint + closestPointDistance) / 2;
            var average_neigbor = neigborhood;
            // Flip radius: with farthest 4, closest 2 and neighbour gap 0.5, depth_diff is 2 and
            // average 3, so 2*9/0.25*0.9 = 64.8, below 50*4 = 200. A zero gap with a positive
            // numerator gives infinity, and Math.Min then falls back to 50 times the farthest
            // distance.
            var maxDepth = Math.Min(farestPoint*50, (depth_diff * average_depth * average_depth) / (average_neigbor* average_neigbor) * 0.9); //<- Configure to set the radius hresholdt

            List<HPRPoint> preprocessed = new List<HPRPoint>();
            var set = new ConvexSet<HPRPoint>(new HDRPointIdCompare());
            foreach (var rec in records)
            {
                EMatrix tr_rec = (H_ned_0 * rec.ToEPoint()).hnormalized();
                double cur_l2norm = tr_rec.l2norm();
                // Spherical flip: p + 2(R-|p|)p/|p| keeps the direction and moves the point to
                // distance 2R-|p|, so with R 10 a point at 3 lands at 17 and nearer points land
                // farther out.
                HPRPoint flippedPoint = new HPRPoint(tr_rec +2* (maxDepth - cur_l2norm) * tr_rec / cur_l2norm, rec);
                preprocessed.Add(flippedPoint);
            }
            // The camera centre joins the set with no record attached, so it is never yielded.
            preprocessed.Add(new HPRPoint(new EMatrix(3, 1) { 0, 0, 0 }, null));
            set.processPoints(preprocessed);
            // Distinct uses HPRPoint's default reference equality here, not the record comparer
            // the set was built with.
            foreach(var rec in set.getPoints().Distinct())
            {
                if (rec.orignal != null)
                {
                    yield return rec.orignal;
                }
            }
            yield break;
        }
        /// <summary>
        /// Pairs a flipped position with the record it came from; X, Y and Z read the flipped
        /// position.
        /// </summary>
        private class HPRPoint : IVector3DConvertable, IVec3D
        {
            public CameraCoveragePoint orignal;
            public EMatrix p;

            public HPRPoint(EMatrix p, CameraCoveragePoint orignal)
            {
                this.orignal = orignal;
                this.p = p;
            }

            public double X { get { return p[0, 0]; } }
            public double Y { get { return p[1, 0]; } }
            public double Z { get { return p[2, 0]; } }

            public EVector3D ToEVector3D_cm()
            {
                // The metre vector scaled by 100.
                return ToEVector3D_m() * 100;
            }

            public EVector3D ToEVector3D_m()
            {
                return new EVector3D(X, Y, Z);
            }
        }
        /// <summary>
        /// Identifies points by their source record, so each record is one entry; all points
        /// without a record are equal and hash to 0.
        /// </summary>
        private class HDRPointIdCompare : IEqualityComparer<HPRPoint>
        {
            public bool Equals(HPRPoint x, HPRPoint y)
            {
                if (x.orignal == null && y.orignal == null) { return true; }
                if(x.orignal == null || y.orignal == null){ return false; }
                return x.orignal.Equals(y.orignal);
            }

            public int GetHashCode(HPRPoint obj)
            {
                if (obj.orignal == null) { return 0; }
                return obj.orignal.GetHashCode();
            }
        }
        /// <summary>
        /// Registers the four discrete settings with the property grid, then restores the grid's
        /// previous client object. The entries name the fields by string, so renaming resolution,
        /// maxDepth, resolution_x or resolution_y means changing these strings. Each change
        /// rebuilds the rays through cache().
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            object origObj = dgc.currentClientObject;
            dgc.currentClientObject = this;
            dgc.addCategory("Discrete properties");

            var res = (dynamicEntry)dgc.addDouble("Resolution", "resolution");
            res.onChanged += ()=>{ cache();  };
            var depth = (dynamicEntry)dgc.addInt("Max Collision depth", "maxDepth");
            depth.onChanged += () => { cache(); };
            var horzRes = (dynamicEntry)dgc.addInt("Horizontal Approximation Resolution", "resolution_x", "px", 1, "Horizontal number of box approximation");
            horzRes.onChanged += () => { cache(); };
            var verRes = (dynamicEntry)dgc.addInt("Vertical Approximation Resolution", "resolution_y", "px", 1, "Vertical number of box approximation");
            verRes.onChanged += () => { cache(); };
            dgc.currentClientObject = origObj;
        }
        public class IsPointsVisibleResult
        { 
            public bool value;
            public IEnumerable<CameraCoveragePoint> allRecordsChecked;
            public ConvexSet<CameraCoveragePoint> selectionVolume;
            /// <summary>
            /// Lets a result be used directly as a condition; it yields the value field.
            /// </summary>
            public static implicit operator bool(IsPointsVisibleResult d)
            {
                return d.value;
            }
        }

        /// <summary>
        /// Returns eight outer-frame points bounding the box as the camera sees it: the pixel
        /// rectangle covering all box corners, taken at the nearest and farthest corner depths.
        /// </summary>
        internal IEnumerable<EMatrix> getBoundingFrustum(EBoundingBox testBox, SE3.TF h_kf_ned)
        {
            // Frustum = camera transformed 
            EMatrix H_ned_frData = (this.H_frutsum_track * h_kf_ned);
          
            // Inverse of the product above, used to carry the constructed corners back out of the
            // camera frame.
            SE3.TF H_frData_ned =SE3.invH(this.H_frutsum_track * h_kf_ned);

            var corners = testBox.GetCorners();
            List<EMatrix> transformedCorners = new List<EMatrix>();
            foreach (var corner in corners)
            {
                // Box corners into the camera frame, where row 2 is depth.
                transformedCorners.Add(H_ned_frData * new EMatrix(corner).homogeneous());
            }

            // Get the max/min depths

            var maxDepth = transformedCorners.Max(p => p[2, 0]);
            // Nearest corner depth, used for the near face.
            var minDepth = transformedCorners.Min(p => p[2, 0]);

            //Get the max/min pixels
            var maxPx = transformedCorners.Max(p => (cameraMatrix *p.hnormalized()).hnormalized()[0, 0]); //<- Normalizing to remove the depth component
            // Each corner is projected by dividing by w and then by depth, so these are pixel
            // extents independent of distance.
            var minPx = transformedCorners.Min(p => (cameraMatrix * p.hnormalized()).hnormalized()[0, 0]);
            var maxPx_y = transformedCorners.Max(p => (cameraMatrix * p.hnormalized()).hnormalized()[1, 0]);
            var minPx_y = transformedCorners.Min(p => (cameraMatrix * p.hnormalized()).hnormalized()[1, 0]);
            //Calculate the corners on position mindepth/maxpx and maxdepth/minpx
            List<EMatrix> frustumCorner = new List<EMatrix>();
            // Near face in the order (min,min), (max,min), (min,max), (max,max) of pixel x and y.
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { minPx, minPx_y, 1 } * minDepth).homogeneous());
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { maxPx, minPx_y, 1 } * minDepth).homogeneous());
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { minPx, maxPx_y, 1 } * minDepth).homogeneous());
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { maxPx, maxPx_y, 1 } * minDepth).homogeneous());

            // Far face in the same order at the farthest depth.
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { minPx, minPx_y, 1 } * maxDepth).homogeneous());
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { maxPx, minPx_y, 1 } * maxDepth).homogeneous());
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { minPx, maxPx_y, 1 } * maxDepth).homogeneous());
            frustumCorner.Add(H_frData_ned * (iCameraMatrix * new EMatrix(3, 1) { maxPx, maxPx_y, 1 } * maxDepth).homogeneous());

            return frustumCorner;
        }
        /// <summary>
        /// Returns copies of the box marching from its centre towards the position part of the
        /// inverted h_kf_ned, each step half the box diagonal.
        /// </summary>
        internal IEnumerable<EBoundingBox> getCameraVoxelsOnRay(EBoundingBox testBox, SE3.TF h_kf_ned)
        {
            //compute the incidence vector from the testbox
            EMatrix opti_center = new EMatrix(testBox.Center);
            // Get the transformation between test box and the camera transformed in world coords. -> Right after the kf
            // Because its always to be pivoted at the kfs
            var opti_ray = SE3.invH(h_kf_ned).pos - opti_center;

            // Calculate how many boxes fits from that root-point to the camera center
            double l2Ray = opti_ray.l2norm();
            // With dx 0.3, dy 0.4 and dz 0 the diagonal is 0.5 and the step 0.25; a ray of length
            // 2 then gives floor(8) = 8 moved copies plus the original, nine boxes, the last moved
            // the full 2.
            var minMaxDiff = new EVector3D(testBox.dx, testBox.dy, testBox.dz);
            double boxDepth = Math.Sqrt(minMaxDiff * minMaxDiff) / 2; //The average diference is weighted towards just dividing by the the diagonal, so ignoring every inaccuracy aside using just one
            int desiredBoxCount = (int)Math.Floor(l2Ray / boxDepth);
            //boxDepth*desiredBoxCount+remainder == l2
            var fractionOfBox = boxDepth / l2Ray;
            // The ray scaled to the length of one step.
            var fractionalMovement = opti_ray * fractionOfBox;
            List<EBoundingBox> ret = new List<EBoundingBox>();
            ret.Add(new EBoundingBox(testBox));
            for (int i = 0; i < desiredBoxCount; i++)
            {
                // Each box copies the previous one before moving, so the moves add up; at zero ray
                // length the count is 0 and only the first copy is returned.
                var lastOne = new EBoundingBox(ret.Last());
                lastOne.Move(fractionalMovement[0, 0], fractionalMovement[1, 0], fractionalMovement[2, 0]);
                ret.Add(lastOne);
            }
            return ret;
        }

        /// <summary>
        /// Returns five planes, the far plane at view_depth first and then the four sides through
        /// the camera centre.
        /// </summary>
        public EPlane[] calculateViewFrustum(SE3.TF h_kf_ned)
        {
            SE3.TF H_ned_frData = SE3.invH(this.H_frutsum_track * h_kf_ned);
            EMatrix near_Cam_fr = H_ned_frData * new EMatrix(4, 1) { 0, 0, 0, 1 };
            EMatrix near_0 = H_ned_frData * (iCameraMatrix * new EMatrix(3, 1) { 0, 0, 1 } * camera.view_depth).homogeneous();
            EMatrix near_1 = H_ned_frData * (iCameraMatrix * new EMatrix(3, 1) { resolution_x, 0, 1 } * camera.view_depth).homogeneous();
            EMatrix near_2 = H_ned_frData * (iCameraMatrix * new EMatrix(3, 1) { 0, resolution_y, 1 } * camera.view_depth).homogeneous();
            EMatrix near_3 = H_ned_frData * (iCameraMatrix * new EMatrix(3, 1) { resolution_x, resolution_y, 1 } * camera.view_depth).homogeneous();

            EVector3D near_camf = new EVector3D(near_Cam_fr.hnormalized());
            EVector3D near_0f = new EVector3D(near_0.hnormalized());
            EVector3D near_1f = new EVector3D(near_1.hnormalized());
            EVector3D near_2f = new EVector3D(near_2.hnormalized());
            EVector3D near_3f = new EVector3D(near_3.hnormalized());

            var nearPlane = (near_camf + near_0f + near_1f + near_2f + near_3f) / 5;
            // The side planes take the image corners in the cycle (0,0), (rx,0), (rx,ry), (0,ry),
            // so neighbouring planes share a ray edge.
            var plane_0 = new EPlane(near_camf, near_0f, near_1f);
            var plane_1 = new EPlane(near_camf, (EVector3D)near_3, (EVector3D)near_2);
            var plane_2 = new EPlane(near_camf, (EVector3D)near_2, near_0f);
            var plane_3 = new EPlane(near_camf, near_1f, near_3f);
            // Three far corners, all at depth view_depth, span the far plane.
            var plane_5 = new EPlane((EVector3D)near_0, near_2f, near_1f);
            return new EPlane[] { plane_5, plane_0, plane_1, plane_2, plane_3 };
        }
        /// <summary>
        /// Keeps, for each coarse grid pixel, only the record nearest the camera. An iterator, so
        /// the cache() rebuild inside runs only when enumeration starts.
        /// </summary>
        internal IEnumerable<DataRecord> FilterByZDeth<DataRecord>(IEnumerable<DataRecord> records, SE3.TF H_track_0) 
            where DataRecord : IVector3DConvertable, IEquatable<DataRecord>
        {
            this.cache();
            //We enumerate all the pixels on the frustumMatrix, Multiplying the z by every record, then for each point we register it always for now
            //For r_i od N
            //  for px_i od M
            //      if r_i*z < closest_point_on_px_i
            //          closest_point_on_px_i = r_i
            Tuple<double, DataRecord>[] closestRecord = new Tuple<double, DataRecord>[this.resolution_x * this.resolution_y];
            // One slot per grid pixel, resolution_x*resolution_y in all, null meaning no record
            // yet.
            for(int i = 0; i < closestRecord.Length; i++)
            {
                closestRecord[i] = null;
            }
            SE3.TF H_ned_0 = new SE3.TF(this.H_frutsum_track* H_track_0);
            foreach (var rec in records)
            {
                EMatrix ned_rec = new EMatrix(rec.ToEVector3D_m()).homogeneous();
                EMatrix local_rec = H_ned_0 * ned_rec;
                if (0 < local_rec[2, 0] && local_rec[2, 0] < this.camera.view_depth)
                {
                    EMatrix px_loc = (this.cameraMatrix * local_rec).hnormalized();
                    // Pixel coordinates are rounded to the nearest grid index: with resolution_x
                    // 10, 9.4 maps to 9 and is kept, while 9.6 rounds to 10 and is rejected.
                    var horizontalBounds = 0 < px_loc[0, 0] && Math.Round(px_loc[0, 0]) < this.resolution_x;
                    var vecticalBounds = 0 < px_loc[1, 0] && Math.Round(px_loc[1, 0]) < this.resolution_y;
                    if (horizontalBounds && vecticalBounds)
                    {
                        // Row-major index: x 3.6 and y 2.2 round to 4 and 2, giving 4 + 2*10 = 24.
                        int px_idx = (int)Math.Round(px_loc[0, 0]) + ((int)Math.Round(px_loc[1, 0]) * this.resolution_x);
                        // A strictly smaller depth is needed to replace a slot, so on a tie the
                        // first record stays.
                        if (closestRecord[px_idx] == null || closestRecord[px_idx].Item1 > local_rec[2, 0])
                        {
                            closestRecord[px_idx] = new Tuple<double, DataRecord>(local_rec[2, 0],rec);
                        }
                    }
                }
            }

            // Winners are yielded in pixel-index order; empty pixels yield nothing.
            foreach(var it in closestRecord)
            {
                if(it != null){ yield return it.Item2; }
            }
            yield break;
        }
        /// <summary>
        /// Scales tan of half the angle of view by depth and divides by the camera's own pixel
        /// count, not this grid's; depth 10, aovh 90 and 1000 pixels give 10*1/1000 = 0.01. The
        /// larger of the horizontal and vertical values is returned.
        /// </summary>
        public double getPxSize(double minDepth)
        {
            double Hpxsize = minDepth * Math.Tan((Math.PI * camera.aovh / 2) / 180) / camera.resolution_x;
            double Vpxsize = minDepth * Math.Tan((Math.PI * camera.aovv / 2) / 180) / camera.resolution_y;
            return Math.Max(Hpxsize, Vpxsize);
        }
        internal void Serialize(ESerializer ser)
        {
            // Writes only the camera parameters; the voxel resolution, grid size and maxDepth are
            // not written here.
            camera.Serialize(ser);
        }
    }

}
