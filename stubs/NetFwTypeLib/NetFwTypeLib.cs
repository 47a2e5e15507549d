// Stand-in for the Windows firewall's COM type library NetFwTypeLib: its interfaces and enums, only
// the members the project calls, as plain .NET types (no COM here). Implemented by HNetCfg.cs.
using System.Collections;

namespace NetFwTypeLib
{
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
        void IsPortAllowed(string imageFileName, NET_FW_IP_VERSION_ IpVersion, int portNumber, string localAddress, NET_FW_IP_PROTOCOL_ ipProtocol, out object allowed, out object restricted);
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; set; }
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        string Description { get; set; }
        int Protocol { get; set; }
        string LocalPorts { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        string InterfaceTypes { get; set; }
        bool Enabled { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_ALLOW = 1,
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_TCP = 6,
    }

    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_V4 = 0,
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
    }
}
