/*
 * Dockable left/right indicator window bound to an owning node. Clicking the indicator selects
 * that owner in the data model. The layout persist string combines a fixed key with the owner
 * reference.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using Alvetro.Utils.LiveData;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.DTM;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
    public class LeftRightIndicatorForm : SelroNor.LeftRightIndicator
    {
        public LeftRightIndicatorForm(ENMSelectable owner, IValueAndUnit host)
            : base(owner)
        {
            leftRightIndicatorControl1.MouseClick += leftRightIndicatorControl1_MouseClick;
            leftRightIndicatorControl1.host = host;
            // The window starts docked as auto-hidden on the right.
            ShowHint = DockState.DockRightAutoHide;
        }

        /// <summary>
        /// Static so the same key is available without an instance.
        /// </summary>
        public static string s_GetPersistString()
        {
            return "LeftRightIndicator";
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString(s_GetPersistString(), getOwner());
        }

        private void leftRightIndicatorControl1_MouseClick(object sender, MouseEventArgs e)
        {
            GlobalSingleton.DataModel.Select(getOwner());
        }
    }
}
