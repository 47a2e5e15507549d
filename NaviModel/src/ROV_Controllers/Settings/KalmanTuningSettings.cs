/*
 * Shows sliders for the accelerometer, magnetometer and gyro standard deviations of a filter. Each
 * changed value goes to the filter through IUpdateable.Update under the key "acc", "mag" or "gyr".
 */
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols.Control_Allocation;
using NaviModel.ROV_Protocols.ROV_Simulator;

namespace NaviModel.ROV_Controllers.Settings
{
    class KalmanTuningSettings : Host
    {
        private IUpdateable kalmanToTune;
        /// <summary>
        /// These are the starting values on the sliders, and all three are limited to 0.01–1.0.
        /// </summary>
        private double acc = 0.5;
        private double mag = 0.8;
        private double gyr = 0.3;

        public KalmanTuningSettings(IUpdateable kalmanToTune)
        {
            this.kalmanToTune = kalmanToTune;
        }

        public void ExposeGui(SelroNor.AutoControl.Handler handler)
        {
            handler.Label("Tune Kalman Gains");
            handler.Slider("Accelerometer std: ", ref acc, 0.01, 1.0, false, true);
            handler.Slider("Magnetometer std: ", ref mag, 0.01, 1.0, false, true);
            handler.Slider("Gyro std: ", ref gyr, 0.01, 1.0, false, true);

            DirtyChecks();
        }

        /// <summary>
        /// Each value has its own DirtyCheck key, so moving one slider sends only that value.
        /// </summary>
        void DirtyChecks()
        {
            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "Acc std Changed").add(acc).isDirty())
                kalmanToTune.Update("acc", acc);
            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "Mag std Changed").add(mag).isDirty())
                kalmanToTune.Update("mag", mag);
            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "Gyr std Changed").add(gyr).isDirty())
                kalmanToTune.Update("gyr", gyr);
        }
    }
}
