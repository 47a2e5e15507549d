/*
 * Appends timestamped lines to Log.txt in the temp directory, opening and closing the file on each
 * call; StartLog writes a marker for a new run.
 */
using System;
using System.IO;

namespace Alvetro.Utils.BumbleBeeGoby.Log
{
	public class LogARA
	{
		private string path = System.IO.Path.GetTempPath() + "\\Log.txt";

		public void StartLog()
		{
			StreamWriter logwrite = new StreamWriter(path, true );
			logwrite.WriteLine("");
			logwrite.WriteLine("");
			logwrite.WriteLine("New run of QueenBee");
			logwrite.Close();
		}

		public void LogEntry(string Entry)
		{
			// Any error while logging is swallowed, so callers never fail here.
			try
			{
				DateTime tm = System.DateTime.Now;
				StreamWriter logwrite = new StreamWriter(path, true );
				logwrite.WriteLine(tm.ToString() + " - " + Entry);
				logwrite.Close();
			}
			catch
			{      
			}
		}
	}
}
