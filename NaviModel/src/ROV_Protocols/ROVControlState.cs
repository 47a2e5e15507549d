/*
 * Groups the ROV's motor, light, mode and instrument states with the initial heading, pitch and
 * roll and a setpoint-control flag. Live-data publishing fans out to every sub-state, while
 * serialization writes the mode state only.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils.LiveData;

namespace NaviModel.ROV_Protocols
{
    internal class ROVControlState
    {
        public ROVMotorState MotorState;
        public ROVLightState LightState;
        public ROVModeState ModeState;
        public InstrumentState InstrumentState;

        public double InitialHeading;
        public double InitialPitch;
        public double InitialRoll;

        public bool SetpointControl;

        /// <summary>
        /// All four sub-states are created up front so AddLiveData can call each one; setpoint
        /// control starts off.
        /// </summary>
        public ROVControlState()
        {
            MotorState = new ROVMotorState();
            LightState = new ROVLightState();
            ModeState = new ROVModeState();
            InstrumentState = new InstrumentState();
            SetpointControl = false;
        }

        public void AddLiveData(ILiveDataProvider provider, NSTransportDataHandler naviScanTransport, FLSWedgeHandler wedgeHandler)
        {
            ModeState.AddLiveData(provider);
            MotorState.AddLiveData(provider);
            LightState.AddLiveData(provider);
            InstrumentState.AddLiveData(provider, naviScanTransport, wedgeHandler);
        }

        public void Serialize(ESerializer ser)
        {
            ModeState.Serialize(ser);
        }
    }
}
