/*
 * Opens a CAD file with the Teigha libraries and turns its content into a CADInfo: layers with
 * colors, and per entity line strips, triangle meshes, points and texts. ReadFile initializes the
 * library, reads the file (names ending in .dgn go through the DGN import module, others through
 * readFile), runs LoadInfo and then shuts the library down. LoadInfo fills the layer set before
 * walking model space, because entities are kept only when their layer is in that set. Composite
 * entities are exploded and their pieces handled recursively. Scaled geometry widens cadInfo's z
 * range, which finally sets every text's z.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Teigha.Core;
using Teigha.TD;

namespace CADManager
{
    public static class CADLoader
    {
        /// <summary>
        /// Multipliers applied to coordinates as they are read: x and y by xyScale, z by zScale.
        /// Both default to 1, which leaves coordinates unchanged. Example: with xyScale 0.001 and
        /// zScale 2, a point at (2000, 500, 10) is stored as (2, 0.5, 20).
        /// </summary>
        public class ImportScale
        {
            public double zScale = 1.0;
            public double xyScale = 1.0;

            public ImportScale(double xyScale = 1, double zScale = 1)
            {
                this.xyScale = xyScale;
                this.zScale = zScale;
            }
        }

        /// <summary>
        /// Fills cadInfo from the file at fn and returns whether it was read. False comes back when
        /// library initialization fails or when the file cannot be read or imported. In those cases
        /// the exception message is added to cadInfo.errors, except when readFile simply returns
        /// null. amountOfPointsInCircle sets the sampling step for arcs and circles.
        /// loadNotVisibleLayers keeps off and frozen layers and their entities.
        /// </summary>
        public static bool ReadFile(string fn, CADInfo cadInfo, int amountOfPointsInCircle, bool loadNotVisibleLayers, ImportScale importScale)
        {
            cadInfo.filePath = fn;
            // The sampling step in radians is half a turn divided by amountOfPointsInCircle, so a
            // full circle gets about twice that many samples. For example, 36 gives a step of π/36
            // (5°) and up to 73 samples from 0 to 2π.
            cadInfo.angle_increment = Math.PI / amountOfPointsInCircle;

            // INITIALIZE ODA AND SGS FOR THIS FILE
            SystemServices systemServices = new SystemServices();
            ExHostAppServices hostAppServices = new ExHostAppServices();
            // Initialization happens on every call and is undone in UninitializeODA. Returning
            // false when an initialization below fails skips the uninitialize step.
            try { TD_Db.odInitialize(systemServices); }
            catch (OdError oal)
            {
                ECrashLog.sOnCrash(oal);
                ECrashLog.sLogMessage("Could not initialize systemServices");
                cadInfo.errors.Add(oal.Message);
                return false;
            }

            try { Globals.odgsInitialize(); }
            catch (OdError oal)
            {
                ECrashLog.sOnCrash(oal);
                ECrashLog.sLogMessage("Could not initialize globals");
                cadInfo.errors.Add(oal.Message);
                return false;
            }

            // READS FILE ACCORDING TO THE TYPE
            MemoryTransaction mTr = null;
            OdDbDatabase TDDatabase = null;
            try
            {
                // The format is chosen by extension only and case-insensitively: "Plan.DGN" takes
                // the import path, and any other name is handed to readFile.
                if (fn.ToLower().EndsWith(".dgn"))
                { mTr = ImportDgnFile(fn, out TDDatabase, hostAppServices); }
                else
                { TDDatabase = hostAppServices?.readFile(fn); }
                // A null database ends the call with false and adds no message to cadInfo.errors.
                // The library is shut down first, because it was initialized above.
                if (TDDatabase == null) { UninitializeODA(ref mTr, TDDatabase, systemServices, hostAppServices); return false; }
            }
            catch (Exception e)
            {
                // Any exception while reading, including a failed DGN import, adds its message,
                // and the library is still shut down. TDDatabase may already hold the database
                // created in ImportDgnFile, because that out parameter is assigned before the
                // import runs, so UninitializeODA disposes it. mTr is still null here, because
                // ImportDgnFile threw before returning it.
                cadInfo.errors.Add(e.Message);
                UninitializeODA(ref mTr, TDDatabase, systemServices, hostAppServices);
                return false;
            }

            // GET THE INFO OF THE LOADED FILE
            try { LoadInfo(TDDatabase, cadInfo, loadNotVisibleLayers, importScale); }
            finally
            {
                // CLOSE PREVIOUS OPENED ODA
                UninitializeODA(ref mTr, TDDatabase, systemServices, hostAppServices);
            }
            // This line is reached only when LoadInfo returns normally. An exception from LoadInfo
            // is not caught here: it leaves ReadFile after the finally block has shut the library
            // down. Problems with single entities do not arrive as exceptions but as strings in
            // cadInfo.errors, so true can come with a non-empty error list.
            return true;
        }

        /// <summary>
        /// Releases what ReadFile set up, in this order: the DGN memory transaction, then the
        /// database, then both service objects, then the graphics-system and database parts of the
        /// library. The transaction variable is cleared through ref, so the caller's copy is not
        /// stopped a second time. TDDatabase may be null, but Serv and HostApp are used without a
        /// null check, so callers pass the instances created in ReadFile.
        /// </summary>
        private static void UninitializeODA(ref MemoryTransaction mTr, OdDbDatabase TDDatabase, SystemServices Serv, ExHostAppServices HostApp)
        {
            if (mTr != null)
            {
                MemoryManager.GetMemoryManager().StopTransaction(mTr);
                mTr = null;
            }

            TDDatabase?.Dispose();
            Serv.Dispose();
            HostApp.Dispose();
            // A full collection followed by WaitForPendingFinalizers lets finalizers of
            // unreferenced wrapper objects run now. That way they run before odgsUninitialize and
            // odUninitialize below shut the library down.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Globals.odgsUninitialize();
            TD_Db.odUninitialize();
        }

        /// <summary>
        /// Loads the TD_DgnImport module through the dynamic linker and returns it. The linker
        /// wrapper is disposed on return, while the returned module is owned and disposed by the
        /// caller. A null module becomes an exception, which ReadFile records in cadInfo.errors.
        /// </summary>
        private static OdRxModule LoadDgnImportModulePtr()
        {
            using (OdRxDynamicLinker odrLinker = Globals.odrxDynamicLinker())
            {
                OdRxModule odrModule = odrLinker.loadApp("TD_DgnImport", false);
                if (odrModule == null) throw new Exception("TD_DgnImport.tx module is missing.");
                return odrModule;
            }
        }

        /// <summary>
        /// Imports the DGN file at filePath into a new database created by HostApp, and returns the
        /// memory transaction opened at the start. The importer receives its inputs as named
        /// properties: the target Database, the Services object, and the DgnPath as a variant. The
        /// wrappers for the module, importer, property dictionary and variant are each disposed
        /// when their using block ends. The database lives on through the out parameter.
        /// </summary>
        private static MemoryTransaction ImportDgnFile(string filePath, out OdDbDatabase TDDatabase, ExHostAppServices HostApp)
        {
            // On success the transaction stays open past this method and is owned by the caller,
            // which stops it in UninitializeODA.
            MemoryTransaction mTr = MemoryManager.GetMemoryManager().StartTransaction();
            using (OdRxModule odrModule = LoadDgnImportModulePtr())
            {
                using (OdDgnImportModule odmImportDGN = new OdDgnImportModule(OdRxModule.getCPtr(odrModule).Handle, false))
                {
                    using (OdDgnImport odDgnImport = odmImportDGN.create())
                    {
                        using (OdRxDictionary properties = odDgnImport.properties())
                        {
                            using (OdRxVariantValue odrVariantValue = new OdRxVariantValue(filePath))
                            {
                                // TDDatabase is assigned before import runs. If the import fails
                                // and an exception leaves this method, the caller's variable
                                // already refers to the database, and ReadFile disposes it.
                                TDDatabase = HostApp.createDatabase();
                                properties.putAt("Database", TDDatabase);
                                properties.putAt("Services", HostApp);
                                properties.putAt("DgnPath", odrVariantValue);
                                // Any result other than success stops the transaction here and
                                // throws. Because the method then returns nothing, the caller's
                                // mTr stays null, and UninitializeODA does not stop the same
                                // transaction again.
                                if (odDgnImport.import() != OdDgnImport.ImportResult.success) {
                                    MemoryManager.GetMemoryManager().StopTransaction(mTr);
                                    throw new Exception("Unable to import DGN file.");
                                }
                            }
                        }
                    }
                }
            }
            return mTr;
        }

        /// <summary>
        /// The order matters. LTSCALE is read first because the line, arc, circle and 3D polyline
        /// handlers fall back to it. Layers come before blocks because entities whose layer is not
        /// in cadInfo.layers are skipped. Texts are placed last because their z depends on the
        /// final cadInfo.zMin.
        /// </summary>
        private static void LoadInfo(OdDbDatabase TDDatabase, CADInfo cadInfo, bool loadNotVisibleLayers, ImportScale importScale)
        {
            cadInfo.LTSCALE = TDDatabase.getLTSCALE();
            GoThroughEachLayer(TDDatabase, cadInfo, loadNotVisibleLayers);
            GoThroughEachBlock(TDDatabase, cadInfo, loadNotVisibleLayers, importScale);
            FixTextZlevel(cadInfo);
        }

        /// <summary>
        /// Puts every text a hundred-thousandth of a unit below the lowest z recorded for the other
        /// geometry. Example: if lines and faces span z from 12.5 to 40, all texts end up at z
        /// 12.49999. Texts never update zMin themselves, so their original heights play no part.
        /// </summary>
        private static void FixTextZlevel(CADInfo cadInfo)
            => OffsetTextsZlevel(cadInfo.zMin - 0.00001, cadInfo.layers);

        /// <summary>
        /// Overwrites the z component of each text's position, alignment point and bounding-box
        /// corners with zTextOffset. This covers every entity filed under every layer; x and y are
        /// left as read.
        /// </summary>
        private static void OffsetTextsZlevel(double zTextOffset, HashSet<CADInfo.Layer> layers)
        {
            foreach (CADInfo.Layer layer in layers)
                foreach (CADInfo.Entity entity in layer.entities)
                    foreach (CADInfo.Text text in entity.texts)
                    {
                        text.position[2] = zTextOffset;
                        text.alignmentPoint[2] = zTextOffset;
                        foreach (double[] boundingPoint in text.boundingBox) boundingPoint[2] = zTextOffset;
                    }
        }

        /// <summary>
        /// Returns a new list holding only the layers that received at least one entity; the list
        /// passed in is not modified. An empty input gives an empty list.
        /// </summary>
        private static List<CADInfo.Layer> DeleteAllEmptyLayers(List<CADInfo.Layer> layers)
        {
            List<CADInfo.Layer> aux = new List<CADInfo.Layer>();
            foreach (CADInfo.Layer l in layers)
                if (l.entities.Count > 0) aux.Add(l);
            return aux;
        }

        // 1) GET ALL LAYERS AND THEIR INFO
        private static void GoThroughEachLayer(OdDbDatabase TDDatabase, CADInfo cadInfo, bool loadNotVisibleLayers)
        {
            // Walks every record of the layer table and turns each kept layer into a CADInfo.Layer
            // in cadInfo.layers. GoThroughEachEntity and TryExplodeBlockReference later match
            // against these names, so a layer skipped here also drops all of its entities.
            using (OdDbObjectId layers = TDDatabase.getLayerTableId())
            {
                using (OdDbLayerTable layerTable = OdDbLayerTable.cast(layers.safeOpenObject()))
                {
                    using (OdDbSymbolTableIterator iterator = layerTable.newIterator())
                    {
                        for (iterator.start(); !iterator.done(); iterator.step())
                        {
                            using (OdDbObjectId record = iterator.getRecordId())
                            {
                                using (OdDbLayerTableRecord layer = OdDbLayerTableRecord.cast(record.safeOpenObject()))
                                {
                                    // A layer counts as invisible when it is off or frozen. Such
                                    // layers are skipped unless loadNotVisibleLayers is set. In
                                    // that case they are kept and carry isInvisible = true.
                                    bool isInvisible = layer.isOff() || layer.isFrozen();
                                    if (!loadNotVisibleLayers && isInvisible)
                                        continue;

                                    // GET LAYER NAME, COLOR AND LINETYPE
                                    string layerName = layer.getName();
                                    byte red = layer.color().red();
                                    byte green = layer.color().green();
                                    byte blue = layer.color().blue();
                                    using (OdCmTransparency odTransparency = layer.transparency())
                                    {
                                        byte alpha = odTransparency.alpha();
                                        using (OdDbObjectId linetypeId = layer.linetypeObjectId())
                                        {
                                            using (OdDbObject linetypePtr = linetypeId.safeOpenObject())
                                            {
                                                // The layer color is stored as four floats holding
                                                // the raw byte values 0 to 255, in red, green, blue,
                                                // alpha order. The alpha comes from the layer's
                                                // transparency, not from its color.
                                                CADInfo.Layer odLayerInfo = new CADInfo.Layer(layerName, isInvisible, new float[] { red, green, blue, alpha });
                                                cadInfo.layers.Add(odLayerInfo);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Decides whether a linetype record is treated as dashed. The result depends only on the
        /// record's name.
        /// </summary>
        private static bool GetLineTypeInfo(OdDbObject odDbObject, double lineTypeScale)
        {
            using (OdDbLinetypeTableRecord lineTypeTableRecord = OdDbLinetypeTableRecord.cast(odDbObject))
            {
                string name = lineTypeTableRecord.getName();
                string comments = lineTypeTableRecord.comments();
                int numDashes = lineTypeTableRecord.numDashes();
                bool isScaledToFit = lineTypeTableRecord.isScaledToFit();
                double patternLenght = lineTypeTableRecord.patternLength();

                List<double> dashLeghtCollection = new List<double>();
                for (int i = 0; i < numDashes; i++)
                {
                    double dashLength = lineTypeTableRecord.dashLengthAt(i);
                    dashLeghtCollection.Add(dashLength);
                }

                bool isDashLine = false;
                // The comparison is exact and case-sensitive, so only the listed title-case and
                // upper-case spellings match. "Dashed" and "DASHED" give true, while "dashed" or
                // "DashDot" give false.
                if (name == "Border"
                    || name == "BORDER"
                    || name == "Center"
                    || name == "CENTER"
                    || name == "Dashdot"
                    || name == "DASHDOT"
                    || name == "Dashed"
                    || name == "DASHED"
                    || name == "Divide"
                    || name == "DIVIDE"
                    || name == "Dot"
                    || name == "DOT")
                {
                    isDashLine = true;
                }
                return isDashLine;
            }
        }

        // 2) GET ALL ENTITIES AND THEIR INFO
        private static void GoThroughEachBlock(OdDbDatabase TDDatabase, CADInfo cadInfo, bool loadNotVisibleLayers, ImportScale importScale)
        {
            // Get Model's Active Space
            using (OdDbObjectId modelSpaceId = TDDatabase.getModelSpaceId())
            {
                // Only the model space block record is walked here. Other block records are
                // reached through block references placed in model space, which
                // TryExplodeBlockReference expands.
                using (OdDbBlockTableRecord pBlock = OdDbBlockTableRecord.cast(modelSpaceId.safeOpenObject()))
                {
                    // Go through each Entity in such Block
                    GoThroughEachEntity(TDDatabase, pBlock, cadInfo, loadNotVisibleLayers, importScale);
                }
            }
        }

        /// <summary>
        /// Sends each model-space entity to ExtractEntityInfo unless it is invisible or sits on a
        /// layer missing from cadInfo.layers. The second test also covers layers skipped earlier as
        /// off or frozen. Each entity is opened for read and disposed after its iteration.
        /// </summary>
        private static void GoThroughEachEntity(OdDbDatabase TDDatabase, OdDbBlockTableRecord pBlock, CADInfo cadInfo, bool loadNotVisibleLayers, ImportScale importScale)
        {
            // Go through each entity of type 'pBlock'
            using (OdDbObjectIterator pBlockIter = pBlock.newIterator(true, true, true))
            {
                for (; !pBlockIter.done(); pBlockIter.step())
                {
                    using (OdDbEntity pEnt = pBlockIter.entity(OpenMode.kForRead, false))
                    {
                        if (pEnt.vb_visibility() == Visibility.kInvisible) continue;

                        string layerName = pEnt.layer();
                        // This is a linear name search over cadInfo.layers for every entity. The
                        // match is case-sensitive, so an entity on "Walls" is dropped if only
                        // "WALLS" was loaded.
                        var foundLayer = cadInfo.layers.Where((x) => x.name == layerName).FirstOrDefault();
                        if (foundLayer == null) continue;

                        // EXTRACT REAL ENTITIE INFO
                        ExtractEntityInfo(TDDatabase, pEnt, layerName, cadInfo, importScale);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one CADInfo.Entity for pEnt, keyed by its handle string, and fills it through
        /// TryGetColorByEntity and GoThroughEachEntityType before filing it under layerName. The
        /// wipeout flag starts false for every entity and is raised during type handling. An
        /// exception that escapes the handlers adds two messages to cadInfo.errors and skips the
        /// filing, so that entity is not stored.
        /// </summary>
        private static void ExtractEntityInfo(OdDbDatabase TDDatabase, OdDbEntity pEnt, string layerName, CADInfo cadInfo, ImportScale importScale)
        {
            using (OdDbHandle handle = pEnt.getDbHandle())
            {
                CADInfo.Entity entity = new CADInfo.Entity(handle.ascii(), pEnt.ToString());
                string initialType = entity.type;
                try
                {
                    bool wipeoutEntity = false;
                    TryGetColorByEntity(pEnt, entity);
                    GoThroughEachEntityType(TDDatabase, pEnt, entity, initialType, cadInfo, ref wipeoutEntity, importScale);
                    // Block references are not filed themselves. TryExplodeBlockReference has
                    // already sent each of their parts through this method as separate entities.
                    if (!(pEnt is OdDbBlockReference)) {
                        ClassifyEntityByLayer(entity, layerName, cadInfo.layers);
                    }
                }
                catch (Exception e) {
                    cadInfo.errors.Add("Entity " + handle.ascii() + " type of " + pEnt.ToString() + " cause an expectable issue and it won't be loaded");
                    cadInfo.errors.Add(e.Message);
                }
            }
        }

        /// <summary>
        /// Copies the entity's own color, at full opacity, only when it is given as a color index
        /// or an explicit RGB value. For other color methods, such as by layer or by block,
        /// entity.color is left unchanged.
        /// </summary>
        private static void TryGetColorByEntity(OdDbEntity pEnt, CADInfo.Entity entity)
        {
            using (OdCmColor odColor = pEnt.color())
            {
                // If color is set on the entity, get such color
                if (odColor.isByACI() || odColor.isByColor())
                {
                    byte red = odColor.red();
                    byte green = odColor.green();
                    byte blue = odColor.blue();
                    Color color = Color.FromArgb(255, red, green, blue);
                    entity.color = color;
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of pEnt, and the first matching test wins. Simple types
        /// add geometry to entity. 3D solids and revolved surfaces are faceted into a mesh, and
        /// block references are exploded into separate entities. Anything else is exploded into
        /// pieces that come back through GoThroughEachExplodedGeometry into this method, so one
        /// source entity can collect many line strips and meshes.
        /// </summary>
        private static void GoThroughEachEntityType(OdDbDatabase TDDatabase, OdDbEntity pEnt, CADInfo.Entity entity, string initialType, CADInfo cadInfo, ref bool wipeoutEntity, ImportScale importScale)
        {
            // Lines and faces take the wipeout flag by value. They only record whether the flag
            // was already raised when they are reached.
            if (pEnt is OdDbLine) TakeCareOfLines(pEnt, entity, cadInfo, wipeoutEntity, importScale);
            else if (pEnt is OdDbArc) TakeCareOfArcs(pEnt, entity, cadInfo, importScale);
            else if (pEnt is OdDbCircle) TakeCareOfCircles(pEnt, entity, cadInfo, importScale);
            else if (pEnt is OdDbFace) TakeCareOfFaces(pEnt, entity, wipeoutEntity, cadInfo, importScale);
            else if (pEnt is OdDbText) TakeCareOfTexts(pEnt, entity, importScale);
            else if (pEnt is OdDbPoint) TakeCareOfPoints(pEnt, entity, cadInfo, importScale);
            else if (pEnt is OdDb3dSolid || pEnt is OdDbRevolvedSurface) TryGetBestQualityIf3DModel(TDDatabase, pEnt, cadInfo, cadInfo.errors, importScale);
            else if (pEnt is OdDbBlockReference) {
                using (OdDbBlockReference blockRef = OdDbBlockReference.cast(pEnt))
                {
                    // Each exploded part becomes its own entity through TryExplodeBlockReference,
                    // so nothing is added to entity here.
                    if (blockRef != null) TryExplodeBlockReference(TDDatabase, blockRef, cadInfo, importScale);
                }
            }
            else
            {
                // Hatches are marked before explosion. Every line strip and mesh produced from the
                // hatch's pieces therefore lands in an entity flagged cameFromHatch.
                if (pEnt is OdDbHatch) entity.cameFromHatch = true;
                try {
                    // The flag is raised before explosion. Lines and faces produced from the
                    // wipeout's pieces then carry wipeOutLine and wipeOutMesh.
                    if (pEnt is OdDbWipeout) wipeoutEntity = true;
                    using (OdRxObjectPtrArray pEntSet = new OdRxObjectPtrArray())
                    {
                        // After a successful explode, the pieces are processed recursively into
                        // the same entity. When explode fails, viewports and radial dimensions are
                        // passed over. Of the remaining types, only 3D polylines get a fallback;
                        // the others add no geometry.
                        if (pEnt.explodeGeometry(pEntSet) == OdResult.eOk)
                            GoThroughEachExplodedGeometry(TDDatabase, pEntSet, entity, initialType, cadInfo, wipeoutEntity, importScale);
                        else if (!(pEnt is OdDbViewport) && !(pEnt is OdDbRadialDimension))
                        {
                            if (pEnt is OdDb3dPolyline)
                                TakeCareOf3DPolyline(pEnt, entity, cadInfo, importScale);
                        }
                    }
                }
                catch (Exception e) {
                    // Errors are caught here rather than in ExtractEntityInfo. An entity whose
                    // explode fails part-way is therefore still filed under its layer, with
                    // whatever geometry was added before the failure.
                    using (OdDbHandle handle = pEnt.getDbHandle()) {
                        cadInfo.errors.Add("Could not simplify geoemtry of " + handle.ascii() + " entity");
                        cadInfo.errors.Add(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Faceted path for 3D solids and revolved surfaces. The body is triangulated into vertex
        /// and face-index arrays, then rebuilt as a sub-D mesh carrying per-face colors, materials
        /// and mappers. That mesh is sent through ExtractEntityInfo on the mesh's layer, so its
        /// geometry lands in a new CADInfo.Entity; the entity created for pEnt gets none from this
        /// method. Every exception is caught below and written to errors.
        /// </summary>
        private static void TryGetBestQualityIf3DModel(OdDbDatabase TDDatabase, OdDbEntity pEnt, CADInfo cadInfo, List<string> errors, ImportScale importScale)
        {
            try
            {
                using (wrTriangulationParams triangulationParams = new wrTriangulationParams(true))
                {
                    using (MeshFaceterSettings comparingParams = new MeshFaceterSettings())
                    {
                        // The tolerances for normal deviation, grid aspect ratio, maximum edge
                        // length and grid line count come from a wrTriangulationParams built with
                        // true. Only the surface deviation is set directly, to 0.01.
                        comparingParams.faceterDevNormal = triangulationParams.normalTolerance;
                        comparingParams.faceterGridRatio = triangulationParams.gridAspectRatio;
                        comparingParams.faceterMaxEdgeLength = triangulationParams.maxFacetEdgeLength;
                        comparingParams.faceterMaxGrid = (ushort)triangulationParams.maxNumGridLines;
                        comparingParams.faceterDevSurface = 0.01;

                        using (OdGePoint3dArray vertexArray = new OdGePoint3dArray())
                        {
                            using (OdInt32Array faceArray = new OdInt32Array())
                            {
                                // Obtain mesh geometry, material & mapper and store it in vertexArray & faceArray
                                OdGiFaceData faceData;
                                // A result other than eOk, or an empty vertex or face array,
                                // throws OdError. The catch below turns it into two messages in
                                // errors.
                                OdResult res = TD_Db.oddbGetObjectMesh(pEnt, comparingParams, vertexArray, faceArray, out faceData);
                                if (res != OdResult.eOk)
                                    throw new OdError(res);
                                if (vertexArray.Count == 0 || faceArray.Count == 0)
                                    throw new OdError(string.Format("Empty data returned!"));

                                using (OdDbSubDMesh pMesh = OdDbSubDMesh.createObject())
                                {
                                    // Initialize mesh with the given geometry
                                    res = pMesh.setSubDMesh(vertexArray, faceArray, 0);
                                    // The mesh is set at subdivision level 0, so it keeps the
                                    // triangulated faces as given. It then takes the database
                                    // defaults and pEnt's properties, such as layer and color, so
                                    // the mesh's layer() later names pEnt's layer.
                                    if (res != OdResult.eOk) throw new OdError(res);
                                    pMesh.setDatabaseDefaults(TDDatabase);
                                    pMesh.setPropertiesFrom(pEnt);

                                    // Per-face data is optional. When present, each face index i
                                    // gets the true color, material and mapper stored at index i,
                                    // and any failing setter throws. Afterwards the face data's
                                    // arrays are deleted and the object is disposed.
                                    if (faceData != null)
                                    {
                                        int numOfFaces;
                                        pMesh.numOfFaces(out numOfFaces);
                                        using (OdDbSubentId subId = new OdDbSubentId())
                                        {
                                            using (OdCmColor color = new OdCmColor())
                                            {
                                                subId.setType(SubentType.kFaceSubentType);
                                                for (int i = 0; i < numOfFaces; i++)
                                                {
                                                    // The subentity index is carried as an IntPtr, so
                                                    // the loop counter is wrapped for each face.
                                                    subId.setIndex(new IntPtr(i));

                                                    if (faceData.HasTrueColors()) // Set color for mesh if available
                                                    {
                                                        using (OdCmEntityColor faceDataTrueColor = faceData.TrueColor(i))
                                                        {
                                                            if (faceDataTrueColor.colorMethod() != OdCmEntityColor.Methods.kNone)
                                                            {
                                                                // Take care of color info
                                                                color.setColor(faceDataTrueColor.color());
                                                                res = pMesh.setSubentColor(subId, color);
                                                                if(res != OdResult.eOk)
                                                                    throw new OdError(res);
                                                            }
                                                        }
                                                    }

                                                    if (faceData.HasMaterials())
                                                    {
                                                        // Take care of material info
                                                        using (OdDbStub odDbStub = faceData.Material(i))
                                                        {
                                                            if (odDbStub != null)
                                                                using (OdDbObjectId matId = new OdDbObjectId(odDbStub))
                                                                { res = pMesh.setSubentMaterial(subId, matId); }
                                                            if (res != OdResult.eOk) { throw new OdError(res); }
                                                        }
                                                    }

                                                    if (faceData.HasMappers())
                                                    {
                                                        // Take care of mapping info
                                                        res = pMesh.setSubentMaterialMapper(subId, faceData.Mapper(i));
                                                        if (res != OdResult.eOk) { throw new OdError(res); }
                                                    }
                                                }
                                            }
                                        }
                                        if (faceData.HasTrueColors()) faceData.DeleteTrueColors();
                                        if (faceData.HasMaterials()) faceData.DeleteMaterials();
                                        if (faceData.HasMappers()) faceData.DeleteMappers();
                                        faceData.Dispose();
                                    }
                                    // Finally, extract all the data from it
                                    ExtractEntityInfo(TDDatabase, pMesh, pMesh.layer(), cadInfo, importScale);
                                }
                            }
                        }
                    }
                }
            }
            catch (OdError ex) {
                // OdError is reported with description(), while any other exception is reported
                // with its Message behind a fixed prefix. In both cases the first message names
                // the entity by pEnt's handle.
                using (OdDbHandle handle = pEnt.getDbHandle()) {
                    errors.Add("Could not take care of model 3D info on " + handle.ascii() + " entity");
                    errors.Add(ex.description());
                }
            }
            catch (Exception e) {
                using (OdDbHandle handle = pEnt.getDbHandle()) {
                    errors.Add("Could not take care of model 3D info on " + handle.ascii() + " entity");
                    errors.Add("(CadLoader)" + e.Message);
                }
            }
        }

        /// <summary>
        /// Turns the non-blank attributes attached to blockRef into CADInfo.Text objects on entity,
        /// using the entity's color. Non-attribute objects and attributes whose text is empty or
        /// whitespace are skipped. Position, alignment point and bounding points are copied as
        /// read, and a zero thickness becomes 1.
        /// </summary>
        private static void TakeCareOfPossibleAttributesInfo(CADInfo.Entity entity, OdDbBlockReference blockRef)
        {
            using (OdDbObjectIterator it = blockRef.attributeIterator())
            {
                for (it.start(); !it.done(); it.step())
                {
                    using (OdDbEntity entity1 = it.entity())
                    {
                        if (entity1 == null)
                            continue;
                        using (OdRxClass odRxClass = OdDbAttribute.desc())
                        {
                            // isKindOf filters by class before the cast, so the cast below only
                            // sees attribute objects. The null check after the cast is a second
                            // guard.
                            if (!((OdRxObject)entity1).isKindOf(odRxClass))
                                continue;
                            using (OdDbAttribute attrib = OdDbAttribute.cast((OdRxObject)entity1))
                            {
                                if (attrib == null)
                                    continue;

                                string textString = attrib.textString();
                                if (string.IsNullOrWhiteSpace(textString))
                                    continue;
                                    
                                using (OdGePoint3d pos = attrib.position())
                                {
                                    using (OdGePoint3d aliPos = attrib.alignmentPoint())
                                    {
                                        using (OdGePoint3dArray vertices = new OdGePoint3dArray())
                                        {
                                            attrib.getBoundingPoints(vertices);
                                            // The bounding points are copied into a four-slot
                                            // array in the order returned.
                                            double[][] boundingBox = new double[4][];
                                            for (int i = 0; i < vertices.Count; i++)
                                                boundingBox[i] = new double[] { vertices[i].x, vertices[i].y, vertices[i].z };
                                            double[] position = new double[] { pos.x, pos.y, pos.z };
                                            double[] alignmentPoint = new double[] { aliPos.x, aliPos.y, aliPos.z };
                                            double rotation = attrib.rotation();
                                            double aux1 = Math.Abs(attrib.thickness());
                                            double thickness = aux1 != 0 ? aux1 : 1;
                                            double height = attrib.height();
                                            CADInfo.Text text = new CADInfo.Text(position, alignmentPoint, boundingBox, height, thickness, rotation, textString, entity.color);
                                            entity.texts.Add(text);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Explodes blockRef and sends every visible part on a loaded layer through
        /// ExtractEntityInfo, so each part becomes its own CADInfo.Entity. Nested block references
        /// come back here through that call and are expanded in turn. If explodeGeometry does not
        /// return eOk, nothing from the reference is loaded and no error is recorded.
        /// </summary>
        private static void TryExplodeBlockReference(OdDbDatabase TDDatabase, OdDbBlockReference blockRef, CADInfo cadInfo, ImportScale importScale)
        {
            // section to explode reference (block) an get its primitives
            using (OdRxObjectPtrArray subEntity = new OdRxObjectPtrArray()) {
                if (blockRef.explodeGeometry(subEntity) == OdResult.eOk) {
                    for (int j = 0; j < subEntity.Count; j++) {
                        using (OdDbEntity odEnt = OdDbEntity.cast(subEntity[j])) {
                            // Parts are filtered the same way as top-level entities in
                            // GoThroughEachEntity: invisible parts and parts whose layer is
                            // missing from cadInfo.layers are skipped.
                            if (odEnt.vb_visibility() == Visibility.kInvisible) continue;

                            string layerName = odEnt.layer();
                            var foundLayer = cadInfo.layers.Where((x) => x.name == layerName).FirstOrDefault();
                            if (foundLayer == null) continue;

                            ExtractEntityInfo(TDDatabase, odEnt, layerName, cadInfo, importScale);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds entity to the first layer whose name equals layerName exactly, then stops. With no
        /// match, the entity is dropped without any message.
        /// </summary>
        private static void ClassifyEntityByLayer(CADInfo.Entity entity, string layerName, HashSet<CADInfo.Layer> layers)
        {
            foreach (CADInfo.Layer layer in layers)
                if (layer.name == layerName){ layer.entities.Add(entity);
                    return;
                }
        }

        /// <summary>
        /// Handles the pieces produced by explodeGeometry, sending each visible one back into
        /// GoThroughEachEntityType with the same entity, so all the geometry ends up in one
        /// CADInfo.Entity. wipeoutEntity is a copy local to this call. A wipeout piece raises it
        /// for itself and for every later piece in this loop, and the by-ref call lets deeper
        /// levels raise it too.
        /// </summary>
        private static void GoThroughEachExplodedGeometry(OdDbDatabase TDDatabase, OdRxObjectPtrArray odObjects, CADInfo.Entity entity, string initialType, CADInfo cadInfo, bool wipeoutEntity, ImportScale importScale)
        {
            for (int i = 0; i < odObjects.Count; i++)
            {
                using (OdDbEntity odEnt = OdDbEntity.cast(odObjects[i]))
                {
                    string entType = odEnt.ToString();
                    // A piece whose type string equals its parent's type string is skipped. A
                    // piece of the same type as the entity that produced it is therefore not
                    // exploded again.
                    if (initialType == entType) continue;
                    if (odEnt.vb_visibility() == Visibility.kInvisible) continue;

                    if (odEnt is OdDbWipeout) wipeoutEntity = true;

                    // Re-call structure 'GoThroughEachEntityType'
                    GoThroughEachEntityType(TDDatabase, odEnt, entity, entType, cadInfo, ref wipeoutEntity, importScale);
                }
            }
        }

        /// <summary>
        /// Stores a single scaled point on entity and widens the z range with the scaled z. The
        /// thickness is the absolute value, and zero becomes 5 here, while lines, arcs, circles and
        /// texts use 1. Example: a thickness of −2 is stored as 2.
        /// </summary>
        private static void TakeCareOfPoints(OdDbEntity odEntity, CADInfo.Entity entity, CADInfo cadInfo, ImportScale importScale)
        {
            using (OdDbPoint pPoint = OdDbPoint.cast(odEntity))
            {
                using (OdGePoint3d pos = pPoint.position())
                {
                    double[] posXYZ = new double[] { pos.x, pos.y, pos.z };
                    posXYZ[0] *= importScale.xyScale;
                    posXYZ[1] *= importScale.xyScale;
                    posXYZ[2] *= importScale.zScale;
                    AssignZminZmax(posXYZ[2], cadInfo);
                    double aux1 = Math.Abs(pPoint.thickness());
                    double thickness = aux1 != 0 ? aux1 : 5;
                    CADInfo.Point point = new CADInfo.Point(posXYZ, thickness, entity.color);
                    entity.points.Add(point);
                }
            }
        }

        /// <summary>
        /// Converts a face of three or four corners into a CADInfo.Mesh of triangles, marked as
        /// wipeout when wasWipeuut is set. Corners are scaled and exact duplicates are removed,
        /// which is how a face that repeats a corner becomes a triangle. Every stored corner widens
        /// the mesh's bounding box. The triangle indices are shifted by the mesh's vertex count as
        /// read before this face is added.
        /// </summary>
        private static void TakeCareOfFaces(OdDbEntity odEntity, CADInfo.Entity entity, bool wasWipeuut, CADInfo cadInfo, ImportScale importScale)
        {
            CADInfo.Mesh mesh = new CADInfo.Mesh();
            mesh.wipeOutMesh = wasWipeuut;
            using (OdDbFace face = OdDbFace.cast(odEntity))
            {
                List<double[]> uniqueVertices = new List<double[]>();
                using (OdGePoint3d pVertex0 = new OdGePoint3d())
                {
                    for (ushort i = 0; i < 4; i++)
                    {
                        face.getVertexAt(i, pVertex0);
                        if (pVertex0 != null)
                        {
                            double[] pVertex = new double[] {
                            pVertex0.x, pVertex0.y, pVertex0.z
                            };
                            pVertex[0] *= importScale.xyScale;
                            pVertex[1] *= importScale.xyScale;
                            pVertex[2] *= importScale.zScale;
                            AssignZminZmax(pVertex[2], cadInfo);
                            // Duplicates are found by exact equality of all three scaled
                            // coordinates, so corners that differ by any rounding stay separate.
                            bool isUnique = true;
                            foreach (double[] aux in uniqueVertices) {
                                if (aux[0] == pVertex[0] && aux[1] == pVertex[1] && aux[2] == pVertex[2])
                                { isUnique = false; break; }
                            }
                            if (isUnique) uniqueVertices.Add(pVertex);
                        }
                    }
                }

                List<int[]> faces = new List<int[]>();

                // Four distinct corners give two triangles sharing the 0–2 diagonal: (0,1,2) and
                // (2,3,0). Three distinct corners give one triangle. With two or fewer, no
                // triangle is made, but the corners are still stored as points of the mesh.
                if (uniqueVertices.Count == 4)
                {
                    int[] face1 = { 0, 1, 2 };
                    int[] face2 = { 2, 3, 0 };
                    faces.Add(face1);
                    faces.Add(face2);
                }
                else if (uniqueVertices.Count == 3)
                {
                    int[] face1 = { 0, 1, 2 };
                    faces.Add(face1);
                }

                // Update the bounding box
                foreach (double[] pVertex in uniqueVertices)
                {
                    if (pVertex[0] < mesh.xmin) mesh.xmin = pVertex[0];
                    if (pVertex[1] < mesh.ymin) mesh.ymin = pVertex[1];
                    if (pVertex[2] < mesh.zmin) mesh.zmin = pVertex[2];

                    if (pVertex[0] > mesh.xmax) mesh.xmax = pVertex[0];
                    if (pVertex[1] > mesh.ymax) mesh.ymax = pVertex[1];
                    if (pVertex[2] > mesh.zmax) mesh.zmax = pVertex[2];

                    mesh.points.Add(pVertex);
                }

                // Take care of indexation
                int amountOfVertices = mesh.amountOfVertices;
                // Example: if mesh.amountOfVertices were 6 before this face, a four-corner face
                // would add triangles (6,7,8) and (8,9,6) and raise the count to 10.
                foreach (int[] faceIdx in faces)
                    mesh.facesIdxs.Add(new int[] { faceIdx[0] + amountOfVertices, faceIdx[1] + amountOfVertices, faceIdx[2] + amountOfVertices });
                mesh.amountOfVertices += uniqueVertices.Count;
            }
            entity.meshes.Add(mesh);
        }

        /// <summary>
        /// Stores a non-blank text as a CADInfo.Text using the entity's color. Position, alignment
        /// point and bounding points are scaled by ImportScale. Height and rotation are copied as
        /// read, and a zero thickness becomes 1. The z range is not updated here, and FixTextZlevel
        /// later overwrites all these z values.
        /// </summary>
        private static void TakeCareOfTexts(OdDbEntity odEntity, CADInfo.Entity entity, ImportScale importScale)
        {
            using (OdDbText pText = OdDbText.cast(odEntity))
            {
                string textString = pText.textString();
                if (string.IsNullOrWhiteSpace(textString))
                    return;
                using (OdGePoint3d pos = pText.position())
                {
                    using (OdGePoint3d aliPos = pText.alignmentPoint())
                    {
                        using (OdGePoint3dArray vertices = new OdGePoint3dArray())
                        {
                            pText.getBoundingPoints(vertices);
                            // getBoundingPoints fills vertices, which are scaled and copied in
                            // order into a box of four slots.
                            double[][] boundingBox = new double[4][];
                            for (int i = 0; i < vertices.Count; i++)
                                boundingBox[i] = new double[] { 
                                    vertices[i].x * importScale.xyScale, 
                                    vertices[i].y * importScale.xyScale,
                                    vertices[i].z * importScale.zScale
                                };

                            double[] position = new double[] { 
                                pos.x * importScale.xyScale, 
                                pos.y * importScale.xyScale,
                                pos.z * importScale.zScale
                            };

                            double[] alignmentPoint = new double[] {
                                aliPos.x * importScale.xyScale, 
                                aliPos.y * importScale.xyScale,
                                aliPos.z * importScale.zScale
                            };

                            double rotation = pText.rotation();
                            double aux1 = Math.Abs(pText.thickness());
                            double thickness = aux1 != 0 ? aux1 : 1;
                            double height = pText.height();
                            CADInfo.Text text = new CADInfo.Text(position, alignmentPoint, boundingBox, height, thickness, rotation, textString, entity.color);
                            entity.texts.Add(text);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Widens cadInfo's recorded z range to include z; it never shrinks the range. Every caller
        /// passes the z after scaling.
        /// </summary>
        private static void AssignZminZmax(double z, CADInfo cadInfo)
        {
            if (z < cadInfo.zMin) cadInfo.zMin = z;
            if (z > cadInfo.zMax) cadInfo.zMax = z;
        }

        /// <summary>
        /// Stores a line as a two-vertex CADInfo.LineStrip of its scaled start and end points, and
        /// widens the z range with both. The thickness is the absolute value, with 0 turned into 1.
        /// Whether the line is dashed comes from its linetype record, and the strip carries the
        /// wipeout flag passed in.
        /// </summary>
        private static void TakeCareOfLines(OdDbEntity odEnity, CADInfo.Entity entity, CADInfo cadInfo, bool wipeoutEntity, ImportScale importScale)
        {
            double LTSCALE = cadInfo.LTSCALE;
            using (OdDbLine pLine = OdDbLine.cast(odEnity))
            {
                using (OdGePoint3d strt = pLine.startPoint())
                {
                    using (OdGePoint3d end = pLine.endPoint())
                    {

                        double[] stt = new double[] { strt.x, strt.y, strt.z };
                        double[] ett = new double[] { end.x, end.y, end.z };
                        double aux1 = Math.Abs(pLine.thickness());
                        double thickness = aux1 != 0 ? aux1 : 1;

                        stt[0] *= importScale.xyScale;
                        ett[0] *= importScale.xyScale;
                        stt[1] *= importScale.xyScale;
                        ett[1] *= importScale.xyScale;
                        stt[2] *= importScale.zScale;
                        ett[2] *= importScale.zScale;

                        AssignZminZmax(stt[2], cadInfo);
                        AssignZminZmax(ett[2], cadInfo);
                        using (OdDbObjectId linetypeId = pLine.linetypeId())
                        {
                            using (OdDbObject linetypePtr = linetypeId.safeOpenObject())
                            {
                                double lineTypeScale = pLine.linetypeScale();
                                // The entity's linetype scale is used only when it is above 1 and
                                // differs from the drawing's LTSCALE; otherwise LTSCALE is used.
                                // Example with LTSCALE 1: an entity scale of 2.5 stays 2.5, while
                                // 0.5 or 1 becomes 1.
                                lineTypeScale = lineTypeScale > 1 && lineTypeScale != LTSCALE ? lineTypeScale : LTSCALE;
                                bool isDashLine = GetLineTypeInfo(linetypePtr, lineTypeScale);
                                List<double[]> vertices = new List<double[]>(2) { stt, ett };
                                CADInfo.LineStrip lineStrip = new CADInfo.LineStrip(vertices, entity.color, thickness, isDashLine);
                                lineStrip.wipeOutLine = wipeoutEntity;
                                entity.lineStrips.Add(lineStrip);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fallback for 3D polylines whose explode failed. Only the start and end points are read.
        /// When they are equal, the polyline is stored as a single point; otherwise it is stored as
        /// a two-vertex line strip between them. The thickness is fixed at 5 in both cases.
        /// </summary>
        private static void TakeCareOf3DPolyline(OdDbEntity pEnt, CADInfo.Entity entity, CADInfo cadInfo, ImportScale importScale)
        {
            double LTSCALE = cadInfo.LTSCALE;
            using (OdDb3dPolyline pPol = OdDb3dPolyline.cast(pEnt))
            {
                // get start and end points
                using (OdGePoint3d pStart = new OdGePoint3d())
                {
                    using (OdGePoint3d pEnd = new OdGePoint3d())
                    {
                        pPol.getStartPoint(pStart);
                        pPol.getEndPoint(pEnd);
                        double thickness = 5;

                        double[] stt = new double[] { pStart.x, pStart.y, pStart.z };
                        double[] ett = new double[] { pEnd.x, pEnd.y, pEnd.z };

                        // If it's a point, treat it as a point not a 'ODA Line Strip'
                        if (stt[0] == pEnd.x && stt[1] == pEnd.y && stt[2] == pEnd.z)
                        {
                            // Equality is tested on the raw coordinates before scaling. stt is
                            // then scaled and used as the point's position.
                            stt[0] *= importScale.xyScale;
                            stt[1] *= importScale.xyScale;
                            stt[2] *= importScale.zScale;
                            AssignZminZmax(stt[2], cadInfo);
                            CADInfo.Point point = new CADInfo.Point(stt, thickness, entity.color);
                            entity.points.Add(point);
                        }
                        // else, it's a line
                        else
                        {
                            stt[0] *= importScale.xyScale;
                            ett[0] *= importScale.xyScale;
                            stt[1] *= importScale.xyScale;
                            ett[1] *= importScale.xyScale;
                            stt[2] *= importScale.zScale;
                            ett[2] *= importScale.zScale;

                            AssignZminZmax(stt[2], cadInfo);
                            AssignZminZmax(ett[2], cadInfo);
                            using (OdDbObjectId linetypeId = pPol.linetypeId())
                            {
                                using (OdDbObject linetypePtr = linetypeId.safeOpenObject())
                                {
                                    double lineTypeScale = pPol.linetypeScale();
                                    lineTypeScale = lineTypeScale > 1 && lineTypeScale != LTSCALE ? lineTypeScale : LTSCALE;
                                    bool isDashLine = GetLineTypeInfo(linetypePtr, lineTypeScale);
                                    List<double[]> vertices = new List<double[]>(2) { stt, ett };
                                    CADInfo.LineStrip lineStrip = new CADInfo.LineStrip(vertices, entity.color, thickness, isDashLine);
                                    entity.lineStrips.Add(lineStrip);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Samples the arc into scaled points with GetAllPointsInArc and stores them as one line
        /// strip, using the same thickness and linetype rules as TakeCareOfLines. Fewer than two
        /// samples skip the arc and add a message to cadInfo.errors. By then, any samples taken
        /// have already widened the z range.
        /// </summary>
        private static void TakeCareOfArcs(OdDbEntity odEntity, CADInfo.Entity entity, CADInfo cadInfo, ImportScale importScale)
        {
            using (OdDbArc pArc = OdDbArc.cast(odEntity))
            {
                List<double[]> points = GetAllPointsInArc(pArc, cadInfo, importScale);

                double aux1 = Math.Abs(pArc.thickness());
                double thickness = aux1 != 0 ? aux1 : 1;
                if (points.Count < 2) {
                    cadInfo.errors.Add("Arc entity gave less than 2 at least points and will be skipped");
                    return;
                }

                using (OdDbObject linetypePtr = pArc.linetypeId().safeOpenObject())
                {
                    double lineTypeScale = pArc.linetypeScale();
                    lineTypeScale = lineTypeScale > 1 && lineTypeScale != cadInfo.LTSCALE ? lineTypeScale : cadInfo.LTSCALE;
                    bool isDashLine = GetLineTypeInfo(linetypePtr, lineTypeScale);
                    CADInfo.LineStrip lineStrip = new CADInfo.LineStrip(points, entity.color, thickness, isDashLine);
                    entity.lineStrips.Add(lineStrip);
                }
            }
        }

        /// <summary>
        /// Works like TakeCareOfArcs, but takes its samples over the full turn from
        /// GetAllPointsInCircle and stores them as one strip around the circle.
        /// </summary>
        private static void TakeCareOfCircles(OdDbEntity odEntity, CADInfo.Entity entity, CADInfo cadInfo, ImportScale importScale)
        {
            using (OdDbCircle pCircle = OdDbCircle.cast(odEntity))
            {
                List<double[]> points = GetAllPointsInCircle(pCircle, cadInfo, importScale);

                double aux1 = Math.Abs(pCircle.thickness());
                double thickness = aux1 != 0 ? aux1 : 1;
                if (points.Count < 2)
                {
                    cadInfo.errors.Add("Circle entity gave less than 2 at least points and will be skipped");
                    return;
                }

                using (OdDbObjectId linetypeId = pCircle.linetypeId())
                {
                    using (OdDbObject linetypePtr = linetypeId.safeOpenObject())
                    {
                        double lineTypeScale = pCircle.linetypeScale();
                        lineTypeScale = lineTypeScale > 1 && lineTypeScale != cadInfo.LTSCALE ? lineTypeScale : cadInfo.LTSCALE;
                        bool isDashLine = GetLineTypeInfo(linetypePtr, lineTypeScale);
                        CADInfo.LineStrip lineStrip = new CADInfo.LineStrip(points, entity.color, thickness, isDashLine);
                        entity.lineStrips.Add(lineStrip);
                    }
                }
            }
        }

        /// <summary>
        /// Samples the circle at parameters 0, step, 2·step and so on, using
        /// cadInfo.angle_increment as the step. Each point is scaled and widens the z range, and a
        /// parameter where getPointAtParam fails is skipped. A step of π/2 gives up to five points,
        /// at 0, π/2, π, 3π/2 and 2π, the last landing on the first. Whether 2π itself is reached
        /// depends on floating-point accumulation.
        /// </summary>
        private static List<double[]> GetAllPointsInCircle(OdDbCircle circle, CADInfo cadInfo, ImportScale importScale)
        {
            double angle_increment = cadInfo.angle_increment;
            List<double[]> points = new List<double[]>();
            // A step of +∞, from amountOfPointsInCircle 0, gives only the sample at 0.
            // TakeCareOfCircles then skips the circle.
            for (double u = 0; u <= Math.PI * 2; u += angle_increment)
            {
                using (OdGePoint3d p = new OdGePoint3d())
                {
                    if (circle.getPointAtParam(u, p) == OdResult.eOk)
                    {
                        double[] xyz = { p.x, p.y, p.z };
                        xyz[0] *= importScale.xyScale;
                        xyz[1] *= importScale.xyScale;
                        xyz[2] *= importScale.zScale;
                        AssignZminZmax(xyz[2], cadInfo);
                        points.Add(xyz);
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Samples an arc from its start angle to its end angle in steps of
        /// cadInfo.angle_increment. It returns scaled points ordered from start to end and widens
        /// the z range with each one. Equal start and end angles give an empty list. The second
        /// branch handles arcs that pass through angle 0, where the end angle is smaller than the
        /// start.
        /// </summary>
        private static List<double[]> GetAllPointsInArc(OdDbArc arc, CADInfo cadInfo, ImportScale importScale)
        {
            double angle_increment = cadInfo.angle_increment;
            List<double[]> points = new List<double[]>();
            double currAngle = arc.startAngle();
            double endAngle = arc.endAngle();

            // Example: an arc from 0 to π/2 with a step of π/36 is sampled at 0, π/36, …, 17π/36
            // (18 points), then at the exact end point, 19 in all, subject to rounding of the
            // accumulated step.
            if (currAngle < endAngle)
            {
                for (double u = currAngle; u < endAngle; u += angle_increment)
                {
                    using (OdGePoint3d p = new OdGePoint3d())
                    {
                        if (arc.getPointAtParam(u, p) == OdResult.eOk)
                        {
                            double[] xyz = { p.x, p.y, p.z };
                            xyz[0] *= importScale.xyScale;
                            xyz[1] *= importScale.xyScale;
                            xyz[2] *= importScale.zScale;
                            AssignZminZmax(xyz[2], cadInfo);
                            points.Add(xyz);
                        }
                    }
                }
                using (OdGePoint3d p = new OdGePoint3d())
                {
                    if (arc.getPointAtParam(endAngle, p) == OdResult.eOk)
                    {
                        double[] xyz = { p.x, p.y, p.z };
                        xyz[0] *= importScale.xyScale;
                        xyz[1] *= importScale.xyScale;
                        xyz[2] *= importScale.zScale;
                        AssignZminZmax(xyz[2], cadInfo);
                        points.Add(xyz);
                    }
                }
            }
            else if (currAngle > endAngle)
            {
                // Example of an arc crossing zero: start 3π/2 and end π/2 (270° to 90°) with a 5°
                // step. After the swap below, currAngle holds the end (90°) and endAngle holds the
                // start (270°). Sampling runs backwards from 90° through 0°, wrapping to 355°,
                // 350° and on towards 270°, and collects points in reverse order. The list is then
                // reversed so it reads from the start side to the end, and the point at the end
                // angle is appended.
                List<double[]> onlyExtraPointsFromZero = new List<double[]>();
                bool justStarted = false;

                double aux = currAngle;
                currAngle = endAngle;
                endAngle = aux;
                double u = currAngle;
                double uGoesTo = currAngle;
                // u keeps decreasing without wrapping, while uGoesTo is u folded into [0, 2π) by
                // mod. The loop stops once u falls below endAngle − 2π (−90° in the example). It
                // also stops when, after u has gone negative, the folded angle drops under
                // endAngle.
                while (u >= endAngle - 2 * Math.PI)
                {
                    using (OdGePoint3d p = new OdGePoint3d())
                    {
                        if (arc.getPointAtParam(uGoesTo, p) == OdResult.eOk)
                        {
                            double[] xyz = { p.x, p.y, p.z };
                            xyz[0] *= importScale.xyScale;
                            xyz[1] *= importScale.xyScale;
                            xyz[2] *= importScale.zScale;
                            AssignZminZmax(xyz[2], cadInfo);
                            onlyExtraPointsFromZero.Add(xyz);
                        }
                    }
                    u -= angle_increment;
                    // justStarted marks that the walk has passed below 0. Before that point,
                    // uGoesTo < endAngle is normal: in the example, every angle from 90° down to
                    // 0° is below 270°. The break test below therefore has to wait for this flag.
                    if (u < 0) justStarted = true;
                    uGoesTo = mod(u, 2 * Math.PI);
                    if (justStarted && uGoesTo < endAngle) break; // no more to add
                }

                for (int i = onlyExtraPointsFromZero.Count - 1; i >= 0; i--)
                    points.Add(onlyExtraPointsFromZero[i]);

                using (OdGePoint3d p = new OdGePoint3d())
                {
                    if (arc.getPointAtParam(currAngle, p) == OdResult.eOk)
                    {
                        double[] xyz = { p.x, p.y, p.z };
                        xyz[0] *= importScale.xyScale;
                        xyz[1] *= importScale.xyScale;
                        xyz[2] *= importScale.zScale;
                        AssignZminZmax(xyz[2], cadInfo);
                        points.Add(xyz);
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Returns a remainder that is never negative for a positive m. C#'s % keeps the sign of x,
        /// so a negative result is shifted up by m. Example: mod(−π/36, 2π) gives 2π − π/36, which
        /// is 355° instead of −5°.
        /// </summary>
        private static double mod(double x, double m)
        {
            double aux = x % m;
            return aux < 0 ? aux + m : aux;
        }

        /// <summary>
        /// System services for the library; the constructor first activates the library through
        /// Globals.odActivate. A failed activation is logged and swallowed, so the object is still
        /// built and ReadFile goes on to odInitialize regardless.
        /// </summary>
        private class SystemServices : RxSystemServicesImpl
        {
            public SystemServices()
            {
                try {
                    Globals.odActivate(
                        "<ODA_USER_INFO>",
                        "<ODA_USER_SIGNATURE>");
                } catch (Exception e) {
                    ECrashLog.sOnCrash(e);
                    ECrashLog.sLogMessage("Could not activate ODA");
                }
            }
        }
    }
}
