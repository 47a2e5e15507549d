using System;

namespace NaviModel
{
    /// <summary>Diagnostics written only in debug builds (callers wrap the calls in #if DEBUG).</summary>
    public static class DebugOnly
    {
        /// <summary>Writes the exception with its stack trace to the debug output.</summary>
        public static void WriteException(Exception ex)
        {
            System.Diagnostics.Debug.WriteLine(ex.ToString());
        }
    }
}
