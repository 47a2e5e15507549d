/*
 * Wraps the native HIPS library to read processed depths one profile at a time and to set or clear
 * the rejected flag on single beams. isAvailable probes the library once and caches the result.
 * createReader opens a directory in query mode, reads its summary and hands out profiles in order.
 * createWriter opens both the processed and observed stores in update mode, and each point is
 * written to both through doUpdateStat. Native handles are released by close, Dispose or the
 * finalizers of the two store classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Alvetro.Utils;

namespace HIPS_IO
{
	public class HipsIO
	{
		/// <summary>
		/// The top bit flags a rejected depth; unchecked is needed because 0x80000000 does not fit
		/// a positive int.
		/// </summary>
		private const int PD_DEPTH_REJECTED_MASK = unchecked((int)0x80000000);
		private const int PD_DEPTH_REJECTED_BY_HYDROG_MASK = 0x40000000;
		private const int PD_DEPTH_DISABLED_BEAM_MASK = 0x20000000;
		private const int PD_DEPTH_REJECTED_BY_GATE_MASK = 0x10000000;
		private const int PD_DEPTH_REJECTED_BY_AUTO_CLASS_MASK = 0x08000000;
		private const int PD_DEPTH_REJECTED_BY_SWATHED_MASK = 0x01000000;
		private const int PD_DEPTH_REJECTED_BY_STATISTICS_MASK = 0x00100000;
		private const int PD_DEPTH_REJECTED_BY_CUBE_MASK = 0x00040000;
		/// <summary>
		/// Every reason bit but not the rejected bit itself; clearing a rejection removes these
		/// too.
		/// </summary>
		private const int ALL_REASON_BITS = PD_DEPTH_REJECTED_BY_HYDROG_MASK | PD_DEPTH_DISABLED_BEAM_MASK | PD_DEPTH_REJECTED_BY_GATE_MASK
			| PD_DEPTH_REJECTED_BY_AUTO_CLASS_MASK | PD_DEPTH_REJECTED_BY_SWATHED_MASK | PD_DEPTH_REJECTED_BY_STATISTICS_MASK | PD_DEPTH_REJECTED_BY_CUBE_MASK;

		/// <summary>
		/// Set on the first isAvailable call, so the native init runs at most once and later calls
		/// return the cached val, including a cached false.
		/// </summary>
		private static bool tested;
		private static bool val;

		public static IHipsReader createReader(string dirName)
		{
			return new FastHipsReader(dirName);
		}

		public static IHipsWriter createWriter(string dirName)
		{
			return new HipsWriter(dirName);
		}

		public static bool isAvailable()
		{
			if (tested)
				return val;

			tested = true;
			try
			{
				int errorCode = HIPSIO_DLL.HIPSIO_Init(false);
				if (errorCode == 0)
				{
					val = true;
					return true;
				}

				string message = "HIPSIO_Init() returned error code" + errorCode + ".";
				// The three known codes replace the generic text; any other code keeps the message
				// that shows the number.
				if (errorCode == 5028700)
					message = " Could not open the HIPS registry key.";
				if (errorCode == 5028701)
					message = " Could not read the 'Version' registry key.";
				if (errorCode == 5028702)
					message = " Could not read the build version registry key.";
				logHipsInitProblem(message);
			}
			catch (Exception e)
			{
				// Any exception, such as a failure to load the library, is logged and the method
				// returns false.
				logHipsInitProblem(e.GetType() + " thrown calling HIPSIO_Init(). Message=" + e.Message);
			}
			return false;
		}

		private static void logHipsInitProblem(string s)
		{
			ECrashLog.sLogMessage(s);
		}

		/// <summary>
		/// Parallel per-beam arrays are sized once; nBeams may be lower than their length and gives
		/// how many entries are valid.
		/// </summary>
		public class scanData
		{
			public uint nBeams;
			public double[] lat;
			public double[] lon;
			public double[] depth;
			public int[] status;

			internal scanData(uint nBeams)
			{
				this.nBeams = nBeams;
				lat = new double[nBeams];
				lon = new double[nBeams];
				depth = new double[nBeams];
				status = new int[nBeams];
			}

			/// <summary>
			/// A beam counts as deleted whenever the top bit is set, whatever the reason bits hold.
			/// </summary>
			public bool isDeleted(int beam)
			{
				return (status[beam] & PD_DEPTH_REJECTED_MASK) != 0;
			}
		}

		public class UpdatePoint
		{
			public int scanID;
			public int beamID;
			public bool deleted;
		}

		/// <summary>
		/// Reuses one 2048-slot buffer, so readNextScan returns the same scanData instance every
		/// call and the next read overwrites it; a caller that keeps data must copy it.
		/// </summary>
		private class FastHipsReader : HipsProcessedDepths, IHipsReader, IDisposable
		{
			private uint nextProfileIDX;
			private uint[] idx = new uint[2048];
			private scanData res = new scanData(2048);

			public FastHipsReader(string dir) : base(dir, "query")
			{
				// A nonzero summary result closes the handle and clears summary, so no scans are
				// reported.
				if (summary != null && summary.res != 0)
				{
					close();
					summary = null;
				}
			}

			~FastHipsReader()
			{
			}

			public uint getScanCount()
			{
				if (summary == null)
					return 0;
				return summary.numProfiles;
			}

			public uint getBeamCount()
			{
				if (summary == null)
					return 0;
				return summary.numDepths;
			}

			public scanData readNextScan()
			{
				if (summary == null)
					return null;
				if (nextProfileIDX >= summary.numProfiles)
					return null;

				int errCode;
				// Asks for at most 2048 beams. On a native error the profile is still consumed,
				// which moves the reader past it, and it is reported with zero beams.
				int beamCount = HIPSIO_DLL.pdReadProfileDepths(HDCS_ProcessedDepths, nextProfileIDX, res.lat, res.lon, res.depth, res.status, idx, (uint)res.depth.Length, out errCode);
				if (errCode != 0)
					beamCount = 0;
				res.nBeams = (uint)beamCount;
				nextProfileIDX++;
				return res;
			}
		}

		private class HipsWriter : IHipsWriter
		{
			private HipsProcessedDepths pd;
			private HipsObservedDepths od;

			~HipsWriter()
			{
			}

			public void close()
			{
				pd.close();
				od.close();
			}

			public HipsWriter(string dirName)
			{
				pd = new HipsProcessedDepths(dirName, "update");
				od = new HipsObservedDepths(dirName, "update");
			}

			/// <summary>
			/// Returns true only when status changed. Deleting an accepted depth sets the rejected
			/// bit and the HYDROG reason bit, so 0x00000000 becomes 0xC0000000. Restoring a
			/// rejected depth clears the rejected bit and all reason bits.
			/// </summary>
			public static bool doUpdateStat(ref int status, bool deleted)
			{
				if (deleted)
				{
					if ((status & PD_DEPTH_REJECTED_MASK) == 0)
					{
						status |= PD_DEPTH_REJECTED_MASK;
						status |= PD_DEPTH_REJECTED_BY_HYDROG_MASK;
						return true;
					}
				}
				else if ((status & PD_DEPTH_REJECTED_MASK) != 0)
				{
					status &= ~PD_DEPTH_REJECTED_MASK;
					status &= ~ALL_REASON_BITS;
					return true;
				}
				return false;
			}

			/// <summary>
			/// Returns false at once if either store failed to open. It sorts the caller's list in
			/// place by beamID and writes each point to both stores. A failed write makes the
			/// result false without stopping the loop, while an SEHException aborts the remaining
			/// updates.
			/// </summary>
			public bool updateBeams(List<UpdatePoint> pts)
			{
				if (!pd.isReady() || !od.isReady())
					return false;

				pts.Sort(new beamSorter());
				bool ok = true;
				try
				{
					foreach (var point in pts)
					{
						if (!pd.updatePoint(point))
							ok = false;
						if (!od.updatePoint(point))
							ok = false;
					}
				}
				catch (SEHException)
				{
					return false;
				}
				return ok;
			}

			/// <summary>
			/// Orders by beamID only; List.Sort is unstable, so points with equal beamID keep no
			/// set relative order.
			/// </summary>
			private class beamSorter : IComparer<UpdatePoint>
			{
				public int Compare(UpdatePoint x, UpdatePoint y)
				{
					return x.beamID.CompareTo(y.beamID);
				}
			}
		}

		public class HipsObservedDepths : IDisposable
		{
			private IntPtr HDCS_ObservedDepthsSensor = IntPtr.Zero;

			public HipsObservedDepths(string dirName, string mode = "query")
			{
				int error = 0;
				HDCS_ObservedDepthsSensor = HIPSIO_DLL.ObservedDepthsOpenDir(dirName, mode, ref error);
			}

			~HipsObservedDepths()
			{
				close();
			}

			public void Dispose()
			{
				close();
			}

			public void close()
			{
				if (HDCS_ObservedDepthsSensor != IntPtr.Zero)
					HIPSIO_DLL.ObservedDepthsClose(HDCS_ObservedDepthsSensor);
				HDCS_ObservedDepthsSensor = IntPtr.Zero;
			}

			internal bool isReady()
			{
				return HDCS_ObservedDepthsSensor != IntPtr.Zero;
			}

			/// <summary>
			/// Passes beamID + 1 as the native depth index, so beam 0 is depth 1. A failed status
			/// read returns false; an unchanged status returns true without a write.
			/// </summary>
			internal bool updatePoint(UpdatePoint v)
			{
				int status = 0;
				if (HIPSIO_DLL.ObservedDepthsReadStatus(HDCS_ObservedDepthsSensor, (uint)v.scanID, (uint)(v.beamID + 1), ref status) != 0)
					return false;
				if (!HipsWriter.doUpdateStat(ref status, v.deleted))
					return true;
				return HIPSIO_DLL.ObservedDepthsUpdateStatus(HDCS_ObservedDepthsSensor, (uint)v.scanID, (uint)(v.beamID + 1), status) == 0;
			}
		}

		public class HipsProcessedDepths : IDisposable
		{
			protected string myDirName;
			protected summaryContainer summary;
			public IntPtr HDCS_ProcessedDepths = IntPtr.Zero;

			/// <summary>
			/// If opening throws or reports an error, the handle stays zero and summary stays null.
			/// Otherwise the cache is set to 1000000 records before the summary is read, and a
			/// throwing summary read leaves summary null.
			/// </summary>
			public HipsProcessedDepths(string dirName, string mode = "query")
			{
				myDirName = dirName;
				int error = 0;
				try
				{
					HDCS_ProcessedDepths = HIPSIO_DLL.ProcessedDepthsOpenDir(dirName, mode, ref error);
				}
				catch (Exception)
				{
					return;
				}

				if (HDCS_ProcessedDepths == IntPtr.Zero || error != 0)
					return;

				HIPSIO_DLL.initialiseCacheSize(HDCS_ProcessedDepths, 1000000);
				try
				{
					summary = new summaryContainer(HDCS_ProcessedDepths);
				}
				catch (Exception)
				{
				}
			}

			public void Dispose()
			{
				close();
			}

			/// <summary>
			/// Zeroing the handle after closing means repeated calls, including the finalizer's,
			/// close it only once.
			/// </summary>
			public virtual void close()
			{
				if (HDCS_ProcessedDepths != IntPtr.Zero)
					HIPSIO_DLL.ProcessedDepthsClose(HDCS_ProcessedDepths);
				HDCS_ProcessedDepths = IntPtr.Zero;
			}

			public bool isReady()
			{
				return HDCS_ProcessedDepths != IntPtr.Zero;
			}

			~HipsProcessedDepths()
			{
				close();
			}

			internal bool updatePoint(UpdatePoint v)
			{
				int status = 0;
				if (HIPSIO_DLL.ProcessedDepthsReadStatus(HDCS_ProcessedDepths, (uint)v.scanID, (uint)(v.beamID + 1), ref status) != 0)
					return false;
				if (!HipsWriter.doUpdateStat(ref status, v.deleted))
					return true;
				return HIPSIO_DLL.ProcessedDepthsUpdateStatus(HDCS_ProcessedDepths, (uint)v.scanID, (uint)(v.beamID + 1), status) == 0;
			}

			public class summaryContainer
			{
				public int res;
				public uint tool;
				public uint coordinateType;
				public uint numLineSegs;
				public uint numProfiles;
				public uint numDepths;
				public double minTime;
				public double maxTime;
				public double minDepth;
				public double maxDepth;
				public double minLat;
				public double maxLat;
				public double minLong;
				public double maxLong;
				public uint summaryStat;

				/// <summary>
				/// res keeps the native return code; FastHipsReader treats a nonzero value as a
				/// failed open.
				/// </summary>
				internal summaryContainer(IntPtr HDCS_ProcessedDepths)
				{
					res = HIPSIO_DLL.ProcessedDepthsSummary(HDCS_ProcessedDepths, ref tool, ref coordinateType, ref numLineSegs, ref numProfiles, ref numDepths,
						ref minTime, ref maxTime, ref minDepth, ref maxDepth, ref minLat, ref maxLat, ref minLong, ref maxLong, ref summaryStat);
				}
			}
		}

		public interface IHipsReader : IDisposable
		{
			scanData readNextScan();
			uint getScanCount();
			uint getBeamCount();
		}

		public interface IHipsWriter
		{
			bool updateBeams(List<UpdatePoint> pts);
			void close();
		}
	}
}
