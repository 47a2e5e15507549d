using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Alvetro.Common.DTM.Tools;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.Outline
{
    /// <summary>
    /// "Create outline" of a DTM: the edges of the model's cells with depth (traced by Edges at the
    /// nearest of its sampling levels, 30..32), then smoothed, simplified and filtered as for a
    /// file's outline, saved as a display line file (m).
    /// </summary>
    public static class CreateOutlineOfDTM_UI
    {
        public static void onCreateOutline(DBSurvey sur)
        {
            OutlineSettings settings = CreateOutlineOfFile_UI.askSettings("Create outline of DTM");
            if (settings == null) return;
            string fn = EFile.saveFileDialog("Display line (*.dis)|*.dis|All files (*.*)|*.*");
            if (fn == null) return;
            GlobalSingleton.CmdManager.Add("Create outline", (simpleCommand)((obj, cb) =>
            {
                var es = new Edges.Settings() { samplingDetail = (Edges.SamplingDetail)Math.Max(0, Math.Min(2, 32 - settings.level)) };
                var zones = new List<EPolygon2D>();
                var edges = new Edges();
                edges.startCalculateTask(sur, null, es, zones);
                // The job's edges are taken over by update once it is done.
                while (edges.revision == 0)
                {
                    Thread.Sleep(100);
                    edges.update(sur, null, es, zones);
                    double.TryParse(edges.progress, out double pct);
                    cb(pct * 0.01, "Tracing outline");
                }
                // Edges are in cm, the outline tools work in m.
                List<List<EVector3D>> vv = edges.edges.Select(l => l.Select(p => p * 0.01).ToList()).ToList();
                vv = OutlineUtil.smooth(vv, settings.smooth);
                vv = OutlineUtil.simplify(vv, settings.simplify_m);
                vv = OutlineUtil.removeSmallAreaLoops(vv, settings.remove_m2);
                vv = OutlineUtil.removeShortLines(vv, settings.remove_m);
                if (settings.removeholes)
                    vv = OutlineUtil.removeHoles(vv);
                EDisplayline.saveAs(vv, fn, 1);
                GlobalSingleton.MF_BeginInvoke(() => EUtil.showFileReadyMessage(fn, "Create outline"));
            }));
        }
    }
}
