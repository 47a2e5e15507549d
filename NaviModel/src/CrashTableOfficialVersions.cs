/*
 * Counts crash reports for each crash identifier across a fixed list of released versions and logs
 * the result as a semicolon-separated text table. Report file names from the reports folder and
 * its old subfolder are matched by substring against each version's revision marker. For each
 * match, a library parser extracts the stack-trace field, which becomes the row key, and the
 * revision becomes the column. Table keeps rows keyed by that id, and each Row maps a column to a
 * count stored as text. Rows are flattened in installer order, sorted by their counts, and printed
 * after a header of version names.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static NaviModel.ENMSelectable;

namespace NaviModel
{
    class CrashTableOfficialVersions
    {
        public static void s_onCrashTable(ENMSelectable.logWindowParams param)
        {
            string crashdir = @"\\crashserver.example\crashreports";
            // If the share cannot be reached, the method returns without logging anything.
            if (!Directory.Exists(crashdir)) return;

            createOfficialVersionsCrashStatisticsTable(crashdir);
        }

        static void createOfficialVersionsCrashStatisticsTable(string crashdir )
        {
            string[] reportFiles = Directory.GetFiles(crashdir + @"\reports");
            string[] oldReportFiles = Directory.GetFiles(crashdir + @"\reports\old");

            List<string> reports = new List<string>();
            reports.AddRange(reportFiles);
            reports.AddRange(oldReportFiles);

            // The order of this array sets both the column order and the sort priority. The names
            // and svnrevs lists are taken from it in the same order, so header labels line up with
            // the counted columns.
            var installers = new installerinstance[] {
                new installerinstance( "4.2", ".50465" ),
                new installerinstance( "4.1.7", ".49554" ),
                new installerinstance( "4.1.6", ".48527" ),
                new installerinstance( "4.1.5", ".48293" ),
                new installerinstance( "4.1.4", ".47356" ),
                new installerinstance( "4.1.3", ".46287" ),
                new installerinstance( "4.1.2", ".45918" ),
                new installerinstance( "4.1.1", ".45421" )
            };
            List<string> names = installers.Select((k) => k.name).ToList();
            List<string> svnrevs = installers.Select((k) => k.svnrev).ToList();

            Table svnReportCounter = new Table();

            for (int i = 0; i < reports.Count; i++)
            {
                string r = reports[i];
                foreach(var svnrev in svnrevs)
                {
                    // This is a plain substring match, so a file name containing two markers is
                    // counted in both columns.
                    if ( r.Contains(svnrev))
                    {
                        string appName = null, applVer = null, stackTrace = null, user = null;
                        // Only the stack-trace field is used, and it serves as the row id.
                        Alvetro.Utils.CrashUtil.getCrashInfoFromFileName(r, ref appName, ref applVer, ref stackTrace, ref user);

                        svnReportCounter.increment(stackTrace, svnrev);
                    }
                }
            }
            List<List<string>> rows = svnReportCounter.getRows(svnrevs);
            // Sorts rows so the largest counts come first, giving priority to the first version
            // column.
            rows.Sort(rowcomparer);

            List<string> header = new List<string>(names);
            // The id column is prepended so the header has the same width as each data row.
            header.Insert( 0, "crashid" );
            printRow( header );
            foreach ( var row in rows )
            {
                printRow(row);
            }

        }
        /// <summary>
        /// Skips index 0, which holds the row id, and compares each count column in descending
        /// order. Empty or non-numeric cells count as 0. For example, [id,"3",""] against
        /// [id,"3","5"] ties on the first column, then 0 against 5 puts the second row first.
        /// </summary>
        static int rowcomparer( List<string> x, List<string> y )
        {
            for ( int i = 1; i < x.Count; i++ )
            {
                int countX = 0;
                int countY = 0;
                int.TryParse(x[i], out countX );
                int.TryParse(y[i], out countY );
                int c = countY.CompareTo(countX);
                if (c != 0) return c;
            }
            return 0;
        }

        static void printRow( List<string> row )
        {
            StringBuilder rowtext = new StringBuilder();
            foreach ( var s in row )
            {
                if (rowtext.Length > 0) rowtext.Append(';');
                // Each cell is passed to RightAlign with width 12. The separator is added only
                // between cells.
                rowtext.Append(EUtil.RightAlign(12, s));

            }
            GlobalSingleton.LogMessage(rowtext.ToString());
        }

        /// <summary>
        /// Pairs a version label with the revision text searched for in report file names. The
        /// leading dot is part of that search text.
        /// </summary>
        class installerinstance
        {
            public string name;
            public string svnrev;
            public installerinstance(string name, string svnrev) {
                this.name = name;
                this.svnrev = svnrev;
            }

        }


        class Row
        {
            internal void insert ( string col, string val ) {
                vals[col] = val;
            }

            /// <summary>
            /// A missing column starts at "1", and an existing number is increased by one, so "4"
            /// becomes "5". A value that is not an integer, for example one set through insert, is
            /// left unchanged.
            /// </summary>
            internal void increment( string col )
            {
                string v;
                if (!vals.TryGetValue(col, out v)) {
                    vals[col] = "1";
                } else {
                    int n = 0;
                    if ( int.TryParse( v, out n ) ) {
                        vals[col] = "" + (n + 1);
                    }
                }
            }

            internal string getCell( string col ) {
                string val;
                if ( vals.TryGetValue(col, out val)) {
                    return val;
                } else {
                    return "";
                }
            }

            /// <summary>
            /// Maps a column name to its cell text.
            /// </summary>
            Dictionary<string, string> vals = new Dictionary<string, string>();
        }

        class Table
        {
            internal void insert( string row, string col, string val ) {
                getrow(row).insert( col, val );
            }

            internal void increment(string row, string col)
            {
                getrow(row).increment( col  );
            }
            /// <summary>
            /// Creates rows on first use, so insert and increment work for any new row name.
            /// </summary>
            private Row getrow( string name )
            {

                Row Row;
                if (!rows.TryGetValue( name, out Row )) {
                    Row = new Row();
                    rows[name] = Row;
                }
                return Row;
            }

            /// <summary>
            /// A missing row or column returns "". Rows only hold columns for revisions that had
            /// matches, so those cells print blank.
            /// </summary>
            internal string getCell(string row, string col)
            {
                Row Row;
                if (!rows.TryGetValue(row, out Row))
                {
                    return "";
                }
                else
                {
                    return Row.getCell(col);
                }
            }

            Dictionary<string, Row> rows = new Dictionary<string, Row>( );

            /// <summary>
            /// Row order here follows dictionary enumeration. The caller's sort sets the final
            /// order, and List.Sort does not keep ties in any fixed order.
            /// </summary>
            public List<List<string>> getRows( List<string> svnrevs )
            {
                var res = new List<List<string>>();
                var rowids = rows.Keys.ToList();
                foreach ( string rowid in rowids) {
                    List<string> text = new List<string>();
                    text.Add( rowid );

                    foreach ( string svnrev in svnrevs ) {
                        string rowvalue = getCell( rowid, svnrev );
                        text.Add( rowvalue );
                    }

                    res.Add( text );
                }
                return res;
            }
        }
    }

}
