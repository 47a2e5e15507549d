/*
 * Samples a linked waypoint's centre position on each timer tick when it has moved, and queues a
 * command that looks up the survey terrain height there. Results are then plotted in recording
 * order as the position's z minus the terrain z, scaled by 0.01, against the parent graph's x
 * mapping. Samples can also be appended to a log file in batches. The points list mirrors the line
 * so that reformat can rebuild the plot.
 */
using SelroNor;
using System;

namespace NaviModel
{
    class DOBSeries : GraphSeries
    {
        public override String GetTypeName() { return s_GetTypeName(); }
        public static String s_GetTypeName() { return "DOBSeries"; }

        System.Collections.Generic.List<TimedPosition> points = new System.Collections.Generic.List<TimedPosition>();
        NMReference<E3DLink> wp_wr = new NMReference<E3DLink>();
        System.Collections.Generic.List<TimedPosition> runningPoints = new System.Collections.Generic.List<TimedPosition>();

        int    recordCount;
        string _logFile = "";
        System.Collections.Generic.List<TimedPosition> logBuffer = new System.Collections.Generic.List<TimedPosition>();

        public DOBSeries() { }
        public DOBSeries(E3DLink wp)
        {
            wp_wr.Target = wp;
            EModel.Name = wp.GetLabel() + " DOB";
            line.Name = EModel.Name;
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference<E3DLink>(wp_wr, "Waypoint");
            ser.SerializeColor(ref line.color, "Color", Alvetro.Utils.AlvetroWebColors.getNextProfileColor());
            ser.SerializeString(ref _logFile, "LogFile", "");
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Depth of Burial Settings");
            dgc.addList("Waypoint", wp_wr, this.GetDataModel().getSelectables<E3DLink>(), "Waypoint to calculate Depth of Burial for.", false);
            dgc.addColor("Color", "SeriesColor", "Color of this series");
            dgc.addString("Log File", "LogFile", "Log file, where to store DOB records");
        }

        public String LogFile { get => _logFile; set => _logFile = value; }

        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Clear");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            // The base class consumes its own menu indices and returns what is left, so a
            // remainder of 0 is this class's Clear. The decremented value goes to further
            // handlers: a remainder of 2 is returned as 1.
            if (nIndex-- == 0)
            {
                onClear();
            }
            return nIndex;
        }

        System.Drawing.Color SeriesColor { get => line.color; set => line.color = value; }

        public override bool OnTimer(int ticks)
        {
            E3DLink w = wp_wr.Target;
            if (w == null) return false;

            line.Name = EModel.Name;
            Alvetro.Common.MGeometry.EVector3D p = w.GetCenterPositionENZ_cm();
            // A new sample is recorded only when the dirty check reports that p has changed since
            // the last tick.
            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "wpdirty").add(p).isDirty())
            {
                BaseSurvey sur = GetDataModel().GetSurvey();
                if (sur == null) return false;

                TimedPosition tp = new TimedPosition();
                tp.time = System.DateTime.Now;
                tp.position = p;
                // The index comes from a counter that clear never resets, so indices keep rising
                // across clears.
                tp.index = recordCount++;

                runningPoints.Add(tp);
                // tp is captured by reference, so the deferred wgetz call fills in the same object
                // that sits in runningPoints.
                GlobalSingleton.glp.m_DrawCmds.Add("getz", new Alvetro.Utils.simpleCommand(
                    delegate(object a, Alvetro.Common.MGeometry.progressCallback cb) { wgetz(sur, tp); }));
            }
            pullRecordsFromThreads();
            return false;
        }

        void pullRecordsFromThreads()
        {
            if (runningPoints.Count == 0) return;
            GraphWindowNode par = null;
            while (runningPoints.Count > 0)
            {
                TimedPosition tp = runningPoints[0];
                // Processing stops at the first sample whose lookup has not finished, so points
                // are plotted in recording order even if later lookups finish first.
                if (!tp.validz) break;
                log(tp);
                runningPoints.RemoveAt(0);
                points.Add(tp);

                if (par == null) par = getParent<GraphWindowNode>();

                double x = par.toX(tp.time, tp.index, tp.position);
                line.add(new Alvetro.Common.MGeometry.EVector2D(x, tp.dob_cm * 0.01));

                // If the line holds fewer points than points, the oldest surplus entries are
                // dropped so both stay the same length for reformat.
                int nr = points.Count - line.pts.Count;
                if (nr > 0) points.RemoveRange(0, nr);
            }
            if (par != null) par.invalidate();
        }

        void log(TimedPosition kk)
        {
            if (_logFile == null || _logFile == "") return;
            logBuffer.Add(kk);   //as we can't have multiple instances open, we save these data in buffer
            // Nothing is written until at least 10 samples are buffered. A missing KP provider or
            // a write error leaves the buffer intact, so it is retried on the next sample.
            if (logBuffer.Count < 10) return; //so we don't have to open and close files too often.
            try
            {
                NaviModel.Runline.NMRunline rl = GetDataModel().GetKpProvider(null);
                if (rl == null) return;
                System.IO.StreamWriter wr = new System.IO.StreamWriter(_logFile, true);
                for (int i=0; i<logBuffer.Count; i++)
                {
                    TimedPosition tp = logBuffer[i];
                    // Each line is the KP with 5 decimals and the value with 2 decimals, both in
                    // invariant culture, for example "12.34567 -0.50".
                    String kp  = rl.GetKpForGui(rl.PositionToKp(tp.position * 0.01)).ToString("F5", System.Globalization.CultureInfo.InvariantCulture);
                    String dob = (tp.dob_cm * 0.01).ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
                    wr.WriteLine(kp + " " + dob);
                }
                wr.Close();
                logBuffer.Clear();
            }
            catch(Exception ex)
            {
                GlobalSingleton.LogMessage("Couldn't log DOB. " + ex.Message);
            }
        }

        void wgetz(BaseSurvey sur, TimedPosition p)
        {
            double z = sur.GetDTMZ(p.position.x, p.position.y);
            // The value is the position z minus the terrain z: a position z of 150 over a terrain
            // z of 200 gives -50, which is plotted as -0.5.
            p.dob_cm = (p.position.z - z);
            // validz is set last, so pullRecordsFromThreads only reads dob_cm after it has been
            // assigned.
            p.validz = true;
        }

        public override void reformat(GraphWindowNode gf)
        {
            // Rebuilds every plotted point from the stored samples using gf's current x mapping.
            line.clear();
            for (int i = 0; i < points.Count; i++)
            {
                TimedPosition tp   = points[i];    
                double        x    = gf.toX(tp.time, tp.index, tp.position);
                line.add(new Alvetro.Common.MGeometry.EVector2D(x, tp.dob_cm * 0.01));
            }
            gf.invalidate();
        }

        void onClear()
        {
            clear();
            GraphWindowNode par = getParent<GraphWindowNode>();
            if (par == null) return;
            par.invalidate();

        }

        public void clear()
        {
            line.clear();
            // The lists are replaced rather than emptied, so lookups still pending fill in samples
            // that are no longer plotted. logBuffer is kept.
            points = new System.Collections.Generic.List<TimedPosition>();
            runningPoints = new System.Collections.Generic.List<TimedPosition>();

        }
    }
}
