/*
 * Holds the ROV at a chosen height above the seabed by turning an altitude reference into a depth
 * reference for the shared heave control in HeaveController. Activate seeds both references from
 * the current heave source. ComputeHeaveReference then moves the altitude reference with the heave
 * stick and converts it to a depth target on each call. Update applies key-binding steps or GUI
 * values. OnRemoved clears the altitude-assist flags and the published depth reference.
 */
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using NaviModel.ROV_Protocols.Joystick_Information;
using NaviModel.ROV_Protocols.ROV_Information;
using NaviModel.ROV_Protocols.Sensor_Data_Handlers.Heave_Handling;
using System;


namespace NaviModel.ROV_Protocols.Controllers.Basic_Controllers
{
    class AltitudeController : HeaveController
    {
        public override BasicControllerType ControllerType => BasicControllerType.Altitude;

        public AltitudeController(ROVStatus status, ROVControlState controlState) : base(status, controlState)
        {
        }

        protected override double ComputeHeaveReference()
        {
            var heaveSource = HeaveHandler.GetHeaveSource();

            // Without an altitude reading the controller holds the current depth and leaves
            // altitudeReference as it was.
            if (!HeaveHandler.AltitudeAvailable)
            {
                return heaveSource.Depth;
            }
            // Stick deflection is divided by the active gain, so the deadzone and step rate below
            // depend on raw stick travel.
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
                // A larger deflection gives a shorter step interval. For example, 250 gives 40 ms,
                // 500 gives 20 ms and 2000 gives 5 ms, and the clamp keeps it between 1 and 40 ms.
                timespan = (int)(10 * (1000d / Math.Abs(heaveInput)));
                timespan = (int)Utility.Clamp(timespan, 1, 40);
            }
            // clock.Tic is evaluated first on every call. Positive stick input lowers the altitude
            // reference, so the target moves toward the seabed.
            if (clock.Tic(timespan) && !isInDeadzone && !isLocked)
            {
                altitudeReference -= DefaultStepSize * Math.Sign(heaveInput);
            }

            // Keeps the altitude reference at 1 or more.
            altitudeReference = Utility.Clamp(altitudeReference, 1, Double.MaxValue);

            // The depth target is the current depth plus the altitude error: at depth 50, altitude
            // 4 and reference 3 the target is 51, one unit deeper.
            heaveReference = heaveSource.Depth + (heaveSource.Altitude - altitudeReference);
            controlState.ModeState.AltitudeReference = altitudeReference;

            return heaveReference;
        }

        public override object Update(object update)
        {
            // The base always sees the update first; the tuning notes below are passed to it again
            // so that its result can be returned.
            base.Update(update);

            //Incremental input used when using '+' or '-' key bindings
            if (update is object[] data)
            {
                if (data[0] is string note)
                {
                    switch (note)
                    {
                        case "alpha":
                            return base.Update(update);
                        case "t200tuning":
                            return base.Update(update);
                        default:
                            return null;
                    }
                }
                else if(data[0] is char sign)
                {
                    // Key steps return before the ModeState publish and filter reset below, and
                    // '-' floors at 0 rather than the 1 used in ComputeHeaveReference.
                    var value = (double)data[1]; //Only used when updated using key bindings (positive increment)

                    if(sign == '+')
                    {
                        altitudeReference += value;
                    }
                    else if(sign == '-')
                    {
                        altitudeReference -= value;
                        if (altitudeReference < 0)
                        {
                            altitudeReference = 0;
                        }
                    }
                }
                return null;
            }
            //Setting from MMI GUI
            else if (update is double)
            {
                altitudeReference = (double)update;
            }
            // This is reached by a GUI double or by any other update that is not an array, and the
            // published value is rounded to one decimal.
            controlState.ModeState.AltitudeReference = Math.Round(altitudeReference, 1);
            ResetFilterState();
            return null;
        }

        public override bool Activate()
        {
            var heaveSource = HeaveHandler.GetHeaveSource();
            heaveReference = heaveSource.Depth;
            // Starting the altitude reference at the measured altitude makes the first computed
            // target equal the current depth.
            if(HeaveHandler.AltitudeAvailable)
            {
                altitudeReference = heaveSource.Altitude;
            }
            controlState.ModeState.AltitudeAssistOn = true;
            ResetFilterState();

            // The base is told it is running as an altitude controller before its own activation.
            base.Update(new object[] { "isaltitude", true });
            return base.Activate();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            controlState.ModeState.AltitudeAssistOn = false;

            // NaN marks that no depth reference is active.
            controlState.ModeState.DepthReference = double.NaN;
            isLocked = false;
            this.controlState.ModeState.AltitudeAssistLocked = false;
            
        }
    }
}
