/*
 * Receives UDP datagrams on a local IPv4 endpoint and re-raises each message the parser builds
 * from them as OnMessageReceived. The constructor runs Initialize, which binds the socket, starts
 * a background task that polls it, and hooks the parser's event. The polling loop reads up to 2048
 * available bytes at a time and hands them to the parser. Dispose unhooks the event, stops the
 * task and closes the socket, and it clears isInitialized so Initialize can run again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Utils.SPRINT_Nav_Mini.Messages;

namespace Alvetro.Utils.SPRINT_Nav_Mini {
	internal class SPRINT_NavMiniCommunication :
		IDisposable {
		private const int READ_BUFFER_SIZE = 2048;

		public delegate void MessageReceived(HNavMessage message);



		private readonly HNavPackageParser parser = new HNavPackageParser(READ_BUFFER_SIZE);
		private readonly IPEndPoint localEndPoint;


		private CancellationTokenSource cancelTokenSource;
		private Task communicatorTask;
		private Socket socket;
		private bool isInitialized;
		private bool isDisposed;
		private bool isRunning;
		private CancellationToken cancelToken;



		public event MessageReceived OnMessageReceived;


		public SPRINT_NavMiniCommunication( IPEndPoint localEndPoint ) {
			this.localEndPoint = localEndPoint;
			Initialize();
		}
		~SPRINT_NavMiniCommunication() {
			Dispose();
		}


		/// <summary>
		/// Returns early when already initialized; the finally block sets the flag even if binding
		/// or starting the task throws, so a second call does not retry.
		/// </summary>
		public void Initialize() {
			if(isInitialized) {
				return;
			}
			try {
				InitializeSocket();
				StartCommunicatorTask();
				SubscribeEvents();
			} finally {
				isInitialized = true;
				isDisposed = false;
			}
		}
		private void InitializeSocket() {
			socket = new Socket(
				AddressFamily.InterNetwork,
				SocketType.Dgram,
				ProtocolType.Udp
			);
			socket.Bind(localEndPoint);
		}
		private void StartCommunicatorTask() {
			cancelTokenSource = new CancellationTokenSource();
			cancelToken = cancelTokenSource.Token;
			communicatorTask = Task.Factory.StartNew(
				HandleCommunication,
				cancelToken
			);
		}


		private void HandleCommunication() {
			isRunning = true;
			// The loop ends when DisposeCommunicatorTask clears isRunning or cancels the token;
			// exceptions from a read are caught and polling continues.
			while(isRunning) {
				try {
					if(cancelToken.IsCancellationRequested) {
						break;
					}
					bool readSuccess = ProcessRead();
					// Sleeps 5 ms when nothing was read, but only yields with Sleep(0) after a
					// successful read so pending data is picked up quickly.
					if(!readSuccess) {
						Thread.Sleep( 5 );
					} else {
						Thread.Sleep( 0 );
					}
				} catch(Exception) {
				}
			}
		}
		private bool ProcessRead() {
			if(socket == null) {
				return false;
			}

			int available = socket.Available;
			if(available > 0) {
				byte[] readBuffer = new byte[READ_BUFFER_SIZE];
				// Caps a single receive at READ_BUFFER_SIZE, so 3000 available bytes give a
				// 2048-byte receive.
				if(available > READ_BUFFER_SIZE) {
					available = READ_BUFFER_SIZE;
				}
				int receivedBytes = socket.Receive(
					readBuffer,
					0,
					available,
					SocketFlags.None
				);
				if(receivedBytes > 0) {
					// Copies into an array sized exactly to receivedBytes so the parser sees only
					// the bytes actually read.
					byte[] receivedBuffer = new byte[receivedBytes];
					System.Buffer.BlockCopy( readBuffer, 0, receivedBuffer, 0, receivedBytes );
					parser.Parse( receivedBuffer );
					return true;
				}
			}
			return false;
		}


		private void SubscribeEvents() {
			parser.OnMessageParsed += Parser_OnMessageParsed;
		}
		private void UnsubscribeEvents() {
			parser.OnMessageParsed -= Parser_OnMessageParsed;
		}
		#region Events
		private void Parser_OnMessageParsed( HNavMessage message ) {
			OnMessageReceived?.Invoke( message );
		}
		#endregion


		/// <summary>
		/// The finally block marks the object disposed even if a step throws, and it clears
		/// isInitialized so Initialize can rebuild everything.
		/// </summary>
		public void Dispose() {
			if(isDisposed) {
				return;
			}
			try {
				UnsubscribeEvents();
				DisposeCommunicatorTask();
				DisposeSocket();
			} finally {
				isDisposed = true;
				isInitialized = false;
			}
		}
		/// <summary>
		/// Waits about one second (ten 100 ms sleeps) for the task to finish; it disposes the task
		/// only if it completed and clears the reference either way.
		/// </summary>
		private void DisposeCommunicatorTask() {
			isRunning = false;
			cancelTokenSource?.Cancel();
			int completeChecker = 0;
			while(communicatorTask?.IsCompleted == false) {
				completeChecker += 1;
				if(completeChecker > 10) {
					break;
				}
				Thread.Sleep( 100 );
			}
			if(communicatorTask?.IsCompleted ?? false) {
				communicatorTask?.Dispose();
			}
			communicatorTask = null;
		}
		private void DisposeSocket() {
			if(socket == null) {
				return;
			}
			socket?.Close();
			socket?.Dispose();
			socket = null;
		}
	}
}
