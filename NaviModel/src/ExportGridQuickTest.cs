/*
 * Self-checks that each build a small in-memory database, export it through wExportGrid_Risky into
 * a memory stream, read the lines back and return true only if they match the expected text. They
 * pass no geodesy and a null progress callback.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel
{
	public class ExportGridQuickTest
	{
		static public bool ExportGrid_simple()
		{
			var us = new UnitScheme();
			var points = new List<EVector3D>();
			// A single sounding at the origin should give exactly one row at the first cell's
			// centre with depth 0.00.
			points.Add(new EVector3D(0, 0, 0));
			var db = new Alvetro.Common.DTM.MemDB("T", 100);
			DbTestHelper.addFileToDb("A", points, db);
			db.createMapsFromPoints(null, null);
			var ms = new MemoryStream();
			var sw = new StreamWriter(ms);

			ExportGrid.wExportGrid_Risky(new ExportGrid.eargs()
			{
				db = db,
				sw = sw,
				fields = ExportGrid.getFields("{Easting,2} {Northing,2} {Depth,2}", db, us),
				us = us
			}, null);

			sw.Flush(); ms.Position = 0;
			var sr = new StreamReader(ms);
			var sl = new List<string>();
			for (; ; )
			{
				var s = sr.ReadLine();
				if (s == null)
					break;
				sl.Add(s);
			}

			return sl.Count == 1 && sl[0] == "0.50 0.50 0.00";

		}

		static public bool ExportGrid_NoMinimum()
		{
			var us = new UnitScheme();
			var points = new List<EVector3D>();
			points.Add(new EVector3D(100, 200, 300));
			var db = new Alvetro.Common.DTM.MemDB("T", 100);
			DbTestHelper.addFileToDb("A", points, db);
			db.createMapsFromPoints(null, null);
			var ms = new MemoryStream();
			var sw = new StreamWriter(ms);

			// Minimum is expected as NA: a surface with no value at the cell prints NA while the
			// row is still written because other fields have data.
			ExportGrid.wExportGrid_Risky(new ExportGrid.eargs()
			{
				db = db,
				sw = sw,
				fields = ExportGrid.getFields("{Easting,2} {Northing,2} {Average,3};{Minimum,2}", db, us),
				us = us
			}, null);
			sw.Flush(); ms.Position = 0;
			var sr = new StreamReader(ms);
			var sl = new List<string>();
			for (; ; )
			{
				var s = sr.ReadLine();
				if (s == null)
					break;
				sl.Add(s);
			}

			return sl.Count == 1 && sl[0] == "100.50 200.50 300.000;NA";
		}

		static public bool ExportGrid_Std()
		{
			var us = new UnitScheme();
			var points = new List<EVector3D>();
			points.Add(new EVector3D(0, 0, 2));
			points.Add(new EVector3D(0, 0, 4));
			points.Add(new EVector3D(0, 0, 4));
			points.Add(new EVector3D(0, 0, 4));
			points.Add(new EVector3D(0, 0, 5));
			points.Add(new EVector3D(0, 0, 5));
			points.Add(new EVector3D(0, 0, 7));
			// Eight values with mean 5: squared deviations sum to 32, 32/8 = 4, square root 2,
			// matching the expected "2.000".
			points.Add(new EVector3D(0, 0, 9));

			var db = new Alvetro.Common.DTM.MemDB("T", 100);
			DbTestHelper.addFileToDb("A", points, db);
			// std.map is registered before the maps are built so that {Std,3} resolves to a map.
			db.getFileID("std.map", true);
			db.createMapsFromPoints(null, null);
			var ms = new MemoryStream();
			var sw = new StreamWriter(ms);

			ExportGrid.wExportGrid_Risky(new ExportGrid.eargs()
			{
				db = db,
				sw = sw,
				fields = ExportGrid.getFields("{Std,3}", db, us),
				us = us
			}, null);
			sw.Flush(); ms.Position = 0;
			var sr = new StreamReader(ms);
			var sl = new List<string>();
			for (; ; )
			{
				var s = sr.ReadLine();
				if (s == null)
					break;
				sl.Add(s);
			}

			return sl.Count == 1 && sl[0] == "2.000";
		}

		static public bool ExportGrid_Interpolated()
		{
			var us = new UnitScheme();
			// A ring of eight 6 cells around an empty centre, with an interpolated surface named
			// SomeName over them.
			var db = make_interpolated_dtm(new List<string>() {"  666  ", "  6 6  ", "  666  "}, "SomeName");
			var ms = new MemoryStream();
			var sw = new StreamWriter(ms);

			ExportGrid.wExportGrid_Risky(new ExportGrid.eargs()
			{
				db = db,
				sw = sw,
				fields = ExportGrid.getFields("{SomeName,3} {Count,0}", db, us),
				us = us
			}, null);
			sw.Flush(); ms.Position = 0;
			var sr = new StreamReader(ms);
			var sl = new List<string>();
			for (; ; )
			{
				var s = sr.ReadLine();
				if (s == null)
					break;
				sl.Add(s);
			}

			// Nine rows: eight measured cells with count 1 and the interpolated centre with count
			// 0, printed as 0 rather than NA because Count is the count surface.
			return sl.Count == 9 &&
				sl.Distinct().Count() == 2 &&
				sl.Count(k => k == "6.000 1") == 8 &&
				sl.Count(k => k == "6.000 0") == 1;
		}

		/// <summary>
		/// Given an array of strings (dtm) and a surface name, returns a database object with the input data surrounded by interpolated
		/// points.
		/// </summary>
		/// <param name="dtm">Input data to be interpolated</param>
		/// <param name="interpolated_surface_name">Interpolated surface name</param>
		/// <returns>Database object containing the input values and an interpolated zone around it.</returns>
		static NaviModelBaseDB make_interpolated_dtm(List<string> dtm, string interpolated_surface_name)
		{
			const int level = 1;
			const string s0 = "depth.map";
			string surfaceName = interpolated_surface_name;
			var db = DbTestHelper.createdb(dtm);
			int depthMapID = db.getFileID(s0);
			var ti = new DTMTileInfo() { tX = 0, tY = 0, level = 32, mapID = depthMapID };
			db.loadMap(ti);
			var bb = new EBoundingBox();
			bb.Add(0, 0, 0);
			bb.Add(600, 600, 0);
			var ee = new Alvetro.Common.MGeometry.ERect(bb);
			int sdepthID = db.getFileID(s0);
			// The flood boundary of depth.map within the 0 to 600 box at level 1 is handed to the
			// interpolation helper.
			var ep2d = DBSurvey.getFloodBoundary(db, ee, level, sdepthID);
			int csize = db.cellSize;
			// mapsize times cell size times 0.01, e.g. mapsize 64 and cell size 100 give 64.
			double mapper_accuracy_m = (1.0 * db.m_mapInfo.mapsize) * csize * 0.01;
			BuildSurface.execute(new CreateInterpolatedMapHelper(level, surfaceName, s0, ep2d, csize, mapper_accuracy_m), db, null);
			return db;
		}
	}
}
