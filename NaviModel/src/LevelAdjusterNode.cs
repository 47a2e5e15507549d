/*
 * Holds a table of level adjustments, keyed either by KP or by time, and feeds it to the data
 * model to shift levels. The table can come from three places: a delimited text import through
 * ImportTemplate, the node's own saved file, or the list editor opened from the context menu. The
 * table lives in the Adj field and the KP-or-time choice lives in m_bUseKP. Adjustments are held
 * internally at 100 times the metre value that is imported and shown in the editor. The saved file
 * keeps those internal values unscaled, so DoFileSave and Load must keep the same "Use ..." header
 * and the same " : " separator.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    class LevelAdjusterNode : ETopping, Importable
    {
        /// <summary>
        /// Import settings. Each string names the source column that holds that value, and
        /// DateTimeFormat is the pattern passed to ParseDate for the time column.
        /// </summary>
        public class ImportTemplate : Alvetro.Utils.EImportTemplate
        {
            [DisplayName("KP")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("Kp value")]
            public string Kp { get { return m_sKp; } set { this.m_sKp = value; } }
            [DisplayName("Time")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("Time value")]
            public string Time { get { return m_sTime; } set { this.m_sTime = value; } }
            [DisplayName("Adjust")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("Adjustment in meter")]
            public string Adjust { get { return m_sAdjust; } set { this.m_sAdjust = value; } }
            [DisplayName("Time Format")]
            [Category("Columns")]
            [PropertyOrder(0)]
            [Description("Date/Time Format")]
            public string DateTimeFormat { get { return m_sDateTimeFormat; } set { this.m_sDateTimeFormat = value; } }

            public string m_sAdjust = string.Empty;
            public string m_sKp = string.Empty;
            public string m_sTime = string.Empty;
            public string m_sDateTimeFormat = "yyyy/MM/dd HH:mm:ss.fff";
            public ImportTemplate() : base((UnitScheme)null)
            {
            }
            /// <summary>
            /// Registers the configured column identifiers under fixed display labels for the
            /// import column mapping.
            /// </summary>
            public override void GetColumnNames(ColumnList cl)
            {
                cl.Add(m_sKp, "KP");
                cl.Add(m_sTime, "Time");
                cl.Add(m_sAdjust, "Adjustment");
            }
            /// <summary>
            /// The keys here are the persisted names of the template fields. If a key is absent,
            /// the default given here is used, so DateTimeFormat falls back to the same pattern as
            /// its initializer.
            /// </summary>
            public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
            {
                base.Serialize(ser);
                ser.SerializeString(ref m_sTime, "Time", string.Empty);
                ser.SerializeString(ref m_sKp, "KP", string.Empty);
                ser.SerializeString(ref m_sAdjust, "Adjustment", string.Empty);
                ser.SerializeString(ref m_sDateTimeFormat, "DateTimeFormat", "yyyy/MM/dd HH:mm:ss.fff");
            }
        }

        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName() { return "Level Adjuster"; }
            public override EImportTemplate CreateImportableTemplate() { return new ImportTemplate(); }
            public override Importable CreateImportableInstance() { return new LevelAdjusterNode(); }
        }

        /// <summary>
        /// True when the table is keyed by KP and false when it is keyed by time. The context menu
        /// labels are built from this flag, and Load and LoadFromTemplate set it.
        /// </summary>
        private bool m_bUseKP = true;
        private readonly CultureInfo m_Ci = CultureInfo.InvariantCulture;

        public LevelAdjusterNode()
        {
            this.EModel.Name = "Level Adjuster";
        }
        readonly ENMSelectable.LevelAdjuster Adj = new ENMSelectable.LevelAdjuster();
        /// <summary>
        /// Reads the file line by line. A line is kept only if it has an adjustment and at least
        /// one of KP or time. KP is used when both are present. Each adjustment is stored
        /// multiplied by 100, so an import value of 1.5 is stored as 150. m_bUseKP ends up
        /// reflecting the last line that was accepted. The table is sorted once after every line
        /// has been read.
        /// </summary>
        public void LoadFromTemplate(EImportTemplate it, string sFile)
        {
            ImportTemplate t = (ImportTemplate)it;
            selFileInfo.filepath = sFile;
            StreamReader reader = new StreamReader(sFile);
            while (true)
            {
                string s = reader.ReadLine();
                if (s == null)
                    break;
                // Both ParseDouble calls fall back to -1 and ParseDate falls back to
                // DateTime.MinValue. The parsed values are only used when the matching bool is
                // true.
                string[] items = t.SplitLine(s);
                bool bHaveKp = t.ParseDouble(items, t.m_sKp, out double dKp, -1);
                bool bHaveAdjust = t.ParseDouble(items, t.m_sAdjust, out double dAdjust, -1);
                bool bHaveDate = t.ParseDate(items, t.m_sTime, out DateTime date, DateTime.MinValue, t.m_sDateTimeFormat);
                if (!bHaveAdjust)
                    continue;
                if (!(bHaveKp || bHaveDate))
                    continue;
                if (bHaveKp)
                {
                    Adj.AddAdjustElement(dKp, dAdjust * 100);
                    m_bUseKP = true;
                }
                else
                {
                    Adj.AddAdjustElement(date, dAdjust * 100);
                    m_bUseKP = false;
                }
            }
            Adj.Sort();
        }
        public string GetFolderTypeName()
        {
            return null;
        }

        public override ENMSelectable getDefaultLocationInTree()
        {
            return GlobalSingleton.DataModel.GetLevelAdjusterManager(true);
        }

        /// <summary>
        /// Takes the adjuster built from the current table and asks the data model to apply it. A
        /// false result from AdjustLevel produces an error box, and success is logged.
        /// </summary>
        public void Adjust()
        {
            ENMSelectable.LevelAdjuster.Adjuster Selected = Adj.GetAdjuster();
            if (false == GetDataModel().AdjustLevel(Selected))
            {
                EMessageBox.Show("Couldn't Adjust level for all objects!", "Couldn't adust level",
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            else
            {
                GlobalSingleton.LogMessage("Depth adjustment completed!");
            }
        }
        /// <summary>
        /// The three items added here must stay in the same order as the checks in
        /// OnContextMenuCommand.
        /// </summary>
        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Activate");
            items.Add(String.Format("Revert {0}-Adjust list", m_bUseKP ? "KP" : "Time"));
            items.Add(String.Format("Edit {0}-Adjust list", m_bUseKP ? "KP" : "Time"));
        }
        /// <summary>
        /// The base call returns the index relative to the items added here. Each check then
        /// post-decrements it, so 0 is Activate, 1 is Revert and 2 is Edit. Whatever remains after
        /// the three decrements is returned.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
                Adjust();
            if (nIndex-- == 0)
                Adj.RevertAdjust();
            if (nIndex-- == 0)
            {
                // Only one of listkp and listDate is expected to be filled. A non-empty KP list
                // selects KP mode for the editor.
                Adj.GetElements(out List<double> listkp, out List<DateTime> listDate, out List<double> listAdjust);
                LevelAdjustListItem item;
                if (listkp.Count > 0)
                    item = new LevelAdjustListItem(listkp);
                else
                    item = new LevelAdjustListItem(listDate);
                // The editor works in metres, so the internal values are scaled by 0.01 for
                // display. For example, a stored 150 is shown as 1.5.
                List<double> vAdjust = listAdjust.Select(d => d * 0.01).ToList();
                item.m_vAdjust = vAdjust;
                ListWindow lw = new ListWindow(item, "Level Adjust");
                // The table is rebuilt only on OK. The edited metre values are scaled back by 100
                // before they replace the cleared contents of Adj.
                if (lw.ShowDialog() == DialogResult.OK)
                {
                    Adj.Clear();
                    for (int i = 0; i < item.m_vAdjust.Count; ++i)
                        item.m_vAdjust[i] *= 100;
                    if (listkp.Count > 0)
                        Adj.AddAdjustElement(item.m_vKp, item.m_vAdjust);
                    else
                        Adj.AddAdjustElement(item.m_vTime, item.m_vAdjust);
                }
            }
            return nIndex;
        }

        protected override string GetSaveFolderName()
        {
            return ProjectTree.LevelAdjustersManager.savefolder;
        }
        public override string GetFileExtension()
        {
            return ProjectTree.LevelAdjustersManager.fileExtension;
        }
        public override void addToProject()
        {
            GlobalSingleton.DataModel.GetLevelAdjusterManager(true).AddChild(this);
            Select(this);
        }

        /// <summary>
        /// Appends the extension when it is missing, then overwrites any existing file. The first
        /// line is "Use Kp" or "Use Time". Each following line is "key : adjust", written in
        /// invariant culture with the unscaled internal adjustment, which is the form Load expects.
        /// </summary>
        protected override bool DoFileSave(string absolutePath)
        {
            if (Path.GetExtension(absolutePath) != ProjectTree.LevelAdjustersManager.fileExtension)
            {
                absolutePath += ProjectTree.LevelAdjustersManager.fileExtension;
            }
            Adj.GetElements(out List<double> kplist, out List<DateTime> Timelist, out List<double> AdjustList);
            using (var fs = new FileStream(absolutePath, FileMode.Create))
            {
                using (var sw = new StreamWriter(fs))
                {
                    bool useKp = kplist.Count > 0;
                    sw.WriteLine(String.Format("Use {0}", useKp ? "Kp" : "Time"));
                    // Adj.count bounds the loop, and the same index is used into the key list and
                    // into AdjustList.
                    for (int i = 0; i < Adj.count; i++)
                    {
                        sw.WriteLine(String.Format("{0} : {1}", useKp ? kplist[i].ToString(m_Ci) : Timelist[i].ToString("MM/dd/yyyy HH:mm:ss.fffffff", m_Ci), AdjustList[i].ToString(m_Ci)));
                    }
                }
            }
            return true;
        }

        protected override void Save()
        {
        }

        /// <summary>
        /// Reads the format written by DoFileSave. The first line only decides the mode: it is KP
        /// when it contains "kp" in any case, so "Use Time" selects time. Later lines are split on
        /// " : " with spaces. A time such as HH:mm:ss is therefore not broken up, because its
        /// colons have no spaces around them. A line whose key or adjustment fails to parse is
        /// dropped completely, which keeps the key and adjustment lists the same length.
        /// </summary>
        protected override bool Load()
        {
            List<double> listKp = new List<double>();
            List<DateTime> listDate = new List<DateTime>();
            List<double> listAdjust = new List<double>();
            bool isKPFile = true;
            using (var sr = new StreamReader(selFileInfo.filepath))
            {
                bool isFirstLinePassed = true;
                while (!sr.EndOfStream)
                {
                    string s = sr.ReadLine();
                    if (isFirstLinePassed)
                    {
                        isKPFile = s.ToLower().Contains("kp");
                        isFirstLinePassed = false;
                        continue;
                    }
                    string[] line = s.Split(new string[] { " : " }, StringSplitOptions.None);
                    if (line.Length == 2)
                    {                        
                        bool tryParseSuccess = true;
                        tryParseSuccess &= double.TryParse(line[1], NumberStyles.Float, m_Ci, out double adjust);
                        if (isKPFile)
                        {
                            tryParseSuccess &= double.TryParse(line[0], NumberStyles.Float, m_Ci, out double kp);
                            if (tryParseSuccess)
                                listKp.Add(kp);
                        }
                        else
                        {
                            tryParseSuccess &= DateTime.TryParse(line[0], m_Ci, DateTimeStyles.None, out DateTime time);
                            if (tryParseSuccess)
                                listDate.Add(time);
                        }
                        if (tryParseSuccess)
                            listAdjust.Add(adjust);
                    }
                }
            }
            if (isKPFile)
                Adj.AddAdjustElement(listKp, listAdjust);
            else
                Adj.AddAdjustElement(listDate, listAdjust);
            m_bUseKP = isKPFile;
            // The table and m_bUseKP are filled before the base Load runs.
            return base.Load();
        }

        public static string s_GetTypeName()
        {
            return "LevelAdjuster";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Adapts the table to ListWindow. Each row is "key;adjust", with the key written as KP or
        /// time and the adjustment in metres.
        /// </summary>
        private class LevelAdjustListItem : ListWindow.ListsItems
        {
            public List<double> m_vKp = new List<double>();
            public List<DateTime> m_vTime = new List<DateTime>();

            /// <summary>
            /// Assigned by OnContextMenuCommand after construction, and replaced by SetElements.
            /// GetElements indexes it with the same positions as the key list.
            /// </summary>
            public List<double> m_vAdjust = null;
            private readonly bool m_bUseKp = false;
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            public LevelAdjustListItem(List<double> vKp)
            {
                this.m_vKp = vKp;
                m_bUseKp = true;
                m_SplitToken = new char[] { ';' };
            }
            public LevelAdjustListItem(List<DateTime> vTime)
            {
                this.m_vTime = vTime;
                m_bUseKp = false;
                m_SplitToken = new char[] { ';' };
            }
            /// <summary>
            /// Parses every edited row with the same rule Load uses, dropping any row where either
            /// field fails to parse. The lists are replaced only if at least one row parsed, so an
            /// all-invalid edit keeps the previous contents. When they are replaced, the list for
            /// the unused key type is set to empty.
            /// </summary>
            public override void SetElements(List<string> vData)
            {
                List<double> vKp = new List<double>();
                List<DateTime> vTime = new List<DateTime>();
                List<double> vAdjust = new List<double>();
                foreach (string s in vData)
                {
                    string[] str = SplitEntry(s);

                    bool tryParseSuccess = true;
                    tryParseSuccess &= double.TryParse(str[1], NumberStyles.Float, ci, out double adjust);
                    if (m_bUseKp)
                    {
                        tryParseSuccess &= double.TryParse(str[0], NumberStyles.Float, ci, out double kp);
                        if (tryParseSuccess)
                            vKp.Add(kp);
                    }
                    else
                    {
                        tryParseSuccess &= DateTime.TryParse(str[0], ci, DateTimeStyles.None, out DateTime time);
                        if (tryParseSuccess)
                            vTime.Add(time);
                    }
                    if (tryParseSuccess)
                        vAdjust.Add(adjust);
                }
                if (vAdjust.Count > 0)
                {
                    this.m_vKp = vKp;
                    this.m_vTime = vTime;
                    this.m_vAdjust = vAdjust;
                }
            }
            /// <summary>
            /// Accepts a row only if it has exactly two ';' fields and both parse for the current
            /// mode. For example, "12.5;0.3" is accepted in KP mode. sError is filled in whether or
            /// not the row passes.
            /// </summary>
            public override bool ParseEntry(string sEntry, out string sError)
            {
                sError = "";
                if (sEntry == null)
                    return false;
                string[] main = sEntry.Split(new char[] { ';' });
                bool retVal = (main.Length == 2);
                if (retVal)
                {
                    retVal &= double.TryParse(main[1], NumberStyles.Float, ci, out double adjust);
                    if (m_bUseKp)
                    {
                        retVal &= double.TryParse(main[0], NumberStyles.Float, ci, out double kp);
                    }
                    else
                    {
                        retVal &= DateTime.TryParse(main[0], ci, DateTimeStyles.None, out DateTime time);
                    }
                }
                sError = "String could not be passed correctly." +
                    "\nBe sure to use the correct delimiter tokens ( " + m_SplitToken.Aggregate("", (current, c) => current + "\"" + c + "\" ") + ")";

                return retVal;
            }

            public override void GetHeaders(ref List<string> v)
            {
                v.Add(String.Format("{0} Values", m_bUseKp ? "KP" : "Time"));
                v.Add(String.Format("Adjust Values (meter)"));
            }
            /// <summary>
            /// Only the key list for the current mode is filled, so the larger of the two counts
            /// gives the row count.
            /// </summary>
            public override void GetElements(ref List<string> v)
            {
                int i = Math.Max(m_vKp.Count, m_vTime.Count);
                for (int j = 0; j < i; j++)
                {
                    v.Add(
                        (m_bUseKp ? m_vKp[j].ToString(ci) : m_vTime[j].ToString("MM/dd/yyyy HH:mm:ss.fffffff", ci)) + m_SplitToken[0].ToString() + m_vAdjust[j].ToString(ci)
                        );
                }
            }
        }
    }
}
