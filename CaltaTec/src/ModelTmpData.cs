/*
 * Keeps sparse arrays of 64-bit values in an SQLite file, one blob of ulongs per block id, with a
 * key/value table beside it for extras such as the row count. Reads and writes go through an
 * in-memory cache: tryGetBlock loads a block on first use, setData grows it and marks it dirty,
 * and flush writes dirty blocks back in one transaction and empties the cache. Empty cells hold
 * noData, and trailing noData cells are dropped when a block is written. lockdb and unlockdb let
 * callers wrap many flushes in one outer transaction, and Dispose writes whatever is still cached.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DataIO;

namespace CaltaTec
{
    public class ModelTmpData : IDisposable
    {
        /// <summary>
        /// Marks an empty cell. getData returns it for anything not stored, and new slots are
        /// filled with it, so a stored value equal to it cannot be told apart from absence.
        /// </summary>
        public const ulong noData = 0x8000000080000000;
        SQLite db;
        SQLite.Statement selectStmt;
        SQLite.Statement insertStmt;
        SQLite.Statement setExtraStmt;
        SQLite.Statement deleteExtraStmt;
        SQLite.Statement getExtraStmt;
        private bool disposed;
        private bool locked;
        /// <summary>
        /// Holds blocks read or written since the last flush, keyed by block id. Containers are
        /// handed out by reference, so changes made by setData land here directly.
        /// </summary>
        Dictionary<uint, dataContainer> cache = new Dictionary<uint, dataContainer>();

        public ModelTmpData(string dbfn)
        {
            bool exists = File.Exists(dbfn);
            db = new SQLite(dbfn);
            if (exists == false)
            {
                // The schema is created only for a new file. The insert trigger turns each insert
                // into a replace for that id and bumps the 'rows' counter, and the delete trigger
                // lowers it, so getRowCount needs no COUNT query.
                if (db.exec(@"
CREATE TABLE data (id, block);
CREATE TABLE extra (key, val);
INSERT INTO extra (key,val) VALUES ('rows',0);
CREATE INDEX idx_x ON data (id);
CREATE INDEX idx_exx ON extra (key);

CREATE TRIGGER _data_insert_trigger BEFORE INSERT ON data BEGIN 
 DELETE FROM data WHERE id=new.id;
 UPDATE extra SET val=val+1 WHERE key='rows';
END;

CREATE TRIGGER _data_delete_trigger DELETE ON data BEGIN
 UPDATE extra SET val=val-1 WHERE key='rows';
END;
") != SQLite.SqlResult.DONE)
                {
                    // Any result other than DONE from the schema script is reported as a busy
                    // file.
                    throw new SQLBusyException();
                }
            }

            selectStmt = SQLite.Statement.create(db, "SELECT block FROM data WHERE id=?;");
            insertStmt = SQLite.Statement.create(db, "INSERT INTO data (id,block) VALUES (?,?);");
            // setExtra removes any existing rows for the key before inserting, so getExtra sees
            // only the latest value.
            setExtraStmt = SQLite.Statement.create(db, "INSERT INTO extra (key,val) VALUES (?,?);");
            deleteExtraStmt = SQLite.Statement.create(db, "DELETE FROM extra WHERE key=?;");
            getExtraStmt = SQLite.Statement.create(db, "SELECT val FROM extra WHERE key=?;");

            if (selectStmt == null)
            {
                throw new Exception("Create select stmt failed");
            }
            if (insertStmt == null)
            {
                throw new Exception("Create insert stmt failed");
            }
            if (getExtraStmt == null)
            {
                throw new Exception("Create getExtra stmt failed");
            }
            if (setExtraStmt == null)
            {
                throw new Exception("Create setExtra stmt failed");
            }
        }

        public void setExtra(string key, string val)
        {
            // The delete and the insert run as separate statements, with no transaction of their
            // own unless lockdb has opened one.
            deleteExtraStmt.bind_string(0, key);
            deleteExtraStmt.step();
            deleteExtraStmt.reset();
            setExtraStmt.bind_string(0, key);
            setExtraStmt.bind_string(1, val);
            setExtraStmt.step();
            setExtraStmt.reset();
        }

        public string getExtra(string key)
        {
            getExtraStmt.bind_string(0, key);
            // Only the first matching row is read, and a missing key yields null.
            SQLite.SqlResult rv = getExtraStmt.step();
            string val = null;
            if (rv == SQLite.SqlResult.ROW)
            {
                val = getExtraStmt.getColumn_string(0);
            }
            getExtraStmt.reset();
            return val;
        }
        public int getRowCount()
        {
            string val = getExtra("rows");
            if (val == null)
            {
                return 0;
            }
            int rows = 0;
            // A missing or unparseable value gives 0, since TryParse leaves rows at 0 on failure.
            int.TryParse(val, out rows);
            return rows;
        }


        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            // flush(0) passes its early check whenever the cache holds anything, so dirty blocks
            // are written before the statements and the connection close.
            flush(0);
            selectStmt.Dispose();
            insertStmt.Dispose();
            setExtraStmt.Dispose();
            deleteExtraStmt.Dispose();
            getExtraStmt.Dispose();
            db.Dispose();
        }

        public dataBlock data()
        {
            // Returns a new statement over the stored rows. Blocks still held only in the cache
            // are not seen until they are flushed.
            return new dataBlock(db);
        }

        public ulong getData(uint block, uint idx)
        {
            // Loading may flush and empty the cache of other blocks, but the returned container
            // stays cached.
            dataContainer c = tryGetBlock(block);
            if (c == null) return noData;
            ulong[] arr = c.data;
            if (arr == null) return noData;
            if ((ulong)arr.Length <= idx) return noData;
            return arr[idx];
        }
        public void setData(uint block, uint idx, ulong val)
        {
            dataContainer c = tryGetBlock(block);
            if (c == null)
            {
                c = new dataContainer();
                c.data = new ulong[idx + 512];
                for (int i=0;i<c.data.Length;i++)
                {
                    c.data[i] = noData;
                }
                cache.Add(block, c);
            }
            if (c.data.Length <= idx)
            {
                int osz = c.data.Length;
                // Growth doubles the larger of idx and 512. A block loaded empty and written at
                // idx 10 becomes 1024 long, and one of 1024 written at idx 3000 becomes 6000.
                uint nsz = Math.Max(idx, 512)*2;
                Array.Resize(ref c.data, (int)nsz);
                for (int i = osz; i < c.data.Length; i++)
                {
                    c.data[i] = noData;
                }
            }
            c.data[idx] = val;
            c.dirty = true;
        }


        void flush(int nleft)
        {
            // Nothing happens until the cache holds more than twice nleft blocks. tryGetBlock
            // passes 100, so up to 200 blocks stay cached, and then all of them are dropped, not
            // just down to nleft.
            if (cache.Count <= nleft * 2)
            {
                return;
            }
            // Inside lockdb the outer transaction already covers these writes, so BEGIN and END
            // are skipped.
            if (!locked) db.exec("BEGIN;");
            foreach (var kv in cache)
            {
                // Clean blocks were read unchanged from the database and need no write.
                if (kv.Value.dirty == false) continue;
                // Finds the length without trailing noData. For [5, noData, noData] the scan stops
                // at index 0 and ni becomes 1, so one value is stored; an all-noData block stores
                // an empty array.
                int ni = kv.Value.data.Length - 1;
                for (; ni >= 0; ni--)
                {
                    if (kv.Value.data[ni] != noData)
                    {
                        break;
                    }
                }
                ni++;
                insertStmt.bind_int(0, (int)kv.Key);
                insertStmt.bind_ulongarray(1, kv.Value.data, ni);
                // The insert trigger removes the older row for this id first.
                insertStmt.step();
                insertStmt.reset();
            }
            if (!locked) db.exec("END;");
            // Clean and dirty entries alike are dropped, and later reads reload them from the
            // database.
            cache.Clear();
        }
        dataContainer tryGetBlock(uint block)
        {
            dataContainer cer = null;
            cache.TryGetValue(block, out cer);
            if (cer != null)
            {
                return cer;
            }
            // Block ids are bound as int, the same cast flush uses when writing.
            selectStmt.bind_int(0, (int)block);
            SQLite.SqlResult rv = selectStmt.step();
            cer = new dataContainer();
            cer.dirty = false;
            if (rv == SQLite.SqlResult.ROW)
            {
                cer.data = selectStmt.getColumn_ulongarray(0);
            }
            else
            {
                // A missing row gives an empty array, so getData returns noData for every index
                // and setData grows the array on its first write.
                cer.data = new ulong[0];
            }
            // Flushing happens before the new container is added, so the block being returned is
            // never cleared by this same call.
            flush(100);
            cache.Add(block, cer);
            selectStmt.reset();
            return cer;
        }
        /// <summary>
        /// Opens a transaction spanning later writes until unlockdb; flush skips its own BEGIN and
        /// END inside this span, so calls are not nested.
        /// </summary>
        internal void lockdb()
        {
            db.exec("BEGIN;");
            locked = true;
        }
        internal void unlockdb()
        {
            // locked is cleared first, so later flushes open their own transactions again.
            locked = false;
            db.exec("END;");
        }

        class dataContainer
        {
            /// <summary>
            /// Set by setData. Loaded blocks start clean, so flush rewrites only the blocks that
            /// changed.
            /// </summary>
            public bool dirty;
            public ulong[] data;
        }
        /// <summary>
        /// The caller steps this statement row by row and reads id and data for the current row.
        /// </summary>
        public class dataBlock : SQLite.Statement
        {
            public dataBlock(SQLite db) : base(db, "SELECT id,block FROM data;")
            { }
            public int id
            {
                get
                {
                    return getColumn_int(0);
                }
            }
            public ulong[] data
            {
                get
                {
                    return getColumn_ulongarray(1);
                }
            }
        }
        public class SQLBusyException : Exception
        {
            public SQLBusyException() : base("File Busy") { }
        }
    }//class modelTmpData
}
