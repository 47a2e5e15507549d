using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Calibrators;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information;

namespace NaviModel.ROV_Protocols.Calibration
{
    /// <summary>
    /// Class which calibrates an accelerometer.
    /// The class implements the calibration procedure described in:
    /// Tedaldi D, Pretto A, Menegatti E. A robust and easy to implement
    /// method for IMU calibration without external equipments.
    /// In 2014 IEEE international conference on robotics and automation (ICRA) 2014 May 31 (pp. 3042-3049). IEEE.
    /// </summary>
    class AccelerometerCalibrator : ICalibrator
    {
        public CalibrationProgress calibrationProgress;

        // Define internal variables
        private int numSamples, samplesCollected, requiredSamples, skips, secondSampleState;
        private double gravity;
        private bool newSampleReceived;

        private EMatrix parameters, sample, samples;
        private EMatrix[] sampleArray; // Collected samples we run the fit on
        CalibrationState internalCalibrationStage;

        /// <summary>
        /// Set the internal calibration stage
        /// </summary>
        /// <param name="calibrationState">New the calibration stage</param>
        public void SetInternalCalibrationStage(CalibrationState calibrationState)
        {
            internalCalibrationStage = calibrationState;
        }

        private readonly ICalibratableAccelerometer accelerometer;

        private CalibrationOutput calibration;

        /// <summary>
        /// Get and set the CalibrationValue object containing CalibrationMatrix and Offset
        /// </summary>
        public CalibrationOutput Calibration
        {
            get { return calibration; }
            // The setter discards assignments; the calibration object is only replaced internally.
            set { }
        }

        // Define progress stage descriptions
        private readonly Dictionary<int, string> calibrationProgressStageTypes =
            new Dictionary<int, string>()
            {
                {  0, "Face bottom(+Z) downwards, collect sample and hold still." },
                {  1, "Face starboard(+Y) downwards, collect sample and hold still." },
                {  2, "Face port side(-Y) downwards, collect sample and hold still." },
                {  3, "Face front(+X) downwards, collect sample and hold still." },
                {  4, "Face back(-X) downwards, collect sample and hold still." },
                {  5, "Face top(+Z) downwards, collect sample and hold still." },
                {  6, "Place ROV at an arbitrary orientation, collect sample and hold still." }
            };

        /// <summary>
        /// Constrctur for the calibrator.
        /// Needs the accelerometer object to be calibrated.
        /// </summary>
        /// <param name="accelerometer"></param>
        public AccelerometerCalibrator(ICalibratableAccelerometer accelerometer)
        {
            this.accelerometer = accelerometer;
            //initialise the calibration
            Initialize();
            //Load the default parameters, to ensure the CalibrationOutput object is initialized
            LoadDefaultParameters();
            //Notify the calibration manager that the calibration has initialized
            UpdateStart();
        }

        private void Initialize()
        {
            //init the calibration progress with the expected number of prompts and responses.
            calibrationProgress = new CalibrationProgress(9);
            internalCalibrationStage = CalibrationState.NotActive;
            requiredSamples = 10; //number of samples per stage
            // Target length the fit scales every corrected static sample to.
            gravity = 9.81; //The equation for gravity at sea level yields a value of 9.8029, or 9.8029 meters or 32.1731 feet per second squared.
            samplesCollected = 0;
        }

        private void LoadDefaultParameters()
        {
            calibration = new CalibrationOutput();
            calibration.InitializeDefaultCalibration();
        }

        /// <summary>
        /// Cancel the calibration process.
        /// </summary>
        public void Cancel()
        {
            UpdateCancel();
        }

        /// <summary>
        /// Get the current state of the calibration
        /// </summary>
        /// <returns>Return the current calibration state</returns>
        public CalibrationState GetState()
        {
            return internalCalibrationStage;
        }

        /// <summary>
        /// Get the current calibration stage.
        /// </summary>
        /// <returns></returns>
        public CalibrationProgress GetProgress()
        {
            return calibrationProgress;
        }

        /// <summary>
        /// The loop with the calibration procedure.
        /// The loop implements a certain amount of "stops"
        /// that progresses per function call, depending on the current state in the calibration process.
        /// </summary>
        public void CalibrationLoop()
        {
            CollectSample();
            //switch calibration loop depending on state
            switch (internalCalibrationStage)
            {
                case CalibrationState.NotActive:
                    break;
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
            }
        }

        /// <summary>
        /// Collect sample raw sensor sample from calibratable sensor, and calibrate if it's available
        /// </summary>
        private void CollectSample()
        {
           // Called on every loop tick regardless of state, so a fresh reading is always flagged
           // available; Sampling takes at most one per tick.
           sample = accelerometer.RawSensorValue.Value;
           newSampleReceived = true;
        }

        /// <summary>
        /// Update the calibration to reflect that calibration has been started.
        /// </summary>
        private void UpdateStart()
        {
            internalCalibrationStage = CalibrationState.Waiting;
            calibrationProgress.SetCurrentStage(0, calibrationProgressStageTypes[0]);
            // Sized by the stage count of the progress object, so each stage has one mean slot.
            sampleArray = new EMatrix[calibrationProgress.TotalStageCount];
        }

        /// <summary>
        /// Update the calibration to reflect that calibration has been cancelled.
        /// </summary>
        private void UpdateCancel()
        {
            // The state, prompt, collected means and counters are all reset.
            internalCalibrationStage = CalibrationState.NotActive;
            calibrationProgress.SetCurrentStage(0, calibrationProgressStageTypes[0]);
            numSamples = 0;
            samplesCollected = 0;
            skips = 0;
            secondSampleState = 0;
            samples = null;
            sampleArray = new EMatrix[calibrationProgress.TotalStageCount];
        }
        

        /// <summary>
        /// Update and progress through calibration stages.
        /// </summary>
        /// <remarks>
        /// This is to reflect that a sample is to be collected, too.
        /// </remarks>
        public void UpdateCollectSample()
        {
            internalCalibrationStage = CalibrationState.Sampling;
        }

        /// <summary>
        /// Skip calibration sample
        /// </summary>
        public void SkipCalibrationSample()
        {
            // Skipping is only possible after the first orientation. On the second sample skips
            // wraps modulo 4, so the choice cycles through starboard, port, front and back
            // prompts, which are the four that SaveLoop can use for alignment.
            if (samplesCollected != 0 && samplesCollected != 1)
            {
                skips += 1;
                calibrationProgress.SetCurrentStage(calibrationProgress.CurrentStage,
                    GetStageText(skips));
            }
            else if (samplesCollected == 1)
            {
                skips += 1;
                calibrationProgress.SetCurrentStage(calibrationProgress.CurrentStage,
                    GetStageText(skips%4));
            }
        }

        public string GetStageText(int skips)
        {
            // Prompt index is the collected count plus skips, clamped to the last text (arbitrary
            // orientation) once it runs past the table.
            var stage = samplesCollected + skips;
            return calibrationProgressStageTypes.Count > stage ? 
                calibrationProgressStageTypes[stage] : 
                calibrationProgressStageTypes[calibrationProgressStageTypes.Count - 1];
        }


        /// <summary>
        /// Start a sample state and process a prompt for the next orientation.
        /// Function is called by the base station calibration manager.
        /// </summary>
        private void SampleLoop()
        {
            //if samples is empty
            if (samples == null)
            {
                samples = new EMatrix(3, requiredSamples);
            }

            //If a new sample has been received, store the value,
            //and set a sample counter
            if (newSampleReceived && numSamples < requiredSamples)
            {
                for (var i = 0; i < 3; i++)
                {
                    samples[i, numSamples] = sample[i,0];
                }
                numSamples++;
                newSampleReceived = false;
            }

            //when the sample counter reaches a certain number
            //reset the sample counter and calculate mean accelerometer values,
            //stores these to memory, increment stage, issue update, and wait for the next stage to begin
            //This mechanism is to ensure that the ROV can settle at the different attitudes
            if (numSamples >= requiredSamples)
            {
                var mean = new EMatrix(3, 1);
                for (var i = 0; i < 3; i++)
                {
                    var samplesum = 0.0;
                    // samples.X is used as the column count here, equal to requiredSamples, so
                    // each axis is averaged over 10 readings.
                    for (var j = 0; j < samples.X; j++)
                    {
                        samplesum += samples[i, j];
                    }
                    var avg = samplesum / (samples.X);
                    mean[i, 0] = avg;
                }

                // Stored at the current stage index, so sampleArray[0] is always the +Z-down
                // orientation and [1] the chosen side orientation used by the rotation methods.
                sampleArray[calibrationProgress.CurrentStage] = mean;
                numSamples = 0;
                // Remember which of the four side orientations the second sample was taken in;
                // SaveLoop picks the matching target axis for the alignment rotation from this
                // value.
                if (samplesCollected == 1) secondSampleState = skips % 4;
                samplesCollected++;
                calibrationProgress.NextStage(GetStageText(skips));
                samples = null;
                internalCalibrationStage = CalibrationState.Waiting;
            }
        }

        private void WaitingLoop()
        {
            // The fit starts only once every stage slot holds a mean; until then Waiting just
            // idles between operator prompts.
            if (samplesCollected == calibrationProgress.TotalStageCount)
            {
                runFit();
            }
        }

        private void SuccessLoop()
        {
            return;
        }

        private void FailedLoop()
        {
            internalCalibrationStage = CalibrationState.NotActive;
            // Dropping the arrays means a failed run cannot be resumed without reconstructing the
            // calibrator.
            Clear();
            return;
        }

        private void SaveLoop()
        {
            CalibrationOutput.CreateCalibrationAndOffsetFromParameters(parameters,
                out var rcp, out var rop);

            EMatrix rpp;
            // Determine rotation matrix depending on second sample
            switch (secondSampleState)
            {
                case 0:
                    rpp = CalculateRotationMatrixZYStarboard();
                    break;
                case 1:
                    rpp = CalculateRotationMatrixZYPortside();
                    break;
                case 2:
                    rpp = CalculateRotationMatrixZXFront();
                    break;
                case 3:
                    rpp = CalculateRotationMatrixZXBack();
                    break;
                default:
                    // Reached only if secondSampleState lies outside 0..3, which the modulo on
                    // skips prevents.
                    rpp = new EMatrix();
                    break;
            }

            // Stores the fitted scale matrix and offset together with the alignment rotation, then
            // frees the working arrays.
            calibration.SaveCalibration(rcp, rop, rpp);
            internalCalibrationStage = CalibrationState.Success;
            Clear();
        }

        private void Clear()
        {
            //Clear vars s.t. they don't occupy space in memory afterwards
            parameters = null;
            samples = null;
            sampleArray = null;
        }

        private void runFit()
        {
            const int iterations = 0; //Starting iteration
            const int maxiter = 100; //Maximum number of iterations
            const int paramcount = 9; //Number of parameters to optimize in fit

            //Init variables
            var i = iterations;
            // Row 0 holds offsets (0), row 1 diagonal scales (1), row 2 cross-axis terms (0), so
            // the starting guess is the identity correction with no offset.
            var params0 = new EMatrix(3, 3){0.0, 0.0, 0.0, 1.0, 1.0, 1.0, 0.0, 0.0, 0.0}; //Initial parameters
            var bestParams = new EMatrix(3, 3){0.0, 0.0, 0.0, 1.0, 1.0, 1.0, 0.0, 0.0, 0.0}; //Initial parameters
            // minResidual is never updated, so it remains the baseline for the decision after the
            // loop.
            var minResidual = CalculateMeanSquaredResiduals(params0);
            var diff0 = CalculateMeanSquaredResiduals(params0);

            var bestState = CalibrationState.NotActive;

            //Do the fit iteration procedure we define in the pseudo-code for 'consideration'
            for (; i < maxiter; i++)
            {
                //Running residual products
                var jtr = new EMatrix(paramcount, paramcount);
                var jtrInv = new EMatrix(paramcount, paramcount);
                var jtResiduals = new EMatrix(paramcount, 1);

                //Traverse samples
                foreach (var v in sampleArray)
                {
                    var jacob = CalculateJacobian(v, params0);
                    for (var j = 0; j < paramcount; j++)
                    {
                        for (var k = 0; k < paramcount; k++)
                        {
                            // Each sample adds the outer product J·Jᵀ of its 9x1 Jacobian, so
                            // after all orientations jtr is the Gauss-Newton normal matrix. With
                            // fewer independent orientations than needed it can be singular and
                            // i() returns null.
                            jtr[j, k] += jacob[j, 0] * jacob[k, 0];
                        }

                        jtResiduals[j, 0] += jacob[j, 0] * CalculateResidual(v, params0);
                    }
                }

                // Inverting the full 9x9 normal matrix needs enough distinct orientations; with
                // only the gravity norm as residual, each stored mean contributes one scalar
                // equation.
                jtrInv = jtr.i();

                //If the matrix cannot be inverted, the calibration fails
                if (jtrInv == null)
                {
                    internalCalibrationStage = CalibrationState.Failed;
                    return;
                }

                for (var j = 0; j < paramcount; j++)
                {
                    for (var k = 0; k < paramcount; k++)
                    {
                        // The 9x9 normal matrix is indexed with j as a row of jtrInv, and j maps
                        // to params0 cell [j/3, j%3]: row 0 is the three offsets, row 1 the three
                        // diagonal scales, row 2 the three cross-axis terms. Reordering either
                        // side changes which parameter each Jacobian entry updates.
                        params0[j / 3, j % 3] -= jtResiduals[k, 0] * jtrInv[k, j];
                    }
                }

                var diff1 = CalculateMeanSquaredResiduals(params0);
                // Only a strict improvement that is finite is kept, so bestParams always holds the
                // lowest mean squared residual seen and diff0 never increases, even if later
                // iterations diverge.
                if (diff1 < diff0 && Math.Abs(diff1) != Double.PositiveInfinity)
                {
                    diff0 = diff1;
                    bestParams = new EMatrix(params0);
                }
            }

            // minResidual stays at the value for the initial guess, so this only accepts the fit
            // when it beat zero offsets and unit scales. Both branches end in WaitForOtherSensor;
            // the else branch keeps the sensor's current calibration packed in the same 3x3 layout
            // as params0.
            if (minResidual > diff0)
            {
                parameters = new EMatrix(bestParams);
                bestState = CalibrationState.WaitForOtherSensor;
            }
            else
            {
                parameters = new EMatrix(3, 3){ accelerometer.Calibration.Offset[0, 0], accelerometer.Calibration.Offset[1, 0], accelerometer.Calibration.Offset[2, 0],
                    accelerometer.Calibration.CalibrationMatrix[0, 0],
                    accelerometer.Calibration.CalibrationMatrix[1, 1],
                    accelerometer.Calibration.CalibrationMatrix[2, 2],
                    accelerometer.Calibration.CalibrationMatrix[0, 1],
                    accelerometer.Calibration.CalibrationMatrix[0, 2],
                    accelerometer.Calibration.CalibrationMatrix[1, 2]
                };
                bestState = CalibrationState.WaitForOtherSensor;
            }

            // Update calibration state before exiting fit
            internalCalibrationStage = bestState;
        }

        /// <summary>
        /// Function calculates the jacobian given the sample and parameters
        /// </summary>
        /// <param name="sample">The sample</param>
        /// <param name="parameters"></param>
        /// <returns>9x1 Jacobian vector</returns>
        private EMatrix CalculateJacobian(EMatrix sample, EMatrix parameters)
        {
            // block(1, 3) splits the 3x3 parameter matrix into its three rows, transposed to 3x1
            // columns: offsets, diagonal scales and cross-axis terms, matching params0's layout.
            var bcp = parameters.block(1, 3)[0, 0].t();
            var bop = parameters.block(1, 3)[1, 0].t();
            var bpp = parameters.block(1, 3)[2, 0].t();
            // The correction matrix is symmetric, so the three cross-axis terms each appear twice.
            var mp = BuildMMatrix(parameters);

            //Calc scalar sub expressions in equation
            double c = (bop[0,0]*(sample[0,0] + bcp[0,0]) +
                        bpp[0,0]*(sample[1,0] + bcp[1,0]) +
                        bpp[1,0]*(sample[2,0] + bcp[2,0])),
                   d = (bpp[0,0]*(sample[0,0] + bcp[0,0]) +
                        bop[1, 0]*(sample[1,0] + bcp[1,0]) +
                        bpp[2, 0]*(sample[2,0] + bcp[2, 0])),
                   f = (bpp[1,0]*(sample[0,0] + bcp[0,0]) +
                        bpp[2, 0]*(sample[1,0] + bcp[1, 0]) +
                        bop[2, 0]*(sample[2,0] + bcp[2, 0])),
                   n = (mp*(sample + bcp)).l2norm();


            //Jacob Matrix
            var jacob = new EMatrix(9,1)
            {
                [0, 0] = -(bop[0, 0] * c + bpp[0, 0] * d + bpp[1, 0] * f) / n,
                [1, 0] = -(bpp[0, 0] * c + bop[1, 0] * d + bpp[2, 0] * f) / n,
                [2, 0] = -(bpp[1, 0] * c + bpp[2, 0] * d + bop[2, 0] * f) / n,
                [3, 0] =   -(sample[0,0] + bcp[0,0]) * c / n,
                [4, 0] =   -(sample[1,0] + bcp[1,0]) * d / n,
                [5, 0] =   -(sample[2,0] + bcp[2,0]) * f / n,
                [6, 0] =   -((sample[1,0] + bcp[1,0]) * c + (sample[0,0] + bcp[0,0])*d) / n,
                [7, 0] =   -((sample[2,0] + bcp[2,0]) * c + (sample[0,0] + bcp[0,0])*f) / n,
                [8, 0] =   -((sample[2,0] + bcp[2,0]) * d + (sample[1,0] + bcp[1,0])*f) / n
            };

            return jacob;
        }

        private double CalculateMeanSquaredResiduals(EMatrix parameters)
        {
            double meanResiduals = 0;
            foreach (var v in sampleArray)
            {
                var residual = CalculateResidual(v, parameters);
                meanResiduals += residual * residual;
            }

            // sampleArray has TotalStageCount entries, which is 9 here while only 7 prompt texts
            // exist, so the fit runs only once every slot has been filled.
            meanResiduals /= sampleArray.Length;
            return meanResiduals;
        }

        /// <summary>
        /// Calculates the residual between the two prompts as specified in the original paper
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private double CalculateResidual(EMatrix sample, EMatrix parameters)
        {
            CalibrationOutput.CreateCalibrationAndOffsetFromParameters(parameters, 
                out var rcp, out var rop);

            // A perfect calibration maps every static sample to a vector of length gravity, so the
            // residual is zero. For example a corrected sample of length 9.71 gives a residual of
            // 0.10.
            return gravity - (rcp*(sample + rop)).l2norm();
        }


        /// <summary>
        /// Calculate the rotation matrix when measuring gravity downwards.
        /// This matrix aligns the accelerometer to Z
        /// </summary>
        /// <returns></returns>
        private EMatrix CalculateRotationMatrixZ()
        {
            //Load the calibration parameters
            //Apply calibration
            //Load the first sample
            //Create a normalised test vector
            //Create the first rotation matrix
            CalibrationOutput.CreateCalibrationAndOffsetFromParameters(parameters, 
                out var rcp, out var rop);
            var sampleVector = sampleArray[0];
            var calibrationVector = rcp * (sampleVector + rop);

            // Normalizing makes the first calibrated sample a unit gravity direction for the
            // Rodrigues-style rotation below.
            var testVector1 = (EVector3D)(calibrationVector/
                                            (calibrationVector.l2norm()));
            var testVector2 = new EVector3D(0, 0, -1);

            var a = testVector1.cross(testVector2);
            var skewa = EMatrix3D.skew(a);
            var s = testVector1.dot(testVector2);
            var c = Math.Sqrt(a.x * a.x + a.y * a.y + a.z * a.z);
            // Rotation from testVector1 onto (0,0,-1): I + [a]x + [a]x²·(1-cos)/sin². Here s is
            // the cosine and c the sine. If the sample already points along -Z, c is zero and the
            // division is undefined.
            var rotationMatrixZ =  new EMatrix(EMatrix3D.EYE() + skewa + skewa * skewa * ((1 - s) / (c * c)));

            return rotationMatrixZ;
        }

        private EMatrix CalculateRotationMatrixZYStarboard()
        {
            // Get the rotation matrix to bring the calibrated accelerometer Z into -Z
            var rotationMatrixZ = CalculateRotationMatrixZ();

            // Apply that rotation matrix to the second sample.
            // Since we're interested in mapping Y rather than Z here, we'll discard Z
            // We also normalize it to extract the angle, and mirror along Y axes by negating the angle

            CalibrationOutput.CreateCalibrationAndOffsetFromParameters(parameters,
                out var rcp, out var rop);
            var sampleVector = rotationMatrixZ * rcp * (sampleArray[1] + rop);

            //Extract angle: sampleVector1D * desiredVector1D / (magnitude(sampleVector1D) * magnitude(desiredVector1D))
            //where sampleVector1D is the reduced 2D version in XY,
            //and desiredVector1D is the desired direction in XY

            // W is projection of sample after rotationMatrixZ, onto XY.
            var w = new EMatrix(2, 1) {sampleVector[0, 0], sampleVector[1, 0]};
            // Only the XY direction matters for the yaw angle, so the projection is scaled to unit
            // length; a second sample nearly parallel to Z leaves a near-zero projection.
            w /= w.l2norm();

            // Starboard-down target direction in the aligned XY plane is (0, -1).
            var v = new EMatrix(2, 1) {0, -1};
            var xWmag = w.l2norm() * v.l2norm();

            var cos = (w[0, 0] * v[0, 0] + w[1, 0] * v[1, 0]) / xWmag;
            var sin = (w[0, 0] * v[1, 0] - w[1, 0] * v[0, 0]) / xWmag;
            // cos and sin are the signed angle from w to the target direction v, applied as a
            // rotation about Z after the Z alignment.
            var rZY = new EMatrix(3, 3){cos, -sin, 0, sin, cos, 0, 0, 0, 1} * rotationMatrixZ;

            return rZY;
        }

        private EMatrix CalculateRotationMatrixZYPortside()
        {
            // Get the rotation matrix to bring the calibrated accelerometer Z into -Z
            var rotationMatrixZ = CalculateRotationMatrixZ();

            // Apply that rotation matrix to the second sample.
            // Since we're interested in mapping Y rather than Z here, we'll discard Z
            // We also normalize it to extract the angle, and mirror along Y axes by negating the angle
            CalibrationOutput.CreateCalibrationAndOffsetFromParameters(parameters,
                out var rcp, out var rop);
            var sampleVector = rotationMatrixZ * rcp * (sampleArray[1] + rop);

            //Extract angle: sampleVector1D * desiredVector1D / (magnitude(sampleVector1D) * magnitude(desiredVector1D))
            //where sampleVector1D is the reduced 2D version in XY,
            //and desiredVector1D is the desired direction in XY

            // W is projection of sample after rotationMatrixZ, onto XY.
            var w = new EMatrix(2, 1) {sampleVector[0, 0], sampleVector[1, 0]};
            w /= w.l2norm();

            // Port-side-down target direction is (0, 1).
            var v = new EMatrix(2, 1) {0, 1};
            var xWmag = w.l2norm() * v.l2norm();

            var cos = (w[0, 0] * v[0, 0] + w[1, 0] * v[1, 0]) / xWmag;
            var sin = (w[0, 0] * v[1, 0] - w[1, 0] * v[0, 0]) / xWmag;
            var rZY = new EMatrix(3, 3){cos, -sin, 0, sin, cos, 0, 0, 0, 1} * rotationMatrixZ;

            return rZY;
        }



        private EMatrix CalculateRotationMatrixZXFront()
        {
            // Get the rotation matrix to bring the calibrated accelerometer Z into -Z
            var rotationMatrixZ = CalculateRotationMatrixZ();

            // Apply that rotation matrix to the second sample.
            // Since we're interested in mapping X rather than Z here, we'll discard Z
            // We also normalize it to extract the angle
            CalibrationOutput.CreateCalibrationAndOffsetFromParameters(parameters,
                out var rcp, out var rop);
            var sampleVector = rotationMatrixZ * rcp * (sampleArray[1] + rop);

            //Extract angle: sampleVector1D * desiredVector1D / (magnitude(sampleVector1D) * magnitude(desiredVector1D))
            //where sampleVector1D is the reduced 2D version in XY,
            //and desiredVector1D is the desired direction in XY

            // W is projection of sample after rotationMatrixZ, onto XY.
            var w = new EMatrix(2, 1) {sampleVector[0, 0], sampleVector[1, 0]};
            w /= w.l2norm();

            // Front-down target direction is (-1, 0).
            var v = new EMatrix(2, 1) {-1, 0};
            var xWmag = w.l2norm() * v.l2norm();

            var cos = (w[0, 0] * v[0, 0] + w[1, 0] * v[1, 0]) / xWmag;
            var sin = (w[0, 0] * v[1, 0] - w[1, 0] * v[0, 0]) / xWmag;
            var rZY = new EMatrix(3, 3){cos, -sin, 0, sin, cos, 0, 0, 0, 1} * rotationMatrixZ;

            return rZY;
        }

        private EMatrix CalculateRotationMatrixZXBack()
        {
            // Get the rotation matrix to bring the calibrated accelerometer Z into -Z
            var rotationMatrixZ = CalculateRotationMatrixZ();

            // Apply that rotation matrix to the second sample.
            // Since we're interested in mapping X rather than Z here, we'll discard Z
            // We also normalize it to extract the angle
            CalibrationOutput.CreateCalibrationAndOffsetFromParameters(parameters,
                out var rcp, out var rop);
            var sampleVector = rotationMatrixZ * rcp * (sampleArray[1] + rop);

            //Extract angle: sampleVector1D * desiredVector1D / (magnitude(sampleVector1D) * magnitude(desiredVector1D))
            //where sampleVector1D is the reduced 2D version in XY,
            //and desiredVector1D is the desired direction in XY

            // W is projection of sample after rotationMatrixZ, onto XY.
            var w = new EMatrix(2, 1) {sampleVector[0, 0], sampleVector[1, 0]};
            w /= w.l2norm();

            // Back-down target direction is (1, 0).
            var v = new EMatrix(2, 1) {1, 0};
            var xWmag = w.l2norm() * v.l2norm();

            var cos = (w[0, 0] * v[0, 0] + w[1, 0] * v[1, 0]) / xWmag;
            var sin = (w[0, 0] * v[1, 0] - w[1, 0] * v[0, 0]) / xWmag;
            var rZY = new EMatrix(3, 3){cos, -sin, 0, sin, cos, 0, 0, 0, 1} * rotationMatrixZ;

            return rZY;
        }



        /// <summary>
        /// Helper function for reshaping the parameters from vec9 to mat3out
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private EMatrix BuildMMatrix(EMatrix parameters)
        {
            // Layout: diagonal from row 1 and off-diagonal from row 2, with [2,0] at (0,1)/(1,0),
            // [2,1] at (0,2)/(2,0) and [2,2] at (1,2)/(2,1).
            var Marr = new double[9];
            Marr[0] = parameters[1, 0];
            Marr[1] = parameters[2, 0];
            Marr[2] = parameters[2, 1];
            Marr[3] = parameters[2, 0];
            Marr[4] = parameters[1, 1];
            Marr[5] = parameters[2, 2];
            Marr[6] = parameters[2, 1];
            Marr[7] = parameters[2, 2];
            Marr[8] = parameters[1, 2];
            var temp = new EMatrix(3, 3, Marr);
            return temp;
        }
    }
}
