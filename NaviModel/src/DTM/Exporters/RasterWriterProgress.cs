/*
 * Adapts raster-library progress to IDbSurveyExporterProgress. OnProgress and CallBack both
 * forward to the wrapped progress, which may be null. CallBack keeps the last non-null message and
 * data strings, so a call with null pointers reuses the previous text.
 */
using System;
using Alvetro.GDAL.Raster;

namespace NaviModel.DTM.Exporters
{
    public class RasterWriterProgress : IRasterFacadeProgress
    {
        private IDbSurveyExporterProgress _progress;
        private string _msgStr;
        private string _dataStr;
        /// <summary>
        /// Constructor
        /// </summary>
        public RasterWriterProgress(IDbSurveyExporterProgress progress)
        {
            _progress = progress;
            _msgStr = string.Empty;
            _dataStr = string.Empty;
        }

        /// <inheritdoc/>
        public void OnProgress(double fraction, string message)
        {
            if (_progress != null)
                _progress.OnProgress(fraction, message);

        }
        /// <summary>
        /// Pointers are read as ANSI C strings, and the fraction passes through unchanged. Returns
        /// 1 on every call.
        /// </summary>
        public int CallBack(double complete, IntPtr message, IntPtr data)
        {
            if (message != System.IntPtr.Zero)
                _msgStr = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(message);
            if (data != System.IntPtr.Zero)
                _dataStr = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(data);
            OnProgress(complete, "Processing " + _dataStr + "[" + _msgStr + "]");
            return 1;
        }
        /// <summary>
        /// A value set here is used as the data text until a callback supplies non-null data.
        /// </summary>
        public string CallBackData { get => _dataStr; set => _dataStr = value; }
    }
}
