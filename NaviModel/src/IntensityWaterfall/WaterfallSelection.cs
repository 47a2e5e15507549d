using SelroNor;
using static NaviModel.IntensityWaterfall.IntensityWaterfall;

namespace NaviModel.IntensityWaterfall
{
    /// <summary>
    /// The questions of "Intensity waterfall": the kind of image (pings stacked as rows, or the
    /// intensities gridded north up) and the cell size of a gridded image.
    /// </summary>
    public class WaterfallSelection : AutoForm.Host
    {
        public IntensityImage.imageType selectedMethod = IntensityImage.imageType.stackedIntensity;
        /// <summary>The cell size of a gridded image (m).</summary>
        public double cellsize;

        /// <param name="cellSize_cm">the survey's cell size, the first cell size offered</param>
        public WaterfallSelection(int cellSize_cm)
        {
            cellsize = cellSize_cm * 0.01;
        }

        public void ExposeGui(AutoControl.Handler v)
        {
            v.Combo("Image", ref selectedMethod);
            v.Double("Cell size", ref cellsize, "m", 1, cellsize >= 0.01 ? null : "Value must be at least 0.01 m", selectedMethod == IntensityImage.imageType.griddedIntensity);
        }
    }
}
