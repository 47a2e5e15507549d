/*
 * Base for AIS radios that can also transmit buoys: it stores the group id, PerioManager and
 * AISManager, wires DataReceived to the port's connection events, and leaves adding, editing,
 * deleting and looking up buoys to subclasses. Comparison with other transmitters uses Id only,
 * and the flush, grid and serialization overrides pass straight through to Radio.
 */
using SelroNor;
using Alvetro.Utils.AIS;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Network_communication;
using NaviModel.Perio.Network_communication.Connection_Events;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Xml.Linq;

namespace NaviModel.Perio.Radio_Information
{
    // Classes with tasks common for all transceivers
    internal abstract class AISTransceiver : Radio, ITx
    {
        protected readonly PerioManager perioManager;
        protected readonly AISManager aisManager;
        /// <summary>
        /// Empty at construction; subclasses fill it to pair a buoy's Guid with an MMSI number.
        /// </summary>
        protected readonly Dictionary<Guid, int> buoyIdToMMSIMapping = new Dictionary<Guid, int>(); 
        protected readonly Guid groupId;
        /// <summary>
        /// Settable from outside, unlike InternalBuoyCount, which each subclass computes; UIRadio
        /// shows both in its grid.
        /// </summary>
        public int ExternalBuoyCount { get; set; }
        public abstract int InternalBuoyCount { get; }

        public AISTransceiver(Guid groupId, PerioManager perioManager, RadioSettings settings, AISManager aisManager) : base(settings)
        {
            this.groupId = groupId;
            this.perioManager = perioManager;
            this.aisManager = aisManager;
            port.ConnectionEvent += DataReceived;
        }

        public string Name { get { return Settings.Name; } }

        /// <summary>
        /// A null other gives false; two transmitters with the same Id are equal even when their
        /// settings differ.
        /// </summary>
        public bool Equals(ITx other)
        {
            if (other == null)
            {
                return false;
            }
            return Id == other.Id;
        }

        public abstract ActionResult AddBuoy(IBuoy buoy);
        public abstract ActionResult EditBuoy(BuoySettings newSettings);
        public abstract ActionResult DeleteBuoy(Guid buoyId);
        public abstract List<Guid> GetBuoyIds();
        public abstract bool HasBuoyId(Guid buoyId);
        
        public abstract void DataReceived(BaseConnectionEvent connectionEvent);

        public override void Flush()
        {
            base.Flush();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override XElement Serialize()
        {
            return base.Serialize();
        }

        public override void Deserialize(Guid radioId, XElement radioRoot)
        {
            base.Deserialize(radioId, radioRoot);
        }
    }
}
