/*
 * Buffers cleaned scans and periodically writes them to .ocs text files in the project's
 * OnlineCleaning data folder, one line per scan carrying a Base64 mask of deleted beams. A
 * GlobalTimer callback runs a background task each logging interval that appends the buffer to a
 * temp file. Once that file reaches the size limit, the task prepends a summary header, renames
 * the file by its first ping's UTC time and sensor sequence number, and starts a new temp file.
 * After enough empty intervals the timer unregisters itself, and AddScan re-registers it. The
 * _onlineScans lock guards the buffer, the mutex serialises write passes, and FinishUp stops
 * logging, writes what is left and finalises or deletes the last file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.BasicStructure;
using Alvetro.DBIO.Filtering;
using Alvetro.Utils;
using static NaviScanCommunication.NaviScanPackages;

namespace NaviModel.OnlineCleaning;

public class WriteBackToNaviEdit
{
    private string ocsSaveDir = GlobalSingleton.DataModel?.ProjectStyle?.GetDataFolderPath("OnlineCleaning");

    private const string _ext = ".ocs";
    private readonly uint _maxFileSize_mb;
    private readonly int _minTimeOut_ms;
    private readonly int _loggingInterval_ms;
    /// <summary>
    /// Counts consecutive timer ticks that found the buffer empty.
    /// </summary>
    private int _noDataCycles;


    private List<ScanToFilter> _onlineScans = new List<ScanToFilter>();

    private string _currentFilePath = string.Empty;
    private string _unencodedCurrentFilePath = string.Empty;
    private readonly Mutex _mutex = new Mutex();

    /// <summary>
    /// Per-file summary values, taken from the first and latest scans appended to the current file.
    /// </summary>
    private bool _firstPingInitialized = false;
    private uint _firstPing;
    private uint _sensorSeqNbr;
    TIMEVAL _firstPingTimeval; // First Ping of File
    TIMEVAL _lastPingTimeval; // Last Ping of File
    private uint _lastPing;
    private AttributesInfo header = new AttributesInfo();
    private uint _scanCounterFile;
    private bool _isFinalising = false;
    private bool _timerStopped = false;

    public WriteBackToNaviEdit(int loggingInterval_ms = 5000, int minTimeOut_sec = 2 * 60, uint maxFileSize_mb = 50)
    {
        // The temp file exists before the first tick, so WriteToCurrentFile finds it and appending
        // can start.
        CreateNewFile();
        _loggingInterval_ms = loggingInterval_ms;
        _minTimeOut_ms = minTimeOut_sec * 1000;
        _maxFileSize_mb = maxFileSize_mb;

        GlobalTimer.addTimerTarget(Timer_Elapsed, loggingInterval_ms);
    }

    private void Timer_Elapsed()
    {
        Task.Run(() =>
        {
            lock (_onlineScans)
            {
                if (_onlineScans.Count < 1)
                {
                    // Example: 120 s timeout and 5000 ms interval give 120000 / 5000 = 24 empty
                    // ticks in a row before the timer stops; below that count the write pass still
                    // runs.
                    if (++_noDataCycles >= (_minTimeOut_ms / _loggingInterval_ms))
                    {
                        GlobalTimer.removeTimerTarget(this);
                        _timerStopped = true;
                        return;
                    }
                }
                else
                {
                    _noDataCycles = 0;
                }
            }

            // Keeps two overlapping timer tasks from rotating or appending to the file at the same
            // time.
            _mutex.WaitOne();
            try
            {
                HandleWriteEvent();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        });
    }

    private void HandleWriteEvent()
    {
        // False when the file is missing or has reached the limit; the file is then finalised and
        // replaced before appending, so the buffered scans go into the new file.
        if (!WriteToCurrentFile())
        {
            WriteHeadersToCurrentFile();
            UpdateFileName();
            ResetInternalVariables();
            CreateNewFile();
        }

        AppendBufferedScansToFile();
    }

    // Rename File to: YYYYMMDD_HHMMSS_XX.ocs  (flightline_day_seqNbr)
    // naming is described in the Old File Transfer Protocol documentation of Naviscan
    private void UpdateFileName()
    {
        var utcTime =
            DateTimeOffset.FromUnixTimeSeconds(_firstPingTimeval.tv_sec)
                .UtcDateTime; //DateTimeOffset for handling unix time
        // Date and time of the first ping in UTC, then the sensor sequence number padded to two
        // digits, e.g. 3 becomes "_03.ocs".
        var newFileName = $@"{utcTime:yyyyMMdd}_{utcTime:HHmmss}_{_sensorSeqNbr:00}{_ext}";

        var newPath = Path.Combine(ocsSaveDir, newFileName);

        // A file with the same final name is replaced.
        if (File.Exists(newPath))
            File.Delete(newPath);

        File.Move(_currentFilePath, newPath);
    }

    private void ResetInternalVariables()
    {
        _firstPingInitialized = false;
        // Last-ping values are not reset; the next appended scan overwrites them.
        _firstPingTimeval = new TIMEVAL();
        _scanCounterFile = 0;
    }

    // Start of file as described in the Old File Transfer Protocol documentation of Naviscan
    private void WriteHeadersToCurrentFile()
    {
        if (!File.Exists(_currentFilePath))
            return;

        // The header is prepended by reading the whole file and rewriting it: scan count, first
        // ping number and time, last ping number and time.
        var existingData = File.ReadAllText(_currentFilePath);
        File.WriteAllText(_currentFilePath,
            $"{_scanCounterFile};{_firstPing};{_firstPingTimeval.tv_sec};{_firstPingTimeval.tv_usec};{_lastPing};{_lastPingTimeval.tv_sec};{_lastPingTimeval.tv_usec}{Environment.NewLine}{existingData}");
    }

    private bool WriteToCurrentFile()
    {
        if (!File.Exists(_currentFilePath))
            return false;

        var info = new FileInfo(_currentFilePath);

        // Size counts in whole units of 1,000,000 bytes, so 49.9 million bytes counts as 49
        // against a limit of 50.
        return (uint)(info.Length / 1_000_000) < _maxFileSize_mb;
    }

    private void CreateNewFile()
    {
        // A unique temp name is used until UpdateFileName gives the final one.
        string fileName = $"temp_{Guid.NewGuid()}{_ext}";
        _currentFilePath = Path.Combine(ocsSaveDir, fileName);
        Directory.CreateDirectory(ocsSaveDir);

        // Create returns an open stream; disposing it at once leaves an empty file.
        File.Create(_currentFilePath).Dispose();
    }

    // every scan is merged into a single line, unfortunately Naviscan ocs file transfer protocol does not support multiple scan in one file
    private void AppendBufferedScansToFile()
    {
        lock (_onlineScans)
        {
            //open & close file just once - better performance
            using (var file = File.AppendText(_currentFilePath))
            {
                foreach (var scanToFilter in _onlineScans)
                {
                    _scanCounterFile++;
                    var timeVal = new TIMEVAL
                    {
                        tv_sec = scanToFilter.AbsTime_tv_sec,
                        tv_usec = scanToFilter.AbsTime_tv_usec
                    };

                    if (!_firstPingInitialized)
                    {
                        _firstPing = scanToFilter.PingNbr;
                        _firstPingTimeval = timeVal;
                        _sensorSeqNbr = scanToFilter.SensorSeqNbr;
                        _firstPingInitialized = true;
                    }

                    _lastPing = scanToFilter.PingNbr;
                    _lastPingTimeval = timeVal;

                    var dbrs = scanToFilter.DbRawPoints.ToList();
                    var beamIdxs = new List<ushort>(scanToFilter.BeamIdxs);
                    ushort lastBeamIdx = 0;
                    // BeamIdxs lists only the beams present, in ascending order; a deleted
                    // placeholder record is inserted for every missing index, and NbrOfBeams grows
                    // to match. Example: BeamIdxs {0, 3} with two records becomes indices 0..3
                    // with records 1 and 2 marked deleted.
                    foreach (var newBeamIdx in scanToFilter.BeamIdxs)
                    {
                        for (; lastBeamIdx < newBeamIdx; lastBeamIdx++)
                        {
                            beamIdxs.Insert(lastBeamIdx, lastBeamIdx);
                            try
                            {
                                var scanrecord = new DatabaseRecord(0d, 0d, 0d,
                                        new AttributesBuffer(1, header), 0)
                                    { deleted = true };
                                dbrs.Insert(lastBeamIdx, scanrecord);
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // assumed to happen because beams not handled by driver were found
                                FinishUp(false);
                                // Leaves before Clear, with finalising set, so the timer is gone
                                // and AddScan will not restart it.
                                return;
                            }

                            scanToFilter.NbrOfBeams++;
                        }

                        lastBeamIdx = (ushort)(newBeamIdx + 1);
                    }

                    var (beamStatus, metastring) = EncodeBeams(dbrs, beamIdxs, scanToFilter.NbrOfBeams);

                    // Fields: seconds, microseconds, ping number, sensor sequence number, beam
                    // count, Base64 deleted-beam mask.
                    var line = $@"{scanToFilter.AbsTime_tv_sec};{scanToFilter.AbsTime_tv_usec};{scanToFilter.PingNbr};{scanToFilter.SensorSeqNbr};{scanToFilter.NbrOfBeams};{beamStatus}";

                    file.WriteLine(line);

                    file.Flush();
                }
            }

            _onlineScans.Clear();
        }
    }

    private (string, string) EncodeBeams(List<DatabaseRecord> dbRawPoints, List<ushort> beamIdxs, int totalNbrBeams)
    {
        // Bit i set means beam i is deleted; indices at or beyond totalNbrBeams are skipped.
        var arr = new System.Collections.BitArray(totalNbrBeams, false);
        var metaDeleted = new bool[totalNbrBeams];
        for (int i = 0; i < beamIdxs.Count; i++)
        {
            if (i >= dbRawPoints.Count)
                break;

            if (dbRawPoints[i].deleted && arr.Length > beamIdxs[i])
            {
                arr[beamIdxs[i]] = true;
                metaDeleted[beamIdxs[i]] = true;
            }
        }

        // Bytes round up: 10 beams need (10 - 1) / 8 + 1 = 2 bytes, with beam 0 in the lowest bit
        // of the first byte.
        var buf = new byte[(arr.Length - 1) / 8 + 1];
        arr.CopyTo(buf, 0);

        var str = String.Join("", metaDeleted.Select(Convert.ToInt32));
        return (Convert.ToBase64String(buf), str);
    }

    public void AddScan(ScanToFilter scanToFilter)
    {
        lock (_onlineScans)
        {
            _onlineScans.Add(scanToFilter);
            // Restarts a timer stopped by idle ticks, unless FinishUp has already begun.
            if (_timerStopped && !_isFinalising)
            {
                _timerStopped = false;
                _noDataCycles = 0;
                GlobalTimer.addTimerTarget(Timer_Elapsed, _loggingInterval_ms);
            }
        }
    }

    public void FinishUp(bool appendBufferedScans = true)
    {
        lock (_onlineScans)
        {
            // Only the first call finalises; later calls return at once.
            if(_isFinalising)
                return;

            _isFinalising = true;
            GlobalTimer.removeTimerTarget(this);

            //if no data write -> delete file
            if (_firstPingTimeval.tv_sec == 0 && _onlineScans.Count < 1)
            {
                if (File.Exists(_currentFilePath))
                    File.Delete(_currentFilePath);
                
                return;
            }

            if (appendBufferedScans)
                AppendBufferedScansToFile();

            // The header is added before the rename, so the file appears under its final name
            // already complete.
            WriteHeadersToCurrentFile();
            UpdateFileName();
        }
    }
}
