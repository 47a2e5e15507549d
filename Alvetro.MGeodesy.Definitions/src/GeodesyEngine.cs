/*
 * Loads coordinate reference data into static lookup tables on Geodesy and related classes, with
 * one GeodesyEngine subclass per kind of source. The embedded loader parses a schema string and a
 * resource blob with SimpleSQLReader, clears the static tables, and then fills them table by table
 * in a fixed order. In that order, parameter values are attached to operations that already exist,
 * and parameter usage builds one list per method with default unit codes. The SQLite and SQL
 * Server loaders open a DbConnection from the source's Connection text and pass it to
 * SQLReader.LoadSQL. Their result counts only if the connection is still open afterwards, and any
 * exception is turned into false. The embedded loader lets exceptions propagate and otherwise
 * returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Linq;


namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// One loader per data source. Initialise returns true when the dataset has been loaded.
    /// </summary>
    public abstract class GeodesyEngine
    {
        /// <summary>
        /// Each subclass reads what it needs from mySource. The file and server loaders use its
        /// Connection text, while the embedded and stub loaders ignore the argument. A false result
        /// means the static tables were not filled from that source.
        /// </summary>
        abstract public bool Initialise( Geodesy.geoSource mySource);
    }


    /// <summary>
    /// This is the only loader that needs no file or connection, because its schema comes from
    /// sqlTableSetup and its rows come from a compiled-in resource. It keeps no instance state, so
    /// every call works only on the shared static tables.
    /// </summary>
    public class EPSG_Embedded : GeodesyEngine
    {

        /// <summary>
        /// Loads the dataset from the embedded resource into the static Geodesy tables. Once
        /// loaded, later calls return at once.
        /// </summary>
        public override bool Initialise(Geodesy.geoSource mySource)
        {
            // When the shared flag is already set, this returns true without parsing or clearing
            // anything. Whatever tables are loaded stay in place, whichever source filled them.
            if (Geodesy.inited)
                return true;
            DateTime begin = DateTime.Now;
            // Both parsing steps finish before clearGeodesy runs. If the schema or data fails to
            // parse, the exception leaves this method while the existing static tables are still
            // untouched. The table names passed to getTableData below are names declared in the
            // schema string.
            SimpleSQLReader reader = new SimpleSQLReader();
            reader.readTableDef(sqlTableSetup());
            reader.readData(Alvetro.MGeodesy.Definitions.Properties.Resources.EPSG);
            // Clears the static tables before filling them. The Add calls below throw on a
            // duplicate key, so a second load on top of existing data would fail.
            Geodesy.clearGeodesy();
            
           
            // Aliases go into a list through a one-argument Add, so repeated alias rows are all
            // kept in data order rather than rejected.
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_alias"))
            {
                // The constructor receives the whole row, and which columns it reads is up to the
                // Alias type. The same pattern holds for every table loop below.
                Geodesy.Alias alias = new Geodesy.Alias(r);
                Geodesy.Alias.aliases.Add(alias);
            }
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_area"))
            {
                Geodesy.Area area = new Geodesy.Area(r);
                // Areas are keyed by their ID. A second row with the same ID throws here and stops
                // the whole load part-way, with earlier tables already filled.
                Geodesy.Area.areas.Add(area.ID, area);
            }
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordinatesystem"))
            {
                CoordinateSystem area = new CoordinateSystem(r);
                // The variable is named area in this and the following loops even though it holds
                // other types. Coordinate systems are keyed by ID just like areas.
                CoordinateSystem.systems.Add(area.ID, area);
            }
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordinateaxis"))
            {
                CoordinateSystem.Axis area = new CoordinateSystem.Axis(r);
                // Axes go into a plain list, not a keyed table. Nothing checks for duplicates
                // here, and rows stay in the order the data gives them.
                CoordinateSystem.Axis.allAxis.Add(area);
            }
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_unitofmeasure"))
            {
                CoordinateSystem.UnitOfMeasurement area = new CoordinateSystem.UnitOfMeasurement(r);
                // Units are keyed by the lower-case id member rather than ID. The unit codes
                // assigned to operation parameters further down are plain integers and are not
                // looked up in this table.
                CoordinateSystem.UnitOfMeasurement.units.Add(area.id, area);
            }
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_datum"))
            {
                Datum area = new Datum(r);
                // Datums are keyed by ID. They are loaded before ellipsoids, and the constructor
                // gets only its own row, so any link to an ellipsoid would be made elsewhere.
                Datum.datums.Add(area.ID, area);
            }
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_ellipsoid"))
            {
                Ellipsoid area = new Ellipsoid(r);
                // Ellipsoids are keyed by ID, and the same duplicate rule applies as for the other
                // keyed tables.
                Ellipsoid.ellipsoids.Add(area.ID, area);
            }
            // Only rows typed conversion or transformation are kept. Any other type is skipped, so
            // later parameter rows for that code find no operation.
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordoperation"))
            {
                // The variable is reset to null for every row, so a row whose type matches neither
                // branch adds nothing instead of re-adding the previous row's operation.
                CoordinateOperation area = null;
                // The type is read by column name. The match below is an exact, case-sensitive
                // string comparison, so a value such as "Conversion" or one with trailing spaces
                // falls through and is skipped.
                String txt = r.getColumn_string("coord_op_type");
                if( txt == "conversion")
                {
                    // Conversions become Projection objects and transformations become
                    // Transformation objects. Both are stored as CoordinateOperation in the same
                    // table, so lookups by code work the same for either.
                    area = new Projection(r);
                }
                if (txt == "transformation")
                {
                    area = new Transformation(r);
                }

                // Both kinds share a single keyed table. A conversion and a transformation with
                // the same ID therefore collide and throw.
                if(area != null)
                    CoordinateOperation.coordinateOperations.Add(area.ID, area);


            }
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordoperationmethod"))
            {
            }
            // Parameter values need their operation to exist already, so this loop must stay after
            // the coordoperation loop. Rows whose operation code was skipped are ignored.
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordoperationparamvalue"))
            {
                CoordinateOperation op;
                // The operation code is read by column name here, unlike the positional reads in
                // the last two loops.
                int code = r.getColumn_int("coord_op_code");
                if (CoordinateOperation.coordinateOperations.TryGetValue(code, out op))
                {
                    // The whole row is handed to the operation. An operation with several
                    // parameter rows receives one AddVal call per row, in data order.
                    op.AddVal(r);

                }

            }
            // Reference systems are loaded after all operations and their parameter values. Each
            // constructor still receives only its own row.
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordinatereferencesystem"))
            {
                // Reference systems are keyed by ID in their own table, separate from operations.
                ReferenceSystem area = new ReferenceSystem(r);
                ReferenceSystem.referenceSystems.Add(area.ID, area);
            }
            // Columns are read by position, so the ordinal positions of parameter_code and
            // parameter_name in the schema below must not change.
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordoperationparam"))
            {
                int paramCode = r.getColumn_int(0);
                String paramName = r.getColumn_string(1);
                // Parameter names are keyed by parameter code. Nothing in this method joins them
                // to the opParam objects built in the next loop, which carry only a code, a value
                // and a unit.
                CoordinateOperationMethod.opParam.codeNames.Add(paramCode, paramName);
            }
            // Columns are read by position here too: method code first, then parameter code. The
            // list for a method is created on first sight, and each row then appends one parameter
            // with value 0.0.
            foreach (SimpleSQLReader.SQLRow r in reader.getTableData("epsg_coordoperationparamusage"))
            {
                // The method code and parameter code are both taken from the row. The sort_order
                // column is never read, so a method's list keeps the order of the data rows.
                int opCode = r.getColumn_int(0);
                int paramCode = r.getColumn_int(1);
                // The list for a method is created only the first time its code is seen. For
                // example, rows (m, 8801) and then (m, 8802) give m a single list of two
                // parameters, 8801 first.
                if (!CoordinateOperationMethod.RequiredParameters.ContainsKey(opCode))
                    CoordinateOperationMethod.RequiredParameters.Add(opCode, new List<CoordinateOperationMethod.opParam>());

                // A new parameter object is built for every usage row, so two methods that list
                // the same parameter code get separate objects.
                CoordinateOperationMethod.opParam opParam = new CoordinateOperationMethod.opParam(paramCode, 0.0);
                // Each listed parameter code gets a fixed default unit of measure. Codes not
                // matched keep whatever unit opParam starts with.
                if (new int[]{8605, 8606, 8607 }.Contains(paramCode))
                {
                    // The branches are tried from top to bottom and the first match wins. For
                    // example, 8606 matches here and gets 9001, 8602 falls through to the next
                    // branch and gets 9104, 8805 reaches the last branch and gets 9201, and 8603
                    // matches none.
                    opParam.UnitOfMeasure = 9001;
                }
                else if (new int[]{8608, 8609, 8610, 8601, 8602}.Contains(paramCode))
                {
                    // This group covers five codes, including 8601 and 8602, which sit below the
                    // first group numerically but are checked after it.
                    opParam.UnitOfMeasure = 9104;
                }
                else if (paramCode ==  8611)
                {
                    // Only the single code 8611 maps to 9202.
                    opParam.UnitOfMeasure = 9202;
                }
                else if (new int[] { 8801, 8802 }.Contains(paramCode))
                {
                    // The codes 8801 and 8802 both map to 9102.
                    opParam.UnitOfMeasure = 9102;
                }
                else if (new int[] { 8806, 8807 }.Contains(paramCode))
                {
                    // The codes 8806 and 8807 map to 9001, the same unit as the first group, but
                    // through a separate branch.
                    opParam.UnitOfMeasure = 9001;
                }
                else if (paramCode == 8805)
                {
                    // The code 8805 alone maps to 9201. Any code that reaches past this branch
                    // keeps the unit opParam was created with.
                    opParam.UnitOfMeasure = 9201;
                }
                // The check above guarantees the list exists, so this indexer never misses. The
                // parameter is appended with its unit already set.
                CoordinateOperationMethod.RequiredParameters[opCode].Add(opParam);
            }
            var elapsedTime = DateTime.Now - begin;
            // The method reaches this point only if every loop has finished, so it always returns
            // true. A failure anywhere above surfaces as an exception instead of a false result.
            return true;
        }


        /// <summary>
        /// Table definitions that tell SimpleSQLReader the layout of the embedded data. The names
        /// and column order must match both the data and the positional reads above.
        /// </summary>
        String sqlTableSetup()
        {
            // The schema is a verbatim string, so its line breaks and trailing whitespace are
            // passed to readTableDef as they are. It declares more tables than the loops read.
            // Column order matters for the two tables read by position, where parameter_code and
            // coord_op_method_code come first.
            return @"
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
        }
    }
    /// <summary>
    /// Loads the dataset from a local SQLite file. A missing path gives false without opening
    /// anything.
    /// </summary>
    class EPSG_SQLite : GeodesyEngine
    {

        /// <summary>
        /// Before anything is opened, the path in mySource.Connection must name an existing file.
        /// File.Exists also returns false for a null or empty path, so those cases return false
        /// here too.
        /// </summary>
        public override bool Initialise(Geodesy.geoSource mySource)
        {
            // The connection starts as null so that the check after the try block can tell when no
            // connection object was ever created.
            System.Data.Common.DbConnection con = null;
            bool epsgDone = false;
            if (!File.Exists(mySource.Connection))
                return false;
            
            try
            {
                // The connection is created by type through Activator.
                con = Activator.CreateInstance(typeof(System.Data.SQLite.SQLiteConnection), "Data Source = " + mySource.Connection) as System.Data.Common.DbConnection;
                // Because of the as-cast, if the created object is not a DbConnection then con is
                // null and this call throws. That exception is caught below, and the null check
                // then returns false.
                con.Open();
                // The reader is given the open connection and the SQLite connection kind, and
                // LoadSQL's result becomes the candidate return value.
                SQLReader reader = new SQLReader(con,Geodesy.connectionType.sqlite);
                // If LoadSQL throws, epsgDone stays false. The connection is still open, so the
                // code below closes it and returns false.
                epsgDone = reader.LoadSQL();
            }
            catch (Exception)
            {

            }

            // There are three outcomes. A failed creation leaves con null, and a failed Open
            // leaves it Closed, so both give false. Only an open connection goes on to the close
            // and returns LoadSQL's result.
            if (con == null || con.State == System.Data.ConnectionState.Closed)
                return false;
            // The connection is closed only on the path where it was open, and then the loader's
            // own result is returned.
            con.Close();
            return epsgDone;
        }
    }
    /// <summary>
    /// Loads the dataset from a database server using the connection string in mySource.Connection.
    /// </summary>
    class EPSG_SQLServer : GeodesyEngine
    {
        public override bool Initialise(Geodesy.geoSource mySource)
        {
            // The connection object is created outside the try block, so it exists even if
            // everything inside the try fails.
            System.Data.Common.DbConnection con = new System.Data.SqlClient.SqlConnection();
            bool epsgDone = false;
            try
            {
                // Setting a malformed connection string throws before Open is tried. That
                // exception is caught below, the connection stays Closed, and the method returns
                // false.
                con.ConnectionString = mySource.Connection;
                con.Open();
                // This mirrors the SQLite loader, but tags the connection as the SQL Server kind
                // for the reader.
                SQLReader reader = new SQLReader(con,Geodesy.connectionType.mssql);
                epsgDone = reader.LoadSQL();

            }
            catch (Exception e)

            {
                // Failures are written to standard error with the exception message only, and the
                // method then falls through to the state check.
                Console.Error.WriteLine("Error Loading Geodesy: " + e.Message + " /n");
            }
            // A failed Open leaves the connection Closed, so false is returned without calling
            // Close.
            if (con == null || con.State == System.Data.ConnectionState.Closed)
                return false;
            // Only a connection that is still open reaches this point. After closing it, the
            // method returns whatever LoadSQL reported, which is false if LoadSQL threw after
            // Open.
            con.Close();
            return epsgDone;
        }
    }
    /// <summary>
    /// Never loads anything and always reports failure.
    /// </summary>
    class Proj_SQLite : GeodesyEngine
    {
        /// <summary>
        /// The source argument is ignored, nothing is loaded, and callers always see a failed
        /// initialisation.
        /// </summary>
        public override bool Initialise(Geodesy.geoSource mySource)
        {
            return false;
        }

    }
}
