/*
 * Copies the thruster outputs of a Defender actuator frame into ThrustRequest.Thrust, one slot per
 * motor id. Each thruster is either stopped or has its trim offset applied through AddSpin, and
 * its resulting Value is written to the slot for its MotorId.
 */
using NaviModel.ROV_Protocols.VideoRay_Protocol.MSS_Protocol.Messages;
using NaviModel.ROV_Protocols.ROV_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information;
using NaviModel.ROV_Protocols.ROV_Frame_Information.Thruster_Frame_Information.Thruster_Information;

namespace NaviModel.ROV_Protocols.VideoRay_Protocol.VideoRay_Defender
{
    class DefenderThrustManager
    {

        #region Properties
        #region  ThrustRequest messages
        public MSSThrustRequest ThrustRequest { get; private set; } = new MSSThrustRequest();
        #endregion /ThrustRequest
        #endregion /Properties

        #region Public methods
        /// <summary>
        /// Sets the thrust values of all thrusters in the actuator frame of the ROV frame.
        /// </summary>
        /// <param name="rovFrame">The ROV frame whose thrusters are set.</param>
        /// <param name="zeroOutThrust">If true, the thrust value will set all thrusters to zero</param>
        public void SetThrust(DefenderROVFrame rovFrame, bool zeroOutThrust)
        {
            // The explicit cast throws InvalidCastException if the frame's ActuatorFrame is not a
            // DefenderActuatorFrame.
            SetThrust((DefenderActuatorFrame)rovFrame.ActuatorFrame, zeroOutThrust);
        }

        public void SetThrust(DefenderActuatorFrame thrusterFrame, bool zeroOutThrust)
        {
            if (thrusterFrame == null) { return; }

            // Looks up thrusters by motor ids 0 through Actuators.Count - 1 and skips ids with no
            // thruster. A thruster whose MotorId lies outside that range is never sent.
            for (byte i = 0; i < thrusterFrame.Actuators.Count; i++)
            {
                DefenderThruster nthThruster = thrusterFrame.GetThrusterWithMotorId(i);
                if (nthThruster != null)
                {
                    SetThrust(nthThruster, zeroOutThrust);
                }
            }
        }

        public void SetThrust(DefenderThruster thruster, bool zeroOutThrust)
        {
            if (thruster == null) { return; }

            if (zeroOutThrust)
            {
                thruster.Stop();
            }
            else
            {
                // Passes Trim minus GetZeroValue() to AddSpin on every call that does not zero out
                // the thrust. With Trim 0.1 and a zero value of 0, that is 0.1.
                thruster.AddSpin((thruster.Trim - thruster.GetZeroValue()));
            }

            // Value is read after Stop or AddSpin, so the request reflects the adjustment just
            // made.
            SetThrust(thruster.MotorId, (float)thruster.Value);
        }
        #endregion /Public methods

        #region Private methods
        private void SetThrust(byte motorId, float thrust)
        {
            if (ROV.DebugMode)
            {
                GlobalSingleton.LiveDataHandler.AddData(GlobalSingleton.DataModel,
                    thrust,
                    $"Motor {motorId} Thrust",
                    "Controller output");
            }

            if (motorId < 0)
            {
                return;
            }

            // motorId indexes ThrustRequest.Thrust directly, so it must be below that array's
            // length.
            ThrustRequest.Thrust[motorId] = thrust;            
        }
        #endregion
    }
}
