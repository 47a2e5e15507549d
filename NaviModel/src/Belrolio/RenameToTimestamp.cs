/*
 * Renames every .avi file in a folder the user picks, and in all its subfolders, to the file's
 * last-write time as formatted by ToStringGG, keeping the extension. renameInDir recurses
 * depth-first, and renameFile moves each file within its own directory.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Alvetro.Utils;

namespace NaviModel.Belrolio
{
	/// <summary>
	/// This class loops through a directory and renames those files to timestamps...
	/// </summary>
	class RenameToTimestamp
	{
		public static void s_onRenameToTimestamp()
		{
			string userfolder = EUtil.GetUserFolder("folder", "Rename to timestamp", "rtts", "C:\\Users\\builder\\Desktop\\fugle labyrint");
			if (userfolder == null)
			{
				return;
			}
			renameInDir(userfolder);
		}

		static void renameInDir(string dir)
		{
			foreach (var fn in Directory.GetFiles(dir))
			{
				if (fn.ToLower().EndsWith(".avi"))
				{
					renameFile(dir, fn);
				}
			}
			foreach (var subdir in Directory.GetDirectories(dir))
			{
				renameInDir(subdir);
			}
		}

		private static void renameFile(string dir, string fn)
		{
			var fi = new FileInfo(fn);
			string time = fi.LastWriteTime.ToStringGG();
			string fn_new = Path.Combine(dir, time) + fi.Extension;
			// A file that already has its timestamp name is left alone, so a second run makes no
			// moves.
			if (fn != fn_new)
			{
				File.Move(fn, fn_new);
			}
		}
	}
}
