/*
 * Keeps the application connected to two local servers by polling on a background task until
 * disposed. Each pass hides ROV vessels, checks whether a loopback connection of each kind is
 * already known, and otherwise runs a broadcast search and connects to the first matching result
 * from the loopback address. The existence checks cache what they find in fields and fill
 * onlineNode, which both connect methods need, so in each pass the checks must run before the
 * connects. Work that touches the data model re-runs itself through MF.Invoke whenever
 * GlobalSingleton reports InvokeRequired.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Utils.AlvetroIO;
using NaviModel.OnlineConnection;

namespace NaviModel.ROV_Protocols {
  internal class ConfigAutoConnectionHandler : IDisposable {
    private const string BroadcastIP = "255.255.255.255";
    private const string LoopBackIP = "127.0.0.1";

    /// <summary>
    /// Milliseconds waited on stopSignal between passes, so a pass starts about every 10 seconds.
    /// </summary>
    private const int AutoConnectionCheckInternal = 10000;
    private const int MillisecondsToSecond = 1000;
    /// <summary>
    /// Passed as the timeout to every GetSearchResults broadcast search.
    /// </summary>
    private const int SearchTimeout = 1000;

    /// <summary>
    /// Set by Dispose; the polling loop waits on it between passes and stops once it is signalled.
    /// </summary>
    private readonly AutoResetEvent stopSignal = new AutoResetEvent(false);
    private readonly object startLock = new object();

    private NaviPacConnectionNode naviPacConnection;
    private EOnline onlineNode;
    private Action ZoomToROV;
    private ITcpConnection naviScanConnection;
    private bool isStarted;

    public event NaviScanConnectionConnected OnNaviScanConnectionConnected;

    public delegate void NaviScanConnectionConnected(NMOnlineConnection nmOnlineConnection);

    /// <summary>
    /// The lock lets only one of several concurrent calls start the loop; a call made while the
    /// loop runs returns without replacing the stored callback.
    /// </summary>
    public void Start(Action ZoomToROV) {
      lock (startLock) {
        if (isStarted) {
          return;
        }

        isStarted = true;
      }

      this.ZoomToROV = ZoomToROV;
      // The task is not awaited, so Start returns at once and the loop runs until Dispose signals.
      var task = Task.Run((Action)HandleAutoConnection);
    }

    private void HandleAutoConnection() {
      try {
        bool signalIsActivated = false;
        while (!signalIsActivated) {
          // An exception anywhere in a pass is swallowed, so the loop still waits and tries again
          // on the next interval.
          try {
            MakeNaviScanROVInvisible();
            var naviScanConnectionExist = LocalNaviScanConnectionExist();
            var naviPacConnectionExist = LocalNaviPacConnectionExist();
            if (!naviScanConnectionExist) {
              ConnectToLocalNaviScanConnection();
            }

            if (!naviPacConnectionExist) {
              ConnectToLocalNaviPacConnection();
            }
          }
          catch (Exception) {
          }

          // WaitOne returns true only when Dispose has set the event, which ends the loop; a
          // timeout returns false and another pass runs.
          signalIsActivated = stopSignal.WaitOne(AutoConnectionCheckInternal);
        }
      }
      finally {
        // Reset on every exit from the loop, so Start can launch a new loop afterwards.
        isStarted = false;
      }
    }

    private delegate void InvokeMakeNaviScanROVInvisible();

    private void MakeNaviScanROVInvisible() {
      if (GlobalSingleton.InvokeRequired) {
        GlobalSingleton.MF.Invoke(new InvokeMakeNaviScanROVInvisible(() => MakeNaviScanROVInvisible()));
        return;
      }

      var sensorReceivers = GlobalSingleton.DataModel.getSelectables<Vessel>();
      // Hiding happens only when more than one vessel exists; with a single vessel, even one named
      // ROV stays visible.
      if (sensorReceivers.Count() > 1) {
        foreach (Vessel sr in sensorReceivers) {
          if (sr.Name == "ROV") {
            sr.Visible = false;
          }
        }
      }
    }

    private delegate void InvokeFindLocalNaviScanConnection();

    private delegate bool InvokeLocalNaviScanConnectionExist();

    private bool LocalNaviScanConnectionExist() {
      // The cached connection is checked before any marshalling; a dropped one is cleared so the
      // search below runs again.
      if (naviScanConnection != null) {
        if (naviScanConnection.IsConnected()) {
          return true;
        }

        naviScanConnection = null;
      }

      if (GlobalSingleton.InvokeRequired) {
        try {
          // If the marshalled call throws, this check reports the connection as missing.
          return (bool)GlobalSingleton.MF.Invoke(new InvokeLocalNaviScanConnectionExist(() => LocalNaviScanConnectionExist()));
        }
        catch (Exception) {
          return false;
        }
      }

      // onlineNode is filled here and reused by both connect methods, which do nothing while it is
      // null.
      if (onlineNode == null) {
        onlineNode = GlobalSingleton.DataModel.GetOnlineManager(create: true);
      }

      if (onlineNode == null) {
        return false;
      }

      foreach (var client in onlineNode.wGetChildsOfType(typeof(NMOnlineConnection))) {
        var connection = ((NMOnlineConnection)client).connection;
        // Only connections whose local end point address is the loopback address count as local;
        // connections without an end point are skipped.
        if (connection == null || connection.GetLocalEndPoint() == null || connection.GetLocalEndPoint().Address.ToString() != LoopBackIP) {
          continue;
        }

        naviScanConnection = connection;
        if (ROV.DebugMode) {
          GlobalSingleton.LogError("[CACH_Debug] NS connection found");
        }
        return true;
      }

      return false;
    }

    private void ConnectToLocalNaviScanConnection() {
      if (onlineNode == null) {
        return;
      }

      // Results from other addresses are ignored; the first result whose PROTOCOL matches
      // case-insensitively, or that has no PROTOCOL but a NAME containing the expected text, is
      // connected and the search ends.
      foreach (AlvetroOnline.searchResult r in onlineNode.GetSearchResults(BroadcastIP, SearchTimeout)) {
        if (r.Address.ToString() != LoopBackIP) {
          continue;
        }

        if (r.pkt.keyVal.ContainsKey("PROTOCOL")) {
          if (r.pkt.keyVal["PROTOCOL"].ToLower() == "NaviScan".ToLower()) {
            ConnectToServer(r);
            InvokeConnectionConnectedEvent();
            return;
          }
        }
        else if (r.pkt.keyVal["NAME"].IndexOf("NaviScan") != -1) {
          // For a result that advertises only a name, the protocol key is written into its packet
          // before connecting.
          r.pkt.setValue("PROTOCOL", "NaviScan");
          ConnectToServer(r);
          InvokeConnectionConnectedEvent();
          return;
        }
      }
    }

    private void InvokeConnectionConnectedEvent() {
      if (GlobalSingleton.InvokeRequired) {
        GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => InvokeConnectionConnectedEvent()));
        return;
      }

      // The event fires once for every NMOnlineConnection child, not only the one just connected,
      // so a handler can receive the same connection more than once.
      foreach (NMOnlineConnection client in onlineNode.wGetChildsOfType(typeof(NMOnlineConnection))) {
        OnNaviScanConnectionConnected?.Invoke(client);
      }
    }


    private delegate void InvokeConnectToServer();

    private void ConnectToServer(AlvetroOnline.searchResult searchResult) {
      if (GlobalSingleton.InvokeRequired) {
        GlobalSingleton.MF.Invoke(new InvokeConnectToServer(() => ConnectToServer(searchResult)));
        return;
      }
      if (ROV.DebugMode) {
        GlobalSingleton.LogError("[CACH_Debug] Connecting to server");
      }
      // Matching compares each child's EModel.Name with the result's logicName; a match skips both
      // the connect and the ZoomToROV callback.
      if (ConnectionToServerAlreadyExist(searchResult)) {
        return;
      }

      onlineNode.ConnectToServer(searchResult);
      ZoomToROV.Invoke();

    }

    private bool ConnectionToServerAlreadyExist(AlvetroOnline.searchResult searchResult) {
      foreach (var client in onlineNode.m_Children) {
        if (((NMOnlineConnection)client).EModel.Name.Equals(searchResult.logicName)) {
          return true;
        }
      }

      return false;
    }

    private delegate bool InvokeLocalNaviPacConnectionExist();

    private bool LocalNaviPacConnectionExist() {
      if (naviPacConnection != null) {
        if (naviPacConnection.isConnected()) {
          return true;
        }

        naviPacConnection = null;
      }

      // An exception from this marshalled call is not caught here; it reaches the catch in the
      // polling loop and ends that pass.
      if (GlobalSingleton.InvokeRequired) {
        return (bool)GlobalSingleton.MF.Invoke(new InvokeLocalNaviPacConnectionExist(() => LocalNaviPacConnectionExist()));
      }

      var NaviPacConnectionList = GlobalSingleton.DataModel.getSelectables<NaviPacConnectionNode>();

      if (!NaviPacConnectionList.Any()) {
        return false;
      }

      foreach (var naviPacConnection in NaviPacConnectionList) {
        // Matched by the ConnectionHost string equal to the loopback address; the first match is
        // cached.
        if (naviPacConnection.ConnectionHost == LoopBackIP) {
          this.naviPacConnection = naviPacConnection;
          if (ROV.DebugMode) {
            GlobalSingleton.LogError("[CACH_Debug] NP connection found");
          }
          return true;
        }
      }

      return false;
    }

    private void ConnectToLocalNaviPacConnection() {
      if (onlineNode == null) {
        return;
      }

      // Same selection as the other connect method with a different protocol value, but no
      // connected event is raised afterwards.
      foreach (AlvetroOnline.searchResult r in onlineNode.GetSearchResults(BroadcastIP, SearchTimeout)) {
        if (r.Address.ToString() != LoopBackIP) {
          continue;
        }

        if (r.pkt.keyVal.ContainsKey("PROTOCOL")) {
          if (r.pkt.keyVal["PROTOCOL"].ToLower() == "NaviPacRemoteAccess".ToLower()) {
            ConnectToServer(r);
            return;
          }
        }
        else if (r.pkt.keyVal["NAME"].IndexOf("NaviPac") != -1) {
          r.pkt.setValue("PROTOCOL", "NaviPacRemoteAccess");
          ConnectToServer(r);
          return;
        }
      }
    }

    public void Dispose() {
      // Only signals the loop; a pass already running finishes before the loop sees the signal.
      stopSignal.Set();
    }
  }
}
