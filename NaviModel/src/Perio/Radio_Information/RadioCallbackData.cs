/*
 * Carries the outcome of one radio request to a callback: which radio and buoy it concerned, the
 * response and the command sent, and optionally the buoy settings, which default to null when
 * omitted.
 */
using System;

using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.NavSim_Protocol.Request;

namespace NaviModel.Perio.Radio_Information
{
	class RadioCallbackData
    {
        public Guid RadioId { get; set; }
        public Guid BuoyId { get; set; }
        public RadioResponse Response { get; set; }
        public NavSimCommand Command { get; set; }
        public BuoySettings BuoySettings { get; set; }

        public RadioCallbackData(Guid radioId, Guid buoyId, RadioResponse response, NavSimCommand command, BuoySettings buoySettings = null)
        {
            RadioId = radioId;
            BuoyId = buoyId;
            Response = response;
            Command = command;
            BuoySettings = buoySettings;
        }
    }
}
