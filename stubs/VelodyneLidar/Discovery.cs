// Stand-in for the Velodyne lidar driver's device discovery (namespace VelodyneLidar), which no registry serves and
// whose sensor is not attached here. It listens for UDP datagrams on the given endpoint and asks its
// detectors whether a datagram comes from a known device; VelodyneDiscover knows the Velodyne data packet as the
// public Velodyne user manuals describe it (1206 bytes: 12 blocks starting 0xFF 0xEE, a 4-byte timestamp, the
// return mode byte and the product id byte).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VelodyneLidar
{
    /// <summary>A device that answered on the network.</summary>
    public class UdpDeviceParameters
    {
        public IPEndPoint RemoteEndpoint;
        public string Brand;
        public string Model;
    }

    /// <summary>A Velodyne sensor and the protocol its data packets follow (null for a model this driver cannot decode).</summary>
    public class VelodyneParameters : UdpDeviceParameters
    {
        public VelodyneSpec VelodyneDeviceSpec;
    }

    public class UdpDeviceDetectorEventArgs : EventArgs
    {
        public Exception exception;
    }

    /// <summary>Recognises one kind of device from a datagram it sent; null when the datagram is not one of its kind.</summary>
    public interface IUdpDeviceDetector
    {
        UdpDeviceParameters Detect(byte[] datagram, IPEndPoint from);
    }

    /// <summary>Recognises Velodyne data packets.</summary>
    public class VelodyneDiscover : IUdpDeviceDetector
    {
        public UdpDeviceParameters Detect(byte[] datagram, IPEndPoint from)
        {
            if (datagram.Length != VelodyneSpec.DataPacketLength || datagram[0] != 0xFF || datagram[1] != 0xEE)
                return null;
            byte productId = datagram[VelodyneSpec.DataPacketLength - 1];
            var spec = VelodyneSpec.FromPacket(datagram);
            return new VelodyneParameters
            {
                RemoteEndpoint = from,
                Brand = "Velodyne",
                Model = spec?.Model ?? string.Format("unknown product 0x{0:X2}", productId),
                VelodyneDeviceSpec = spec,
            };
        }
    }

    /// <summary>
    /// Listens on an endpoint on a thread of its own and keeps the devices its detectors recognise; a device not heard
    /// from for forget_after_s seconds is dropped from the list.
    /// </summary>
    public class UdpDeviceDiscoverer
    {
        private readonly Action<Exception> onError;
        private readonly IPEndPoint endpoint;
        private readonly double forget_after_s;
        private readonly List<IUdpDeviceDetector> detectors = new List<IUdpDeviceDetector>();
        private readonly Dictionary<string, Tuple<UdpDeviceParameters, DateTime>> detected = new Dictionary<string, Tuple<UdpDeviceParameters, DateTime>>();
        private UdpClient client;
        private Thread thread;

        /// <summary>Raised when the socket fails while listening.</summary>
        public event EventHandler<UdpDeviceDetectorEventArgs> Error;

        /// <param name="onError">called when a detector fails on a datagram</param>
        public UdpDeviceDiscoverer(Action<Exception> onError, IPEndPoint endpoint, double forget_after_s)
        {
            this.onError = onError;
            this.endpoint = endpoint;
            this.forget_after_s = forget_after_s;
        }

        public void AddDetector(IUdpDeviceDetector detector)
        {
            detectors.Add(detector);
        }

        /// <summary>Binds the endpoint (throws when it is in use) and starts listening.</summary>
        public void Start()
        {
            client = new UdpClient(endpoint);
            thread = new Thread(Listen) { IsBackground = true, Name = "UdpDeviceDiscoverer " + endpoint };
            thread.Start();
        }

        public void Stop()
        {
            var c = client;
            client = null;
            c?.Close();
        }

        public IEnumerable<UdpDeviceParameters> GetDetectedDevices()
        {
            lock (detected)
            {
                DateTime oldest = DateTime.Now.AddSeconds(-forget_after_s);
                foreach (var key in detected.Where(d => d.Value.Item2 < oldest).Select(d => d.Key).ToList())
                    detected.Remove(key);
                return detected.Values.Select(d => d.Item1).ToList();
            }
        }

        private void Listen()
        {
            var c = client;
            while (client == c)
            {
                byte[] datagram;
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    datagram = c.Receive(ref from);
                }
                catch (Exception e)
                {
                    if (client == c)
                        Error?.Invoke(this, new UdpDeviceDetectorEventArgs { exception = e });
                    return;
                }
                foreach (var detector in detectors)
                {
                    try
                    {
                        var device = detector.Detect(datagram, from);
                        if (device == null)
                            continue;
                        lock (detected)
                            detected[from + " " + device.Brand + " " + device.Model] = Tuple.Create(device, DateTime.Now);
                        break;
                    }
                    catch (Exception e)
                    {
                        onError?.Invoke(e);
                    }
                }
            }
        }
    }
}
