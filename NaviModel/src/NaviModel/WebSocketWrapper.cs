/*
 * Create makes an unconnected client for a URI, and OnMessage sets the handler. Connect then
 * starts a background task that connects and reads messages in a loop. Close cancels the pending
 * work and sends a close. Both builder methods return this, so calls chain. Setting the handler
 * before Connect means no early message goes unhandled. The handler runs on the worker task, not
 * on the caller's thread. A failure to connect or to receive ends the task quietly, and only
 * IsConnected and state show the result.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel
{
    /// <summary>
    /// A websocket client (MerlinWebSocketConnection): Connect starts connecting and then reads
    /// text messages on a worker task, handing each whole message to the OnMessage handler.
    /// </summary>
    public class WebSocketWrapper
    {
        private readonly Uri _uri;
        private readonly ClientWebSocket _ws = new ClientWebSocket();
        /// <summary>
        /// One token is shared by the connect and every receive. Close cancels it, which ends
        /// whichever of them is waiting.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private Action<string, WebSocketWrapper> _onMessage;

        private WebSocketWrapper(string uri)
        {
            // A malformed address throws here, inside Create, before any network work starts.
            _uri = new Uri(uri);
        }

        public static WebSocketWrapper Create(string uri)
        {
            return new WebSocketWrapper(uri);
        }

        /// <summary>The socket's state as text (Connecting, Open, Closed, ...).</summary>
        public string state => _ws.State.ToString();

        public bool IsConnected => _ws.State == WebSocketState.Open;

        public WebSocketWrapper OnMessage(Action<string, WebSocketWrapper> onMessage)
        {
            _onMessage = onMessage;
            return this;
        }

        public WebSocketWrapper Connect()
        {
            // Connect returns at once. IsConnected stays false until the handshake finishes on the
            // worker.
            Task.Run(async () =>
            {
                try
                {
                    await _ws.ConnectAsync(_uri, _cancel.Token);
                    await receiveLoop();
                }
                catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is ObjectDisposedException)
                {
                    // The state then tells the owner the connection is not open.
                }
            });
            return this;
        }

        private async Task receiveLoop()
        {
            // Reads at most 8192 bytes at a time. A larger message arrives in several parts, and
            // the parts are gathered in message until EndOfMessage.
            var buffer = new byte[8192];
            var message = new StringBuilder();
            while (_ws.State == WebSocketState.Open)
            {
                WebSocketReceiveResult r = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), _cancel.Token);
                // When the server starts a close, the client answers it and leaves the loop, which
                // ends the worker task.
                if (r.MessageType == WebSocketMessageType.Close)
                {
                    await _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                    return;
                }
                message.Append(Encoding.UTF8.GetString(buffer, 0, r.Count));
                if (r.EndOfMessage)
                {
                    // The handler gets the whole message, and the builder is then emptied for the
                    // next one.
                    _onMessage?.Invoke(message.ToString(), this);
                    message.Clear();
                }
            }
        }

        public void Close()
        {
            // Cancelling first makes a waiting ReceiveAsync stop. The close handshake is then
            // given up to 1000 ms.
            _cancel.Cancel();
            try
            {
                if (_ws.State == WebSocketState.Open)
                    _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait(1000);
            }
            catch (Exception e) when (e is WebSocketException || e is AggregateException || e is ObjectDisposedException)
            {
            }
        }
    }
}
