/*
 * Draws a horizontal kp axis with one band for each selected strip. Each band shows the kp ranges
 * that the data model's axis hosts report for that strip name, plus custom strips built by
 * combining two strips with a set rule. View state (center kp, pixels per kp, visible kp window)
 * lives in m_kpa. Mouse, keyboard, toolbar and camera notifications change it, and while the
 * follow button is checked the 3D camera is moved to match. OnPaint draws the ticks, cursors and
 * bands and records the visible window; the next Tick refetches the shown strips' ranges for that
 * window, so painting and fetching alternate. Tick also rechecks the operand strips of custom
 * strips and rebuilds the custom strips when those operands change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using SelroNor;
using System.Diagnostics;
using Alvetro.Common.Utils;
using Alvetro.Utils;

namespace NaviModel
{
    /// <summary>
    /// Panel that paints the strips, reacts to user input and forwards view changes to the camera;
    /// it also implements IAnimatable so an animation can drive the zoom through
    /// SetAnimatingVariable.
    /// </summary>
    public class KpAxisStripsPanel : UserControl,IAnimatable
    {
        /// <summary>
        /// Operation used to combine two strips into a custom strip; CustomStrip's constructor maps
        /// each value to one of the static sweep methods further down.
        /// </summary>
        public enum setRules { Intersect, Union, Sub_Section, Symmetric_Difference, Range };

        #region Members

        /// <summary>
        /// Owner window; its m_FollowButton decides whether panning and zooming here also move the
        /// 3D camera, so it must be set before any of those handlers run.
        /// </summary>
        public KpAxisWindow m_kpaw = null;// main window
        /// <summary>
        /// Paint count as of the last Tick that did work; when it differs from m_nPaintCount, Tick
        /// knows a paint happened and refetches the ranges.
        /// </summary>
        int m_nOldPaintCount = 0;
        int m_nPaintCount = 0;
        /// <summary>
        /// Resolved on every access from the global singleton, so the panel always reads the
        /// current data model; OnPaint returns early while it is null.
        /// </summary>
        public DataModel dm { get { return GlobalSingleton.DataModel; } }
        /// <summary>
        /// The list of shown strip names is kept on the data model rather than on the panel, so it
        /// survives Reset and is seen by anything else reading that model.
        /// </summary>
        List<string> m_vShownStripsTable { get { return dm.m_vShownStripsTable; } set { dm.m_vShownStripsTable = value; } }
        /// <summary>
        /// Ranges of the shown strips for the last painted kp window; Tick fills this and OnPaint
        /// draws it, so it always trails the view by one paint.
        /// </summary>
        List<KpAxisWindow.KPAxisRange> m_vRanges = new List<KpAxisWindow.KPAxisRange>();
        /// <summary>
        /// Snapshot of the ranges of every watched operand strip from the previous check; Tick
        /// compares a fresh collection with it, element by element, to decide whether the custom
        /// strips must be rebuilt.
        /// </summary>
        List<KpAxisWindow.KPAxisRange> m_vWatchRanges = new List<KpAxisWindow.KPAxisRange>();
        /// <summary>
        /// Custom strips in creation order; a strip that depends on another custom strip appears
        /// after it, which the rebuild in Tick preserves.
        /// </summary>
        List<CustomStrip> customStrips = new List<CustomStrip>();
        /// <summary>
        /// Shared view state: center kp, pixels per kp, center pixel, visible kp window, plus the
        /// Graphics and font used by the current paint; only OnPaint writes the visible window.
        /// </summary>
        KpAxisWindow.DrawParameters m_kpa = new KpAxisWindow.DrawParameters();
        /// <summary>
        /// Time of the last watch-list check; Tick waits more than three seconds after it before
        /// comparing again.
        /// </summary>
        DateTime lastCheck = DateTime.Now;
        /// <summary>
        /// X position of the previous middle-button move; -1 means no drag is in progress, so the
        /// next middle move only records a position and does not pan.
        /// </summary>
        int m_nMousex = -1;
        int m_nMousey = -1;

        TickedAxis m_TickedAxis = new TickedAxis();

        /// <summary>
        /// Names of every strip used as an operand of a custom strip; a name is added at most once
        /// and is only removed by Reset.
        /// </summary>
        private List<string> m_vWatchList = new List<string>();
        #endregion

        #region public methods 

        #region Creator
        public KpAxisStripsPanel() {

            // Opaque plus user paint means OnPaint must fill the whole client area itself, which
            // it does with two rectangles before drawing anything else.
            SetStyle(ControlStyles.UserPaint |
                ControlStyles.Opaque |
                ControlStyles.ResizeRedraw |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
        }
        #endregion

        public void OnToolBarClicked(int i)
        {
            i--;
            if (i-- == 0) onZoomAll();// zoom to full rut
            if (i-- == 0) onZoomIn();// zoom in
            if (i-- == 0) onZoomOut();// zoom out

            i--;
            if (i-- == 0) onSelectStrips();// select strips
            if (i-- == 0) onSelectCustomStrips();// select custom strips
            if (i-- == 0) onExportStrips();// export strips
            // Only raises the dirty flag; the actual repaint waits for the next tick notification.
            Invalidate();
        }

        /// <summary>
        /// Groups every host strip in the visible kp window by name, then adds the custom strips.
        /// The user picks some of them, and each picked one is written to a .rng file as a block
        /// from GetExportString.
        /// </summary>
        void onExportStrips()
        {
            var vNames = new List<string>();
            var kphosts = CollectStrips( vNames );

            // creat list with all strip options
            var availableStrips = new Dictionary<string, List<KpAxisWindow.KPAxisRange>>();
            foreach (var host in kphosts)
            {
                for (int n=0;n<vNames.Count;n++)
                {
                    // Only the part of the strip inside the current visible kp window is
                    // collected, so the export depends on the current pan and zoom.
                    var ranges = host.collectKpAxisStrip(vNames[n], m_kpa.m_dkpmin, m_kpa.m_dkpmax);
                    if (ranges.Count > 0)
                    {
                        List<KpAxisWindow.KPAxisRange> strip;
                        // The key is the name carried by the first returned range, not vNames[n].
                        // The same name coming from several hosts lands in one list.
                        if (!availableStrips.ContainsKey(ranges[0].name))
                        {
                            strip = new List<KpAxisWindow.KPAxisRange>();
                            availableStrips.Add(ranges[0].name, strip);
                        }
                        else strip = availableStrips[ranges[0].name];
                        strip.AddRange(ranges);
                    }
                }
            }
            foreach (var custom in customStrips)
            {
                // A host strip that already has this name keeps its entry; the custom strip with
                // the same name is left out of the export.
                if (!availableStrips.ContainsKey(custom.sName))
                {
                    availableStrips.Add(custom.sName, custom.ranges);
                }
            }

            var availableNames = new List<string>();
            foreach (var key in availableStrips.Keys) availableNames.Add(key);


            // Passing null as the second argument leaves the initial checks to CheckBoxWindow's
            // default.
            var dlg = new Alvetro.Utils.CheckBoxWindow(availableNames, null, "Export Ranges");
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                var selected = dlg.GetSelectedObjects();
                var filename = Alvetro.Utils.EFile.saveFileDialog("Range File (*.rng)|*.rng", null, null , null);
                if (filename != null)
                {
                    var sw = Alvetro.Utils.EFile.writeFile(filename);
                    if (sw != null)
                    {
                        foreach (var rp in selected)
                        {
                            // The selected object's string must equal a dictionary key, since the
                            // dialog was filled with exactly those keys.
                            var ranges = availableStrips[rp.ToString()];
                            sw.WriteLine(GetExportString(ranges));
                        }
                        sw.Close();
                        Alvetro.Utils.EUtil.showFileReadyMessage(filename, "Export done", true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Lists every host strip name and every custom strip name as candidate operands. It then
        /// opens the creation form without blocking, and the form reports each new strip back
        /// through NewRangeCreated.
        /// </summary>
        void onSelectCustomStrips()
        {
            var KPAxisHostsList = new List<string>();
            var kphosts = CollectStrips(KPAxisHostsList);

            foreach (var custom in customStrips)
            {
                KPAxisHostsList.Add( custom.sName );
            }

            // callback must called when new ranges are created 
            var custCreator = new KpAxisCustomRangeForm(KPAxisHostsList);
            custCreator.m_OnNewRangeCreated = NewRangeCreated;
            custCreator.Show(GlobalSingleton.MF);


        }

        /// <summary>
        /// Shows every host strip name and then every custom strip name as a single-column
        /// multi-select list. Names already shown start preselected, and on OK the shown table is
        /// replaced by the chosen names in list order.
        /// </summary>
        void onSelectStrips()
        {
            var vNames = new List<string>();
            var kphosts = CollectStrips(vNames);

            // add customs as options
            foreach (var custom in customStrips)
            {
                vNames.Add(custom.sName);
            }


            // creat list with all strip options
            var col = new List<string>();
            col.Add("Strips");
            var rows = new List<List<string>>();
            var cur = new List<int>();
            for (int n = 0; n < vNames.Count; n++)
            {
                var modes = new List<string>();
                modes.Add(vNames[n]);
                rows.Add(modes);
                // Indices are positions in vNames, so the preselection stays aligned with the rows
                // built just above.
                if (m_vShownStripsTable.Contains(vNames[n])) cur.Add(n);
            }
            cur = Alvetro.Utils.EUtil.listSelectMultiple(col, rows, "Select strips", -1,
                    System.Windows.Forms.ColumnHeaderAutoResizeStyle.ColumnContent, null, cur, null);            
            // Null means the dialog was cancelled; the current selection stays untouched.
            if (cur == null) return;

            // apply changes
            m_vShownStripsTable.Clear();
            for (int n = 0; n < cur.Count; n++)
            {
                int i = cur[n];
                m_vShownStripsTable.Add(vNames[i]);
            }



        }

        void onZoomOut()
        {
            // Zoom divides pixels per kp by the scale, so 1.5 shows a kp window 1.5 times wider.
            Zoom(1.5);
        }
        void onZoomIn()
        {
            // The inverse of 1.5; pixels per kp grows by 1.5 and the visible window shrinks to two
            // thirds.
            Zoom(0.666666666666666666666);
        }
        /// <summary>
        /// Fits the whole runline in the panel with a 5% margin. Example: runline kp 0 to 10 and a
        /// 840 px wide panel give center 5, span 10.5 and 80 px per kp. With follow on, the camera
        /// goes to kp 5 with a 10500 m screen width.
        /// </summary>
        void onZoomAll()
        {
            var runline = dm.GetKpProvider("Zoom to runline");
            // Without a kp provider there is nothing to fit, so the view stays as it is.
            if (runline == null) return;
            double kpmin = runline.StartKP;
            double kpmax = runline.EndKP;
            double magic = 1.05;
            double center_kp = 0.5 * (kpmin + kpmax);

            double span_kp = (kpmax - kpmin) * magic;

            m_kpa.m_dCenter_kp = center_kp;
            m_kpa.m_dpxperkp = ClientRectangle.Width / span_kp;
            if (m_kpaw.m_FollowButton.CheckState == CheckState.Checked)
            {
                GlobalSingleton.gotokp(center_kp);
                // The camera width is in metres while span_kp is in kp units, hence the factor
                // 1000 that this file uses throughout.
                GlobalSingleton.glp.Camera.screenWidth_m = span_kp * 1000;
            }
        }
        void IAnimatable.AnimationDone(string sName)
        {
        }

        #endregion

        #region private methods

        #region actions

        /// <summary>
        /// Turns a list of ranges into a block headed by the first range's name, with one line per
        /// range: both ends with five decimals in invariant culture, then the length in metres.
        /// Example: 1.2 to 1.45 gives "KP 1.20000 - 1.45000;   250.00 m". An empty list gives an
        /// empty string.
        /// </summary>
        public string GetExportString(List<KpAxisWindow.KPAxisRange> vRanges)
        {
            if (vRanges.Count == 0) return "";
            var rt = vRanges[0].name + ":\r\n";
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            foreach (var rng in vRanges)
            {
                string sKp0 = string.Format(culture, "{0:0.00000}", rng.kp0);
                string sKp1 = string.Format(culture, "{0:0.00000}", rng.kp1);
                // The length is right-aligned in 8 characters with two decimals; kp units are
                // turned into metres by the factor 1000.
                string sLen = string.Format(culture, "{0,8:0.00}", (rng.kp1 - rng.kp0) * 1000);
                rt += "KP " + sKp0 + " - " + sKp1 + "; " + sLen + " m\r\n";
            }
            return rt;
        }

        /// <summary>
        /// Removes the first custom strip matching all four values. Only customStrips changes; the
        /// watch list, the tree node and any strip depending on it are not touched here.
        /// </summary>
        public void RemoveCustomRange(string sRange1, string sRange2, setRules rule, string sName)
        {
            CustomStrip toRemove = null;
            foreach (var cr in this.customStrips)
            {
                if (cr.sName == sName && cr.sRange1 == sRange1 && cr.sRange2 == sRange2 && cr.m_setRule == rule)
                {
                    toRemove = cr;
                    break;
                } 
            }
            if( toRemove != null) customStrips.Remove(toRemove);
        }

        // a new range should be calculated (also callback method)
        public void NewRangeCreated(string sRange1, string sRange2, setRules rule, string sName, System.Drawing.Pen pen, List<string> vDependency)
        {
            var vNames = new List<string>();
            var kphosts = CollectStrips(vNames);

            var vRanges = new List<KpAxisWindow.KPAxisRange>();
            var vRangesL = new List<KpAxisWindow.KPAxisRange>();
            var vRangesR = new List<KpAxisWindow.KPAxisRange>();

            foreach (var host in kphosts)
            {
                // Both operands are asked from every host; hosts without such a strip return an
                // empty list or null, and both cases are skipped.
                var ran = host.collectKpAxisStrip(sRange1, m_kpa.m_dkpmin, m_kpa.m_dkpmax);
                if (ran != null && ran.Count > 0)
                    vRanges.AddRange(ran);
                ran = host.collectKpAxisStrip(sRange2, m_kpa.m_dkpmin, m_kpa.m_dkpmax);
                if (ran != null && ran.Count > 0)
                    vRanges.AddRange(ran);
            }

            foreach (var custom in customStrips)
            {
                if (sRange1 == custom.sName || sRange2 == custom.sName)
                {
                    // A custom strip's merged ranges carry the custom strip's own name, so the
                    // split below assigns them to the correct side.
                    vRanges.AddRange(custom.ranges);

                    // A fresh list is made only when a custom operand is found, so a strip built
                    // from host strips alone keeps a null dependency list, which Tick treats as
                    // independent.
                    if( vDependency == null) vDependency = new List<string>();

                    if( vDependency.IndexOf( custom.sName) == -1)
                        vDependency.Add(custom.sName);
                }
            }


            foreach (var rng in vRanges)
            {
                // With else-if, when both operand names are equal every range goes to the left
                // list and the right list stays empty.
                if (rng.name == sRange1)
                    vRangesL.Add(rng);
                else if (rng.name == sRange2)
                    vRangesR.Add(rng);
            }


            // The watch list keeps each operand name only once, however many custom strips use it.
            if (m_vWatchList.IndexOf(sRange1) == -1) m_vWatchList.Add(sRange1);
            if (m_vWatchList.IndexOf(sRange2) == -1) m_vWatchList.Add(sRange2);

            CustomStrip newCusStrip = new CustomStrip(sRange1, sRange2, vRangesL, vRangesR, rule, sName, pen, vDependency);
            customStrips.Add(newCusStrip);

            //create object to hold the new CustomStrip
            CustomKpAxisRange newRange = new CustomKpAxisRange(sRange1, sRange2, pen, rule, sName, vDependency);
            // The tree node only repeats the parameters; the computed ranges stay in the
            // CustomStrip added just above.
            AddRangeToTree(newRange);
        }

        // add new range to the tree
        public void AddRangeToTree(CustomKpAxisRange newRange)
        {
            // Uses the first existing KpAxis as the parent. If none exists, a new one is created
            // under the topping manager, which is then updated and refreshed so the new axis is
            // registered before children are added.
            var vsels = dm.GetSelectables(KpAxis.s_GetTypeName());
            KpAxis root = null;

            if (vsels.Count == 0)
            {
                var tman = GlobalSingleton.DataModel.GetToppingManager(true);
                var axis = new KpAxis();
                tman.AddChild(axis);
                root = axis;
                tman.Update(tman);
                tman.Refresh(tman);
            }
            else root = (KpAxis)vsels[0];

            if (root == null) //should not happen
                return;

            bool addAlreadyExists = false;
            // Every child is cast to CustomKpAxisRange. If a child of another type is present the
            // cast throws, and the method returns without adding the node or refreshing the tree.
            try
            {
                foreach (var child in root.m_Children)
                {
                    if (((CustomKpAxisRange)child).Equals(newRange))
                    {
                        addAlreadyExists = true;
                        break;
                    }
                }
            }catch (Exception) { return; }


            // A node equal to an existing child is not added again, which matters when Tick
            // recreates strips that are already in the tree.
            if (!addAlreadyExists && root != null)
                root.AddChild(newRange);

            //update the tree
            root.Refresh(root);
            dm.Update(null);
        }

        /// <summary>
        /// Set by Invalidate, camera changes and DirtyCheck; cleared only after the tick handler
        /// has asked the base control to repaint.
        /// </summary>
        bool m_bDirty = true;

        /// <summary>
        /// Deliberately lighter than a real invalidate: the repaint happens on the next tick
        /// notification, so many changes within one tick cost one paint.
        /// </summary>
        public void Invalidate()
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Handles two notifications. A camera change with follow on copies the camera's view into
        /// the panel's zoom and center. Each tick possibly repaints and then runs Tick, so range
        /// fetching always follows a paint.
        /// </summary>
        public void Notify(SelroNor.EDockForm.NotifyCode nCode, DataModel dm)
        {
            if (nCode == EDockForm.NotifyCode.mycode_RunlineCameraChanged)
            {
                if (m_kpaw.m_FollowButton.CheckState == CheckState.Checked)
                {
                    var camera = GlobalSingleton.glp.Camera;
                    double fovx = 0;
                    double fovy = 0;
                    camera.GetFov(out fovx, out fovy);
                    // Visible width equals 2·tan(fovx/2)·distance, converted from centimetres to
                    // kp units by dividing by 100000. Example: a 90° field of view at 50000 cm
                    // gives 2·1·50000/100000 = 1 kp.
                    double span_kp = Math.Tan(0.5 * fovx * Math.PI / 180.0) * camera.CameraDistance_cm * 2.0 / 100000.0;
                    double width_px = this.Size.Width;
                    // The camera target is given in centimetres; multiplying by 0.01 passes metres
                    // to GetKp.
                    double target_kp = dm.GetKp(camera.TargetENZ_cm * 0.01);
                    m_kpa.m_dpxperkp = width_px / span_kp;
                    // 1e300 is the value this code treats as "no kp"; in that case only the zoom
                    // follows the camera and the center stays put.
                    if (target_kp != 1e300)
                        m_kpa.m_dCenter_kp = target_kp;
                    m_bDirty = true;
                    return;
                }
            }
            else if (nCode == EDockForm.NotifyCode.mycode_Tick)
            {
                // OR-assigned so a dirty flag raised earlier is kept; DirtyCheck is keyed by this
                // panel and "d" over the three cursor kps and the zoom.
                m_bDirty |= DirtyCheck.begin(this, "d")
                                    .add(dm.m_dMouseMoveKp)
                                    .add(dm.m_dVideoCursorKp)
                                    .add(dm.m_dCameraTargetKp)
                                    .add(m_kpa.m_dpxperkp)
                                    .isDirty();
                if (m_bDirty)
                {
                    // The base method is called because the panel's own Invalidate only sets the
                    // flag.
                    base.Invalidate();
                    m_bDirty = false;
                }
                Tick();
            }
        }

        /// <summary>
        /// Drops every custom strip and all watch state; the shown strip table on the data model
        /// and the nodes in the tree are left as they are.
        /// </summary>
        internal void Reset()
        {
            customStrips.Clear();
            m_vWatchList.Clear();
            m_vWatchRanges.Clear();
            m_vRanges.Clear();
        }

        /// <summary>
        /// Called by an animation; only "zoom" is handled, and its value is pixels per kp, not a
        /// scale factor.
        /// </summary>
        public void SetAnimatingVariable(string sName, double dValue)
        {
            if (sName == "zoom")
            {
                m_kpa.m_dpxperkp = dValue;
                Invalidate();
            }
        }
        #endregion

        #region events

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Sends the whole application to the kp under the pointer, regardless of the follow
        /// button.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            GlobalSingleton.gotokp(m_kpa.px2kp(e.X));
        }

        /// <summary>
        /// Middle-button drag pans the view so the axis follows the pointer. Example: at 100 px per
        /// kp a 50 px drag to the right moves the center 0.5 kp to the left. Any other move
        /// publishes the pointed kp as the shared mouse position and ends a drag.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                // The first middle-button move of a drag has no earlier position yet, so it only
                // records one.
                if (m_nMousex != -1)
                {
                    double deltakp = (e.X - m_nMousex) / m_kpa.m_dpxperkp;
                    double centerkp = m_kpa.m_dCenter_kp - deltakp;

                    m_kpa.m_dCenter_kp = centerkp;
                    if (m_kpaw.m_FollowButton.CheckState == CheckState.Checked)
                    {
                        GlobalSingleton.gotokp(centerkp);
                    }
                    Invalidate();
                }
                m_nMousex = e.X;
                m_nMousey = e.Y;
                // Clears the shared touch state during a drag so other views show no hover point
                // while panning.
                MouseTouchInfo.SetTouchNothing();
                GlobalSingleton.updateAllViews();
            }
            else
            {
                EVector3D p = GlobalSingleton.getConvenientPositionForKP_cm(m_kpa.px2kp(e.X));
                MouseTouchInfo.SetTouch(this, GlobalSingleton.DataModel.GetKpProvider(), p);
                GlobalSingleton.updateAllViews();

                // Resetting the stored x to -1 makes the next middle-button move start a new drag
                // instead of jumping.
                m_nMousex = -1;
                m_nMousex = -1;
            }
        }

        /// <summary>
        /// Divides pixels per kp by the scale, so a scale above 1 zooms out and below 1 zooms in.
        /// With follow on, the camera's screen width becomes the panel width in kp units times 1000
        /// m. Example: 800 px at 400 px per kp gives 2000 m.
        /// </summary>
        protected void Zoom(double scale)
        {
            m_kpa.m_dpxperkp *= 1.0 / scale;
            if (m_kpaw.m_FollowButton.CheckState == CheckState.Checked)
            {
                double screenWidth_m = 1000 * this.Width * 1.0 / m_kpa.m_dpxperkp;
                GlobalSingleton.glp.Camera.screenWidth_m = screenWidth_m;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // The wheel delta becomes a scale factor, so wheel direction decides whether the view
            // zooms in or out.
            double mag = Alvetro.Utils.EUtil.getScaleMagnitudeFromMouseWheelDelta(e.Delta);
            Zoom(mag);
        }

        // this is a cursor like in kpAxis window
        void DrawCursors(KpAxisWindow.DrawParameters kpa)
        {
            float x = 0;
            Graphics g = kpa.g;
            float top = ClientRectangle.Top;
            float bot = ClientRectangle.Bottom;
            float right = ClientRectangle.Right;
            if (dm.m_dCameraTargetKp != 1e300)
            {
                x = kpa.kp2px(dm.m_dCameraTargetKp);
                if (0 <= x && x < right)
                {
                    Pen p = new Pen(GlobalSingleton.getTargetCursorColor(), 2.0f);
                    g.DrawLine(p, x, top, x, bot);
                }
            }
            if (dm.m_dMouseMoveKp != 1e300)
            {
                x = kpa.kp2px(dm.m_dMouseMoveKp);
                if (0 <= x && x < right)
                {
                    Pen p = new Pen(GlobalSingleton.getMouseCursorColor(), 2.0f);
                    g.DrawLine(p, x, top, x, bot);
                }
            }
            if (dm.m_dVideoCursorKp != 1e300)
            {
                x = kpa.kp2px(dm.m_dVideoCursorKp);
                if (0 <= x && x < right)
                {
                    Pen p = new Pen(Color.FromArgb(150, 255, 150), 2.0f);
                    g.DrawLine(p, x, top, x, bot);
                }
            }
        }


        // return the list of views
        List<KpAxisDrawable> CollectStrips( List<string> vNames)
        {
            List<KpAxisDrawable> kphosts = dm?.colectKpAxisHosts();
            List<string> myvnames = new List<string>();

            if (vNames != null)
            {
                foreach (var host in kphosts)
                {
                    // The scratch list is cleared for each host because getStripNames adds to it.
                    myvnames.Clear();
                    host.getStripNames(myvnames);
                    foreach (var n in myvnames)
                    {
                        if (!vNames.Contains(n))
                            vNames.Add(n);
                    }
                }
            }
            return kphosts;
        }

        /// <summary>
        /// Paints the background, then the ticks and labels in a 20 px bottom margin, then the
        /// cursors and one equal-height band per shown strip. It also stores the visible kp window
        /// in m_kpa, which Tick, export and custom strip creation read later.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Counted before the null check, so Tick still sees a change even when nothing could
            // be drawn.
            m_nPaintCount++;
            if (dm == null) return;
            Graphics g = e.Graphics;

            var rt = ClientRectangle;
            var l = rt.Left;
            var r = rt.Right;
            var t = rt.Top;
            var b = rt.Bottom;
            // The bottom 20 px are reserved for tick labels; h is the height left for the strip
            // bands.
            b -= 20;

            var h = b - t;
            g.FillRectangle(new SolidBrush(AlvetroThemeColors.GraphBackground), 0, t, r, h);
            g.FillRectangle(SystemBrushes.Control, 0, b, r, 20);


            var w = (double)ClientRectangle.Width;
            var span_kp = w / m_kpa.m_dpxperkp;
            m_kpa.m_dCenter_px = w * 0.5;
            m_kpa.g = g;



            Font font = EUtil.newFont("verdana", 8);
            m_kpa.f = font;



            double kpwidth = ClientRectangle.Width / m_kpa.m_dpxperkp;
            // Visible window is center ± half the width in kp units. Example: 800 px at 400 px per
            // kp centered on kp 10 gives kp 9 to 11.
            m_kpa.m_dkpmin = m_kpa.m_dCenter_kp - kpwidth * 0.5;
            m_kpa.m_dkpmax = m_kpa.m_dCenter_kp + kpwidth * 0.5;


            // tick
            double targettickcount = w / 80.0;
            var targetminkptick = span_kp / targettickcount;
            // The axis is laid out in the current display unit; each tick is turned back into kp
            // units below before it is placed.
            double center = Alvetro.Utils.GlobalUnitScheme.GetKPValue(m_kpa.m_dCenter_kp);
            double span = Alvetro.Utils.GlobalUnitScheme.GetKPValue(span_kp);
            double minkp = Alvetro.Utils.GlobalUnitScheme.GetKPValue(targetminkptick);
            m_TickedAxis.Setup(center, span, minkp);
            var kpBrush = new SolidBrush(AlvetroThemeColors.GraphText);

            Pen pen = new Pen( EUtil.boostColor( SystemColors.Control , 1 ) );

            foreach (var kpstr in m_TickedAxis.m_vTicks)
            {
                double kp = Alvetro.Utils.GlobalUnitScheme.GetKPValueInKP(kpstr);
                string s = EUtil.FormatWithKPUnit(kp, 3);
                var sizef = g.MeasureString(s, font);
                float x = m_kpa.kp2px(kp);
                g.DrawString(s, font, kpBrush, x - sizef.Width * .5f, b + 3);
                g.DrawLine(pen, x, t, x, b);
            }


            // Without a kp provider the cursors mean nothing, so a notice is drawn in their place;
            // the strip bands are still painted.
            if (dm.GetKpProvider(null) == null)
            {
                g.DrawString("NO RUNLINE", font, Brushes.Gray, 0, 0);
            }
            else
            {
                DrawCursors(m_kpa);
            }

            var vNames = new List<string>();
            CollectStrips( vNames );

            // add customs as options
            foreach (var custom in customStrips)
            {
                vNames.Add(custom.sName);
            }

            int a = 0;
            foreach (var shownStrip in m_vShownStripsTable)
            {
                // Bands split h evenly using integer arithmetic. Example: h = 300 with three
                // strips gives 0-100, 100-200 and 200-300.
                m_kpa.y0_px = (a) * h / m_vShownStripsTable.Count;
                m_kpa.y1_px = (a + 1) * h / m_vShownStripsTable.Count;

                int nr = 0;
                foreach (var rng in m_vRanges)
                {
                    // Names are compared case-insensitively, so a shown entry matches host and
                    // custom ranges whatever their capitalisation.
                    if (string.Equals(rng.name, shownStrip, StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_kpa.DrawRange(rng);
                        nr++;
                    }
                }

                foreach (var cs in customStrips)
                {
                    foreach (var rng in cs.ranges)
                    {
                        if (string.Equals(rng.name, shownStrip, StringComparison.InvariantCultureIgnoreCase))
                        {
                            m_kpa.DrawRange(rng);
                            nr++;
                        }
                    }
                }
                // No range in this band means the strip has no events in the last fetched window,
                // or this is the first paint before Tick fetched any.
                if (nr == 0)
                {
                    // Here x holds the band's vertical middle and y the panel's horizontal middle,
                    // which is why they are passed swapped to DrawString.
                    var x = (m_kpa.y0_px + m_kpa.y1_px) * .5f;
                    var y = (float)ClientSize.Width * .5f;
                    var sf = new StringFormat();
                    sf.Alignment = StringAlignment.Center;
                    sf.LineAlignment = StringAlignment.Center;
                    g.DrawString("NO SUCH EVENTS", font, Brushes.Red, y, x);
                }

                g.DrawString(shownStrip, font, new SolidBrush(AlvetroThemeColors.GraphText), 0, m_kpa.y0_px + 1);
                g.DrawLine(Pens.DimGray, 0, (float)m_kpa.y1_px, (float)w, (float)m_kpa.y1_px);
                a++;
            }
        }

        /// <summary>
        /// Does work only when a paint happened since the last call. It refetches the shown strips'
        /// ranges for the window recorded by that paint. Then, more than three seconds after the
        /// last check, it re-collects the watched operand strips and rebuilds all custom strips if
        /// any range count or end changed.
        /// </summary>
        public void Tick()
        {
            if (m_nPaintCount != m_nOldPaintCount)
            {
                var vNames = new List<string>();
                var kphosts = CollectStrips(vNames);

                m_vRanges.Clear();
                int n = 0;
                for (int i = 0; i < m_vShownStripsTable.Count; i++)
                {
                    // n advances together with i, so this reads the i-th shown strip.
                    string s = m_vShownStripsTable[n];


                    foreach (var host in kphosts)
                    {
                        var ran = host.collectKpAxisStrip(s, m_kpa.m_dkpmin, m_kpa.m_dkpmax);
                        if (ran != null && ran.Count > 0)
                            m_vRanges.AddRange(ran);
                    }

                    ++n;
                }

                // this part check for watched ranges, if they changed then we destroy and recreate all custom ranges
                var ts = DateTime.Now - lastCheck;
                if (ts.TotalSeconds > 3 && m_vWatchList.Count > 0)
                {

                    var newWatchRanges = new List<KpAxisWindow.KPAxisRange>();
                    for (int i = 0; i < m_vWatchList.Count; i++)
                    {
                        foreach (var host in kphosts)
                        {
                            var ran = host.collectKpAxisStrip(m_vWatchList[i], m_kpa.m_dkpmin, m_kpa.m_dkpmax);
                            if (ran != null && ran.Count > 0)
                                newWatchRanges.AddRange(ran);
                        }
                    }

                    bool rangeChanged = false;
                    if (newWatchRanges.Count != m_vWatchRanges.Count) rangeChanged = true;
                    else
                    {
                        // The comparison is by position in the list, so the same ranges returned
                        // in another order also count as a change.
                        for (int i = 0; i < newWatchRanges.Count; i++)
                        {
                            if (newWatchRanges[i].kp0 != m_vWatchRanges[i].kp0 || newWatchRanges[i].kp1 != m_vWatchRanges[i].kp1)
                                rangeChanged = true;
                        }
                    }

                    if (rangeChanged)
                    {
                        // Delete all process custom range ... 

                        List<CustomStrip> oldCustomStrips = new List<CustomStrip>();

                        // The copies share their range and dependency lists with the originals,
                        // which is enough because the originals are only dropped from the list,
                        // not altered.
                        for (int i = 0; i < this.customStrips.Count; i++)
                        {
                            oldCustomStrips.Add(new CustomStrip(this.customStrips[i])); 
                        }

                        // destroy all!!
                        customStrips.Clear();

                        // recreate the first level customs

                        var namesList = new List<string>();
                        var idepList = new List<CustomStrip>();
                        foreach (var cstrip in oldCustomStrips)
                        {
                            if (cstrip.m_vDependency == null || cstrip.m_vDependency.Count < 1)
                            // does not depend on any other list
                            {
                                // Strips without dependencies are rebuilt first, from the current
                                // host data; their names then allow dependent strips to be
                                // rebuilt.
                                NewRangeCreated(cstrip.sRange1, cstrip.sRange2, cstrip.m_setRule, cstrip.sName, cstrip.m_Pen, null);
                                namesList.Add(cstrip.sName);
                            }
                            else //store this strip for recreating later
                            {
                                idepList.Add(cstrip);
                            }
                        }

                        // recreate custom ranges that depend on the already existing ...
                        int itry = 0;
                        // Repeatedly picks the first strip whose dependencies all exist, rebuilds
                        // it and starts over from index 0. Example: C depends on B, B depends on
                        // A; after A, C is skipped, B is built, and then C. A strip whose
                        // dependency never reappears stops the loop when itry reaches the count
                        // and is dropped.
                        while (idepList.Count > 0 && itry < idepList.Count) //NOTE: this only works if all idep depend on another name
                        {
                            var cs = idepList[itry];
                            bool bFound = true;
                            foreach (var name in cs.m_vDependency)
                            {
                                if (namesList.IndexOf(name) == -1)
                                {
                                    bFound = false;
                                    break;
                                }
                            }
                            if (bFound)
                            {
                                NewRangeCreated(cs.sRange1, cs.sRange2, cs.m_setRule, cs.sName, cs.m_Pen, cs.m_vDependency);
                                idepList.Remove(cs);
                                namesList.Add(cs.sName); //keep track of custom ranges that were created just now
                                itry = 0;
                            }
                            else
                            {
                                itry++;
                            }
                            
                        }


                        // after all, clean copied ranges
                        oldCustomStrips.Clear();
                    }

                    // The snapshot and the timer are updated even when nothing changed, so the
                    // next comparison waits another three seconds.
                    m_vWatchRanges = newWatchRanges;
                    lastCheck = DateTime.Now;
                }

                m_nOldPaintCount = m_nPaintCount;
            }
        }


        /// <summary>
        /// Concatenates both inputs and merges them, so overlapping or touching parts of either
        /// side become single ranges.
        /// </summary>
        static List<KpAxisWindow.KPAxisRange> Union(List<KpAxisWindow.KPAxisRange> vRanges1, List<KpAxisWindow.KPAxisRange> vRanges2, string sNewName, Pen pen)
        {
            var vTmp = new List<KpAxisWindow.KPAxisRange>();
            vTmp.AddRange(vRanges1);
            vTmp.AddRange(vRanges2);
            return MergeRanges(vTmp, sNewName, pen);
        }

        /// <summary>
        /// Merges each side, then sweeps over all range ends, flipping a per-side inside flag at
        /// each one. A range opens when both flags are set and closes at the next end. Example: A =
        /// [0,5], B = [3,8] gives events 0A 3B 5A 8B; the start is 3 and the close at 5 gives
        /// [3,5].
        /// </summary>
        static List<KpAxisWindow.KPAxisRange> Intersection(List<KpAxisWindow.KPAxisRange> vRanges1, List<KpAxisWindow.KPAxisRange> vRanges2, string sNewName, Pen pen)
        {
            var vRanges = new List<KpAxisWindow.KPAxisRange>();
            var vRngsChecks = new List<KpAxisWindow.KPAxisRange.RngCheck>();
            var mran1 = MergeRanges(vRanges1, sNewName, pen);
            var mran2 = MergeRanges(vRanges2, sNewName, pen);
            // r1 and r2 only tag each event with the side it came from; their kp values are never
            // used as range ends.
            var r1 = new KpAxisWindow.KPAxisRange(1.0, 1.0);
            var r2 = new KpAxisWindow.KPAxisRange(2.0, 2.0);
            foreach (var rng in mran1)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp0,r1 )); // 1st range
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp1, r1));
            }
            foreach (var rng in mran2)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp0, r2)); // 2nd range
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp1, r2));
            }
            vRngsChecks.Sort();
            bool b1 = false, b2 = false;
            // Int32.MinValue serves as the "no open range" marker, so a real intersection starting
            // exactly at that value would not be emitted.
            double kpStart = Int32.MinValue;
            for (int n=0; n<vRngsChecks.Count;n++)
            {
                if (vRngsChecks[n].m_rng == r1)
                    b1 ^= true;
                if (vRngsChecks[n].m_rng == r2)
                    b2 ^= true;
                if (b1 && b2)
                    kpStart = vRngsChecks[n].m_d;
                else if (kpStart != Int32.MinValue)
                {
                    var nrange = new KpAxisWindow.KPAxisRange();
                    nrange.kp0 = kpStart;
                    nrange.kp1 = vRngsChecks[n].m_d;
                    nrange.name = sNewName;
                    nrange.pen = pen;
                    vRanges.Add(nrange);
                    kpStart = Int32.MinValue;
                }
            }
            return vRanges;
        }

        /// <summary>
        /// Same sweep as Intersection, but output covers places where exactly one side is inside.
        /// Example: A = [0,5], B = [3,8]. The start is 0 and 3B closes [0,3]; 5A starts at 5 and
        /// 8B, with both out, closes [5,8].
        /// </summary>
        static List<KpAxisWindow.KPAxisRange> SymmDiff(List<KpAxisWindow.KPAxisRange> vRanges1, List<KpAxisWindow.KPAxisRange> vRanges2, string sNewName, Pen pen)
        {
            // The symmetric difference of two sets is the set of elements which are in either of the sets and not in their intersection
            var vRanges = new List<KpAxisWindow.KPAxisRange>();
            var vRngsChecks = new List<KpAxisWindow.KPAxisRange.RngCheck>();
            var mran1 = MergeRanges(vRanges1, sNewName, pen);
            var mran2 = MergeRanges(vRanges2, sNewName, pen);
            var r1 = new KpAxisWindow.KPAxisRange(1.0, 1.0);
            var r2 = new KpAxisWindow.KPAxisRange(2.0, 2.0);
            foreach (var rng in mran1)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp0, r1)); // 1st range
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp1, r1));
            }
            foreach (var rng in mran2)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp0, r2)); // 2nd range
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp1, r2));
            }
            vRngsChecks.Sort();
            bool b1 = false, b2 = false;
            double kpStart = Int32.MinValue;
            for (int n = 0; n < vRngsChecks.Count; n++)
            {
                if (vRngsChecks[n].m_rng == r1)
                    b1 ^= true;
                if (vRngsChecks[n].m_rng == r2)
                    b2 ^= true;
                // A range closes when both sides become inside, leaving "only one" coverage, or
                // when both become outside while a range is open.
                if (b1 && b2 || (!b1 && !b2 && kpStart != Int32.MinValue) )
                {
                    var nrange = new KpAxisWindow.KPAxisRange();
                    nrange.kp0 = kpStart;
                    nrange.kp1 = vRngsChecks[n].m_d;
                    nrange.name = sNewName;
                    nrange.pen = pen;
                    vRanges.Add(nrange);
                    kpStart = Int32.MinValue;
                }
                else if( kpStart == Int32.MinValue)
                    kpStart = vRngsChecks[n].m_d;
            }
            // close last range (if it still open at the end)
            if (kpStart != Int32.MinValue)
            {
                var nrange = new KpAxisWindow.KPAxisRange();
                nrange.kp0 = kpStart;
                nrange.kp1 = vRngsChecks[vRngsChecks.Count-1].m_d;
                nrange.name = sNewName;
                nrange.pen = pen;
                vRanges.Add(nrange);
            }
            return vRanges;

        }

        /// <summary>
        /// Returns the parts of the first side not covered by the second, both merged first.
        /// Example: A = [0,10], B = [3,5]. 0A starts, 3B closes [0,3], 5B restarts at 5 while A is
        /// still inside, and 10A closes [5,10].
        /// </summary>
        static List<KpAxisWindow.KPAxisRange> Subsection(List<KpAxisWindow.KPAxisRange> vRanges1, 
            List<KpAxisWindow.KPAxisRange> vRanges2, string sNewName,
            Pen pen)
        {
            var vRanges = new List<KpAxisWindow.KPAxisRange>();
            var vRngsChecks = new List<KpAxisWindow.KPAxisRange.RngCheck>();
            
            var mran1 = MergeRanges(vRanges1, sNewName, pen);
            var mran2 = MergeRanges(vRanges2, sNewName, pen);


            var r1 = new KpAxisWindow.KPAxisRange(1.0, 1.0);
            var r2 = new KpAxisWindow.KPAxisRange(2.0, 2.0);
            foreach (var rng in mran1)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp0,r1 )); // 1st range
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp1, r1));
            }
            foreach (var rng in mran2)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp0, r2)); // 2nd range
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp1, r2));
            }
            vRngsChecks.Sort();
            bool b1 = false, b2 = false;
            // A starts at 0.0 rather than at a marker; every emission is preceded by a start set
            // in this sweep when the inputs are merged ranges.
            double kpStart = 0.0;
            for (int n=0; n<vRngsChecks.Count;n++)
            {
                if (vRngsChecks[n].m_rng == r1)
                {
                    b1 ^= true;
                    if ( b1 && !b2)
                        kpStart = vRngsChecks[n].m_d;
                    if (!b1 && !b2)
                    {
                        var nrange = new KpAxisWindow.KPAxisRange();
                        nrange.kp0 = kpStart;
                        nrange.kp1 = vRngsChecks[n].m_d;
                        nrange.name = sNewName;
                        nrange.pen = pen;
                        vRanges.Add(nrange);
                    }
                }
                if (vRngsChecks[n].m_rng == r2)
                {
                    b2 ^= true;
                    if (b2)
                    {
                        if (b1)
                        {
                            var nrange = new KpAxisWindow.KPAxisRange();
                            nrange.kp0 = kpStart;
                            nrange.kp1 = vRngsChecks[n].m_d;
                            nrange.name = sNewName;
                            nrange.pen = pen;
                            vRanges.Add(nrange);
                        }
                    }
                    if (!b2)
                        if (b1)
                            kpStart = vRngsChecks[n].m_d;
                }
                            
            }
            return vRanges;
        }

        /// <summary>
        /// Pairs the end of a first-side range with the next start of a second-side range. Example:
        /// ends at 2 and 4 with starts at 3 and 6 give [2,3] and [4,6]. Extra ends before a start
        /// are ignored: ends 1 and 2 with start 3 give [1,3]. Inputs are not merged first, and
        /// fewer than two events give an empty result.
        /// </summary>
        static List<KpAxisWindow.KPAxisRange> Range(List<KpAxisWindow.KPAxisRange> vRanges1, List<KpAxisWindow.KPAxisRange> vRanges2, string sNewName, Pen pen)
        {
            var vRanges = new List<KpAxisWindow.KPAxisRange>();
            var vRngsChecks = new List<KpAxisWindow.KPAxisRange.RngCheck>();
            var r1 = new KpAxisWindow.KPAxisRange();
            var r2 = new KpAxisWindow.KPAxisRange();
            

            for (int n=0; n<vRanges1.Count;n++)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(vRanges1[n].kp1, r1));
            }
            for (int n = 0; n < vRanges2.Count; n++)
            {
                vRngsChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(vRanges2[n].kp0, r2));
            }
            vRngsChecks.Sort();

            if ( vRngsChecks.Count > 1)
            {
                double kpStart = Int32.MinValue;
                var lookFor = r1;

                for (int n=0; n<vRngsChecks.Count;n++)
                {
                    if (vRngsChecks[n].m_rng == lookFor)
                    {
                        if( kpStart == Int32.MinValue)
                        {
                            kpStart = vRngsChecks[n].m_d;
                            lookFor = r2;
                        }
                        else
                        {
                            var nrange = new KpAxisWindow.KPAxisRange();
                            nrange.kp0 = kpStart;
                            nrange.kp1 = vRngsChecks[n].m_d;
                            nrange.name = sNewName;
                            nrange.m_bCustomRange = true ; //will make it be deleted when reading new files, but should not happen for static ranges
                            nrange.pen = pen;
                            vRanges.Add(nrange);
                            kpStart = Int32.MinValue;
                            lookFor = r1;
                        }
                    }
                }
            }
            return vRanges;
        }

        /// <summary>
        /// Merge ranges 
        /// </summary>
        /// <param name="vRanges">Collection of ranges with overlaps in the sense that more than one range can have
        /// the same rng.kp1 value. there is allowed gaps. </param>
        /// <param name="sName"></param>
        /// <param name="pen"></param>
        /// <returns></returns>
        static List<KpAxisWindow.KPAxisRange> MergeRanges(List<KpAxisWindow.KPAxisRange> vRanges, string sName, Pen pen)
        {
            var vCreatedRanges = new List<KpAxisWindow.KPAxisRange>();
            var vChecks = new List<KpAxisWindow.KPAxisRange.RngCheck>();

            foreach (var rng in vRanges)
            {
                vChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp0, rng));
                vChecks.Add(new KpAxisWindow.KPAxisRange.RngCheck(rng.kp1, rng));
            }

            vChecks.Sort(); //all ranges sorted in growing kp order

            //Proccess the ranges checking for contains, Intersection, etc...
            double min = Int32.MaxValue;
            List<KpAxisWindow.KPAxisRange> vWorking = new List<KpAxisWindow.KPAxisRange>();
            for (int i = 0; i < vChecks.Count; i++)
            {
                int n = vWorking.IndexOf(vChecks[i].m_rng);
                if (n != -1)//exists already in the list must be removed
                {
                    vWorking.Remove(vChecks[i].m_rng);
                    if (vWorking.Count == 0)
                    {
                        KpAxisWindow.KPAxisRange rng = new KpAxisWindow.KPAxisRange();
                        // Every merged range is flagged as custom and takes the given name and
                        // pen, whatever names the inputs carried.
                        rng.m_bCustomRange = true;
                        rng.kp0 = min;
                        rng.kp1 = vChecks[i].m_d;
                        rng.pen = pen;
                        rng.name = sName;
                        vCreatedRanges.Add(rng);

                        min = Int32.MaxValue;
                        
                    }
                }
                else
                {
                    vWorking.Add(vChecks[i].m_rng);
                    if (min == Int32.MaxValue) min = vChecks[i].m_d;
                }
            }
            return vCreatedRanges;
        }

        #region keyboard events

        /// <summary>
        /// Arrow keys are normally handled as navigation keys and never reach OnKeyDown, so they
        /// are forwarded here before the normal processing; only Left and Right have an effect.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message m, Keys keyData)
        {
            if (keyData == Keys.Up ||
                keyData == Keys.Down ||
                keyData == Keys.Left ||
                keyData == Keys.Right)
            {
                var oka = new KeyEventArgs(keyData);
                OnKeyDown(oka);
            }

            return base.ProcessCmdKey(ref m, keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Left)
                onPan(-0.10);

            if (e.KeyData == Keys.Right)
                onPan(+0.10);
        }

        void onPan(double fracx)
        {
            // Pans by a fraction of the visible kp window. Example: a 2 kp window with -0.10 moves
            // the center 0.2 kp to the left.
            double pan = (m_kpa.m_dkpmax - m_kpa.m_dkpmin) * fracx;
            double c_kp = m_kpa.m_dCenter_kp + pan;

            m_kpa.m_dCenter_kp = c_kp;
            if (m_kpaw.m_FollowButton.CheckState == CheckState.Checked)
                GlobalSingleton.gotokp(c_kp);
            Invalidate();
        }

        #endregion

        #endregion

        #endregion

        #region classes

        //This class is to keep track of created ranges so they can be recreated 
        [DebuggerDisplay("Custom Range: {sName} ({sRange1}, {sRange2})")]
        public class CustomStrip
        {
            /// <summary>
            /// Names of custom strips this one was built from; null or empty means it depends only
            /// on host strips and is rebuilt first.
            /// </summary>
            public List<string> m_vDependency = null;

            /// <summary>
            /// Copy that shares the pen, range list and dependency list with the source.
            /// </summary>
            public CustomStrip( CustomStrip cr)
            {
                this.sName = cr.sName;
                this.sRange1 = cr.sRange1;
                this.sRange2 = cr.sRange2;
                this.m_Pen = cr.m_Pen;
                this.m_setRule = cr.m_setRule;
                this.ranges = cr.ranges;
                this.m_vDependency = cr.m_vDependency;
            }
            /// <summary>
            /// Stores the parameters, applies the chosen set rule to the two operand range lists,
            /// then merges the result, so ranges always holds non-overlapping ranges named sName
            /// and drawn with pen.
            /// </summary>
            public CustomStrip(string sRange1, string sRange2, List<KpAxisWindow.KPAxisRange> vRanges1, List<KpAxisWindow.KPAxisRange> vRanges2, setRules setRule, string sName,System.Drawing.Pen pen, List<string> vDependency)
            {

                this.sRange1 = sRange1;
                this.sRange2 = sRange2;
                this.m_Pen = pen;
                this.m_setRule = setRule;
                this.sName = sName;
                this.m_vDependency = vDependency;

                List<KpAxisWindow.KPAxisRange> finalRange = null;
                var ps = pen;
                switch (setRule)
                {
                    case setRules.Intersect:
                        finalRange = KpAxisStripsPanel.Intersection(vRanges1, vRanges2, sName, ps);
                        break;
                    case setRules.Union:
                        finalRange = KpAxisStripsPanel.Union(vRanges1, vRanges2, sName, ps);
                        break;
                    case setRules.Sub_Section:
                        finalRange = KpAxisStripsPanel.Subsection(vRanges1, vRanges2, sName, ps);
                        break;
                    case setRules.Symmetric_Difference:
                        finalRange = KpAxisStripsPanel.SymmDiff(vRanges1, vRanges2, sName, ps);
                        break;
                    case setRules.Range:
                        finalRange = KpAxisStripsPanel.Range(vRanges1, vRanges2, sName, ps);
                        break;
                    default:
                        break;
                }

                // Merging again after the operation joins result pieces that touch or overlap, for
                // example from Range.
                this.ranges = KpAxisStripsPanel.MergeRanges(finalRange, sName, ps);
            }
            public string sName, sRange1, sRange2;

            /// <summary>
            /// This default is overwritten by both constructors.
            /// </summary>
            public Pen m_Pen = new System.Drawing.Pen(System.Drawing.Color.Red, 2.0f);
            public List<KpAxisWindow.KPAxisRange> ranges = new List<KpAxisWindow.KPAxisRange>();
            public setRules m_setRule;
        };
        #endregion
    }
}
