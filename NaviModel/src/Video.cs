/*
 * Represents one video file as a selectable, time-bounded item and runs the ffmpeg executable from
 * the install folder to pull stills, clips, single frames and metadata out of it. Start and end
 * times are stored without offset, and the public StartTime and EndTime add Offset_Sec, so
 * sequence detection, frame selection and duration use the shifted values. Bulk still extraction
 * runs as a queued command: a start method sets the _creatingPreviews guard, ww reads the source
 * frame rate, runs ffmpeg into a folder while two background readers log output and report
 * progress through the shared process, noFrames and ffmpefProgress fields, and then renames the
 * numbered JPEGs to timestamps. GetFramesAtTimes instead splits requested times into batches,
 * pipes PNG frames from parallel ffmpeg runs and yields them in ascending time order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvetro;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    public class Video : ENMSelectable, IEquatable<Video>
    {
        /// <summary>
        /// Path of the video on disk. ffmpeg reads it, the preview folder and still prefixes are
        /// derived from it, and Equals compares it without regard to case.
        /// </summary>
        public string m_sFile;
        /// <summary>
        /// Appended after '@' in the file name of every still renamed to a timestamp.
        /// </summary>
        public string m_sType;
        /// <summary>
        /// Exposed only through Comment and compared case-insensitively in Equals.
        /// </summary>
        public string m_sComment;

        //The current ffmpeg process
        private EProcess process;
        //Callback for changing progress
        private progressCallback ffmpefProgress;
        //The amount of expected frames, when extracting
        private int noFrames;
        //Flag to avoid parallel extraction
        private bool _creatingPreviews;

        /// <summary>
        /// Static type name that hides the base class's member of the same name; GetTypeName
        /// returns it so instance and static lookups give the same string.
        /// </summary>
        public static new  String s_GetTypeName() {
            return "Video";
        }
        public override String GetTypeName() {
            return s_GetTypeName();
        }
        /// <summary>
        /// Within this class it only takes part in Equals and GetHashCode.
        /// </summary>
        public bool videoSeekable = true;
        /// <summary>
        /// Raw start without Offset_Sec. StartTime adds the offset when read, while getTimeRange,
        /// the Duration setter and the still renaming use this raw value.
        /// </summary>
        private DateTime m_StartTime;
        private DateTime m_EndTime;
        /// <summary>
        /// Set true here and not changed anywhere in this class, so ww renames every batch of
        /// extracted stills to timestamps.
        /// </summary>
        private bool UseTimestampNames = true;
        private double m_dOffset;
        /// <summary>
        /// Null means GetTextColor falls back to the base color; ToggleColorTextBasedOnTrack sets
        /// or clears it.
        /// </summary>
        private Color? m_TextColor;

        /// <summary>
        /// Start and end stay at DateTime.MinValue, so Duration reports zero until SetEndTime or
        /// the Duration setter fills the end.
        /// </summary>
        public Video(string sFile)
        {
            // Going through the property rather than the field calls Refresh(this) whenever
            // GlobalSingleton.MF_InvokeRequired is false.
            Offset_Sec = 0.0;
            m_sFile = sFile;
        }

        public override bool IsBold() {
            // Bold when any open video form shows a video equal to this one, using the value
            // Equals below rather than reference identity.
            return VideoWindow.Instance.VideoForms().Any() && VideoWindow.Instance.VideoForms()?.FirstOrDefault(o => o?.m_Video != null && o.m_Video.Equals(this)) != null;
        }

        public Video(string sFile, DateTime startTime, DateTime endTime)
        {
            Offset_Sec = 0.0;
            m_sFile = sFile;
            m_StartTime = startTime;
            m_EndTime = endTime;
        }

        public string Comment {
            get { return m_sComment; }
        }

        public DateTime StartTime {
            // Shifts the raw start by the offset; for example a raw start of 12:00:00 with
            // Offset_Sec 2.5 reads as 12:00:02.5.
            get { return m_StartTime.AddSeconds(Offset_Sec); }
        }
        public DateTime StartTimeNoOffset => m_StartTime;

        public DateTime EndTime {
            get { return m_EndTime.AddSeconds(Offset_Sec); }
        }

        /// <summary>
        /// Sets the raw end; EndTime still adds Offset_Sec when read.
        /// </summary>
        public void SetEndTime(DateTime d) {
            m_EndTime = d;
        }

        public double Offset_Sec {
            get { return m_dOffset;}
            // Refreshes only when MF_InvokeRequired is false, so a value set from a worker thread
            // changes the field without a redraw.
            set { m_dOffset = value; if (GlobalSingleton.MF_InvokeRequired == false) Refresh(this);} }

        public TimeSpan Duration {
            get {
                // No end set means zero length rather than a huge negative span.
                if (EndTime == DateTime.MinValue)
                    return TimeSpan.Zero;
                // The offset cancels in the difference, so a raw 12:00:00 to 12:05:30 gives 5:30
                // whatever Offset_Sec is.
                return EndTime - StartTime;
            }
            set {
                // Keeps the raw start fixed and moves the raw end; a start of 12:00:00 and a 90 s
                // value gives a raw end of 12:01:30.
                m_EndTime = m_StartTime.AddSeconds(value.TotalSeconds);
            }
        }

        /// <summary>
        /// Hands out the raw, unshifted range, unlike the StartTime and EndTime properties.
        /// </summary>
        public override void getTimeRange(ref DateTime t0, ref DateTime t1) {
            t0 = m_StartTime;
            t1 = m_EndTime;
        }

        public override void DrawGL(GLParameters Glp) {
            base.DrawGL(Glp);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            base.GetDynamicGrid(dgc);
            // Grid rows bind to properties by their name strings, so renaming Offset_Sec,
            // StartTime, EndTime or Duration breaks these rows. An offset edit also calls Refresh
            // explicitly, on top of whatever the setter does.
            var teOffset = (dgc.addDouble("Offset", "Offset_Sec", "Sec", 1.0, "Video offset in seconds"));
            teOffset.onChanged += delegate {
                                      Refresh(this);
                                  };
            dgc.addDateTime("Start Time", "StartTime").setDescription("Video start time");
            dgc.addDateTime("End Time", "EndTime").setDescription("Video end time");
            dgc.addTimeSpan("Video Duration", "Duration").setDescription("Duration of the video");            
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni) {
            base.GetTreeNodeInfo(tni);
            Video prev, next;
            getSequenceNeighbors(this, out prev, out next);
            // Flags combine, so a middle block of a sequence carries both previous and next.
            tni.sequenceState = TreeNodeInfo.eSequenceState.none;
            if (prev != null)
                tni.sequenceState |= TreeNodeInfo.eSequenceState.previous;
            if (next != null)
                tni.sequenceState |= TreeNodeInfo.eSequenceState.next;
            // Only a lone video or the last block of a sequence gets a total-length message. It
            // walks back through contiguous predecessors to the first block and measures from that
            // block's start to this block's end.
            if (tni.sequenceState == TreeNodeInfo.eSequenceState.none ||
                tni.sequenceState == TreeNodeInfo.eSequenceState.previous)
            {
                Video v = this;
                // Ends at the first block whose predecessor is missing or not contiguous in time;
                // next is overwritten here and not used afterwards.
                while (true) {
                    Video tmp;
                    getSequenceNeighbors(v, out tmp, out next);
                    if (tmp == null)
                        break;
                    v = tmp;
                }
                // If the first block starts 10:00:00 and this one ends 11:15:07, the message
                // becomes "01:15:07".
                TimeSpan duration = EndTime.Subtract(v.StartTime);
                StringBuilder sb = new StringBuilder();
                // Days are folded into hours so spans longer than a day still show total hours; 1
                // day and 2 hours gives "26".
                sb.Append((duration.Hours + duration.Days * 24).ToString("00"));
                sb.Append(':');
                sb.Append(duration.Minutes.ToString("00"));
                sb.Append(':');
                sb.Append(duration.Seconds.ToString("00"));
                tni.sequenceMessage = sb.ToString();
            }
        }

        // Checks, if successors share start and end points
        private void getSequenceNeighbors(Video curr, out Video prev, out Video next) {
            // Neighbors come from the tree's sibling order and are then dropped when they do not
            // touch this video in time.
            ESelectable.getPrevNextSiblings(curr, out prev, out next);
            if (!blocksInSequence(prev, curr))
                prev = null;
            if (!blocksInSequence(curr, next))
                next = null;
        }

        // Two directly succeeding Videos can become a sequence, if no time gap exists between the succeeding blocks
        // Returns false, if either block is missing
        private bool blocksInSequence(Video a, Video b) {
            if (a == null)
                return false;
            if (b == null)
                return false;
            // A gap or overlap under 3 seconds counts as contiguous, using the offset-shifted
            // times; a next block starting 2 s after or 1 s before this end joins, while 3 s or
            // more splits the sequence.
            return Math.Abs((b.StartTime - a.EndTime).TotalSeconds) < 3;
        }

        public override String GetLabel() {
            // Uses the offset-shifted start with millisecond precision;
            // onCreateEventColletionForVideo builds its collection name from this text.
            return StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public override void GetContextMenuItems(ToolStripItemCollection items) {
            // OnContextMenuCommand maps indices 0 to 6 to these text entries in the order added,
            // with separators not counted, so both lists must change together.
            items.Add("Move To Start");
            items.Add("Move To End");
            items.Add("Play in default player").Image = EUtil.getIconImage(Path.GetExtension(m_sFile));
            items.Add("Open containing folder");
            items.Add(new ToolStripSeparator());
            items.Add("Extract Images...");
            items.Add(new ToolStripSeparator());
            items.Add("Create Event Collection for Video");
            // The point cloud entry is added last and only when photogrammetry is available, so
            // its index 6 never shifts the other commands.
            if (Photogrammetry.PhotogrammetryHandler.IsPhotogrammetryAvailable()) {
                items.Add(new ToolStripSeparator());
                items.Add("Make point cloud");
            }
        }

        public override Int32 OnContextMenuCommand(Int32 nIndex) {
            // Post-decrement moves the index down one per command so at most one branch matches;
            // the value returned is the input minus seven. Index 2 plays the video and returns -5,
            // while 9 runs nothing and returns 2.
            if (nIndex-- == 0)
                this.onMoveToStart();
            if (nIndex-- == 0)
                this.onMoveToEnd();
            if (nIndex-- == 0)
                this.onPlayInDefaultPlayer();
            if (nIndex-- == 0)
                this.onOpenContainingFolder();
            if (nIndex-- == 0)
                this.onExtractVideoImages();
            if (nIndex-- == 0)
                onCreateEventColletionForVideo();
            if (nIndex-- == 0)
                onMakePointCloud();
            return nIndex;
        }

        public Dictionary<Video, CameraParameters> getVideoList() {
            // The parent must be a VideoType; its camera parameters are paired with this single
            // video.
            var parent = m_Parent as ProjectTree.VideoManager.VideoType;
            return new Dictionary<Video, CameraParameters> { { this, parent.cameraParameters } };
        }
        private void onMakePointCloud() {
            Photogrammetry.PhotogrammetryHandler.ProcessAllVideos(getVideoList(), new Photogrammetry.PhotogrammetryHandler.MakeFromVideo(getVideoList()));
        }

        private void onCreateEventColletionForVideo() {
            var evmgr = GlobalSingleton.DataModel.GetEventManager(true);
            // Colons are removed from the label, so a label of the form "yyyy-MM-dd HH:mm:ss.fff"
            // becomes "yyyy-MM-dd HHmmss.fff".
            string name = GetLabel().Replace(":", "");
            evmgr.AddMultiUserEventCollection(name, " Video: " + name);
        }

        private String getPreviewFolder() {
            // A folder next to the video named after the file without extension, e.g.
            // C:\v\dive.mp4 gives C:\v\dive.
            return Path.GetDirectoryName(m_sFile) + "\\" + Path.GetFileNameWithoutExtension(m_sFile);
        }

        private void onOpenContainingFolder() {
            EUtil.OpenFolder(m_sFile);
        }

        public void onPlayInDefaultPlayer()
        {
            // Starts the video path itself as the process; a failure to start is shown in a
            // message box instead of propagating.
            var pl = new EProcess();
            pl.StartInfo.FileName = m_sFile;
            try
            {
                pl.Start();
            }
            catch(Exception ex)
            {
                EMessageBox.Show(ex.Message, "Couldn't show video");
            }
        }

        private void onMoveToEnd() {
            // Prefers flying the 3D camera to the active track's position at the shifted end time;
            // only when no position exists does it open the video window if hidden and seek it
            // there. onMoveToStart does the same with StartTime.
            var pos = GlobalSingleton.DataModel.GetPositionForTimeOnActiveTrack(EndTime, true);
            if (pos != null) {
                GlobalSingleton.glp.Camera.FlyTo(pos, 0);
                return;
            }
            if (VideoWindow.Instance.Visible == false)
                GlobalSingleton.MF.toggleForm(VideoWindow.Instance);
            VideoWindow.Instance.JumpToTimePosition(EndTime);
        }

        private void onMoveToStart() {
            var pos = GlobalSingleton.DataModel.GetPositionForTimeOnActiveTrack(StartTime, true);
            if (pos != null) {
                GlobalSingleton.glp.Camera.FlyTo(pos, 0);
                return;
            }
            if (VideoWindow.Instance.Visible == false)
                GlobalSingleton.MF.toggleForm(VideoWindow.Instance);
            VideoWindow.Instance.JumpToTimePosition(StartTime);
        }

        protected override void getPropertyFlags(PropertyFlags pf) {
            // Hides the visibility and name properties for videos.
            pf.hasVisible = false;
            pf.hasName = false;
        }

        private void onExtractVideoImages() {
            // Warns the user, unlike startExtractVideoFrames which returns silently when a run is
            // already active.
            if(_creatingPreviews)
            {
                EMessageBox.ShowWarning("Process is already running!", "Extract Images");
                return;
            }
            var set = ProjectTree.VideoManager.getFpsFromUser();
            // A null from the frame rate dialog ends here without extracting anything.
            if(set == null)
            {
                return;
            }

            startExtractVideoFrames(set);
        }

        /// <summary>
        /// Function to start ffmpeg, extracting stills
        /// </summary>
        public void startExtractVideoFrames(ProjectTree.VideoManager.ThumbnailSettings set)
        {
            if (_creatingPreviews)
            {
                return;
            }
            // A video without a file path cannot be extracted, so the guard is left untouched.
            if (string.IsNullOrEmpty(m_sFile))
            {
                return;
            }
            // Set before queueing and cleared by wExtractVideoFrames once ww returns, so a second
            // request made while the command waits or runs is ignored.
            _creatingPreviews = true;

            // The work runs inside the command manager; this method returns without waiting for
            // it.
            GlobalSingleton.CmdManager.Add("Extracting Images", new simpleCommand(
                    delegate(object o, progressCallback cb) { wExtractVideoFrames(cb, set); }));
        }

        /// <summary>
        /// Same guard and work as startExtractVideoFrames, but the caller blocks through
        /// WaitForFinished(true) until the command completes.
        /// </summary>
        public void startExtractVideoFramesAndWaitForFinished(ProjectTree.VideoManager.ThumbnailSettings set)
        {
            if (_creatingPreviews)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_sFile))
            {
                return;
            }
            _creatingPreviews = true;

            (GlobalSingleton.CmdManager.Add("Extracting Images", new simpleCommand(
                (o, cb) => { wExtractVideoFrames(cb, set); })))
                .WaitForFinished(true);
        }

        private void wExtractVideoFrames(progressCallback progress, ProjectTree.VideoManager.ThumbnailSettings set) {
            // Clears the guard once ww returns; a null folder means nothing was produced and
            // nothing is added.
            string dir = ww(progress, set);
            _creatingPreviews = false;
            if (dir == null)
                return;

            // Registers the output folder with the imaging series manager through
            // GlobalSingleton.MF_Invoke rather than directly from the command.
            GlobalSingleton.MF_Invoke(
                new MethodInvoker(delegate {ProjectTree.ImagingSeriesManager.AddFolder(dir);}));
        }

        private string ww(progressCallback progress, ProjectTree.VideoManager.ThumbnailSettings set) {
            // Slow mode, read from the Recent store, writes every frame at the source rate with -r
            // and thins the files afterwards; the default uses an fps filter at the requested
            // rate.
            bool useSlow = Recent.getBool("VideoImaging_SlowExtract", false);
            double fps = set.fps;
            //Quality setting for ffmpeg, lower is better
            int qual = (int)(31 - 30 * (set.quality / 100.0));

            //Width and height if set
            int height = set.height;
            int width = set.width;
            string resString = "";
            // A size is passed only when both width and height are non-zero; otherwise ffmpeg
            // keeps the source resolution.
            if (height != 0 && width != 0)
                resString = " -s " + width + "x" + height;

            var ffmpegPath = EUtil.GetInstallFolder() + @"\ffmpeg.exe"; 
            progress(-1, "Extracting Images");
            // Kept in a field because ReadStdErr reports progress through it from another thread.
            ffmpefProgress = progress;

            // Without a folder in the settings, stills go to the preview folder beside the video;
            // otherwise to a subfolder named after the video inside the chosen folder.
            string targetFolder = set.folder == null ? 
                 getPreviewFolder() :
                 Path.Combine(set.folder, Path.GetFileNameWithoutExtension(m_sFile));
           
            System.IO.Directory.CreateDirectory(targetFolder);
            // Numbered stills are named like "dive-000001.jpg"; the JPEG listing and the renaming
            // both depend on this prefix.
            string sFilePrefix = Path.GetFileNameWithoutExtension(m_sFile) + "-";
            
            //Temporary for drape panorama videos
            bool isDrapeVid = false; 
            // This first run has only an input, so ffmpeg prints the stream report to standard
            // error and exits; that text is parsed for the source frame rate.
            string parameters = " -i \"" + m_sFile + "\"";
            EProcess pExtract = new EProcess();
            pExtract.StartInfo.UseShellExecute = false;
            pExtract.StartInfo.RedirectStandardOutput = true;
            pExtract.StartInfo.RedirectStandardError = true;
            pExtract.StartInfo.CreateNoWindow = true;
            pExtract.StartInfo.FileName = ffmpegPath;
            pExtract.StartInfo.Arguments = parameters;
            pExtract.Start();
            string sInfo = pExtract.StandardError.ReadToEnd();

            // Walks back from the last "fps" to the preceding comma and keeps the text between.
            // For ", 29.97 fps" that is " 29.97 ", which parses as 29.97 since surrounding spaces
            // are allowed.
            int p = sInfo.LastIndexOf("fps");
            if (p == -1)
                return null; // assume failure, can't read file FPS
            int q = 1;
            while (sInfo[p - q].ToString() != ",")
            {
                q++;
            }
            string fpsString = sInfo.Substring(p - q + 1, q - 1);
            double fpsek;

            try
            {
                fpsek = Convert.ToDouble(fpsString, CultureInfo.InvariantCulture);
            }
            catch(Exception)
            {
                // The full ffmpeg report is logged and the exception rethrown out of ww.
                ECrashLog.sLogMessage("Could not find fps from FFMPEG:-----------\n "+ sInfo + "\n" + p.ToString()+"\n" + q.ToString() +" \n-----------End FFMPEG fps error");
                throw;
            }

            // Expected frame count from the shifted duration times the source rate plus five; 60 s
            // at 25 fps gives 1505. ReadStdErr divides by it to report progress.
            noFrames = (int)((this.EndTime - this.StartTime).TotalSeconds * fpsek) + 5;

            string commands;
            // The %6d pattern numbers files from 000001 in six digits, which renameToTimeStamp
            // reads back from fixed positions in the name.
            if(useSlow)
                commands = "-i \"" + m_sFile + "\" -qscale:v " + qual + " -r " + fpsString + resString +
                                    " -f image2 \"" + targetFolder + "\\" + sFilePrefix + "%6d.jpg\"";                              
            else
                commands = "-i \"" + m_sFile + "\" -qscale:v " + qual + " -vf fps=" + fps.ToString(CultureInfo.InvariantCulture) + resString + " \"" +
                                targetFolder + "\\" + sFilePrefix + "%6d.jpg\"";

            // If this is a drape video, a temporary function is called instead.
            // This is because ffmpeg and OpenCV makes different decisions when handling two specific frames.
            // As a temporary work arround, we make ffmpeg dump all frames as PNG and then pull out the right frames.
            if (isDrapeVid) {
                startExtractForDrape(fps, qual, ffmpegPath);
            }
            else {
                // Stored in the shared process field that the two readers and the wait loop below
                // use.
                process = new EProcess();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = ffmpegPath;
                process.StartInfo.Arguments = commands;
                process.Start();
            }


            // Both redirected streams are drained on thread-pool threads through delegate
            // BeginInvoke, so ffmpeg is not held up by a full pipe while this thread polls for
            // exit.
            new MethodInvoker(delegate()
            {
                ReadStdOut(targetFolder);
            }).BeginInvoke(null, null);

            new MethodInvoker(delegate()
            {
                ReadStdErr(targetFolder);
            }).BeginInvoke(null, null);


            // Polls every 200 ms until ffmpeg has exited.
            while (!process.HasExited)
                Thread.Sleep(200);

            String[] paths;
            string excMsg = "";
            try {
                // Lists only files with this video's numbered prefix, so other JPEGs in the folder
                // are left out.
                paths = System.IO.Directory.GetFiles(targetFolder, sFilePrefix + "*.jpg");
            }
            catch (Exception e){
                paths = new string [0];
                excMsg = e.Message.ToString();
                ECrashLog.sLogMessage(e.ToString());
            }
            // An empty listing, from a failed run or a listing error, shows an error and returns
            // null so nothing is added to the imaging series.
            if (paths != null && !paths.Any()) {
                EMessageBox.ShowError("Something went wrong creating stills. " + excMsg, "Error creating stills");
                return null;
            }

            // The slow path needs both rates to thin the frames, the default path only the
            // requested rate.
            if (UseTimestampNames) {
                if (useSlow)
                {
                    renameToTimeStamp(fpsek, fps, paths);
                }
                else
                {
                    
                    renameToTimeStamp(fps, paths);
                }
            }
            GlobalSingleton.updateAllViews();
            return targetFolder;
        }

        public IEnumerable<(DateTime time, byte[] pngBytes)> GetFramesAtTimes(List<DateTime> videoTimes, Tuple<int, int> resWH, int workers)
        {
            // As an iterator, nothing here runs until enumeration starts. The semaphore caps how
            // many batches are queued but not yet taken: the planner waits before queueing and the
            // consumer releases on each dequeue.
            var extractionTaskSemaphore = new SemaphoreSlim(workers);
            var extractionTaskQueue = new ConcurrentQueue<Task<List<(DateTime time, byte[] pngBytes)>>>();

            // Starts at int.MaxValue so the consumer keeps polling until the planner publishes the
            // real batch count.
            int expectedExtractionTasks = int.MaxValue;
            // A gap of more than 10 seconds between consecutive times starts a new batch, so one
            // ffmpeg run never decodes a long stretch between requested frames.
            var maxFrameDistanceInBatch = new TimeSpan(0, 0, 10);

            // A null list yields nothing, and a non-null list with a null resolution also yields
            // nothing.
            if (videoTimes != null) {
                if (resWH == null)
                    yield break;

                // Keeps times inside [StartTime, EndTime) using shifted times, removes duplicates
                // and sorts them, so output comes out in ascending order.
                videoTimes = videoTimes.Where((t) => t >= StartTime && t < EndTime).Distinct().OrderBy(x => x).ToList();
                if (!videoTimes.Any()) {
                    yield break;
                }

                const int maxBatchSize = 25;

                Task.Run(() => {
                    // This block takes pre-extractable batches of timestamps and queues them up.
                    int plannedExtractionTasks = 0;
                    int batchStart = 0;
                    // Runs one past the end so j equal to Count flushes the final batch. With 30
                    // times one second apart, j=25 flushes indices 0 to 24 and j=30 flushes 25 to
                    // 29. The j >= Count test comes before the gap test, so videoTimes[j] is never
                    // read past the end.
                    for (int j = 0; j <= videoTimes.Count; j++) {

                        if (j >= batchStart + maxBatchSize || j >= videoTimes.Count || (j > 0 && videoTimes[j] - videoTimes[j - 1] > maxFrameDistanceInBatch)) /* batch break condition */
                        {
                            var timeBatch = videoTimes.Skip(batchStart).Take(j - batchStart).ToList();

                            extractionTaskSemaphore.Wait();
                            // Each batch becomes its own task; timeBatch is a fresh list per
                            // batch, so the lambda captures the right times.
                            extractionTaskQueue.Enqueue(Task.Run(() => GetFewFramesAtTimes(timeBatch, resWH)));

                            ++plannedExtractionTasks;

                            batchStart = j;
                        }

                    }
                    // Published only after every batch is queued; until then the consumer's loop
                    // bound stays at int.MaxValue.
                    expectedExtractionTasks = plannedExtractionTasks;
                });


                // This takes result tasks out of the task queue, as they become available, and yields the result.
                int yieldedExtractionTasks = 0;
                // Spins on TryDequeue while the queue is empty. The queue is first in, first out
                // and batches are enqueued in time order, so results keep that order even when a
                // later batch finishes first.
                while (yieldedExtractionTasks < expectedExtractionTasks) {
                    if (extractionTaskQueue.TryDequeue(out Task<List<(DateTime time, byte[] pngBytes)>> resultTask)) {
                        extractionTaskSemaphore.Release(); // Tell a new task it can begin running.

                        // Blocks until this batch's ffmpeg run is done.
                        var productList = resultTask.Result;

                        foreach (var product in productList) {
                            yield return product;
                        }
                        ++yieldedExtractionTasks;
                    }
                }
            }
        }


        /// <summary>
        /// Retrieves frames from a video clip at each timestamp in the inputted list of timestamps. Limited to about 15-20 timestamps max.
        /// </summary>
        /// <param name="videoTimes">List of timestamps.</param>
        /// <param name="resWH">Desired resolution of the resulting frames.</param>
        private List<(DateTime time, byte[] pngBytes)> GetFewFramesAtTimes(List<DateTime> videoTimes, Tuple<int, int> resWH = null)
        {
            var returnValues = new List<(DateTime time, byte[] pngBytes)>();

            if(videoTimes == null)
                return returnValues;

            // Filters to the video's range and removes duplicates without sorting; First and Last
            // below are taken as earliest and latest, so callers pass ascending times as
            // GetFramesAtTimes does.
            videoTimes = videoTimes.Where((t) => t >= StartTime && t < EndTime).Distinct().ToList();
            if (!videoTimes.Any())
            {
                return returnValues;
            }

            // The -ss offset uses integer frame number, which doesn't work for half frame sequences.
            // This sometimes causes extraction of wrong frames when target video has sets of half frames.
            // To fix this, we offset to exactly a frame before the target frame.
            // In later ffmpeg extraction, we then include the two next frames and select the ones we need.
            var seekSeconds = (videoTimes.First() - StartTime);

            string startTimecode = string.Empty;
            string ffmpegParameters = string.Empty;
            // No -ss is added when the first time equals the start.
            if (seekSeconds.Ticks > 0)
            {
                startTimecode = " -ss " + seekSeconds.TotalSeconds.ToString("0.##", CultureInfo.InvariantCulture);
                ffmpegParameters += startTimecode;
            }
            // -an drops audio so only video frames reach the pipe.
            ffmpegParameters += " -i \"" + m_sFile + "\" -an ";
            if (resWH != null)
            {
                ffmpegParameters += string.Format("-s {0}x{1} ", resWH.Item1, resWH.Item2);
            }

#region Frame select filter
            // For each time t relative to the seek point, a frame passes when the previous frame's
            // timestamp is at or before t and its own is after t, so the first frame after t is
            // picked. Terms joined by + act as a logical or. Times 7.5 and 8.0 after seeking 7.5
            // give lte(prev_pts*TB,0)*gt(pts*TB,0)+lte(prev_pts*TB,0.5)*gt(pts*TB,0.5).
            ffmpegParameters += "-filter:v select='";
            int k = 0; //looprounds
            foreach (var t in videoTimes)
            {
                // Look through sequence of input frames to find desired one. Includes media frames.
                if (k++ > 0)
                    ffmpegParameters += "+";
                TimeSpan relativeTime = t -StartTime - seekSeconds;
                // Two decimals with the invariant culture so the filter always gets a dot; 0.5 s
                // gives "0.5" and a third of a second gives "0.33".
                var ticksCount = relativeTime.TotalSeconds.ToString("0.##", CultureInfo.InvariantCulture);
                ffmpegParameters += "lte(prev_pts*TB," + ticksCount + ")";
                ffmpegParameters += "*";
                ffmpegParameters += "gt(pts*TB," + ticksCount + ")";


            }

            // Also passes every frame after the last time; -frames:v below stops output at the
            // requested count, so these frames are only emitted when fewer frames matched the
            // earlier terms.
            ffmpegParameters += "+gt(pts*TB," + (videoTimes.Last() - StartTime - seekSeconds).TotalSeconds.ToString("0.##", CultureInfo.InvariantCulture) + ")";

            ffmpegParameters += "'"; //Closing for the filter function.
#endregion
            ffmpegParameters += " -vsync 0"; //Stops frame duplication from filtering, which modifies presentation time.
            // Caps output at one frame per requested time.
            ffmpegParameters += $" -frames:v {videoTimes.Count} ";

            // Writes PNG images back to back on standard output instead of to files.
            ffmpegParameters += " -f image2pipe -vcodec png - ";

            var ffmpegArgs = ffmpegParameters;
            var ffmpegPath = Path.Combine(EUtil.GetInstallFolder(), "ffmpeg.exe");
            var pExtract = new EProcess
            {
                StartInfo =
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true,
                        FileName = ffmpegPath,
                        Arguments = ffmpegArgs
                    }
            };
            // Standard error is drained asynchronously with an empty handler so its pipe does not
            // fill while standard output is read to the end.
            pExtract.ErrorDataReceived += (o, e) => { }; // trivial

            byte[] stdOutData;
            try
            {
                pExtract.Start();
                pExtract.BeginErrorReadLine();
                
                // 2 << 14 makes a 32768-byte read buffer.
                var buffer = new byte[2 << 14];
                using (var stdOutData_Mem = new MemoryStream())
                {
                    // Reads until the stream reports end of data, i.e. ffmpeg closed its output.
                    while(true) { 
                        var readCount = pExtract.StandardOutput.BaseStream.Read(buffer, 0, buffer.Length);
                        if(readCount <= 0)
                            break;
                        stdOutData_Mem.Write(buffer, 0, readCount);
                    }
                    stdOutData = stdOutData_Mem.ToArray();
                }
            }
            catch (ThreadAbortException)
            {
                // A thread abort, like any other failure except memory, returns an empty list
                // instead of throwing.
                return returnValues;
            }
            catch (OutOfMemoryException)
            {
                // The out-of-memory message is shown on the main form through MF_Invoke, with
                // ShowErrorOnce keyed by "outOfMemory".
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(
                    () => EMessageBox.ShowErrorOnce("Not enough system memory available to continue. Try closing other programs and rerun this operation.", "Out of Memory", "outOfMemory")));
                return returnValues;
            }
            catch (Exception)
            {
                return returnValues;
            }

            // identify frame boundaries
            var delimiterBytes = new byte[]{137, 80, 78, 71, 13, 10, 26, 10}; // PNG header
            int processedFrameCount = 0;
            int productPointerStart = 0;
            var delimiterBytesFlattened = delimiterBytes.ToArray();

            int frameCount = videoTimes.Count;

            // Scanning starts past the first header, which sits at offset 0; each later header
            // found ends the previous image. Once all but one frame are cut, the rest of the data
            // becomes the last frame. With three times and headers at A and B, the frames are
            // [0,A), [A,B) and [B,end).
            for (int pixel = delimiterBytes.Length; pixel < stdOutData.Length; ++pixel)
            {
                bool frameBoundary;
                // Frames are paired with times by position, so the n-th image found is labelled
                // with the n-th requested time.
                if (processedFrameCount < frameCount - 1)
                {
                    // check if delimeter bytes are found at index "pixel" in stdOutData[]:
                    frameBoundary = true;
                    for (int i = 0; i < delimiterBytesFlattened.Length; ++i)
                    {
                        var delimByte = delimiterBytesFlattened[i];
                        if (pixel + i >= stdOutData.Length || stdOutData[pixel + i] != delimByte)
                        {
                            frameBoundary = false;
                            break;
                        }
                    }
                }
                else
                {
                    // The last frame takes the rest of the data
                    pixel = stdOutData.Length;
                    frameBoundary = true;
                }
                
                if (frameBoundary)
                {
                    var frameBytesLength = pixel - productPointerStart;
                    var productTime = videoTimes[processedFrameCount];
                    // Take this sequence of bytes as one PNG to construct.
                    byte[] frameBytes = stdOutData.Skip(productPointerStart).Take(frameBytesLength).ToArray();
                    returnValues.Add((productTime, frameBytes));

                    productPointerStart = pixel;

                    ++processedFrameCount;

                    // Exit early:
                    if (processedFrameCount == frameCount)
                    {
                        break;
                    }
                }
            }

            // Fewer frames than times only prints a debug warning; the shorter list is still
            // returned.
            if (returnValues.Count < videoTimes.Count)
                Debug.Print("WARNING. Mismatch between number of images requested("+ videoTimes.Count +") and number of images given (" + returnValues.Count + ").");

            return returnValues;
        }

        private void renameToTimeStamp(double fps, string[] imagePaths)
        {
            string targetFolder = "";

            for (int j = 0; j < imagePaths.Length; j++) {
                string s = imagePaths[j];
                // Reads the six digits before ".jpg" as the frame number; frame n lies (n-1)/fps
                // seconds after the raw m_StartTime, without Offset_Sec. At 2 fps,
                // "dive-000051.jpg" gives 25 s.
                double dSecondsOffsetFromMovieStart = (int.Parse(s.Substring(s.Length - 10, 6)) - 1) / fps;
                DateTime t = m_StartTime.AddSeconds(dSecondsOffsetFromMovieStart);
                string file = "";
                string targetFile = "";
                {
                    try
                    {
                        file = Path.GetDirectoryName(s);
                    }
                    catch (Exception ex)
                    { 
                        ECrashLog.sLogMessage("Get directory name error " + ex.Message);
                    }
                    // When the directory could not be read, the last good directory is reused for
                    // the target.
                    if (file.Length > 1)
                    {
                        targetFolder = file;
                        targetFile = file + "\\" + t.ToString("yyyyMMdd-HHmmss.fff") + "@" + this.m_sType + ".jpg";
                    }
                    else
                    {
                        targetFile = targetFolder + "\\" + t.ToString("yyyyMMdd-HHmmss.fff") + "@" + this.m_sType + ".jpg";
                    }
                }
                try {
                    // An existing file with the target name is replaced; a failure leaves the
                    // numbered file where it is.
                    if (File.Exists(targetFile))
                        File.Delete(targetFile);
                    File.Move(s, targetFile);
                }
                catch (Exception e) {
                }
            }
        }

        /// <summary>
        /// Used on rename files, to switch to screenshot files with timestamps
        /// </summary>
        /// <param name="fpsek"></param>
        /// <param name="fps"></param>
        /// <param name="imagePaths"></param>
        private void renameToTimeStamp(double fpsek, double fps, string[] imagePaths) {
            // Every native frame was written; this keeps roughly one in every fpsek/fps frames and
            // deletes the rest. count is the next frame number to keep: 30 fps down to 2 gives a
            // ratio of 15 and keeps frames 1, 16, 31; 29.97 down to 2 keeps 1, 15, 30, 45.
            double fpsek_ratio = fpsek / fps;
         
            int count = 1;
            int pictureNo = 0; //elalborate rename
            string targetFolder = "";

            for (int j = 0; j < imagePaths.Length; j++)
            {
                string imageName = imagePaths[j];
                int serienummer = int.Parse(imageName.Substring(imageName.Length - 10, 6));
                // Times come from the native rate, so frame 16 at 30 fps is 0.5 s after the raw
                // start.
                double dSecondsOffsetFromMovieStart = (serienummer - 1) / fpsek;

                DateTime t = m_StartTime.AddSeconds(dSecondsOffsetFromMovieStart);
                // Relies on paths in ascending frame order, since count only moves on when the
                // expected number is met.
                if (serienummer == count)
                {
                    pictureNo++;
                    count = (int)(fpsek_ratio * pictureNo) + 1;

                    string file = "";
                    string targetFile = "";
                    {
                        try {
                            file = Path.GetDirectoryName(imageName);
                        }
                        catch (Exception ex) {
                            ECrashLog.sLogMessage("Get directory name error " + ex.Message);
                        }
                        if (file.Length > 1) {
                            targetFolder = file;
                            targetFile = file + "\\" + t.ToString("yyyyMMdd-HHmmss.fff") + "@" + this.m_sType + ".jpg";
                        }
                        else {
                            targetFile = targetFolder + "\\" + t.ToString("yyyyMMdd-HHmmss.fff") + "@" + this.m_sType + ".jpg";
                        }
                    }
                    try {
                        // Removes any file already holding the target name before moving this
                        // frame onto it.
                        File.Delete(targetFile);
                        File.Move(imageName, targetFile);
                    }
                    catch (Exception ex) {
                        ECrashLog.sLogMessage(ex.ToString());
                    }
                }
                else
                {
                    try
                    {
                        // Frames between kept numbers are deleted so only the thinned set remains.
                        File.Delete(imageName);
                    }
                    catch (Exception ex) {
                        ECrashLog.sLogMessage(ex.ToString());
                    }
                }
            }
        }

        #region For cutting videos
        internal void GetVideoClip(string path, TimeSpan tOffset, int duration_s, progressCallback progress)
        {
            ffmpefProgress = progress;
            string ffmpegPath = EUtil.GetInstallFolder() + @"\ffmpeg.exe";
            string hoursMinTime = GetTimeString(tOffset, true);
            string secMilTime = GetSecondsAndMilliSecondsTime(tOffset);
            // Two-stage seek: the -ss before -i jumps to whole hours and minutes, since
            // GetTimeString with quicktime zeroes the seconds, and the -ss after -i covers the
            // remaining seconds and milliseconds. An offset of 1:02:03.450 gives -ss 01:02:00.000
            // then -ss 00:00:03.450, after which duration_s seconds are stream-copied without
            // re-encoding.
            string parameters = "-ss " + hoursMinTime + " -i \"" + m_sFile + "\" -ss "
                                + secMilTime + " -codec copy -t " + duration_s + " \"" + path + "\"";

            process = new EProcess();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.FileName = ffmpegPath;
            process.StartInfo.Arguments = parameters;
            process.Start();
            try {
                // Standard error is read to the end before WaitForExit, so that pipe cannot fill
                // while this method waits.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
            }
        }

        internal bool GetVideoFrames(string path, TimeSpan tOffset, progressCallback progress)
        {
            ffmpefProgress = progress;
            int qual = 1;

			string ffmpegPath = EUtil.GetInstallFolder() + @"\ffmpeg.exe";
            string hourMinSecTime = GetTimeString(tOffset);
            // Seeks before the input, then writes one frame at the best JPEG quality to path.
            string parameters = "-ss " + hourMinSecTime + " -i \"" + m_sFile + "\" -qscale:v " + qual.ToString()
                                + " -vframes 1 \"" + path + "\"";
            using (EProcess pVideoFrame = new EProcess())
            {
                pVideoFrame.StartInfo.UseShellExecute = false;
                pVideoFrame.StartInfo.RedirectStandardOutput = true;
                pVideoFrame.StartInfo.RedirectStandardError = true;
                pVideoFrame.StartInfo.CreateNoWindow = true;
                pVideoFrame.StartInfo.FileName = ffmpegPath;
                pVideoFrame.StartInfo.Arguments = parameters;
                pVideoFrame.Start();

                try
                {
                    // Returns true once ffmpeg exits, without checking its exit code or the output
                    // file; false only when reading or waiting throws.
                    pVideoFrame.StandardError.ReadToEnd();
                    pVideoFrame.WaitForExit();
                    pVideoFrame.Close();
                    return true;
                }
                catch(Exception ex)
                {
                    ECrashLog.writeLogLine(ex.ToString());
                    return false;
                }
            }
        }
        public static string GetTimeString(TimeSpan timespan, bool quicktime = false) {
            // Builds HH:MM:SS.mmm from the component fields, ignoring Days; quicktime replaces
            // seconds and milliseconds with "00.000". 0:05:07.089 gives "00:05:07.089".
            int h = timespan.Hours;
            int m = timespan.Minutes;
            int s = timespan.Seconds;

            string time, millisecondDigits;
            // Miliseconds rounded to nearest third decimal and add missing zeroes
            double tempValue = 0.001 * timespan.Milliseconds;
            // 89 ms becomes 0.089, formatted as "0.089", and removing "0." leaves "089"; zero
            // milliseconds give "000".
            millisecondDigits = tempValue.ToString("F" + 3, CultureInfo.InvariantCulture).Replace("0.", "");

            time = "";
            if (h < 10)
            {
                time += "0";
                time += h.ToString();
                time += ":";
            }
            else
                time = h.ToString() + ":";
            if (m < 10)
            {
                time += "0";
                time += m.ToString();
                time += ":";
            }
            else
                time = time + m.ToString() + ":";

            if (quicktime)
                time += "00.000";
            else
            {
                if (s < 10)
                {
                    time += "0";
                    time += s.ToString();
                }
                else
                {
                    time += s.ToString();
                }
                time = time + "." + millisecondDigits;
            }
            return time;
        }

        public static string GetSecondsAndMilliSecondsTime(TimeSpan tOffset) {
            // Fixed "00:00:" prefix followed by only the seconds and milliseconds of the span;
            // 1:02:03.450 gives "00:00:03.450".
            string time = "00:00:";
            int s = tOffset.Seconds;
            int ms = tOffset.Milliseconds;

            
            if (s < 10)
            {
                time += "0";
                time += s.ToString();
            }
            else
                time += s.ToString();
            time = time + "." + ms.ToString("000");
            return time;
        }

        //A function dalling the extract images function, a few times. Each time only extracting 1 image.
        //This is done to avoid the problem with adding an extra frame sometimes, when using the VF fps=x method.
        //Note: This is really slow.
        private void startExtractForDrape(double fps, double quality, string ffmpeg)
        {
            // Naming time starts from the offset-shifted start.
            DateTime timeUp = new DateTime(this.StartTime.Ticks);


            // Runs one ffmpeg per frame for noFrames frames, seeking to k/fps seconds; at 4 fps,
            // k=1 seeks to 00:00:00.250.
            for (int k = 0; k < noFrames; k++)
            {
                double seconds = k / fps;
                int secondsInt = Convert.ToInt32(Math.Floor(seconds));

                string currentTime = "";

                int H = secondsInt / 3600;
                int M = secondsInt % 3600 / 60;
                int S = secondsInt % 60;

                // Fractional seconds truncated to whole milliseconds, e.g. 1.25 s gives 250.
                int MS = (int)((seconds - secondsInt) * 1000);

                if (H < 10)
                {
                    currentTime += "0";
                    currentTime = currentTime + H + ":";
                }
                else
                    currentTime = H + ":";

                if (M < 10)
                {
                    currentTime += "0";
                    currentTime = currentTime + M + ":";
                }
                else
                    currentTime = currentTime + M + ":";

                if (S < 10)
                {
                    currentTime += "0";
                    currentTime = currentTime + S + "." + MS.ToString("000");
                }
                else
                    currentTime = currentTime + S + "." + MS.ToString("000");

                var millisecSpan = 1000d / fps;
                // Each still is named one whole-millisecond step after the previous one; at 4 fps
                // the step is 250 ms.
                if (k != 0)
                    timeUp = timeUp.AddMilliseconds((long)millisecSpan);
                string parameters1 = "-i \"" + m_sFile + "\" -qscale:v " + quality + " -ss " + currentTime + " -vframes 1 \"" + getPreviewFolder() + "\\" + timeUp.ToString("yyyyMMdd-HHmmss.fff") + ".jpg\"";

                process = new EProcess();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = ffmpeg;
                process.StartInfo.Arguments = parameters1;
                process.Start();
                // Reads standard error to the end before waiting, so each run finishes before the
                // next starts.
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }

        // Get video metadata via ffmpeg.
        public Dictionary<string, string> GetVideoMetaData(string sourceFile)
        {
            // On success the dictionary holds bitrate, width, height and codec parsed from
            // ffmpeg's stderr report; those parsers return a single space rather than throw.
            var iniData = new Dictionary<string, string>();
            try
            {
                var ffmpegPath = EUtil.GetInstallFolder() + @"\ffmpeg.exe";

                using (var pVideoMetadata = new EProcess())
                {
                    pVideoMetadata.StartInfo.UseShellExecute = false;
                    pVideoMetadata.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    pVideoMetadata.StartInfo.RedirectStandardError = true;
                    pVideoMetadata.StartInfo.CreateNoWindow = true;
                    pVideoMetadata.StartInfo.FileName = ffmpegPath;
                    pVideoMetadata.StartInfo.Arguments = "-i \"" + sourceFile + "\"";

                    pVideoMetadata.Start();
                    StreamReader sOut = pVideoMetadata.StandardError;
                    var ffmpegInfoResult = sOut.ReadToEnd();
                    pVideoMetadata.WaitForExit();
                    string bitRate = GetBitRate(ffmpegInfoResult);

                    string width = GetVideoWidth(ffmpegInfoResult);
                    string height = GetVideoHeight(ffmpegInfoResult);

                    string codec = GetVideoCodec(ffmpegInfoResult);

                    iniData.Add("bitrate", bitRate);
                    iniData.Add("width", width);
                    iniData.Add("height", height);
                    iniData.Add("codec", codec);
                }

                return iniData;
            }
            catch (Exception e)
            {
                // When the ffmpeg run itself fails, the fallback holds bitrate, width and height,
                // each a single space, and no codec key.
                iniData.Add("bitrate", " ");
                iniData.Add("width", " ");
                iniData.Add("height", " ");
                return iniData;
            }
        }

        public string GetVideoCodec(string ffmpegInfoResult)
        {
            try
            {
                // Takes the ten characters after the first "Video: " and keeps what comes before
                // the space preceding the first '('; "Video: h264 (High)" gives "h264". A name
                // that leaves no '(' within those ten characters gives a single space.
                var indexOfVideoWord = ffmpegInfoResult.IndexOf("Video: ");
                var substringVCodec = ffmpegInfoResult.Substring(indexOfVideoWord + "Video: ".Length, 10);
                var indexOfParenthesis = substringVCodec.IndexOf("(");
                var stringV = substringVCodec.Substring(0, indexOfParenthesis-1);
                return stringV;
            }
            catch (Exception)
            {
                return " ";
            }
        }


        public string GetBitRate(string ffmpegInfoResult)
        {
            try
            {
                // Reads the characters after "bitrate: " up to the next whitespace, so
                // "bitrate: 5012 kb/s" gives "5012".
                int start = ffmpegInfoResult.IndexOf("bitrate: ") + "bitrate: ".Length;
                return new string(ffmpegInfoResult.Skip(start).TakeWhile(c => !char.IsWhiteSpace(c)).ToArray());
            }
            catch (Exception)
            {
                return " ";
            }
        }

        public string GetVideoWidth(string ffmpegInfoResult)
        {
            try
            {
               
                // Only the text between the first "Video: " and the first "Audio: " is examined; a
                // report without "Audio: " makes the length negative, Substring throws and the
                // result is a single space.
                var indexOfVideoWord = ffmpegInfoResult.IndexOf("Video: ");
                var indexOfAudioWord = ffmpegInfoResult.IndexOf("Audio: ");

                var partOfResult = ffmpegInfoResult.Substring(indexOfVideoWord + "Video: ".Length,
                        indexOfAudioWord - (indexOfVideoWord + "Video: ".Length));
                var splitPartOfResult = partOfResult.Split(',');
                if (splitPartOfResult.Length < 2)// No itemsfor index 2 exist, avoid out of index exception
                {
                    return "";
                }
                //Get the third element from  the array which is the width
                var temp = splitPartOfResult[2];
                //Get the second element, split by space
                var temp2 = temp.Split(' ')[1];
                //Get the first element from the array which is the movie width 
                var videoWidth = temp2.Split('x')[0];
                return videoWidth;
            }
            catch (Exception)
            {
                return " ";
            }
        }
        public string GetVideoHeight(string ffmpegInfoResult)
        {
            try
            {
                // Parses the same way as GetVideoWidth but keeps the part after 'x', so
                // "1920x1080" gives "1080".
                var indexOfVideoWord = ffmpegInfoResult.IndexOf("Video: ");
                var indexOfAudioWord = ffmpegInfoResult.IndexOf("Audio: ");

                //Create a subresult which start at the center of Video, and end at the Start of audio content
                var partOfResult = ffmpegInfoResult.Substring(indexOfVideoWord + "Video: ".Length,
                                                              indexOfAudioWord - (indexOfVideoWord + "Video: ".Length));
                //Split partOfResult with comma
                var splitPartOfResult = partOfResult.Split(',');
                if (splitPartOfResult.Length < 2)// No itemsfor index 2 exist, avoid out of index exception
                {
                    return "";
                }
                //Get the third element from  the array which is the width
                var temp = splitPartOfResult[2];
                //Get the second element, split by space
                var temp2 = temp.Split(' ')[1];
                //Get the second element from the array which is the movie height
                string videoHeight = temp2.Split('x')[1];
                return videoHeight;
            }
            catch (Exception)
            {
                return " ";
            }

        }

        #endregion

        #region Print ffmpeg extraction status

        /// <summary>
        /// Prints the data the ffmpeg send via StandardOutput
        /// </summary>
        /// <param name="dir">The directory, the output contains</param>
        private void ReadStdOut(String dir)
        {
            string sLine;
            // Logs each standard output line prefixed with the video's name until ffmpeg closes
            // the stream.
            while ((sLine = process.StandardOutput.ReadLine()) != null)
            {
                GlobalSingleton.LogMessage(Path.GetFileNameWithoutExtension(m_sFile) + ": " + sLine);
            }
        }

        /// <summary>
        /// This is used, to keep track of the status of the extraction
        /// </summary>
        /// <param name="dir">The directory, the output contains</param>
        private void ReadStdErr(String dir)
        {
            string sLine;
            string fileName = Path.GetFileName(m_sFile);

            // Reads the shared process's standard error until ffmpeg closes it, turning each frame
            // count into a progress fraction.
            while ((sLine = process.StandardError.ReadLine()) != null)
            {
                if (sLine.StartsWith("frame="))
                {
                    int k = sLine.IndexOf("fps=");
                    // Progress lines read like "frame=  120 fps=..."; the text between "frame="
                    // and "fps=" is the count, and 120 of a noFrames of 1505 reports about 0.08.
                    string sFrame = sLine.Substring(6, k - 6).Trim();
                    double res = ((double)int.Parse(sFrame)) / noFrames;

                    ffmpefProgress(res, "Extracting Images from " + fileName);
                }
            }
        }
        #endregion

        #region Equals
        public bool Equals(Video other) {
            if (other is null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Compares file, type and comment case-insensitively along with flags, raw times and
            // offset, and also the current process, progress callback, frame estimate and guard,
            // so equality can change while an extraction runs.
            return string.Equals(m_sFile, other.m_sFile, StringComparison.InvariantCultureIgnoreCase) && videoSeekable == other.videoSeekable && string.Equals(m_sType, other.m_sType, StringComparison.InvariantCultureIgnoreCase) && string.Equals(m_sComment, other.m_sComment, StringComparison.InvariantCultureIgnoreCase) && UseTimestampNames == other.UseTimestampNames && Equals(process, other.process) && Equals(ffmpefProgress, other.ffmpefProgress) && noFrames == other.noFrames && _creatingPreviews == other._creatingPreviews && m_StartTime.Equals(other.m_StartTime) && m_EndTime.Equals(other.m_EndTime) && m_dOffset.Equals(other.m_dOffset);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // Exact type match, so an instance of a derived type never equals a plain Video.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((Video) obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Hashes exactly the fields Equals compares, using the same case-insensitive
                // comparer for strings, so equal videos hash alike; a field added to one must be
                // added to the other. The hash changes when those fields change, which matters
                // while a Video is a dictionary key as in getVideoList.
                int hashCode = m_sFile != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(m_sFile) : 0;
                hashCode = (hashCode * 397) ^ videoSeekable.GetHashCode();
                hashCode = (hashCode * 397) ^ (m_sType != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(m_sType) : 0);
                hashCode = (hashCode * 397) ^ (m_sComment != null ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(m_sComment) : 0);
                hashCode = (hashCode * 397) ^ UseTimestampNames.GetHashCode();
                hashCode = (hashCode * 397) ^ (process != null ? process.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (ffmpefProgress != null ? ffmpefProgress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ noFrames;
                hashCode = (hashCode * 397) ^ _creatingPreviews.GetHashCode();
                hashCode = (hashCode * 397) ^ m_StartTime.GetHashCode();
                hashCode = (hashCode * 397) ^ m_EndTime.GetHashCode();
                hashCode = (hashCode * 397) ^ m_dOffset.GetHashCode();
                return hashCode;
            }
        }
        #endregion

        public void ToggleColorTextBasedOnTrack(bool enable)
        { 
            if (enable == false)
            {
                // Clearing the color makes GetTextColor fall back to the base color.
                m_TextColor = null;
            }
            else
            {
                // Samples ten evenly spaced times from the shifted start; a 100 s video is probed
                // at 0, 10, up to 90 s, and the end itself is not probed.
                var step = (EndTime - StartTime).TotalSeconds / 10;
                var trackRecords = new List<TrackRecord>();

                for(int i = 0; i < 10; i++)
                {
                    trackRecords.Add(GlobalSingleton.DataModel.GetAnyTrackRecordForTime(StartTime.AddSeconds(step* i)));
                }

                // Green when every sample has a track record, orange when only some do, dark red
                // when none do.
                if (trackRecords.All(x => x != null))
                {
                    m_TextColor = Color.ForestGreen;
                    return;
                }

                if (trackRecords.Any(x => x == null) && trackRecords.Any(x => x != null))
                {
                    m_TextColor = Color.DarkOrange;
                    return;
                }

                if (trackRecords.All(x => x == null))
                {
                    m_TextColor = Color.DarkRed;
                    return;
                }


            }
        }

        public override Color GetTextColor()
        {
            // Uses the track-based color when one has been set, otherwise the base class color.
            if(m_TextColor != null)
                return (Color)m_TextColor;

            return base.GetTextColor();
        }
    }
}
