using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Project-tree folder of the digitized lines (EDigitizedLine, saved as ".dig" files under
    /// "DigitizedLines", as a new project lays them out): loading dropped files, splitting and
    /// joining lines, removing the automatic lines made from a line, smoothing several lines into one.
    /// </summary>
    public class LinesManager : ProjectTreeManager
    {
        public static string saveFolder = "DigitizedLines";
        public static string fileExtension = ".dig";

        /// <summary>
        /// The tolerances (m) of EDigitizedLine's burial check: how far the surface's z may exceed a
        /// cover line's, and a pipe line's z the surface's, before the check marks the stretch.
        /// </summary>
        public double CoverLineWarning = 0;
        public double PipeLineWarning = 0;

        public LinesManager() : base(saveFolder) { }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDoubleWithZUnit("Cover line warning", nameof(CoverLineWarning), 1, "How far the surface's z may exceed a cover line's before the burial check marks the stretch");
            dgc.addDoubleWithZUnit("Pipe line warning", nameof(PipeLineWarning), 1, "How far a pipe line's z may exceed the surface's before the burial check marks the stretch");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref CoverLineWarning, "CoverLineWarning", 0);
            ser.SerializeDouble(ref PipeLineWarning, "PipeLineWarning", 0);
        }

        public static string s_GetTypeName()
        {
            return "DigitizedLines";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        private class LinesOption : DropGeneration2_jek.DropOption
        {
            private readonly List<string> files;

            public LinesOption(List<string> files)
            {
                this.files = files;
            }

            public override string getDescription()
            {
                return "Load Digitized Lines";
            }

            public override void executeOption()
            {
                var manager = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
                foreach (var file in files)
                {
                    try
                    {
                        manager.AddChild(EDigitizedLine.Load(file));
                    }
                    catch (Exception e)
                    {
                        GlobalSingleton.LogError("Could not load digitized line " + file + ": " + e.Message);
                    }
                }
                manager.Refresh();
            }
        }

        /// <summary>
        /// Offers one option loading every dropped ".dig" file.
        /// </summary>
        internal static void getDropOptions(string[] vFiles, List<DropGeneration2_jek.DropOption> options)
        {
            if (vFiles == null)
                return;
            var files = vFiles.Where(f => string.Equals(Path.GetExtension(f), fileExtension, StringComparison.OrdinalIgnoreCase)).ToList();
            if (files.Count > 0)
                options.Add(new LinesOption(files));
        }

        /// <summary>
        /// Splits the line at node <paramref name="index"/>: the line keeps the nodes up to it and a
        /// new line of the same type gets the rest. With <paramref name="keepNode"/> the node ends
        /// the first part and starts the second; without, it is dropped and a gap is left.
        /// </summary>
        public static void Split(EDigitizedLine line, int index, bool keepNode)
        {
            var points = line.m_vPointList_cm;
            if (index <= 0 || index >= points.Count - 1)
                return;
            int firstEnd = keepNode ? index : index - 1;
            int secondStart = keepNode ? index : index + 1;
            var second = new EDigitizedLine(line.m_type, points.Skip(secondStart).ToList());
            second.EModel.Name = line.EModel.Name + " (2)";
            line.m_vPointList_cm = points.Take(firstEnd + 1).ToList();
            if (line.m_vKP.Count == points.Count)
                line.m_vKP = line.m_vKP.Take(firstEnd + 1).ToList();
            line.UpdateSortedLists();
            var parent = line.m_Parent ?? GlobalSingleton.DataModel.GetDigitizedLineManager(true);
            parent.AddChild(second);
            parent.Refresh();
        }

        /// <summary>
        /// Joins the digitized lines of the group, in the group's order, into one new line in this
        /// folder; each next line is turned round when its end lies nearer the joined end than its
        /// start.
        /// </summary>
        public static void onJoinLines(NMLineGroup group)
        {
            var lines = group.m_Children.OfType<EDigitizedLine>().Where(l => l.m_vPointList_cm.Count > 0).ToList();
            if (lines.Count < 2)
                return;
            var joined = new List<EVector3D>(lines[0].m_vPointList_cm);
            foreach (var l in lines.Skip(1))
            {
                var pts = new List<EVector3D>(l.m_vPointList_cm);
                EVector3D end = joined[joined.Count - 1];
                if ((pts[pts.Count - 1] - end).Length < (pts[0] - end).Length)
                    pts.Reverse();
                joined.AddRange(pts);
            }
            var line = new EDigitizedLine(lines[0].m_type, joined);
            line.EModel.Name = group.EModel.Name + " joined";
            var manager = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
            manager.AddChild(line);
            manager.Refresh();
        }

        /// <summary>
        /// Removes from this folder the automatic lines made from <paramref name="line"/>.
        /// </summary>
        public void RemoveAutoLinesBasedOn(EDigitizedLine line)
        {
            if (line.m_vLineBasedOnMe == null)
                return;
            foreach (var l in line.m_vLineBasedOnMe.ToList())
            {
                if (l.m_bAutoLine && m_Children.Contains(l))
                    RemoveChild(l, ESelectable.RemoveEvents.OnItems | ESelectable.RemoveEvents.OnSelectMgr);
            }
            line.m_vLineBasedOnMe.Clear();
            Refresh();
        }

        /// <summary>
        /// Splits an automatic line into its good parts: the runs of nodes whose KP lies outside the
        /// bad ranges of the line's QC (bad cover for a cover line, bad pipe for a pipe line). Each run
        /// of two or more nodes becomes a new automatic line of the same type and diameter in this
        /// folder, based on <paramref name="line"/> (so "Remove lines based on this line" removes it).
        /// </summary>
        public void SplitMe(EDigitizedLine line)
        {
            line.UpdateSortedLists();
            var bad = line.m_type == EDigitizedLine.Types.Cover ? line.m_vBadCover : line.m_vBadPipe;
            if (line.m_vLineBasedOnMe == null)
                line.m_vLineBasedOnMe = new List<EDigitizedLine>();
            var run = new List<EVector3D>();
            for (int i = 0; i <= line.m_vPointList_cm.Count; i++)
            {
                bool good = i < line.m_vPointList_cm.Count && !bad.Any(r => r.kp0 <= line.m_vKP[i] && line.m_vKP[i] <= r.kp1);
                if (good)
                {
                    run.Add(line.m_vPointList_cm[i]);
                    continue;
                }
                if (run.Count >= 2)
                {
                    var part = new EDigitizedLine(line.m_type, run) { m_bAutoLine = true };
                    part.m_diameter = line.m_diameter;
                    part.EModel.Name = line.EModel.Name + " (" + (line.m_vLineBasedOnMe.Count + 1) + ")";
                    line.m_vLineBasedOnMe.Add(part);
                    AddChild(part);
                }
                run = new List<EVector3D>();
            }
            Refresh();
        }

        /// <summary>
        /// Merges the lines into one: all nodes ordered by their chainage (KP) along the axis, then
        /// exponentially smoothed in that order with the span <paramref name="smoothing"/> (weight
        /// 2/(span+1) of each new node). Null when there are no nodes. The new line is not added
        /// anywhere.
        /// </summary>
        public static EDigitizedLine ExponentialSmoothingByKP(List<EDigitizedLine> lines, CurvedAxis axis, int smoothing)
        {
            var nodes = new List<KeyValuePair<double, EVector3D>>();
            foreach (var l in lines.Where(l => l != null))
                foreach (var p in l.m_vPointList_cm)
                    nodes.Add(new KeyValuePair<double, EVector3D>(axis.xyz2stz(p * 0.01).x, p));
            if (nodes.Count == 0)
                return null;
            nodes = nodes.OrderBy(n => n.Key).ToList();

            double a = 2.0 / (Math.Max(1, smoothing) + 1);
            var smoothed = new List<EVector3D>();
            EVector3D s = nodes[0].Value;
            foreach (var n in nodes)
            {
                s = n.Value * a + s * (1 - a);
                smoothed.Add(s);
            }
            var first = lines.First(l => l != null);
            var result = new EDigitizedLine { m_type = first.m_type }; // no project needed (nmcli)
            result.m_vPointList_cm.AddRange(smoothed);
            result.m_vKP = nodes.Select(n => n.Key).ToList();
            return result;
        }
    }
}
