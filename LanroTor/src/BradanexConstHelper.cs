/*
 * Shared constants: the QoS file name, its full path under the application base directory, and the
 * DDS domain number.
 */
using System.IO;

namespace LanroTor
{
    internal static class BradanexConstHelper
    {
        internal const string BradanexQosFileName = "BradanexQos.xml";

        internal static string BradanexQosFilePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, BradanexQosFileName);

        internal const int BradanexDDSDomain = 42;
    }
}
