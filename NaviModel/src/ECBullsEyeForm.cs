/*
 * A bulls-eye window that keeps a link to the node owning it and opens floating instead of docked.
 * s_GetPersistString supplies its persistence key.
 */
using Alvetro;
using CaltaTec;
using Alvetro.Common.ESerializer;
using SelroNor;
using SelroNor.BullsEye;
using WeifenLuo.WinFormsUI.Docking;
namespace NaviModel
{
    public class ECBullsEyeForm : EBullsEyeWindow
    {
        public BullsEyeWindowNode owner;
        public static string s_GetPersistString()
        {
            return "NaviModel.ECBullsEyeForm";
        }
        public ECBullsEyeForm(BullsEyeWindowNode owner, string caption)
            : base(caption)
        {
            this.owner = owner;
            MainForm.setDocking(this, DockState.Float);
        }
    }
}
