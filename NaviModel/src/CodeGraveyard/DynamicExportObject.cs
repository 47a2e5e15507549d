/*
 * Holds numeric values read from a delimited text file, keyed by a position (KP) column and
 * grouped by named types, and returns a type's value at any position through
 * Geometry.PointAlongLine. An ImportTemplate names the KP column and a list of name/column pairs.
 * LoadFromTemplate reads the file with that template and fills m_vDataList, a map from position to
 * (name, value) pairs, collecting lines that fail to parse into the template's result. GetData
 * builds a position-sorted series per type on first use and caches it in vRequests, which is why
 * every reload clears that cache. Serialize stores only the template, and Notify re-reads the file
 * after a project loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel.CodeGraveyard
{
    public class DynamicExportObject : ETopping
    {
        public static string s_GetTypeName()
        {
            return "DynamicExportObject";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override string GetLabel()
        {
            return "Dynamic Export Object";
        }

        /// <summary>
        /// Per-type cache of (position, value) pairs sorted by position, filled lazily by
        /// CreateRequestEntry.
        /// </summary>
        Dictionary<string, List<KeyValuePair<double, double>>> vRequests = new Dictionary<string, List<KeyValuePair<double, double>>>();
        public List<string> GetUserTypes()
        {
            // Before any file is loaded this returns an empty list; afterwards it returns each
            // type name once, across all positions.
            if (m_vDataList == null)
                return new List<string>();
            return m_vDataList.SelectMany(x => x.Value).Select(y => y.Key).Distinct().ToList();
        }

        public double GetData(string sType, double dKP)
        {
            if (!vRequests.ContainsKey(sType))
                CreateRequestEntry(sType);
            // The values and positions go to PointAlongLine as two parallel lists, already ordered
            // by position by CreateRequestEntry.
            var v1 = vRequests[sType].Select(x => x.Value).ToList();
            var v2 = vRequests[sType].Select(x => x.Key).ToList();

             return Geometry.PointAlongLine(v1, v2, dKP);
        }

        private void CreateRequestEntry(string sType)
        {
            List<KeyValuePair<double, double>> v1 = new List<KeyValuePair<double, double>>();
            // A type that never occurs produces an empty series, which is still cached.
            foreach (double pos in m_vDataList.Keys)
            {
                foreach (var kv in m_vDataList[pos])
                {
                    if (kv.Key == sType)
                        v1.Add(new KeyValuePair<double, double>(pos, kv.Value));
                }
            }
            // vRequests.Add would throw on a duplicate key; it is reached only from GetData after
            // the key was found absent.
            vRequests.Add(sType, v1.OrderBy(x => x.Key).ToList());
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Types");
            List<string> vNames = new List<string>();
            if (m_vDataList == null)
                return;
            foreach (var v in m_vDataList)
            {
                vNames.AddRange(v.Value.Select(x => x.Key));
            }
            vNames = vNames.Distinct().ToList();
            Dictionary<string, int> viOccurenced = new Dictionary<string, int>();
            // Counts positions, not values: with position 0 holding A and B and position 5 holding
            // A twice, A shows 2 entries and B shows 1.
            foreach (double pos in m_vDataList.Keys)
            {
                for (int i = 0; i < vNames.Count; i++)
                {
                    if (m_vDataList[pos].Any(x => x.Key == vNames[i]))
                    {
                        if (!viOccurenced.ContainsKey(vNames[i]))
                            viOccurenced.Add(vNames[i], 0);
                        viOccurenced[vNames[i]]++;
                    }
                }
            }
            if (m_vDataList.Keys.Count == 0)
                return;
            // Only the types present at the first position in the dictionary are listed, sorted by
            // name; a type missing there has no row.
            foreach (var x in m_vDataList[m_vDataList.Keys.First()].OrderBy(x => x.Key))
            {
                dgc.add(x.Key, viOccurenced[x.Key].ToString() + " entries").setReadOnly(true);
            }
        }

        /// <summary>
        /// Stays null until the first LoadFromTemplate. A position repeated in the file appends to
        /// the same list, so one type can hold several values at one position.
        /// </summary>
        Dictionary<double, List<KeyValuePair<string, double>>> m_vDataList { get; set; }

        public class ImportTemplate : EImportTemplate
        {
            [DisplayName("KP")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("KP Column")]
            public string KP
            {
                get
                {
                    return m_sKP;
                }
                set
                {
                    m_sKP = value;
                }
            }

            [DisplayName("Object List")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("Object Column")]
            public List<ImportObject> ObjectList
            {
                get
                {
                    return m_list;
                }
                set
                {
                    m_list = value;
                }
            }

            public ImportTemplate() : base(null) { }

            [DisplayName("Import Object")]
            [System.Diagnostics.DebuggerDisplay("ImportObject ( {Column} : {Name} )")]
            public class ImportObject : ESerializable
            {
                public string name;
                public string column;
                public string Name { get { return name; } set { name = value; } }
                public string Column { get { return column; } set { column = value; } }
                public void Serialize(ESerializer ser)
                {
                    ser.SerializeString(ref name, "Name", "");
                    ser.SerializeString(ref column, "Column", "");
                }

                public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
                {
                }

                public string GetTypeName()
                {
                    return "ImportObject";
                }
            }

            public string m_sKP = "";
            public List<ImportObject> m_list = new List<ImportObject>();
            /// <summary>
            /// The KP column is registered first under the label "KP", followed by each object
            /// column under its own name.
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sKP, "KP");
                foreach (var x in ObjectList)
                {
                    cl.Add(x.column, x.name);
                }
            }

            public override void Serialize(ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sKP, "KP", "");
                if (ser.IsSaving())
                {
                    // Each object is stored as one "name:column" string; on loading it is split at
                    // ':' and the first two parts are used, so "Depth:C3" gives Name Depth and
                    // Column C3.
                    var vSave = m_list.Select(x => x.name + ":" + x.column).ToList();
                    ser.SerializeStringList(ref vSave, "ObjectList");
                }
                if (ser.IsLoading())
                {
                    List<string> vLoad = new List<string>();
                    ser.SerializeStringList(ref vLoad, "ObjectList");
                    // Clearing first makes loading replace the list rather than append to it.
                    m_list.Clear();
                    foreach (var v in vLoad)
                    {
                        var s = v.Split(':');
                        m_list.Add(new ImportObject() { Name = s[0], Column = s[1] });
                    }
                }
            }
        }
        private ImportTemplate template;

        public override void Notify(NotificationType nEvent, object o)
        {
            // Only the template and file path are serialized, not the parsed values, so the data
            // is rebuilt from the file once the new project is loaded.
            if (nEvent == NotificationType.OnNewProjectLoaded)
                if (template != null)
                    LoadFromTemplate(template, selFileInfo.filepath);
            base.Notify(nEvent, o);
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            if (ser.IsSaving())
            {
                if (template != null)
                    template.Serialize(ser);
            }
            else
            {
                // A loaded template is kept only if it lists at least one object. It gets a fresh
                // ImportResult because LoadFromTemplate writes its error text and code into that
                // result.
                var t = new ImportTemplate();
                t.Serialize(ser);
                if (t.m_list.Count > 0)
                {
                    t.result = new ImportResult();
                    template = t;
                }
            }
        }


        /// <summary>
        /// it must be an ImportTemplate or the cast throws. Existing m_vDataList entries are kept,
        /// so reading the same file twice doubles the values at each position, while vRequests is
        /// cleared so that GetData rebuilds its series.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            template = (ImportTemplate)it;
            selFileInfo.filepath = sFile;
            if (m_vDataList == null)
                m_vDataList = new Dictionary<double, List<KeyValuePair<string, double>>>();
            vRequests.Clear();
            StreamReader sr = new StreamReader(sFile);
            int lineNumber = 0;
            string unimportLines = "The following lines could not be passed:\n";
            bool correctFormat = true;
            while (true)
            {
                string line = sr.ReadLine();
                lineNumber++;

                // lineNumber is raised before this check, so with HeaderLines set to 2 the file's
                // first two lines are skipped.
                if (lineNumber <= it.HeaderLines) //skip header
                    continue;
                if (line == null)
                    break;

                var items = template.SplitLine(line);
                bool ok = true;
                double pos;
                // The &= keeps parsing every column, but a single failed column rejects the whole
                // line.
                ok &= template.ParseDouble(items, template.m_sKP, out pos);
                List<KeyValuePair<string, double>> vObjs = new List<KeyValuePair<string, double>>(template.m_list.Count);
                foreach (var A in template.m_list)
                {
                    double d;
                    ok &= template.ParseDouble(items, A.column, out d);
                    vObjs.Add(new KeyValuePair<string, double>(A.Name, d));
                }
                if (ok)
                {
                    if (!m_vDataList.ContainsKey(pos))
                        m_vDataList.Add(pos, new List<KeyValuePair<string, double>>());
                    foreach (var x in vObjs)
                    {
                        m_vDataList[pos].Add(x);
                    }
                }
                else
                {
                    // The first bad line replaces the error message with the heading text; every
                    // bad line is then appended as it was read.
                    if (correctFormat)
                    {
                        correctFormat = false;
                        it.result.errorMessage = unimportLines;
                    }
                    it.result.errorMessage += line + "\n";
                }
            }
            sr.Close();
            // errorCode is set to 0 only when every data line parsed; otherwise it keeps its
            // earlier value.
            if (correctFormat)
                it.result.errorCode = 0;
        }
    }
}
