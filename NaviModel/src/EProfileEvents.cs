/*
 * Tracks the mouse over the profile form: ProfileMenuSettings holds the flags that shape the
 * context menu, and OnMouseMove records the cursor, publishes its logical position and turns
 * middle-button drags into panning. Panning works from a MouseDownInfo snapshot taken when the
 * drag begins, so each move offsets from the start instead of adding up deltas.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Windows.Forms;

namespace NaviModel
{
    public partial class EProfile
    {
        /// <summary>
        /// Fewer elements in menu settings.
        /// </summary>
        public class ProfileMenuSettings
        {
            /// <summary>
            /// Every entry defaults to on; createMenu and cm_ItemClicked both read these flags, so
            /// together they decide the menu layout and the click decoding.
            /// </summary>
            public bool IncludeLegendSettings = true;
            public bool IncludePointsSettings = true;
            public bool IncludeDTMSettings = true;
            public bool IncludeMeasureTool = true;
            public bool IncludeDeletedSettings = true;
            public bool IncludeCursorLineSettings = true;
            public bool IncludeTargetSettings = true;
            public bool IncludeClickToMovePipeFlagTool = true;
            public bool IncludePointCleaningTool = true;
            public bool IncludeGridSettings = true;
            public bool IncludeSaceToPDFFunction = true;
            public bool IncludeBackgroundSettings = true;
        }
       
        MouseDownInfo mdi;
        internal void OnMouseMove(MouseEventArgs e)
        {
            if (topMenu != null)
            {
                topMenu.onMouseMove(e);
            }

            m_CurrentMousePos = new EVector2D(e.X, e.Y);
            MouseTouchInfo.SetTouch(this, this, getLogicCursorPos(false));
            if (e.Button == MouseButtons.Middle)
            {
                // The snapshot is taken on the first move with the middle button down and dropped
                // on any move without it.
                if (mdi == null)
                {
                    mdi = new MouseDownInfo();
                    mdi.pos.set(e.X, e.Y);
                    mdi.center_pct = m_centerpos_pct;
                    mdi.pan_z = m_panz_cm;
                }
                // A horizontal drag moves the centre by the pixel offset times the visible width
                // per pixel: 1.05 over 1000 px and 100 px to the right lowers it by 0.105. A
                // vertical drag pans by cm per pixel, whose sign follows the positive-up setting.
                double dx = m_CurrentMousePos.x - mdi.pos.x;
                double dy = m_CurrentMousePos.y - mdi.pos.y;
                double width_pr_pixel = m_profileWidth_pct / frm.Width;
                m_centerpos_pct = mdi.center_pct - dx * width_pr_pixel;
                m_panz_cm = mdi.pan_z - dy * profile.z_cm_pr_pixel;
            }
            else mdi = null;
            GlobalSingleton.updateAllViews();
        }

        internal void OnMouseLeave(EventArgs e)
        {
            // Clearing the position makes getLogicCursorPos return null until the mouse comes
            // back.
            m_CurrentMousePos = null;
            MouseTouchInfo.SetTouchNothing();
            GlobalSingleton.updateAllViews();
        }

        private class MouseDownInfo
        {

            public EVector2D pos = new EVector2D();
            public double center_pct;
            public double pan_z;
        }
    }
}
