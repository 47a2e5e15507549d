/*
 * Offers dropped folders that hold at least one .tif, .png or .jpg file as georeferenced image
 * series.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace NaviModel {
	public class ImageSeriesGeoreferencedDropActions {
		public static void _GetDropActions(DropInfo di, DropActions da) {
			List<EFileInfo> fi = new List<EFileInfo>();
			foreach(EFileInfo f in di.Files) {
				try {
					if(f.IsDirectory && isImageDir(f.fn)) fi.Add(f);
				} catch(Exception) { }
			}
			da.Add(fi, "Image Series (Georeferenced)", Load);
		}
		static bool isImageDir(string dir) {
			try {
				foreach(string fn in Directory.EnumerateFiles(dir)) {
					string e = Path.GetExtension(fn).ToLower();
					if(e == ".tif") return true;
					if(e == ".png") return true;
					if(e == ".jpg") return true;
				}
			} catch(Exception) { }
			return false;
		}

		/// <summary>
		/// After the feature check passes, each folder gets its own image library, named after the
		/// folder and added to the project, which starts indexing.
		/// </summary>
		public static void Load(IEnumerable<EFileInfo> v) {
			if(!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadGeoImage)) return;
			foreach(EFileInfo fi in v) {
				GeoImageLibrary gil = new GeoImageLibrary();
				gil.folder = fi.fn;
				gil.EModel.Name = Path.GetFileName(fi.fn);
				gil.addToProject();
			}
		}
	}
}
