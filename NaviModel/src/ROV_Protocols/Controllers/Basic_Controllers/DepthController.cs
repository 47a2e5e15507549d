/*
 * Holds the ROV at a depth reference that the heave stick, key bindings or the GUI can move, and
 * feeds it to the shared heave control in HeaveController. Activate seeds the reference from the
 * measured depth. ComputeHeaveReference steps and clamps it on each call and publishes it to
 * ModeState. Update handles tuning notes, a "reached" query and direct setpoints. OnRemoved clears
 * the depth-assist flags and sets the published reference to NaN.
 */
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using System;


namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    class DepthController : HeaveController
    {
        public override BasicControllerType ControllerType => BasicControllerType.Depth;

        public DepthController(ROVStatus status, ROVControlState controlState) : base(status, controlState)
        {
        }

        protected override double ComputeHeaveReference()
        {
            // Deflection is divided by the active gain, so the deadzone and step timing depend on
            // raw stick travel.
            double heaveInput;
            if (gamepadState.JoystickGain.IsUniversalGain)
            {
                heaveInput = gamepadState.AxisValues[JoystickAxis.Heave] / gamepadState.JoystickGain.Universal;
            }
            else
            {
                heaveInput = gamepadState.AxisValues[JoystickAxis.Heave] / gamepadState.JoystickGain.Gains[JoystickAxis.Heave];
            }

            const double STICK_DEADZONE = 5;
            var isInDeadzone = Math.Abs(heaveInput) < STICK_DEADZONE;
            var timespan = 40; //ms
            if (!isInDeadzone)
            {
                // The step interval shrinks as deflection grows: 250 gives 40 ms and 1000 gives 10
                // ms, clamped to the range 1 to 40 ms.
                timespan = (int)(10 * (1000d / Math.Abs(heaveInput)));
                timespan = (int)Utility.Clamp(timespan, 1, 40);
            }
            // Positive input makes the reference deeper. The step is scaled by the per-axis heave
            // gain even when a universal gain is active.
            if (clock.Tic(timespan) && !isInDeadzone && !isLocked)
            {
                heaveReference += DefaultStepSize * gamepadState.JoystickGain.Gains[JoystickAxis.Heave] * Math.Sign(heaveInput);
            }


            // Clamping on every call also pulls back any out-of-range value set through Update,
            // such as a GUI double.
            heaveReference = Utility.Clamp(heaveReference, MinDepthReference, MaxDepthReference);
            controlState.ModeState.DepthReference = heaveReference;

            return heaveReference;
        }

        public override object Update(object update)
        {
            // The base always sees the update first; the tuning notes are passed to it again so
            // that its result can be returned.
            base.Update(update);

            //Incremental input used when using '+' or '-' key bindings
            if (update is object[] data)
            {
                if(data[0] is string note)
                {
                    // Notes not listed here fall out of the switch and still publish the reference
                    // and reset the filter.
                    switch(note)
                    {
                        case "alpha":
                            return base.Update(update);
                        case "t200tuning":
                            return base.Update(update);
                        case "reached":
                            // data[1] and data[2] must be boxed doubles, and the result of Reached
                            // is returned instead of null.
                            var depthEpsilon = (double)data[1];
                            var headingEpsilon = (double)data[2];
                            return Reached(depthEpsilon, headingEpsilon);
                    }
                }
                else
                {
                    // Any first element that is not a string is unboxed as a char. '+' caps the
                    // reference at MaxDepthReference and '-' floors it at 0.
                    var sign = (char)data[0];
                    var value = (double)data[1]; //Only used when updated using key bindings (positive increment)

                    if (sign == '+')
                    {
                        heaveReference += value;
                        if (heaveReference > MaxDepthReference)
                        {
                            heaveReference = MaxDepthReference;
                        }
                    }
                    else if (sign == '-')
                    {
                        heaveReference -= value;
                        if (heaveReference < 0)
                        {
                            heaveReference = 0;
                        }
                    }
                }
            }
            //Setting from MMI GUI
            else if (update is double)
            {
                heaveReference = (double)update;
            }

            // The value is published rounded to one decimal, and the filter reset follows each
            // setpoint change.
            controlState.ModeState.DepthReference = Math.Round(heaveReference, 1);
            ResetFilterState();
            return null;
        }

        public override bool Activate()
        {
            var depthSource = HeaveHandler.GetHeaveSource();
            // Starting from the measured depth makes engagement hold the current depth without a
            // jump.
            heaveReference = depthSource.Depth;
            controlState.ModeState.DepthReference = depthSource.Depth;
            controlState.ModeState.DepthAssistOn = true;
            ResetFilterState();
            return base.Activate();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.ModeState.DepthAssistOn = false;
            // NaN marks that no depth reference is active.
            controlState.ModeState.DepthReference = double.NaN;
            isLocked = false;
            this.controlState.ModeState.DepthAssistLocked = false;
        }
    }
}
