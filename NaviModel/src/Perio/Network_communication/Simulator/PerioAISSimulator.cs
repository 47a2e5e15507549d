/*
 * Simulates AIS radios inside one process. Each registered radio supplies a callback, and a
 * background loop started by the static constructor periodically sends each buoy of each radio as
 * a "$AIS,..." byte payload to every other registered radio. Register and Reconnect also start two
 * delayed tasks per radio that deliver "Connected,true" after 5–15 s and "PosFix,1" after 40–75 s,
 * while ForceDisconnect delivers "Connected,false" at once. Radios and their buoys live in
 * concurrent dictionaries keyed by Guid, and the static methods log and reject radio ids that are
 * not registered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Buoy_Information.Simulator;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication.Connection_Events;
using NaviModel.Perio.Network_communication.Network_Settings;

namespace NaviModel.Perio.Network_communication.Simulator
{
    /* Simulator separation.
     * 
     * One simulated AIS sends the data to all simulated AIS units running,
     * simulating a VHF connection between AIS's.
     * 
     * This is ONLY here for the simulator to be able to run three simulated AIS's on the same computer,
     * and simulate messages between them.
     */
    internal static class PerioAISSimulator
    {
        /// <summary>
        /// Keyed by radio id. The loop takes a new snapshot of Values each round, so a radio
        /// registered mid-round waits for the next round.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, PerioAISSimulatorData> simulatedRadios;
        /// <summary>
        /// Only Dispose sets these handles; otherwise every wait on them times out, so they act as
        /// sleeps that Dispose can interrupt.
        /// </summary>
        private static readonly AutoResetEvent slotSignal;
        private static readonly AutoResetEvent aisSignal;
        private static readonly Random random;

        private static CancellationTokenSource simulatorCancelSource;
        private static CancellationToken simulatorCancelToken;

        private delegate void ConnectDelegate();
        private delegate void PosFixDelegate();

        /// <summary>
        /// Runs on first use of the class, so the broadcast loop is already running when the first
        /// Register call completes.
        /// </summary>
        static PerioAISSimulator()
        {
            simulatedRadios = new ConcurrentDictionary<Guid, PerioAISSimulatorData>();
            slotSignal = new AutoResetEvent(false);
            aisSignal = new AutoResetEvent(false);

            random = new Random();

            StartTask();
        }

        public static void Register(Guid radioId, Guid groupId, string radioName, Action<BaseConnectionEvent> DataReceivedCallback)
        {
            // The ContainsKey check only logs. TryAdd decides, and the delayed tasks start only
            // when this call added the entry.
            if (simulatedRadios.ContainsKey(radioId))
            {
                PerioLogger.Log("PerioAISSimulator-Register", "Tried to register a radio that has already been registered before.");

                return;
            }

            PerioAISSimulatorData simulationData = new PerioAISSimulatorData(groupId, radioName, DataReceivedCallback);

            bool added = simulatedRadios.TryAdd(radioId, simulationData);

            // Random.Next excludes its upper bound, so delays fall in [5000, 15000) and [40000,
            // 75000) ms.
            if (added) Task.Run(() => HandleConnect(simulationData));
            if (added) Task.Run(() => HandlePosFix(simulationData));
        }

        public static void Unregister(Guid radioId)
        {
            if (!simulatedRadios.ContainsKey(radioId))
            {
                PerioLogger.Log("PerioAISSimulator-Unregister", "Tried to unregister a radio that has not been registered.");

                return;
            }

            // Removal does not stop pending connect or position-fix tasks; they hold their data
            // object and still call its callback.
            simulatedRadios.TryRemove(radioId, out PerioAISSimulatorData _);
        }

        public static bool AddBuoy(Guid radioId, IBuoy buoy)
        {
            if (!simulatedRadios.ContainsKey(radioId))
            {
                PerioLogger.Log("PerioAISSimulator-AddBuoy", "Unregistered radio tried to add a buoy.");

                return false;
            }

            return simulatedRadios[radioId].AddBuoy(new SimulatorBuoy(buoy));
        }

        public static bool EditBuoy(Guid radioId, BuoySettings newSettings)
        {
            if (!simulatedRadios.ContainsKey(radioId))
            {
                PerioLogger.Log("PerioAISSimulator-AddBuoy", "Unregistered radio tried to edit a buoy");

                return false;
            }

            return simulatedRadios[radioId].EditBuoy(new SimulatorBuoySettings(newSettings));
        }

        public static bool DeleteBuoy(Guid radioId, Guid buoyId)
        {
            if (!simulatedRadios.ContainsKey(radioId))
            {
                PerioLogger.Log("PerioAISSimulator-AddBuoy", "Unregistered radio tried to delete a buoy");

                return false;
            }

            return simulatedRadios[radioId].DeleteBuoy(buoyId);
        }

        public static void ForceDisconnect(Guid radioId)
        {
            if (!simulatedRadios.ContainsKey(radioId))
            {
                PerioLogger.Log("PerioAISSimulator-ForceDisconnect", "Unregistered radio tried to disconnect forcibly");

                return;
            }

            PerioAISSimulatorData simulationData = simulatedRadios[radioId];

            //Force disconnect event to be sent through radio to NaviScan/Service layer
            string status = "Connected,false";
            byte[] statusArray = Encoding.ASCII.GetBytes(status);

            RadioDataEvent statusEvent = new RadioDataEvent
            {
                Data = statusArray
            };

            // Sent synchronously on the caller's thread, unlike the connect message. The radio
            // stays registered and keeps receiving AIS data.
            simulationData.DataReceivedCallback(statusEvent);
        }

        public static void Reconnect(Guid radioId)
        {
            if (!simulatedRadios.ContainsKey(radioId))
            {
                PerioLogger.Log("PerioAISSimulator-Reconnect", "Unregistered radio tried to reconnect");

                return;
            }

            PerioAISSimulatorData simulationData = simulatedRadios[radioId];

            // Starts new delayed connect and position-fix deliveries with the same delays as
            // Register.
            Task.Run(() => HandleConnect(simulationData));
            Task.Run(() => HandlePosFix(simulationData));
        }

        public static void Dispose()
        {
            // Setting both handles wakes the loop from either wait so it sees the cancellation
            // promptly. StartTask is called only from the static constructor, so the loop does not
            // restart after this.
            simulatorCancelSource?.Cancel();
            aisSignal.Set();
            slotSignal.Set();
        }

        private static void HandleConnect(PerioAISSimulatorData simulationData)
        {
            Thread.Sleep(random.Next(5000, 15000));

            HandleConnectInternal(simulationData);
        }

        private static void HandleConnectInternal(PerioAISSimulatorData simulationData)
        {
            // When MF_InvokeRequired is true, the method re-posts itself through MF.BeginInvoke
            // and returns, so the callback runs only where MF_InvokeRequired is false.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(new ConnectDelegate(() => HandleConnectInternal(simulationData)));
                return;
            }

            string status = "Connected,true";
            byte[] statusArray = Encoding.ASCII.GetBytes(status);

            RadioDataEvent statusEvent = new RadioDataEvent
            {
                Data = statusArray
            };

            simulationData.DataReceivedCallback(statusEvent);
        }

        private static void HandlePosFix(PerioAISSimulatorData simulationData)
        {
            Thread.Sleep(random.Next(40000, 75000));

            HandlePosFixInternal(simulationData);
        }

        private static void HandlePosFixInternal(PerioAISSimulatorData simulationData)
        {
            // Same marshalling as HandleConnectInternal.
            if (GlobalSingleton.MF_InvokeRequired)
            {
                GlobalSingleton.MF.BeginInvoke(new PosFixDelegate(() => HandlePosFixInternal(simulationData)));
                return;
            }

            string status = "PosFix,1";
            byte[] statusArray = Encoding.ASCII.GetBytes(status);

            RadioDataEvent statusEvent = new RadioDataEvent
            {
                Data = statusArray
            };

            simulationData.DataReceivedCallback(statusEvent);
        }

        private static void StartTask()
        {
            InitializeTaskResources();

            Task.Run(SimulatorTask, simulatorCancelToken);
        }

        private static void InitializeTaskResources()
        {
            simulatorCancelSource = new CancellationTokenSource();
            simulatorCancelToken = simulatorCancelSource.Token;
        }

        private static void SimulatorTask()
        {
            // Each round broadcasts every buoy once, then waits 60–120 s or until Dispose signals.
            while (!simulatorCancelSource.IsCancellationRequested)
            {
                SimulateData(simulatedRadios.Values.ToList());

                int aisWait = random.Next(60000, 120000);
                aisSignal.WaitOne(aisWait);
            }
        }

        private static void SimulateData(List<PerioAISSimulatorData> simulatedData)
        {
            for (int i = 0; i < simulatedData.Count; ++i)
            {
                // Cancellation is checked before each radio, each buoy and each delivery, so
                // Dispose can stop a round partway.
                if (simulatorCancelSource.IsCancellationRequested) return;

                PerioAISSimulatorData d = simulatedData[i];

                // Values is a snapshot, so buoys added or removed during the round take effect in
                // the next round.
                foreach (SimulatorBuoy buoy in d.SimulatedBuoys.Values)
                {
                    if (simulatorCancelSource.IsCancellationRequested) return;

                    string AIS_SENTENCE = "$AIS";
                    // The payload text after the $AIS prefix is whatever SimulatorBuoy.ToString
                    // produces.
                    string sentence = $"{AIS_SENTENCE},{buoy}";
                    byte[] sentenceArray = Encoding.ASCII.GetBytes(sentence);

                    RadioDataEvent sentenceEvent = new RadioDataEvent
                    {
                        Data = sentenceArray
                    };

                    PerioLogger.Log("Simulator-AIS", $"{d.RadioName} is simulating AIS signal for: {buoy.Name}");

                    for (int j = 0; j < simulatedData.Count; ++j)
                    {
                        if (simulatorCancelSource.IsCancellationRequested) return;

                        // Every other registered radio receives it, and the same event object and
                        // byte array go to all of them; the callbacks run on this background
                        // thread.
                        if (j != i) simulatedData[j].DataReceivedCallback(sentenceEvent);
                    }

                    // A 5.5–11.5 s gap follows each buoy. For three radios with two buoys each, a
                    // round sends six sentences, makes twelve callbacks and spends 33–69 s in
                    // these gaps before the round wait.
                    int slotWaitTime = random.Next(5500, 11500);
                    
                    slotSignal.WaitOne(slotWaitTime);
                }
            }
        }
    }

    /// <summary>
    /// Per-radio state: the callback that receives simulated data and the buoys this radio
    /// broadcasts, keyed by buoy id.
    /// </summary>
    internal class PerioAISSimulatorData
    {
        public Action<BaseConnectionEvent> DataReceivedCallback;
        public string RadioName { get; }
        public Guid GroupId { get; }
        public ConcurrentDictionary<Guid, SimulatorBuoy> SimulatedBuoys { get; private set; } = new ConcurrentDictionary<Guid, SimulatorBuoy>();

        public PerioAISSimulatorData(Guid groupId, string radioName, Action<BaseConnectionEvent> DataReceivedCallback)
        {
            GroupId = groupId;
            RadioName = radioName;
            this.DataReceivedCallback = DataReceivedCallback;
        }

        public bool AddBuoy(SimulatorBuoy buoy)
        {
            // A duplicate id is logged and rejected; TryAdd still guards against a concurrent
            // insert of the same id.
            if (SimulatedBuoys.ContainsKey(buoy.Id))
            {
                PerioLogger.Log("PerioAISSimulatorData-AddBuoy", "Tried to add buoy that already existed");

                return false;
            }

            return SimulatedBuoys.TryAdd(buoy.Id, buoy);
        }

        public bool EditBuoy(SimulatorBuoySettings newSettings)
        {
            // Matches by MMSI rather than by id and edits only the first match in enumeration
            // order, returning false if nothing matches.
            foreach (SimulatorBuoy buoy in SimulatedBuoys.Values)
            {
                if (buoy.MMSI == newSettings.MMSI)
                {
                    buoy.Edit(newSettings);

                    return true;
                }
            }

            PerioLogger.Log("PerioAISSimulatorData-EditBuoy", "Couldn't find buoy to edit");

            return false;
        }

        public bool DeleteBuoy(Guid buoyId)
        {
            if (!SimulatedBuoys.ContainsKey(buoyId))
            {
                PerioLogger.Log("PerioAISSimulatorData-DeleteBuoy", "Tried to delete a buoy that does not exist");

                return false;
            }

            // TryRemove can still return false if another thread removed the buoy after the check.
            return SimulatedBuoys.TryRemove(buoyId, out _);
        }
    }
}
