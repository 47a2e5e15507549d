/*
 * Loads an ESRI shapefile, converts its coordinates to metres, wraps each record as a point,
 * polyline or polygon item, groups the items into categories, and draws them from one OpenGL
 * vertex and index buffer that all categories share. Load reads the file and its .prj, and
 * setShape then calls categorize. categorize rebuilds the category list and the tree children and
 * sets gpuState, so the next DrawGL call creates or refills the buffers before each Category draws
 * its own index ranges. Each item keeps its record index, its attribute record and start offsets
 * into the index buffer. StoreInfoInGPU writes those offsets and the Category draw methods read
 * them back. Attribute editing, label choice, the attributes table, colour propagation between
 * file, categories and items, and drag-and-drop import all work on the same shape and categories
 * state.
 */
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Alvetro.Common.ESerializer;
using Alvetro.Common.SystemExtensions;
using Alvetro.MGeodesy;
using static Alvetro.MGeodesy.Definitions.Geodesy;
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.dBase;
using CaltaTec;
using Alvetro.Common.MGeometry;
using System.Collections.ObjectModel;
using System.Windows.Forms.VisualStyles;

namespace NaviModel
{
    /// <summary>
    /// Tar inn et shapeFile og tegner det i 3D
    /// </summary>
    public class NMShapeFile : ETopping
    {
        /// <summary>
        /// Colour of the whole file. It starts as a random light colour, is serialized with Brown
        /// as the default, and is pushed down to categories and items on every property-grid
        /// change. categorize may overwrite it with the most common category colour when colour
        /// resolution is on.
        /// </summary>
        public Color color;
        /// <summary>
        /// Tells DrawGL what to do with the shared buffers before drawing. init creates new
        /// buffers, update refills the existing buffer ids, and ready uploads nothing. categorize
        /// sets init on a first build and update afterwards; StoreInfoInGPU sets ready when it
        /// finishes.
        /// </summary>
        public enum GPUstate
        {
            init,
            update,
            ready
        }

        /// <summary>
        /// Static form of the type name, so the same string is available with or without an
        /// instance; GetTypeName simply forwards to it.
        /// </summary>
        public static string s_GetTypeName() { return "ShapeFile"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        /// <summary>
        /// Parsed shapefile behind every wrapper. The index of an entry in m_vItems is also the
        /// index of its attribute record, and wrapItem, categorize and the attribute commands all
        /// rely on that pairing.
        /// </summary>
        public ShapeFile shape;
        /// <summary>
        /// Field chosen for categorizing. -1 means none chosen yet, 0 means one default category,
        /// and n means grouping by attribute column n-1. It is serialized so that loading can
        /// rebuild the same categories before the children's colours are read.
        /// </summary>
        private int category = -1;
        /// <summary>
        /// Attribute column used for labels, or -1 for no labels. labelby sets it to the menu tag
        /// minus one, GetLabel reads attributes.get(labelcat), and the draw methods only draw
        /// labels when it is 0 or more.
        /// </summary>
        public int labelcat = -1;
        /// <summary>
        /// Categories built by the last categorize call. Label drawing, GPU upload, polyline
        /// collection and MoveToGeometry read this list, while m_Children holds the same Category
        /// objects as tree nodes.
        /// </summary>
        List<Category> categories = new List<Category>();
        public GPUstate gpuState = GPUstate.init;
        /// <summary>
        /// OpenGL buffer ids shared by all categories. 0 means no buffer has been created, and
        /// DeleteBuffers relies on that to skip deletion when both ids are 0.
        /// </summary>
        private int vbo;
        private int ebo;

        /// <summary>
        /// Path of an optional text file with lines of the form 'key;description'. Each item
        /// re-reads it whenever its property grid is built, to add descriptions to attribute rows.
        /// </summary>
        public string descriptionFilePath = "";
        /// <summary>
        /// Minimum on-screen size, in pixels, that a category must reach to be drawn. DrawCategory
        /// recomputes it on every draw from the camera distance, so the last category drawn leaves
        /// its value here.
        /// </summary>
        public double requiredPixels;

        /// <summary>
        /// Turns camera distance in cm into required pixels. At 2e7 cm the threshold is 2 px, while
        /// anything below 1 px is replaced by 0.1 px, so close views draw almost everything.
        /// </summary>
        public static double cameraDistanceScale = 1e-07;

        /// <summary>
        /// Point painter that NMPointType.DrawGL feeds through addPoint, passing cm positions and
        /// per-point RGBA bytes.
        /// </summary>
        PointPainter points = new PointPainter();

        /// <summary>
        /// Konstruktør for NMShapeFile
        /// </summary>
        public NMShapeFile()
        {
            // Each new file gets its own random colour until a serialized colour or a most-common
            // category colour replaces it.
            color = randomColor();
        }

        public override bool saveAsShape(string fn)
        {
            // Writing needs a geodesy. Without one the call returns false and nothing is written;
            // otherwise the shape is saved with it and a file-ready message is shown.
            if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out SimpleGeodesy gc))
            {
                return false;
            }

            shape.save(fn, gc);

            EUtil.showFileReadyMessage(fn, "File successfully saved", true, true);
            return true;
        }

        /// <summary>
        /// Denne metoden finner en tilfeldig farge til bruk i tegning
        /// </summary>
        /// <returns></returns>
        private Color randomColor()
        {
            // OR-ing 0xa0a0a0 sets the 0xa0 bits in every RGB byte, so each channel is at least
            // 160 and the colour stays light; OR-ing 0xff000000 forces full alpha. Example: Next()
            // = 0x00123456 gives 0xffb2b4f6.
            return Color.FromArgb(DataModel.random.Next() | 0xa0a0a0 | unchecked((int)0xff000000));
        }

        public override void addToProject()
        {
            // Registers the file under the project's shape manager node and selects it, so it
            // shows in the tree and property grid straight away.
            GlobalSingleton.DataModel.GetManager<ProjectTree.ShapeManager>(true).AddChild(this);
            Select(this);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("View");
            // Lag en property for color
            dgc.addColor("Color", "color", "Changing this colour will change the colour of all nested points or lines.");
            // The handler runs on every property change in this grid, not only on colour changes,
            // and each time re-applies the file colour to the direct children.
            dgc.onPropertyChanged += SetTheColorOfEachChildToTheParentColorValue;
        }

        private void SetTheColorOfEachChildToTheParentColorValue(ref int index, dynamicEntry entry)
        {
            // Items directly under the file take the file colour, and the parent colour is not
            // recomputed from them afterwards.
            foreach (var child in getChildsOfType(typeof(NMShapeItem)).ConvertAll(ins => (NMShapeItem)ins))
            {
                child.SetColorWithoutUpdatingParentColor(color);
            }
            // Categories pass the colour on to every item in their point, polyline and polygon
            // lists.
            foreach (var child in getChildsOfType(typeof(Category)).ConvertAll(ins => (Category)ins))
            {
                child.SetColorWithoutUpdatingParentColor(color);
            }
        }

        public override Color GetTextColor()
        {
            return base.GetTextColor();
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            // The tree shows the count of direct children, which after categorize is the number of
            // categories rather than the number of items.
            tni.sequenceMessage = m_Children.Count.ToString();
            tni.status_bulps.Add(new ColorWidget(this.color));
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeColor(ref color, "Color", Color.Brown);
            ser.SerializeInt(ref category, "category", -1);
            ser.SerializeInt(ref labelcat, "labelcat", -1);

            // When a category was stored, the same categories must exist before the children are
            // read, so each serialized child colour lands on the matching object.
            if (category >= 0)
            {
                if (ser.IsSaving())
                {
                    ser.SerializeList(this, "CHILDREN");
                }
                else
                {
                    // Rebuilds the categories from the loaded shape without colour resolution, so
                    // the stored colours are not overridden, and with firstTime true, so gpuState
                    // becomes init because no buffer exists yet.
                    categorize(category, false, true);
                    // objfac hands out the existing children in order, so SerializeList fills them
                    // instead of creating new objects. The factory is cleared straight after, so
                    // later deserialization elsewhere is not redirected.
                    GlobalSingleton.DataModel.objfac = new objfac(m_Children);
                    ser.SerializeList(this, "CHILDREN");
                    GlobalSingleton.DataModel.objfac = null;
                }

            }
            else
            {
                if (ser.IsSaving())
                {
                    ser.SerializeList(this, "CHILDREN");
                }
                else
                {
                    // Without a stored category, deserialization still reuses whatever children
                    // already exist, in order; setShape from Load is what normally creates them.
                    GlobalSingleton.DataModel.objfac = new objfac(m_Children);
                    ser.SerializeList(this, "CHILDREN");
                    GlobalSingleton.DataModel.objfac = null;
                }
            }
        }

        protected override bool Load()
        {
            ShapeFile f = new ShapeFile();
            var fn = this.selFileInfo.filepath;
            f.load(fn);
            // Read errors are joined into one message, one error per line. Loading continues
            // afterwards with whatever the reader produced, and that partial shape is converted
            // and displayed.
            if (f.errors != null && f.errors.Count > 0)
            {
                string sMessage = "";
                foreach (string sError in f.errors)
                {
                    if (sMessage.Length > 0) sMessage += "\n";
                    sMessage += sError;

                }

                sMessage += "\n\nPlease send the file to support@vendor.example for review";
                EMessageBox.Show(sMessage, "Errors reading shape", "OK", MessageIcon.Error);
            }

            // Coordinates are converted in place before wrapping, so all items, bounding boxes and
            // GPU data work in metres, easting and northing.
            convertToCurrentCorrdinateSystem(f);

            // setShape builds the default category and marks the buffers for creation. The method
            // returns true even when errors were reported above.
            setShape(f);
            return true;
        }

        private void convertToCurrentCorrdinateSystem(ShapeFile sf)
        {
            // Any exception during conversion ends the loop silently, so items after the failing
            // one keep the coordinates they were read with.
            try
            {
                ConvertToMeter ctm = new ConvertToMeter(sf);

                // Only PartsItem entries (polylines and polygons, each part a list of points) and
                // PointType entries are converted; other item types are left as read.
                foreach (ShapeFile.ShapeItem item in sf.m_vItems)
                {
                    ShapeFile.PartsItem pi = item as ShapeFile.PartsItem;
                    if (pi != null)
                    {
                        foreach (List<EVector3D> part in pi.parts)
                        {
                            foreach (EVector3D k in part)
                            {
                                // convert changes the EVector3D itself, so the shape's own lists
                                // end up holding the converted values.
                                ctm.convert(k);
                            }
                        }
                    }
                    else
                    {
                        ShapeFile.PointType pt = item as ShapeFile.PointType;
                        if (pt != null)
                        {
                            ctm.convert(pt.point);
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Picks one conversion for a whole file. It projects longitude/latitude to
        /// easting/northing when the .prj marks degrees and a geodesy is available; otherwise it
        /// converts from the user's selected unit to metres.
        /// </summary>
        class ConvertToMeter
        {
            SimpleGeodesy gc;
            public ConvertToMeter(ShapeFile sf)
            {
                //Check for degrees first
                if (isDegrees(sf))
                {
                    gc = GlobalSingleton.DataModel.GetGeodesy();
                }
            }
            public void convert(EVector3D k)
            {
                // gc stays null when the file is not in degrees or when no geodesy was returned,
                // and then points take the unit conversion instead.
                if (gc != null)
                {
                    // LonLat2EN_m returns the projected position, and k.set writes it back into
                    // the same vector.
                    k.set(gc.LonLat2EN_m(k));
                    return;
                }
                EUtil.convertToMetersFromUserSelectedUnit(k);
            }
        }

        /// <summary>
        /// Reads the .prj that sits next to the .shp; a missing .prj counts as not degrees.
        /// </summary>
        private static bool isDegrees(ShapeFile sf)
        {
            String prjFn = Path.ChangeExtension(sf.m_sFile, ".prj");
            if (!File.Exists(prjFn)) return false;

            // All lines of the .prj are joined without separators before the WKT text is parsed.
            WKT wkt = WKT.load(String.Join("", File.ReadAllLines(prjFn)));
            // A GEOGCS root means geographic coordinates in degrees, and a PROJCS root means a
            // projected system, which is not in degrees.
            if (GEOGCSisFirst(wkt))
            {
                //this file is in degaree
                return true;
            }
            if (PROJCSisFirst(wkt))
            {
                //This cannot be in degree.
                return false;
            }
            try
            {
                WKT GEOGCS = wkt.getChild("GEOGCS");
                if (GEOGCS == null)
                {
                    //No GEOGCS
                    WKT PROJCS = wkt.getChild("PROJCS");
                    if (PROJCS != null)
                    {
                        WKT projcsUnit = PROJCS.getChild("UNIT");
                        if (projcsUnit != null)
                        {
                            if (projcsUnit.name.ToLower() == "meter")
                            {
                                return false;
                            }
                            if (projcsUnit.name.ToLower() == "foot_us")
                            {
                                return false;
                            }
                        }
                        GEOGCS = PROJCS.getChild("GEOGCS");
                    }
                }
                if (GEOGCS != null)
                {
                    string unit = GEOGCS.getChild("UNIT").name;
                    if (unit.ToLower() != "degree")
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static bool GEOGCSisFirst(WKT w)
        {
            try
            {
                // Only the first child of the parsed WKT is looked at. An empty child list or any
                // other error gives false.
                return w.childs[0].type == "GEOGCS";
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static bool PROJCSisFirst(WKT w)
        {
            try
            {
                // Same check as GEOGCSisFirst, for a PROJCS root.
                return w.childs[0].type == "PROJCS";
            }
            catch (Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// Denne metoden setter et shapefile i denne klassen og kateegoriserer den e.i. index 0
        /// </summary>
        public void setShape(ShapeFile f)
        {
            // Replaces the shape, then builds the default single category with colour resolution.
            // This also resets gpuState to init, so the next draw creates buffers.
            shape = f;
            categorize(0, true, true);
        }

        public override void DrawGL(GLParameters Glp)
        {
            // Upload is lazy: the first draw after categorize, or after an edit sets update,
            // builds or refills the buffers before anything is drawn from them.
            if (gpuState != GPUstate.ready)
            {
                if (gpuState == GPUstate.init)
                    StoreInfoInGPU(categories);
                else if (gpuState == GPUstate.update)
                    StoreInfoInGPU(categories, true);
            }
            // Line and current-colour state are saved here so category colours and widths do not
            // leak into later drawing; PopAttributes at the end restores them.
            eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);

            Glp.glColor(this.color);
            int renderedEntities = 0;

            // Only Category children are drawn. Each one is skipped when its view settings say
            // invisible, and DrawCategory adds its own clip and size tests.
            for (int i = 0; i < m_Children.Count; i++)
            {

                if (m_Children[i] is Category category)
                {
                    var viewSettings = category.getViewSettings(Glp);
                    if (viewSettings.EModel.visible == false) continue;
                    category.DrawCategory(Glp, ref renderedEntities);
                }
            }

            // renderedEntities counts drawn points and parts. When every category was hidden,
            // clipped or too small, a white sphere marks where the file is, so it can still be
            // found.
            if (renderedEntities == 0)
            {
                DrawAnIndicationSphere(Glp);
            }

            // Labels are drawn only after a 'Label by' field has been chosen.
            if (labelcat >= 0)
            {
                DrawLabel(Glp);
            }

            // Draws the labels queued by DrawStringClustered during this frame.
            Glp.drawLabelClusters();
            eGl.PopAttributes();

        }
        void DrawLabel(GLParameters glp)
        {
            // Labels follow the categories list, so they match the last categorize result. Points
            // are labelled at their cm position, while polylines and polygons work out their own
            // label point.
            foreach (Category category in this.categories)
            {
                List<NMPointType> point = category.points;
                if (point != null && point.Count > 0)
                {
                    foreach (NMPointType childPoint in point)
                    {
                        EVector3D drawPoint = childPoint.getp_cm();
                        glp.DrawStringClustered(drawPoint, childPoint.GetLabel);
                    }
                }

                List<NMPolylineType> polyline = category.polylines;
                if (polyline != null && polyline.Count > 0)
                {
                    foreach (NMPolylineType childPolyline in polyline)
                    {
                        childPolyline.DrawLabel(glp);

                    }
                }

                List<NMPolygonFeature> polygon = category.polygons;
                if (polygon != null && polygon.Count > 0)
                {
                    foreach (NMPolygonFeature childPolygon in polygon)
                    {
                        childPolygon.DrawLabel(glp);

                    }
                }
            }
        }
        /// <summary>
        /// Draws a sphere to indicate where the shape is.
        /// </summary>
        /// <param name="Glp"></param>
        private void DrawAnIndicationSphere(GLParameters Glp)
        {
            // no category was rendered. Draw a light to indicate where it is
            EBoundingBox bbox = GetBoundingBox();
            // Without a bounding box there is nothing to mark.
            if (bbox == null)
            {
                return;
            }
            // Geometry is drawn relative to the camera target, so the sphere is moved by centre
            // minus target. DrawSphere then draws at that translated origin.
            EVector3D camTarget = Glp.Camera.TargetENZ_cm;
            EVector3D center = bbox.Center;
            eGl.PushMatrix();
            eGl.glTranslate(center - camTarget);

            DrawSphere(Glp, center);
            eGl.PopMatrix();
        }

        /// <summary>
        /// The point the sphere is drawn in is cam target to shape collider bounding box center
        /// </summary>
        /// <param name="Glp"></param>
        /// <param name="position"></param>
        private void DrawSphere(GLParameters Glp, EVector3D position)
        {

            // The sphere is 10 px, plus 3 when the file is selected and plus 2 when it is hovered,
            // so 15 px when both apply.
            double screenSize = 10.0;     // pixels

            if (IsSelected(this))
            {
                screenSize += 3;
            }
            if (isMouseTouched(this))
            {
                screenSize += 2;
            }

            Glp.CameraLightBeg();
            eGl.glColor(Color.White);
            // LogicSizeFast_cm turns the pixel size into a world size at the position, which keeps
            // the sphere the same size on screen at any zoom.
            Glp.DrawSphere(Glp.Camera.LogicSizeFast_cm(
                screenSize, position));
            Glp.CameraLightEnd();
        }

        /// <summary>
        /// Denne metoden sletter alle data i GPU'en
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // Removing the node frees its GPU buffers.
            DeleteBuffers();
        }

        /// <summary>
        /// Deletes buffers from the gpu. Have null checks so only un-deleted buffers are deleted
        /// </summary>
        internal void DeleteBuffers()
        {
            // Both ids are deleted when either is set, and both are reset to 0, so a second call
            // does nothing. OpenGL ignores an id of 0 in the delete call.
            if (!(vbo == 0 && ebo == 0))
            {
                int[] buffers = { vbo, ebo };
                eGl.DeleteBuffers(buffers.Length, buffers);

                vbo = 0;
                ebo = 0;
            }
        }

        /// <summary>
        /// Flattens every category's geometry into one float array of x,y,z triples and one index
        /// array, then uploads them to vbo and ebo. Every vertex gets exactly one index, in order,
        /// so index values run 0,1,2,... across all categories. Points record their vertex index,
        /// and each polyline or polygon part records where its indices start; the Category draw
        /// methods use these as the first index of each draw call.
        /// </summary>
        public void StoreInfoInGPU(List<Category> categories, bool update = false)
        {
            // Store floats in list, in order to pass them to the graphics card as a single array
            List<float> verteicesAsFloat = new List<float>();

            List<uint> verteicesIndices = new List<uint>();

            // Running vertex count across all categories, which is also the next index value to
            // hand out.
            int totalIndex = 0;

            for (int x = 0; x < categories.Count; x++)
            {
                Category category = categories[x];
                if (category == null)
                {
                    continue;
                }
                // Each category's vertices are stored relative to its own bounding-box centre in
                // cm. DrawCategory translates by the same centre, so the stored numbers stay
                // small.
                Alvetro.Common.MGeometry.EVector3D centerInPoint = category.GetBoundingBox().Center;

                foreach (NMPointType point in category.points)
                {
                    var p = point.point.point;

                    //Use center as offset to enhance float precision
                    double pointX = p.x * 100 - centerInPoint.x;
                    double pointY = p.y * 100 - centerInPoint.y;
                    double pointZ = p.z * 100 - centerInPoint.z;

                    // Metres are scaled to cm and shifted by the centre before narrowing to float.
                    // Example: x = 500000.25 m with centre x = 50000000 cm is stored as 25.0 and
                    // kept exactly, while 50000025 as a float would be rounded to 50000024.
                    verteicesAsFloat.Add((float)pointX);
                    verteicesAsFloat.Add((float)pointY);
                    verteicesAsFloat.Add((float)pointZ);

                    // Points are drawn one at a time from their own index, so only that single
                    // index is stored on the item.
                    verteicesIndices.Add((uint)totalIndex);
                    point.pointsIndicesStartIndex = totalIndex;
                    totalIndex++;
                }

                foreach (NMPolylineType polyline in category.polylines)
                {
                    foreach (var item in polyline.parts)
                    {
                        List<EVector3D> points = item.m_vPoints;
                        int arraySize = points.Count;
                        // Indices for this part run from totalIndex to totalIndex+count-1. With
                        // two points before it, a 3-point part gets 2, 3 and 4.
                        uint[] indices = new uint[arraySize];

                        for (int i = 0; i < arraySize; i++)
                        {
                            indices[i] = (uint)(i + totalIndex);
                        }
                        totalIndex += arraySize;

                        for (int i = 0; i < arraySize; i++)
                        {
                            double pointX = points[i].x * 100 - centerInPoint.x;
                            double pointY = points[i].y * 100 - centerInPoint.y;
                            double pointZ = points[i].z * 100 - centerInPoint.z;


                            verteicesAsFloat.Add((float)pointX);
                            verteicesAsFloat.Add((float)pointY);
                            verteicesAsFloat.Add((float)pointZ);
                        }

                        // The start is recorded as the position in the index array. This equals
                        // the first vertex index, because every vertex adds exactly one index.
                        polyline.pointsIndicesStartIndex.Add(verteicesIndices.Count);
                        verteicesIndices.AddRange(indices);
                    }
                }

                // Polygon parts are packed exactly like polyline parts; whether a polygon is
                // outlined or filled is decided at draw time.
                foreach (NMPolygonFeature polygon in category.polygons)
                {
                    foreach (var item in polygon.parts)
                    {
                        List<EVector3D> points = item.m_vPoints;
                        int arraySize = points.Count;
                        uint[] indices = new uint[arraySize];

                        for (int i = 0; i < arraySize; i++)
                        {
                            indices[i] = (uint)(i + totalIndex);
                        }
                        totalIndex += arraySize;

                        for (int i = 0; i < arraySize; i++)
                        {
                            double pointX = points[i].x * 100 - centerInPoint.x;
                            double pointY = points[i].y * 100 - centerInPoint.y;
                            double pointZ = points[i].z * 100 - centerInPoint.z;


                            verteicesAsFloat.Add((float)pointX);
                            verteicesAsFloat.Add((float)pointY);
                            verteicesAsFloat.Add((float)pointZ);
                        }

                        polygon.pointsIndicesStartIndex.Add(verteicesIndices.Count);
                        verteicesIndices.AddRange(indices);
                    }
                }
            }
            // update refills the existing buffer ids. Otherwise new buffers are created and their
            // ids are written into vbo and ebo through the ref arguments.
            if (update)
            {
                eGl.UpdateVertexDataInGPU(vbo, verteicesAsFloat.ToArray(), BufferUsageHint.StaticDraw);
                eGl.UpdateElementDataInGPU(ebo, verteicesIndices.ToArray(), BufferUsageHint.StaticDraw);
            }
            else
            {
                eGl.StoreVertexDataInGPU(ref vbo, verteicesAsFloat.ToArray(), BufferUsageHint.StaticDraw);
                eGl.StoreElementDataInGPU(ref ebo, verteicesIndices.ToArray(), BufferUsageHint.StaticDraw);
            }


            // Marks the buffers current so DrawGL skips uploading until categorize or an edit sets
            // another state.
            gpuState = GPUstate.ready;
        }

        private void addPoint(EVector3D p_cm, byte[] rgba = null)
        {
            // Queues a point with an optional RGBA colour in the shared point painter.
            points.addPoint(p_cm.x, p_cm.y, p_cm.z, rgba);
        }

        /// <summary>
        /// Nothing is written here; file output goes through DoFileSave and saveAsShape.
        /// </summary>
        protected override void Save()
        {
        }


        /// <summary>
        /// An abstract class defined for the NMShapeFile to be used to contain shared functionalty between NMShapeItems and Category.
        /// Currently that is the color attribute and the ability to set the color of the this(NMPoint, NMPolyline or Category) without updating the parrents color attribute to be the same.
        /// </summary>
        public abstract class NMColoredShape : ENMSelectable
        {
            /// <summary>
            /// Backing field for the colour. It is serialized per object and set directly by
            /// SetColorWithoutUpdatingParentColor, and the color property reads and writes only
            /// this field.
            /// </summary>
            protected Color _color;
            public Color color { get { return _color; } set { _color = value; } }

            private string name = "";

            public NMColoredShape(Color color, string name = ""):base(name)
            {
                this.name = name;
                this._color = color;
            }
            /// <summary>
            /// Sets the color of category and all children to the color argument.
            /// </summary>
            /// <param name="c">The new color</param>
            public void SetColorWithoutUpdatingParentColor(Color c)
            {
                // Only this object changes, plus the items in its three lists when it is a
                // Category; the parent's colour is never recomputed here.
                _color = c;
                if (this is Category cat)
                {
                    foreach (NMPointType point in cat.points)
                    {
                        point.color = c;
                    }
                    foreach (NMPolylineType polyline in cat.polylines)
                    {
                        polyline.color = c;
                    }
                    foreach (NMPolygonFeature p in cat.polygons)
                    {
                        p.color = c;
                    }
                }
            }

            public override void Serialize(ESerializer ser)
            {
                // The key includes EModel.Id, so every item and category has its own colour entry
                // in the shared stream. The current colour is the default when the key is missing.
                ser.SerializeColor(ref _color, $"GeometryColor_{EModel.Id}", _color);
            }
            protected abstract void UpdateParentColor();

            public override Color GetTextColor()
            {
                return base.GetTextColor();
            }

            public override void GetTreeNodeInfo(TreeNodeInfo tni)
            {
                base.GetTreeNodeInfo(tni);
                // Shows the object's colour as a small swatch beside its tree node.
                tni.status_bulps.Add(new ColorWidget(this.color));
            }
        }

        /// <summary>
        /// An abstract class for all the different shape items. Currently NMPoint, NMPolyline and NMPolygon
        /// </summary>
        public abstract class NMShapeItem : NMColoredShape
        {
            /// <summary>
            /// Owning file. It supplies the attribute header, the description file, the label field
            /// and table updates.
            /// </summary>
            protected NMShapeFile parent;
            public Category parentCategory;
            /// <summary>
            /// Attribute record at the same index as the item; it stays null when the shape has
            /// fewer records than items.
            /// </summary>
            public dBase.Record attributes;
            /// <summary>
            /// Item bounds in cm. UpdateBoundingBox fills them, and Category bounds and
            /// MoveToGeometry read them.
            /// </summary>
            public EBoundingBox bbox_cm = new EBoundingBox();
            /// <summary>
            /// Index of the wrapped entry in shape.m_vItems, which is also its record index and the
            /// number MoveToGeometry matches against.
            /// </summary>
            public int index = -1;
            /// <summary>
            /// Calculates the bounding box in centimeter.
            /// </summary>
            /// <param name="scale ">Specifies the scale between the bounding box and the actual shapefile. default is 100 for conversion to cm</param>
            public abstract void UpdateBoundingBox(float scale = 100);
            /// <summary>
            /// Items start with the file's colour; colour resolution in wrapItem may then copy a
            /// colour from matching geometry.
            /// </summary>
            public NMShapeItem(string name, NMShapeFile parent, int index) : base(parent.color, name)
            {
                this.parent = parent;
                this.index = index;
            }

            /// <summary>
            /// Update the color of the parent element.
            /// </summary>
            protected override void UpdateParentColor()
            {
                // The parent, whether file or category, takes the most frequent colour among its
                // NMShapeItem children; a parent with no such children is left unchanged.
                ENMSelectable parrent = getParent<ENMSelectable>();
                if (parrent != null)
                {
                    List<NMColoredShape> childs = parrent.getChildsOfType(typeof(NMShapeItem)).ConvertAll(ins => (NMColoredShape)ins);
                    if (childs.Count > 0)
                    {
                        Color mostCommonColor = GetMostCommonColor(childs);

                        if (parrent is NMShapeFile valueNMShapeFile)
                        {
                            valueNMShapeFile.color = mostCommonColor;
                        }
                        else if (parrent is Category valueCategory)
                        {
                            valueCategory.color = mostCommonColor;
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the amount of points this shape has
            /// </summary>
            public abstract int getNumPoints();
            protected abstract int GetID();
            protected abstract string GetFeatureType();
            public void setAttributes(Record att) { this.attributes = att; }
            #region ENMSelectable

            /// <summary>
            /// Returns the context menu items
            /// </summary>
            public override void GetContextMenuItems(ToolStripItemCollection items)
            {
                base.GetContextMenuItems(items);
            }

            /// <summary>
            /// Context menu functionality for double clicks
            /// </summary>
            public override int OnContextMenuCommand(int nIndex)
            {
                nIndex = base.OnContextMenuCommand(nIndex);
                return nIndex;
            }

            /// <summary>
            /// Creates dynamic grid content for propertygrid display.
            /// </summary>
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                // Descriptions are re-read from descriptionFilePath on every grid build. Only
                // lines with exactly one ';' count, both sides are trimmed, and a later key
                // overrides an earlier one. Example: 'DEPTH ; Water depth' maps DEPTH to 'Water
                // depth'. A missing or empty path just leaves the dictionary empty.
                Dictionary<string, string> attributeDescriptions = new Dictionary<string, string>();
                // Using StreamReader to open and read the file
                try
                {
                    using (StreamReader reader = new StreamReader(this.parent.descriptionFilePath))
                    {
                        string line;
                        // Continue reading until the end of the file is reached
                        while ((line = reader.ReadLine()) != null)
                        {
                            String[] pair = line.Split(';');
                            if (pair.Length == 2)
                            {
                                string key = pair[0].Trim();
                                string value = pair[1].Trim();
                                attributeDescriptions[key] = value;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Handle potential exceptions, such as the file not being found
                    Console.WriteLine("An error occurred while reading the file: " + ex.Message);
                }

                // The shape type code is shown as the ID, and the type name is taken from it.
                dgc.add("Type", GetFeatureType()).setReadOnly().setDescription("Type of feature.");
                dgc.add("ID", GetID()).setReadOnly().setDescription("ID of this type in the shape file.");

                dgc.addCategory("View");
                dgc.addColor("Color", nameof(color), "Colour of this point/line.");

                dgc.addCategory("Attributes *.dbf");
                // With no record or an empty record, a single placeholder row is shown.
                if (attributes == null || attributes.fields == null || attributes.fields.Length == 0)
                {
                    dgc.add("<NO FIELDS>", "<NO FIELDS>").setReadOnly().setDescription("No attributes");
                }
                else
                {
                    // Rows follow the file's header fields, so a record shorter than the header
                    // shows <NO VALUE> for its trailing fields.
                    var dBaseFields = this.parent.shape.attributes.head.vFields;
                    for (int i = 0; i < dBaseFields.Count; i++)
                    {
                        var dBaseField = dBaseFields[i];
                        // The row caption is the dBase type character in quotes followed by the
                        // field name, for example 'C' NAME.
                        string fieldName = $"'{dBaseField.m_cType}' {dBaseField.m_sName}";

                        string value = "<NO VALUE>";
                        if (i < attributes.fields.Length)
                        {
                            value = attributes.fields[i];
                        }


                        // A field with no matching description gets a null description.
                        attributeDescriptions.TryGetValue(dBaseField.m_sName, out string description);

                        // Passes the record's own field array and the column, so an edit writes
                        // straight into the record.
                        var fileModifier = new AttributesFields { fields = attributes.fields, index = i, };
                        dgc.add(fieldName, value, OnAttributesFieldsValueChanged, fileModifier).setDescription(description);

                    }
                }

            }
            internal class AttributesFields
            {
                public string[] fields;
                public int index;
            }
            /// <summary>
            /// The edit replaces one entry in the record's field array, the same Record object
            /// shape.attributes holds, and then the open attributes table is rebuilt.
            /// </summary>
            private void OnAttributesFieldsValueChanged(string val, object obj)
            {
                if (obj is AttributesFields x)
                {
                    x.fields[x.index] = val;
                }

                parent.UpdateAttributesTableWindow();
            }
            public override void OnPropertyChanged(ref int index)
            {
                base.OnPropertyChanged(ref index);
                // Any property change on an item redraws every view.
                GlobalSingleton.updateAllViews();
            }

            public override String GetLabel()
            {
                // Get attributes from parent file
                if (attributes != null
                    && attributes.fields != null
                    && attributes.fields.Length != 0
                    && parent != null)
                {
                    // labelcat indexes the record's fields. A null or empty value falls back to
                    // the base label, as does an item with no attributes.
                    string attr = attributes.get(parent.labelcat);
                    return attr != null && !attr.Equals("") ? attr : base.GetLabel();
                }
                return base.GetLabel();
            }

            public override void drawTouchOverlays(GLParameters glp)
            {
                // The hover overlay is optional per view and needs a touch position.
                if (glp.StaticPar.DrawShapeOverlay == false) return;

                EVector3D v_cm = MouseTouchInfo.Position_cm;
                if (v_cm == null) return;

                HoverTextFormatter hf = new HoverTextFormatter();
                hf.add("Name", GetLabel());
                hf.addSeparator();
                // The touch position is in cm; multiplying by 0.01 gives metres for the unit
                // formatters.
                hf.add("Easting", EUtil.FormatWithXYUnit(v_cm.x * 0.01, true));
                hf.add("Northing", EUtil.FormatWithXYUnit(v_cm.y * 0.01, true));
                hf.add("Depth", EUtil.FormatWithZUnit(v_cm.z * 0.01));
                hf.addSeparator();
                GetHoverText(hf);
                // The text is drawn at the touch point relative to the camera target, matching how
                // geometry is positioned.
                EVector3D camTarget = glp.Camera.TargetENZ_cm;
                eGl.PushMatrix();
                eGl.glTranslate(v_cm.x - camTarget.x, v_cm.y - camTarget.y,
                    v_cm.z - camTarget.z);
                glp.DrawStringPost(hf.tostring(), -1, -1, true, true);

                eGl.PopMatrix();
            }

            private void GetHoverText(HoverTextFormatter hf)
            {
                // Lists every attribute as a name/value pair under the coordinates, taking names
                // from the header in the same column order. It stops when either the header or the
                // record is missing.
                List<dBase.dBaseField> fields = parent?.shape?.attributes?.head?.vFields;
                string[] att = attributes?.fields;
                if (fields == null || att == null) return;

                int n = att.Length;
                for (int i = 0; i < n; i++)
                {
                    string fName = fields[i].m_sName;
                    string value = att[i];
                    hf.add(fName, value);
                }
            } 
            #endregion
        }


        /// <summary>
        /// Abstract class containing all common properties and methods of NMPolylineType and NMPolygonFeature
        /// </summary>
        public abstract class NMPartsItem : NMShapeItem
        {
            /// <summary>
            /// Source parts item. Its parts and optional M values (vm) are the data behind the
            /// EPolyline3D parts.
            /// </summary>
            public ShapeFile.PartsItem partsItem;
            /// <summary>
            /// Cached label position in metres. It is computed on the first DrawLabel and reused
            /// afterwards, so moving points later does not move the label.
            /// </summary>
            protected EVector3D labelPoint;
            /// <summary>
            /// One EPolyline3D per part, holding points in metres.
            /// </summary>
            public List<EPolyline3D> parts = new List<EPolyline3D>();

            public NMPartsItem(string name, ShapeFile.PartsItem pi, NMShapeFile parent, int index) : base(name, parent, index)
            {
                partsItem = pi;
                setParts(pi.parts);
                // The node name starts as the feature type; wrapItem may replace it with a name
                // attribute.
                EModel.Name = GetFeatureType();
            }

            public abstract void DrawLabel(GLParameters Glp);
            /// <summary>
            /// Returns the id of the item
            /// </summary>
            protected override int GetID()
            {
                return partsItem.type;
            }
            /// <summary>
            /// Returns the name of the feature type
            /// </summary>
            protected override string GetFeatureType()
            {

                // Shape type codes map to names: 3/13/23 are Polyline, PolylineZ and PolylineM,
                // and 5/15/25 are Polygon, PolygonZ and PolygonM. Any other code shows '?'.
                if (partsItem.type == 3) return "Polyline";
                if (partsItem.type == 13) return "PolylineZ";
                if (partsItem.type == 23) return "PolylineM";

                if (partsItem.type == 5) return "Polygon";
                if (partsItem.type == 15) return "PolygonZ";
                if (partsItem.type == 25) return "PolygonM";
                return "?";

            }

            /// <summary>
            /// Returns the bounding box as an EBoundingBox
            /// </summary>
            public override EBoundingBox GetBoundingBox()
            {
                // Union of the parts' cm bounds, as kept by each EPolyline3D's draw root.
                EBoundingBox bb = new EBoundingBox();
                foreach (EPolyline3D item in parts)
                {
                    bb.Add(item.m_DrawRoot.m_bb_cm);
                }
                return bb;
            }
            /// <summary>
            /// Returns how many points are in all polyParts.
            /// </summary>
            public override int getNumPoints()
            {

                int c = 0;
                foreach (EPolyline3D item in parts)
                {
                    c += item.m_vPoints.Count;
                }
                return c;
            }
            /// <summary>
            /// Returns pcp info depending on the task type
            /// </summary>
            public override bool getPolylineCollection(PolylineCollectionParameters pcp)
            {

                // Capabilities: the item is editable and a boundary, and it counts as a single
                // line only when it has exactly one part.
                if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
                {
                    pcp.canApplyChanges = true;
                    pcp.isBoundary = true;
                    pcp.isSingleLine = parts.Count == 1;
                    return true;
                }

                if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
                {
                    // vm holds the M values for all parts back to back, so c tracks where the
                    // current part starts. Example: parts of 3 and 4 points take vm[0..2] and
                    // vm[3..6].
                    List<double> vm = partsItem.vm;
                    int c = 0;
                    for (int i = 0; i < parts.Count; i++)
                    {
                        string name = GetLabel();
                        // With several parts each line name gets a 1-based suffix, for example
                        // 'Road 1' and 'Road 2'.
                        if (parts.Count > 1)
                        {
                            name += " " + (i + 1).ToString();
                        }
                        EPolyline3D poly = parts[i];

                        PolylineCollectionParameters.PCLine l = pcp.addLine(this, name);
                        l.addPoints(poly.m_vPoints);

                        if (partsItem != null && partsItem.vm != null && partsItem.vm.Count > 0)
                        {
                            int numPointsInLine = poly.m_vPoints.Count;
                            l.addAttributeDouble("M").setValues(vm.GetRange(c, numPointsInLine));
                            c += numPointsInLine;

                        }
                    }
                    return true;
                }

                if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
                {
                    for (int i = 0; i < parts.Count; i++)
                    {
                        EPolyline3D poly = parts[i];
                        poly.SetPoints(pcp.getPoints());
                    }
                }


                return false;
            }

            #region ENMSelectable


            /// <summary>
            /// The Drawing method this item. Is where the colour and line width is set and updated.
            /// 
            /// The EPolylione3D is what holds the points and associated method for the actual drawing.
            /// </summary>
            public override void DrawGL(GLParameters Glp)
            {
                // Lines are widened by one when hovered and by one when selected; the saved line
                // state is restored by PopAttributes at the end.
                eGl.PushAttributes(eGl.AttributeMask.LineBit);

                float addWidth = 0;
                // Check if the parts is being hovered or clicked
                if (MouseTouchInfo.isMouseTouched(this)) addWidth++;
                if (IsSelected(this)) addWidth++;
                if (addWidth != 0) eGl.LineWidth(eGl.getLineWidth() + addWidth);

                NMShapeFile parentShape = getParent<NMShapeFile>();
                // An empty colour is filled from the file colour, or set to white when no parent
                // file is found.
                if (color.IsEmpty)
                {
                    if (parentShape == null)
                    {
                        color = Color.White;
                    }
                    else
                    {
                        SetColorWithoutUpdatingParentColor(parentShape.color);
                    }
                }
                if (parentShape.labelcat >= 0)
                {
                    DrawLabel(Glp);
                }
                // Draw the paths, they contain their own color and line width config and will always be drawn from the paths point of view.
                foreach (EPolyline3D item in parts)
                {
                    // Each part is given the item colour just before drawing, so colour changes
                    // show on the next frame.
                    item.SetColor(color);
                    item.DrawGL(Glp);
                }

                // Adds the M-value indicator for selected items that carry M values.
                indicateAttributeM(Glp);

                eGl.PopAttributes(); // Line_Bit

            }

            /// <summary>
            /// Returns the midpoint of a collection of EVector3D points.
            /// 
            /// It is calculated by creating acumalted distances for each point
            /// and taking the middle between the points around the half of the total distance.
            /// </summary>
            protected EVector3D GetPolylineMidpoint(List<EVector3D> midPart)
            {
                // calculateDal gives cumulative distances along the points. The label goes between
                // the vertex nearest half the total length and the next one. Example: distances 0,
                // 3, 10 give target 5 and closest value 3 at index 1, so the midpoint of the
                // PointAlongLine results for 1 and 2 is used.
                List<double> accumulatedDistances = Geometry.calculateDal(midPart);
                double targetValue = accumulatedDistances.Last() / 2;
                double closestValue = GetValueFromListWhichIsClosestToTargetValue(accumulatedDistances, targetValue);
                // IndexOf returns the first match, so repeated cumulative values from zero-length
                // segments pick the earliest index.
                int midIndex = accumulatedDistances.IndexOf(closestValue);

                EVector3D p1 = Geometry.PointAlongLine(midPart, midIndex);
                EVector3D p2 = Geometry.PointAlongLine(midPart, midIndex + 1);
                EVector3D middleOfLine = Geometry.GetMidpointBetweenTwo3dPoints(p1, p2);
                return middleOfLine;
            }

            private double GetValueFromListWhichIsClosestToTargetValue(IEnumerable<double> list, double target)
            {
                // With an empty list the result stays double.MaxValue. The strict comparison keeps
                // the first of several equally close values.
                double closest = double.MaxValue;
                double distanceToClosest = double.MaxValue;

                foreach (double value in list)
                {
                    double distance = Math.Abs(value - target);

                    if (distanceToClosest > distance)
                    {
                        distanceToClosest = distance;
                        closest = value;
                    }
                }

                return closest;
            }

            void indicateAttributeM(GLParameters glp)
            {
                // Slow procedure to find the 'M' for the selected point
                // Nothing is cached - for the moment we want to keep the code simple
                try
                {
                    // Runs only for selected items that carry M values. Any exception is
                    // swallowed, so drawing continues without the indicator.
                    if (partsItem == null || partsItem.vm == null || partsItem.vm.Count == 0) return;
                    if (!this.IsSelected(this)) return;

                    // The camera target serves as the query position, converted from cm to metres
                    // to match the part points; it is scaled back to cm for the touch tree.
                    EVector3D hit_pos = glp.Camera.TargetENZ_cm * 0.01;

                    double best = 1e300;

                    double best_m = 1e300;
                    int k = 0;
                    EVector3D best_v = null;

                    foreach (EPolyline3D poly in this.parts)
                    {
                        (poly.m_TouchTree as ETouchTree<EVector3D>).FindNearestAlong(hit_pos * 100, null, out int p, out double a, true);
                        // k counts the points in earlier parts, so k+p is the index of the segment
                        // start in the concatenated vm list.
                        int ik0 = k + p;        //ik0 is the starting index in partsItem.vm[k0]
                        int ik1 = ik0 + 1;
                        // Nearest location on segment p at fraction a, in metres.
                        EVector3D v = poly.m_vPoints[p] + (poly.m_vPoints[p + 1] - poly.m_vPoints[p]) * a;
                        double distanceToVertex = v.squaredHorizontalDistance(hit_pos); // Just a rough 2d measure

                        if (distanceToVertex < best)
                        {
                            best = distanceToVertex;
                            // M is interpolated linearly along the segment. Example: vm[ik0] = 10,
                            // vm[ik1] = 20 and a = 0.25 give M = 12.5. Only the part whose point
                            // is horizontally closest to the target is kept.
                            best_m = partsItem.vm[ik0] + a * (partsItem.vm[ik1] - partsItem.vm[ik0]);
                            best_v = v;
                        }

                        k += poly.m_vPoints.Count;
                    }

                    // 1e300 marks that nothing was found. When a match exists, a dashed line joins
                    // the target and the nearest point, the M value is printed at the middle of
                    // that line, and it is also posted as a message.
                    if (best_m != 1e300 && best_v != null)
                    {
                        EVector3D m2 = hit_pos * 100;
                        EVector3D p2 = best_v * 100;

                        eGl.PushAttributes(eGl.AttributeMask.LineBit);
                        eGl.LineStrippleAAAA();

                        eGl.BeginLines();
                        eGl.glVertex(m2 - glp.Camera.TargetENZ_cm);
                        eGl.glVertex(p2 - glp.Camera.TargetENZ_cm);
                        eGl.End();

                        eGl.PopAttributes();
                        eGl.PushMatrix();
                        eGl.glTranslate((m2 + p2) * 0.5 - glp.Camera.TargetENZ_cm);

                        glp.DrawStringPost("M=" + best_m.ToString("F3"), 1, 1);

                        eGl.PopMatrix();
                        glp.AddMessage(GetLabel() + " M = " + best_m.ToString());

                    }
                }

                catch (Exception) { }
            }
            public override TouchedObject GetMouseTouchPoint(GLParameters glp)
            {
                // The first part that reports a touch wins, which is not necessarily the nearest
                // part.
                foreach (EPolyline3D item in parts)
                {
                    EVector3D nearestPoint = item.TouchAlong(glp);
                    if (nearestPoint != null)
                    {
                        return new TouchedObject(nearestPoint, this);
                    }
                }

                return null;
            }

            public override void GetContextMenuItems(ToolStripItemCollection items)
            {
                base.GetContextMenuItems(items);
            }

            public override int OnContextMenuCommand(int nIndex)
            {
                nIndex = base.OnContextMenuCommand(nIndex);
                return nIndex;
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                base.GetDynamicGrid(dgc);

                dgc.addCategory("Geometry");

                dgc.add("Parts", parts.Count).setReadOnly().setDescription("Number of parts (loops) in this feature.");
                dgc.add("Points", getNumPoints()).setReadOnly().setDescription("Total number of points in all parts.");

                // Min - max-adding
                if (partsItem == null || partsItem.vm == null || partsItem.vm.Count == 0) return;
                // The start values lie far outside any real M, so expandm can narrow them to the
                // actual minimum and maximum.
                double minM = 1e300;
                double maxM = -1e300;
                partsItem.expandm(ref minM, ref maxM);

                dgc.addCategory("Linear Referencing");
                dgc.add("M Min", minM).setReadOnly().setDescription("");
                dgc.add("M Max", maxM).setReadOnly().setDescription("");
            }

            #endregion

            /// <summary>
            /// Sets the parts to be <see cref="EPolyline3D"/>'s
            /// </summary>
            /// <param name="parts"></param>
            protected void setParts(List<List<EVector3D>> parts)
            {
                // Replaces all parts; point markers are turned off so only the lines are drawn.
                this.parts = new List<EPolyline3D>();
                foreach (List<EVector3D> vv in parts)
                {
                    EPolyline3D c = new EPolyline3D();
                    c.m_bDrawPoints = false;
                    c.SetPoints(vv);
                    this.parts.Add(c);
                }
            }

            protected EVector3D GetPointInCentimeters(EVector3D vector3D)
            {
                return vector3D * 100;
            }
        }


        /// <summary>
        /// ShapeItem representing a polyline
        /// 
        /// If added label the midpoint of the middle part is used for drawing it.
        /// </summary>
        public class NMPolylineType : NMPartsItem
        {
            public NMPolylineType(string name, ShapeFile.PolylineType p, NMShapeFile parent, int index) : base(name, p, parent, index) { }

            /// <summary>
            /// Index-buffer start of each part in part order. StoreInfoInGPU writes it and
            /// DrawPolylines reads it by part position.
            /// </summary>
            public List<int> pointsIndicesStartIndex = new List<int>();

            public override void DrawLabel(GLParameters Glp)
            {
                if (parts.Count > 0)
                {
                    // The label sits on the middle part, parts.Count/2; with 3 parts that is part
                    // 1.
                    List<EVector3D> midPart = parts[parts.Count / 2].m_vPoints;

                    // The first call computes and caches labelPoint and draws it; later calls
                    // reuse the cached point.
                    if (labelPoint == null)
                    {
                        // Find polyline midpoint
                        if (midPart.Count > 1) labelPoint = GetPolylineMidpoint(midPart);
                        else if (midPart.Count == 1) labelPoint = midPart.First();

                        Glp.DrawStringClustered(GetPointInCentimeters(labelPoint), GetLabel);
                        return;
                    }

                    if (midPart.Count > 0)
                    {
                        Glp.DrawStringClustered(GetPointInCentimeters(labelPoint), GetLabel);
                    }
                }
            }

            public override void UpdateBoundingBox(float scale = 100)
            {
                // Rebuilt from the part points scaled from metres; the default scale of 100 gives
                // cm.
                bbox_cm.Reset();
                foreach (EPolyline3D poly in parts)
                {
                    foreach (EVector3D v_m in poly.m_vPoints)
                    {
                        bbox_cm.Add(v_m * scale);
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="NMShapeItem"/> to represent a polygon.
        /// 
        /// If added label the bounding box center is used when it lies inside the polygon, otherwise the midpoint of the middle part.
        /// </summary>
        public class NMPolygonFeature : NMPartsItem
        {
            public List<int> pointsIndicesStartIndex = new List<int>();
            public NMPolygonFeature(string name, ShapeFile.PolygonType p, NMShapeFile parent, int index) : base(name, p, parent, index) { }


            public override void DrawLabel(GLParameters Glp)
            {
                // One part: the bounding-box centre, divided by 100 back to metres, is used when
                // it lies inside the polygon. For shapes such as a C, where the centre falls
                // outside, the length midpoint of the outline is used instead.
                if (parts.Count == 1)
                {
                    List<EVector3D> drawPart = parts[parts.Count - 1].m_vPoints;
                    if (labelPoint == null)
                    {
                        // Find polyline midpoint
                        if (drawPart.Count > 1)
                        {
                            // Middle coordinate = boundingbox middle
                            EVector3D coordinate = GetBoundingBox().Center / 100;

                            // If coordinate middle is inside polygon - place text here
                            if (new EPolygon2D(drawPart).Contains(coordinate))
                            {
                                labelPoint = coordinate;
                            }
                            else
                            {
                                labelPoint = GetPolylineMidpoint(drawPart);
                            }
                        }
                        else if (drawPart.Count == 1) labelPoint = drawPart.First();

                        Glp.DrawStringClustered(GetPointInCentimeters(labelPoint), GetLabel);
                        return;
                    }

                    if (drawPart.Count > 0)
                    {
                        Glp.DrawStringClustered(GetPointInCentimeters(labelPoint), GetLabel);
                        return;
                    }
                }
                else if (parts.Count > 1)
                {
                    // Several parts: the centre is used if any part contains it. Otherwise the
                    // label goes on the length midpoint of the middle part.
                    if (labelPoint == null)
                    {
                        // Middle coordinate = boundingbox middle
                        EVector3D coordinate = GetBoundingBox().Center / 100;

                        // Check if coordinate middle is inside the parts polygon
                        foreach (var part in parts)
                        {
                            var polygon = new EPolygon2D(part.m_vPoints);
                            if (polygon.Contains(coordinate))
                            {
                                labelPoint = coordinate;
                            }
                        }

                        // Default middle value of parts list
                        if (labelPoint == null)
                        {
                            List<EVector3D> drawPart = parts[parts.Count / 2].m_vPoints;
                            labelPoint = GetPolylineMidpoint(drawPart);
                        }

                    }
                    Glp.DrawStringClustered(GetPointInCentimeters(labelPoint), GetLabel);
                    return;
                }
            }

            public override void UpdateBoundingBox(float scale = 100)
            {
                // Bounds come from every part point scaled by the given factor, which is cm at the
                // default of 100.
                bbox_cm.Reset();
                foreach (EPolyline3D poly in parts)
                {
                    foreach (EVector3D v_m in poly.m_vPoints)
                    {
                        bbox_cm.Add(v_m * scale);
                    }
                }
            }
        }

        /// <summary>
        /// Defines a point to be drawn on an map. Uses shapefile.PointType to get points.
        /// </summary>
        public class NMPointType : NMShapeItem
        {
            /// <summary>
            /// Index of this point's single vertex in the shared buffers, set by StoreInfoInGPU.
            /// </summary>
            public int pointsIndicesStartIndex;
            public ShapeFile.PointType point;
            public NMPointType(string name, ShapeFile.PointType p, NMShapeFile parent, int index) : base(name, parent, index)
            {
                point = p;
                EModel.Name = GetFeatureType();
            }

            protected override int GetID()
            {
                return point.type;
            }

            protected override string GetFeatureType()
            {
                // Codes 1, 11 and 21 are named Point, PointZ and PointM; any other code shows '?'.
                if (point.type == 1) return "Point";
                if (point.type == 11) return "PointZ";
                if (point.type == 21) return "PointM";
                return "?";
            }

            public override void DrawGL(GLParameters Glp)
            {
                EVector3D vector = getp_cm();

                NMShapeFile parentShape = getParent<NMShapeFile>();
                // An empty colour is taken from the file colour before use.
                if (color.Equals(Color.Empty))
                {
                    SetColorWithoutUpdatingParentColor(parentShape.color);
                }
                if (parentShape.labelcat >= 0)
                {
                    Glp.DrawStringClustered(vector, GetLabel);
                }


                // The colour is passed as R, G, B, A bytes together with the cm position to the
                // file's point painter.
                Byte[] rgba = { color.R, color.G, color.B, color.A };

                parentShape.addPoint(vector, rgba);
            }

            public EVector3D getp_cm()
            {
                // Shape coordinates are in metres; every draw and touch path uses this cm copy.
                return new EVector3D(point.point.x * 100, point.point.y * 100, point.point.z * 100);
            }

            /// <summary>
            /// Returns the bounding box of this item. Is called when validating if the NMShapeItem can be drawn.
            /// </summary>
            /// <returns></returns>
            public override EBoundingBox GetBoundingBox()
            {
                EBoundingBox bb = new EBoundingBox();
                bb.Add(getp_cm());
                return bb;
            }

            /// <summary>
            /// Enables the shape item to be touched by the mouse using spheres.
            /// </summary>
            public override TouchedObject GetMouseTouchPoint(GLParameters glp)
            {
                EVector3D m_position = getp_cm();
                // The touch radius is 4 pixels turned into cm at the point. Comparing squared
                // distance to the mouse ray with the squared radius avoids a square root.
                double screen_size = glp.Camera.LogicSize_cm(4, m_position);

                if (m_position.SquaredDistanceToLine(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection) > screen_size * screen_size)
                    return null;

                return new TouchedObject(m_position, this);
            }

            public override int getNumPoints()
            {
                return 1;
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                base.GetDynamicGrid(dgc);

                dgc.addCategory("Geometry");
                dgc.add("E", point.point.x).setReadOnly().setDescription("Easting");
                dgc.add("N", point.point.y).setReadOnly().setDescription("Northing");

                // PointZ
                if (point.type == 11)
                {
                    // Depth is shown only for type 11, PointZ.
                    dgc.add("Z", point.point.z).setReadOnly().setDescription("Depth");
                }
            }


            public override bool getPolylineCollection(PolylineCollectionParameters pcp)
            {
                // Points report that they cannot apply changes, yet still return true for every
                // task. On applyChanges they take the first point returned.
                if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
                {
                    pcp.canApplyChanges = false;
                }
                else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
                {
                    PolylineCollectionParameters.PCLine l = pcp.addLine(this, GetLabel());
                    l.addPoint(point.point);
                }
                else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
                {
                    List<EVector3D> p = pcp.getPoints();
                    point.point = p[0];
                }

                return true;
            }

            public override void UpdateBoundingBox(float scale = 100)
            {
                bbox_cm.Reset();
                bbox_cm.Add(point.point * scale);
            }
        }

        /// <summary>
        /// Object factory handing out the existing children in order during deserialization
        /// </summary>
        class objfac : IObjectFactory 
        {
            /// <summary>
            /// Next child to hand out. The counter only moves forward, and once all children are
            /// used the factory returns null.
            /// </summary>
            int i = 0;
            ArrayList m_Children;
            public objfac(ArrayList m_Children) { this.m_Children = m_Children; }
            public ESerializable CreateSerializable(string sTypeName, string guid)
            {
                if (i >= this.m_Children.Count) return null;
                return m_Children[i++] as ESerializable;
            }
        }

        /// <summary>
        /// Groups items that share an attribute value, or all items in the default case, and draws
        /// them from the file's shared buffers. Items are kept in three typed lists, and colour,
        /// bounds, touch, saving and serialization all walk those lists in the same order.
        /// </summary>
        public class Category : NMColoredShape
        {
            protected override void UpdateParentColor()
            {
                // Only a file parent is updated; it takes the most common colour among its
                // Category children.
                ENMSelectable parent = getParent<ENMSelectable>();

                if (parent is NMShapeFile fileParent)
                {
                    SetColorToMostCommonCategoryColor(parent, ref fileParent.color);
                }
            }

            /// <summary>
            ///  Lists containing all the children of each category. Abstraction of {@link ENMSelectable} to make color changes available to the children.
            /// </summary>
            public List<NMPointType> points = new List<NMPointType>();
            /// <summary>
            /// Polylines and polygons of this category; AddChildInfo appends here and categorize
            /// fills them.
            /// </summary>
            public List<NMPolylineType> polylines = new List<NMPolylineType>();
            public List<NMPolygonFeature> polygons = new List<NMPolygonFeature>();
            /// <summary>
            /// Union of item bounds in cm. DrawCategory uses it for clipping, size culling and the
            /// draw offset.
            /// </summary>
            public EBoundingBox bbox_cm = new EBoundingBox();
            /// <summary>
            /// Offset the vertices were stored against. DrawCategory sets it from bbox_cm.Center
            /// before translating.
            /// </summary>
            public EVector3D drawCenter_cm = new EVector3D();


            // This feature is off by default as it has not been properly been taken into use.
            public bool? fillPolygon = false;

            /// <summary>
            /// Sets the parent color to the defined color and generates a bounding box.
            /// </summary>
            /// <param name="name"></param>
            /// <param name="parentColor"></param>
            public Category(string name, Color parentColor) : base(parentColor, name)
            {
                this._color = parentColor;
                this.bbox_cm = new EBoundingBox();
            }

            /// <summary>
            /// Saves the category geometry as a shapefile.
            /// </summary>
            /// <param name="fn"></param>
            /// <returns></returns>
            public override bool saveAsShape(string fn)
            {
                if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out SimpleGeodesy gc))
                {
                    return false;
                }

                // Field names come from the parent file's attribute header. Without one an error
                // is shown and nothing is saved.
                string[] header = (m_Parent as NMShapeFile)?.shape?.attributes?.head?.getFieldNames();
                if (header == null)
                {
                    EMessageBox.ShowError("Failed to save shape file", "Save Shape File");
                    return false;
                }

                // Points, polygons and polylines are each written through a new ShapeFile to the
                // path fn, in that order.
                if (points.Count > 0)
                {
                    SavePointsAsShape(fn, header, gc);
                }
                if (polygons.Count > 0)
                {
                    SavePolgonsAsShape(fn, header, gc);
                }
                if (polylines.Count > 0)
                {
                    SavePolylinesAsShape(fn, header, gc);
                }

                EUtil.showFileReadyMessage(fn, "File successfully saved", true, true);
                return true;
            }

            private void SavePolylinesAsShape(string fn, string[] header, SimpleGeodesy gc)
            {
                ShapeFile shapeItem = new ShapeFile();
                foreach (var item in polylines)
                {
                    shapeItem.m_vItems.Add(item.partsItem);
                    // Attributes are copied by position, pairing field i with header name i.
                    for (int i = 0; i < item.attributes.fields.Length; i++)
                    {
                        shapeItem.setAttribute(shapeItem.m_vItems.Count - 1, header[i], item.attributes.fields[i]);
                    }

                }
                shapeItem.save(fn, gc);
            }
            private void SavePolgonsAsShape(string fn, string[] header, SimpleGeodesy gc)
            {
                ShapeFile shapeItem = new ShapeFile();
                foreach (var item in polygons)
                {
                    shapeItem.m_vItems.Add(item.partsItem);
                    for (int i = 0; i < item.attributes.fields.Length; i++)
                    {
                        shapeItem.setAttribute(shapeItem.m_vItems.Count - 1, header[i], item.attributes.fields[i]);
                    }
                }
                shapeItem.save(fn, gc);
            }
            private void SavePointsAsShape(string fn, string[] header, SimpleGeodesy gc)
            {
                ShapeFile shapeItem = new ShapeFile();
                foreach (var item in points)
                {
                    shapeItem.m_vItems.Add(item.point);
                    for (int i = 0; i < item.attributes.fields.Length; i++)
                    {
                        shapeItem.setAttribute(shapeItem.m_vItems.Count - 1, header[i], item.attributes.fields[i]);
                    }

                }
                shapeItem.save(fn, gc);
            }
            #region ENMSelectable

            /// <summary>
            /// Attempts to find the closest item to the mouse touch. Finds all points, lines and polygons in the category and sees if 
            /// one of them fits the criteria. If it is a point it searches in first and then tries the lines and then the polygons.
            /// 
            /// Returns the point found, or null if not found.
            /// </summary>
            /// <param name="glp"></param>
            /// <returns></returns>
            public override TouchedObject GetMouseTouchPoint(GLParameters glp)
            {
                // Points take precedence over polylines, and polylines over polygons; the first
                // hit in list order is returned.
                foreach (NMPointType point in points)
                {
                    TouchedObject touchedObject = point.GetMouseTouchPoint(glp);
                    if (touchedObject != null)
                    {
                        return touchedObject;
                    }
                }
                foreach (NMPolylineType polyline in polylines)
                {
                    TouchedObject touchedObject = polyline.GetMouseTouchPoint(glp);
                    if (touchedObject != null)
                    {
                        return touchedObject;
                    }
                }
                foreach (NMPolygonFeature polygon in polygons)

                {
                    TouchedObject touchedObject = polygon.GetMouseTouchPoint(glp);
                    if (touchedObject != null)
                    {
                        return touchedObject;
                    }
                }

                return null;
            }

            /// <summary>
            /// Return the bounding box of the category
            /// </summary>
            public override EBoundingBox GetBoundingBox()
            {
                return bbox_cm;
            }

            /// <summary>
            /// Update the bounding box of the for points, polylines and polygons.
            /// Then update this bounding box to be the sum of all the childrens bounding boxes.
            /// </summary>
            /// <param name="scale ">Specifies the scale between the bounding box and the actual shapefile. default is 100 for conversion to cm</param>
            public void UpdateBoundingBox(float scale = 100)
            {
                // Each item's own bounds are refreshed first, so moved points are included in the
                // union.
                bbox_cm.Reset();
                foreach (NMPointType point in this.points)
                {
                    point.UpdateBoundingBox(scale);
                    bbox_cm.Add(point.bbox_cm);
                }
                foreach (NMPolylineType polyline in this.polylines)
                {
                    polyline.UpdateBoundingBox(scale);
                    bbox_cm.Add(polyline.bbox_cm);

                }
                foreach (NMPolygonFeature p in this.polygons)
                {
                    p.UpdateBoundingBox(scale);
                    bbox_cm.Add(p.bbox_cm);

                }
            }

            /// <summary>
            /// Get the Polyline Collection depending on the task the Pcp should accomplish.
            /// Can check if polygon is closed, can get the polylines of each type in the category or be used to apply changes.
            /// </summary>
            public override bool getPolylineCollection(PolylineCollectionParameters pcp)
            {


                // Capabilities: a single line only when the category holds exactly one polyline or
                // one polygon, no points, and that item has one part. Example: one polygon with
                // two rings is not a single line.
                if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
                {
                    pcp.canApplyChanges = true;
                    pcp.isBoundary = true;
                    // If one polyline is shown or one polygon is shown it is a single boundary.
                    bool isSingleLine = (this.polylines.Count == 1 && this.polygons.Count == 0) ||
                                        (this.polylines.Count == 0 && this.polygons.Count == 1);
                    // Points make the category not a single line
                    isSingleLine &= this.points.Count == 0;
                    if (isSingleLine)
                    {
                        if (polylines.Count == 1)
                        {
                            isSingleLine &= polylines[0].parts.Count == 1;
                        }
                        else if (polygons.Count == 1)
                        {
                            isSingleLine &= polygons[0].parts.Count == 1;
                        }
                    }

                    pcp.isSingleLine = isSingleLine;
                    return true;
                }

                if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
                {
                    getPolylineCollectionFromGeometries(pcp);
                    return true;
                }
                if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
                {
                    // After edits, the file's buffers are refilled on the next draw and the bounds
                    // are rebuilt for the moved points.
                    getPolylineCollectionFromGeometries(pcp);
                    (m_Parent as NMShapeFile).gpuState = GPUstate.update;
                    UpdateBoundingBox(); // Points has been moved, bounding box must be updated.
                }

                return false;
            }
            /// <summary>
            /// Applies the pcp technique to each geometry in the category.
            /// </summary>
            /// <param name="pcp"></param>
            private void getPolylineCollectionFromGeometries(PolylineCollectionParameters pcp)
            {
                foreach (NMPointType point in points)
                {
                    point.getPolylineCollection(pcp);
                }
                foreach (NMPolylineType polyline in polylines)
                {
                    polyline.getPolylineCollection(pcp);
                }
                foreach (NMPolygonFeature polygon in polygons)
                {
                    polygon.getPolylineCollection(pcp);
                }
            }

            /// <summary>
            /// Draws the points, polylines and polygons of the category from the GPU buffers.
            /// 
            /// Polygons are "filled up" if the FillPolgon 
            /// option is selected.
            /// </summary>
            /// <param name="Glp"></param>
            /// <param name="renderedEntities"></param>
            public void DrawCategory(GLParameters Glp, ref int renderedEntities)
            {
                // Skips drawing when the bounds are invalid or the box lies fully outside the
                // view.
                if (!bbox_cm.IsValid) return;
                if (Glp.Camera.CalculateClipCode(bbox_cm) == ECamera.ClipCode.Outside) return;

                NMShapeFile parentShapeFile = (m_Parent as NMShapeFile);

                // w is the longest box edge in screen pixels. A value of 0 is raised to 1.1, so it
                // still passes the 0.1 px threshold used at close range.
                double w = Glp.Camera.ScreenSize_px(bbox_cm.LongestEdge(), bbox_cm.Center);
                if (w == 0)
                {
                    w += 1.1;   // out of sight
                }

                // The required size grows with camera distance: 2e7 cm needs 2 px, and anything
                // below 1 is set to 0.1. A smaller category returns early and leaves
                // renderedEntities unchanged.
                parentShapeFile.requiredPixels = Glp.Camera.CameraDistance_cm * cameraDistanceScale;
                if (parentShapeFile.requiredPixels < 1)
                {
                    parentShapeFile.requiredPixels = 0.1;
                }
                if (w < parentShapeFile.requiredPixels) return;

                EVector3D camTarget = Glp.Camera.TargetENZ_cm;
                drawCenter_cm = bbox_cm.Center;
                eGl.PushMatrix();
                // Vertices were stored relative to the category centre, so translating by centre
                // minus camera target puts them back at their world position in camera-relative
                // space.
                eGl.glTranslate(drawCenter_cm - camTarget);
                // Every category binds the same file buffers and draws only its own index ranges
                // from them.
                eGl.PushAttributes(eGl.AttributeMask.CurrentBit, eGl.AttributeMask.LineBit);
                Glp.glColor(this._color);

                // Bind buffers
                eGl.BindVBO_Float(parentShapeFile.vbo);
                eGl.BindEBO(parentShapeFile.ebo);

                // Draw points separately
                if (points.Count > 0)
                {
                    DrawPoints(ref renderedEntities);
                }
                if (polylines.Count > 0)
                {
                    DrawPolylines(ref renderedEntities);
                }
                // A null fillPolygon skips polygons; true fills them and false draws outlines.
                if (polygons.Count > 0 && fillPolygon.HasValue)
                {
                    if (fillPolygon == true)
                    {
                        DrawPolygons(ref renderedEntities, true);
                    }
                    else
                    {
                        DrawPolygons(ref renderedEntities, false);
                    }
                }

                // Unbinds the buffers before the attribute and matrix state is restored.
                ResetBindings();

                eGl.PopAttributes(); // Current_Bit, Line_Bit
                eGl.PopMatrix();
            }

            private void DrawPolygons(ref int renderedEntities, bool fillPolygon)
            {
                // Width is the current line width, plus one if this category is selected, plus one
                // if the polygon is hovered.
                float lineWidth = eGl.getLineWidth();
                // Generic addition to linewidth to always be added.
                float addWidth = 0;
                // Check if the parts is being hovered or clicked
                if (IsSelected(this)) addWidth++;
                foreach (NMPolygonFeature polygon in polygons)
                {

                    float addWidthPerPoint = 0;
                    eGl.glColor(polygon.color);

                    // Increase line size if the drawable is hovered with link select tool
                    if (MouseTouchInfo.isMouseTouched(polygon)) addWidthPerPoint++;

                    // Polygon parts is just a collection of points and the way they are rendered.
                    List<EPolyline3D> parts = polygon.parts;

                    for (int i = 0; i < parts.Count; i++)
                    {
                        EPolyline3D part = parts[i];
                        // Start offset of part i in the index buffer; parts and offsets line up by
                        // position.
                        int index = polygon.pointsIndicesStartIndex[i];
                        int arraySize = part.m_vPoints.Count;

                        eGl.DrawPolygon(arraySize, index, lineWidth + addWidth + addWidthPerPoint, fillPolygon);

                        renderedEntities++;
                    }


                }
            }
            private void DrawPolylines(ref int renderedEntities)
            {
                float lineWidth = eGl.getLineWidth();
                // Generic addition to linewidth to always be added.
                float addWidth = 0;
                // Check if the parts is being hovered or clicked
                if (IsSelected(this)) addWidth++;
                foreach (NMPolylineType polyline in polylines)
                {

                    float addWidthPerPoint = 0;
                    eGl.glColor(polyline.color);

                    // Increase line size if the drawable is hovered with link select tool
                    if (MouseTouchInfo.isMouseTouched(polyline)) addWidthPerPoint++;


                    // Polyline parts is just a collection of points and the way they are rendered.
                    List<EPolyline3D> parts = polyline.parts;

                    for (int i = 0; i < parts.Count; i++)
                    {
                        EPolyline3D part = parts[i];
                        // Same offset lookup as for polygons; each part is drawn as an open line
                        // strip of its point count.
                        int index = polyline.pointsIndicesStartIndex[i];
                        int arraySize = part.m_vPoints.Count;

                        eGl.DrawLineStrip(arraySize, index, lineWidth + addWidth + addWidthPerPoint, false);

                        renderedEntities++;
                    }
                }
            }
            private void DrawPoints(ref int renderedEntities)
            {

                // Points are 4 px, plus 1 if the category is selected and plus 1 if the point is
                // hovered, so at most 6 px.
                float pointWidth = 4;

                // Generic addition to point width to always be added.
                float addWidth = 0;
                // Check if the parts is being hovered or clicked
                if (IsSelected(this)) addWidth++;

                for (int x = 0; x < points.Count; x++)
                {
                    float addWidthPerPoint = 0;

                    NMPointType item = points[x];
                    eGl.glColor(item.color);

                    // Check if the parts is being hovered or clicked
                    if (MouseTouchInfo.isMouseTouched(item)) addWidthPerPoint++;

                    float width = pointWidth + addWidth + addWidthPerPoint;
                    // Draws one index starting at the point's own slot.
                    eGl.DrawPoints(1, item.pointsIndicesStartIndex, width);

                    renderedEntities++;
                }
            }


            private void ResetBindings()
            {
                eGl.ResetVBO_EBO_Bindings();
            }

            /// <summary>
            /// Returns the dynamic grid content for this category.
            /// Also sets the color of the children to be this color.
            /// </summary>
            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                base.GetDynamicGrid(dgc);

                dgc.addCategory("View");
                // Lag en property for color
                dgc.addColor("Color", nameof(color), "Changing this colour will change the colour of all nested points or lines.");
                // The Fill option is offered only when fillPolygon is not null.
                if (fillPolygon != null)
                {
                    dgc.addBool("Fill", $"{nameof(fillPolygon)}", "Define if polygon should be filled up or not");
                }


                // Any grid change pushes the category colour to all of its items.
                dgc.onPropertyChanged += SetTheColorOfEachChildToTheParentColorValue;
            }

            private void SetTheColorOfEachChildToTheParentColorValue(ref int index, dynamicEntry entry)
            {
                foreach (NMPointType child in points)
                {
                    child.SetColorWithoutUpdatingParentColor(color);
                }
                foreach (NMPolylineType child in polylines)
                {
                    child.SetColorWithoutUpdatingParentColor(color);
                }
                foreach (NMPolygonFeature child in polygons)
                {
                    child.SetColorWithoutUpdatingParentColor(color);
                }

            }

            #endregion

            /// <summary>
            /// Adds the shape item to the lists of this category
            /// </summary>
            public void AddChildInfo(NMPointType shapeItem)
            {
                points.Add(shapeItem);
            }
            public void AddChildInfo(NMPolylineType shapeItem)
            {
                polylines.Add(shapeItem);
            }
            public void AddChildInfo(NMPolygonFeature shapeItem)
            {
                polygons.Add(shapeItem);
            }
            public override void GetTreeNodeInfo(TreeNodeInfo tni)
            {
                base.GetTreeNodeInfo(tni);
                // The tree shows the number of items across all three lists.
                int amount = points.Count + polylines.Count + polygons.Count;
                tni.sequenceMessage = amount.ToString();
            }
            /// <summary>
            /// Serialize all the points, polylines and polygons. This gets all the attribute for each item.
            /// </summary>
            public override void Serialize(ESerializer ser)
            {
                // Base writes the category colour, then each item's colour follows in list order
                // under its own Id-based key.
                base.Serialize(ser);
                foreach (NMPointType item in points)
                {
                    item.Serialize(ser);
                }
                foreach (NMPolylineType item in polylines)
                {
                    item.Serialize(ser);
                }
                foreach (NMPolygonFeature item in polygons)
                {
                    item.Serialize(ser);
                }
            }
        }

        public override string GetFileExtension()
        {
            return NaviModel.ProjectTree.ShapeManager.fileExtension;
        }
        protected override string GetSaveFolderName()
        {
            return NaviModel.ProjectTree.ShapeManager.savefolder;
        }
        protected override bool DoFileSave(string absolutePath)
        {
            bool b = true;

            // Export needs the ExportShp program feature, a geodesy, a path and a loaded shape; if
            // any is missing the method returns false.
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShp)) return false;

            if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out SimpleGeodesy gc))
            {
                return false;
            }

            if (absolutePath == null || shape == null)
            {
                return false;
            }
            return b & shape.save(absolutePath, gc);
        }

        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // Capabilities come from the first child's type when that child is a shape item;
            // changes can always be applied.
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                if (m_Children.Count > 0)
                {
                    NMShapeItem si = m_Children[0] as NMShapeItem;
                    if (si != null)
                    {
                        pcp.isSingleLine = si is NMPolylineType;
                        pcp.isBoundary = si is NMPolygonFeature;
                    }
                }
                pcp.canApplyChanges = true;
                return true;
            }

            if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                foreach (NMShapeFile.Category category in this.categories)
                {
                    category.getPolylineCollection(pcp);
                }

                return true;
            }
            // Edits go to every category, and the buffers are marked for refill on the next draw.
            if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
            {
                foreach (NMShapeFile.Category category in categories)
                {
                    category.getPolylineCollection(pcp);
                }
                this.gpuState = GPUstate.update;
                return true;
            }
            return false;
        }

        private void getCategories(ToolStripItemCollection items, Action<int> click)
        {
            int i = 0;
            // Entry 0 is 'Default', and field j becomes entry j+1 with its name and the count of
            // distinct values, for example 'TYPE (4)'. The Tag carries that number to the click
            // action.
            var item = items.Add("Default");
            item.Tag = i++;
            SubscribeClickAction(click, item);
            for (int j = 0; j < this.shape.attributes.head.vFields.Count; j++)
            {
                List<string> vv = getFieldValues(j);
                var catItem = items.Add(this.shape.attributes.head.vFields[j].m_sName + " (" + vv.Count + ")");
                catItem.Tag = i++;
                SubscribeClickAction(click, catItem);
            }
        }

        private void SubscribeClickAction(Action<int> click, ToolStripItem tsi)
        {
            tsi.Click += (sender, e) =>
            {
                // The clicked item's Tag, not its position, decides which action runs.
                int j = (int)((ToolStripItem)sender).Tag;
                click(j);
            };
        }

        /// <summary>
        /// Denne metoden legger til tilgjenglig meny
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);

            // The Categorize and Label by submenus exist only when the shape has attributes;
            // OnContextMenuCommand skips their indexes under the same condition.
            if (shape != null && shape.attributes != null)
            {
                ToolStripMenuItem mi = (ToolStripMenuItem)items.Add("Categorize");
                getCategories(mi.DropDownItems, this.categorize);

                ToolStripMenuItem mil = (ToolStripMenuItem)items.Add("Label by");
                getCategories(mil.DropDownItems, this.labelby);

                items.Add(new ToolStripSeparator());
            }

            // The order of these entries must match the order of the checks in
            // OnContextMenuCommand.
            items.Add("View Attributes Table...");
            items.Add("Load Attributes...");
            items.Add("Save Attributes...");
            items.Add("Help in Attributes...");
            items.Add("Export Attributes...");
            items.Add(new ToolStripSeparator());
            items.Add("Attach Description...");
            items.Add("Add new Attribute...");
            items.Add("Delete existing Attribute...");
        }
        private void onDeleteExistingAttribute()
        {
            string[] fields = shape.attributes.head.getFieldNames();

            var m = new DeleteAttributeForm(fields);
            AutoForm af = new AutoForm(m, "Delete Attribute", 300, false, null, null, 600);
            if (!af.ShowDialog(GlobalSingleton.currentMapView.ParentForm))
            {
                return;
            }

            // selected holds one flag per field name, in header order.
            List<bool> willBeDeleted = m.selected;

            List<int> fieldIndexesToRemove = new List<int>();
            for (int i = 0; i < willBeDeleted.Count; i++)
            {
                if (willBeDeleted[i])
                {
                    fieldIndexesToRemove.Add(i);
                }
            }

            // The kept names stay in their original order. Example: with fields A, B, C and B
            // checked, A and C remain and column 1 is removed from every record.
            string[] fields_temp = new string[fields.Length - fieldIndexesToRemove.Count];
            //Update shape file header fields.
            int counter = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                if (!fieldIndexesToRemove.Contains(i))
                {
                    fields_temp[counter] = fields[i];
                    counter++;
                }
            }
            shape.attributes.head.setFields(fields_temp);

            //Update shape file records.
            foreach (Record shapeItemRecord in shape.attributes.records)
            {
                // Every record drops the same column indexes, so records stay aligned with the new
                // header.
                shapeItemRecord.remove(fieldIndexesToRemove);
            }
        }
        private class DeleteAttributeForm : AutoForm.Host
        {
            string[] fieldNames;
            public List<bool> selected = new List<bool>();
            public DeleteAttributeForm(string[] fieldNames)
            {
                this.fieldNames = fieldNames;
                foreach (var item in this.fieldNames)
                {
                    // All boxes start unchecked.
                    selected.Add(false);
                }
            }
            public void ExposeGui(AutoControl.Handler v)
            {
                v.CheckBoxes("Select Attributes", ref selected, fieldNames.ToList());
            }
        }

        internal class ShapeFileAttributeInfo
        {
            public string Name = "New Attribute";
            public string Value = "";
        }
        internal class NewShapeFileAttributeForm : AutoForm.Host
        {
            public ShapeFileAttributeInfo sfai = new ShapeFileAttributeInfo();
            public void ExposeGui(AutoControl.Handler v)
            {
                v.String("Attribute Name", ref sfai.Name, sfai.Name == null ? "ERROR" : null);
                v.String("Attribute Value", ref sfai.Value, sfai.Value == null ? "ERROR" : null);
            }
        }
        private void onAddNewAttribute()
        {
            NewShapeFileAttributeForm form = AutoForm.getFromUser<NewShapeFileAttributeForm>("Enter new attribute's name for " + EModel.Name);
            if (form == null) return;
            var info = form.sfai;
            string attributeName = info.Name;
            string initialValue = info.Value;

            //check if attribute is already present.
            string[] fields = shape.attributes.head.getFieldNames();
            // Names are compared exactly, so a name that differs only in case is added as a new
            // field.
            if (fields.Contains(attributeName))
            {
                EMessageBox.ShowError("Attribute '" + attributeName + "' is already existed", "Add New Attribute");
                return;
            }

            //Update shape file header fields.
            var updatedFields = fields.Append(attributeName).ToArray();
            shape.attributes.head.setFields(updatedFields);

            // The new field is last, and every record gets the initial value at that index.
            var newIdx = updatedFields.Length - 1;
            //Update shape file records.
            foreach (Record shapeItemRecord in shape.attributes.records)
            {
                shapeItemRecord.set(newIdx, initialValue);
            }

            UpdateAttributesTableWindow();
        }

        private void onAttachDescription()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The chosen path is only stored; items read it the next time their grid is built.
                this.descriptionFilePath = openFileDialog.FileName;
            }
        }

        private void labelby(int i)
        {
            //labeling by field i 
            int k = i - 1;
            // Tag 0 ('Default') leaves the label field unchanged; tag n labels by field n-1 and
            // refreshes every item so labels update.
            if (k < 0) return;
            labelcat = k;
            foreach (Category category in categories)
            {
                foreach (NMPointType item in category.points)
                {
                    item.Refresh();
                }
                foreach (NMPolylineType item in category.polylines)
                {
                    item.Refresh();
                }
                foreach (NMPolygonFeature item in category.polygons)
                {
                    item.Refresh();
                }
            }
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (shape != null && shape.attributes != null)
            {
                // Both submenus count as one slot each before the plain entries.
                nIndex--;//One for field menu
                nIndex--;//One for label by menu
            }
            // Each test decrements nIndex, so slot 0 opens the table, 1 loads, 2 saves, and so on
            // in menu order. What remains is returned for later handlers.
            if (nIndex-- == 0) onViewAttributesTable();
            if (nIndex-- == 0) onLoadAttributes();
            if (nIndex-- == 0) onSaveAttributes();
            if (nIndex-- == 0) onHelpInAttributes();
            if (nIndex-- == 0) onExportAttributes();
            if (nIndex-- == 0) onAttachDescription();
            if (nIndex-- == 0) onAddNewAttribute();
            if (nIndex-- == 0) onDeleteExistingAttribute();
            return nIndex;
        }
        private void onExportAttributes()
        {
            // The CSV goes to the export folder, named after the node.
            string fn = Path.Combine(GlobalSingleton.DataModel.ExportPath, this.EModel.Name + ".csv");
            dBase attributes = this.shape.attributes;
            using (FileStream filestream = File.Create(fn))
            {
                EFileWriter w = new EFileWriter(filestream, ',');
                List<dBase.dBaseField> vFields = attributes.head.vFields;

                string[] columns = new string[vFields.Count];
                for (int i = 0; i < vFields.Count; i++)
                {
                    columns[i] = vFields[i].m_sName;
                }

                // The first line holds the field names in header order, and each record follows on
                // its own line.
                w.WriteOneLineWithTheseElements(columns);
                foreach (Record record in attributes.records)
                {
                    int i = 0;
                    string[] allTypes = new string[record.fields.Length + 1];
                    foreach (string val in record.fields)
                    {
                        allTypes[i++] = val;
                    }

                    w.WriteOneLineWithTheseElements(allTypes);

                }
                w.AlignDataInFileAndClose();
            }


            EUtil.showFileReadyMessage(fn, "Export", true, true);
        }

        private static void onHelpInAttributes()
        {
            EMessageBox.Show("You can apply attributes to this shape from a .csv file. Create a Excel spread sheet with the first row being the fields. Next rows are attributes to attach to each item in the shape. If you have only a header and one row, this row will be applied to all items.\n\nTags:\n<z> = average of the item");
        }

        /// <summary>
        /// Distinct values of a field, sorted with the default string comparer; categorize relies
        /// on this order for BinarySearch. Missing records give an empty list.
        /// </summary>
        List<String> getFieldValues(int field)
        {
            List<string> vv = new List<string>();
            List<Record> records = shape?.attributes?.records;
            if (records == null) return vv;
            HashSet<String> s = new HashSet<string>();
            foreach (Record r in records)
            {
                s.Add(r.get(field));
            }
            foreach (String e in s)
            {
                vv.Add(e);
            }
            vv.Sort();
            return vv;
        }
        void categorize(int field)
        {
            categorize(field, true);
        }
        void categorize(int field, bool resolveColors = true, bool firstTime = false)
        {
            // -1 or no shape means nothing is built. Otherwise the field is remembered and the
            // category list is rebuilt from scratch.
            if (field == -1 || shape == null) return;
            category = field;

            categories = new List<Category>();

            if (field == 0)
            {
                //Default category
                for (int i = 0; i < shape?.m_vItems?.Count; i++)
                {
                    // Default: one category, named after the type of the first item found
                    // ('Points', 'Polylines' or 'Polygons'), receives every item. wrapItem runs
                    // while the old children are still attached, so colour resolution can copy
                    // colours from matching geometry before ClearChildren below.
                    NMShapeItem ns = wrapItem(i, resolveColors);

                    if (ns != null)
                    {
                        if (ns is NMPointType p)
                        {
                            if (categories.Count == 0)
                            {
                                categories.Add(new Category("Points", this.color));

                            }
                            categories[0].AddChildInfo(p);
                            p.parentCategory = categories[0];
                        }
                        else if (ns is NMPolylineType pl)
                        {
                            if (categories.Count == 0)
                            {
                                categories.Add(new Category("Polylines", this.color));

                            }
                            categories[0].AddChildInfo(pl);
                            pl.parentCategory = categories[0];
                        }
                        else if (ns is NMPolygonFeature pf)
                        {
                            if (categories.Count == 0)
                            {
                                categories.Add(new Category("Polygons", this.color) { fillPolygon = false });

                            }
                            categories[0].AddChildInfo(pf);
                            pf.parentCategory = categories[0];
                        }
                    }
                }
            }
            else
            {
                // Field n from the menu is attribute column n-1, and one category is created per
                // distinct value, in sorted order.
                int p = field - 1;
                List<string> cat = getFieldValues(p);
                foreach (string v in cat)
                {
                    categories.Add(new Category(v, this.color));
                }
                // The loop runs over records, so items past the last record are not placed in any
                // category.
                for (int i = 0; i < shape?.attributes?.records?.Count; i++)
                {
                    Record r = shape.attributes.records[i];
                    NMShapeItem ns = wrapItem(i, resolveColors);


                    if (ns != null)
                    {
                        string v = r.fields[p];
                        // cat is sorted with the same comparer, so BinarySearch finds the category
                        // index. Example: values B, A, B give categories A and B, and items 0 and
                        // 2 go to category 1.
                        int j = cat.BinarySearch(v);

                        if (ns is NMPointType NMpoint) { categories[j].AddChildInfo(NMpoint); NMpoint.parentCategory = categories[j]; }
                        else if (ns is NMPolylineType NMline) { categories[j].AddChildInfo(NMline); NMline.parentCategory = categories[j]; }
                        else if (ns is NMPolygonFeature NMpolygon) { categories[j].AddChildInfo(NMpolygon); NMpolygon.parentCategory = categories[j]; }
                    }
                }
            }

            // Old tree children are removed only after all wrappers are built.
            ClearChildren();
            foreach (Category c in categories)
            {
                // Bounds are computed before the category is attached, so DrawCategory can cull it
                // from the first frame.
                c.UpdateBoundingBox();

                // Change colors of the category based on most common color.
                if (resolveColors)
                {
                    List<NMColoredShape> childs = c.getChildsOfType(typeof(NMShapeItem)).ConvertAll(ins => (NMColoredShape)ins);

                    if (childs.Count > 0)
                    {
                        // The category and its items take the most frequent colour among its
                        // shape-item children, when there are any.
                        var mostCommonColor = GetMostCommonColor(childs);

                        // The category and all its children get the mostCommonColor.
                        c.SetColorWithoutUpdatingParentColor(mostCommonColor);
                    }
                }
                // Attaches each category as a tree child.
                AddChildNoLog(c);
            }

            // Changes the parent colour to be of the same occurance as the most common category color.
            if (resolveColors)
            {
                // The file then takes the most common category colour.
                SetColorToMostCommonCategoryColor(this, ref this.color);
            }

            // Set the GPUStorageMethod to be either init or update.
            if (firstTime)
            {
                // A first build creates buffers on the next draw; later builds refill the existing
                // ones.
                gpuState = GPUstate.init;
            }
            else
            {
                gpuState = GPUstate.update;
            }
            // Refreshes the content of the property grid
            Refresh(this);
        }

        /// <summary>
        /// Check for bad attributes. 
        /// If no shape show message box with no shape
        /// If no valid attributes displays message box with invalid attributes.
        /// </summary>
        /// <returns></returns>
        private bool goodAttributes()
        {
            // Reports and refuses when there is no shape or the shape has no valid attributes.
            if (this.shape == null)
            {
                EMessageBox.Show("No shape!");
                return false;
            }
            else if (!shape.hasValidAttributes())
            {
                EMessageBox.Show(
                    "This shape has no attributes. To apply attributes, select load attributes from context menu. " +
                    "The attributes file must be a semi colon seperated *.csv file, with field names as the first row.", "No attributes!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// OpenFileDialog with filter *.csv for a file and then try to laod said file.
        /// Return if user presses cancel.
        /// </summary>
        public void onLoadAttributes()
        {
            OpenFileDialog f = new OpenFileDialog();
            f.Filter = "Excel (*.csv)|*.csv";
            if (f.ShowDialog(GlobalSingleton.MF) != DialogResult.OK) return;
            loadAttributes(f.FileName);
        }

        /// <summary>
        /// Loads attributes from the file using the {@link ShapeFile.loadAttributes} method.
        /// Then updates them using the {@link NMShapeFile.refreshAttributes}
        /// </summary>
        /// <param name="fn">Name of the file</param>
        public void loadAttributes(string fn)
        {
            // Loading replaces the shape's attributes and then reassigns records to items.
            this.shape.loadAttributes(fn);
            this.refreshAttributes();
        }

        /// <summary>
        /// Sets the {@link Nmshapefile.shape} attributes to be the string[] of the csv file.
        /// Then updates them using the {@link NMShapeFile.refreshAttributes}
        /// </summary>
        /// <param name="csvFile">String array of Data</param>
        internal void setAttributes(string[] csvFile)
        {
            this.shape.setAttributes(csvFile);
            this.refreshAttributes();
        }

        /// <summary>
        /// Returns all the NMShapeItems(Point, Polyline or Polygon) using the {@link NMShapeFile.getSelectables} method.
        /// Then iterates over the shape items and gets the atrribute with the same index
        /// </summary>
        private void refreshAttributes()
        {
            // Items are paired with records by position in getSelectables order; items beyond the
            // record count get null.
            List<NMShapeItem> children = this.getSelectables<NMShapeItem>();

            for (int i = 0; i < children.Count; i++)
            {
                if (i < shape.attributes.records.Count)
                {
                    children[i].attributes = shape.attributes.records[i];
                }
                else
                {
                    children[i].attributes = null;
                }
            }
        }

        /// <summary>
        /// Runs {@link NMShapeFile.goodAttributes} first to check if it is ok to save the attributes.
        /// If ok {@link EFile.saveFileDialog} is called and returns if the file is null.
        /// If not null {@link EFile.WriteFile} is used and returns if the streamWriter is null
        /// Then {@link ShapeFile.saveAttributesAsCsv} is used with the streamwriter as a parameter
        /// a messagebox is displayed informing the path to the saved *.csv file and asking if you would like to open the file in default viewer.
        /// </summary>
        private void onSaveAttributes()
        {
            // Saving needs valid attributes, a chosen file name and an open writer, and stops
            // quietly when any is missing after the first check.
            if (!goodAttributes()) return;
            string fn = EFile.saveFileDialog("Excel (*.csv)|*.csv");
            if (fn == null) return;
            StreamWriter w = EFile.writeFile(fn);
            if (w == null) return;

            shape.saveAttributesAsCsv(w);
            w.Close();

            if (EMessageBox.Show(
                "Attributes successfully saved to " + fn + "\nOpen the file in default .csv viewer?",
                "Attributes saved", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                try
                {
                    new EProcess() { StartInfo = { FileName = fn } }.Start();
                }
                catch (Exception e)
                {
                    EMessageBox.Show(e.Message, "Couldn't open dxf file", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        public override bool OnTimer(int ticks)
        {
            bool b = base.OnTimer(ticks);
            TableForm TabForm = GlobalSingleton.MF._TableForm;
            // When the table form has not been initialized yet, it is filled on a timer tick.
            if (!TabForm.IsInitialized) // Updated lazily
            {
                UpdateTableForm(TabForm);
            }
            return b;
        }

        /// <summary>
        /// Updates tableForm if it exists
        /// </summary>
        public void UpdateAttributesTableWindow()
        {
            TableForm TabForm = GlobalSingleton.MF._TableForm;
            if (TabForm != null)
            {
                UpdateTableForm(TabForm);
            }
        }
        /// <summary>
        /// Ensures there are valid attributes.
        /// Then calls {@link NMShapeFile.UpdateAttributesTableWindow}
        /// If the tableForm is not visible, it is shown.
        /// </summary>
        private void onViewAttributesTable()
        {
            if (!goodAttributes()) return;
            UpdateAttributesTableWindow();

            TableForm TabForm = GlobalSingleton.MF._TableForm;
            if (!TabForm.Visible)
                TabForm.Show(GlobalSingleton.MF.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockBottom);
        }

        /// <summary>
        /// Builds a DataTable: a 1-based 'Number' column, then one column per field. Fields whose
        /// name contains 'video' become Uri columns, and a value that is not an absolute URI
        /// becomes null. A duplicate non-video name, including a field called 'Number', throws,
        /// which marks the form initialized and shows the error.
        /// </summary>
        private void UpdateTableForm(TableForm tf)
        {
            dBase attributes = shape?.attributes;
            if (attributes == null)
                return;

            var dt = new System.Data.DataTable();

            try
            {
                dt.Columns.Add("Number");

                // Identify video columns
                HashSet<int> videoColumns = new HashSet<int>();
                int fi = 0;

                foreach (var field in attributes.head.vFields)
                {
                    string fname = field.m_sName;
                    if (fname.ToLower().Contains("video"))
                    {
                        var column = new DataColumn(fname, typeof(Uri));
                        dt.Columns.Add(column);
                        videoColumns.Add(fi);
                    }
                    else
                    {
                        if (dt.Columns.Contains(fname))
                            throw new Exception("Attribute <" + fname + "> already exists in the table");
                        dt.Columns.Add(fname);
                    }
                    fi++;
                }

                int i = 1;
                foreach (Record record in attributes.records)
                {
                    int nf = record.fields.Length;
                    int ifield = 0;

                    // One slot for the row number plus one per field value.
                    object[] allTypes = new object[nf + 1];

                    allTypes[ifield++] = i.ToString();
                    i++;

                    fi = 0;
                    foreach (string val in record.fields)
                    {
                        if (videoColumns.Contains(fi))
                        {
                            // Create Uri for video columns
                            Uri ur;
                            if (Uri.TryCreate(val, UriKind.Absolute, out ur))
                            {
                                allTypes[ifield++] = ur;
                            }
                            else
                            {
                                allTypes[ifield++] = null; // handle invalid URI
                            }
                        }
                        else
                        {
                            allTypes[ifield++] = val;
                        }
                        fi++;
                    }


                    dt.Rows.Add(allTypes);
                }


                // MoveToGeometry is handed to the table form together with the data.
                tf.SetWindowControls("Attributes", dt, MoveToGeometry);
            }
            catch (Exception ex)
            {
                tf.MarkInitialized();
                EMessageBox.ShowError(ex.Message, "Failed to update attributes table");
            }
        }
        public void MoveToGeometry(int index)
        {

            // Zooms to every item whose source index matches; the loop does not stop at the first
            // match.
            foreach (var category in categories)
            {
                var points = category.points;
                var polylines = category.polylines;
                var polygons = category.polygons;

                foreach (var point in points)
                {
                    if (point.index == index)
                    {
                        GlobalSingleton.ZoomTo(point.bbox_cm);
                    }
                }
                foreach (var polyline in polylines)
                {
                    if (polyline.index == index)
                    {
                        GlobalSingleton.ZoomTo(polyline.bbox_cm);
                    }
                }
                foreach (var polygon in polygons)
                {
                    if (polygon.index == index)
                    {
                        GlobalSingleton.ZoomTo(polygon.bbox_cm);
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to find the most similar set of geometries to the one the shape item is.
        /// </summary>
        /// <param name="shapeItem"></param>
        private void ResolvePartsItemColor(ref NMShapeItem shapeItem)
        {
            // Looks among direct children first and, if none of them is a parts item, one level
            // down inside each child.
            List<NMPartsItem> otherPoints = m_Children.OfType<NMPartsItem>().ToList();
            if (!otherPoints.Any())
            {
                // Get the Polylines from categories
                for (int i = 0; i < m_Children.Count; i++)
                {
                    otherPoints.AddRange((m_Children[i] as ENMSelectable).m_Children.OfType<NMPartsItem>().ToList());
                }

            }
            List<List<EVector3D>> selParts = (shapeItem as NMPartsItem).partsItem.parts;
            foreach (var otherPoint in otherPoints)
            {
                //Check if the parts are the same.
                List<List<EVector3D>> otherParts = otherPoint.partsItem.parts;

                int amountOfSameParts = 0;
                // The colour is copied only when the part count, every part's point count and
                // every point match. A later match overwrites an earlier one.
                if (otherParts.Count.Equals(selParts.Count))
                {
                    for (int x = 0; x < otherParts.Count; x++)
                    {
                        List<EVector3D> otherPart = otherParts[x];
                        List<EVector3D> selPart = selParts[x];
                        int amountOfSamedValues = 0;
                        if (otherPart.Count.Equals(selPart.Count))
                        {
                            for (int y = 0; y < otherPart.Count; y++)
                            {
                                if (otherPart[y].equalTo(selPart[y]))
                                {
                                    amountOfSamedValues++;
                                }
                            }
                            if (otherPart.Count.Equals(amountOfSamedValues))
                            {
                                amountOfSameParts++;
                            }
                        }
                    }
                    if (otherParts.Count.Equals(amountOfSameParts))
                    {
                        shapeItem.SetColorWithoutUpdatingParentColor(otherPoint.color);
                    }
                }
            }
        }
        /// <summary>
        /// Attempts to find the most similar set of geometries to the one the shape item is.
        /// </summary>
        /// <param name="shapeItem"></param>
        private void ResolvePointTypeColor(ref NMShapeItem shapeItem)
        {
            List<NMPointType> otherPoints = m_Children.OfType<NMPointType>().ToList();
            if (!otherPoints.Any())
            {
                // Get the NMPointTypes from categories
                for (int i = 0; i < m_Children.Count; i++)
                {
                    otherPoints.AddRange((m_Children[i] as ENMSelectable).m_Children.OfType<NMPointType>().ToList());
                }
            }
            EVector3D selVector = (shapeItem as NMPointType).point.point;

            if (otherPoints is null || !otherPoints.Any()) return;

            // The first point with equal coordinates gives its colour; with no match the item
            // keeps its colour.
            var point = otherPoints.FirstOrDefault(p => p.point.point.equalTo(selVector));

            // No point could be found with the same coordinates
            if (point is null) return;

            shapeItem.SetColorWithoutUpdatingParentColor(point.color);
        }
        /// <summary>
        /// Creates the shape item (Point, Polyline or Polygon) for the item at index i, with its attributes.
        /// </summary>
        private NMShapeItem wrapItem(int i, bool resolveColors = false)
        {
            if (i < 0) return null;
            if (i >= shape.m_vItems.Count) return null;

            var item = shape.m_vItems[i];

            NMShapeItem ns = null;

            // Type checks pick the wrapper, and its name encodes the index, for example
            // Polyline_7.
            if (item is ShapeFile.PolygonType polygon)
            {
                ns = new NMPolygonFeature($"Polygon_{i}", polygon, this, i);
                if (resolveColors) ResolvePartsItemColor(ref ns);
            }
            if (item is ShapeFile.PolylineType polyline)
            {
                ns = new NMPolylineType($"Polyline_{i}", polyline, this, i);
                if (resolveColors) ResolvePartsItemColor(ref ns);
            }

            if (item is ShapeFile.PointType point)
            {
                ns = new NMPointType($"Point_{i}", point, this, i);
                if (resolveColors) ResolvePointTypeColor(ref ns);
            }

            // No shape type found.
            if (ns is null)
                return null;

            // Attributes are attached only when a record exists at the same index.
            if (shape.attributes == null)
                return ns;

            if (shape.attributes.records == null)
                return ns;

            // records < shape item
            if (i >= shape.attributes.records.Count)
                return ns;

            var attributes = shape.attributes.records[i];
            ns.setAttributes(attributes);

            // The first header field whose name contains 'name', in any case, sets the node name;
            // an empty or missing value gives '<NO NAME>'. Example: with fields ID and RoadName,
            // RoadName is used.
            for (int idxFields = 0, k = shape.attributes.head.vFields.Count; idxFields < k; idxFields++)
            {
                // Attempt to set name column.
                if (shape.attributes.head.vFields[idxFields].m_sName.ToLower().Contains("name"))
                {
                    string name = null;
                    if (idxFields < attributes.fields.Length)
                    {
                        name = attributes.fields[idxFields];
                    }

                    ns.EModel.Name = string.IsNullOrEmpty(name) ? "<NO NAME>" : name;
                    break;
                }
            }

            return ns;
        }

        /// <summary>
        /// Checks if the file has ascii or esri binary file type.
        /// </summary>
        public static new void _GetDropActions(DropInfo di, DropActions da)
        {
            // Sorts dropped .shp files. A first integer of 9994 read by BitGrabber marks an ESRI
            // shape; otherwise ASCII text marks a NaviPac shape; other .shp files are not offered.
            var lEsriShapes = new List<EFileInfo>();
            var lNaviPacShapes = new List<EFileInfo>();
            foreach (EFileInfo f in di.Files)
            {
                if (f.FileExtension == ".shp")
                {
                    byte[] bb = f.FirstBytes;
                    BitGrabber bg = new BitGrabber(bb, true);
                    int n = bg.getInt(0);
                    if (n == 9994)
                    {
                        lEsriShapes.Add(f);
                        continue;
                    }
                    if (f.IsAscii)
                    {
                        lNaviPacShapes.Add(f);
                        continue;
                    }
                }
            }

            da.Add(lEsriShapes, "ESRI Shape", onEsriShapes);
            da.Add(lNaviPacShapes, "NaviPac Shape", onNaviPacShapes);
        }

        private static void onNaviPacShapes(IEnumerable<EFileInfo> obj)
        {
            // The buttons return 0 for copy, 1 for open folder and 2 for cancel, following the
            // order in the button string.
            int res = EMessageBox.Show("NaviPac shapes can be made available for projects " +
                "by copying them to the 2D shape library. After copying, you can right click a waypoint to attach the shape to it.", "NaviPac Shape File(s)",
                "Copy to 2D shape library|Open Shape Folder...{folder}|Cancel");

            if (res == 2) return;
            if (res == 1)
            {
                string dir = DataModel.get2DShapesDir();
                EUtil.OpenFolder(dir);
                return;
            }
            try
            {
                // Copying stops at the first failing file, and the error message names the target
                // folder.
                string dstDir = DataModel.get2DShapesDir();
                foreach (var src in obj)
                {
                    EUtil.copy(src.fn, dstDir);
                }
            }
            catch (Exception e)
            {
                EMessageBox.ShowError("Couldn't copy file to + " + DataModel.get2DShapesDir() + "\n\n" + e.Message, "Copy Shapes");
            }
        }

        private static void onEsriShapes(IEnumerable<EFileInfo> v)
        {
            foreach (var f in v)
            {
                // Each dropped file becomes its own node, named after the file.
                var shape = new NMShapeFile();
                shape.selFileInfo.filepath = f.fn;
                if (shape.Load())
                {
                    shape.EModel.Name = Path.GetFileName(f.fn);
                    shape.addToProject();
                }
            }
        }

        private static Color GetMostCommonColor(List<NMColoredShape> childs)
        {
            // Groups by ARGB value and returns a colour from the largest group; callers only pass
            // non-empty lists.
            return childs
                .GroupBy(c => c.color.ToArgb())
                .MaxBy(g => g.Count())
                .First().color;
        }
        public static void SetColorToMostCommonCategoryColor(ENMSelectable parent, ref Color color)
        {
            SetColorToMostCommonColor<Category>(parent, ref color);
        }

        public static void SetColorToMostCommonColor<T>(ENMSelectable parent, ref Color color)
        {
            // The colour is left unchanged when the parent has no children of type T.
            List<NMColoredShape> childs = parent.getChildsOfType(typeof(T)).ConvertAll(ins => (NMColoredShape)ins);
            if (childs.Count > 0)
            {
                Color mostCommonColor = GetMostCommonColor(childs);
                color = mostCommonColor;
            }
        }
    }
}
