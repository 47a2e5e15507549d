/*
 * Wraps SQLite prepared statements and connections through raw native pointers. DataRow holds a
 * statement pointer: step advances it, and the getColumn_ methods read columns of the row that
 * step last produced. Statement adds parameter binding and reset, and acts as its own enumerator.
 * A foreach over a Statement therefore calls MoveNext, which steps until a result other than ROW
 * comes back, and each loop variable is the statement itself. The outer SQLite class owns a
 * connection pointer, checks it in ensureNotDisposed and releases it through pf on disposal.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace DataIO
{
	public partial class SQLite : IDisposable
	{
		public class SQLiteException : Exception
		{
			public SQLiteException(string msg) : base(msg)
			{
			}
		}

		/// <summary>
		/// Values match SQLite's primary result codes; a member with no value is one more than the
		/// previous member, so LOCKED is 6 and DONE is 101. A code not listed here still casts to
		/// an unnamed SqlResult value.
		/// </summary>
		public enum SqlResult
		{
			OK = 0,
			ERROR,
			BUSY = 5,
			LOCKED,
			NOMEM = 7,
			READONLY = 8,
			CORRUPT = 11,
			PERM = 3,
			ABORT = 4,
			IOERR = 10,
			FULL = 13,
			CONSTRAINT = 19,
			MISUSE = 21,
			ROW = 100,
			DONE
		}

		public class DataRow : IEnumerator, IDisposable
		{
			protected unsafe WSQLITE_DB* db;

			protected unsafe sqlite3_stmt* stmt;

			/// <summary>
			/// Protected, so only subclasses such as Statement create rows; both pointers start
			/// null.
			/// </summary>
			protected unsafe DataRow()
			{
				this.stmt = null;
				this.db = null;
			}

			internal unsafe sqlite3_stmt* RawStmt
			{
				get
				{
					return this.stmt;
				}
			}

			private void Destroy()
			{
			}

			public virtual object Current
			{
				get
				{
					return this;
				}
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public virtual bool MoveNext()
			{
				// Any result other than ROW ends enumeration, whether DONE or an error code, so an
				// error during stepping looks to foreach like the end of the rows.
				return this.step() == SQLite.SqlResult.ROW;
			}

			/// <summary>
			/// Does nothing; returning a statement to its start goes through Statement.reset.
			/// </summary>
			public virtual void Reset()
			{
			}

			public unsafe SQLite.SqlResult step()
			{
				SQLite.SqlResult result = SQLite.SqlResultFromVal(NativeMethods.sqlite3_step(this.stmt));
				GC.KeepAlive(this);
				return result;
			}

			public unsafe int getColumnCount()
			{
				int result = NativeMethods.sqlite3_column_count(this.stmt);
				GC.KeepAlive(this);
				return result;
			}

			public unsafe int getColumn_int(int index)
			{
				int result = NativeMethods.sqlite3_column_int(this.stmt, index);
				GC.KeepAlive(this);
				return result;
			}

			public unsafe long getColumn_long(int index)
			{
				long result = NativeMethods.sqlite3_column_int64(this.stmt, index);
				GC.KeepAlive(this);
				return result;
			}

			public unsafe double getColumn_double(int index)
			{
				double result = NativeMethods.sqlite3_column_double(this.stmt, index);
				GC.KeepAlive(this);
				return result;
			}

			public unsafe string getColumn_string(int index)
			{
				// SQLite returns a null pointer for a NULL column value, which becomes a null
				// string; otherwise the UTF-16 text is copied up to its terminating zero
				// character.
				void* value = NativeMethods.sqlite3_column_text16(this.stmt, index);
				string result;
				if (value == null)
				{
					GC.KeepAlive(this);
					result = null;
				}
				else
				{
					result = new string((char*)value);
				}
				return result;
			}

			public unsafe string getColumnName(int index)
			{
				// Unlike getColumn_string, a missing name gives an empty string rather than null.
				void* name = NativeMethods.sqlite3_column_name16(this.stmt, index);
				if (name == null)
				{
					GC.KeepAlive(this);
					return string.Empty;
				}
				return new string((char*)name);
			}

			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
				GC.KeepAlive(this);
			}
		}

		public partial class Statement : SQLite.DataRow, IEnumerable
		{
			private void Destroy()
			{
				this.pi();
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Returns the statement itself, so all enumerations share the statement's single
			/// position.
			/// </summary>
			public virtual IEnumerator GetEnumerator()
			{
				return this;
			}

			public unsafe SQLite.SqlResult reset()
			{
				// Casts the raw code directly, while step converts its code through
				// SqlResultFromVal.
				int result = NativeMethods.sqlite3_reset(this.stmt);
				GC.KeepAlive(this);
				return (SQLite.SqlResult)result;
			}

			/// <summary>
			/// Parameter indexes are zero-based here but one-based in SQLite, so index 0 binds
			/// placeholder ?1 and index 2 binds ?3; column reads in DataRow pass their index
			/// through unchanged.
			/// </summary>
			public unsafe SQLite.SqlResult bind_int(int index, int val)
			{
				int result = NativeMethods.sqlite3_bind_int(this.stmt, index + 1, val);
				GC.KeepAlive(this);
				return (SQLite.SqlResult)result;
			}

			public unsafe SQLite.SqlResult bind_long(int index, long val)
			{
				int result = NativeMethods.sqlite3_bind_int64(this.stmt, index + 1, val);
				GC.KeepAlive(this);
				return (SQLite.SqlResult)result;
			}

			public unsafe SQLite.SqlResult bind_double(int index, double val)
			{
				int result = NativeMethods.sqlite3_bind_double(this.stmt, index + 1, val);
				GC.KeepAlive(this);
				return (SQLite.SqlResult)result;
			}

			public SQLite.SqlResult bind_intarray(int index, int[] val)
			{
				// Passes the whole array's length as the count; a null array throws
				// NullReferenceException here before anything is bound.
				return this.bind_intarray(index, val, val.Length);
			}

			public SQLite.SqlResult bind_bytearray(int index, byte[] val)
			{
				return this.bind_bytearray(index, val, val.Length);
			}

			public SQLite.SqlResult bind_ulongarray(int index, ulong[] val)
			{
				return this.bind_ulongarray(index, val, val.Length);
			}

			public SQLite.SqlResult bind_doublearray(int index, double[] val)
			{
				return this.bind_doublearray(index, val, val.Length);
			}

			[HandleProcessCorruptedStateExceptions]
			protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
				// When disposing is true, the return inside try still passes through finally, so
				// base.Dispose(true) runs even if Destroy throws; when it is false, pi runs and
				// then base.Dispose(false).
				if (disposing)
				{
					try
					{
						this.Destroy();
						return;
					}
					finally
					{
						base.Dispose(true);
					}
				}
				try
				{
					this.pi();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		private unsafe WSQLITE_DB* db;

		private bool disposed;

		public string fileName;

		private unsafe void ensureNotDisposed()
		{
			// A null connection pointer is treated the same as a disposed object.
			if (this.disposed || this.db == null)
			{
				ObjectDisposedException ex = new ObjectDisposedException("SQLite");
				throw ex;
			}
		}

		internal unsafe WSQLITE_DB* native()
		{
			return this.db;
		}

		private void Destroy()
		{
			this.pf();
			GC.SuppressFinalize(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches call pf; only the disposing branch also suppresses finalization.
			if (disposing)
			{
				this.pf();
				GC.SuppressFinalize(this);
				return;
			}
			this.pf();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
