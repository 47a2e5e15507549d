/*
 * Part of the DataModel class that handles periodic housekeeping and UI glue around the data tree.
 * It gathers views to redraw from dirty objects, checks open forms and closes dock forms whose
 * owner has left the tree, and fills the info window. It ticks timer listeners and draws draw
 * listeners, both held through WeakReference lists. It also shows and hides the raw-points and
 * beam-range overlay forms, computes KP values along point lists, and applies geodesy chosen in
 * dialogs or received as NaviSuite projection data. The projection-data overload of setGeodesy
 * builds a SimpleGeodesy, with an optional datum shift, and passes it to the simpler overload,
 * which stores it and refreshes the title and the views.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using Alvetro.Utils.Usage;
using NaviModel.DrawingStructure;
using NaviModel.Runline;
using NaviModel.Workspace;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Point = System.Drawing.Point;

namespace NaviModel
{
    /// <summary>
    /// This is the first thing in the NaviModel library that is seen by the SelroNor controls.  All of the document title bar, tree control and
    /// main window functionality is based on objects within here, so when changing that interface, note that it will also affect this class.
    /// The next most important thing in this project is the database - <see cref="EDatabase"/>.
    /// </summary>
    public partial class DataModel : ENMSelectable,   // inherit from ENMSelectable
                             IDocument,    // implement IDocument so public functions can be used by MF
                             CaltaTec.IDrawRoot,    // IDrawRoot (drawings in 3D)
                             Alvetro.Common.ESerializer.IObjectFactory,    // custom serialization
                             CaltaTec.GLParameters.IGraphicsErrorListener,
                             CaltaTec.ECamera.IListener,
                             AsciiExportForm.ErrorListener,
                             Alvetro.Utils.ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// this is used to distribute changes to the views, because if we update the view every time the data model changes, it's too much
        /// all views are updated the next start of the render loop after an update()
        /// changes in the data model will notify the elements of the datamodel (by setting an invalid state).  Moving the mouse in the 3D,
        /// the mouse tool will notify the data model of changes (by calling the update() method).  Both these things will invalidate
        /// visible objects, and trigger a new render round.
        /// </summary>
        private List<int> popViewsToUpdate()
        {
            // The lock on dirtyObjects makes reading the views and clearing the set one step with
            // respect to any other code that locks the same list.
            lock (dirtyObjects)
            {
                List<int> viewsToUpdateUnique = new List<int>();

                if (dirtyObjects.Count > 0)
                {
                    foreach (ENMSelectable o in dirtyObjects)
                    {
                        viewsToUpdateUnique.AddRange(o.getViewsWhereVisible());
                    }

                    // The set is cleared while still locked, so objects marked dirty after this
                    // point are picked up by the next call.
                    dirtyObjects.Clear();
                }

                return viewsToUpdateUnique;
            }
        }

        /// <summary>
        /// Returns the Vessel with ObjectNo 0 among the children of the project's NaviPac
        /// connection node. It returns null when there is no project, no such node, or no such
        /// vessel; vessels with any other number are skipped.
        /// </summary>
        public Vessel getVessel()
        {
            EProject prj = getChild<EProject>();
            if (prj == null)
            {
               return null;
            }

            NaviPacConnectionNode naviPacNode = prj.getChild<NaviPacConnectionNode>();
            if (naviPacNode == null)
            {
                return null;
            }

            foreach (object sel in naviPacNode.m_Children)
            {
                Vessel v = sel as Vessel;
                if (v != null && v.ObjectNo == 0)
                {
                    return v;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs checkForm on every open form. Enumerating Application.OpenForms throws if the
        /// collection changes meanwhile, so the catch restarts the whole walk. With the default of
        /// 3 that allows at most four passes, after which the exception is dropped.
        /// </summary>
        void formDiagnostics(int retry = 3)
        {
            try
            {
                foreach (Form form in Application.OpenForms)
                {
                    checkForm(form);
                }
            }
            catch (Exception)
            {
                if (retry > 0)
                {
                    formDiagnostics(--retry);
                }
            }
        }

        void checkForm(Form form)
        {
            // Docking-library and framework forms are excluded by a substring match on the full
            // type name, so only application forms are checked.
            string fullName = form.GetType().FullName;
            if (fullName.Contains("WeifenLuo.WinFormsUI"))
            {
                return;
            }

            if (fullName.Contains("System.Windows.Forms"))
            {
                return;
            }

            // setting gathers one line per failed check; if it is still empty after both checks,
            // the form passes.
            string setting = "";

            if (!formHasProperParent(form))
            {
                setting += "\nParent is not correct (should be GlobalSingleton.MF)";
            }

            if (!formHasProperTaskBarSetting(form))
            {
                setting += "\nShowInTaskbar is not correct, set it to false";
            }

            if (setting == "")
            {
                return;
            }

            // The full type name is the key in the Temp settings, so the warning appears once per
            // form type. The first time, getBool returns its default true and the flag is set to
            // false before the box shows. Later checks of any form of that type return silently.
            string key = form.GetType().FullName;

            if (Alvetro.Common.Utils.Temp.getBool(key, true))
            {
                Alvetro.Common.Utils.Temp.setBool(key, false);
                EMessageBox.Show(key + "\n" + setting, "FORM HAS ERRORS", "I'll check it out");
            }
        }

        /// <summary>
        /// MainForm is the only form expected in the taskbar; every other form must have
        /// ShowInTaskbar set to false.
        /// </summary>
        private bool formHasProperTaskBarSetting(Form form)
        {
            if (form is MainForm)
            {
                return form.ShowInTaskbar == true;
            }
            else
            {
                return form.ShowInTaskbar == false;
            }
        }

        private bool formHasProperFont(Form form)
        {
            if (form.Font.Name == "Gadugi")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A form passes if it is the main form, is parented to it, sits in a DockPane, has any
        /// owner, or is shown modally. Only a form that meets none of these fails.
        /// </summary>
        private bool formHasProperParent(Form form)
        {
            if (form == GlobalSingleton.MF)
            {
                return true;
            }
            if (form.Parent == GlobalSingleton.MF)
            {
                return true;
            }

            if (form.Parent is DockPane)
            {
                return true;
            }

            if (form.Owner != null)
            {
                return true;
            }

            if (form.Modal)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each open dock form is first moved back on screen if needed, then checked for an
        /// orphaned owner. The forms marked for closing are closed in a second loop, after all of
        /// them have been examined.
        /// </summary>
        private void cleanupOpenForms()
        {
            List<EDockForm> vclose = new List<EDockForm>();
            foreach (EDockForm df in getOpenForms())
            {
                MainForm.fixOutsideScreenForm(df);

                IfOwnerDoesNotExistInTreeAddItToClose(vclose, df);
            }

            foreach (EDockForm df in vclose)
            {
                ((Form)df).Close();
            }
        }

        /// <summary>
        /// A form with no owner is left open. For a DrawingPolyline owner the tree check is made on
        /// its MyParent instead, so the form stays open while that parent is still in the tree.
        /// </summary>
        private void IfOwnerDoesNotExistInTreeAddItToClose(List<EDockForm> vclose, EDockForm df)
        {
            ESelectable o = df.getOwner();
            if (o == null)
            {
                return;
            }

            if (o is DrawingPolyline)
            {
                DrawingPolyline drawingPolyline = o as DrawingPolyline;
                if (!residentInTree(drawingPolyline.MyParent))
                {
                    vclose.Add(df);
                    return;
                }
            }
            else
            {
                if (!residentInTree(o))
                {
                    vclose.Add(df);
                }
            }
        }

        /// <summary>
        /// Collects the EDockForm instances among Application.OpenForms into a new list. If
        /// enumeration throws, the forms gathered so far are returned, so the result can be partial
        /// or empty.
        /// </summary>
        public static List<EDockForm> getOpenForms()
        {
            List<EDockForm> vforms = new List<EDockForm>();
            try
            {
                foreach (Form o in Application.OpenForms)
                {
                    EDockForm df = o as EDockForm;
                    if (df != null)
                    {
                        vforms.Add(df);
                    }
                }
            }
            catch (Exception)
            {

            }
            return vforms;
        }

        /// <summary>
        /// Same as getOpenForms but filtered by type; for example, getOpenForms&lt;MapForm&gt;()
        /// returns only the open map forms.
        /// </summary>
        private static List<T> getOpenForms<T>() where T : EDockForm
        {
            List<T> vforms = new List<T>();
            try
            {
                foreach (Form o in Application.OpenForms)
                {
                    T df = o as T;
                    if (df != null)
                    {
                        vforms.Add(df);
                    }
                }
            }
            catch (Exception)
            {
            }

            return vforms;
        }

        /// <summary>
        /// Returns true only if sel is still attached to the live tree rooted at
        /// GlobalSingleton.DataModel; a null argument gives false.
        /// </summary>
        public bool residentInTree(ESelectable sel)
        {
            if (sel == null)
            {
                return false;
            }

            //The judgement about residency is done like this.  The tree is traversed from leaf to root
            //and a list is made of all elements.
            //The tree is then traversed from root to leaf and if the parent to child traversal is
            //not symmetric to child to parent traversal, the element is judged to be removed from the
            //tree.

            List<ESelectable> typeExtensions = new List<ESelectable>(10);

            // Upward walk: for a leaf A under B under the data model, the list becomes [A, B,
            // DataModel]. A chain whose topmost object has no parent but is not the data model
            // returns false at once.
            while (true)
            {
                typeExtensions.Add(sel);
                if (sel.m_Parent == null)
                {
                    if (sel != GlobalSingleton.DataModel)
                    {
                        return false;
                    }
                    break;
                }
                sel = sel.m_Parent;
            }

            // Downward check over the same list. With [A, B, DataModel], i=2 checks that
            // DataModel's children contain B and i=1 checks that B's children contain A. An object
            // that still points to its parent but has been removed from that parent's children
            // fails here.
            int i = typeExtensions.Count - 1;
            while (i > 0)
            {
                ESelectable p = typeExtensions[i--];
                ESelectable c = typeExtensions[i];
                if (p.m_Children.IndexOf(c) < 0)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Update the gui info window, called by the GUI to refresh the status of the data model
        /// </summary>
        public override void getInfo(SelroNor.InfoWindow.InfoWindowItems iw)
        {
            base.getInfo(iw);

            addMouseAndInput(iw);

            iw.addCategory("MouseInfo");
            // Positions are kept in centimetres and multiplied by 0.01 to show metres. If a
            // position is missing, NaN values are shown rather than the rows being left out.
            var xyz = MouseTouchInfo.Position_cm ?? EVector3D.NaN;
            iw.addDoubleWithXYUnit("E touch", xyz.x * 0.01);
            iw.addDoubleWithXYUnit("N touch", xyz.y * 0.01);
            iw.addDoubleWithZUnit("Z touch", xyz.z * 0.01);
            xyz = MouseTouchInfo.PositionAlways_cm ?? EVector3D.NaN;
            iw.addDoubleWithXYUnit("E always", xyz.x * 0.01);
            iw.addDoubleWithXYUnit("N always", xyz.y * 0.01);
            iw.addDoubleWithZUnit("Z always", xyz.z * 0.01);

            addWindows(iw);

            ExternalReferences.getInfo(iw);

            iw.addCategory("Auto control instances");
            // Lists each AutoControlInstance by id, with its alive flag and count.
            foreach (SelroNor.AutoControlInstance.instance o in SelroNor.AutoControlInstance.ids)
            {
                iw.addString(o.id.ToString(), o.alive.ToString() + " " + o.cnt.ToString());
            }

            iw.addCategory("View instances");
            List<EDockForm> vf = GlobalSingleton.MF.m_vViewMenuForms;
            // View entries are numbered from 1 for display, followed by the persist string and the
            // visibility of each form.
            for (int i = 0; i < vf.Count; i++)
            {
                iw.addString((i + 1).ToString() + " " + vf[i].PublicGetPersistString(), vf[i].Visible ? "Visible" : "Invisible");
            }
        }
        /// <summary>
        /// Shows which objects currently hold the input listener, tool, selection, mouse-touch and
        /// mouse-down roles, each formatted by getObjectInfo.
        /// </summary>
        private void addMouseAndInput(SelroNor.InfoWindow.InfoWindowItems iw)
        {
            iw.addCategory("Mouse and input");
            iw.addString("m_InputListener", getObjectInfo(m_InputListener));
            iw.addString("m_CurrentTool", getObjectInfo(m_CurrentTool));
            iw.addString("_selectedItem", getObjectInfo(_selectedItem));
            iw.addString("Mouse Touch", getObjectInfo(MouseTouchInfo.Selectable));
            iw.addString("m_MouseDown", getObjectInfo(m_MouseDown));
        }

        /// <summary>
        /// FloatWindow hosts are counted but not listed, and count numbers only the listed forms.
        /// For example, open forms [MainForm, FloatWindow, MapForm] give "1 …MainForm", "2
        /// …MapForm" and "(+1 FloatWindows)".
        /// </summary>
        private void addWindows(SelroNor.InfoWindow.InfoWindowItems iw)
        {
            iw.addCategory("DEBUG Application.OpenForms");

            FormCollection allOpen = Application.OpenForms;
            int count = 0;
            int nFloatWindows = 0;
            for (int i = 0; i < allOpen.Count; i++)
            {
                Form form = allOpen[i];
                if (form is FloatWindow)
                {
                    nFloatWindows++;
                    continue;
                }
                count++;
                string s = count.ToString() + " " + form.GetType().ToString();
                EDockForm edf = form as EDockForm;
                if (edf != null)
                {
                    s += " (" + "\"" + edf.TabText + "\")";
                }
                iw.addString(s, form.Visible ? "Visible" : "Invisible");
            }

            iw.addString("(+" + nFloatWindows.ToString() + " FloatWindows)", "");
        }

        /// <summary>
        /// Returns "null", or the type name after its last dot, with the label in parentheses in
        /// front for ENMSelectable objects. For example, an NMRunline gives "(its label)
        /// NMRunline".
        /// </summary>
        private string getObjectInfo(object o)
        {
            if (o == null)
            {
                return "null";
            }

            string pre = "";
            ENMSelectable enm = o as ENMSelectable;
            if (enm != null)
            {
                pre = "(" + enm.GetLabel() + ") ";
            }

            return pre + o.GetType().ToString().Split('.').Last();
        }


        ////////////////////    ANIMATION    ////////////////////////////
        private void notifyTimerListeners()
        {
            // Targets are held as WeakReference, so registering does not keep them alive. A target
            // that has been collected reads as null and is removed; the i-- keeps the next entry
            // from being skipped.
            for (int i = 0; i < timerTargets.Count; i++)
            {
                TimerTarget tt = timerTargets[i].Target as TimerTarget;
                if (tt == null)
                {
                    timerTargets.RemoveAt(i--);
                }
                else
                {
                    tt.onTick();
                }
            }
        }

        /// <summary>
        /// Only a weak reference is stored, so the caller must keep its own reference or ticks stop
        /// once the target is collected.
        /// </summary>
        public void addTimerTarget(TimerTarget tt)
        {
            timerTargets.Add(new WeakReference(tt));
        }

        /// <summary>
        /// Removes only the first matching entry, so a target added twice stays registered once.
        /// </summary>
        public void removeTimerTarget(TimerTarget d)
        {
            for (int i = 0; i < timerTargets.Count; i++)
            {
                if (timerTargets[i].Target == d)
                {
                    timerTargets.RemoveAt(i);
                    return;
                }
            }
        }


        /////////////////////////////////////  Drawing methods ///////////////////////////////////////
        /// <summary>
        /// different solution to draw this way, to finally have the possibility of having several views
        /// </summary>
        public void drawDrawObjects(CaltaTec.GLParameters glp)
        {
            // Same weak-reference sweep as notifyTimerListeners: collected listeners are pruned
            // during drawing, and live ones draw in the order they were added.
            for (int i = 0; i < drawObjects.Count; i++)
            {
                DrawListener dl = drawObjects[i].Target as DrawListener;
                if (dl == null)
                {
                    drawObjects.RemoveAt(i--);
                }
                else
                {
                    dl.DrawGL(glp);
                }
            }
        }

        /// <summary>
        /// Runs every callback queued in glp.transparentDraw in order, then empties the queue so
        /// each callback runs once per call.
        /// </summary>
        public void drawDrawObjectsTransparent(CaltaTec.GLParameters glp)
        {
            foreach (var m in glp.transparentDraw)
            {
                m.Invoke(glp);
            }
            glp.transparentDraw.Clear();
        }

        /// <summary>
        /// Adding triggers a redraw of every view, so the new object appears without waiting for
        /// another change.
        /// </summary>
        public void addDrawObject(DrawListener d)
        {
            drawObjects.Add(new WeakReference(d));
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Views are redrawn only when an entry was actually found and removed.
        /// </summary>
        public void removeDrawObject(DrawListener d)
        {
            for (int i = 0; i < drawObjects.Count; i++)
            {
                if (drawObjects[i].Target == d)
                {
                    drawObjects.RemoveAt(i);
                    GlobalSingleton.updateAllViews();
                    return;
                }
            }
        }

        #region geodesy
        /// <summary>
        /// Returns false at once when there is no checker, or when less than one second has passed
        /// since the last check. Otherwise the checker is reset with begin(), given the current
        /// geodesy, and isDirty() decides the result.
        /// </summary>
        private bool checkGeodesyDirty()
        {
            if (geodesyDirtyCheck == null)
            {
                return false;
            }

            if ((DateTime.Now - lastGeoDirtyCheck).TotalSeconds < 1.0)
            {
                return false;
            }

            // The timestamp is updated before the check itself, so a check that fails also counts
            // toward the one-second throttle.
            lastGeoDirtyCheck = DateTime.Now;

            try
            {
                SimpleGeodesy g = GetGeodesy();
                if (g == null)
                {
                    return false;
                }

                geodesyDirtyCheck.begin();
                geodesyDirtyCheck.add(g);

                if (geodesyDirtyCheck.isDirty())
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                GlobalSingleton.LogMessage("Geodesy error: " + e.Message);
            }
            // Reached only after an exception. The checker is dropped, so every later call returns
            // false at the first test.
            geodesyDirtyCheck = null;
            return false;
        }

        /// <summary>
        /// Fires the loaded notification only once the command queue has drained. The flag is
        /// cleared before notifying, so later calls do nothing until it is set again.
        /// </summary>
        private void notifyProjectFinished()
        {
            if (!notifyProjectFinishedWhenCommandQueueEmpty)
            {
                return;
            }

            if (GlobalSingleton.CmdManager.queueSize() > 0)
            {
                return;
            }
            
            notifyProjectFinishedWhenCommandQueueEmpty = false;
            notifyProjectLoaded();
        }


        #endregion geodesy

        #region file_operations

        /// <summary>
        /// ProjectDirty is reset after the listeners have run, so changes they make while handling
        /// the load do not leave the project marked as modified. The thumbnail is started after the
        /// crash-log scope is closed.
        /// </summary>
        private void notifyProjectLoaded()
        {
            int scope = ECrashLog.sScopeBeg();

            Notify(NotificationType.OnNewProjectLoaded);
            ProjectDirty = false;

            ECrashLog.sScopeEnd(scope);

            startGenerateProjectThumbnail(_ProjectFilePath, true);
        }

        /// <summary>
        /// creates/destroys depending on state of points being drawn ( drawn = form )
        /// </summary>
        private void updateRawPointsForm()
        {
            // Nothing happens until the graphics parameters and their static part exist.
            var par = GlobalSingleton.glp?.StaticPar;
            if (par == null)
            {
                return;
            }

            if (par.m_bDrawRawPoints)
            {
                // The settings object and the form are created together, once, and reused while
                // raw points stay on.
                if (rawPointsForm == null)
                {
                    rawPointsSettings = new RawPointsSettings();
                    rawPointsForm = new SelroNor.AutoForm(rawPointsSettings, "Raw Points", 300, false, null, null, 600);
                    rawPointsForm.FormClosing += rawPointsForm_FormClosing;
                }

                // A hidden form is shown again to the right of the 3D map view.
                if (rawPointsForm != null && !rawPointsForm.Visible)
                {
                    rawPointsForm.ShowRight(GlobalSingleton.MF, GlobalSingleton.glp.m_MapView3D, 200);
                }
            }
            else
            {
                // Close raises FormClosing, whose handler below also clears these fields.
                if (rawPointsForm != null)
                {
                    rawPointsForm.Close();
                    rawPointsForm = null;
                }
            }
        }

        /// <summary>
        /// When the form closes, togglePoints(false) is called and both references are dropped, so
        /// turning points on later builds a fresh form.
        /// </summary>
        private void rawPointsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            togglePoints(false);
            rawPointsForm = null;
            rawPointsSettings = null;
        }

        /// <summary>
        /// The beam range form exists only while raw points are drawn in Depth colour mode; in any
        /// other state it is closed and released.
        /// </summary>
        private void updateBeamRangeForm(CaltaTec.GLParameters glp)
        {
            CaltaTec.EStaticParameters par = getStaticPar();
            if (par != null && par.m_bDrawRawPoints && par.m_eRawPointsColorMode == CaltaTec.EStaticParameters.rawPointsColorMode.Depth)
            {
                if (beamRangesForm == null)
                {
                    beamRangesForm = new BeamRangesForm();
                    // Only the first range control is connected, to range1changed, which updates
                    // the head 1 limits.
                    beamRangesForm.rangeControl1.rangeChanged = range1changed;
                    beamRangesForm.Show(GlobalSingleton.MF);
                    beamRangesForm.ShowInTaskbar = false;
                    beamRangesForm.FormBorderStyle = FormBorderStyle.None;
                    beamRangesForm.rangeControl1.ColorL = Color.FromArgb(100, 100, 100);
                    beamRangesForm.rangeControl1.ColorC = Color.FromArgb(255, 200, 0);
                    beamRangesForm.rangeControl1.ColorR = Color.FromArgb(100, 100, 100);
                }

                CaltaTec.MapView3D view = GlobalSingleton.glp?.m_MapView3D;
                if (view != null)
                {
                    // The position is recomputed on every update, so the form follows the view.
                    // For example, a view spanning screen x 100 to 900 with its bottom at y 700
                    // gives a form 400 wide and 70 high at (300, 630): half the view's width,
                    // centred, and resting on its bottom edge.
                    Rectangle r = view.ClientRectangle;
                    r = view.RectangleToScreen(r);
                    int x = (r.Left + r.Right) / 2;
                    int w = r.Width / 2;
                    beamRangesForm.Width = w;
                    beamRangesForm.Height = 70;
                    beamRangesForm.Location = new Point(x - beamRangesForm.Width / 2, r.Bottom - beamRangesForm.Height);
                }
            }
            else
            {
                if (beamRangesForm != null)
                {
                    beamRangesForm.Close();
                    beamRangesForm = null;
                }
            }
        }

        /// <summary>
        /// Rounds the chosen range to whole numbers for the head 1 limits; for example, 12.6 to
        /// 40.4 becomes 13 to 40. It then resets the survey's raw point cache so the points are
        /// rebuilt with the new range, and redraws every view.
        /// </summary>
        private void range1changed(ref double min, ref double max)
        {
            GlobalSingleton.glp.beamRanges.head1min = (int)Math.Round(min);
            GlobalSingleton.glp.beamRanges.head1max = (int)Math.Round(max);

            var eProject = GlobalSingleton.DataModel.getDbSurvey()?.tree;
            if (eProject != null)
            {
                eProject.m_rawPoints?.reset(true);
            }
            GlobalSingleton.updateAllViews();
        }

        private void range2changed(ref double min, ref double max)
        {
            GlobalSingleton.glp.beamRanges.head2min = (int)Math.Round(min);
            GlobalSingleton.glp.beamRanges.head2max = (int)Math.Round(max);

            var eProject = GlobalSingleton.DataModel.getDbSurvey()?.tree;
            if (eProject != null)
            {
                eProject.m_rawPoints?.reset(true);
            }
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Runs all overlay and toolbox updates in a fixed order; glp is used only by the beam
        /// range form.
        /// </summary>
        private void updateGui(CaltaTec.GLParameters glp)
        {
            updateBeamRangeForm(glp);
            updateDepthRangeForm();
            updatePointCleaningToolbox();
            updateRawPointsForm();
        }

        private void updatePointCleaningToolbox()
        {
            var sur = GetSurvey();
            GlobalSingleton.MF.updatePointCleaningToolbox(sur);
        }

        private void updateDepthRangeForm()
        {
            // Each open map form refreshes its depth range form from its own GL parameters.
            foreach (MapForm form in getOpenForms<MapForm>())
            {
                var gl = form.Map3D.m_GlParam;
                gl.updateDepthRangeForm();
            }
        }

        #endregion

        #region process

        /// <summary>
        /// Produces one KP value per point in vp, written into vkp. vkp is first resized to
        /// vp.Count: new slots get 1e300 as a "no value" marker and surplus entries are removed. If
        /// either i0 or i1 is -1, the range covers the whole list.
        /// </summary>
        public void CalculateKP(List<EVector3D> vp, double dResolution_m, List<double> vkp, int i0 = -1, int i1 = -1)
        {
            if (i0 == -1 || i1 == -1)
            {
                i0 = 0;
                i1 = vp.Count - 1;
            }

            while (vkp.Count < vp.Count)
            {
                vkp.Add(1e300);
            }

            int rem = (vkp.Count - vp.Count);
            if (rem > 0)
            {
                vkp.RemoveRange(vkp.Count - rem, rem);
            }

            NMRunline kpProvider = GetKpProvider();
            if (kpProvider != null)
            {
                // When a runline provider exists, each point from i0 to i1 is scaled by
                // dResolution_m into the 2D position given to PositionToKp. A result of 1e300
                // leaves the slot as it was, and points outside i0 to i1 are not touched.
                EVector2D pos = new EVector2D();

                for (int i = i0; i <= i1; i++)
                {
                    EVector3D pi = vp[i];
                    pos.x = pi.x * dResolution_m;
                    pos.y = pi.y * dResolution_m;

                    double kp = kpProvider.PositionToKp(pos);
                    if (kp != 1e300)
                    {
                        vkp[i] = kp;
                    }
                }
            }
            else
            {
                // do a linear approx
                double tkp = 0;
                // Without a provider, KP is the running sum of straight-line distances between
                // consecutive points over the whole list, divided by 100 and then by 1000. For
                // example, points at 0, 150000 and 400000 along a line give 0, 1.5 and 4.0. i0 and
                // i1 do not limit this branch.
                EVector3D pm = null;
                for (int i = 0; i < vp.Count; i++)
                {
                    EVector3D p = vp[i];
                    if (pm != null)
                    {
                        double d = pm.Distance(p) / 100.0 / 1000.0;
                        tkp += d;
                    }
                    vkp[i] = tkp;
                    pm = p;
                }
            }
        }

        /// <summary>
        /// Returns the requested map name if the survey has that map, and "Average" otherwise.
        /// </summary>
        private string getExisting(string gm, BaseSurvey sur)
        {
            if (sur.DoMapExist(gm))
            {
                return gm;
            }
            else
            {
                return "Average";
            }
        }

        /// <summary>
        /// Maps a digitized line type to a survey surface name. Seabed, trench and cover types read
        /// their surface from the flag settings and Pipe reads it from the pipe settings, each
        /// falling back to "Average" when the survey lacks that map. UserDefined returns the
        /// survey's current surface unchecked; no survey, or any other type, gives "Average".
        /// </summary>
        public string TypeToGeometryMode(EDigitizedLine.Types input)
        {
            BaseSurvey sur = GetSurvey();
            if (sur == null)
            {
                return "Average";
            }

            ProjectSettings ps = GetDataModel().projectSettings;
            if (input == EDigitizedLine.Types.LeftSeabedInner)
            {
                return getExisting(ps.flagSettings.lsi.surface, sur);
            }
            else if (input == EDigitizedLine.Types.RightSeabedInner)
            {
                return getExisting(ps.flagSettings.rsi.surface, sur);
            }
            else if (input == EDigitizedLine.Types.LeftSeabedOuter)
            {
                return getExisting(ps.flagSettings.lso.surface, sur);
            }
            else if (input == EDigitizedLine.Types.RightSeabedOuter)
            {
                return getExisting(ps.flagSettings.rso.surface, sur);
            }
            else if (input == EDigitizedLine.Types.Cover)
            {
                return getExisting(ps.flagSettings.cov.surface, sur);
            }
            else if (input == EDigitizedLine.Types.Pipe)
            {
                return getExisting(ps.pipeSettings.pipeGeometryMode, sur);
            }
            else if (input == EDigitizedLine.Types.RightTrenchTop)
            {
                return getExisting(ps.flagSettings.rtt.surface, sur);
            }
            else if (input == EDigitizedLine.Types.RightTrenchBottom)
            {
                return getExisting(ps.flagSettings.rtb.surface, sur);
            }
            else if (input == EDigitizedLine.Types.LeftTrenchTop)
            {
                return getExisting(ps.flagSettings.ltt.surface, sur);
            }
            else if (input == EDigitizedLine.Types.LeftTrenchBottom)
            {
                return getExisting(ps.flagSettings.ltb.surface, sur);
            }
            else if (input == EDigitizedLine.Types.UserDefined)
            {
                return sur.GetSurface();
            }
            else
            {
                return "Average";
            }
        }

        #endregion process

        #region geodesy

        /// <summary>
        /// A null geodesy, or one equal to the current geodesy, is ignored, so repeated calls cause
        /// no log entry, title update or redraw. Otherwise it is stored, stamped with DirtyTime,
        /// logged, shown in the title, optionally added to the recent list, and every view is
        /// redrawn.
        /// </summary>
        internal void setGeodesy(SimpleGeodesy g, bool saveAsRecent = false)
        {
            if (g == null)
            {
                return;
            }
            if (g.Equals(_geodesy))
            {
                return;
            }

            _geodesy = g;

            _geodesy.DirtyTime = DateTime.Now;

            GlobalSingleton.LogMessage(string.Format("Geodesy changed: {0}", _geodesy));

            updateTitle();

            if (saveAsRecent)
            {
                RecentGeodesy.GeodesyChanged(_geodesy);
            }

            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Builds a geodesy from NaviSuite projection and datum-shift data. A non-zero EPSG code
        /// found in the reference-system table takes priority. Otherwise a reference system is
        /// built from the explicit ellipsoid and projection parameters, and it is used only if it
        /// produces a Projection.
        /// </summary>
        internal void setGeodesy(NaviSuiteCommunication.ProjectionInfoType proj, NaviSuiteCommunication.DatumShift ds, string dsFile)
        {
            SimpleGeodesy g = null;
            if ((proj.EPSG != 0) && (Alvetro.MGeodesy.Definitions.ReferenceSystem.referenceSystems.ContainsKey(proj.EPSG)))
            {
                // use EPSG parameter if possible
                g = new SimpleGeodesy(Alvetro.MGeodesy.Definitions.ReferenceSystem.referenceSystems[proj.EPSG]);
            }
            else
            {
                var rs = new Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem(
                    proj.EllipsoidName,
                    proj.InverseFlattening,
                    proj.SemiMajorAxis,
                    proj.ProjectionType,
                    proj.ProjectionName,
                    proj.OrgLambda,
                    proj.OrgPhi,
                    proj.OrgEasting,
                    proj.OrgNorthing,
                    proj.OrgScale,
                    proj.FirstParallel,
                    proj.SecondParallel,
                    proj.UTMzone);
                if (rs.Projection != null)
                {
                    g = new SimpleGeodesy(rs);
                }
            }

            // For an unrecognised projection, the current geodesy is kept and a warning is queued
            // on the UI thread. The hide flag is set only when that queued warning runs.
            if (g == null)
            {
                if (!_geodesyWarningHide)
                {
                    GlobalSingleton.MF_BeginInvoke(() =>
                    {
                        EMessageBox.ShowWarningAskIfOnceOnly(
                            "The Geodesy for Helmsman was not recognised.  \n\n" + 
                            "You will not be able to get reliable background maps or anything else relying on Geodesy.", 
                           "Geodesy Warning", "ProjectionsWarning");
                        _geodesyWarningHide = true;
                    }
                    );
                }

                return;
            }
            NaviSuiteCommunication.DatumShift dss = ds;
            Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroDatumShift eds = null;

            // generalWarning is cleared only by a supported case: Molodensky-Badekas or
            // LocatCorrect converted to a 7-parameter shift, NADCON with both files present, or no
            // datum shift at all.
            bool generalWarning = true;

            string warningMessage = "Helmsman is restricted to 'Helmert 7 parameter (Bursa Wolf)' or NADCON shifts.";

            if (dss.method == NaviSuiteCommunication.dateshift.molodenskyBadekas ||
                dss.method == NaviSuiteCommunication.dateshift.locatCorrect)
            {
                eds = new Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroDatumShift();
                eds.Name = Alvetro.MGeodesy.Definitions.getReferenceSupport.itemDescription(Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroDatumShift.Methods.PARAMETERS_7);
                eds.Method = Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroDatumShift.Methods.PARAMETERS_7;
                // Rotations arrive in radians and are converted to arc seconds. The scale is
                // multiplied by 1e6, so 2.5e-6 becomes 2.5 ppm. The translations go through a
                // round trip as invariant-culture strings.
                eds.RotationX_sec = Geometry.rad2sec(dss.Rx);
                eds.RotationY_sec = Geometry.rad2sec(dss.Ry);
                eds.RotationZ_sec = Geometry.rad2sec(dss.Rz);
                eds.TranslationX_m = Convert.ToDouble(dss.Tx.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                eds.TranslationY_m = Convert.ToDouble(dss.Ty.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                eds.TranslationZ_m = Convert.ToDouble(dss.Tz.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                eds.Scale_PPM = dss.PPM_unity * 1.0e6;
                generalWarning = false;
            }
            // This is a separate if, so the else-if for NO_DATUM_SHIFT below pairs with this
            // NADCON test.
            if (dss.method == NaviSuiteCommunication.dateshift.DS_NADCON)
            {
                eds = new Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroDatumShift();

                eds.Method = Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem.AlvetroDatumShift.Methods.DS_NADCON;
                eds.NadConPath = "";
                //  nadcon files are a pair with .laa and .loa extensions
                //  - strip them off and look them up in the transformation directory instead.
                string nadPath = System.IO.Path.GetFileNameWithoutExtension(dsFile);
                eds.Name = "NADCON - " + nadPath;

                // For example, dsFile "grids\conus.las" gives nadPath "conus". Both conus.laa and
                // conus.loa must exist in the NADCON transformation directory, and NadConPath then
                // stores just "conus.laa".
                if (nadPath.Length > 0)
                {
                    string fullPath = System.IO.Path.Combine(Alvetro.MGeodesy.Definitions.Geodesy.GetTransformationDirectory(Alvetro.MGeodesy.Definitions.Geodesy.transformation.NADCON), nadPath);

                    if (File.Exists(fullPath + ".laa") && File.Exists(fullPath + ".loa"))
                    {
                        eds.NadConPath = nadPath + ".laa";
                        generalWarning = false;
                    }
                    else
                    {
                        // If the files are missing, the shift is discarded and the message
                        // replaced, so the projection is applied without any datum shift.
                        warningMessage = "Can't locate the specified NADCON shift files " + nadPath + ".laa or .loa.";
                        eds = null;
                    }

                }
            }
            else if (dss.method == NaviSuiteCommunication.dateshift.NO_DATUM_SHIFT)
            {
                generalWarning = false;
            }

            // Unlike the projection warning, this hide flag is set at once on the calling thread,
            // before the queued box is shown.
            if ((generalWarning) && (!_geodesyWarningHide2))
            {
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    EMessageBox.ShowWarningAskIfOnceOnly(warningMessage +
                        "\n\nYou will not be able to get reliable background maps using the selected datum shift", "Geodesy Warning", "DatumShiftWarning");
                }
                );
                _geodesyWarningHide2 = true;
            }

            // A shift is attached to the reference system taken from g, and a new SimpleGeodesy is
            // built from it. Both branches end in setGeodesy, which ignores a result equal to the
            // current geodesy.
            if (eds != null)
            {
                var alvetroReferenceSystem = g.GetAlvetroReferenceSystem();
                alvetroReferenceSystem.DatumShift = eds;
                setGeodesy(new SimpleGeodesy(alvetroReferenceSystem));
            }
            else
            {
                setGeodesy(g);

            }
        }

        /// <summary>
        /// The dialog receives a geodesy rebuilt through Save and Load rather than the live object.
        /// A non-null choice is applied and recorded in the recent list.
        /// </summary>
        public void onSetupGeodesyProjection()
        {
            SimpleGeodesy g = SimpleGeodesy.Load(GetGeodesy().Save());
            Alvetro.MGeodesy.SimpleGeodesy r = SelroNor.WPF.GeodesyGUI.ReferenceSystemSelectorHelper.SelectReferenceSystem(GlobalSingleton.MF,g,true);
            if (r != null)
            {
                setGeodesy(r, true);
            }
        }

        /// <summary>
        /// Same flow as the projection setup, but the dialog edits only the datum shift.
        /// </summary>
        public void onSetupGeodesyDatumShift()
        {
            SimpleGeodesy g = SimpleGeodesy.Load(GetGeodesy().Save());
            Alvetro.MGeodesy.SimpleGeodesy g2 = SelroNor.WPF.GeodesyGUI.ReferenceSystemSelectorHelper.SelectDatumShift(GlobalSingleton.MF,g);
            if (g2 != null)
            {
                setGeodesy(g2, true);
            }
        }

        public Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.HelmertTransform GetDatumShift()
        {
            return null;
        }

        #endregion geodesy

        #region ui stuff

        /// <summary>
        /// The shortcut methods pass straight through to the shortcut settings of the global
        /// NaviModel options.
        /// </summary>
        public void AddShortcut(string text, Action action, string category, Shortcut keys = Shortcut.None, string description = "")
        {
            GlobalSingleton.NaviModelOptions.GetShortcutSettings().AddShortcut(text, action, category, keys, description);
        }

        public void RemoveShortcut(string text)
        {
            GlobalSingleton.NaviModelOptions.GetShortcutSettings().RemoveShortcut(text);
        }

        public Shortcut GetShortcut(string text)
        {
            return GlobalSingleton.NaviModelOptions.GetShortcutSettings().GetShortcut(text);
        }


        /// helper to shorten code in menu click implementation
        public static void OnPreContextMenuClick(ENMSelectable sel, ToolStripMenuItem item)
        {
            // Turns the menu item into its path text for logging, then hands it to the instance
            // overload.
            string path = UsageLogger.getMenuItemPath(item);

            GlobalSingleton.DataModel.OnPreContextMenuClick(sel, path);
        }

        /// <summary>
        /// A null selection falls back to the current selected item; with neither, nothing is
        /// logged. While menu-filter recording is on, each click flips the workspace filter for
        /// that type and menu pair. The click is then written to the message log, the robot log,
        /// the command bar and the usage logger.
        /// </summary>
        public void OnPreContextMenuClick(ENMSelectable sel, string sMenuText)
        {
            if (sel == null)
            {
                sel = _selectedItem;
            }

            if (sel == null)
            {
                return;
            }

            string typeName = sel.GetTypeName();
            string sLog = "[" + sMenuText + "] clicked on [" + typeName + "] object [" + sel.GetLabel() + "]";

            if (GlobalSingleton.CurrentWorkspace.MenuFilterRecording)
            {
                bool inverted = GlobalSingleton.CurrentWorkspace.ContextMenuFilter(typeName, sMenuText);
                GlobalSingleton.CurrentWorkspace.SetContextMenuFilter(typeName, sMenuText, !inverted);
            }

            GlobalSingleton.LogMessage(sLog);

            GlobalSingleton.LogRobotContextClick(sel, sMenuText);

            commandbar.registerRightClick(sMenuText);

            UsageLogger.logused(sel.GetType().ToString(), sMenuText);
        }

        public void OnTreeContextPerformed()
        {
            // Update runs before the selected item is refreshed.
            Update();
            Refresh(_selectedItem);
        }

        public void MenuItemClicked(string s)
        {
            GlobalSingleton.LogMessage(s);
            GlobalSingleton.LogRobotMenuClick(s);
            commandbar.registerCommandClick(s);
        }

        #endregion

        #region IGraphicsErrorListener

        /// <summary>
        /// Only the first graphics error is logged, and later ones are ignored. During test robot
        /// playback the error is thrown instead and graphicserrorshown stays false, so each error
        /// during playback throws.
        /// </summary>
        public void OnGraphicsError(string sDescription)
        {
            if (!graphicserrorshown)
            {
                if (Alvetro.Utils.TestRobotForm.playing)
                {
                    throw new Exception(sDescription);
                }

                GlobalSingleton.LogMessage("Graphics error, could be a graphics card or driver problem: " + sDescription);
                graphicserrorshown = true;
            }
        }

        /// <summary>
        /// When called off the UI thread, the method queues itself through BeginInvoke and returns
        /// at once. On the UI thread it shows the message box directly.
        /// </summary>
        public void OnIMessageBoxError(string sDescription)
        {
            MainForm mf = GlobalSingleton.MF;
            if (mf.InvokeRequired)
            {
                mf.BeginInvoke(new MessageBoxErrorDelegate(OnIMessageBoxError), sDescription);
                return;
            }
            EMessageBox.Show(sDescription);
        }

        #endregion IGraphicsErrorListener
    }
}
