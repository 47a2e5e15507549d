using System.Windows.Forms;

namespace NaviModel
{
    /// <summary>The bar under the 3D view choosing the beams of head 1 that raw points are coloured by.</summary>
    public class BeamRangesForm : SelroNor.RangeForm
    {
        public BeamRangesForm()
        {
            Text = "Beam Ranges";
            StartPosition = FormStartPosition.Manual;
            var ranges = GlobalSingleton.glp?.beamRanges;
            if (ranges != null)
            {
                rangeControl1.From = ranges.head1min;
                rangeControl1.To = ranges.head1max;
            }
        }
    }
}
