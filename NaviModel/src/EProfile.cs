/*
 * Hosts the profile window's interaction: it owns the form and its context menu, turns menu
 * choices and key and mouse events into a current mouse mode, and runs the tool for that mode. The
 * context menu is rebuilt from MenuSettings every time it opens, and cm_ItemClicked maps a clicked
 * top-level item back to its action by counting the entries the same flags produced, so the two
 * methods must stay in step. createSegments turns a 3D path into the clipped segment list that
 * GetBoundingBox, hit-testing and cursor conversion read. Clicks are kept in m_CleanPoints as
 * pixel positions for the cleaning polygon or the two-point measure, and Escape, resizing and
 * wheel zooms clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaltaTec;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using static Alvetro.Utils.Extensions;
using static Alvetro.Utils.GlobalUnitScheme;
using static Alvetro.Utils.GraphicsWrapper;
using NaviModel.Profiles;

namespace NaviModel
{
    public abstract partial class EProfile : ENMSelectable
    {
        /// <summary>
        /// Created in the constructor with this profile; every repaint and cursor change in this
        /// class goes through it.
        /// </summary>
        public EProfileForm frm;
        public profileDefinition profile;
        /// <summary>
        /// Selects what a left click does in OnMouseClick; ModeNone falls through to plain
        /// selection of the nearest element.
        /// </summary>
        protected MouseMode currentMouseMode;
        /// <summary>
        /// Last mouse position in form pixels, set by OnMouseMove and nulled by OnMouseLeave, so
        /// getLogicCursorPos returns null while the mouse is outside the form.
        /// </summary>
        protected EVector2D m_CurrentMousePos;
        public string legendTitle;
        public bool IsValid;
        /// <summary>
        /// Decides which entries createMenu builds and how cm_ItemClicked counts them; replacing it
        /// takes effect the next time the menu opens.
        /// </summary>
        private ProfileMenuSettings _menuSettings = new ProfileMenuSettings();
        public bool m_bDrapeArrowToTerrain = true;

        /// <summary>
        /// The menu starts empty and is filled by ContextMenuStrip_Opening on each opening; profile
        /// is created after the form and keeps a reference back to this object.
        /// </summary>
        public EProfile()
        {
            frm = new EProfileForm(this);
            frm.ContextMenuStrip = new ContextMenuStrip();
            frm.ContextMenuStrip.Opening += ContextMenuStrip_Opening;
            frm.ContextMenuStrip.ItemClicked += cm_ItemClicked;
            profile = new profileDefinition(this);
        }

        public ProfileMenuSettings MenuSettings
        {
            get { return _menuSettings; }
            set { _menuSettings = value; }
        }

        /// <summary>
        /// Holds handles to toolstripmenuitems that should be cleared when click to move tool is used.
        /// </summary>
        private readonly List<ToolStripMenuItem> vButtonsToDisableOnEsc = new List<ToolStripMenuItem>();

        /// <summary>
        /// Rebuilding on every opening makes the check marks reflect the flags and MenuSettings as
        /// they are at that moment.
        /// </summary>
        void ContextMenuStrip_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            createMenu(frm.ContextMenuStrip, MenuSettings);
        }

        /// <summary>
        /// Clears and refills the strip and stores the settings in Tag, which cm_ItemClicked reads
        /// back to decode the clicked index. Top-level order is General Settings (only when grid,
        /// background or legend is on), Points, DTM, Rejected, Cursor Line, Target, an optional
        /// separator, Zoom All, Measure, Click to Move, then the separated cleaning and export
        /// groups; submenu items carry their own Click handlers and are not part of that count.
        /// </summary>
        void createMenu(ContextMenuStrip cMenu, ProfileMenuSettings MenuSettings)
        {
            cMenu.Tag = MenuSettings;
            cMenu.Items.Clear();
            if (MenuSettings.IncludeGridSettings || MenuSettings.IncludeBackgroundSettings || MenuSettings.IncludeLegendSettings)
            {
                // The Measure Tool text color sits under this submenu, so with IncludeMeasureTool
                // on but grid, background and legend all off, that color item is not built.
                var m = (ToolStripMenuItem)cMenu.Items.Add("General Settings");

                if (MenuSettings.IncludeLegendSettings)
                {
                    var itemLegend = (ToolStripMenuItem)m.DropDownItems.Add("Legend");
                    itemLegend.Checked = m_bDrawLegend;
                    // Legend flips its flag by hand, while Grid below uses CheckOnClick and reads
                    // the new check state; both persist the choice through Recent under the key
                    // the field is initialised from.
                    itemLegend.Click += (object s, EventArgs e) =>
                    {
                        var item = (ToolStripMenuItem)s;
                        m_bDrawLegend = !m_bDrawLegend;
                        item.Checked = m_bDrawLegend;
                        Recent.setBool("DrawCrossProfileLegend", item.Checked);
                        GlobalSingleton.updateAllViews();
                        frm.Refresh();
                    };
                }


                if (MenuSettings.IncludeGridSettings)
                {
                    var itemGrid = (ToolStripMenuItem)m.DropDownItems.Add("Grid");
                    itemGrid.Checked = m_bDrawGrid;
                    itemGrid.CheckOnClick = true;
                    itemGrid.Click += (object s, EventArgs e) =>
                     {
                         var item = (ToolStripMenuItem)s;
                         m_bDrawGrid = item.Checked;
                         Recent.setBool("DrawCrossProfileGrid", item.Checked);
                         GlobalSingleton.updateAllViews();
                         frm.Refresh();
                     };

                     // The item Name is the key onChangeColorContextMenuClicked uses to choose
                     // which color field to set.
                     var itemGridColor = (ToolStripMenuItem)itemGrid.DropDownItems.Add("Change Color", null, onChangeColorContextMenuClicked);
                     itemGridColor.Name = "Grid";
                }

                if (MenuSettings.IncludeBackgroundSettings)
                {
                    var itemBg = (ToolStripMenuItem)m.DropDownItems.Add("Background");
                    var itemBgColor = (ToolStripMenuItem)itemBg.DropDownItems.Add("Change Color", null, onChangeColorContextMenuClicked);
                    itemBgColor.Name = "Background";
                }

                if (MenuSettings.IncludeMeasureTool)
                {
                    var itemMeasureText = (ToolStripMenuItem)m.DropDownItems.Add("Measure Tool");
                    var itemMeasureTextColor = (ToolStripMenuItem)itemMeasureText.DropDownItems.Add("Change Text Color", null, onChangeColorContextMenuClicked);
                    itemMeasureTextColor.Name = "MeasureToolText";
                }
            }

            if (MenuSettings.IncludePointsSettings)
            {
                var itemMarks = (ToolStripMenuItem)cMenu.Items.Add("Points");
                itemMarks.Checked = profile.ProfileOptions.m_Draw_02_Points;

                // One item per PointColorModes value; each lambda captures its own loop value, so
                // clicking an item sets that mode, and the check mark shows the current mode the
                // next time the menu opens.
                foreach (ExportPDFOptions.PointColorModes colorMode in Enum.GetValues(typeof(ExportPDFOptions.PointColorModes)))
                {
                    var drawModeItem =
                        itemMarks.DropDownItems.Add(colorMode.FriendlyName(), null, (s, a) =>
                        {
                            profile.ProfileOptions.PointColorMode = colorMode;
                        })
                        as ToolStripMenuItem;
                    drawModeItem.Checked = (profile.ProfileOptions.PointColorMode == colorMode);
                }
                // A "-" entry becomes a separator between the mode list and the color actions.
                itemMarks.DropDownItems.Add("-", null, null);
                var itemCommonColor =
                   itemMarks.DropDownItems.Add("Change Common Color", null, onChangePointsCommonColor)
                   as ToolStripMenuItem;
                var itemShuffleColors =
                     itemMarks.DropDownItems.Add("Shuffle block colors", null, onShuffleBlockColors)
                     as ToolStripMenuItem;
            }
            // DTM, Rejected, Cursor Line and Target have no Click handler of their own;
            // cm_ItemClicked finds them by position and flips the matching flag.
            if (MenuSettings.IncludeDTMSettings)
            {
                var itemDTM = (ToolStripMenuItem)cMenu.Items.Add("DTM");
                itemDTM.Checked = profile.ProfileOptions.m_Draw_01_DTM;
            }

            if (MenuSettings.IncludeDeletedSettings)
            {
                var itemDel = (ToolStripMenuItem)cMenu.Items.Add("Rejected");
                itemDel.Checked = m_drawDeleted;
                var itemDelColor = (ToolStripMenuItem)itemDel.DropDownItems.Add("Change Color", null, onChangeColorContextMenuClicked);
                itemDelColor.Name = "Rejected";
            }

            if (MenuSettings.IncludeCursorLineSettings)
            {
                var itemCursorLine = (ToolStripMenuItem)cMenu.Items.Add("Cursor Line");
                itemCursorLine.Checked = m_bDrawCursorLine;
            }

            if (MenuSettings.IncludeTargetSettings)
            {
                var itemTarget = (ToolStripMenuItem)cMenu.Items.Add("Target");
                itemTarget.Checked = profile.ProfileOptions.m_bDrawTarget;
            }

            // The presence of this separator must match the single decrement cm_ItemClicked makes
            // under the same four flags.
            if (MenuSettings.IncludeMeasureTool ||
                MenuSettings.IncludeClickToMovePipeFlagTool ||
                MenuSettings.IncludePointCleaningTool ||
                MenuSettings.IncludeSaceToPDFFunction
                )
            {
                cMenu.Items.Add(new ToolStripSeparator());
            }

            // Zoom All is always added, so it is the one fixed top-level entry after the settings
            // group.
            cMenu.Items.Add("Zoom All");

            if (MenuSettings.IncludeMeasureTool)
            {
                cMenu.Items.Add("Measure");
            }

            if (MenuSettings.IncludeClickToMovePipeFlagTool)
            {
                // Clicking this parent item starts ClickToMovePipeFlag through cm_ItemClicked; its
                // submenu entries call onClickToMove with themselves as sender.
                var itemClickToMove = (ToolStripMenuItem)cMenu.Items.Add("Click to Move");

                MovePipeFlag(itemClickToMove);
                MoveDigiLines(itemClickToMove);
            }

            if (MenuSettings.IncludePointCleaningTool)
            {
                cMenu.Items.Add(new ToolStripSeparator());
                cMenu.Items.Add("Accept points");
                cMenu.Items.Add("Reject points");
            }

            if (MenuSettings.IncludeSaceToPDFFunction)
            {
                cMenu.Items.Add(new ToolStripSeparator());
                cMenu.Items.Add("Save As PDF...");
                cMenu.Items.Add("Save as DXF...");
            }
        }

        /// <summary>
        /// Gives every DBSurveyFile in the data model a new random points color; no redraw is
        /// requested here.
        /// </summary>
        private void onShuffleBlockColors(object sender, EventArgs e)
        {

            var surveyfiles = GlobalSingleton.DataModel.getSelectables<DBSurveyFile>();
            foreach (var surveyfile in surveyfiles)
            {
                surveyfile.pointsColor = EUtil.getRandomColor();
            }
        }

        /// <summary>
        /// Each item's Name is a MouseMode member name that onClickToMove parses back into the
        /// mode, and each is registered in vButtonsToDisableOnEsc so Escape and later mode switches
        /// can clear its check mark. The shortcuts are Alt with P, F, N, U or A.
        /// </summary>
        private void MoveDigiLines(ToolStripMenuItem tsi)
        {
            var itemMoveDigi = (ToolStripMenuItem)tsi.DropDownItems.Add("Digitized Lines");

            var itemMovePipe = (ToolStripMenuItem)itemMoveDigi.DropDownItems.Add("Digitized Pipe Line", null, onClickToMove);
            itemMovePipe.CheckOnClick = true;
            itemMovePipe.ShortcutKeys = Keys.P | Keys.Alt;
            itemMovePipe.Name = EProfile.MouseMode.ClickToMoveDigiPipe.ToString();
            vButtonsToDisableOnEsc.Add(itemMovePipe);

            var itemMoveFlags = (ToolStripMenuItem)itemMoveDigi.DropDownItems.Add("Digitized Flag Line", null, onClickToMove);
            itemMoveFlags.CheckOnClick = true;
            itemMoveFlags.ShortcutKeys = Keys.F | Keys.Alt;
            itemMoveFlags.Name = EProfile.MouseMode.ClickToMoveDigiFlag.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveFlags);

            var itemMoveNone = (ToolStripMenuItem)itemMoveDigi.DropDownItems.Add("Digitized Line (No Type)", null, onClickToMove);
            itemMoveNone.CheckOnClick = true;
            itemMoveNone.ShortcutKeys = Keys.N | Keys.Alt;
            itemMoveNone.Name = EProfile.MouseMode.ClickToMoveDigiNone.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveNone);

            var itemMoveCustom = (ToolStripMenuItem)itemMoveDigi.DropDownItems.Add("User Defined Digitized Line", null, onClickToMove);
            itemMoveCustom.CheckOnClick = true;
            itemMoveCustom.ShortcutKeys = Keys.U | Keys.Alt;
            itemMoveCustom.Name = EProfile.MouseMode.ClickToMoveDigiUserDefined.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveCustom);

            var itemMove = (ToolStripMenuItem)itemMoveDigi.DropDownItems.Add("Move All Digitized Lines", null, onClickToMove);
            itemMove.CheckOnClick = true;
            itemMove.ShortcutKeys = Keys.A | Keys.Alt;
            itemMove.Name = EProfile.MouseMode.ClickToMoveDigi.ToString();
            vButtonsToDisableOnEsc.Add(itemMove);
        }

        /// <summary>
        /// Same pattern as MoveDigiLines for the pipe and flag modes, with Ctrl shortcuts; the four
        /// seabed flag modes make OnMouseClick move the flag line of one specific type instead of
        /// the element nearest the click.
        /// </summary>
        private void MovePipeFlag(ToolStripMenuItem tsi)
        {
            var itemMovePF = (ToolStripMenuItem)tsi.DropDownItems.Add("Pipe/Flags");

            var itemMoveFlag = (ToolStripMenuItem)itemMovePF.DropDownItems.Add("Move Flags", null, onClickToMove);
            itemMoveFlag.CheckOnClick = true;
            itemMoveFlag.ShortcutKeys = Keys.F | Keys.Control;
            itemMoveFlag.Name = EProfile.MouseMode.ClickToMoveFlags.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveFlag);

            var itemMovePipe = (ToolStripMenuItem)itemMovePF.DropDownItems.Add("Move Pipe", null, onClickToMove);
            itemMovePipe.CheckOnClick = true;
            itemMovePipe.ShortcutKeys = Keys.P | Keys.Control;
            itemMovePipe.Name = EProfile.MouseMode.ClickToMovePipe.ToString();
            vButtonsToDisableOnEsc.Add(itemMovePipe);

            var itemMove = (ToolStripMenuItem)itemMovePF.DropDownItems.Add("Move Both Pipe && Flags", null, onClickToMove);
            itemMove.CheckOnClick = true;
            itemMove.ShortcutKeys = Keys.B | Keys.Control;
            itemMove.Name = EProfile.MouseMode.ClickToMovePipeFlag.ToString();
            vButtonsToDisableOnEsc.Add(itemMove);

            var itemMoveLeftOuter = (ToolStripMenuItem)itemMovePF.DropDownItems.Add("Move Left Outer Flag", null, onClickToMove);
            itemMoveLeftOuter.CheckOnClick = true;
            itemMoveLeftOuter.ShortcutKeys = Keys.LButton | Keys.ShiftKey | Keys.Space | Keys.Control;
            itemMoveLeftOuter.Name = EProfile.MouseMode.ClickToMoveOuterSeabedLeft.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveLeftOuter);

            var itemMoveLeftInner = (ToolStripMenuItem)itemMovePF.DropDownItems.Add("Move Left Inner Flag", null, onClickToMove);
            itemMoveLeftInner.CheckOnClick = true;
            itemMoveLeftInner.ShortcutKeys = Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control;
            itemMoveLeftInner.Name = EProfile.MouseMode.ClickToMoveInnerSeabedLeft.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveLeftInner);

            var itemMoveRightInner = (ToolStripMenuItem)itemMovePF.DropDownItems.Add("Move Right Inner Flag", null, onClickToMove);
            itemMoveRightInner.CheckOnClick = true;
            itemMoveRightInner.ShortcutKeys = Keys.LButton | Keys.RButton | Keys.ShiftKey | Keys.Space | Keys.Control;
            itemMoveRightInner.Name = EProfile.MouseMode.ClickToMoveInnerSeabedRight.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveRightInner);

            var itemMoveRightOuter = (ToolStripMenuItem)itemMovePF.DropDownItems.Add("Move Right Outer Flag", null, onClickToMove);
            itemMoveRightOuter.CheckOnClick = true;
            itemMoveRightOuter.ShortcutKeys = Keys.MButton | Keys.ShiftKey | Keys.Space | Keys.Control;
            itemMoveRightOuter.Name = EProfile.MouseMode.ClickToMoveOuterSeabedRight.ToString();
            vButtonsToDisableOnEsc.Add(itemMoveRightOuter);
        }

        /// <summary>
        /// Decodes the clicked top-level item by index: a starts at the item's position and every
        /// optional entry createMenu would have built uses up one step, so an entry matches when a
        /// reaches zero on its turn. With all flags on, clicking Zoom All gives a = 7; General
        /// Settings makes it 6, Points through Target bring it to 1, the separator to 0, and Zoom
        /// All matches.
        /// </summary>
        void cm_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            int a = frm.ContextMenuStrip.Items.IndexOf(e.ClickedItem);
            // Tag holds the settings createMenu used for this opening, so the count matches what
            // was displayed even if MenuSettings was reassigned meanwhile.
            ProfileMenuSettings mss = frm.ContextMenuStrip.Tag as ProfileMenuSettings;
            // Skips "General Settings", which is present only when one of its three flags is set.
            if (mss.IncludeGridSettings || mss.IncludeBackgroundSettings || mss.IncludeLegendSettings)
                a--;
            if (mss.IncludePointsSettings)
            {
                if (a-- == 0)
                {
                    {
                        toggleMenu(e, ref profile.ProfileOptions.m_Draw_02_Points, "DrawCrossProfilePoints");
                    }
                }
            }
            if (mss.IncludeDTMSettings)
            {
                if (a-- == 0)
                {
                    {
                        toggleMenu(e, ref profile.ProfileOptions.m_Draw_01_DTM, "DrawCrossProfileDTM");
                    }
                }
            }

            if (mss.IncludeDeletedSettings)
            {
                if (a-- == 0)
                {
                    {
                        toggleMenu(e, ref m_drawDeleted, "DrawCrossProfileDeleted");
                    }
                }
            }

            if (mss.IncludeCursorLineSettings)
            {
                if (a-- == 0)
                {
                    {
                        toggleMenu(e, ref m_bDrawCursorLine, "DrawCursorLine");
                    }
                }
            }

            if (mss.IncludeTargetSettings)
            {
                if (a-- == 0)
                {
                    {
                        toggleMenu(e, ref profile.ProfileOptions.m_bDrawTarget, "DrawTargetInProfile");
                    }
                }
            }

            if (mss.IncludeMeasureTool ||
                mss.IncludeClickToMovePipeFlagTool ||
                mss.IncludePointCleaningTool ||
                mss.IncludeSaceToPDFFunction)
            {
                a--;
            }

            if (a-- == 0)
            {
                onZoomAll();
            }
            if (mss.IncludeMeasureTool)
            {
                if (a-- == 0)
                {
                    {
                        // Measure shares m_CleanPoints with point cleaning, so the list is emptied
                        // when the tool starts.
                        currentMouseMode = MouseMode.Measure;
                        m_CleanPoints.Clear();
                        frm.Cursor = Cursors.Cross;
                    }
                }
            }
            if (mss.IncludeClickToMovePipeFlagTool)
            {
                if (a-- == 0)
                {
                    // A null sender makes onClickToMove fall back to ClickToMovePipeFlag.
                    onClickToMove(null, null);
                }
            }
            if (mss.IncludePointCleaningTool)
            {
                // The first decrement skips the separator that precedes each of these two-item
                // groups.
                a--;
                if (a-- == 0) onAcceptPoints();
                if (a-- == 0) onRejectPoints();
            }
            if (mss.IncludeSaceToPDFFunction)
            {
                a--;
                if (a-- == 0) saveAsPdf();
                if (a-- == 0) onSaveAsDXF();
            }

            // Every click repaints the form, whether or not an entry matched.
            frm.Invalidate();
        }

        /// <summary>
        /// Renders the profile through a DXF graphics wrapper on a black background, then scales
        /// the drawing by the path width in meters divided by 1600 before saving; a path width of
        /// 8000 cm gives 80 / 1600 = 0.05. A cancelled dialog returns quietly, and any exception is
        /// shown in a message box instead of propagating.
        /// </summary>
        private void onSaveAsDXF()
        {
            try
            {

                string saveTo = EFile.saveFileDialog("AutoCAD (*.dxf)|*.dxf", GetDataModel().ExportPath);
                if (saveTo == null)
                    return;
                var g = new DxfGraphicsWrapper();
                var selectables = GetDataModel().getSelectables<ENMSelectable>(true);
                drawProfileWindow(g, Color.Black, selectables);
                double sc = (profile.profileWidth_cm * 0.01) / 1600.0;
                g.acad.scale(sc);

                if (g.acad.save(saveTo))
                {
                    EUtil.showFileReadyMessage(saveTo, "Save as DXF");
                }
            }
            catch (Exception e)
            {
                EMessageBox.ShowError(e.Message, "Save as DXF");
            }
        }

        /// <summary>
        /// Starts polygon cleaning that rejects the enclosed points; the cursor shows the mode, and
        /// Space in OnKeyDown swaps it with accept.
        /// </summary>
        private void onRejectPoints()
        {
            cleanModeAccept = false;
            currentMouseMode = MouseMode.ModePointCleaning;
            m_CleanPoints.Clear();
            frm.Cursor = DataModel.getCursorFromResources("CleanReject.cur");
        }

        /// <summary>
        /// Accepting counterpart of onRejectPoints; both start with an empty polygon.
        /// </summary>
        private void onAcceptPoints()
        {
            cleanModeAccept = true;
            currentMouseMode = MouseMode.ModePointCleaning;
            m_CleanPoints.Clear();
            frm.Cursor = DataModel.getCursorFromResources("CleanAccept.cur");
        }

        /// <summary>
        /// Restores the default axis: width 1.05 times the path (a 5% margin), centred, no vertical
        /// pan and a vertical scale of 1.
        /// </summary>
        private void onZoomAll()
        {
            m_profileWidth_pct = 1.05;
            m_centerpos_pct = 0.5;
            m_panz_cm = 0;
            viewScale = 1;
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// The sender's Name is parsed case-insensitively into a MouseMode; if parsing fails, m
        /// holds the enum default ModeNone. Afterwards only the registered item whose Name equals
        /// that name stays checked, so the tool items behave like radio buttons.
        /// </summary>
        void onClickToMove(object sender, EventArgs e)
        {
            var tsi = sender as ToolStripMenuItem;
            string name = MouseMode.ClickToMovePipeFlag.ToString();
            if (sender != null)
            {
                name = tsi.Name;
            }
            Enum.TryParse(name, true, out MouseMode m);

            currentMouseMode = m;
            frm.Cursor = Cursors.Cross;
            foreach (var b in vButtonsToDisableOnEsc) b.Checked = (b.Name == name);
        }

        /// <summary>
        /// The XY extent comes from the segment end points; Z is the visible band z_center_cm ±
        /// half z_height_cm, which drawProfileWindow sets, so the box follows the current vertical
        /// pan and zoom. No segments gives null.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            if (profile == null) return null;
            if (profile.segments == null) return null;
            if (profile.segments.Count == 0) return null;

            var box = new EBoundingBox();
            foreach (var seg in profile.segments)
            {
                box.Add(seg.globalBegin);
                box.Add(seg.globalEnd);
            }
            box.zmin = profile.z_center_cm - profile.z_height_cm * 0.5;
            box.zmax = profile.z_center_cm + profile.z_height_cm * 0.5;
            return box;
        }

        /// <summary>
        /// Choosing a common color also switches the point color mode to AllSame; a cancelled
        /// dialog changes nothing.
        /// </summary>
        private void onChangePointsCommonColor(object sender, EventArgs e)
        {
            var ff = new ColorDialog();
            if (ff.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            profile.ProfileOptions.m_RawPointsColor = ff.Color;
            profile.ProfileOptions.PointColorMode = ExportPDFOptions.PointColorModes.AllSame;
        }

        /// <summary>
        /// Dispatches on the Name each color item received in createMenu; a cancelled dialog leaves
        /// every color unchanged.
        /// </summary>
        private void onChangeColorContextMenuClicked(object sender, EventArgs i)
        {
            var item = (ToolStripMenuItem)sender;

            System.Windows.Forms.ColorDialog MyDialog = new System.Windows.Forms.ColorDialog();
            if (MyDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            Color c = MyDialog.Color;
            if (item.Name.Equals("Grid"))
                m_GridColor = c;

            if (item.Name.Equals("Background"))
                m_BackGroundColor = c;

            if (item.Name.Equals("MeasureToolText"))
                m_MeasureToolTextColor = c;

            if (item.Name.Equals("Rejected"))
                profile.ProfileOptions.m_DeletedPointColor = c;

            frm.Refresh();
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Rebuilds profile.points, vdal_cm, segments and the smin/smax range from a 3D path. A
        /// null path or fewer than two points leaves points and segments null, which
        /// drawProfileWindow shows as "No profile path". minz and maxz are heights whose midpoint
        /// becomes pointsCenterz_cm, whereas minz2 and maxz2 are distances along the path bounding
        /// the visible window.
        /// </summary>
        public void createSegments(List<EVector3D> pts, double sbeg, double send)
        {
            profile.points = null;
            profile.segments = null;
            if (pts == null)
                return;
            if (pts.Count < 2)
                return;

            List<EVector3D> scaledpts = Alvetro.Common.MGeometry.Geometry.scale(pts, 1);
            List<double> vdal_cm = Alvetro.Common.MGeometry.Geometry.calculateDal(scaledpts);

            double minz = 1e300;
            double maxz = -1e300;
            foreach (var p in pts)
            {
                if (p.z < minz)
                    minz = p.z;
                if (p.z > maxz)
                    maxz = p.z;
            }
            // The last entry of vdal_cm is the full path length, the same value profileWidth_cm
            // reads.
            double profilethickness_cm = vdal_cm[scaledpts.Count - 1];
            double percentCenter = profilethickness_cm * m_centerpos_pct;

            // With width exactly 1 and centre 0.5 the whole path is kept as is; otherwise points
            // at the window ends are inserted, both lists are sorted together, and only the span
            // between the two inserted points is kept. Example: length 1000 cm, centre 0.5, width
            // 1.05 give a window from -25 to 1025 cm along the path.
            if (m_profileWidth_pct != 1 || m_centerpos_pct != 0.5)
            {
                double minz2 = percentCenter - profilethickness_cm * m_profileWidth_pct * 0.5;
                double maxz2 = percentCenter + profilethickness_cm * m_profileWidth_pct * 0.5;
                var newpos1 = Alvetro.Common.MGeometry.Geometry.PointAlongLine(scaledpts, vdal_cm, minz2, true);
                var newpos2 = Alvetro.Common.MGeometry.Geometry.PointAlongLine(scaledpts, vdal_cm, maxz2, true);
                scaledpts.Add(newpos1);
                scaledpts.Add(newpos2);
                vdal_cm.Add(minz2);
                vdal_cm.Add(maxz2);

                Alvetro.Common.MGeometry.Geometry.SortPoints(scaledpts, vdal_cm);

                // BinarySearch locates the inserted window ends in the sorted distance list; the
                // inclusive range between them becomes the new path, and its distances are
                // recalculated for it.
                int idx1 = vdal_cm.BinarySearch(minz2);
                int idx2 = vdal_cm.BinarySearch(maxz2);

                scaledpts = scaledpts.GetRange(idx1, idx2 - idx1 + 1);
                vdal_cm = Alvetro.Common.MGeometry.Geometry.calculateDal(scaledpts, true);
            }

            List<profileSegment> segments = new List<profileSegment>();
            for (int i = 1; i < scaledpts.Count; i++)
            {
                var newSegment = new profileSegment(scaledpts[i - 1], scaledpts[i]);
                segments.Add(newSegment);
            }
            // double.MinValue in either bound means no start and end values were given; the range
            // then runs from 0 to the path length converted to meters.
            if (sbeg == double.MinValue || send == double.MinValue)
            {
                sbeg = 0;
                send = profilethickness_cm * 0.01;
            }
            profile.pointsCenterz_cm = (minz + maxz) * 0.5;
            // The window fractions are mapped onto [sbeg, send]: sbeg 0, send 10, centre 0.5 and
            // width 1.05 give smin -0.25 and smax 10.25.
            profile.smin = (send - sbeg) * (m_centerpos_pct - m_profileWidth_pct * 0.5) + sbeg;
            profile.smax = (send - sbeg) * (m_centerpos_pct + m_profileWidth_pct * 0.5) + sbeg;
            profile.points = scaledpts;
            profile.vdal_cm = vdal_cm;
            profile.segments = segments;
        }

        /// <summary>
        /// Vertical pan in cm that drawProfileWindow adds to pointsCenterz_cm; middle-button drags
        /// change it and Zoom All resets it.
        /// </summary>
        public double m_panz_cm = 0;
        /// <summary>
        /// Base handling runs first and wins if it consumes the key. Escape clears every tool check
        /// mark; in cleaning mode with a partly drawn polygon it only discards the polygon, and a
        /// second Escape leaves the mode, resets the cursor and clears the selection. Left and
        /// Right move the centre by 10% of the visible width, e.g. centre 0.5 with width 1.05
        /// becomes 0.395 or 0.605. Only Escape returns true.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (base.OnKeyDown(e))
                return true;

            if (e.KeyCode == Keys.Escape)
            {
                foreach (var b in vButtonsToDisableOnEsc)
                {
                    b.Checked = false;
                }
                if (currentMouseMode == MouseMode.ModePointCleaning && m_CleanPoints.Count > 0)
                {
                    m_CleanPoints.Clear();
                    return true;
                }
                currentMouseMode = MouseMode.ModeNone;
                m_CleanPoints.Clear();
                frm.Cursor = null;
                Select(null);
                return true;
            }

            if (e.KeyData == Keys.Space && currentMouseMode == MouseMode.ModePointCleaning)
            {
                cleanModeAccept = !cleanModeAccept;
                string fn = cleanModeAccept ? "CleanAccept.cur" : "CleanReject.cur";
                frm.Cursor = DataModel.getCursorFromResources(fn);
            }
            if (e.KeyData == Keys.Left)
            {
                m_centerpos_pct = m_centerpos_pct - m_profileWidth_pct * 0.1;
                GlobalSingleton.updateAllViews();
            }
            if (e.KeyData == Keys.Right)
            {
                m_centerpos_pct = m_centerpos_pct + m_profileWidth_pct * 0.1;
                GlobalSingleton.updateAllViews();
            }

            return false;
        }

        /// <summary>
        /// Flips the referenced flag, mirrors it on the clicked item's check mark and persists it
        /// under recentName; passing by ref lets one helper update fields of this class and of
        /// ProfileOptions alike.
        /// </summary>
        private bool toggleMenu(ToolStripItemClickedEventArgs e, ref bool b, string recentName)
        {
            b = !b;
            ((ToolStripMenuItem)e.ClickedItem).Checked = b;
            Recent.setBool(recentName, b);
            return b;
        }


        /// <summary>
        /// Both view fractions live in axis and are virtual so subclasses can redirect them; the
        /// centre is a fraction of the path length and the width a multiple of it.
        /// </summary>
        public virtual double m_centerpos_pct
        {
            get { return axis.c_pct; }
            set { axis.c_pct = value; }
        }
        public virtual double m_profileWidth_pct
        {
            get { return axis.w_pct; }
            set { axis.w_pct = value; }
        }

        /// <summary>
        /// Corridor thickness in meters; getPixelPosition accepts points up to m_thickness × 100 cm
        /// from a segment's plane, so 0.1 allows 10 cm.
        /// </summary>
        public double m_thickness = 0.1;
        /// <summary>
        /// Vertical exaggeration: drawProfileWindow divides the visible height by it, so 2 draws
        /// heights twice as tall.
        /// </summary>
        protected double viewScale = 1;

        /// <summary>
        /// Form pixel positions shared by the cleaning polygon and the two Measure points; any view
        /// change makes them stale, which is why resizing, wheel zooms and mode changes empty the
        /// list.
        /// </summary>
        public List<EVector2D> m_CleanPoints = new List<EVector2D>();

        protected virtual void ProfileNameUpdated()
        {
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            return nIndex;
        }

        /// <summary>
        /// The top toolbar sees the click first and swallows it if handled; only left clicks go
        /// further. Cleaning adds a polygon vertex, Measure keeps at most two points (a third click
        /// starts a new pair), any click-to-move mode moves the chosen element to the cursor's
        /// logical position, and ModeNone selects the nearest element whose hit box contains the
        /// click, or the profile itself.
        /// </summary>
        internal void OnMouseClick(MouseEventArgs e)
        {
            if (topMenu != null)
            {
                if (topMenu.onMouseClick(e))
                    return;
            }
            if (e.Button != MouseButtons.Left)
                return;

            if (currentMouseMode == MouseMode.ModePointCleaning)
            {
                m_CleanPoints.Add(new EVector2D(e.X, e.Y));
            }            
            else if (currentMouseMode == MouseMode.Measure)
            {
                if (m_CleanPoints.Count == 2)
                    m_CleanPoints.Clear();
                m_CleanPoints.Add(new EVector2D(e.X, e.Y));
            }
            else if (currentMouseMode != MouseMode.ModeNone &&
                currentMouseMode != MouseMode.ModePointCleaning &&
                currentMouseMode != MouseMode.Measure)
            {
                try
                {
                    ElementInfo movingObject = null;
                    // ClickToMoveFlags picks a flag by its side of the pipe; the other modes take
                    // the nearest element that Validate allows for the mode.
                    if (currentMouseMode == MouseMode.ClickToMoveFlags)
                    {
                        movingObject = findFlagToMove(e);
                    }
                    else
                    {
                        movingObject = findNearestElement(e.X, e.Y, (ElementInfo obj) =>
                        {
                            return Validate(currentMouseMode, obj);
                        });

                        // For the four seabed modes the nearest-element result is replaced by the
                        // flag line of that exact type, regardless of where the click landed.
                        if (currentMouseMode == MouseMode.ClickToMoveInnerSeabedLeft)
                            movingObject = findElement(EDigitizedLine.Types.LeftSeabedInner);
                        else if (currentMouseMode == MouseMode.ClickToMoveInnerSeabedRight)
                            movingObject = findElement(EDigitizedLine.Types.RightSeabedInner);
                        else if (currentMouseMode == MouseMode.ClickToMoveOuterSeabedLeft)
                            movingObject = findElement(EDigitizedLine.Types.LeftSeabedOuter);
                        else if (currentMouseMode == MouseMode.ClickToMoveOuterSeabedRight)
                            movingObject = findElement(EDigitizedLine.Types.RightSeabedOuter);
                    }
                    // Elements without an owner cannot be moved; getLogicCursorPos(false) takes z
                    // from the clicked pixel row instead of draping it to the terrain.
                    if (movingObject != null && movingObject.sel != null)
                    {

                        var pnew = getLogicCursorPos(false);
                        if (pnew != null)
                        {
                            // Shift constrains the new position before the owner applies the move.
                            restrictWithShift(movingObject, pnew);
                            movingObject.sel.onProfileClickToMove(profile, pnew, movingObject);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the views are still refreshed below.
                    GlobalSingleton.LogError("45642890 " + ex.Message);
                }
                GlobalSingleton.updateAllViews();
            }
            else
            {
                ESelectable closestElement = this;
                double mindist = double.MaxValue;
                // Each hit box is the element's ellipse size centred on it; among boxes containing
                // the click, the closest centre wins, so elements 3 px and 5 px away both
                // containing the click select the 3 px one.
                foreach (var a in profile.m_ElementCollection)
                {
                    double x0 = a.x_px - a.ellipsew_px * 0.5;
                    double x1 = a.x_px + a.ellipsew_px * 0.5;
                    double y0 = a.y_px - a.ellipseh_px * 0.5;
                    double y1 = a.y_px + a.ellipseh_px * 0.5;
                    if (x0 <= e.X && e.X <= x1)
                    {
                        if (y0 <= e.Y && e.Y <= y1)
                        {
                            var mousepos = new EVector2D(e.X, e.Y);
                            var elementPos = new EVector2D(a.x_px, a.y_px);
                            var dist = mousepos.Distance(elementPos);

                            if (dist < mindist)
                            {
                                mindist = dist;
                                closestElement = a.sel;
                            }
                        }
                    }
                }
                OnHandleSelected(closestElement);
            }
            this.frm.Invalidate();
        }

        /// <summary>
        /// Subclasses can override this to react to a selection; the default only selects.
        /// </summary>
        protected virtual void OnHandleSelected(ESelectable sel)
        {
            Select(sel);
        }

        /// <summary>
        /// Splits the view at the pipe's x: ppsign and fsign share a sign only for flags on the
        /// click's side, and among those the one horizontally closest to the click wins. Example:
        /// pipe at 400 px and click at 300 px admit only flags left of 400, and a flag at 320 beats
        /// one at 250. A flag exactly at the pipe's x never qualifies.
        /// </summary>
        private ElementInfo findFlagToMove(MouseEventArgs e)
        {
            ElementInfo pipeElement = findElement(EDigitizedLine.Types.Pipe);
            double ppsign = e.X - pipeElement.x_px;
            ElementInfo movingObject = null;
            double mindist = double.MaxValue;
            foreach (var a in profile.m_ElementCollection)
            {
                if (a.sel is EFlagLine)
                {
                    var fsign = a.x_px - pipeElement.x_px;
                    if (ppsign * fsign > 0)
                    {
                        double dist = Math.Abs(e.X - a.x_px);
                        if (dist < mindist)
                        {
                            movingObject = a;
                            mindist = dist;
                        }
                    }
                }
            }

            return movingObject;
        }

        /// <summary>
        /// With Shift held, compares how far the mouse is from the element horizontally and
        /// vertically: a mostly horizontal offset keeps the old height, otherwise the old x and y
        /// are kept, so the move runs along one axis only. pnew is changed in place, and nothing is
        /// constrained when the element's old position cannot be resolved.
        /// </summary>
        private void restrictWithShift(ElementInfo ei, EVector3D pnew)
        {
            if ((Control.ModifierKeys & Keys.Shift) != 0)
            {
                var p_old = getLogicPos(new EVector2D(ei.x_px, ei.y_px), false);
                if (p_old == null)
                    return;
                double xdif = Math.Abs(ei.x_px - m_CurrentMousePos.x);
                double ydif = Math.Abs(ei.y_px - m_CurrentMousePos.y);
                if (xdif > ydif)
                {
                    pnew.z = p_old.z;
                }
                else
                {
                    pnew.x = p_old.x;
                    pnew.y = p_old.y;
                }
            }
        }

        /// <summary>
        /// Decides which element kinds each mode may move: pipe lines for the pipe modes, flag
        /// lines for the flag and seabed modes, and digitized lines either for ClickToMoveDigi (any
        /// type) or for the mode matching their m_type. The type checks run in this order and the
        /// first match decides; anything else returns false.
        /// </summary>
        private static bool Validate(MouseMode mode, ElementInfo obj)
        {
            if (obj.sel is EPipeLine)
            {
                return mode == MouseMode.ClickToMovePipe ||
                    mode == MouseMode.ClickToMovePipeFlag;
            }
            if (obj.sel is EFlagLine)
            {
                return mode == MouseMode.ClickToMoveFlags ||
                    mode == MouseMode.ClickToMovePipeFlag ||
                    mode == MouseMode.ClickToMoveInnerSeabedLeft ||
                    mode == MouseMode.ClickToMoveInnerSeabedRight ||
                    mode == MouseMode.ClickToMoveOuterSeabedLeft ||
                    mode == MouseMode.ClickToMoveOuterSeabedRight;
            }
            if (obj.sel is EDigitizedLine)
            {

                if (mode == MouseMode.ClickToMoveDigi)
                    return true;

                var type = (obj.sel as EDigitizedLine).m_type;
                if (type == EDigitizedLine.Types.LeftSeabedOuter ||
                    type == EDigitizedLine.Types.LeftSeabedInner ||
                    type == EDigitizedLine.Types.Cover ||
                    type == EDigitizedLine.Types.RightSeabedInner ||
                    type == EDigitizedLine.Types.RightSeabedOuter)
                    return mode == MouseMode.ClickToMoveDigiFlag;

                if (type == EDigitizedLine.Types.Pipe)
                    return mode == MouseMode.ClickToMoveDigiPipe;

                if (type == EDigitizedLine.Types.None)
                    return mode == MouseMode.ClickToMoveDigiNone;


                if (type == EDigitizedLine.Types.UserDefined)
                    return mode == MouseMode.ClickToMoveDigiUserDefined;
            }
            return false;
        }

        /// <summary>
        /// Mouse-up only matters to the top toolbar.
        /// </summary>
        internal void OnMouseUp(MouseEventArgs e)
        {
            if (topMenu != null)
            {
                topMenu.OnMouseUp(e);
            }
        }

        /// <summary>
        /// Keeps elements that have an owner and pass validateFunc, orders them with their squared
        /// pixel distances through Geometry.Sort (same ordering as true distance, without square
        /// roots) and returns the first, or null when none qualify.
        /// </summary>
        private ElementInfo findNearestElement(double x, double y, Func<ElementInfo, bool> validateFunc)
        {
            if (profile == null) return null;
            if (profile.m_ElementCollection == null) return null;
            if (profile.m_ElementCollection.Count == 0) return null;

            EVector2D mousepos = new EVector2D(x, y);
            List<double> distances = new List<double>();
            var candidates = profile.m_ElementCollection.Where(e => e.sel != null && validateFunc(e)).ToList();
            foreach (var a in candidates)
            {
                var elementPos = new EVector2D(a.x_px, a.y_px);
                double dist = elementPos.SquaredDistance(mousepos);
                distances.Add(dist);
            }
            Alvetro.Common.MGeometry.Geometry.Sort(candidates, distances);
            return candidates.FirstOrDefault();
        }

        /// <summary>
        /// For Pipe returns the first EPipeLine element; for any other type the first EFlagLine
        /// whose m_type matches. Among duplicates the order of m_ElementCollection decides.
        /// </summary>
        private ElementInfo findElement(EDigitizedLine.Types type)
        {
            if (profile == null) return null;
            if (profile.m_ElementCollection == null) return null;
            if (profile.m_ElementCollection.Count == 0) return null;

            foreach (var a in profile.m_ElementCollection)
            {
                if (type == EDigitizedLine.Types.Pipe)
                {
                    if (a.sel is EPipeLine)
                        return a;
                }
                else
                {
                    var fl = a.sel as EFlagLine;
                    if (fl != null && fl.m_type == type)
                        return a;
                }
            }

            return null;
        }

        /// <summary>
        /// In cleaning mode the double-click closes the polygon: its position becomes the last
        /// vertex, and the pixel polygon with the accept flag goes to the survey's cleanProfile;
        /// without a survey nothing happens and the vertices stay. In any other mode the 3D camera
        /// is aimed at the cursor's logical position.
        /// </summary>
        internal void OnMouseDoubleClick(MouseEventArgs e)
        {
            if (currentMouseMode == MouseMode.ModePointCleaning)
            {
                BaseSurvey bs = GetDataModel().GetSurvey(true);
                if (null == bs)
                {
                    return;
                }
                m_CleanPoints.Add(new EVector2D(e.X, e.Y));

                bs.cleanProfile(profile, m_CleanPoints, cleanModeAccept);
                m_CleanPoints.Clear();
                frm.Refresh();
            }
            else
            {
                GlobalSingleton.setCameraTarget(getLogicCursorPos(false));
            }
        }

        internal void drawToolbar(System.Drawing.Graphics g, Rectangle cr)
        {
            if (topMenu != null)
            {
                topMenu.draw(g, cr);
            }
        }

        /// <summary>
        /// Profiles get no visibility toggle in the property grid.
        /// </summary>
        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            pf.hasVisible = false;
        }

        /// <summary>
        /// Member names double as the Names of the click-to-move menu items that onClickToMove
        /// parses, so renaming a member also changes that lookup.
        /// </summary>
        protected enum MouseMode
        {
            ModeNone,
            ModePointCleaning,
            Measure,
            ClickToMovePipeFlag,
            ClickToMoveFlags,
            ClickToMovePipe,
            ClickToMoveDigiPipe,
            ClickToMoveDigiFlag,
            ClickToMoveDigiNone,
            ClickToMoveDigi,
            ClickToMoveDigiUserDefined,
            ClickToMoveInnerSeabedLeft,
            ClickToMoveInnerSeabedRight,
            ClickToMoveOuterSeabedLeft,
            ClickToMoveOuterSeabedRight
        }
    }
}
