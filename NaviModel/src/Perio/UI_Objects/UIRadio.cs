/*
 * Tree node for one radio in a group: it shows the radio's name, id and buoy counts, colours its
 * label by connection and position fix state, and offers Delete plus any actions the radio
 * supplies. Deleting through the tree removes the node from its parent, and a removal with the
 * UIRemove mode asks the PerioManager to delete the radio from the group.
 */
using SelroNor;
using Alvetro.Utils;
using NaviModel.ActionItems;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Radio_Information;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;

namespace NaviModel.Perio.UI_Objects
{
    internal class UIRadio : ENMSelectable
    {
        public IRadio Radio;

        private readonly PerioManager manager;
        private Guid groupId;

        public UIRadio(PerioManager manager, IRadio radio, Guid groupId)
        {
            this.manager = manager;
            this.groupId = groupId;
            radio.RegisterRefreshAction(Refresh);
            Radio = radio;
            base.EModel.Name = radio.Settings.Name;
        }

        private void OnDeleteRadio()
        {
            manager.DeleteRadio(Radio.Id, groupId);
        }

        private void OnDeleteRadioFromRightClick()
        {
            m_Parent?.RemoveChild(this, RemoveEvents.UIRemove);
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // Only UIRemove removals are forwarded to the manager; other modes drop the node and
            // leave the radio in the model.
            if (mode == RemoveEvents.UIRemove)
            {
                OnDeleteRadio();
            }
        }

        public override Color GetTextColor()
        {
            // Red when disconnected; otherwise lime unless the fix state is NotReceived, which
            // gives yellow. AIS receivers set NotUsed, so a connected receiver shows lime.
            if (Radio.ConnectionState != ConnectionState.Connected)
            {
                return Color.Red;
            }
            if (Radio.PositionFixState != PositionFixState.NotReceived)
            {
                return Color.Lime;
            }

            return Color.Yellow;
        }

        public override void GetActions(ActionCollection ac)
        {
            base.GetActions(ac);
            // Passes UIRemove, the mode for which OnRemoved asks the PerioManager to delete the
            // radio.
            ac.Add("Delete", OnDeleteRadioFromRightClick);

            var customActions = Radio.GetActions();
            foreach (KeyValuePair<string, Action> action in customActions)
            {
                ac.Add(action.Key, action.Value);
            }
        }

        private string RadioName
        {
            get
            {
                return Radio.Settings.Name;
            }
            // Keeps the tree label and the radio's settings name in step.
            set
            {
                EModel.Name = value;
                Radio.Settings.Name = value;
            }
        }

        private string RadioId => Radio.Id.ToString();

        /// <summary>
        /// Casts to ITx, so these are read only for transmitting radios; GetDynamicGrid adds them
        /// only in that case.
        /// </summary>
        private int ExternalBuoys => ((ITx)Radio).ExternalBuoyCount;

        private int InternalBuoys => ((ITx)Radio).InternalBuoyCount;

        /// <summary>
        /// Requires GetNetworkSettings to return an IPEndPoint, or the cast throws.
        /// </summary>
        private string IPAsString => ((IPEndPoint)Radio.GetNetworkSettings()).Address.ToString();

        private int Port => ((IPEndPoint)Radio.GetNetworkSettings()).Port;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            //Information
            dgc.addCategory("Information");
            dgc.addString("Name", "RadioName", "Name of the AIS device");

            dgc.addString("Id", "RadioId", "Id of this AIS device");
            if (Radio is ITx)
            {
                dgc.addInt("Number of external buoys", "ExternalBuoys", "", 1, "Amount of buoys currently on the physical AIS device");
                dgc.addInt("Number of internal buoys", "InternalBuoys", "", 1, "Amount of buoys currently on this AIS device as determined by Perio");
            }

            // The radio appends its own grid entries after the common ones.
            Radio.GetDynamicGrid(dgc);
        }
    }
}
