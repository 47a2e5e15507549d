/*
 * Helpers for throwaway files in a shared temp folder that EUtil supplies under the name
 * QuickTests: getTempFilename builds randomized paths inside it and clearTempFolder empties it.
 */
#nullable enable
using System;
using System.Text;
using System.IO;
using Alvetro.Common.Utils;
using Alvetro.Common.MGeometry;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace Alvetro.Utils
{
    public class QuickTest
    {
        static Random r = new Random();

        public static string getTempFilename(string name, string ext)
        {        
            // For name "log" and ext ".txt" this gives something like <folder>/log.QKMRA.txt, so
            // ext must carry its own dot.
            return Path.Combine(getTempFolder(), name) + "." + getrandom() + ext;
        }

        public static void clearTempFolder()
        {
            // Only top-level files are listed, so subfolders remain, and any file whose delete
            // throws is skipped.
            var fns = Directory.GetFiles(getTempFolder());
            foreach (var fn in fns)
            {
                try
                {
                    File.Delete(fn);
                }
                catch (Exception)
                {
                    // ignore
                }

            }
        }

        static string getrandom()
        {
            // Random is not thread-safe, so the shared static instance is locked while the five
            // characters are drawn.
            lock(r)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < 5; i++)
                {
                    sb.Append((char)r.Next('A', 'Z'));
                }
                return sb.ToString();

            }
        }

        public static string getTempFolder()
        {
            return EUtil.getTempFolder("QuickTests");
        }

    }
}
