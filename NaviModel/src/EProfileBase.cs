using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System.Windows.Forms;

namespace NaviModel
{
    public partial class EProfile
    {
        /// <summary>
        /// Defaults give the Zoom All view: centred at 0.5 with 105% of the path length visible.
        /// </summary>
        public class AxisSettings
        {
            public double c_pct = 0.5;
            public double w_pct = 1.05;
        }
        /// <summary>
        /// setting for the axis of the profile.
        /// </summary>
        public AxisSettings axis = new AxisSettings();
    }
}
