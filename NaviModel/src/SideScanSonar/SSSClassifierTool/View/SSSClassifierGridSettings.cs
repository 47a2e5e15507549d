/*
 * Exposes the classifier's grid size as one form field.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

namespace NaviModel.SideScanSonar.SSSClassifierTool.View
{
    public class SSSClassifierGridSettings : SelroNor.AutoForm.Host
    {
        public double gridSize;

        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            // The grid size is edited with an X/Y unit.
            v.DoubleWithXYUnit("Grid size", ref gridSize);
        }
    }
}
