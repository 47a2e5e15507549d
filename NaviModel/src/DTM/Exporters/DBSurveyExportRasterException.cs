using System;

namespace NaviModel.DTM.Exporters
{
    /// <summary>
    /// A survey export that cannot be made (no matching surface, raster too big, writer failure);
    /// the message is shown to the user.
    /// </summary>
    public class DBSurveyExportRasterException : Exception
    {
        public DBSurveyExportRasterException(string message) : base(message)
        {
        }

        public DBSurveyExportRasterException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
