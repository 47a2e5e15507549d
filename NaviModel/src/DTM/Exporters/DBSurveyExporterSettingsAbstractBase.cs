/*
 * Shared base for exporter settings that keeps the selected surveys' DTM info and geodesy. It
 * exposes the export file name in the generated form. It reaches the survey database through the
 * first survey's tree to list files and maps. It collects the surfaces that have tiles into a
 * file-ID map along with a combined bounding box. Each subclass supplies its type, validation, UI,
 * value providers and export writer.
 */
using System;
using System.Collections.Generic;
using CaltaTec;
using Alvetro.Common.DTM;
using static SelroNor.AutoControl;
using Alvetro.MGeodesy;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.GDAL.Raster;
using static SelroNor.AutoForm;

namespace NaviModel.DTM.Exporters
{
	public abstract class DBSurveyExporterSettingsAbstractBase : Host, IDbSurveyExporterSettings
	{
		/// <summary>
		/// Level used when asking the base database for all maps of a file.
		/// </summary>
		protected const int MapLevel = 32;
		protected List<DtmInfo> _dtmInfoList;
		protected SimpleGeodesy _geodesy;

		#region abstract methods
		public abstract DBSurveExporterFactory.ExporterTypes GetExporterType();
		public abstract string ExporterFileName { get; }
		public abstract bool IsValid(out string errorMessage);
		public abstract bool HasAutoformUI();
		public abstract Host GetAutoFormUI();
		public abstract List<IValueProvider> CreateValueProviderList();
		public abstract IDBSurveyExportWriter CreateExportWriter(List<IValueProvider> valueProviderList,
			IExportRasterGeometry clipGeometry);
		#endregion

		#region default fields
		protected ExportFileName _exportFileName = new ExportFileName();
		protected bool _exportFileNameIsVisible = true;
		#endregion

		#region default methods
		/// <summary>
		/// Throws when no surveys are given, so the DTM info list always holds at least one entry.
		/// </summary>
		protected DBSurveyExporterSettingsAbstractBase(List<DBSurvey> surveyList, SimpleGeodesy geodesy)
		{
			if (surveyList == null || surveyList.Count <= 0)
			{ throw new DBSurveyExporterException("No DB Surveys selected for export"); }
			_dtmInfoList = DtmInfo.List(surveyList);
			_geodesy = geodesy;
		}

		public virtual void ExposeGui(Handler v)
		{ BaseExposeGui(v); }

		/// <summary>
		/// The file name field and its separator appear only while ExportFileNameIsVisible is true.
		/// </summary>
		protected void BaseExposeGui(Handler v)
		{
			if (_exportFileNameIsVisible)
			{
				_exportFileName.ExposeGui(v);
				v.Separator("ExportFileNameIDStr");
			}
		}

		public bool ExportFileNameIsVisible { get => _exportFileNameIsVisible; set => _exportFileNameIsVisible = value; }

		/// <summary>
		/// Replaces the file name object instead of editing the current one.
		/// </summary>
		public void SetExporterFileName(string newExportFileName)
		{ _exportFileName = new ExportFileName(newExportFileName); }

		public virtual void PersistExportSettings()
		{}
		#endregion

		#region DTM related methods
		public int DtmInfoCount { get => _dtmInfoList.Count; }

		public DtmInfo GetDtmInfoAt(int index) => _dtmInfoList[index];

		public SimpleGeodesy GetGeodesy()
		{ return _geodesy; }

		/// <summary>
		/// Joins the bounding boxes of every survey, including those whose tree has no database.
		/// </summary>
		public EBoundingBox GetDataBoundingbox()
		{
			EBoundingBox bb = new EBoundingBox();
			foreach (DtmInfo dtm in _dtmInfoList)
			{ bb.Add(dtm.bb); }
			return bb;
		}

		/// <summary>
		/// Only the first survey's tree is used. Methods relying on it fall back to null or an
		/// empty list when no database is found.
		/// </summary>
		protected DBTree GetDbTree()
		{ return (_dtmInfoList.Count > 0) ? _dtmInfoList.First().sur.tree : null;  }

		protected NaviModelBaseDB GetBaseDb()
		{ return GetDbTree()?.db; }

		protected List<string> GetBaseDbFileNames()
		{
			NaviModelBaseDB db = GetBaseDb();
			return (db != null) ? db.getFileNames() : new List<string>();
		}
		
		protected List<int[]> GetBaseDbAllMaps(int FileId)
		{
			NaviModelBaseDB db = GetBaseDb();
			return (db != null) ? db.getAllMaps(FileId, MapLevel) : new List<int[]>();
		}

		protected virtual Dictionary<int, string> InitializeMapSurfaceDictionary(bool addNaviEditMaps, out EBoundingBox bb)
		{
			Dictionary<int, string> surfaceFileNameDictionary = new Dictionary<int, string>();
			bb = new EBoundingBox();
			foreach (var dtmInfo in _dtmInfoList)
			{
				NaviModelBaseDB db = dtmInfo?.sur?.tree?.db;
				if (db != null)
				{
					foreach (string mapFileName in db.getAllSurfacesThatActuallyHaveTiles())
					{
						if (addNaviEditMaps || !mapFileName.StartsWith("naviedit://") || mapFileName.EndsWith(".map"))
						{
							int mapFileNameID = db.getFileID(mapFileName, false);
							// Surveys sharing one database list the same surfaces, so a file ID
							// already present is simply kept once.
							surfaceFileNameDictionary[mapFileNameID] = mapFileName;
						}
					}
					bb.Add(dtmInfo.bb);
				}
			}

			return surfaceFileNameDictionary;
		}
		#endregion
	}
}
