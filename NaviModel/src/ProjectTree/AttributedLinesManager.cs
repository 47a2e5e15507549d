/*
 * Turns dropped point-data text files into DataLine tables kept under an AttributedLinesManager.
 * One handler class takes .npd files whose names end in _c.npd, and the other takes .ept files.
 * Each handler picks out the files it accepts and registers a drop action. On drop, each file is
 * loaded in four steps: the separator is taken from the header, the east, north and depth columns
 * are located, the remaining lines are read as trimmed rows, and update is called on the built
 * DataLine. A file that fails to load is logged and skipped, and the other files still load.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel.ProjectTree
{
	public class AttributedLinesManager : ProjectTreeManager
	{
		public static string savefolder = "AttributedLines";
		public static string fileExtension = ".dt";
		public static string s_GetTypeName()
		{
			// The type name is the save folder plus a suffix, giving AttributedLines|DataLines.
			return savefolder + "|DataLines";
		}
		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		public AttributedLinesManager() : base(savefolder) { }
	}
}

namespace NaviModel.ProjectTree
{
	
	class cnpd_files
	{
		public static void _GetDropActions(DropInfo di, DropActions da)
		{
			var dropped_ = new List<EFileInfo>();
			foreach(var dfi in di.Files) 
			{
				// we just accept npd files ending with _C here, meaning that they're cleaned along the N line
				if(dfi.Exists && dfi.FileExtension == ".npd" && 
				   dfi.fn.ToLower().EndsWith("_c.npd")) 
				{
					dropped_.Add(dfi);
				}
			}
			// add th files to a list and then call onDropFiles upon drop or doubleclick
			da.Add(dropped_, "NPD_C data", onDropFiles);
		}
		
		private static void onDropFiles(IEnumerable<EFileInfo> v)
		{
			var mgr = GlobalSingleton.DataModel.GetManager<AttributedLinesManager>(true);
			foreach(var dfi in v) 
			{
				// Each file has its own try, so a bad file only logs an error and the loop goes on
				// with the next one.
				try {
					var dl = fromNPD_C(dfi.fn);
					mgr.AddChild(dl);
				} catch(Exception ex) {
					GlobalSingleton.LogError("Couldn't load npd data: " + ex.Message);
				}
			}
		}
		
		/// <summary>
		/// Load npd data attributes as a DataLine.
		/// </summary>
		internal static DataLine fromNPD_C(string fn)
		{
			// get goven format
			var sep = getSeparator(fn);
			var sr = Alvetro.Utils.EFile.readTextFile(fn);
			var header = sr.ReadLine();
			
			// find index for north east and depth columns
			int ieast, inorth, idepth;
			findPositionColumns(header, sep, out ieast, out inorth, out idepth);
			
			var rows = new List<string[]>();
			while(true) 
			{
				var line = sr.ReadLine(); if(line == null) break;
				var l = split(line, sep);
				rows.Add(l);
			}
			sr.Close();
			
			// The nested table initializer sets columns and rows on the table object the DataLine
			// already holds rather than creating a new one. idepth stays -1 here when the header
			// has no depth column.
			var r = new DataLine() {
				fn = fn,
				ieast = ieast, inorth = inorth, idepth = idepth,
				table = {
					columns = split(header, sep),
					rows = rows,
				},
			};
			r.EModel.Name = System.IO.Path.GetFileName(fn);
			r.update();
			return r;
		}

		/// <summary>
		/// The separator is picked from the header line only. A comma anywhere makes it a comma,
		/// and a header with neither commas nor spaces also falls back to a comma. For example,
		/// Time East North has no comma but splits into three on space, so it gives a space.
		/// </summary>
		private static char getSeparator(string fn)
		{
			var sr = new StreamReader(fn);
			string header = sr.ReadLine();
			sr.ReadLine();
			sr.Close();
			
			var v1 = header.Split(',');
			var v2 = header.Split(' ');
			if(v1.Length > 1 || v2.Length == 1) {
				return ',';
			} else {
				return ' ';
			}
		}
		
		private static void findPositionColumns(string header, char sep, out int ix, out int iy, out int iz)
		{
			ix = -1; iy = -1; iz = -1;
			var v = header.Split(sep);
			for(int i = 0; i < v.Length; ++i) 
			{
				// For each column the first match wins. East is any name ending in a space plus
				// East, such as Grid East; north must be exactly North; depth is any name
				// containing Depth. Depth is optional and may stay -1, while a missing east or
				// north throws, which the drop handler logs.
				if(ix == -1 && v[i].EndsWith(" East")) ix = i;
				if(iy == -1 && v[i] == "North") iy = i;
				if(iz == -1 && v[i].Contains("Depth")) iz = i;
			}
			if(ix < 0) {
				throw new Exception("Coultn'd find easting column");
			}
			if(iy < 0) {
				throw new Exception("Coultn'd find northing column");
			}
		}
		
		private static string[] split(string s, char sep)
		{
			var ss = s.Split(sep).Select(k=>k.Trim());
			return ss.ToArray();
		}
	}
}

namespace NaviModel.ProjectTree
{
	
	class ept_files
	{
		public static void _GetDropActions(DropInfo di, DropActions da)
		{
			var dropped_ = new List<EFileInfo>();
			foreach(var dfi in di.Files) 
			{
				// we just accept files ending with .ept
				if(dfi.Exists && dfi.FileExtension == ".ept" ) 
				{
					dropped_.Add(dfi);
				}
			}
			// add th files to a list and then call onDropFiles upon drop or doubleclick
			da.Add(dropped_, "ept data", onDropFiles);
		}
		
		private static void onDropFiles(IEnumerable<EFileInfo> v)
		{
			var mgr = GlobalSingleton.DataModel.GetManager<AttributedLinesManager>(true);
			foreach(var dfi in v) 
			{
				try {
					var dl = FromEPT(dfi.fn);
					mgr.AddChild(dl);
				} catch(Exception ex) {
					GlobalSingleton.LogError("Couldn't load ept data: " + ex.Message);
				}
			}
		}
		
		/// <summary>
		/// Load ept data attributes as a DataLine.
		/// </summary>
		internal static DataLine FromEPT(string fn)
		{
			// get goven format
			var sep = GetSeparator(fn);
			var sr = Alvetro.Utils.EFile.readTextFile(fn);
			var header = sr.ReadLine();
			
			// find index for north east and depth columns
			int ieast, inorth, idepth;
			FindPositionColumns(header, sep, out ieast, out inorth, out idepth);
			
			var rows = new List<string[]>();
			while(true) 
			{
				var line = sr.ReadLine(); if(line == null) break;
				var l = Split(line, sep);
				rows.Add(l);
			}
			sr.Close();
			
			var r = new DataLine() {
				fn = fn,
				ieast = ieast, inorth = inorth, idepth = idepth,
				table = {
					columns = Split(header, sep),
					rows = rows,
				},
			};
			r.EModel.Name = System.IO.Path.GetFileName(fn);
			r.update();
			return r;
		}

		private static char GetSeparator(string fn)
		{
			var sr = new StreamReader(fn);
			string header = sr.ReadLine();
			sr.ReadLine();
			sr.Close();
			
			var v1 = header.Split(',');
			var v2 = header.Split(' ');
			if(v1.Length > 1 || v2.Length == 1) {
				return ',';
			} else {
				return ' ';
			}
		}
		
		/// <summary>
		/// Unlike the npd loader, names are compared without regard to case and must match exactly.
		/// The last matching column wins, and all three columns are required.
		/// </summary>
		private static void FindPositionColumns(string header, char sep, out int ix, out int iy, out int iz)
		{
			ix = -1; iy = -1; iz = -1;
			var v = header.Split(sep);
			for(int i = 0; i < v.Length; ++i) 
			{
				if(v[i].ToLower() == "east") ix = i; 
				else if(v[i].ToLower() == "north") iy = i;
				else if(v[i].ToLower() == "depth") iz = i;
			}
			if(ix < 0) {
				throw new Exception("Coultn'd find easting column");
			}
			if(iy < 0) {
				throw new Exception("Coultn'd find northing column");
			}
			if(iz < 0) {
				throw new Exception("Coultn'd find depth column");
			}
		}
		
		private static string[] Split(string s, char sep)
		{
			var ss = s.Split(sep).Select(k=>k.Trim());
			return ss.ToArray();
		}
	}
}
