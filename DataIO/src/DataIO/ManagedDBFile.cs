/*
 * Holds a native DBFile pointer and frees it in Dispose(): ReleaseFile passes it to kk, then to
 * delete, then clears it, so a repeated Dispose does nothing, and Dispose(false) frees nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace DataIO
{
	public class ManagedDBFile : IDisposable
	{
		private unsafe DBFile* f;

		public int fileID;

		private unsafe void ReleaseFile()
		{
			DBFile* ptr = this.f;
			if (ptr != null)
			{
				NativeMethods.kk(ptr);
				NativeMethods.delete((void*)ptr);
			}
			this.f = null;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.ReleaseFile();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
