/*
 * Slider window that shows and reads values with XY units. Format multiplies by scale, and Parse
 * passes 1/scale to map typed text back to slider units.
 */
using System.Windows.Forms;

namespace Alvetro.Utils
{
	public class SliderWindowWithXYValue : SliderWindow
	{
		public SliderWindowWithXYValue(string title, int startvalue, int endvalue, int currentvalue, bool logarithmic, double scale)
			: base(title, startvalue, endvalue, currentvalue, logarithmic, "", scale)
		{
		}
		protected override string Format(double value)
		{
			return EUtil.FormatWithXYUnit(value * this.scale, true);
		}

		protected override bool Parse(string s, ref double k)
		{
			return EUtil.ParseWithXYUnit(s, ref k, 1d / this.scale);
		}
	}
}
