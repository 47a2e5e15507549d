/*
 * Parses the text of a simple SQL dump into in-memory tables of string values. readTableDef takes
 * column names from CREATE TABLE blocks, readData pulls rows out of INSERT statements with a
 * regular expression, and getTableData returns the rows of a named table. Both readers share one
 * dictionary keyed by table name, so either call may create a table first. Column names come only
 * from readTableDef, and each SQLRow finds a column by name through its owning table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace Alvetro.MGeodesy.Definitions
{
    public class SimpleSQLReader
    {
        Dictionary<string, SQLTable> data = new Dictionary<string, SQLTable>();

        public SimpleSQLReader()
        {
        }


        /// <summary>
        /// Works line by line and skips lines shorter than four characters. The table name is the
        /// third space-separated word, so "CREATE TABLE Units (" gives "Units". Each later line is
        /// one column definition until a line ending with ");", which closes the table and is not
        /// itself a column. Reading the same table twice appends its columns again.
        /// </summary>
        public void readTableDef(string txt)
        {
            string currentTable=null;
            List<string> pars = new List<string>();
            foreach (string line in txt.Split(new char[] { '\r', '\n' }))
            {
                if (line.Length >= 4)
                {
                    if (line.StartsWith("CREATE TABLE "))
                    {
                        string[] words = line.Split(new char[] { ' ' });
                        currentTable = words[2];
                    }
                    else if (currentTable != null)
                    {
                        if (line.EndsWith(");"))
                        {
                            SQLTable table;
                            if (!data.TryGetValue(currentTable, out table))
                            {
                                table = new SQLTable();
                                data.Add(currentTable, table);
                            }
                            table.setNames(pars);
                                currentTable = null;
                            pars = new List<string>();
                        }
                        else
                            pars.Add(line);
                    }
                }
            }
        }

        public void readData(string txt)
        {
            // Only CRLF pairs are removed, so a statement split across CRLF lines joins into one
            // string, while a lone '\n' stays.
            txt = txt.Replace("\r\n", "");

            // Group 1 is the table name and group 2 is the first value, which must be an integer.
            // Group 3 repeats once for each later value and includes its leading comma. A quoted
            // value may contain doubled quotes.
            Regex regex = new Regex("INSERT INTO *([^ ]+) *VALUES *\\( *([0-9]+)(, *(([^,;']+)|('[^']*'('[^']*')*)))+ *\\);");
            Match m = null;
            List<string> pars = new List<string>();
            while (true)
            {
                if (m == null)
                    m = regex.Match(txt);
                else m = m.NextMatch();
                if (!m.Success)
                    break;
                SQLTable table;
                if (!data.TryGetValue(m.Groups[1].Value, out table))
                {
                    table = new SQLTable();
                    data.Add(m.Groups[1].Value, table);
                }
                pars.Add(m.Groups[2].Value);
                for (int i=0; i < m.Groups[3].Captures.Count; i++)
                    pars.Add(unquoteValue(m.Groups[3].Captures[i].Value).Replace('¶','\n'));
                table.addRow(pars);
                pars = new List<string>();
            }
        }
 
        /// <summary>
        /// Drops the leading comma and spaces, then unquotes: ", 'it''s'" gives "it's", and ", 12.5
        /// " gives "12.5".
        /// </summary>
        private static string unquoteValue(string v)
        {
            v = v.Substring(1).TrimStart(' ');
            if (v.StartsWith("'"))
                return v.Substring(1, v.Length - 2).Replace("''", "'");
            return v.Trim(' ');
        }

        /// <summary>
        /// Returns null for an unknown table name. Otherwise it returns the table's own row list,
        /// not a copy.
        /// </summary>
        public List<SQLRow> getTableData(string p)
        {
            SQLTable data;
            if (this.data.TryGetValue(p, out data))
                return data.data;
            return null;
        }

        public class SQLRow
        {
            public SQLTable table;
            List<string> pars;
            public SQLRow(List<string> pars)
            {
                this.pars = pars;
            }
            internal int getColumn_int(int idx)
            {
                int val=0;
                // Int32.TryParse here uses the current culture, and any text that fails to parse
                // reads as 0.
                if (Int32.TryParse(pars[idx], out val))
                    return val;
                return 0;
            }
            internal string getColumn_string(int idx)
            {
                string s = pars[idx];
                // Only the exact unquoted text "Null" maps to null.
                if (s == "Null")
                    return null;
                return s;
            }
            internal double getColumn_double(int idx)
            {
                double val = 0;
                if (double.TryParse(pars[idx], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out val))
                    return val;
                return 0;
            }
            /// <summary>
            /// The name match is case-sensitive, and an unknown name gives index 0, so it reads the
            /// first column.
            /// </summary>
            public int getIdx(string s)
            {
                int idx =0;
                foreach (string col in table.columns)
                {
                    if (col == s)
                        return idx;
                    idx++;
                }
                return 0;
            }
            internal int getColumn_int(string par)
            {
                return getColumn_int(getIdx(par));
            }
            internal string getColumn_string(string par)
            {
                return getColumn_string(getIdx(par));
            }
        }
        public class SQLTable
        {
            internal void setNames(List<string> pars)
            {
                foreach (string par in pars)
                {
                    // The column name is the text before the first space of the definition line.
                    string[] words = par.Split(new char[] { ' '});
                    columns.Add(words[0]);
                }
            }

            internal void addRow(List<string> pars)
            {
                SQLRow row = new SQLRow(pars);
                // Setting the back-reference lets getIdx resolve column names against this table.
                row.table = this;
                data.Add(row);
            }

            public List<SQLRow> data = new List<SQLRow>();
            public List<string> columns = new List<string>();
        }
    }
}
