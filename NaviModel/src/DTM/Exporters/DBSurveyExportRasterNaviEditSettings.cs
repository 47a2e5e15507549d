/*
 * Collects the surfaces that have tiles in each survey's database into a map from file ID to
 * surface name, and builds from a chosen subset of them the value provider for a NaviEdit raster
 * export. The subset is chosen in one of two ways: by an identifier plus head number in the full
 * constructor or in ExportRasterInDecibel, or through the Angle, Intensity and Range buttons and a
 * list dialog in the GUI. The first selected surface sets the SurfaceScaling.
 * CreateValueProviderList then returns a single-surface provider when one map is selected. When
 * several are selected, it returns a typed block provider that merges them by mean and can add a
 * decibel converter.
 */
namespace NaviModel.DTM.Exporters
{
    using Alvetro.Common.DTM;
    using Alvetro.MGeodesy;
    using Alvetro.MGeodesy.Definitions;
    using Alvetro.Common.MGeometry;
    using Alvetro.Common.Utils;
    using SelroNor;
    using static SelroNor.AutoControl;
    using Alvetro.GDAL.Raster;
    using static Alvetro.GDAL.Raster.RasterDataTypes;
    using Alvetro.Utils;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    public class DBSurveyExportRasterNaviEditSettings : DBSurveyExportRasterSettings
    {
        /// <summary>
        /// Each letter is the character that IsNaviEditMapType expects right after "sidescan" in a
        /// surface name. The Description text is what itemDescription returns for the GUI label and
        /// for the merged provider name.
        /// </summary>
        public enum NaviEditSurfaceTypes
        {
            [Description("Angle")]
            A,
            [Description("Intensity")]
            I,
            [Description("Range")]
            R
        }

        private NaviEditSurfaceTypes _surfaceType = NaviEditSurfaceTypes.I;
        private string _surfaceSelectionString = UpdateSurfaceSelectionString("None", 0, 0);
        /// <summary>
        /// Maps file ID to surface name and is always a subset of some version of
        /// _surfaceMapDictionary. While it is empty, IsValid fails and CreateValueProviderList
        /// returns an empty list.
        /// </summary>
        private Dictionary<int, string> _selectedSurfaceMapDictionary = new Dictionary<int, string>();
        /// <summary>
        /// Built once per type from every enum value in declaration order (A, I, R). The full
        /// constructor loops over these keys in that order.
        /// </summary>
        private static readonly Dictionary<NaviEditSurfaceTypes, string> _neSurfaceTypeDictionary
            = Enum.GetValues(typeof(NaviEditSurfaceTypes))
                  .Cast<NaviEditSurfaceTypes>()
                  .ToDictionary(val => val, val => val.itemDescription());

        public DBSurveyExportRasterNaviEditSettings(List<DBSurvey> surveyList, SimpleGeodesy geodesy) : base(surveyList, geodesy)
        {
            _surfaceMapDictionary = InitializeMapSurfaceDictionary(true, out _dataBoundingbox);
        }

        /// <summary>
        /// Matches the identifier against all surfaces with tiles, not only one type. The first
        /// pass therefore uses false. If no surface matches, SelectNaviEditMapsFromIdentifyer
        /// throws before the type is derived.
        /// </summary>
        public DBSurveyExportRasterNaviEditSettings(List<DBSurvey> surveyList, SimpleGeodesy geodesy, bool gapfilling, double nodatavalue, string format, string compression, bool tiled, string surfaceNameID, double surfaceScaleFactor, int headSelection, string exportFileName) : base(surveyList, geodesy, gapfilling, nodatavalue, format, compression, tiled, surfaceNameID, surfaceScaleFactor, exportFileName)
        {
            _surfaceMapDictionary = InitializeMapSurfaceDictionary(false, out _dataBoundingbox);
            SelectNaviEditMapsFromIdentifyer(surfaceNameID, headSelection);
            // The surface type follows the first selected map, and the map list is then narrowed to that type.
            foreach (NaviEditSurfaceTypes surfaceType in _neSurfaceTypeDictionary.Keys)
            {
                // The loop has no break. If the first selected name fits several rules, the last
                // in A, I, R order wins. If it fits none, _surfaceType stays I.
                if (IsNaviEditMapType(_selectedSurfaceMapDictionary.First().Value, surfaceType) == true)
                {
                    _surfaceType = surfaceType;
                }
            }
            // Narrows the visible list to the derived type and recomputes the bounding box. The
            // selection made above is left as it is.
            _surfaceMapDictionary = InitializeMapSurfaceDictionary(true, out _dataBoundingbox);
        }

        /// <summary>
        /// Rebuilds the selection from the current _surfaceMapDictionary, so its result depends on
        /// whether that list was last built filtered or unfiltered. For example, identifier
        /// "sidescanI" with head 1 matches names containing "sidescanI1", while head -1 matches any
        /// name containing "sidescanI". An empty result throws, so callers never continue with an
        /// empty selection from here.
        /// </summary>
        private void SelectNaviEditMapsFromIdentifyer(string navieditSurfaceIdentifyer, int heads)
        {
            _selectedSurfaceMapDictionary.Clear();
            foreach (KeyValuePair<int,string> surfaceMap in _surfaceMapDictionary)
            {
                if (IsNaviEditMapType(navieditSurfaceIdentifyer, heads, surfaceMap.Value) == true)
                {
                    this._selectedSurfaceMapDictionary.Add(surfaceMap.Key, surfaceMap.Value);
                }
            }

            if (_selectedSurfaceMapDictionary.Count <= 0)
            {
                throw new DBSurveyExportRasterException("No NaviEdit surfaces exists for the specified head number "+heads.ToString()+ ". NOTE: Head number is zero base, i.e. 1st head=0, 2nd head=1 etc.");
            }

            // Scaling follows the first selected name. All selected maps are assumed to share it.
            _surfaceScaling = new SurfaceScaling(this._selectedSurfaceMapDictionary.First().Value);
        }

        public override DBSurveExporterFactory.ExporterTypes GetExporterType()
        {
            return DBSurveExporterFactory.ExporterTypes.RasterNaviEdit;
        }

        /// <summary>
        /// Walks _dtmInfoList and skips entries where any link of info.sur.tree.db is null. When
        /// addNaviEditMaps is true, only names that match the current _surfaceType are kept; when
        /// false, every surface with tiles is kept. A later entry with the same file ID overwrites
        /// the earlier name.
        /// </summary>
        protected override Dictionary<int, string> InitializeMapSurfaceDictionary(bool addNaviEditMaps, out EBoundingBox bb)
        {
            Dictionary<int, string> surfaceMapDictionary = new Dictionary<int, string>();
            bb = new EBoundingBox();
            foreach (DtmInfo info in this._dtmInfoList)
            {
                var surveyDB = info?.sur?.tree?.db;

                if (surveyDB != null)
                {
                    var surfaceArray = surveyDB.getAllSurfacesThatActuallyHaveTiles();
                    foreach (string curSurface in surfaceArray)
                    {
                        if (addNaviEditMaps == false || DBSurveyExportRasterNaviEditSettings.IsNaviEditMapType(curSurface, this._surfaceType) == true)
                        {
                            int iFileID = surveyDB.getFileID(curSurface, false);
                            // Surveys sharing one database list the same surfaces, so a file ID
                            // already present is simply kept once.
                            surfaceMapDictionary[iFileID] = curSurface;
                        }
                    }
                    // The box grows for every entry that has a database, even when none of its
                    // surfaces passed the filter.
                    bb.Add(info.bb);
                }
            }
            return surfaceMapDictionary;
        }

        /// <summary>
        /// When exportInDecibel is false, the method only clears the flag and keeps the current
        /// selection and reference value. When it is true, the flag is set before selecting. If the
        /// selection throws, the flag stays true while _dbReferenceValue keeps its old value.
        /// </summary>
        public void ExportRasterInDecibel(string surfaceIntensityId, bool exportInDecibel, double exportDecibelRefValue, int headSelection)
        {   
            _exportInDb = exportInDecibel;
            if (_exportInDb == false)
            {
                return;
            }

            SelectNaviEditMapsFromIdentifyer(surfaceIntensityId, headSelection);
            _dbReferenceValue = exportDecibelRefValue;
        }

        private static bool IsNaviEditMapType(string surface, NaviEditSurfaceTypes surfaceType)
        {
            if (surface.StartsWith("naviedit://", StringComparison.CurrentCultureIgnoreCase) == true &&
                surface.Contains("sidescanI") == true &&
                surfaceType == NaviEditSurfaceTypes.I)
            {
                return true;
            }

            if (surface.StartsWith("naviedit://", StringComparison.CurrentCultureIgnoreCase) == true &&
                surface.Contains("sidescanR") == true &&
                surfaceType == NaviEditSurfaceTypes.R)
            {
                return true;
            }

            if (surface.StartsWith("naviedit://", StringComparison.CurrentCultureIgnoreCase) == true &&
                surface.Contains("sidescanA") == true &&
                surfaceType == NaviEditSurfaceTypes.A)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any negative head number drops the head digits from the criterion. The identifier part
        /// is a case-sensitive substring test.
        /// </summary>
        private static bool IsNaviEditMapType(string surfaceIdentifyer, int headNumber, string surfaceToTest)
        {
            string surfaceNameCritaria = surfaceIdentifyer;
            if (headNumber > -1)
            {
                surfaceNameCritaria = surfaceIdentifyer + headNumber.ToString();
            }

            if (surfaceToTest.StartsWith("naviedit://", StringComparison.CurrentCultureIgnoreCase) == true &&
                surfaceToTest.Contains(surfaceNameCritaria) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// For example, ("Intensity", 2, 5) gives "Surface: Intensity [2/5]".
        /// </summary>
        private static string UpdateSurfaceSelectionString(string surfaceTypeSelected, int selected, int total)
        {
            return "Surface: " + surfaceTypeSelected + " [" + selected.ToString() + "/" + total.ToString() + "]";
        }

        /// <summary>
        /// Runs on every GUI pass. The label compares the selection count with the size of the
        /// current filtered map list, and a button press goes to OnClick.
        /// </summary>
        public override void ExposeGui(Handler v)
        {
            BaseExposeGui(v);

            v.Buttons("SelectSurfaces", new[] { "Angle...", "Intensity...", "Range..." }, OnClick);

            string surfaceTypeSelected = this._surfaceType.itemDescription();
            string surfaceSelectionString = UpdateSurfaceSelectionString(surfaceTypeSelected, this._selectedSurfaceMapDictionary.Count, this._surfaceMapDictionary.Count);
            v.Label(surfaceSelectionString);

            // Because of ||, the selection-count check is not evaluated on a pass where the type
            // check already reports dirty. Scaling is rebuilt and v.dirty is set only when the
            // selection is non-empty.
            if (DirtyCheck.begin(this, "UpdateSurfaceType")
                          .add(this._surfaceType)
                          .isDirty() ||
                DirtyCheck.begin(this, "UpdateSurfaceSelection")
                          .add(this._selectedSurfaceMapDictionary.Count)
                          .isDirty())
            {
                if (_selectedSurfaceMapDictionary.Count > 0)
                {
                    _surfaceScaling = new SurfaceScaling(this._selectedSurfaceMapDictionary.First().Value);
                    v.dirty = true;
                }
            }

            // Picks the file type by position in the key sequence of the base dictionary. The
            // index must be below the number of keys, or the list indexer throws.
            _exportFileType = DBSurveyExportRasterSettings._exporterFileTypeDictionary.Select(x => x.Key).ToList()[_selectedExportFileTypeIndex];

            v.Combo("Raster Data Type", ref this._rasterDataType);
            v.Double("No Data Value", ref this._noDataValueForRaster, "", 1.0);
            v.Combo("Compression", ref this._rasterCompression, false, true);

            // If the entered cell size is zero or negative, it is put back to the value before
            // editing. For example, entering -2 restores 1.0 if the size was 1.0.
            double originalCellSize = this._rasterCellSize;
            v.DoubleWithXYUnit("Cell Size", ref this._rasterCellSize, 1, null, enabled:true);

            if (_rasterCellSize <= 0)
            {
                _rasterCellSize = originalCellSize;
            }

            v.Check("Tiled (256x256)", ref this._tiled);
            v.Check("Apply gap filling", ref this._applyGapFilling, false);
        }

        /// <summary>
        /// Button indexes 0, 1 and 2 follow the label order Angle, Intensity, Range. Any other
        /// index keeps the type but still rebuilds and prompts. The new selection replaces the old
        /// one completely, so an empty dialog result leaves nothing selected.
        /// </summary>
        private void OnClick(int btnIdx)
        {
            switch (btnIdx)
            {
                case 0:
                    this._surfaceType = NaviEditSurfaceTypes.A;
                    break;
                case 1:
                    this._surfaceType = NaviEditSurfaceTypes.I;
                    break;
                case 2:
                    this._surfaceType = NaviEditSurfaceTypes.R;
                    break;
            }
            _surfaceMapDictionary = InitializeMapSurfaceDictionary(true,out _dataBoundingbox);
            OnMapSelectClick(out var selectedNaviEditSurfaces);
            // Names are compared ignoring case under the invariant culture. Every file ID whose
            // name was picked is selected.
            this._selectedSurfaceMapDictionary = 
                this._surfaceMapDictionary.Where(x => selectedNaviEditSurfaces.Contains(x.Value, StringComparer.InvariantCultureIgnoreCase))
                                          .ToDictionary(y => y.Key, y => y.Value);
        }

        /// <summary>
        /// Lists the names of the current type from the rebuilt map list. Indexes returned by the
        /// dialog refer to positions in naviEditSurfaceMapDictionary, so the same list is used to
        /// map them back.
        /// </summary>
        private void OnMapSelectClick(out List<string> selectedSurfaces)
        {
            selectedSurfaces = new List<string>();

            List<string> naviEditSurfaceMapDictionary = 
                this._surfaceMapDictionary.Where(x => IsNaviEditMapType(x.Value, this._surfaceType))
                                          .Select(y => y.Value).ToList();
            
            List<int> selSurfaceIndex = GetSurfacesIndexFromUserSelction(naviEditSurfaceMapDictionary);
            // A null result compares false here, so it is treated the same as an empty one.
            if (selSurfaceIndex?.Count > 0)
            {
                foreach (int idx in selSurfaceIndex)
                {
                    selectedSurfaces.Add(naviEditSurfaceMapDictionary[idx]);
                }
            }
        }

        /// <summary>
        /// Each row shows the part after the last path separator: the name without its extension,
        /// and the extension without its dot. For example, a name ending in "/b.sidescanI0" shows
        /// as Name "b", Type "sidescanI0". Row order matches surfaceMapList, so the returned
        /// indexes can be used on it directly.
        /// </summary>
        private static List<int> GetSurfacesIndexFromUserSelction(List<string> surfaceMapList)
        {
            var theadFullNameList = new List<string> { "Name", "Type" };
            List<List<string>> items = new List<List<string>>();
            for (int i = 0; i < surfaceMapList.Count; i++)
            {
                List<string> vals = new List<string>();
                string curFullPath = surfaceMapList[i];
                string mapName = Path.GetFileNameWithoutExtension(curFullPath);
                string mapType = Path.GetExtension(curFullPath).TrimStart(new char[] { '.' });
                vals.Add(mapName);
                vals.Add(mapType);
                items.Add(vals);
            }

            return EUtil.listSelectMultiple(theadFullNameList, items, "Select Map layer");
        }

        /// <summary>
        /// Base checks run first, and their error message is kept when they fail.
        /// </summary>
        public override bool IsValid(out string errorMessage)
        {
            if (base.IsValid(out errorMessage) == false)
            {
                return false;
            }
            
            if (this._selectedSurfaceMapDictionary.Count <= 0)
            {
                errorMessage = "No surfaces selected for export.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns at most one provider. The scale factor comes from _surfaceScaling, which was
        /// built from the first selected map.
        /// </summary>
        public override List<IValueProvider> CreateValueProviderList()
        {
            if (this._selectedSurfaceMapDictionary.Count <= 0)
            {
                return new List<IValueProvider>();
            }

            List<IValueProvider> providerList = new List<IValueProvider>();

            double scaleFactor = this._surfaceScaling.ScaleFactor;
            var provider = CreateValueProviderFromSelectedIdenticalSurfaceType(this._dtmInfoList, this._selectedSurfaceMapDictionary, scaleFactor);
            providerList.Add(provider);
            return providerList;
        }

        /// <summary>
        /// With exactly one map, the base single-surface provider is used. With more than one, the
        /// maps are merged and the type description is passed on as the surface name.
        /// </summary>
        private IValueProvider CreateValueProviderFromSelectedIdenticalSurfaceType(List<DtmInfo> dtmInfoList, Dictionary<int, string> selectedSurfaceMapDictionary, double providerScaling)
        {
            if (selectedSurfaceMapDictionary.Count == 1)
            {
                return CreateDBSurveyValueProvider(dtmInfoList, selectedSurfaceMapDictionary.First().Value, providerScaling);
            }
            else
            {
                var surfaceName = this._surfaceType.itemDescription();
                return CreateDBSurveyMergeTilesValueProvider(dtmInfoList, surfaceName, selectedSurfaceMapDictionary, providerScaling);
            }
        }

        /// <summary>
        /// Chooses the element type from _rasterDataType. For each type, the mean merger gets the
        /// no-data value converted with Convert, which rounds doubles to the nearest even integer
        /// (2.5 becomes 2). The conversion throws OverflowException when the value is out of range,
        /// such as -9999 for Byte. The decibel converter is added only when _exportInDb is set.
        /// </summary>
        private IValueProvider CreateDBSurveyMergeTilesValueProvider(List<DtmInfo> dtmInfoList, string surfaceName, Dictionary<int, string> selectedSurfaceMapDictionary, double providerScaling)
        {
            var surfaceNameList = selectedSurfaceMapDictionary.Select(x => x.Value).ToList();
            if (_rasterDataType == RasterDataType.Byte)
            {
                List<IBlockConverter<byte>> converterList = new List<IBlockConverter<byte>>();
                if (this._exportInDb == true)
                {
                    converterList.Add(new BlockConverterDecibel<byte>(_noDataValueForRaster, 10.0, _dbReferenceValue));
                }

                return new DBSurveyBlockProvider<byte>(dtmInfoList, surfaceNameList, new BlockMergerMeanValue<byte>(Convert.ToByte(_noDataValueForRaster)), converterList);
            }
            else if (_rasterDataType == RasterDataType.Int16)
            {
                List<IBlockConverter<short>> converterList = new List<IBlockConverter<short>>();
                if (this._exportInDb == true)
                {
                    converterList.Add(new BlockConverterDecibel<short>(_noDataValueForRaster, 10.0, _dbReferenceValue));
                }

                return new DBSurveyBlockProvider<short>(dtmInfoList, surfaceNameList, new BlockMergerMeanValue<short>(Convert.ToInt16(_noDataValueForRaster)), converterList);
            }
            else if (_rasterDataType == RasterDataType.UInt16)
            {
                List<IBlockConverter<ushort>> converterList = new List<IBlockConverter<ushort>>();
                if (this._exportInDb == true)
                {
                    converterList.Add(new BlockConverterDecibel<ushort>(_noDataValueForRaster, 10.0, _dbReferenceValue));
                }

                return new DBSurveyBlockProvider<ushort>(dtmInfoList, surfaceNameList, new BlockMergerMeanValue<ushort>(Convert.ToUInt16(_noDataValueForRaster)), converterList);
            }
            else if (_rasterDataType == RasterDataType.Int32)
            {
                List<IBlockConverter<int>> converterList = new List<IBlockConverter<int>>();
                if (this._exportInDb == true)
                {
                    converterList.Add(new BlockConverterDecibel<int>(_noDataValueForRaster, 10.0, _dbReferenceValue));
                }

                return new DBSurveyBlockProvider<int>(dtmInfoList, surfaceNameList, new BlockMergerMeanValue<int>(Convert.ToInt32(_noDataValueForRaster)), converterList);
            }
            else if (_rasterDataType == RasterDataType.UInt32)
            {
                List<IBlockConverter<uint>> converterList = new List<IBlockConverter<uint>>();
                if (this._exportInDb == true)
                {
                    converterList.Add(new BlockConverterDecibel<uint>(_noDataValueForRaster, 10.0, _dbReferenceValue));
                }

                return new DBSurveyBlockProvider<uint>(dtmInfoList, surfaceNameList, new BlockMergerMeanValue<uint>(Convert.ToUInt32(_noDataValueForRaster)), converterList);
            }
            else if (_rasterDataType == RasterDataType.Float32)
            {
                List<IBlockConverter<float>> converterList = new List<IBlockConverter<float>>();
                if (this._exportInDb == true)
                {
                    converterList.Add(new BlockConverterDecibel<float>(_noDataValueForRaster, 10.0, _dbReferenceValue));
                }

                return new DBSurveyBlockProvider<float>(dtmInfoList, surfaceNameList, new BlockMergerMeanValue<float>(Convert.ToSingle(_noDataValueForRaster)), converterList);
            }
            else if (_rasterDataType == RasterDataType.Float64)
            {
                List<IBlockConverter<double>> converterList = new List<IBlockConverter<double>>();
                if (this._exportInDb == true)
                {
                    converterList.Add(new BlockConverterDecibel<double>(_noDataValueForRaster, 10.0, _dbReferenceValue));
                }

                return new DBSurveyBlockProvider<double>(dtmInfoList, surfaceNameList, new BlockMergerMeanValue<double>(Convert.ToDouble(_noDataValueForRaster)), converterList);
            }
            else
            {
                // Any data type not handled in the branches above ends here.
                throw new RasterFacadeException(String.Format("Unsupported data type '{0}' specified for raster CreateDBSurveyTilesValueProvider.", _rasterDataType.ToString()));
            }
        }

        public override IDBSurveyExportWriter CreateExportWriter(List<IValueProvider> providerList, IExportRasterGeometry clipGeometry)
        {
            return base.CreateExportWriter(providerList, clipGeometry);
        }
    }
}
