/*
 * Builds a text table in memory and writes it to a file. Each column gets a formatter chosen from
 * its unit code: "$XY", "$KP" and "$Z" take their unit name and scale from a UnitScheme, and "$LL"
 * is degrees with 8 decimals. Any other non-empty unit is printed with 2 decimals, and an empty
 * unit falls back to plain ToString. The header row, with units in brackets, is added at
 * construction. The addrow calls then append formatted string rows, and getAllLines or write lays
 * out all rows as padded columns joined by separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Alvetro.Utils {
    public class CsvWriter {
        public string separator = ";  ";

        private UnitScheme us;
        private List<string[]> rows = new List<string[]>();
        private List<IFormater> formaters = new List<IFormater>();
        
        /// <summary>
        /// Each entry is "name|unit"; with no '|' or with more than one, the unit is empty and the
        /// column gets the plain formatter.
        /// </summary>
        public CsvWriter(string[] columns_name_unit, UnitScheme us = null)
        {
            var names = new List<string>();
            var units = new List<string>();
            foreach (var nameUnit in columns_name_unit) {
                var nu = nameUnit.Split('|');
                names.Add(nu[0]);
                units.Add(nu.Length == 2 ? nu[1] : "");
            }
            init(names, units, us);
        }

        /// <summary>
        /// Both lists are comma-separated. The header loop indexes the formatters by name position,
        /// so fewer units than names throws.
        /// </summary>
        public CsvWriter(string columnNames, string units, UnitScheme us = null) {
            init(columnNames.Split(','), units.Split(','), us);
        }

        private void init(IList<string> names, IList<string> units, UnitScheme us) {
            // The scheme is set before the formatters are built because the $ units read their
            // names and scales from it; null means the metric scheme.
            this.us = us ?? UnitScheme.createMetricScheme();
            formaters = getFormaters(units);
            addHeader(names, formaters);
        }

        public IFormater getFormater(int col) {
            return formaters[col];
        }
        private void addHeader(IList<string> names, List<IFormater> formaters) {
            List<string> cols = new List<string>();
            for (int i = 0; i < names.Count; i++) {
                string name = EUtil.replaceTagsInString(names[i], us);
                string unit = formaters[i].getUnit();
                if (!String.IsNullOrEmpty(unit))
                    name += " [" + unit + "]";
                cols.Add(name);
            }
            rows.Add(cols.ToArray());
        }

        private List<IFormater> getFormaters(IList<string> units) {
            List<IFormater> ifs = new List<IFormater>();
            foreach (string unit in units) {
                IFormater f = getFormater(unit);
                ifs.Add(f);
            }
            return ifs;
        }

        private class doubleFormater : IFormater {
            public string unit;
            private string ff;
            public double scale;
            public doubleFormater(string unit, double scale, int decimals) {
                this.unit = unit;
                this.scale = scale;
                ff = "F" + decimals;
            }
            /// <summary>
            /// Values equal to 1e300 or to int.MinValue count as missing and print "NA". Other
            /// doubles are multiplied by scale and printed with the set decimals in invariant
            /// culture, so 1.0 at scale 1 with 2 decimals gives "1.00".
            /// </summary>
            public string format(object k) {
                if (k is double) {
                    double d = (double)k;
                    if (d == 1e300) return "NA";
                    if (d == (double)int.MinValue) return "NA";
                    return (d * scale).ToString(ff, CultureInfo.InvariantCulture);
                }
                return k.ToString();
            }
            public string getUnit() { return unit; }
            public void setDecimals(int decimals) {
                ff = "F" + decimals;
            }
        }

        private class toStringFormater : IFormater {
            public int numdecimals = -1;
            string ff;
            /// <summary>
            /// Until setDecimals is called, doubles use the default invariant format, so 2.5 stays
            /// "2.5".
            /// </summary>
            public string format(object k) {
                if (k is double) {
                    double d = (double) k;
                    if (ff != null)
                        return d.ToString(ff, CultureInfo.InvariantCulture);
                    return d.ToString(CultureInfo.InvariantCulture);
                }
                return k.ToString();
            }
            public string getUnit() { return ""; }
            public void setDecimals(int decimals) {
                ff = "F" + decimals;
            }
        }
        
        /// <summary>
        /// Always produces one cell per formatter. Missing trailing values become NaN, which prints
        /// as "NaN" rather than "NA".
        /// </summary>
        public void addrow(double[] row) {
            string[] cols = new string[formaters.Count];
            for (int i = 0; i < cols.Length; i++)
                cols[i] = formaters[i].format(getval(row, i));
            rows.Add(cols);
        }

        /// <summary>
        /// Columns beyond the formatter list use a default formatter. A null value becomes "NA".
        /// </summary>
        public void addrow(object[] row) {
            toStringFormater tsf = new toStringFormater();
            string[] cols = new string[row.Length];
            for (int i = 0; i < cols.Length; i++) {
                IFormater f = i < formaters.Count ? formaters[i] : tsf;
                cols[i] = row[i] == null ? "NA" : f.format(row[i]);
            }
            rows.Add(cols);
        }

        /// <summary>
        /// Fills its cells left to right through add. cols is the same array already stored in the
        /// table, so values added later still appear in the output. Cells never added stay null,
        /// and adding more values than there are columns throws.
        /// </summary>
        public class row {
            public string[] cols;
            int i = 0;
            List<IFormater> formaters;
            public row(List<IFormater> formaters) {
                this.formaters = formaters;
                cols = new string[formaters.Count];                
            }
            
            public void add(object d) {
                cols[i] = d == null ? "NA" : formaters[i].format(d);
                ++i;
            }
        }

        /// <summary>
        /// The row enters the table before any value is added, so rows keep the order in which
        /// addrow was called.
        /// </summary>
        public row addrow() {
            row r = new row(formaters);
            rows.Add(r.cols);
            return r;
        }

        private double getval(double[] row, int i) {
            if (row == null || i >= row.Length)
                return Double.NaN;
            return row[i];
        }
        private object getval(object[] row, int i) {
            if (row == null || i >= row.Length)
                return "NA";
            return row[i];
        }
        /// <summary>
        /// In the usft test, 1.0 prints as "3.28" under $XY with 2 decimals and as "32.808" under
        /// $KP with 3, so each $ unit carries its own scale.
        /// </summary>
        private IFormater getFormater(string unit) {
            if (unit == "$XY") {
                return new doubleFormater(us.GetXYUnitShortName(), us.GetXYUnitScale(), 2);
            } else if (unit == "$KP") {
                return new doubleFormater(us.GetKPUnitShortName(), us.GetKPUnitScale(), 3);
            } else if (unit == "$Z") {
                return new doubleFormater(us.GetZUnitShortName(), us.GetZUnitScale(), 2);
            } else if (unit == "$LL") {
                return new doubleFormater("deg", 1, 8);
            } else if (unit.Length > 0) {
                return new doubleFormater(unit, 1, 2);
            }
            return new toStringFormater();
        }

        public interface IFormater {
            string format(object val);
            string getUnit();
            void setDecimals(int n);
        }

        /// <summary>
        /// Retries the file write until it succeeds or the message box returns 1. The ready message
        /// is shown only after a successful write.
        /// </summary>
        public void write(string fn, string task) {
            List<string> lines = getAllLines();
            while (true) {
                try {
                    File.WriteAllLines(fn, lines);
                } catch (Exception ex) {
                    if (EMessageBox.Show(fn + "\n\n" + ex.Message, "Saving",
                        "Retry|Cancel", MessageIcon.error, null) == 1)
                        return;
                    continue;
                }
                break;
            }
            EUtil.showFileReadyMessage(fn, task, true, false);
        }

        public List<string> getAllLines() {
            // The quick tests show each column padded on the left to its widest cell, so "1.00"
            // under "A [deg]" becomes "   1.00".
            return EUtil.formatTable(rows, i => 2, separator);
        }
    }

    /// <summary>
    /// Self-checks for the header text, the unit scaling and the column padding; each returns true
    /// when the produced lines match.
    /// </summary>
    public class CsvWriterQuickTest {
        public static bool aa() {
            CsvWriter cw = new CsvWriter("A,B,C", "deg,deg,deg", new UnitScheme()) { separator = "," };
            var r = cw.addrow();
            r.add(1.0);
            r.add(2.0);
            r.add(3.0);
            var l = cw.getAllLines();
            return
                l.Count == 2
                && l[0] == "A [deg],B [deg],C [deg]"
                && l[1] == "   1.00,   2.00,   3.00";
        }
        public static bool bb() {
            CsvWriter cw = new CsvWriter("A,B", "$XY,$KP", UnitScheme.createUsftScheme()) { separator = "," };
            var r = cw.addrow();
            r.add(1.0);
            r.add(1.0);
            var l = cw.getAllLines();
            return
                l.Count == 2
                && l[0] == "A [usft],B [STA]"
                && l[1] == "    3.28, 32.808";
        }
    }
}
