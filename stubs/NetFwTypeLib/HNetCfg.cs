// Stand-in for the Windows firewall's COM classes (ProgIDs HNetCfg.FWRule, HNetCfg.FwPolicy2 and the
// firewall manager HNetCfg.FwMgr) and for finding them by ProgID / CLSID. Nothing here has that
// firewall: one in-memory firewall per process holds the rules added and answers port queries from
// them; it starts switched off, like a machine with no firewall.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NetFwTypeLib
{
    /// <summary>Finds the stand-in class for a firewall ProgID or CLSID, as the COM registry would.</summary>
    public static class HNetCfg
    {
        public static Type GetTypeFromProgID(string progID)
        {
            switch (progID)
            {
                case "HNetCfg.FWRule": return typeof(FwRule);
                case "HNetCfg.FwPolicy2": return typeof(FwPolicy2);
                case "HNetCfg.FwMgr": return typeof(FwMgr);
            }
            return null;
        }

        public static Type GetTypeFromCLSID(Guid clsid)
        {
            return clsid == new Guid("304CE942-6E39-40D8-943A-B913C40C9CD4") ? typeof(FwMgr) : null;
        }
    }

    /// <summary>The one firewall of this machine: its rules and its on/off state.</summary>
    internal static class LocalFirewall
    {
        internal static readonly FwRules Rules = new FwRules();
        internal static bool Enabled;
    }

    public class FwRule : INetFwRule
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Protocol { get; set; }
        public string LocalPorts { get; set; }
        public NET_FW_RULE_DIRECTION_ Direction { get; set; }
        public string InterfaceTypes { get; set; }
        public bool Enabled { get; set; }
        public NET_FW_ACTION_ Action { get; set; }

        internal bool Covers(int port, NET_FW_IP_PROTOCOL_ protocol)
        {
            return Protocol == (int)protocol && (LocalPorts ?? "").Split(',').Any(p => p.Trim() == port.ToString());
        }
    }

    public class FwRules : INetFwRules
    {
        private readonly List<INetFwRule> rules = new List<INetFwRule>();

        public void Add(INetFwRule rule)
        {
            lock (rules) rules.Add(rule);
        }

        public IEnumerator GetEnumerator()
        {
            lock (rules) return rules.ToList().GetEnumerator();
        }
    }

    public class FwPolicy2 : INetFwPolicy2
    {
        public INetFwRules Rules => LocalFirewall.Rules;
    }

    public class FwProfile : INetFwProfile
    {
        public bool FirewallEnabled { get => LocalFirewall.Enabled; set => LocalFirewall.Enabled = value; }
    }

    public class FwPolicy : INetFwPolicy
    {
        public INetFwProfile CurrentProfile => new FwProfile();
    }

    public class FwMgr : INetFwMgr
    {
        public INetFwPolicy LocalPolicy => new FwPolicy();

        /// <summary>
        /// A port is allowed when the firewall is off or an enabled inbound allow rule lists it for the
        /// protocol. Restricted is always false (no scope limits here).
        /// </summary>
        public void IsPortAllowed(string imageFileName, NET_FW_IP_VERSION_ IpVersion, int portNumber, string localAddress, NET_FW_IP_PROTOCOL_ ipProtocol, out object allowed, out object restricted)
        {
            allowed = !LocalFirewall.Enabled || LocalFirewall.Rules.Cast<INetFwRule>().OfType<FwRule>().Any(r => r.Enabled
                && r.Direction == NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN && r.Action == NET_FW_ACTION_.NET_FW_ACTION_ALLOW && r.Covers(portNumber, ipProtocol));
            restricted = false;
        }
    }
}
