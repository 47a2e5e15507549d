/*
 * Declares two exception classes that each offer the usual empty, message, and
 * message-plus-inner-exception constructors, passing the arguments to the base Exception
 * constructors.
 */
using System;

namespace NaviModel.DTM.Exporters
{
    public class DBSurveyExporterException : Exception
    {
        public DBSurveyExporterException()
        {
        }
        public DBSurveyExporterException(string message) : base(message)
        {
        }

        public DBSurveyExporterException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// This class derives directly from Exception rather than from DBSurveyExporterException, so a
    /// catch block for DBSurveyExporterException will not catch it.
    /// </summary>
    public class DBSurveyExportLasException : Exception
    {
        public DBSurveyExportLasException()
        {
        }
        public DBSurveyExportLasException(string message) : base(message)
        {
        }

        public DBSurveyExportLasException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
