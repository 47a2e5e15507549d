/*
 * Keeps a rolling waterfall of scans for one channel in three float textures and mirrors every
 * scan to numbered chunk files on disk. The textures hold sample intensities, per-row info values
 * and auto-gain. AddScan first brings each scan to the previous length, then lets AppendScan
 * update the textures, running speed, intensity range, auto-gain and a header queue. AddToFile
 * then appends a binary record, opening a new chunk whenever the scan length changes or the file
 * passes 500,000,000 bytes. SaveLookup writes a small summary at FilePath itself, and LoadLookup
 * and LoadFromFile rebuild the chunk list from it and its numbered siblings. GetHistory reads a
 * window of stored rows back into textures, and GetPosition and GetScanClosetsTo map between
 * texture coordinates, world positions and scan numbers.
 */
using Alvetro;
using Alvetro.Common;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using SelroNor;
using Alvetro.Utils;
using CaltaTec.Textures;
using NaviModel.ProjectTree;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static NaviModel.GlobalSingleton;
using static NaviModel.Waterfall.Waterfall;

namespace NaviModel.Waterfall
{
    /// <summary>
    /// Each of the three textures keeps one row per scan with the same Height, and HeaderQueue
    /// holds the matching headers, newest last.
    /// </summary>
    public class ChannelTextures
    {
        /// <summary>
        /// Fixed width of the auto-gain profile: every scan, whatever its sample count, is mapped
        /// onto these 1000 bins.
        /// </summary>
        private static int _noOfAGVBins = 1000;
        public class WaterfallEventPoint
        {
            public float Xcoord;

            public long ScanNumber;

            public WaterfallEventPoint(float xCoord, long scanNumber)
            {
                this.Xcoord = xCoord;
                this.ScanNumber = scanNumber;
            }
        }

        public UpdateableTexture2D ScanTex;
        public UpdateableTexture2D InfoTex;
        public UpdateableTexture2D AutoGainTex;
        public string FilePath = null;

        /// <summary>
        /// Both start at 0 and only widen in UpdateMinMaxIntensities, so MinIntensity stays at or
        /// below 0 and MaxIntensity at or above 0 unless LoadLookup restores saved values.
        /// </summary>
        public float MinIntensity { get; private set; }
        public float MaxIntensity { get; private set; }

        /// <summary>
        /// Current auto-gain profile of 1000 bins, allocated on the first scan and updated in place
        /// on every scan after that.
        /// </summary>
        public float[] AutoGain;
        /// <summary>
        /// Upper bound on the averaging length in UpdateAutoGain; after 300 scans each new scan
        /// moves a bin 1/300 of the way toward its new value.
        /// </summary>
        public static int AutoGainCount = 300;

        /// <summary>
        /// Running mean of the horizontal distance between consecutive scan positions, in the units
        /// of CRP_m; 0 means no estimate yet, which lets the next delta in unconditionally.
        /// </summary>
        public float AvgSpeed_mPerScan = 0;
        /// <summary>
        /// Number of scans appended so far; incremented in AppendScan before AddToFile runs, so the
        /// first chunk of a recording starts at scan 1.
        /// </summary>
        public long ScanCount = 0;

        public bool IsLive { get; private set; }
        private uint ChannelNumber;
        public string _waterfallName;

        /// <summary>
        /// Set only on the first scan, from that header's IsSlantRangeCorrected, and persisted by
        /// SaveLookup.
        /// </summary>
        public bool IsHardcodedSlantRange { get; private set; }

        /// <summary>
        /// One entry per chunk file: ScanNo is the ScanCount value when the chunk was opened,
        /// ScanLength the sample count of every record in it, FileNo the numeric suffix appended to
        /// FilePath, and Position_m the position of its first scan.
        /// </summary>
        private class PositionInFile
        {
            public long ScanNo;
            public int ScanLength;
            public int FileNo;
            public EVector3D Position_m;
        }
        /// <summary>
        /// Headers of the rows currently in ScanTex, oldest first, capped at ScanTex.Height by
        /// AddToCache.
        /// </summary>
        public readonly Queue<WaterfallHeader> HeaderQueue = new Queue<WaterfallHeader>();
        /// <summary>
        /// Kept in ascending ScanNo order because entries are only appended as scans arrive or read
        /// back in numeric file order.
        /// </summary>
        private readonly List<PositionInFile> _fileLookup = new List<PositionInFile>();
        private EVector3D _lastScanPos_m = null;
        public float[] LastScan = null;
        public WaterfallHeader LastHeader = null;
        /// <summary>
        /// Counts consecutive speed samples rejected as jumps; once it exceeds 10 the next one is
        /// accepted, so a lasting change in spacing, such as faster playback, is adopted instead of
        /// ignored forever.
        /// </summary>
        private int speedMaybeFromPlaybackCounter;

        /// <summary>
        /// ScanTex and AutoGainTex start at width 0 and are refilled by AppendScan on the first
        /// scan; height fixes how many rows are kept.
        /// </summary>
        public ChannelTextures(int height, bool isLive, uint channel, string waterfallName)
        {
            IsLive = isLive;
            ChannelNumber = channel;
            _waterfallName = waterfallName;
            // Linear filtering smooths between samples. ClampToBorder on S makes lookups outside
            // the scan read the border colour instead of edge samples, and Repeat on T wraps
            // vertical lookups past the last row back to the first.
            ScanTex = new UpdateableTexture2D(0, height)
            {
                InternalPixelFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.R32f,
                TextureWrapModeS = OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToBorder,
                TextureWrapModeT = TextureWrapMode.Repeat,
                TextureFilterMin = TextureMinFilter.Linear,
                TextureFilterMag = TextureMagFilter.Linear
            };

            // Nearest filtering keeps each row's info values exact, since blending the sample
            // interval or speed of neighbouring rows would give values that no scan had.
            InfoTex = new UpdateableTexture2D(WaterfallHeader.InfoSize, height)
            {
                InternalPixelFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.R32f,
                TextureWrapModeS = TextureWrapMode.Clamp,
                TextureWrapModeT = TextureWrapMode.Repeat,
                TextureFilterMin = TextureMinFilter.Nearest,
                TextureFilterMag = TextureMagFilter.Nearest
            };

            // ClampToEdge on S keeps lookups past either end of the gain profile at the end bin's
            // value.
            AutoGainTex = new UpdateableTexture2D(0, height)
            {
                InternalPixelFormat = OpenTK.Graphics.OpenGL.PixelInternalFormat.R32f,
                TextureWrapModeS = TextureWrapMode.ClampToEdge,
                TextureWrapModeT = TextureWrapMode.Repeat,
                TextureFilterMin = TextureMinFilter.Linear,
                TextureFilterMag = TextureMagFilter.Linear
            };
        }

        /// <summary>
        /// Order matters here. The scan is resized first so the textures, the header's SampleCount
        /// and the file record all see one length. The textures are updated before the file write,
        /// so an IOException only loses the disk copy and is raised as an alert.
        /// </summary>
        public void AddScan(WaterfallHeader headerPacket, float[] scan)
        {
            #region Hardcoded Slant Range Special Stuff :
            // Evaluated only while LastScan is still null, that is on the first scan since
            // construction; LoadFromFile sets LastScan so a loaded flag is not overwritten.
            if (LastScan == null && headerPacket.IsSlantRangeCorrected) IsHardcodedSlantRange = true;
            #endregion

            if (ShouldNewScanBeResizedToOld(scan)) // Making sure all scans are of same size
            {
                scan = ResizeScanToLastSize(scan);
                headerPacket.SampleCount = scan.Length;
            }

            AppendScan(headerPacket, scan);
            try
            {
                AddToFile(scan, headerPacket);
            }
            catch (IOException e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("E_ADDSCAN_IO", e.Message);
            }
        }

        /// <summary>
        /// Returns true when the length changes by less than 95% of the previous length. With a
        /// previous length of 1000, a new scan of 1040 or 960 is resized. A scan of 2000
        /// (difference 1000) or 40 (difference 960) is kept as is, and AddToFile then starts a new
        /// chunk for the new length.
        /// </summary>
        private bool ShouldNewScanBeResizedToOld(float[] scan)
        {
            if (LastScan == null)
                return false;

            int sizeDifference = scan.Length - LastScan.Length;

            if (sizeDifference == 0)
                return false;

            bool growingIsOk = sizeDifference > 0 && sizeDifference < LastScan.Length * 0.95;
            bool shrinkingIsOk = sizeDifference < 0 && -sizeDifference < LastScan.Length * 0.95;
            if (growingIsOk || shrinkingIsOk)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Centres the new scan in the previous length: a shorter scan is zero-padded equally on
        /// both sides and a longer one is cropped equally. For previous 1000 and new 990 the offset
        /// is 5 and samples land at 5..994; for new 1010 the offset is -5 and samples 5..1004 are
        /// kept. Integer division truncates toward zero, so a difference of one gives offset 0 and
        /// the change falls entirely at the end.
        /// </summary>
        private float[] ResizeScanToLastSize(float[] scan)
        {
            var resizedScan = new float[LastScan.Length];
            // "Resize" by centering the original into the new scan
            var offset = ((LastScan.Length - scan.Length) / 2);
            if (scan.Length < resizedScan.Length)
                Array.Copy(scan, 0, resizedScan, offset, scan.Length);
            else
                Array.Copy(scan, -offset, resizedScan, 0, resizedScan.Length);
            return resizedScan;
        }

        private void AppendScan(WaterfallHeader headerPacket, float[] scan)
        {
            // First scan since construction: all textures are cleared to zero arrays sized for
            // Height rows of this scan's length, or of 1000 bins for auto-gain.
            if (ScanCount == 0)
            {
                #region Reset Textures
                ScanTex.SetValues(new float[ScanTex.Height * scan.Length], PixelFormat.Luminance);
                InfoTex.SetValues(new float[WaterfallHeader.InfoSize * ScanTex.Height], PixelFormat.Luminance);
                AutoGainTex.SetValues(new float[ScanTex.Height * _noOfAGVBins], PixelFormat.Luminance);
                #endregion
                AutoGain = new float[_noOfAGVBins];
            }
            var pos = headerPacket.CRP_m;
            // Skipped on the first scan, so the speed estimate starts with the second one.
            if (_lastScanPos_m != null)
            {
                var delta = (float)pos.horizontalDistance(_lastScanPos_m);
                // ScanCount has not been incremented yet, so for the second scan the divisor is 1
                // and the mean becomes that first delta; beyond 1000 scans each sample moves the
                // mean by 1/1000 of its difference.
                var scanCountUsedForRunningAvg = Math.Min(1000, ScanCount);
                // A delta of ten times the current mean or more is treated as a jump and skipped.
                // Example: with mean 0.1, a delta of 5 is rejected and counted; after 11
                // consecutive rejections the counter exceeds 10 and the 12th such delta is
                // averaged in.
                if (AvgSpeed_mPerScan == 0 || delta < AvgSpeed_mPerScan * 10 || (speedMaybeFromPlaybackCounter > 10))
                {
                    AvgSpeed_mPerScan += (delta - AvgSpeed_mPerScan) / scanCountUsedForRunningAvg;
                    speedMaybeFromPlaybackCounter = 0;
                }
                else
                {
                    speedMaybeFromPlaybackCounter++;
                }
            }
            // The header carries the mean in force at its scan, matching the speed written into
            // this scan's InfoTex row.
            headerPacket.AvgSpeed_mPerScan = AvgSpeed_mPerScan;
            LastScan = scan;
            LastHeader = headerPacket;
            ScanCount++;
            ScanTex.AddLine(scan);
            // Each info row holds sample interval, sound velocity, altitude and mean speed;
            // ReadHistoryScan fills history rows in the same order, so live and history info
            // textures share one layout.
            InfoTex.AddLine(new float[] { 
                headerPacket.SampleInterval_sec, 
                headerPacket.SoundVelocity_m_sec, 
                headerPacket.Altitude_m, 
                AvgSpeed_mPerScan });

            UpdateMinMaxIntensities(scan, headerPacket);

            // Called after ScanCount++, so the filter length is at least 1 and never divides by
            // zero.
            UpdateAutoGain(AutoGain, scan, ScanCount);

            // AutoGain is changed in place on every scan, so each row is handed its own snapshot.
            AutoGainTex.AddLine(AutoGain.ToArray()); //Copy array

            AddToCache(headerPacket);

            // Stored last so the delta at the top of this method always compares with the previous
            // scan.
            _lastScanPos_m = pos;
        }

        /// <summary>
        /// Suffix of the newest chunk, or 0 before any chunk exists.
        /// </summary>
        private int GetCurrentFileNumber() => _fileLookup.LastOrDefault()?.FileNo ?? 0;
        /// <summary>
        /// Chunk files are FilePath followed directly by the chunk number with no separator, so
        /// chunk 2 of path P is P2.
        /// </summary>
        private string GetCurrentFilePath()
        {
            int fileNo = GetCurrentFileNumber();
            return FilePath + fileNo;
        }

        private void AddToFile(float[] scan, WaterfallHeader headerPacket)
        {
            #region Set up file paths
            // Chosen once, on the first write. Live data goes to a temp file. Recorded data goes
            // to the project's waterfall folder, named from the waterfall name and channel, or to
            // a temp file when no project path is set.
            if (FilePath == null)
            {
                string extension = WaterfallManager.fileExtension;
                if (IsLive)
                {
                    FilePath = DataModel.GetTempFileName(extension);
                }
                else
                {
                    var historyFileName = $"{_waterfallName}_{ChannelNumber}{extension}";
                    if (GlobalSingleton.DataModel.ProjectPathIsEmpty())
                    {
                        FilePath = DataModel.GetTempFileName(extension);
                    }
                    else
                    {
                        string wfFilePath = WaterfallManager.GetFolderPath(true);
                        Directory.CreateDirectory(wfFilePath);
                        FilePath = Path.Combine(wfFilePath, historyFileName);
                    }
                }
            }
            #endregion

            // Path of the newest chunk; before any chunk exists this is chunk 0.
            string currentFilePath = GetCurrentFilePath();
            long currentSize = 0;
            if (File.Exists(currentFilePath))
            {
                var currentFile = new FileInfo(currentFilePath);
                currentSize = currentFile.Length;
            }
            // Opens a new chunk when this scan's length differs from the current chunk's (or there
            // is no chunk yet), on the very first scan, or once the current file exceeds
            // 500,000,000 bytes. FileNo is the list count before adding, so chunks are numbered 0,
            // 1, 2 and so on, and ScanNo records the post-increment ScanCount.
            if (_fileLookup.LastOrDefault()?.ScanLength != scan.Length || ScanCount == 1 || currentSize > 500_000_000)
            {
                _fileLookup.Add(new PositionInFile()
                {
                    ScanNo = ScanCount,
                    ScanLength = scan.Length,
                    FileNo = _fileLookup.Count,
                    Position_m = new EVector3D(headerPacket.CRP_m)
                });

                // Any leftover file with the new chunk's name is deleted, because
                // FileMode.CreateNew below throws if the file already exists.
                currentFilePath = GetCurrentFilePath();
                if (File.Exists(currentFilePath))
                {
                    File.Delete(currentFilePath);
                }
                #region Remove old files when doing live recording
                // In live mode, files in the same folder whose name before the extension matches
                // this chunk's are counted; when there are more than two, the one with the oldest
                // write time is deleted, one file per new chunk.
                if (IsLive)
                {
                    var dir = Path.GetDirectoryName(currentFilePath);
                    List<string> pfFileNames = Directory.EnumerateFiles(dir, Path.GetFileNameWithoutExtension(currentFilePath) + ".*").ToList();
                    if (pfFileNames.Count() > 2)//Removing old file if any recent ones exist
                    {
                        var oldestFile = pfFileNames.MinBy(f => File.GetLastWriteTime(f));
                        if (oldestFile != null && File.Exists(oldestFile))
                        {
                            File.Delete(oldestFile);
                        }
                    }
                }
                #endregion Remove old files when doing live recording
                // 16-byte chunk header: version 0 as int, scan length as int, and the ScanCount at
                // which the chunk starts as long. LoadLookup and the history readers rely on this
                // exact size and order.
                using (var fs = new FileStream(currentFilePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (var bw = new BinaryWriter(fs))
                {
                    bw.Write((int)0);
                    bw.Write(scan.Length);//allows checking if scan length has changed
                    bw.Write(ScanCount);//allows knowing how many scans the file has contained since previous scanLength switch, in case file was not properly ended
                }
            }
            // Each record is X, Y, Z as 8-byte doubles followed by five values read back as four
            // 4-byte floats and an int (44 bytes), then 4 bytes per sample. FileShare.Read lets
            // history readers open the chunk while it is being appended.
            using (var fs = new FileStream(currentFilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
            using (var bw = new BinaryWriter(fs))
            {
                bw.Write(headerPacket.CRP_m.X);
                bw.Write(headerPacket.CRP_m.Y);
                bw.Write(headerPacket.CRP_m.Z);
                bw.Write(headerPacket.SampleInterval_sec);
                bw.Write(headerPacket.SoundVelocity_m_sec);
                bw.Write(headerPacket.Altitude_m);
                bw.Write(headerPacket.Heading_deg);
                bw.Write(headerPacket.RelativeTime_ms);
                // Buffer.BlockCopy copies the raw float bytes, so samples are stored 4 bytes each
                // in the machine's byte order.
                var bytes = new byte[scan.Length * 4];
                Buffer.BlockCopy(scan, 0, bytes, 0, bytes.Length);
                bw.Write(bytes);
            }
        }

        /// <summary>
        /// When FilePath lies outside the project (its project-relative path starts with ".."),
        /// every chunk is copied into the project's waterfall folder under the waterfall and
        /// channel name, and FilePath moves there; the old files stay in place. The summary is then
        /// written to FilePath itself, with no number suffix.
        /// </summary>
        public void SaveLookup()
        {
            if (GlobalSingleton.DataModel.getRelativePath(FilePath).StartsWith(".."))
            {
                string wfFilePath = WaterfallManager.GetFolderPath(true);
                Directory.CreateDirectory(wfFilePath);
                var historyFileName = $"{_waterfallName}_{ChannelNumber}{WaterfallManager.fileExtension}";
                var newPath = Path.Combine(wfFilePath, historyFileName);

                var basePath = FilePath;
                foreach (var pif in _fileLookup)
                {
                    using (var newFile = File.Create(newPath + pif.FileNo))
                    using (var oldFile = EUtil.FileStreamWhenReady(basePath + pif.FileNo, FileMode.Open, FileAccess.ReadWrite, FileShare.None, 1))
                    {
                        oldFile.CopyTo(newFile);
                    }
                }
                FilePath = newPath;
            }

            // Summary layout, version 1: int version, int chunk count, long ScanCount, float
            // MaxIntensity, float MinIntensity, bool IsHardcodedSlantRange.
            using (var fs = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            using (var bw = new BinaryWriter(fs))
            {
                bw.Write((int)1);
                bw.Write(_fileLookup.Count);
                bw.Write(ScanCount);
                bw.Write(MaxIntensity);
                bw.Write(MinIntensity);
                bw.Write(IsHardcodedSlantRange);
            }
        }

        /// <summary>
        /// Reads the summary at FilePath, then rebuilds _fileLookup from the numbered chunk files
        /// beside it. Returns false, leaving the lookup partly filled, when the summary version is
        /// above 1 or any chunk header is not version 0.
        /// </summary>
        private bool LoadLookup()
        {
            _fileLookup.Clear();
            int scanLength = 0;
            using (var fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var br = new BinaryReader(fs))
            {
                // Version 0 summaries end before the slant-range flag, so the flag is read only
                // for later versions.
                int version = br.ReadInt32();
                if (version > 1) return false;
                scanLength = br.ReadInt32();
                ScanCount = br.ReadInt64();
                MaxIntensity = br.ReadSingle();
                MinIntensity = br.ReadSingle();
                if (version > 0)
                {
                    IsHardcodedSlantRange = br.ReadBoolean();
                }
            }
            var basePath = Path.GetDirectoryName(FilePath);
            var lookupFileName = Path.GetFileName(FilePath);
            // Chunk files share FilePath as a prefix and differ by a numeric suffix; sorting by
            // the parsed number rather than by name keeps chunk 10 after chunk 9.
            var files = Directory.EnumerateFiles(basePath, lookupFileName + "*").Where(x => x != FilePath).OrderBy(x => int.Parse(x.Replace(FilePath, string.Empty))).ToList();
            int j = 0;
            int scanCount = 0;
            foreach (var lookupFilePath in files)
            {
                if (lookupFilePath == FilePath)
                    continue;

                using (var fs = new FileStream(lookupFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var br = new BinaryReader(fs))
                {
                    int version = br.ReadInt32();
                    if (version != 0) return false;
                    scanLength = br.ReadInt32();
                    // The header's long is the ScanCount at which the chunk started, and the three
                    // doubles after it are the first record's position, the value AddToFile stored
                    // as Position_m.
                    var lastScanNo = br.ReadInt64();
                    var x = br.ReadDouble();
                    var y = br.ReadDouble();
                    var z = br.ReadDouble();
                    _fileLookup.Add(new PositionInFile()
                    {
                        ScanNo = lastScanNo,
                        ScanLength = scanLength,
                        FileNo = j++,
                        Position_m = new EVector3D(x, y, z)
                    });

                    // Records are 44 bytes plus 4 per sample after the 16-byte chunk header; with
                    // 1000 samples a record is 4044 bytes, and a file of 16 + 3 × 4044 bytes holds
                    // 3 scans.
                    int wfHeader_plus_x_y_z_byteLength = 44;
                    int scanByteLength = scanLength * 4 + wfHeader_plus_x_y_z_byteLength;
                    int versionAndItemCount_intByteLength = 16;
                    long scansInFile = (fs.Length - versionAndItemCount_intByteLength) / scanByteLength;
                    scanCount += (int)scansInFile;
                }
            }

            return true;
        }

        /// <summary>
        /// Restores a saved waterfall. The lookup is loaded, and the live textures are filled with
        /// the newest Height rows of the last chunk, topped up from the previous chunk if needed.
        /// The header queue, last header and speed are then restored so AddScan can continue from
        /// them.
        /// </summary>
        public void LoadFromFile()
        {
            if (FilePath == null) return;
            if (!LoadLookup())
            {
                EMessageBox.ShowError("Wrong version of waterfall data, no data loaded.", "Waterfall data version error");
                return;
            }
            var pif = _fileLookup.LastOrDefault();

            GetHistory(-1, pif, ScanTex, InfoTex, AutoGainTex, out WaterfallHeader[] headerCache);
            if (headerCache == null || headerCache.Length == 0) return;
            HeaderQueue.Clear();
            foreach (var header in headerCache)
            {
                HeaderQueue.Enqueue(header);
            }
            LastHeader = headerCache.LastOrDefault();
            // Within this class only LastScan's length and whether it is null are used, so a zero
            // array of the last header's sample count is enough.
            LastScan = new float[LastHeader.SampleCount];
            AvgSpeed_mPerScan = LastHeader.AvgSpeed_mPerScan;
            _lastScanPos_m = LastHeader.CRP_m;
        }

        /// <summary>
        /// Keeps at most ScanTex.Height headers, dropping the oldest, so the queue lines up with
        /// the rows the texture holds.
        /// </summary>
        private void AddToCache(WaterfallHeader headerPacket)
        {
            HeaderQueue.Enqueue(headerPacket);
            if (HeaderQueue.Count > ScanTex.Height)
            {
                HeaderQueue.Dequeue();
            }
        }
        /// <summary>
        /// Resamples the scan onto the bins and blends it into autoGain as a running mean of length
        /// min(300, scanCount). A bin takes the last sample whose index maps to it, and bins no
        /// sample maps to get 0: with 500 samples the factor is 2 and only even bins are filled,
        /// and with 2000 it is 0.5 and each bin keeps the odd sample. On the first scan the filter
        /// length is 1, so the resampled profile is copied outright.
        /// </summary>
        private static void UpdateAutoGain(float[] autoGain, float[] scan, long scanCount)
        {
            var filterLength = Math.Min(AutoGainCount, scanCount);
            var binsPerSample = (float)_noOfAGVBins / (float)scan.Length;
            var scaledScan = new float[autoGain.Length];
            for (int i = 0; i < scan.Length; i++)
            {
                var j = (int)(i * binsPerSample);
                // If _noOfAGVBins < scan.Length all samples will not be used.
                scaledScan[j] += scan[i] - scaledScan[j];
                j++;
            }
            for (int i = 0; i < autoGain.Length; i++)
            {
                // A mean of length filterLength: each bin moves 1/filterLength of the way toward
                // the new resampled value.
                autoGain[i] += (scaledScan[i] - autoGain[i]) / filterLength;
            }
        }

        /// <summary>
        /// Leaves out a band around the centre of the scan: waterAir is the altitude in samples,
        /// and only the outer trimLength samples of each half are examined. With 1000 samples and
        /// waterAir 100, trimLength is 400 and samples 0..399 and 600..999 are used. When waterAir
        /// reaches half the scan, the arrays are empty or have negative size, and the exception is
        /// logged, leaving the range unchanged.
        /// </summary>
        private void UpdateMinMaxIntensities(float[] scan, WaterfallHeader headerPacket)
        {
            try
            {
                int waterAir = (int)(headerPacket.Altitude_m / headerPacket.Sample2Meter());
                int trimLength = scan.Length / 2 - waterAir;
                var wings = new float[trimLength];
                var rightWing = new float[trimLength];
                Array.Copy(scan, wings, trimLength);
                Array.Copy(scan, scan.Length / 2 + waterAir, rightWing, 0, trimLength);

                MaxIntensity = Math.Max(MaxIntensity, wings.Max());
                MinIntensity = Math.Min(MinIntensity, wings.Min());
                MaxIntensity = Math.Max(MaxIntensity, rightWing.Max());
                MinIntensity = Math.Min(MinIntensity, rightWing.Min());
            }
            catch (Exception ex)
            {
                ECrashLog.sLogMessage("UpdateMinMax:" + ex);
            }
        }

        /// <summary>
        /// Maps a horizontal texture coordinate between 0 and 1 on one HeaderQueue row to a
        /// position. A scanNumberFromNewest of 1 picks the newest header and larger numbers step
        /// back; a number at or past the queue length returns null.
        /// </summary>
        public EVector3D GetPosition(float xCoord, int scanNumberFromNewest, bool slantRangeCorrected, bool obsolete)
        {

            #region backward
            double distTo0msStop = 0;

            var historyArray = HeaderQueue.ToArray();
            if (scanNumberFromNewest >= historyArray.Length)
                return null;

            var historyScan = historyArray[historyArray.Length - scanNumberFromNewest];
            // The starting point is the header's reference position lowered by its altitude.
            var pos_m = historyScan.CRP_m + new EVector3D(0, 0, -historyScan.Altitude_m);
            // Range covered by one sample, half the two-way travel in one sample interval; for
            // example 1e-5 × 1500 × 0.5 = 0.0075.
            distTo0msStop = historyScan.SampleInterval_sec * historyScan.SoundVelocity_m_sec * 0.5;

            var x = xCoord * ScanTex.Width;
            // Altitude in samples; with altitude 1.5 and 0.0075 per sample this is 200.
            var step = historyScan.Altitude_m / distTo0msStop;
            // Distance from the centre column in samples, made positive on both sides; the side is
            // applied later from xCoord.
            var xOffset = x - ScanTex.Width / 2f;
            if (xCoord < 0.5)
                xOffset = ScanTex.Width / 2f - x;

            // Rows that are not slant-range corrected hold slant range, so the horizontal range
            // follows from Pythagoras: 300 samples slant with 200 altitude gives sqrt(90000 −
            // 40000) ≈ 223.6 samples. Points closer than the altitude give NaN and return null.
            if (!slantRangeCorrected)
            {
                xOffset = (float)Math.Sqrt(xOffset * xOffset - step * step);
            }
            if (float.IsNaN(xOffset))
                return null;

            // Samples are converted back to range and rotated by the row's heading about the
            // vertical axis; right of centre adds the offset, left subtracts it.
            var horizontalOffset_m = new EVector3D(xOffset * distTo0msStop, 0, 0).rotate(historyScan.Heading_deg, new EVector3D(0, 0, 1));

            if (xCoord > 0.5)
                pos_m += horizontalOffset_m;
            else
                pos_m -= horizontalOffset_m;

            // The result is scaled by 100 before it is returned.
            pos_m = pos_m * 100;
            return pos_m;
            #endregion
        }

        /// <summary>
        /// Picks the chunk holding posInScans, the last one whose start ScanNo is not above it, and
        /// recreates all three history textures when its scan length differs from their width. The
        /// textures are then filled through the private overload, which returns the number of rows
        /// filled.
        /// </summary>
        public int GetHistory(long posInScans, ref Texture2D historyScanTex, ref Texture2D historyInfoTex, ref Texture2D historyAutoGainTex, out WaterfallHeader[] headerCache)
        {
            int Height = ScanTex.Height;

            PositionInFile pif = null;
            if (_fileLookup != null)
            {
                foreach (var item in _fileLookup)
                {
                    // Relies on _fileLookup's ascending ScanNo order; the loop stops at the first
                    // later chunk.
                    if (item.ScanNo <= posInScans)
                    {
                        pif = item;
                    }
                    if (item.ScanNo > posInScans)
                    {
                        break;
                    }
                }
            }
            else
            {
                MF_BeginInvoke((GlobalSingleton.voidDel)(() => GlobalSingleton.LogError(" _fileLookup variable was null which means that scanLength variable will be set to 1 and so the width of the texture will be 1.")));
            }
            // With no matching chunk the width falls back to 1 and the private overload returns 0.
            int hBins = pif != null ? pif.ScanLength : 1;

            if (historyScanTex == null || historyScanTex.Width != hBins)
            {
                historyScanTex = new Texture2D(hBins, Height)
                {
                    InternalPixelFormat = PixelInternalFormat.R32f,
                    TextureWrapModeS = TextureWrapMode.ClampToBorder,
                    TextureWrapModeT = TextureWrapMode.Repeat,
                    TextureFilterMin = TextureMinFilter.Linear,
                    TextureFilterMag = TextureMagFilter.Linear
                };

                historyInfoTex = new Texture2D(WaterfallHeader.InfoSize, Height)
                {
                    InternalPixelFormat = PixelInternalFormat.R32f,
                    TextureWrapModeS = TextureWrapMode.Clamp,
                    TextureWrapModeT = TextureWrapMode.Repeat,
                    TextureFilterMin = TextureMinFilter.Nearest,
                    TextureFilterMag = TextureMagFilter.Nearest
                };

                historyAutoGainTex = new Texture2D(_noOfAGVBins, Height)
                {
                    InternalPixelFormat = PixelInternalFormat.R32f,
                    TextureWrapModeS = TextureWrapMode.ClampToEdge,
                    TextureWrapModeT = TextureWrapMode.Repeat,
                    TextureFilterMin = TextureMinFilter.Linear,
                    TextureFilterMag = TextureMagFilter.Linear
                };
            }

            int noLines = GetHistory(posInScans, pif, historyScanTex, historyInfoTex, historyAutoGainTex, out headerCache);

            return noLines;
        }

        /// <summary>
        /// Single-chunk reader used while Scroll Lock is toggled on. It reads up to totalScans
        /// records ending at posInScans, or at the chunk end when that is -1, and rebuilds scan,
        /// info and auto-gain rows plus headers. Unlike the other path it never borrows from an
        /// earlier chunk, and its speed filter rejects only large jumps.
        /// </summary>
        private static int GetHistory_old(string currentFilePath, int totalScans, long posInScans, PositionInFile pif, Texture2D historyScanTex, Texture2D historyInfoTex, Texture2D historyAutoGainTex, out WaterfallHeader[] headerCache)
        {
            int wfHeader_plus_x_y_z_byteLength = 44;
            int scanLength = pif.ScanLength;
            int scanByteLength = scanLength * 4 + wfHeader_plus_x_y_z_byteLength;
            int versionAndItemCount_intByteLength = 16;
            if (posInScans == -1)//i.e. we want the latest
            {
                long filesize = 0;
                if (File.Exists(currentFilePath))
                {
                    filesize = new FileInfo(currentFilePath).Length;
                }
                // The latest position is the number of records in the chunk plus its start number.
                posInScans = (filesize - versionAndItemCount_intByteLength) / scanByteLength + pif.ScanNo;
            }

            // The window start is clamped to the chunk's first scan; a chunk starting at 1 and
            // ending at 51 with 200 rows requested starts at 1.
            var firstScan = Math.Max(pif.ScanNo, posInScans - totalScans);
            var startPosition = versionAndItemCount_intByteLength + scanByteLength * (firstScan - pif.ScanNo);

            var scans = new float[scanLength * totalScans];
            int scanOffset = 0;

            var infos = new float[WaterfallHeader.InfoSize * totalScans];
            int infoIndex = 0;

            var autoGainVals = new float[_noOfAGVBins];
            var autoGainTA = new float[_noOfAGVBins * totalScans];
            int autoGainOffset = 0;

            headerCache = new WaterfallHeader[totalScans];
            EVector3D lastScanPos_m = null;
            float avgHistorySpeed_mPerScan = 0;
            using (var fs = EUtil.FileStreamWhenReady(currentFilePath, FileMode.Open, FileAccess.Read, FileShare.Write, 1))
            {
                fs.Seek(startPosition, SeekOrigin.Begin);
                using (var br = new BinaryReader(fs))
                {
                    uint readScans = 0;
                    for (var i = firstScan; i < posInScans; i++)
                    {
                        readScans++;
                        var x = br.ReadDouble();
                        var y = br.ReadDouble();
                        var z = br.ReadDouble();
                        var info1 = br.ReadSingle();
                        var info2 = br.ReadSingle();
                        var info3 = br.ReadSingle();
                        var info4 = br.ReadSingle();
                        var relativeTime = br.ReadInt32();
                        var pos = new EVector3D(x, y, z);
                        var headerPacket = new WaterfallHeader(pos, info3, info1, info2, info4, scanLength, relativeTime);

                        var bytes = br.ReadBytes(4 * scanLength);
                        var scan = new float[bytes.Length / 4];
                        Buffer.BlockCopy(bytes, 0, scan, 0, bytes.Length);
                        Array.Copy(scan, 0, scans, scanOffset, scanLength);
                        scanOffset += scanLength;

                        #region Set autogain
                        UpdateAutoGain(autoGainVals, scan, readScans);
                        Array.Copy(autoGainVals, 0, autoGainTA, autoGainOffset, _noOfAGVBins);
                        autoGainOffset += _noOfAGVBins;
                        #endregion

                        #region Calculate avgSpeed_mPerScan
                        if (lastScanPos_m != null)
                        {
                            var delta = (float)pos.horizontalDistance(lastScanPos_m);
                            var scanCountUsedForRunningAvg = Math.Min(1000u, readScans);
                            if (avgHistorySpeed_mPerScan == 0 || delta < avgHistorySpeed_mPerScan * 10)
                            //Makes sure that we ignore outlayers
                            {
                                avgHistorySpeed_mPerScan += (delta - avgHistorySpeed_mPerScan) / scanCountUsedForRunningAvg;
                            }
                        }
                        #endregion

                        lastScanPos_m = pos;
                        headerPacket.AvgSpeed_mPerScan = avgHistorySpeed_mPerScan;
                        headerCache[i - firstScan] = headerPacket;

                        infos[infoIndex++] = info1;
                        infos[infoIndex++] = info2;
                        infos[infoIndex++] = info3;
                        infos[infoIndex++] = avgHistorySpeed_mPerScan;
                    }
                }
            }

            // Rows actually read; headerCache is trimmed to this count.
            int noLines = scanOffset / scanLength;
            historyScanTex.SetValues(scans, PixelFormat.Red);
            historyInfoTex.SetValues(infos, PixelFormat.Red);
            historyAutoGainTex.SetValues(autoGainTA, PixelFormat.Red);
            Array.Resize(ref headerCache, noLines);
            return noLines;
        }

        /// <summary>
        /// Fills the given textures with up to Height rows ending at posInScans, where -1 means the
        /// end of the chunk, oldest rows first. When the chunk yields fewer than Height rows, the
        /// rest come from the immediately preceding chunk only and are placed before them, with
        /// width differences centred. Rows never filled stay zero in the uploaded arrays.
        /// </summary>
        private int GetHistory(long posInScans, PositionInFile pif, Texture2D historyScanTex, Texture2D historyInfoTex, Texture2D historyAutoGainTex, out WaterfallHeader[] headerCache)
        {
            if (FilePath == null)
            {
                MF_BeginInvoke((GlobalSingleton.voidDel)(() => GlobalSingleton.LogError("Tried to GetHistory method in ChannelTextures with null FilePath.")));
                headerCache = null;
                return 0;
            }
            if (pif == null)
            {
                headerCache = null;
                return 0;
            }

            var currentFilePath = FilePath + pif?.FileNo;
            int Height = ScanTex.Height;

            // While Scroll Lock is toggled on, this call goes to GetHistory_old instead.
            if (KeyboardInfo.GetKeyState(Keys.Scroll).IsToggled)
                return GetHistory_old(currentFilePath, Height, posInScans, pif, historyScanTex, historyInfoTex, historyAutoGainTex, out headerCache);

            int noLines = GetHistoryValues(currentFilePath, posInScans, pif, out float[] scans, out float[] infos, out float[] autoGainTA, out headerCache, Height);

            #region Use lines from previous files if current file had too few lines:
            if (noLines < Height)
            {
                int currPifIndex = _fileLookup.IndexOf(pif);
                if (currPifIndex > 0)
                {
                    var previousPif = _fileLookup[currPifIndex - 1];
                    // The earlier chunk is read up to where the current one begins: -1 becomes the
                    // current chunk's start, otherwise the requested end minus the rows already
                    // found.
                    posInScans = posInScans == -1 ? pif.ScanNo : posInScans - noLines;
                    int linesLeft = Height - noLines;
                    int noLines2 = GetHistoryValues(FilePath + previousPif.FileNo, posInScans, previousPif, out float[] scans2, out float[] infos2, out float[] autoGainVals2, out WaterfallHeader[] headerCache2, linesLeft);

                    int off1;
                    // With equal widths the older rows already sit at the front of scans2, so it
                    // is grown to Height rows and the current rows are appended after them.
                    if (pif.ScanLength == previousPif.ScanLength)
                    {
                        Array.Resize(ref scans2, pif.ScanLength * Height);
                        off1 = noLines * pif.ScanLength;
                        Array.Copy(scans, 0, scans2, noLines2 * pif.ScanLength, off1);
                        scans = scans2;
                    }
                    else
                    {
                        // "remainder" tells how to make the old scans fit the new (max) ChannelTextures width.
                        int remainder = (previousPif.ScanLength - pif.ScanLength) / 2;
                        var temp = new float[Height * pif.ScanLength];

                        // Split alteration of scans between the alternative alternatives:
                        if (previousPif.ScanLength > pif.ScanLength)
                        {
                            // Wider older rows are cropped by remainder samples on each side;
                            // going from 1200 to 1000 copies samples 100..1099 of each row.
                            for (int i = 0; i < noLines2; i++)
                            {
                                Array.Copy(scans2, i * previousPif.ScanLength + remainder, temp, i * pif.ScanLength, previousPif.ScanLength - 2 * remainder);
                                // Headers take the new width so each one matches the row it
                                // describes.
                                headerCache2[i].SampleCount = pif.ScanLength;
                            }
                        }
                        else
                        {
                            // Narrower older rows give a negative remainder, so each row is copied
                            // -remainder columns in from the left; going from 800 to 1000 starts
                            // at column 100 with zeros on either side.
                            for (int i = 0; i < noLines2; i++)
                            {
                                Array.Copy(scans2, i * previousPif.ScanLength, temp, i * pif.ScanLength - remainder, previousPif.ScanLength);
                                headerCache2[i].SampleCount = pif.ScanLength;
                            }
                        }
                        Array.Copy(scans, 0, temp, noLines2 * pif.ScanLength, noLines * pif.ScanLength);
                        scans = temp;
                    }
                    // Info, auto-gain and header arrays are joined the same way: older rows first,
                    // then the current chunk's rows.
                    Array.Resize(ref infos2, WaterfallHeader.InfoSize * Height);
                    Array.Copy(infos, 0, infos2, noLines2 * WaterfallHeader.InfoSize, noLines * WaterfallHeader.InfoSize);
                    infos = infos2;

                    Array.Resize(ref autoGainVals2, _noOfAGVBins * Height);
                    Array.Copy(autoGainTA, 0, autoGainVals2, noLines2 * _noOfAGVBins, noLines * _noOfAGVBins);
                    autoGainTA = autoGainVals2;

                    Array.Resize(ref headerCache2, Height);
                    Array.Copy(headerCache, 0, headerCache2, noLines2, noLines);
                    headerCache = headerCache2;

                    noLines += noLines2;
                }
            }
            #endregion

            // The uploaded arrays always span Height rows; headerCache is then cut down to the
            // rows actually filled.
            historyScanTex.SetValues(scans, PixelFormat.Red);
            historyInfoTex.SetValues(infos, PixelFormat.Red);
            historyAutoGainTex.SetValues(autoGainTA, PixelFormat.Red);
            Array.Resize(ref headerCache, noLines);

            return noLines;
        }

        /// <summary>
        /// Reads up to totalScans consecutive records from one chunk, ending at posInScans (-1
        /// meaning the chunk end), and returns the number of rows read. Speed and auto-gain are
        /// recomputed from the first row of this window, not from the start of the recording. A
        /// missing file yields empty arrays; any exception yields 0 with outputs left null or
        /// partly filled.
        /// </summary>
        private static int GetHistoryValues(string filePath, long posInScans, PositionInFile pif, out float[] scans,
            out float[] infos, out float[] autoGainVals, out WaterfallHeader[] headerCache, int totalScans)
        {
            scans = null;
            infos = null;
            autoGainVals = null;
            headerCache = null;
            try
            {
                int wfHeader_plus_x_y_z_byteLength = 44;
                int scanByteLength = pif.ScanLength * 4 + wfHeader_plus_x_y_z_byteLength;
                int versionNScanLength_uintByteLength = 16;
                long filesize = 0;
                if (File.Exists(filePath))
                {
                    var currentFile = new FileInfo(filePath);
                    filesize = currentFile.Length;
                }
                else
                {
                    scans = new float[0];
                    infos = new float[0];
                    autoGainVals = new float[0];
                    headerCache = new WaterfallHeader[0];
                    return 0;
                }
                // With 1000 samples a record is 4044 bytes, so a file of 16 + 50 × 4044 bytes
                // holds 50 scans.
                long scansInFile = (filesize - versionNScanLength_uintByteLength) / scanByteLength; // How many scans with scanByteLength does this file contain?
                if (posInScans == -1)
                {
                    posInScans = scansInFile + pif.ScanNo; // This is an indication of wanting to see the latest scans, as in a live recording
                }
                //If we wanted a too long history. Example: the program is run and a user wants to scroll down from the newest position
                var firstScan = Math.Max(pif.ScanNo, posInScans - totalScans);//Math.max because the startposition for files later than the first have startPositions larger than zero

                var startPosition = versionNScanLength_uintByteLength + scanByteLength * (firstScan - pif.ScanNo);//pif.ScanNo will be 0 for the first file and so the startPosition will start after file header.
                // For a chunk starting at 1 with 50 scans stored, posInScans -1 becomes 51. With
                // 200 rows requested, firstScan is 1, reading starts right after the 16-byte
                // header and 50 records are read.
                var scansFromFile = (int)Math.Min(totalScans, posInScans - pif.ScanNo);

                headerCache = new WaterfallHeader[totalScans];

                scans = new float[pif.ScanLength * totalScans];
                int b = 0;

                infos = new float[WaterfallHeader.InfoSize * totalScans];

                float[] autoGainVals_local = new float[_noOfAGVBins];

                autoGainVals = new float[_noOfAGVBins * totalScans];
                int d = 0;

                EVector3D lastScanPos_m = null;
                float avgHistorySpeed_mPerScan = 0;
                int scanCount = 0;
                using (var fs = EUtil.FileStreamWhenReady(filePath, FileMode.Open, FileAccess.Read, FileShare.Write, 1))
                {
                    if (fs == null) return 0;
                    long len = fs.Length;
                    fs.Seek(startPosition, SeekOrigin.Begin);
                    // A start past the end means the requested window lies beyond the data written
                    // so far.
                    if (startPosition > len) return 0;
                    using (var br = new BinaryReader(fs))
                    {
                        for (long i = 0; i < scansFromFile; i++)
                        {
                            // scanCount is pre-incremented so it is the 1-based row number that
                            // ReadHistoryScan uses to place the info row.
                            ReadHistoryScan(br, pif.ScanLength, out float[] scan, infos, ++scanCount, out WaterfallHeader headerPacket, ref lastScanPos_m, ref avgHistorySpeed_mPerScan);
                            Array.Copy(scan, 0, scans, b, pif.ScanLength);
                            b += pif.ScanLength;//points to start of the next scan

                            #region Set autogain
                            UpdateAutoGain(autoGainVals_local, scan, scanCount);
                            Array.Copy(autoGainVals_local, 0, autoGainVals, d, _noOfAGVBins);
                            d += _noOfAGVBins;
                            #endregion

                            headerCache[i] = headerPacket;

                            // Stops at the end of the stream, so a chunk shorter than expected
                            // returns fewer rows.
                            if (br.BaseStream.Position == len) break;
                        }
                    }
                }
                return scanCount;
            }
            catch (Exception)
            {

            }
            return 0;
        }

        /// <summary>
        /// Reads one record in the layout AddToFile writes, updates the running speed, and writes
        /// the row's four info values into infos at row scanCount - 1.
        /// </summary>
        private static void ReadHistoryScan(BinaryReader br, int scanLength, out float[] scan, float[] infos, int scanCount, out WaterfallHeader header,
            ref EVector3D lastScanPos_m, ref float avgHistorySpeed_mPerScan)
        {
            var x = br.ReadDouble();
            var y = br.ReadDouble();
            var z = br.ReadDouble();
            var info1 = br.ReadSingle();
            var info2 = br.ReadSingle();
            var info3 = br.ReadSingle();
            var info4 = br.ReadSingle();
            var relativeTime = br.ReadInt32();
            var pos = new EVector3D(x, y, z);
            header = new WaterfallHeader(pos, info3, info1, info2, info4, scanLength, relativeTime);

            var bytes = br.ReadBytes(4 * scanLength);
            scan = new float[bytes.Length / 4];
            Buffer.BlockCopy(bytes, 0, scan, 0, bytes.Length);

            #region Calculate avgSpeed_mPerScan
            if (lastScanPos_m != null)
            {
                var delta = (float)pos.horizontalDistance(lastScanPos_m);
                // The divisor is the row number, capped at 1000.
                var scanCountUsedForRunningAvg = Math.Min(1000, scanCount);
                // Accepts deltas within a factor of ten of the current mean in either direction,
                // and the first one unconditionally; with mean 0.1, deltas above 0.01 and below 1
                // are averaged in.
                if (avgHistorySpeed_mPerScan == 0 || (delta < avgHistorySpeed_mPerScan * 10 && delta * 10 > avgHistorySpeed_mPerScan))
                //Makes sure that we ignore outlayers and inlayers. If this still gives incorrect result, try comparing to a reallife sample of speed measurements
                {
                    avgHistorySpeed_mPerScan += (delta - avgHistorySpeed_mPerScan) / scanCountUsedForRunningAvg;
                }
            }
            #endregion
            lastScanPos_m = pos;
            header.AvgSpeed_mPerScan = avgHistorySpeed_mPerScan;

            int c = (scanCount - 1) * WaterfallHeader.InfoSize;
            infos[c++] = info1;
            infos[c++] = info2;
            infos[c++] = info3;
            infos[c++] = avgHistorySpeed_mPerScan;
        }

        /// <summary>
        /// Deletes every chunk file when the owner is removed or loses all references; other modes
        /// leave the files in place.
        /// </summary>
        public void OnRemoved(ESelectable.RemoveEvents mode)
        {
            if (mode == ESelectable.RemoveEvents.LostAllReferences || mode == ESelectable.RemoveEvents.Removed)
            {
                foreach (var pif in _fileLookup)
                {
                    if (File.Exists(FilePath + pif.FileNo))
                    {
                        File.Delete(FilePath + pif.FileNo);
                    }
                }
            }
        }

        /// <summary>
        /// Estimates the scan number nearest a world position from chunk start positions alone. A
        /// polyline through each chunk's first position, plus the latest scan position, is
        /// searched; the returned index picks a chunk and the returned fraction is applied linearly
        /// to that chunk's scan span. Chunks starting at 1 and 501 with fraction 0.5 on the first
        /// give 251.
        /// </summary>
        public long GetScanClosetsTo(EVector3D pos_m)
        {
            var line = _fileLookup.Select(x => x.Position_m).ToList();
            if (_lastScanPos_m != null)
                line.Add(_lastScanPos_m);

            var ax = new CurvedAxis(line, null);
            var pt = ax.findNearestAlong(pos_m);
            var idx = pt.i;
            var pif0 = _fileLookup[idx];
            long scanCount = 0;
            if (_fileLookup.Count > (idx + 1))
            {
                var pif1 = _fileLookup[idx + 1];
                scanCount = pif1.ScanNo - pif0.ScanNo;
            }
            else
            {
                // The last chunk spans up to the current ScanCount.
                scanCount = ScanCount - pif0.ScanNo;
            }
            return pif0.ScanNo + (int)(scanCount * pt.frac);
        }
    }
}
