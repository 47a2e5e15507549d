/*
 * Collects the drawing-side helpers: it picks a point on a polyline under the mouse ray, converts
 * between unit scales, snapshots geometry for undo events, defines the data classes that drawing
 * files are read into, and loads or refreshes drawing files from a drag-and-drop or an existing
 * drawing. A dropped CAD file goes through a background command to CADFilesManager.LoadCADFile and
 * then to LoadInProject. A dropped .drw file goes through LoadDrawingAccordingToVersion, then
 * LoadDrawingFormat and LoadDrawingFile, and ends in LoadInProject. Refreshing an existing drawing
 * runs UpdateDrawingFormat, then LoadIntoExistingDrawing, then UpdateInProject. The static
 * loadingInProgress flag is shared between onDrop and LoadInProject so that only one CAD load runs
 * at a time.
 */
using static CADManager.CADInfo;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.CADIntegration;
using NaviModel.ProjectTree;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Linq;

namespace NaviModel.DrawingStructure
{
    /// <summary>
    /// Drawing holder
    /// </summary>
    public static partial class DrawingUtilities
    {
        /// <summary>
        /// Picks one point on the polyline for the current mouse ray. It gathers candidates with
        /// CollectTouchPoints, stores on each one its squared distance to the ray source, sorts
        /// with TouchPoint's default ordering and returns a new vector built from the first entry.
        /// It returns null when the point list is null or no candidate is found.
        /// </summary>
        public static EVector3D TouchAlong(List<double[]> points_cm, EBoundingBox bbox_cm, ECamera camera, double acceptableDistance_px)
        {
            // A null list returns before the camera or bounding box is touched.
            if (points_cm == null)
                return null;

            EVector3D pointOnRay = null;
            var mouseRaySource = camera.MouseRaySource;
            var allTouchPoints = CollectTouchPoints(points_cm, bbox_cm, camera, acceptableDistance_px);
            if (allTouchPoints.Count > 0)
            {
                foreach (var tp in allTouchPoints)
                {
                    // The stored value is squared, so a candidate 3 cm from the ray source gets 9,
                    // not 3.
                    tp.m_dDistance_cm = tp.SquaredDistance(mouseRaySource);
                }
                allTouchPoints.Sort();
                pointOnRay = new EVector3D(allTouchPoints[0]);
            }
            return pointOnRay;
        }

        /// <summary>
        /// Builds candidate touch points in three stages: a quick rejection with the bounding
        /// sphere, a shortcut for drawings that look tiny on screen, and otherwise vertex hits plus
        /// segment hits. The list it returns may be empty and may hold several candidates for the
        /// same place.
        /// </summary>
        private static List<EPolyline3D.TouchPoint> CollectTouchPoints(List<double[]> points_cm, EBoundingBox bbox_cm, ECamera camera, double acceptableDistance_px)
        {
            List<EPolyline3D.TouchPoint> touchPoints = new List<EPolyline3D.TouchPoint>();

            // The diagonal is read before the center is checked. A null center returns the empty
            // list.
            EVector3D center = bbox_cm.Center;
            double diag = bbox_cm.Diagonal();
            if (center == null)
                return touchPoints;

            EVector3D pos = camera.MouseRaySource;
            EVector3D ray = camera.MouseRayDirection;
            // The sphere has half the box diagonal as its radius and is centered on the box, so it
            // encloses the whole box. A ray that misses it cannot touch any point, and the list
            // stays empty.
            if (camera.MouseCutsSphere(center, diag * 0.5))
            {
                // When the whole box projects to less than 6 in ScreenSize_px, only the middle
                // vertex is returned, with fraction 0. For example, 5 points give index 2, and 4
                // points also give index 2.
                if (camera.ScreenSize_px(diag, center) < 6)
                {
                    int pointsTotal = points_cm.Count;
                    int pointIndex = pointsTotal / 2;
                    var tmppointStep2 = new EVector3D(points_cm[pointIndex]);
                    touchPoints.Add(CreateTouchPoint(tmppointStep2, pointIndex, 0));
                    return touchPoints;
                }

                // Vertex hits are added before segment hits. Both kinds go into the same list, and
                // TouchAlong's sort decides between them.
                CollectDirectPointTouches(points_cm, touchPoints, pos, ray);

                // Each pass handles the segment from point i to point i + 1, so n points give n −
                // 1 segments and a single point gives none.
                for (int i = 0; i < points_cm.Count - 1; ++i)
                {
                    var tmp2 = new EVector3D(points_cm[i]);
                    var tmp3 = new EVector3D(points_cm[i + 1]);
                    EVector3D sp = new EVector3D();
                    EVector3D rp = new EVector3D();
                    double r1 = 0, r2 = 0;
                    // Finds the closest points between the infinite mouse-ray line (pos to pos +
                    // ray) and segment i: sp lies on the ray and rp on the segment. r2 is kept
                    // only in [0, 1], so rp stays within the segment, and it is stored as the
                    // fraction along that segment.
                    if (EVector3D.LineLineIntersect(pos, pos + ray, tmp2, tmp3, sp, rp, ref r1, ref r2) &&
                        0 <= r2 && r2 <= 1)
                    {
                        // The gap between the two closest points is converted to a screen size at
                        // rp. A hit counts only when that size is below acceptableDistance_px, so
                        // the tolerance is in pixels, not in model units.
                        double d = sp.Distance(rp);
                        if (camera.ScreenSize_px(d, rp) < acceptableDistance_px)
                        {
                            touchPoints.Add(CreateTouchPoint(rp, i, r2));
                        }
                    }
                }
            }
            return touchPoints;
        }

        /// <summary>
        /// Adds every vertex that lies near the ray line, with fraction 0. The limit compares
        /// against a squared distance, so 0.25 accepts vertices closer than 0.5 in the points' own
        /// units. This test is in model units, unlike the pixel test used for segments.
        /// </summary>
        private static void CollectDirectPointTouches(List<double[]> points_cm, List<EPolyline3D.TouchPoint> touchPoints, EVector3D pos, EVector3D ray)
        {
            double maxDist = 0.25;

            for (int i = 0; i < points_cm.Count; ++i)
            {
                var tmp1 = new EVector3D(points_cm[i]);
                if (tmp1.SquaredDistanceToLine(pos, ray) < maxDist)
                {
                    touchPoints.Add(CreateTouchPoint(tmp1, i, 0));
                }
            }
        }

        /// <summary>
        /// Wraps a position together with the index of the segment or vertex it belongs to and the
        /// fraction along that segment. Vertex hits always pass 0 as the fraction.
        /// </summary>
        private static EPolyline3D.TouchPoint CreateTouchPoint(EVector3D vector, int touchAlongIndex, double touchAlongFraction)
        {
            var touchPoint = new EPolyline3D.TouchPoint();
            touchPoint.set(vector);
            touchPoint.m_nTouchAlongIndex = touchAlongIndex;
            touchPoint.m_dTouchAlongFraction = touchAlongFraction;
            return touchPoint;
        }

        /// <summary>
        /// Scales the array in place and touches only indices 0 to 2. Any further components are
        /// left unchanged.
        /// </summary>
        public static void Scale(double[] point, double scale)
        {
            point[0] *= scale;
            point[1] *= scale;
            point[2] *= scale;
        }

        /// <summary>
        /// Returns the ratio of the two units' XY scales. For example, if fromUnit's scale is 100
        /// and toUnit's is 1, the result is 100, and ScaleValueToUnit then turns a size of 2 into
        /// 200.
        /// </summary>
        public static double getConversionScale(string fromUnit, string toUnit)
        {
            double fromUnitScale = UnitScheme.GetXYUnitScale(fromUnit);
            double toUnitScale = UnitScheme.GetXYUnitScale(toUnit);
            double scale = fromUnitScale / toUnitScale;
            return scale;
        }

        public static double ScaleValueToUnit(double size, double scale)
        {
            double scaledValue = size * scale;
            return scaledValue;
        }

        /// <summary>
        /// Returns the display name of the project-wide XY unit rather than the raw unit value.
        /// </summary>
        public static string GetProjectUnit()
        {
            return GlobalUnitScheme.GetXYUnit().FriendlyName();
        }

        /// <summary>
        /// Undo record for polyline edits. The constructor copies the list as it is before the
        /// change, and StoreModifiedPoints must be called after the change to copy the new state,
        /// so the order of construction and storing matters.
        /// </summary>
        public class PolylinesChangedEvent : UserEvent
        {
            public List<DrawingPolyline> oldPolylines;
            public List<DrawingPolyline> newPolylines;
            public PolylinesChangedEvent(Undoable u, List<DrawingPolyline> allPolylines)
                : base(u)
            {
                this.oldPolylines = CloneListToNewList(allPolylines);
            }
            public override string ToString()
            {
                return "Polylines changed";
            }
            public void StoreModifiedPoints(List<DrawingPolyline> allPolylines)
            {
                newPolylines = CloneListToNewList(allPolylines);
            }
            /// <summary>
            /// Makes a new list with one DrawingPolyline per entry, each built by the copy
            /// constructor, so adding or removing entries in the source list later does not affect
            /// the snapshot.
            /// </summary>
            public static List<DrawingPolyline> CloneListToNewList(List<DrawingPolyline> polylines)
            {
                var newCloneList = new List<DrawingPolyline>(polylines.Count);
                newCloneList.AddRange(polylines.Select(i => new DrawingPolyline(i)));
                return newCloneList;
            }
        }

        /// <summary>
        /// Undo record for mesh edits that keeps only the vertex lists, not the mesh objects
        /// themselves. The old state is captured in the constructor and the new state in
        /// StoreModifiedPoints.
        /// </summary>
        public class MeshesChangedEvent : UserEvent
        {
            public List<List<double[]>> oldMeshesVertices;
            public List<List<double[]>> newMeshesVertices;
            public MeshesChangedEvent(Undoable u, List<CADManager.CADInfo.Mesh> allMeshes)
                : base(u)
            {
                oldMeshesVertices = CloneListToNewList(allMeshes);
            }
            public override string ToString()
            {
                return "Meshes changed";
            }
            public void StoreModifiedPoints(List<CADManager.CADInfo.Mesh> allMeshes)
            {
                this.newMeshesVertices = CloneListToNewList(allMeshes);
            }
            /// <summary>
            /// Creates a new outer list and a new inner list per mesh, but the double[] vertices
            /// inside are the same array objects as in the mesh, so editing a vertex in place also
            /// changes the snapshot.
            /// </summary>
            public static List<List<double[]>> CloneListToNewList(List<CADManager.CADInfo.Mesh> meshes)
            {
                var newCloneList = new List<List<double[]>>(meshes.Count);
                newCloneList.AddRange(meshes.Select(i => new List<double[]>(i.points)));
                return newCloneList;
            }
        }

        /// <summary>
        /// Undo record for text edits. It keeps two parallel lists per state, positions and
        /// bounding-box corners, which share the same index order as the text list.
        /// </summary>
        public class TextsChangedEvent : UserEvent
        {
            public List<double[]> oldTxtPos;
            public List<double[]> newTxtPos;
            public List<double[][]> oldTextsBorders;
            public List<double[][]> newTextsBorders;
            public TextsChangedEvent(Undoable u, List<CADManager.CADInfo.Text> allTexts)
                : base(u)
            {
                List<double[]> tempList;
                oldTextsBorders = CloneListToNewList(allTexts, out tempList);
                oldTxtPos = tempList;
            }
            public override string ToString()
            {
                return "Texts changed";
            }
            public void StoreModifiedPoints(List<CADManager.CADInfo.Text> allTexts)
            {
                List<double[]> tempList;
                this.newTextsBorders = CloneListToNewList(allTexts, out tempList);
                newTxtPos = tempList;
            }
            /// <summary>
            /// Returns the corner arrays and passes the positions back through the out list. Both
            /// lists have the same length and order as texts.
            /// </summary>
            public static List<double[][]> CloneListToNewList(List<CADManager.CADInfo.Text> texts, out List<double[]> newTxtPos)
            {
                var newCloneList = new List<double[][]>(texts.Count);
                newTxtPos = new List<double[]>(texts.Count);
                foreach (var t in texts)
                {
                    // The position array is stored by reference, unlike the bounding box corners,
                    // which are copied value by value. Each corner has three values.
                    newTxtPos.Add(t.position);
                    double[][] tmpArr = new double[t.boundingBox.Length][];
                    for (int j = 0; j < tmpArr.Length; j++)
                        tmpArr[j] = new double[] { t.boundingBox[j][0], t.boundingBox[j][1], t.boundingBox[j][2] };
                    newCloneList.Add(tmpArr);
                }
                return newCloneList;
            }
        }

        /// <summary>
        /// Undo record for point edits, taken before (constructor) and after (StoreModifiedPoints)
        /// a change.
        /// </summary>
        public class PointsChangedEvent : UserEvent
        {
            public List<double[]> oldPointsVertices;
            public List<double[]> newPointsVertices;
            public PointsChangedEvent(Undoable u, List<CADManager.CADInfo.Point> allPoints)
                : base(u)
            {
                oldPointsVertices = CloneListToNewList(allPoints);
            }
            public override string ToString()
            {
                return "Points changed";
            }
            public void StoreModifiedPoints(List<CADManager.CADInfo.Point> allPoints)
            {
                newPointsVertices = CloneListToNewList(allPoints);
            }
            /// <summary>
            /// Copies the first three components of each position into a new array, so later
            /// in-place edits to a point do not reach the snapshot.
            /// </summary>
            public static List<double[]> CloneListToNewList(List<CADManager.CADInfo.Point> points)
            {
                var newCloneList = new List<double[]>(points.Count);
                newCloneList.AddRange(points.Select(i => new double[] { i.position[0], i.position[1], i.position[2] }));
                return newCloneList;
            }
        }

        /// <summary>
        /// This extension contains "2", so GetDrawingVersion maps it to v2, and CanReadFile accepts
        /// it.
        /// </summary>
        public static string fileExtension = ".drw2";

        /// <summary>
        /// Per-layer data used by the v1 path. Inside this class the unqualified SerializableInfo
        /// and FolderSerializableInfo names resolve to these nested types, while the v2 path names
        /// the CADManager.CADInfo types explicitly.
        /// </summary>
        public class SerializableInfo : IDrawingSerializable
        {
            public Color color { get; set; }
            public float lineThickness { get; set; }
            public string polyName { get; set; }
            public String selectedUnit { get; set; }

            public List<PolylineMock> allPolylines { get; set; }
            public List<Text> allTexts { get; set; }
            public List<Point3D> allPoints { get; set; }
            public List<Mesh> allMeshes { get; set; }

            public SerializableInfo() { }

            /// <summary>
            /// Copies only polylines: allTexts, allPoints and allMeshes stay null. Each point list
            /// is assigned, not copied, so the mock shares it with the source polyline.
            /// </summary>
            public SerializableInfo(List<DrawingPolyline> allPolylines, string polyName, string selectedUnit, Color color, float lineThickness)
            {
                this.polyName = polyName;
                this.color = color;
                this.lineThickness = lineThickness;
                this.selectedUnit = selectedUnit;

                this.allPolylines = new List<PolylineMock>();
                foreach (DrawingPolyline polyline in allPolylines)
                {
                    PolylineMock newPolyline = new PolylineMock();
                    newPolyline.name = polyline.EModel.Name;
                    newPolyline.all3DPoints_cm = polyline.all3DPoints_cm;
                    newPolyline.color = polyline.color;
                    newPolyline.Thickness = polyline.Thickness;
                    this.allPolylines.Add(newPolyline);
                }
            }
        }

        /// <summary>
        /// Top-level v1 container: one SerializableInfo per layer plus the drawing's unit.
        /// LoadFromBSON deserializes into it.
        /// </summary>
        public class FolderSerializableInfo : IDrawingSerializable
        {
            public String selectedUnit { get; set; }
            public List<SerializableInfo> allSerInfo { get; set; }

            public FolderSerializableInfo() { }

            public FolderSerializableInfo(List<SerializableInfo> allSerInfo, String selectedUnit)
            {
                this.selectedUnit = selectedUnit;
                this.allSerInfo = allSerInfo;
            }
        }

        /// <summary>
        /// Holds the given array by reference and does not copy it.
        /// </summary>
        public class ArrayOfDoubles
        {
            public double[] arrayOfDoubles;

            public ArrayOfDoubles() { }

            public ArrayOfDoubles(double[] arrayOfDoubles)
            {
                this.arrayOfDoubles = arrayOfDoubles;
            }
        }
        /// <summary>
        /// Plain serializable form of a polyline: its name, point list, color and thickness, with
        /// no model links.
        /// </summary>
        public class PolylineMock
        {
            public string name { get; set; }
            public List<double[]> all3DPoints_cm { get; set; }
            public System.Drawing.Color color { get; set; }
            public float Thickness { get; set; }
            public PolylineMock() { }
        }
        /// <summary>
        /// Serialized text. allLetters is a field marked JsonIgnore, so it is never written to or
        /// read from BSON.
        /// </summary>
        public class Text
        {
            public List<double[]> BoundingBox_cm { get; set; }
            public double Height { get; set; }
            public double Rotation_rad { get; set; }
            public string TextContent { get; set; }
            public System.Drawing.Color Color { get; set; }
            [JsonIgnore]
            public List<Letter> allLetters;
            public double[] AlignmentPoint_cm { get; set; }
            public double[] Position_cm { get; set; }

            /// <summary>
            /// Starts from an empty box and adds each stored corner, so the result covers all the
            /// corners.
            /// </summary>
            public EBoundingBox GetBoundingBox()
            {
                EBoundingBox newBBox = new EBoundingBox();
                foreach (var item in BoundingBox_cm)
                {
                    newBBox.Add(item);
                }
                return newBBox;

            }
        }
        /// <summary>
        /// A letter is drawn as a set of line strips. Each LetterLinestripsEBOinfo gives a start
        /// index and a count of indices.
        /// </summary>
        public class Letter
        {
            public List<LetterLinestripsEBOinfo> allLinestripsInfo;
            public Letter() { }
        }
        public class LetterLinestripsEBOinfo
        {
            public int startIdxInEBO;
            public int amountOfIndices;
            public LetterLinestripsEBOinfo() { }
        }
        public class Point3D
        {
            public double[] position_cm { get; set; }
            public float Thickness { get; set; }
            public System.Drawing.Color Color { get; set; }
            public Point3D() { }

        }
        /// <summary>
        /// Serialized mesh with a flat vertex array and face indices. BoundingBox is marked
        /// JsonIgnore, so a deserialized mesh gets a new empty box from the field initializer.
        /// </summary>
        public class Mesh
        {
            public class Material
            {
                /// <summary>
                /// Defaults to 1.0 when a file does not supply a value.
                /// </summary>
                public float shininess = 1.0f;
                public float[] ambient;
                public float[] diffusse;
                public float[] specular;

                public Material()
                {

                }
            }
            public Mesh()
            {
            }
            public double[] allVertices_cm { get; set; }
            public int[] allFaces { get; set; }
            [JsonIgnore]
            public EBoundingBox BoundingBox = new EBoundingBox();

            public float[] uvIdxs { get; set; }
            public float[] normals { get; set; }
            public List<int> facesIndxs { get; set; }

            public Material material {get;set;}
        }

        /// <summary>
        /// Writes the v2 format: protobuf inside a gzip stream. FileMode.Create replaces any
        /// existing file. LoadFromProtobuf reads it back.
        /// </summary>
        public static void SaveProtobuf(string fullpath, CADManager.CADInfo.FolderSerializableInfo serInfo)
        {
            using (var fileStream = new FileStream(fullpath, FileMode.Create))
            using (var zipStream = new GZipStream(fileStream, CompressionMode.Compress))
                Serializer.Serialize(zipStream, serInfo);
        }

        /// <summary>
        /// Serializes to BSON in memory and returns it as base64 text. ToArray still works after
        /// the writer has closed the MemoryStream.
        /// </summary>
        private static string GetBSONString(IDrawingSerializable serInfo)
        {
            MemoryStream ms = new MemoryStream();

            using (BsonDataWriter writer = new BsonDataWriter(ms))
            {
                JsonSerializer serializer = new JsonSerializer();
                serializer.Serialize(writer, serInfo);
            }

            string b64str = Convert.ToBase64String(ms.ToArray());
            return b64str;
        }

        /// <summary>
        /// Reverse of the base64 BSON encoding: reads the whole file as text, decodes it and
        /// deserializes. A missing file returns default(T), which is null for these class types,
        /// and text that is not valid base64 makes Convert throw FormatException.
        /// </summary>
        public static T LoadFromBSON<T>(string filePath) where T : IDrawingSerializable
        {
            T serInfo = default(T);
            if (File.Exists(filePath))
            {
                serInfo = LoadBSON<T>(Convert.FromBase64String(File.ReadAllText(filePath)));
            }
            return serInfo;
        }

        /// <summary>
        /// Returns null for a missing file. Otherwise it decompresses with gzip and deserializes
        /// the v2 container.
        /// </summary>
        public static CADManager.CADInfo.FolderSerializableInfo LoadFromProtobuf(string filePath)
        {
            if (!File.Exists(filePath))
                return null;

            using (var fileStream = File.Open(filePath, FileMode.Open))
            using (var zipStream = new GZipStream(fileStream, CompressionMode.Decompress))
                return Serializer.Deserialize<CADManager.CADInfo.FolderSerializableInfo>(zipStream);
        }

        private static T LoadBSON<T>(byte[] data) where T : IDrawingSerializable
        {
            T serInfo;
            using (BsonDataReader reader = new BsonDataReader(new MemoryStream(data)))
            {
                JsonSerializer serializer = new JsonSerializer();
                serInfo = serializer.Deserialize<T>(reader);
            }
            return serInfo;
        }

        /// <summary>
        /// File format chosen from the extension by GetDrawingVersion. Anything it cannot match
        /// becomes uknown.
        /// </summary>
        enum drawingVersion
        {
            v1,
            v2,
            uknown
        }

        /// <summary>
        /// Lower-case extensions with a leading dot. loadingInProgress is set when a CAD load is
        /// queued and cleared in LoadInProject.
        /// </summary>
        private static List<string> cadExtensions = new List<string>() { ".dwg", ".dxf", ".dgn" };
        static bool loadingInProgress = false;

        /// <summary>
        /// Registers the "Drawing File" drop action with only the files CanReadFile accepts. If the
        /// program feature check fails, no action is added. If it passes, the action is added even
        /// when no file passes the filter.
        /// </summary>
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            if (!DataModel.CheckProgramFeature(true,DataModel.programFeatures.LoadCADFiles))
            {
                return;
            }

            List<EFileInfo> files = new List<EFileInfo>();
            foreach (EFileInfo fi in di.Files)
            {
                if (CanReadFile(fi))
                {
                    files.Add(fi);
                }
            }

            DropInfo newDI = new DropInfo(files, di.userDrop);
            da.Add(newDI, "Drawing File", onDrop);
        }

        /// <summary>
        /// Accepts .drw1, .drw2 and the CAD extensions. The comparison is exact and case-sensitive,
        /// unlike isCADFile, which lower-cases first.
        /// </summary>
        public static bool CanReadFile(EFileInfo fi)
        {
            if (fi.FileExtension == ".drw1" || fi.FileExtension == ".drw2")
                return true;

            foreach (var curExt in cadExtensions)
            {
                if (fi.FileExtension == curExt)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles one drop. It refuses when a CAD load is already running or when more than one
        /// CAD file is dropped. Any number of .drw files can still be loaded, and each file becomes
        /// its own background command.
        /// </summary>
        private static void onDrop(DropInfo dropInfo)
        {
            var files = dropInfo.Files;
            var userDrop = dropInfo.userDrop;
            var cadFilesDropped = files.Where(f => cadExtensions.Contains(f.FileExtension)).Count();
            if (cadFilesDropped != 0)
            {
                if (loadingInProgress || cadFilesDropped > 1)
                {
                    EMessageBox.ShowError("Unable to load multiple CAD files simultaneously, except DRW files which they can.\n" +
                                                    "Try load one at a time after loading has been finished.", "Error loading CAD files");
                    return;
                }
            }

            // The import transform is fetched once per drop and shared by every file in it: a user
            // drop asks the user, other drops use the transform from the project unit to meters.
            var importInfo = userDrop ? ScaleFinder.GetSourceImportInfoFromUserOnce(files) : EUtil.GetImportTransformFromProjectUnitToMeter();

            foreach (EFileInfo file in files)
            {
                if (isCADFile(file))
                {
                    Drawing newDrawingMain = null;
                    List<DrawingPolylineCollection> drawingPolylineCollections = null;
                    bool loadingResult = false;
                    // The flag is set before the command is queued and stays set until
                    // LoadInProject clears it when the command finishes.
                    loadingInProgress = true;
                    //we want to let user know if cad file has been loaded, if not and other is loaded and error poped, he can reconteplat about his choices
                    GlobalSingleton.addCommand("Loading drawing file " + file.fn, delegate (object obj, Alvetro.Common.MGeometry.progressCallback cb) { NaviModel.CADIntegration.CADFilesManager.LoadCADFile(file, ref loadingResult, ref newDrawingMain, ref drawingPolylineCollections, cb, importInfo); }, delegate (object obj) { LoadInProject(newDrawingMain, drawingPolylineCollections, loadingResult); }, null);
                }
                else if (file.FileExtension.Contains("drw"))
                {
                    // No existing drawing is passed, so a new Drawing is created rather than an
                    // existing one refreshed.
                    LoadDrawingAccordingToVersion(file.fn);
                }
            }
        }

        /// <summary>
        /// Completion step for both CAD and .drw loads. The flag is cleared first, so a failed load
        /// still lets the next CAD drop through.
        /// </summary>
        private static void LoadInProject(Drawing newDrawingMain, List<DrawingPolylineCollection> drawingPolylines, bool loadingResult)
        {
            loadingInProgress = false;
            if (!loadingResult || newDrawingMain == null || drawingPolylines == null)
                return;

            // The drawing is added to the DrawingManager before its layers are attached. Layers
            // marked Disabled are attached but hidden.
            GlobalSingleton.DataModel.GetManager<DrawingManager>(true).AddChild(newDrawingMain);
            foreach (var polyColl in drawingPolylines)
            {
                if (polyColl.Disabled)
                    polyColl.m_bVisible = false;

                newDrawingMain.AddChild(polyColl);
            }
            //main drawing contains all information that we need
            newDrawingMain.drawingInfoReady = true;

            //This is for showing up properties of the drawing in floating window
            GlobalSingleton.DataModel.Select(newDrawingMain);

            // onMoveTo runs only after all layers are attached, which is the later call that
            // LoadDrawingFile's comments refer to.
            newDrawingMain.onMoveTo();
            int modified = 0;
            newDrawingMain.OnPropertyChanged(ref modified);
            GlobalSingleton.DataModel.Notify_invoke(ENMSelectable.NotificationType.SaveProjectNeeded,newDrawingMain);
        }

        /// <summary>
        /// With no drawing, queues a load that builds a new drawing. With a drawing, queues a
        /// refresh of that drawing from the file. It returns loadingResult as it stands when
        /// addCommand returns; the value starts as true.
        /// </summary>
        public static bool LoadDrawingAccordingToVersion(string filePath, Drawing drawing = null)
        {
            bool loadingResult = true;
            List<DrawingPolylineCollection> polylineCollections = null;

            if (drawing == null)
            {
                GlobalSingleton.addCommand("Loading drawing file " + filePath, delegate (object obj, Alvetro.Common.MGeometry.progressCallback cb)
                {
                    LoadDrawingFormat(filePath, ref loadingResult, cb, ref drawing, ref polylineCollections);
                }, delegate (object obj)
                {
                    LoadInProject(drawing, polylineCollections, loadingResult);
                }, null);
            }
            else
            {
                // The current layers are captured before DeleteBuffers clears the drawing's
                // children, and drawingInfoReady stays false until the refresh ends.
                var polylinecollections = drawing.GetPolylineChildren();
                drawing.drawingInfoReady = false;
                //deletes opengl buffeers and childrens of drawings
                drawing.DeleteBuffers();
                GlobalSingleton.addCommand("Update drawing file " + filePath, delegate (object obj, Alvetro.Common.MGeometry.progressCallback cb)
                {
                    UpdateDrawingFormat(filePath, ref loadingResult, cb, drawing, polylinecollections);
                }, delegate (object obj)
                {
                    UpdateInProject(drawing, loadingResult);
                }, null);
            }

            return loadingResult;
        }

        /// <summary>
        /// Background step of a refresh. It reads the file in the format its extension names and
        /// feeds the data into the existing layers. On failure it sets drawingInfoReady back to
        /// true itself, because UpdateInProject returns early when the result is false.
        /// </summary>
        private static void UpdateDrawingFormat(string filePath, ref bool result, Alvetro.Common.MGeometry.progressCallback cb, Drawing drawing, List<DrawingPolylineCollection> polylineCollections)
        {
            cb.Invoke(-1, "Updating CAD file " + filePath);
            try
            {
                Object allSerInfo = null;
                // For an unknown extension allSerInfo stays null. LoadIntoExistingDrawing then
                // takes its v2 branch, the cast gives null, and result ends up false.
                switch (GetDrawingVersion(Path.GetExtension(filePath)))
                {
                    case drawingVersion.uknown:
                        result = false;
                        break;
                    case drawingVersion.v1:
                        allSerInfo = DrawingUtilities.LoadFromBSON<FolderSerializableInfo>(filePath);
                        break;
                    case drawingVersion.v2:
                        allSerInfo = LoadFromProtobuf(filePath);
                        break;
                    default:
                        result = false;
                        break;
                }
                result = LoadIntoExistingDrawing(allSerInfo, drawing, polylineCollections, GetDrawingVersion(Path.GetExtension(filePath)));
                if (!result)
                    drawing.drawingInfoReady = true;
            }
            catch (Exception e)
            {
                // Logging is marshalled through MF_BeginInvoke rather than called directly from
                // this background step.
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    GlobalSingleton.LogError("Could not update file: " + Path.GetFileName(filePath) + " with this message: " + e.Message);
                }));
                result = false;
                drawing.drawingInfoReady = true;
            }
        }

        /// <summary>
        /// Background step of a new load. It reads the file by version, then LoadDrawingFile builds
        /// the drawing and its layers. Any exception is logged and reported as false.
        /// </summary>
        private static void LoadDrawingFormat(string filePath, ref bool result, Alvetro.Common.MGeometry.progressCallback cb, ref Drawing drawing, ref List<DrawingPolylineCollection> polylineCollections)
        {
            cb.Invoke(-1, "Loading CAD file " + filePath);
            try
            {
                Object allSerInfo = null;
                switch (GetDrawingVersion(Path.GetExtension(filePath)))
                {
                    case drawingVersion.uknown:
                        result = false;
                        break;
                    case drawingVersion.v1:
                        allSerInfo = DrawingUtilities.LoadFromBSON<FolderSerializableInfo>(filePath);
                        break;
                    case drawingVersion.v2:
                        allSerInfo = LoadFromProtobuf(filePath);
                        break;
                    default:
                        result = false;
                        break;
                }
                result = LoadDrawingFile(allSerInfo, filePath, ref drawing, ref polylineCollections, GetDrawingVersion(Path.GetExtension(filePath)));
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => 
                {
                    GlobalSingleton.LogError("Could not load file: " + Path.GetFileName(filePath) + " with this message: " + e.Message); 
                }));
                result = false;
            }
        }

        /// <summary>
        /// Feeds serialized layers into existing layers by position. A count mismatch is only
        /// logged, and the loop follows the serialized count. If there are more serialized entries,
        /// indexing throws and UpdateDrawingFormat's catch reports it. If there are fewer, the
        /// trailing project layers keep their old data.
        /// </summary>
        private static bool LoadIntoExistingDrawing(object allSerInfo, Drawing drawing, List<DrawingPolylineCollection> polylineCollection, drawingVersion version)
        {
            if (version == drawingVersion.v1)
            {
                FolderSerializableInfo finalSerInfo = allSerInfo as FolderSerializableInfo;
                if (finalSerInfo == null)
                {
                    return false;
                }
                
                drawing.selectedUnit = finalSerInfo.selectedUnit;

                int projectChildren = polylineCollection.Count;
                int serializedChildren = finalSerInfo.allSerInfo.Count;
                if (serializedChildren != projectChildren)
                {
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => 
                    {
                        GlobalSingleton.LogError($"Serialized chidren amount {serializedChildren} is different than project children amount {projectChildren}"); 
                    }));
                }
                for (int polylineI = 0; polylineI < finalSerInfo.allSerInfo.Count; polylineI++)
                {
                    SerializableInfo curSerInfo = finalSerInfo.allSerInfo[polylineI];
                    polylineCollection[polylineI].FeedInfoIntoVariablesV1(curSerInfo);
                    polylineCollection[polylineI].UpdateBbox();
                }
            }
            else
            {
                CADManager.CADInfo.FolderSerializableInfo finalSerInfo = allSerInfo as CADManager.CADInfo.FolderSerializableInfo;
                if (finalSerInfo == null)
                {
                    return false;
                }

                drawing.selectedUnit = finalSerInfo.selectedUnit;

                int projectChildren = polylineCollection.Count;
                int serializedChildren = finalSerInfo.allSerInfo.Count;
                if (serializedChildren != projectChildren)
                {
                    GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                    {
                        GlobalSingleton.LogError($"Serialized chidren amount {serializedChildren} is different than project children amount {projectChildren}");
                    }));
                }
                for (int polylineI = 0; polylineI < finalSerInfo.allSerInfo.Count; polylineI++)
                {
                    CADManager.CADInfo.SerializableInfo curSerInfo = finalSerInfo.allSerInfo[polylineI];
                    polylineCollection[polylineI].FeedInfoIntoVariables(curSerInfo);
                    polylineCollection[polylineI].UpdateBbox();
                }
            }
            return true;
        }

        /// <summary>
        /// Completion step of a refresh. A failed refresh returns without changes. A successful one
        /// refreshes the buffers, selects the first child and marks the drawing ready.
        /// </summary>
        private static void UpdateInProject(Drawing drawing, bool loadingResult)
        {
            if (!loadingResult)
                return;

            drawing.Refresh(); //Refreshes opengl buffers of all children
            if (drawing.m_Children.Count > 0)
                drawing.Select(drawing.m_Children[0] as ENMSelectable); //It triggers children select and after rendering OpenGL bufers
            //main drawing contains all information that we need
            drawing.drawingInfoReady = true;
            GlobalSingleton.DataModel.Notify_invoke(ENMSelectable.NotificationType.SaveProjectNeeded, drawing);
        }

        /// <summary>
        /// Always assigns a new Drawing first, so even when the cast fails the caller gets a
        /// drawing but null collections. LoadInProject rejects that case because of the null
        /// collections.
        /// </summary>
        private static bool LoadDrawingFile(object allSerInfo, string filepath, ref Drawing drawing, 
            ref List<DrawingPolylineCollection> polylineCollections, drawingVersion version)
        {
            drawing = new Drawing(filepath);

            if (version == drawingVersion.v1)
            {
                FolderSerializableInfo fsi = allSerInfo as FolderSerializableInfo;
                if (fsi == null)
                {
                    return false;
                }
                drawing.selectedUnit = fsi.selectedUnit;
                polylineCollections = new List<DrawingPolylineCollection>(fsi.allSerInfo.Count);
                for (int polylineI = 0; polylineI < fsi.allSerInfo.Count; polylineI++)
                {
                    SerializableInfo curSerInfo = fsi.allSerInfo[polylineI];
                    // Every layer is created as a CADLayer and then filled with the v1
                    // SerializableInfo.
                    DrawingPolylineCollection collection = new CADLayer();
                    collection.FeedInfoIntoVariablesV1(curSerInfo);
                    collection.UpdateBbox();
                    //we are calling onmove to a bit later, because all ther other variables were not set at this time
                    polylineCollections.Add(collection);
                }
            }
            else
            {
                CADManager.CADInfo.FolderSerializableInfo fsi = allSerInfo as CADManager.CADInfo.FolderSerializableInfo;
                if (fsi == null)
                {
                    return false;
                }
                drawing.selectedUnit = fsi.selectedUnit;
                polylineCollections = new List<DrawingPolylineCollection>(fsi.allSerInfo.Count);
                for (int polylineI = 0; polylineI < fsi.allSerInfo.Count; polylineI++)
                {
                    CADManager.CADInfo.SerializableInfo curSerInfo = fsi.allSerInfo[polylineI];
                    DrawingPolylineCollection collection = new CADLayer();
                    collection.FeedInfoIntoVariables(curSerInfo);
                    collection.UpdateBbox();
                    //we are calling onmove to a bit later, because all ther other variables were not set at this time
                    polylineCollections.Add(collection);
                }
            }
            return true;
        }

        /// <summary>
        /// Checks for "1" before "2": ".drw1" gives v1, ".drw2" gives v2, and ".dwg" gives uknown.
        /// An extension that contains both digits is treated as v1.
        /// </summary>
        private static drawingVersion GetDrawingVersion(string ext)
        {
            if (ext.Contains("1"))
                return drawingVersion.v1;
            else if (ext.Contains("2"))
                return drawingVersion.v2;
            return drawingVersion.uknown;
        }

        /// <summary>
        /// Lower-cases the extension and uses Contains, so ".DWG" also counts as a CAD file.
        /// </summary>
        private static bool isCADFile(EFileInfo file)
        {
            foreach (var ext in cadExtensions)
            {
                if (file.FileExtension.ToLower().Contains(ext))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when any open form's title exactly matches the name. A null or blank name
        /// returns false without looking at the forms.
        /// </summary>
        public static bool CheckIfUnitFormIsOpened(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            foreach (Form frm in Application.OpenForms)
            {
                if (frm.Text == name)
                {
                    return true;
                }
            }
            return false;
        }
    }

}
