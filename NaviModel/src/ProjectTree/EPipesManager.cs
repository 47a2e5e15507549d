/*
 * Manages pipelines saved under the "Pipes" project folder with the .eff extension. It creates new
 * pipes from a KP range on the runline, keeps the pipe flexion and pipetracker-distance settings,
 * and holds the color mode. A timer compares a hash of each pipe's points and sends OnPipeChanged
 * on the UI thread when a pipe's geometry changes. FindKpRange narrows a KP range to the stretch
 * where the survey DTM has data, by scanning and then bisecting.
 */
using AlvetroUtils = Alvetro.Utils;
using EEui = SelroNor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Alvetro.Common.MGeometry;
using CaltaTec;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace NaviModel.ProjectTree
{
    /// <summary>
    /// Pipes belong to this manager
    /// </summary>
    public class EPipesManager : ProjectTreeManager
    {
        public static string savefolder = "Pipes";
        public static string fileExtension = ".eff";
        /// <summary>
        /// Colors offered for pipes; ColorMode exposes the current choice and Serialize stores it.
        /// </summary>
        public enum ColorModes
        {
            None,
            Burial_Status,
            Quality,
            Pipe_Flexion,
        }

        /// <summary>
        /// Last seen point hash per pipe, starting at 0. It is concurrent because notifications are
        /// posted to the UI thread from the timer pass.
        /// </summary>
        readonly ConcurrentDictionary<EPipeLine, int> m_vPipePointHashes = new ConcurrentDictionary<EPipeLine, int>();

        public EPipesManager.ColorModes m_colorMode = ColorModes.Quality;

        public EPipesManager() : base(savefolder) { }

        public static string GetFolderPath(bool create = true)
        {
            return GlobalSingleton.DataModel.GetProjectFolder(savefolder, create);
        }

        public override bool OnTimer(int ticks)
        {
            var pipes = getSelectables<EPipeLine>();

            try
            {
                // Only pipes with points are registered; TryAdd keeps an already stored hash, so a
                // pipe is never reset to 0 here.
                foreach (var p in pipes.Where(x => x.m_vPoints_cm.Any()))
                {
                    m_vPipePointHashes.TryAdd(p, 0);
                }
            }
            catch (Exception)
            {
            }

            // Hashes are compared once every 50 ticks, for example at 100 and 150 but not at 101.
            if (ticks % 50 == 0 && m_vPipePointHashes.Any())
            {
                foreach (var p in m_vPipePointHashes)
                {
                    try
                    {
                        // XOR of all point hashes; a pipe whose points were since emptied makes
                        // Aggregate throw, and the catch skips it. A new pipe with a nonzero hash
                        // triggers one notification on its first check.
                        int hash = p.Key.m_vPoints_cm.Select(x => x.GetHashCode()).Aggregate((a, b) => a ^ b);
                        if (p.Value != hash)
                        {
                            // The stored hash is updated before notifying, so each change is
                            // reported once.
                            m_vPipePointHashes[p.Key] = hash;
                            GlobalSingleton.MF_Invoke(() =>
                            {
                                // The notification is sent on the UI thread and carries the pipe.
                                GetDataModel().Notify(ENMSelectable.NotificationType.OnPipeChanged, p.Key);
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }
                };
            }
            return base.OnTimer(ticks);
        }
        public override string GetTypeName()
        {
            return EPipesManager.s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "Pipes";
        }
        /// <summary>
        /// Grabs the actions from the context menu
        /// </summary>
        /// <param name="items"></param>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("New Pipe");
        }
        /// <summary>
        /// Called from the context menu
        /// </summary>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public override int OnContextMenuCommand(int nIndex)
        {
            // Index 0 after the base's entries is "New Pipe"; the post-decrement returns the index
            // relative to later entries.
            nIndex = base.OnContextMenuCommand(nIndex);
            switch (nIndex--)
            {
                case 0:
                    this.onNewPipe();
                    break;
            }
            return nIndex;
        }

        /// <summary>
        /// Create a new pipeline that the user can edit
        /// </summary>
        public void onNewPipe()
        {
            // Each precondition returns silently or after its own message: pipe dongle, a KP
            // provider (runline), and a valid pipe diameter.
            if (!EPipeLine.CheckForPipeDongle())
            {
                return;
            }

            var rl = GetDataModel().GetKpProvider();
            if (rl == null)
            {
                AlvetroUtils.EMessageBox.Show("No runline in project\n\nPlease load a runline by dragging a file from file explorer (.rln, .rlx)", "Can't create pipe");
                return;
            }
            if (!GetDataModel().EnsureProperPipeDiameter())
            {
                return;
            }

            var dStartKP = rl.StartKP;
            var dEndKP = rl.EndKP;
            // Without a survey, the full runline KP range is offered; with one, it is first
            // narrowed to where DTM data exists, and the call blocks until that finishes.
            if (GetDataModel().GetSurvey() != null)
            {
                System.Threading.Tasks.Parallel.Invoke(new Action(() =>
                {
                    FindKpRange(ref dStartKP, ref dEndKP);
                }));
            }

            KpRange kps = UI.GUI.GetKpRangeFromUser(dStartKP, dEndKP);
            // Null from the dialog means the user cancelled, and no pipe is created.
            if (kps == null)
                return;

            var pipeline = new EPipeLine(GlobalSingleton.DataModel?.projectSettings);
            pipeline.EModel.Name = getUniqueChildName( "Pipe");

            // OK adds the pipe only when NewPipe succeeds; UseMouse adds it at once and starts the
            // range tool, so the user picks the range in the view.
            if (kps.action == KpRange.Action.OK)
            {
                pipeline.SetKpRange(kps.kp0, kps.kp1);
                if (pipeline.NewPipe())
                {
                    this.AddChild(pipeline);
                    Refresh();
                }
            }
            if (kps.action == KpRange.Action.UseMouse)
            {
                this.AddChild(pipeline);
                Refresh();
                pipeline.SetRange(PipeRangeTool.RangeAction.NewKpRange);
            }
            // Reached in every path after the dialog, including when NewPipe failed.
            Notify(ENMSelectable.NotificationType.OnPipeChanged, pipeline);

        }

        private List<Profiles.ScanProfile> GetScanProfiles()
        {
            return GetDataModel().getSelectables<Profiles.ScanProfile>();
        }

        /// <summary>
        /// Moves dStartKP forward and dEndKP backward until the survey returns a DTM height, where
        /// z equal to int.MinValue means no height. The loop count of range times 1000 plus 1
        /// bounds each scan.
        /// </summary>
        public static void FindKpRange(ref double dStartKP, ref double dEndKP)
        {
            var sur = GlobalSingleton.DataModel.GetSurvey();
            var rl = GlobalSingleton.DataModel.GetKpProvider(null);
            var vPointToCheck = new List<EVector3D>();
            // Example: a range from 0 to 2 gives a step of 0.0667; ranges of 3 or more use 0.1.
            var step = Math.Min(0.1, (dEndKP - dStartKP) / 30.0);

            int count = (int)((dEndKP - dStartKP) * 1000) + 1;
            for (int i = count; i > 0 && dStartKP < dEndKP; i--)
            {
                vPointToCheck.Clear();
                // The runline position is scaled by 100 before the DTM lookup.
                var e0 = rl.KpToPosition(dStartKP) * 100.0;
                vPointToCheck.Add(e0);
                sur.GetDTMZ(vPointToCheck);

                if (vPointToCheck[0].z != int.MinValue)
                {
                    // Refine more     use bisect
                    double a = dStartKP - 0.1;
                    double b = dStartKP;
                    a = Math.Max(rl.StartKP, a);

                    int count2 = 10;
                    for (int _i = count2; _i > 0; _i--)
                    {
                        vPointToCheck.Clear();

                        var mid = (a + b) * 0.5;
                        e0 = rl.KpToPosition(mid) * 100.0;
                        vPointToCheck.Add(e0);
                        sur.GetDTMZ(vPointToCheck, 100);
                        if (vPointToCheck[0].z != int.MinValue)
                        {
                            b = mid;
                            dStartKP = mid;
                        }
                        else
                        {
                            a = mid;
                        }
                    }
                    break;
                }
                dStartKP += step;
            }
            // Same search from the end; it stops once the end meets the start, so a range with no
            // data collapses instead of looping.
            for (int i = count; i > 0 && dEndKP > dStartKP; i--)
            {
                vPointToCheck.Clear();
                var e0 = rl.KpToPosition(dEndKP) * 100.0;
                vPointToCheck.Add(e0);
                Parallel.Invoke(new Action(() =>
                {
                    sur.GetDTMZ(vPointToCheck);
                }));

                if (vPointToCheck[0].z != int.MinValue)
                {
                    // Refine more
                    double a = dEndKP;
                    // The end bisection brackets between the hit and 0.1 beyond it, clamped to the
                    // runline end; b moves in on misses.
                    double b = dEndKP + 0.1;
                    b = Math.Min(rl.EndKP, b);

                    int count2 = 10;
                    for (int _i = count2; _i > 0; _i--)
                    {
                        vPointToCheck.Clear();

                        var mid = (a + b) * 0.5;
                        e0 = rl.KpToPosition(mid) * 100.0;
                        vPointToCheck.Add(e0);
                        sur.GetDTMZ(vPointToCheck, 100);
                        if (vPointToCheck[0].z != int.MinValue)
                        {
                            a = mid;
                            dEndKP = mid;
                        }
                        else
                        {
                            b = mid;
                        }
                    }
                    break;
                }
                dEndKP -= step;
            }
        }

        /// <summary>
        /// Stored in centimetres in the project settings and shown in metres: setting 1.5 stores
        /// 150. Each pipe then recollects its information.
        /// </summary>
        public double AcceptableDistanceToPiP_m
        {
            get
            {
                return GetDataModel().projectSettings.pipeSettings.m_dAcceptableDistanceToPiP_cm * 0.01;
            }
            set
            {
                GetDataModel().projectSettings.pipeSettings.m_dAcceptableDistanceToPiP_cm = value * 100.0;
                foreach (var o in this.m_Children)
                {
                    ((EPipeLine)o).CollectPipeInformation(true, false);
                }
            }
        }
        public override void GetDynamicGrid(EEui.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // "ColorMode" and the nameof bindings must match property names here, because rows are
            // bound by name.
            dgc.addEnum("Color mode", "ColorMode", description: "Toggle between the pipes color modes");
            dgc.addDoubleWithXYUnit("Acceptable distance to pipetracker", nameof(AcceptableDistanceToPiP_m), 1.0, description: "Acceptable distance to pipetracker data");

            dgc.addCategory("Acceptable flexion");
            dgc.addString("Horizontal", nameof(AcceptableFlexH), description: "Acceptable horizontal pipe flexion");
            dgc.addString("Vertical", nameof(AcceptableFlexV), description: "Acceptable vertical pipe flexion");
            dgc.addString("Inline", nameof(AcceptableFlexI), description: "Acceptable inline pipe flexion");
        }

        /// <summary>
        /// The three flexion properties show the stored degrees as formatted strings and parse
        /// edits back through set.
        /// </summary>
        public string AcceptableFlexI
        {
            get
            {
                return get(ps.m_dAcceptableFlexion_deg);
            }
            set
            {
                set(value, ref ps.m_dAcceptableFlexion_deg);
            }
        }

        public string AcceptableFlexH
        {
            get
            {
                return get(ps.m_dAcceptableFlexH_deg);
            }
            set
            {
                set(value, ref ps.m_dAcceptableFlexH_deg);
            }
        }

        public string AcceptableFlexV
        {
            get
            {
                return get(ps.m_dAcceptableFlexV_deg);
            }
            set
            {
                set(value, ref ps.m_dAcceptableFlexV_deg);
            }
        }

        /// <summary>
        /// Read on each access, so edits go straight to the live project settings.
        /// </summary>
        private ProjectSettings.PipeSettings ps
        {
            get
            {
                return this.GetDataModel().projectSettings.pipeSettings;
            }
        }

        private string get(double d)
        {
            return AlvetroUtils.EUtil.Format(d, "deg");
        }

        private void set(string s, ref double target )
        {
            double d = 0;
            // Text that does not parse leaves the stored value unchanged and recomputes nothing; a
            // parsed value makes every pipe recollect its information.
            if (AlvetroUtils.EUtil.Parse(s, ref d))
            {
                target = d;

                foreach (var o in this.m_Children)
                {
                    ((EPipeLine)o).CollectPipeInformation(false, false);
                }
            }
        }

        [DisplayName("Color Mode")]
        [AlvetroUtils.PropertyOrder(2)]
        [Description("Toggle between the pipes color modes")]
        public EPipesManager.ColorModes ColorMode
        {
            get
            {
                return this.m_colorMode;
            }
            set
            {
                this.m_colorMode = value;
            }
        }
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
        }
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            // Children are stored under "CHILDREN". A file without "ColorMode" loads as None, not
            // the Quality the field starts with.
            ser.SerializeList(this, "CHILDREN");
            ser.SerializeEnum(ref m_colorMode, "ColorMode", ColorModes.None);
        }

    }
    /// <summary>
    /// Result of the KP range dialog: kp0 and kp1 are the chosen start and end, used only when
    /// action is OK; UseMouse makes onNewPipe start the interactive range tool instead.
    /// </summary>
    public class KpRange
    {
        public enum Action
        {
            OK,
            UseMouse,
        }
        public KpRange(double kp0, double kp1, Action action)
        {
            this.kp0 = kp0;
            this.kp1 = kp1;
            this.action = action;
        }

        public double kp0, kp1;
        public KpRange.Action action;
    }
}
