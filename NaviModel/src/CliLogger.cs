/*
 * Log sink that writes each message to the console, sending errors to standard error, and appends
 * it with a timestamp to a temp-folder file. Errors are marked "! " in the file. The file name is
 * fixed on the first write, when old nmcli logs are also pruned.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Text;

namespace NaviModel
{
    public class CliLogger : Log.MessageEater
    {
        private string fn;

        private void debuglog(string s)
        {
            debuglog(new string[] { s });
        }

        private void debuglog(IEnumerable<string> a)
        {
            // fn is null only before the first write. The name combines the start time and six
            // random characters, so separate runs write separate files.
            if (fn == null)
            {
                deleteOldLogs();
                var time = DateTime.Now;
                var stringBuilder = new StringBuilder();
                stringBuilder.Append(Alvetro.Utils.EUtil.getTempFolder());
                stringBuilder.Append("\\nmcli.log.");
                stringBuilder.Append(time.ToStringGG());
                stringBuilder.Append('.');
                stringBuilder.Append(Alvetro.Utils.EUtil.getRandomString(6));
                stringBuilder.Append(".txt");
                fn = stringBuilder.ToString();
            }
            try
            {
                // The file is opened in append mode and closed on every call, and write errors are
                // swallowed so logging cannot stop a command.
                var tw = new StreamWriter(fn, true);
                foreach (var s in a)
                    tw.WriteLine(DateTime.Now.ToStringGG() + " " + s);
                tw.Close();
            }
            catch (Exception) { }
        }

        private static void deleteOldLogs()
        {
            try
            {
                // Names are sorted descending and everything after the first fifty is deleted;
                // errors are ignored.
                var files = Directory.GetFiles(Alvetro.Utils.EUtil.getTempFolder()).Where(x => x.Contains("\\nmcli.log.")).OrderByDescending(x => x).ToList();
                for (int i = 50; i < files.Count; i++)
                    File.Delete(files[i]);
            }
            catch (Exception) { }
        }

        public void logError(string s)
        {
            Console.Error.WriteLine(s);
            debuglog("! " + s);
        }

        public void logMessage(string s)
        {
            Console.WriteLine(s);
            debuglog(s);
        }

        public void logMessage(IEnumerable<string> a)
        {
            foreach(var y in a)
                Console.WriteLine(y);
            debuglog(a);
        }
    }
}
