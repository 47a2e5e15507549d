using System;
using System.Threading;
using DataIO;
using Alvetro.Utils;
using Statement = DataIO.SQLite.Statement;

namespace CaltaTec
{
    /// <summary>Statement helpers of the SQLite stores: waiting out other connections' locks, safe disposal.</summary>
    public static class SQLiteUtil
    {
        /// <summary>Steps the statement, retrying while the database is busy or locked; the final result code.</summary>
        public static SQLite.SqlResult handleStep(Statement stmt)
        {
            while (true)
            {
                var r = stmt.step();
                if (r != SQLite.SqlResult.BUSY && r != SQLite.SqlResult.LOCKED)
                    return r;
                Thread.Sleep(1);
            }
        }

        /// <summary>Compiles a statement, waiting while the database is busy; throws SQLiteException on bad SQL.</summary>
        public static Statement createStmt(SQLite db, string sql)
        {
            return Statement.createBlocking(db, sql);
        }

        /// <summary>Disposes a statement if there is one; a failure is logged, not thrown.</summary>
        public static void SafeDisposeStmt(Statement stmt)
        {
            try
            {
                stmt?.Dispose();
            }
            catch (Exception e)
            {
                ECrashLog.sLogMessage("[SQLite] Disposing a statement failed: " + e.Message);
            }
        }
    }
}
