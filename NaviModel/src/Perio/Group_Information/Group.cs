using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.AIS;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Channel_Information;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Group_Information.Handlers;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Radio_Information;

namespace NaviModel.Perio.Group_Information
{
    /// <summary>
    /// A group of buoys and AIS devices. Every change is queued with <see cref="AddAction"/> and run
    /// one at a time on the group's worker task through the <see cref="GroupActionHandler"/>. Between
    /// actions the worker flushes devices that need it and places active buoys that are on no
    /// transmitter onto the least loaded operational one.
    /// </summary>
    internal class Group : IGroup, IDisposable
    {
        private const string XmlGroup = "Group";
        private const string XmlId = "Id";
        private const string XmlRadios = "Radios";
        private const string XmlBuoys = "Buoys";

        /// <summary>
        /// How long the worker sleeps when no action arrives before it retries placing buoys.
        /// </summary>
        private const int MaintenanceInterval_ms = 5000;

        private readonly ConcurrentDictionary<Guid, IBuoy> buoys = new ConcurrentDictionary<Guid, IBuoy>();
        private readonly ConcurrentDictionary<Guid, IRadio> radios = new ConcurrentDictionary<Guid, IRadio>();
        private readonly ConcurrentQueue<GroupAction> actions = new ConcurrentQueue<GroupAction>();
        private readonly AutoResetEvent actionSignal = new AutoResetEvent(false);
        private readonly PerioManager perioManager;
        private readonly AISManager aisManager;
        private readonly IChannelManager channelManager;
        private readonly GroupActionHandler actionHandler = new GroupActionHandler();
        private readonly GroupUtility utility;
        private readonly CancellationTokenSource workerCancelSource = new CancellationTokenSource();
        private readonly Task worker;

        public Group(GroupSettings settings, PerioManager perioManager, AISManager aisManager)
        {
            Settings = settings;
            this.perioManager = perioManager;
            this.aisManager = aisManager;
            // Deserialize replaces the id with the stored one.
            Id = Guid.NewGuid();
            channelManager = PerioFactory.ChannelManagerFactory.Produce(settings.Mode, settings.SlotSettings);

            utility = new GroupUtility
            {
                Radios = radios,
                Buoys = buoys,
                RegisterChanges = changes => perioManager.RegisterChange(changes.Where(c => c != null).ToList()),
                RegisterChange = change => change != null && perioManager.RegisterChange(change),
                DeleteBuoyFromTx = DeleteBuoyFromTx,
                GetChannelSettings = buoyId => channelManager.Get(buoyId),
                GetLeastLoadOperationalTxRadio = GetLeastLoadOperationalTxRadio,
                GetTxWithBuoyId = GetTxWithBuoyId,
                BuoyOnAnyTx = buoyId => GetTxWithBuoyId(buoyId) != null,
                FreeChannelSettings = buoyId => channelManager.Free(buoyId),
                GetBuoysOnTx = GetBuoysOnTx,
                DeleteBuoyFromGroupWithRadioInternal = DeleteBuoyFromGroupWithRadioInternal,
                UpdateChannelSettings = slotSettings => channelManager.Update(slotSettings),
                DeleteBuoyFromGroupInternal = DeleteBuoyFromGroupInternal,
                DeleteRadioInternal = DeleteRadioInternal,
                PerioManager = perioManager,
                Owner = this
            };

            worker = Task.Run(Work, workerCancelSource.Token);
        }

        public Guid Id { get; private set; }

        public GroupSettings Settings { get; set; }

        public ClusterConfigDataType ClusterType => ClusterConfigDataType.Group;

        /// <summary>
        /// Queues an action; the worker runs it after the ones queued before it.
        /// </summary>
        public void AddAction(GroupAction action)
        {
            actions.Enqueue(action);
            actionSignal.Set();
        }

        private void Work()
        {
            while (!workerCancelSource.IsCancellationRequested)
            {
                while (!workerCancelSource.IsCancellationRequested && actions.TryDequeue(out var action))
                {
                    try
                    {
                        actionHandler.Handle(action, utility);
                    }
                    catch (Exception ex)
                    {
                        PerioLogger.Log(nameof(Group) + "-" + nameof(Work), $"Action {action.GetType().Name} failed on group {Settings.Name}: {ex}");
                    }
                }

                if (workerCancelSource.IsCancellationRequested)
                    break;

                FlushRadios();
                PlaceBuoysOnTx();

                actionSignal.WaitOne(MaintenanceInterval_ms);
            }
        }

        /// <summary>
        /// A (re)connected or inconsistent device is cleared before it takes buoys again; the buoys
        /// it held are then placed anew by <see cref="PlaceBuoysOnTx"/>.
        /// </summary>
        private void FlushRadios()
        {
            foreach (var radio in radios.Values)
            {
                if (!radio.FlushRequired || !(radio is ITx tx) || !tx.IsFlushable || !tx.IsOpen())
                    continue;

                var heldBuoyIds = tx.GetBuoyIds();
                radio.Flush();
                foreach (var buoyId in heldBuoyIds)
                    channelManager.Free(buoyId);
            }
        }

        /// <summary>
        /// Active buoys of this group that no transmitter carries are added to the least loaded
        /// operational transmitter, the retry the add-buoy handler promises.
        /// </summary>
        private void PlaceBuoysOnTx()
        {
            foreach (var buoy in buoys.Values)
            {
                if (!buoy.IsActive(Id) || GetTxWithBuoyId(buoy.Id) != null)
                    continue;

                var tx = GetLeastLoadOperationalTxRadio();
                if (tx == null)
                    return;

                buoy.Settings.UpdateChannelSettings(channelManager.Get(buoy.Id));
                if (tx.AddBuoy(buoy) == ActionResult.Success)
                {
                    utility.RegisterChanges(new List<ClusterChangeObject>
                    {
                        ClusterChangeObject.Produce_AddOrUpdate((IRadio)tx),
                        ClusterChangeObject.Produce_AddOrUpdate(buoy)
                    });
                }
                else
                {
                    channelManager.Free(buoy.Id);
                }
            }
        }

        private ITx GetLeastLoadOperationalTxRadio()
        {
            return radios.Values
                .Where(radio => radio.IsOperational())
                .OfType<ITx>()
                .OrderBy(tx => tx.InternalBuoyCount)
                .FirstOrDefault();
        }

        private ITx GetTxWithBuoyId(Guid buoyId)
        {
            return radios.Values.OfType<ITx>().FirstOrDefault(tx => tx.HasBuoyId(buoyId));
        }

        private List<IBuoy> GetBuoysOnTx(ITx tx)
        {
            return GetBuoysWithId(tx.GetBuoyIds());
        }

        /// <summary>
        /// A buoy taken off a transmitter is no longer broadcast, so its channel is released.
        /// </summary>
        private ActionResult DeleteBuoyFromTx(Guid buoyId, ITx tx)
        {
            var result = tx.DeleteBuoy(buoyId);
            if (result == ActionResult.Success)
                channelManager.Free(buoyId);
            return result;
        }

        private void DeleteBuoyFromGroupInternal(Guid buoyId)
        {
            buoys.TryRemove(buoyId, out _);
            channelManager.Free(buoyId);
        }

        private void DeleteBuoyFromGroupWithRadioInternal(Guid buoyId, Guid radioId)
        {
            DeleteBuoyFromGroupInternal(buoyId);
            PerioLogger.Log(nameof(Group) + "-" + nameof(DeleteBuoyFromGroupWithRadioInternal),
                $"Buoy {buoyId} deleted from group {Settings.Name} and device {radioId}");
        }

        /// <summary>
        /// The device leaves the group and the cluster config.
        /// </summary>
        private void DeleteRadioInternal(Guid radioId)
        {
            radios.TryRemove(radioId, out _);
            utility.RegisterChanges(new List<ClusterChangeObject>
            {
                ClusterChangeObject.Produce_AddOrUpdate(this),
                ClusterChangeObject.Produce_Remove(radioId, ClusterConfigDataType.Radio)
            });
        }

        public List<IBuoy> GetBuoys()
        {
            return buoys.Values.ToList();
        }

        public List<IBuoy> GetBuoysWithId(List<Guid> buoyIds)
        {
            var result = new List<IBuoy>();
            foreach (var buoyId in buoyIds)
            {
                if (buoys.TryGetValue(buoyId, out var buoy))
                    result.Add(buoy);
            }
            return result;
        }

        public List<IRadio> GetRadios()
        {
            return radios.Values.ToList();
        }

        public bool AnyBuoys()
        {
            return buoys.Any();
        }

        /// <summary>
        /// Manual groups take any number of buoys; automatic ones as many as their slot settings allow.
        /// </summary>
        public bool CanTakeBuoys()
        {
            return Settings.Mode == GroupMode.Manual || buoys.Count < Settings.SlotSettings.NumberOfBuoys;
        }

        /// <summary>
        /// New slot settings must leave room for the buoys the group already has.
        /// </summary>
        public bool IsLegalSlotSettingsUpdate(SlotSettings newSettings)
        {
            return buoys.Count <= newSettings.NumberOfBuoys;
        }

        private IBuoy GetBuoyWithAISId(int buoyAISId)
        {
            return buoys.Values.FirstOrDefault(buoy => int.TryParse(buoy.GetMMSI(), out var mmsi) && mmsi == buoyAISId);
        }

        public bool BuoyWithAISIdExists(int buoyAISId)
        {
            return GetBuoyWithAISId(buoyAISId) != null;
        }

        public Guid? GetBuoyIdWithBuoyAISId(int buoyAISId)
        {
            return GetBuoyWithAISId(buoyAISId)?.Id;
        }

        /// <summary>
        /// A report from one of this group's buoys updates when it was last seen; returns false when
        /// the MMSI is not a buoy of this group.
        /// </summary>
        public bool BuoyReceived(AISReport report)
        {
            var buoy = GetBuoyWithAISId(report.MMSI);
            if (buoy == null)
                return false;

            buoy.LastSeen = report.TimeOfReportReceived;
            buoy.Refresh?.Invoke();
            return true;
        }

        public void AddBuoysToUI(Action<Guid, IBuoy> addBuoyUI)
        {
            foreach (var buoy in buoys.Values)
                addBuoyUI(Id, buoy);
        }

        public void AddRadiosToUI(Action<Guid, IRadio> addRadioUI)
        {
            foreach (var radio in radios.Values)
                addRadioUI(Id, radio);
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addStringReadOnly("Mode", Settings.Mode.FriendlyName());
            dgc.addStringReadOnly("AIS devices", radios.Count.ToString());
            dgc.addStringReadOnly("Buoys", buoys.Count.ToString());
        }

        /// <summary>
        /// The group is stored with its settings and the ids of its devices and buoys, which are
        /// stored on their own.
        /// </summary>
        public XElement Serialize()
        {
            return new XElement(XmlGroup,
                new XElement(XmlId, Id),
                Settings.Serialize(),
                new XElement(XmlRadios, radios.Keys.Select(id => new XElement(XmlId, id))),
                new XElement(XmlBuoys, buoys.Keys.Select(id => new XElement(XmlId, id))));
        }

        /// <summary>
        /// Builds the group's devices and buoys from the stored config and opens the devices. An id
        /// the config has no entry for is logged and skipped.
        /// </summary>
        public void Deserialize(XElement groupRoot, Dictionary<Guid, XElement> buoyElements, Dictionary<Guid, XElement> radioElements)
        {
            Id = new Guid(groupRoot.Element(XmlId).Value);

            foreach (var radioId in ReadIds(groupRoot.Element(XmlRadios)))
            {
                if (!radioElements.TryGetValue(radioId, out var radioRoot))
                {
                    PerioLogger.Log(nameof(Group) + "-" + nameof(Deserialize), $"Device {radioId} of group {Settings.Name} is not in the config");
                    continue;
                }
                var radio = PerioFactory.RadioFactory.Produce(radioId, Id, perioManager, aisManager, radioRoot);
                if (radio == null || !radios.TryAdd(radio.Id, radio))
                    continue;
                radio.Open();
            }

            foreach (var buoyId in ReadIds(groupRoot.Element(XmlBuoys)))
            {
                if (!buoyElements.TryGetValue(buoyId, out var buoyRoot))
                {
                    PerioLogger.Log(nameof(Group) + "-" + nameof(Deserialize), $"Buoy {buoyId} of group {Settings.Name} is not in the config");
                    continue;
                }
                var buoy = PerioFactory.BuoyFactory.Produce(buoyId, Id, perioManager, buoyRoot);
                if (buoy != null)
                    buoys.TryAdd(buoy.Id, buoy);
            }
        }

        private static IEnumerable<Guid> ReadIds(XElement idsRoot)
        {
            if (idsRoot == null)
                return Enumerable.Empty<Guid>();
            return idsRoot.Elements(XmlId).Select(id => new Guid(id.Value));
        }

        /// <summary>
        /// Stops the worker and closes the devices still in the group.
        /// </summary>
        public void Dispose()
        {
            Utility.KillTask(worker, workerCancelSource, actionSignal);
            foreach (var radio in radios.Values)
                radio.Close();
        }
    }
}
