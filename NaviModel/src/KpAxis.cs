/*
 * Container node for custom KP axis ranges, which exports them to and imports them from .ckr text
 * files holding one CustomKpAxisRange.ExportString line per range. Export is triggered from the
 * context menu and writes each child. LoadFile parses each line and hands it to the strips panel
 * through NewRangeCreated instead of adding children itself. loadckr is the file-open entry point:
 * it checks the LoadKpAxisObject feature, reuses the first KpAxis in the data model or creates and
 * adds a new one, then loads the first selected file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace NaviModel
{
    /// <summary>
    /// Container object for all custom KpAxis req.
    /// </summary>
    public class KpAxis : ENMSelectable
    {
        public static string s_GetTypeName()
        {
            return "KpAxis";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public KpAxis()
        {
            EModel.Name = "KpAxis";
            
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Export all");
        }

        /// <summary>
        /// The base handler consumes its own items and returns the remaining index. Index 0 after
        /// that is "Export all", the single item this class added.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex= base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                Export();
                return nIndex;
            }
            return nIndex;
        }

        public void Export()
        {
            string file = EFile.saveFileDialog("Custom KpAxis Ranges (*.ckr)|*.ckr", null);
            if (file == null) return;
            var saveStream = EFile.writeFile(file);
            if (saveStream == null) return;
            // The foreach casts every child to CustomKpAxisRange, so a child of any other type
            // throws InvalidCastException.
            foreach(CustomKpAxisRange c in m_Children)
            {
                saveStream.WriteLine(c.ExportString());
            }
            saveStream.Close();
        }
        public void LoadFile(string sFile)
        {
            StreamReader loadStream = new StreamReader(sFile);
            while (!loadStream.EndOfStream)
            {
                // RemoveEmptyEntries drops the empty field left by the trailing ';' that
                // ExportString writes.
                string[] loadString = loadStream.ReadLine().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Lines with fewer than five fields are skipped silently.
                if (loadString.Length >= 5)
                {
                    string name = loadString[0];
                    string s1 = loadString[1];
                    string s2 = loadString[2];
                    string sRule = loadString[3];
                    string color = loadString[4];
                    Color col = Color.Black;
                    List<string> dep=null ;
                    // Fields after the fifth become the dependency list; when there are none, dep
                    // stays null.
                    if (loadString.Length >5)
                    {
                        dep = new List<string>();
                        for (int i = 5; i < loadString.Length; i++)
                            dep.Add(loadString[i]);
                    }
                    int argb;
                    // An unparseable colour leaves argb at 0, which Color.FromArgb turns into
                    // fully transparent black.
                    int.TryParse(color, out argb);
                    col = Color.FromArgb(argb);

                    KpAxisStripsPanel.setRules rule = KpAxisStripsPanel.setRules.Intersect;
                    try
                    {
                        // Rule names are matched case-insensitively, and a line with an unknown
                        // rule is skipped.
                        rule = (KpAxisStripsPanel.setRules)Enum.Parse(typeof(KpAxisStripsPanel.setRules), sRule, true);
                    }
                    catch
                    {
                        continue;
                    }



                    // For example, "A;r1;r2;Intersect;-65536;d1;" creates range A from r1 to r2
                    // with rule Intersect, a red pen and dependency d1.
                    GlobalSingleton.MF._KpAxisWindow.kpAxisStripsPanel1.NewRangeCreated(s1, s2, rule, name, new Pen(col),dep);
                }
            }
            loadStream.Close();
        }

        public static void loadckr(IEnumerable<EFileInfo> obj)
        {
            DataModel.programFeatures fo = DataModel.programFeatures.LoadKpAxisObject;
            if (!DataModel.CheckProgramFeature(true, fo)) return;

            // Only the first of the supplied files is loaded.
            string fn = obj.First().fn;
            KpAxis s=null;
            var list=GlobalSingleton.DataModel.GetSelectables(KpAxis.s_GetTypeName());
            if (list.Count > 0)
            {
                s = (KpAxis)list[0];
            }
            else
            {
                s = new KpAxis();
                s.addToProject();
            }
            s.LoadFile(fn);
        }
    }
}
