/*
 * Connects the application to a remote vessel backend over gRPC and mirrors that vessel's
 * instruments as editable remote properties. Once the first UI timer tick calls
 * InitializeConnection, a background thread polls a heartbeat every heartBeatTimeout milliseconds.
 * On each successful poll it either rebuilds the property dialog, when the instrument set changed
 * or the link just came back, or pulls only changed values by revision. User edits flow back
 * through sendNewValueToRemote as commands or settings. The same client also serves SQL queries,
 * log rows, timeline strips for the touchpad widget, and mission upload and control messages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Armada;
using ArmadaProtocol;
using static ArmadaProtocol.ArmadaBackend;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using Grpc.Core;
using NaviModel.AutoEDockForm;
using NaviModel.MissionPlan;
using NaviModel.Touchpad;
using Newtonsoft.Json;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
	/// <summary>
	/// Besides the tree node and property owner roles, the class serves the sensor-availability
	/// strips, the log widget and mission control. All of these use the single backendClient
	/// created in InitializeConnection.
	/// </summary>
	public class ArmadaOnlineConnection : ENMSelectable, IProjectPropertyOwner, SensorAvailabilityWidget.Host, LogWidget.Host, IMissionControlCoordinator
	{
		/// <summary>
		/// Cursor for the heartbeat log poll: only rows with a LogId above this value are
		/// requested. It is reset to 0 whenever the link is regained.
		/// </summary>
		int lastLogID;
		private Armada.ArmadaClient backendClient;
		private Channel channel;
		private Dialog dialog;
		public string target;
		private int heartbeat = 0;
		private bool connected = false;
		DateTime lastLog = DateTime.UtcNow;

		/// <summary>
		/// Holds the last batch returned by GetNewLogEntries(int); it is replaced on every poll
		/// that has getLog set.
		/// </summary>
		List<List<string>> newLogRows = new List<List<string>>();
		/// <summary>
		/// Rolling window of log rows shown in the info window. It is prefilled with logQMaxSize
		/// blank six-field rows, and each enqueue is paired with a dequeue, so its length stays at
		/// logQMaxSize.
		/// </summary>
		Queue<List<string>> logQ = new Queue<List<string>>();

		int logQMaxSize = 20;
		/// <summary>
		/// Instrument name to location, as last received from the full instrument list. Its key set
		/// decides which instruments get dialog entries, strips and change polls.
		/// </summary>
		Dictionary<string, string> instrumentAndLocations = new Dictionary<string, string>();
		/// <summary>
		/// Last revision seen per instrument; -1 means nothing received yet, so the next change
		/// poll asks from revision 0.
		/// </summary>
		private Dictionary<string, long> instrumentAndRevision = new Dictionary<string, long>();
		/// <summary>
		/// Reference to the open control window view. It is serialized with the project and cleared
		/// when the view closes.
		/// </summary>
		readonly NMReference<AutoFormViewNode> _autoFormViewNode = new NMReference<AutoFormViewNode>();

		/// <summary>
		/// Time between server requests [ms].
		/// </summary>
		int heartBeatTimeout = 1000;
		
		protected Thread heartBeatThread;
		private bool initialized = false;
		string heartBeatStatus = string.Empty;
		string heartBeatMessage = string.Empty;
		private eResponseStatus oldStatus = default;
		/// <summary>
		/// Passed to gRPC as the channel's maximum reconnect backoff in milliseconds.
		/// </summary>
		private int maxReconnectionBackoff = 5000;
		/// <summary>
		/// Property count after the previous updateDialog, used to sort only when entries were
		/// added.
		/// </summary>
		private int oldPropertiesCount;
		/// <summary>
		/// Toggled from the dynamic grid by field name; when false the heartbeat loop skips log
		/// polling entirely.
		/// </summary>
		private bool getLog = false;

		VehicleMissionSettings _settings = new VehicleMissionSettings();

		/// <summary>
		/// Adds a connection to a remote vessel.
		/// </summary>
		public static void s_onArmada()
		{
			// Defaults to the loopback address on port 50052. A null result, as from a cancelled
			// prompt, adds nothing.
			string ip = EUtil.GetUserString("Enter IP:port for connection", "Armada Connection", IPAddress.Loopback.ToString() + ":50052");
			if (ip != null)
			{
				// Only the target is stored here. The channel is opened later, when OnTimer first
				// runs on this node.
				var con = new ArmadaOnlineConnection();
				con.target = ip;
				con.addToProject();
				// The mission manager gets this connection as its coordinator, so both nodes are
				// added together.
				var missionManager = new ArmadaMissionManager(con);
				missionManager.addToProject();
			}
		}

		public static void s_onTimeOut(ENMSelectable.logWindowParams v)
		{
			// Acts on the first connection the data model returns, even if several exist.
			var sel = GlobalSingleton.DataModel.getSelectable<ArmadaOnlineConnection>();
			if (sel == null)
			{
				GlobalSingleton.LogMessage("No Armada connection");
				return;
			}

			var values = v.asArray();

			// Exactly one argument is accepted, for example "30" sets a 30 second UI timeout.
			if (values.Length != 1)
			{
				GlobalSingleton.LogMessage("No argument");
				return;
			}

			// The dialog exists only after the first successful heartbeat has built it.
			var dialog = sel.dialog;

			if (dialog == null )
			{
				GlobalSingleton.LogMessage("No properties");
				return;
			}

			double x = 0.0;
			// If the argument does not parse as a number, the timeout is left unchanged and
			// nothing is logged.
			if (EUtil.Parse(values[0], ref x))
			{
				dialog.timeout_sec = x;
				GlobalSingleton.LogMessage("Armada UI timeout = " + dialog.timeout_sec.ToString());
			}
		}

		#region Serialization
		public override void addToProject()
		{
			// The node is placed under the online manager and then selected, so it shows at once
			// in the tree.
			var selectables = GlobalSingleton.DataModel.GetOnlineManager();
			
			selectables.AddChild(this);
			
			Select(this);
		}
		#endregion Serialization

		/// <summary>
		/// Initiates Navikernel-Armada connection and starts heartbeat thread.
		/// </summary>
		public void InitializeConnection()
		{
			// Credentials are insecure, and compression is set to high for all calls on this
			// channel.
			channel = new Channel(target, ChannelCredentials.Insecure,
				new List<ChannelOption>()
				{
					new ChannelOption("grpc.max_reconnect_backoff_ms", maxReconnectionBackoff),
					new ChannelOption("grpc.default_compression_level", (int)CompressionLevel.High)
				});
			var client = new ArmadaBackend.ArmadaBackendClient(channel);
			backendClient = new Armada.ArmadaClient(client);
			// Prefill keeps every queued row six fields long, so getInfo can index row[5]. Blank
			// level fields make these rows invisible there.
			for (int i = 0; i < logQMaxSize; i++)
			{
				logQ.Enqueue(new List<string> { "", "", "", "", "", "" });
			}
			// The loop runs until the thread is aborted in OnRemoved; the thread marks itself as
			// background on start.
			heartBeatThread = new Thread(() => Thread_heartBeating()) { Name = "Heart Beat Thread (no db)" };
			heartBeatThread.Start();
			// Set after the thread starts, so OnTimer does not call this method a second time.
			initialized = true;
		}

		public override void OnRemoved(RemoveEvents mode)
		{
			// Shutdown is not awaited; the heartbeat thread is aborted right after.
			channel?.ShutdownAsync();
			heartBeatThread?.Abort();
			base.OnRemoved(mode);
		}

		private void Thread_heartBeating()
		{
			Thread.CurrentThread.IsBackground = true;
			while (true) {
				heartbeat++;
				var start = HiPerfTimer.GetTime_ms();
				// Round-trip time of this blocking call is published as live data under "Backend
				// ping".
				var status = backendClient.GetHeartbeat(string.Empty);
				var end = HiPerfTimer.GetTime_ms();
				GlobalSingleton.LiveDataHandler.AddData(this, end - start, "Backend ping", "Performance");

				// ResponseUndefined is the only status treated as lost link. Any other status,
				// including errors, counts as connected.
				if (status.Status == eResponseStatus.ResponseUndefined)
				{
					heartBeatStatus = $"No Heartbeat.";
					// Properties are marked disconnected only on the transition from connected,
					// not on every failed beat.
					if(connected)
					{
						invalidateProperties();	
					}
					connected = false;
					backendClient.lastCommunication = DateTime.UtcNow; // When connection is lost, start counting the delay for log. 
				}
				else
				{
					// On the first beat after a loss, the whole dialog is refreshed before values
					// are polled incrementally.
					if (!connected)
					{
						lastLogID = 0;
						// Wait blocks this thread, so no second refresh can start before the first
						// is done.
						updateDialogProperties().Wait();
						connected = true;
					}
					else
					{
						var res2 = backendClient.GetOnlineInstrList();
						// get status and check if the number of instruments changed
						Dictionary<string, string> currentInstrumentsAndLocations = new Dictionary<string, string>();
						foreach (var instrLoc in res2.InstrumentAndLocation)
						{
							currentInstrumentsAndLocations[instrLoc.Instrument] = instrLoc.Location;
						}

						// Except compares name and location pairs, so a moved instrument triggers
						// a rebuild as well as an added or removed one. For example, {GPS: Bow}
						// against a stored {GPS: Stern} has equal counts but one differing pair.
						if (currentInstrumentsAndLocations.Count != instrumentAndLocations.Count ||
						    currentInstrumentsAndLocations.Except(instrumentAndLocations).Any())
						{
							updateDialogProperties().Wait();
						}
						else
						{
							updateChangedProperties().Wait();
						}
					}

					// The backend's timestamp is in Unix milliseconds and is shown as UTC with a
					// trailing Z.
					heartBeatStatus = (status.Status + " at " + DateTimeOffset.FromUnixTimeMilliseconds(status.When).UtcDateTime.ToString() + "Z");
					if (status.Status == eResponseStatus.ResponseOk)
					{
						heartBeatMessage = "OK";
					}
					else
					{
						heartBeatMessage = status.Message;
					}

					if (getLog)
					{
						// The query returns at most 5 rows with LogId above lastLogID, newest
						// first. The cursor is therefore set from the highest ID in that batch.
						newLogRows = GetNewLogEntries(lastLogID);

						if (newLogRows.Count != 0) //There is new Log to write
						{
							// A row whose first field is not an integer counts as ID 0.
							lastLogID = newLogRows.Max(r => int.TryParse(r.First(), out var id) ? id : 0);
							// Each row enters at the tail and pushes the oldest row out, keeping
							// the window at logQMaxSize.
							foreach (List<string> row in newLogRows)
							{
								logQ.Enqueue(row);
								logQ.Dequeue(); //FIFO in action
							}
						}
					}
				}

				oldStatus = status.Status;
				Thread.Sleep(heartBeatTimeout);
				
			}
		}

		/// <summary>
		/// Marks every remote property disconnected; null entries in the list are skipped.
		/// </summary>
		private void invalidateProperties()
		{
			if (dialog != null)
			{
				foreach (var e in dialog.properties)
				{
					e?.setConnected(false);
				}
			}
		}

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			// The order of these items must match the index checks in OnContextMenuCommand.
			items.Add("USV Instruments");
			items.Add("Execute SQL Statement");
			if (DataModel.IsTestVersion())
			{
				items.Add("Dump remote properties to json");
			}
		}

		public override int OnContextMenuCommand(int nIndex)
		{
			// The base consumes its own items and returns the remaining index. Each nIndex--
			// compares and then decrements, so 0 opens the instrument window, 1 runs SQL, and 2
			// dumps properties only in a test version.
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0)
			{
				onControlWindow();
			}
			if (nIndex-- == 0)
			{
				onExecuteSQLStatement();
			}
			if (DataModel.IsTestVersion())
			{
				if (nIndex-- == 0)
				{
					onDumpRemotePropertiesToJson();
				}
			}
			// The leftover index goes back to any further handler.
			return nIndex;
		}

		private void onDumpRemotePropertiesToJson()
		{
			try
			{
				var settings = new JsonSerializerSettings()
				{
					TypeNameHandling = TypeNameHandling.Auto
				};
				// TypeNameHandling.Auto writes type names where a value's runtime type differs
				// from its declared type, so the polymorphic property list keeps its concrete
				// types.
				var propertiesJson = JsonConvert.SerializeObject(dialog, Formatting.Indented, settings);

				// The output goes to a fixed file in a temp folder, which is overwritten each
				// time. Failures such as a missing folder are logged, not thrown.
				File.WriteAllText(@"c:\temp\properties.txt", propertiesJson);
			}

			catch (Exception e)
			{
				GlobalSingleton.LogError("fgbk3 " + e.Message);
			}
		}

		private void onControlWindow()
		{
			try
			{
				if (dialog != null)
				{
					// A single view is reused while it is open; the OnClosed handler clears the
					// reference so the next call creates a fresh one.
					if (_autoFormViewNode.Target == null)
					{
						_autoFormViewNode.Target = new AutoFormViewNode
						{
							EModel =
							{
								Name = dialog.name
							}
						};

						GlobalSingleton.DataModel.GetViews().AddChild(_autoFormViewNode.Target);
						_autoFormViewNode.Target.SetHost(this);
						_autoFormViewNode.Target.OnClosed += (sender, args) => _autoFormViewNode.Target = null;
					}
					// The dialog is rebound on every call, so an existing view shows the current
					// property set.
					_autoFormViewNode.Target?.SetDialog(dialog);
					
				}
				else
				{
					EMessageBox.ShowError("No connection to backend.", "USV Instruments");
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine("Debug: " + e.Message);
			}
		}

		private void onExecuteSQLStatement()
		{
			string sqlStatement = EUtil.GetUserString("Enter SQL Statement", "Execute SQL Statement", "SELECT * FROM Subsystem", "hjkfsd");
			// A cancelled or blank prompt sends nothing to the backend.
			if (string.IsNullOrEmpty(sqlStatement))
			{
				return;
			}
			var res = GetSQLResult(sqlStatement);
			foreach (var line in res)
			{
				GlobalSingleton.LogMessage(line);
			}
		}

		/// <summary>
		/// Unlike the log queries, every returned row is kept. The rows are turned into text lines
		/// by EUtil.formatTable.
		/// </summary>
		public List<string> GetSQLResult(string s)
		{
			var rows = new List<List<string>>();
			var rawResult = backendClient.ExecuteSQLStatement(s);
			foreach (var row in rawResult.Rows)
			{
				List<string> r = new List<string>();
				foreach (var field in row.Field)
				{
					r.Add(field);
				}
				rows.Add(r);
			}

			var res = EUtil.formatTable(rows);
			return res;
		}
		
		Dictionary<int, string> LogWidget.Host.GetNewLogEntries(bool fetchErrors, bool fetchWarnings, bool fetchInfos, bool fetchEvents, int lastID)
		{
			var vals = new Dictionary<int, string>();
			int fetchMax = 50;
			List<string> logLevels = new List<string>();
			// Each flag adds its quoted levels, for example errors and warnings give "Level IN
			// ('ERROR','FATAL','WARN')". With every flag false the list is empty and the clause
			// reads "Level IN ()".
			if (fetchErrors)
			{
				logLevels.Add("'ERROR'");
				logLevels.Add("'FATAL'");
			}
			if (fetchWarnings)
			{
				logLevels.Add("'WARN'");
			}
			if (fetchInfos)
			{
				logLevels.Add("'INFO'");
				logLevels.Add("'MESSAGES'");
			}
			if (fetchEvents)
			{
				logLevels.Add("'EVENT'");
			}

			string levelString = "Level IN (" + string.Join(",", logLevels) + ")";
			// Selects five columns (id, date, level, subsystem and message cut to 100 characters),
			// newest first and at most fetchMax rows above lastID. The row checks below index
			// these five positions.
			string sqlstatement = $"Log:SELECT LogId, Date, Level, subsystem, substr(Message, 1, 100) AS Message " +
			                      $"FROM Log " +
			                      $"WHERE {levelString} " +
			                      $"AND (LogId > '{lastID}') " +
			                      $"ORDER BY Date DESC LIMIT {fetchMax}";
			List<List<string>> rows = new List<List<string>>();

			try
			{
				var rawResult = backendClient.ExecuteSQLStatement(sqlstatement);
				// The first two rows of the result are skipped; only rows from index 2 on become
				// entries.
				for (int i = 2; i < rawResult.Rows.Count; i++)
				{
					var row = rawResult.Rows[i];
					var r = new List<string>();
					foreach (var field in row.Field)
					{
						r.Add(field);
					}
					rows.Add(r);
				}
			}
			catch (Exception e)
			{
				// A failed query leaves rows empty, so an empty dictionary is returned after the
				// warning.
				AlertAbout.Warning("AB_34236587",$"Could not get Log from Armada Backend: {e.Message}");
			}

			if (rows.Count != 0) //There is new Log to write
			{
				foreach (var row in rows)
				{
					// Rows with a blank level or message are dropped.
					if (!string.IsNullOrWhiteSpace(row[2]) && !string.IsNullOrWhiteSpace(row[4]))
					{
						string colorMarker = string.Empty;
						switch (row[2])
						{
							case "FATAL":
							case "ERROR":
								colorMarker = "{state=bad}";
								break;
							case "WARN":
								colorMarker = "{state=warning}";
								break;
							case "INFO":
								colorMarker = "";
								break;
							case "MESSAGES":
								colorMarker = "";
								break;
							case "EVENT":
								colorMarker = "{state=good}";
								break;
							default:
								colorMarker = "";
								break;
						}

						DateTime date;
						// Appending Z makes the stored time parse as UTC; rows whose date does not
						// parse are dropped.
						if (DateTime.TryParse(row[1] + "Z", out date))
						{
							// Keys are the LogId values. The colour marker is appended to the text
							// for the log widget to read.
							vals.Add(int.Parse(row[0]), $"{date}    {row[3]}: {row[4]}{colorMarker}");
						}
					}
				}
			}
			vals.Reverse();
			return vals;
		}

		List<List<string>> GetNewLogEntries(int aboveID = 0)
		{
			// Uses SELECT *, so row positions follow the Log table's column order; getInfo reads
			// level at 1 2, subsystem at 4 and message at 5.
			string sqlstatement = $"Log:SELECT * FROM Log WHERE LogId > '{aboveID}' ORDER BY Date DESC LIMIT 5";
			var rows = new List<List<string>>();
			try
			{
				var rawResult = backendClient.ExecuteSQLStatement(sqlstatement);
				for (int i = 2; i < rawResult.Rows.Count; i++)
				{
					var row = rawResult.Rows[i];
					List<string> r = new List<string>();
					foreach (var field in row.Field)
					{
						r.Add(field);
					}
					rows.Add(r);
				}
			}
			catch (Exception e)
			{
				AlertAbout.Warning("AB_34236588", $"Could not get Log from Armada Backend: {e.Message}");
			}
			return rows;
		}

		/// <summary>
		/// Reloads the full instrument list and resets each revision to -1, so the following change
		/// poll fetches every value from revision 0.
		/// </summary>
		private async Task updateDialogProperties()
		{
			var response = await backendClient.GetInstrListAsync();
			foreach (var instrLoc in response.InstrumentAndLocation)
			{
				instrumentAndLocations[instrLoc.Instrument] = instrLoc.Location;
				instrumentAndRevision[instrLoc.Instrument] = -1;
			}
			Alvetro.Common.AlertCenter.AlertAbout.Info("AB_578396739", $"Connected to AlvetroBackend, received {response.InstrumentAndLocation.Count} instruments.");
			// The vessel name becomes the first segment of every property id, so it must be set
			// before the dialog is built or extended.
			EModel.Name = backendClient.name;
			// Refresh is marshalled to the UI thread because this method runs on the heartbeat
			// thread.
			GlobalSingleton.MF_BeginInvoke(Refresh);
			// The dialog is built once. Later calls only add missing entries and then pull current
			// values into them.
			if (dialog == null) dialog = await getDialog();
			else
			{
				updateDialog().Wait();
				updateChangedProperties().Wait();
			}
		}

		
		bool isConnected()
		{
			return connected;
		}

		public override void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			base.GetTreeNodeInfo(tni);
			// The status bulb reads the flag kept by the heartbeat thread, so it can lag a beat
			// behind the real link.
			tni.status_bulps.Add(isConnected(), "Connected", "Disconnected");
			tni.sequenceMessage = target;
		}

		public override void getInfo(InfoWindow.InfoWindowItems q)
		{
			try
			{
				base.getInfo(q);
				q.addString("USV name", EModel.Name);
				q.addBool("Connected", isConnected());
				q.addString("Heartbeat status", heartBeatStatus);
				q.addString("Heartbeat message", heartBeatMessage);
				// The channel is null until InitializeConnection has run. Any exception in this
				// method is caught and only written to debug output.
				q.addString("Channel state", channel.State.ToString());
				
				DialogHelper.populateInfoWindow(q, dialog);

				q.addCategory("Log");
				
				Color color = Color.White;
				// Reverse shows the most recently enqueued rows first. Blank placeholder rows fail
				// the level check and are skipped.
				foreach (var row in logQ.Reverse())
				{
					if (!string.IsNullOrWhiteSpace(row[2]) && !string.IsNullOrWhiteSpace(row[5]))
					{
						switch (row[2])
						{
							case "FATAL":
							case "ERROR":
								color = CoreColors.Red;
								break;
							case "WARN":
								color = CoreColors.Yellow;
								break;
							case "INFO":
								color = CoreColors.White;
								break;
							case "MESSAGES":
								color = CoreColors.Blue;
								break;
							case "EVENT":
								color = CoreColors.Green;
								break;
							default:
								color = Color.Empty;
								break;
						}
						// The date column gets a Z suffix to mark it as UTC; subsystem and message
						// are joined for the text.
						q.addStatus(row[1] + "Z", row[4] + ": " + row[5], color);
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine("Debug: " + e.Message);
			}
		}

		public override bool OnTimer(int ticks)
		{
			if (!initialized)
			{
				// The connection is opened lazily on the first timer tick, not when the node is
				// created or loaded.
				InitializeConnection();
			}
			dialog?.onTimer();
			return false;
		}

		#region IProjectPropertyOwner
		public void getProjectProperties(ProjectPropertyIndex v)
		{
			// Remote instrument properties come first, followed by fixed buttons in the Armada
			// group.
			DialogHelper.getRemoteProperties(this, dialog, v);

			v.addButton(this, "StartMissionButton", "Armada", "Start Mission");
			v.addButton(this, "sendRunlineButton", "Armada", "Upload Runline");
			v.addButton(this, "sendLoiterOrbitButton", "Armada", "LoiterOrbit");

			v.addButton(this, "ExecuteSQLStatement", "Armada", "execsql");
		}

		public IProjectProperty getProperty(string id)
		{
			if (id == "StartMissionButton")
			{
				// Both buttons are enabled only while the heartbeat reports a connection. Any
				// other id is looked up among the remote dialog properties.
				return new CallbackProjectButton(onStartMissionButtonPressed, isConnected);
			}

			if (id == "execsql")
			{
				return new CallbackProjectButton(onExecuteSQLStatement, isConnected);
			}

			var x = DialogHelper.getProperty(dialog, id);

			return x;
		}

		

		public async void sendNewValueToRemote(string name, string val)
		{
			// Expects ids shaped like "<vessel>\<instrument>\<kind>\<name>". For example
			// "Boat\GPS\Command\Reset" gives instrument GPS, kind Command and parameter Reset.
			// Fewer than three segments would index out of range.
			string[] nameArray = name.Split('\\');

			string instrument = nameArray[nameArray.Length-3];
			string parameterName = nameArray.Last();
			string CommandOrSetting = nameArray[nameArray.Length-2];

			var result = new ArmadaProtocol.RequestStatus();

			// A kind containing neither Command nor Setting sends nothing, and the default
			// RequestStatus value is still written back.
			if (CommandOrSetting.Contains("Command"))
			{
				result = await backendClient.ExecuteCommandAsync(instrument, parameterName, val);
				
			}
			else if (CommandOrSetting.Contains("Setting"))
			{
				result = await backendClient.SetSettingAsync(instrument, parameterName, val);
			}
			// Whatever value the backend returns is forced into the property, replacing the user's
			// entry.
			dialog?.getProperty(name)?.setReceivedValue(result.Value, success:true, force: true);
		}
		
		void onStartMissionButtonPressed()
		{
			// The user picks a Mission from the parent project, and StartMission is called on the
			// chosen item.
			var missionFile = getParent<NaviModel.EProject>().getSelectableFromUser<Mission>("Start Mission", GlobalSingleton.MF);


			missionFile.StartMission();
		}

		private async Task updateChangedProperties()
		{
			try
			{
				foreach (var instrument in instrumentAndLocations)
				{
					string instrumentName = instrument.Key;
					// Asks for changes after the stored revision. With -1 after a refresh, that
					// means from revision 0.
					var result = await backendClient.GetChangedStatesAndSettingsAsync(instrumentName, instrumentAndRevision[instrumentName] + 1);
					
					foreach (var nameValue in result.NameAndValue)
					{
						string myKey = string.Empty;
						// A name is matched as a state first and then as a setting. If neither
						// exists, an error alert is raised and the empty key matches no property.
						if (dialog?.getProperty($"{EModel.Name}\\{instrumentName}\\State\\{nameValue.Name}") != null)
						{
							myKey = $"{EModel.Name}\\{instrumentName}\\State\\{nameValue.Name}";
						}
						else if (dialog?.getProperty($"{EModel.Name}\\{instrumentName}\\Setting\\{nameValue.Name}") != null)
						{
							myKey = $"{EModel.Name}\\{instrumentName}\\Setting\\{nameValue.Name}";
						}
						else
						{
							AlertAbout.Error("AB_823554499", $"Error in retrieving value of {nameValue.Name} on {instrumentName}: Unknown entry.");
						}
						dialog?.getProperty(myKey)?.setReceivedValue(nameValue.Value, success: true, force: true);
						// Each value's status decides whether its property is enabled; anything
						// other than ResponseOk disables it.
						if(nameValue.Status == eResponseStatus.ResponseOk)
						{
							dialog?.getProperty(myKey)?.setConnectedAndEnabled(true);	
						}
						else
						{
							dialog?.getProperty(myKey)?.setConnectedAndEnabled(false);
						}
						
					}

					// A zero revision in the reply leaves the stored one unchanged, so the next
					// poll repeats the same starting point.
					if (result.Revision != 0)
					{
						instrumentAndRevision[instrumentName] = result.Revision;
					}

					// Commands carry no polled value, so every command entry is marked connected
					// once its instrument has been polled.
					foreach (var entry in dialog?.properties)
					{
						if (entry.id.Contains("Command"))
						{
							entry.setConnected(true);
						}
					}

					GlobalSingleton.MF_BeginInvoke(Refresh);
				}
			}
			catch (Exception e)
			{
				// An error on one instrument ends the loop, and the remaining instruments wait for
				// the next beat.
				AlertAbout.Error("AB_948732", $"Error in updating instrument values: {e}");
			}
			
		}

		private async Task<Dialog> getDialog()
		{
			// Edits in this dialog call sendNewValueToRemote with the property id.
			var dialogn = new Dialog(sendNewValueToRemote, null, GetLabel())
			{
				name = EModel.Name
			};
			foreach (var instrument in instrumentAndLocations)
			{
				string instrumentName = instrument.Key;
				// Each instrument gets a category; entries are then added in the order commands,
				// states, settings, with one await per list.
				dialogn.addCategory(EModel.Name + "\\" + instrumentName, instrumentName);

				var commandList = await backendClient.GetListOfCommandsAsync(instrumentName);
				foreach (var command in commandList)
				{
					string propertyid = EModel.Name + "\\" + instrumentName + "\\Command\\" + command.Name;
					string catagoryid = instrumentName + "\\" + command.Name;
					// Types outside this switch get no entry. String commands become text
					// commands, while string settings become plain string fields.
					switch (command.Type)
					{
						case eType.Int:
							dialogn?.addInt(propertyid, catagoryid, command.Value, command.Min.ToString(), command.Max.ToString(), command.Unit);
							break;
						case eType.Double:
							dialogn?.addDouble(propertyid, catagoryid, command.Value, command.Min.ToString(), command.Max.ToString(), command.Unit);
							break;
						case eType.Enum:
							dialogn?.addEnum(propertyid, catagoryid, command.Value, string.Join(",", command.Choices));
							break;
						case eType.Bool:
							dialogn?.addBool(propertyid, catagoryid, command.Value);
							break;
						case eType.Button:
							dialogn?.addButton(propertyid, catagoryid);
							break;
						case eType.String:
							dialogn?.addTextCommand(propertyid, catagoryid);
							break;
					}
				}

				var stateList = await backendClient.GetListOfStatesAsync(instrumentName);
				foreach (var state in stateList)
				{
					// States are read-only entries, and their type is passed as text.
					string propertyid = EModel.Name + "\\" + instrumentName + "\\State\\" + state.State.Name;
					string catagoryid = instrumentName + "\\" + state.State.Name;
					dialogn?.addState(propertyid, catagoryid, state.Value, state.Type.ToString());
				}

				var settingList = await backendClient.GetListOfSettingsAsync(instrumentName);
				foreach (var setting in settingList)
				{
					string propertyid = EModel.Name + "\\" + instrumentName + "\\Setting\\" + setting.SettingValue.Setting.Name;
					string catagoryid = instrumentName + "\\" + setting.SettingValue.Setting.Name;
					switch (setting.Type)
					{
						case eType.Int:
							dialogn?.addInt(propertyid, catagoryid, setting.SettingValue.Value, setting.Min.ToString(), setting.Max.ToString(), setting.Unit);
							break;
						case eType.Double:
							dialogn?.addDouble(propertyid, catagoryid, setting.SettingValue.Value, setting.Min.ToString(), setting.Max.ToString(), setting.Unit);
							break;
						case eType.Enum:
							dialogn?.addEnum(propertyid, catagoryid, setting.SettingValue.Value, string.Join(",", setting.Choices));
							break;
						case eType.Bool:
							dialogn?.addBool(propertyid, catagoryid, setting.SettingValue.Value);
							break;
						case eType.Button:
							dialogn?.addButton(propertyid, catagoryid);
							break;
						case eType.String:
							dialogn?.addString(propertyid, catagoryid, setting.SettingValue.Value);
							break;
					}
				}
			}

			return dialogn;
		}

		private async Task updateDialog()
		{
			dialog.name = EModel.Name;
			foreach (var instrument in instrumentAndLocations)
			{
				string instrumentName = instrument.Key;
				string catagoryID = EModel.Name + "\\" + instrumentName;

				// An instrument's category is added only if no property with that id exists yet.
				if (dialog.properties.Where(i => i.id == catagoryID).Count() <= 0)
				{
					dialog.addCategory(catagoryID, instrumentName);
				}

				var commandList = await backendClient.GetListOfCommandsAsync(instrumentName);
				foreach (var command in commandList)
				{
					string propertyid = EModel.Name + "\\" + instrumentName + "\\Command\\" + command.Name;
					string catagoryid = instrumentName + "\\" + command.Name;
					// Existing ids are skipped, so current entries keep their values and user
					// state; only new ones are added.
					if (dialog.properties.Where(i => i.id == propertyid).Count() > 0)
					{
						continue;
					}
					switch (command.Type)
					{
						case eType.Int:
							dialog?.addInt(propertyid, catagoryid, command.Value, command.Min.ToString(), command.Max.ToString(), command.Unit);
							break;
						case eType.Double:
							dialog?.addDouble(propertyid, catagoryid, command.Value, command.Min.ToString(), command.Max.ToString(), command.Unit);
							break;
						case eType.Enum:
							dialog?.addEnum(propertyid, catagoryid, command.Value, string.Join(",", command.Choices));
							break;
						case eType.Bool:
							dialog?.addBool(propertyid, catagoryid, command.Value);
							break;
						case eType.Button:
							dialog?.addButton(propertyid, catagoryid);
							break;
						case eType.String:
							dialog?.addTextCommand(propertyid, catagoryid);
							break;
					}
				}

				var stateList = await backendClient.GetListOfStatesAsync(instrumentName);
				foreach (var state in stateList)
				{
					string propertyid = EModel.Name + "\\" + instrumentName + "\\State\\" + state.State.Name;
					string catagoryid = instrumentName + "\\" + state.State.Name;
					
					if (dialog.properties.Where(i => i.id == propertyid).Count() > 0)
					{

						continue;
					}
					dialog?.addState(propertyid, catagoryid, state.Value, state.Type.ToString());
				}

				var settingList = await backendClient.GetListOfSettingsAsync(instrumentName);
				foreach (var setting in settingList)
				{
					string propertyid = EModel.Name + "\\" + instrumentName + "\\Setting\\" + setting.SettingValue.Setting.Name;
					string catagoryid = instrumentName + "\\" + setting.SettingValue.Setting.Name;
					if (dialog.properties.Where(i => i.id == propertyid).Count() > 0)
					{
						continue;
					}
					switch (setting.Type)
					{
						case eType.Int:
							dialog?.addInt(propertyid, catagoryid, setting.SettingValue.Value, setting.Min.ToString(), setting.Max.ToString(), setting.Unit);
							break;
						case eType.Double:
							dialog?.addDouble(propertyid, catagoryid, setting.SettingValue.Value, setting.Min.ToString(), setting.Max.ToString(), setting.Unit);
							break;
						case eType.Enum:
							dialog?.addEnum(propertyid, catagoryid, setting.SettingValue.Value, string.Join(",", setting.Choices));
							break;
						case eType.Bool:
							dialog?.addBool(propertyid, catagoryid, setting.SettingValue.Value);
							break;
						case eType.Button:
							dialog?.addButton(propertyid, catagoryid);
							break;
						case eType.String:
							dialog?.addString(propertyid, catagoryid, setting.SettingValue.Value);
							break;
					}
				}
			}
			// Sorting by id groups entries by vessel, instrument and kind, and runs only when the
			// count differs from the previous call. The first call always sorts if anything
			// exists, since the count starts at 0.
			if (dialog.properties.Count != oldPropertiesCount)
			{
				dialog.properties.Sort((x, y) => x.id.CompareTo(y.id));
			}
			oldPropertiesCount = dialog.properties.Count;
		}

		#endregion
		#region IUIHandled

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addStringReadOnly("Target", target);
			// The grid edits the field by name, so renaming the field breaks this binding.
			dgc.addInt("Heartbeat timeout", nameof(heartBeatTimeout), "ms", 1.0, "Time between heartbeat requests.");
			dgc.addBool("Get Log", nameof(getLog), "Retrieve log from backend");
		}

		#endregion IUIHandled

		#region Serialization
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			// Only the target and the view reference are saved; the connection is reopened from
			// the target on load.
			ser.SerializeString(ref target, nameof(target));
			ser.SerializeReference(_autoFormViewNode, nameof(_autoFormViewNode));
		}
		#endregion Serialization
		/// <summary>
		/// async void: callers do not wait. The reply value goes to a property with id "Vessel" if
		/// the dialog has one.
		/// </summary>
		private async void SendPCommsSignal(PCommsSignalMessage c)
		{
			var status = await backendClient.ExecuteUploadPCommsSignalAsync(c);

			dialog?.getProperty("Vessel")?.setReceivedValue(status.Value, success: true, force: true);
		}
		
		private async void SendActionList(UsvActionList c)
		{
			ArmadaProtocol.RequestStatus status = await backendClient.ExecuteUploadActionListAsync(c);
			dialog?.getProperty("Vessel")?.setReceivedValue(status.Value, success: true, force: true);
		}

		private async void SendActionControlList(ActionListControl c)
		{
			ArmadaProtocol.RequestStatus status = await backendClient.ExecuteUploadActionListControlAsync(c);
			dialog?.getProperty("Vessel")?.setReceivedValue(status.Value, success: true, force: true);
		}
		
		public void SendStartRunline(string name)
		{
			var commandList = new List<GreenSeaMessage>();
			// A single message named "Runline:" plus the runline name, with value Start;
			// SendEndRunline differs only in the value End.
			commandList.Add(new GreenSeaMessage{Name = "Runline:" + name, Value = "Start" });
			PCommsSignalMessage signal = new PCommsSignalMessage();
			signal.Messages.Add(commandList.ToArray());
			SendPCommsSignal(signal);
		}
		
		public void SendEndRunline(string name)
		{
			var commandList = new List<GreenSeaMessage>();
			commandList.Add(new GreenSeaMessage{Name = "Runline:" + name, Value = "End" });
			PCommsSignalMessage signal = new PCommsSignalMessage();
			signal.Messages.Add(commandList.ToArray());
			SendPCommsSignal(signal);
		}

		/// <summary>
		/// Only the start code is sent; the item passed in is not used here.
		/// </summary>
		public void StartMission(MissionControlItem m)
		{
			var mission = new ActionListControl { Control = eActionListControl.StartMission };
			SendActionControlList(mission);
		}

		public void PauseMission()
		{
			var mission = new ActionListControl { Control = eActionListControl.PauseMission };
			SendActionControlList(mission);
		}

		public void AbortMission()
		{
			var mission = new ActionListControl { Control = eActionListControl.Abort };

			SendActionControlList(mission);
		}

		public void GoTOIDControl()
		{
			var mission = new ActionListControl { Control = eActionListControl.GoToId };
			SendActionControlList(mission);
		}

		public void UpdateIdControl()
		{

			var mission = new ActionListControl { Control = eActionListControl.UpdateId };

			SendActionControlList(mission);
		}

		public void ModeControl()
		{
			var mission = new ActionListControl { Control = eActionListControl.Mode};

			SendActionControlList(mission);
		}

		public void SendMission(MissionControlItem mission)
		{
			// The item must be a Mission, since the as cast feeds PrepareMissionForRPC directly.
			UsvActionList list = (mission as Mission).PrepareMissionForRPC();
			SendActionList(list);
		}

		public void SendAbort()
		{
			AbortMission();
		}

		#region Touchpad V2 Widget

		public void getStripHeaders(StripInfoList si)
		{
			// Strips are listed only while connected: one per instrument, labelled with its
			// location.
			if (connected)
			{
				foreach (var instrLoc in instrumentAndLocations)
				{
					string instrument = instrLoc.Key;
					string location = instrLoc.Value;
					si.add(instrument, location);
				}
				
			}
		}

		/// <summary>
		/// Retrieves state changes from the backend
		/// </summary>
		public List<StripState> getStates(string stripname, DateTime startTime, DateTime endTime, int numCells)
		{
			var states = new List<StripState>();
			var names = new List<string>();
			names.Add(stripname);
			var res = backendClient.GetInstrumentStatusChanges(names, startTime.ToUniversalTime(), endTime.ToUniversalTime(), numCells);
			foreach (var instrState in res.InstrumentAndStatus)
			{
				foreach (var status in instrState.CellStatusStatistics)
				{
					// Unix millisecond timestamps are converted to local time for the strip
					// display.
					var statTime = DateTimeOffset.FromUnixTimeMilliseconds(status.Timestamp).DateTime.ToLocalTime();
					
					// The first non-zero count wins, in the order undefined, offline, error,
					// warning, OK. The codes 0, 4, 3, 2 and 1 match getPaletteForStates. A cell
					// with all counts zero adds no entry.
					if (status.NumberOfUndefined > 0)
					{
						states.Add(new StripState(statTime, 0));
					}
					else if (status.NumberOfOfflines > 0)
					{
						states.Add(new StripState(statTime, 4));
					}
					else if (status.NumberOfErrors > 0)
					{
						states.Add(new StripState(statTime, 3));
					}
					else if (status.NumberOfWarnings > 0)
					{
						states.Add(new StripState(statTime, 2));
					}
					else if (status.NumberOfOKs > 0)
					{
						states.Add(new StripState(statTime, 1));
					}
				}
				
			}
			return states;
		}

		/// <summary>
		/// Retrieves events from the backend
		/// </summary>
		public List<StripEvent> getEvents(string stripname, DateTime startTime, DateTime endTime, int numCells)
		{
			// Fatal, error, warning and info levels are requested.
			var levels = new List<ArmadaProtocol.eLogLevel>(){ArmadaProtocol.eLogLevel.Fatal,ArmadaProtocol.eLogLevel.LogError,ArmadaProtocol.eLogLevel.LogWarning,ArmadaProtocol.eLogLevel.LogInfo};
			var states = new List<StripEvent>();
			var names = new List<string>();
			names.Add(stripname);
			var res = backendClient.GetInstrumentEvents(names, levels, startTime.ToUniversalTime(), endTime.ToUniversalTime(), numCells);
			foreach (var instrState in res.InstrumentEvents)
			{
				foreach (var status in instrState.Event)
				{
					var statTime = DateTimeOffset.FromUnixTimeMilliseconds(status.Timestamp).DateTime.ToLocalTime();
					
					// Precedence is errors, warnings, events, infos, with codes 3, 2, 1 and 0
					// matching getPaletteForEvents; cells with no counts add no entry.
					if (status.NumberOfErrors > 0)
					{
						states.Add(new StripEvent(statTime, 3));
					}
					else if (status.NumberOfWarnings > 0)
					{
						states.Add(new StripEvent(statTime, 2));
					}
					else if (status.NumberOfEvents > 0)
					{
						states.Add(new StripEvent(statTime, 1));
					}
					else if (status.NumberOfInfos > 0)
					{
						states.Add(new StripEvent(statTime, 0));
					}
				}
				
			}
			return states;
		}

		public string GetSummary(string stripname, DateTime startTime, DateTime endTime)
		{
			var res = backendClient.GetSummary(stripname, startTime, endTime);
			return res.Val;
		}

		public double getCurrentState(string stripname)
		{
			
			// The backend's latest status enum is returned as its numeric value.
			var res = (int)backendClient.GetLatestData(stripname).Status;
			return res;
		}

		public List<ThresholdSettings> getPaletteForStates(string stripname)
		{
			var ps = new colorlist();
			ps.add(0.0, Color.FromArgb(255, 70, 105));  //Undefined, Red
			ps.add(1, Color.FromArgb(0, 255, 136));  //Ok, Green
			ps.add(2, Color.FromArgb(250, 228, 108));  //warnings, Yellow
			ps.add(3, Color.FromArgb(255, 70, 105));  //errors, Red
			ps.add(4, Color.FromArgb(203, 203, 203));  //offline inactive, Gray
			return ps.v;
		}

		public List<ThresholdSettings> getPaletteForEvents(string stripname)
		{
			var ps = new colorlist();
			ps.add(0.0, Color.FromArgb(73, 185, 233));  //Info, Blue
			ps.add(1, Color.FromArgb(0, 255, 136));  //Event, Green
			ps.add(2, Color.FromArgb(250, 228, 108));  //warnings, Yellow
			ps.add(3, Color.FromArgb(255, 70, 105));  //errors, Red
			return ps.v;
		}

		#endregion

		public void SetMissionSettings()
		{
			// Reads name and value of every setting of the subsystem named 'Vessel-1'. The
			// formatted table lines are handed to the mission settings object, which
			// GetMissionSettings returns.
			var result= GetSQLResult(" SELECT name, value FROM Setting Where subsystemID=" +
			                         "(SELECT subsystemID FROM Subsystem Where name='Vessel-1') ");
			
			_settings.SetSettings(result);
		}

		public VehicleMissionSettings GetMissionSettings()
		{
			return _settings;
		}
	}
}
