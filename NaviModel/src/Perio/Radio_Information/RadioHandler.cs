/*
 * Keeps the map from Perio buoy ids to the radio's numbered buoy slots and drives the
 * request/response exchange with a NavSim radio. Each command method stores its name, clears the
 * last response, resets the AutoResetEvent, sends the sentence through the IRadio and then blocks
 * in WaitResponse. ResponseReceived, fed with incoming "$VATON" text, parses the reply and stores
 * it. Unless a flush is running, it raises an alert, and it sets the event to release the waiting
 * command. Status sentences go instead to the callback given at construction. The map is also
 * written to and read from XML as "guid#slot" pairs.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using static Alvetro.Common.AlertCenter.AlertAbout;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Logging;
using NaviModel.Perio.NavSim_Protocol.Request;
using NaviModel.Perio.NavSim_Protocol.Response;
using Alvetro.Utils;
using System.Collections.Generic;
using NaviModel.Perio.UI_Objects;

namespace NaviModel.Perio.Radio_Information
{
    class RadioHandler
    {
        /// <summary>
        /// Maps each buoy Guid to the radio's internal slot number, which is 1-based and comes from
        /// GetNextInternalId.
        /// </summary>
        readonly ConcurrentDictionary<Guid, int> buoyIds = new ConcurrentDictionary<Guid, int>();
        readonly Action<NavSimStatusSentence> StatusCallback;
        /// <summary>
        /// Set by ResponseReceived on each response; a WaitOne consumes it, so each signal releases
        /// one wait.
        /// </summary>
        readonly AutoResetEvent responseSignal;
        readonly RadioSettings settings;
        /// <summary>
        /// Holds the last response parsed; null means none has arrived since the current command
        /// was sent.
        /// </summary>
        NavSimResponseSentence responseMessage;
        /// <summary>
        /// Read by ResponseReceived to label alerts and to pick the Delete buoy alert rules.
        /// </summary>
        string currentCommandName;
        /// <summary>
        /// True during Flush, so the replies to its 250 removes raise no alerts.
        /// </summary>
        bool isFlushing;

        public RadioHandler(RadioSettings settings, Action<NavSimStatusSentence> StatusCallback)
        {
            this.settings = settings;
            this.StatusCallback = StatusCallback;
            responseSignal = new AutoResetEvent(false);
        }

        public int BuoyCount()
        {
            return buoyIds.Count;
        }

        public List<Guid> GetBuoyIds()
        {
            return buoyIds.Keys.ToList();
        }

        public bool HasBuoyId(Guid buoyId)
        {
            return buoyIds.Keys.Contains(buoyId);
        }

        /// <summary>
        /// Sends a remove sentence for every slot from 1 to 250, whether or not the slot is in the
        /// map, and waits up to 3000 ms for each reply. A failed send or a missing reply is logged
        /// and the loop moves on, so the worst case is 250 × 3 s, about 12.5 minutes.
        /// </summary>
        public void Flush(IRadio radio)
        {
            isFlushing = true;
            PerioLogger.Log("RadioHandler-Flush", "Starting to flush");
            try
            {
                for (int buoyId = 1; buoyId <= 250; buoyId++)
                {
					var removeSentence = new NavSimRemoveSentence(buoyId);
                    PerioLogger.Log("RadioHandler-Flush", $"Sending flush command for {buoyId}");
                    if (!radio.SendSentence(removeSentence.ToSentence()))
                    {
                        PerioLogger.Log("RadioHandler-Flush", $"Failed to send sentence for {buoyId}");
                        continue;
                    }

                    if (!IsResponseReceived())
                    {
                        PerioLogger.Log("RadioHandler-Flush", $"Failed to receive response for {buoyId}");
						continue;
                    }

					PerioLogger.Log("RadioHandler-Flush", $"Received response for {buoyId}");
                }

                // FlushRequired is cleared and the map emptied after the loop, however many slots
                // failed.
                radio.FlushRequired = false;
                PerioLogger.Log("RadioHandler-Flush", "Finished flushing");
                buoyIds.Clear();
            }
            finally
            {
                // The finally block resets the flag even if sending throws, so later replies raise
                // alerts again.
                isFlushing = false;
            }
        }

        /// <summary>
        /// Returns the lowest free slot. With used slots {1, 2, 4}, the sorted scan stops at index
        /// 2 because 3 != 4 and returns 3; with {1, 2, 3} it runs off the end and returns 4; an
        /// empty map gives 1.
        /// </summary>
        int GetNextInternalId()
        {
            int[] usedInternalIds = buoyIds.Values.OrderBy(id => id).ToArray();

            int lowestId = 0;
            for (lowestId = 0; lowestId < usedInternalIds.Length; lowestId++)
            {
                if ((lowestId + 1) != usedInternalIds[lowestId]) break;
            }

            return lowestId + 1;
        }

        ActionResult WaitResponse(IRadio radio, string command)
        {
			// Always waits, but send command again in case there is no respond
			// TimeOut is defined as 3000 miliseconds from command execute
			int count = 0;
            // This allows up to four waits of 3000 ms each, with a resend after each of the first
            // three misses, so a silent radio blocks the caller for about 12 seconds.
            while (!(IsResponseReceived()) && count != 3)
            {
                count += 1;
                radio.SendSentence(command);
            }
            
			bool isTimeOut = (count == 3);
			
			 // responseMessage and the signal are cleared before each command is sent, so only
			 // a reply that came after that send counts here.
			 if (responseMessage == null || isTimeOut)
            {
				return ActionResult.Timeout;
            }

            // A reply that arrived but is not Success maps to Error, which is distinct from
            // Timeout.
            if (responseMessage.Response != ResponseType.Success)
            {
                return ActionResult.Error;
            }

            return ActionResult.Success;
        }

        bool IsResponseReceived()
        {
            return responseSignal.WaitOne(3000);
        }

        public ActionResult AddBuoy(IBuoy buoy, IRadio radio)
        {
            currentCommandName = "Add buoy";
            // The chosen slot is written into the buoy's settings and recorded in the map before
            // anything is sent.
            buoy.Settings.Id = GetNextInternalId();

            // TryAdd fails if this buoy Guid is already mapped, and then nothing is sent.
            if (!buoyIds.TryAdd(buoy.Id, buoy.Settings.Id))
            {
                return ActionResult.Error;
            }
            PerioLogger.Log("RadioHandler-AddBuoy", $"Added buoy: {buoy.Settings.BuoyName} to internal list on device: {radio.Settings.Name}");


            var sentence = new NavSimAddSentence(buoy).ToSentence();
            // Every command method uses this same order: clear the response, reset the event,
            // send, wait.
            responseMessage = null;
            responseSignal.Reset();
            radio.SendSentence(sentence);

			ActionResult result = WaitResponse(radio, sentence);
			if (result != ActionResult.Success)
            {
                // Any non-success result, including Timeout, rolls the map entry back and frees
                // the slot for the next add.
                buoyIds.TryRemove(buoy.Id, out int value);
                PerioLogger.Log("RadioHandler-AddBuoy", $"Removed buoy: {buoy.Settings.BuoyName} from internal list on device: {radio.Settings.Name}");
            }
            return result;
        }

        public ActionResult EditBuoy(BuoySettings newSettings, IRadio radio)
        {
            currentCommandName = "Edit buoy";
            // An edit is sent as an add sentence built from the new settings; the map is left
            // untouched.
            var sentence = new NavSimAddSentence(newSettings).ToSentence();
            responseMessage = null;
            responseSignal.Reset();
            radio.SendSentence(sentence);
            return WaitResponse(radio, sentence);
        }

        public ActionResult DeleteBuoy(Guid buoyId, bool forceDelete, IRadio radio)
        {
            currentCommandName = "Delete buoy";
            // Forced deletes touch only the map and never contact the radio; an unknown id gives
            // Error.
            if (forceDelete)
            {
                if (!buoyIds.TryRemove(buoyId, out int value))
                {
                    return ActionResult.Error;
                }
                PerioLogger.Log("RadioHandler-DeleteBuoy", $"Removed buoy: {buoyId} from internal list on device: {radio.Settings.Name}");
                return ActionResult.Success;
            }
            // The indexer throws KeyNotFoundException when the Guid is not in the map.
            var sentence = new NavSimRemoveSentence(buoyIds[buoyId]).ToSentence();
            responseMessage = null;
            responseSignal.Reset();
            radio.SendSentence(sentence);
			
			var result = WaitResponse(radio, sentence);
			
			// With UIPerio.NewVersion set, an Error reply still drops the local entry and becomes
			// Success if the entry existed, while Timeout keeps the entry. Otherwise the entry is
			// removed only on Success.
			if (UIPerio.NewVersion)
			{
				if (result == ActionResult.Error)
				{
					result = buoyIds.TryRemove(buoyId, out int value) ? ActionResult.Success : ActionResult.Error;
					PerioLogger.Log("RadioHandler-DeleteBuoy", $"Removed buoy: {buoyId} from internal list on device: {radio.Settings.Name}");
				}
			}
			else if (result == ActionResult.Success)
			{
				buoyIds.TryRemove(buoyId, out int value);
				PerioLogger.Log("RadioHandler-DeleteBuoy", $"Removed buoy: {buoyId} from internal list on device: {radio.Settings.Name}");
			}
			
			return result;
        }

        public void ResponseReceived(string sentence)
        {
            var response = NavSimResponseParser.Parse(sentence);
            // Text the parser cannot read is ignored and releases no waiting command.
            if (response == null)
            {
                return;
            }
            switch (response.Type)
            {
                case ResponseSentenceType.Response:
                    responseMessage = (NavSimResponseSentence)response;
                    string invokingCommand = currentCommandName == null ? "The command" : "The command: " + currentCommandName;
                    // During Flush no alerts are raised, but the event below is still set.
                    if (!isFlushing)
                    {
                        if (currentCommandName == "Delete buoy")
                        {
                            if (UIPerio.NewVersion)
                            {
                                if (responseMessage.Response != ResponseType.Success)
                                {
                                    Alert(AlertType.Message, settings.Name + ": Response", $"{invokingCommand} was successful", null);
                                }
                                else
                                {
                                    Alert(AlertType.Error, settings.Name + ": Response", $"{invokingCommand} was rejected and not executed as it caused an error: {responseMessage.Response.FriendlyName()}. Remove or edit the buoy and correct the issue", null);
                                }
                            }
                            else if (responseMessage.Response == ResponseType.Success)
                            {
                                Alert(AlertType.Message, settings.Name + ": Response", $"{invokingCommand} was successful", null);
                            }
                            else
                            {
                                Alert(AlertType.Error, settings.Name + ": Response", $"{invokingCommand} was rejected and not executed as it caused an error: {responseMessage.Response.FriendlyName()}. Remove or edit the buoy and correct the issue", null);
                            }
                        }
                        else if (responseMessage.Response == ResponseType.Success)
                        {
                            Alert(AlertType.Message, settings.Name + ": Response", $"{invokingCommand} was successful", null);
                        }
                        else
                        {
                            Alert(AlertType.Error, settings.Name + ": Response", $"{invokingCommand} was rejected and not executed as it caused an error: {responseMessage.Response.FriendlyName()}. Remove or edit the buoy and correct the issue", null);
                        }
                    }
                    // Setting the event releases the command blocked in WaitResponse or Flush.
                    responseSignal.Set();
                    break;
                case ResponseSentenceType.Status:
                    NavSimStatusSentence statusSentence = (NavSimStatusSentence)response;
                    // Status sentences do not set the event, so they never end a wait.
                    StatusCallback(statusSentence);
                    break;
            }
        }

        public XElement Serialize()
        {
            XElement root = new XElement("Buoys");

            foreach (var item in buoyIds)
            {
                // Each child is a Buoy_Id element with text such as "guid#3".
                root.Add(new XElement("Buoy_Id", $"{ item.Key }#{ item.Value }"));
            }

            return root;
        }

        public void Deserialize(XElement radioBuoysRoot)
        {
            foreach (var element in radioBuoysRoot.Elements())
            {
                // Expects "guid#slot": new Guid and int.Parse throw on malformed text, and a Guid
                // already in the map keeps its existing slot.
                var values = element.Value.Split('#');
                Guid buoyId = new Guid(values[0]);
                int receivedBuoyId = int.Parse(values[1]);

                buoyIds.TryAdd(buoyId, receivedBuoyId);
            }
        }
    }
}
