/*
 * Builds exporters and their settings objects from an exporter type. Settings are created first
 * from the geodesy and survey list, and an exporter is then built only when the requested type
 * matches the type the settings report.
 */
using System.Collections.Generic;
using Alvetro.MGeodesy;

namespace NaviModel.DTM.Exporters
{
	public class DBSurveExporterFactory
	{
		public enum ExporterTypes
		{
			Undef,
			Raster,
			RasterNaviEdit,
			Las
		};

		/// <summary>
		/// Returns null for Undef, for unknown types, or when the settings belong to a different
		/// type. Both raster variants share the raster exporter class.
		/// </summary>
		public IDbSurveyExporter CreateDbExporter(ExporterTypes exporterType, IDbSurveyExporterSettings settings)
		{
			switch (exporterType)
			{
				case ExporterTypes.Raster:
				case ExporterTypes.RasterNaviEdit:
					if (exporterType == settings.GetExporterType())
					{ return new DBSurveyExportRaster(settings); }
					break;
				case ExporterTypes.Las:
					if (exporterType == settings.GetExporterType())
					{ return new DBSurveyExportLAS(settings); }
					break;
			}
			return null;
		}

		public IDbSurveyExporterSettings CreateDbExporterSettings(ExporterTypes exporterType, SimpleGeodesy geodesy, List<DBSurvey> surveyList)
		{
			switch (exporterType)
			{
				case ExporterTypes.Raster:
					return new DBSurveyExportRasterSettings(surveyList, geodesy);

				case ExporterTypes.RasterNaviEdit:
					return new DBSurveyExportRasterNaviEditSettings(surveyList, geodesy);

				case ExporterTypes.Las:
					return new DBSurveyExportLASSettings(surveyList, geodesy);

				// Undef and any unlisted value produce no settings.
				default:
					return null;
			}
		}
	}
}
