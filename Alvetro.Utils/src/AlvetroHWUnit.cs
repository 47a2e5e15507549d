/*
 * Finds hardware units on the local network by broadcasting a UDP request and collecting replies,
 * then reads and writes each unit's options over HTTP. A reply's first line gives the unit's
 * hardware string and unit type; `updateData` fills `lastVals` with "category/key" to value pairs.
 * `getOptions` and `getCategories` fetch the key list into `opts` on first use only. `getOption`
 * reads `lastVals` and never contacts the unit, so it returns "" until a fetch has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Alvetro.Utils.AlvetroIO;

namespace Alvetro.Utils {
  public class AlvetroHWUnit {
    public IPAddress ip;
    public string SelectedCategory = "<All>";
    string type;
    string hw;
    private Dictionary<string, string> lastVals = new Dictionary<string, string>();
    List<string> opts;
    /// <summary>
    /// search the network for alvetro units which are hooked up to this computer, and return the list of alvetro hw units
    /// </summary>
    /// <returns></returns>
    public static List<AlvetroHWUnit> searchUnits() {
      List<AlvetroHWUnit> ret = new List<AlvetroHWUnit>();
      multiSocket m = new multiSocket(0);
      // The request goes to the broadcast address on port 55511; units answer on the same socket,
      // which the loop below reads.
      m.SendTo(Encoding.ASCII.GetBytes("ALVETRO LLC:REQ"), new IPEndPoint(IPAddress.Broadcast, 55511));
      Thread.Sleep(500);
      byte[] rec = new byte[65536];
      // Collection stops the first time Poll reports no pending datagram, so replies that arrive
      // after that gap are not gathered.
      while (m.Poll(500, SelectMode.SelectRead)) {
        EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
        int cnt = m.ReceiveFrom(rec, ref sender);
        string s = Encoding.ASCII.GetString(rec, 0, cnt).Split('\n')[0];
        // Replies must start with the request text plus a colon; a datagram holding only "ALVETRO
        // LLC:REQ" does not pass this test.
        if (s.StartsWith("ALVETRO LLC:REQ:")) {
          bool exists = false;
          // Units are keyed by sender address, so when one address answers more than once, only
          // its first reply is kept.
          foreach (AlvetroHWUnit hw in ret) {
            if (hw.ip.Equals(((IPEndPoint)sender).Address)) {
              exists = true;
            }
          }
          if (!exists) {
            ret.Add(new AlvetroHWUnit(((IPEndPoint)sender).Address, s));
          }
        }
      }
      return ret;
    }
    public AlvetroHWUnit(IPAddress ip, string s) {
      this.ip = ip;
      // `hw` needs lower-case hex digits or dots followed by a space, because `s` holds only the
      // first line. For "...HW=1.2a UNIT="X"..." it is "1.2a". If there is no match, `hw` stays
      // null.
      Regex r = new Regex(".*HW=([0-9a-f.]+)[\n ].*");
      Match m;
      m = r.Match(s);
      if (m.Success) {
        hw = m.Groups[1].Value;
      }
      // If no quoted UNIT value is present, `type` stays null and ToString yields just " (ip)".
      r = new Regex(".*UNIT=\"([^\"]+)\".*");
      m = r.Match(s);
      if (m.Success) {
        type = m.Groups[1].Value;
      }
    }
    public override string ToString() {
      return type + " (" + ip.ToString() + ")";
    }

    public string getOption(string option) {
      string s = "";
      if (lastVals.TryGetValue(option, out s)) {
        return s;
      }
      return "";
    }
    public void setOption(string option, string val) {
      // `option` is expected in the "category/key" form built by `updateData`; without a '/',
      // sp[1] throws.
      string[] sp = option.Split('/');
      AlvetroIO.AlvetroIO.IOStream e = AlvetroIO.AlvetroIO.CreatePort(new EUri("http://" + ip.ToString() + "/?req=" + sp[0] + "&key=" + sp[1] + "&val=" + val), System.IO.FileAccess.ReadWrite, System.IO.FileMode.OpenOrCreate);
      // The response is read to its end and thrown away; `lastVals` is not refreshed, so a changed
      // value shows only after the next `updateData`.
      while (e.ReadLine() != null) {
      }
    }
    public System.Collections.IEnumerable getCategories() {
      if (opts == null)
		  opts = doGetOptions();
      // A category is the text before the first '/', so "Net/Mode" and "Net/Ip" give a single
      // "Net".
      List<string> o = opts.Select(x => x.Split('/')[0]).Distinct().ToList();
      o.Add("<All>");
      o.Sort();
      return o;
    }
    public List<string> getOptions() {
      if (opts==null)
        opts = doGetOptions();
      if (SelectedCategory == "<All>")
        return opts;
      return opts.Where(x => x.StartsWith(SelectedCategory)).ToList();
    }
    public List<string> doGetOptions() {
      updateData();
      return new List<string>(lastVals.Keys);
    }
    public void updateData() {
      Dictionary<string, string> ret = new Dictionary<string, string>();
      try {
        // Failures here, or in the loop, are caught below, and `lastVals` becomes whatever had
        // been gathered, possibly nothing.
        AlvetroIO.AlvetroIO.IOStream e = AlvetroIO.AlvetroIO.CreatePort(new EUri("http://" + ip.ToString() + "/ajax.chtml?req=general"), System.IO.FileAccess.ReadWrite, System.IO.FileMode.OpenOrCreate);
        while (true) {
          string s = e.ReadLine();
          if (s == null) break;
          if (s.Length < 10) continue;
          if (s[0] != '/') continue;
          // For "/Net/O/Mode/2" the parts are "", "Net", "O", "Mode", "2", which stores key
          // "Net/Mode" with value "2". The value is always the last part, and a key already
          // present makes Add throw, which ends the read.
          string[] sp = s.Split('/');
          if (sp[2] != "O") continue;
          ret.Add(sp[1] + "/" + sp[3], sp[sp.Length - 1]);
        }
      } catch (Exception) {
      }
      // The whole dictionary is replaced, but `opts` is not, so the key list from the first fetch
      // stays in use.
      lastVals = ret;
    }
  }
}
