/*
 * Form host with four check boxes that edit static flags choosing what a pipe-range recalculation
 * refreshes. Because the flags are static, they default to enabled and keep their values across
 * instances of the form.
 */
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.GeneralObject;

namespace NaviModel
{
    public class RecalcPipeRangeForm : Host
    {
        public static bool m_bRecalcPosition = true;
        public static bool m_bRecalcUserMovedFlags = true;
        public static bool m_bRecalcQuality = true;
        public static bool m_bRecalcBurial = true;
        /// <summary>
        /// Each Check binds a field by reference, so toggling the box writes the static flag
        /// directly.
        /// </summary>
        public void ExposeGui(Handler v)
        {
            v.Check("Pipe and flags", ref m_bRecalcPosition, false, true, true);
            v.Check("Manually moved flags", ref m_bRecalcUserMovedFlags, false, true, true);
            v.Check("Quality status", ref m_bRecalcQuality, false, true, true);
            v.Check("Burial status", ref m_bRecalcBurial, false, true, true);
        }
    }
}
