/*
 * Reads and writes one INI file through the Win32 private-profile functions, passing the stored
 * path to every call. ReadValue fetches a key's text and reports whether anything came back, with
 * an int overload that parses that text. WriteValue stores text under a section and key. GetKeys
 * lists the key names of a section.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Alvetro.Utils
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section,
            string key, string val, string filePath);
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileSection(
            string lpAppName,
            byte[] lpszReturnBuffer,
            int nSize,
            string lpFileName);
        /// <summary> 
        /// INIFile Constructor.
        /// </summary>
        /// <PARAM name="INIPath"></PARAM>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// Write Data to the INI File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// Section name
        /// <PARAM name="Key"></PARAM>
        /// Key Name
        /// <PARAM name="Value"></PARAM>
        /// Value Name
        public void WriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        /// <summary>
        /// Read Data Value From the Ini File
        /// </summary>
        /// <PARAM name="Section"></PARAM>
        /// <PARAM name="Key"></PARAM>
        public bool ReadValue(string Section, string Key,out string val)
        {
            // Reads at most 255 characters, so longer values come back cut short. With an empty
            // default, a missing key and a key with an empty value both return false with val set
            // to "".
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, path);
            if (temp.Length>0)
            {
                val = temp.ToString();
                return true;
            }
            val = "";
            return false;
        }


        public bool ReadValue(string Section, string Key, out int val)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, path);
            if (temp.Length > 0)
            {
                // Text that is not a whole number in int range makes int.Parse throw instead of
                // returning false.
                val = int.Parse(temp.ToString());
                return true;
            }
            val = 0;
            return false;
        }

        public List<string> GetKeys(string Section)
        {
            // The section arrives as "key=value" entries separated by null characters in a
            // 2048-byte buffer; a larger section is cut short.
            byte[] rawsections = new byte[2048];
            GetPrivateProfileSection(Section, rawsections, 2048, path);
            // Trimming the trailing nulls before splitting keeps empty strings from appearing
            // after the last entry. The bytes are decoded as ASCII.
            string[] sections = Encoding.ASCII.GetString(rawsections).Trim('\0').Split('\0');
            List<string> ret = new List<string>();
            foreach (string s in sections)
            {
                // Entries without '=' are skipped, and only the text before the first '=' is kept
                // as the key.
                int separatorIndex = s.IndexOf("=", StringComparison.Ordinal);
                if (separatorIndex < 0)
                    continue;
                ret.Add(s.Substring(0, separatorIndex));
            }
            return ret;
        }
    }
}
