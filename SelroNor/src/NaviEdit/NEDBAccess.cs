/*
 * Reads folders, blocks, links, reports and sound velocity profiles from a NaviEdit SQL Server
 * database. An NEDBAccess holds one login and one lazily opened connection. Its helpers each build
 * a command with a single @id parameter through Command. Folder and block objects keep the
 * NEDBAccess they came from in db, so their own queries reuse that connection. Static entry points
 * create a new NEDBAccess each time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SelroNor
{
    /// <summary>
    /// Access to a NaviEdit survey database on SQL Server: folders, blocks and the data tables
    /// keyed by BlockID. A block is named by the URL "naviedit://server;database;blockID".
    /// </summary>
    public partial class NEDBAccess
    {
        /// <summary>Where the database is.</summary>
        public partial class DbLogin
        {
            public string SQLServerName { get; set; }
            public string SQLDataBase { get; set; }
        }

        /// <summary>What a block's report holds.</summary>
        public partial class BlockReport
        {
            /// <summary>
            /// Filled by getReport with the number of report lines read.
            /// </summary>
            public int numLines;
        }

        /// <summary>Block.BlockType codes (those from Runline on are the program's own numbering).</summary>
        public enum blockTypes
        {
            Survey = 1,
            NEDB_RUNLINE = 2,
            NEDB_TRACKLINE = 3,
            SOUND_VEL = 4,
            TIDE = 5,
            Navipac = 6,
            ImageCapture = 7,
            Custom = 8,
            BinGrid = 9,
        }

        public DbLogin dbLogin;
        /// <summary>
        /// Created on first use and then shared by every command of this instance.
        /// </summary>
        private SqlConnection connection;

        public NEDBAccess(DbLogin login)
        {
            dbLogin = login;
        }

        public NEDBAccess(string server, string database) : this(new DbLogin { SQLServerName = server, SQLDataBase = database })
        {
        }

        /// <summary>The open connection, opened on first use (Windows authentication).</summary>
        public SqlConnection GetConnection()
        {
            // The connection object is built once. Later calls only reopen it if it is not open.
            if (connection == null)
            {
                // Integrated security is used only when SqlServerLogin is false; otherwise the
                // user name and password are sent, with null becoming empty. Connecting gives up
                // after five seconds.
                var cs = new SqlConnectionStringBuilder { DataSource = dbLogin.SQLServerName, InitialCatalog = dbLogin.SQLDataBase, IntegratedSecurity = !dbLogin.SqlServerLogin, ConnectTimeout = 5 };
                if (dbLogin.SqlServerLogin)
                {
                    cs.UserID = dbLogin.userName ?? "";
                    cs.Password = dbLogin.passWord ?? "";
                }
                connection = new SqlConnection(cs.ConnectionString);
            }
            if (connection.State != ConnectionState.Open)
                connection.Open();
            return connection;
        }

        /// <summary>The folder without parent.</summary>
        public static NaviEditFolder rootFolder(DbLogin login)
        {
            var db = new NEDBAccess(login);
            // The query has no @id, so the -1 is bound but unused. With several parentless
            // folders, the lowest ID wins.
            List<NaviEditFolder> roots = db.Folders("SELECT ID, Name FROM Folder WHERE ParentID IS NULL OR ParentID = 0 ORDER BY ID", -1);
            return roots.Count > 0 ? roots[0] : null;
        }

        /// <summary>Opens the block a "naviedit://server;database;blockID" URL names.</summary>
        public static NaviEditBlock openBlock(string url, bool writable = false)
        {
            string[] parts = url.Substring("naviedit://".Length).Split(';');
            int id;
            if (parts.Length != 3 || !int.TryParse(parts[2], out id))
                throw new NEDBAccessException("Not a NaviEdit block URL: " + url);
            var db = new NEDBAccess(parts[0], parts[1]);
            List<NaviEditBlock> blocks = db.Blocks("ID = @id", id);
            if (blocks.Count == 0)
                throw new NEDBAccessException("No block " + id + " in " + parts[1] + " on " + parts[0]);
            return blocks[0];
        }

        /// <summary>IDs of the blocks linked to the given block, in either direction.</summary>
        public static HashSet<int> getLinkedBlockIdsForBlock(NEDBAccess db, int blockId)
        {
            // A link counts whichever side the block is on. UNION and the set both drop
            // duplicates.
            return new HashSet<int>(db.Ints("SELECT LinkedBlockID FROM BlockLink WHERE BlockID = @id UNION SELECT BlockID FROM BlockLink WHERE LinkedBlockID = @id", blockId));
        }

        internal List<NaviEditFolder> Folders(string sql, int id)
        {
            var list = new List<NaviEditFolder>();
            using (SqlCommand cmd = Command(sql, id))
            using (SqlDataReader rd = cmd.ExecuteReader())
                while (rd.Read())
                    list.Add(new NaviEditFolder { db = this, ID = rd.GetInt32(0), name = rd.GetString(1) });
            return list;
        }

        internal List<NaviEditBlock> Blocks(string where, int id)
        {
            var list = new List<NaviEditBlock>();
            // where is pasted into the SQL, so the caller passes its value through @id. Results
            // are ordered by start time.
            string sql = "SELECT ID, Name, BlockType, StartTime, StartTimeMs, Duration, TideXreference, TideYreference, TideZoffset, FolderID, FileName, FlagsData, MinKP, MaxKP, EstimatedSize FROM Block WHERE " + where + " ORDER BY StartTime";
            using (SqlCommand cmd = Command(sql, id))
            using (SqlDataReader rd = cmd.ExecuteReader())
                while (rd.Read())
                {
                    // StartTimeMs adds the milliseconds that StartTime lacks, and Duration is in
                    // seconds. For example, 12:00:00 plus 250 ms with Duration 60 ends at
                    // 12:01:00.250. Only columns 10 to 14 may be null; they default to "", 0, NaN,
                    // NaN and 0.
                    DateTime start = rd.GetDateTime(3).AddMilliseconds(Convert.ToDouble(rd[4]));
                    list.Add(new NaviEditBlock
                    {
                        db = this,
                        ID = rd.GetInt32(0),
                        name = rd.GetString(1),
                        blockType = (blockTypes)Convert.ToInt32(rd[2]),
                        StartTime = start,
                        EndTime = start.AddSeconds(Convert.ToDouble(rd[5])),
                        tideXReference = Convert.ToDouble(rd[6]),
                        tideYReference = Convert.ToDouble(rd[7]),
                        tideZOffset = Convert.ToDouble(rd[8]),
                        folderID = Convert.ToInt32(rd[9]),
                        orgFilename = rd.IsDBNull(10) ? "" : rd.GetString(10),
                        flagsData = rd.IsDBNull(11) ? 0 : Convert.ToInt32(rd[11]),
                        MinKP = rd.IsDBNull(12) ? double.NaN : Convert.ToDouble(rd[12]),
                        MaxKP = rd.IsDBNull(13) ? double.NaN : Convert.ToDouble(rd[13]),
                        EstimatedSize = rd.IsDBNull(14) ? 0 : Convert.ToInt64(rd[14]),
                    });
                }
            return list;
        }

        internal List<int> Ints(string sql, int id)
        {
            var list = new List<int>();
            using (SqlCommand cmd = Command(sql, id))
            using (SqlDataReader rd = cmd.ExecuteReader())
                while (rd.Read())
                    list.Add(Convert.ToInt32(rd[0]));
            return list;
        }

        internal SqlCommand Command(string sql, int id)
        {
            var cmd = new SqlCommand(sql, GetConnection());
            cmd.Parameters.AddWithValue("@id", id);
            return cmd;
        }
    }

    /// <summary>A folder or block of a NaviEdit database.</summary>
    public class NaviEditEntry
    {
        public NEDBAccess db;
        public int ID;
        public string name;

        /// <summary>The entry's URL, "naviedit://server;database;ID" (as NEDBAccess.openBlock reads it).</summary>
        public string getExternalPath() => "naviedit://" + db.dbLogin.SQLServerName + ";" + db.dbLogin.SQLDataBase + ";" + ID;
    }

    public partial class NaviEditFolder : NaviEditEntry
    {
        /// <summary>
        /// Subfolders are sorted by name, while blocks come back by start time.
        /// </summary>
        public List<NaviEditFolder> getSubFolders() => db.Folders("SELECT ID, Name FROM Folder WHERE ParentID = @id ORDER BY Name", ID);

        public List<NaviEditBlock> getDataBlocks() => db.Blocks("FolderID = @id", ID);
    }

    public partial class NaviEditBlock : NaviEditEntry
    {
        public NEDBAccess.blockTypes blockType;
        public DateTime StartTime;
        public DateTime EndTime;
        public double tideXReference;
        public double tideYReference;
        public double tideZOffset;

        public NEDBAccess.BlockReport getReport()
        {
            var report = new NEDBAccess.BlockReport();
            // One line is added per Report row, with a null text becoming an empty line.
            using (SqlCommand cmd = db.Command("SELECT Text FROM Report WHERE BlockID = @id", ID))
            using (SqlDataReader rd = cmd.ExecuteReader())
                while (rd.Read())
                    report.lines.Add(rd.IsDBNull(0) ? "" : rd.GetString(0));
            report.numLines = report.lines.Count;
            return report;
        }

        /// <summary>Per depth, shallowest first: depth, sound velocity, pressure, density, salinity, conductivity, temperature.</summary>
        public (double, double, double, double, double, double, double)[] getSoundVelocityAndCTDProfileForBlock(NaviEditBlock block)
        {
            var rows = new List<(double, double, double, double, double, double, double)>();
            // The query uses the argument's ID, not this block's. Rows are sorted by ascending
            // depth, and null values become NaN.
            using (SqlCommand cmd = db.Command("SELECT Depth, Velocity, Pressure, Density, Salinity, Conductivity, Temperature FROM SoundVelocity WHERE BlockID = @id ORDER BY Depth", block.ID))
            using (SqlDataReader rd = cmd.ExecuteReader())
                while (rd.Read())
                    rows.Add((D(rd, 0), D(rd, 1), D(rd, 2), D(rd, 3), D(rd, 4), D(rd, 5), D(rd, 6)));
            return rows.ToArray();
        }

        /// <summary>The survey blocks linked to a sound velocity block; returns how many there are.</summary>
        public int getLinkedSurveyBlockIDListForSvpBlock(NaviEditBlock block, out List<int> linkedIDs)
        {
            linkedIDs = new List<int>();
            // Each linked ID costs one block query. An ID without a block, or with another type,
            // is skipped.
            foreach (int id in NEDBAccess.getLinkedBlockIdsForBlock(db, block.ID))
                if (db.Blocks("ID = @id", id).Exists(b => b.blockType == NEDBAccess.blockTypes.Survey))
                    linkedIDs.Add(id);
            return linkedIDs.Count;
        }

        private static double D(SqlDataReader rd, int i) => rd.IsDBNull(i) ? double.NaN : Convert.ToDouble(rd[i]);
    }
}
