/*
 * Runs a state-machine compass calibration that collects magnetometer samples and fits a
 * correction to them. Each CalibrationLoop call first tries to add one raw reading to
 * sampleBuffer, then applies any state change that Start or Stop requested. Once
 * COMPASS_CAL_NUM_SAMPLES readings have been accepted, it advances the fit by one damped
 * least-squares step per call. Step one fits a sphere (radius plus offset). Step two thins the
 * samples, refines the sphere again and then fits an ellipsoid (offset, diag, offdiag). The result
 * is checked against fixed bounds. SetState is the single place where the internal state,
 * calibrationState and sampleBuffer are switched together.
 */
using Alvetro.Common.MGeometry;
using NaviModel.ROV_Protocols.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using CalibrationState = NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.CalibrationState;
using ICalibratableMagnetometer = NaviModel.ROV_Protocols.ROV_Frame_Information.Sensor_Information.ICalibratableMagnetometer;

namespace NaviModel.ROV_Protocols.Calibrators
{
    /// <summary>
    /// Callers drive it by calling CalibrationLoop repeatedly and reading GetState, GetProgress and
    /// the calibration outputs, which reflect the current best parameters.
    /// </summary>
    class CompassCalibrator : ICalibrator
    {
        /// <summary>
        /// Current best fit; replaced only when a trial in SphereFit or ElipsoidFit lowers fitness,
        /// and reset to defaults by ResetState.
        /// </summary>
        private CompassCalibrationParameters parameters;
        /// <summary>
        /// Internal phase of the calibration; changed through SetState, except in CollectSample,
        /// which moves WAITING_TO_START straight to RUNNING_STEP_ONE.
        /// </summary>
        private InternalCalibrationState state;
        /// <summary>
        /// Externally reported state: Sampling from Start, Cancelled from Stop, Success or Failed
        /// from SetState.
        /// </summary>
        private CalibrationState calibrationState;
        /// <summary>
        /// Pending state from Start or Stop, applied by CalibrationLoop once setRequestedState is
        /// set.
        /// </summary>
        private InternalCalibrationState requestedState;
        private bool setRequestedState;
        /// <summary>
        /// Mean squared residual of parameters over sampleBuffer; lower is better, and each fit
        /// step accepts only trials that lower it.
        /// </summary>
        private double fitness;
        /// <summary>
        /// Copy of fitness taken by InitializeFit; if step one ends with fitness still equal to it,
        /// no fit step improved anything and the calibration fails.
        /// </summary>
        private double initial_fitness;
        /// <summary>
        /// Number of accepted samples needed before fitting starts; IsFitting compares
        /// samplesCollected with it exactly.
        /// </summary>
        private const int COMPASS_CAL_NUM_SAMPLES = 300;
        private const double FIELD_RADIUS_MIN = 150; // 150uT
        private const double FIELD_RADIUS_MAX = 950; // 950uT
        /// <summary>
        /// Shares of the progress bar: collection fills up to 33.3 percent and the fit in step two
        /// adds up to 65.7 more.
        /// </summary>
        private const double COMPASS_COLLECTION_ALLOCATION = 33.3;
        private const double COMPASS_FIT_ALLOCATION = 65.7;
        /// <summary>
        /// Total fit steps in step two: 15 sphere steps (fit_step 0 to 14) followed by 21 ellipsoid
        /// steps (15 to 35).
        /// </summary>
        private const int COMPASS_FIT_STEPS = 30 + 6;
        private List<CompassSample> sampleBuffer;
        private ROvClock samplingClock;

        private readonly ICalibratableMagnetometer magnetometer;

        // Compass sampler state
        private List<EMatrix> magneticSamples = new List<EMatrix>();
        private List<EMatrix> calibrationMatrices = new List<EMatrix>();

        // Compass fit state

        private int fit_step;
        /// <summary>
        /// Damping factors for the sphere and ellipsoid fits; reset to 1 by InitializeFit,
        /// multiplied by 10 after a failed step and divided by 10 when the lighter damping wins.
        /// </summary>
        private double sphereLambda;
        private double ellipsoidLambda;
        /// <summary>
        /// Mirrors sampleBuffer.Count after each accepted sample; fitting begins when it reaches
        /// COMPASS_CAL_NUM_SAMPLES.
        /// </summary>
        private int samplesCollected;

        // Compass settings
        private double offset_max = 1800; // uT
        /// <summary>
        /// Limit for the final fit: fit_acceptable requires fitness at or below tolerance squared,
        /// so 16 allows a mean squared residual of at most 256.
        /// </summary>
        private double tolerance = 16; // uT

        /// <summary>
        /// Phases in order NOT_STARTED, WAITING_TO_START, RUNNING_STEP_ONE, RUNNING_STEP_TWO, then
        /// one of the four end states; SetState enforces this order.
        /// </summary>
        private enum InternalCalibrationState
        {
            NOT_STARTED,
            WAITING_TO_START,
            RUNNING_STEP_ONE,
            RUNNING_STEP_TWO,
            SUCCESS,
            FAILED,
            BAD_ORIENTATION,
            BAD_RADIUS
        }

        /// <summary>
        /// Puts the calibrator in NOT_STARTED with default parameters, then requests a start, so
        /// the first CalibrationLoop call begins sampling.
        /// </summary>
        public CompassCalibrator(ICalibratableMagnetometer magnetometer)
        {
            this.magnetometer = magnetometer;
            SetState(InternalCalibrationState.NOT_STARTED);
            samplingClock = new ROvClock();
            Start();
        }

        private void AddCalibrationMatrix()
        {
            EMatrix compassMatrix = new EMatrix(3, 1) { parameters.radius, parameters.radius, parameters.radius };
            compassMatrix = EMatrix.StackX(new List<EMatrix>() { compassMatrix, parameters.offset, parameters.diag, parameters.offdiag });
            calibrationMatrices.Add(compassMatrix);
        }

        /// <summary>
        /// Builds the output from the current best parameters each time it is read; assignments to
        /// it have no effect.
        /// </summary>
        public CalibrationOutput Calibration { get => new CalibrationOutput(parameters.SoftIron, parameters.offset); set { } }

        public EMatrix GetCalibrationMatrix() => parameters.SoftIron;

        public EMatrix GetOffsets() => parameters.Offset;

        /// <summary>
        /// Cancellation is reported at once through calibrationState, but the reset to NOT_STARTED,
        /// which drops sampleBuffer, happens on the next CalibrationLoop.
        /// </summary>
        private void Stop()
        {
            calibrationState = CalibrationState.Cancelled;
            requestedState = InternalCalibrationState.NOT_STARTED;
            setRequestedState = true;
        }

        // Start calibration
        private void Start()
        {
            requestedState = InternalCalibrationState.WAITING_TO_START;
            calibrationState = CalibrationState.Sampling;
            setRequestedState = true;
        }

        /// <summary>
        /// Ported from: AP_Compass_Calibration< M, N, T >::update();
        /// Calibration for Compass
        /// </summary>
        public void CalibrationLoop()
        {
         // Sampling comes first, so on the call that applies a pending Start no sample is taken,
         // because the state is still NOT_STARTED at that point.
         CollectSample();

            // Start and stop calibration
            if (setRequestedState)
            {
                // The flag is cleared before SetState so that one request is applied only once.
                setRequestedState = false;
                this.SetState(requestedState);
            }

            // Nothing is fitted until exactly COMPASS_CAL_NUM_SAMPLES samples were accepted and a
            // running state is active.
            if (!IsFitting())
                return;

            // gradual fit for first step
            if (state == InternalCalibrationState.RUNNING_STEP_ONE)
            {
                // Step one runs ten sphere fits (fit_step 0 to 9) and judges the result on the
                // eleventh call.
                if (fit_step >= 10)
                {
                    // Equality with initial_fitness means no trial was ever accepted; NaN means
                    // the fit diverged.
                    if (Equals(fitness, initial_fitness) || double.IsNaN(fitness))
                        SetState(InternalCalibrationState.FAILED);
                    else
                        SetState(InternalCalibrationState.RUNNING_STEP_TWO);
                } else
                {
                    // Centres the data before the first sphere fit so that the initial offset is
                    // not zero.
                    if (fit_step == 0)
                        InitializeOffset();

                    SphereFit();
                    fit_step++;
                }
            }
            else if (state == InternalCalibrationState.RUNNING_STEP_TWO)
            {
                // Judged on the call after the 36th step; fix_radius and calculate_orientation run
                // only if fit_acceptable passes.
                if (fit_step >= COMPASS_FIT_STEPS)
                {
                    if (fit_acceptable() && fix_radius() && calculate_orientation())
                    {
                        SetState(InternalCalibrationState.SUCCESS);
                    } else
                    {
                        SetState(InternalCalibrationState.FAILED);
                    }
                }
                else
                {
                    // The first 15 steps of step two refine radius and offset again on the thinned
                    // samples before the ellipsoid fit also adjusts diag and offdiag.
                    if (fit_step < 15)
                    {
                        SphereFit();
                        fit_step++;
                    } else
                    {
                        ElipsoidFit();
                        fit_step++;
                    }
                }
            }
        }

        /// <summary>
        /// New limits are read only by fit_acceptable, so they affect a calibration whose final
        /// check has not yet run.
        /// </summary>
        public void UpdateCalibrationSettings(double tolerance, double offset_max)
        {
            this.tolerance = tolerance;
            this.offset_max = offset_max;
        }

        /// <summary>
        /// Ported from: AP_Compass_Calibration::calculate_sphere_jacobian
        /// </summary>
        private EMatrix CalculateSphereJacobian(EMatrix sample, CompassCalibrationParameters parameters)
        {
            // A, B and C are the rows of the symmetric matrix built from diag and offdiag, applied
            // to sample + offset; D is the length of the corrected sample.
            EMatrix offset = parameters.offset;
            EMatrix diag = parameters.diag;
            EMatrix offdiag = parameters.offdiag;
            EMatrix softiron = parameters.SoftIron;

            double A = diag[0, 0] * (sample[0, 0] + offset[0, 0]) + offdiag[0, 0] * (sample[1, 0] + offset[1, 0])
                       + offdiag[1, 0] * (sample[2, 0] + offset[2, 0]);
            double B = offdiag[0, 0] * (sample[0, 0] + offset[0, 0]) + diag[1, 0] * (sample[1, 0] + offset[1, 0])
                       + offdiag[2, 0] * (sample[2, 0] + offset[2, 0]);
            double C = offdiag[1, 0] * (sample[0, 0] + offset[0, 0]) + offdiag[2, 0] * (sample[1, 0] + offset[1, 0])
                       + diag[2, 0] * (sample[2, 0] + offset[2, 0]);

            double D = (softiron * (sample + offset)).l2norm();

            EMatrix ans = new EMatrix(4, 1);
            // The derivative of the residual radius - |S(sample + offset)| with respect to radius
            // is 1.
            ans[0, 0] = 1;
            // Entries 1 to 3 are the derivatives with respect to the x, y and z offsets; D must be
            // nonzero, so a corrected sample of length zero yields infinities.
            ans[1, 0] = -1 * ((diag[0, 0] * A + offdiag[0, 0] * B + offdiag[1, 0] * C) / D);
            ans[2, 0] = -1 * ((offdiag[0, 0] * A + diag[1, 0] * B + offdiag[2, 0] * C) / D);
            ans[3, 0] = -1 * ((offdiag[1, 0] * A + offdiag[2, 0] * B + diag[2, 0] * C) / D);

            return ans;
        }

        /// <summary>
        /// Ported from: AP_Compass_Calibration< M, N, T >::calculate_elipsoidal_jacobian(const Matrix3f& softiron_matrix, const Vector3f &sample, const Vector3f &offset, const Vector3f &diag, const Vector3f &offdiag)
        /// fit a sphere with a different offset in each axis
        /// </summary>
        private EMatrix CalculateElipsoidalJacobian(EMatrix sample, CompassCalibrationParameters parameters)
        {
            EMatrix offset = parameters.offset;
            EMatrix diag = parameters.diag;
            EMatrix offdiag = parameters.offdiag;
            EMatrix softiron = parameters.SoftIron;

            double A = diag[0, 0] * (sample[0, 0] + offset[0, 0]) + offdiag[0, 0] * (sample[1, 0] + offset[1, 0])
                       + offdiag[1, 0] * (sample[2, 0] + offset[2, 0]);
            double B = offdiag[0, 0] * (sample[0, 0] + offset[0, 0]) + diag[1, 0] * (sample[1, 0] + offset[1, 0])
                       + offdiag[2, 0] * (sample[2, 0] + offset[2, 0]);
            double C = offdiag[1, 0] * (sample[0, 0] + offset[0, 0]) + offdiag[2, 0] * (sample[1, 0] + offset[1, 0])
                       + diag[2, 0] * (sample[2, 0] + offset[2, 0]);

            double D = (softiron * (sample + offset)).l2norm();

            // Nine entries in the order offsets, diag, offdiag; radius is held fixed, matching how
            // ElipsoidFit writes its update back.
            EMatrix ans = new EMatrix(9, 1);
            ans[0, 0] = -1 * ((diag[0, 0] * A + offdiag[0, 0] * B + offdiag[1, 0] * C) / D); // ofsx
            ans[1, 0] = -1 * ((offdiag[0, 0] * A + diag[1, 0] * B + offdiag[2, 0] * C) / D); // ofsy
            ans[2, 0] = -1 * ((offdiag[1, 0] * A + offdiag[2, 0] * B + diag[2, 0] * C) / D); // ofsz
            // Each diagonal entry scales one axis only, so its derivative involves just that axis
            // component and the matching row A, B or C.
            ans[3, 0] = -1 * ((sample[0, 0] + offset[0, 0]) * A) / D; // diagx
            ans[4, 0] = -1 * ((sample[1, 0] + offset[1, 0]) * B) / D; // diagy
            ans[5, 0] = -1 * ((sample[2, 0] + offset[2, 0]) * C) / D; // diagz
            // Each off-diagonal entry appears in two rows, so its derivative sums two cross terms.
            ans[6, 0] = -1 * ((sample[1, 0] + offset[1, 0]) * A + (sample[0, 0] + offset[0, 0]) * B) / D; // offdiagx
            ans[7, 0] = -1 * ((sample[2, 0] + offset[2, 0]) * A + (sample[0, 0] + offset[0, 0]) * C) / D; // offdiagy
            ans[8, 0] = -1 * ((sample[2, 0] + offset[2, 0]) * B+ (sample[1, 0] + offset[1, 0]) * C) / D; // offdiagz

            return ans;
        }

        /// <summary>
        /// Positive when the corrected sample falls inside the sphere of the fitted radius,
        /// negative when it lies outside.
        /// </summary>
        private double CalculateResidual(EMatrix sample, CompassCalibrationParameters parameters)
        {
            return parameters.radius - (parameters.SoftIron * (sample + parameters.offset)).l2norm();
        }

        /// <summary>
        /// An empty buffer gives 0/0, which is NaN; callers other than InitializeFit check the
        /// buffer first.
        /// </summary>
        private double CalculateMeanSquaredResiduals(CompassCalibrationParameters parameters)
        {
            double residuals = 0;

            foreach (CompassSample sample in sampleBuffer)
            {
                double residual = CalculateResidual(sample.magneticField, parameters);
                residuals += residual * residual;
            }

            return residuals / sampleBuffer.Count;
        }

        /// <summary>
        /// One Levenberg–Marquardt style step on radius and offset. It builds JᵀJ and Jᵀr over all
        /// samples and solves with damping lambda and lambda/10. It keeps whichever trial lowers
        /// fitness and adjusts sphereLambda for the next call.
        /// </summary>
        private void SphereFit()
        {
            if (sampleBuffer == null || sampleBuffer.Count == 0)
                return;

            const int N = 4;

            EMatrix jacobian;
            double residual;
            int j, k;

            // Both accumulators receive the same symmetric sum JᵀJ; they differ only in the
            // damping later added to the diagonal.
            EMatrix JTJ2 = new EMatrix(N, N);
            EMatrix JTJ = new EMatrix(N, N);

            EMatrix JTFI = new EMatrix(N, 1);

            double trialfitness;

            /*
             * Set up the offsets/scaling/Magfield for the test
            */
            CompassCalibrationParameters trialparameters = new CompassCalibrationParameters(parameters);
            CompassCalibrationParameters trialparameters2 = new CompassCalibrationParameters(parameters);

            for (int i = 0; i < sampleBuffer.Count; i++)
            {
                EMatrix sample = sampleBuffer[i].magneticField;
                residual = CalculateResidual(sample, trialparameters);
                jacobian = CalculateSphereJacobian(sample, trialparameters);

                for (j = 0; j < N; j++)
                {
                    for (k = 0; k < N; k++)
                    {
                        JTJ[j, k] += jacobian[j, 0] * jacobian[k, 0];
                        JTJ2[k, j] += jacobian[j, 0] * jacobian[k, 0];
                    }

                    JTFI[j, 0] += jacobian[j, 0] * residual;
                }
            }
            // Adding lambda to the diagonal damps the step: a large lambda gives a short,
            // gradient-like step, and a small lambda gives a near Gauss–Newton step.
            for (j = 0; j < N; j++)
            {
                JTJ[j, j] += sphereLambda;
                JTJ2[j, j] += sphereLambda / 10;
            }

            // A singular normal matrix ends the fit through SetState, which releases sampleBuffer
            // and reports the failure in calibrationState.
            // IsFitting is false from the next loop on.
            if (JTJ.i() == null)
            {
                SetState(InternalCalibrationState.FAILED);
                return;
            }

            JTJ = JTJ.i();

            if (JTJ2.i() == null)
            {
                SetState(InternalCalibrationState.FAILED);
                return;
            }

            JTJ2 = JTJ2.i();

            /* rearrange the old fit to include calibration parameters */

            for (k = 0; k < N; k++)
            {
                // Update is -(JᵀJ + λI)⁻¹ Jᵀr; row 0 of the inverse maps to radius.
                trialparameters.radius -= JTFI[k, 0] * JTJ[0, k];
                trialparameters2.radius -= JTFI[k, 0] * JTJ2[0, k];
            }

            // Rows 1 to 3 map to offset components 0 to 2, hence the j - 1.
            for (j = 1; j < N; j++)
            {

                for (k = 0; k < N; k++)
                {
                    trialparameters.offset[j - 1, 0] -= JTFI[k, 0] * JTJ[j, k];
                    trialparameters2.offset[j - 1, 0] -= JTFI[k, 0] * JTJ2[j, k];
                }
            }

            trialfitness = CalculateMeanSquaredResiduals(trialparameters);
            double trialfitness2 = CalculateMeanSquaredResiduals(trialparameters2);

            // Example: with fitness 10, trials 12 and 11 both fail, so the damping grows tenfold
            // and parameters stay unchanged. Trials 8 and 6 would instead adopt the lighter-damped
            // trial and reduce the damping.
            if (trialfitness > fitness && trialfitness2 > fitness)
            {
                sphereLambda *= 10;

            } else if (trialfitness2 < fitness && trialfitness2 < trialfitness)
            {
                sphereLambda /= 10;
                trialparameters = new CompassCalibrationParameters(trialparameters2);
                trialfitness = trialfitness2;
            } else if (trialfitness < fitness)
            {
                trialfitness = trialfitness;
            }

            // NaN compares false with everything, so the explicit check keeps a diverged trial
            // from replacing parameters.
            if (!double.IsNaN(trialfitness) && trialfitness < fitness)
            {
                fitness = trialfitness;
                parameters = new CompassCalibrationParameters(trialparameters);
            }
        }

        /// <summary>
        /// The same damped step as SphereFit, over nine unknowns (offset, diag, offdiag) with
        /// ellipsoidLambda; radius is left as the sphere fits set it.
        /// </summary>
        private void ElipsoidFit()
        {
            if (sampleBuffer == null || sampleBuffer.Count == 0)
                return;

            const int N = 9;

            EMatrix jacobian;
            double residual;
            int j, k;

            EMatrix JTJ2 = new EMatrix(N, N);
            EMatrix JTJ = new EMatrix(N, N);
            EMatrix JTFI = new EMatrix(N, 1);
            double trialfitness;

            CompassCalibrationParameters trialparameters = new CompassCalibrationParameters(parameters);
            CompassCalibrationParameters trialparameters2 = new CompassCalibrationParameters(parameters);

            for (int i = 0; i < sampleBuffer.Count; i++)
            {
                EMatrix sample = sampleBuffer[i].magneticField;
                residual = CalculateResidual(sample, trialparameters);
                jacobian = CalculateElipsoidalJacobian(sample, trialparameters);

                for (j = 0; j < N; j++)
                {
                    for (k = 0; k < N; k++)
                    {
                        JTJ[j, k] += jacobian[j, 0] * jacobian[k, 0];
                        JTJ2[k, j] += jacobian[j, 0] * jacobian[k, 0];
                    }

                    JTFI[j, 0] += jacobian[j, 0] * residual;
                }
            }

            for (j = 0; j < N; j++)
            {
                JTJ[j, j] += ellipsoidLambda;
                JTJ2[j, j] += ellipsoidLambda / 10;
            }

            if (JTJ.i() == null)
            {
                SetState(InternalCalibrationState.FAILED);
                return;
            }

            JTJ = JTJ.i();

            if (JTJ2.i() == null)
            {
                SetState(InternalCalibrationState.FAILED);
                return;
            }
            
            JTJ2 = JTJ2.i();

            for (j = 0; j < N; j++)
            {
                for (k = 0; k < N; k++)
                {
                    // Unknown j goes to offset for 0 to 2, diag for 3 to 5 and offdiag for 6 to 8;
                    // j % 3 picks the component, for example j = 7 updates offdiag[1].
                    if (j < 3)
                    {
                        trialparameters.offset[j, 0] -= JTFI[k, 0] * JTJ[j, k];
                        trialparameters2.offset[j, 0] -= JTFI[k, 0] * JTJ2[j, k];
                    }
                    else if (j >= 3 && j < 6)
                    {
                        trialparameters.diag[j % 3, 0] -= JTFI[k, 0] * JTJ[j, k];
                        trialparameters2.diag[j % 3, 0] -= JTFI[k, 0] * JTJ2[j, k];
                    }
                    else
                    {
                        trialparameters.offdiag[j % 3, 0] -= JTFI[k, 0] * JTJ[j, k];
                        trialparameters2.offdiag[j % 3, 0] -= JTFI[k, 0] * JTJ2[j, k];
                    }
                }
            }

            trialfitness = CalculateMeanSquaredResiduals(trialparameters);
            double trialfitness2 = CalculateMeanSquaredResiduals(trialparameters2);

            // Same acceptance and damping rule as SphereFit, applied to ellipsoidLambda.
            if (trialfitness > fitness && trialfitness2 > fitness)
            {
                ellipsoidLambda *= 10;

            } else if (trialfitness2 < fitness && trialfitness2 < trialfitness)
            {
                ellipsoidLambda /= 10;
                trialparameters = new CompassCalibrationParameters(trialparameters2);
                trialfitness = trialfitness2;
            } else if (trialfitness < fitness)
            {
                trialfitness = trialfitness;
            }
          
            if (!double.IsNaN(trialfitness) && trialfitness < fitness)
            {
                fitness = trialfitness;
                parameters = new CompassCalibrationParameters(trialparameters);
            }
        }

        /// <summary>
        /// Central transition function; it returns false when the move is not allowed from the
        /// current state. Re-entering the current state returns true with no effect, except
        /// NOT_STARTED, which always resets.
        /// </summary>
        private bool SetState(InternalCalibrationState state)
        {
            if (this.state != InternalCalibrationState.NOT_STARTED && this.state == state)
                return true;

            switch (state)
            {
                case InternalCalibrationState.NOT_STARTED:
                    {
                        ResetState();
                        this.state = InternalCalibrationState.NOT_STARTED;

                        if (sampleBuffer != null)
                        {
                            sampleBuffer = null;
                        }

                    }
                    return true;
                case InternalCalibrationState.WAITING_TO_START:
                    ResetState();

                    this.state = InternalCalibrationState.WAITING_TO_START;
                    // Entering WAITING_TO_START chains straight into RUNNING_STEP_ONE, so a
                    // started calibration never stays waiting.
                    SetState(InternalCalibrationState.RUNNING_STEP_ONE);

                    return true;
                case InternalCalibrationState.RUNNING_STEP_ONE:
                    // Step one can only follow WAITING_TO_START; for example, a repeated start
                    // while running step two first passes through WAITING_TO_START via ResetState.
                    if (this.state != InternalCalibrationState.WAITING_TO_START)
                        return false;

                    if (sampleBuffer == null)
                        sampleBuffer = new List<CompassSample>();


                    if (sampleBuffer != null)
                    {
                        // With the new buffer still empty, InitializeFit keeps the fitness of 1e30
                        // that ResetState set, and that value becomes initial_fitness.
                        InitializeFit();

                        this.state = InternalCalibrationState.RUNNING_STEP_ONE;

                        return true;

                    } else
                    {
                        return false;
                    }
                case InternalCalibrationState.RUNNING_STEP_TWO:
                    if (this.state != InternalCalibrationState.RUNNING_STEP_ONE)
                        return false;

                    // Step two starts from fewer, more spread-out samples, and fitness and damping
                    // are recomputed for them.
                    ThinSamples();
                    InitializeFit();

                    this.state = InternalCalibrationState.RUNNING_STEP_TWO;

                    return true;
                case InternalCalibrationState.SUCCESS:
                    if (this.state != InternalCalibrationState.RUNNING_STEP_TWO)
                        return false;

                    if (sampleBuffer != null)
                    {
                        sampleBuffer = null;
                    }

                    this.state = InternalCalibrationState.SUCCESS;
                    calibrationState = CalibrationState.Success;
                    return true;
                case InternalCalibrationState.FAILED:
                case InternalCalibrationState.BAD_ORIENTATION:
                case InternalCalibrationState.BAD_RADIUS:
                    // A failure is recorded from any state except NOT_STARTED, and a plain FAILED
                    // never overwrites the more specific BAD_ORIENTATION or BAD_RADIUS.
                    if (this.state != InternalCalibrationState.NOT_STARTED &&
                        !(state == InternalCalibrationState.FAILED && (this.state == InternalCalibrationState.BAD_ORIENTATION || this.state == InternalCalibrationState.BAD_RADIUS)))
                    {

                        if (sampleBuffer != null)
                        {
                            sampleBuffer = null;
                        }

                        calibrationState = CalibrationState.Failed;
                        this.state = state;

                        return true;

                    } else
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }

        private bool calculate_orientation()
        {
            return true;
        }

        private bool fix_radius()
        {
            return true;
        }

        /// <summary>
        /// Starting point for a fit: radius 200, zero offset, identity soft-iron (diag 1, offdiag
        /// 0).
        /// </summary>
        private void ResetState()
        {
            parameters = new CompassCalibrationParameters();
            parameters.radius = 200;
            parameters.offset = new EMatrix(3, 1);
            parameters.diag = new EMatrix(3, 1) { 1, 1, 1 };
            parameters.offdiag = new EMatrix(3, 1);
            parameters.scaleFactor = 0;

            InitializeFit();
        }

        /// <summary>
        /// fitness is computed only for a non-empty buffer; a null buffer sets a huge value so the
        /// first valid trial is always accepted, and an empty buffer leaves fitness unchanged.
        /// </summary>
        private void InitializeFit()
        {
            if (sampleBuffer != null)
            {
                if (sampleBuffer.Count > 0)
                    fitness = CalculateMeanSquaredResiduals(parameters);
            } else
            {
                fitness = 1.0e30f;
            }

            initial_fitness = fitness;

            sphereLambda = 1;
            ellipsoidLambda = 1;

            fit_step = 0;
        }

        /// <summary>
        /// Shuffles sampleBuffer, then drops samples that lie within min_distance of another sample
        /// under the current radius.
        /// </summary>
        private void ThinSamples()
        {
            if (sampleBuffer == null)
                return;

            // Shuffle the samples
            for (int i = sampleBuffer.Count - 1; i >= 1; i--)
            {
                // get_random16 returns a value masked to 0..65535, so the modulo keeps j in 0..i.
                int j = get_random16() % (i + 1);

                var msg = sampleBuffer[i];
                sampleBuffer[i] = sampleBuffer[j];
                sampleBuffer[j] = msg;
            }

            for (int i = 0; i < sampleBuffer.Count; i++)
            { 
                // Passing i skips the sample's comparison with itself, which would always be
                // distance zero.
                if (!AcceptableSample(sampleBuffer[i], i))
                {
                    // Removal swaps in the last element, so buffer order is not kept.
                    sampleBuffer[i] = sampleBuffer[sampleBuffer.Count - 1];
                    sampleBuffer.RemoveAt(sampleBuffer.Count - 1);
                }
            }
        }

        private int get_random16()
        {
            int m_z = 1234;
            int m_w = 76542;

            m_z = (int)(36969L * (m_z & 65535L) + (m_z >> 16));
            m_w = (int)(18000L * (m_w & 65535L) + (m_w >> 16));

            return ((int)(m_z << 16) + m_w) & 65535;
        }

        private bool IsRunning()
        {
            return state == InternalCalibrationState.RUNNING_STEP_ONE || state == InternalCalibrationState.RUNNING_STEP_TWO;
        }

        /// <summary>
        /// True only while running and after the collection target is reached.
        /// </summary>
        private bool IsFitting()
        {
            return IsRunning() && samplesCollected == COMPASS_CAL_NUM_SAMPLES;
        }

        /// <summary>
        /// Ported from AP_Compass_Calibration_Backend::accept_sample(const Vector3f sample, uint8_t skip_index, uint16_t skip_limit)
        /// </summary>
        /// <param name="sample"></param>
        /// <param name="skip_index"></param>
        /// <returns></returns>
        private bool AcceptableSample(CompassSample sample, int skip_index = int.MinValue)
        {
            // A null buffer means no calibration is running, so nothing is accepted.
            if (sampleBuffer == null || sample == null)
                return false;

            if (sample.magneticField.Contains(double.NaN))
                return false;

            double angle = 1.0542257226811385;
            double min_angle = 0.5 * Math.Acos(Math.Cos(angle) / (1 - Math.Cos(angle)));

            // Chord length between two points on a sphere of the current radius separated by
            // min_angle; samples closer than this to any buffered one are rejected, which spreads
            // the set over the sphere.
            double min_distance = parameters.radius * 2 * Math.Sin(min_angle / 2);

            for (int i = 0; i < sampleBuffer.Count; i++)
            {
                // The default int.MinValue matches no index, so the new sample is compared with
                // every buffered sample.
                if (i == skip_index)
                    continue;

                var d = (sample.magneticField - sampleBuffer[i].magneticField).l2norm();

                if (d < min_distance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the magnetometer on every call but stores the reading only while running, below
        /// the target count and far enough from earlier samples.
        /// </summary>
        private void CollectSample()
        {
            // This shortcut bypasses SetState, so no reset or fit initialisation happens here.
            if(state==InternalCalibrationState.WAITING_TO_START)
            {
                state = InternalCalibrationState.RUNNING_STEP_ONE;
            }
            
                var measure = magnetometer.RawSensorValue;

                EMatrix sample = measure.Value;
            CompassSample new_sample = new CompassSample(null, sample);

            if (IsRunning() && samplesCollected < COMPASS_CAL_NUM_SAMPLES)
            {
                if (AcceptableSample(new_sample, int.MinValue))
                {
                    sampleBuffer.Add(new_sample);
                    // Once this reaches the target, no further samples are added and the fit
                    // starts on the next loop.
                    samplesCollected = sampleBuffer.Count;
                }
            }
        }

        /// <summary>
        /// Final bounds check: radius strictly between 150 and 950, each offset below offset_max in
        /// size, each diag between 0.2 and 5, each offdiag below 1 in size, and fitness at most
        /// tolerance squared.
        /// </summary>
        private bool fit_acceptable()
        {
            return !Double.IsNaN(fitness) &&
                   parameters.radius > FIELD_RADIUS_MIN && parameters.radius < FIELD_RADIUS_MAX &&
                   System.Math.Abs(parameters.offset[0, 0]) < offset_max &&
                   System.Math.Abs(parameters.offset[1, 0]) < offset_max &&
                   System.Math.Abs(parameters.offset[2, 0]) < offset_max &&
                   parameters.diag[0, 0] > 0.2f && parameters.diag[0, 0] < 5.0 &&
                   parameters.diag[1, 0] > 0.2f && parameters.diag[1, 0] < 5.0 &&
                   parameters.diag[2, 0] > 0.2f && parameters.diag[2, 0] < 5.0 &&
                   System.Math.Abs(parameters.offdiag[0, 0]) < 1.0f &&
                   System.Math.Abs(parameters.offdiag[1, 0]) < 1.0f &&
                   System.Math.Abs(parameters.offdiag[2, 0]) < 1.0f &&
                   fitness <= (tolerance * tolerance);
        }

        /// <summary>
        /// Sets offset to minus the mean sample, so sample + offset is centred on the origin; for
        /// example, x values 10 and 30 give an offset of -20.
        /// </summary>
        private void InitializeOffset()
        {
            EMatrix tempsample = new EMatrix(3, 1);

            for (int i = 0; i < sampleBuffer.Count; i++)
            {
                tempsample -= sampleBuffer[i].magneticField;
            }

            // Fitting only starts after samples were collected, so the count here is not zero.
            tempsample /= sampleBuffer.Count;

            parameters.offset = tempsample;
        }

        #region ICalibrator

        public void Cancel()
        {
            Stop();
        }

        public CalibrationState GetState() => calibrationState;

        /// <summary>
        /// Percentage and message for the current phase; during collection 150 of 300 samples gives
        /// (int)(33.3 × 150 / 300) = 16.
        /// </summary>
        public CalibrationProgress GetProgress()
        {
            int percent = 0;
            string message = "Brush the sphere with an ROV.";
            CalibrationProgress p = new CalibrationProgress(4);

            switch (state)
            {
                case InternalCalibrationState.NOT_STARTED:
                case InternalCalibrationState.WAITING_TO_START:
                    percent = 0;
                    break;
                case InternalCalibrationState.RUNNING_STEP_ONE:
                    // Stays at 33 during the step one fit, since the buffer then holds all 300
                    // samples.
                    percent = (int)(COMPASS_COLLECTION_ALLOCATION * sampleBuffer.Count / COMPASS_CAL_NUM_SAMPLES);
                    break;
                case InternalCalibrationState.RUNNING_STEP_TWO:
                    // Example: fit_step 18 gives 33.3 + 65.7 × 18 / 36 = 66.15, shown as 66; the
                    // last step shows 99 until SUCCESS reports 100.
                    percent = (int)(COMPASS_COLLECTION_ALLOCATION + (COMPASS_FIT_ALLOCATION) * ((double)fit_step / COMPASS_FIT_STEPS));
                    message = "Calibrating.";
                    break;
                case InternalCalibrationState.SUCCESS:
                    percent = 100;
                    message = "Calibration succesfull.";
                    break;
                case InternalCalibrationState.FAILED:
                    percent = 0;
                    message = "Calibration failed.";
                    break;
                case InternalCalibrationState.BAD_ORIENTATION:
                    percent = 0;
                    message = "Calibration failed.";
                    break;
                case InternalCalibrationState.BAD_RADIUS:
                    percent = 0;
                    message = "Calibration failed.";
                    break;
            }
            p.SetCurrentStagePercentage(percent, message);
            return p;
        }

        #endregion
    }
}
