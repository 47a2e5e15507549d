/*
 * Gathers the unicast addresses of every network interface that is up and supports IPv4 or IPv6 or
 * is a loopback. Loopback and IPv6 addresses are included alongside IPv4 ones.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Alvetro.Utils.AlvetroIO
{
    public class NetUtils
    {
        public static List<IPAddress> getIPs()
        {
            List<IPAddress> ips = new List<IPAddress>();

            List<NetworkInterface> nics = new List<NetworkInterface>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                if (
                    (
                        ni.Supports(NetworkInterfaceComponent.IPv4)
                        || ni.Supports(NetworkInterfaceComponent.IPv6)
                        || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    )
                    && ni.OperationalStatus == OperationalStatus.Up
                    )
                {
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        // Skips addresses whose suffix is built from the link-layer (hardware)
                        // address, i.e. IPv6 addresses formed that way.
                        if (ip.SuffixOrigin != SuffixOrigin.LinkLayerAddress)
                            ips.Add(ip.Address);
                    }

                    nics.Add(ni);
                }

            return ips;
        }
    }
}
