using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Alvetro.Common.AlertCenter;
using NaviModel;

namespace Tests.Vellevan
{
    /// <summary>What the 056 tests share: RovBridge.dll loaded as the program loads it, waiting, the Velbemex framing.</summary>
    static class Bridge
    {
        /// <summary>
        /// RovBridge.dll as the program's debug commands load it: by path, from the folder NaviModel.exe is installed in.
        /// </summary>
        public static Assembly Load() =>
            Assembly.LoadFile(Path.Combine(Path.GetDirectoryName(typeof(DataModel).Assembly.Location), "RovBridge.dll"));

        public static bool WaitFor(Func<bool> done, int seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>One Velbemex frame: big-endian type, version, header size and body size, the body, two trailing bytes.</summary>
        public static byte[] Frame(short type, byte[] body)
        {
            int n = body.Length;
            byte[] header = { (byte)(type >> 8), (byte)type, 0, 100, 1, 0, (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n };
            return header.Concat(body).Concat(new byte[2]).ToArray();
        }

        /// <summary>Connects to a local listener that its owner has just started on another thread.</summary>
        public static TcpClient Connect(int port)
        {
            for (int i = 0; ; i++)
            {
                try { return new TcpClient("127.0.0.1", port); }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
        }
    }

    /// <summary>The alerts raised while it is open, as the program's alarm window receives them.</summary>
    sealed class Alerts : EAlertCenter.IAlertObserver, IDisposable
    {
        public readonly ConcurrentQueue<EAlertCenter.AlertData> Raised = new ConcurrentQueue<EAlertCenter.AlertData>();
        public Alerts()
        {
            // As the program's main window does when it opens (a window closed before in this process stopped them).
            EAlertCenter.Instance().Initialize();
            EAlertCenter.Instance().Register(this);
        }
        public void OnNewAlertData(EAlertCenter.AlertData data) => Raised.Enqueue(data);
        public void Dispose() => EAlertCenter.Instance().Unregister(this);
    }
}
