/*
 * Fills the library's static geodesy catalogues from an EPSG-style database reached through a
 * DbConnection. Its SQL differs between SQL Server and SQLite only in how one row is limited and
 * how table names are listed. LoadSQL drives everything: it reads the newest version number,
 * checks that the expected tables exist, clears the catalogues with Geodesy.clearGeodesy, then
 * loads tables one by one in a fixed order through getTableData. getTableData gets its query from
 * getSQLrequest and turns each row into a catalogue object. Later tables depend on earlier ones;
 * for example, parameter values attach only to operations already loaded. Every step reports
 * failure as false instead of throwing, and loading stops at the first failure.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// Keeps one connection for its whole lifetime and never opens or closes it itself.
    /// </summary>
    class SQLReader
    {
        readonly private DbConnection myDB;
        /// <summary>
        /// Selects the SQL dialect: mssql gets TOP 1 and SYSOBJECTS, and any other value gets LIMIT
        /// 1 and sqlite_master.
        /// </summary>
        private Geodesy.connectionType sourceType = Geodesy.connectionType.sqlite;

        public SQLReader(DbConnection inConnection, Geodesy.connectionType sourceType)
        {
            myDB = inConnection;
            this.sourceType = sourceType;
        }
        /// <summary>
        /// Returns true only when every table loads. On a false return after the clear, the
        /// catalogues keep whatever rows loaded before the failing table, and Geodesy.Version is
        /// left unchanged.
        /// </summary>
        public bool LoadSQL()
        {
            try
            {
                // The version is read before the table check; if the query fails, an empty string
                // is kept.
                string myVersion = getVersion();
                // Called without an argument, so the table set for version 10 and above is
                // required.
                if (!allTablesPresent()) return false;
              
                //Initialize whats not in the database
                Geodesy.clearGeodesy();

             
                if (!getTableData("alias")) return false;                                   // This one MUST be first after init
                if (!getTableData("extent")) return false;                                  // This one MUST be first after init and before all others                 
                if (!getTableData("coordinatesystem")) return false;
                if (!getTableData("coordinateaxis")) return false;
                if (!getTableData("unitofmeasure")) return false;                           // This one MUST be after any but Alias, area og CoordinateSystemAxis
                if (!getTableData("datum")) return false;                                   // This one SHOULD be fetched before any but Alias and area
                if (!getTableData("ellipsoid")) return false;                               // This one SHOULD be fetched before any but Alias, area and datum
                if (!getTableData("coordoperation")) return false;                          // This one MUST be fetched before any but Alias, area, datum, ellipsoid and before coordoperationparamvalue
                if (!getTableData("coordoperationparamvalue")) return false;                // This one MUST be fetched after coordinateOperation, but before parameter
                if (!getTableData("coordinatereferencesystem")) return false;               // This one MUST come after coordinateOperation but before operationparamUsage
                if (!getTableData("coordoperationparam")) return false;
                if (!getTableData("coordoperationparamusage")) return false;
              
            
              
                // All is read OK...
                Geodesy.Version = myVersion;
                return true;
            }
            catch (Exception)
            {
                // Any exception, including one from clearGeodesy or a row constructor, becomes
                // false.
                return false;
            }
        }

        /// <summary>
        /// Runs the query for one table and adds each row to the matching static collection. The
        /// row constructors read columns by position, so the column order from getFieldDefinition
        /// or the explicit SELECT matters. Dictionaries filled with Add throw on a repeated ID,
        /// which ends in false. Tables whose queries join usage rows check ContainsKey instead and
        /// keep the first row for each ID.
        /// </summary>
        private bool getTableData(string inTable)
        {
            try
            {
                DbCommand myCmd = myDB.CreateCommand();
                myCmd.CommandText = getSQLrequest(inTable);
                // An unknown table name produces an empty query, which counts as a failure.
                if (myCmd.CommandText == "") return false;
                DbDataReader myReader = myCmd.ExecuteReader();
                switch (inTable)
                {
                    case "alias":
                        while (myReader.Read())
                            Geodesy.Alias.aliases.Add(new Geodesy.Alias(myReader));
                        break;
                    case "extent":
                        while (myReader.Read())
                        {
                            Geodesy.Area data = new Geodesy.Area(myReader);
                            Geodesy.Area.areas.Add(data.ID, data);
                        }
                        break;
                    case "coordinatesystem":
                        while (myReader.Read())
                        {
                            CoordinateSystem data = new CoordinateSystem(myReader);
                            CoordinateSystem.systems.Add(data.ID, data);
                        }
                        break;
                    case "coordinateaxis":
                        while (myReader.Read())
                            CoordinateSystem.Axis.allAxis.Add(new CoordinateSystem.Axis(myReader));
                        break;
                    case "unitofmeasure":
                        while (myReader.Read())
                        {
                            CoordinateSystem.UnitOfMeasurement uom = new CoordinateSystem.UnitOfMeasurement(myReader);
                            CoordinateSystem.UnitOfMeasurement.units.Add(uom.id, uom);
                        }
                        break;
                    case "datum":
                        while (myReader.Read())
                        {
                            Datum data = new Datum(myReader);
                            // The usage join can return a datum once per usage, so only the first
                            // row for each ID is stored.
                            if (!Datum.datums.ContainsKey(data.ID))
                                Datum.datums.Add(data.ID, data);
                            // Column 2 is datum_type. An ensemble datum takes the ellipsoid code
                            // of its last member, and "ensemble" is removed from its name, so "X
                            // ensemble" becomes "X". This runs for every row of that datum,
                            // including repeats from the join.
                            if (myReader.GetString(2) == "ensemble")
                            {
                                Datum.datums[data.ID].ellipsoid_code = getDatumEnsembleEllipsoid(data.ID); // This is slow, however it shouldn't occur that often
                                Datum.datums[data.ID].name = Datum.datums[data.ID].name.Replace("ensemble", "").Trim();
                            }
                        }
                        break;
                    case "ellipsoid":
                        while (myReader.Read())
                        {
                            Ellipsoid data = new Ellipsoid(myReader);
                            Ellipsoid.ellipsoids.Add(data.ID, data);
                        }
                        break;
                    case "coordoperation":
                        while (myReader.Read())
                        {
                            CoordinateOperation data = null;
                            // Column 2 is coord_op_type; any value other than conversion or
                            // transformation leaves data null, and the row is skipped.
                            switch (myReader.GetString(2))
                            {
                                case "conversion":
                                    data = new Projection(myReader);
                                    break;
                                case "transformation":
                                    data = new Transformation(myReader);
                                    break;
                            }
                            if (data != null)
                            {
                                // Keeps the first row of an operation that the usage join repeats.
                                if (!CoordinateOperation.coordinateOperations.ContainsKey(data.ID))
                                    CoordinateOperation.coordinateOperations.Add(data.ID, data);
                            }
                        }
                        break;
                    case "coordoperationparamvalue":
                        while (myReader.Read())
                        {
                            // Values for operations that were not loaded, because they are
                            // deprecated or use an unsupported method, are dropped; this is why
                            // coordoperation has to load first.
                            int coordOp = myReader.GetInt32(0);
                            CoordinateOperation op;
                            if (CoordinateOperation.coordinateOperations.TryGetValue(coordOp, out op))
                                op.AddVal(myReader);
                        }
                        break;
                    case "coordinatereferencesystem":
                        while (myReader.Read())
                        {
                            ReferenceSystem data = new ReferenceSystem(myReader);
                            // Keeps the first row of a reference system that the usage join
                            // repeats.
                            if (!ReferenceSystem.referenceSystems.ContainsKey(data.ID))
                                ReferenceSystem.referenceSystems.Add(data.ID, data);
                        }
                        break;
                    case "coordoperationparam":
                        while (myReader.Read())
                            CoordinateOperationMethod.opParam.codeNames.Add(myReader.GetInt32(0), myReader.GetString(1));
                        break;
                    case "coordoperationparamusage":
                        while (myReader.Read())
                        {
                            // With SELECT *, columns 0 and 1 are read as the method code and the
                            // parameter code.
                            int coordOpMethod = myReader.GetInt32(0),
                                coordParam = myReader.GetInt32(1);
                            if (!CoordinateOperationMethod.RequiredParameters.ContainsKey(coordOpMethod))
                                CoordinateOperationMethod.RequiredParameters.Add(coordOpMethod, new List<CoordinateOperationMethod.opParam>());
                            // Each usage row becomes a placeholder parameter with value 0.0 and a
                            // unit code chosen by parameter code. The lists are kept per method in
                            // row order, and a method gets duplicates if rows repeat.
                            CoordinateOperationMethod.opParam trial = new CoordinateOperationMethod.opParam(coordParam, 0.0);
                            switch (coordParam)
                            {
                                // The translation codes that HelmertTransform reads share the
                                // default unit code, and the rotation codes share the code used
                                // for 8601 and 8602.
                                case 8605:
                                case 8606:
                                case 8607:
                                    trial.UnitOfMeasure = 9001;
                                    break;
                                case 8601:
                                case 8602:
                                case 8608: 
                                case 8609:
                                case 8610:
                                    trial.UnitOfMeasure = 9104;
                                    break;
                                case 8611:
                                    trial.UnitOfMeasure = 9202;
                                    break;
                                case 8801:
                                case 8802:
                                    trial.UnitOfMeasure = 9102;
                                    break;
                                case 8806:
                                case 8807:
                                    trial.UnitOfMeasure = 9001;
                                    break;
                                case 8805:
                                    trial.UnitOfMeasure = 9201;
                                    break;
                                default:
                                    trial.UnitOfMeasure = 9001;
                                    break;
                            }
                            CoordinateOperationMethod.RequiredParameters[coordOpMethod].Add(trial);
                        }
                        break;
                    default:
                        break;
                }
                myReader.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the SELECT for one table. Four tables read every row, most others skip deprecated
        /// rows, and datum, coordoperation and coordinatereferencesystem use explicit column lists
        /// joined to extent and scope. Any name not listed returns an empty string.
        /// </summary>
        private string getSQLrequest(string inTable)
        {
            switch (inTable)
            {
                case "alias":
                case "coordinateaxis":
                case "coordoperationparamusage":
                case "coordoperationparamvalue":    
                    {
                        return string.Format("Select {0} from epsg_{1}", getFieldDefinition(inTable), inTable);
                    }
                case "extent":
                case "coordinatesystem":            
                case "unitofmeasure":
                case "coordoperationparam":
                    {
                        return string.Format("Select {0} from epsg_{1} where epsg_{1}.deprecated = 0", getFieldDefinition(inTable), inTable);
                    }
                case "ellipsoid":
                    {
                        // Only non-deprecated rows with ellipsoid_shape = 1 are loaded.
                        return string.Format("Select {0} from epsg_{1} where epsg_{1}.deprecated = 0 and ellipsoid_shape = 1", getFieldDefinition(inTable), inTable);
                    }
                case "datum":
                    {
                        // This column order is what the Datum row constructor reads, and column 2
                        // is the datum_type that getTableData tests.
                        return "Select datum_code, datum_name, datum_type, ellipsoid_code, epsg_extent.extent_code, epsg_scope.scope, epsg_datum.remarks" +
                            " from epsg_datum" + getExtentAndScope("datum_code", "datum") + " where epsg_datum.deprecated = 0";
                    }
                case "coordoperation":
                    {
                        // Since we exclude deprecated coordinate operations and all other types but conversion and transformations, Insufficient Information is not set anyway..
                        return "Select coord_op_code, coord_op_name, coord_op_type, coord_op_method_code, source_crs_code, target_crs_code, epsg_extent.extent_code, " +
                            " epsg_scope.scope, coord_op_accuracy, epsg_coordoperation.remarks from epsg_coordoperation" + getExtentAndScope("coord_op_code", "coordoperation") +
                            " where epsg_coordoperation.deprecated = 0 and (coord_op_type = 'conversion' or coord_op_type = 'transformation')" +
                            " and coord_op_method_code in (" + getSupportedCoordOperation() + " )";
                    }
                case "coordinatereferencesystem":
                    {
                        // Only geocentric, geographic 2D, geographic 3D and projected systems are
                        // loaded.
                        return "Select coord_ref_sys_code, coord_ref_sys_name, epsg_extent.extent_code, coord_ref_sys_kind, coord_sys_code," +
                            " datum_code, base_crs_code, projection_conv_code,  epsg_scope.scope, epsg_coordinatereferencesystem.remarks from epsg_coordinatereferencesystem" +
                            getExtentAndScope("coord_ref_sys_code", "coordinatereferencesystem") +
                            " where epsg_coordinatereferencesystem.deprecated = 0 and " +
                            " (coord_ref_sys_kind = 'geocentric' or coord_ref_sys_kind = 'geographic 2D' or " +
                            "coord_ref_sys_kind = 'geographic 3D' or coord_ref_sys_kind = 'projected') ";
                    }
                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns a join fragment that links an object to its extent and scope through epsg_usage,
        /// matched by code and by the table name "epsg_" + inTable. Inner joins drop objects that
        /// have no usage row and repeat an object once per usage; a datum with two usages comes
        /// back twice.
        /// </summary>
        private string getExtentAndScope(string inCode, string inTable)
        {
            return string.Format(" join epsg_usage on epsg_usage.object_code = {0}"+
                            " and epsg_usage.object_table_name = 'epsg_{1}'"+
                            " join epsg_extent on epsg_extent.extent_code = epsg_usage.extent_code"+
                            " join epsg_scope on epsg_scope.scope_code = epsg_usage.scope_code",inCode,inTable);
        }

        /// <summary>
        /// Column lists for the tables read by simple queries, in the order the row constructors
        /// read them. A table not listed, such as coordoperationparamusage, falls back to "*" and
        /// so depends on the table's own column order.
        /// </summary>
        private string getFieldDefinition(string inTable)
        {
            switch (inTable)
            {
                case "alias":
                    return "alias_code, object_table_name, object_code, naming_system_code, alias";
                case "extent":
                    return "extent_code, extent_name, extent_description, bbox_south_bound_lat, bbox_west_bound_lon, bbox_north_bound_lat, bbox_east_bound_lon";
                case "coordinatesystem":
                    return "coord_sys_code, coord_sys_name, coord_sys_type, dimension, remarks";
                case "coordinateaxis":
                    return "coord_axis_code, coord_sys_code, coord_axis_name_code, coord_axis_orientation, coord_axis_abbreviation, uom_code, coord_axis_order";
                case "unitofmeasure":
                    return "uom_code, unit_of_meas_name, unit_of_meas_type, target_uom_code, factor_b, factor_c";
                case "ellipsoid":
                    return "ellipsoid_code, ellipsoid_name, uom_code, semi_major_axis, inv_flattening, semi_minor_axis";
                case "coordoperationparamvalue":
                    return "coord_op_code, coord_op_method_code, parameter_code, parameter_value, param_value_file_ref, uom_code";
                case "coordoperationparam":
                    return "parameter_code, parameter_name";
                default:
                    return "*";
            }
        }

        /// <summary>
        /// Method codes accepted by the coordoperation query, returned as one comma-separated
        /// string.
        /// </summary>
        private static string getSupportedCoordOperation()
        {
            // The only coordinate operation methods which are supported...
            List<int> coordOps = new List<int> { 1032, 9607, 1038, 1056, 1057, 1058, 1033, 9606, 1037, 1053, 1054, 1055,
                                                 9603, 9613, 9659, 1102, 9801, 9802, 9804, 9805, 9807, 9809, 9811, 9812, 9815, 9818};
            return string.Join(",", (from n in coordOps select n.ToString()).ToArray());
        }

        /// <summary>
        /// Returns the ellipsoid code of the ensemble member with the highest datum_sequence, or 0
        /// when there is no member, the value is null or the query fails. For SQLite the query ends
        /// with "order by datum_sequence DESC  LIMIT 1"; for SQL Server "Top 1" follows "select"
        /// instead.
        /// </summary>
        private int getDatumEnsembleEllipsoid(int datum_id)
        {
            try
            {
                DbCommand myCmd = myDB.CreateCommand();
                myCmd.CommandText = string.Format("select {0} epsg_datum.ellipsoid_code from epsg_datumensemblemember " +
                    " inner join epsg_datum on epsg_datumensemblemember.datum_code = epsg_datum.datum_code" +
                    " where datum_ensemble_code = {1} " +
                    "order by datum_sequence DESC {2}", (sourceType == Geodesy.connectionType.mssql) ? "Top 1" : "", datum_id, (sourceType == Geodesy.connectionType.mssql) ? "" : " LIMIT 1");

                DbDataReader myReader = myCmd.ExecuteReader();
                // The loop returns on the first row, so at most one row is read.
                while (myReader.Read())
                {
                    return myReader.IsDBNull(0) ? 0 : myReader.GetInt32(0);
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the newest version_number by version_history_code, or an empty string when the
        /// table is empty or the query fails.
        /// </summary>
        private string getVersion()
        {
            try
            {
                DbCommand myCmd = myDB.CreateCommand();
                myCmd.CommandText = string.Format("Select {0} version_number FROM epsg_versionhistory " +
                                                  "ORDER BY version_history_code DESC {1}", (sourceType == Geodesy.connectionType.mssql) ? "Top 1" : "", (sourceType == Geodesy.connectionType.mssql) ? "" : " LIMIT 1");
                DbDataReader myReader = myCmd.ExecuteReader();
                while (myReader.Read())
                {
                    string myString = myReader.GetString(0);
                    myReader.Close();
                    return myString;
                }
            }
            catch (Exception) { return ""; }
            return "";
        }

        /// <summary>
        /// Each known table name adds its own power of two, so the total works as a bit set: a
        /// missing table leaves its bit clear, and unknown tables add nothing. Because a name
        /// appears once in the catalogue listing, no bit is added twice.
        /// </summary>
        private bool allTablesPresent(double dbVersion = 10.0)
        {
            try
            {
                //  We need to test which tables are present...
                //  we need all tables, but since some tables differ primarily due to version, we will trick them to check out!
                //  we will check all the tables, but we will not predetermine the result, but let the numbers be the result...
                int tablesPresent = 0;
                DbCommand myCmd = myDB.CreateCommand();
                // SQL Server lists user tables from SYSOBJECTS with xtype 'u', and SQLite lists
                // tables from sqlite_master.
                myCmd.CommandText = string.Format("Select name from {0} where {1}", (sourceType == Geodesy.connectionType.mssql) ? "SYSOBJECTS" : "sqlite_master", (sourceType == Geodesy.connectionType.mssql) ? "xtype = 'u'" : "type = 'table'");
                DbDataReader myReader = myCmd.ExecuteReader();

                while (myReader.Read())
                {
                    switch (myReader.GetString(0))
                    {
                        case "epsg_alias":
                            tablesPresent += 1;
                            break;
                        case "epsg_area":                               // Will be completely exchanged with epsg_extent, but is still supporting...
                            tablesPresent += 2;
                            break;
                        case "epsg_coordinatesystem":                   // No 3
                            tablesPresent += 4;
                            break;
                        case "epsg_coordinateaxis":                     // No 4
                            tablesPresent += 8;
                            break;
                        case "epsg_unitofmeasure":                      // No 5
                            tablesPresent += 16;
                            break;
                        case "epsg_datum":                              // No 6
                            tablesPresent += 32;
                            break;
                        case "epsg_ellipsoid":                          // No 7
                            tablesPresent += 64;
                            break;
                        case "epsg_coordoperation":                     // No 8
                            tablesPresent += 128;
                            break;
                        case "epsg_coordoperationmethod":               // No 9
                            tablesPresent += 256;
                            break;
                        case "epsg_coordoperationparamvalue":           // No 10
                            tablesPresent += 512;
                            break;
                        case "epsg_coordinatereferencesystem":          // No 11
                            tablesPresent += 1024;
                            break;
                        case "epsg_coordoperationparam":                // No 12
                            tablesPresent += 2048;
                            break;
                        case "epsg_coordoperationparamusage":           // No 13
                            tablesPresent += 4096;
                            break;

                        // ---------------------------------------------------------------------------------
                        // These are new tables in the new structure

                        case "epsg_extent":                             // No 14
                            tablesPresent += 8192;
                            break;
                        case "epsg_usage":                              // No 15
                            tablesPresent += 16384;
                            break;
                        case "epsg_scope":                              // No 16
                            tablesPresent += 32768;
                            break;
                        default:
                            break;
                    }
                }
                myReader.Close();
                // everything one for EPSG version 9 and below...
                if ((tablesPresent == (1 + 2 + 4 + 8 + 16 + 32 + 64 + 128 + 256 + 512 + 1024 + 2048 + 4096)) && dbVersion < 10.0)
                    return true;
                // everything one for EPSG version 10 and above...
                if ((tablesPresent == (65536 - 3)) && dbVersion >= 10.0)
                    return true;
                return false;
            }
            catch (Exception) { return false; }
        }
    }
}
