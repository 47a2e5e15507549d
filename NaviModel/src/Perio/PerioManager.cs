/*
 * Owns the Perio groups, keyed by id in a concurrent dictionary, and turns UI requests into work
 * on them. Groups are created and restored directly here. Edits to buoys, radios and slot
 * settings, and group deletion, are built as actions by PerioFactory and handed to the target
 * group with AddAction; deletion finishes later through the GroupDeleted callback. Limits are
 * checked before an action is made: at least one group, 200 radios per group and automatic-group
 * capacity. The licence buoy limit is checked on imports and by a background checker task started
 * in the constructor. Dispose stops that task and disposes the AIS manager, the simulator and
 * every group.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Channel_Information;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information;
using NaviModel.Perio.Group_Information.Actions;
using NaviModel.Perio.Importer_Information;
using NaviModel.Perio.Logging;
using NaviModel.Perio.Network_communication.Simulator;
using NaviModel.Perio.Radio_Information;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Utils.AIS;
using System.IO;
using NaviModel.Perio.UI_Objects;
using System.Windows.Forms;

namespace NaviModel.Perio
{
	internal class PerioManager : IDisposable
	{
		/// <summary>
		/// DeleteGroup refuses to delete when the dictionary holds exactly this many groups.
		/// </summary>
		private const int MinAllowedGroups = 1;
		/// <summary>
		/// Per-group radio cap checked in AddRadio; with 200 existing the add is refused, so a
		/// group can reach exactly 200.
		/// </summary>
		private const int MAX_NUMBER_OF_DEVICES = 200;

		/// <summary>
		/// Keyed by each Group's own Id and read both by UI-driven calls and by the licence checker
		/// thread. Methods that index it with an unknown id throw KeyNotFoundException.
		/// </summary>
		private readonly ConcurrentDictionary<Guid, Group> groups = new ConcurrentDictionary<Guid, Group>();

		private readonly ClusterManager clusterManager;
		private readonly AISManager aisManager;
		private readonly UI_Objects.UIPerio uiPerio;

		/// <summary>
		/// Static, so one value is shared by every instance; it is set by s_onDebugFlag and
		/// persisted by Serialize.
		/// </summary>
		public static LoggingState DebugLoggingState;

		/// <summary>
		/// The numeric values 0 to 3 are what s_onDebugFlag accepts; the FriendlyName text is
		/// logged when the state changes.
		/// </summary>
		public enum LoggingState
		{
			[Alvetro.Utils.Extensions.FriendlyName("Not Logging")] NotLogging = 0,

			[Alvetro.Utils.Extensions.FriendlyName("Logging To File")] LoggingToFile = 1,

			[Alvetro.Utils.Extensions.FriendlyName("Logging To File And Console")]
			LoggingToFileAndConsole = 2,
			[Alvetro.Utils.Extensions.FriendlyName("Logging All")] LoggingAll = 3
		};

		private CancellationTokenSource licenseCheckerCancelSource;
		private Task licenseChecker;
		/// <summary>
		/// Lets KillTask wake the checker from its 60-second wait instead of waiting out the
		/// interval.
		/// </summary>
		private readonly AutoResetEvent licenseCheckerSignal = new AutoResetEvent(false);

        /// <summary>
        /// The checker starts as soon as the manager is built, before any group is added, so its
        /// first pass counts zero buoys.
        /// </summary>
        public PerioManager(UI_Objects.UIPerio uiPerio, ClusterManager clusterManager)
		{
			this.uiPerio = uiPerio;
			this.clusterManager = clusterManager;

			// AISManager receives this manager as a back reference; the same AISManager is also
			// passed to the group and action factories below.
			aisManager = new AISManager(this);

			StartLicenseChecker();
        }

        private void StartLicenseChecker()
        {
			licenseCheckerCancelSource = new CancellationTokenSource();
			// The token only prevents the task from starting if it is cancelled first; once the
			// task runs, the loop itself polls IsCancellationRequested.
			licenseChecker = Task.Run(LicenseCheckerWork, licenseCheckerCancelSource.Token);
        }

        public bool BuoyWithAISIdExists(int buoyAISId)
        {
	        // Any stops at the first group that reports the AIS id.
	        return groups.Values.Any(group => group.BuoyWithAISIdExists(buoyAISId));
        }

        /// <summary>
        /// Returns the id from the first group that knows the AIS id, or null when no group does,
        /// which includes an empty dictionary.
        /// </summary>
        public Guid? GetBuoyIdWithBuoyAISId(int buoyAISId)
        {
	        Guid? result = null;

	        foreach (var group in groups.Values)
	        {
		        result = group.GetBuoyIdWithBuoyAISId(buoyAISId);
		        if (result.HasValue)
			        return result;
	        }

	        return result;
        }

        public List<IBuoy> GetBuoysFromGroup(Guid groupId)
        {
	        var group = groups[groupId];
	        return group.GetBuoys();
        }

        public List<IBuoy> GetBuoysWithId(Guid groupId, List<Guid> buoyIds)
        {
	        var group = groups[groupId];
	        return group.GetBuoysWithId(buoyIds);
        }

        public List<IRadio> GetRadios()
        {
	        var radios = new List<IRadio>();

	        foreach (var group in groups.Values)
	        {
		        var rads = group.GetRadios();
		        radios.AddRange(rads);
	        }

	        return radios;
        }

        public Group GetGroupWithId(Guid groupId)
        {
	        var group = groups[groupId];
	        return group;
        }

        /// <summary>
        /// Any short-circuits, so the report is offered to groups in turn and stops at the first
        /// that returns true; later groups never see it.
        /// </summary>
        public bool BuoyReceived(AISReport report)
        {
	        return groups.Values.Any(group => group.BuoyReceived(report));
        }

        public List<Group> GetGroups()
        {
	        return groups.Values.ToList();
        }

        public void DrawGL(CaltaTec.GLParameters Glp)
        {
	        aisManager.DrawGL(Glp);
        }

        /// <summary>
        /// Only the static logging state is persisted, with NotLogging passed as the default.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
	        ser.SerializeEnum(ref DebugLoggingState, "LoggingState", LoggingState.NotLogging);
        }

        /// <summary>
        /// Returns a count: the buoys summed over all groups, or 0 with no groups.
        /// </summary>
        public int GetAllBuoys()
        {
	        return groups.Values.Sum(
		        group => group.GetBuoys().Count);
        }

        /// <summary>
        /// Shows its own warning for each failure and returns false, so callers only need to stop.
        /// The extension comparison is exact and case-sensitive, so "list.CSV" is rejected just
        /// like "list.txt".
        /// </summary>
        private bool IsValidImportFile(string importPath)
        {
	        var exists = EFile.Exists(importPath);
	        if (exists == null)
	        {
		        EUtil.ShowMessageBox(
			        "Selected file could not be found.",
			        "Import file could not be found",
			        "OK",
			        MessageIcon.Warning);
		        return false;
	        }

	        if (!Path.HasExtension(importPath))
	        {
		        EUtil.ShowMessageBox(
			        "Selected file is wrong format. Only .csv files can be imported.",
			        "Import file wrong format",
			        "OK",
			        MessageIcon.Warning);
		        return false;
	        }

	        var extension = Path.GetExtension(importPath);
	        if (extension != ".csv")
	        {
		        EUtil.ShowMessageBox(
			        "Selected file is wrong format. Only .csv files can be imported.",
			        "Import file wrong format",
			        "OK",
			        MessageIcon.Warning);
		        return false;
            }

	        return true;
        }

        /// <summary>
        /// Returns true to block an import. Manual groups are never blocked; groups in any other
        /// mode are blocked, with a warning, when they already hold buoys.
        /// </summary>
        private bool GroupContainBuoys(Guid groupId)
        {
	        if (groups[groupId].Settings.Mode == GroupMode.Manual)
		        return false;

	        if (groups[groupId].AnyBuoys())
	        {
		        EUtil.ShowMessageBox(
			        "Cannot import buoys on a group that already has buoys on it. Buoys can only be imported on an empty group.",
			        "Illegal import",
			        "OK",
			        MessageIcon.Warning);
		        return true;
	        }

	        return false;
        }

        /// <summary>
        /// Delegate type used to run a lambda on the main form's thread through Invoke or
        /// BeginInvoke.
        /// </summary>
        private delegate void UIMutationMethod();

        /// <summary>
        /// Background loop that re-checks the licence every 60 seconds until cancelled. Off the UI
        /// thread, an exceeded limit posts this whole method to the main form with BeginInvoke, and
        /// the background loop carries on waiting. The posted call runs on the UI thread where, if
        /// the limit is still exceeded, it shows the warning and leaves through break. The warning
        /// can therefore repeat about once a minute while the count stays over the limit.
        /// </summary>
        private void LicenseCheckerWork()
        {
	        while (!licenseCheckerCancelSource.IsCancellationRequested)
	        {
		        var buoyCount = GetAllBuoys();
		        // The comparison is strict: with a Lite licence allowing 10, 10 buoys pass and 11
		        // trigger the warning. A licence of type Error makes this call throw, which ends
		        // the task.
		        if (Utility.BuoyLimitExceeded(buoyCount, out var licenseInfo))
		        {
			        if (GlobalSingleton.MF_InvokeRequired)
			        {
				        GlobalSingleton.MF.BeginInvoke(new UIMutationMethod(() =>
				        {
							LicenseCheckerWork();
				        }));
			        }
			        else
			        {
				        EUtil.ShowMessageBox(
					        $"Perio has detected that more buoys than the licence allows has been created.\n\n" +
					        $"Licence type:             {licenseInfo.Type}\n" +
					        $"Buoys in Perio:           {buoyCount}\n" +
					        $"Buoys allowed by licence: {licenseInfo.BuoysAllowed}\n\n" +
					        $"No more buoys can be created. Delete buoys to proceed.",
					        "Buoy limit exceeded",
					        "OK",
					        MessageIcon.Warning);

				        break;
			        }
		        }

		        // Returns after 60 s or as soon as KillTask sets the signal, whichever comes
		        // first.
		        licenseCheckerSignal.WaitOne(60 * 1000);
	        }
        }

        /// <summary>
        /// Convenience overload; the result is whatever ClusterManager.RegisterConfigChanges
        /// reports for the one-element list.
        /// </summary>
        public bool RegisterChange(ClusterChangeObject change)
        {
	        var changes = new List<ClusterChangeObject> { change };
	        return RegisterChange(changes);
        }

        public bool RegisterChange(List<ClusterChangeObject> changes)
        {
            var success = clusterManager.RegisterConfigChanges(changes);
            return success;
        }

        /// <summary>
        /// The group goes into the dictionary before the UI and cluster see it. A duplicate id
        /// stops the method after the log, so neither the UI nor the cluster learns of that group.
        /// </summary>
        public void AddGroup(GroupSettings groupSettings)
        {
            var group = PerioFactory.GroupFactory.Produce(groupSettings, this, aisManager);

            var success = groups.TryAdd(group.Id, group);
	        if (!success)
	        {
		        GlobalSingleton.LogError("[Perio] Failed to add group.");
		        return;
	        }

	        uiPerio.AddGroup(group);

	        // Registers the new group with the cluster manager; the bool result is ignored here.
	        var addGroupChange = ClusterChangeObject.Produce_AddOrUpdate(group);
            RegisterChange(addGroupChange);
        }

        /// <summary>
        /// Only hands a delete action to the group. The group stays in the dictionary until the
        /// action calls GroupDeleted, and the UI delete callbacks for its buoys and radios are
        /// passed along with it.
        /// </summary>
        public void DeleteGroup(Guid groupId)
        {
	        // With MinAllowedGroups at 1, deleting the last group is refused, and the message
	        // reads "...requires 1 active group to exist at all times.".
	        if (groups.Count == MinAllowedGroups)
	        {
		        const string logMessage = "Could not remove group, as Perio requires {0} active {1} to exist at all times";
		        PerioLogger.Log(nameof(PerioManager) + "-" + nameof(DeleteGroup), string.Format(logMessage, MinAllowedGroups, "group"));
                EUtil.ShowMessageBox(string.Format(logMessage, MinAllowedGroups, "group") + ".", "Group not deleted", "OK", MessageIcon.Warning);
                return;
	        }

	        var group = groups[groupId];
	        var groupAction = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceDeleteGroup(groupId, group.Settings.Name,
					uiPerio.DeleteBuoy, uiPerio.DeleteRadio, GroupDeleted);

	        group.AddAction(groupAction);
        }

        /// <summary>
        /// Callback from the delete action: removes the group from the dictionary, disposes it,
        /// then drops it from the UI, in that order.
        /// </summary>
        public void GroupDeleted(Guid groupId)
        {
	        groups.TryRemove(groupId, out var group);
	        group.Dispose();
			uiPerio.DeleteGroup(groupId);
        }

        /// <summary>
        /// Settings are not changed here; the new slot settings travel inside an action given to
        /// the group.
        /// </summary>
        public void UpdateGroupSlotSettings(Guid groupId, SlotSettings newSettings)
        {
	        var group = groups[groupId];
	        var action = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceUpdateSlotSettings(group.Settings.Name, newSettings);

	        group.AddAction(action);
        }

        public void AddRadio(Guid groupId, RadioSettings radioSettings)
        {
	        PerioLogger.Log(nameof(PerioManager) + "-" + nameof(AddRadio), "Starting to create add device action");

	        var group = groups[groupId];
	        // With 199 radios the add goes ahead, bringing the group to 200; with 200 it is
	        // refused with a warning and no action is made.
	        if (group.GetRadios().Count >= MAX_NUMBER_OF_DEVICES)
	        {
		        var message = $"Perio allows a max of {MAX_NUMBER_OF_DEVICES} AIS devices per group. AIS device was not created.";
		        EUtil.ShowMessageBox(message, "Too many AIS devices on group", "OK", MessageIcon.Warning);
		        return;
	        }

	        // uiPerio.AddRadio is passed as a callback, so the view is updated through the action
	        // rather than here.
	        var action = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceAddRadio(group.Id, group.Settings.Name, this, radioSettings, aisManager, uiPerio.AddRadio);

	        PerioLogger.Log(nameof(PerioManager) + "-" + nameof(AddRadio),
		        $"Add device action with id: {action.Id} created for group: {action.GroupName}");

	        group.AddAction(action);
        }

		/// <summary>
		/// Counterpart of AddRadio with no limit check; the action receives uiPerio.DeleteRadio to
		/// update the view.
		/// </summary>
		public void DeleteRadio(Guid radioId, Guid groupId)
		{
			PerioLogger.Log(nameof(PerioManager) + "-" + nameof(DeleteRadio), "Starting to create delete device action");

			var group = groups[groupId];
			var groupAction = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceDeleteRadio(group.Id, radioId, group.Settings.Name, uiPerio.DeleteRadio);

			PerioLogger.Log(nameof(PerioManager) + "-" + nameof(DeleteRadio), 
				$"Delete device action with id: {groupAction.Id} created for group: {groupAction.GroupName}");

			group.AddAction(groupAction);
		}

		public void AddBuoy(Guid groupId, BuoySettings buoySettings)
        {
	        PerioLogger.Log(nameof(PerioManager) + "-" + nameof(AddBuoy), "Starting to create add buoy action");

	        var group = groups[groupId];
	        // Only automatic groups are capped, by SlotSettings.NumberOfBuoys. With 8 slots and 8
	        // buoys, for example, the ninth buoy is refused. Manual groups are not capped here,
	        // and this method makes no licence check.
	        if (group.Settings.Mode == GroupMode.Automatic && group.GetBuoys().Count >= group.Settings.SlotSettings.NumberOfBuoys)
	        {
		        EUtil.ShowMessageBox(
			        $"The automatic group [{group.Settings.Name}] has reached its maximum capacity of {group.Settings.SlotSettings.NumberOfBuoys} buoys. " +
					$"Update the slot settings on this group to increase the number of buoys it can take.\n\n" +
					$"Buoy was not added.",
			        "Buoy capacity reached",
			        "OK",
			        MessageIcon.Warning);
		        return;
	        }

	        var groupAction = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceAddBuoy(group.Id, group.Settings.Name, buoySettings, uiPerio.AddBuoy);

	        PerioLogger.Log(nameof(PerioManager) + "-" + nameof(AddBuoy), 
				$"Add buoy action with id: {groupAction.Id} created for group: {groupAction.GroupName}");

            group.AddAction(groupAction);
        }

        public void DeleteBuoy(Guid buoyId, Guid groupId)
        {
	        PerioLogger.Log(nameof(PerioManager) + "-" + nameof(DeleteBuoy), "Starting to create delete buoy action");

	        var group = groups[groupId];
	        var groupAction = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceDeleteBuoy(groupId, buoyId, group.Settings.Name, uiPerio.DeleteBuoy);

	        PerioLogger.Log(nameof(PerioManager) + "-" + nameof(DeleteBuoy),
				$"Delete buoy action with id: {groupAction.Id} created for group: {groupAction.GroupName}");

	        group.AddAction(groupAction);
        }

        public void EditBuoy(Guid buoyId, Guid groupId, BuoySettings newSettings)
        {
            var group = groups[groupId];
            //trigger the group to edit a buoy
            var groupAction = PerioFactory.ActionFactory.GroupActionFactory
                .ProduceEditBuoy(buoyId, group.Settings.Name, true, newSettings);
            group.AddAction(groupAction);
        }

        /// <summary>
        /// Activate and deactivate are both handed to the group as actions; only the activate
        /// factory receives the group id.
        /// </summary>
        public void ActivateBuoy(Guid buoyId, Guid groupId)
        {
	        var group = groups[groupId];

	        var groupAction = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceActivateBuoy(groupId, buoyId, group.Settings.Name);

	        group.AddAction(groupAction);
        }

        public void DeactivateBuoy(Guid buoyId, Guid groupId)
        {
	        var group = groups[groupId];

	        var groupAction = PerioFactory.ActionFactory.GroupActionFactory
				.ProduceDeactivateBuoy(buoyId, group.Settings.Name);

	        group.AddAction(groupAction);
        }

        /// <summary>
        /// The checks run in order: a non-manual group that already has buoys blocks the import
        /// before the file is examined, then the path must exist and end in .csv. Parsing runs
        /// asynchronously and reports back through BuoysImported.
        /// </summary>
        public void ImportBuoys(Guid groupId, string importPath, BuoyType buoyType)
        {
	        if (GroupContainBuoys(groupId))
		        return;

	        if (!IsValidImportFile(importPath))
		        return;

	        var importer = new PerioCSVImporter(groups[groupId].Settings.Mode);
	        importer.ProcessAsync(groupId, importPath, buoyType, BuoysImported);
        }

        /// <summary>
        /// The licence check covers the existing buoys in all groups plus the imported ones. With a
        /// Lite limit of 10, 8 existing plus 3 imported gives 11 and rejects the whole file, while
        /// 8 plus 2 is allowed. On rejection off the UI thread, the whole method is rerun
        /// synchronously on the main form so that the message box appears there.
        /// </summary>
        public void BuoysImported(Guid groupId, List<BuoySettings> importedBuoys)
        {
	        var totalBuoys = GetAllBuoys() + importedBuoys.Count;
	        if (Utility.BuoyLimitExceeded(totalBuoys, out var licenseInfo))
	        {
		        if (GlobalSingleton.MF_InvokeRequired)
		        {
			        GlobalSingleton.MF.Invoke(new UIMutationMethod(() =>
			        {
						BuoysImported(groupId, importedBuoys);
			        }));
		        }
		        else
		        {
					EUtil.ShowMessageBox(
						$"Cannot import buoys as the buoy limit allowed by your licence would be exceeded.\n\n" +
						$"Licence type:             {licenseInfo.Type}\n" +
						$"Buoys to import:          {totalBuoys}\n" +
						$"Buoys allowed by licence: {licenseInfo.BuoysAllowed}\n\n" +
						$"No buoys were imported. Reduce the amount of buoys in the import file and try again.",
						"Buoy limit exceeded",
						"OK",
						MessageIcon.Warning);
				}

		        return;
	        }

	        // Each buoy goes through AddBuoy, so automatic-group capacity is still checked one
	        // buoy at a time.
	        foreach (var buoySettings in importedBuoys)
	        {
		        AddBuoy(groupId, buoySettings);
	        }
        }

        public void AddBuoyUI(Guid groupId, IBuoy buoy)
        {
            uiPerio.AddBuoy(groupId, buoy);
        }

        /// <summary>
        /// Rebuilds groups from a stored config and returns false only for a null config. Unlike
        /// AddGroup, it registers no cluster change. Each group's buoys and radios are pushed to
        /// the UI through callbacks after the group itself is added.
        /// </summary>
        public bool BecomeActive(PerioConfig config)
        {
            if (config == null)
	            return false;

            foreach (var groupKVP in config.groups)
            {
	            var groupId = groupKVP.Key;
	            var groupElement = groupKVP.Value;

	            var group = PerioFactory.GroupFactory.Produce(this, aisManager, groupElement, config.buoys, config.radios);
	            // Passes the config key and the produced group's Id to the id check.
	            PerioExceptionThrower.ThrowIfIdDiffers_Debug(nameof(Group), groupId, group.Id);

	            groups.TryAdd(group.Id, group);
	            uiPerio.AddGroup(group);
	            group.AddBuoysToUI(uiPerio.AddBuoy);
	            group.AddRadiosToUI(uiPerio.AddRadio);
            }

            return true;
        }

        /// <summary>
        /// Shutdown order: the AIS manager, the licence checker (KillTask waits up to about 2 s),
        /// the static simulator, then each group. Any exception is swallowed, which also skips
        /// every step after the one that threw.
        /// </summary>
        public void Dispose()
        {
	        try
	        {
		        // On application close, the owned threads needs closing
		        aisManager.Dispose();
		        Utility.KillTask(licenseChecker, licenseCheckerCancelSource, licenseCheckerSignal);

                PerioAISSimulator.Dispose();

                foreach (var group in groups.Values)
	                group.Dispose();
	        }
	        catch (Exception)
	        {
	        }
        }

        /// <summary>
        /// Console handler for the logging level. It acts only on a single parameter that parses as
        /// an int no higher than the highest LoggingState value. For example, "2" selects
        /// LoggingToFileAndConsole, while "4" is ignored silently.
        /// </summary>
        public static void s_onDebugFlag(ENMSelectable.logWindowParams parameters)
		{
			if (parameters.Length == 1)
			{
				if (int.TryParse(parameters.val, out int iret))
				{
					// GetValues has 4 entries, so the highest accepted value is 3.
					if (iret > Enum.GetValues(typeof(LoggingState)).Length - 1)
						return; // Breach of enum span

					DebugLoggingState = (LoggingState)iret;
					GlobalSingleton.LogMessage("Logging state set to: " + ((LoggingState) iret).FriendlyName());
				}
			}
        }
    }
}
