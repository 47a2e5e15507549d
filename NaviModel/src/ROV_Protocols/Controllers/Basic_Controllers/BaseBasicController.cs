/*
 * Abstract base for the ROV's basic controllers. It holds the shared status and control state,
 * keeps the latest gamepad input, and offers PID helpers whose outputs are clamped. A caller
 * builds a subclass with the status and control state, passes gamepad input in through
 * UpdateJoystickInput, then calls Control to get a Wrench; subclasses supply Control, Reset and
 * Update. Every PID helper keeps its history in ref variables owned by the caller, so each
 * controlled axis needs its own set of them.
 */
using System;
using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.SE3;
using static Alvetro.Common.MGeometry.SO3;

namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers {
    internal abstract class BaseBasicController : Controllers.Interfaces.IBasicController {
        protected readonly Alvetro.Common.MGeometry.SE3.Wrench ZeroWrench = new Alvetro.Common.MGeometry.SE3.Wrench();

        protected readonly ROVControlState controlState;
        protected readonly ROV_Protocols.ROV_Information.ROVStatus status;
        /// <summary>
        /// Holds whatever was last passed to UpdateJoystickInput; before the first call it holds
        /// the type's default value.
        /// </summary>
        protected GamepadState gamepadState;

        public abstract Controllers.Interfaces.BasicControllerType ControllerType { get; }

        public BaseBasicController(ROV_Protocols.ROV_Information.ROVStatus status, ROVControlState controlState) {
            this.status = status;
            this.controlState = controlState;
        }

        public bool IsActive { get; set; }

        public void UpdateJoystickInput(GamepadState gamepadState) {
            this.gamepadState = gamepadState;
        }

        public abstract Wrench Control();

        /// <summary>
        /// The default override always succeeds; subclasses can override it to refuse activation.
        /// </summary>
        public virtual bool Activate() { IsActive = true; return true; }

        public abstract void Reset();

        public virtual void OnRemoved() {}

        public abstract object Update(object update);

        /// <summary>
        /// Positional PID with a fixed 0.025 step in the integral. The derivative term uses the
        /// rate of the measurement, negated, rather than the rate of the error. A NaN integral
        /// state is reset to zero. Example: error 2, intGain 4, stored integral 0 gives Iout =
        /// 0.025*4*2 = 0.2.
        /// </summary>
        public static double PID(double error, double dMeasurement, ref double previousErrorInt, double propGain, double intGain, double derGain, double FoutMax, double FoutMin)
        {
            //Jika nilai NaN;
            if (Double.IsNaN(previousErrorInt))
            {
                previousErrorInt = 0;
            }

            double Pout = propGain * error;
            double Dout = -derGain * dMeasurement;
            
            //Anti Windup;
            double Iout = previousErrorInt + 0.025 * intGain * error;
            // Clamping the integral on its own keeps it from growing past the output limits while
            // the total is saturated.
            if (Iout > FoutMax)
            {
                Iout = FoutMax;
            }
            else if(Iout < FoutMin)
            {
                Iout = FoutMin;
            }

            //Anti Windup;
            double FOut = Pout + Iout + Dout;
            // The total is clamped separately, and the stored integral is the clamped Iout, not a
            // value derived from FOut.
            if (FOut > FoutMax)
            {
                FOut = FoutMax;
            }
            else if(FOut < FoutMin)
            {
                FOut = FoutMin;
            }

            //Update Variables;

            previousErrorInt = Iout;

            return FOut;
        }

        /// <summary>
        /// Same as the overload above, but the integral uses the trapezoidal rule: 0.0125*(e +
        /// prevError) is the mean of two errors times 0.025. Example: error 2, prevError 0, intGain
        /// 4 adds 0.1. The caller must keep prevError between calls.
        /// </summary>
        public static double PID(double error, double dMeasurement, ref double previousErrorInt, ref double prevError, double propGain, double intGain, double derGain, double FoutMax, double FoutMin)
        {
            //Jika nilai NaN;
            if (Double.IsNaN(previousErrorInt))
            {
                previousErrorInt = 0;
            }

            double Pout = propGain * error;
            double Dout = -derGain * dMeasurement;

            //Anti Windup;
            double Iout = previousErrorInt + 0.0125 * (intGain * error + intGain * prevError);
            if (Iout > FoutMax)
            {
                Iout = FoutMax;
            }
            else if (Iout < FoutMin)
            {
                Iout = FoutMin;
            }

            //Anti Windup;
            double FOut = Pout + Iout + Dout;
            if (FOut > FoutMax)
            {
                FOut = FoutMax;
            }
            else if (FOut < FoutMin)
            {
                FOut = FoutMin;
            }

            //Update Variables;
            prevError    = error;
            previousErrorInt = Iout;


            return FOut;
        }

        /// <summary>
        /// Incremental PID: each call adds changes to the previous output u_km1. The derivative on
        /// measurement passes through a first-order low-pass filter with time constant tau_f; with
        /// tau_f 0, ud reduces to Kd/Ts times the change in measurement. Ts + tau_f must not be
        /// zero.
        /// </summary>
        protected double PID(double measurement, double reference, ref double previousMeasurement, ref double previousError, ref double u_km1, ref double ud_km1, double Kp, double Ki, double Kd, double Fmax, double Fmin, double tau_f, double Ts = 0.025)
        {
            double ud = (tau_f / (Ts + tau_f)) * ud_km1 + (Kd / (Ts + tau_f)) * (measurement - previousMeasurement);
            double e = reference - measurement;
            // Subtracting ud and adding back ud_km1 applies only the change in the derivative
            // term.
            double u = u_km1 + Kp * (e - previousError) + Ki * Ts * e - ud + ud_km1;
            
            //anti-wind-up;
            if (u > Fmax) 
            {
                u = Fmax;
            }
            else if(u < Fmin)
            {
                u = Fmin;
            }

            // The history is saved after clamping, so the next step starts from the limited
            // output; this is the anti-windup.
            ud_km1 = ud;
            u_km1  = u;

            previousError       = e;
            previousMeasurement = measurement;

            return u;
        }
        protected double PID(double measurement, double reference, ref double previousMeasurement, ref double previousError, ref double previousErrorInt, ref double u_km1, ref double ud_km1, double Kp, double Ki, double Kd, double Fmax, double Fmin, double tau_f, double Ts = 0.025)
        {
            double ud = (tau_f / (Ts + tau_f)) * ud_km1 + (Kd / (Ts + tau_f)) * (measurement - previousMeasurement);
            double e = reference - measurement;

            double I = previousErrorInt + Ts * Ki * e;
            //anti-wind-up;
            if(I > Fmax)
            {
                I = Fmax;
            }
            else if(I < Fmin)
            {
                I = Fmin;
            }

            double u = u_km1 + Kp * (e - previousError) + I - ud + ud_km1;


            //anti-wind-up;
            if (u > Fmax)
            {
                u = Fmax;
            }
            else if (u < Fmin)
            {
                u = Fmin;
            }

            ud_km1 = ud;
            u_km1 = u;

            previousError = e;
            previousMeasurement = measurement;

            return u;
        }

    }
}
