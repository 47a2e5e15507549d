/*
 * Routes each incoming scan through up to two cleaning stages and then to every configured output.
 * Per-scan filters form a pipeline of single-scan steps, while area filters run on batches through
 * an OnlineCachedCleaner using the given batch size. When both stages exist, each non-null scan
 * leaving the scan pipeline goes to the area cleaner. With one stage, its results go straight to
 * FilterOutputHandler, and with none, Consume sends scans directly to the outputs. For
 * echosounders, every delivered scan is also buffered by WriteBackToNaviEdit, which
 * StopLogging4NaviEdit finalises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.DBIO.Filtering;
using NaviModel.PipesAndFilters;

namespace NaviModel.OnlineCleaning;

public class PointCloudInstrumentPointConsumer
{
    private IPipeline<ScanToFilter, ScanToFilter> _scanCleaner;
    private OnlineCachedCleaner _areaCachedCleaner;
    private readonly uint _batchSize;
    private WriteBackToNaviEdit _writeBackToNaviEdit;
    private bool _isEchosounder;

    public List<ScanFilterBase> ScanFilters;
    public List<FilterAreaPointsBase> AreaFilters;
    public List<FilterOutputBase> Outputs;

    /// <summary>
    /// Leaves filters and outputs null, so Consume drops scans until ReplaceFilters supplies
    /// outputs.
    /// </summary>
    public PointCloudInstrumentPointConsumer()
    {
    }

    public PointCloudInstrumentPointConsumer(List<ScanFilterBase> scanFilters,
        List<FilterAreaPointsBase> areaFilters, List<FilterOutputBase> filterOutputs, uint batchSize, bool isEchosounder)
    {
        ScanFilters = scanFilters;
        AreaFilters = areaFilters;
        Outputs = filterOutputs;
        _batchSize = batchSize;
        _isEchosounder = isEchosounder;
        SetupFilters(ScanFilters, AreaFilters, Outputs);
    }


    private void SetupFilters(List<ScanFilterBase> scanFilters, List<FilterAreaPointsBase> areaFilters,
        List<FilterOutputBase> outputs)
    {
        // dont init pipeline without any outputs
        if (outputs == null || outputs.Count < 1)
            return;

        // Reached only with at least one output; both stages are cleared so a stage missing from
        // the new lists does not survive from an earlier setup.
        _scanCleaner = null;
        _areaCachedCleaner = null;

        var builder = new PipeLineBuilder<ScanToFilter, ScanToFilter>();
        var areaFilterActions = new List<Func<List<ScanToFilter>, List<ScanToFilter>>>();
        var outputActions = new List<Action<ScanToFilter>>();


        foreach (var filterOutputBase in outputs)
        {
            outputActions.Add(s => { filterOutputBase.Add(s); });
        }

        if (scanFilters != null && scanFilters.Count > 0)
        {
            foreach (var scanFilter in scanFilters)
            {
                // Each filter's DoFilter becomes one step, in list order.
                builder.AddStep<ScanToFilter, ScanToFilter>(s => scanFilter.DoFilter(s));
            }

            _scanCleaner = builder.GetPipeline();
        }

        if (areaFilters != null && areaFilters.Count > 0)
        {
            foreach (var areaFilter in areaFilters)
            {
                areaFilterActions.Add(areaFilter.DoFilter);
            }

            // Results of the area stage come back as lists and are spread to the outputs scan by
            // scan.
            _areaCachedCleaner = new OnlineCachedCleaner(areaFilterActions, FilterOutputHandler,
                _batchSize);
        }

        if (_scanCleaner != null && _areaCachedCleaner != null)
        {
            _scanCleaner.Finished += scan =>
            {
                // Null results from the scan stage are not passed on to the area stage.
                if (scan != null)
                    _areaCachedCleaner.Execute(scan);
            };
        }
        else
        {
            // With only the scan stage, its results go to the single-scan handler.
            if (_areaCachedCleaner == null && _scanCleaner != null)
                _scanCleaner.Finished += FilterOutputHandler;
        }
    }

    private void FilterOutputHandler(List<ScanToFilter> scans)
    {
        if (scans == null)
            return;

        foreach (var scan in scans)
            FilterOutputHandler(scan);
    }

    private void FilterOutputHandler(ScanToFilter scanToFilter)
    {
        if (scanToFilter == null)
            return;
        // The write-back sees only scans that reached the outputs, that is, after cleaning.
        _writeBackToNaviEdit?.AddScan(scanToFilter);
        foreach (var outputAction in Outputs)
            outputAction.Add(scanToFilter);
    }

    public void ReplaceFilters(List<ScanFilterBase> scanFilters, List<FilterAreaPointsBase> areaFilters,
        List<FilterOutputBase> outputs)
    {
        // Both stages are drained and stopped before new ones are built; TerminateWait on the area
        // cleaner also flushes a partly filled batch.
        _scanCleaner?.TerminateWait();
        _areaCachedCleaner?.TerminateWait();
        ScanFilters = scanFilters;
        AreaFilters = areaFilters;
        Outputs = outputs;
        SetupFilters(ScanFilters, AreaFilters, Outputs);
    }


    public void Consume(ScanToFilter scanToFilter)
    {
        // Created on the first scan: 5000 ms write interval, 120 s idle timeout, 50 MB file limit.
        if (_isEchosounder && _writeBackToNaviEdit == null)
            _writeBackToNaviEdit = new WriteBackToNaviEdit(5000, 120, 50);

        if (_scanCleaner != null)
            _scanCleaner.Execute(scanToFilter);
        else if (_areaCachedCleaner != null)
            _areaCachedCleaner.Execute(scanToFilter);
        else if (Outputs != null) FilterOutputHandler(scanToFilter);
    }

    public List<ScanFilterBase> GetFilterScans()
    {
        return ScanFilters;
    }

    public List<FilterAreaPointsBase> GetFilterArea()
    {
        return AreaFilters;
    }

    public bool HasFilters()
    {
        return (ScanFilters?.Count ?? 0) > 0 || (AreaFilters?.Count ?? 0) > 0;
    }

    public void Flush()
    {
        // Only the area stage holds scans back, so it is the only one flushed.
        _areaCachedCleaner?.Flush();
    }

    public void StopLogging4NaviEdit()
    {
        _writeBackToNaviEdit?.FinishUp();
        // Cleared so the next echosounder scan starts a fresh writer and file.
        _writeBackToNaviEdit = null;
    }
}
