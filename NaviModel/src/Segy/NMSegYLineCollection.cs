/*
 * Groups SegY lines under one tree node and offers two bulk actions from its context menu. Running
 * the filter creates a progress form, queues runCalculation on GlobalSingleton.CmdManager with the
 * NMSegYLine children, and shows the form modally. runCalculation reads the form's running flag to
 * stop early and closes the form when done, so pf has to be assigned before the command is queued.
 * Adding markers queues addMarkers, which collects event points from every line into one in-memory
 * point cloud named after this collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel.Segy
{
    public class NMSegYLineCollection : EDigitizer
    {
        private Alvetro.Utils.ProgressForm pf;
        /// <summary>
        /// Counts every child whatever its type, not only NMSegYLine children.
        /// </summary>
        public int traceCount
        {
            get
            {
                return m_Children.Count;
            }
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Run Filter For All Lines");
            items.Add("Add event markers as xyz");
        }

        /// <summary>
        /// The base class handles its own items first and returns the index shifted past them. Then
        /// 0 selects the first item added above and 1 the second, and the remainder is returned for
        /// any further handler.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0)
            {
                onRunFilter();
            }
            if (nIndex-- == 0)
            {
                onAddMarkersAsXYZ();
            }
            return nIndex;
        }

        void onAddMarkersAsXYZ()
        {
            List<ENMSelectable> lines = getChildsOfType(typeof(NMSegYLine));
            GlobalSingleton.CmdManager.Add("Add xyz markers for line ",new Alvetro.Utils.simpleCommand(addMarkers),lines);
        }

        void onRunFilter()
        {
            List<ENMSelectable> lines = getChildsOfType(typeof(NMSegYLine));
            pf = new Alvetro.Utils.ProgressForm("SegY high intensity areas calculation in progress", "Calculating for " + lines.Count.ToString() + " lines");
            GlobalSingleton.CmdManager.Add("SegY high intensity areas", new Alvetro.Utils.simpleCommand(runCalculation), lines);
            pf.ShowDialog(GlobalSingleton.MF);
        }


        void addMarkers(object lin, Alvetro.Common.MGeometry.progressCallback cb)
        {
            List<ENMSelectable> lines = lin as List<ENMSelectable>;
            List<NMSegYFilters.SegyFilterTopPoint> esraItems = new List<NMSegYFilters.SegyFilterTopPoint>();
            for (int i = 0; i < lines.Count; i++)
            {
                // Progress is i divided by the line count, so with 4 lines it reports 0, 0.25, 0.5
                // and 0.75, never 1.
                double prog = (((double)i)) / ((double)lines.Count);
                cb(prog, "Added line " + i.ToString() + "/" + lines.Count.ToString());
                esraItems.AddRange((lines[i] as NMSegYLine).getEventsInLine());
            }

            if (esraItems.Count > 0)
            {
                List<Alvetro.Common.MGeometry.EVector3D> pointList = new List<Alvetro.Common.MGeometry.EVector3D>();
                List<double> intensity = new List<double>();
                for (int i = 0; i < esraItems.Count; i++)
                {
                    if (esraItems[i] != null)
                    {
                        double X = esraItems[i].position_m.x;
                        double Y = esraItems[i].position_m.y;
                        double Z = esraItems[i].position_m.z;

                        // A point is kept only when both X and Y differ from zero by at least
                        // 1e-10. Its intensity is added in the same step so the two lists stay
                        // index-aligned for the point cloud.
                        if (!(Math.Abs(X) < 1e-10) && !(Math.Abs(Y) < 1e-10))
                        {
                            intensity.Add(esraItems[i].MaxIntensity);
                            pointList.Add(new Alvetro.Common.MGeometry.EVector3D(X, Y, Z) * 100);
                        }
                    }
                }
                // The point cloud is created through MF_Invoke, the route this class uses for all
                // form calls; nothing is created when no events were found.
                GlobalSingleton.MF_Invoke(() =>
                {
                    NaviModel.Pointcloud.Memory.MemoryPointCloud.addNewPointCloud(pointList, GetLabel(), intensity);
                });
            }
        }

        void runCalculation(object lin, Alvetro.Common.MGeometry.progressCallback cb)
        {
            List<ENMSelectable> lines = lin as List<ENMSelectable>;
            
            for (int i = 0; i < lines.Count; i++)
            {
                // When the form's running flag is false, the remaining lines are skipped and the
                // form is closed.
                if (!pf.running)
                {
                    GlobalSingleton.MF_Invoke(() =>
                    {
                        pf.Close();
                    });
                    break;
                }
                double __prog = (((double)i)) / ((double)lines.Count);
                GlobalSingleton.MF_Invoke(() =>
                {
                    pf.onProgress(__prog, "Calculated high intensity areas for " + i.ToString() + "/" + lines.Count.ToString());
                });
                cb(__prog, "Calculated for " + i.ToString() + "/" + lines.Count.ToString());
                (lines[i] as NMSegYLine).calculateResult();
            }
            GlobalSingleton.MF_Invoke(() =>
            {
                pf.Close();
            });
        }

        public override void GetTreeNodeInfo(SelroNor.TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.sequenceMessage = Alvetro.Utils.EUtil.Format(m_Children.Count);
        }


    }
}
