/*
 * Contract for a radio that opens and closes its link, sends raw sentence text and reports a bool,
 * and exposes settings, network settings, a grid view and a map of named actions. It restores
 * itself from XML under the radio's Guid, carries flush and buoy-acceptance flags, and inherits
 * IRefreshable and IClusterSerializable.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SelroNor;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Network_Settings;

namespace NaviModel.Perio.Radio_Information
{
    internal interface IRadio : IRefreshable, IClusterSerializable
    {
        bool FlushRequired { get; set; }
        bool CanTakeBuoys { get; set; }
        RadioSettings Settings { get; set; }
        PositionFixState PositionFixState { get; set; }
        ConnectionState ConnectionState { get; }
        bool SendSentence(string sentence);
        bool IsOperational();
        void Close();
        void Open();
        INetworkSettings GetNetworkSettings();
        void GetDynamicGrid(dynamicGridContent dgc);
        void Flush();
        void Deserialize(Guid radioId, XElement radioRoot);
        Dictionary<string, Action> GetActions();
    }
}
