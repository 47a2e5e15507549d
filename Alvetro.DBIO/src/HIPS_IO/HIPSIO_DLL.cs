/*
 * Declares the native entry points of a HIPS I/O library through P/Invoke: initialisation, opening
 * and closing processed-depth and observed-depth handles by directory, reading summaries, profiles
 * and single depths, and writing status words back. The OpenDir calls return handles as IntPtr.
 * These handles are passed to the read and update calls and finally to the matching Close. Two
 * private declarations bind the same native Read functions with pointer outputs, so the public
 * status helpers can pass null for every output except status.
 */
using System;
using System.Runtime.InteropServices;

namespace HIPS_IO
{
	public class HIPSIO_DLL
	{
		/// <summary>
		/// Every import in the class resolves against this one library name.
		/// </summary>
		public const string DLLNAME = "Hips_ioDev.dll";

		/// <summary>
		/// Only this import sets Cdecl explicitly; the others use the platform's default calling
		/// convention.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "HIPSIO_Init", CallingConvention = CallingConvention.Cdecl)]
		public static extern int HIPSIO_Init(bool val);

		[DllImport(DLLNAME, EntryPoint = "initialiseCacheSize")]
		public static extern void initialiseCacheSize(IntPtr processedDepths, int nRecords);

		/// <summary>
		/// Fills the caller's lat, lon, depth, status and idx arrays for one profile, with N giving
		/// their capacity. HipsIO uses the return value as the beam count and a nonzero errCode as
		/// failure.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "pdReadProfileDepths")]
		public static extern int pdReadProfileDepths(IntPtr processedDepths, uint profileID, double[] lat, double[] lon, double[] depth, int[] status, uint[] idx, uint N, out int errCode);

		/// <summary>
		/// CharSet.Unicode marshals linePath and accessType as UTF-16. HipsProcessedDepths treats a
		/// zero handle or a nonzero err as a failed open.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsOpenDir", CharSet = CharSet.Unicode)]
		public static extern IntPtr ProcessedDepthsOpenDir(string linePath, string accessType, ref int err);

		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsClose")]
		public static extern void ProcessedDepthsClose(IntPtr ptr);

		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsSummary")]
		public static extern int ProcessedDepthsSummary(IntPtr processedDepths, ref uint toolType, ref uint coordinateType, ref uint numLineSegments, ref uint numProfiles, ref uint numDepths,
			ref double minTime, ref double maxTime, ref double minDepth, ref double maxDepth, ref double minLat, ref double maxLat, ref double minLong, ref double maxLong, ref uint summaryStatus);

		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsReadProfileSeq")]
		public static extern int ProcessedDepthsReadProfileSeq(IntPtr processedDepths, ref uint numDepths, ref uint startDepth, ref double time, ref double latitude, ref double minLat, ref double maxLat,
			ref double longitude, ref double minLong, ref double maxLong, ref double gyro, ref double heave, ref double pitch, ref double roll, ref double tide, ref double vesselVel,
			ref double transducerPitch, ref double transducerRoll, ref int status);

		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsReadSeq")]
		public static extern int ProcessedDepthsReadSeq(IntPtr processedDepths, ref double time, ref double alongTrack, ref double acrossTrack, ref double latitude, ref double longitude,
			ref double depth, ref double depthAccuracy, ref int status);

		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsRead")]
		public static extern int ProcessedDepthsRead(IntPtr processedDepths, ref uint profileIdx, ref uint depthIdx, ref double time, ref double alongTrack, ref double acrossTrack,
			ref double latitude, ref double longitude, ref double depth, ref double depthAccuracy, ref int status);

		/// <summary>
		/// Binds the same native ProcessedDepthsRead as above but with IntPtr outputs, so
		/// IntPtr.Zero can stand for values the caller does not need.
		/// </summary>
		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsRead", CharSet = CharSet.Unicode)]
		private static extern int doProcessedDepthsReadStatus(IntPtr processedDepths, uint profileIdx, uint depthIdx, IntPtr time, IntPtr alongTrack, IntPtr acrossTrack,
			IntPtr latitude, IntPtr longitude, IntPtr depth, IntPtr depthAccuracy, ref int status);

		[DllImport(DLLNAME, EntryPoint = "ProcessedDepthsUpdateStatus")]
		public static extern int ProcessedDepthsUpdateStatus(IntPtr processedDepths, uint profileIdx, uint depthIdx, int status);

		[DllImport(DLLNAME, EntryPoint = "ObservedDepthsOpenDir", CharSet = CharSet.Unicode)]
		public static extern IntPtr ObservedDepthsOpenDir(string dir, string accessType, ref int error);

		[DllImport(DLLNAME, EntryPoint = "ObservedDepthsClose")]
		public static extern int ObservedDepthsClose(IntPtr ptr);

		[DllImport(DLLNAME, EntryPoint = "ObservedDepthsUpdateStatus")]
		public static extern int ObservedDepthsUpdateStatus(IntPtr observedDepthsSensor, uint profileIdx, uint depthIdx, int status);

		[DllImport(DLLNAME, EntryPoint = "ObservedDepthsRead")]
		private static extern int doObservedDepthsReadStatus(IntPtr processedDepths, uint profileIdx, uint depthIdx, IntPtr time, IntPtr alongTrack, IntPtr acrossTrack,
			IntPtr depth, IntPtr depthAccuracy, ref int status);

		/// <summary>
		/// Reads only the status word of one depth by passing null pointers for the seven other
		/// outputs. Callers in HipsIO treat a nonzero return as failure.
		/// </summary>
		public static int ProcessedDepthsReadStatus(IntPtr processedDepths, uint profileIdx, uint depthIdx, ref int status)
		{
			return doProcessedDepthsReadStatus(processedDepths, profileIdx, depthIdx, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref status);
		}

		/// <summary>
		/// Observed-depth counterpart of the helper above; here five outputs are passed as null
		/// pointers.
		/// </summary>
		public static int ObservedDepthsReadStatus(IntPtr processedDepths, uint profileIdx, uint depthIdx, ref int status)
		{
			return doObservedDepthsReadStatus(processedDepths, profileIdx, depthIdx, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref status);
		}
	}
}
