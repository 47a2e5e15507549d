/*
 * Builds small point databases for tests. createdb turns rows of digit characters into points and
 * hands them to createdb_from_points, which indexes them into an in-memory database through
 * addFileToDb and then builds its maps.
 */
using System.Collections.Generic;

using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;

using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Points.Indexation;
using Alvetro.Common.DTM.DTM.Points.Serialization;

namespace CaltaTec
{
	public class DbTestHelper
	{
		public static NaviModelBaseDB createNewDb(string name, int cellsize_cm)
		{
			return new NaviModelDB(new BlobPackerFactory(), QuickTest.getTempFilename(name, ".db"), cellsize_cm, 64);
		}

		public static void addFileToDb(string name, List<EVector3D> pts_m, NaviModelBaseDB db)
		{
			var points = getPoints(pts_m);
			
			var fileKey = db.getFileID(name, true);

			var indexer = new dbRawPointIndexer_V2(db, fileKey);
			
			indexer.addPoints(points);
			indexer.done();
		}

		private static List<DatabaseRecord> getPoints(List<EVector3D> pts_m)
		{
			AttributesInfo att = new AttributesInfo();

			var points = new List<DatabaseRecord>();
			foreach (var pt_m in pts_m)
			{
				// Each record gets a one-entry attribute buffer built on the one shared
				// AttributesInfo.
				points.Add(new DatabaseRecord (pt_m.x, pt_m.y, pt_m.z, new AttributesBuffer(1, att), 0));
			}
			return points;
		}

		public static MemDB createdb(List<string> v)
		{
			List<EVector3D> pts_m = new List<EVector3D>();
			for (int i = 0; i < v.Count; i++) {				
				// Rows are read from last to first, so the last string becomes y = 0 and the first
				// string is the top row.
				string s = v[v.Count-1-i];
				for (int x = 0; x < s.Length; x++) {
					char ch = s[x];
					// x is the character's column, so a non-digit leaves a gap: {"1.2"} gives
					// points (0,0,1) and (2,0,2).
					if ('0' <= ch && ch <= '9') {
						int az = ch - '0';
						pts_m.Add(new EVector3D(x, i, az));
					}
				}
			}

			return createdb_from_points(pts_m);
		}

		public static MemDB createdb_from_points(List<EVector3D> pts_m)
		{
			var db = new MemDB("T", 100);
			addFileToDb("A", pts_m, db);
			// Maps are built only after the points are indexed, with no progress callback.
			db.createMapsFromPoints(null, null);
			return db;
		}

		public static EPolygon2D makePolygonBoxAt_cm(double centerx_m, double centery_m, double w_m, double h_m)
		{
			// Inputs are in metres and w and h are half sizes in centimetres, so centre (1,2) with
			// size 3 by 4 gives corners (-50,0), (250,0), (250,400), (-50,400).
			var w = w_m * 100.0 * 0.5;
			var h = h_m * 100.0 * 0.5;
			var cx = centerx_m * 100.0;
			var cy = centery_m * 100.0;
			return new EPolygon2D (new List<EVector2D>(4)
				{
					new EVector2D (cx-w,cy-h),
					new EVector2D (cx+w,cy-h),
					new EVector2D (cx+w,cy+h),
					new EVector2D (cx-w,cy+h),
				});
		}
	}
}
