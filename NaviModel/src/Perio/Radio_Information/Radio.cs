/*
 * Base class for one radio device connection: the constructor asks the communication factory for a
 * port matching the settings and gives the radio a fresh Guid. The protected
 * HandleConnectionStatusEvent turns port connection events into flag changes (FlushRequired,
 * IsFlushable, CanTakeBuoys) and user alerts, then calls the registered refresh callback. Changes
 * to PositionFixState also call that callback. IsOperational combines port state, fix state and
 * both flags. Serialize and Deserialize carry the Id and CanTakeBuoys for clustering, and equality
 * and hashing depend on Id alone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Alvetro.Common.AlertCenter;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Network_Settings;

namespace NaviModel.Perio.Radio_Information
{
    internal abstract class Radio : IRadio, IRefreshable, IClusterSerializable
    {
        /// <summary>
        /// Starts as NotReceived, so a new radio cannot be operational until a fix is reported.
        /// </summary>
        private PositionFixState positionFixState = PositionFixState.NotReceived;
        protected BasePerioPort port;
        /// <summary>
        /// Holds only one callback, because RegisterRefreshAction replaces any earlier one; every
        /// call site uses ?.Invoke, so having no callback is allowed.
        /// </summary>
        protected Action Refresh;

        public Radio(RadioSettings settings)
        {
            Settings = settings;
            port = PerioFactory.CommunicationFactory.ProducePerioPort(settings.ProtocolType, settings.NetworkSettings);
            // The random Id is overwritten by Deserialize, which lets a restored radio compare
            // equal to the instance it was serialized from.
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        protected void HandleConnectionStatusEvent(ConnectionStatusEvent status)
        {
            switch (status.Event)
            {
                case ConnectionStatusEvent.EventType.Connected:
                    // A new connection sets FlushRequired, which keeps IsOperational false until
                    // something clears the flag; IsFlushable is left unchanged here.
                    FlushRequired = true;
                    PerioLogger.Log("Radio-HandleConnectionStatusEvent", "Flushing is required");
                    CanTakeBuoys = true;
                    AlertAbout.Alert(AlertAbout.AlertType.Info,
                        Settings.Name + ": Connection",
                        Settings.Name + ": Connected successfully");
                    break;
                case ConnectionStatusEvent.EventType.Reconnecting:
                    var reconnectingSinceAsStr = "";
                    var reconnectionStatus = status as ReconnectionStatusEvent;
                    // The start time is appended only for a ReconnectionStatusEvent with a real
                    // timestamp; otherwise the message ends with "Reconnecting " and a trailing
                    // space.
                    if (reconnectionStatus != null && reconnectionStatus.ReconnectingSince > DateTime.MinValue)
                        reconnectingSinceAsStr = "since " + reconnectionStatus.ReconnectingSince.ToStringBB();
                    CanTakeBuoys = false;
                    AlertAbout.Alert(AlertAbout.AlertType.Warning,
                        Settings.Name + ": Connection",
                        Settings.Name + ": Reconnecting " + reconnectingSinceAsStr);
                    break;
                case ConnectionStatusEvent.EventType.Disconnected:
                    CanTakeBuoys = false;
                    // Disconnecting clears IsFlushable but leaves FlushRequired as it was.
                    IsFlushable = false;
                    AlertAbout.Alert(AlertAbout.AlertType.Warning,
                        Settings.Name + ": Connection",
                        Settings.Name + ": Disconnected");
                    break;
            }
            // Logging and refresh happen for every event, including types the switch does not
            // match.
            PerioLogger.Log("Radio-HandleConnectionStatusEvent", $"{status.Event}");
            Refresh?.Invoke();
        }

        public bool SendSentence(string sentence)
        {
            if (port == null)
                return false;
            return port.Send(sentence);
        }


        public bool FlushRequired { get; set; }
        public bool IsFlushable { get; set; }

        public RadioSettings Settings { get; set; }

        public PositionFixState PositionFixState
        {
            get => positionFixState;
            set
            {
                // Old and new values are compared so the callback fires only on a real change;
                // assigning the current value again is silent.
                var oldValue = (int)positionFixState;
                var newValue = (int)value;
                positionFixState = value;

                if (oldValue != newValue)
                    Refresh?.Invoke();
            }
        }

        public ConnectionState ConnectionState
        {
            get
            {
                if (port == null)
                    return ConnectionState.Disconnected;

                // Reconnecting and any unknown port state both map to Disconnected, so IsOpen is
                // true only for a fully connected port.
                switch (port.ConnectionState)
                {
                    case PortConnectionState.Connected:
                        return ConnectionState.Connected;
                    case PortConnectionState.Disconnected:
                        return ConnectionState.Disconnected;
                    case PortConnectionState.Reconnecting:
                        return ConnectionState.Disconnected;
                    default:
                        return ConnectionState.Disconnected;
                }
            }
        }

        public bool IsOpen()
        {
            return ConnectionState == ConnectionState.Connected;
        }

        public string GetName()
        {
            return Settings.Name;
        }

        public bool IsOperational()
        {
            // Example: a port that has just connected and has a fix still returns false here,
            // because the Connected event set FlushRequired.
            return ConnectionState == ConnectionState.Connected
                   && PositionFixState == PositionFixState.Received
                   && !FlushRequired
                   && CanTakeBuoys;
        }


        public virtual void Close()
        {
            port.Close();
        }

        public void Open()
        {
            port.Open();
        }

        public void RegisterRefreshAction(Action Refresh)
        {
            this.Refresh = Refresh;
        }

        public INetworkSettings GetNetworkSettings()
        {
            return port.GetNetworkSettings();
        }

        public virtual void Flush()
        {
        }

        public virtual Dictionary<string, Action> GetActions()
        {
            return new Dictionary<string, Action>();
        }

        /// <summary>
        /// These private strings are bound into the grid by their nameof names rather than by
        /// value, so renaming them changes the bound member name.
        /// </summary>
        private string ConnectionStateAsString => ConnectionState == ConnectionState.Connected ? "True" : "False";

        private string PositionFixAsString =>
            positionFixState == PositionFixState.Received ? "True" : "False";

        public virtual void GetDynamicGrid(dynamicGridContent dgc)
        {
            // Rows added between SetClientObject and RestoreClientObject read their values from
            // this radio; Settings appends its own rows after the restore.
            DynamicClientObject.SetClientObject(dgc, this);
            dgc.addCategory("Connection");
            dgc.addString("Connected",
                nameof(ConnectionStateAsString),
                "Indicates whether AIS device is connected");
            dgc.addString("Position fix received",
                nameof(PositionFixAsString),
                "Indicates whether AIS device has received position fix");
            DynamicClientObject.RestoreClientObject(dgc);
            Settings.GetDynamicGrid(dgc);
        }

        public ClusterConfigDataType ClusterType => ClusterConfigDataType.Radio;

        public virtual XElement Serialize()
        {
            return
                new XElement("Radio",
                    new XElement("Id", Id),
                    new XElement(XmlCanTakeBuoys, CanTakeBuoys),
                    Settings.Serialize());
        }

        public virtual void Deserialize(Guid radioId, XElement radioRoot)
        {
            Id = radioId;
            // Only CanTakeBuoys is read back here. A missing element throws a
            // NullReferenceException on .Value, and bool.Parse accepts "true"/"false" in any case,
            // as Serialize writes them.
            CanTakeBuoys = bool.Parse(radioRoot.Element(XmlCanTakeBuoys).Value);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a Radio becomes null, so the typed overload returns false.
            return Equals(obj as Radio);
        }

        public bool Equals(Radio obj)
        {
            return obj != null && obj.Id == Id;
        }

        private const string XmlCanTakeBuoys = "Can_Take_Buoys";
        /// <summary>
        /// Defaults to true; Disconnected and Reconnecting events clear it, and it is set again
        /// only by Connected or by deserialization.
        /// </summary>
        public virtual bool CanTakeBuoys { get; set; } = true;
    }
}
