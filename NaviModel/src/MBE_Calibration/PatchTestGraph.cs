using System;
using Alvetro.Utils;
using NaviModel.MBE;
using SelroNor;

namespace NaviModel.MBE_Calibration
{
    /// <summary>The graph of a calibration run for one head value (the one the calibration stored for it), redrawn when the calibration's data change.</summary>
    public class PatchTestGraph : GraphPainterControl
    {
        private readonly MBECalibration calibration;
        private readonly Tuple<VesselSetup.Sensor, VesselSetup.Parameter> key;

        public PatchTestGraph(MBECalibration calibration, VesselSetup.Sensor sensor, VesselSetup.Parameter parameter)
        {
            this.calibration = calibration;
            key = Tuple.Create(sensor, parameter);
            Tag = sensor + "|" + parameter;
            Size = new System.Drawing.Size(400, 250);
            calibration.onDataChanged.add(onDataChanged);
            onDataChanged();
        }

        private void onDataChanged()
        {
            GraphPainter stored;
            if (calibration.StoredGraphPainters.TryGetValue(key, out stored))
                painter = stored;
            if (IsHandleCreated)
                BeginInvoke(new Action(Invalidate));
        }
    }
}
