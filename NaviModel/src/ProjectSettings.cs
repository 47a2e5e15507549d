/*
 * Builds one tree of settings sections for a project. Each section is shown in a property grid and
 * is read or written through a single ESerializer pass. The ProjectSettings constructor creates
 * every section and can then load a user template over them. Its Serialize hands the same
 * serializer to each section in a fixed order, so saving and loading share one path and IsSaving
 * or IsLoading picks the direction. Sections keep a back-reference to raise Update when an edit
 * changes which grid rows should appear. Several sections read GlobalSingleton, GlobalUnitScheme
 * or SurfaceNames while being built or displayed, so those must already be available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataIO;
using Alvetro.Common.ESerializer;
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Utils;
using static Alvetro.Utils.UnitScheme;
using static Alvetro.Utils.Extensions;
using NaviModel.Event;
using Newtonsoft.Json;

namespace NaviModel
{
    #region ProjectSettings

    /// <summary>
    /// Root ESerializable for project settings. It owns one object per section and forwards
    /// serialization to each. Loading writes into the existing section objects instead of replacing
    /// them, so a reference to a section taken before a load still points at the live values
    /// afterwards.
    /// </summary>
    public class ProjectSettings : ESerializable
    {
        /// <summary>
        /// Section objects are public fields created once in the constructor. Nothing in this class
        /// assigns them again, so they stay the same instances for the lifetime of the
        /// ProjectSettings.
        /// </summary>
        public GeneralSettings generalSettings;
        public UnitSettings unitSettings;
        public PipeSettings pipeSettings;
        public PipeTrackerSettings pipeTrackerSettings;
        public FlagSettings flagSettings;

        public ExportSettings exportSettings;
        public EventSettings eventSettings;
        public GeofenceSettings geofenceSettings;
        public NaviEditSettings navieditSettings;

        /// <summary>
        /// Raised by UnitSettings on every grid edit and by ExportSettings when the static time
        /// flag changes. The holder uses it to rebuild the grid, because several grids decide which
        /// rows to show only when they are built.
        /// </summary>
        public Action Update;

        /// <summary>
        /// Field initialisers in the sections read global state during construction: the KP unit
        /// short name in ExportSettings, the surface names in PipeSettings and the flag lines, and
        /// the current workspace in EventSettings. A ProjectSettings therefore can be created only
        /// once those globals are ready. With loadUserDefault false, every value comes from code
        /// defaults.
        /// </summary>
        public ProjectSettings(bool loadUserDefault = false)
        {
            generalSettings = new GeneralSettings(this);
            unitSettings = new UnitSettings(this);

            exportSettings = new ExportSettings(this);
            pipeSettings = new PipeSettings(this);
            // PipeTrackerSettings keeps no back-reference, unlike the other sections, and sets its
            // defaults through field initialisers.
            pipeTrackerSettings = new PipeTrackerSettings(); // init done in constructor
            flagSettings = new FlagSettings(this);
            // EventSettings reads GlobalSingleton.CurrentWorkspace in a field initialiser, so a
            // current workspace must exist before this line runs.
            eventSettings = new EventSettings(this);
            navieditSettings = new NaviEditSettings(this);

            geofenceSettings = new GeofenceSettings(this);

            // load default template if exists.
            if (loadUserDefault && File.Exists(DefaultTemplatePath))
            {
                // Loading runs only after every section object exists, because Serialize writes
                // into each one and would hit a null member if any were still unset.
                LoadXMLSettings(DefaultTemplatePath);
            }
        }

        /// <summary>
        /// The user template lives under the program data folder in
        /// ProjectTemplates\UserDefault.xml. It is read only when the constructor is called with
        /// loadUserDefault set to true.
        /// </summary>
        public static string DefaultTemplatePath => Path.Combine(EUtil.GetProgramDataFolder(), "ProjectTemplates", "UserDefault.xml");

        /// <summary>
        /// All sections write into the same root, so keys must stay unique across sections.
        /// Geofence is written last, as it is in the constructor.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            generalSettings.Serialize(ser);
            unitSettings.Serialize(ser);
            exportSettings.Serialize(ser);
            pipeSettings.Serialize(ser);
            pipeTrackerSettings.Serialize(ser);
            flagSettings.Serialize(ser);
            eventSettings.Serialize(ser);
            navieditSettings.Serialize(ser);

            geofenceSettings.Serialize(ser);
        }

        /// <summary>
        /// abs is the full target path. The whole section tree is handed to the serializer under
        /// the shared root name, and each section adds its keys through Serialize.
        /// </summary>
        public void SaveXMLSettings(string abs)
        {
            var ser = new ESerializer(abs);
            // Saving and loading must use the same root name, "GenerelSettings", spelled as it is.
            // Changing it on one side only would stop existing project files and templates from
            // loading.
            ser.Save(this, "GenerelSettings");
        }

        /// <summary>
        /// Keys absent from the file fall back to the default passed in each section's Serialize
        /// call, so an older file missing newer keys still loads. Sections whose keys are missing
        /// keep the values they had just before the load.
        /// </summary>
        public void LoadXMLSettings(string sFile)
        {            
            // A missing file is ignored and leaves every setting at its constructed default.
            if (File.Exists(sFile))
            {
                var ser = new ESerializer(sFile);
                // The current data model is passed along and may be null. UnitSettings.Serialize
                // branches on whether it is set, which changes where loaded units end up.
                ser.Load(this, "GenerelSettings", GlobalSingleton.DataModel);
            }
            else
                return;
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
            
        }

        public string GetTypeName()
        {
            // Fixed type name reported through ESerializable for the settings root.
            return "XMLSettings";
        }

        #region Eetc Settings
        /** Settings Eetc */
        public class GeneralSettings : IPropertyHost
        {
            private readonly ProjectSettings _settings;

            public enum HeadingType
            {
                Grid,
                True
            }

            public string ProjectPassword = "";
            /// <summary>
            /// Left unassigned, so it starts at Grid, the first enum member. That is also the load
            /// default in Serialize.
            /// </summary>
            public HeadingType Heading;
            public double m_DefaultVideoSpeed = 1;
            public int numDecimals = 2;
            public int m_iSpeedScroll = 500;

            public int outlineWidth = 4;
            public Color outlineColor = Color.Yellow;
            public bool autofitpalette = true;

            public GeneralSettings(ProjectSettings settings)
            {
                _settings = settings;
            }

            /// <summary>
            /// A null grid returns without adding rows; the other sections do not make this check.
            /// Rows added before the first addCategory call are not placed under any category.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                if (dgc == null)
                    return;

                dgc.addString("Project lock password", "ProjectPassword",
                    "Password to use when locking and unlocking project. If not empty, project will load locked. Press ctrl+F12 to unlock/lock");

                // Shown with "x" as the unit label and a scale of 1, so the stored value is the
                // displayed multiplier.
                dgc.addDouble("Default Video Speed", "m_DefaultVideoSpeed", "x", 1, "Default Video Speed");

                // Passes null as the unit label, unlike the decimals row, which passes an empty
                // string.
                dgc.addInt("Imaging Series Speed Scroll", "m_iSpeedScroll", null, 1,
                    "When scrolling through an imaging series, one can use the key ctrl to speed up the scrolling. One of the imaging nearest vies needs to be activated, clicked on, before the ctrl works");

                dgc.addCategory("Format");
                dgc.addInt("Number of decimals", "numDecimals", "", 1, "Preferred number of decimals in display");

                // Outline settings are listed only when the static parameters exist and
                // selectedOutline is on. They are saved either way.
                if (GlobalSingleton.glp?.StaticPar != null)
                    if (GlobalSingleton.glp.StaticPar.selectedOutline)
                    {
                        dgc.addCategory("Outline");
                        dgc.addInt("Outline width", "outlineWidth", "", 1,
                            "The width of the outline of the selected object(s). RECOMMEDATION: use values under 10");
                        dgc.addColor("Outline Colour", "outlineColor",
                            "Determine the colour of the outline surrounding the selected object(s)");
                    }

                dgc.addCategory("Heading");
                dgc.addEnum("Heading", "Heading");

                dgc.addCategory("Project behavior");
                dgc.addBool("Auto fit palette", "autofitpalette",
                    "Automatically adjust palette when adding or importing a DTM to the project");
            }

            /// <summary>
            /// Keys differ from field names, for example numDecimals is stored as DecimalCount and
            /// ProjectPassword as Password. Renaming a field leaves files readable, but renaming a
            /// key stops existing files from restoring that value.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeString(ref ProjectPassword, "Password");
                ser.SerializeDouble(ref m_DefaultVideoSpeed, "DefaultVideoSpeed", 1);
                ser.SerializeInt(ref numDecimals, "DecimalCount", 2);
                ser.SerializeInt(ref m_iSpeedScroll, "SpeedScroll", 500);

                ser.SerializeInt(ref outlineWidth, "OutlineWidth", 4);
                ser.SerializeColor(ref outlineColor, "OutlineColor", Color.Yellow);

                ser.SerializeEnum<HeadingType>(ref Heading, "HeadingType", HeadingType.Grid);
                ser.SerializeBool(ref autofitpalette, "AutoFitPalette", true);
            }
        }

        /// <summary>
        /// Holds the project units as eight fields plus the lat/lon formatter, and relates them to
        /// named schemes. The fields are working copies. The grid and apply change them, SetUnits
        /// publishes them to GlobalUnitScheme and the import units, and getScheme names the scheme
        /// they match. _lengthScheme is only the name shown in the list.
        /// </summary>
        public class UnitSettings : IPropertyHost
        {
            private readonly ProjectSettings _settings;

            /// <summary>
            /// The grid reaches these private fields through the name strings passed to addEnum.
            /// Renaming a field therefore also means changing its string in GetDynamicGrid.
            /// </summary>
            public LengthUnits _xyUnit;
            public LengthUnits _zUnit;
            /// <summary>
            /// _kpUnit starts at KP. The other units start at their enum's default value until a
            /// scheme is applied or a file is loaded.
            /// </summary>
            private LengthUnits _kpUnit = LengthUnits.KP;
            private AreaUnits _areaUnit;
            private VolumeUnits _volumeUnit;
            private DirectionUnits _directionUnit;
            private TravelTimeUnits _travelTimeUnit;
            private SpeedUnits _speedUnit;

            /// <summary>
            /// The active lat/lon formatter. After construction and after a load it always refers
            /// to one of the three instances in latlonformaters.
            /// </summary>
            public LatLonFormater llformater;
            /// <summary>
            /// The order of this array fixes the default formatter, the first entry, and the order
            /// of the Format list in the grid.
            /// </summary>
            private LatLonFormater[] latlonformaters = new LatLonFormater[]
                {new DDMMSSFormater(), new DecimalMinutesFormater(), new DecimalFormater()};

            /// <summary>
            /// Either a key of schemes or "Customized". GetDynamicGrid compares it against
            /// "Customized" to decide whether the unit rows are locked.
            /// </summary>
            private string _lengthScheme = "Metric";

            /// <summary>
            /// Keyed by the names shown in the Length Scheme list. SetUSFeet, SetFeet and SetMetric
            /// look entries up by literal key, so renaming a key without updating them raises
            /// KeyNotFoundException there.
            /// </summary>
            private Dictionary<string, scheme> schemes = new Dictionary<string, scheme>();


            public UnitSettings(ProjectSettings settings)
            {
                // Must run before anything reads schemes, because the dictionary starts empty.
                initSchemes();

                _settings = settings;

                // The first formatter in the array, DDMMSSFormater, is the default until a file
                // selects another.
                llformater = latlonformaters[0];
            }

            private void UpdateLengthScheme()
            {
                // Replaces the shown scheme name with the one that matches the current fields.
                // Nothing is published to GlobalUnitScheme.
                _lengthScheme = getScheme();
            }

            public void SetUnits()
            {
                // All eight units are published in one call, so the global scheme never holds a
                // mix of old and new units from this object.
                GlobalUnitScheme.set(_xyUnit, _zUnit, _kpUnit, _areaUnit, _volumeUnit, _directionUnit, _travelTimeUnit, _speedUnit);
                // Requires GlobalSingleton.NaviModelOptions to be set. The XY and Z import units
                // are overwritten with the project units each time this runs.
                GlobalSingleton.NaviModelOptions.GetGeneralSettings().importUnitXY = _xyUnit;
                GlobalSingleton.NaviModelOptions.GetGeneralSettings().importUnitZ = _zUnit;
            }

            /// <summary>
            /// Units stay editable only under "Customized". For example, if _lengthScheme is
            /// "Metric", the Depth row is read-only until "Customized" is picked and the grid is
            /// rebuilt.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                // Computed once when the grid is built. The individual unit rows are editable only
                // when the scheme is "Customized", so the grid must be rebuilt after the scheme
                // changes for the lock state to follow.
                var locked_scheme = _lengthScheme != "Customized";

                // Any property change in this grid, from any row and not only the scheme list,
                // raises Update through DgcOnOnPropertyChanged.
                dgc.onPropertyChanged += DgcOnOnPropertyChanged;

                dgc.addCategory("Length");
                // The returned entry is kept only to attach the scheme-change handler.
                var len = dgc.addList("Length Scheme", "_lengthScheme", schemelist(), "Predefined set of units");
                // Picking a named scheme copies all eight of its units into the fields.
                // "Customized" has no dictionary entry, so choosing it keeps the current units and
                // only unlocks the rows.
                len.onChanged += OnLengthSchemeChanged;
                // The Easting/Northing and Depth rows pass the same list of LengthUnits to
                // addEnum. Keep the two lists equal so both rows behave alike; the runline row
                // passes no list.
                dgc.addEnum("Easting/Northing", "_xyUnit", "Unit used for Easting/Northing values", null,
                    new List<object>() {LengthUnits.Centimeter, LengthUnits.Millimeter, LengthUnits.Miles, LengthUnits.KP, LengthUnits.STA, LengthUnits.NauticalMile}).setReadOnly(locked_scheme);
                dgc.addEnum("Depth", "_zUnit", "Unit used for Depth values", null,
                    new List<object>() { LengthUnits.Centimeter, LengthUnits.Millimeter, LengthUnits.Miles, LengthUnits.KP, LengthUnits.STA, LengthUnits.NauticalMile }).setReadOnly(locked_scheme);
                // The runline unit is locked by the same rule as the other unit rows, even though
                // it belongs to the Length category.
                dgc.addEnum("Runline measure", "_kpUnit", "Unit used for displaying distance along runline.", null).setReadOnly(locked_scheme);

                dgc.addCategory("Geographical");
                    // addClass exposes the settings of the formatter selected when the grid was
                    // built. After a different format is picked, the grid must be rebuilt to show
                    // that formatter's own fields.
                    dgc.addList("Format", "llformater", latlonformaters);
                    dgc.addClass(llformater);

                dgc.addCategory("Other Units");
                // The Direction, Travel Time, Area, Volume and Speed rows share the lock state of
                // the length rows, so a named scheme fixes every unit, not only lengths.
                dgc.addEnum("Direction", "_directionUnit", "Unit used in direction and heading calculations.\nNOTE: Only supported for specific components.").setReadOnly(locked_scheme);
                dgc.addEnum("Travel Time", "_travelTimeUnit", "Unit used in travel time to range calculations.\nNOTE: Only supported for specific components.").setReadOnly(locked_scheme);
                dgc.addEnum("Area", "_areaUnit", "Unit used in area calculations").setReadOnly(locked_scheme);
                dgc.addEnum("Volume", "_volumeUnit", "Unit used in volume calculations").setReadOnly(locked_scheme);
                dgc.addEnum("Speed", "_speedUnit", "Unit used in speed calculations").setReadOnly(locked_scheme);
            }

            /// <summary>
            /// The index and entry arguments are ignored. The handler reacts the same way to every
            /// edit.
            /// </summary>
            private void DgcOnOnPropertyChanged(ref int index, dynamicEntry entry)
            {
                    // Only _settings is null-checked here, so Update must have been assigned
                    // before grid edits occur.
                    _settings?.Update.Invoke();
            }

            /// <summary>
            /// Units go first and the formatter choice second, both in the same serializer pass.
            /// Loading a file never calls SetUnits.
            /// </summary>
            public void Serialize(ESerializer ser)
            {

                // When saving, the values written come from the global unit scheme and not from
                // this object's fields, so SetUnits must have pushed the fields before a save for
                // edits to persist.
                if (ser.IsSaving())
                {
                    // The unit values come from GlobalUnitScheme, not from this object's fields.
                    GlobalUnitScheme.Serialize(ser, null);
                }
                else
                {
                    // Without a data model, loading goes straight into the global scheme. The
                    // fields here are then left untouched and the scheme name is not recomputed.
                    if (GlobalSingleton.DataModel == null)
                    {
                        GlobalUnitScheme.Serialize(ser, null); // will load defaults.. and also set units
                    }
                    else
                    {
                        // With a data model, the file is read into a separate UnitScheme so the
                        // global units stay unchanged. The values are only copied into these
                        // fields, and they reach the global scheme when SetUnits is called.
                        UnitScheme u = new UnitScheme();
                        GlobalUnitScheme.Serialize(ser, u); // get values


                        _xyUnit = u.GetXYUnit();
                        _zUnit = u.GetZUnit();
                        _kpUnit = u.GetKPUnit();
                        _areaUnit = u.GetAreaUnit();
                        _volumeUnit = u.GetVolumeUnit();
                        _directionUnit = u.GetDirectionUnit();
                        _travelTimeUnit = u.GetTravelTimeUnit();
                        _speedUnit = u.GetSpeedUnit();

                        // Recomputes the scheme name from the loaded units so the grid shows
                        // "Metric", a similar named scheme, or "Customized".
                        UpdateLengthScheme();
                    }
                }

                // The stored choice is resolved against the instances in latlonformaters, so
                // llformater is always one of those three objects and never a fresh copy.
                ser.SerializeOptions<LatLonFormater>("LatLonFormater", ref llformater, latlonformaters);
            }


            internal void SetUSFeet()
            {
                // apply, then SetUnits, then the view refresh, in that order. The views and
                // notifications must see the global units already switched. Keep the same order in
                // SetFeet and SetMetric.
                apply(schemes["US Survey Feet"]);
                // Also sets the general import units for XY and Z to the project units.
                SetUnits();
                OnProjectUnitChanged();
            }

            internal void SetFeet()
            {
                // Imperial differs from US Survey Feet only in its Easting/Northing and Depth
                // unit, InternationalFeet instead of USSurveyFeet.
                apply(schemes["Imperial"]);
                SetUnits();
                OnProjectUnitChanged();
            }

            internal void SetMetric()
            {
                // Metric is the only scheme with metre lengths and square or cubic metre area and
                // volume.
                apply(schemes["Metric"]);
                SetUnits();
                OnProjectUnitChanged();
            }

            /// <summary>
            /// GlobalSingleton.DataModel is used without a null check, so SetUSFeet, SetFeet and
            /// SetMetric need a loaded data model.
            /// </summary>
            private void OnProjectUnitChanged()
            {
                //update shown views after changing unit        
                GlobalSingleton.updateAllViews();
                // Update LEA and AB trackpoints 
                GlobalSingleton.DataModel.Notify(ENMSelectable.NotificationType.ProjectSettingsChanged);

            }

            /// <summary>
            /// Bundles the same eight units as the outer fields. Adding a unit means updating this
            /// class, apply, match, initSchemes, SetUnits and the load branch of Serialize
            /// together.
            /// </summary>
            private class scheme
            {
                public LengthUnits _xyUnit;
                public LengthUnits _zUnit;
                public LengthUnits _kpUnit;
                public AreaUnits _areaUnit;
                public VolumeUnits _volumeUnit;
                public DirectionUnits _directionUnit;
                public TravelTimeUnits _travelTimeUnit;
                public SpeedUnits _speedUnit;
            }

            /// <summary>
            /// Returns the first named scheme whose eight units all equal the current ones,
            /// otherwise "Customized". The three predefined schemes differ in their
            /// Easting/Northing unit, so at most one can match.
            /// </summary>
            private string getScheme()
            {
                // Because at most one named scheme can match, the order in which the dictionary is
                // walked does not change the result.
                foreach (var kvpair in schemes)
                    if (match(kvpair.Value))
                        return kvpair.Key;

                return "Customized";
            }


            /// <summary>
            /// Only the fields change here. SetUnits is not called, so GlobalUnitScheme keeps the
            /// previous units until something else publishes them.
            /// </summary>
            private void OnLengthSchemeChanged()
            {
                scheme s;
                if (schemes.TryGetValue(_lengthScheme, out s))
                    apply(s);
            }

            /// <summary>
            /// "Customized" is always appended last so the list offers it even though it has no
            /// entry in schemes.
            /// </summary>
            private List<string> schemelist()
            {
                // Starts from the dictionary keys, so a scheme added in initSchemes appears in the
                // list without further changes.
                var l = new List<string>();
                l.AddRange(schemes.Keys);
                l.Add("Customized");
                return l;
            }

            /// <summary>
            /// Copies all eight units but neither updates _lengthScheme nor publishes anything.
            /// Callers decide whether SetUnits follows.
            /// </summary>
            private void apply(scheme s)
            {
                _xyUnit = s._xyUnit;
                _zUnit = s._zUnit;
                _kpUnit = s._kpUnit;
                _areaUnit = s._areaUnit;
                _volumeUnit = s._volumeUnit;
                _directionUnit = s._directionUnit;
                _travelTimeUnit = s._travelTimeUnit;
                _speedUnit = s._speedUnit;
            }

            private bool match(scheme s)
            {
                // All eight must be equal. For example, Metric units with the speed unit changed
                // away from Mps match no scheme, so getScheme returns "Customized".
                bool a = _xyUnit == s._xyUnit &&
                         _zUnit == s._zUnit &&
                         _kpUnit == s._kpUnit &&
                         _areaUnit == s._areaUnit &&
                         _volumeUnit == s._volumeUnit &&
                         _directionUnit == s._directionUnit &&
                         _travelTimeUnit == s._travelTimeUnit &&
                         _speedUnit == s._speedUnit;

                return a;
            }

            private void initSchemes()
            {
                // All three schemes share Degree, Seconds and Mps. US Survey Feet and Imperial
                // also share SquareUSft, CubicUSft and a Miles runline unit, so only their XY and
                // Z units tell them apart.
                schemes["Metric"] = new scheme()
                {
                    _xyUnit = LengthUnits.Meter, _zUnit = LengthUnits.Meter, _kpUnit = LengthUnits.KP,
                    _areaUnit = AreaUnits.SquareMeter, _volumeUnit = VolumeUnits.CubicMeter,
                    _directionUnit = DirectionUnits.Degree, _travelTimeUnit = TravelTimeUnits.Seconds,
                    _speedUnit = SpeedUnits.Mps
                };
                schemes["US Survey Feet"] = new scheme()
                    {
                        _xyUnit = LengthUnits.USSurveyFeet, _zUnit = LengthUnits.USSurveyFeet, _kpUnit = LengthUnits.Miles,
                        _areaUnit = AreaUnits.SquareUSft, _volumeUnit = VolumeUnits.CubicUSft,
                        _directionUnit = DirectionUnits.Degree, _travelTimeUnit = TravelTimeUnits.Seconds,
                        _speedUnit = SpeedUnits.Mps
                    };
                schemes["Imperial"] = new scheme()
                    {
                        _xyUnit = LengthUnits.InternationalFeet, _zUnit = LengthUnits.InternationalFeet, _kpUnit = LengthUnits.Miles,
                        _areaUnit = AreaUnits.SquareUSft, _volumeUnit = VolumeUnits.CubicUSft,
                        _directionUnit = DirectionUnits.Degree, _travelTimeUnit = TravelTimeUnits.Seconds,
                        _speedUnit = SpeedUnits.Mps
                    };

            }
        }

        /// <summary>
        /// Export options: the default file name template, cross-profile geometry, event image and
        /// video extraction, machine-learning export, export header text and a camera record
        /// folder. Lengths named with _cm are stored in centimetres and shown in the XY unit
        /// through a 0.01 scale.
        /// </summary>
        public class ExportSettings : IPropertyHost
        {
            /// <summary>
            /// For example, 1000 cm gives 5 m on each side of the flagline.
            /// </summary>
            public int m_nProfileWidth_cm = 1000;
            /// <summary>
            /// A raw profile entry with fewer points than this count is dropped from the export,
            /// per the grid help text.
            /// </summary>
            public int m_nRemoveProfileIfLessXPoints = 200;
            public double m_dRawProfileThickness_cm = 5;



            /// <summary>
            /// Used only to raise Update when the static time flag changes.
            /// </summary>
            private readonly ProjectSettings _projectSettings;
            public bool m_bKeeptreeStructure;
            /// <summary>
            /// The image offset in seconds, stored under the key VideoImageOffset.
            /// </summary>
            public int m_iOffset_s;
            public int m_iVideoOffset_s;
            public bool m_bUseStaticTime;
            /// <summary>
            /// How many directory levels to step back from a video file when indexing. The grid
            /// help shows one level back from a dated subfolder.
            /// </summary>
            public int m_iVideoDirectoryLevelsBack;


            public ExportSettings(ProjectSettings projectSettings)
            {
                _projectSettings = projectSettings;
            }

            /// <summary>
            /// Placeholders such as &lt;minKP&gt;, &lt;maxKP&gt; and &lt;Date&gt; are listed in the
            /// grid help. The same text is the load default in Serialize.
            /// </summary>
            public string m_sExportFileName = "ExportFile_KP<minKP>_<maxKP>_<Date>";
            
            #region HeaderInfo Fields
            /// <summary>
            /// Header strings start empty and are saved under keys named like the field without its
            /// m_s prefix, for example m_sWorkOrderNr as WorkOrderNr.
            /// </summary>
            public string m_sENS = "";
            public string m_sPipeLineSystem = "";
            public string m_sContractNumber = "";
            public string m_sVersionFormat = "";
            public string m_sOuterDiameter = "";
            public string m_sCompanyName = "";
            public string m_sWorkOrderNr = ""; // Work Order Number (defined by company)
            public string m_sWorkPackageNr = ""; // The number of the Work Package used at the company
            public string m_sContractorName = "";
            public string m_sVessel = "";

            #region NaviModel-OutputSystems
            public string m_sTypeOfVehicle = ""; // ROV, TS Towframe sonar 
            public string m_sReportReference = "";
            public string m_sDocumentNo = "";
            public string m_sSurveyAreaId = "";
            public string m_sSurfaceNavigationSystem = "";
            public string m_sSubseaNavigationSystem = "";
            public string m_sDatum = "";
            public string m_sHorizontalDatum = "";
            public string m_sVerticalDatum = "";
            public string m_sEquipmentUsed = "";
            #endregion

            public string m_sComments = ""; // Free text field

            #endregion

            #region DeepLearning
            /**Deep Learning*/
            public string m_sDynamicBlackListFilePath = "";
            public string m_sStaticBlackListFilePath = "";
            public string m_sDeepLearningExportTag = "";
            public int m_nNumberOfPoints = 2000;
            /// <summary>
            /// 20 cm is shown as 0.2 in the XY unit through the 0.01 scale used in the grid.
            /// </summary>
            public double m_dRawPointGatherWidth_cm = 20;
            public string m_sEventVideoImagesPath = "";
            /// <summary>
            /// The KP unit short name is inserted when the object is constructed. A later change of
            /// KP unit does not rewrite this text.
            /// </summary>
            public string m_sEventFileName = GlobalUnitScheme.GetKPUnitShortName() + "_<d," + GlobalUnitScheme.GetKPUnitShortName() + ":XXXX.XXX> <d,Dynamic Time (Local):yyyyMMddHHmmss.fff> <camera>";
            /// <summary>
            /// The number of images taken on each side of an event, so 2 means up to four images
            /// around it, per the grid help.
            /// </summary>
            public int m_iNoOfImages = 2;
            /// <summary>
            /// The video clip length in seconds, stored under VideoDuration.
            /// </summary>
            public int m_iDuration_s = 10;
            public string m_sKey = "";
            public string CameraStreamRecordFolder = "";
            #endregion

            /// <summary>
            /// Walks every event in the data model and collects its static keys. The list is built
            /// when called, but Distinct runs only when the grid enumerates the result.
            /// </summary>
            private IEnumerable<string> GetEventStaticProperties()
            {
                var events = GlobalSingleton.DataModel.GetEvents();
                var list = new List<string>();
                foreach (var @event in events)
                {
                    var keys = @event.GetStaticKeys();
                    list.AddRange(keys);
                }
                // Static keys shared by several events are listed once. Reading the list requires
                // GlobalSingleton.DataModel to be set.
                return list.Distinct();
            }

            /// <summary>
            /// The event file name help text is built from the KP unit short name each time the
            /// grid is built, so it follows the current unit. m_sEventFileName keeps the text from
            /// construction.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("Export");
                // The file name template uses the placeholders listed in the help text. <Date> is
                // written as YYYYMMDD.
                dgc.addString("Default Export Name", "m_sExportFileName", "Type the default export names, the following expression can be used:\n<minKP> = Start KP (xxxxxx)\n<maxKP> = End KP (xxxxxx)\n<minKPDeci> = Start KP (x,xxx)\n<maxKPDeci> = End KP (x,xxx)\n<Date> = Date(YYYYMMDD)");
                // The value is kept in cm, and 0.01 scales it to metres for XY-unit display. For
                // example, 1000 cm shows as 10 m, half on each side of the flagline.
                dgc.addIntWithXYUnit("Width of Profile", "m_nProfileWidth_cm", 0.01, "Total width of the cross profiles in cm, used in the .xpa/.cr2 file. (half the width on each side of the flagline)");
                dgc.addInt("Profile Points", "m_nNumberOfPoints", "Points", 1, "Total number of points in the exported cross profile (.xpa/.cr2 file).");
                dgc.addInt("Remove Profile if point number is below", "m_nRemoveProfileIfLessXPoints", "Points", 1, "Remove the entry in the raw profile export if the number of points is less than specified");
                // 5 cm is shown as 0.05 in the XY unit.
                dgc.addDoubleWithXYUnit("Thickness of Raw Profile", "m_dRawProfileThickness_cm", 0.01, "How many cm forward the raw cross profile should find raw points in");
                dgc.addDoubleWithXYUnit("Raw Point Gather Width", "m_dRawPointGatherWidth_cm", 0.01, "Width and Height of the window to look for raw data (used for Raw point LPA export for instance)");
                dgc.addCategory("Event Videos and Video Images Export");
                dgc.addString("Event Extract Filename", "m_sEventFileName","An example: " + GlobalUnitScheme.GetKPUnitShortName() + "_< d ," + GlobalUnitScheme.GetKPUnitShortName() + ":XXXX.XXX>_<s,Primary Code>_<s,Secondary Code>_<s,Primary Description> <d,Dynamic Time (Local):yyyyMMddHHmmss.fff> <camera>. \nUse a concatination of <property type, property name>, e.g. <s,ID>, <d," + GlobalUnitScheme.GetKPUnitShortName() + "> or for dynamic properties include a format: <property type, property name:XXXX:XXX> for numeric properties or <property type, property name:yyyyMMddHHmmss.fff> for date time properties, and <camera> for camera lable, to create a lable. Use s, or d, to state static or dynamic, e.g. <d," + GlobalUnitScheme.GetKPUnitShortName() + ":XXXX.XXX> In the case of dynamic " + GlobalUnitScheme.GetKPUnitShortName() + ".");
                dgc.addString("Event Image Video Path", "m_sEventVideoImagesPath", "Path where the event video images for export will be stored, left blank means images will be stored in project export directory");
                dgc.addBool("Image Location stored with Event Tree Structure", "m_bKeeptreeStructure", "If true, Path where the event video images for export will be stored in {path above}\\{event name}\\{event kp}\\{port/center/starboard}. Or they will all be stored in the location above");
                // The entry is kept so a change of the flag can raise Update.
                var sidebox = dgc.addBool("Event Static Time", "m_bUseStaticTime", "Use event static time or (false) use time from track based on location (dynamic time (local))");
                sidebox.onChanged += () =>
                {
                    _projectSettings.Update.Invoke();
                };
                // The key list is added only while static time is on. Update is raised when the
                // flag changes so a rebuilt grid can show or hide that row.
                if (m_bUseStaticTime)
                {
                    dgc.addList("Event Static Time Key", "m_sKey", GetEventStaticProperties(), "Please select a valid DateTime static Key. NB: It will fail if it is not a valid DateTimeKey").setReadOnly(!m_bUseStaticTime);
                }
                // Image and video offsets are plain integer seconds. Negative video values mean
                // before the event, per the help text.
                dgc.addInt("Image Offset (s)", "m_iOffset_s", "s", 1, "Offset in seconds for exporting images");
                dgc.addInt("Video duration (s)", "m_iDuration_s", "s", 1, "Duration in seconds for exporting video(negative integers refer to before the event)");
                dgc.addInt("Video Offset (s)", "m_iVideoOffset_s", "s", 1, "Offset in seconds for exporting video (negative integers refer to before the event)");
                dgc.addCategory("Video Indexing");
                dgc.addInt("Directory levels back", "m_iVideoDirectoryLevelsBack", "", 1,
                    "e.g a video directory of f:\\videos\\dvr2\\2016-06...\\data_201606...\\201606....mp4, would give f:\\videos\\dvr2\\2016-06...\\ with a level back of 1 ");

                /* DeepLearning */
                dgc.addCategory("Machine Learning Export");
                dgc.addInt("Number of Images", "m_iNoOfImages", null, 1, "Number of images either side of the event to export");
                // Both blacklist rows take .txt files through a file picker. The paths are stored
                // as given.
                dgc.addFile("Dynamic Properties Blacklist", "m_sDynamicBlackListFilePath", "txt", "txt Files | *.txt", "Dynamic property names you do not wish to export to ALVETRO");
                dgc.addFile("Static Properties Blacklist", "m_sStaticBlackListFilePath", "txt", "txt Files |*.txt", "Static property names you do not wish to export to ALVETRO");
                dgc.addString("Export file tag", "m_sDeepLearningExportTag", "Tag to give the export file, if wanted");

                dgc.addCategory("Export Header");
                dgc.addString("Comments", "m_sComments", "Free text");
                dgc.addString("Company Name", "m_sCompanyName", "Company Name");
                dgc.addString("Contract Number", "m_sContractNumber", "Company's Contract Number");
                dgc.addString("Contractor Name", "m_sContractorName", "Name of Contractor");
                dgc.addString("Datum", "m_sDatum", "Datum ex. ED50");
                dgc.addString("Document Number", "m_sDocumentNo", "Document Number ex. D024-oo-P53-F-Xl-xxxxx");
                dgc.addString("ENS", "m_sENS", "ENS ex. D024-DO-P53-F-00511");
                dgc.addString("Equipment Used", "m_sEquipmentUsed", "Equipment Used ex. BATH, CPP, DOPL, LASR, LINE, MULT, SON1, SON3 SON5,STIL, TIDE, TSS3, TSS4, VIBR, VIDO, XPRO (Separator = ',')");
                dgc.addString("Horizontal Datum", "m_sHorizontalDatum", "Horizontal Datum ex. ED50");
                dgc.addString("Outer Diameter", "m_sOuterDiameter", "Pipeline diameter (steel only) in inches");
                dgc.addString("PipeLineSystem", "m_sPipeLineSystem", "PipeLineSystem ex. P31,P61,P53");
                dgc.addString("Report Reference", "m_sReportReference", "Report Reference ex. D024-oo-P53-F-Xy-XXXXX");
                dgc.addString("Subsea Navigation System", "m_sSubseaNavigationSystem", "Type of Navigation system ex. HPR, DGPS, HiPA (Separator = ',')");
                dgc.addString("Surface Navigation System", "m_sSurfaceNavigationSystem", "Type of Navigation system ex. HPR, DGPS, HiPA (Separator = ',')");
                dgc.addString("Survey Area id", "m_sSurveyAreaId", "The Survey area that data in this file belongs to, ref. desc. of survey area file");
                dgc.addString("Vehicle", "m_sTypeOfVehicle", "Type of Vehicle ex. ROV, TS Towframe sonar, FR-Fallpipe, ROTV");
                dgc.addString("Version Format", "m_sVersionFormat", "Version number of TR2234 i.e. 4.02");
                dgc.addString("Vertical Datum", "m_sVerticalDatum", "Vertical Datum ex. MSL");
                dgc.addString("Vessel", "m_sVessel", "Name of Vessel");
                dgc.addString("Work Order Number", "m_sWorkOrderNr", "Work Order Number (defined by company)");
                dgc.addString("Work Package Number", "m_sWorkPackageNr", "Work Package Number (defined by company)");

                dgc.addCategory("Camera Streaming");
                dgc.addString("Camera Stream Record Folder", "CameraStreamRecordFolder", "");
            }

            /// <summary>
            /// Most keys differ from field names, for example m_iOffset_s is VideoImageOffset and
            /// m_bKeeptreeStructure is KeepFolderStructure. Changing a key string stops existing
            /// files from restoring that value.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeString(ref m_sExportFileName, "ExportName", "ExportFile_KP<minKP>_<maxKP>_<Date>");
                ser.SerializeInt(ref m_nProfileWidth_cm, "ProfileScan_Width", 1000);
                ser.SerializeInt(ref m_nNumberOfPoints, "ProfileScan_NumberOfPoints", 50);
                ser.SerializeInt(ref m_nRemoveProfileIfLessXPoints, "RemoveProfileIfLessThanXPoints", 200);
                ser.SerializeDouble(ref m_dRawProfileThickness_cm, "RawProfileThickness_cm", 5);

                ser.SerializeDouble(ref m_dRawPointGatherWidth_cm, "RawPointGatherWidth", 20);
                // Paths go through SerializeFile and other text through SerializeString. Keep that
                // split if fields move.
                ser.SerializeFile(ref m_sEventVideoImagesPath, "EventVideoImagePath");
                ser.SerializeString(ref m_sEventFileName, "EventFileName", GlobalUnitScheme.GetKPUnitShortName() + "_<d," + GlobalUnitScheme.GetKPUnitShortName() + ":XXXX.XXX> <d,datetime:yyyyMMddHHmmss.fff> <camera>");
                ser.SerializeBool(ref m_bKeeptreeStructure, "KeepFolderStructure");
                ser.SerializeBool(ref m_bUseStaticTime, "UseStaticTime");
                ser.SerializeInt(ref m_iNoOfImages, "NoOfImages", 2);
                ser.SerializeInt(ref m_iOffset_s, "VideoImageOffset");
                ser.SerializeInt(ref m_iDuration_s, "VideoDuration", 10);
                ser.SerializeInt(ref m_iVideoOffset_s, "VideoOffset");
                ser.SerializeInt(ref m_iVideoDirectoryLevelsBack, "VideoDirectoryLevelsBack");

                ser.SerializeString(ref m_sComments, "Comments");
                ser.SerializeFile(ref m_sDynamicBlackListFilePath, "DynamicBlackListFilePath");
                ser.SerializeFile(ref m_sStaticBlackListFilePath, "StaticBlackListFilePath");
                ser.SerializeString(ref m_sDeepLearningExportTag, "ExportFileTag");

                ser.SerializeString(ref m_sCompanyName, "CompanyName");
                ser.SerializeString(ref m_sContractNumber, "ContractNumber");
                ser.SerializeString(ref m_sVersionFormat, "VersionFormat");
                ser.SerializeString(ref m_sOuterDiameter, "OuterDiameter");
                ser.SerializeString(ref m_sContractorName, "ContractorName");
                ser.SerializeString(ref m_sDatum, "Datum");
                ser.SerializeString(ref m_sDocumentNo, "DocumentNo");
                ser.SerializeString(ref m_sENS, "ENS");
                ser.SerializeString(ref m_sEquipmentUsed, "EquipmentUsed");
                ser.SerializeString(ref m_sHorizontalDatum, "HorizontalDatum");
                ser.SerializeString(ref m_sPipeLineSystem, "PipeLineSystem");
                ser.SerializeString(ref m_sReportReference, "ReportReference");
                ser.SerializeString(ref m_sSubseaNavigationSystem, "SubseaNavigationSystem");
                ser.SerializeString(ref m_sSurfaceNavigationSystem, "SurfaceNavigationSystem");
                ser.SerializeString(ref m_sSurveyAreaId, "SurveyAreaId");
                ser.SerializeString(ref m_sTypeOfVehicle, "TypeOfVehicle");
                ser.SerializeString(ref m_sVerticalDatum, "VerticalDatum");
                ser.SerializeString(ref m_sVessel, "Vessel");
                ser.SerializeString(ref m_sWorkOrderNr, "WorkOrderNr");
                ser.SerializeString(ref m_sWorkPackageNr, "WorkPackageNr");

                // Saved under the short key RecordFolder, which must stay unique across all
                // sections because they share one root.
                ser.SerializeString(ref CameraStreamRecordFolder, "RecordFolder");
            }
        }

        /// <summary>
        /// Pipe modelling options: diameter and node interval, acceptable flexion, pipetracker
        /// alignment, vertical alignment, burial status overwrite and snapping. Names ending in _cm
        /// use a 0.01 grid scale and those ending in _m a scale of 1.
        /// </summary>
        public class PipeSettings : IPropertyHost
        {
            public double m_dDiameter_cm;
            public double m_deltaKp = 0.001;
            public double m_dAcceptableFlexion_deg = 3.0;
            public double m_dAcceptableFlexH_deg = 3.0;
            public double m_dAcceptableFlexV_deg = 3.0;

            public bool m_bUsePipeFilter = true;
            public double m_dAcceptableDistanceToPiP_cm = 300;
            /// <summary>
            /// Starts at the enum's default value, which is also the load default in Serialize.
            /// </summary>
            public Alvetro.Common.Model.Line.GetZOptions m_digi_getZOption;
            public double m_Cover_dCoverAutoDistance_m = 1.0;

            public double m_dAlignBelowDTM_m;
            public bool m_bManuelBurialFromLines;

            /// <summary>
            /// Should be one of the names in surfaces, since the grid offers it as a list choice.
            /// </summary>
            public string pipeGeometryMode = "Minimum";
            public double m_dSnapPipeSearchWidth_m = 3.0;

            /// <summary>
            /// Surface names are read when the object is constructed, so surfaces added later
            /// appear only in a new PipeSettings.
            /// </summary>
            public List<string> surfaces = SurfaceNames.ReadSurfacesSettings();
            /// <summary>
            /// Kept for the section's link to its owner; this class does not read it.
            /// </summary>
            private ProjectSettings projectSettings;


            /// <summary>
            /// Shown in the XY unit with a scale of 1, so 20 is displayed as 20 units.
            /// </summary>
            public double m_dMaximumFlagDistance_m = 20;
            public PipeSettings(ProjectSettings projectSettings)
            {

                this.projectSettings = projectSettings;
            }

            /// <summary>
            /// The scale factor converts the stored unit to the display unit. For example,
            /// m_dDiameter_cm with 0.01 means a stored 100 shows as 1 in the XY unit.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("General");
                dgc.addDoubleWithXYUnit("Maximum align distance", "m_dMaximumFlagDistance_m", 1, "Align to digitized lines no further away than this");

                dgc.addCategory("Physical Dimensions");
                dgc.addDoubleWithXYUnit("Pipe Diameter", "m_dDiameter_cm", 0.01, "Diameter of new pipes created");
                // The node interval uses the KP unit helper instead of the XY unit, so it follows
                // the project's runline unit.
                dgc.addDoubleWithKPUnit("Node Interval", "m_deltaKp", "Distance between flags");

                dgc.addCategory("Acceptable flexion");
                dgc.addDouble("Horizontal", "m_dAcceptableFlexH_deg", "deg", 1,
                    "Acceptable horizontal flexion of the pipe (in degrees).");
                dgc.addDouble("Vertical", "m_dAcceptableFlexV_deg", "deg", 1,
                    "Acceptable vertical flexion of the pipe (in degrees).");
                dgc.addDouble("Inline", "m_dAcceptableFlexion_deg", "deg", 1,
                    "Acceptable inline flexion of the pipe (in degrees).");

                dgc.addCategory("Pipetracker Parameters");
                dgc.addBool("Use Filtered Pipetracker", "m_bUsePipeFilter",
                    "Align to filtered pipetracker, alternatively align to the raw pipetracker data");
                dgc.addDoubleWithXYUnit("Acceptable distance to pipetracker", "m_dAcceptableDistanceToPiP_cm", 0.01,
                    "Acceptable distance to pipetracker data");

                dgc.addCategory("Vertical Alignment");
                // Metres below the DTM. This is used only when the runline is the sole data.
                dgc.addDoubleWithZUnit("Runline", "m_dAlignBelowDTM_m", 1, "How far below the DTM should the pipe be placed when no other data than the runline exist");

                dgc.addEnum("Digitized line (Get Z From)", "m_digi_getZOption", "How should the pipes position be found when using digitized lines");

                dgc.addDoubleWithZUnit("Cover Auto Distance", "m_Cover_dCoverAutoDistance_m", 1, "How many meters away from the coverline should the pipe be placed, when using AutoDistance?");
                dgc.addList("Pipe StockSurface", "pipeGeometryMode", surfaces, "Model type for the automatic Digitized pipe");

                dgc.addCategory("Status");
                dgc.addBool("Overwrite Burial Status", "m_bManuelBurialFromLines", "Overwrite burial status with Digitized Lines? Cover Lines = Covered burial status, Pipe Lines = Exposed burial status");

                dgc.addCategory("Snap");

                dgc.addDoubleWithXYUnit("Snap search width", "m_dSnapPipeSearchWidth_m", 1, "Width of search area when using snap on digitizing pipes!");
            }

            /// <summary>
            /// Each value is stored under its own key with a load default. The comment on
            /// Pipe_Diameter gives centimetres as its unit.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeDouble(ref m_dDiameter_cm, "Pipe_Diameter", 10); // [cm]
                ser.SerializeDouble(ref m_deltaKp, "KPFlag_Distance", 0.001);

                ser.SerializeBool(ref m_bUsePipeFilter, "Use_Pipefilter", true);
                ser.SerializeDouble(ref m_dAcceptableDistanceToPiP_cm, "Acceptable_distance_to_pipetracker", 100);

                // Acceptable flexion 
                ser.SerializeDouble(ref m_dAcceptableFlexion_deg, "Acceptable_flexion_of_pipe", 3);
                ser.SerializeDouble(ref m_dAcceptableFlexV_deg, "Acceptable_flexion_of_pipe_Vertical", 3);
                ser.SerializeDouble(ref m_dAcceptableFlexH_deg, "Acceptable_flexion_of_pipe_Horizontal", 3);

                ser.SerializeDouble(ref m_dSnapPipeSearchWidth_m, "SnapSearchWidth", 3);
                ser.SerializeDouble(ref m_Cover_dCoverAutoDistance_m, "Cover_AutoDistance", 1);

                // default(GetZOptions) is the enum member with value zero.
                ser.SerializeEnum(ref m_digi_getZOption, "Digi_GetZFrom", default(Alvetro.Common.Model.Line.GetZOptions));

                ser.SerializeBool(ref m_bManuelBurialFromLines, "ManuelBurialFromLines");
                ser.SerializeString(ref pipeGeometryMode, "Pipe_GeometryMode", "Minimum");

                ser.SerializeDouble(ref m_dAlignBelowDTM_m, "RunlineDistanceBelowDTM", 0);
                ser.SerializeDouble(ref m_dMaximumFlagDistance_m, "MaximumFlagDistance", 20);
            }
        }

        /// <summary>
        /// Pipetracker range splitting and filter options. It has no constructor taking
        /// ProjectSettings, so it cannot raise Update and its grid needs an outside rebuild after
        /// the filter type changes.
        /// </summary>
        public class PipeTrackerSettings : IPropertyHost
        {
            public enum FilterFunction
            {
                [FriendlyName("Kalman")]
                Kalman,
                [FriendlyName("Running Average")]
                RunningAverage
            }

            // pipetracker
            public FilterFunction _FilterFunction;
            /// <summary>
            /// Stored in cm per metre of line. For example, 0.2 lets the filtered line bend 0.2 cm
            /// over each metre.
            /// </summary>
            public double m_dPipeFilterFlexibilityVertical = 0.2; // cm/m
            public double m_dPipeFilterFlexibilityHoritontal = 0.2; // cm/m

            public int m_nPipeTrackerQualityH_cm = 20; // [cm]; coef used to measure accepted accuracy on pipetracker
            public int m_nPipeTrackerQualityV_cm = 10;

            public int m_nPipeFixQualityH_cm = 1; // [cm]; coef used to measure accepted accuracy on pipefix
            public int m_nPipeFixQualityV_cm = 1;

            /// <summary>
            /// The number of neighbour nodes averaged by the running-average filter for XY and for
            /// Z.
            /// </summary>
            public int _nXYSmoothLevel = 100;
            public int _nZSmoothLevel = 100;


            public double m_dPipetrackerSplitDistance_kp = 0.01;

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("Range Separator");
                // Edited in km. For example, 0.01 means a gap of more than 10 m between
                // pipetracker points starts a new range.
                dgc.addDouble("Maximum distance", "m_dPipetrackerSplitDistance_kp", "km", 1, "Maximum distance between pipetracker points in the same range. If this distance to the next point is exceeded, a new range is created.");

                dgc.addCategory("Filter");
                dgc.addEnum("Type", "_FilterFunction", "Filter function to use for smoothing pipetracker ranges");
                // Only the fields of the selected filter are listed. After the filter type
                // changes, the grid must be rebuilt to show the other filter's parameters.
                if (_FilterFunction == FilterFunction.Kalman)
                {
                    dgc.addDouble("Horizontal flexibility", "m_dPipeFilterFlexibilityHoritontal", "cm/m", 1,
                        "Flexibility of the pipetracker filter. How many cm per meter should the line be able to bend (Horizontal Plane)");
                    dgc.addDouble("Vertical flexibility", "m_dPipeFilterFlexibilityVertical", "cm/m", 1,
                        "Flexibility of the pipetracker filter. How many cm per meter should the line be able to bend (Vertical Plane)");

                    dgc.addCategory("Accepted pipetracker data");
                    dgc.addIntWithXYUnit("Horizontal expected accuracy", "m_nPipeTrackerQualityH_cm", 0.01,
                        "Quality of the Pipetracker data, expected mean squared error of the pipetracker data");
                    dgc.addIntWithZUnit("Vertical expected accuracy", "m_nPipeTrackerQualityV_cm", 0.01,
                        "Quality of the Pipetracker data, expected mean squared error of the pipetracker data");

                    dgc.addCategory("Fixed Points");
                    dgc.addIntWithXYUnit("Horizontal expected accuracy", "m_nPipeFixQualityH_cm", 0.01,
                        "Quality of the Pipefix point, expected mean squared error of the pipefix data");
                    dgc.addIntWithZUnit("Vertical expected accuracy", "m_nPipeFixQualityV_cm", 0.01,
                        "Quality of the Pipefix point, expected mean squared error of the pipefix data");
                }


                // Exactly one of the two blocks runs for each of the two enum values. A new filter
                // type would show no parameter rows until a block is added.
                if (_FilterFunction == FilterFunction.RunningAverage)
                {
                    dgc.addInt("XY", "_nXYSmoothLevel", string.Empty, 1, "Number of neighbour nodes used to calculate the result");
                    dgc.addInt("Z", "_nZSmoothLevel", string.Empty, 1, "Number of neighbour nodes used to calculate the result");
                }
            }

            /// <summary>
            /// Filter parameters for both filter types are always saved, so switching the type
            /// keeps the other type's values.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                // PIPETRACKER SETTINGS 
                ser.SerializeDouble(ref m_dPipeFilterFlexibilityHoritontal, "Pipe_Filter_Flexibility_Horizontal_cm_m",
                    0.2);
                ser.SerializeDouble(ref m_dPipeFilterFlexibilityVertical, "Pipe_Filter_Flexibility_Vertical_cm_m", 0.2);
                // The name after '|' is an alternative key. Files that stored one combined
                // Pipe_TrackerQuality value load it into both the horizontal and vertical fields.
                // The fix-quality keys below work the same way.
                ser.SerializeInt(ref m_nPipeTrackerQualityH_cm, "Pipe_TrackerQualityH|Pipe_TrackerQuality", 20);
                ser.SerializeInt(ref m_nPipeTrackerQualityV_cm, "Pipe_TrackerQualityV|Pipe_TrackerQuality", 10);
                ser.SerializeInt(ref m_nPipeFixQualityH_cm, "Pipe_FixQualityH|Pipe_FixQuality", 1);
                ser.SerializeInt(ref m_nPipeFixQualityV_cm, "Pipe_FixQualityV|Pipe_FixQuality", 1);
                // The split distance is stored under the key Line_Threshold.
                ser.SerializeDouble(ref m_dPipetrackerSplitDistance_kp, "Line_Threshold", 0.01);
                ser.SerializeEnum(ref _FilterFunction, "Pipe_FilterFunction", FilterFunction.Kalman);
                ser.SerializeInt(ref _nXYSmoothLevel, "Pipe_XYSmoothLevel", 100);
                ser.SerializeInt(ref _nZSmoothLevel, "Pipe_ZSmoothLevel", 100);
            }
        }

        /// <summary>
        /// Flag editing options plus nine flag lines. Each line is a FlagLineParameters placed in
        /// the grid with addClass and saved under keys prefixed by its own saveTag.
        /// </summary>
        public class FlagSettings : IPropertyHost
        {
            /// <summary>
            /// One flag line: display name, key prefix, colour, surface mode and a signed distance
            /// from the pipe. inRadius chooses how the distance is edited and is not saved.
            /// </summary>
            public class FlagLineParameters : IPropertyHost
            {
                public string name;
                /// <summary>
                /// The key prefix for all of this line's values. For example, Cover gives
                /// Cover_Color, Cover_GeometryMode and Cover_DistanceToPipe. Prefixes must stay
                /// unique or two lines would read the same values.
                /// </summary>
                public string saveTag;
                public Color color;
                public string surface = "Average";
                public double distance;
                /// <summary>
                /// Each flag line reads the surface names on its own when constructed.
                /// </summary>
                public List<string> surfaces = SurfaceNames.ReadSurfacesSettings();
                private bool inRadius;

                /// <summary>
                /// The surface argument replaces the field's "Average" initialiser, so every line
                /// starts with the surface passed here.
                /// </summary>
                public FlagLineParameters(string name, string saveTag, Color color, string surface, double distance, bool inRadius)
                {
                    this.color = color;
                    this.surface = surface;
                    this.distance = distance;
                    this.name = name;
                    this.saveTag = saveTag;
                    this.inRadius = inRadius;
                }

                /// <summary>
                /// Each flag line gets its own category, named after its display name.
                /// </summary>
                public void GetDynamicGrid(dynamicGridContent dgc)
                {
                    dgc.addCategory(name);
                    dgc.addColor("Color", "color", "");
                    dgc.addList("Surface", "surface", surfaces);
                    if (inRadius)
                    {
                        // Shown with the label "radius" and a scale of 1, without XY unit
                        // conversion.
                        dgc.addDouble("Distance", "distance", "radius", 1, "");
                    }
                    else
                    {
                        // Outer, cover and trench flag distances are shown in the XY unit with a
                        // scale of 1.
                        dgc.addDoubleWithXYUnit("Distance", "distance", 1, "");
                    }
                }

                internal void Serialize(ESerializer ser)
                {
                    // Three key spellings are accepted for the distance. The current value is
                    // passed as the default, so a missing key keeps the constructor value, for
                    // example -1.2 for Left Inner.
                    ser.SerializeDouble(ref distance, getDistNameAlternatives(), distance);
                    ser.SerializeColor(ref color, saveTag + "_Color", color);
                    ser.SerializeString(ref surface, saveTag + "_GeometryMode", surface);
                }

                private string getDistNameAlternatives()
                {
                    // For saveTag Cover this returns
                    // Cover_DistanceToPipe|Cover_DistanceToPipe_Radius|Cover_DistanceToPipe_Meter.
                    return saveTag + "_DistanceToPipe|" + saveTag + "_DistanceToPipe_Radius|" + saveTag + "_DistanceToPipe_Meter";
                }
            }

            public bool allowFlyingFlags;
            /// <summary>
            /// 1000 cm is shown as 10 in the XY unit.
            /// </summary>
            public int maxCellsizeForFlags_cm = 1000;
            public bool moveToPipeIntersection;
            public bool useBiggerCellsizeForFlag;

            private ProjectSettings projectSettings;

            /// <summary>
            /// Inner flags are edited as a plain radius value (inRadius true); the other flags use
            /// the XY unit. In every pair the left side carries a negative distance and the right
            /// side a positive one, for example -1.2 and 1.2.
            /// </summary>
            public FlagLineParameters lsi = new FlagLineParameters("Left Inner", "LeftSeabedInner", Color.FromArgb(-39836), "Maximum", -1.2, true);
            public FlagLineParameters rsi = new FlagLineParameters("Right Inner", "RightSeabedInner", Color.FromArgb(-10158236), "Maximum", 1.2, true);

            public FlagLineParameters lso = new FlagLineParameters("Left Outer", "LeftSeabedOuter", Color.FromArgb(-39836), "Average", -8, false);
            public FlagLineParameters rso = new FlagLineParameters("Right Outer", "RightSeabedOuter", Color.FromArgb(-10158236), "Average", 8, false);

            public FlagLineParameters cov = new FlagLineParameters("Cover", "Cover", Color.FromArgb(-156), "Minimum", 0.0, false);

            public FlagLineParameters rtb = new FlagLineParameters("Right Trench Bottom", "RightTrenchBottom", Color.FromArgb(-16735512), "Average", 2.0, false);
            public FlagLineParameters ltb = new FlagLineParameters("Left Trench Bottom", "LeftTrenchBottom", Color.FromArgb(-12629812), "Average", -2.0, false);

            public FlagLineParameters rtt = new FlagLineParameters("Right Trench Top", "RightTrenchTop", Color.FromArgb(-16735512), "Average", 4.0, false);
            public FlagLineParameters ltt = new FlagLineParameters("Left Trench Top", "LeftTrenchTop", Color.FromArgb(-12629812), "Average", -4.0, false);

            public FlagSettings(ProjectSettings projectSettings)
            {
                this.projectSettings = projectSettings;
            }


            /// <summary>
            /// The flag lines are listed in the order inner, outer, cover, trench bottom and trench
            /// top, with right before left for the inner and outer pairs.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("Flag Editing ");
                dgc.addBool("Allow Flying Flags", "allowFlyingFlags",
                    "Enable if it is ok to manually move flags away from the surface, and potentially leave flags flying on no data. When dragging flags, you can still hold shift to drape to surface.");
                dgc.addBool("Inner flags to dtm/pipe intersection", "moveToPipeIntersection",
                    "Inner flags flags that are above pipe center when draped, are moved to the pipe intersection.");
                // The help text includes the current workspace name, so a current workspace must
                // exist when the grid is built.
                dgc.addBool("Dynamic cellsize for Flag draping", "useBiggerCellsizeForFlag", "Enable if " + GlobalSingleton.CurrentWorkspace.Name + " should change to a bigger cellsize for those flags which can't be draped to the DTM due to missing data, " + GlobalSingleton.CurrentWorkspace.Name + " will increase the cellsize with 5 cm for each try.");
                dgc.addIntWithXYUnit("Maximum for Dynamic cellsize", "maxCellsizeForFlags_cm", 0.01, "Specify the max cellsize which should be used by the dynamic flag draping.");

                dgc.addClass(lsi);
                dgc.addClass(rsi);
                dgc.addClass(lso);
                dgc.addClass(rso);
                
                dgc.addClass(cov);

                dgc.addClass(rtb);
                dgc.addClass(ltb);
                dgc.addClass(rtt);
                dgc.addClass(ltt);
                
            }
            /// <summary>
            /// The flag options are saved first, then each flag line's prefixed keys.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeBool(ref allowFlyingFlags, "AllowFlyingFlags");
                ser.SerializeBool(ref moveToPipeIntersection, "MoveToPipeIntersection");
                ser.SerializeBool(ref useBiggerCellsizeForFlag, "DynamicCellsizeForFlagDraping", true);
                ser.SerializeInt(ref maxCellsizeForFlags_cm, "MaximumForDynamicCellsize", 1000);

                lsi.Serialize(ser);
                rsi.Serialize(ser);
                lso.Serialize(ser);
                // Each flag line writes keys prefixed by its own saveTag, so the order of these
                // calls does not affect which values are read back.
                rso.Serialize(ser);
                cov.Serialize(ser);

                rtt.Serialize(ser);
                rtb.Serialize(ser);
                ltt.Serialize(ser);
                ltb.Serialize(ser);
            }
        }

        /// <summary>
        /// Route intersection handling switch and the exclusion zone categories. Categories are
        /// edited on a copy in a dialog and replace the live set only when the dialog is confirmed.
        /// </summary>
        public class GeofenceSettings : IPropertyHost
        {
            private ProjectSettings projectSettings;

            public bool IntersectionHandlerEnabled = true;
            /// <summary>
            /// Replaced wholesale when the dialog is confirmed and when categories are loaded, so
            /// other code should read it through this field and not hold on to its dictionary.
            /// </summary>
            public ExclusionZoneCategoriesManager CategoryManager = new ExclusionZoneCategoriesManager();
            

            public GeofenceSettings(ProjectSettings projectSettings)
            {
                this.projectSettings = projectSettings;
            }

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("Route intersection handling");
                dgc.addBool("Intersection handler enabled", "IntersectionHandlerEnabled", "The intersection handler assist during the planning of routes, and allows for solving of intersections between routes and exclusion zones");
                dgc.addCategory("Misc");
                // The button text is always "Manage ..." and clicking it opens the category
                // dialog.
                dgc.addTextButton("Exclusion Zone Categories", () => "Manage ...", ManageExclusionZoneCategories);
            }

            /// <summary>
            /// Each category is deep-copied through a JSON round trip, so edits in the dialog do
            /// not touch the live categories. For example, renaming a category and then cancelling
            /// leaves the original name.
            /// </summary>
            public void ManageExclusionZoneCategories()
            {
                var z = new ExclusionZoneCategoriesSettings();
                // Only public properties go through the JSON copy, so each copied category
                // receives a fresh private GUID from its initialiser.
                z.CategoryManager.Categories = CategoryManager.Categories.ToDictionary(o => o.Key, o => JsonConvert.DeserializeObject<ExclusionZoneCategory>(JsonConvert.SerializeObject(o.Value)));
                var form = new AutoForm(z, "Exclusion Zone Categories Manager");
                // The categories edited by the dialog host are assigned back only when the dialog
                // returns true.
                if (form.ShowDialog(GlobalSingleton.MF))
                {
                    CategoryManager.Categories = z.CategoryManager.Categories;
                }
            }

            /// <summary>
            /// Categories are serialized before the intersection flag, both under the shared root.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                CategoryManager.Serialize(ser);
                ser.SerializeBool(ref IntersectionHandlerEnabled, "IntersectionHandlerEnabled", true);
            }

            /// <summary>
            /// Wraps a manager so AutoForm can host it. ExposeGui only forwards to the manager.
            /// </summary>
            public class ExclusionZoneCategoriesSettings : AutoForm.Host
            {
                public void ExposeGui(AutoControl.Handler v)
                {
                    CategoryManager.ExposeGui(v);
                }

                public ExclusionZoneCategoriesManager CategoryManager = new ExclusionZoneCategoriesManager();
            }

            /// <summary>
            /// Keeps categories keyed by their Id. id is the next candidate for AddZone and is not
            /// saved.
            /// </summary>
            public class ExclusionZoneCategoriesManager
            {
                public Dictionary<int, ExclusionZoneCategory> Categories = new Dictionary<int, ExclusionZoneCategory>();
                int id = 1;

                /// <summary>
                /// Each category gets a collapsed section with its own fields and a remove button,
                /// followed by one button to add a category.
                /// </summary>
                public void ExposeGui(AutoControl.Handler v)
                {
                    foreach (var kvpair in Categories)
                    {
                        var cat = kvpair.Value;

                        v.Section(string.Format("Id {0}", cat.Id), expanded: false);
                        cat.ExposeGui(v);
                        // The lambda captures this iteration's category, so each button removes
                        // its own entry.
                        v.Button(string.Format("Remove Zone {0}", cat.Id), () =>
                        {
                            OnRemove(cat);
                        });
                    }

                    v.Button("Add New Zone Type ...", AddZone);

                }

                /// <summary>
                /// Removes by Id. An Id that is already gone leaves the dictionary unchanged.
                /// </summary>
                private void OnRemove(ExclusionZoneCategory cat)
                {
                    Categories.Remove(cat.Id);
                }

                /// <summary>
                /// For example, with ids 1, 2 and 4 present and id at 1, the loop stops at 3,
                /// category 3 is added and id becomes 4. The next call steps past 4 and adds 5.
                /// </summary>
                private void AddZone()
                {
                    // Skips ids that are already in use, so loaded categories are never
                    // overwritten. The counter itself is not saved, so after a load it restarts at
                    // 1 and steps past the ids already taken.
                    while (Categories.ContainsKey(id))
                        ++id;
                    // The new category has only Id set: Name is null and both offsets are 0.
                    Categories.Add(id, new ExclusionZoneCategory() { Id = id });
                    ++id;
                }

                public void Serialize(ESerializer ser)
                {
                    List<ExclusionZoneCategory> l = new List<ExclusionZoneCategory>();
                    // When loading, l starts empty and SerializeList fills it. When saving, it
                    // holds a snapshot of the current categories.
                    if (ser.IsSaving())
                        l = Categories.Select(o => o.Value).ToList();

                    // Each category is one JSON line. JsonConvert.SerializeObject without
                    // formatting writes a single line and escapes newlines inside strings, so the
                    // '\n' separator cannot occur inside an entry.
                    ser.SerializeList(ref l, "Categories", SerializeToString, SerializeFromString, '\n');

                    // Rebuilds the dictionary keyed by each category's Id. Two saved categories
                    // with the same Id would make ToDictionary throw.
                    if (ser.IsLoading())
                        Categories = l.ToDictionary(o => o.Id, p => p);

                    // A new GUID is generated when the file has none, so a manager loaded from an
                    // old file gets a fresh identity.
                    ser.SerializeGuid(() => _guid, g => _guid = g, "GUID", Guid.NewGuid());
                }
                
                private ExclusionZoneCategory SerializeFromString(string arg)
                {
                    // Each category is stored as a JSON string. Renaming Name, HorizontalOffset,
                    // VerticalOffset or Id would stop stored values from mapping back onto the
                    // properties.
                    return JsonConvert.DeserializeObject<ExclusionZoneCategory>(arg);
                }

                private string SerializeToString(ExclusionZoneCategory arg)
                {
                    // Only public properties go into the JSON, so the category's private GUID is
                    // not part of the stored string.
                    return JsonConvert.SerializeObject(arg);
                }

                public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
                {

                }

                public static string s_GetTypeName()
                {
                    // Static form of the type name, also returned by GetTypeName.
                    return "ExclusionZoneCategoriesManager";
                }

                public string GetTypeName()
                {
                    return s_GetTypeName();
                }
                /// <summary>
                /// A new GUID is created with each instance and is replaced only when a loaded file
                /// supplies one.
                /// </summary>
                private Guid _guid { get; set; } = Guid.NewGuid();
            }
            /// <summary>
            /// One exclusion zone category: a name, horizontal and vertical offsets, and an Id that
            /// is also its dictionary key in the manager. Renaming a public property also changes
            /// how it is copied for the dialog.
            /// </summary>
            public class ExclusionZoneCategory
            {
                public string Name { get; set; }

                public double HorizontalOffset { get; set; }

                public double VerticalOffset { get; set; }

                public int Id { get; set; }

                /// <summary>
                /// The horizontal offset is edited through the XY unit helper and the vertical
                /// offset through the Z unit helper.
                /// </summary>
                public void ExposeGui(AutoControl.Handler v)
                {
                    v.String("Name", () => Name, s => Name = s);
                    v.JekDoubleXY("Horizontal Offset", () => HorizontalOffset, h => HorizontalOffset = h);
                    v.JekDoubleZ("Vertical Offset", () => VerticalOffset, vv => VerticalOffset = vv);
                }

                /// <summary>
                /// Serializes through getter and setter pairs, since properties cannot be passed by
                /// ref. Each key has its own default.
                /// </summary>
                public void Serialize(ESerializer ser)
                {
                    ser.SerializeInt(() => Id, s => Id = s, "Id", 0);
                    ser.SerializeString(() => Name, s => Name = s, "Name", "");
                    ser.SerializeDouble(() => HorizontalOffset, h => HorizontalOffset = h, "HorizontalOffset", 0);
                    ser.SerializeDouble(() => VerticalOffset, vv => VerticalOffset = vv, "VerticalOffset", 0);

                    ser.SerializeGuid(() => _guid, g => _guid = g, "GUID", Guid.NewGuid());

                }

                public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
                {

                }
                public static string s_GetTypeName()
                {
                    return "ExclusionZoneCategory";
                }

                public string GetTypeName()
                {
                    return s_GetTypeName();
                }
                /// <summary>
                /// As for the manager, each category gets a fresh GUID unless one is loaded.
                /// </summary>
                private Guid _guid { get; set; } = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Event handling and display options: nearest-event selection, filtering, clustering,
        /// creation behaviour, playback preference, image export, the alert list and multi-user
        /// ownership.
        /// </summary>
        public class EventSettings : IPropertyHost
        {
            public bool m_bEventFollower;
            public bool b_MouseCursorModeSingleEvent;
            public bool m_bVideoPreferredOverImaging = true;
            public bool b_IgnoreRejectedEvents = true;

            /// <summary>
            /// The initial value comes from the workspace setting HAS_REMOTES and is read when the
            /// object is constructed.
            /// </summary>
            public bool m_bAddStaticDateTimeNow = GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false);

            public string s_MultiUserProjectOwner = "";

            /// <summary>
            /// Limited in the grid to the two values in SideOfPipeOnPipeOptions. It starts at the
            /// enum's default value, and the load default is None.
            /// </summary>
            public DynamicEventData.PipeSide SideOfPipeOnPipeMark;

            /// <summary>
            /// The grid's choice list for SideOfPipeOnPipeMark. Adding a PipeSide here makes it
            /// selectable.
            /// </summary>
            public List<DynamicEventData.PipeSide> SideOfPipeOnPipeOptions = new List<DynamicEventData.PipeSide>()
                {DynamicEventData.PipeSide.None, DynamicEventData.PipeSide.BothSide};

            private ProjectSettings projectSettings;


            public bool FilterOnSelect = true;
            public bool b_ClusterLabels = true;
            public bool OnlyFilterFirstTab = true;

            // Event Alert List, save for each project
            public List<string> _EventAlertList = new List<string>();

            public bool _MakeWorldFile;
            /// <summary>
            /// Edited in XY units with a scale of 1, so the stored integer is the displayed value.
            /// </summary>
            public int _pixelSize_m;

            public bool ShowAttachedImage3DView = true;
            public bool CreateImageVideosOnEventCreation = true;

            private bool _filterNavipacEvent;

            public EventSettings(ProjectSettings projectSettings)
            {
                this.projectSettings = projectSettings;
            }

            /// <summary>
            /// Wraps _filterNavipacEvent. The grid and the serializer use the field directly, by
            /// name and by ref.
            /// </summary>
            public bool FilterNavipacEvent { get => _filterNavipacEvent; set => _filterNavipacEvent = value; }

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("Events");
                dgc.addBool("Select Nearest Event", "m_bEventFollower", "Turn on/off Event Follower feature, selecting nearest event");
                dgc.addBool("Ignore Rejected Events", "b_IgnoreRejectedEvents",
                    "Ignore rejected events when exporting and during other eventing functions");

                dgc.addCategory("View");
                dgc.addBool("Cluster annotations", "b_ClusterLabels",
                    "Turn this feature on by selecting true. It clusters the event annotations on the map view");
                dgc.addBool("Filter On Select", "FilterOnSelect",
                    "Turn on/off Filter on select feature");
                dgc.addBool("Auto Filter only the First main tab", "OnlyFilterFirstTab",
                    "Limit auto filter of event window to only the main tab");
                dgc.addBool("Show Image", "ShowAttachedImage3DView",
                    "Show attached image of the event in 3D view (if any).");

                dgc.addCategory("Event Creation");
                dgc.addBool("Mouse Cursor Mode - Single Event", "b_MouseCursorModeSingleEvent", "Turn on/off single event creation when using Mouse Cursor Mode");

                dgc.addCategory("Dynamic Properties");

                dgc.addList(
                    "Side of pipe, on pipe marker", 
                    "SideOfPipeOnPipeMark", 
                    SideOfPipeOnPipeOptions,
                    string.Format(
                        "Default, {0}, is blank, {1} is represented as a B, for events that fall on the pipe", 
                        DynamicEventData.PipeSide.None, DynamicEventData.PipeSide.BothSide));

                dgc.addCategory("View Playback");
                dgc.addBool("View Preference, Video over Imaging Series", "m_bVideoPreferredOverImaging", "When set to false, Imaging series is your preferred viewing");

                dgc.addCategory("Online Eventing");
                dgc.addBool("Add Creation Time Static Property", "m_bAddStaticDateTimeNow",
                    "Add current date time on event Creation");
                dgc.addBool("Create Image/Video clip on Event Creation", "CreateImageVideosOnEventCreation", 
                    "Create the video clip/image when the event is created, for events that have the video/stillImage dynamic properties.");

                dgc.addCategory("Multi User");
                dgc.addString("Project Owner's initials", "s_MultiUserProjectOwner",
                    "The user of this project, can save eventing hierarchy csv files owned by this user in the eventing collection properties");

                dgc.addCategory("Image Export");
                dgc.addBool("Make World File", "_MakeWorldFile", "Make a world file(.jgw) alongside exported image");
                dgc.addIntWithXYUnit("Pixel Size", "_pixelSize_m", 1, "Size of pixel");

                dgc.addCategory("Alert List");
                // The button text shows the alert list joined with '|', or nothing when the list
                // is empty.
                dgc.addTextButton("Alert List", 
                                    () => _EventAlertList.Any() ? string.Join("|", _EventAlertList): "", 
                                    OnClickEventAlertList,
                                    "Add or remove event level names to alert you if any have containing events");
                
                // The NaviPac category appears only when the workspace has NAVIPACCONNECTION set.
                // The value is still saved and loaded in either case.
                if (GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("NAVIPACCONNECTION", false))
                {
                    dgc.addCategory("NaviPac");
                    dgc.addBool("Filter NaviPac Events", "_filterNavipacEvent", "Filter event messages from navipac");
                }
            }

            /// <summary>
            /// Round trip: ["A", "B"] is offered as "A|B", and if the user enters "A| C" the list
            /// becomes ["A", "C"].
            /// </summary>
            private void OnClickEventAlertList()
            {
                var s = CreateJoinedList(_EventAlertList);

                s = EUtil.GetUserString("Add/Remove Event Level name to Alert List", "Alert List", s);

                StringToList(s, ref _EventAlertList);
            }

            /// <summary>
            /// A null input, for example from a cancelled prompt, leaves the list unchanged. An
            /// empty string clears it. Otherwise the list is replaced with the trimmed, non-empty
            /// entries. For example, "a| b||c" becomes [a, b, c].
            /// </summary>
            public static void StringToList(string s, ref List<string> list)
            {
                if (s == null) return;

                if (string.IsNullOrEmpty(s))
                {
                    list.Clear();
                    return;
                }

                // Splitting, trimming and filtering are deferred; ToList on the next line runs
                // them once.
                var l = s.Split('|').Select(o => o.Trim()).Where(o => !string.IsNullOrEmpty(o));

                var sl = l.ToList();

                // Assigns a new list through ref instead of editing the old one, so the caller's
                // variable points at the new list.
                list = sl;
            }

            /// <summary>
            /// For example, ["a", "b"] gives "a|b" and an empty list gives "". A null list is not
            /// allowed here, since Any is called on it.
            /// </summary>
            public static string CreateJoinedList(List<string> listToBeJoined)
            {
                var s = "";
                if (listToBeJoined.Any())
                {
                    s = string.Join("|", listToBeJoined);
                }
                return s;
            }

            /// <summary>
            /// Most booleans load with true as the default. The owner string is made non-null after
            /// loading, before the alert list is read.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeBool(ref OnlyFilterFirstTab, "OnlyFilterFirstTab", true);

                ser.SerializeBool(ref m_bEventFollower, "m_bEventFollower", true);
                ser.SerializeBool(ref m_bVideoPreferredOverImaging, "VideoPreferredOverImaging", true);
                ser.SerializeBool(ref b_IgnoreRejectedEvents, "b_IgnoreRejectedEvents", true);
                ser.SerializeBool(ref b_ClusterLabels, "ClusterLabels", true);
                // The default for files without this key follows the workspace setting
                // HAS_REMOTES, the same as the field initialiser.
                ser.SerializeBool(ref m_bAddStaticDateTimeNow, "AddStaticDateTimeNow", GlobalSingleton.CurrentWorkspace.GetWorkspaceSetting("HAS_REMOTES", false));
                ser.SerializeString(ref s_MultiUserProjectOwner, "s_MultiUserProjectOwner", "");

                ser.SerializeBool(ref b_MouseCursorModeSingleEvent, "_MouseCursorModeSingleEvent");
                ser.SerializeBool(ref _MakeWorldFile, "WorldFile");
                ser.SerializeInt(ref _pixelSize_m, "PixelSize", 10);
                ser.SerializeBool(ref CreateImageVideosOnEventCreation, "CreateImageVideosOnEventCreation", true);

                ser.SerializeBool(ref FilterOnSelect, "FilterOnSelect", true);

                ser.SerializeBool(ref ShowAttachedImage3DView, "ShowAttachedImage3DView", true);

                ser.SerializeEnum(ref SideOfPipeOnPipeMark, "SideOfPipeOnPipeMark", DynamicEventData.PipeSide.None);

                // Guards against a null owner string so later code can rely on a non-null value.
                if (ser.IsLoading() && s_MultiUserProjectOwner == null)
                {
                    s_MultiUserProjectOwner = "";
                }

                // The alert list is stored under EventAlertList as one joined string, with an
                // empty default.
                SerializeListToStringToList(ser, ref _EventAlertList, "EventAlertList", "");

                ser.SerializeBool(ref _filterNavipacEvent, "_filterNavipacEvent");
            }

            /// <summary>
            /// Stores a string list as one '|'-joined value. On save a null list is written as an
            /// empty string. On load, for example, "x| y |" gives [x, y].
            /// </summary>
            public static void SerializeListToStringToList(ESerializer ser, ref List<string> list, string Label, string defaultValues)
            {
                var s = "";
                if (ser.IsSaving())
                {
                    if (list != null)
                    {
                        s = CreateJoinedList(list);
                    }
                }

                ser.SerializeString(ref s, Label, defaultValues);

                if (ser.IsLoading())
                {
                    // Uses the same '|' format as StringToList. An empty stored string gives an
                    // empty list, never null.
                    var sl = s.Split('|').Select(o => o.Trim()).Where(o => !string.IsNullOrEmpty(o)).ToList();
                    // Both branches produce a new list, so the caller's variable never aliases the
                    // split result and is never null after a load.
                    list = sl.Any()? new List<string>(sl) : new List<string>();
                }
            }
        }

        /// <summary>
        /// Bin grid display defaults: one perimeter colour per perimeter type, plus axis colours,
        /// line widths and node and grid-line colours. Perimeter colours live both in fields and in
        /// perimeterDefaultColorDictionary, and the setters and the load path keep the two equal.
        /// </summary>
        public class NaviEditSettings : IPropertyHost
        {
            /// <summary>
            /// The values start at 1, the numbers GetPerimeterColorFromNumber accepts. The
            /// Description attributes hold the display text for each type.
            /// </summary>
            public enum BinGridPerimeterTypes
            {
                [Description("Data Extent")]
                DataExtent = 1,

                [Description("Total Coverage")]
                TotalCoverage = 2,

                [Description("Full Fold Coverage")]
                FullFoldCoverage = 3,

                [Description("Null Full Fold Coverage")]
                NullFullFoldCoverage = 4,

                [Description("Null Coverage")]
                NullCoverage = 5,

                [Description("Merged Survey Outline")]
                MergedSurveyOutline = 6,

                [Description("User Defined")]
                UserDefined = 7
            }

            private ProjectSettings projectSettings;

            private Color _dataExtentPerimeterColor;
            private Color _totalCoveragePerimeterColor;
            private Color _fullFoldCoveragePerimeterColor;
            private Color _nullFullFoldCoveragePerimeterColor;
            private Color _nullCoveragePerimeterColor;
            private Color _mergedSurveyOutlinePerimeterColor;
            private Color _userDefinedPerimeterColor;

            /// <summary>
            /// The perimeter colour lookup by type. It starts with one generated colour per enum
            /// value and then holds the colours set through the properties or loaded from a file.
            /// </summary>
            private Dictionary<BinGridPerimeterTypes, Color> perimeterDefaultColorDictionary = new Dictionary<BinGridPerimeterTypes, Color>();

            /// <summary>
            /// Each line width starts at 5 px, the same as its load default in Serialize.
            /// </summary>
            private int _orthogonalityAxisLineWidth = 5;
            private Color _orthogonalityAxisColor = Color.Chartreuse;
            private Color _binGridColor = Color.Red;
            private Color _binGridColorGridLines = Color.Yellow;

            private int _ijAxisLineWidth = 5;
            private Color _ijAxisColor = Color.Green;

            private int _perimeterLineWidth = 5;

            public NaviEditSettings(ProjectSettings projectSettings)
            {
                // Runs first so the colour dictionary is filled before Serialize asks
                // GetDefaultColor for load defaults.
                InitializeSettingsToDefault();
                this.projectSettings = projectSettings;
            }

            /// <summary>
            /// Each perimeter type gets a distinct generated colour, indexed 0 to 6 in declaration
            /// order. For example, DataExtent gets index 0 and UserDefined gets index 6. The fields
            /// are then read back from the dictionary, so the fields and the dictionary start out
            /// equal.
            /// </summary>
            private void InitializeSettingsToDefault()
            {
                // The generator is created with 255 and the colours are taken by index. The
                // defaults therefore depend only on each type's position in the enum.
                DistinctColorGenerator colorGenerator = new DistinctColorGenerator(255);
                // Add throws if a key already exists, so this fill must run only once per
                // instance. Only the constructor calls it.
                int index = 0;
                // Enum.GetValues returns values in ascending order, so the index is the value
                // minus 1. For example, TotalCoverage, value 2, gets colour index 1.
                foreach (BinGridPerimeterTypes type in (BinGridPerimeterTypes[])Enum.GetValues(typeof(BinGridPerimeterTypes)))
                {
                    perimeterDefaultColorDictionary.Add(type, colorGenerator.GetColor(index));
                    ++index;
                }

                _totalCoveragePerimeterColor = GetDefaultColor(BinGridPerimeterTypes.TotalCoverage);
                _fullFoldCoveragePerimeterColor = GetDefaultColor(BinGridPerimeterTypes.FullFoldCoverage);
                _nullFullFoldCoveragePerimeterColor = GetDefaultColor(BinGridPerimeterTypes.NullFullFoldCoverage);
                _nullCoveragePerimeterColor = GetDefaultColor(BinGridPerimeterTypes.NullCoverage);
                _mergedSurveyOutlinePerimeterColor = GetDefaultColor(BinGridPerimeterTypes.MergedSurveyOutline);
                _dataExtentPerimeterColor = GetDefaultColor(BinGridPerimeterTypes.DataExtent);
                _userDefinedPerimeterColor = GetDefaultColor(BinGridPerimeterTypes.UserDefined);
            }

            /// <summary>
            /// Rows are bound by nameof to the public properties, not to the fields, so grid edits
            /// pass through the setters: line widths reject values of zero or below, and perimeter
            /// colours update the dictionary.
            /// </summary>
            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addCategory("P6 BinGrid");
                dgc.addColor("Perimeter colour - Data Extent", nameof(DataExtentColor), "Colour of Data Extent perimeter.");
                dgc.addColor("Perimeter colour - Total Coverage", nameof(TotalCoverageColor), "Colour of Total Coverage perimeter.");
                dgc.addColor("Perimeter colour - Full Fold Coverage", nameof(FullFoldCoverageColor), "Colour of Full Fold Coverage perimeter.");
                dgc.addColor("Perimeter colour - Null Full Fold Coverage", nameof(NullFullFoldCoverageColor), "Colour of Null Full Fold Coverage perimeter.");
                dgc.addColor("Perimeter colour - Null Coverage", nameof(NullCoverageColor), "Colour of Null Coverage perimeter.");
                dgc.addColor("Perimeter colour - Merged Survey Outline", nameof(MergedSurveyOutlineColor), "Colour of Merged Survey Outline perimeter.");
                dgc.addColor("Perimeter colour - User Defined", nameof(UserDefinedColor), "Colour of all User Defined perimeters.");
                dgc.addInt("Perimeter line width", nameof(PerimeterLineWidth), "px", 1, "Default perimeter line width in pixel.");
                dgc.addColor("I and J axis colour", nameof(IJAxisColor), "Default colour of I and J axis.");
                dgc.addInt("I and J axis line width", nameof(IJAxisLineWidth), "px", 1, "Default I and J axis line width in pixel.");
                dgc.addColor("Orthogonality axis colour", nameof(OrthogonalityAxisColor), "Default colour of orthogonality axis.");
                dgc.addInt("Orthogonality axis line width", nameof(OrthogonalityAxisLineWidth), "px", 1, "Default orthogonality axis line width in pixel.");
                dgc.addColor("BinGrid node colour", nameof(BinGridColor), "Default colour of BinGrid nodes in point cloud.");
                dgc.addColor("BinGrid Grid line colour", nameof(BinGridColorGridLines), "Default colour of BinGrid grid lines in point cloud.");
            }

            public int OrthogonalityAxisLineWidth
            {
                get => _orthogonalityAxisLineWidth;
                set
                {
                    // Zero or negative widths are ignored and the previous width is kept, so a
                    // width is always at least 1. The same rule applies to the other line widths.
                    if (value <= 0) return;
                    _orthogonalityAxisLineWidth = value;
                }
            }

            public Color OrthogonalityAxisColor
            {
                get => _orthogonalityAxisColor;
                set => _orthogonalityAxisColor = value;
            }

            public Color BinGridColor
            {
                get => _binGridColor;
                set => _binGridColor = value;
            }

            public Color BinGridColorGridLines
            {
                get => _binGridColorGridLines;
                set => _binGridColorGridLines = value;
            }

            public int IJAxisLineWidth
            {
                get => _ijAxisLineWidth;
                set
                {
                    if (value <= 0) return;
                    _ijAxisLineWidth = value;
                }
            }

            public Color IJAxisColor
            {
                get => _ijAxisColor;
                set => _ijAxisColor = value;
            }

            public int PerimeterLineWidth
            {
                get => _perimeterLineWidth;
                set
                {
                    if (value <= 0) return;
                    _perimeterLineWidth = value;
                }
            }

            /// <summary>
            /// The seven perimeter colour properties follow the same pattern: set the field, then
            /// copy it into the dictionary under that type.
            /// </summary>
            public Color DataExtentColor
            {
                get => _dataExtentPerimeterColor;
                set
                {
                    _dataExtentPerimeterColor = value;
                    // Every perimeter colour setter also writes the dictionary. This keeps
                    // GetPerimeterColorFromNumber in step with edits made in the property grid.
                    UpdateDefaultColor(_dataExtentPerimeterColor, BinGridPerimeterTypes.DataExtent);
                }
            }

            public Color TotalCoverageColor
            {
                get => _totalCoveragePerimeterColor;
                set
                {
                    _totalCoveragePerimeterColor = value;
                    UpdateDefaultColor(_totalCoveragePerimeterColor, BinGridPerimeterTypes.TotalCoverage);
                }
            }

            public Color FullFoldCoverageColor
            {
                get => _fullFoldCoveragePerimeterColor;
                set
                {
                    _fullFoldCoveragePerimeterColor = value;
                    UpdateDefaultColor(_fullFoldCoveragePerimeterColor, BinGridPerimeterTypes.FullFoldCoverage);
                }
            }

            public Color NullFullFoldCoverageColor
            {
                get => _nullFullFoldCoveragePerimeterColor;
                set
                {
                    _nullFullFoldCoveragePerimeterColor = value;
                    UpdateDefaultColor(_nullFullFoldCoveragePerimeterColor, BinGridPerimeterTypes.NullFullFoldCoverage);
                }
            }

            public Color NullCoverageColor
            {
                get => _nullCoveragePerimeterColor;
                set
                {
                    _nullCoveragePerimeterColor = value;
                    UpdateDefaultColor(_nullCoveragePerimeterColor, BinGridPerimeterTypes.NullCoverage);
                }
            }

            public Color MergedSurveyOutlineColor
            {
                get => _mergedSurveyOutlinePerimeterColor;
                set
                {
                    _mergedSurveyOutlinePerimeterColor = value;
                    UpdateDefaultColor(_mergedSurveyOutlinePerimeterColor, BinGridPerimeterTypes.MergedSurveyOutline);
                }
            }

            public Color UserDefinedColor
            {
                get => _userDefinedPerimeterColor;
                set
                {
                    _userDefinedPerimeterColor = value;
                    UpdateDefaultColor(_userDefinedPerimeterColor, BinGridPerimeterTypes.UserDefined);
                }
            }

            /// <summary>
            /// The perimeter colour defaults come from the dictionary, so on load a missing key
            /// yields the colour the dictionary holds for that type.
            /// </summary>
            public void Serialize(ESerializer ser)
            {
                ser.SerializeColor(ref _dataExtentPerimeterColor, "DataExtentPerimeterColor", GetDefaultColor(BinGridPerimeterTypes.DataExtent));
                ser.SerializeColor(ref _totalCoveragePerimeterColor, "TotalCoveragePerimeterColor", GetDefaultColor(BinGridPerimeterTypes.TotalCoverage));
                ser.SerializeColor(ref _fullFoldCoveragePerimeterColor, "FullFoldCoveragePerimeterColor", GetDefaultColor(BinGridPerimeterTypes.FullFoldCoverage));
                ser.SerializeColor(ref _nullFullFoldCoveragePerimeterColor, "NullFullFoldCoveragePerimeterColor", GetDefaultColor(BinGridPerimeterTypes.NullFullFoldCoverage));
                ser.SerializeColor(ref _nullCoveragePerimeterColor, "NullCoveragePerimeterColor", GetDefaultColor(BinGridPerimeterTypes.NullCoverage));
                ser.SerializeColor(ref _mergedSurveyOutlinePerimeterColor, "MergedSurveyOutlinePerimeterColor", GetDefaultColor(BinGridPerimeterTypes.MergedSurveyOutline));
                ser.SerializeColor(ref _userDefinedPerimeterColor, "UserDefinedPerimeterColors", GetDefaultColor(BinGridPerimeterTypes.UserDefined));              
                ser.SerializeInt(ref _perimeterLineWidth, "DefaultPerimeterLineWidth_px", 5);
                ser.SerializeColor(ref _ijAxisColor, "DefaultIJAxisColor", Color.Green);
                ser.SerializeInt(ref _ijAxisLineWidth, "DefaultIJAxisLineWidth_px", 5);
                ser.SerializeColor(ref _orthogonalityAxisColor, "DefaultOrthogonalityAxisColor", Color.Chartreuse);
                ser.SerializeInt(ref _orthogonalityAxisLineWidth, "DefaultOrthogonalityAxisLineWidth_px", 5);
                ser.SerializeColor(ref _binGridColor, "DefaultBinGridColor", Color.Red);
                ser.SerializeColor(ref _binGridColorGridLines, "DefaultBinGridColorGridLines", Color.Yellow);

                // Serialize fills the colour fields by ref and so bypasses the property setters.
                // These calls copy the loaded colours into the lookup dictionary, so
                // GetPerimeterColorFromNumber returns the file's colours and not the generated
                // defaults.
                if (ser.IsLoading())
                {
                    UpdateDefaultColor(_dataExtentPerimeterColor, BinGridPerimeterTypes.DataExtent);
                    UpdateDefaultColor(_totalCoveragePerimeterColor, BinGridPerimeterTypes.TotalCoverage);
                    UpdateDefaultColor(_fullFoldCoveragePerimeterColor, BinGridPerimeterTypes.FullFoldCoverage);
                    UpdateDefaultColor(_nullFullFoldCoveragePerimeterColor, BinGridPerimeterTypes.NullFullFoldCoverage);
                    UpdateDefaultColor(_nullCoveragePerimeterColor, BinGridPerimeterTypes.NullCoverage);
                    UpdateDefaultColor(_mergedSurveyOutlinePerimeterColor, BinGridPerimeterTypes.MergedSurveyOutline);
                    UpdateDefaultColor(_userDefinedPerimeterColor, BinGridPerimeterTypes.UserDefined);
                }
            }

            /// <summary>
            /// Used both when initialising the fields and as load defaults in Serialize.
            /// </summary>
            private Color GetDefaultColor(BinGridPerimeterTypes perimeterType)
            {
                Color color;
                // Blue is returned only when a type has no entry. After initialisation every enum
                // value has one, so that fallback is not reached for declared types.
                if (perimeterDefaultColorDictionary.TryGetValue(perimeterType, out color))
                    return color;
                return Color.Blue;
            }

            /// <summary>
            /// The indexer adds the entry or overwrites it, so this also works for a type that has
            /// no entry yet.
            /// </summary>
            private void UpdateDefaultColor(Color newColor, BinGridPerimeterTypes perimeterType)
            {
                perimeterDefaultColorDictionary[perimeterType] = newColor;
            }

            /// <summary>
            /// For example, 2 returns the TotalCoverage colour, which after a load is the file's
            /// colour or the generated default.
            /// </summary>
            public Color GetPerimeterColorFromNumber(int perimeterTypeNumber)
            {
                // perimeterTypeNumber must be one of the enum values 1 to 7. Any other number
                // throws KeyNotFoundException, because the dictionary holds exactly one entry per
                // declared value.
                return perimeterDefaultColorDictionary[(BinGridPerimeterTypes)perimeterTypeNumber];
            }
        }
        #endregion
    }
    #endregion
}
