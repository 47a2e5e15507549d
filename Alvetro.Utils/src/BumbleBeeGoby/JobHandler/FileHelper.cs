/*
 * Writes result bytes into a fixed directory under the input's base name plus a configured
 * extension, reads files from that same directory, and logs each write.
 */
using System;
using System.IO;

namespace Alvetro.Utils.BumbleBeeGoby.JobHandler
{
	public class FileHelper
	{
		private string _directory;
		private string _resultExtension;
		private Alvetro.Utils.BumbleBeeGoby.Log.LogARA _log;

		public FileHelper(Alvetro.Utils.BumbleBeeGoby.Log.LogARA Log, string DirectoryPath, string ResultExtension)
		{
			_log = Log;
			_directory = DirectoryPath;
			_resultExtension = ResultExtension;
		}

		public void Write(string FileName, byte[] Data)
		{
			// Keeps the name up to and including its last dot, then drops any directory part, so
			// "in/report.txt" with extension "pdf" becomes "report.pdf"; a name with no dot yields
			// only the extension.
			int pos = FileName.LastIndexOf('.');
			string extFileName = Path.GetFileName(FileName.Substring(0, pos + 1));

			string outFile = Path.Combine(_directory, extFileName + _resultExtension);
			File.WriteAllBytes(outFile, Data);

			_log.LogEntry("Wrote " + Data.Length + " bytes to file '" + extFileName + _resultExtension + "'");
		}

		public byte[] Read(string FileName)
		{
			string inFile = Path.Combine(_directory, Path.GetFileName(FileName));
			return File.ReadAllBytes(inFile);
		}
	}
}
