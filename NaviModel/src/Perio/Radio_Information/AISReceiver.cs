/*
 * Base for receive-only AIS radios: it subscribes the subclass's DataReceived to the port's
 * connection events and holds the AISManager that subclasses pass parsed reports to. Such radios
 * mark their position fix as not used and refuse buoys.
 */
using Alvetro.Utils.AIS;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication;
using NaviModel.Perio.Network_communication.Connection_Events;

namespace NaviModel.Perio.Radio_Information
{
    internal abstract class AISReceiver : Radio, IRx
    {
        protected readonly AISManager aisManager;

        public AISReceiver(RadioSettings settings, AISManager aisManager) : base(settings)
        {
            this.aisManager = aisManager;
            port.ConnectionEvent += DataReceived;
            PositionFixState = PositionFixState.NotUsed;
        }

        public abstract void DataReceived(BaseConnectionEvent connectionEvent);

        /// <summary>
        /// Always false; anything assigned is ignored.
        /// </summary>
        public override bool CanTakeBuoys { get { return false; } set { } }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }
    }
}
