using static SelroNor.Dialog;
using static NaviScanCommunication.NaviScanPackages;
using System.Collections.Generic;

namespace NaviModel.OnlineConnection
{
  //Helper class for the Navi Scan Client toolbar. Because of lazy external tool initialization reference loosing
  internal class NaviScanToolbar
  {
    static NMReference<NMOnlineConnection> _nmConReference = new NMReference<NMOnlineConnection>();

    public static NMOnlineConnection GetOnlineConnection()
    {
      // The cached connection is reused while its target is alive; otherwise it is looked up again
      // from the data model.
      if (_nmConReference.Target != null) { return _nmConReference.Target; }
      _nmConReference.Target = GlobalSingleton.DataModel.getSelectable<NMOnlineConnection>();
      return _nmConReference.Target;
    }

    public static void onNaviScanToolbarClick(Dictionary<string, string> pars)
    {
      NMOnlineConnection nmOnlineCon = GetOnlineConnection();
      if (nmOnlineCon?.dialog == null) { return; }

      //We are in the Main UI thread here so the dialogs can be made available to construct remote commands.
      if (pars != null && pars.TryGetValue("group", out string group))
      {
        // A bool property is toggled locally and a button is marked dirty; neither sends a command
        // directly here.
        RemoteProperty rp = nmOnlineCon.dialog.getProperty(group);
        RemoteBool rb = rp as RemoteBool;
        if (rb != null)
        {
          rb.toggle(); //Set dirty but not available to send to navi scan
          return;
        }

        RemoteButton rButton = rp as RemoteButton;
        if (rButton != null)
        {
          rButton.dirty = true; //Set dirty will automatically send out 1 packages as configured in XML config;
          return;
        }

        // With "groupval" the given value is sent as is; without it the current value is flipped,
        // so "1" sends "0" and anything else sends "1".
        if (pars.TryGetValue("groupval", out string par))
        {
          nmOnlineCon.sendMessage(PayloadType.PT_CONTROLCOMMAND, group + "|" + par);
        }
        else
        {
          string val = nmOnlineCon.dialog.getProperty(group).getValueToSend();
          nmOnlineCon.sendMessage(PayloadType.PT_CONTROLCOMMAND, group + "|" + (val == "1" ? "0" : "1"));
        }
      }

      // "cmd" is sent independently, so one click can send both a group and a raw command.
      if (pars != null && pars.TryGetValue("cmd", out string cmd))
      {
        nmOnlineCon.sendMessage(PayloadType.PT_CONTROLCOMMAND, cmd);
      }
    }
    public static bool IsCmdCAvailable(Dictionary<string, string> pars)
    {
      NMOnlineConnection nmOnlineCon = GetOnlineConnection();
      if (nmOnlineCon?.dialog == null) { return false; }
      // Items are disabled unless the remote application is connected and the group names a known
      // property.
      if (!nmOnlineCon.isNaviScanConnected()) { return false; }

      if (pars != null && pars.TryGetValue("group", out string group))
      {
        if (nmOnlineCon.dialog.getProperty(group) != null)
        {
          return true; //We have a known property to toggle with. So toolbar item is enabled
        }
      }
      return false;
    }
    public static bool IsCmdChecked(Dictionary<string, string> pars)
    {
      NMOnlineConnection nmOnlineCon = GetOnlineConnection();
      if (nmOnlineCon?.dialog == null) { return false; }

      if (pars != null && pars.TryGetValue("group", out string group))
      {
        RemoteProperty rp = nmOnlineCon.dialog.getProperty(group);
        if (rp == null) { return false; }
        // Buttons have no checked state.
        if (rp is RemoteButton) { return false; }

        RemoteBool rb = rp as RemoteBool;
        if (rb != null)
        {
          return rb.val;
        }

        // A property counts as checked when its value matches "groupval", or equals "1" when no
        // "groupval" is given.
        if (pars.TryGetValue("groupval", out string par))
        {
          if (rp.getValueToSend() == par) { return true; }
        }
        else
        {
          if (rp.getValueToSend() == "1") { return true; }
        }
      }
      return false;
    }
  }
}
