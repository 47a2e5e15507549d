/*
 * Tunes flap dynamics from a small panel of three sliders and one checkbox, all bound to public
 * fields. After each GUI pass, dirty checks keyed on this object and a name push any changed value
 * to every flap actuator in the frame. The flap set is a deferred LINQ filter over the frame's
 * actuators, so it is re-evaluated on every foreach. The dirty checks run even when the handler is
 * null, so calling ExposeGui(null) still pushes values that code has written into the fields.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Flap_Information;
using Alvetro.Common.Utils;
using System.Collections;
using System.Linq;

namespace NaviModel.ROV_Controllers.Settings.Flappy_Settings
{
    class FlappyTuningSettings : Host
    {
        private BaseActuatorFrame actuatorFrame;
        /// <summary>
        /// A deferred Where query rather than a list, so it reflects the frame's actuators at the
        /// moment it is enumerated.
        /// </summary>
        private IEnumerable flapsActuators;

        public double thrusterEfficiency = 1;
        public double velocityScale = 1;
        public double velocityThreshold = 0.1;
        public bool thresholdInflow = false;

        public FlappyTuningSettings(BaseActuatorFrame actuatorFrame)
        {
            this.actuatorFrame = actuatorFrame;
            flapsActuators = actuatorFrame.Actuators.Where((actuator) =>
                actuator.GetActuatorType() == ActuatorType.Flap);
        }

        public void ExposeGui(Handler handler)
        {
            if(handler != null)
            {
                handler.Label("Tune Flaps dynamics");

                // All three sliders share the range 0.01 to 2, and each defaults to 1, 1 and 0.1
                // respectively.
                handler.Slider("Thruster efficiency: ", ref thrusterEfficiency, 0.01, 2);
                handler.Slider("Velocity scale: ", ref velocityScale, 0.01, 2);
                handler.Slider("Velocity threshold: ", ref velocityThreshold, 0.01, 2);
                handler.Check2("Threshold inflow velocity: ", ref thresholdInflow, false);
            }
            DirtyChecks();
            DirtyCheckInflow();
        }

        private void DirtyChecks()
        {
            if (DirtyCheck.begin(this, "Thr. Efficiency Changed").add(thrusterEfficiency).isDirty())
            {
                // The foreach casts each flap to FlappyFlap, so every Flap-type actuator must be a
                // FlappyFlap or the loop throws InvalidCastException.
                foreach (FlappyFlap flap in flapsActuators)
                {
                    flap.SetThrusterEfficiency(thrusterEfficiency);
                }
            }
            if(DirtyCheck.begin(this, "Vel. Scale Changed").add(velocityScale).isDirty())
            {
                foreach (FlappyFlap flap in flapsActuators)
                {
                    flap.SetVelocityScaling(velocityScale);
                }
            }
            if(DirtyCheck.begin(this, "Vel. Threshold Changed").add(velocityThreshold).isDirty())
            {
                foreach (FlappyFlap flap in flapsActuators)
                {
                    flap.SetVelocityThreshold(velocityThreshold);
                }
            }
        }

        /// <summary>
        /// Kept apart from the numeric checks; it iterates as BaseFlap, so it only needs
        /// SetFlagToThresholdInflow from the base flap type.
        /// </summary>
        private void DirtyCheckInflow()
        {
            if(DirtyCheck.begin(this, "Threshold_Inflow").add(thresholdInflow).isDirty())
            {
                foreach (BaseFlap flap in flapsActuators)
                {
                    flap.SetFlagToThresholdInflow(thresholdInflow);
                }
            }
        }

    }
}
