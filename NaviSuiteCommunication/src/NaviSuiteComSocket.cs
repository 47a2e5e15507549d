/*
 * Wraps one TCP connection that connects on construction, sends queued byte arrays one at a time,
 * and cuts the incoming stream into messages using a caller-supplied sizing callback. All progress
 * happens in asynchronous socket callbacks, and the disconnected and error flags gate each step.
 * Every outcome reaches the owner through a single callback as a NaviSuiteComSocketEventArgs. A
 * static watchdog task shared by all instances checks each monitored connection once a second and
 * turns a failed one into a ConnectionError. Disconnected and ConnectionError are final events:
 * after either, the callback is dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Sockets;

namespace NaviSuiteCommunication
{
    internal class NaviSuiteComSocket
    {
        private Action<NaviSuiteComSocketEventArgs>         event_handler;

        private Socket                                      socket;
        /// <summary>
        /// Is true until the connect completes and again after a disconnect; sends and receives are
        /// skipped while it is set.
        /// </summary>
        private bool                                        disconnected;
        /// <summary>
        /// Is set by ReportError and never cleared, so a failed instance stays closed and a new
        /// instance is needed to reconnect.
        /// </summary>
        private bool                                        error;

        /// <summary>
        /// Is shared by every instance and holds a null sentinel that marks the end of each
        /// watchdog pass.
        /// </summary>
        private static ConcurrentQueue
                        <NaviSuiteComSocket>                live_connections_for_monitoring;
        private static Task                                 watch_dog;
        private static void
        WatchForSocketErrors(NaviSuiteComSocket socket)
        {
            // Callers that race here each build a queue, but only the one whose CompareExchange
            // installs it starts the watchdog. The others' queues are dropped, and every caller
            // enqueues into the installed queue.
            if(live_connections_for_monitoring == null)
            {
                ConcurrentQueue
                    <NaviSuiteComSocket>  c = new ConcurrentQueue<NaviSuiteComSocket>();
                // Each pass dequeues and re-enqueues entries until it meets this null. It then
                // puts the null back at the tail and sleeps.
                c.Enqueue(null);
                if(Interlocked.CompareExchange
                    (ref live_connections_for_monitoring, c, null)
                    == null)
                {
                    watch_dog = new Task(() =>
                    {
                        byte[] test_byte = new byte[1];
                        while(true)
                        {
                            Thread.Sleep(1000);
                            NaviSuiteComSocket conn = null;
                            do
                            {
                                live_connections_for_monitoring.TryDequeue(out conn);
                                bool keep = true;
                                if(conn != null)
                                {
                                    try
                                    {
                                        if(conn.disconnected)
                                        {
                                            // A disconnected connection leaves monitoring because
                                            // it is not re-enqueued.
                                            keep = false;
                                        }
                                        else
                                        {
                                            // A peek, made only once the socket polls readable, throws
                                            // if the connection has failed, which sends it to ReportError.
                                            conn.socket.ReceiveTimeout = 10 * 1000;
                                            if(conn.socket.Poll(0, SelectMode.SelectRead))
                                                conn.socket.Receive(test_byte, 1, SocketFlags.Peek | SocketFlags.Partial);
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        keep = false;
                                        conn.ReportError(e);
                                    }
                                }

                                // For null, keep stays true, so the sentinel is re-enqueued and
                                // the next pass ends at the same place.
                                if(keep)
                                    live_connections_for_monitoring.Enqueue(conn);
                            } while(conn != null);
                        }
                    }, TaskCreationOptions.LongRunning);

                    watch_dog.Start();
                }
            }

            live_connections_for_monitoring.Enqueue(socket);
        }


        /// <summary>
        /// Receives the buffer and the number of bytes held. It returns a positive count to read
        /// next, or zero or less when a full message is present; in that case, rx_buffer_used plus
        /// the result is that message's length.
        /// </summary>
        private System.Func<byte[], int, int>               rx_buffer_control;
        private int                                         rx_buffer_used;
        /// <summary>
        /// Is sized to max_rx_buffer once and never grows, so the read counts the callback returns
        /// must fit within it.
        /// </summary>
        private byte[]                                      rx_buffer;

        private ConcurrentQueue<byte[]>                     send_queue;
        private int                                         tx_buffer_sent;
        /// <summary>
        /// Holds the message being sent, or null when no send is in progress; tx_buffer_sent counts
        /// the bytes of it the socket has accepted so far.
        /// </summary>
        private byte[]                                      tx_buffer;


        public
        NaviSuiteComSocket
            (
                Action<NaviSuiteComSocketEventArgs> event_callback,
                string                              host_or_ip,
                int                                 port,
                uint                                max_rx_buffer,
                System.Func<byte[], int, int>       rx_buffer_callback
            )
        {
            if (event_callback == null)
                throw new ArgumentNullException(nameof(event_callback));

            event_handler = event_callback;
            // Starts true, so EnqueueSendEvent called before the connect completes only queues the
            // buffer.
            disconnected = true;
            error = false;

            rx_buffer_control = rx_buffer_callback;
            rx_buffer_used = 0;
            rx_buffer = new byte[max_rx_buffer];

            send_queue = new ConcurrentQueue<byte[]>();

            // The connect starts here, so the TryConnect event reaches event_callback before the
            // constructor returns.
            Connect(host_or_ip, port);
        }


        private void
        Connect(string host_or_ip, int port)
        {
            try
            {
                ReportEvent(NaviSuiteComSocketEventKind.TryConnect);
                // An IPv6 socket with IPv6Only turned off accepts both IPv4 and IPv6 addresses, so
                // host_or_ip may resolve to either.
                socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                socket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                socket.BeginConnect(host_or_ip, port, ConnectedCb, null);
            }
            catch(Exception e) { ReportError(e); }
        }


        private void
        ConnectedCb(IAsyncResult iar)
        {
            try
            {
                socket.EndConnect(iar);
                ReportEvent(NaviSuiteComSocketEventKind.Connected);
                // Is cleared after the Connected event, so a send queued from that handler waits
                // in the queue and is picked up by the call below.
                disconnected = false;
                WatchForSocketErrors(this);
                // Buffers queued before the connect completed are sent now.
                ScheduleNewTxWhenIdle();
            }
            catch(Exception e) { ReportError(e); }

            // Also runs after a failed connect; Receive then returns at once because error is set.
            rx_buffer_used = 0;
            Receive(rx_buffer_control(rx_buffer, rx_buffer_used));
        }


        public void
        EnqueueSendEvent(byte[] buffer)
        {
            if(buffer == null)
                throw new ArgumentNullException(nameof(buffer));
            send_queue.Enqueue(buffer);
            ScheduleNewTxWhenIdle();
        }


        /// <summary>
        /// tx_buffer acts as a lock: only the caller that swaps it from null owns the send, so only
        /// one send runs at a time. Nothing is claimed before the connect completes.
        /// </summary>
        private void
        ScheduleNewTxWhenIdle()
        {
            byte[] msg = null;
            if(!disconnected && send_queue.TryPeek(out msg) &&
                Interlocked.CompareExchange(ref tx_buffer, msg, null) == null)
            {
                // The item dequeued is the one peeked, because only the caller that claimed
                // tx_buffer dequeues.
                tx_buffer_sent = 0;
                send_queue.TryDequeue(out msg);
                Send();
            }
        }


        private void
        Send()
        {
            // Nothing is sent while disconnected or after an error.
            if(disconnected || error)
                return;
            try
            {
                socket.BeginSend(tx_buffer, tx_buffer_sent, tx_buffer.Length - tx_buffer_sent,
                                 SocketFlags.None, SendCb, null);
            }
            catch(Exception e) { ReportError(e); }
        }


        private void
        SendCb(IAsyncResult iar)
        {
            if(disconnected || error)
                return;
            try
            {
                int bytes = socket.EndSend(iar);
                // Zero bytes sent is treated as the peer being gone, which starts a disconnect.
                if(bytes == 0)
                {
                    Disconnect();
                    return;
                }

                tx_buffer_sent += bytes;
                if(tx_buffer_sent.CompareTo(tx_buffer.Length) >= 0)
                {
                    ReportTx(tx_buffer);
                    // Releases the send slot before scheduling so the next queued buffer can claim
                    // it.
                    Interlocked.CompareExchange(ref tx_buffer, null, tx_buffer);
                    ScheduleNewTxWhenIdle();
                }
                else
                    Send();
            }
            catch(Exception e) { ReportError(e); }
        }


        private void
        Receive(int rx_buffer_recieve_bytes)
        {
            if(disconnected || error)
                return;
            try
            {
                socket.BeginReceive(rx_buffer, rx_buffer_used, rx_buffer_recieve_bytes,
                                    SocketFlags.None, ReceiveCb, null);
            }
            catch(Exception e) { ReportError(e); }
        }


        private void
        ReceiveCb(IAsyncResult iar)
        {
            if(disconnected || error)
                return;

            try
            {
                int bytes = socket.EndReceive(iar);
                if(bytes == 0)
                {
                    Disconnect();
                    return;
                }

                rx_buffer_used += bytes;
                int rx_buffer_recieve_bytes = rx_buffer_control(rx_buffer, rx_buffer_used);
                // Loops while the callback reports a full message, so one read that carries
                // several messages delivers all of them. For example, with 30 bytes held and a
                // result of -10, a 20-byte message is reported and the 10 trailing bytes move to
                // the front.
                while(rx_buffer_recieve_bytes <= 0)
                {
                    int rx_buffer_bytes_read = rx_buffer_used + rx_buffer_recieve_bytes;
                    // A fresh copy is handed out because rx_buffer is reused for the next read.
                    byte [] temp = new byte[rx_buffer_bytes_read];
                    Array.Copy(rx_buffer, temp, rx_buffer_bytes_read);
                    ReportRx(temp);
                    Array.Copy(rx_buffer, rx_buffer_bytes_read,
                               rx_buffer, 0, rx_buffer_used - rx_buffer_bytes_read);
                    rx_buffer_used -= rx_buffer_bytes_read;
                    rx_buffer_recieve_bytes = rx_buffer_control(rx_buffer, rx_buffer_used);
                }
            }
            catch(Exception e) { ReportError(e); }

            // Asks for the next read size from whatever remains after every full message is
            // extracted.
            Receive(rx_buffer_control(rx_buffer, rx_buffer_used));
        }


        public void
        Disconnect()
        {
            if(disconnected || error)
                return;
            try
            {
                // Shutdown stops further sends and receives before the asynchronous disconnect
                // starts.
                socket.Shutdown(SocketShutdown.Both);
                socket.BeginDisconnect(false, DisconnectedCb, null);
            }
            catch(Exception e) { ReportError(e); }
        }


        private void
        DisconnectedCb(IAsyncResult iar)
        {
            if(disconnected || error)
                return;
            // Is set before EndDisconnect, so callbacks still pending return without touching the
            // socket.
            disconnected = true;
            try
            {
                socket.EndDisconnect(iar);
                socket.Dispose();
                // Passing true makes Disconnected the last event delivered.
                ReportEvent(NaviSuiteComSocketEventKind.Disconnected, true);
            }
            catch(Exception e) { ReportError(e); }
        }


        private void
        ReportRx(byte[] buffer)
        {
            NaviSuiteComSocketEventArgs ea = new NaviSuiteComSocketEventArgs();
            ea.kind = NaviSuiteComSocketEventKind.IncomingMessage;
            ea.raw_msg = buffer;
            ReportEvent(ea);
        }


        private void
        ReportTx(byte[] buffer)
        {
            NaviSuiteComSocketEventArgs ea = new NaviSuiteComSocketEventArgs();
            ea.kind = NaviSuiteComSocketEventKind.OutgoingMessage;
            ea.raw_msg = buffer;
            ReportEvent(ea);
        }


        private void
        ReportError(Exception exc)
        {
            // Only the first error is handled; later ones, such as those from pending callbacks
            // after the socket is disposed, return here.
            bool prev_error = error;
            error = true;
            if(prev_error)
                return;

            // Cleanup failures are swallowed so the ConnectionError event is still reported.
            try
            {
                if(!disconnected)
                {
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Disconnect(false);
                }
                socket.Dispose();
            }
            catch {}

            NaviSuiteComSocketEventArgs ea = new NaviSuiteComSocketEventArgs();
            ea.kind = NaviSuiteComSocketEventKind.ConnectionError;
            ea.exception = exc;
            ReportEvent(ea, true);
        }


        private void
        ReportEvent(NaviSuiteComSocketEventKind kind, bool last_event = false)
        {
            ReportEvent(new NaviSuiteComSocketEventArgs(kind), last_event);
        }


        private void
        ReportEvent(NaviSuiteComSocketEventArgs ea, bool last_event = false)
        {
            ea.timestamp = NaviSuiteComUtils.GetMilliSecondsSinceUnixEpocUtc();
            // The handler is read once before it is cleared, so a last event is still delivered
            // while any event after it finds null.
            var eh = event_handler;
            if(last_event)
                event_handler = null;
            if(eh != null)
                eh(ea);
        }
    }
}
