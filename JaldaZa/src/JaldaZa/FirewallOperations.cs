/*
 * Makes sure the Windows Firewall lets inbound TCP traffic reach ports 31231 and 31232.
 * PortCheckOK drives the work: when the current profile has the firewall on, it asks the firewall
 * manager whether each port is allowed. For each port that is not allowed, it calls
 * OpenFirewallPort, which either re-enables an existing rule with a matching name or adds a new
 * allow rule to the policy's rule collection. Every check and every rule change creates its own
 * COM objects, and nothing is kept between calls.
 */
using NetFwTypeLib;
using System;
using INetFwMgr = NetFwTypeLib.INetFwMgr;

namespace JaldaZa
{
    public class FirewallOperations
    {
        /// <summary>
        /// Rules added here are named this value plus "_" and the port, so port "31231" gives
        /// RULE_NAME_31231.
        /// </summary>
        public const string RULE_NAME = "AlvetroHMDPort";

         public static void OpenFirewallPort(string port)
        {
            INetFwRule firewallRule = (INetFwRule)Activator.CreateInstance(HNetCfg.GetTypeFromProgID("HNetCfg.FWRule"));

            firewallRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            firewallRule.Description = "Enables Alvetro Web Service adapter traffic.";
            firewallRule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            firewallRule.Enabled = true;
            firewallRule.InterfaceTypes = "All";
            firewallRule.Name = RULE_NAME + "_" + port;
            firewallRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
            firewallRule.LocalPorts = port;
            INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(HNetCfg.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            // Each existing rule's name is compared with RULE_NAME itself, not the suffixed name;
            // on a match that rule is enabled and the method returns, so the prepared rule is
            // never added.
            foreach (INetFwRule rule in firewallPolicy.Rules)
            {
                if (rule.Name == RULE_NAME )
                {
                    rule.Enabled = true;
                    return;
                }
            }

             firewallPolicy.Rules.Add(firewallRule);
        }

        public static INetFwMgr GetFirewallManager()
        {
            Type objectType = HNetCfg.GetTypeFromCLSID(new Guid("{304CE942-6E39-40D8-943A-B913C40C9CD4}"));

            return Activator.CreateInstance(objectType) as INetFwMgr;
        }

        static public bool isFirewallOn()
        {
            INetFwMgr mgr = GetFirewallManager();

            return mgr.LocalPolicy.CurrentProfile.FirewallEnabled;
        }

         static public bool PortCheckOK()
        {
            if (isFirewallOn())
            {
                 INetFwMgr fwMgr = GetFirewallManager();

                string emptyStr = null;
                Object allowed = null, restricted = null;

                fwMgr.IsPortAllowed(emptyStr, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_V4, 31231, null, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, out allowed, out restricted);
                if (!((bool)allowed))
                {
                     OpenFirewallPort(31231.ToString());
                }

                fwMgr.IsPortAllowed(emptyStr, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_V4, 31232, null, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, out allowed, out restricted);
                if (!((bool)allowed))
                {
                     OpenFirewallPort(31232.ToString());
                }

                // Both branches return true, whether or not any port had to be opened.
                return true;
            }
             return true;
        }
    }
}
