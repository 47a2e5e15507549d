using System;
using System.Threading;

namespace DataIO
{
	public partial class SQLite
	{
		/// <summary>
		/// Opens the file, creating it when it does not exist. A file that cannot be opened throws
		/// SQLiteException with SQLite's message.
		/// </summary>
		public unsafe SQLite(string fileName)
		{
			this.fileName = fileName;
			WSQLITE_DB* handle = null;
			int rc;
			fixed (char* name = fileName)
			{
				rc = NativeMethods.sqlite3_open16(name, &handle);
			}
			if (rc != (int)SqlResult.OK)
			{
				string msg = handle != null ? new string((char*)NativeMethods.sqlite3_errmsg16(handle)) : rc.ToString();
				NativeMethods.sqlite3_close_v2(handle);
				throw new SQLiteException(fileName + ": " + msg);
			}
			this.db = handle;
		}

		internal static SqlResult SqlResultFromVal(int val)
		{
			// Extended result codes carry the primary code in their low byte.
			return (SqlResult)(val & 0xFF);
		}

		/// <summary>
		/// Runs every statement of the text in turn. Returns DONE when all ran, else the first
		/// failing result (BUSY when another connection holds the lock).
		/// </summary>
		public unsafe SqlResult exec(string sql)
		{
			this.ensureNotDisposed();
			fixed (char* text = sql)
			{
				char* tail = text;
				while (*tail != '\0')
				{
					sqlite3_stmt* stmt = null;
					int rc = NativeMethods.sqlite3_prepare16_v2(this.db, tail, -1, &stmt, &tail);
					if (rc != (int)SqlResult.OK)
					{
						return SqlResultFromVal(rc);
					}
					if (stmt == null)
					{
						continue;
					}
					do
					{
						rc = NativeMethods.sqlite3_step(stmt);
					}
					while (rc == (int)SqlResult.ROW);
					NativeMethods.sqlite3_finalize(stmt);
					if (rc != (int)SqlResult.DONE)
					{
						return SqlResultFromVal(rc);
					}
				}
			}
			return SqlResult.DONE;
		}

		public unsafe long lastInsertID()
		{
			this.ensureNotDisposed();
			return NativeMethods.sqlite3_last_insert_rowid(this.db);
		}

		public unsafe string errorMessage()
		{
			this.ensureNotDisposed();
			return new string((char*)NativeMethods.sqlite3_errmsg16(this.db));
		}

		private unsafe void pf()
		{
			WSQLITE_DB* handle = this.db;
			this.db = null;
			this.disposed = true;
			if (handle != null)
			{
				// close_v2 leaves the connection open until its last statement is finalized.
				NativeMethods.sqlite3_close_v2(handle);
			}
		}

		public partial class Statement
		{
			private unsafe Statement(SQLite owner, sqlite3_stmt* stmt)
			{
				this.db = owner.native();
				this.stmt = stmt;
			}

			/// <summary>
			/// Waits while the database is busy or locked. SQL that does not compile throws
			/// SQLiteException.
			/// </summary>
			public unsafe Statement(SQLite db, string sql)
			{
				sqlite3_stmt* s;
				int rc;
				while ((rc = prepare(db, sql, &s)) == (int)SqlResult.BUSY || rc == (int)SqlResult.LOCKED)
				{
					Thread.Sleep(10);
				}
				if (rc != (int)SqlResult.OK)
				{
					throw new SQLiteException(db.errorMessage());
				}
				this.db = db.native();
				this.stmt = s;
			}

			private static unsafe int prepare(SQLite db, string sql, sqlite3_stmt** stmt)
			{
				db.ensureNotDisposed();
				*stmt = null;
				int rc;
				fixed (char* text = sql)
				{
					rc = NativeMethods.sqlite3_prepare16_v2(db.native(), text, -1, stmt, null);
				}
				if (rc != (int)SqlResult.OK)
				{
					NativeMethods.sqlite3_finalize(*stmt);
					*stmt = null;
				}
				return rc;
			}

			/// <summary>
			/// Returns null when the SQL does not compile; db.errorMessage() then tells why.
			/// </summary>
			public static unsafe Statement create(SQLite db, string sql)
			{
				sqlite3_stmt* s;
				return prepare(db, sql, &s) == (int)SqlResult.OK ? new Statement(db, s) : null;
			}

			public static Statement createBlocking(SQLite db, string sql)
			{
				return new Statement(db, sql);
			}

			private unsafe void pi()
			{
				sqlite3_stmt* s = this.stmt;
				this.stmt = null;
				if (s != null)
				{
					NativeMethods.sqlite3_finalize(s);
				}
			}

			public unsafe SqlResult bind_string(int index, string val)
			{
				int result;
				fixed (char* text = val)
				{
					result = NativeMethods.sqlite3_bind_text16(this.stmt, index + 1, text, -1, NativeMethods.SQLITE_TRANSIENT);
				}
				GC.KeepAlive(this);
				return (SqlResult)result;
			}

			public SqlResult bind_intarray(int index, int[] val, int length)
			{
				return this.bind_array(index, val, length);
			}

			public SqlResult bind_bytearray(int index, byte[] val, int length)
			{
				return this.bind_array(index, val, length);
			}

			public SqlResult bind_ulongarray(int index, ulong[] val, int length)
			{
				return this.bind_array(index, val, length);
			}

			public SqlResult bind_doublearray(int index, double[] val, int length)
			{
				return this.bind_array(index, val, length);
			}

			// The first length elements are stored as one blob.
			private unsafe SqlResult bind_array<T>(int index, T[] val, int length) where T : unmanaged
			{
				int result;
				fixed (T* data = val)
				{
					result = NativeMethods.sqlite3_bind_blob(this.stmt, index + 1, data, length * sizeof(T), NativeMethods.SQLITE_TRANSIENT);
				}
				GC.KeepAlive(this);
				return (SqlResult)result;
			}

			public int[] getColumn_intarray(int index)
			{
				return this.getColumn_array<int>(index);
			}

			public byte[] getColumn_bytearray(int index)
			{
				return this.getColumn_array<byte>(index);
			}

			public ulong[] getColumn_ulongarray(int index)
			{
				return this.getColumn_array<ulong>(index);
			}

			public double[] getColumn_doublearray(int index)
			{
				return this.getColumn_array<double>(index);
			}

			// A blob column as an array of whole elements; NULL or an empty blob gives an empty array.
			private unsafe T[] getColumn_array<T>(int index) where T : unmanaged
			{
				void* blob = NativeMethods.sqlite3_column_blob(this.stmt, index);
				int bytes = NativeMethods.sqlite3_column_bytes(this.stmt, index);
				T[] result = new T[bytes / sizeof(T)];
				fixed (T* dst = result)
				{
					Buffer.MemoryCopy(blob, dst, result.Length * sizeof(T), result.Length * sizeof(T));
				}
				GC.KeepAlive(this);
				return result;
			}
		}
	}
}
