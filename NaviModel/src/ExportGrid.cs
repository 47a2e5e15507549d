/*
 * Writes a DTM grid to a text file, one line per cell that has data, with the columns set by a
 * format template such as "{Easting,2} {Northing,2} ". getFields splits the template into field
 * objects: literal text, stored surface maps, slope from depth.map, or calculated values handled
 * by ChartExportCommand. onExportGrid gathers the settings and queues wExportGrid, which runs
 * wExportGrid_Risky, closes the writer and reports back through the main form. For each tile,
 * every field is first given the tile through newt, and then each cell is asked of each field in
 * template order. All fields share one per-cell args object.
 */
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using NaviModel.Commands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace NaviModel
{

	public class ExportGrid
	{
		/// <summary>
		/// Contract for one output column: getTiles adds tiles to visit, newt loads per-tile state
		/// before any cell is read, isValidCell decides whether a row is written, and getFieldtext
		/// gives the text for the current cell in args.
		/// </summary>
		public abstract class field
		{
			abstract public string getFieldtext(args aa);
			abstract public void newt(int[] tile, NaviModelBaseDB db);
			abstract public bool isValidCell(args aa);
			abstract public List<int[]> getTiles(NaviModelBaseDB db);
		}

		public class SurfaceField : field
		{
			/// <summary>
			/// True for the stock surface whose human name is Count, so missing cells print 0
			/// instead of NA.
			/// </summary>
			bool iscount;
			/// <summary>
			/// Kept when StockSurface has no info for the name, as for surfaces found only by file
			/// name.
			/// </summary>
			double scale = 0.01;
			int id;
			int[] tile;
			/// <summary>
			/// Decimal places from the tag option; -1 when the option is absent or not an integer,
			/// which selects default number formatting.
			/// </summary>
			int numdec;

			public SurfaceField(string name, string option, int id, UnitScheme us)
			{
				var si = StockSurface.getInfo(name);
				if (si != null)
				{
					scale = getScaleToUser(si, us);
					iscount = si.humanname == "Count";
				}
				this.id = id;
				if (!int.TryParse(option, out numdec))
					numdec = -1;
			}

			/// <summary>
			/// Raw map values are divided by the surface's map scale and, for XY or Z typed
			/// surfaces, multiplied by the unit scheme's factor; e.g. mapscale 100 on an untyped
			/// surface turns a stored 250 into 2.5.
			/// </summary>
			public static double getScaleToUser(StockSurface.SurfaceInfo si, UnitScheme us)
			{
				if (si.type == "$XY")
					return us.GetXYUnitScale() / si.mapscale;
				else if (si.type == "$Z")
					return us.GetZUnitScale() / si.mapscale;
				return 1.0 / si.mapscale;
			}

			override public string getFieldtext(args aa)
			{
				// int.MinValue marks a cell with no value; getValue also returns it when no tile
				// array is loaded.
				double cv = getValue(aa.index);
				if (cv == int.MinValue)
				{
					if (iscount)
						cv = 0;
					else
						return "NA";
				}
				var val = cv * scale;
				// Option "2" formats 2.5 as "2.50"; without a valid option the invariant culture
				// default gives "2.5".
				if (numdec >= 0)
					return val.ToString("F" + numdec.ToString(), CultureInfo.InvariantCulture);
				return val.ToString(CultureInfo.InvariantCulture);
			}

			int getValue(int index)
			{
				if (tile == null)
					return int.MinValue;
				return tile[index];
			}

			/// <summary>
			/// The tile key is {tX, tY, level}, loaded under this field's own map id; the array is
			/// then indexed by args.index, which runs row by row across the tile.
			/// </summary>
			public override void newt(int[] tt, NaviModelBaseDB db)
			{
				var ti = new DTMTileInfo();
				ti.tX = tt[0];
				ti.tY = tt[1];
				ti.level = tt[2];
				ti.mapID = id;
				tile = db.loadMap(ti);
			}

			public override bool isValidCell(args aa)
			{
				return (tile != null && (tile[aa.index] != int.MinValue));
			}

			public override List<int[]> getTiles(NaviModelBaseDB db)
			{
				return db.getMapsByLookup(id, mapLevel);
			}
		}

		/// <summary>
		/// Slope as the angle between the local depth surface vector and straight up, with a fixed
		/// number of decimals; it reads depth.map through a TileCache by global cell coordinates
		/// rather than by tile index.
		/// </summary>
		class slopefield : field
		{
			int id;
			string f;
			TileCache tc;
			EVector3D up = new EVector3D(0, 0, -1);
			EVector3D t = new EVector3D();

			public slopefield(NaviModelBaseDB db, int id, int numdecimals)
			{
				this.id = id;
				f = "F" + numdecimals.ToString();
				tc = new TileCache(db, mapLevel, "depth.map");
			}

			public override string getFieldtext(args aa)
			{
				var pt = tc.getPixel(aa.cellx, aa.celly);
				if (pt == int.MinValue)
					return "NA";
				var pt_x_m1 = tc.getPixel(aa.cellx - 1, aa.celly);
				var pt_x_p1 = tc.getPixel(aa.cellx + 1, aa.celly);
				var pt_y_m1 = tc.getPixel(aa.cellx, aa.celly - 1);
				var pt_y_p1 = tc.getPixel(aa.cellx, aa.celly + 1);
				// A run counts how many cells a difference spans; each missing neighbour is
				// replaced by the centre value and shortens the run by one.
				int runx = 2;
				int runy = 2;
				if (pt_x_m1 == int.MinValue)
				{
					pt_x_m1 = pt;
					runx--;
				}
				if (pt_x_p1 == int.MinValue)
				{
					pt_x_p1 = pt;
					runx--;
				}
				if (pt_y_m1 == int.MinValue)
				{
					pt_y_m1 = pt;
					runy--;
				}
				if (pt_y_p1 == int.MinValue)
				{
					pt_y_p1 = pt;
					runy--;
				}

				// A one-sided difference over one cell is doubled to match a two-cell span, e.g.
				// centre 100 and right 110 with the left missing gives (110-100)*2/1 = 20; with
				// both neighbours missing the run is 0, and Math.Max keeps the divisor at 1 so the
				// difference is 0.
				t.x = (pt_x_p1 - pt_x_m1) * 2.0 / Math.Max(runx, 1);
				t.y = (pt_y_p1 - pt_y_m1) * 2.0 / Math.Max(runy, 1);
				// Differences are scaled to a run of two cells (from -1 to +1), so z is twice the
				// cell size. A flat cell gives t parallel to up and an angle of 0.
				t.z = -(2 * tc.CellSize_cm);
				var ang = t.Angle(up);
				return ang.ToString(f, CultureInfo.InvariantCulture);
			}

			public override List<int[]> getTiles(NaviModelBaseDB db)
			{
				return db.getMapsByLookup(id, mapLevel);
			}

			public override bool isValidCell(args aa)
			{
				return tc.getPixel(aa.cellx, aa.celly) != int.MinValue;
			}

			/// <summary>
			/// Nothing is loaded here; getFieldtext reads pixels through the TileCache by global
			/// cell coordinates.
			/// </summary>
			public override void newt(int[] tt, NaviModelBaseDB db)
			{
			}
		}

		/// <summary>
		/// A tag not matched to any map or to Slope; its whole text, option included, is passed to
		/// ChartExportCommand.XyzExporter.GetValue at the cell centre.
		/// </summary>
		class calcfield : field
		{
			string fieldtemplate;
			public calcfield(string fieldtemplate)
			{
				this.fieldtemplate = fieldtemplate;
			}

			public override string getFieldtext(args aa)
			{
				var e = aa.e;
				var n = aa.n;
				var en = new EVector3D(e, n, 0);
				RawPointEater.fullData od = null;
				// Database point data is fetched only for templates that need it; if none comes
				// back, the column is left empty rather than the row failing.
				if (ChartExportCommand.XyzExporter.NeedsNaviEdit(fieldtemplate))
				{
					if (od == null)
					{
						od = ChartExportCommand.GeDBData(aa.db, null, aa.u, aa.v, aa.tt, en, false);
						if (od == null)
							return "";
					}
				}
				ChartExportCommand.DataTypeMinMax mm = new ChartExportCommand.DataTypeMinMax();
				return ChartExportCommand.XyzExporter.GetValue(aa.sur, fieldtemplate, od, aa.geo, en, mm, aa.us);
			}

			/// <summary>
			/// Validity follows the count.map tile held in args, not any data of this field.
			/// </summary>
			public override bool isValidCell(args aa)
			{
				return (aa.tile != null && (aa.tile[aa.index] != int.MinValue));
			}

			public override void newt(int[] tile, NaviModelBaseDB db)
			{
			}

			public override List<int[]> getTiles(NaviModelBaseDB db)
			{
				return new List<int[]>();
			}

		}

		/// <summary>
		/// Literal text between tags, such as a separating space.
		/// </summary>
		public class hardtext : field
		{
			string s;
			public hardtext(string s)
			{
				this.s = s;
			}

			public override string getFieldtext(args aa)
			{
				return s;
			}

			/// <summary>
			/// Literal text never counts as data, so a row made only of separators is not written.
			/// </summary>
			public override bool isValidCell(args aa)
			{
				return false;
			}

			public override void newt(int[] tile, NaviModelBaseDB db)
			{
			}

			public override List<int[]> getTiles(NaviModelBaseDB db)
			{
				return new List<int[]>();
			}
		}

		/// <summary>
		/// Per-cell state shared by all fields: cell-centre easting and northing, global cell
		/// coordinates, index into tile arrays, and the count.map tile.
		/// </summary>
		public class args
		{
			public double e;
			public double n;
			public int cellx;
			public int celly;
			public int index;
			public EVector2D u;
			public EVector2D v;
			public rawPointExporter tt;
			public SimpleGeodesy geo;
			public DBSurvey sur;
			public NaviModelBaseDB db;
			public int[] tile;
			public UnitScheme us;
		}

		public class eargs
		{
			public DBSurvey sur;
			public NaviModelBaseDB db;
			public StreamWriter sw;
			public List<field> fields;
			public SimpleGeodesy geodesy;
			public UnitScheme us;
		}

		/// <summary>
		/// Nothing is queued if the survey has no database, the dialog is cancelled, no file name
		/// is chosen or the file cannot be opened.
		/// </summary>
		public static void onExportGrid(DBSurvey sur)
		{
			var db = sur?.tree?.db;
			if (db == null)
				return;
			var host = new ExportGridSettings(GeometryMapDisplayer.getDisplayers(db).Select(k => k.name()).ToList());
			var af = new AutoForm(host, "Export Grid");
			{
				if (!af.ShowDialog(GlobalSingleton.MF))
					return;
				var fn = host.file.getFn(sur, ".xyz");
				if (fn == null)
					return;

				var sw = EFile.writeFile(fn);
				if (sw == null)
					return;
				// The template is parsed here, so later edits to the format do not change a queued
				// export.
				var af2 = getFields(ExportGridSettings.sFormat, db);
				var ea = new eargs();
				ea.sur = sur;
				ea.db = db;
				ea.sw = sw;
				ea.fields = af2;
				ea.geodesy = GlobalSingleton.DataModel.GetGeodesy();
				ea.us = GlobalUnitScheme.instance;
				GlobalSingleton.CmdManager.Add("Export Grid", new simpleCommand((a, cb) => wExportGrid(ea, fn, cb)));
			}
		}

		/// <summary>
		/// Any exception becomes a message; the writer is closed in both cases before the result is
		/// shown.
		/// </summary>
		private static void wExportGrid(eargs ea, string fn, progressCallback progress)
		{
			string error = null;
			try
			{
				wExportGrid_Risky(ea, progress);
			}
			catch (Exception exc)
			{
				error = exc.Message;
			}
			ea.sw.Close();
			GlobalSingleton.MF_BeginInvoke(() =>
			{
				exportGridComplete(ea, error, fn);
			});
			return;
		}

		private static void exportGridComplete(eargs ea, string error, string fn)
		{
			if (error != null)
			{
				EMessageBox.ShowError("An error occurred while exporting grid\n\n" + error, "Export grid");
				return;
			}
			EUtil.showFileReadyMessage(fn, "Grid Complete", true, true);
		}

		public static void wExportGrid_Risky(eargs ea, progressCallback progress)
		{
			var db = ea.db;
			var sw = ea.sw;
			var fields = ea.fields;
			// A no-op callback lets callers pass null.
			if (progress == null)
				progress = (f, m) => { };
			var mapInfo = db.m_mapInfo;
			if (mapInfo == null)
				return;
			var tt = new rawPointExporter(db, null);
			var cellsize = db.cellSize;
			// count.map supplies tiles to visit and also the tile that calcfield uses for
			// validity.
			var mapIDcount = db.getFileID("count.map");
			var tochange = getMapsToExport(db, fields);
			var aa = new args();
			aa.u = new EVector2D(cellsize, 0);
			aa.v = new EVector2D(0, cellsize);
			aa.geo = ea.geodesy;
			aa.sur = ea.sur;
			aa.db = db;
			aa.tt = tt;
			aa.us = ea.us;
			var ti = new DTMTileInfo() { mapID = mapIDcount };
			for (int k = 0; k < tochange.Count; k++)
			{
				if (tochange[k] == null)
					continue;
				// Fields must receive the tile before any cell is read, because SurfaceField reads
				// from the array loaded here.
				loadTiles(tochange[k], db, fields);
				ti.tX = tochange[k][0];
				ti.tY = tochange[k][1];
				ti.level = tochange[k][2];
				aa.tile = db.loadMap(ti);
				long east0;
				long north0;
				db.tile2en(ti.tX, ti.tY, ti.level, out east0, out north0);
				var mapsize = mapInfo.mapsize;
				aa.index = 0;
				// Global cell coordinates for slope: e.g. mapsize 4 and tile (2,1) start at cellx
				// 8, celly 4.
				aa.cellx = ti.tX * mapsize;
				aa.celly = ti.tY * mapsize;
				var sb = new StringBuilder();
				for (int y = 0; y < mapsize; y++)
				{
					for (int x = 0; x < mapsize; x++)
					{
						sb.Clear();
						// Cell centres: x = 0 gives east0 plus half a cell.
						aa.e = east0 + (x + 0.5) * cellsize;
						aa.n = north0 + (y + 0.5) * cellsize;
						if (!anyValidDataAtCell(fields, aa))
						{
							// index and cellx advance for skipped cells too, so they stay in step
							// with x and y.
							aa.index++;
							aa.cellx++;
							continue;
						}
						foreach (var f in fields)
						{
							var ft = f.getFieldtext(aa);
							sb.Append(ft);
						}
						sw.WriteLine(sb.ToString());
						aa.index++;
						aa.cellx++;
					}
					aa.cellx = ti.tX * mapsize;
					aa.celly++;
				}

				var kk = k + 1;
				// Progress after each tile, e.g. tile 3 of 12 reports 0.25 and "3/12".
				double f1 = 1.0 * kk / tochange.Count;
				progress(f1, kk.ToString() + "/" + tochange.Count.ToString());
			}
		}

		/// <summary>
		/// An empty template gives no fields; each popField call consumes at least one character,
		/// so the loop ends.
		/// </summary>
		public static List<field> getFields(string formatTemplate, NaviModelBaseDB db, UnitScheme us = null)
		{
			if (us == null)
				us = GlobalUnitScheme.instance;
			var fields = new List<field>();
			var format = formatTemplate;
			while (format != "")
			{
				var f = popField(ref format, db, us);
				fields.Add(f);
			}
			return fields;
		}

		const int mapLevel = 32;

		/// <summary>
		/// Removes one piece from the front of s: text before the first '{' becomes literal; no
		/// '{', or a '{' with no later '}', makes the rest literal; otherwise the text inside the
		/// braces becomes a field. E.g. "{Easting,2} {Northing,2} " yields Easting,2, " ",
		/// Northing,2, " ".
		/// </summary>
		private static field popField(ref string s, NaviModelBaseDB db, UnitScheme us)
		{
			var o1 = s.IndexOf('{');
			if (o1 > 0)
			{
				var irr = s.Substring(0, o1);
				s = s.Substring(o1);
				return new hardtext(irr);
			}
			if (o1 == -1)
			{
				o1 = s.Length;
				var irr = s.Substring(0, o1);
				s = s.Substring(o1);
				return new hardtext(irr);
			}
			var o2 = s.IndexOf('}');
			if (o2 == -1)
			{
				o1 = s.Length;
				var irr = s.Substring(0, o1);
				s = s.Substring(o1);
				return new hardtext(irr);
			}
			// Tag text runs to the first '}', so braces cannot nest.
			var fi = s.Substring(1, o2 - 1);
			var f = createFieldFromTag(fi, db, us);
			s = s.Substring(o2 + 1);
			return f;
		}

		/// <summary>
		/// Resolution order: stock surface name, then a database file with that name, then with
		/// ".map" appended, then Slope, then a calculated value. The part after the first comma is
		/// the option, used as decimals for surfaces and slope.
		/// </summary>
		private static field createFieldFromTag(string s, NaviModelBaseDB db, UnitScheme us)
		{
			var pts = s.Split(new char[] { ',' });
			int id;
			var surfaceName = StockSurface.getSurfaceFn(pts[0]);
			if (surfaceName != null)
			{
				id = db.getFileID(surfaceName);
				string s2 = "";
				if (pts.Length > 1)
					s2 = pts[1];
				return new SurfaceField(pts[0], s2, id, us);
			}
			else
			{
				id = -1;
			}
			if (id == -1)
				id = db.getFileID(pts[0], false);
			if (id == -1)
				id = db.getFileID(pts[0] + ".map", false);
			if (id != -1)
			{
				string s2 = "";
				if (pts.Length > 1)
					s2 = pts[1];
				return new SurfaceField(pts[0], s2, id, us);
			}
			// Slope needs exactly one integer option and a depth.map; otherwise the column prints
			// NA in every written row.
			if (pts[0] == "Slope")
			{
				int decimals;
				if (pts.Length == 2 && int.TryParse(pts[1], out decimals))
				{
					id = db.getFileID("depth.map");
					if (id != -1)
						return new slopefield(db, id, decimals);
				}
				return new hardtext("NA");
			}
			return new calcfield(s);
		}

		/// <summary>
		/// A cell is written if any one field has data there.
		/// </summary>
		private static bool anyValidDataAtCell(List<field> fields, args aa)
		{
			foreach (var f in fields)
			{
				if (f.isValidCell(aa))
					return true;
			}
			return false;

		}

		private static void loadTiles(int[] tile, NaviModelBaseDB db, List<field> fields)
		{
			foreach (var f in fields)
			{
				f.newt(tile, db);
			}
		}

		/// <summary>
		/// Union of count.map tiles and each field's tiles, with duplicates removed by
		/// SurfaceBuilding.intArrayComparer so a tile shared by several maps is exported once.
		/// </summary>
		private static List<int[]> getMapsToExport(NaviModelBaseDB db, List<ExportGrid.field> fields)
		{
			var mapIDcount = db.getFileID("count.map");
			var toChange = db.getMapsByLookup(mapIDcount, mapLevel);
			foreach (var f in fields)
			{
				var arrays = f.getTiles(db);
				toChange.AddRange(arrays);
			}
			toChange = toChange.Distinct(new SurfaceBuilding.intArrayComparer()).ToList();
			return toChange;
		}

		private class ExportGridSettings : AutoForm.Host
		{
			/// <summary>
			/// Static, so the format typed in the dialog persists between openings while the
			/// program runs.
			/// </summary>
			public static string sFormat = "{Easting,2} {Northing,2} ";
			AddTagMenu m_AddTagMenu;
			public ExportFileName file = new ExportFileName();
			public ExportGridSettings(List<string> surfaces)
			{
				m_AddTagMenu = new AddTagMenu(surfaces);
			}

			public void ExposeGui(AutoControl.Handler v)
			{
				v.StringButton("Format", ref sFormat, "Add Tag", m_AddTagMenu.onClick, true);
				file.ExposeGui(v);
			}

			/// <summary>
			/// Context menu of data-type tags; entries whose text mentions Depth become a Surfaces
			/// submenu with one item per displayed surface name.
			/// </summary>
			class AddTagMenu
			{
				readonly Dictionary<string, ShadedReliefExportForm.PointsDataTypes> vSoundTags = new Dictionary<string, ShadedReliefExportForm.PointsDataTypes>();
				ContextMenuStrip SoundTagMenu = new ContextMenuStrip();
				ToolStripMenuItem SurfaceTagMenu = new ToolStripMenuItem();
				public AddTagMenu(List<string> surfaces)
				{
					foreach (var dt in Enum.GetValues(typeof(ChartExportCommand.dataTypes)).OfType<ChartExportCommand.dataTypes>())
					{
						var extra = ChartExportCommand.DefaultDataTypesExtra(dt);
						var pdt = new ShadedReliefExportForm.PointsDataTypes(dt, extra);

						// Keys are display strings, so two data types with the same text would
						// make Add throw.
						vSoundTags.Add(pdt.ToString(), pdt);
					}
					foreach (var v in vSoundTags)
					{
						if (v.ToString().Contains(ChartExportCommand.dataTypes.Depth.ToString()))
						{
							foreach (var si in surfaces)
							{
								// The item's Name holds the tag text that TagItemClick appends to
								// the format.
								SurfaceTagMenu.DropDownItems.Add(new ToolStripMenuItem(si.ToString(), null, TagItemClick, v.Value.GetTag(si.ToString())));
							}
							SurfaceTagMenu.Text = "Surfaces";
							SoundTagMenu.Items.Add(SurfaceTagMenu);
						}
						else
							SoundTagMenu.Items.Add(new ToolStripButton(v.Key, null, TagButtonClick, v.Value.GetTag()));
					}

				}
				void TagItemClick(object sender, EventArgs e)
				{
					var tb = sender as ToolStripMenuItem;
					if (tb != null)
					{
						sFormat += tb.Name;
					}
				}
				void TagButtonClick(object sender, EventArgs e)
				{
					var tb = sender as ToolStripButton;
					if (tb != null)
					{
						sFormat += tb.Name;
					}
				}
				public void onClick()
				{
					var cp = Cursor.Position;
					SoundTagMenu.Show(cp);
				}
			}
		}
	}
}
