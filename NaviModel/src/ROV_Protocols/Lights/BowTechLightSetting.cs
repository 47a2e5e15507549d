/*
 * Pairs a BowtechProtocol with a light address so a BowTechLight can be built from one argument;
 * several settings may share one protocol.
 */
using Alvetro.Teledyne_Bowtech_LED_K_3200.Protocol;

namespace NaviModel.ROV_Protocols.Lights
{
    internal class BowTechLightSetting
    {
        public BowtechProtocol BowtechProtocol { get; }
        public int Address { get; private set; }

        public BowTechLightSetting(BowtechProtocol bowtechProtocol, int address)
        {
            this.BowtechProtocol = bowtechProtocol;
            this.Address = address;
        }
    }
}
