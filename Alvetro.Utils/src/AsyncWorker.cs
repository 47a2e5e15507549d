using System;
using System.Threading;

namespace Alvetro.Utils {
	public class AsyncWorker {
		private Action<CancellationToken> _action;
		private CancellationTokenSource _cts;

		public AsyncWorker( Action<CancellationToken> action) {
			_action = action;
		}

		/// <summary>
		/// Swaps in a new linked source before cancelling the old one, so a previous run sees
		/// cancellation while this run keeps its own token.
		/// </summary>
		public void Run(CancellationToken token) {
			CancellationTokenSource c = _cts;

			// Create a linked token so we can trigger cancellation outside of this token's cancellation
			CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(token);
			_cts = cts;

			if (c != null) {
				c.Cancel();
			}

			// Throw an OperationCanceledException if this token has
			// had cancellation requested (eg. by another Run call)
			cts.Token.ThrowIfCancellationRequested();


			// Runs synchronously on the caller's thread; the old source is never disposed.
			_action(cts.Token);
		}
	}
}
