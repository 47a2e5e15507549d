/*
 * Passes incoming scans through a pipeline built from the given list-to-list filter functions,
 * either one at a time or in batches of a fixed size. The pipeline's Finished event delivers each
 * result list to the onResult callback. When BatchSize is null, every scan runs as a one-item
 * batch. Otherwise scans wait in a concurrent queue until enough have arrived. Flush pushes
 * whatever is queued, and TerminateWait switches to unbatched mode, flushes, then waits for the
 * pipeline to stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Alvetro.DBIO.Filtering;
using NaviModel.PipesAndFilters;

namespace NaviModel.OnlineCleaning;

public class OnlineCachedCleaner
{
    /// <summary>
    /// Holds scans waiting for a full batch; only filled while BatchSize is set.
    /// </summary>
    private readonly ConcurrentQueue<ScanToFilter> _queue = new();
    private readonly List<Func<List<ScanToFilter>, List<ScanToFilter>>> _filters;
    private IPipeline<List<ScanToFilter>, List<ScanToFilter>> _pipeline;
    private readonly Action<List<ScanToFilter>> _onResult;
    /// <summary>
    /// Null means no batching; a change takes effect at the next Execute call.
    /// </summary>
    public uint? BatchSize;

    // Summary:
    //     Called when terminated
    public event Action OnTerminated;

    public OnlineCachedCleaner(List<Func<List<ScanToFilter>, List<ScanToFilter>>> filters,
        Action<List<ScanToFilter>> onResult, uint? batchsize = default(uint?))
    {
        _filters = filters;
        _onResult = onResult;
        BatchSize = batchsize;
        // The filter list is walked once here, so each function becomes a pipeline step in list
        // order.
        BuildPipeline();
    }

    public void Execute(ScanToFilter scanToFilter)
    {
        var actualBatch = new List<ScanToFilter>();

        if (BatchSize == null)
        {
            actualBatch.Add(scanToFilter);
            _pipeline.Execute(actualBatch);
        }
        else
        {
            _queue.Enqueue(scanToFilter);
            // Example: with BatchSize 3, the first two calls only enqueue, and the third dequeues
            // three scans and runs them as one batch.
            if (_queue.Count >= BatchSize)
            {
                for (var i = 0; i < BatchSize; i++)
                {
                    // TryDequeue leaves scan null on an empty queue, so the loop stops early if
                    // the queue was drained meanwhile.
                    _queue.TryDequeue(out var scan);
                    if (scan == null) break;
                    actualBatch.Add(scan);
                }

                _pipeline.Execute(actualBatch);
            }
        }
    }

    public void Terminate()
    {
        // Forwards the pipeline's termination to this object's OnTerminated subscribers.
        _pipeline.OnTerminated += () =>
        {
            OnTerminated?.Invoke();
        };

        _pipeline.Terminate();
    }

    public void TerminateWait(int? timeOut = default(int?))
    {
        // Clearing BatchSize first makes later Execute calls go straight through, so no new scan
        // is left waiting in the queue.
        BatchSize = default;
        Flush();
        _pipeline.TerminateWait(timeOut);
    }

    private void BuildPipeline()
    {
        var builder = new PipeLineBuilder<List<ScanToFilter>, List<ScanToFilter>>();
        foreach (var filter in _filters)
        {
            builder.AddStep<List<ScanToFilter>, List<ScanToFilter>>(filter);
        }

        _pipeline = builder.GetPipeline();

        // Every filtered batch ends up at the callback given to the constructor.
        _pipeline.Finished += _onResult;
    }

    public void Flush()
    {
        var scansFormQueue = DequeueScansUntilNone();
        // Runs even when the queue was empty, passing an empty list through the filters.
        _pipeline.Execute(scansFormQueue);
    }

    private List<ScanToFilter> DequeueScansUntilNone()
    {
        var leftovers = new List<ScanToFilter>();
        var isNone = false;

        while (!isNone)
        {
            // The loop ends on the first attempt that yields no scan.
            _queue.TryDequeue(out var scan);

            if (scan != null)
                leftovers.Add(scan);
            else
                isNone = true;
        }

        return leftovers;
    }
}
