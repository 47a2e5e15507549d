using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;

namespace NaviModel.ROV_Protocols.Calibrators
{
    /*
     * GyroscopeCalibrator for Calibrator Interface.
     * Determines Gyroscope sensor offset.
     * Calibration procedure:
     * Hold device static, with bottom (+Z) facing directly down
     * Collect sufficient sample data for an average value.
     * */
    internal class GyroscopeCalibrator : ICalibrator
    {
        /// <summary>
        /// Public so callers can read stage progress directly; GetProgress returns the same
        /// instance.
        /// </summary>
        public CalibrationProgress calibrationProgress;
        private CalibrationOutput calibration;
        /// <summary>
        /// Null until runFit sets it; Clear resets it to null after a save or a failure.
        /// </summary>
        private EMatrix offset;
        private bool samplingInitialized;
        private bool newSampleReceived;
        private int requiredSamples;
        private int numSamples;
        private EMatrix sample;
        /// <summary>
        /// A 3 x requiredSamples matrix with one column per reading; a fresh one is made per stage.
        /// </summary>
        private EMatrix samples;
        /// <summary>
        /// One mean vector per stage, indexed by CurrentStage; only index 0 is read when fitting
        /// the offset.
        /// </summary>
        private EMatrix[] sampleArray;
        private readonly ICalibratableGyroscope gyroscope;

        public CalibrationOutput Calibration
        {
            get { return calibration; }
            // Assignments are ignored, so the calibration output is only replaced through this
            // class.
            set { } // readonly
        }

        private CalibrationState internalCalibrationStage;

        public void SetInternalCalibrationStage(CalibrationState calibrationState)
        {
            this.internalCalibrationStage = calibrationState;
        }

        public GyroscopeCalibrator(ICalibratableGyroscope gyroscope)
        {
            this.gyroscope = gyroscope;

            Initialize();
            // Defaults must exist before any stage runs, because SaveLoop writes into this object.
            LoadDefaultParameters();

            // Start update when calibrator is created
            UpdateStart();
        }

        private void Initialize()
        {
            // 2 Stages.
            calibrationProgress = new CalibrationProgress(2);
            internalCalibrationStage = CalibrationState.NotActive;

            // Sample statistics
            samplingInitialized = false;
            // Each stage averages 50 readings, so one stage needs at least 50 calls to
            // CalibrationLoop.
            requiredSamples = 50;
            numSamples = 0;
        }

        private void LoadDefaultParameters()
        {
            calibration = new CalibrationOutput();
            calibration.InitializeDefaultCalibration();
        }

        public void Cancel()
        {
            // Cancel the calibration
            UpdateCancel();
        }

        public CalibrationState GetState()
        {
            return internalCalibrationStage;
        }

        public CalibrationProgress GetProgress()
        {
            return calibrationProgress;
        }

        /// <summary>
        /// Called repeatedly by the owner; each call takes exactly one reading and then advances
        /// the current state by one step.
        /// </summary>
        public void CalibrationLoop()
        {
            // A reading is taken in every state, so a stale value is never stored: the sample flag
            // is set before SampleLoop consumes it.
            CollectSample();

            // Run procedure given the internal calibration state
            switch (internalCalibrationStage)
            {
                case CalibrationState.Sampling:
                    SampleLoop();
                    break;
                case CalibrationState.Waiting:
                    WaitingLoop();
                    break;
                case CalibrationState.Success:
                    SuccessLoop();
                    break;
                case CalibrationState.Failed:
                    FailedLoop();
                    break;
                case CalibrationState.Save:
                    SaveLoop();
                    break;
                case CalibrationState.Cancelled:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Overwrites any unconsumed reading, so only the most recent value per loop is kept.
        /// </summary>
        private void CollectSample()
        {
            // Sample with new samples in the current reference frame
            EMatrix newSample = gyroscope.RawSensorValue.Value;

            sample = newSample;
            newSampleReceived = true;
        }

        /// <summary>
        /// Update the (start) state
        /// </summary>
        private void UpdateStart()
        {
            // Waiting in first stage of sampling
            internalCalibrationStage = CalibrationState.Waiting;
            // Stage 0 of 2; sampleArray is sized to match so that it can hold one mean per stage.
            calibrationProgress.SetCurrentStage(0, "Face bottom(+Z) downwards");

            // If sampling was cancelled, restart
            sampleArray = new EMatrix[calibrationProgress.TotalStageCount];
            samplingInitialized = false;
        }

        /// <summary>
        /// Update the (cancel) state
        /// </summary>
        private void UpdateCancel()
        {
            internalCalibrationStage = CalibrationState.NotActive;
            calibrationProgress.SetCurrentStage(0, "Face bottom(+Z) downwards");
            samplingInitialized = false;
            numSamples = 0;
            samples = null;
        }

        /// <summary>
        /// Update the CollectSample state
        /// </summary>
        public void UpdateCollectSample()
        {
            if (samplingInitialized == false)
                internalCalibrationStage = CalibrationState.Sampling;
        }

        private void SampleLoop()
        {
            samplingInitialized = true;

            // Check whether we're at the finishing stage, if so, switch to waiting stage.
            if (calibrationProgress.CurrentStage == calibrationProgress.TotalStageCount)
            {
                internalCalibrationStage = CalibrationState.Waiting;
            }

            // created sample containerMatrix.
            if (samples is null)
                samples = new EMatrix(3, requiredSamples);

            // insert sample to sample contain-matrix
            if (newSampleReceived && numSamples < requiredSamples)
            {
                // Insert sample vector into samples
                for (int i = 0; i < 3; i++)
                    samples[i, numSamples] = sample[i, 0];
                numSamples++;
                newSampleReceived = false;
            }

            // Check we have enough samples for a viable sample average 
            if (numSamples >= requiredSamples)
            {
                // Calculate sample error mean
                EMatrix err = new EMatrix(3, 1);
                for (int i = 0; i < 3; i++)
                {
                    double sum = 0;
                    // samples.X is taken as the column count, so with 50 readings each axis mean
                    // is sum / 50.
                    for (int k = 0; k < samples.X; k++)
                        sum += samples[i, k];

                    var mean = sum / samples.X;

                    err[i, 0] = mean;
                }

                // Save err from sample to sampleArray according to CurrentStage.
                sampleArray[calibrationProgress.CurrentStage] = err;

                // Reset sample collection and progress stage.
                numSamples = 0;
                calibrationProgress.NextStage("");

                // Dropping the matrix forces the next stage to start with empty columns.
                samples = null; // make new matrix each time
            }
        }

        private void WaitingLoop()
        {
            // Run fitting algorithm to calculate offsets.
            if (calibrationProgress.CurrentStage == calibrationProgress.TotalStageCount)
                runFit();
        }

        private void SuccessLoop()
        {

        }

        /// <summary>
        /// Sampling failed. Uninitialize sampling.
        /// </summary>
        private void FailedLoop()
        {
            internalCalibrationStage = CalibrationState.NotActive;
            // Clears the offset and samples, so a later attempt must call UpdateStart again to
            // reallocate sampleArray.
            Clear();
        }

        private void SaveLoop()
        {
            // Stores whatever offset runFit left, either the new one or the gyroscope's existing
            // offset.
            calibration.SaveCalibration(offset);
            internalCalibrationStage = CalibrationState.Success;
            Clear();

        }

        private void Clear()
        {
            offset = null;
            samples = null;
            sampleArray = null;
            samplingInitialized = false;
        }

        private void runFit()
        {
            // A zero offset gives the baseline error: the residual is then just the raw mean.
            offset = new EMatrix(3, 1) { 0, 0, 0 };
            var beforeResidual = CalculateMeanSquaredResiduals(offset, 1);

            // Negating the stage 0 mean makes sample + offset zero for that mean; e.g. mean (0.02,
            // -0.01, 0.005) gives offset (-0.02, 0.01, -0.005).
            offset = -CalculateResidual(sampleArray[0], offset);
            var afterResidual = CalculateMeanSquaredResiduals(offset, 1);

            // Ties keep the new offset.
            if (beforeResidual >= afterResidual)
            {
                // Keep offset if it does not worsen accuracy of the calibration
                internalCalibrationStage = CalibrationState.WaitForOtherSensor;
                return;
            }

            // Otherwise fall back to the current gyroscope offset
            offset = new EMatrix(3, 1) { gyroscope.Calibration.Offset[0, 0], gyroscope.Calibration.Offset[1, 0], gyroscope.Calibration.Offset[2, 0] };
            internalCalibrationStage = CalibrationState.WaitForOtherSensor;
        }

        private double CalculateMeanSquaredResiduals(EMatrix offset, int i)
        {
            // With i > 0 the divisor is Length - 1; for two stages this is 1, so the result is the
            // norm of the squared residuals of one stage.
            var offsetSum = 0;
            if (i > 0)
                offsetSum = 1;

            EMatrix gyroscopeResidual = new EMatrix(3, 1);
            // Only one sample, index i, is evaluated; the increment afterwards has no further
            // effect.
            if (i < sampleArray.Length)
            {
                var sample = this.sampleArray[i];
                var currentResidual = CalculateResidual(sample, offset);

                // Insert sample vector into samples
                for (int j = 0; j < 3; j++)
                    gyroscopeResidual[j, 0] += currentResidual[j,0] * currentResidual[j,0]; // sum residuals^2
                i++;
            }
            return (gyroscopeResidual / (double)(sampleArray.Length - offsetSum)).l2norm();
        }

        private EMatrix CalculateResidual(EMatrix sample, EMatrix offset)
        {
            // The offset is additive, so a corrected reading is raw + offset.
            return sample + offset;
        }
    }
}
