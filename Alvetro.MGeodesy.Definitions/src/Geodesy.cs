/*
 * Static entry point for geodetic definitions: it chooses where definitions come from, loads them,
 * and converts reference systems, operations and chains to and from bracketed well-known-text
 * strings. init picks a geoSource from an explicit argument, a directory, a .conf file or defaults
 * via setDefaults and ReadGeodeticConfiguration. doInit then hands that source to a matching
 * engine and falls back to the embedded one when initialisation fails. The static registries
 * emptied by clearGeodesy, the current source, the path settings and the inited flag are shared
 * process-wide, and init changes them under a lock. Calculator creation and text loading call init
 * first, so the registries are filled before any lookup.
 */
using System;
using System.IO;
using static Alvetro.MGeodesy.Definitions.SimpleSQLReader;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.MGeodesy.Definitions
{
    public class Geodesy
    {
        /// <summary>
        /// Codes from this value upward are handed out by GetNextUserId. CustumLoadIDs.getID remaps
        /// file codes between this value and 65535 instead of passing them through.
        /// </summary>
        public const int UserGeneratedId = 32768;
        /// <summary>
        /// Emptied by clearGeodesy and shown trimmed by GetEPSGVersionLabel for non-embedded
        /// sources.
        /// </summary>
        public static string Version = "";
        /// <summary>
        /// Set by doInit from the engine's Initialise result and cleared by clearGeodesy. While it
        /// is true, the parameterless init returns at once without reloading.
        /// </summary>
        public static bool inited = false;
        /// <summary>
        /// Folder against which default files are resolved. setDefaults fills it, and clearGeodesy
        /// leaves it unchanged.
        /// </summary>
        private static string _geodesyPath = "";
        /// <summary>
        /// Path of the XML configuration read by ReadGeodeticConfiguration. It stays empty until
        /// setDefaults or a .conf argument to init sets it.
        /// </summary>
        private static string _configurationFile = "";
        /// <summary>
        /// Directory for each transformation kind's grid files. setDefaults adds the NADCON entry,
        /// and updateTransformationLocation overrides or adds entries.
        /// </summary>
        private static Dictionary<transformation, string> _transformationFiles = new Dictionary<transformation, string>();

        /// <summary>
        /// The names are lowercase because ReadGeodeticConfiguration lowercases the configuration's
        /// attribute before parsing it into this enum. doInit treats any unnamed value, including
        /// 0, like embedded.
        /// </summary>
        public enum connectionType {  mssql = 1, sqlite = 2, embedded = 3}
        /// <summary>
        /// Detail level for saved text. saveReferenceSystem and saveCoordinateOperation write
        /// compact text for every level except Full.
        /// </summary>
        public enum saveAmount { Full = 0, ForCPP = 1, Reduced = 2 }
        /// <summary>
        /// Source chosen by the latest init. It is null until then, and setDefaults resets it when
        /// it replaces the path settings.
        /// </summary>
        private static geoSource _mySource = null;
        /// <summary>
        /// init locks on this, so concurrent calls run one at a time and a later call sees the
        /// inited flag set by an earlier one.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// CREATE TABLE statements for the EPSG tables, each with its columns, nullability and
        /// primary key, kept together as one script string.
        /// </summary>
        private const string sqlTableDefinition = @"
CREATE TABLE epsg_alias ( 
alias_code                                         INTEGER NOT NULL, 
object_table_name                                  VARCHAR(80) NOT NULL, 
object_code                                        INTEGER NOT NULL, 
naming_system_code                                 INTEGER NOT NULL, 
alias                                              VARCHAR(80) NOT NULL, 
remarks                                            VARCHAR(254), 
CONSTRAINT pk_alias PRIMARY KEY ( alias_code ) );

CREATE TABLE epsg_area ( 
area_code                                          INTEGER NOT NULL, 
area_name                                          VARCHAR(80) NOT NULL, 
area_of_use                                        VARCHAR(4000) NOT NULL, 
area_south_bound_lat                               DOUBLE PRECISION, 
area_north_bound_lat                               DOUBLE PRECISION, 
area_west_bound_lon                                DOUBLE PRECISION, 
area_east_bound_lon                                DOUBLE PRECISION, 
area_polygon_file_ref                              VARCHAR(254), 
iso_a2_code                                        VARCHAR(2), 
iso_a3_code                                        VARCHAR(3), 
iso_n_code                                         INTEGER, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_area PRIMARY KEY ( area_code ) );

CREATE TABLE epsg_change ( 
change_id                                          DOUBLE PRECISION NOT NULL UNIQUE, 
report_date                                        DATE NOT NULL, 
date_closed                                        DATE, 
reporter                                           VARCHAR(254) NOT NULL, 
request                                            VARCHAR(254) NOT NULL, 
tables_affected                                    VARCHAR(254), 
codes_affected                                     VARCHAR(254), 
change_comment                                     VARCHAR(254), 
action                                             VARCHAR(4000) );

CREATE TABLE epsg_coordinateaxis ( 
coord_axis_code                                    INTEGER UNIQUE, 
coord_sys_code                                     INTEGER NOT NULL, 
coord_axis_name_code                               INTEGER NOT NULL, 
coord_axis_orientation                             VARCHAR(24) NOT NULL, 
coord_axis_abbreviation                            VARCHAR(24) NOT NULL, 
uom_code                                           INTEGER NOT NULL, 
coord_axis_order                                   SMALLINT NOT NULL, 
CONSTRAINT pk_coordinateaxis PRIMARY KEY ( coord_sys_code, coord_axis_name_code ) );

CREATE TABLE epsg_coordinateaxisname ( 
coord_axis_name_code                               INTEGER NOT NULL, 
coord_axis_name                                    VARCHAR(80) NOT NULL, 
description                                        VARCHAR(254), 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_coordinateaxisname PRIMARY KEY ( coord_axis_name_code ) );

CREATE TABLE epsg_coordinatereferencesystem ( 
coord_ref_sys_code                                 INTEGER NOT NULL, 
coord_ref_sys_name                                 VARCHAR(80) NOT NULL, 
area_of_use_code                                   INTEGER NOT NULL, 
coord_ref_sys_kind                                 VARCHAR(24) NOT NULL, 
coord_sys_code                                     INTEGER, 
datum_code                                         INTEGER, 
source_geogcrs_code                                INTEGER, 
projection_conv_code                               INTEGER, 
cmpd_horizcrs_code                                 INTEGER, 
cmpd_vertcrs_code                                  INTEGER, 
crs_scope                                          VARCHAR(254) NOT NULL, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
show_crs                                           SMALLINT NOT NULL, 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_coordinatereferencesystem PRIMARY KEY ( coord_ref_sys_code ) );

CREATE TABLE epsg_coordinatesystem ( 
coord_sys_code                                     INTEGER NOT NULL, 
coord_sys_name                                     VARCHAR(254) NOT NULL, 
coord_sys_type                                     VARCHAR(24) NOT NULL, 
dimension                                          SMALLINT NOT NULL, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(50) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_coordinatesystem PRIMARY KEY ( coord_sys_code ) );

CREATE TABLE epsg_coordoperation ( 
coord_op_code                                      INTEGER NOT NULL, 
coord_op_name                                      VARCHAR(80) NOT NULL, 
coord_op_type                                      VARCHAR(24) NOT NULL, 
source_crs_code                                    INTEGER, 
target_crs_code                                    INTEGER, 
coord_tfm_version                                  VARCHAR(24), 
coord_op_variant                                   SMALLINT, 
area_of_use_code                                   INTEGER NOT NULL, 
coord_op_scope                                     VARCHAR(254) NOT NULL, 
coord_op_accuracy                                  FLOAT, 
coord_op_method_code                               INTEGER, 
uom_code_source_coord_diff                         INTEGER, 
uom_code_target_coord_diff                         INTEGER, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
show_operation                                     SMALLINT NOT NULL, 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_coordinate_operation PRIMARY KEY ( coord_op_code ) );

CREATE TABLE epsg_coordoperationmethod ( 
coord_op_method_code                               INTEGER NOT NULL, 
coord_op_method_name                               VARCHAR(50) NOT NULL, 
reverse_op                                         SMALLINT NOT NULL, 
formula                                            VARCHAR(4000), 
example                                            VARCHAR(4000), 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_coordinate_operationmethod PRIMARY KEY ( coord_op_method_code ) );

CREATE TABLE epsg_coordoperationparam ( 
parameter_code                                     INTEGER NOT NULL, 
parameter_name                                     VARCHAR(80) NOT NULL, 
description                                        VARCHAR(4000), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_coordinate_operationparamet PRIMARY KEY ( parameter_code ) );

CREATE TABLE epsg_coordoperationparamusage ( 
coord_op_method_code                               INTEGER NOT NULL, 
parameter_code                                     INTEGER NOT NULL, 
sort_order                                         SMALLINT NOT NULL, 
param_sign_reversal                                VARCHAR(3), 
CONSTRAINT pk_coordinate_operationparame2 PRIMARY KEY ( parameter_code, coord_op_method_code ) );

CREATE TABLE epsg_coordoperationparamvalue ( 
coord_op_code                                      INTEGER NOT NULL, 
coord_op_method_code                               INTEGER NOT NULL, 
parameter_code                                     INTEGER NOT NULL, 
parameter_value                                    DOUBLE PRECISION, 
param_value_file_ref                               VARCHAR(254), 
uom_code                                           INTEGER, 
CONSTRAINT pk_coordinate_operationparame3 PRIMARY KEY ( coord_op_code, parameter_code, coord_op_method_code ) );

CREATE TABLE epsg_coordoperationpath ( 
concat_operation_code                              INTEGER NOT NULL, 
single_operation_code                              INTEGER NOT NULL, 
op_path_step                                       SMALLINT NOT NULL, 
CONSTRAINT pk_coordinate_operationpath PRIMARY KEY ( concat_operation_code, single_operation_code ) );

CREATE TABLE epsg_datum ( 
datum_code                                         INTEGER NOT NULL, 
datum_name                                         VARCHAR(80) NOT NULL, 
datum_type                                         VARCHAR(24) NOT NULL, 
origin_description                                 VARCHAR(254), 
realization_epoch                                  VARCHAR(4), 
ellipsoid_code                                     INTEGER, 
prime_meridian_code                                INTEGER, 
area_of_use_code                                   INTEGER NOT NULL, 
datum_scope                                        VARCHAR(254) NOT NULL, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_datum PRIMARY KEY ( datum_code ) );

CREATE TABLE epsg_deprecation ( 
deprecation_id                                     INTEGER, 
deprecation_date                                   DATE, 
change_id                                          DOUBLE PRECISION NOT NULL, 
object_table_name                                  VARCHAR(80), 
object_code                                        INTEGER, 
replaced_by                                        INTEGER, 
deprecation_reason                                 VARCHAR(254), 
CONSTRAINT pk_deprecation PRIMARY KEY ( deprecation_id ) );

CREATE TABLE epsg_ellipsoid ( 
ellipsoid_code                                     INTEGER NOT NULL, 
ellipsoid_name                                     VARCHAR(80) NOT NULL, 
semi_major_axis                                    DOUBLE PRECISION NOT NULL, 
uom_code                                           INTEGER NOT NULL, 
inv_flattening                                     DOUBLE PRECISION, 
semi_minor_axis                                    DOUBLE PRECISION, 
ellipsoid_shape                                    SMALLINT NOT NULL, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_ellipsoid PRIMARY KEY ( ellipsoid_code ) );

CREATE TABLE epsg_namingsystem ( 
naming_system_code                                 INTEGER NOT NULL, 
naming_system_name                                 VARCHAR(80) NOT NULL, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_namingsystem PRIMARY KEY ( naming_system_code ) );

CREATE TABLE epsg_primemeridian ( 
prime_meridian_code                                INTEGER NOT NULL, 
prime_meridian_name                                VARCHAR(80) NOT NULL, 
greenwich_longitude                                DOUBLE PRECISION NOT NULL, 
uom_code                                           INTEGER NOT NULL, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_primemeridian PRIMARY KEY ( prime_meridian_code ) );

CREATE TABLE epsg_supersession ( 
supersession_id                                    INTEGER, 
object_table_name                                  VARCHAR(80) NOT NULL, 
object_code                                        INTEGER NOT NULL, 
superseded_by                                      INTEGER, 
supersession_type                                  VARCHAR(50), 
supersession_year                                  SMALLINT, 
remarks                                            VARCHAR(254), 
CONSTRAINT pk_supersession PRIMARY KEY ( supersession_id ) );

CREATE TABLE epsg_unitofmeasure ( 
uom_code                                           INTEGER NOT NULL, 
unit_of_meas_name                                  VARCHAR(80) NOT NULL, 
unit_of_meas_type                                  VARCHAR(50), 
target_uom_code                                    INTEGER NOT NULL, 
factor_b                                           DOUBLE PRECISION, 
factor_c                                           DOUBLE PRECISION, 
remarks                                            VARCHAR(254), 
information_source                                 VARCHAR(254), 
data_source                                        VARCHAR(40) NOT NULL, 
revision_date                                      DATE NOT NULL, 
change_id                                          VARCHAR(255), 
deprecated                                         SMALLINT NOT NULL, 
CONSTRAINT pk_unitofmeasure PRIMARY KEY ( uom_code ) );

CREATE TABLE epsg_versionhistory ( 
version_history_code                               INTEGER NOT NULL, 
version_date                                       DATE, 
version_number                                     VARCHAR(10) NOT NULL UNIQUE, 
version_remarks                                    VARCHAR(254) NOT NULL, 
superceded_by                                      VARCHAR(10), 
supercedes                                         VARCHAR(10), 
CONSTRAINT pk_versionhistory PRIMARY KEY ( version_history_code ) );
";

        /// <summary>
        /// Counter behind GetNextUserId. It starts at UserGeneratedId and only grows.
        /// </summary>
        private static int _nextUserId = UserGeneratedId;

        /// <summary>
        /// Builds a calculator for a fixed reference system code. The dictionary indexer throws
        /// KeyNotFoundException if the loaded definitions lack that code.
        /// </summary>
        public static GeodesyCalculator createDummy()
        {
            init();
            return create(ReferenceSystem.referenceSystems[32632]);
        }

        /// <summary>
        /// Resolves the text through ReferenceSystem.find after loading definitions. The cast on
        /// null selects the find overload that takes a point.
        /// </summary>
        public static GeodesyCalculator create(string rs)
        {
            init();
            return GeodesyCalculator.create(ReferenceSystem.find(rs, (EVector2D)null));
        }

        /// <summary>
        /// Loading definitions first means the calculator's lookups run against filled registries.
        /// </summary>
        public static GeodesyCalculator create(ReferenceSystem rs)
        {
            init();
            return GeodesyCalculator.create(rs);
        }

        /// <summary>
        /// Unlike the create overloads, this passes the saved text straight to
        /// GeodesyCalculator.create without calling init.
        /// </summary>
        public static GeodesyCalculator load(string data)
        {
            return GeodesyCalculator.create(data);
        }

        /// <summary>
        /// Replaces every static registry with a fresh empty one and clears inited, so the next
        /// init reloads everything. The source, configuration path and transformation directories
        /// are kept as they are.
        /// </summary>
        public static void clearGeodesy()
        {
            Version = ""; // Definitions data version
            CoordinateOperation.coordinateOperations = new Dictionary<int, CoordinateOperation>();
            ReferenceSystem.referenceSystems = new Dictionary<int, ReferenceSystem>();
            Datum.datums = new Dictionary<int, Datum>();
            Ellipsoid.ellipsoids = new Dictionary<int, Ellipsoid>();
            CoordinateSystem.systems = new Dictionary<int, CoordinateSystem>();
            CoordinateSystem.UnitOfMeasurement.units = new Dictionary<int, CoordinateSystem.UnitOfMeasurement>();
            CoordinateOperationMethod.opParam.codeNames = new Dictionary<int, string>();
            Geodesy.Alias.aliases = new List<Alias>();
            Area.areas = new Dictionary<int, Area>();
            inited = false;
        }

        /// <summary>
        /// A null argument leaves the current state untouched. Anything else goes through init's
        /// type dispatch, where a geoSource, a path string, a bool or a tranformationLocation each
        /// take their own branch.
        /// </summary>
        public static void SetEPSG_Source(object mySource = null)
        {
            if (mySource == null) return;
            init(mySource);
        }

        /// <summary>
        /// Passing false makes init clear the registries and reapply setDefaults before it
        /// initialises again.
        /// </summary>
        public static void SetEPSG_ToDefault()
        {
            SetEPSG_Source(false);
        }

        /// <summary>
        /// Loads definitions only on first use; later calls return early while inited is true.
        /// </summary>
        public static void init()
        {
            init(null);
        }

        /// <summary>
        /// Every non-null argument ends in doInit, except a file path whose extension is neither
        /// .conf nor .db, which returns before anything is cleared. A path that is neither an
        /// existing file nor a directory throws ArgumentException. True and unrecognised argument
        /// types change no settings and simply re-run initialisation with the current source.
        /// </summary>
        public static void init(object specifiedSource)
        {
            lock (lockObject)
            {
                // Always empty, so the fallback below resolves defaults against an already set
                // _geodesyPath or, if none, the common application data folder.
                string basePath = "";
                if (specifiedSource != null)
                {
                    if (specifiedSource is geoSource)
                    {
                        // Clearing before swapping the source keeps definitions from two sources
                        // from mixing in the registries.
                        clearGeodesy();
                        _mySource = (geoSource)specifiedSource;
                    }
                    else if(specifiedSource is string)
                    {
                        string path = (string)specifiedSource;
                        if(File.Exists(path))
                        {
                            // Extension checks ignore case because of ToLower, so a file ending in
                            // ".CONF" is read as a configuration.
                            if(path.ToLower().EndsWith(".conf"))
                            {
                                clearGeodesy();
                                _configurationFile = path;
                                _mySource = ReadGeodeticConfiguration();
                            }
                            else if (path.ToLower().EndsWith(".db"))
                            {
                                clearGeodesy();
                                _mySource = new geoSource(connectionType.sqlite, path);
                            }
                            else return;

                        }else if (Directory.Exists(path))
                        {
                            // setDefaults with a non-empty path resets the path state, so the
                            // configuration file looked for becomes GeodeticSource.conf inside
                            // this directory.
                            clearGeodesy();
                            setDefaults(path);
                            _mySource = ReadGeodeticConfiguration();
                        }
                        else throw new ArgumentException("Data source must be a valid directory or configuration file.", "specifiedSource");
                    }
                    else if (specifiedSource is bool)
                    {
                        if (!((bool)specifiedSource))
                        {
                            clearGeodesy();
                            setDefaults("");
                        }
                    }
                    else if (specifiedSource is tranformationLocation)
                    {
                        // Only the directory map changes here; the registries are not cleared
                        // before doInit runs below.
                        updateTransformationLocation((tranformationLocation)specifiedSource);
                    }
                }
                else
                {
                    // An earlier successful load short-circuits here, and the lock is released on
                    // return.
                    if (inited) return;
                    setDefaults(basePath);
                    _mySource = ReadGeodeticConfiguration();
                }

                // Reached when no branch produced a source, for example a bool or a
                // tranformationLocation passed before any source existed.
                if (_mySource == null)
                {
                    setDefaults(basePath);
                    _mySource = ReadGeodeticConfiguration();
                }
                // Runs for every branch that reaches this point, including re-initialisation with
                // an unchanged source.
                doInit();

            }
        }

        /// <summary>
        /// Picks the engine that matches the source type, using embedded for embedded and for any
        /// unnamed type. If Initialise reports failure, the source is replaced by an embedded one
        /// and initialisation is retried. inited then holds the embedded engine's result.
        /// </summary>
        private static void doInit()
        {
            GeodesyEngine myInterface;
            switch (_mySource.Type)
            {
                case connectionType.sqlite:
                    myInterface = new EPSG_SQLite();
                    break;
                case connectionType.mssql:
                    myInterface = new EPSG_SQLServer();
                    break;
                case connectionType.embedded:
                default:
                    myInterface = new EPSG_Embedded();
                    break;
            }
            inited = myInterface.Initialise(_mySource);
            if (!inited)
            {
                _mySource = new geoSource(connectionType.embedded);
                myInterface = new EPSG_Embedded();
                inited = myInterface.Initialise(_mySource);
            }
            
        }

        /// <summary>
        /// Describes where definitions are read from. For sqlite, Connection is the database file
        /// path; for mssql, it is the text of the configuration's Connection element. The
        /// parameterless constructor leaves Type at 0, which doInit handles as embedded.
        /// </summary>
        public class geoSource
        {
            public geoSource() { }
            public geoSource(connectionType type) { Type = type; }
            public geoSource(connectionType type, string connection) { Type = type; Connection = connection; }
            public connectionType Type { get; set; }
            public string Connection { get; set; }
        }

        /// <summary>
        /// Key of _transformationFiles. NADCON is the only entry that setDefaults adds.
        /// </summary>
        public enum transformation { NADCON = 1 }

        /// <summary>
        /// Datum shift kinds of the native calculation bridge; numbered as AlvetroDatumShift.Methods,
        /// whose values are handed to it as they are.
        /// </summary>
        public enum TransformationMethod { SevenParameter = 1, GridShift = 4 }

        /// <summary>
        /// Passed to init to point one transformation kind at another existing directory.
        /// </summary>
        public class tranformationLocation
        {
            public tranformationLocation() { }
            public tranformationLocation(transformation transformation, string directory) { this.transformation = transformation; Directory = directory; }
            public transformation transformation { get; set; }
            public string Directory { get; set; }
        }

        /// <summary>
        /// Returns the current counter and then increments it: the first call gives 32768 and the
        /// next 32769. It does not depend on init having run.
        /// </summary>
        public static int GetNextUserId()
        {
            return _nextUserId++;
        }

        /// <summary>
        /// Returns "" rather than throwing when no directory is registered for the kind.
        /// </summary>
        public static string GetTransformationDirectory(transformation myTransformation)
        {
            if (!_transformationFiles.ContainsKey(myTransformation)) return "";
            return _transformationFiles[myTransformation];
        }

        /// <summary>
        /// Path state is replaced only when no path is set yet or an explicit basePath is given;
        /// the configuration file, transformation map and source are then cleared too. Afterwards
        /// an empty configuration path becomes GeodeticSource.conf in the folder, and a missing
        /// NADCON entry becomes TransformationFiles\NADCON under it. Example: setDefaults("D:\Geo")
        /// gives D:\Geo\GeodeticSource.conf and D:\Geo\TransformationFiles\NADCON.
        /// </summary>
        private static void setDefaults(string basePath = "")
        {
            if(_geodesyPath.Length == 0 || basePath.Length > 0)
            {
                // Without an explicit path, the folder is a fixed subfolder of the machine-wide
                // common application data folder.
                _geodesyPath = (basePath.Length == 0 ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Alvetro\\Geodesy") : basePath);
                _configurationFile = "";
                _transformationFiles = new Dictionary<transformation, string>();
                _mySource = null;
            }
            if (_configurationFile.Length == 0)
            {
                _configurationFile = Path.Combine(_geodesyPath, "GeodeticSource.conf");
            }
            // Add runs only when the NADCON key is absent, so it cannot throw for a duplicate key.
            if(_transformationFiles.Count == 0 || !_transformationFiles.ContainsKey(transformation.NADCON))
            {
                _transformationFiles.Add(transformation.NADCON, Path.Combine(_geodesyPath, "TransformationFiles\\NADCON"));
            }
        }

        /// <summary>
        /// Ignored when defaults were never applied (the map is empty) or when the directory does
        /// not exist. Otherwise an existing entry is overwritten and a new kind is added.
        /// </summary>
        private static void updateTransformationLocation(tranformationLocation myLocation)
        {
            if (_transformationFiles.Count == 0) return;
            if (!Directory.Exists(myLocation.Directory)) return;
            if(_transformationFiles.ContainsKey(myLocation.transformation))
            {
                _transformationFiles[myLocation.transformation] = myLocation.Directory;
                return;
            }
            _transformationFiles.Add(myLocation.transformation, myLocation.Directory);
        }

        /// <summary>
        /// Keeps only the file name and places it in the new directory: ("a\b\x.las", "c") gives
        /// "c\x.las" on Windows.
        /// </summary>
        private static string ChangeDirectory(string filePath, string newDirectory)
        {
            var tFN = Path.GetFileName(filePath);
            var dirName = newDirectory;
            return Path.Combine(dirName, tFN);
        }

        /// <summary>
        /// Decides the source from the configuration file and always returns a geoSource. A missing
        /// configuration folder gives embedded. A missing file falls back to EPSG_SQLite.db in the
        /// geodesy folder, and that becomes embedded when the database is absent. Otherwise the
        /// first attribute of the root's Connection element names the type, and the element's text
        /// holds the connection. Any exception, such as malformed XML or no Connection element,
        /// ends in embedded.
        /// </summary>
        private static geoSource ReadGeodeticConfiguration()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_configurationFile)))
                    return new geoSource(connectionType.embedded);
                if (!File.Exists(_configurationFile))
                {
                    return setSQLiteDataSource(Path.Combine(_geodesyPath, "EPSG_SQLite.db"));
                }
                // Only the first Connection element directly under the root is read.
                var myConnection = XDocument.Load(_configurationFile).Root.Element("Connection");
                connectionType result;
                // Enum.TryParse also accepts numeric text, so "2" yields sqlite just as "SQLite"
                // does after lowercasing.
                if (Enum.TryParse<connectionType>(myConnection.FirstAttribute.Value.ToLower(), out result))
                {
                    if (result == connectionType.sqlite)
                    {
                        // A value with a directory part is used as given. A bare file name such as
                        // "epsg.db" is looked up in the geodesy folder.
                        if (Path.GetDirectoryName(myConnection.Value).Length > 0)
                            return setSQLiteDataSource(myConnection.Value);
                        else
                            return setSQLiteDataSource(Path.Combine(_geodesyPath, myConnection.Value));
                    }
                    else
                    {
                        return new geoSource(result, myConnection.Value);
                    }
                }
                // A type name that does not parse ends up here, on the default database.
                return setSQLiteDataSource(Path.Combine(_geodesyPath, "EPSG_SQLite.db"));
            }
            catch (Exception)
            {
                return new geoSource(connectionType.embedded);
            }
        }

        /// <summary>
        /// A sqlite source is returned only when the file exists at this moment; otherwise the
        /// embedded source is used.
        /// </summary>
        private static geoSource setSQLiteDataSource(string sourceLocation)
        {
            if(!File.Exists(sourceLocation)) return new geoSource(connectionType.embedded);
            return new geoSource(connectionType.sqlite, sourceLocation);
        }



        /// <summary>
        /// Reads _mySource.Type, so init must have run first. Embedded sources get a fixed label
        /// whatever Version holds.
        /// </summary>
        public static string GetEPSGVersionLabel()
        {
            if (_mySource.Type == connectionType.embedded)
                return "(EPSG Internal)";
            return "(EPSG v" + Version.Trim() + ")";
        }


        /// <summary>
        /// Converts the chain to a new text string representation.
        /// </summary>
        public static string saveConversion(CoordinateOperationChain chain, saveAmount amount)
        {
            // A null chain gives null rather than text. The result uses the indented, multi-line
            // layout.
            if (chain == null) return null;
            return chain.saveConversion(amount).save(false);
        }


        /// <summary>
        /// Converts the chain to a new text string representation.
        /// This is a subset of well known text and used to keep compability with aqqlients.
        /// </summary>
        public static string saveAsPrj(CoordinateOperationChain chain)
        {
            // The chain builds its own WKT tree for this form, which is then saved in the indented
            // layout.
            if (chain == null) return null;
            return chain.saveAsPrj().save(false);
        }

        /// <summary>
        /// Remaps codes from saved text that fall in the user range to codes assigned in this
        /// process. It keeps one map per definition type, so equal file codes of different types do
        /// not collide.
        /// </summary>
        internal class CustumLoadIDs
        {
            Dictionary<Type, Dictionary<int, int>> vals = new Dictionary<Type,Dictionary<int,int>>();

            /// <summary>
            /// Creates and stores an empty map the first time a type is requested, so later add and
            /// getID calls share it.
            /// </summary>
            internal Dictionary<int, int> typeDic(Type t)
            {
                Dictionary<int, int> dic;
                if(vals.TryGetValue(t, out dic))
                {
                    return dic;
                }
                dic = new Dictionary<int, int>();
                vals.Add(t, dic);
                return dic;
            }

            /// <summary>
            /// Dictionary.Add throws if the same file code is mapped twice for one type.
            /// </summary>
            public void add(Type t, int fileID, int internalID)
            {
                typeDic(t).Add(fileID, internalID);
            }

            /// <summary>
            /// Codes below 32768 or above 65535 pass through unchanged, while codes in between must
            /// have been added for this type. Example: 100 gives 100, 70000 gives 70000, and 32770
            /// gives its mapped code or -1 if none was added.
            /// </summary>
            public int getID(Type t, int fileID)
            {
                if (fileID < UserGeneratedId) return fileID;
                if (fileID > 65535) return fileID;
                int val;
                if(typeDic(t).TryGetValue(fileID, out val))
                {
                    return val;
                }
                return -1;
            }

        }

        /// <summary>
        /// Converts a text string representation to a chain.
        /// </summary>
        public static CoordinateOperationChain loadConversion(string str)
        {
            // init runs first because the chain is built from definitions in the registries. A
            // fresh id map per call keeps the user codes of one text apart from those of another.
            init();
            if (str == null) return null;
            var ids = new CustumLoadIDs();
            // When the WKT route yields no chain, the text is retried as the older line-based
            // format.
            var chain = CoordinateOperationChain.create(WKT.load(str), ids);
            if (chain != null) return chain;
            return loadOld(str);
        }

        /// <summary>
        /// Reads a line-based format of header lines and key=value lines, and supports only UTM on
        /// WGS84 or ED50. It returns null whenever the zone, ellipsoid or a matching system is
        /// missing. Example: "[UTMZone]", "Value=32", "[Names]", "Projection=UTM North",
        /// "Ellipsoid=WGS 84" yields zone 32, north, and a chain from WGS84 to the first system
        /// using projection "UTM 32N" on its datum.
        /// </summary>
        private static CoordinateOperationChain loadOld(string str)
        {
            // Try loading an Propreitary ASCII format. (Old chained format).
            string ellipsoid = null;
            int zone = 0;
            bool utm = false;
            bool started = false;
            bool isNorth = true;
            // Splitting on both CR and LF leaves empty entries for CRLF text. They have no '=' and
            // are too short to count as headers, so they are skipped.
            foreach (string line in str.Split('\r', '\n'))
            {
                string[] v = line.Split('=');
                // Any line without exactly one '=' and with at least five characters is a header.
                // It turns utm on only if it mentions utmzone and started on only if it mentions
                // names, so each header ends the previous section.
                if (v.Length != 2)
                {
                    if(line.Length >= 5)
                    {
                        utm = line.ToLower().Contains("utmzone");
                        started = line.ToLower().Contains("names");
                    }
                        
                    continue;
                }

                if (started)
                {
                    if (v[0].ToLower().Trim() == "projection")
                    {
                        if (!v[1].ToLower().Contains("utm"))
                            return null; // Can't handle anything else
                        // Any 's' in the value marks the southern hemisphere. "utm" itself
                        // contains none, so "UTM North" stays north and "UTM South" becomes south.
                        if (v[1].ToLower().Contains("s"))
                            isNorth = false;
                        
                    }
                    if (v[0].ToLower().Trim() == "ellipsoid")
                        ellipsoid = v[1].ToLower();
                        
                }
                // The zone is parsed only inside the utm section, and a non-numeric value aborts
                // with null.
                if (v[0].ToLower().Trim() == "value" && utm && !int.TryParse(v[1].Trim(), out zone))
                {
                    return null;
                }
            }

            if(ellipsoid == null) return null;

            // Zone 0 also means no zone was read, so an explicit Value=0 is rejected too.
            if(zone == 0) return null;

            ReferenceSystem start = null;
            if (ellipsoid.Contains("wgs") && ellipsoid.Contains("84"))
                start = ReferenceSystem.WGS84;
            // This test runs after the WGS test, so text matching both patterns ends on ED50.
            if (ellipsoid.Contains("ed") && ellipsoid.Contains("50"))
                start = ReferenceSystem.ED50;
            if (start == null)
                return null;

            string projection = "UTM " + zone.ToString();
            if (isNorth)
                projection += "N";
            else
                projection += "S";
            // The projection is looked up by its name, and the systems that use it on the start
            // datum are collected; the first one becomes the target.
            var systems = ReferenceSystem.find(Projection.find(projection, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, int.MinValue), start.datum);
            if(systems.Count == 0) return null;
            var chain = new CoordinateOperationChain(start, systems[0]);
            // The chain has a single step from the start system to the target, through the
            // target's projection.
            chain.Add(systems[0].projection, start, systems[0], false);
            return chain;
        }

        /// <summary>
        /// Converts a referencesystem to text
        /// </summary>
        public static string saveReferenceSystem(ReferenceSystem rs, saveAmount amount)
        {
            // Full writes indented text; every other amount writes compact text without tabs or
            // line breaks.
            return rs.saveConversion(amount).save(amount != saveAmount.Full);
        }

        /// <summary>
        /// Converts a coordinate operation to text
        /// </summary>
        public static string saveCoordinateOperation(CoordinateOperation co, saveAmount amount)
        {
            // Follows the same layout rule as saveReferenceSystem.
            return co.saveConversion(amount).save(amount != saveAmount.Full);
        }

        /// <summary>
        /// Alias for a coordinate system.
        /// </summary>
        public class Alias
        {
            /// <summary>
            /// clearGeodesy replaces this with an empty list, and both lookups iterate it directly.
            /// </summary>
            public static List<Alias> aliases;

            internal int ID;
            /// <summary>
            /// Stored lowercased by both constructors, so lookups compare against lowercased input.
            /// </summary>
            public string tableName;
            public int objectCode;
            public int nameSystem;
            public string alias;

            /// <summary>
            /// Find on alias for a given id
            /// </summary>
            public static int findAlias(string table, string search)
            {
                search = search.ToLower();
                var stripped = search.Replace(" ", "");
                table = table.ToLower();
                foreach (var alias in aliases)
                {
                    if (alias.tableName != table)
                        continue;
                   
                    {
                        if (alias.alias == search)
                        {
                            return alias.objectCode;
                        }
                        else if (alias.alias == stripped)
                        {
                            return alias.objectCode;
                        }
                    }

                }
                return -1;
            }

            /// <summary>
            /// Check if a given id have an aloas which starts with the provide string
            /// </summary>
            public static bool hasAlias(int id, string table, string search)
            {
                search = search.ToLower();
                var stripped = search.Replace(" ", "");
                table = table.ToLower();
                foreach (var alias in aliases)
                {
                    if (alias.tableName != table || alias.objectCode != id)
                        continue;

                    {
                        if (alias.alias.StartsWith(search))
                        {
                            return true;
                        }
                        else if (alias.alias.StartsWith(stripped))
                        {
                            return true;
                        }
                    }

                }
                return false;
            }

            /// <summary>
            /// Columns are read by position as id, table, object code, naming system and alias,
            /// with table and alias lowercased.
            /// </summary>
            public Alias(SQLRow dr)
            {
                ID = dr.getColumn_int(0);
                tableName = dr.getColumn_string(1).ToLower();
                objectCode = dr.getColumn_int(2);
                nameSystem = dr.getColumn_int(3);
                alias = dr.getColumn_string(4).ToLower();
            }
            /// <summary>
            /// Uses the same positional layout as the SQLRow constructor, read from an open data
            /// reader.
            /// </summary>
            internal Alias(System.Data.Common.DbDataReader record)
            {
                ID = record.GetInt32(0);
                tableName = record.GetString(1).ToLower();
                objectCode = record.GetInt32(2);
                nameSystem = record.GetInt32(3);
                alias = record.GetString(4).ToLower();
            }
        }

        /// <summary>
        /// Class with information referring to an area
        /// </summary>
        public class Area
        {
            /// <summary>
            /// Dictionary of areas
            /// </summary>
            public static Dictionary<int, Area> areas;

            /// <summary>
            /// Unique ID number
            /// </summary>
            public int ID;
            /// <summary>
            /// Name
            /// </summary>
            public string name;
            /// <summary>
            /// Area of applicability
            /// </summary>
            public string areaOfUse;

            /// <summary>
            /// Bounding limits
            /// </summary>
            public double LatSouth, LatNorth, LonWest, LonEast;

            /// <summary>
            /// World Wide area of use.
            /// </summary>
            public static Area World { get { return areas[1262]; } }

            /// <summary>
            /// Columns are read by position as code, name and area of use, then the south, north,
            /// west and east bounds.
            /// </summary>
            internal Area(SQLRow row)
            {
                ID = row.getColumn_int(0);
                name = row.getColumn_string(1);
                areaOfUse = row.getColumn_string(2);
                LatSouth = row.getColumn_double(3);
                LatNorth = row.getColumn_double(4);
                LonWest = row.getColumn_double(5);
                LonEast = row.getColumn_double(6);
                
            }
            /// <summary>
            /// Reads the bounds in the order south, west, north, east, and stores 0 for a NULL
            /// bound.
            /// </summary>
            internal Area(System.Data.Common.DbDataReader record)
            {
                
                ID = record.GetInt32(0);
                name = record.GetString(1);
                areaOfUse = record.GetString(2);
                LatSouth = record.IsDBNull(3)?0: record.GetDouble(3);
                LonWest = record.IsDBNull(4) ? 0 : record.GetDouble(4);
                LatNorth = record.IsDBNull(5) ? 0 : record.GetDouble(5);
                LonEast = record.IsDBNull(6) ? 0 : record.GetDouble(6);
            }

            public override string ToString()
            {
                return name;
            }

            /// <summary>
            /// Check if area is touching a given different area
            /// </summary>
            public bool touches(Area a)
            {
                // Two bounding boxes touch unless one lies entirely beyond the other on some side.
                // Shared edges count, so boxes that meet at longitude 10 touch.
                if (LatSouth > a.LatNorth) return false;
                if (a.LatSouth > LatNorth) return false;
                if (LonEast < a.LonWest) return false;
                if (a.LonEast < LonWest) return false;
                return true;
            }
            /// <summary>
            /// Check if area contais a given point.
            /// </summary>
            public bool contains(EVector2D ll)
            {
                // A null point counts as inside, so a caller without a location matches any area.
                // x is compared with longitudes and y with latitudes, and the bounds are
                // inclusive.
                if (ll == null) return true;
                if (ll.x < LonWest) return false;
                if (ll.x > LonEast) return false;
                if (ll.y < LatSouth) return false;
                if (ll.y > LatNorth) return false;
                return true;
            }
        }

        /// <summary>
        /// Structure for well known text.
        /// </summary>
        public class WKT
        {
            /// <summary>
            /// name holds the first value inside the brackets, parameters the later values, and
            /// childs the nested elements.
            /// </summary>
            public string name;
            public List<string> parameters = new List<string>();
            public List<WKT> childs = new List<WKT>();

            /// <summary>
            /// An empty type marks the root that load returns. save writes no brackets for a node
            /// whose type, name and parameters are all empty.
            /// </summary>
            public string type = "";

            public WKT()
            {
            }


            public void addChild(WKT child)
            {
                childs.Add(child);
            }

            public WKT addChild(string type, string name)
            {
                WKT child = new WKT();
                child.type = type;
                child.name = name;
                addChild(child);
                return child;
            }

            /// <summary>
            /// Out-of-range indexes, including negative ones, return def instead of throwing.
            /// </summary>
            public string getParameter(int idx, string def = null)
            {
                if (idx < 0 || idx >= parameters.Count) return def;
                return parameters[idx];
            }

            /// <summary>
            /// Returns this so that calls can be chained onto addChild.
            /// </summary>
            public WKT addOptions(params string[] pars)
            {
                parameters.AddRange(pars);
                return this;
            }

            /// <summary>
            /// Reads from idx up to the next '[', ',' or ']', returning that delimiter and the text
            /// before it in s, with CR, LF and tab dropped. At the end of the string, idx becomes
            /// -1 and '\0' is returned. A later call with -1 returns '\0' at once.
            /// </summary>
            private static char nextSection(string str, out string s, ref int idx)
            {
                s = "";
                if (idx == -1) return '\0';
                while (true)
                {
                    if (idx >= str.Length)
                    {
                        idx = -1;
                        return '\0';
                    }
                    char c = str[idx++];
                    if (c == '[') return c;
                    if (c == ',') return c;
                    if (c == ']') return c;
                    if (c == '\r') continue;
                    if (c == '\n') continue;
                    if (c == '\t') continue;
                    s += c;
                }
            }

            /// <summary>
            /// Builds a tree under an empty root. A '[' opens a child whose type is the text before
            /// it; the first value before a ',' or ']' becomes its name, and later values become
            /// parameters. Example: GEOGCS["W",DATUM["D",SPHEROID["S",6378137,298.25]]] gives root,
            /// then GEOGCS "W", then DATUM "D", then SPHEROID "S" with parameters 6378137 and
            /// 298.25.
            /// </summary>
            public static WKT load(string str)
            {
                if (str == null) return null;
                int idx = 0;
                Stack<WKT> wktst = new Stack<WKT>();
                WKT cur = new WKT();
                while (idx >= 0)
                {
                    string val;
                    char ty = nextSection(str, out val, ref idx);
                    // Quotes and spaces are trimmed from both ends, so names and parameters are
                    // stored unquoted.
                    val = val.Trim(new char[] { '"', ' ' });
                    switch (ty)
                    {
                        case '[':
                            wktst.Push(cur);
                            cur = cur.addChild(val, null);
                            break;
                        case ']':
                        case ',':
                            if (val.Length > 0)
                            {
                                if (cur.name == null)
                                    cur.name = val;
                                else
                                    cur.addOptions(val);
                            }
                            if (ty == ']')
                            {
                                // A surplus ']' pops an empty stack, which throws
                                // InvalidOperationException.
                                cur = wktst.Pop();
                            }
                            break;
                    }
                }
                // Unclosed brackets leave frames on the stack, and popping down to the bottom
                // still returns the root.
                while (wktst.Count > 0)
                {
                    cur = wktst.Pop();
                }
                return cur;
            }

            /// <summary>
            /// For the example parsed by load, compact output reproduces the same bracketed text.
            /// </summary>
            public string save(bool compact)
            {
                StringBuilder sb = new StringBuilder();
                save(sb, 0, compact);
                return sb.ToString();
            }

            /// <summary>
            /// Writes the type and '[', then the name in quotes, then the parameters and children
            /// separated by commas, then ']'. Non-compact output puts each element on its own line,
            /// indented by one tab per depth.
            /// </summary>
            private void save(StringBuilder sb, int indent, bool compact)
            {
                bool isEmpty = true;
                isEmpty &= (type.Length == 0);
                if (name != null)
                    isEmpty &= (name.Length == 0);
                isEmpty &= parameters.Count == 0;
                // The empty root emits nothing itself and lowers the indent, so its children start
                // at column 0.
                if (isEmpty) indent--;
                if (!isEmpty)
                {
                    if (!compact)
                    {
                        for (int tabs = 0; tabs < indent; tabs++) sb.Append("\t");
                    }
                    sb.Append(type);
                    sb.Append("[");
                    if (name != null)
                    {
                        sb.Append("\"");
                        sb.Append(name);
                        sb.Append("\"");
                    }

                }

                // Parameters are written raw, without quotes, matching load storing them unquoted.
                foreach (string par in parameters)
                {
                    sb.Append(",");
                    sb.Append(par);
                }
                if (childs.Count != 0)
                {
                    if (!isEmpty)
                    {
                        sb.Append(",");
                        if (!compact)
                            sb.Append("\n");
                    }
                    foreach (WKT wkt in childs)
                    {
                        wkt.save(sb, indent + 1, compact);
                        // Between siblings, the child's trailing line break is removed so that the
                        // comma follows its ']' on the same line.
                        if (wkt != childs.Last())
                        {
                            if (!compact)
                                sb.Length -= 1;
                            sb.Append(",");
                            if (!compact)
                                sb.Append("\n");
                        }
                    }
                    // The closing bracket is indented to this element's depth, on the line after
                    // its last child.
                    if (!compact)
                    {
                        for (int tabs = 0; tabs < indent; tabs++)
                            sb.Append("\t");
                    }
                }
                if (!isEmpty)
                {
                    sb.Append("]");
                    if (!compact)
                        sb.Append("\n");
                }


            }

            /// <summary>
            /// idx counts only children of the matching type: getChild("PARAMETER", 1) returns the
            /// second PARAMETER child, or null when there are fewer.
            /// </summary>
            public WKT getChild(string type, int idx = 0)
            {
                foreach (WKT wkt in childs)
                {
                    if (wkt.type == type)
                    {
                        if (idx == 0)
                            return wkt;
                        idx--;
                    }
                }
                return null;
            }

            /// <summary>
            /// Stepping i back after RemoveAt stops the next child, now shifted into slot i, from
            /// being skipped, so all children of the type are removed.
            /// </summary>
            internal void removeChild(string type)
            {
                for (int i = 0; i < childs.Count; i++)
                {
                    if (childs[i].type == type)
                    {
                        childs.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
    }
}
