/*
 * Checks JaldaZa.FirewallOperations against the live Windows firewall through the NetFwTypeLib COM
 * interfaces. One test opens a port and reads the new rule back from the FwPolicy2 rule list. The
 * other turns the current profile's firewall on and expects ports 31231 and 31232 to be allowed
 * only after PortCheckOK. A finally block switches the firewall off again even when an assertion
 * fails.
 */
using System.Linq;
using JaldaZa;
using NetFwTypeLib;
using Xunit;

namespace Tests.JaldaZaPart
{
    public class FirewallOperationsTests
    {
        private static INetFwRule[] Rules() =>
            ((INetFwPolicy2)System.Activator.CreateInstance(HNetCfg.GetTypeFromProgID("HNetCfg.FwPolicy2"))).Rules.Cast<INetFwRule>().ToArray();

        private static bool Allowed(int port)
        {
            // IsPortAllowed answers through out parameters; the first is a boxed object, cast to
            // bool below, and the second is discarded.
            FirewallOperations.GetFirewallManager().IsPortAllowed(null, NET_FW_IP_VERSION_.NET_FW_IP_VERSION_V4, port, null, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, out object allowed, out _);
            return (bool)allowed;
        }

        [Fact]
        public void OpenFirewallPort_AddsInboundTcpAllowRule()
        {
            FirewallOperations.OpenFirewallPort("5000");

            var rule = Rules().Single(r => r.Name == FirewallOperations.RULE_NAME + "_5000");
            Assert.True(rule.Enabled);
            Assert.Equal("5000", rule.LocalPorts);
            Assert.Equal(NET_FW_ACTION_.NET_FW_ACTION_ALLOW, rule.Action);
            Assert.Equal(NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN, rule.Direction);
        }

        [Fact]
        public void PortCheckOK_WithFirewallOn_OpensBothServicePorts()
        {
            FirewallOperations.GetFirewallManager().LocalPolicy.CurrentProfile.FirewallEnabled = true;
            try
            {
                Assert.True(FirewallOperations.isFirewallOn());
                Assert.False(Allowed(31232));

                Assert.True(FirewallOperations.PortCheckOK());

                Assert.True(Allowed(31231));
                Assert.True(Allowed(31232));
            }
            finally
            {
                FirewallOperations.GetFirewallManager().LocalPolicy.CurrentProfile.FirewallEnabled = false;
            }
        }
    }
}
