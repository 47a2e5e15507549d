/*
 * Routes performance values and SLAM exception messages to the application's logs.
 */
using System.Diagnostics;
using Alvetro.Utils;

namespace NaviModel.Photogrammetry.Logging
{
	internal class LiveDataLogger : IPerformanceLogger
	{
		public void Log(string name, double val)
		{
			// Switches to the main form's thread and records the value as live data under the
			// Performance category.
			GlobalSingleton.MF_Invoke(() =>
			{
				GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel, val, name, "Performance");
			});
		}
	}

	internal class NoLogger : IPerformanceLogger
	{
		public void Log(string name, double val)
		{
			// Log("fps", 12.5) writes [fps] 12.5 to the error log.
			GlobalSingleton.LogError($"[{name}] {val}");
		}
	}

	internal static class VSLAMExceptionLogger
	{
		private static bool isDebug;

		public static void Log(string message)
		{
			if (message == null)
			{
				return;
			}

			if (isDebug)
			{
				GlobalSingleton.LogError(message);
				return;
			}

			ECrashLog.sLogMessage(message);
		}

		/// <summary>
		/// Calls to this method are compiled away unless DEBUG is defined, so isDebug can only
		/// become true in such builds.
		/// </summary>
		[Conditional("DEBUG")]
		private static void SetDebugFlag()
		{
			isDebug = true;
		}
	}
}
