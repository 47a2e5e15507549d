/*
 * Turns a KP into one row of a CSV table and publishes that row's values as live data. On each
 * timer tick it parses the CSV again when the file path is reported dirty. It takes the KP from
 * the cursor object's position through the KP provider, or from the linked KP value when there is
 * no provider or cursor. It then finds the row covering that KP and, only when the matched row
 * changes, sends every column except the first under the "Line Attribute" group. The nested
 * Library holds the parsed table, sorted by its first column.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Runline;

namespace NaviModel
{
    /// <summary>
    /// This object reads the KP2 csv file, define an object link to be used as cursor to search during runline
    /// Once id find something, it push the find key to the live data.
    /// </summary>
    public class KP2LiveData : ENMSelectable
    {
        public static string s_GetTypeName()
        {
            return "KP2LiveData";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Creates a new instance and adds it as a child of the data model's live data manager.
        /// </summary>
        public static void s_onkp2livedata(ENMSelectable.logWindowParams parameters)
        {
            KP2LiveData k=new KP2LiveData();
            GlobalSingleton.DataModel.GetLiveDataManager(true).AddChild(k, true);
        }

        class Library
        {
            /// <summary>
            /// The delimiter is whichever of ',' and ';' splits the header into more pieces, with
            /// ties going to ';'. For example, "KP;Depth;Width" gives 1 piece by comma and 3 by
            /// semicolon. Rows whose column count differs from the header are dropped, and only the
            /// first such row is logged. Any exception returns an empty Library.
            /// </summary>
            internal static Library fromCsv(string csvfile)
            {
                string errorMessage = null;
                try
                {
                    var f = new System.IO.StreamReader(csvfile);
                    Library lib = new Library();
                    string head = f.ReadLine();
                    int headCols = head.Split(',').Length;
                    int headCols2 = head.Split(';').Length;
                    var delimiter = headCols > headCols2 ? ',' : ';';

                    lib.cols = head.Split(delimiter);

                    long line = 1;
                    while (true)
                    {
                        line++;
                        string r = f.ReadLine();
                        if (r == null)
                        {
                            break;
                        }
                        else
                        {
                            var record = new Record();
                            var tt = r.Split(delimiter);
                            if (tt.Length != lib.cols.Length)
                            {
                                if (errorMessage == null)
                                {
                                    errorMessage = "Error line " + line + ". This record does not contain " + lib.cols.Length + " columns as expected.";
                                }
                                continue;
                            }
                            record.cols =new double[ tt.Length];
                            for (int i = 0; i < record.cols.Length; i++)
                            {
                                var c = tt[i];
                                Double v;
                                // Parsing uses the invariant culture, so '.' is the decimal mark;
                                // a cell that fails to parse is stored as 0.
                                Double.TryParse(c, NumberStyles.Any, CultureInfo.InvariantCulture, out v);
                                record.cols[i] = v;
                            }
                            lib.rows.Add(record);
                        }

                    }
                    f.Close();
                    if (errorMessage != null)
                    {
                        GlobalSingleton.LogError(errorMessage);
                    }
                    // Sorting by the first column is what the binary search in getRecord relies
                    // on.
                    lib.rows = lib.rows.OrderBy(x => x.kp).ToList();
                    return lib;
                }
                catch (Exception)
                {

                }
                return new Library();
            }

            /// <summary>
            /// Returns the last row whose KP does not exceed the requested KP. With rows at 0, 10
            /// and 20, a request for 15 stops at row 20 and returns row 10. A request for 25 finds
            /// no greater row and returns row 20. Returns null for an empty table.
            /// </summary>
            internal Record getRecord(double kp)
            {
                if (rows.Count == 0)
                {
                    return null;
                }
                //run a quick binary search. when read from file this lib is sorted for kp.

                var ret = rows.BinarySearchForNearestIndex(kp, q => q.kp, false);

                // Stepping back two rows lets the forward scan begin before the target row. The
                // clamp to 1 keeps rows[i - 1] a valid index.
                ret -= 2;
                if (ret < 1) ret = 1;
                for (int i = ret; i < rows.Count; i++)
                {
                    if (rows[i].kp > kp)
                    {
                        return rows[i - 1];
                    }
                }

                // Reached when kp is at or beyond the last row's kp, which gives the last row, or
                // below every row, which falls back to the first row.
                if (kp >= rows[rows.Count - 1].kp) return rows[rows.Count - 1];
                return rows[0];

            }

            public string[] cols = new string[0];
            public List<Record> rows = new List<Record>();
            
            public class Record
            {
                public double[] cols;
                /// <summary>
                /// The KP is always the first column of a record.
                /// </summary>
                public double kp{get{return cols[0];}}
            }

           
        }

        /// <summary>
        /// Starts empty, so getRecord returns null and nothing is published until a CSV has loaded.
        /// </summary>
        private Library lib = new Library();
        private string csvfile;

        public override bool OnTimer(int ticks)
        {
            // Reloading is gated on the dirty check over csvfile, so the file is not parsed again
            // on every tick.
            var dc2 = DirtyCheck.begin(this, "gg").add(csvfile);
            if (dc2.isDirty())
            {
                lib=Library.fromCsv(csvfile);
            }
            var rl = GlobalSingleton.DataModel.GetKpProvider(null);
            var target = cursor.Target;
            double kp = 0;
            if (rl != null && target != null)
            {
                EVector3D pos = target.GetCenterPositionENZ_cm();

                // The centre position is in centimetres; multiplying by 0.01 converts it to metres
                // before the KP lookup.
                kp = rl.PositionToKp(pos* 0.01);
            }
            else
            {
                // Without a provider or a cursor target, the linked KP is used; if it has no
                // value, the tick ends without publishing anything.
                if (m_kp.HasValue)
                {
                    kp = m_kp.val;
                }
                else
                {
                    return false;
                }
            }
            var record = lib.getRecord(kp);

            if (record != null)
            {
                // A separate dirty check keyed on the matched row's KP means values are pushed
                // only when the lookup moves to a different row.
                var dc = DirtyCheck.begin(this, "frtvf").add(record.kp);
                if (dc.isDirty())
                {
                    //dump the collection to live data server
                    for (int i = 1; i < lib.cols.Length; i++) {
                        string col = lib.cols[i];
                        double v = record.cols[i];

                        GlobalSingleton.LiveDataHandler.AddData(this, v, col, "Line Attribute");
                    }
                    

                }
            }

            return false;
        }

        
        protected override string getFileOrFolderAssociated()
        {
            return csvfile;
        }

        NMReference<E3DLink> cursor = new NMReference<E3DLink>();
        protected LinkedDouble m_kp = new LinkedDouble();
        

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            
            dgc.addFile("CSV file", "csvfile", ".csv", "CSV Files(*.csv)|*.csv","CSV file with runline attributes. First line must contain columns names. First row must contain "+GlobalUnitScheme.GetKPUnitShortName()+".");
            dgc.addReference("Cursor object", cursor, "", null);
            dgc.addDoubleLiveDataLinked("KP", m_kp,"","KP value, in case you do not have a cursor object");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(cursor,"CursorObject");
            // The chosen CSV is copied into the project as a shared file.
            ser.SerializeFileAndCopyToProject(ref csvfile, "CsvFile", NMExtensions.FileUse.Shared);
            ser.LinkedDouble(m_kp, "kp",0);
        }
    }
}
