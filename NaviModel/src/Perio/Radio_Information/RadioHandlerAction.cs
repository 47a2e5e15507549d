/*
 * Bundles one radio request: the sentence to send, the radio it goes to, the buoy and settings it
 * concerns, and a callback that takes a RadioCallbackData describing the result.
 */
using System;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.NavSim_Protocol.Request;

namespace NaviModel.Perio.Radio_Information
{
    class RadioHandlerAction
    {
        public Action<RadioCallbackData> Callback { get; set; }
        public INavSimRequestSentence Sentence { get; set; }
        public IRadio Radio { get; set; }
        public Guid BuoyId { get; set; }
        public BuoySettings BuoySettings { get; set; }

        public RadioHandlerAction(Guid buoyId, IRadio radio, INavSimRequestSentence sentence, BuoySettings buoySettings, Action<RadioCallbackData> Callback)
        {
            Radio = radio;
            Sentence = sentence;
            BuoyId = buoyId;
            BuoySettings = buoySettings;
            this.Callback = Callback;
        }
    }
}
