namespace Alvetro.Utils
{
    public partial class SliderWindow
    {
        /// <summary>Values shown with a unit, unscaled.</summary>
        public SliderWindow(string sTitle, int nStartValue, int nEndValue, int nCurrentValue, bool logarithmic, string unit)
            : this(sTitle, nStartValue, nEndValue, nCurrentValue, logarithmic, unit, 1.0) { }
    }

    public partial class SliderForm
    {
        /// <summary>A slider over 0..1 (SliderChanged reports the fraction), starting at 0.</summary>
        public SliderForm(string caption, string id) : this(caption, id, 0, 1, 0) { }
    }
}
