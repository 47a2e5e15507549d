/*
 * Holds one CAD layer's polylines together with its points, texts and triangle meshes, keeping
 * their coordinates in centimetres and their extent in bbox. Entities arrive either from parsed
 * CAD entities through the constructor or from saved data through the two FeedInfoIntoVariables
 * methods, and GetSerializableInfo hands the same lists back for saving. For editing, GetPolylines
 * exposes every entity as a named line in metres, and ApplyChanges matches those names back by
 * index, converts to centimetres and records undo snapshots. For display, GetPotentialExtraInfo
 * appends points, text glyph strokes and mesh vertices to the shared vertex and index buffers and
 * records where each starts, and DrawPolylineCollection later draws them from those offsets with
 * screen-size culling.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.DrawingStructure;
using static NaviModel.DrawingStructure.DrawingUtilities;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;


namespace NaviModel.CADIntegration
{
    /// <summary>
    /// Extends the polyline collection with CAD points, texts and meshes. allPolylines, bbox, color
    /// and the GPU buffers used here are inherited rather than declared in this class.
    /// </summary>
    class CADLayer : DrawingPolylineCollection
    {
        /// <summary>
        /// Counts entities of all four kinds, and GetTreeNodeInfo shows the result as the node's
        /// sequence text. For example, 3 polylines, 1 mesh, 10 points and 2 texts give 16.
        /// </summary>
        public int numEntities { get { return allPolylines.Count + allMeshes.Count + allPoints.Count + allTexts.Count; } }
        private List<CADManager.CADInfo.Text> allTexts = new List<CADManager.CADInfo.Text>();
        private List<CADManager.CADInfo.Point> allPoints = new List<CADManager.CADInfo.Point>();
        private List<CADManager.CADInfo.Mesh> allMeshes = new List<CADManager.CADInfo.Mesh>();
        /// <summary>
        /// Holds where each mesh's triangle indices start in the index buffer, counted in indices
        /// rather than bytes. There is one entry per mesh in allMeshes order, and the list is
        /// rebuilt on each InsertMeshesToVBO.
        /// </summary>
        private List<int> meshesIndicesStart = new List<int>();
        /// <summary>
        /// Position in the index buffer of the first point index. The points follow it one index
        /// each, in allPoints order.
        /// </summary>
        private int pointsIndicesStart;
        /// <summary>
        /// These three switches are exposed by name in GetDynamicGrid and gate the matching draw
        /// steps in DrawPolylineCollection. Polylines have no such switch.
        /// </summary>
        private bool drawMeshes = true;
        private bool drawTexts = true;
        private bool drawPoints = true;

        /// <summary>
        /// Leaves all entity lists empty. They are filled later by one of the FeedInfoIntoVariables
        /// methods.
        /// </summary>
        public CADLayer() : base() { }
        public CADLayer(List<DrawingPolyline> polylines, CADManager.CADInfo.Layer layer) : base(polylines, layer.name)
        {
            // The colour is set before InitExtraInfo because meshes without an entity colour take
            // their ambient colour from it.
            color = CADFilesManager.GetLayerColor(layer.color);
            // Visibility is set on the UI thread through BeginInvoke, so it may apply after the
            // constructor has returned.
            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => { m_bVisible = !layer.isDisabled; }));

            // Collects the points, texts and meshes from the layer's entities and grows bbox to
            // cover them.
            InitExtraInfo(layer.entities);
        }
        /// <summary>
        /// Loads the older saved format. Each stored DrawingUtilities item is converted to the
        /// CADInfo form and appended, so entries already in the lists stay. A null list in serInfo
        /// adds nothing.
        /// </summary>
        public override void FeedInfoIntoVariablesV1(DrawingUtilities.SerializableInfo serInfo)
        {
            base.FeedInfoIntoVariablesV1(serInfo);
            if (serInfo.allTexts != null)
                foreach (DrawingUtilities.Text text in serInfo.allTexts)
                    allTexts.Add(GetCADInfoText(text));

            if (serInfo.allPoints != null)
                foreach (DrawingUtilities.Point3D point in serInfo.allPoints)
                    allPoints.Add(GetCADInfoPoint(point));

            if (serInfo.allMeshes != null)
                foreach (DrawingUtilities.Mesh mesh in serInfo.allMeshes)
                    allMeshes.Add(GetCADInfoMesh(mesh));
        }

        /// <summary>
        /// Rebuilds a CADInfo mesh from flat arrays. For example, 9 vertex values give 3 points and
        /// 7 face indices give 2 faces. Min and max on each axis are updated while copying, so the
        /// mesh limits are ready without a second pass.
        /// </summary>
        private CADManager.CADInfo.Mesh GetCADInfoMesh(DrawingUtilities.Mesh mesh)
        {
            CADManager.CADInfo.Mesh cadInfoMesh = new CADManager.CADInfo.Mesh();
            double[] allVertices = mesh.allVertices_cm;
            float[] normals = mesh.normals;
            float[] uvIdxs = mesh.uvIdxs;
            int[] allVerticesIdxs = mesh.allFaces;

            // Vertices are packed as flat x,y,z triples. Normals, if present, are also triples and
            // UVs are pairs, all indexed by vertex.
            int numberOfPoints = allVertices.Length / 3;
            cadInfoMesh.points = new List<double[]>(numberOfPoints);
            for (int i = 0; i < numberOfPoints; i++)
            {
                double[] point = new double[3] { allVertices[i * 3], allVertices[i * 3 + 1], allVertices[i * 3 + 2] };
                cadInfoMesh.points.Add(point);
                if (point[0] < cadInfoMesh.xmin)
                    cadInfoMesh.xmin = point[0];
                if (point[1] < cadInfoMesh.ymin)
                    cadInfoMesh.ymin = point[1];
                if (point[2] < cadInfoMesh.zmin)
                    cadInfoMesh.zmin = point[2];

                if (point[0] > cadInfoMesh.xmax)
                    cadInfoMesh.xmax = point[0];
                if (point[1] > cadInfoMesh.ymax)
                    cadInfoMesh.ymax = point[1];
                if (point[2] > cadInfoMesh.zmax)
                    cadInfoMesh.zmax = point[2];

                // An empty normals or UV array leaves that list without entries. A non-empty one
                // is read at the same vertex index i as the position.
                if (normals.Length != 0)
                    cadInfoMesh.normals.Add(new float[] { normals[i * 3], normals[i * 3 + 1], normals[i * 3 + 2] });
                if (uvIdxs.Length != 0)
                    cadInfoMesh.uvIndxs.Add(new float[] { uvIdxs[i * 2], uvIdxs[i * 2 + 1] });
            }

            // Faces are flat index triples. Any trailing remainder below three is dropped.
            int faceCnt = allVerticesIdxs.Length / 3;

            for (int i = 0; i < faceCnt; i++)
                cadInfoMesh.facesIdxs.Add(new int[] { allVerticesIdxs[i * 3], allVerticesIdxs[i * 3 + 1], allVerticesIdxs[i * 3 + 2] });

            // Only the ambient colour is carried over from the stored material.
            cadInfoMesh.material.ambient = mesh.material.ambient;

            return cadInfoMesh;
        }

        /// <summary>
        /// Copies the position, thickness and colour of a stored point into a CADInfo point.
        /// </summary>
        private CADManager.CADInfo.Point GetCADInfoPoint(DrawingUtilities.Point3D point)
        {
            return new CADManager.CADInfo.Point(point.position_cm, point.Thickness, point.Color);
        }

        private CADManager.CADInfo.Text GetCADInfoText(DrawingUtilities.Text text)
        {
            return new CADManager.CADInfo.Text(text.Position_cm, text.AlignmentPoint_cm, text.BoundingBox_cm.ToArray(),
                text.Height, 1, text.Rotation_rad, text.TextContent, text.Color);
        }

        /// <summary>
        /// Loads the current saved format. Each non-null list replaces the matching field outright,
        /// so the layer then works on the same list objects held by serInfo. Points loaded this way
        /// are not re-sorted by thickness as they are in InitExtraInfo.
        /// </summary>
        public override void FeedInfoIntoVariables(CADManager.CADInfo.SerializableInfo serInfo)
        {
            base.FeedInfoIntoVariables(serInfo);
            if (serInfo.allTexts != null)
                allTexts = serInfo.allTexts;

            if (serInfo.allPoints != null)
                allPoints = serInfo.allPoints;

            if (serInfo.allMeshes != null)
                allMeshes = serInfo.allMeshes;
        }

        /// <summary>
        /// The base update runs first. bbox is then grown by every point, text corner and mesh
        /// vertex, so an entity moved by an edit is covered on the next update.
        /// </summary>
        public override void UpdateBbox()
        {
            base.UpdateBbox();
            UpdateAllPointsForBoundingBox();
        }

        /// <summary>
        /// Adds read-only counts for meshes, points and texts, then a category holding the three
        /// draw switches.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addIntReadOnly("Meshes", allMeshes.Count, "", 1, "Number of meshes this collection has");
            dgc.addIntReadOnly("Points", allPoints.Count, "", 1, "Number of points this collection has");
            dgc.addIntReadOnly("Texts", allTexts.Count, "", 1, "Number of texts this collection has");


            dgc.addCategory("CAD specific info");
            // The second argument of each addBool matches the name of the private field it stands
            // for.
            dgc.addBool("DrawMeshes", "drawMeshes", "Should layer display possible meshes?");
            dgc.addBool("DrawTexts", "drawTexts", "Should layer display possible texts?");
            dgc.addBool("DrawPoints", "drawPoints", "Should layer display possible points?");
        }

        /// <summary>
        /// The static and instance forms return the same string, so callers with or without an
        /// instance get one type name.
        /// </summary>
        public static string s_GetTypeName() { return "CADLayer"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.sequenceMessage = numEntities.ToString();
        }

        /// <summary>
        /// Walks the entities once and appends to the lists in entity order. Points and text
        /// corners go into bbox as they are, while each mesh adds only its two stored corners, so
        /// its min and max must already be set.
        /// </summary>
        private void InitExtraInfo(List<CADManager.CADInfo.Entity> entities)
        {
            foreach (CADManager.CADInfo.Entity entity in entities)
            {
                foreach (CADManager.CADInfo.Point point in entity.points)
                    bbox.Add(point.position);

                allPoints.AddRange(entity.points);

                foreach (CADManager.CADInfo.Text text in entity.texts)
                    foreach (double[] point in text.boundingBox)
                        bbox.Add(point);

                allTexts.AddRange(entity.texts);

                foreach(CADManager.CADInfo.Mesh mesh in entity.meshes)
                {
                    bbox.Add(mesh.xmin, mesh.ymin, mesh.zmin);
                    bbox.Add(mesh.xmax, mesh.ymax, mesh.zmax);

                    // The entity colour wins when it is set. Otherwise the layer colour is used,
                    // scaled from 0..255 to 0..1 (for example, 255 becomes 1.0).
                    CADManager.CADInfo.Mesh.Material material = mesh.material;
                    material.ambient = new float[4];
                    material.ambient[0] = entity.color.IsEmpty == false ? entity.color.R / 255f : color.R / 255f ;
                    material.ambient[1] = entity.color.IsEmpty == false ? entity.color.G / 255f : color.G / 255f ;
                    material.ambient[2] = entity.color.IsEmpty == false ? entity.color.B / 255f : color.B / 255f ;
                    material.ambient[3] = entity.color.IsEmpty == false ? entity.color.A / 255f : color.A / 255f ;
                }

                allMeshes.AddRange(entity.meshes);
            }

            // Points are sorted by thickness so that DrawPoints can draw each run of equal
            // thickness with one PointSize call.
            allPoints = allPoints.OrderBy(t => t.thickness).ToList();
        }

        /// <summary>
        /// Changes position and corner arrays in place, so any other holder of the same arrays sees
        /// the new z. bbox is only added to here, so the earlier heights remain inside it.
        /// </summary>
        public void FixZOrder(double zMinValue)
        {
            // Texts are flattened onto zMinValue, and wipeouts are placed 0.1 above them. The text
            // and wipeout bounds are added to bbox again at their new heights.
            foreach (CADManager.CADInfo.Text text in allTexts)
            {
                text.position[2] = zMinValue;
                text.alignmentPoint[2] = zMinValue;
                foreach (double[] point in text.boundingBox)
                {
                    point[2] = zMinValue;
                    bbox.Add(point);
                }
            }

            foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
            {
                // Only meshes flagged as wipeouts move, and other meshes keep their height and
                // colour.
                if (mesh.wipeOutMesh)
                {
                    foreach (double[] point in mesh.points)
                        point[2] = zMinValue + 0.1;
                    // Both z limits become the same value because every vertex of this mesh now
                    // lies on that plane.
                    mesh.zmin = zMinValue + 0.1;
                    mesh.zmax = zMinValue + 0.1;

                    bbox.Add(mesh.xmin, mesh.ymin, mesh.zmin);
                    bbox.Add(mesh.xmax, mesh.ymax, mesh.zmax);

                    // Wipeout meshes are painted opaque black.
                    CADManager.CADInfo.Mesh.Material material = mesh.material;
                    // These writes go into the existing ambient array, which must hold at least
                    // four entries.
                    material.ambient[0] = 0;
                    material.ambient[1] = 0;
                    material.ambient[2] = 0;
                    material.ambient[3] = 1;
                }
            }

            foreach (DrawingPolyline polyline in allPolylines)
            {
                if(polyline.WipeoutPolyline)
                {
                    foreach (double[] point in polyline.all3DPoints_cm)
                    {
                        point[2] = zMinValue + 0.1;
                        bbox.Add(point);
                    }

                    // Wipeout polylines become white and five units thick.
                    polyline.color = Color.White;
                    polyline.Thickness = 5;
                }
            }
        }

        /// <summary>
        /// Scales every CAD coordinate by the same factor the base applies to polylines. Text
        /// heights and mesh limits are single values and go through ScaleValueToUnit. The point,
        /// corner and vertex arrays are scaled through DrawingUtilities.Scale.
        /// </summary>
        protected override void UpdateAllPoints(double scale)
        {
            base.UpdateAllPoints(scale);
            foreach (CADManager.CADInfo.Point point in allPoints)
                DrawingUtilities.Scale(point.position, scale);
            foreach (CADManager.CADInfo.Text text in allTexts)
            {
                text.height = DrawingUtilities.ScaleValueToUnit(text.height, scale);
                for (int i = 0; i < text.boundingBox.Length; i++)
                    DrawingUtilities.Scale(text.boundingBox[i], scale);
                DrawingUtilities.Scale(text.alignmentPoint, scale);
                DrawingUtilities.Scale(text.position, scale);
            }

            foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
            {
                mesh.xmin = DrawingUtilities.ScaleValueToUnit(mesh.xmin, scale);
                mesh.ymin = DrawingUtilities.ScaleValueToUnit(mesh.ymin, scale);
                mesh.zmin = DrawingUtilities.ScaleValueToUnit(mesh.zmin, scale);
                mesh.xmax = DrawingUtilities.ScaleValueToUnit(mesh.xmax, scale);
                mesh.ymax = DrawingUtilities.ScaleValueToUnit(mesh.ymax, scale);
                mesh.zmax = DrawingUtilities.ScaleValueToUnit(mesh.zmax, scale);
                for (int i = 0; i < mesh.points.Count; i++)
                    DrawingUtilities.Scale(mesh.points[i], scale);
            }


        }

        /// <summary>
        /// Pushes the layer colour onto every point, text and mesh, replacing any per-entity
        /// colour. Each mesh gets a fresh ambient array with its 0..255 channels divided by 255, so
        /// red 128 becomes about 0.502.
        /// </summary>
        protected override void UpdateAllColors()
        {
            base.UpdateAllColors();
            foreach (CADManager.CADInfo.Point point in allPoints)
                point.color = color;
            foreach (CADManager.CADInfo.Text text in allTexts)
                text.color = color;
            foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
                mesh.material.ambient = new float[] { color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f };
        }

        /// <summary>
        /// Hands out the live lists rather than copies, so later edits to the layer also change
        /// what serInfo holds.
        /// </summary>
        public override CADManager.CADInfo.SerializableInfo GetSerializableInfo()
        {
            CADManager.CADInfo.SerializableInfo serInfo = base.GetSerializableInfo();
            serInfo.allTexts = allTexts;
            serInfo.allPoints = allPoints;
            serInfo.allMeshes = allMeshes;
            return serInfo;
        }

        /// <summary>
        /// Meshes contribute every vertex here. InitExtraInfo, by contrast, uses only each mesh's
        /// stored min and max.
        /// </summary>
        private void UpdateAllPointsForBoundingBox()
        {
            if (allPoints != null)
            {
                foreach (CADManager.CADInfo.Point point in allPoints)
                    bbox.Add(point.position);
            }

            if (allTexts != null)
            {
                foreach (CADManager.CADInfo.Text text in allTexts)
                {
                    foreach (double[] point in text.boundingBox)
                        bbox.Add(point);
                }
            }

            if (allMeshes != null)
            {
                foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
                {
                    foreach (double[] point in mesh.points)
                        bbox.Add(point);
                }
            }
        }

        /// <summary>
        /// Reports what the editor may do with this layer. Every flag except isSingleLine is set to
        /// a fixed value.
        /// </summary>
        public override void CollectCapabilities(PolylineCollectionParameters pcp)
        {
            pcp.canApplyChanges = true;
            pcp.isBoundary = true;
            // The layer counts as a single line only with exactly one polyline and no meshes.
            // Points and texts do not affect this.
            pcp.isSingleLine = (allPolylines.Count == 1 && allMeshes.Count == 0);
            pcp.canChangeNumberOfPoints = true;
        }

        /// <summary>
        /// Exposes every entity to the editor as named lines in metres, in the order polylines,
        /// meshes, points, texts. ApplyChanges finds them again only by these names. For a layer
        /// named L, point 3 is L_Point_3; text 0 gives L_Text_txtPos_0 and L_Text_txtBorders_0;
        /// face 5 of mesh 2 is L_Mesh_2_5; and a runline is L_Mesh_2_Runline.
        /// </summary>
        public override void GetPolylines(PolylineCollectionParameters pcp)
        {
            if (allPolylines != null)
                RetrieveAllPointsFromPolylines(pcp);

            if (allMeshes != null)
                RetrieveAllVerticesFromMeshes(pcp);

            if (allPoints != null)
                RetrieveAllVerticesFromPoints(pcp);

            if (allTexts != null)
                RetrieveAllBordersFromTexts(pcp);
        }

        /// <summary>
        /// Each text gives two lines: its position as a one-point line, and its border corners as
        /// one line. Both are named with the text's index in allTexts.
        /// </summary>
        private void RetrieveAllBordersFromTexts(PolylineCollectionParameters pcp)
        {
            string basePointString = "Text";
            int step = 0;
            EVector3D posPoint;
            List<EVector3D> borderPoints;
            List<EVector3D> borderPointsScaled;
            foreach (CADManager.CADInfo.Text text in allTexts)
            {
                posPoint = new EVector3D(text.position);
                // Passing Text_txtPos as the name makes StorePointInPCP build the _Text_txtPos_
                // key that ApplyChangesToTexts looks up.
                StorePointInPCP(pcp, posPoint, basePointString + "_txtPos", step);
                borderPoints = new List<EVector3D>();
                for (int i = 0; i < text.boundingBox.Length; i++)
                {
                    double[] point = text.boundingBox[i];
                    borderPoints.Add(new EVector3D(point));
                }
                // Borders are stored in centimetres and passed to the editor in metres.
                // ApplyChangesForTexts multiplies by 100 to convert back.
                borderPointsScaled = Geometry.scale(borderPoints, 0.01);
                pcp.addLine(this, borderPointsScaled, EModel.Name + String.Format("_{0}_txtBorders_{1}", basePointString, step));
                step++;
            }
        }

        /// <summary>
        /// Wraps one point as a single-point line scaled from centimetres to metres, so 250 cm
        /// becomes 2.5. The key is the model name, then _name_step.
        /// </summary>
        private void StorePointInPCP(PolylineCollectionParameters pcp, EVector3D point, string name, int step)
        {
            List<EVector3D> posPointList = new List<EVector3D>(1) { point };
            pcp.addLine(this, Geometry.scale(posPointList, 0.01), EModel.Name + String.Format("_{0}_{1}", name, step));
        }

        /// <summary>
        /// Exposes each point as a single-point line keyed by its index in allPoints.
        /// ApplyChangesToPoints reads the lines back in the same order.
        /// </summary>
        private void RetrieveAllVerticesFromPoints(PolylineCollectionParameters pcp)
        {
            string basePointString = "Point";
            int step = 0;
            foreach (CADManager.CADInfo.Point point in allPoints)
            {
                StorePointInPCP(pcp, new EVector3D(point.position), basePointString, step);
                step++;
            }
        }

        /// <summary>
        /// Restores whichever entity kind the event recorded, checking the event type in the order
        /// polylines, meshes, points, texts. Only one kind is handled per event. bbox and the GPU
        /// data are refreshed afterwards in every case, including for an event of another type.
        /// </summary>
        public override void Undo(UserEvent ue)
        {
            PolylinesChangedEvent pcEvent = ue as PolylinesChangedEvent;
            if (pcEvent != null)
            {
                LoadHistory(pcEvent.oldPolylines);
            }
            else
            {
                MeshesChangedEvent mchEvent = ue as MeshesChangedEvent;
                if (mchEvent != null)
                {
                    // Undo and Redo restore by index, so each snapshot must have at least as many
                    // entries as the current list, in the same order.
                    for (int i = 0; i < allMeshes.Count; i++)
                    {
                        allMeshes[i].points.Clear();
                        // A new list is built from the snapshot, so adding, removing or replacing
                        // entries in the mesh's list leaves the stored snapshot list as it was.
                        allMeshes[i].points = new List<double[]>(mchEvent.oldMeshesVertices[i]);
                    }

                }
                else
                {
                    PointsChangedEvent pckEvent = ue as PointsChangedEvent;
                    if (pckEvent != null)
                    {
                        for (int i = 0; i < allPoints.Count; i++)
                        {
                            double[] position = pckEvent.oldPointsVertices[i];
                            // Each position is copied into a new array, so the restored point does
                            // not share its array with the snapshot.
                            allPoints[i].position = new double[] { position[0], position[1], position[2] };
                        }
                    }
                    else
                    {
                        TextsChangedEvent txtEvent = ue as TextsChangedEvent;
                        if (txtEvent != null)
                        {
                            for (int i = 0; i < allTexts.Count; i++)
                            {
                                double[] txtPos = txtEvent.oldTxtPos[i];
                                double[][] txtBorder = txtEvent.oldTextsBorders[i];
                                // The position array is taken from the snapshot as it is, while
                                // the corners are copied into new arrays.
                                allTexts[i].position = txtPos;
                                // Text borders are restored with as many corners as were saved.
                                allTexts[i].boundingBox = new double[txtBorder.Length][];
                                for (int j = 0; j < txtBorder.Length; j++)
                                    allTexts[i].boundingBox[j] = new double[] { txtBorder[j][0], txtBorder[j][1], txtBorder[j][2] };

                            }
                        }
                    }
                }
            }

            DrawingInfoChangedUpdateBBoxAndDataInGPU();
        }

        /// <summary>
        /// Mirrors Undo, but reads the new snapshots that ApplyChanges stored after the edit.
        /// </summary>
        public override void Redo(UserEvent ue)
        {
            PolylinesChangedEvent pcEvent = ue as PolylinesChangedEvent;
            if (pcEvent != null)
            {
                LoadHistory(pcEvent.newPolylines);
            }
            else
            {
                MeshesChangedEvent mchEvent = ue as MeshesChangedEvent;
                if (mchEvent != null)
                {
                    for (int i = 0; i < allMeshes.Count; i++)
                    {
                        allMeshes[i].points.Clear();
                        allMeshes[i].points = new List<double[]>(mchEvent.newMeshesVertices[i]);
                    }

                }
                else
                {
                    PointsChangedEvent pckEvent = ue as PointsChangedEvent;
                    if(pckEvent != null)
                    {
                        for (int i = 0; i < allPoints.Count; i++)
                        {
                            double[] position = pckEvent.newPointsVertices[i];
                            allPoints[i].position = new double[] { position[0], position[1], position[2] };
                        }
                    }
                    else
                    {
                        TextsChangedEvent txtEvent = ue as TextsChangedEvent;
                        if (txtEvent != null)
                        {
                            for (int i = 0; i < allTexts.Count; i++)
                            {
                                double[] txtPos = txtEvent.newTxtPos[i];
                                double[][] txtBorder = txtEvent.newTextsBorders[i];
                                allTexts[i].position = txtPos;
                                allTexts[i].boundingBox = new double[txtBorder.Length][];
                                for (int j = 0; j < txtBorder.Length; j++)
                                    allTexts[i].boundingBox[j] = new double[] { txtBorder[j][0], txtBorder[j][1], txtBorder[j][2] };
                            }
                        }
                    }
                }
            }

            DrawingInfoChangedUpdateBBoxAndDataInGPU();
        }

        /// <summary>
        /// Reads back every line the editor returned and applies it by name. Each non-empty entity
        /// list gets its own history event, so one call can add up to four events.
        /// </summary>
        public override void ApplyChanges(PolylineCollectionParameters pcp)
        {
            List<PolylineCollectionParameters.PCLine> lines = pcp.getLines();
            // Lines are keyed by name so each entity can look up only its own entry. Entities with
            // no matching key keep their current values.
            ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified = RetrieveAllPClines(lines);
            if (allPolylines != null && allPolylines.Count > 0)
            {
                // The event is built from the state before the edit, and StoreModifiedPoints
                // records the result afterwards. Undo and Redo read these old and new snapshots.
                PolylinesChangedEvent pce = new PolylinesChangedEvent(this, allPolylines);
                GetDataModel().GetHistory().AddEvent(pce, false);
                ApplyChangesToPolylines(modified);
                pce.StoreModifiedPoints(allPolylines);
            }

            if (allMeshes != null && allMeshes.Count > 0)
            {
                MeshesChangedEvent mce = new MeshesChangedEvent(this, allMeshes);
                GetDataModel().GetHistory().AddEvent(mce, false);
                ApplyChangesToMeshes(modified);
                mce.StoreModifiedPoints(allMeshes);
            }

            if (allPoints != null && allPoints.Count > 0)
            {
                PointsChangedEvent pce = new PointsChangedEvent(this, allPoints);
                GetDataModel().GetHistory().AddEvent(pce, false);
                ApplyChangesToPoints(modified);
                pce.StoreModifiedPoints(allPoints);
            }

            if (allTexts != null && allTexts.Count > 0)
            {
                TextsChangedEvent tce = new TextsChangedEvent(this, allTexts);
                GetDataModel().GetHistory().AddEvent(tce, false);
                ApplyChangesToTexts(modified);
                tce.StoreModifiedPoints(allTexts);
            }


            // A single refresh after all four kinds are applied updates bbox and the GPU data
            // together.
            DrawingInfoChangedUpdateBBoxAndDataInGPU();
        }

        /// <summary>
        /// Returns the editor's positions and borders to each text, then lowers each text slightly
        /// in z.
        /// </summary>
        private void ApplyChangesToTexts(ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified)
        {
            string basePointString = "Text";
            EVector3D rtnPoint;
            int step = 0;
            foreach (CADManager.CADInfo.Text text in allTexts)
            {
                // The key must match the name built in RetrieveAllBordersFromTexts: the model
                // name, then "_Text_txtPos_", then the text's index. The index comes from
                // enumeration order, so allTexts must not be reordered between GetPolylines and
                // ApplyChanges.
                if (modified.TryGetValue(this.EModel.Name + string.Format("_{0}_txtPos_{1}", basePointString, step), out PolylineCollectionParameters.PCLine txtPos))
                {
                    rtnPoint = txtPos.getPoints()[0];
                    // Editor coordinates are in metres and stored data is in centimetres.
                    // GetPolylines scales by 0.01, so 1.23 m comes back as 123 cm.
                    text.position = new double[] { rtnPoint.X * 100, rtnPoint.Y * 100, rtnPoint.Z * 100 };
                }

                if(modified.TryGetValue(this.EModel.Name + string.Format("_{0}_txtBorders_{1}", basePointString, step), out PolylineCollectionParameters.PCLine borders))
                {
                    ApplyChangesForTexts(text, borders);
                }
                // This runs for every text, whether or not it was edited. Each ApplyChanges call
                // lowers z by another 0.00001.
                ApplyZOrderTrick(text);
                step++;
            }
        }

        private void ApplyZOrderTrick(CADManager.CADInfo.Text text)
        {
            // The small z offset is applied to the position and to every bounding box corner
            // together, so they stay on one plane.
            text.position[2] = text.position[2] - 0.00001;
            foreach(double[] point in text.boundingBox)
            {
                point[2] = point[2] - 0.00001;
            }
        }

        /// <summary>
        /// Replaces the text's corners with the edited border, converted from metres back to
        /// centimetres, so 0.5 becomes 50.
        /// </summary>
        private void ApplyChangesForTexts(CADManager.CADInfo.Text text, PolylineCollectionParameters.PCLine pcLine)
        {
            List<EVector3D> borders = pcLine.getPoints();
            // The box takes as many corners as the edited border has.
            text.boundingBox = new double[borders.Count][];
            for (int i = 0; i < borders.Count; i++)
            {
                EVector3D border = borders[i];
                double[] borderPos = new double[] { border.X * 100, border.Y * 100, border.Z * 100 };
                text.boundingBox[i] = borderPos;
            }
        }

        private void ApplyChangesToPoints(ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified)
        {
            string basePointString = "Point";
            int step = 0;
            foreach (CADManager.CADInfo.Point point in allPoints)
            {
                // The key matches the name built by StorePointInPCP with "Point" and the point's
                // index in allPoints.
                if (modified.TryGetValue(this.EModel.Name + string.Format("_{0}_{1}", basePointString, step), out PolylineCollectionParameters.PCLine pcLine))
                {
                    ApplyChangesForPoints(point, pcLine);
                }
                step++;
            }
        }

        /// <summary>
        /// Only the first point of the returned line is used. The point gets a new array in
        /// centimetres.
        /// </summary>
        private void ApplyChangesForPoints(CADManager.CADInfo.Point point, PolylineCollectionParameters.PCLine pcLine)
        {
            EVector3D rtnPoint = pcLine.getPoints()[0];
            point.position = new double[] { rtnPoint.X * 100, rtnPoint.Y * 100, rtnPoint.Z * 100 };
        }

        /// <summary>
        /// Applies mesh edits keyed by the mesh's index in allMeshes and, for faces, by the face's
        /// index in facesIdxs.
        /// </summary>
        private void ApplyChangesToMeshes(ConcurrentDictionary<string, PolylineCollectionParameters.PCLine> modified)
        {
            string basePointString = "Mesh";
            int step = 0;
            foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
            {
                // A runline entry for a mesh replaces all its points. Per-face edits are then
                // ignored for that mesh.
                if (modified.TryGetValue(this.EModel.Name + string.Format("_{0}_{1}_Runline", basePointString, step), out PolylineCollectionParameters.PCLine pcLine))
                {
                    ApplyChangesForMeshesForRunlineCreation(mesh, pcLine);
                }
                else
                {
                    int faceStep = 0;
                    foreach (int[] points in mesh.facesIdxs)
                    {
                        if (modified.TryGetValue(this.EModel.Name + string.Format("_{0}_{1}_{2}", basePointString, step, faceStep), out PolylineCollectionParameters.PCLine facePcLine))
                        {
                            // Each face line must return at least three points, in the order of
                            // the face's three indices, because vertices 0, 1 and 2 are written to
                            // those indices.
                            List<EVector3D> vertices = facePcLine.getPoints();
                            // Faces share vertices, so an edited shared vertex takes the value of
                            // the last face in facesIdxs order that was modified.
                            mesh.points[points[0]] = new double[] { vertices[0].X * 100, vertices[0].Y * 100, vertices[0].Z * 100 };
                            mesh.points[points[1]] = new double[] { vertices[1].X * 100, vertices[1].Y * 100, vertices[1].Z * 100 };
                            mesh.points[points[2]] = new double[] { vertices[2].X * 100, vertices[2].Y * 100, vertices[2].Z * 100 };
                        }
                        faceStep++;
                    }
                }
                step++;
            }
        }

        /// <summary>
        /// Replaces the mesh's vertex list with the returned runline points in centimetres. The
        /// list can end up a different length, and facesIdxs is not changed.
        /// </summary>
        private void ApplyChangesForMeshesForRunlineCreation(CADManager.CADInfo.Mesh mesh, PolylineCollectionParameters.PCLine pcLine)
        {
            mesh.points.Clear();
            List<EVector3D> vertices = pcLine.getPoints();

            for (int i = 0; i < vertices.Count; i++)
            {
                EVector3D vertex = vertices[i];
                double[] vrtx = new double[] { vertex.X * 100, vertex.Y * 100, vertex.Z * 100 };
                mesh.points.Add(vrtx);
            }
        }

        /// <summary>
        /// Exposes meshes for editing in one of two shapes, chosen by the command.
        /// ApplyChangesToMeshes reads either shape back by its key.
        /// </summary>
        public void RetrieveAllVerticesFromMeshes(PolylineCollectionParameters pcp)
        {
            string basePointString = "Mesh";
            int step = 0;
            foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
            {
                // The .rlx and .rln commands expose each mesh as a single runline. Otherwise each
                // face is exposed as its own three-point line, so that vertices can be edited.
                if (pcp.command != null && (pcp.command == ".rlx" || pcp.command == ".rln"))
                {
                    try
                    {
                        List<EVector3D> pointList = new List<EVector3D>();
                        // The runline takes the midpoint of each consecutive vertex pair. Vertices
                        // 0 and 1 give the first point, 2 and 3 the second, and so on. With an odd
                        // vertex count, the last unpaired vertex is not used.
                        for (int i = 0; i + 1 < mesh.points.Count; i += 2)
                        {
                            // For example, vertices (0,0,0), (2,0,0), (0,2,0) and (2,2,0) give
                            // runline points (1,0,0) and (1,2,0), which are then scaled to metres.
                            double newX = mesh.points[i][0] + mesh.points[i + 1][0];
                            double newY = mesh.points[i][1] + mesh.points[i + 1][1];
                            double newZ = mesh.points[i][2] + mesh.points[i + 1][2];
                            pointList.Add(new EVector3D(newX / 2, newY / 2, newZ / 2));
                        }
                        pcp.addLine(this, Geometry.scale(pointList, 0.01), EModel.Name + String.Format("_{0}_{1}_Runline", basePointString, step));

                    }
                    catch(Exception)
                    {
                        // On failure the error is logged through the UI thread and the method
                        // returns, so meshes after this one add no lines in this call.
                        GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => { GlobalSingleton.LogError("Failed to create runline form face entities"); }));
                        return;
                    }
                }
                else
                {
                    int faceStep = 0;
                    foreach (int[] points in mesh.facesIdxs)
                    {
                        List<EVector3D> pointList = new List<EVector3D>(3);
                        // Face indices pick vertices from mesh.points, so every face index must be
                        // below the vertex count.
                        EVector3D point1 = new EVector3D(mesh.points[points[0]]);
                        EVector3D point2 = new EVector3D(mesh.points[points[1]]);
                        EVector3D point3 = new EVector3D(mesh.points[points[2]]);

                        pointList.Add(point1);
                        pointList.Add(point2);
                        pointList.Add(point3);
                        pcp.addLine(this, Geometry.scale(pointList, 0.01), EModel.Name + String.Format("_{0}_{1}_{2}", basePointString, step, faceStep));
                        faceStep++;
                    }
                }
                step++;
            }
        }

        /// <summary>
        /// Merges all meshes into one TIN named after the model. It returns null when there are no
        /// meshes.
        /// </summary>
        protected internal TinSurvey CreateTinModel()
        {
            if (allMeshes.Count == 0)
                return null;
            TinSurvey tin = new TinSurvey(EModel.Name);
            List<EVector3D> vertices = new List<EVector3D>();
            List<int[]> idxs = new List<int[]>();
            foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
            {
                // Offset is the number of vertices already added from earlier meshes. For example,
                // after a first mesh with 4 vertices, a face (0,1,2) of the second mesh becomes
                // (4,5,6).
                int offset = vertices.Count;
                foreach (double[] vrtx in mesh.points)
                    vertices.Add(new EVector3D(vrtx));
                foreach (int[] idx in mesh.facesIdxs)
                    idxs.Add(new int[] { idx[0] + offset, idx[1] + offset, idx[2] + offset });
            }
            tin.loadTriangles(vertices, idxs);
            return tin;
        }

        /// <summary>
        /// The order must stay points, then texts, then meshes. Each step advances index_indicator
        /// for the steps that follow.
        /// </summary>
        public override void GetPotentialExtraInfo(List<float> allPoints_cm, List<uint> allIndices, ref int index_indicator)
        {
            // index_indicator counts vertices in allPoints_cm, one per x,y,z triple, while
            // allIndices.Count counts index entries. The two differ once meshes add three indices
            // per face.
            InsertPointsToVBO(allPoints_cm, allIndices, ref index_indicator);
            InsertTextsToVBO(allPoints_cm, allIndices, ref index_indicator);
            InsertMeshesToVBO(allPoints_cm, allIndices, ref index_indicator);
        }

        /// <summary>
        /// Turns each text into line strips of glyph strokes and adds their vertices and
        /// consecutive indices to the buffers. It also rebuilds text.allLetters with where each
        /// strip starts, which DrawTexts reads.
        /// </summary>
        private void InsertTextsToVBO(List<float> allPoints_cm, List<uint> allIndices, ref int index_indicator)
        {
            EVector3D bboxCenter = GetBoundingBox().Center;
            foreach (CADManager.CADInfo.Text text in allTexts)
            {
                // Null entries are skipped here and again in DrawTexts.
                if (ReferenceEquals(null, text))
                    continue;
                EVector3D position = new EVector3D(text.position[0], text.position[1], text.position[2]);

                // The text drawing helper expects degrees, so radians are converted: π/2 becomes
                // 90.
                double rotationInDeg = text.rotation_rad / Math.PI * 180.0;
                // Glyphs are placed relative to the bounding box centre, as all the other vertex
                // data is.
                List<List<List<EVector3D>>> allLetters_lines = eGl.GetTextInLinestrips(text.textContent, position.X - bboxCenter.X, position.Y - bboxCenter.Y, position.Z - bboxCenter.Z, rotationInDeg, 90, text.height,
                    0, GetHorizontalAlign(text), GetVerticalAlign(text), false);
                text.allLetters = new List<CADManager.CADInfo.Letter>(allLetters_lines.Count);
                foreach (List<List<EVector3D>> letter_linestrips in allLetters_lines)
                {
                    CADManager.CADInfo.Letter letter = new CADManager.CADInfo.Letter();
                    letter.allLinestripsInfo = new List<CADManager.CADInfo.LetterLinestripsEBOinfo>(letter_linestrips.Count);
                    text.allLetters.Add(letter);
                    foreach (List<EVector3D> linestrip in letter_linestrips)
                    {
                        // Strips are flattened as x,y,z floats, so a strip of 5 points fills 15
                        // values.
                        float[] allPoints_lt = new float[linestrip.Count * 3];
                        int ptCounter = 0;

                        foreach (EVector3D point in linestrip)
                        {
                            allPoints_lt[ptCounter++] = (float)point.X;
                            allPoints_lt[ptCounter++] = (float)point.Y;
                            allPoints_lt[ptCounter++] = (float)point.Z;
                        }

                        int indicesCount = linestrip.Count;
                        uint[] indices = new uint[indicesCount];
                        // Each linestrip gets consecutive vertex indices that start at
                        // index_indicator, which is shared across points, texts and meshes.
                        for (int i = 0; i < indicesCount; i++)
                            indices[i] = (uint)(i + index_indicator);
                        index_indicator += indicesCount;

                        CADManager.CADInfo.LetterLinestripsEBOinfo linestrip_info = new CADManager.CADInfo.LetterLinestripsEBOinfo();
                        linestrip_info.amountOfIndices = indices.Length;
                        // The start is recorded as a count of indices, and DrawTexts multiplies it
                        // by 4 to get the byte offset.
                        linestrip_info.startIdxInEBO = allIndices.Count;
                        letter.allLinestripsInfo.Add(linestrip_info);

                        // Vertices and indices are appended together, so the indices just computed
                        // point at these vertices.
                        allPoints_cm.AddRange(allPoints_lt);
                        allIndices.AddRange(indices);
                    }
                }
            }
        }

        /// <summary>
        /// Appends each mesh's vertices relative to the box centre, and its triangle indices
        /// shifted into the shared buffer. It also records where each mesh's indices start.
        /// </summary>
        private void InsertMeshesToVBO(List<float> allPoints_cm, List<uint> allIndices, ref int index_indicator)
        {
            meshesIndicesStart.Clear();
            // With a null argument or list the method returns with meshesIndicesStart empty, so
            // DrawMesh then draws no mesh.
            if (allPoints_cm == null || allIndices == null || allMeshes == null)
                return;

            EVector3D bboxCenter = GetBoundingBox().Center;
            foreach (CADManager.CADInfo.Mesh mesh in allMeshes)
            {
                int indicesCnt = mesh.points.Count;

                foreach (double[] vertex in mesh.points)
                {
                    // Vertices are stored relative to the bounding box centre, so the float values
                    // stay small. DrawPolylineCollection translates by drawCenter_cm to match.
                    float x = (float)(vertex[0] - bboxCenter.X);
                    float y = (float)(vertex[1] - bboxCenter.Y);
                    float z = (float)(vertex[2] - bboxCenter.Z);
                    allPoints_cm.Add(x);
                    allPoints_cm.Add(y);
                    allPoints_cm.Add(z);
                }

                // For example, with index_indicator at 100, a face (0,1,2) is written as
                // (100,101,102).
                uint[] faces = new uint[mesh.facesIdxs.Count * 3];
                for (int i = 0; i < mesh.facesIdxs.Count; i++)
                {
                    int[] face = mesh.facesIdxs[i];
                    // Face indices are local to each mesh, so the running vertex count is added to
                    // make them index the shared buffer.
                    faces[i * 3] = (uint)face[0] + (uint)index_indicator;
                    faces[i * 3 + 1] = (uint)face[1] + (uint)index_indicator;
                    faces[i * 3 + 2] = (uint)face[2] + (uint)index_indicator;
                }
                // The indicator advances by the vertex count, not the index count, because it
                // numbers vertices.
                index_indicator += (int)indicesCnt;

                // The list is cleared at the start of every upload. DrawMesh looks up
                // starts by position, so they are read from the latest upload.
                meshesIndicesStart.Add(allIndices.Count);
                allIndices.AddRange(faces);
            }  
        }

        /// <summary>
        /// Adds one vertex and one index per point, in allPoints order, and DrawPoints relies on
        /// that order.
        /// </summary>
        private void InsertPointsToVBO(List<float> allPoints_cm, List<uint> allIndices, ref int index_indicator)
        {
            // All points take a contiguous block of single indices starting here. DrawPoints
            // addresses them by their position in allPoints.
            pointsIndicesStart = allIndices.Count;
            EVector3D bboxCenter = GetBoundingBox().Center;
            foreach (CADManager.CADInfo.Point point in allPoints)
            {
                double[] position = point.position;
                // The point's index is the current vertex count, and then the counter moves on by
                // one.
                uint pointIdx = (uint)index_indicator++;
                float x = (float)(position[0] - bboxCenter.X);
                float y = (float)(position[1] - bboxCenter.Y);
                float z = (float)(position[2] - bboxCenter.Z);
                allPoints_cm.Add(x);
                allPoints_cm.Add(y);
                allPoints_cm.Add(z);

                allIndices.Add(pointIdx);
            }
        }

        /// <summary>
        /// Draws points, polylines, texts and meshes from the uploaded buffers, after culling the
        /// whole layer by camera view and screen size. needToDraw records whether the layer passed
        /// that culling.
        /// </summary>
        public override void DrawPolylineCollection(GLParameters Glp, ref int renderedEntities)
        {
            CheckGPUState();
            // With an invalid box nothing is drawn, and needToDraw keeps its previous value.
            if (!bbox.IsValid)
                return;
            // Layers outside the view, or whose parent is not a Drawing, are skipped. The parent
            // is used as a Drawing below.
            if (Glp.Camera.CalculateClipCode(bbox) == ECamera.ClipCode.Outside || !(m_Parent is Drawing))
            {
                needToDraw = false;
                return;
            }

            Drawing drawing = GetParent;
            // The pixel threshold grows with camera distance and never drops below 1. Anything
            // whose longest edge covers fewer pixels is skipped.
            drawing.requiredPixels = Glp.Camera.CameraDistance_cm * Drawing.cameraDistanceScale;
            if (drawing.requiredPixels < 1.0)
                drawing.requiredPixels = 1.0;
            double pixelSizeOnScreen = drawing.requiredPixels;
            double longestDimension = FindLongestEdge();
            // For example, if the longest edge spans 0.5 px at the box centre while the threshold
            // is 1, the whole layer is skipped.
            if (Glp.Camera.ScreenSize_px(longestDimension, bbox.Center) < pixelSizeOnScreen)
            {
                needToDraw = false;
                return;
            }

            needToDraw = true;

            EVector3D target = Glp.Camera.TargetENZ_cm;

            // All buffer vertices were stored relative to the box centre, so translating by the
            // centre minus the camera target puts them back in place relative to the target.
            drawCenter_cm = bbox.Center;

            eGl.PushMatrix();
            eGl.glTranslate(drawCenter_cm - target);

            // Point and line settings are saved here and restored by PopAttributes, so the sizes
            // set while drawing do not carry over to later drawing.
            eGl.PushAttributes(new eGl.AttributeMask[2]
                {
                    eGl.AttributeMask.PointBit,
                    eGl.AttributeMask.LineBit
                }
            );

            GL.BindBuffer(BufferTarget.ArrayBuffer, linestripsVBO);
            // Attribute 0 reads three floats per vertex with a 12-byte stride, matching the x,y,z
            // triples written to allPoints_cm.
            GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, false, 12, IntPtr.Zero);
            GL.EnableVertexAttribArray(0);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, linestripsEBO);

            // The first point's thickness seeds DrawPoints, which changes the point size as each
            // new thickness run begins.
            if (allPoints.Count > 0 && drawPoints)
            {
                float width = (float)allPoints[0].thickness;
                int idx = 0;
                // Each kind is drawn in its own try block, so a failure is logged and the
                // remaining kinds still draw.
                try
                {
                    DrawPoints(Glp, ref width, ref idx, ref renderedEntities);
                }
                catch(Exception e)
                {
                    Alvetro.Utils.ECrashLog.sLogMessage(e.Message);
                }
            }

            if (allPolylines.Count > 0)
            {
                try
                {
                    DrawLinestrips(Glp, pixelSizeOnScreen, ref renderedEntities);
                }
                catch (Exception e)
                {
                    Alvetro.Utils.ECrashLog.sLogMessage(e.Message);
                }
            }

            if (allTexts.Count > 0 && drawTexts)
            {
                try
                {
                    DrawTexts(Glp, pixelSizeOnScreen, ref renderedEntities);
                }
                catch (Exception e)
                {
                    Alvetro.Utils.ECrashLog.sLogMessage(e.Message);
                }
            }

            if (allMeshes.Count > 0 && drawMeshes)
            {
                // Meshes are drawn filled, whatever polygon mode was set before.
                eGl.PolygonModeFrontAndBack_Fill();
                try
                {
                    DrawMeshes(Glp, pixelSizeOnScreen, ref renderedEntities);
                }
                catch(Exception e)
                {
                    Alvetro.Utils.ECrashLog.sLogMessage(e.Message);
                }
            }

            // Bindings, attributes and matrix are undone in the reverse order of setup.
            ResetBindings();

            eGl.PopAttributes();
            eGl.PopMatrix();
        }

        /// <summary>
        /// Returns the longest box edge, which is used as the layer's size for screen-size culling.
        /// </summary>
        private double FindLongestEdge()
        {
            EVector3 minVector = bbox.MinVector_Struct;
            EVector3 maxVector = bbox.MaxVector_Struct;

            double longestDimension;
            // For a one-point box, the absolute coordinates are used as the size instead of a zero
            // edge, so a single point is not always culled.
            if (minVector.x == maxVector.x && minVector.y == maxVector.y && minVector.z == maxVector.z)
            {
                // For example, a box collapsed at (2,5,4) gives 2, then 5, and stays at 5 because
                // 4 is not larger.
                longestDimension = Math.Abs(minVector.x);
                if (minVector.y > longestDimension)
                    longestDimension = Math.Abs(minVector.y);
                if (minVector.z > longestDimension)
                    longestDimension = Math.Abs(minVector.z);
            }
            else
                longestDimension = bbox.LongestEdge();
            return longestDimension;
        }

        /// <summary>
        /// Draws the points from index idx onward, starting with the run whose thickness equals
        /// pointWidth.
        /// </summary>
        private void DrawPoints(GLParameters Glp, ref float pointWidth, ref int idx, ref int renderedEntities)
        {
            // Points are not drawn beyond 1000 cm from the camera, or when the size is NaN.
            if (Glp.Camera.CameraDistance_cm > 1000 || Single.IsNaN(pointWidth))
                return;
            // renderedEntities rises once per call, so once per run of equal thickness rather than
            // once per point.
            renderedEntities++;

            eGl.PointSize(pointWidth);
            for (int i = idx; i < allPoints.Count; i++)
            {
                CADManager.CADInfo.Point point = allPoints[i];
                // An empty point colour falls back to the layer colour.
                Color clr = point.color.IsEmpty == false ? point.color : color;

                // A change in thickness starts a nested call that sets the new point size and
                // continues from this index. The current call then returns, so each point is drawn
                // only once.
                if ((float)point.thickness != pointWidth)
                {
                    float ptW = (float)point.thickness;
                    DrawPoints(Glp, ref ptW, ref i, ref renderedEntities);
                    return;
                }

                eGl.glColor(clr);
                // The byte offset is (pointsIndicesStart + i) * 4 because every index is a 4-byte
                // uint. For example, a start of 10 and i = 2 gives offset 48.
                GL.DrawElements(PrimitiveType.Points, 1, DrawElementsType.UnsignedInt, (pointsIndicesStart + i) * 4);
            }
        }

        /// <summary>
        /// Culls each text by its own corner box, then draws its strips from the offsets that
        /// InsertTextsToVBO recorded.
        /// </summary>
        private void DrawTexts(GLParameters glp, double pixelSizeOnScreen, ref int renderedEntities)
        {
            CADManager.CADInfo.Text text;
            Color textColor;

            for(int i = 0; i < allTexts.Count; i++)
            {
                text = allTexts[i];
                if (ReferenceEquals(null, text))
                    continue;
                EBoundingBox textBox = GetTextBoundingBox(text);
                if (glp.Camera.ScreenSize_px(textBox.LongestEdge(), textBox.Center) < pixelSizeOnScreen)
                    continue;
                renderedEntities++;

                textColor = text.color.IsEmpty == false ? text.color : color;
                eGl.glColor(textColor);
                // When allLetters is null the comparison with a null count is false, so that text
                // draws nothing.
                for(int j = 0; j < text.allLetters?.Count; j++)
                {
                    CADManager.CADInfo.Letter letter = text.allLetters[j];
                    for(int k = 0; k < letter.allLinestripsInfo?.Count; k++)
                    {
                        CADManager.CADInfo.LetterLinestripsEBOinfo linestripInfo = letter.allLinestripsInfo[k];
                        GL.DrawElements(PrimitiveType.LineStrip, linestripInfo.amountOfIndices, DrawElementsType.UnsignedInt,
                            linestripInfo.startIdxInEBO * 4);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a box from the text's corners alone, without its position.
        /// </summary>
        private EBoundingBox GetTextBoundingBox(CADManager.CADInfo.Text text)
        {
            EBoundingBox textBox = new EBoundingBox();
            foreach (double[] point in text.boundingBox)
                textBox.Add(point);
            return textBox;
        }

        /// <summary>
        /// Alignment does not depend on the text: every text is laid out left-aligned and
        /// bottom-aligned.
        /// </summary>
        private eGl.xAlign GetHorizontalAlign(CADManager.CADInfo.Text text)
        {
            return eGl.xAlign.Left;
        }

        private eGl.yAlign GetVerticalAlign(CADManager.CADInfo.Text text)
        {
            return eGl.yAlign.Bottom;
        }

        /// <summary>
        /// Lighting is set up once for all meshes. Colour material is disabled, so the colour comes
        /// from the material that DrawMesh sets for each mesh.
        /// </summary>
        private void DrawMeshes(GLParameters glp, double pixelSizeOnScreen, ref int renderedEntities)
        {
            eGl.BeginCameraLight();
            eGl.EnableLighting();
            eGl.DisableColorMaterial();

            for (int i = 0; i < allMeshes.Count; i++)
            {
                DrawMesh(glp, pixelSizeOnScreen, allMeshes[i], i, ref renderedEntities);
            }
            eGl.EndCameraLight();
        }

        /// <summary>
        /// mshIdx must be the mesh's position in allMeshes, because meshesIndicesStart was filled
        /// in that order.
        /// </summary>
        public void DrawMesh(GLParameters glp, double pixelSizeOnScreen, CADManager.CADInfo.Mesh mesh, int mshIdx, ref int renderedEntities)
        {
            EBoundingBox meshBoundingBox = GetMeshBoundingBox(mesh);

            // The mesh is culled by its stored min and max, so those limits must be kept current
            // when its vertices move.
            if (glp.Camera.ScreenSize_px(meshBoundingBox.LongestEdge(), meshBoundingBox.Center) < pixelSizeOnScreen)
                return;
            renderedEntities++;

            // The material is set before drawing so that lighting uses this mesh's material
            // values.
            eGl.Material(mesh.material.ambient, mesh.material.diffusse, mesh.material.specular, mesh.material.shininess);
            // Meshes without a recorded EBO start are skipped.
            if(mshIdx >= 0 && mshIdx < meshesIndicesStart.Count)
                GL.DrawElements(PrimitiveType.Triangles, mesh.facesIdxs.Count * 3, DrawElementsType.UnsignedInt, meshesIndicesStart[mshIdx] * 4);
        }

        /// <summary>
        /// Builds a box from the mesh's stored limits rather than from its vertices.
        /// </summary>
        private EBoundingBox GetMeshBoundingBox(CADManager.CADInfo.Mesh mesh)
        {
            EBoundingBox box = new EBoundingBox();
            box.Add(mesh.xmin, mesh.ymin, mesh.zmin);
            box.Add(mesh.xmax, mesh.ymax, mesh.zmax);
            return box;
        }

    }
}
