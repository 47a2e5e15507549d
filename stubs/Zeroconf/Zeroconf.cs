// Stand-in for the Zeroconf library (mDNS / DNS-SD service browsing), which no registry serves: the members 056
// calls. There is no network service to discover here: ResolveAsync waits out its scan time as the library does
// and returns the hosts it heard from, which is none.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zeroconf
{
    /// <summary>One advertised service of a host.</summary>
    public interface IService
    {
        string Name { get; }
        int Port { get; }
        /// <summary>The TXT record sets of the service, each as key/value pairs.</summary>
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    /// <summary>A host that answered, with its services keyed by service name.</summary>
    public interface IZeroconfHost
    {
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public static class ZeroconfResolver
    {
        /// <summary>
        /// Browses for the given service type (e.g. "_http._tcp.local.") for scanTime and returns the hosts that
        /// answered. No query goes out (no network service here), so retries and retryDelayMilliseconds have
        /// nothing to repeat.
        /// </summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, int retries, int retryDelayMilliseconds)
        {
            if (string.IsNullOrEmpty(protocol))
                throw new ArgumentNullException(nameof(protocol));
            var hosts = new List<IZeroconfHost>();
            await Task.Delay(scanTime).ConfigureAwait(false);
            return hosts;
        }
    }
}
