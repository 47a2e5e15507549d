/*
 * Contract for drawing KP axis strips: it lists strip names and collects ranges between two kp
 * values.
 */
using System.Collections.Generic;

namespace NaviModel
{
    public interface KpAxisDrawable
    {
        List<KpAxisWindow.KPAxisRange> collectKpAxisStrip(string stripname, double kp0, double kp1);
        /// <summary>
        /// Returns nothing, so the names are added to the passed list.
        /// </summary>
        void getStripNames(List<string> v);
    }
}
