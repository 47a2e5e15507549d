/*
 * Imports a delimited text file into a table of string rows using an ImportTemplate, and records
 * which columns hold east, north, depth and time. It rebuilds a point list in centimetres from
 * those columns for drawing as a line strip. On save, only the table is written as JSON to the
 * save path. Serialize stores that path and the column indices, and on load it reads the JSON back
 * and rebuilds the points. ImportableBuilder lets the import framework create the template and the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using Newtonsoft.Json;

namespace NaviModel
{
    /// <summary>
    /// A track line with an attribute table (npd/ept files, ASCII import, merged tracks): every row
    /// is one point; ieast/inorth/idepth/itime are the columns holding its position and time (-1 for
    /// none). Kept under the AttributedLines folder, its table saved as JSON beside the project.
    /// </summary>
    public class DataLine : ENMSelectable, Importable
    {
        public class Table
        {
            /// <summary>
            /// Rows may be ragged: a row can be shorter than columns, and getColumn treats a
            /// missing cell as "".
            /// </summary>
            public string[] columns = new string[0];
            public List<string[]> rows = new List<string[]>();

            /// <summary>The column's cells; numeric when every filled cell is a number, so it can be interpolated.</summary>
            internal Qcolumn getColumn(int i)
            {
                // Any cell that fails to parse as a number, including an empty or missing one,
                // makes the whole column a string column. Example: ["1.5","2"] gives doubles;
                // ["1.5",""] gives strings. An empty table gives an empty numeric column.
                var cells = rows.Select(r => i < r.Length ? r[i] : "").ToList();
                var values = new List<double>(cells.Count);
                foreach (var c in cells)
                {
                    if (!double.TryParse(c, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                        return new Qstringcolumn(cells);
                    values.Add(d);
                }
                return new Qdoublecolumn(values);
            }
        }

        public string fn;
        /// <summary>
        /// These are 0-based indices into a row; -1 means the column is absent.
        /// </summary>
        public int ieast = -1, inorth = -1, idepth = -1, itime = -1;
        public Table table = new Table();

        /// <summary>The rows' positions in cm (rows without a readable position left out), rebuilt by update.</summary>
        private List<EVector3D> _points_cm = new List<EVector3D>();

        public static string s_GetTypeName() { return "DataLine"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        /// <summary>Rebuilds the drawn line from the position columns of the table.</summary>
        public void update()
        {
            var pts = new List<EVector3D>(table.rows.Count);
            foreach (var r in table.rows)
            {
                // A row is skipped when east or north is missing or not a number. Depth is
                // optional, because cell leaves z at 0 when it fails.
                if (!cell(r, ieast, out double e) || !cell(r, inorth, out double n))
                    continue;
                cell(r, idepth, out double z);
                // Values are read as metres and stored in cm. Example: ["100.5","200","x"] with
                // idepth 2 gives (10050, 20000, 0).
                pts.Add(new EVector3D(e * 100, n * 100, z * 100));
            }
            // The list is replaced whole rather than edited in place, so DrawGL always iterates a
            // complete list.
            _points_cm = pts;
        }

        /// <summary>The time column in seconds, one value per row: a number, or a time of day (hh:mm:ss).</summary>
        public List<double> getTimeList()
        {
            // There is exactly one entry per row, with NaN when the cell cannot be read and for
            // every row when itime is -1, so indices line up with table.rows. A plain number is
            // tried first: "12" gives 12 s, while "01:02:03" gives 3723 s.
            var v = new List<double>(table.rows.Count);
            foreach (var r in table.rows)
            {
                string s = itime >= 0 && itime < r.Length ? r[itime] : "";
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double t))
                    v.Add(t);
                else if (TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out TimeSpan ts))
                    v.Add(ts.TotalSeconds);
                else
                    v.Add(double.NaN);
            }
            return v;
        }

        private static bool cell(string[] r, int i, out double d)
        {
            d = 0;
            // d is 0 whenever this returns false, both from the index checks and from a failed
            // TryParse.
            return i >= 0 && i < r.Length && double.TryParse(r[i], NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }

        public void LoadFromTemplate(EImportTemplate itbase, string sFile)
        {
            var it = (ImportTemplate)itbase;
            // If the file cannot be opened, nothing is changed, not even fn or the name.
            StreamReader sr = EFile.readTextFile(sFile);
            if (sr == null) return;
            fn = sFile;
            EModel.Name = Path.GetFileName(sFile);

            string header = null;
            var rows = new List<string[]>();
            int line = 0;
            for (string s = sr.ReadLine(); s != null; s = sr.ReadLine())
            {
                line++;
                // SplitLine gives a leading empty item, so column n of the file is item n.
                string[] a = it.SplitLine(s);
                // Every header line replaces the last one, so only the final header line supplies
                // column names. With HeaderLines 0, header stays null.
                if (line <= it.HeaderLines) { header = s; continue; }
                rows.Add(a.Skip(1).ToArray());
            }
            sr.Close();

            // The column count comes from the widest data row, and header names past it are
            // dropped. Example: 3 columns with header "E,N" give E, N, COL3; an empty name also
            // falls back to COLn.
            int ncols = rows.Count > 0 ? rows.Max(r => r.Length) : 0;
            string[] names = header != null ? it.SplitLine(header).Skip(1).ToArray() : new string[0];
            table.columns = Enumerable.Range(0, ncols).Select(i => i < names.Length && names[i] != "" ? names[i] : "COL" + (i + 1)).ToArray();
            table.rows = rows;
            // The template's column numbers are 1-based, the table's indices 0-based.
            ieast = column(it.m_sE); inorth = column(it.m_sN); idepth = column(it.m_sD); itime = column(it.m_sT);
            update();
        }

        private static int column(string spec)
        {
            // "3" gives 2, while "", "0", "-1" or "x" give -1, meaning no such column.
            return int.TryParse(spec, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) && n > 0 ? n - 1 : -1;
        }

        public string GetFolderTypeName() { return null; }

        public override ENMSelectable getDefaultLocationInTree()
        {
            // New lines are placed under the attributed lines manager.
            return GlobalSingleton.DataModel.GetAttLinesManager(true);
        }

        protected override string GetSaveFolderName() { return ProjectTree.AttributedLinesManager.savefolder; }

        public override string GetFileExtension() { return ProjectTree.AttributedLinesManager.fileExtension; }

        public override void addToProject()
        {
            // The points are rebuilt before the line is attached and selected, so it draws at
            // once.
            update();
            GlobalSingleton.DataModel.GetAttLinesManager(true).AddChild(this);
            Select(this);
        }

        protected override bool DoFileSave(string absolutePath)
        {
            fn = absolutePath;
            // Only the table goes into this file. fn is moved to the save path so the next load
            // reads the file just written; the indices are kept by Serialize.
            File.WriteAllText(fn, JsonConvert.SerializeObject(table, Formatting.Indented));
            return true;
        }

        protected override string getFileOrFolderAssociated() { return fn; }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeFile(ref fn, "File", "");
            ser.SerializeInt(ref ieast, "East", -1);
            ser.SerializeInt(ref inorth, "North", -1);
            ser.SerializeInt(ref idepth, "Depth", -1);
            ser.SerializeInt(ref itime, "Time", -1);
            // On load, fn and the indices above are already read, so update sees them. A missing
            // or unreadable JSON file is only logged, and the table loaded so far is kept.
            if (ser.IsLoading())
            {
                try
                {
                    table = JsonConvert.DeserializeObject<Table>(File.ReadAllText(fn));
                    update();
                }
                catch (Exception e)
                {
                    GlobalSingleton.LogError("Error loading file " + fn + ": " + e.Message);
                }
            }
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            // A line strip needs at least two points, so fewer draw nothing.
            if (_points_cm.Count < 2) return;
            // Each vertex is sent relative to the camera target, both in cm.
            EVector3D target = Glp.Camera.TargetENZ_cm;
            eGl.BeginLineStrip();
            foreach (var p in _points_cm)
                eGl.glVertex(p - target);
            eGl.End();
        }

        public class ImportTemplate : EImportTemplate
        {
            /// <summary>
            /// These hold 1-based column numbers as text; column turns an empty or invalid value
            /// into -1.
            /// </summary>
            public string m_sE = "";
            public string m_sN = "";
            public string m_sD = "";
            public string m_sT = "";

            public ImportTemplate() : base((UnitScheme)null) { }

            [System.ComponentModel.Category("\tColumns"), System.ComponentModel.Description("Column number of the easting (m).")]
            public string Easting { get { return m_sE; } set { m_sE = value; } }
            [System.ComponentModel.Category("\tColumns"), System.ComponentModel.Description("Column number of the northing (m).")]
            public string Northing { get { return m_sN; } set { m_sN = value; } }
            [System.ComponentModel.Category("\tColumns"), System.ComponentModel.Description("Column number of the depth (m); empty for none.")]
            public string Depth { get { return m_sD; } set { m_sD = value; } }
            [System.ComponentModel.Category("\tColumns"), System.ComponentModel.Description("Column number of the time (s or hh:mm:ss); empty for none.")]
            public string Time { get { return m_sT; } set { m_sT = value; } }

            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                // These keys store the four column numbers in the template's saved form.
                ser.SerializeString(ref m_sE, "EastingColumn");
                ser.SerializeString(ref m_sN, "NorthingColumn");
                ser.SerializeString(ref m_sD, "DepthColumn");
                ser.SerializeString(ref m_sT, "TimeColumn");
            }

            public override void GetColumnNames(ColumnList cl)
            {
                // Each column number is passed to the column list with a short label for it.
                cl.Add(m_sE, "E");
                cl.Add(m_sN, "N");
                cl.Add(m_sD, "Depth");
                cl.Add(m_sT, "Time");
            }
        }

        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName() { return "Attributed Line"; }
            public override EImportTemplate CreateImportableTemplate() { return new ImportTemplate(); }
            public override Importable CreateImportableInstance() { return new DataLine(); }
        }
    }
}
