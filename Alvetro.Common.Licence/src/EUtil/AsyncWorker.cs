/*
 * Runs the constructor's action with a token linked to the caller's; each Run cancels the token
 * handed out by the previous Run.
 */
using System;
using System.Threading;

namespace Alvetro.Common.Licence.EUtil
{
    public class AsyncWorker
    {
        private Action<CancellationToken> _action;
        private CancellationTokenSource _cts;

        public AsyncWorker(Action<CancellationToken> action)
        {
            _action = action;
        }

        public void Run(CancellationToken token)
        {
            var oldCts = _cts;
            var newCts = _cts = CancellationTokenSource.CreateLinkedTokenSource(token);

            oldCts?.Cancel();
            // Throws before the action runs if the caller's token is already cancelled.
            newCts.Token.ThrowIfCancellationRequested();

            _action(newCts.Token);     // Start your new task here or attach continuations etc. here ...
        }
    }
}
