using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Alvetro.Common.MGeometry;
using Microsoft.Win32;

namespace SelroNor
{
    public partial class NEDBAccess : IDisposable
    {
        /// <summary>Block.FlagsData / Block.FlagsReading bits.</summary>
        [Flags]
        public enum blockFlags
        {
            NO_BLOCK_FLAGS = 0,
            TIDE_DATA = 0x40,
        }

        /// <summary>How the beams' rotation matrix is built from roll, pitch and heading: LLS (local level
        /// system: heading, then pitch, then roll) or Euler angles.</summary>
        public enum rotationMatrixTypes { LLS, Euler }

        /// <summary>One sample of a sensor: its time and its values (x, y, z are the first three).</summary>
        public class timeVector
        {
            public DateTime time;
            public double[] v;
            public bool deleted;

            public timeVector(DateTime time, params double[] v)
            {
                this.time = time;
                this.v = v;
            }

            public int Count => v.Length;
            public double x { get => GetValue(0); set => SetValue(value, 0); }
            public double y { get => GetValue(1); set => SetValue(value, 1); }
            public double z { get => GetValue(2); set => SetValue(value, 2); }
            public double GetValue(int i) => i < v.Length ? v[i] : double.NaN;
            public void SetValue(double value, int i) => v[i] = value;
        }

        /// <summary>A smoothed pipe tracker position (cm) of a block, its quality and time.</summary>
        public class NEDBTrack
        {
            public uint blockID;
            public EVector3D point;
            public uint quality;
            public DateTime time;
        }

        /// <summary>The rejection flags of a block's pipe tracker sample (tracker seq) at a time.</summary>
        public class NEDBPipetrackerRejection
        {
            public uint blockID;
            public int seq;
            public long rejection;
            public DateTime time;
        }

        /// <summary>
        /// Writes smoothed pipe tracker positions back: position and quality of the samples of each block at
        /// those times. The pipe tracker samples are the program's own table PipetrackerData(BlockID, Seq,
        /// Time, X, Y, Z, Quality, Rejection), X/Y/Z in cm, Time absolute.
        /// </summary>
        public void modifySmoothedPipetracker(List<NEDBTrack> tracks)
        {
            using (SqlTransaction tr = GetConnection().BeginTransaction())
            {
                foreach (NEDBTrack t in tracks)
                    using (SqlCommand cmd = Command("UPDATE PipetrackerData SET X = @x, Y = @y, Z = @z, Quality = @q WHERE BlockID = @id AND Time = @time", (int)t.blockID))
                    {
                        cmd.Transaction = tr;
                        cmd.Parameters.AddWithValue("@x", t.point.x);
                        cmd.Parameters.AddWithValue("@y", t.point.y);
                        cmd.Parameters.AddWithValue("@z", t.point.z);
                        cmd.Parameters.AddWithValue("@q", (long)t.quality);
                        cmd.Parameters.AddWithValue("@time", t.time);
                        cmd.ExecuteNonQuery();
                    }
                tr.Commit();
            }
        }

        /// <summary>Writes the rejection flags of pipe tracker samples back (PipetrackerData.Rejection, as modifySmoothedPipetracker).</summary>
        public void modifyPipetrackerRejection(List<NEDBPipetrackerRejection> rejections)
        {
            using (SqlTransaction tr = GetConnection().BeginTransaction())
            {
                foreach (NEDBPipetrackerRejection r in rejections)
                    using (SqlCommand cmd = Command("UPDATE PipetrackerData SET Rejection = @rejection WHERE BlockID = @id AND Seq = @seq AND Time = @time", (int)r.blockID))
                    {
                        cmd.Transaction = tr;
                        cmd.Parameters.AddWithValue("@rejection", r.rejection);
                        cmd.Parameters.AddWithValue("@seq", r.seq);
                        cmd.Parameters.AddWithValue("@time", r.time);
                        cmd.ExecuteNonQuery();
                    }
                tr.Commit();
            }
        }

        /// <summary>A beam to mark deleted or accepted: its scan (the time/head key the beams are stored
        /// under) and its number in the scan.</summary>
        public class NEDBModifyPoint
        {
            public uint timeHeadMask;
            public int beamNumber;
            public bool deleted;
        }

        public partial class BlockReport
        {
            public List<string> lines = new List<string>();

            /// <summary>The report lines added after the first <paramref name="numLinesBefore"/>.</summary>
            public string[] getChangesSince(int numLinesBefore) => lines.GetRange(Math.Min(numLinesBefore, lines.Count), lines.Count - Math.Min(numLinesBefore, lines.Count)).ToArray();
        }

        public partial class DbLogin
        {
            /// <summary>True when <paramref name="databaseName"/> is the database NaviEdit currently has set;
            /// gives that login's server.</summary>
            public static bool IsActiveNaviEditDatabase(string databaseName, out string activeServerName)
            {
                DbLogin current = GetNaviEditCurrentDbLogin();
                activeServerName = current.SQLServerName;
                return string.Equals(current.SQLDataBase, databaseName, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>Where the current NaviEdit login is kept (the program's own registry key).</summary>
        private const string CurrentLoginKey = @"Software\NaviModel\NaviEdit";

        /// <summary>The login NaviEdit currently has set; (local)/NaviEdit with Windows authentication when none is stored.</summary>
        public static DbLogin GetNaviEditCurrentDbLogin()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(CurrentLoginKey))
            {
                var login = new DbLogin { SQLServerName = "(local)", SQLDataBase = "NaviEdit" };
                if (key == null)
                    return login;
                login.SQLServerName = key.GetValue("SQLServerName", login.SQLServerName) as string;
                login.SQLDataBase = key.GetValue("SQLDataBase", login.SQLDataBase) as string;
                login.userName = key.GetValue("UserName") as string;
                DatabaseAuthentication auth;
                if (Enum.TryParse(key.GetValue("Authentication", "") as string, out auth))
                    login.auth = auth;
                return login;
            }
        }

        /// <summary>A connection to the current NaviEdit database; null when it can't be opened.</summary>
        public static NEDBAccess OpenNEDBAccess()
        {
            try
            {
                var db = new NEDBAccess(GetNaviEditCurrentDbLogin());
                db.GetConnection();
                return db;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The open connection (as GetConnection).</summary>
        public SqlConnection SqlConnectionHandler => GetConnection();

        /// <summary>The open connection (as GetConnection).</summary>
        public SqlConnection dbc => GetConnection();

        /// <summary>Runs a query on the connection; the caller reads and disposes the reader and the command.</summary>
        public static SqlCommand GetDBData(SqlConnection connection, out SqlDataReader reader, string sql)
        {
            var cmd = new SqlCommand(sql, connection);
            reader = cmd.ExecuteReader();
            return cmd;
        }

        /// <summary>Closes the connection (as ResetConnection).</summary>
        public void ClearConnection() => ResetConnection();

        public void Dispose() => ResetConnection();

        /// <summary>The report of a block of this database.</summary>
        public BlockReport getReport(int blockID) => new NaviEditBlock { db = this, ID = blockID }.getReport();

        public static NaviEditBlock openBlock(DbLogin login, int blockID)
        {
            List<NaviEditBlock> blocks = new NEDBAccess(login).Blocks("ID = @id", blockID);
            return blocks.Count > 0 ? blocks[0] : null;
        }
    }

    /// <summary>A NaviEdit database or block that can't be used (a bad block URL, a block that is not there).</summary>
    public class NEDBAccessException : ArgumentException
    {
        public NEDBAccessException(string message) : base(message)
        {
        }
    }

    public partial class NaviEditFolder
    {
        /// <summary>Adds a folder of the given name under this one.</summary>
        public void createSubFolder(string name)
        {
            using (SqlCommand cmd = db.Command("INSERT INTO Folder (ParentID, Name) VALUES (@id, @name)", ID))
            {
                cmd.Parameters.AddWithValue("@name", name);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
