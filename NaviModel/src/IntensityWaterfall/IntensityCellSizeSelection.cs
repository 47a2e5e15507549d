using SelroNor;

namespace NaviModel.IntensityWaterfall
{
    /// <summary>
    /// The questions of "Create intensity event": the cell size of the intensity image (the
    /// survey's cell size at first) and the name of the event.
    /// </summary>
    public class IntensityCellSizeSelection : AutoForm.Host
    {
        /// <summary>The survey's cell size (m).</summary>
        public double cellsizeDTM;
        /// <summary>The image's cell size (m); 0 until the dialog shows the survey's.</summary>
        public double cellsize;
        public string EventName = "intensity";

        public void ExposeGui(AutoControl.Handler v)
        {
            if (cellsize <= 0)
                cellsize = cellsizeDTM;
            v.String("Name", ref EventName);
            v.Double("Cell size", ref cellsize, "m", 1, cellsize >= 0.01 ? null : "Value must be at least 0.01 m");
        }
    }
}
