/*
 * Tests the SQLite wrapper against a real database file in a fresh temporary folder. They cover
 * scripts run through exec, prepared statements with zero-based parameter binding, and column
 * reads, including int and ulong arrays stored as blobs. They also cover two ways of creating a
 * statement: create returns null on an error, while createBlocking throws SQLiteException. The
 * last tests cover errors, a closed handle and lock contention between two connections to the same
 * file.
 */
using System;
using System.IO;
using DataIO;
using Xunit;

namespace Tests.DataIOPart
{
    public class SQLiteTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and
        /// Dispose removes it recursively.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dataio_" + Guid.NewGuid().ToString("N"));
        private readonly string file;

        public SQLiteTests()
        {
            Directory.CreateDirectory(dir);
            file = Path.Combine(dir, "model.db");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Enumerating a statement yields the statement itself once per result row, so the derived
        /// type is the loop variable.
        /// </summary>
        private class Blocks : SQLite.Statement
        {
            public Blocks(SQLite db) : base(db, "SELECT id, block FROM data ORDER BY id;") { }
        }

        [Fact]
        public void DerivedStatementEnumeratesItsRows()
        {
            using (var db = new SQLite(file))
            {
                db.exec("CREATE TABLE data (id, block); INSERT INTO data VALUES (1, 'a'); INSERT INTO data VALUES (2, 'b');");
                var ids = new System.Collections.Generic.List<int>();
                using (var rows = new Blocks(db))
                {
                    // Rows come back as ids 1 then 2 because of the ORDER BY.
                    foreach (Blocks row in rows)
                    {
                        ids.Add(row.getColumn_int(0));
                    }
                }
                Assert.Equal(new[] { 1, 2 }, ids);
            }
        }

        [Fact]
        public void WritesAndReadsARecord()
        {
            using (var db = new SQLite(file))
            {
                // A statement that returns no rows reports DONE rather than ROW.
                Assert.Equal(SQLite.SqlResult.DONE, db.exec("CREATE TABLE filenames (id INTEGER PRIMARY KEY, name text, data blob);"));
                var insert = SQLite.Statement.createBlocking(db, "INSERT INTO filenames (name, data) VALUES (?,?);");
                insert.bind_string(0, "max.map");
                // The int array is stored as a blob in the second parameter and read back element
                // for element below.
                insert.bind_intarray(1, new[] { 2, 7, -9 });
                Assert.Equal(SQLite.SqlResult.DONE, insert.step());
                insert.Dispose();
                // In a fresh table the first INTEGER PRIMARY KEY row gets id 1.
                Assert.Equal(1L, db.lastInsertID());
            }
            // The file is reopened on a new connection to show that the record was written to
            // disk.
            using (var db = new SQLite(file))
            using (var select = SQLite.Statement.createBlocking(db, "SELECT id, name, data FROM filenames WHERE name=?;"))
            {
                select.bind_string(0, "max.map");
                Assert.Equal(SQLite.SqlResult.ROW, select.step());
                Assert.Equal(1, select.getColumn_int(0));
                Assert.Equal("max.map", select.getColumn_string(1));
                Assert.Equal(new[] { 2, 7, -9 }, select.getColumn_intarray(2));
                // A second step after the only matching row reports DONE.
                Assert.Equal(SQLite.SqlResult.DONE, select.step());
            }
        }

        [Fact]
        public void ExecRunsEveryStatementOfAScript()
        {
            using (var db = new SQLite(file))
            {
                // All three statements run in sequence, so val goes from 0 to 1. Reading it as a
                // string gives "1".
                Assert.Equal(SQLite.SqlResult.DONE, db.exec("CREATE TABLE extra (key, val);\nINSERT INTO extra VALUES ('rows',0);\nUPDATE extra SET val=val+1;\n"));
                var get = SQLite.Statement.create(db, "SELECT val FROM extra WHERE key='rows';");
                Assert.Equal(SQLite.SqlResult.ROW, get.step());
                Assert.Equal("1", get.getColumn_string(0));
                get.Dispose();
            }
        }

        [Fact]
        public void ArrayBindStoresOnlyTheGivenLength()
        {
            using (var db = new SQLite(file))
            {
                db.exec("CREATE TABLE data (id, block);");
                var insert = SQLite.Statement.create(db, "INSERT INTO data (id,block) VALUES (?,?);");
                var select = SQLite.Statement.create(db, "SELECT block FROM data WHERE id=?;");
                ulong[] block = { 5, ulong.MaxValue, 7, 0 };
                // The length argument limits how many array elements are stored. With n = 3 the
                // row holds {5, MaxValue, 7}, and with n = 0 it holds an empty blob.
                foreach (int n in new[] { 3, 0 })
                {
                    insert.bind_int(0, n);
                    insert.bind_ulongarray(1, block, n);
                    insert.step();
                    // Resetting after each step lets the same prepared insert be bound and run
                    // again.
                    insert.reset();
                }
                select.bind_int(0, 3);
                select.step();
                Assert.Equal(new ulong[] { 5, ulong.MaxValue, 7 }, select.getColumn_ulongarray(0));
                // Reset is needed before the select can be bound and stepped for the second id.
                select.reset();
                select.bind_int(0, 0);
                select.step();
                Assert.Empty(select.getColumn_ulongarray(0));
                insert.Dispose();
                select.Dispose();
            }
        }

        [Fact]
        public void BadSqlIsReportedByEachCall()
        {
            using (var db = new SQLite(file))
            {
                Assert.Equal(SQLite.SqlResult.ERROR, db.exec("SELEC 1;"));
                // For the same error, create returns null and leaves the message readable on the
                // connection, while createBlocking throws.
                Assert.Null(SQLite.Statement.create(db, "SELECT * FROM nosuchtable;"));
                Assert.Contains("nosuchtable", db.errorMessage());
                Assert.Throws<SQLite.SQLiteException>(() => SQLite.Statement.createBlocking(db, "SELECT * FROM nosuchtable;"));
            }
        }

        [Fact]
        public void FileInAMissingFolderDoesNotOpen()
        {
            Assert.Throws<SQLite.SQLiteException>(() => new SQLite(Path.Combine(dir, "missing", "model.db")));
        }

        [Fact]
        public void ClosedDatabaseRefusesCalls()
        {
            var db = new SQLite(file);
            db.Dispose();
            Assert.Throws<ObjectDisposedException>(() => db.exec("SELECT 1;"));
        }

        [Fact]
        public void ExclusiveLockHeldElsewhereGivesBusy()
        {
            // Two connections on one file: the first holds an exclusive lock, so the second gets
            // BUSY until END releases it.
            using (var holder = new SQLite(file))
            using (var db = new SQLite(file))
            {
                Assert.Equal(SQLite.SqlResult.DONE, holder.exec("BEGIN EXCLUSIVE;"));
                Assert.Equal(SQLite.SqlResult.BUSY, db.exec("BEGIN EXCLUSIVE;"));
                holder.exec("END;");
                Assert.Equal(SQLite.SqlResult.DONE, db.exec("BEGIN EXCLUSIVE;"));
                db.exec("END;");
            }
        }
    }
}
