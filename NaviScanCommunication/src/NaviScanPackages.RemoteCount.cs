using System.Runtime.InteropServices;

namespace NaviScanCommunication
{
    public static partial class NaviScanPackages
    {
        /// <summary>Payload of ONLINE_BACKEND_EXTERNAL_CONNECTIONS_CHANGED: how many external clients are connected.</summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RemoteCount
        {
            public int count;
        }
    }
}
