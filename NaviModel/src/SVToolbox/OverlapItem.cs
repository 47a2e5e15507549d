/*
 * Holds one survey file's outline as a list of point loops, together with an Id, a label and a
 * file id, and can save and restore itself. On construction the DTM outline tool is asked for the
 * file's outline, using settings scaled from the database cell size. The result then passes
 * through OGR to obtain a valid 2D polygon, whose rings become the stored loops. The database
 * handle itself is not saved, only its name; after loading, AssignBaseDb reattaches a database
 * when the names match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Alvetro.Common;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.SVToolbox;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Tools;
using OSGeo.OGR;

namespace NaviModel.SVToolbox
{
    public class OverlapItem : IOverlapItem, ESerializable
    {
        /// <summary>
        /// Each inner list is one ring. Points have z set to 0 after validation, or keep the values
        /// read when loading.
        /// </summary>
        private List<List<EVector3D>> _outlineList = new List<List<EVector3D>>();
        /// <summary>
        /// A fresh Guid per instance; loading overwrites it with the saved value.
        /// </summary>
        private Guid _id;
        private string _label;
        private int _fileId;
        private NaviModelBaseDB _nmBaseDb;
        private string _nmBaseDbName;
        /// <summary>
        /// Cache for OutlineAsPolygon, built on first access.
        /// </summary>
        private EPolygon2D _outlineAsPolygon;

        /// <summary>
        /// Used by serialization
        /// </summary>
        public OverlapItem()
        {
            // Each instance gets a new Id, and OGR is initialised before any geometry call in this
            // class.
            _id = Guid.NewGuid();
            Alvetro.GDAL.Initialize.Ogr();
        }

        /// <summary>
        /// Used for creation of an OverlapItem for the outline of one file
        /// </summary>
        /// <param name="naviModelBaseDb">NaviModelBaseDB handle for current project</param>
        /// <param name="fileId">File ID</param>
        public OverlapItem(NaviModelBaseDB naviModelBaseDb, int fileId) : this()
        {
            _fileId = fileId;
            _nmBaseDb = naviModelBaseDb;
            // _nmBaseDb must be set before this call, because ConstructorInitialize reads the
            // database name and the label from it.
            ConstructorInitialize(naviModelBaseDb, null);
        }

        /// <summary>
        /// Foreground construction variant 
        /// Note: This construction places many database locks on relevant tables, and should run in a
        /// temporary detached copy of the project. This way the user is allowed to, for example, select a different
        /// shapefile while shapefiles are still being constructed in the background.  
        /// </summary>
        /// <param name="naviModelBaseDb"></param>
        /// <param name="dbSurveyFile"></param>
        /// <param name="cb"></param>
        public OverlapItem(NaviModelBaseDB naviModelBaseDb, DBSurveyFile dbSurveyFile, progressCallback cb) : this()
        {
            _fileId = dbSurveyFile.fileID;
            _nmBaseDb = naviModelBaseDb;
            ConstructorInitialize(naviModelBaseDb, cb);
        }

        /// <summary>
        /// Builds the outline first, then takes the label from the file name stored for _fileId.
        /// </summary>
        private void ConstructorInitialize(NaviModelBaseDB naviModelBaseDb, progressCallback cb)
        {
            _nmBaseDbName = _nmBaseDb.getDbName();
            _outlineList = CreateOutline(naviModelBaseDb, _fileId, cb);
            _label = _nmBaseDb.getFileName(_fileId);    
        }

        private List<List<EVector3D>> CreateOutline(NaviModelBaseDB naviModelBaseDb, int fileId, progressCallback cb)
        {
            // Traced with a cell size of 2: EstimateSimplifyValue gives 2 × 0.01 × 1 × 0.5 = 0.01.
            // So remove_m is 0.01, remove_m2 is 0.0001, level is 32 − 1 = 31, and simplify_m is
            // also 0.01.
            var outlineSettings = new OutlineSettings();

            var _gridsizem = EstimateSimplifyValue(outlineSettings, naviModelBaseDb);
            outlineSettings.remove_m = _gridsizem;

            outlineSettings.remove_m2 = outlineSettings.remove_m * outlineSettings.remove_m;
            outlineSettings.removeholes = true;//because we are filling it up anyway

            outlineSettings.level = 32 - EstimateLevelOffset(outlineSettings, naviModelBaseDb);
            outlineSettings.smooth = 0;

            outlineSettings.simplify_m = EstimateSimplifyValue(outlineSettings, naviModelBaseDb);

            var outlineListTmp = Alvetro.Common.DTM.Tools.CreateOutlineOfFile.createOutlineOfFile(naviModelBaseDb, fileId, outlineSettings, cb); 

            // The raw outline from the tool is not kept; only the validated form is returned.
            return ConstructValidPerimeterPolygon(outlineListTmp);
        }

        /// <summary>
        /// Packs all loops into one OGR polygon, each loop as a linear ring, then drops z. If the
        /// polygon is invalid, it is repaired with MakeValid and parts of lower dimension are
        /// removed. An empty input, or a null result from MakeValid, yields an empty list. Each
        /// sub-geometry that has points of its own becomes one loop of 2D points with z = 0;
        /// sub-geometries without points are skipped.
        /// </summary>
        private List<List<EVector3D>> ConstructValidPerimeterPolygon(List<List<EVector3D>> outlineList)
        {
            var validOutlineList = new List<List<EVector3D>>();

            //Construct geometry form native rep
            if(outlineList.Count <= 0)
                return validOutlineList; //EMPTY
               
            var gCollection = new OSGeo.OGR.Geometry(OSGeo.OGR.wkbGeometryType.wkbPolygon);
            foreach (var sub in outlineList)
            {
                var gLinearRing = new OSGeo.OGR.Geometry(OSGeo.OGR.wkbGeometryType.wkbLinearRing);
                foreach (var point in sub)
                {
                    gLinearRing.AddPoint(point.x, point.y, point.z);
                }
                gCollection.AddGeometry(gLinearRing);
            }

            gCollection.FlattenTo2D();

            if (!gCollection.IsValid())
            {
                string[] options = {""};
                gCollection = gCollection.MakeValid(options);
                // MakeValid can return null, and then it stays null here. An empty outline is
                // returned in that case.
                gCollection = (gCollection != null ? gCollection.RemoveLowerDimensionSubGeoms() : null);
                if (gCollection == null)
                    return validOutlineList; //EMPTY
            }

            //Convert back to native representation
            var geometryCount = gCollection.GetGeometryCount();
            for (var i = 0; i < geometryCount; i++)
            {
                var validLinearRing = gCollection.GetGeometryRef(i);
                var geoType = gCollection.GetGeometryName();

                var pointCount = validLinearRing.GetPointCount();
                var subGeomCount = validLinearRing.GetGeometryCount();
                
                if (pointCount > 0)
                {

                    var corner = new [] { 0d, 0d };
                    var langLoop = new List<EVector3D>(pointCount);
                    for (var j = 0; j < pointCount; j++)
                    {
                        validLinearRing.GetPoint_2D(j, corner);
                        langLoop.Add(new EVector3D(corner[0],corner[1],0d));
                    }

                    //Now assign it to outline list
                    if(langLoop.Count > 0)
                        validOutlineList.Add(langLoop);
                }
            }
            
            return validOutlineList;
        }

        /// <summary>
        /// Always 1 here, so the outline level becomes 31.
        /// </summary>
        private int EstimateLevelOffset(OutlineSettings settings, NaviModelBaseDB naviModelBaseDb)
        {
            return 1;
        }

        /// <summary>
        /// Returns cell size × 0.01 × level offset × 0.5. With the offset fixed at 1, that is half
        /// a percent of the cell size.
        /// </summary>
        private double EstimateSimplifyValue(OutlineSettings settings, NaviModelBaseDB naviModelBaseDb)
        {
            double pointSpacing = settings.getCellSize(naviModelBaseDb) * .01;
            double simplifyVal = (EstimateLevelOffset(settings, naviModelBaseDb) * 0.5) * pointSpacing; 
            return simplifyVal;
        }

        #region Properties
        public Guid Id
        {
            get { return _id; }
        }

        public string Label
        {
            get { return _label; }
        }

        public List<List<EVector3D>> Outline
        {
            get { return _outlineList; }
        }

        /// <summary>
        /// Reads through the attached database. After loading, that database comes from
        /// AssignBaseDb with a matching name.
        /// </summary>
        public IPointDB PointDatabase
        {
            get { return _nmBaseDb.pointDB; }
        }

        /// <summary>
        /// Built once from the loops, with each point multiplied by 100, then cached and returned
        /// on later calls.
        /// </summary>
        public EPolygon2D OutlineAsPolygon
        {
            get
            {
                if (_outlineAsPolygon == null)
                {
                    var polygon = new EPolygon2D();

                    foreach (var loop in _outlineList)
                    {
                        polygon.addLoop(loop.Select(x => x = x*100).ToList());
                    }

                    _outlineAsPolygon = polygon;
                }

                return _outlineAsPolygon;
            }
        }

        #endregion Properties

        /// <summary>
        /// True only when the given id equals the stored file id.
        /// </summary>
        public bool IsValidSourceId(int sourceId)
        {
            return _fileId == sourceId;
        }

        /// <summary>
        /// Saves or loads the Id, database name, file id, label and outline string, in that order;
        /// order and names must match between save and load. When the Id is missing on load, the
        /// supplied default is a new Guid string.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            var idStr = _id.ToString();
            ser.SerializeString(ref idStr, "Id", Guid.NewGuid().ToString());
            if (ser.IsLoading())
            {
                _id = new Guid(idStr);
            }
            ser.SerializeString(ref _nmBaseDbName, "NaviModelBaseDbName", string.Empty);
            ser.SerializeInt(ref _fileId, "FileId", -1);
            ser.SerializeString(ref _label, "Label", string.Empty);
            if (ser.IsSaving())
            {
                //Output outline as string
                var outlineListAsString = OutlineList2String(_outlineList);
                ser.SerializeString(ref outlineListAsString, "OutlineListAsString", string.Empty);
            }
            else
            {
                var outlineListAsString = String.Empty;
                ser.SerializeString(ref outlineListAsString, "OutlineListAsString", string.Empty);
                // Loading replaces the outline loops with those parsed from the string.
                _outlineList = String2OutlineList(outlineListAsString);
            }
        }

        private List<List<EVector3D>> String2OutlineList(string outlineListString)
        {
            var outlineList = new List<List<EVector3D>>();

            //Read in to list of all subpolygons
            var outlineListAsStringArray  = outlineListString.Split('|');

            //Read in for every subpolygon
            for (int i = 0, size = outlineListAsStringArray.Length; i < size; i++)
            {
                var outlineLoop = outlineListAsStringArray[i]; //One subpolygon
                if(outlineLoop.Length == 0)
                    continue;
                var outlinePointList = new List<EVector3D>();
                
                var pointListTmp = outlineLoop.Split(';'); //Points in the subpolygon
                var pointListTmpSize = pointListTmp.Length;
                if (pointListTmpSize > 0)
                {
                    for (var j = 0; j < pointListTmpSize; j++)//Points in subpolygon
                    {
                        var point = pointListTmp[j];
                        var pointPositionStringArray = point.Split(',');
                        if (pointPositionStringArray.Length != 3)
                            continue;
                        
                        //Convert back to double
                        var x = Convert.ToDouble(pointPositionStringArray[0], CultureInfo.InvariantCulture);
                        var y = Convert.ToDouble(pointPositionStringArray[1], CultureInfo.InvariantCulture);
                        var z = Convert.ToDouble(pointPositionStringArray[2], CultureInfo.InvariantCulture);
                        var position = new EVector3D(x, y, z);

                        //Add the point to the pointiform
                        outlinePointList.Add(position);
                    }
                    outlineList.Add(outlinePointList);
                }
            }

            return outlineList;
        }

        /// <summary>
        /// Writes each point with pt.ToString(',', 3) followed by ';', and ends every loop with
        /// '|', so trailing separators always appear. For example, two loops give "p;p;p;|q;q;q;|".
        /// </summary>
        private string OutlineList2String(List<List<EVector3D>> outlineList)
        {
            var outlineListAsString = new StringBuilder();
            foreach (var outline in outlineList)
            {
                foreach (var pt in outline)
                {
                    outlineListAsString.Append(pt.ToString(',',3));
                    outlineListAsString.Append(";");
                }
                outlineListAsString.Append("|");
            }
            return outlineListAsString.ToString();
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            // SerializeList is not supported for this type.
            throw new NotSupportedException();
        }

        public string GetTypeName()
        {
            return "OverlapItem";
        }

        /// <summary>
        /// Attaches the database only when its name equals the saved name; otherwise the current
        /// handle is kept. It is called for every item at project load.
        /// </summary>
        public void AssignBaseDb(NaviModelBaseDB db)
        {
            if (db.getDbName() != _nmBaseDbName)
            {
                return;
            }

            _nmBaseDb = db;
        }
    }
}
