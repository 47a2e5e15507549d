// Stand-in for the Zeroconf library (mDNS / DNS-SD service browsing), which no registry serves. There is no
// network service to discover here: ResolveAsync waits out the scan as the library does (scanTime for each of
// the retries, with retryDelayMilliseconds between them) and returns the hosts it heard from, which is none.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Zeroconf
{
    /// <summary>One advertised service of a host.</summary>
    public interface IService
    {
        string Name { get; }
        int Port { get; }
        int Ttl { get; }
        /// <summary>The TXT record sets of the service, each as key/value pairs.</summary>
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    /// <summary>A host that answered, with its services keyed by service name.</summary>
    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string Id { get; }
        string IPAddress { get; }
        IReadOnlyList<string> IPAddresses { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    public static class ZeroconfResolver
    {
        /// <summary>Browses for the given service type (e.g. "_http._tcp.local.") and returns the hosts that answered.</summary>
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default(TimeSpan), int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (string.IsNullOrEmpty(protocol))
                throw new ArgumentNullException(nameof(protocol));
            if (scanTime == default(TimeSpan))
                scanTime = TimeSpan.FromSeconds(2);
            var hosts = new List<IZeroconfHost>();
            // One scan: nothing answers, so no retry is needed either (the library retries only failed sends).
            await Task.Delay(scanTime, cancellationToken).ConfigureAwait(false);
            return hosts;
        }
    }
}
