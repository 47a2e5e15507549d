/*
 * Keeps a set of instrument child nodes and a traffic-light status in step with three
 * subscriber-pool events that carry JSON. Each handler moves its payload onto the UI thread
 * through BeginInvoke and deserializes it there. It then creates or updates a
 * RawIoMonitorInstrumentViewModel child, feeds raw data into that child's RawDataViewModel, or
 * recomputes the status from the reported state string and timestamps. The events are hooked when
 * a project loads or when a static entry point first creates the manager, and OnRemoved unhooks
 * them and disposes the pool. OnSubscribeToInstruments acts as a toggle: with no view node present
 * it adds and subscribes children for ids from the last state message, otherwise it unsubscribes
 * and removes them and disposes the view.
 */
using SelroNor;
using NaviModel.ActionItems;
using NaviModel.DDS.Subscribers;
using NaviModel.MissionPlan;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using static SelroNor.ESelectable;

namespace NaviModel.RawIoMonitor
{
    public class RawIoMonitorManager : ENMSelectable, IHeaderActions
    {
        /// <summary>
        /// Supplies BeginInvoke dispatching and access to the data model, and is passed in through
        /// the constructor chain.
        /// </summary>
        private readonly IGlobalSingletonWrapper _globalSingletonWrapper;

        /// <summary>
        /// Source of the three data events and target of every subscribe and unsubscribe request.
        /// OnRemoved sets it to null after disposing it.
        /// </summary>
        private IRawIoMonitorSubscriberPool _subscriberPool;

        /// <summary>
        /// Last computed status, read by GetStatusIcon_NonStatic. The state handler sets it, and
        /// OnTimer forces it to Bad when no state message arrived within 3 seconds.
        /// </summary>
        TrafficLight state;
        /// <summary>
        /// Instrument ids from the last state message's Option field, split on ';'. It stays null
        /// until such a message arrives, and while it is null, opening the view adds no children.
        /// </summary>
        string[] idsSplit;
        /// <summary>
        /// Time the last state message was handled. Starting at DateTime.MinValue makes OnTimer
        /// report Bad until the first message arrives.
        /// </summary>
        DateTime _lastSeen;

        /// <summary>
        /// Rate sent with the state subscription and with each instrument subscription this class
        /// makes itself. It becomes the freq part of the "id_freq" keys.
        /// </summary>
        private const int defaultFrequenzy = 1;

        public RawIoMonitorManager() : this(new GlobalSingletonWrapper())
        {

        }

        public RawIoMonitorManager(IGlobalSingletonWrapper globalSingletonWrapper) : this(globalSingletonWrapper, new RawIoMonitorSubscriberPool(globalSingletonWrapper))
        {

        }

        /// <summary>
        /// Starts in Warning, but no events are hooked yet. InitializeSubscribers must run before
        /// any data reaches the handlers.
        /// </summary>
        public RawIoMonitorManager(IGlobalSingletonWrapper globalSingletonWrapper, IRawIoMonitorSubscriberPool subscriberPool)
        {
            _subscriberPool = subscriberPool;

            _globalSingletonWrapper = globalSingletonWrapper;

            EModel.Name = "Instrument Monitor";
            state = TrafficLight.Warning;
            _lastSeen = DateTime.MinValue;
        }

        void InitializeSubscribers()
        {
            state = TrafficLight.Warning;
            _subscriberPool.NavipacInstrumentStateAvailable += OnNavipacInstrumentStateAvailable;
            _subscriberPool.InstrumentDataAvailable += OnInstrumentDataAvailable;
            _subscriberPool.RawDataAvailable += OnRawDataAvailable;
            _subscriberPool.OnSubscribeState(defaultFrequenzy);
        }

        public override void Notify(NotificationType nEvent, object o)
        {
            base.Notify(nEvent, o);
            // On a new project, hooks the subscribers and runs the toggle without opening a view.
            // If no view node exists, children for the known ids are added and subscribed; if one
            // exists, it is torn down.
            if (nEvent == NotificationType.OnNewProjectLoaded)
            {
                InitializeSubscribers();                
                OnSubscribeToInstruments_NonStatic(false);                
            }
        }

        public void GetHeaderActions(ActionCollection ac)
        {
        }

        public void GetFootActions(ActionCollection actionCollection)
        {
        }

        /// <summary>
        /// Payloads for ids with no child node are dropped. A child's RawDataViewModel is created
        /// on that child's first raw payload and reused for later ones.
        /// </summary>
        void OnRawDataAvailable(string data)
        {
            _globalSingletonWrapper.BeginInvoke((GlobalSingleton.voidDel)delegate ()
            {
                try
                {
                    var rawData = JsonConvert.DeserializeObject<RawIoMonitorInstrumentRawDataModel>(data);
                    var foundId = getSelectables<RawIoMonitorInstrumentViewModel>().FirstOrDefault(o => o.Id == rawData.Id);
                    if (foundId == null)
                        return;

                    var rawDta = foundId.RawDataModel;

                    if (rawDta == null)
                    {
                        rawDta = foundId.RawDataModel = new RawDataViewModel(_subscriberPool);
                    }

                    rawDta.ProcessRawData(rawData);
                }
                catch (Exception e)
                {
                    // Any failure, including malformed JSON, is written to the crash log together
                    // with the payload, and the payload is discarded.
                    Alvetro.Utils.ECrashLog.writeLogLine(string.Format("{0}\n{1}", e.ToString(), data));
                    return;
                }
            });
        }

        /// <summary>
        /// Adds a child for an unknown id or replaces the Model of the existing child, so repeated
        /// messages for one id update a single node.
        /// </summary>
        void OnInstrumentDataAvailable(string data)
        {
            _globalSingletonWrapper.BeginInvoke((GlobalSingleton.voidDel)delegate ()
            {
                try
                {
                    var instrumentModel = JsonConvert.DeserializeObject<RawIoMonitorInstrumentModel>(data);
                    var foundId = getSelectables<RawIoMonitorInstrumentViewModel>().FirstOrDefault(x => x.Id == instrumentModel.Id);
                    if (foundId == null)
                    {
                        foundId = new RawIoMonitorInstrumentViewModel(instrumentModel, _subscriberPool);
                        AddChild(foundId);
                    }
                    else
                        foundId.Model = instrumentModel;
                }
                catch (Exception e)
                {
                    Alvetro.Utils.ECrashLog.writeLogLine(string.Format("{0}\n{1}", e.ToString(), data));
                    return;
                }
            });
        }

        /// <summary>
        /// Maps the reported status case-insensitively: ok, on and accented give Good; off, warning
        /// and disabled give Warning; error and any other text give Bad.
        /// </summary>
        void OnNavipacInstrumentStateAvailable(string data)
        {
            _globalSingletonWrapper.BeginInvoke((GlobalSingleton.voidDel)delegate ()
            {
                try
                {
                    // Set before parsing, so even a message that then fails still keeps OnTimer
                    // from forcing Bad.
                    _lastSeen = DateTime.Now;
                    var navipacInstrumentNav = JsonConvert.DeserializeObject<RawIoMonitorInstrumentModel>(data);
                    switch (navipacInstrumentNav?.Status.ToLower(CultureInfo.InvariantCulture))
                    {
                        case "ok":
                            state = TrafficLight.Good;
                            break;

                        case "on":
                            state = TrafficLight.Good;
                            break;

                        case "off":
                            state = TrafficLight.Warning;
                            break;

                        case "accented":
                            state = TrafficLight.Good;
                            break;

                        case "warning":
                            state = TrafficLight.Warning;
                            break;

                        case "disabled":
                            state = TrafficLight.Warning;
                            break;

                        case "error":
                            state = TrafficLight.Bad;
                            break;

                        default:
                            state = TrafficLight.Bad;
                            break;
                    }

                    // A parseable TimeSinceLast more than 3 seconds old overrides the status with
                    // Bad. For example, status "ok" with a time 5 s ago ends as Bad. An
                    // unparseable value leaves the mapped status as it is.
                    if (DateTime.TryParse(navipacInstrumentNav.TimeSinceLast, out var lastMessageTime))
                    {
                        if ((DateTime.Now - lastMessageTime).TotalSeconds > 3)
                        {
                            state = TrafficLight.Bad;
                        }
                    }

                    // Kept for the next time the view is opened.
                    idsSplit = navipacInstrumentNav.Option.Split(';');
                }
                catch (Exception e)
                {
                    Alvetro.Utils.ECrashLog.writeLogLine(string.Format("{0}\n{1}", e.ToString(), data));
                    return;
                }

            });
        }

        /// <summary>
        /// For example, if the last state message was handled 4 s ago, then 4 &gt; 3 and the status
        /// becomes Bad, whatever that message reported.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if ((DateTime.Now - _lastSeen).TotalSeconds > 3)
                state = TrafficLight.Bad;

            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Returns the existing manager with false. Otherwise it creates one through
        /// GetManager(true), hooks its subscribers and returns it with true.
        /// </summary>
        static (RawIoMonitorManager, bool) InitializeMonitorForStaticContext()
        {
            RawIoMonitorManager manager = GlobalSingleton.DataModel.GetManager<RawIoMonitorManager>(false);
            if (manager != null)
            {
                return (manager, false);
            }
            else
            {
                manager = GlobalSingleton.DataModel.GetManager<RawIoMonitorManager>(true);
                manager.InitializeSubscribers();
                return (manager, true);
            }
        }

        public static string GetStatusIcon()
        {
            var values = InitializeMonitorForStaticContext();
            return values.Item1.GetStatusIcon_NonStatic();
        }

        /// <summary>
        /// Any status other than Good or Warning yields the bad icon.
        /// </summary>
        public string GetStatusIcon_NonStatic()
        {
            switch (state)
            {
                case TrafficLight.Good:
                    return "robot_good";
                case TrafficLight.Warning:
                    return "robot_warning";
                default:
                    return "robot_bad";
            }
        }

        public static void OnSubscribeToInstruments(bool openView = true)
        {
            var values = InitializeMonitorForStaticContext();
            var defaultManager = values.Item1;
            // The toggle runs only when the manager already existed. The call that creates the
            // manager just hooks its subscribers, neither opening the view nor subscribing
            // instruments.
            if (!values.Item2)
                defaultManager.OnSubscribeToInstruments_NonStatic(openView);
        }

        public void OnSubscribeToInstruments_NonStatic(bool openView)
        {
            InitializeViewNodeAndSubscribeToInstruments(openView);
        }

        void InitializeViewNodeAndSubscribeToInstruments(bool openView)
        {
            var model = _globalSingletonWrapper.GetDataModel();

            var views = model.GetViews();
            var foundView = views?.getSelectable<RawIOMonitorTreeViewViewNode>();

            var instrumentIds = getSelectables<RawIoMonitorInstrumentViewModel>();

            if (foundView == null)
            {
                if (idsSplit != null)
                {
                    foreach (var item in idsSplit)
                    {
                        // Entries that are not integers are skipped, and ids already present as
                        // children are neither added again nor resubscribed. For example, Option
                        // "3;abc;7" with child 3 present adds and subscribes only 7.
                        if (int.TryParse(item, out int id))
                        {
                            if (instrumentIds?.FirstOrDefault(o => o.Id == id) == null)
                            {
                                var instrumentViewModel = new RawIoMonitorInstrumentViewModel(id, _subscriberPool);
                                AddChild(instrumentViewModel);

                                OnSubscribeInstrument(id, defaultFrequenzy);
                            }
                        }
                    }
                }

                // With openView false, the children are still created and subscribed, but no view
                // node is added.
                if (openView)
                    _globalSingletonWrapper.GetDataModel().GetViews().AddChild(new RawIOMonitorTreeViewViewNode(this));
            }
            else
            {
                // Each child is unsubscribed at its own frequency and removed without logging
                // before the view node is removed and disposed.
                foreach (var item in instrumentIds)
                {                  
                    UnSubscribeInstrument(item.Id, item.Freq);
                    RemoveChildNoLog(item, RemoveEvents.removeEvent_Remove);
                }

                views?.RemoveChild(foundView);
                foundView.Dispose();
            }
        }

        /// <summary>
        /// Request key is "id_freq"; for example, id 7 at rate 1 gives "7_1".
        /// </summary>
        public void OnSubscribeInstrument(int id, int freq)
        {
            _subscriberPool.OnSubscribeInstruments($"{id}_{freq}");
        }

        public void OnSubscribeRawData(int id, int freq)
        {
            // Raw data uses the same key format but is released through DisconnectRaw, which takes
            // the id and rate separately.
            _subscriberPool.OnSubScribeRawData($"{id}_{freq}");
        }

        public void OnUnSubscribeRawData(int id, int freq)
        {
            _subscriberPool.DisconnectRaw(id, freq);
        }

        /// <summary>
        /// Unhooks the handlers before disposing the pool, then clears the field so a second call
        /// skips this block. The status returns to Warning either way.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            if (_subscriberPool != null)
            {
                _subscriberPool.NavipacInstrumentStateAvailable -= OnNavipacInstrumentStateAvailable;
                _subscriberPool.InstrumentDataAvailable -= OnInstrumentDataAvailable;
                _subscriberPool.RawDataAvailable -= OnRawDataAvailable;
                _subscriberPool.Dispose();
                _subscriberPool = null;
            }
            state = TrafficLight.Warning;
        }

        public void UnSubscribeInstrument(int id, int freq)
        {
            // Does nothing once OnRemoved has released the pool.
            _subscriberPool?.OnDisconnect(id, freq);
        }

        /// <summary>
        /// Children are not saved with the model, so instrument nodes are rebuilt from live
        /// messages after loading.
        /// </summary>
        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasName = true;
            pf.hasVisible = false;
            pf.saveChildren = false; // wird nicht mitgespeichert.
        }
    }
}
