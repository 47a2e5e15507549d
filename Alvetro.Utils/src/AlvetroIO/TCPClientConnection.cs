/*
 * Keeps one TCP connection to a remote endpoint, delivers each chunk of received bytes through
 * OnDataReceived and reports progress through OnStateChanged. Connect starts BeginConnect.
 * ConnectCallBack takes the stream, raises CONNECTED and starts a read loop in which each
 * ReceiveCallback hands over a chunk and queues the next read. Dispose and InitializeClient flip
 * the isDisposed and isInitialized flags, and every reconnect or endpoint change runs them in that
 * order before connecting again. The endpoint and the auto-reconnect flag are the only state
 * passed to ESerializer.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Alvetro.Utils.AlvetroIO
{
    public class TCPClientConnection : ESerializable, IDisposable
    {
        /// <summary>
        /// Receives a new array sized to the bytes read in one call, so it holds at most
        /// BUFFER_SIZE bytes.
        /// </summary>
        public delegate void DataReceived(byte[] data);

        public delegate void StateChanged(CONNECTION_STATE newState);

        public enum CONNECTION_STATE
        {
            CONNECTED,
            CONNECTING,
            CLOSING,
            DISCONNECTED
        }

        public event DataReceived OnDataReceived;
        public event StateChanged OnStateChanged;

        private const int BUFFER_START_INDEX = 0;
        /// <summary>
        /// One read returns at most 1024 bytes, so data larger than that reaches OnDataReceived
        /// over several calls.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

        private IPEndPoint remoteEndPoint;

        private NetworkStream stream;
        private TcpClient client;

        /// <summary>
        /// InitializeClient sets this to true and isDisposed to false, and Dispose does the
        /// reverse, so each method does its work only once per teardown and rebuild cycle.
        /// </summary>
        private bool isInitialized;
        private bool isDisposed;

        private bool autoReconnect;

        public bool Connected
        {
            get
            {
                // After Dispose the client is null, so this reads false.
                return client?.Connected ?? false;
            }
        }

        /// <summary>
        /// Only builds the TcpClient; nothing connects until Connect is called.
        /// </summary>
        public TCPClientConnection(IPEndPoint remoteEndPoint, bool autoReconnect = false)
        {
            this.remoteEndPoint = remoteEndPoint;
            this.autoReconnect = autoReconnect;
            InitializeClient();
        }

        public TCPClientConnection(IPAddress remoteIPAddress, int remotePort, bool autoReconnect = false) : this(new IPEndPoint(remoteIPAddress, remotePort), autoReconnect)
        {
        }

        /// <summary>
        /// Leaves remoteEndPoint null, so ChangeEndPoint or Serialize must supply it before Connect
        /// or GetConnectionUri is used.
        /// </summary>
        public TCPClientConnection()
        {
            InitializeClient();
        }

        ~TCPClientConnection()
        {
            // If the object was not already disposed, CLOSING is raised from the finalizer thread.
            Dispose();
        }

        public void InitializeClient()
        {
            if (isInitialized)
            {
                Console.WriteLine($"[INITIALIZE] TCP client communication object has already been initialized");
                return;
            }

            Console.WriteLine($"[INITIALIZE] Initializing TCP client communication object");

            client = new TcpClient();

            isInitialized = true;
            isDisposed = false;
        }

        /// <summary>
        /// Dispose must come first because it clears isInitialized, which lets InitializeClient
        /// build a new client; subscribers see CLOSING and then CONNECTING.
        /// </summary>
        private void Reconnect()
        {
            Dispose();
            InitializeClient();

            OnStateChanged?.Invoke(CONNECTION_STATE.CONNECTING);
            Connect();
        }

        private void DisposeStream()
        {
            if (stream == null) return;
            stream.Close();
            stream.Dispose();
            // Setting the field to null is what ReceiveCallback checks to stop the read loop.
            stream = null;
        }

        private void DisposeClient()
        {
            if (client == null) return;
            client.Close();
            client.Dispose();
            client = null;
        }

        public EUri GetConnectionUri()
        {
            return new EUri
            {
                Scheme = "tcp",
                Host = this.remoteEndPoint.Address.ToString(),
                Port = this.remoteEndPoint.Port
            };
        }

        public bool ChangeEndPoint(EUri uri)
        {
            // IPAddress.Parse runs outside the other overload's try block, so a host that is not
            // an IP literal throws to the caller and does not return false.
            return ChangeEndPoint(IPAddress.Parse(uri.Host), uri.Port);
        }

        /// <summary>
        /// Returns true once a connect attempt has started, not once it succeeds. Connect catches
        /// its own errors, so false comes from Dispose or the IPEndPoint constructor, for example a
        /// port outside 0–65535.
        /// </summary>
        public bool ChangeEndPoint(IPAddress ipAddress, int port)
        {
            try
            {
                Dispose();
                remoteEndPoint = new IPEndPoint(ipAddress, port);
                InitializeClient();
                Connect();
                return true;
            } catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                Console.WriteLine($"[DISPOSE] TCP client communication object has already been disposed");
                return;
            }

            Console.WriteLine($"[DISPOSE] Disposing TCP client communication object");

            DisposeStream();
            DisposeClient();

            isDisposed = true;
            isInitialized = false;

            // CLOSING is raised even if nothing was ever connected.
            OnStateChanged?.Invoke(CONNECTION_STATE.CLOSING);
        }

        public void Connect()
        {
            try
            {
                // Dispose leaves client null, so this rebuilds it.
                if (client == null) InitializeClient();

                // An already connected client is torn down and rebuilt before a new BeginConnect.
                if (client.Connected)
                {
                    Dispose();
                    InitializeClient();
                }
                
                // Returns at once; the outcome arrives in ConnectCallBack.
                client.BeginConnect(remoteEndPoint.Address, remoteEndPoint.Port, ConnectCallBack, null);
            } catch (Exception e)
            {
                Console.WriteLine($"[CONNECT] Error encountered while starting to connect {remoteEndPoint.Address}:{remoteEndPoint.Port}: {e.ToString()}");
            }
        }

        private void ConnectCallBack(IAsyncResult result)
        {
            try
            {
                // Throws SocketException when the remote refuses or cannot be reached.
                client.EndConnect(result);

                if (Connected)
                {
                    Console.WriteLine($"[CONNECT] Successfully connected to {remoteEndPoint.Address}:{remoteEndPoint.Port}");

                    if (stream != null) DisposeStream();
                    stream = client.GetStream();
                    // CONNECTED is raised once the stream exists, so a Send made from this handler
                    // goes out.
                    OnStateChanged?.Invoke(CONNECTION_STATE.CONNECTED);
                    BeginReceiving();
                }
            } catch (ObjectDisposedException e)
            {
                // Reached when the client was disposed while the connect was pending; no retry
                // follows.
                Console.WriteLine($"[CONNECT] Error encountered while connecting to {remoteEndPoint.Address}:{remoteEndPoint.Port}: {e.ToString()}");
            } catch (SocketException)
            {
                Console.WriteLine($"[CONNECT] Failed to connect to {remoteEndPoint.Address}:{remoteEndPoint.Port}");
                // The retry starts at once, with no delay, on the same client, and CONNECTING is
                // raised for each attempt.
                if (autoReconnect)
                {
                    OnStateChanged?.Invoke(CONNECTION_STATE.CONNECTING);
                    Connect();
                }
            } catch (Exception e)
            {
                Console.WriteLine($"[CONNECT] Error encountered while connecting to {remoteEndPoint.Address}:{remoteEndPoint.Port}: {e.ToString()}");
            }
        }

        public void Send(byte[] data)
        {
            try
            {
                // Data is dropped without any notice when not connected or when it is null or
                // empty.
                if (!Connected) return;
                if (data == null) return;
                if (data.Length == 0) return;
                // The returned task is not awaited, so Send returns before the write finishes.
                stream?.WriteAsync(data, 0, data.Length);
            } catch (Exception e)
            {
                Console.WriteLine($"[SEND] Error encountered while sending: {e.ToString()}");
            }
        }

        private void BeginReceiving()
        {
            var buffer = new byte[BUFFER_SIZE];
            // The buffer travels as the async state so that ReceiveCallback can recover it.
            stream.BeginRead(buffer, BUFFER_START_INDEX, BUFFER_SIZE, ReceiveCallback, buffer);
        }

        private void ReceiveCallback(IAsyncResult result)
        {
            try
            {
                // A null stream means Dispose ran, and the read loop ends here.
                if (stream == null) return;

                var bytes = (byte[])result.AsyncState;

                var length = stream.EndRead(result);

                // A read of zero bytes means the remote side closed the connection.
                if (length > 0)
                {
                    var data = new byte[length];
                    // Copies only the bytes read: 300 bytes in the 1024-byte buffer give a
                    // 300-byte array.
                    Buffer.BlockCopy(bytes, 0, data, BUFFER_START_INDEX, length);
                    OnDataReceived?.Invoke(data);
                }
                else
                {
                    Console.WriteLine($"[CONNECT] Lost connection to {remoteEndPoint.Address}:{remoteEndPoint.Port}");

                    OnStateChanged?.Invoke(CONNECTION_STATE.DISCONNECTED);

                    // No read is queued from here; after Reconnect, the new connection starts its
                    // own loop in ConnectCallBack.
                    if (autoReconnect) Reconnect();
                    return;
                }

                bytes = new byte[BUFFER_SIZE];
                // Each read gets a new buffer before the loop continues.
                stream.BeginRead(bytes, BUFFER_START_INDEX, BUFFER_SIZE, ReceiveCallback, bytes);

            } catch (ObjectDisposedException e)
            {
                Console.WriteLine($"[RECEIVE] Error encountered while receiving data: {e.ToString()}");
            } catch (NullReferenceException e)
            {
                Console.WriteLine($"[RECEIVE] Error encountered while receiving data: {e.ToString()}");
            } catch (System.IO.IOException)
            {
                // Only counts as a lost connection when Connected is already false. In neither
                // case does this path queue another read.
                if (!Connected)
                {
                    Console.WriteLine($"[CONNECT] Lost connection to {remoteEndPoint.Address}:{remoteEndPoint.Port}");

                    OnStateChanged?.Invoke(CONNECTION_STATE.DISCONNECTED);

                    if (autoReconnect) Reconnect();
                }
            } catch (Exception e)
            {
                Console.WriteLine($"[RECEIVE] Error encountered while receiving data: {e.ToString()}");
            }
        }

        #region E_SERIALIZE
        public void Serialize(ESerializer ser)
        {
            // Only the endpoint and the auto-reconnect flag go through the serializer; the client,
            // the stream and the flags are rebuilt through InitializeClient.
            ser.SerializeIPEndPoint(ref this.remoteEndPoint, "TCPClientRemoteEndPoint");
            ser.SerializeBool(ref autoReconnect, "TCPClientAutoReconnect", false);
        }

        /// <summary>
        /// Left empty because the class has no lists to serialize.
        /// </summary>
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        {
            // A fixed name that does not depend on the runtime type.
            return "TCPClientConnection";
        }
        #endregion
    }
}
