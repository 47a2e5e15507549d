/*
 * Generic pipeline contract where Execute takes a TIn and Finished delivers a TOut. It also has
 * Terminate, a TerminateWait whose optional timeout defaults to null, and an OnTerminated event.
 */
using System;

namespace NaviModel.PipesAndFilters
{
    public interface IPipeline<TIn, TOut>
    {
        void Execute(TIn input);
        void Terminate();
        void TerminateWait(int? timeOut = null);
        event Action OnTerminated;
        event Action<TOut> Finished;
    }
}
