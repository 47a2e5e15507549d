/*
 * Runs a chain of step functions as a multi-threaded pipeline. Each step has its own
 * BlockingCollection input and a task that consumes it and passes its results to the next step's
 * collection. Steps are added first, GetPipeline creates the collections and starts the tasks, and
 * Execute feeds the first collection. Results of the last step are raised through Finished.
 * Terminate or TerminateWait ends the input, after which each task completes the next collection
 * in turn until OnTerminated fires.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NaviModel.PipesAndFilters
{
    public class PipeLineBuilder<TIn, TOut> : IPipeline<TIn, TOut>
    {
        /// <summary>
        /// Steps are stored untyped. Each wrapper casts its input to the step's declared input
        /// type, so adjacent steps must agree on types, or the cast throws inside that step's task.
        /// </summary>
        private readonly List<Func<object, object>> _pipelineSteps = new List<Func<object, object>>();
        private BlockingCollection<object>[] _buffers;
        private ManualResetEventSlim _manualResetEvent;

        public PipeLineBuilder()
        {
        }

        public PipeLineBuilder(IEnumerable<Func<object, object>> filters)
        {
            foreach (var filter in filters)
            {
                AddStep(filter);
            }
        }

        //builds the pipeline for each calculation
        public void AddStep<TStepIn, TStepOut>(Func<TStepIn, TStepOut> stepFunction)
        {
            _pipelineSteps.Add(input => stepFunction((TStepIn)input));
        }

        /// <summary>
        /// GetPipeline must be called first, because it creates _buffers.
        /// </summary>
        public void Execute(TIn input)
        {
            _buffers[0].Add(input);
        }

        public IPipeline<TIn, TOut> GetPipeline()
        {
            // One collection per step; collection k feeds step k.
            _buffers = _pipelineSteps.Select(step => new BlockingCollection<object>()).ToArray();
            if (_buffers.Length == 0)
            {
                throw new Exception("No steps added to pipeline builder.");
            }

            int bufferIndex = 0;
            foreach (var pipelineStep in _pipelineSteps)
            {
                // The index is copied on each iteration, so each task keeps its own step position.
                var bufferIndexLocal = bufferIndex;
                Task.Run(() =>
                {
                    foreach (var item in _buffers[bufferIndexLocal].GetConsumingEnumerable())
                    {
                        var result = pipelineStep(item);
                        bool isLastBuffer = bufferIndexLocal == _pipelineSteps.Count - 1;
                        // A null result drops the item: nothing is passed on, and Finished is not
                        // raised for it. Finished runs on the last step's task thread, not on the
                        // caller's.
                        if (result != null)
                        {
                            if (isLastBuffer)
                            {
                                Finished?.Invoke((TOut)result);
                            }
                            else
                            {
                                _buffers[bufferIndexLocal + 1].Add(result);
                            }
                        }
                    }

                    // The input has ended and its last item has left this step, also when the step
                    // dropped it: the next step's input ends too, or after the last step the
                    // pipeline has ended.
                    if (bufferIndexLocal < _pipelineSteps.Count - 1)
                    {
                        _buffers[bufferIndexLocal + 1].CompleteAdding();
                    }
                    else
                    {
                        OnTerminated?.Invoke();
                        _manualResetEvent?.Set();
                    }
                });
                bufferIndex++;
            }

            return this;
        }

        /// <summary>
        /// Completing the first collection ends the input. If items are still waiting there, the
        /// tasks end the later collections themselves. Otherwise the empty later collections are
        /// completed in order, up to the first one still holding items.
        /// </summary>
        public void Terminate()
        {
            _buffers[0].CompleteAdding();
            if (!_buffers[0].IsCompleted)
            {
                return;
            }

            bool isEmpty = true;
            foreach (var buffer in _buffers.Skip(1))
            {
                if (!isEmpty)
                {
                    break;
                }

                if (buffer.Count == 0)
                {
                    buffer.CompleteAdding();
                }
                else
                {
                    isEmpty = false;
                }
            }
        }

        /// <summary>
        /// Blocks until the last step finishes or timeOut milliseconds pass. It returns at once
        /// when the last collection is already completed and drained.
        /// </summary>
        public void TerminateWait(int? timeOut = null)
        {
            // The event is created before Terminate, so a last step that finishes in between
            // still sets it.
            _manualResetEvent = new ManualResetEventSlim(false);
            Terminate();

            if (_buffers[_buffers.Length - 1].IsCompleted)
            {
                return;
            }

            if (timeOut.HasValue)
            {
                _manualResetEvent.Wait(timeOut.Value);
            }
            else
            {
                _manualResetEvent.Wait();
            }
        }

        public event Action<TOut> Finished;
        public event Action OnTerminated;
    }
}
