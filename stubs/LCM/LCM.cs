// Stand-in for the LCM .NET binding (LCM.LCM, LCMSubscriber, LCMDataInputStream), which no registry serves:
// the members 056 calls, and Publish for its peers. A message published on an LCM instance reaches, within this
// process, every subscriber of every instance opened on the same provider URL (options such as ?ttl= aside)
// whose channel pattern matches (LCM's rule: the pattern is a regular expression that must match the whole
// channel name). Each instance delivers on its own receive thread, as LCM does; no network traffic is made.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace LCM
{
    /// <summary>Receives the messages of the channels it subscribed to, on the instance's receive thread.</summary>
    public interface LCMSubscriber
    {
        void MessageReceived(LCM lcm, string channel, LCMDataInputStream ins);
    }

    /// <summary>One received message, read as a stream.</summary>
    public class LCMDataInputStream
    {
        readonly byte[] data;
        int pos;

        public LCMDataInputStream(byte[] data)
        {
            this.data = data;
        }

        /// <summary>Bytes left to read.</summary>
        public int Available => data.Length - pos;

        /// <summary>Fills the whole buffer, or throws EndOfStreamException when fewer bytes are left.</summary>
        public void ReadFully(byte[] b)
        {
            if (b.Length > Available)
                throw new EndOfStreamException();
            Buffer.BlockCopy(data, pos, b, 0, b.Length);
            pos += b.Length;
        }
    }

    public class LCM
    {
        static readonly object registryLock = new object();
        static readonly Dictionary<string, List<LCM>> instancesByUrl = new Dictionary<string, List<LCM>>();

        readonly string[] urls;
        readonly List<KeyValuePair<Regex, LCMSubscriber>> subscriptions = new List<KeyValuePair<Regex, LCMSubscriber>>();
        readonly BlockingCollection<Tuple<string, byte[]>> received = new BlockingCollection<Tuple<string, byte[]>>();
        readonly Thread receiveThread;
        bool closed;

        /// <summary>Opens an instance on the given provider URLs (e.g. "udpm://239.255.76.67:7667?ttl=1").</summary>
        public LCM(string[] urls)
        {
            this.urls = urls;
            lock (registryLock)
            {
                foreach (string url in this.urls.Select(Provider))
                {
                    if (!instancesByUrl.TryGetValue(url, out List<LCM> list))
                        instancesByUrl[url] = list = new List<LCM>();
                    list.Add(this);
                }
            }
            receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "LCM receive" };
            receiveThread.Start();
        }

        /// <summary>Subscribes to every channel that the regular expression matches as a whole.</summary>
        public void Subscribe(string channel, LCMSubscriber sub)
        {
            lock (subscriptions)
                subscriptions.Add(new KeyValuePair<Regex, LCMSubscriber>(new Regex("^(?:" + channel + ")$"), sub));
        }

        public int NumSubscriptions
        {
            get { lock (subscriptions) return subscriptions.Count; }
        }

        /// <summary>Sends a message to the subscribers of all instances open on this instance's URLs.</summary>
        public void Publish(string channel, byte[] data, int offset, int length)
        {
            if (closed)
                throw new InvalidOperationException("LCM instance is closed");
            var copy = new byte[length];
            Buffer.BlockCopy(data, offset, copy, 0, length);
            List<LCM> targets;
            lock (registryLock)
                targets = urls.Select(Provider).SelectMany(u => instancesByUrl.TryGetValue(u, out List<LCM> l) ? l : new List<LCM>()).Distinct().ToList();
            foreach (LCM lcm in targets)
                lcm.received.Add(Tuple.Create(channel, copy));
        }

        /// <summary>The provider part of a URL: its options (after '?', e.g. ttl) do not change who on this host receives.</summary>
        static string Provider(string url)
        {
            int q = url.IndexOf('?');
            return q < 0 ? url : url.Substring(0, q);
        }

        void ReceiveLoop()
        {
            foreach (Tuple<string, byte[]> m in received.GetConsumingEnumerable())
            {
                List<LCMSubscriber> subs;
                lock (subscriptions)
                    subs = subscriptions.Where(s => s.Key.IsMatch(m.Item1)).Select(s => s.Value).ToList();
                foreach (LCMSubscriber sub in subs)
                    sub.MessageReceived(this, m.Item1, new LCMDataInputStream(m.Item2));
            }
        }

        /// <summary>Stops receiving and leaves the URLs; later publishes to this instance's URLs no longer reach it.</summary>
        public void Close()
        {
            if (closed)
                return;
            closed = true;
            lock (registryLock)
            {
                foreach (string url in urls.Select(Provider))
                    if (instancesByUrl.TryGetValue(url, out List<LCM> list))
                        list.Remove(this);
            }
            received.CompleteAdding();
        }
    }
}
