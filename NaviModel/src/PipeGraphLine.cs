/*
 * Plots one pipeline field against kilometre post (KP) as a graph line, filling the points on a
 * background task. The field is stored as "source - column": the source part selects a flag line
 * on the pipe, or the pipe itself, and the column part is passed as the requested data type.
 * OnTimer drives a small state machine in taskstatus, where 0 starts a task, 1 waits, 2 means the
 * data came back unchanged and 3 means new points were set. The field comes from a user selection
 * dialog and is persisted either through the serializer or through a pipe-separated save string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Drawing.Design;

using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.PointCloud;


namespace NaviModel
{
    public class PipeGraphLine : NMGraphLine
    {
        public static string s_GetTypeName() {return "PipeGraph"; }

        public override string GetTypeName() {return s_GetTypeName(); }

        private string field = null;

        /// <summary>
        /// Task state shared between the timer thread and the background task: 0 idle, 1 running, 2
        /// finished with no change, 3 finished with new or cleared points.
        /// </summary>
        private byte taskstatus = 0;

        public override bool OnTimer(int ticks)
        {
            bool bChange = base.OnTimer(ticks);
            
            EPipeLine pp = getParent<PipeGraphsNode>()?.getPipe();
            // Without a parent pipe or a chosen field there is nothing to plot, so the line is
            // emptied on every tick.
            if (pp == null || field == null)
            {
                graphLine.pts = new eList<EVector2D>();
                return bChange;
            }
            // Clears the plotted points when the tracked field string registers as changed, so
            // stale values of the old field are not shown while the new task runs.
            if(Alvetro.Common.Utils.DirtyCheck.begin(this,"ee").add(field).isDirty())
            {
                graphLine.pts = new eList<EVector2D>(); 
            }

            if(taskstatus == 0)
            {
                // Set before the task starts so the next ticks return early at the taskstatus == 1
                // check instead of launching a second task.
                taskstatus = 1;

                
                // Splits on the first " - ", so "A - B - C" gives source "A" and column "B - C".
                int dot = field.IndexOf(" - ");

                string srvc = field.Substring(0,dot);
                string colname = field.Substring(dot + 3);

                MemColumnData cd = new MemColumnData(Alvetro.Utils.GlobalUnitScheme.instance);
                cd.DataType = field;
                // Runs on the calling thread before the task, so the pipe's export state is
                // prepared before the task reads pp.m_vKPList.
                pp.initExportParameters();
                ENMSelectable sel = getFieldOwner(srvc);

                Task.Factory.StartNew(()=>
                {
                    task(sel, pp.m_vKPList, cd);
                });
                
            }
            if(taskstatus == 1)
			{
                return bChange;
			}
            if(taskstatus == 2)
			{
                taskstatus = 0;
			}
            if(taskstatus == 3)
            {
                bChange = true;
                taskstatus = 0;
            }

            return bChange;
        }
        /// <summary>
        /// Parses "KEY=value|KEY=value" into a dictionary with lower-cased keys. Pairs that do not
        /// split into exactly two parts on '=' are skipped, so a value containing '=' is dropped,
        /// and a repeated key keeps its last value. Example: "FIELD=A - B|NAME=X" gives {"field":
        /// "A - B", "name": "X"}.
        /// </summary>
        public static Dictionary<string,string> getKeyValueSetFromString(string keys_and_values)
        {
            Dictionary<string,string> dict = new Dictionary<string, string>();
            foreach(string key in keys_and_values.Split('|'))
            {
               string[] parts = key.Split('=');
               if(parts.Length == 2)
               {
                   string k = parts[0];
                   string v = parts[1];
                   dict[k.ToLower()] = v;
               }
            }
            return dict;
        }
        public string toSaveString()
        {
            return "FIELD=" + field + "|NAME=" + EModel.Name;
        }
        /// <summary>
        /// Keys missing from the string leave the new line's name and field at their defaults.
        /// </summary>
        public static PipeGraphLine fromSaveString(string saveString)
        {
            PipeGraphLine line = new PipeGraphLine();

            var dict = getKeyValueSetFromString(saveString);
            string val;
            if(dict.TryGetValue("name",out val)) line.EModel.Name = val;
            if(dict.TryGetValue("field",out val)) line.field = val;
            return line;
        }
        
        /// <summary>
        /// Collects each value handed to AddData into v in arrival order, so the list can be paired
        /// index by index with the KP list.
        /// </summary>
        private class MemColumnData : ENMSelectable.ColumnData
        {
            public List<double> v = new List<double>();
            public MemColumnData(Alvetro.Utils.UnitScheme us) : base(us) {}
            public override void AddData(double y)
            {
                v.Add(y);
            }
        }
        /// <summary>
        /// Returns false only when the fetched values, the KP list and the current points have the
        /// same count and every point matches its KP and value exactly. Any exception while
        /// comparing counts as a change.
        /// </summary>
        private bool seriesChanged(MemColumnData cd,List<double> kplist)
        {
            try
            {
                int n = cd.v.Count;
                if(n != kplist.Count ||  n != graphLine.pts.Count) return true;
                for(int i=0; i<n; i++)
                {
                    if(graphLine.pts[i].x != kplist[i]) return true;
                    if(graphLine.pts[i].y != cd.v[i]) return true;                 
                }
                return false;
            }
            catch(Exception ) {}
            return true;
        }
        private void task(ENMSelectable sel,List<double> kplist, MemColumnData cd)
        {
            try
            {
                // A null owner leaves cd.v empty, which then produces an empty series.
                sel?.GetDataOfType(cd, -1);
                
                if(!seriesChanged(cd,kplist)) // just to prevent unnecessary access to graphline.points which is not thread safe
                {
                    taskstatus = 2;
                    return;
                }
                eList<EVector2D> pts = new eList<EVector2D>();
                // When the KP and value counts differ, no point can be paired, so the line is set
                // to an empty list.
                if(kplist.Count == cd.v.Count)
                {
                    for(int i=0;i<kplist.Count;i++)
                    {
                        pts.Add(new EVector2D(kplist[i],cd.v[i]));
                    }
                }
                graphLine.pts = pts;
            }
            catch(Exception ){ graphLine.pts = new eList<EVector2D>(); }
            // Reached after a new series or after an exception, so the next tick reports a change
            // either way.
            taskstatus = 3;

        }

        /// <summary>
        /// Returns the first flag line on the parent pipe whose line type text equals obj, and the
        /// pipe itself when none matches.
        /// </summary>
        private ENMSelectable getFieldOwner(string obj)
        {
            EPipeLine pp = getParent<PipeGraphsNode>()?.getPipe();
            foreach(EFlagLine flag in pp.getSelectables<EFlagLine>())
            {
                if (flag.lineType.ToString() == obj) return flag;
            }
            return pp;
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addTextButton("Field", getFieldName, onSelectField, "");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref field, "Field");
        }

        private string getFieldName()
        {
            return field;
        }
        public void onSelectField()
        {
            EPipeLine pp = getParent<PipeGraphsNode>()?.getPipe();
            onSelectField(pp);
        }
        /// <summary>
        /// Builds the choice list from the data types of the pipe and of every selectable child.
        /// Each entry is split on '|' into the Field and Description columns. Returns false when
        /// there is no pipe or the dialog is not confirmed, which callers use to drop the new line.
        /// </summary>
        public bool onSelectField(EPipeLine pipe)
        {
            if(pipe == null)
            {
                Alvetro.Utils.EMessageBox.ShowError("No pipeline","Select field");
                return false;
            }

            AsciiExportForm.ExportTypes exportTypes = new AsciiExportForm.ExportTypes();
            pipe.GetDataTypes(exportTypes);
            foreach(ENMSelectable ch in pipe.getSelectables<ENMSelectable>())
            {
                ch.GetDataTypes(exportTypes);                
            }
            var lines = exportTypes.GetDataTypes();
 
            List<string> Headings = new List<string>();
            Headings.Add("Field");
            Headings.Add("Description");
            List<List<string>> sublines = new List<List<string>>();
            for (int i = 0; i < lines.Count; i++)
            {
                sublines.Add(new List<string>(lines[i].Split('|')));
            }
            Alvetro.Utils.ListSelectWindow form = new Alvetro.Utils.ListSelectWindow(Headings, sublines, false, "Select Export Field");
            if (form.ShowDialog(GlobalSingleton.MF) != System.Windows.Forms.DialogResult.OK)
                return false;
            // Column 0 of the chosen row is the field key. It also becomes the line name, so the
            // graph legend shows the field.
            field = sublines[form.selectedIndex][0];
            
            EModel.Name = field;
            
            Refresh();
            
            return true;
        }
    }
}
