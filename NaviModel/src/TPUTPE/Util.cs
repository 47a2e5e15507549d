/*
 * Replaces name with the sensor's current device name when they differ, and in that case also
 * copies the device's uncertainty into val unless it is zero.
 */
using static SelroNor.NaviEditBlock;

namespace NaviModel.TPUTPE
{
    class Util
    {
        public static void
        updateUncertainty(TPEVesselSetup m_vesselSetup, Sensors sensor, ref string name, 
        ref double val)
        {
            TPEVesselSetup.Instrument instr = 
                m_vesselSetup.getCurrentDeviceSetup(sensor);

            if (name != instr.m_Name)
            {
                name = instr.m_Name;
                if (instr.uncertainty != 0)
                {
                    val = instr.uncertainty;
                }
            }
        }

    }
}
