// Stand-in for Teigha.TD, the drawing-database part of the Teigha (ODA) CAD SDK's .NET wrapper, a
// commercial SDK that can't be had here. The host services open no drawing file: readFile reports
// a missing file, or a file it cannot read, as an OdError, so no database, entity or table ever
// exists; the members CADManager calls on them are kept and throw if ever reached.
using System;
using System.IO;
using Teigha.Core;

namespace Teigha.TD
{
    internal static class NoDrawing
    {
        internal static OdError Error() => new OdError(OdResult.eNotApplicable, "the CAD SDK stand-in holds no drawing data");
    }

    public enum OpenMode { kNotOpen = -1, kForRead = 0, kForWrite = 1, kForNotify = 2 }
    public enum Visibility { kInvisible = 1, kVisible = 0 }
    public enum SubentType { kNullSubentType = 0, kFaceSubentType, kEdgeSubentType, kVertexSubentType }

    public static class TD_Db
    {
        private static int initCount;

        public static void odInitialize(RxSystemServicesImpl services)
        {
            if (services == null) throw new OdError(OdResult.eInvalidInput, "no system services");
            initCount++;
        }

        public static void odUninitialize()
        {
            if (initCount == 0) throw new OdError(OdResult.eNotApplicable, "the runtime is not initialized");
            initCount--;
        }

        public static OdResult oddbGetObjectMesh(OdDbEntity entity, MeshFaceterSettings settings, OdGePoint3dArray vertices, OdInt32Array faces, out OdGiFaceData faceData)
            => throw NoDrawing.Error();
    }

    public class ExHostAppServices : OdRxObject
    {
        /// <summary>
        /// Opens a drawing file. The stand-in decodes no drawing format, so every file ends in an
        /// OdError: eFileNotFound when there is no such file, eCantOpenFile otherwise.
        /// </summary>
        public OdDbDatabase readFile(string fileName)
        {
            if (!File.Exists(fileName)) throw new OdError(OdResult.eFileNotFound, fileName);
            throw new OdError(OdResult.eCantOpenFile, fileName + " (the CAD SDK stand-in reads no drawing format)");
        }

        /// <summary>
        /// Gives an OdDbDatabase whose every member throws. The SDK's createDatabase makes a new,
        /// empty drawing database that can be read and filled.
        /// </summary>
        public OdDbDatabase createDatabase() => new OdDbDatabase();
    }

    public class OdDbStub : IDisposable { public void Dispose() { } }
    public class OdGiMapper : IDisposable { public void Dispose() { } }

    public class OdDbHandle : IDisposable
    {
        public string ascii() => throw NoDrawing.Error();
        public void Dispose() { }
    }

    public class OdCmColor : IDisposable
    {
        public bool isByACI() => throw NoDrawing.Error();
        public bool isByColor() => throw NoDrawing.Error();
        public byte red() => throw NoDrawing.Error();
        public byte green() => throw NoDrawing.Error();
        public byte blue() => throw NoDrawing.Error();
        public void setColor(uint rgb) => throw NoDrawing.Error();
        public void Dispose() { }
    }

    public class OdCmTransparency : IDisposable
    {
        public byte alpha() => throw NoDrawing.Error();
        public void Dispose() { }
    }

    public class OdDbObjectId : IDisposable
    {
        public OdDbObjectId() { }
        /// <summary>
        /// The stub argument is dropped, so the id refers to nothing. The SDK's id wraps the object
        /// the stub points to.
        /// </summary>
        public OdDbObjectId(OdDbStub stub) { }
        public OdDbObject safeOpenObject() => throw NoDrawing.Error();
        public void Dispose() { }
    }

    public class OdDbDatabase : OdRxObject
    {
        public double getLTSCALE() => throw NoDrawing.Error();
        public OdDbObjectId getLayerTableId() => throw NoDrawing.Error();
        public OdDbObjectId getModelSpaceId() => throw NoDrawing.Error();
    }

    public class OdDbObject : OdRxObject { }

    public class OdDbSymbolTableIterator : OdRxObject
    {
        public void start() => throw NoDrawing.Error();
        public bool done() => throw NoDrawing.Error();
        public void step() => throw NoDrawing.Error();
        public OdDbObjectId getRecordId() => throw NoDrawing.Error();
    }

    public class OdDbLayerTable : OdDbObject
    {
        public static OdDbLayerTable cast(OdRxObject obj) => (OdDbLayerTable)obj;
        public OdDbSymbolTableIterator newIterator() => throw NoDrawing.Error();
    }

    public class OdDbLayerTableRecord : OdDbObject
    {
        public static OdDbLayerTableRecord cast(OdRxObject obj) => (OdDbLayerTableRecord)obj;
        public bool isOff() => throw NoDrawing.Error();
        public bool isFrozen() => throw NoDrawing.Error();
        public string getName() => throw NoDrawing.Error();
        public OdCmColor color() => throw NoDrawing.Error();
        public OdCmTransparency transparency() => throw NoDrawing.Error();
        public OdDbObjectId linetypeObjectId() => throw NoDrawing.Error();
    }

    public class OdDbLinetypeTableRecord : OdDbObject
    {
        public static OdDbLinetypeTableRecord cast(OdRxObject obj) => (OdDbLinetypeTableRecord)obj;
        public string getName() => throw NoDrawing.Error();
        public string comments() => throw NoDrawing.Error();
        public int numDashes() => throw NoDrawing.Error();
        public bool isScaledToFit() => throw NoDrawing.Error();
        public double patternLength() => throw NoDrawing.Error();
        public double dashLengthAt(int index) => throw NoDrawing.Error();
    }

    public class OdDbObjectIterator : OdRxObject
    {
        public void start() => throw NoDrawing.Error();
        public bool done() => throw NoDrawing.Error();
        public void step() => throw NoDrawing.Error();
        public OdDbEntity entity() => throw NoDrawing.Error();
        public OdDbEntity entity(OpenMode mode, bool openErasedEntity) => throw NoDrawing.Error();
    }

    public class OdDbBlockTableRecord : OdDbObject
    {
        public static OdDbBlockTableRecord cast(OdRxObject obj) => (OdDbBlockTableRecord)obj;
        public OdDbObjectIterator newIterator(bool atBeginning, bool skipErased, bool sorted) => throw NoDrawing.Error();
    }

    public class OdDbEntity : OdDbObject
    {
        public static OdDbEntity cast(OdRxObject obj) => (OdDbEntity)obj;
        public Visibility vb_visibility() => throw NoDrawing.Error();
        public string layer() => throw NoDrawing.Error();
        public OdDbHandle getDbHandle() => throw NoDrawing.Error();
        public OdCmColor color() => throw NoDrawing.Error();
        public OdResult explodeGeometry(OdRxObjectPtrArray entitySet) => throw NoDrawing.Error();
        public OdDbObjectId linetypeId() => throw NoDrawing.Error();
        public double linetypeScale() => throw NoDrawing.Error();
        public void setDatabaseDefaults(OdDbDatabase db) => throw NoDrawing.Error();
        public void setPropertiesFrom(OdDbEntity source) => throw NoDrawing.Error();
    }

    public abstract class OdDbCurve : OdDbEntity
    {
        public double thickness() => throw NoDrawing.Error();
        public OdResult getPointAtParam(double param, OdGePoint3d point) => throw NoDrawing.Error();
        public OdResult getStartPoint(OdGePoint3d point) => throw NoDrawing.Error();
        public OdResult getEndPoint(OdGePoint3d point) => throw NoDrawing.Error();
    }

    public class OdDbLine : OdDbCurve
    {
        public static new OdDbLine cast(OdRxObject obj) => (OdDbLine)obj;
        public OdGePoint3d startPoint() => throw NoDrawing.Error();
        public OdGePoint3d endPoint() => throw NoDrawing.Error();
    }

    public class OdDbCircle : OdDbCurve
    {
        public static new OdDbCircle cast(OdRxObject obj) => (OdDbCircle)obj;
    }

    public class OdDbArc : OdDbCurve
    {
        public static new OdDbArc cast(OdRxObject obj) => (OdDbArc)obj;
        public double startAngle() => throw NoDrawing.Error();
        public double endAngle() => throw NoDrawing.Error();
    }

    public class OdDb3dPolyline : OdDbCurve
    {
        public static new OdDb3dPolyline cast(OdRxObject obj) => (OdDb3dPolyline)obj;
    }

    public class OdDbFace : OdDbEntity
    {
        public static new OdDbFace cast(OdRxObject obj) => (OdDbFace)obj;
        public OdResult getVertexAt(ushort index, OdGePoint3d point) => throw NoDrawing.Error();
    }

    public class OdDbText : OdDbEntity
    {
        public static new OdDbText cast(OdRxObject obj) => (OdDbText)obj;
        public string textString() => throw NoDrawing.Error();
        public OdGePoint3d position() => throw NoDrawing.Error();
        public OdGePoint3d alignmentPoint() => throw NoDrawing.Error();
        public void getBoundingPoints(OdGePoint3dArray points) => throw NoDrawing.Error();
        public double rotation() => throw NoDrawing.Error();
        public double thickness() => throw NoDrawing.Error();
        public double height() => throw NoDrawing.Error();
    }

    public class OdDbAttribute : OdDbText
    {
        public static new OdDbAttribute cast(OdRxObject obj) => (OdDbAttribute)obj;
        /// <summary>
        /// Each call makes a fresh OdRxClass around the .NET type, where the SDK returns its one
        /// registered class description. isKindOf in this stub still works with it, since it tests
        /// the .NET type.
        /// </summary>
        public static OdRxClass desc() => new OdRxClass(typeof(OdDbAttribute));
    }

    public class OdDbPoint : OdDbEntity
    {
        public static new OdDbPoint cast(OdRxObject obj) => (OdDbPoint)obj;
        public OdGePoint3d position() => throw NoDrawing.Error();
        public double thickness() => throw NoDrawing.Error();
    }

    public class OdDbBlockReference : OdDbEntity
    {
        public static new OdDbBlockReference cast(OdRxObject obj) => obj as OdDbBlockReference;
        public OdDbObjectIterator attributeIterator() => throw NoDrawing.Error();
    }

    public class OdDb3dSolid : OdDbEntity { }
    public class OdDbRevolvedSurface : OdDbEntity { }
    public class OdDbHatch : OdDbEntity { }
    public class OdDbWipeout : OdDbEntity { }
    public class OdDbViewport : OdDbEntity { }
    public class OdDbRadialDimension : OdDbEntity { }

    public class OdDbSubentId : IDisposable
    {
        public void setType(SubentType type) => throw NoDrawing.Error();
        public void setIndex(IntPtr index) => throw NoDrawing.Error();
        public void Dispose() { }
    }

    public class OdDbSubDMesh : OdDbEntity
    {
        /// <summary>
        /// Always throws, though the SDK can create a standalone mesh entity without any drawing
        /// open.
        /// </summary>
        public static OdDbSubDMesh createObject() => throw NoDrawing.Error();
        public OdResult setSubDMesh(OdGePoint3dArray vertices, OdInt32Array faces, int level) => throw NoDrawing.Error();
        public OdResult numOfFaces(out int count) => throw NoDrawing.Error();
        public OdResult setSubentColor(OdDbSubentId id, OdCmColor color) => throw NoDrawing.Error();
        public OdResult setSubentMaterial(OdDbSubentId id, OdDbObjectId material) => throw NoDrawing.Error();
        public OdResult setSubentMaterialMapper(OdDbSubentId id, OdGiMapper mapper) => throw NoDrawing.Error();
    }

    public class OdGiFaceData : IDisposable
    {
        public bool HasTrueColors() => throw NoDrawing.Error();
        public bool HasMaterials() => throw NoDrawing.Error();
        public bool HasMappers() => throw NoDrawing.Error();
        public OdCmEntityColor TrueColor(int face) => throw NoDrawing.Error();
        public OdDbStub Material(int face) => throw NoDrawing.Error();
        public OdGiMapper Mapper(int face) => throw NoDrawing.Error();
        public void DeleteTrueColors() => throw NoDrawing.Error();
        public void DeleteMaterials() => throw NoDrawing.Error();
        public void DeleteMappers() => throw NoDrawing.Error();
        public void Dispose() { }
    }

    public class wrTriangulationParams : IDisposable
    {
        public double normalTolerance, gridAspectRatio, maxFacetEdgeLength;
        public uint maxNumGridLines;
        public wrTriangulationParams(bool defaults) { }
        public void Dispose() { }
    }

    public class MeshFaceterSettings : IDisposable
    {
        public double faceterDevNormal, faceterGridRatio, faceterMaxEdgeLength, faceterDevSurface;
        public ushort faceterMaxGrid;
        public void Dispose() { }
    }

    public class OdDgnImport : OdRxObject
    {
        public enum ImportResult { success, fail, bad_database, bad_file, encrypted_file, bad_password }
        public OdRxDictionary properties() => throw NoDrawing.Error();
        public ImportResult import() => throw NoDrawing.Error();
    }

    public class OdDgnImportModule : OdRxModule
    {
        /// <summary>
        /// Both arguments are ignored and no native module is wrapped. In the SDK, this constructor
        /// wraps the given native pointer and owns it when cMemoryOwn is true.
        /// </summary>
        public OdDgnImportModule(IntPtr cPtr, bool cMemoryOwn) { }
        public OdDgnImport create() => throw NoDrawing.Error();
    }
}
