/*
 * A Vessel whose model is named "Simulator" when it is constructed.
 */
using SelroNor;
using Alvetro.Common.ESerializer;

namespace NaviModel.VesselSimulator
{
    public class NavipacConnectionObjectSimulator : Vessel
    {
        public NavipacConnectionObjectSimulator()
        {
            this.EModel.Name = "Simulator";
        }
    }
}
