/*
 * Runs a multibeam patch-test calibration over several survey blocks. Each block gets a
 * beamCalcClass whose background thread recomputes the beam positions and a DTM whenever its
 * vessel setup is marked dirty. Candidate setups are queued as calcResult objects and applied one
 * at a time by OnTimer. OnTimer waits for the visible scans to go idle, then stores the difference
 * statistics of the last two visible DTMs on the result, in graphStats and in the log. A
 * calibrationRunner such as autoClass is stepped from OnTimer whenever the queue is empty, and it
 * reads those statistics back to choose the next values to queue. The list form of Auto runs
 * several such searches in sequence while it pumps the message loop, and the Set methods copy
 * option values to every scan.
 */
using SelroNor;
using static SelroNor.NEDBAccess;
using Alvetro.Utils;
using static Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem;
using Alvetro.MGeodesy;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using static SelroNor.VesselSetup;

namespace NaviModel.MBE
{
    /// <summary>
    /// A map object that overrides the timer, drawing, bounding-box and mouse hooks. Its scans
    /// array stays null until the constructor has loaded every block, and each override checks for
    /// that before doing anything.
    /// </summary>
    public class MBECalibration : ENMSelectable
    {
        /// <summary>
        /// Called by EnsureBlocksUsed for each scan that it makes visible, in the order the names
        /// were given.
        /// </summary>
        public delegate void NewBlockSelected(MBECalibration.beamCalcClass block);
        /// <summary>
        /// Signature of the handlers in onDataChanged. OnTimer invokes them after each result it
        /// records, and also when fewer than two scans were visible.
        /// </summary>
        public delegate void onDataChangedDel();

        /// <summary>
        /// The largest DTM cell size chosen by any scan, or -1 until one scan has chosen. OnTimer
        /// only ever raises it and writes it to every scan before it applies a new setup.
        /// </summary>
        public int usedCellSize = -1;
        public Dictionary<KeyValuePair<VesselSetup.Sensor, VesselSetup.Parameter>, EVector3D> vParameterStd = new Dictionary<KeyValuePair<VesselSetup.Sensor, VesselSetup.Parameter>, EVector3D>();
        public Dictionary<Tuple<VesselSetup.Sensor, VesselSetup.Parameter>, GraphPainter> StoredGraphPainters = new Dictionary<Tuple<VesselSetup.Sensor, VesselSetup.Parameter>, GraphPainter>();
        /// <summary>
        /// The blocks passed to the constructor. Index x here matches scans[x], because the
        /// constructor builds scans in the same order.
        /// </summary>
        List<NaviEditBlock> blocks;
        public Action<bool> EnableControls;
        /// <summary>
        /// One entry per block, in block order. It is null until loading has finished, and it stays
        /// null if loading stopped on an SQL error or on a throwing progress callback.
        /// </summary>
        public beamCalcClass[] scans;
        public Action SaveGraph;
        public NewBlockSelected OnNewBlockSelected;
        /// <summary>
        /// The reference setup for getStats. OnTimer sets it when a recorded setup differs from it,
        /// and CreateNewLogResult clears it.
        /// </summary>
        calcResult lastGraphResult;
        /// <summary>
        /// Set only by setValue. OnTimer uses it to label log lines, and getStats uses it to choose
        /// which parameter the graph is keyed by.
        /// </summary>
        public VesselSetup.Parameter lastChangedSetting;
        public VesselSetup LastChangedVesselSetup;
        private List<string> vLogData = new List<string>();
        private DateTime lastUpdate = DateTime.Now;
        /// <summary>
        /// Raised from OnTimer once a queued setup has been evaluated. Handlers are held through
        /// WeakEvent, so the subscribers are not kept alive by this object.
        /// </summary>
        public WeakEvent<onDataChangedDel> onDataChanged = new WeakEvent<onDataChangedDel>();

        /// <summary>
        /// The setup being evaluated. It is non-null from the moment OnTimer dequeues it until
        /// OnTimer has stored its statistics.
        /// </summary>
        calcResult currentResult;
        private string sLastLogCalibration = string.Empty;
        /// <summary>
        /// The latest median, average and standard deviation texts in metres, keyed by method. Each
        /// comparison recorded by OnTimer overwrites all three entries.
        /// </summary>
        public Dictionary<autoMethods, string> vCalibrationValue = new Dictionary<autoMethods, string>();
        /// <summary>
        /// FIFO of pending setups, held only through weak references. A setup is evaluated only
        /// while some caller still holds the calcResult that the queuing method returned; the
        /// runners keep theirs in fields.
        /// </summary>
        LinkedList<WeakReference> calculationsToDo = new LinkedList<WeakReference>();
        /// <summary>
        /// Starts at MaxSensor, so getStats and the OnTimer log line use that value until the first
        /// setValue call.
        /// </summary>
        public VesselSetup.Sensor lastChangedSensor = VesselSetup.Sensor.MaxSensor;
        /// <summary>
        /// Every comparison OnTimer has recorded, oldest first. getStats filters it by block pair
        /// and by setup.
        /// </summary>
        List<graphValues> graphStats = new List<graphValues>();
        /// <summary>
        /// At most one runner is active. It is null when no automatic search is running, and both
        /// Auto overloads and ReadyForCalculations test it.
        /// </summary>
        calibrationRunner currentRunner;
        /// <summary>
        /// The parameter value before the last change. setValue and the single Auto overload both
        /// write it.
        /// </summary>
        private double beforeAutoValue = 0;
        /// <summary>
        /// The polygon last given to setArea. EnsureArea compares against it by reference.
        /// </summary>
        public EPolygon2D lastUsedArea = null;
        /// <summary>
        /// Used only by getCol, for the colours of blocks after the sixteenth.
        /// </summary>
        Random rnd = new Random();
        object[] commandObject = new object[3];
        /// <summary>
        /// Holds the result queued by EnsureArea, which keeps its weak queue entry from being
        /// collected before OnTimer reaches it.
        /// </summary>
        private calcResult SetAreaResults;
        /// <summary>
        /// True while the list Auto runs. While set, AddLogData drops every line and OnTimer passes
        /// false to EnableControls.
        /// </summary>
        public bool bAutoRunner = false;
        /// <summary>
        /// True if any block's vessel info reports an RX mounting. An empty block list gives false.
        /// </summary>
        public bool AnyRXMounting()
        {
            return blocks.Any(x => x.VesselInfo.DoEchoRXMountingExist());
        }

        /// <summary>
        /// Log lines are timestamped, and a line equal to the previous one, timestamp included, is
        /// not added again.
        /// </summary>
        public void AddLogData(string sLine)
        {
            if(bAutoRunner)
            {
                return; //auto handling makes log bloated, ignore if we run automated procedures
            }
            // The timestamp is part of the compared text, so the same message logged at a
            // different time is still added.
            string sLogLine = $"{DateTime.Now.ToStringHH()}: {sLine}";
            if (vLogData.Count == 0
                ||
                (!vLogData.Last().Equals(sLogLine)))
            {
                vLogData.Add(sLogLine);
            }
        }

        /// <summary>
        /// Returns a copy, so the caller can enumerate it while new lines are being added.
        /// </summary>
        public List<string> GetLogItems() { return vLogData.ToList(); }

        /// <summary>
        /// Clears keepRunning on every scan, so each background thread leaves its loop the next
        /// time it checks the flag.
        /// </summary>
        public override void OnRemoved(RemoveEvents mode)
        {
            foreach (beamCalcClass bcc in scans)
            {
                bcc.keepRunning = false;
            }
        }

        /// <summary>
        /// Returns true with fewer than two blocks. A geodesy that differs from the application's
        /// is reported in sError but still returns true.
        /// </summary>
        public bool Validate(out string sError)
        {
            sError = String.Empty;
            if (blocks.Count < 2) return true;
            // The geodesy of the first Survey block is the reference. If there is no Survey block
            // this gives null, and the check below returns false.
            SimpleGeodesy firstgeodesy = blocks.FirstOrDefault(x => x.blockType == NEDBAccess.blockTypes.Survey)?.getGeodesy();

            if (firstgeodesy == null)
            {
                sError += "Could not find geodesy in data!\r\n\r\n";
                return false;
            }
            // Every Survey block, the first included, must have a geodesy equal to the reference
            // by Equals. The first mismatch stops the check with a single message.
            foreach (NaviEditBlock neb in blocks.Where(x => x.blockType == NEDBAccess.blockTypes.Survey))
            {
                SimpleGeodesy checkGeodesy = neb.getGeodesy();
                if (firstgeodesy != null || checkGeodesy != null)
                {
                    if (firstgeodesy == null || checkGeodesy == null || !firstgeodesy.Equals(checkGeodesy))
                    {
                        sError += "Geodesy not identical for all blocks\r\n\r\n";
                        return false;
                    }
                }
            }

            // A data geodesy that the runtime cannot use is a hard failure, and its ToString text
            // is added to the message.
            if (!firstgeodesy.IsSupportedInDotNet)
            {
                sError += "Selected Geodesy not available in this software!\r\n" + firstgeodesy.ToString() + "\r\n";
                return false;
            }
            if (!Equals(GlobalSingleton.DataModel.GetGeodesy(), firstgeodesy))
            {
                sError += "Your geodesy is different from the data geodesy!\r\n\r\n";
            }
            return true;
        }

        /// <summary>
        /// True only when the items hold exactly one distinct value. For example, [3, 3] gives
        /// true, [3, 4] gives false, and an empty sequence gives 0 distinct values and false. On
        /// false, sText and two newlines are appended to sErrorText.
        /// </summary>
        public bool IdenticalListItems<T>(IEnumerable<T> vItems, string sText, ref string sErrorText)
        {
            bool bIdentical = vItems.Distinct().Count() == 1;
            if (!bIdentical)
            {
                sErrorText += $"{sText}{Environment.NewLine}{Environment.NewLine}";
            }
            return bIdentical;
        }

        /// <summary>
        /// Counts queue entries whose targets may already have been collected, so it can be false
        /// even when nothing is left to evaluate.
        /// </summary>
        public bool IsCalcQueueEmpty => calculationsToDo.Count == 0;
        /// <summary>
        /// Only tells whether a runner is active. Queued setups without a runner do not make it
        /// false.
        /// </summary>
        public bool ReadyForCalculations() { return currentRunner == null; }
        /// <summary>
        /// Timer-driven state machine. It waits for all visible scans to finish, records the
        /// statistics of the last queued setup, and then starts the next queued or runner-produced
        /// setup. A true return is given only when a result has been recorded.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            if (scans == null) return false;
            // EnableControls receives the inverse of bAutoRunner, so the controls are disabled
            // while an automatic run is active.
            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "DisableControls").add(bAutoRunner).isDirty())
            {
                EnableControls?.Invoke(!bAutoRunner);
            }
            for (int x = 0; x < scans.Length; x++)
            {
                if (scans[x].blockVisible)
                {
                    // Statistics are only taken once every visible scan has rebuilt its DTM for
                    // the current setup.
                    if (scans[x].dirty) return false;
                    if (scans[x].calculating) return false;
                }
            }
            // Each call does one of two things. If a result is pending and every visible scan is
            // idle, its statistics are recorded and the call ends. Otherwise the next setup is
            // dequeued and applied.
            if (currentResult != null)
            {
                // Compares the last two visible scans in array order, with first being the later
                // one.
                beamCalcClass first = null;
                beamCalcClass second = null;
                for (int x = 0; x < scans.Length; x++)
                {
                    if (scans[x].blockVisible)
                    {
                        second = first;
                        first = scans[x];
                    }
                }
                // With fewer than two visible scans no statistics are taken. The pending result is
                // still cleared, onDataChanged is still raised and true is still returned, so its
                // stats stay null.
                if (second != null)
                {
                    // graphStats is empty only before the first comparison, so the two cell sizes
                    // are logged once per instance.
                    if (graphStats.Count == 0) AddLogData($"DTM cell size {first.cellSize} cm {second.cellSize} cm ");
                    // The earlier visible scan is the receiver and the later one the argument. An
                    // empty statistics object, such as one from an unbuilt DTM, is not null and is
                    // recorded with zero samples.
                    EStatistics stats = second.calcDifference(first);
                    // A null statistics result leaves currentResult pending, so the comparison is
                    // retried on the next tick.
                    if (stats == null) return false;
                    currentResult.stats = stats;
                    // The reference is replaced only when the setups differ by Equals. A new
                    // result with an equal setup keeps the older object as the graph reference.
                    if (lastGraphResult == null ||
                        !currentResult.sameSetting(lastGraphResult))
                    {
                        lastGraphResult = currentResult;
                    }
                    int BlockID_A = first.BlockID;
                    int BlockID_B = second.BlockID;
                    // graphValues computes its own values in centimetres, unlike the metre values
                    // logged below.
                    graphValues g = new graphValues(stats, currentResult.setup, BlockID_A, BlockID_B);
                    graphStats.Add(g);
                    double med = double.NaN;
                    double mean = double.NaN;
                    double stddev = double.NaN;
                    // The log figures are computed on tmp, so AbsInput is applied to tmp and not
                    // to currentResult.stats, which the runners read later.
                    EStatistics tmp = new EStatistics(true);
                    tmp.Add(stats);
                    // With zero samples all three figures stay NaN, and the texts and log line
                    // show NaN.
                    if (stats.Num() > 0)
                    {
                        // Difference values are in centimetres, so they are multiplied by 0.01 to
                        // log metres.
                        stddev = tmp.StddevZero() * 0.01;
                        tmp.AbsInput();
                        mean = tmp.Mean() * 0.01;
                        med = tmp.Median(0.5) * 0.01;
                    }
                    // Each entry combines the method's friendly name and its value, for example
                    // "Median: 0.012 m".
                    vCalibrationValue[autoMethods.Median] = $"{autoMethods.Median.FriendlyName()}: {med:0.000} m";
                    vCalibrationValue[autoMethods.Average] = $"{autoMethods.Average.FriendlyName()}: {mean:0.000} m";
                    vCalibrationValue[autoMethods.Stddev] = $"{autoMethods.Stddev.FriendlyName()}: {stddev:0.000} m";
                    // The value shown is taken from this result's setup for the last sensor and
                    // parameter changed through setValue. That need not be the change that
                    // produced this setup, such as one queued by setHeadVisible or setArea.
                    double value = currentResult.setup.getValue(lastChangedSensor, lastChangedSetting);
                    string sLine = $"Sensor: {lastChangedSensor}, Parameter: {lastChangedSetting}, Value: {value:F3}" +
                        $"{Environment.NewLine}                Median: {med:0.000}, Average: {mean:0.000}, Std. Deviation: {stddev:0.000}";
                    AddLogData(sLine);

                }
                // Listeners are told after every evaluated setup, whether or not statistics were
                // produced.
                onDataChanged.invoke();
                currentResult = null;
                return true;
            }
            // Queue entries are weak references; a collected result gives null and the loop takes
            // the next entry.
            while (currentResult == null)
            {
                if (calculationsToDo.Count == 0)
                {
                    // With an empty queue and no runner, the timer has nothing to do.
                    if (currentRunner == null) return false;
                    // When the queue is empty the runner is advanced once, and it may queue new
                    // setups; a false return ends the runner.
                    if (!currentRunner.step(this))
                    {
                        currentRunner = null;
                    }
                    // A runner step may queue nothing. In that case this tick does no more, and
                    // the runner, if it was kept, is asked again on the next tick.
                    if (calculationsToDo.Count == 0) return false;
                }
                // The cast also gives null for a collected target, so the loop goes on to the next
                // entry.
                currentResult = calculationsToDo.First.Value.Target as calcResult;
                calculationsToDo.RemoveFirst();
            }
            // All scans are given the largest cell size any of them has chosen, so their DTMs
            // share one grid for the difference.
            for (int x = 0; x < scans.Length; x++)
            {
                // A value of -1 means that scan has not chosen a size yet. For example, sizes -1,
                // 50 and 100 with usedCellSize at -1 give 50 and then 100.
                if (scans[x].cellSize > -1)
                {
                    if (usedCellSize == -1)
                    {
                        usedCellSize = scans[x].cellSize;
                    }
                    if (usedCellSize < scans[x].cellSize)
                    {
                        usedCellSize = scans[x].cellSize;
                    }
                }
            }
            // Hidden scans receive the size too, so a block shown later builds its DTM on the same
            // grid.
            for (int x = 0; x < scans.Length; x++)
            {
                scans[x].cellSize = usedCellSize;
            }
            foreach (var scan in scans)
            {
                // The new setup is applied to every scan and each is marked dirty, so every
                // background thread recalculates.
                scan.collection.vesselInfo.setSetup(currentResult.setup);
                // Hidden scans are marked dirty as well, and their threads rebuild as soon as they
                // become visible.
                scan.dirty = true;
            }
            // Nothing has been recorded yet. The statistics for this setup come on a later tick,
            // once every visible scan has cleared dirty.
            return false;
        }

        /// <summary>
        /// Loads one beamCalcClass per block, each of which starts its own background thread, and
        /// waits until all have finished a first calculation.
        /// </summary>
        public MBECalibration(List<NaviEditBlock> blocks, progressCallback cb = null, string XYZOutputPath = "")
            : base("PatchTest")
        {
            this.blocks = blocks;

            // Each beamCalcClass starts its thread in its own constructor, so the earlier blocks
            // are already calculating while the later ones load.
            beamCalcClass[] data = new beamCalcClass[blocks.Count];

            for (int x = 0; x < data.Length; x++)
            {
                try
                {
                    // A path of more than one character turns on XYZ output, one file per block.
                    // An empty path gives none.
                    if (XYZOutputPath.Length > 1)
                    {
                        data[x] = new beamCalcClass(new NaviEditBlock.BeamCollection(blocks[x]), blocks[x].name, XYZOutputPath);
                    }
                    else
                    {
                        data[x] = new beamCalcClass(new NaviEditBlock.BeamCollection(blocks[x]), blocks[x].name, "");
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    EMessageBox.ShowError("Unable to load data, SQL server said:\n" + ex.Message, "SQL error");
                    // On an SQL error the constructor returns early and scans stays null; OnTimer,
                    // drawing and the bounding box all check for this.
                    return;
                }
                // Blocks 0 to 15 get fixed colours, and later ones get random colours from getCol.
                data[x].col = getCol(x);
            }
            int nReady = 0;

            bool bError = false;

            // Parallel.Invoke returns only after every action has finished. Each action polls
            // dirty every 100 ms, and every scan is still visible at this point, so each one
            // completes its first rebuild before the constructor continues.
            Parallel.Invoke(data.Select(bcc => new Action(() =>
            {
                while (bcc.dirty) System.Threading.Thread.Sleep(100);
                // nReady is incremented from several threads without synchronization.
                nReady++;
                if (cb != null)
                {
                    try
                    {
                        // Percentage of blocks ready. For example, 4 blocks with nReady at 3 give
                        // 75.
                        cb(100.0 / data.Count() * nReady, "Loading");
                    }
                    catch (Exception)
                    {
                        bError = true;
                    }
                }
            })).ToArray());
            // If the progress callback throws, loading stops with scans left null.
            if (bError)
            {
                return;
            }
            for (int x = 0; x < data.Length; x++)
            {
                // Only the first two blocks start visible, and hidden scans are not recalculated.
                data[x].blockVisible = (x < 2);
            }
            // scans is set only after visibility has been decided, so OnTimer and the drawing code
            // never see a partly set up array.
            scans = data;

            try
            {
                // Zooms the main view to the loaded data on the UI thread, and ignores any
                // exception. GetBoundingBox can return null here if no scan has a box.
                GlobalSingleton.MF_Invoke(() => GlobalSingleton.ZoomTo(GetBoundingBox()));
            }
            catch (System.Exception) { }
            return;
        }
        /// <summary>
        /// Colours for the first sixteen blocks are fixed. Later blocks get a random opaque colour
        /// whose channels run from 0 to 254, because Next excludes its upper bound.
        /// </summary>
        private Color getCol(int idx)
        {
            switch (idx)
            {
                case 0: return Color.Red;
                case 1: return Color.Blue;
                case 2: return Color.Green;
                case 3: return Color.Yellow;
                case 4: return Color.Cyan;
                case 5: return Color.Magenta;
                case 6: return Color.Orange;
                case 7: return Color.BlueViolet;
                case 8: return Color.Chartreuse;
                case 9: return Color.Gray;
                case 10: return Color.White;
                case 11: return Color.Brown;
                case 12: return Color.CadetBlue;
                case 13: return Color.CornflowerBlue;
                case 14: return Color.DarkKhaki;
                case 15: return Color.DeepPink;
                default:
                    {
                        return Color.FromArgb(255, rnd.Next(0, 255), rnd.Next(0, 255), rnd.Next(0, 255));
                    }
            }
        }

        public static Tuple<double, double> GetMinMaxValue(VesselSetup.Parameter parameter, double m_defaultVal)
        {
            // Rounds to the nearest multiple of 5 and gives a span of ±10; for example, 7.3 rounds
            // to 5, giving -5..15.
            m_defaultVal = Math.Round(m_defaultVal / 5) * 5;
            // Math.Round rounds half to even by default. So 12.5 gives 2.5, which rounds to 2,
            // giving 10 and a span of 0 to 20.
            return new Tuple<double, double>(m_defaultVal - 10, m_defaultVal + 10);
        }

        /// <summary>
        /// The unit suffix used for a parameter. Any parameter not listed gives an empty string.
        /// </summary>
        public static string GetUnitType(VesselSetup.Parameter parameter)
        {
            switch (parameter)
            {
                case VesselSetup.Parameter.Offset_X: return "m";
                case VesselSetup.Parameter.Offset_Y: return "m";
                case VesselSetup.Parameter.Offset_Z: return "m";

                case VesselSetup.Parameter.Rotation_X: return "°";
                case VesselSetup.Parameter.Rotation_Y: return "°";
                case VesselSetup.Parameter.Rotation_Z: return "°";
                case VesselSetup.Parameter.TimeLag: return "ms";
                default: return "";
            }
        }

        /// <summary>
        /// Each getter reads the first scan only. The matching Set methods write the same value to
        /// every scan, so the first scan stands for all of them.
        /// </summary>
        public double getBruteForceInterval_deg() { return scans[0].BruteForceInterval_deg; }
        public double getBruteForceInterval_time() { return scans[0].BruteForceInterval_time; }
        public double getMCMCStepValue() { return scans[0].MCMCStepSize; }
        public double getStepValue_deg() { return scans[0].NumberOfStepsAutoFind_deg; }
        public double getStepValue_time() { return scans[0].NumberOfStepsAutoFind_time; }
        public SteppingTypes getStepType() { return scans[0].steppingType; }

        /// <summary>
        /// Reads the setup most recently applied by OnTimer to the first scan, not any setup still
        /// in the queue.
        /// </summary>
        public double getValue(VesselSetup.Sensor sensor, VesselSetup.Parameter parameter)
        {
            return scans[0].collection.vesselInfo.getSetup().getValue(sensor, parameter);
        }

        public VesselSetup getCurrentSetup()
        {
            // Returns a clone, so changes made by the caller do not alter the setup the scans use.
            return scans[0].collection.vesselInfo.getSetup().Clone();
        }

        /// <summary>
        /// Queues the given setup object unchanged and without cloning it. lastChangedSensor and
        /// lastChangedSetting are not updated.
        /// </summary>
        public calcResult addCalculation(VesselSetup setup)
        {
            calcResult res = new calcResult(setup);
            calculationsToDo.AddLast(new WeakReference(res));
            return res;
        }
       
        /// <summary>
        /// LogChange decides whether setValue writes a log line. The runners pass false, so their
        /// many candidate values are not logged one by one.
        /// </summary>
        public class LogSettings
        {
            public bool LogChange = true;
            public bool AutomaticChange;
            public LogSettings(bool logChange, bool automaticChange = false)
            {
                LogChange = logChange;
                AutomaticChange = automaticChange;
            }
        }

        /// <summary>
        /// Queues a copy of baseSetup, or of the first scan's setup, with one value changed, so the
        /// given setup is not modified.
        /// </summary>
        public calcResult setValue(VesselSetup baseSetup, VesselSetup.Sensor sensor, VesselSetup.Parameter parameter, double newVal,
                                    LogSettings logSettings = null)
        {
            if (logSettings == null)
            {
                // When no settings are given, the change is logged.
                logSettings = new LogSettings(true, true);
            }
            // Without a base setup, the first scan's current setup is used, and it is cloned below
            // before it is changed.
            if (baseSetup == null) baseSetup = scans[0].collection.vesselInfo.getSetup();
            if (logSettings.LogChange)
            {
                // beforeAutoValue logs the current setup's value, which may differ from baseSetup.
                beforeAutoValue = getValue(sensor, parameter);
                AddLogData($"Sensor: {sensor}, Settings: {parameter} changed from {beforeAutoValue:0.000} to {newVal:0.000}");
            }
            // The clone keeps the caller's setup, often an earlier candidate's, unchanged.
            baseSetup = baseSetup.Clone();
            baseSetup.setValue(sensor, parameter, newVal);
            calcResult res = new calcResult(baseSetup);

            calculationsToDo.AddLast(new WeakReference(res));

            // These fields are updated after queuing. OnTimer's log line and getStats read them
            // when the result is evaluated later.
            lastChangedSensor = sensor;
            lastChangedSetting = parameter;
            LastChangedVesselSetup = baseSetup;
            return res;
        }

        /// <summary>
        /// Queues the caller's setup object as it is. A change the caller makes to it before
        /// OnTimer applies it is included.
        /// </summary>
        public calcResult setBaseSetup(VesselSetup baseSetup)
        {
            calcResult res = new calcResult(baseSetup);

            calculationsToDo.AddLast(new WeakReference(res));
            return res;
        }

        /// <summary>
        /// heads is a bit mask applied to a clone of the first scan's setup. Bit 1 is head 0 and
        /// bit 2 is head 1.
        /// </summary>
        public calcResult setHeadVisible(int heads)
        {
            calcResult res = new calcResult(scans[0].collection.vesselInfo.getSetup().Clone());
            res.setup.setVisibleHeads(heads);

            calculationsToDo.AddLast(new WeakReference(res));

            return res;
        }

        /// <summary>
        /// When a result is passed in, its setup gets the polygon in place, and that same object is
        /// added to the queue again, so it can be queued twice.
        /// </summary>
        public calcResult setArea(EPolygon2D poly, calcResult setup = null)
        {
            lastUsedArea = poly;
            calcResult res = setup ?? new calcResult(scans[0].collection.vesselInfo.getSetup().Clone());
            res.setup.setArea(poly);
            calculationsToDo.AddLast(new WeakReference(res));
            return res;
        }

        /// <summary>
        /// A new area is queued only when the polygon reference differs from the last one, so an
        /// equal but different polygon object is still applied again.
        /// </summary>
        public void EnsureArea(EPolygon2D poly, calcResult setup)
        {
            // A null polygon that differs from the last one is applied as well, which sets the
            // area to null.
            if (poly != lastUsedArea)
            {
                SetAreaResults = setArea(poly, setup);
            }
        }

        /// <summary>
        /// For example, head0 alone gives 1, both heads give 3, and neither gives 0.
        /// </summary>
        public calcResult SetHeadVisible(bool head0, bool head1)
        {
            int heads = 0;
            if (head0) heads |= 1;
            if (head1) heads |= 2;
            return setHeadVisible(heads);
        }

        public void EnsureBlocksUsed(List<string> vBlocksToUse)
        {
            // Every block is hidden first, so only the named blocks stay visible; unknown names
            // are skipped.
            scans.ToList().ForEach(x => x.blockVisible = false);
            foreach (string name in vBlocksToUse)
            {
                // Names are matched exactly, and if two scans share a name only the first one
                // becomes visible.
                beamCalcClass bcc = scans.FirstOrDefault(x => x.name == name);
                if (bcc != null)
                {
                    bcc.blockVisible = true;
                    OnNewBlockSelected?.Invoke(bcc);
                }
            }
        }

        /// <summary>
        /// True when the first scan's vessel info has a second echo mounting.
        /// </summary>
        public bool isDualhead()
        {
            return scans[0].collection.vesselInfo.getEchoMounting(1) != null;
        }

        /// <summary>
        /// idx 0 and 1 read echo mountings 0 and 1, and idx 2 and 3 read RX mountings 0 and 1. Any
        /// other idx, or a missing mounting, gives null, while an empty scan array gives "". For
        /// example, idx 3 on a dual-head setup gives "1 " followed by the name.
        /// </summary>
        public string getSounderName(int idx)
        {
            NaviEditBlock.sensorInfo info = null;
            if (scans.Length == 0) return "";
            if (idx == 0) info = scans[0].collection.vesselInfo.getEchoMounting(0);
            if (idx == 1) info = scans[0].collection.vesselInfo.getEchoMounting(1);
            if (idx == 2) info = scans[0].collection.vesselInfo.getEchoRXMounting(0);
            if (idx == 3) info = scans[0].collection.vesselInfo.getEchoRXMounting(1);
            if (info == null) return null;
            if (isDualhead())
            {
                // With dual heads the name is prefixed with the head index 0 or 1, taken from the
                // low bit of idx.
                return $"{idx & 1} {info.Name}";
            }
            return info.Name;
        }

        /// <summary>
        /// Axis label for graphs of a parameter. Any parameter not listed gives an empty string.
        /// </summary>
        public static string getAxisLabel(VesselSetup.Parameter parameter)
        {
            switch (parameter)
            {
                case VesselSetup.Parameter.Offset_X:
                case VesselSetup.Parameter.Offset_Y:
                case VesselSetup.Parameter.Offset_Z:
                    return "Meters";
                case VesselSetup.Parameter.Rotation_X:
                case VesselSetup.Parameter.Rotation_Y:
                case VesselSetup.Parameter.Rotation_Z:
                    return "Degrees";
                case VesselSetup.Parameter.TimeLag:
                    return "Seconds";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Collects the logged results for the last block pair whose setup differs from the last
        /// graph setup only in the last changed parameter, keyed by that parameter's value; a later
        /// result for the same value replaces an earlier one.
        /// </summary>
        public Dictionary<double, graphValues> getStats(out calcResult lastCalc)
        {
            lastCalc = lastGraphResult;
            Dictionary<double, graphValues> result = new Dictionary<double, graphValues>();
            if (lastGraphResult == null) return result;
            // graphStats is not empty whenever lastGraphResult is set, because OnTimer sets both
            // together.
            graphValues lastValues = graphStats.Last();
            int BlockID_A = lastValues.BlockID_A;
            int BlockID_B = lastValues.BlockID_B;
            foreach (graphValues gv in graphStats)
            {
                // Only comparisons of the same block pair as the most recent one are used. Their
                // setup must equal the reference in everything except the last changed sensor and
                // parameter.
                if (BlockID_A == gv.BlockID_A && BlockID_B == gv.BlockID_B
                    && gv.vesselSetup.EqualExcept(lastGraphResult.setup, lastChangedSensor, lastChangedSetting))
                {
                    double value = gv.vesselSetup.getValue(lastChangedSensor, lastChangedSetting);
                    // The remove-then-add means the last matching entry in graphStats wins for
                    // each value.
                    if (result.ContainsKey(value))
                    {
                        result.Remove(value);
                    }
                    try
                    {
                        result.Add(value, gv);
                    }
                    catch (Exception) { }
                }
            }
            return result;
        }

        /// <summary>
        /// Starts a runner that OnTimer will step once the queue is empty. The caller watches the
        /// returned runner, for example through progress().
        /// </summary>
        public calibrationRunner Auto(VesselSetup.Sensor sensor, VesselSetup.Parameter parameter, autoMethods autoMethod)
        {
            // Only one runner can be active; while one is running this returns null.
            if (currentRunner != null) return null;
            AddLogData($"Auto Calibration of {sensor} {parameter}");
            // Records the starting value in this object's field. The runner reads its own starting
            // value again on its first step.
            beforeAutoValue = getValue(sensor, parameter);
            currentRunner = new autoClass(sensor, parameter, autoMethod);
            return currentRunner;
        }

        /// <summary>
        /// Pairs a candidate setup with the statistics OnTimer computes for it. stats stays null
        /// until then, and the runners poll it to know when a candidate has been evaluated.
        /// </summary>
        public class calcResult
        {
            public EStatistics stats;
            public VesselSetup setup;

            public calcResult(VesselSetup targetSetup)
            {
                this.setup = targetSetup;
            }

            /// <summary>
            /// False for a null argument, otherwise true only when the two setups are equal by
            /// Equals.
            /// </summary>
            internal bool sameSetting(calcResult lastGraphResult)
            {
                if (lastGraphResult == null) return false;

                if (!lastGraphResult.setup.Equals(setup)) return false;

                return true;
            }
        }

        /// <summary>
        /// Summary figures of one comparison in centimetres. stddev is taken before AbsInput, while
        /// mean and median are taken on absolute differences.
        /// </summary>
        public class graphValues
        {
            public double stddev;
            public double mean;
            public double median;
            public VesselSetup vesselSetup;
            public int BlockID_A;
            public int BlockID_B;

            public graphValues(EStatistics stat, VesselSetup vesselSetup, int BlockIDa, int BlockIDb)
            {
                BlockID_A = BlockIDa;
                BlockID_B = BlockIDb;
                EStatistics tst = new EStatistics(true);
                tst.Add(stat);
                stddev = tst.StddevZero();
                tst.AbsInput();
                mean = tst.Mean();
                median = tst.Median(0.5);
                this.vesselSetup = vesselSetup;
            }
        }

        /// <summary>
        /// OnTimer calls step only when the queue is empty, and a false return discards the runner.
        /// The list Auto waits for progress() to pass 1, and abort only requests a stop that the
        /// next step acts on.
        /// </summary>
        public abstract class calibrationRunner
        {

            public abstract bool step(MBECalibration calibration);
            public abstract double progress();
            public abstract double currentValue(out VesselSetup.Sensor sensor, out VesselSetup.Parameter parameter);
            public abstract void abort();
        }

        /// <summary>
        /// Writes the value to every scan.
        /// </summary>
        public void SetResolution_deg(double Resolution)
        {
            foreach (beamCalcClass bcc in scans)
            {
                bcc.Resolution_deg = Resolution;
            }
        }

        /// <summary>
        /// Writes the value to every scan.
        /// </summary>
        public void SetResolution_time(double Resolution)
        {
            foreach (beamCalcClass bcc in scans)
            {
                bcc.Resolution_time = Resolution;
            }
        }
        /// <summary>
        /// One automatic search over a single sensor parameter. It is stepped by OnTimer and keeps
        /// its candidate calcResults in fields, which keeps their weak queue entries alive.
        /// </summary>
        private class autoClass : calibrationRunner
        {
            public VesselSetup.Sensor sensor;
            LogSettings logSettings;
            public VesselSetup.Parameter Parameter;
            public autoMethods autoMethod;
            /// <summary>
            /// Chosen per parameter in the constructor. Rotation_X starts at 40.96, TimeLag at
            /// 0.64, and every other parameter at 20.48.
            /// </summary>
            double[] scales;
            /// <summary>
            /// Zero means the search has not started. After that it counts steps, and in
            /// StepSymmetrical it counts halvings.
            /// </summary>
            int currentScale = 0;
            /// <summary>
            /// Starts at 18 and is replaced on the first step by the configured number of steps for
            /// degrees or for time.
            /// </summary>
            double AcceptanceScale = 18;
            calcResult low;
            calcResult high;
            calcResult center;
            /// <summary>
            /// The value reported by currentValue, which each stepping method updates as it goes.
            /// </summary>
            double lastCenterVal = 0;
            double lastHighVal = 0;
            double lastLowVal = 0;
            bool doAbort = false;

            double x1 = 0;
            double x2 = 0;
            double x0 = 0;
            double x3 = 0;
            /// <summary>
            /// The lowest score seen in the fixed-step search. It starts at MaxValue, so the first
            /// score below that is always accepted.
            /// </summary>
            double FixedStepHighValue = double.MaxValue;
            private SteppingTypes stepType;
            /// <summary>
            /// Pairs of parameter value and score that StepCalc has already computed, used as a
            /// cache.
            /// </summary>
            private List<EVector2D> resultList = new List<EVector2D>();
            private double beforeAutoValue = 0;
            private double scaleValue = 0;
            private double LastMCMCstepValue = 0;
            private double LastMCMCstepSTDValue = 0;
            private double CurrentMCMCstepValue = 0;
            private Random rndNumber = new Random();
            public double stepSizeValueMCMC = 0;
            public double bruteForceValue = 0;
            private double bruteForceSize = 0;
            /// <summary>
            /// The parameter value with the lowest fixed-step score. It stays 0 until a score below
            /// double.MaxValue has been seen.
            /// </summary>
            private double FixedStepParameterValue = 0;

            /// <summary>
            /// LogSettings(false, true) keeps each candidate value out of the log.
            /// </summary>
            public autoClass(VesselSetup.Sensor sensor, VesselSetup.Parameter parameter, autoMethods autoMethod)
            {
                logSettings = new LogSettings(false, true);
                this.sensor = sensor;
                this.Parameter = parameter;
                this.autoMethod = autoMethod;
                if (parameter == VesselSetup.Parameter.Rotation_X)
                {
                    scales = new double[] { 40.96, 20.48, 10.24, 5.12, 2.56, 1.28, 0.64, 0.32, 0.08, 0.04, 0.02, 0.01, 0.001 };
                }
                else if (parameter == VesselSetup.Parameter.Rotation_Y)
                {
                    scales = new double[] { 20.48, 10.24, 5.12, 2.56, 1.28, 0.64, 0.32, 0.08, 0.04, 0.02, 0.01, 0.005 };
                }
                else if (parameter == VesselSetup.Parameter.TimeLag)
                {
                    scales = new double[] { 0.64, 0.32, 0.08, 0.04, 0.02, 0.01, 0.005 };
                }
                else
                {
                    scales = new double[] { 20.48, 10.24, 5.12, 2.56, 1.28, 0.64, 0.32, 0.08, 0.04, 0.02, 0.01, 0.005 };
                }
            }
            /// <summary>
            /// Returns the current centre or candidate value, and puts the runner's sensor and
            /// parameter in the out arguments.
            /// </summary>
            public override double currentValue(out VesselSetup.Sensor sensor, out VesselSetup.Parameter parameter)
            {
                sensor = this.sensor;
                parameter = this.Parameter;
                return lastCenterVal;
            }

            public override double progress()
            {
                // Returns 2 once the step after the last scale has run, so the Auto loop sees a
                // value above 1 and stops waiting.
                if (currentScale > AcceptanceScale + 1) return 2;
                // For example, with AcceptanceScale 18 and currentScale 9 this gives 0.5.
                return Math.Min(1.0, currentScale * (1.0 / AcceptanceScale));
            }

            /// <summary>
            /// Only sets a flag. The stepping methods check it at their start on the next step.
            /// </summary>
            public override void abort()
            {
                doAbort = true;
            }

            /// <summary>
            /// The stepping type is read again on every step from the first scan.
            /// </summary>
            public override bool step(MBECalibration calibration)
            {
                // Any type other than FixedStepSize uses the symmetrical search.
                this.stepType = calibration.getStepType();
                if (this.stepType == SteppingTypes.Symmetrical)
                {
                    return StepSymmetrical(calibration);
                }
                else if (this.stepType == SteppingTypes.FixedStepSize)
                {
                    return StepBruteForce(calibration);
                }
                else
                {
                    return StepSymmetrical(calibration);
                }
            }

            /// <summary>
            /// Three-point search: evaluates value-interval, value and value+interval; moves the
            /// centre towards the better side, and when the centre is best it halves the interval.
            /// It stops after AcceptanceScale halvings.
            /// </summary>
            private bool StepSymmetrical(MBECalibration calibration)
            {
                if (doAbort) return false;
                if (currentScale == 0)
                {
                    // The starting value comes from the first scan's current setup, which is the
                    // last setup OnTimer applied.
                    beforeAutoValue = calibration.getValue(sensor, Parameter);
                    currentScale = 1;
                    // The interval and the number of halvings come from the degree settings for
                    // every parameter except TimeLag, which uses the time settings.
                    double bruteForceInterval = 1;
                    if (Parameter != VesselSetup.Parameter.TimeLag)
                    {
                        bruteForceInterval = calibration.getBruteForceInterval_deg();
                        AcceptanceScale = calibration.getStepValue_deg();
                    }
                    else
                    {
                        bruteForceInterval = calibration.getBruteForceInterval_time();
                        AcceptanceScale = calibration.getStepValue_time();
                    }

                    // scaleValue is the half-width of the interval. It starts at the full
                    // configured interval and is halved each time the centre is best.
                    scaleValue = bruteForceInterval;
                    lastCenterVal = beforeAutoValue;
                    lastLowVal = beforeAutoValue - bruteForceInterval;
                    lastHighVal = beforeAutoValue + bruteForceInterval;

                    // The centre result is queued too, so all three candidates get statistics from
                    // the same recalculation pipeline.
                    center = calibration.setValue(null, sensor, Parameter, beforeAutoValue, logSettings);
                    // low and high are clones of the centre setup with only this parameter
                    // changed, so they differ from the centre in this value alone.
                    low = calibration.setValue(center.setup, sensor, Parameter, lastLowVal, logSettings);
                    high = calibration.setValue(center.setup, sensor, Parameter, lastHighVal, logSettings);
                    return true;
                }

                double L = -1;
                double H = 1;
                double C = 0;
                // The results are filled in by OnTimer; until all three have statistics the step
                // returns false, which makes OnTimer drop this runner.
                if (low.stats == null) return false;
                if (high.stats == null) return false;
                if (center.stats == null) return false;
                // Each method gives a score where lower is better. Stddev takes StddevZero on the
                // signed differences.
                switch (autoMethod)
                {
                    case autoMethods.Stddev:
                        L = low.stats.StddevZero();
                        H = high.stats.StddevZero();
                        C = center.stats.StddevZero();
                        break;
                    case autoMethods.Average:
                        // AbsInput changes the stored statistics in place, so the Average and
                        // Median scores are taken on absolute differences.
                        low.stats.AbsInput();
                        L = low.stats.Mean();
                        high.stats.AbsInput();
                        H = high.stats.Mean();
                        center.stats.AbsInput();
                        C = center.stats.Mean();
                        break;
                    case autoMethods.Median:
                        low.stats.AbsInput();
                        L = low.stats.Median(0.5);
                        high.stats.AbsInput();
                        H = high.stats.Median(0.5);
                        center.stats.AbsInput();
                        C = center.stats.Median(0.5);
                        break;
                    default:
                        break;
                }

                // A candidate with fewer than a thirtieth of the pooled sample count is scored as
                // worst; for example, counts 100, 5000 and 4900 give a limit of 333, so the
                // 100-sample side is rejected.
                int AcceptedSampleSize = low.stats.Num() + center.stats.Num() + high.stats.Num();
                AcceptedSampleSize /= 30;
                if (low.stats.Num() < AcceptedSampleSize)
                {
                    L = double.MaxValue;
                }

                if (high.stats.Num() < AcceptedSampleSize)
                {
                    H = double.MaxValue;
                }

                if (center.stats.Num() < AcceptedSampleSize)
                {
                    C = double.MaxValue;
                }

                // A NaN score, such as one from an empty statistics object, is treated as the
                // worst.
                if (Double.IsNaN(L)) L = double.MaxValue;
                if (Double.IsNaN(C)) C = double.MaxValue;
                if (Double.IsNaN(H)) H = double.MaxValue;

                bool moveStep = false;
                // Ties go to the centre, which narrows the interval and does not move.
                if (C <= L && C <= H)
                {
                    currentScale++;
                    moveStep = true;
                }
                else if (L < H)
                {
                    // Moving the centre keeps the interval size, so the search can walk outward
                    // beyond the first range.
                    center = low;
                    lastCenterVal = lastLowVal;
                }
                else
                {
                    center = high;
                    lastCenterVal = lastHighVal;
                }

                // At the final scale, the best score of the chosen method among all logged results
                // that differ only in this parameter is checked; it replaces the centre if it is
                // below the centre's score.
                if (currentScale == AcceptanceScale)
                {
                    calcResult lastBest = null;
                    // getStats keys its results by lastChangedSensor and lastChangedSetting, which
                    // this runner's setValue calls have set to its own parameter.
                    var stats = calibration.getStats(out lastBest);
                    double bestStd = double.MaxValue;
                    double bestStdVal = 0;
                    // The best earlier value is searched over every logged result in the same
                    // block pair, including values tried before this search started.
                    foreach (var key in stats)
                    {
                        double score = autoMethod == autoMethods.Average ? key.Value.mean
                            : autoMethod == autoMethods.Median ? key.Value.median : key.Value.stddev;
                        if (score < bestStd)
                        {
                            bestStd = score;
                            bestStdVal = key.Key;
                        }
                    }

                    // bestStd is scored with the chosen method, the same measure as C.
                    if (bestStd < C)
                    {
                        lastCenterVal = bestStdVal;
                    }
                    // The final value is queued as a calculation, so the displayed setup ends at
                    // the chosen value.
                    calibration.setValue(center.setup, sensor, Parameter, lastCenterVal, logSettings);
                    currentScale++;
                    return true;
                }

                // After the final value is queued, the next step lets progress() pass
                // AcceptanceScale so that the waiting loop in Auto ends.
                if (currentScale > AcceptanceScale)
                {
                    currentScale++;
                    return false;
                }

                if (moveStep)
                {
                    // Halving the step: with an interval of 20.48 and 18 steps, the last
                    // half-width is 20.48 / 2^17, about 0.00016.
                    scaleValue *= 0.5;
                }
                // New candidates lie one half-width on each side of the centre, whether the centre
                // has moved or stayed in place.
                lastLowVal = lastCenterVal - scaleValue;
                lastHighVal = lastCenterVal + scaleValue;

                // Both candidates are cloned from the centre setup, so the other parameters follow
                // it.
                high = calibration.setValue(center.setup, sensor, Parameter, lastHighVal, logSettings);
                low = calibration.setValue(center.setup, sensor, Parameter, lastLowVal, logSettings);
                return true;
            }

            /// <summary>
            /// Golden-section variant. step() never calls it, and only StepSymmetrical or
            /// StepBruteForce run.
            /// </summary>
            private bool StepGoldenSection(MBECalibration calibration)
            {
                if (doAbort) return true;
                if (currentScale == 0)
                {
                    double ScaleSize = 1;
                    if (Parameter != VesselSetup.Parameter.TimeLag)
                    {
                        ScaleSize = 2.5 * calibration.getBruteForceInterval_deg();
                        AcceptanceScale = calibration.getStepValue_deg();
                    }
                    else
                    {
                        ScaleSize = 2.5 * calibration.getBruteForceInterval_time();
                        AcceptanceScale = calibration.getStepValue_time();
                    }
                    AcceptanceScale = calibration.getStepValue_deg();

                    resultList = new List<EVector2D>();
                    beforeAutoValue = calibration.getValue(sensor, Parameter);
                    double Min = beforeAutoValue - ScaleSize;
                    double Max = beforeAutoValue + ScaleSize;
                    x0 = Max;
                    x3 = Min;
                    x2 = beforeAutoValue;
                    x1 = beforeAutoValue + 0.38196601 * Min;

                    if (Math.Abs(x2 - x0) < Math.Abs(x1 - x0))
                    {
                        double tmp = x1;
                        x1 = x2;
                        x2 = tmp;
                    }

                    low = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, x2, logSettings);
                    high = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, x1, logSettings);

                    currentScale = 1;
                    return true;
                }

                double L;
                double H;
                if (!StepCalc(calibration, out L, out H)) return false;

                // low holds the point x2 and high holds x1. When H > L the x2 side scored better
                // and the bracket drops x0.
                if (H > L)
                {
                    x0 = x1;
                    x1 = x2;
                    // 0.61803399 and 0.38196601 are the golden-section fractions and add up to 1.
                    // They place the new point between x1 and x3.
                    x2 = (0.61803399 * x1) + (0.38196601 * x3);
                    high = low;
                    low = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, x2, logSettings);
                    lastCenterVal = x2;
                }
                else
                {
                    x3 = x2;
                    x2 = x1;
                    x1 = (0.61803399 * x2) + (0.38196601 * x0);
                    low = high;
                    high = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, x1, logSettings);
                    lastCenterVal = x1;
                }

                currentScale++;
                return true;
            }

            /// <summary>
            /// Normal probability density with mean zero and variance sigmaSqr, evaluated at val.
            /// </summary>
            private double jumpDistribution(double val, double sigmaSqr)
            {
                return (1 / Math.Sqrt(2 * Math.PI * sigmaSqr)) * Math.Exp(-Math.Pow(val, 2) / (2 * sigmaSqr));
            }

            /// <summary>
            /// Fixed step search: evaluates the value at AcceptanceScale evenly spaced points
            /// starting half an interval below the starting value, keeps the value with the lowest
            /// score, and writes it back at the end.
            /// </summary>
            private bool StepBruteForce(MBECalibration calibration)
            {
                if (doAbort) return true;
                if (currentScale == 0)
                {
                    double ScaleSize = 0;
                    if (Parameter != VesselSetup.Parameter.TimeLag)
                    {
                        ScaleSize = calibration.getBruteForceInterval_deg();
                        AcceptanceScale = calibration.getStepValue_deg();
                    }
                    else
                    {
                        ScaleSize = calibration.getBruteForceInterval_time();
                        AcceptanceScale = calibration.getStepValue_time();
                    }
                    // The step width is interval divided by the number of steps; for example,
                    // 20.48 with 18 steps gives about 1.14 per step.
                    bruteForceSize = ScaleSize / AcceptanceScale;

                    resultList = new List<EVector2D>();
                    beforeAutoValue = calibration.getValue(sensor, Parameter);
                    // low is queued at the starting value and acts as the reference setup. The
                    // first candidate lies half the interval below the start.
                    low = calibration.setValue(null, sensor, Parameter, beforeAutoValue, logSettings);
                    bruteForceValue = beforeAutoValue - (ScaleSize * 0.5);
                    high = calibration.setValue(low.setup, sensor, Parameter, bruteForceValue, logSettings);

                    currentScale = 1;
                    return true;
                }

                double L;
                double H;
                if (!StepCalc(calibration, out L, out H))
                {
                    // When StepCalc reports the end, the best value seen is set as the final
                    // setup.
                    calibration.setValue(low.setup, sensor, Parameter, FixedStepParameterValue, logSettings);
                    return false;
                }
                // Only the high candidate changes between steps; low stays at the starting value
                // as the reference setup.
                if (H < FixedStepHighValue)
                {
                    // The comparison is strict, so among equal scores the first value tried is
                    // kept.
                    FixedStepHighValue = H;
                    FixedStepParameterValue = bruteForceValue;
                }
                // Reports the value that has just been scored, before the next candidate is queued
                // one step higher.
                lastCenterVal = bruteForceValue;
                bruteForceValue += bruteForceSize;
                high = calibration.setValue(low.setup, sensor, Parameter, bruteForceValue, logSettings);

                currentScale++;
                return true;
            }

            /// <summary>
            /// Random-walk search: a better candidate is always accepted, and a worse one is
            /// accepted with probability (L/H)^3.
            /// </summary>
            private bool StepMCMC(MBECalibration calibration)
            {
                // The variance of the normal density that scales each step.
                double sigmaSquare = 0.05;
                if (doAbort) return true;
                if (currentScale == 0)
                {
                    AcceptanceScale = calibration.getStepValue_deg();

                    resultList = new List<EVector2D>();
                    LastMCMCstepValue = calibration.getValue(sensor, Parameter);
                    low = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, LastMCMCstepValue, logSettings);
                    GetStepValue(calibration, sigmaSquare);
                    high = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, CurrentMCMCstepValue, logSettings);

                    currentScale = 1;
                    return true;
                }

                double L;
                double H;
                if (!StepCalc(calibration, out L, out H)) return false;

                // A lower score for the candidate means it is accepted, and a new candidate is
                // drawn around LastMCMCstepValue.
                if (H < L)
                {
                    low = high;
                    LastMCMCstepSTDValue = CurrentMCMCstepValue;

                    GetStepValue(calibration, sigmaSquare);
                    high = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, CurrentMCMCstepValue, logSettings);
                    lastCenterVal = LastMCMCstepValue;
                }
                else
                {
                    double RND = rndNumber.NextDouble();
                    double diff = (L / H);
                    // For example, scores L=1 and H=2 give a ratio of 0.125, so a worse candidate
                    // is accepted one time in eight.
                    double acceptanceRatio = diff * diff * diff;
                    if (acceptanceRatio > RND)
                    {
                        low = high;
                        LastMCMCstepSTDValue = CurrentMCMCstepValue;

                        GetStepValue(calibration, sigmaSquare);
                        high = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, CurrentMCMCstepValue, logSettings);
                        lastCenterVal = LastMCMCstepValue;
                    }
                    else
                    {
                        GetStepValue(calibration, sigmaSquare);
                        high = calibration.setValue(calibration.getCurrentSetup(), sensor, Parameter, CurrentMCMCstepValue, logSettings);
                        lastCenterVal = LastMCMCstepValue;
                    }
                }

                currentScale++;
                return true;
            }

            /// <summary>
            /// Scores the low and high candidates for autoMethod and returns false once the step
            /// count has passed AcceptanceScale. Both scores are set to double.MaxValue when too
            /// few samples back them, or when they are NaN.
            /// </summary>
            private bool StepCalc(MBECalibration calibration, out double L, out double H)
            {
                L = -1;
                H = 1;
                // Missing statistics end the step with true, so the runner is kept and steps again
                // on the next timer tick.
                if (low.stats == null) return true;
                if (high.stats == null) return true;

                var paramH = high.setup.getValue(sensor, Parameter);
                // Scores already computed for a parameter value are reused from resultList,
                // matched within 1e-9; this matters because AbsInput would otherwise run again on
                // the same statistics.
                int HighIndex = resultList.FindIndex(x => Math.Abs(x.x - paramH) < 0.000000001);
                var paramL = low.setup.getValue(sensor, Parameter);
                int LowIndex = resultList.FindIndex(x => Math.Abs(x.x - paramL) < 0.000000001);
                // Any method not listed leaves L at -1 and H at 1.
                switch (autoMethod)
                {
                    case autoMethods.Stddev:
                        if (LowIndex >= 0)
                        {
                            L = resultList[LowIndex].y;
                        }
                        else
                        {
                            L = low.stats.StddevZero();
                            resultList.Add(new EVector2D(paramL, L));
                        }
                        if (HighIndex >= 0)
                        {
                            H = resultList[HighIndex].y;
                        }
                        else
                        {
                            H = high.stats.StddevZero();
                            resultList.Add(new EVector2D(paramH, H));
                        }
                        break;
                    case autoMethods.Average:
                        if (LowIndex >= 0)
                        {
                            L = resultList[LowIndex].y;
                        }
                        else
                        {
                            low.stats.AbsInput();
                            L = low.stats.Mean();
                            resultList.Add(new EVector2D(paramL, L));
                        }
                        if (HighIndex >= 0)
                        {
                            H = resultList[HighIndex].y;
                        }
                        else
                        {
                            high.stats.AbsInput();
                            H = high.stats.Mean();
                            resultList.Add(new EVector2D(paramH, H));
                        }
                        break;
                    case autoMethods.Median:
                        if (LowIndex >= 0)
                        {
                            L = resultList[LowIndex].y;
                        }
                        else
                        {
                            low.stats.AbsInput();
                            L = low.stats.Median(0.5);
                            resultList.Add(new EVector2D(paramL, L));
                        }
                        if (HighIndex >= 0)
                        {
                            H = resultList[HighIndex].y;
                        }
                        else
                        {
                            high.stats.AbsInput();
                            H = high.stats.Median(0.5);
                            resultList.Add(new EVector2D(paramH, H));
                        }
                        break;
                    default:
                        break;
                }

                // Here a candidate must have at least a twentieth of the two pooled sample counts.
                int AcceptedSampleSize = low.stats.Num() + high.stats.Num();
                // For example, counts of 1000 and 30 give a limit of 51, so the 30-sample
                // candidate scores double.MaxValue.
                AcceptedSampleSize /= 20;
                if (low.stats.Num() < AcceptedSampleSize)
                {
                    L = double.MaxValue;
                }

                if (high.stats.Num() < AcceptedSampleSize)
                {
                    H = double.MaxValue;
                }

                if (Double.IsNaN(L)) L = double.MaxValue;
                if (Double.IsNaN(H)) H = double.MaxValue;
                // Returns false once the step count passes AcceptanceScale; progress() then
                // reports above 1 and the run is finished.
                if (currentScale > AcceptanceScale)
                {
                    currentScale++;
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Moves from LastMCMCstepValue up or down with equal chance. For example, a density of
            /// 1.0 and a step size of 0.5 give a move of plus or minus 0.5.
            /// </summary>
            private void GetStepValue(MBECalibration calibration, double sigmaSquare)
            {
                double RND = rndNumber.NextDouble();
                // The normal density at a uniform value in [0,1) scales the step; with sigma
                // squared 0.05 it lies between about 1.78 at zero and 0 near one.
                double pofx = jumpDistribution(RND, sigmaSquare);
                stepSizeValueMCMC = calibration.getMCMCStepValue();

                if (rndNumber.NextDouble() > 0.5)
                {
                    CurrentMCMCstepValue = LastMCMCstepValue + (pofx * stepSizeValueMCMC);
                }
                else
                {
                    CurrentMCMCstepValue = LastMCMCstepValue - (pofx * stepSizeValueMCMC);
                }

            }
        }

        /// <summary>
        /// One parameter for the list Auto to calibrate. Before that parameter's search, the heads,
        /// area and blocks listed here are applied.
        /// </summary>
        public class AutoSettings
        {
            public VesselSetup.Sensor Sensors;
            public VesselSetup.Parameter Parameter;
            public autoMethods AutoMethod;
            public EPolygon2D Area;
            public List<string> vBlocks;
            public bool head0, head1;

            public AutoSettings(VesselSetup.Sensor sensors,
                                VesselSetup.Parameter parameter,
                                autoMethods autoMethod,
                                EPolygon2D area,
                                List<string> vBlocks,
                                bool head0,
                                bool head1)
            {
                Sensors = sensors;
                Parameter = parameter;
                AutoMethod = autoMethod;
                Area = area;
                this.vBlocks = vBlocks;
                this.head0 = head0;
                this.head1 = head1;
            }
        }

        /// <summary>
        /// The final value for one sensor and parameter pair after the list Auto has finished.
        /// </summary>
        public class AutoResults
        {
            public VesselSetup.Sensor Sensors;
            public VesselSetup.Parameter Parameter;
            public double Result;
            public AutoResults(VesselSetup.Sensor sensors,
                                VesselSetup.Parameter parameter,
                                double result)
            {
                Sensors = sensors;
                Parameter = parameter;
                Result = result;
            }
        }

        /// <summary>
        /// Runs each setting in turn through the timer-driven runner, repeated up to the given
        /// number of iterations, and pumps the message loop while it waits.
        /// </summary>
        public List<AutoResults> Auto(Form parentForm, List<AutoSettings> vData, Action<VesselSetup.Sensor, VesselSetup.Parameter, double> calibrateDone, Action<string> progressText, int iterations = 1)
        {
            AddLogData($"Auto Calibrating {string.Join(", ", vData.Select(x => $"{x.Sensors} - {x.Parameter}"))}");
            bAutoRunner = true;
            // Keyed by "Sensor - Parameter". Item1 is the latest value, and Item4 tells whether it
            // moved by more than 0.01 in the latest pass; it is true the first time.
            Dictionary<string, Tuple<double, VesselSetup.Sensor, VesselSetup.Parameter, bool>> vRes = new Dictionary<string, Tuple<double, VesselSetup.Sensor, VesselSetup.Parameter, bool>>();
            int nIterations = 0;

            using (ProgressForm frm = new ProgressForm("Calibration", "Auto calibration"))
            {
                frm.Show(parentForm);   
                // The total number of runs, used to scale the progress bar across all passes and
                // settings.
                double dTotalRuns = iterations * vData.Count;
                int nCurrRun = 0;
                // A do-while, so at least one pass runs even when iterations is 0 or less.
                do
                {
                    // The loop stops early once every setting has run and none moved more than
                    // 0.01 in the last pass.
                    if (vRes.Count == vData.Count)
                    {
                        if (vRes.All(x => x.Value.Item4 == false)) break;
                    }
                    foreach (AutoSettings aset in vData)
                    {
                        string key = $"{aset.Sensors} - {aset.Parameter}";
                        // The head selection, area and block visibility are queued or set before
                        // the runner starts, so its first step already sees them. cr is passed on
                        // so the area goes into the same result.
                        calcResult cr = SetHeadVisible(aset.head0, aset.head1);
                        EnsureArea(aset.Area, cr);
                        EnsureBlocksUsed(aset.vBlocks);
                        // A new runner for each setting and each pass. It starts from the current
                        // value, which includes the results of earlier passes.
                        autoClass auto = new autoClass(aset.Sensors, aset.Parameter, aset.AutoMethod);
                        // Waits for any running runner to finish, since only one runner can be
                        // active.
                        while (currentRunner != null)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(100);
                        }
                        // Set directly, without the single Auto overload, so no per-parameter log
                        // line is written, and bAutoRunner is suppressing logging anyway.
                        currentRunner = auto;

                        progressText($"Auto calibration Iteration {nIterations + 1} of {iterations} - ({aset.Sensors} - {aset.Parameter})");

                        double lastTotal = -1.0;
                        while (true)
                        {
                            if (frm.status == ProgressForm.ThreadStatus.Aborted)
                            {
                                auto.abort();
                            }
                            // The runner is advanced only by OnTimer, so this loop just watches
                            // progress() and keeps the form responsive.
                            double iterres = auto.progress();
                            if (iterres > 1)
                            {
                                break;
                            }
                            // While progress is unchanged, only the message loop is pumped; this
                            // loop spins without sleeping.
                            if (iterres == lastTotal)
                            {
                                Application.DoEvents();
                            }
                            else
                            {
                                lastTotal = iterres;
                                // A closed progress form returns null and the results gathered so
                                // far are dropped.
                                if (!frm.running)
                                {
                                    bAutoRunner = false;
                                    AddLogData($"Auto Calibration done");
                                    auto.abort();
                                    frm.Close();
                                    frm.Dispose();
                                    return null;
                                }
                                // For example, 2 settings over 3 iterations make 6 runs, and run 4
                                // at half progress shows 4.5 / 6, which is 0.75.
                                frm.onProgress((nCurrRun + iterres) / dTotalRuns, $"Iteration {nIterations + 1} of {iterations}\n{aset.Sensors} - {aset.Parameter}");
                            }
                        }

                        // Reads the first scan's current setup, which is the last setup that
                        // OnTimer applied.
                        double calVal = getValue(aset.Sensors, aset.Parameter);
                        calibrateDone(aset.Sensors, aset.Parameter, calVal);
                        SaveGraph?.Invoke();
                        if (!vRes.ContainsKey(key))
                        {
                            vRes.Add(key, new Tuple<double, VesselSetup.Sensor, VesselSetup.Parameter, bool>(calVal, aset.Sensors, aset.Parameter, true));
                        }
                        else
                        {
                            double oldVal = vRes[key].Item1;
                            // For example, an old value of 1.234 and a new value of 1.240 differ
                            // by 0.006, so this setting is marked as settled.
                            vRes[key] = new Tuple<double, VesselSetup.Sensor, VesselSetup.Parameter, bool>(calVal,
                                                                                                             aset.Sensors,
                                                                                                             aset.Parameter,
                                                                                                             Math.Abs(oldVal - calVal) > 0.01);
                        }
                        nCurrRun++;
                    }
                    nIterations++;
                }
                while (nIterations < iterations);
                frm.Close();
            }

            bAutoRunner = false;
            AddLogData($"Auto Calibration done");
            progressText("");
            return vRes.Select(x => new AutoResults(x.Value.Item2, x.Value.Item3, x.Value.Item1)).ToList();
        }

        /// <summary>
        /// Compares two scans by name, with the first as receiver. It returns NaN when either name
        /// is not found or there are no samples, and 0 for a method not listed.
        /// </summary>
        public double getResult(string scanName0, string scanName1, autoMethods resultType)
        {
            beamCalcClass first = scans.FirstOrDefault(x => x.name == scanName0);
            beamCalcClass second = scans.FirstOrDefault(x => x.name == scanName1);
            if (first != null && second != null)
            {
                EStatistics stats = first.calcDifference(second);
                if (stats.Num() == 0) return Double.NaN;
                EStatistics tst = new EStatistics(true);
                tst.Add(stats);
                double val = 0;
                switch (resultType)
                {
                    case autoMethods.Average:
                        tst.AbsInput();
                        val = tst.Mean();
                        break;
                    case autoMethods.Median:
                        tst.AbsInput();
                        val = tst.Median(0.5);
                        break;
                    case autoMethods.Stddev:
                        val = tst.StddevZero();
                        break;
                }
                return val;

            }
            return Double.NaN;
        }

        public enum autoMethods
        {
            [Extensions.FriendlyName("Std. Deviation")]
            Stddev,
            Average,
            Median
        }
        /// <summary>
        /// step() sends FixedStepSize to StepBruteForce and every other value to StepSymmetrical.
        /// </summary>
        public enum SteppingTypes
        {
            Symmetrical,
            FixedStepSize
        }
        /// <summary>
        /// Keeps this object out of the object tree.
        /// </summary>
        public override bool IsVisibleInTree()
        {
            return false;
        }

        /// <summary>
        /// The union of the boxes of the scans that have one. It is null when scans is null or no
        /// scan has a box yet, and run() stores the scan boxes in centimetres.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox bb = new EBoundingBox();
            bool bAdded = false;
            if (scans == null) return null;
            foreach (beamCalcClass bcc in scans)
            {
                if (bcc.bb != null)
                {
                    bb.Add(bcc.bb);
                    bAdded = true;
                }
            }
            return bAdded ? bb : null;
        }
        /// <summary>
        /// Hidden scans are skipped, so only the blocks in the comparison are drawn.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            if (scans == null) return;
            for (int x = 0; x < scans.Length; x++)
            {
                if (scans[x].blockVisible)
                {
                    scans[x].DrawGL(Glp);
                }
            }
            base.DrawGL(Glp);
        }

        /// <summary>
        /// Gives the view a terrain point when no other object has set one. It is placed at the
        /// height of the bounding-box centre along the mouse ray.
        /// </summary>
        public override void BeginRender(GLParameters glp)
        {
            base.BeginRender(glp);
            if (glp == null) return;
            if (glp.Camera == null) return;
            EVector3D source = glp.Camera.MouseRaySource;
            EVector3D direction = glp.Camera.MouseRayDirection;
            if (source == null) return;
            if (direction == null) return;
            if (glp.m_TerrainIntersectionPoint != null) return;
            EBoundingBox bb = GetBoundingBox();
            if ((bb != null) && (direction.z != 0))
            {
                // Moves along the mouse ray to the height of the bounding-box centre; rays with
                // zero vertical direction are skipped to avoid dividing by zero.
                double distance = bb.Center.z - source.z;
                distance /= direction.z;
                // For example, a source at z 5000, a centre at z 1000 and a direction z of -0.5
                // give a distance of 8000, which lands the point at z 1000.
                glp.m_TerrainIntersectionPoint = source + (direction * distance);
            }
        }
        /// <summary>
        /// Inside the calibration view the mouse point lies on a horizontal plane at the height of
        /// the bounding-box centre; no point is returned while a survey is open.
        /// </summary>
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            TouchedObject best = null;
            if (scans == null) return null;
            if (GetDataModel().GetSurvey() != null) return null;
            EBoundingBox bb = GetBoundingBox();
            if ((bb != null) && (glp.Camera.MouseRayDirection.z != 0))
            {
                double distance = bb.Center.z - glp.Camera.MouseRaySource.z;
                distance /= glp.Camera.MouseRayDirection.z;
                best = new MBETouchPoint(glp.Camera.MouseRaySource + (glp.Camera.MouseRayDirection * distance));
                // The touch point fills the terrain intersection only when none is set yet, so a
                // point set earlier is kept.
                if (glp.m_TerrainIntersectionPoint == null)
                {
                    glp.m_TerrainIntersectionPoint = best.m_TouchPosition;
                }
            }
            return best;
        }
        public class MBETouchPoint : TouchedObject
        {
            public MBETouchPoint(EVector3D v) : base(v, null, "MBE Calibration Pseudo surface")
            {
                isPseudoPoint = true;
                // The maximum distance makes any real hit beat this pseudo-surface point.
                m_dSquaredDistance_cm2 = double.MaxValue;
            }
        }
        /// <summary>
        /// Draws the points of the visible scans in the profile, then the base content.
        /// </summary>
        public override void drawProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            if (scans == null) return;
            for (int x = 0; x < scans.Length; x++)
            {
                if (scans[x].blockVisible)
                {
                    scans[x].drawProfile(g, profile);
                }
            }
            base.drawProfile(g, profile);
        }

        /// <summary>
        /// Collects the sensor entries of all blocks by type, leaving out MotionBase, Tide and SVP.
        /// A type appears only if at least one block has one of its entries.
        /// </summary>
        public Dictionary<NaviEditBlock.Sensors, List<NaviEditBlock.sensorInfo>> GetSensors()
        {
            Dictionary<NaviEditBlock.Sensors, List<NaviEditBlock.sensorInfo>> Sensors = new Dictionary<NaviEditBlock.Sensors, List<NaviEditBlock.sensorInfo>>();
            foreach (NaviEditBlock.Sensors sensor in Enum.GetValues(typeof(NaviEditBlock.Sensors)).Cast<NaviEditBlock.Sensors>())
            {
                if (sensor != NaviEditBlock.Sensors.MotionBase
                    && sensor != NaviEditBlock.Sensors.Tide
                    && sensor != NaviEditBlock.Sensors.SVP)
                {
                    foreach (NaviEditBlock neBlock in blocks)
                    {
                        // Sensor indexes are read from 0 until the first missing one, with at most
                        // 255 per sensor type.
                        for (int i = 0; i < 255; i++)
                        {
                            NaviEditBlock.sensorInfo info = neBlock.getSensorInfo(sensor, i);
                            if (info == null)
                            {
                                break;
                            }
                            else
                            {
                                if (!Sensors.ContainsKey(sensor))
                                {
                                    Sensors.Add(sensor, new List<NaviEditBlock.sensorInfo>());
                                }
                                // Duplicates across blocks are found by hash code.
                                if (!Sensors[sensor].Any(x => x.GetHashCode() == info.GetHashCode()))
                                {
                                    Sensors[sensor].Add(info);
                                }
                            }
                        }
                    }
                }
            }
            return Sensors;
        }

        /// <summary>
        /// Names of SOUND_VEL child blocks over all blocks. The same name from several blocks is
        /// listed once.
        /// </summary>
        public List<string> GetSoundVelocityFiles()
        {
            List<string> SVPs = new List<string>();
            foreach (NaviEditBlock block in this.blocks)
            {
                List<NaviEditBlock> childBlocks = (block.getChildBlocks(null).Where(childBlocks => childBlocks.blockType == NEDBAccess.blockTypes.SOUND_VEL).ToList());
                SVPs.AddRange(childBlocks.Select(x=>x.name));
            }
            return SVPs.Distinct().ToList();
        }

        /// <summary>
        /// Names of TIDE child blocks over all blocks. The same name from several blocks is listed
        /// once.
        /// </summary>
        public List<string> GetTideFiles()
        {
            List<string> TIDEs = new List<string>();
            foreach (NaviEditBlock block in this.blocks)
            {
                List<NaviEditBlock> childBlocks = (block.getChildBlocks(null).Where(childBlocks => childBlocks.blockType == NEDBAccess.blockTypes.TIDE).ToList());
                TIDEs.AddRange(childBlocks.Select(x=>x.name));
            }
            return TIDEs.Distinct().ToList();
        }

        /// <summary>
        /// Any exception, including the one Any throws when scans is null, gives false.
        /// </summary>
        public bool AnyTideExist()
        {
            try
            {
                return scans.Any(beamCalcClass => beamCalcClass.collection.vesselInfo.list_tide != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool AnySVPExist()
        {
            try
            {
                return scans.Any(beamCalcClass => beamCalcClass.collection.soundVel != null);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only sets the flag on each scan and does not mark them dirty, so it takes effect at the
        /// next recalculation.
        /// </summary>
        public void SetTideUsage(bool useTide)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.collection.vesselInfo.m_bUseTide = useTide;
            }
        }

        /// <summary>
        /// Only sets the flag on each scan, so it takes effect at the next recalculation.
        /// </summary>
        public void SetBathyUsage(bool useBathy)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.collection.useBathy = useBathy;
            }
        }

        public void SetSVPUsage(bool useSVP)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.collection.useSVP = useSVP;
            }
        }

        public void SetCutOffOuterBeams(bool UseCutOff)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.CutOffOuterBeams = UseCutOff;
            }
        }

        public void SetSteppingType(SteppingTypes steppingType)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.steppingType = steppingType;
            }
        }

        public void SetMCMCStepSize(double MCMCStepSize)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.MCMCStepSize = MCMCStepSize;
            }

        }
        public void SetBruteForceInterval_deg(double BruteForceInterval)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.BruteForceInterval_deg = BruteForceInterval;
            }

        }
        public void SetBruteForceInterval_time(double BruteForceInterval)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.BruteForceInterval_time = BruteForceInterval;
            }

        }
        public void SetNumberOfStepsAutoFind_deg(int Value)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.NumberOfStepsAutoFind_deg = Value;
            }
        }

        public void SetNumberOfStepsAutoFind_time(int Value)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.NumberOfStepsAutoFind_time = Value;
            }
        }

        /// <summary>
        /// The share of points drawn in 3D is used on the next rebuild. At 100 or more every point
        /// is drawn.
        /// </summary>
        public void SetDrawProcentageUsage(int Value)
        {
            foreach (beamCalcClass scan in scans)
            {
                scan.DrawProcentageIn3DMapView = Value;
            }
        }

        /// <summary>
        /// Names of the blocks that have at least one TIDE child block.
        /// </summary>
        public List<string> GetBlocksWithTide()
        {
            return blocks.Where(x => x.getChildBlocks(null).Any(childBlocks => childBlocks.blockType == NEDBAccess.blockTypes.TIDE)).Select(block => block.name).ToList();
        }

        public List<string> GetBlocksWithSoundVelocity()
        {
            return blocks.Where(x => x.getChildBlocks(null).Any(childBlocks => childBlocks.blockType == NEDBAccess.blockTypes.SOUND_VEL)).Select(block => block.name).ToList();
        }

        /// <summary>
        /// One entry per block that has TIDE children, holding the block name and the child names.
        /// Blocks without any are left out.
        /// </summary>
        public List<KeyValuePair<string, List<string>>> GetBlocksTideFiles()
        {
            List<KeyValuePair<string, List<string>>> blocksTides = new List<KeyValuePair<string, List<string>>>();
            foreach (NaviEditBlock block in this.blocks)
            {
                var childBlocks = block.getChildBlocks(null).Where(childBlocks => childBlocks.blockType == NEDBAccess.blockTypes.TIDE);
                if (childBlocks.Count() > 0)
                {
                    blocksTides.Add( new KeyValuePair<string, List<string>>( block.name, childBlocks.Select(x=> x.name).ToList() ) );
                }
            }
            return blocksTides;
        }

        public List<KeyValuePair<string, List<string>>> GetBlocksSoundVelocityFiles()
        {
            List<KeyValuePair<string, List<string>>> blockSVPs = new List<KeyValuePair<string, List<string>>>();
            foreach (NaviEditBlock block in this.blocks)
            {
                var childBlocks = block.getChildBlocks(null).Where(childBlocks => childBlocks.blockType == NEDBAccess.blockTypes.SOUND_VEL);
                if (childBlocks.Count() > 0)
                {
                    blockSVPs.Add(new KeyValuePair<string, List<string>>(block.name, childBlocks.Select(x => x.name).ToList()));
                }
            }
            return blockSVPs;
        }

        /// <summary>
        /// Returns the first non-null geodesy as text. Without one it returns the first projection,
        /// then a blank line and the first ellipsoid, and "" when there is no projection.
        /// </summary>
        public string GetBlockGeodesy()
        {
            IEnumerable<SimpleGeodesy> geodesies = blocks.Select(x => x.getGeodesy()).Where(x => x != null);
            if (geodesies.Count() == 0)
            {
                string geodesyDescription = string.Empty;
                var projection = blocks.Select(x => x.getProjection()).FirstOrDefault(x => x != null);
                if (projection == null) return geodesyDescription;
                geodesyDescription += projection;

                var ellipsoid = blocks.Select(x => x.getEllipsoid()).FirstOrDefault(x => x != null);
                if (ellipsoid == null) return geodesyDescription;
                geodesyDescription += $"{Environment.NewLine}{Environment.NewLine}";
                geodesyDescription += ellipsoid;

                return geodesyDescription;
            }
            else
            {
                return geodesies.First().ToString();
            }
        }

        /// <summary>
        /// Clearing the reference makes getStats return an empty dictionary until OnTimer records
        /// another result.
        /// </summary>
        public void CreateNewLogResult()
        {
            lastGraphResult = null;
        }

        /// <summary>
        /// One block's beams, DTM and draw data. Its fields are written by its background thread
        /// and read by OnTimer and the drawing code, with dirty as the handshake between them.
        /// </summary>
        public class beamCalcClass
        {
            public string name;
            public bool CutOffOuterBeams;
            public SteppingTypes steppingType;
            public bool writeOutputToFile;
            public int BlockID;
            public NaviEditBlock.BeamCollection collection;
            /// <summary>
            /// OnTimer sets it to request a rebuild, and run() clears it once points and dtm have
            /// been replaced.
            /// </summary>
            public bool dirty;
            public System.Threading.Thread thr;
            /// <summary>
            /// Flat triples of ints, one triple per drawn point, in centimetres relative to center.
            /// </summary>
            public int[] points;
            EVector3D center;
            EVector3D[] pointCollection;
            public EBoundingBox bb;
            /// <summary>
            /// The DTM cell size. It is -1 until the first DTM picks one, after which OnTimer may
            /// overwrite it with the shared size.
            /// </summary>
            public int cellSize = -1;
            public int DrawProcentageIn3DMapView = 100;
            /// <summary>
            /// These defaults are what the calibration getters return until a Set method is called,
            /// since they read the first scan.
            /// </summary>
            public int NumberOfStepsAutoFind_deg = 18;
            public int NumberOfStepsAutoFind_time = 11;
            public double BruteForceInterval_deg = 20.48;
            public double Resolution_deg = 0.01;
            public double BruteForceInterval_time = 0.64;
            public double Resolution_time = 0.01;
            public double MCMCStepSize = 0.5;
            public string outputPath = "";
            int totalRuns = 0;
            public bool keepRunning = true;
            public bool calculating = false;
            public bool blockVisible = true;
            private bool firstRun = true;
            public FastDTM dtm;
            public Color col = Color.White;
            protected Stack<NaviEditBlock.BeamCollection.DBScan> toRecalc = new Stack<NaviEditBlock.BeamCollection.DBScan>();
            public GLPlayList pl = new GLPlayList();
            /// <summary>
            /// The point array and centre last uploaded to the play list. DrawGL compares them by
            /// reference.
            /// </summary>
            int[] lastList;
            EVector3D lastCenter = null;

            public beamCalcClass(NaviEditBlock.BeamCollection collection, string name, string outputXYZPath = "")
            {
                this.name = name;
                this.collection = collection;
                // The owner block ID, recorded with each comparison so getStats can pick out one
                // block pair.
                this.BlockID = collection.ownerBlock.ID;
                this.dirty = true;

                if (outputXYZPath.Length > 1)
                {
                    this.writeOutputToFile = true;
                    // The file is named after the block, inside the given folder.
                    this.outputPath = outputXYZPath + "\\" + name + ".xyz";
                }
                // The thread starts at once with dirty and blockVisible both true, so the first
                // calculation begins during construction.
                thr = new System.Threading.Thread(run);
                thr.IsBackground = true;
                thr.Start();
            }

            /// <summary>
            /// Background loop: rebuilds points and DTM when the scan is dirty and visible, polls
            /// every 10 ms otherwise, and exits once keepRunning is cleared.
            /// </summary>
            private void run()
            {
                // The in-area flags from the previous pass are handed to recalcBeams. On the first
                // pass the list is empty.
                List<bool> ScanInArea = new List<bool>();
                while (true)
                {
                    calculating = false;
                    if (!keepRunning) break;
                    if (!dirty || !blockVisible)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    else
                    {
                        calculating = true;
                        EBoundingBox bb = new EBoundingBox();
                        int[] tmp;
                        // The first buffer holds 900000 ints, which is 300000 points. Later runs
                        // start from the previous array, which was trimmed to its used length.
                        if (this.points == null)
                        {
                            tmp = new int[900000];
                        }
                        else
                        {
                            tmp = this.points;
                        }
                        if(writeOutputToFile)
                        {
                            collection.recalcBeams(false, ScanInArea, outputPath);
                        }
                        else
                        {
                            collection.recalcBeams(false, ScanInArea, "");
                        }
                        int pos = 0;
                        // Filtered points are removed only after the first recalculation.
                        if (firstRun)
                        {
                            collection.removeFilteredPoints();
                            firstRun = false;
                        }
                        // Sized to the beam count, so it can hold every beam. Points past that
                        // length are still added to the draw list but not to the DTM input.
                        this.pointCollection = new EVector3D[collection.getBeamCount()];
                        int bcpos = 0;
                        // The area polygon is read from the setup applied by OnTimer. A null area
                        // keeps every point.
                        EPolygon2D area = collection.vesselInfo.getSetup().getArea();

                        ScanInArea = new List<bool>();

                        Random rndNumber = new Random();
                        bool DrawAll = this.DrawProcentageIn3DMapView >= 100;
                        foreach (NaviEditBlock.BeamCollection.DBScan scan in collection.scanData)
                        {
                            ScanInArea.Add(true);
                            // A scan that has not been calculated is flagged as in area.
                            if (!scan.calculated)
                            {
                                ScanInArea[ScanInArea.Count-1] = true;
                                continue;
                            }
                            bool AddScanLine = false;
                            foreach (var ebeamarray in scan.result)
                            {
                                EVector3D eva = ebeamarray;
                                if (!Double.IsNaN(eva.x))
                                {
                                    if (area == null || area.Contains(eva.x, eva.y))
                                    {
                                        AddScanLine = true;
                                        // Points are stored as integer offsets in centimetres from
                                        // the first in-area point (scaled by 100), so three ints
                                        // make one point; the 3D and profile drawing rely on this
                                        // layout.
                                        if (bcpos < pointCollection.Length)
                                        {
                                            pointCollection[bcpos++] = eva;
                                        }
                                        EVector3D tnp = eva;
                                        tnp.Scale(100);
                                        bb.Add(tnp);
                                        // center is set only while it is null, and it is never
                                        // cleared, so every rebuild uses the first point ever seen
                                        // as its origin.
                                        if (center == null)
                                        {
                                            center = tnp;
                                        }
                                        // Three ints are written per point, so the buffer is
                                        // doubled before a write that would overflow it.
                                        if (pos == tmp.Length)
                                        {
                                            Array.Resize(ref tmp, tmp.Length * 2);
                                        }
                                        // Thinning only affects the drawn point list;
                                        // pointCollection and the bounding box already hold every
                                        // in-area point, so the DTM and the difference statistics
                                        // are independent of the draw percentage.
                                        if (!DrawAll && rndNumber.Next(0, 100) > DrawProcentageIn3DMapView)
                                        {
                                            continue;
                                        }
                                        tmp[pos++] = (int)(tnp.x - center.x);
                                        tmp[pos++] = (int)(tnp.y - center.y);
                                        tmp[pos++] = (int)(tnp.z - center.z);
                                    }

                                }
                            }
                            ScanInArea[ScanInArea.Count - 1] = AddScanLine;
                        }

                        // Scan lines next to a run of in-area lines are also marked in area, so
                        // lines that touch the polygon edge are kept in the flags passed to the
                        // next recalculation.
                        CalculateIfScansInsideScanArea(ScanInArea);

                        // If no point reached the draw list, dtm, points and bb keep their
                        // previous values, though dirty is still cleared.
                        if (pos != 0)
                        {
                            if (pos != tmp.Length) Array.Resize(ref tmp, pos);
                            // The DTM uses the fixed cellSize once one is set; with -1 it picks
                            // its own size, which is stored so later rebuilds and the comparison
                            // use the same grid.
                            this.dtm = new FastDTM(pointCollection, bcpos, this.cellSize);
                            if (this.cellSize == -1)
                            {
                                this.cellSize = dtm.cellSize;
                            }
                            totalRuns++;
                            this.points = tmp;

                            this.center = new EVector3D(center);
                            this.bb = bb;
                            // Asks every view to redraw with the new points.
                            GlobalSingleton.updateAllViews();
                        }
                        // dirty is cleared last so OnTimer only reads points and dtm after both
                        // are replaced.
                        this.dirty = false;
                    }
                }
            }

            /// <summary>
            /// Rebuilds the DTM from all calculated points inside a polygon. It needs
            /// pointCollection from an earlier run(), and it adds to the existing bb and center
            /// rather than replacing them.
            /// </summary>
            public void calculateDTMBasedOnAllPoints(EPolygon2D polygon)
            {
                int bcpos = 0;
                foreach (NaviEditBlock.BeamCollection.DBScan scan in collection.scanData)
                {
                    foreach (var ebeamarray in scan.result)
                    {
                        EVector3D eva = ebeamarray;
                        if (!Double.IsNaN(eva.x))
                        {
                            if (polygon.Contains(eva.x, eva.y))
                            {
                                if (bcpos < pointCollection.Length)
                                {
                                    pointCollection[bcpos++] = eva;
                                }
                                
                                bb.Add(eva);
                                if (center == null)
                                {
                                    center = eva;
                                }
                            }

                        }
                    }
                }

                {
                    this.dtm = new FastDTM(pointCollection, bcpos, this.cellSize);
                }
            }

            private static void CalculateIfScansInsideScanArea(List<bool> ScanInArea)
            {
                // Walks neighbouring flags looking for a change between in-area and out-of-area.
                for (int x = 0; x < ScanInArea.Count - 1; x++)
                {
                    if (ScanInArea[x] != ScanInArea[x + 1])
                    {
                        if (ScanInArea[x] == true)
                        {
                            int tempPos = x;
                            while (ScanInArea[tempPos])
                            {
                                if (tempPos == 0) break;
                                tempPos--;
                            }
                            // A run that ends at x is extended past its end by a tenth of its
                            // length; for example, a run of 40 lines adds 4 more.
                            int endValue = x + (x - tempPos) / 10;
                            if (endValue > ScanInArea.Count) endValue = ScanInArea.Count;
                            // Only runs longer than 3 lines are extended, so stray single hits do
                            // not widen the area.
                            if (x - tempPos > 3)
                            {
                                for (int y = x; y < endValue; y++)
                                {
                                    ScanInArea[y] = true;
                                    // Moving x past the filled range keeps the newly set flags
                                    // from starting another extension.
                                    x = y + 1;
                                }
                            }
                        }
                        else
                        {
                            // Walks forward from x+1 to the end of the in-area run, stopping
                            // before the last flag.
                            int tempPosEndrun = x + 1;
                            if (tempPosEndrun < ScanInArea.Count-1)
                            {
                                while (ScanInArea[tempPosEndrun])
                                {
                                    if (tempPosEndrun == ScanInArea.Count - 2) break;
                                    tempPosEndrun++;
                                }
                            }

                            // A run that starts at x+1 is extended backwards from x by a tenth of
                            // its length, clamped at the first scan.
                            int tempStart = x - (tempPosEndrun - x) / 10;
                            if (tempStart < 0) tempStart = 0;
                            if (tempPosEndrun - x > 3)
                            {
                                for (int y = tempStart; y <= x; y++)
                                {
                                    ScanInArea[y] = true;
                                }
                            }
                        }
                    }
                }
            }

            public void DrawGL(GLParameters Glp)
            {
                if (center == null) return;
                if (this.points == null) return;
                // The GL play list is cleared only when the point array or centre changes, so
                // unchanged points are not uploaded again.
                if (lastList != this.points || center != lastCenter)
                {
                    pl.clear();
                    lastList = this.points;
                    lastCenter = center;
                }
                // The play list caches the uploaded points, and it is rebuilt only after the clear
                // above.
                Glp.DrawPointList(points, center, pl, col);
            }

            internal void drawProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile)
            {
                if (points == null) return;
                if (DrawPoints(g, profile, points))
                {
                    // A legend entry is added only when at least one point of this scan fell
                    // inside a profile segment.
                    profile.addLegend(new EProfile.legendInfo(col, name, EProfile.profileDefinition.PointSymbol.Line));
                };
            }

            /// <summary>
            /// Tests every point against every segment, and a point that lies in several segments
            /// is drawn in each one.
            /// </summary>
            private bool DrawPoints(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile, int[] pts)
            {
                bool res = false;
                Alvetro.Utils.GraphicsWrapper.GraphicsBrush brsh = g.CreateBrush(col);
                foreach (EProfile.profileSegment segment in profile.segments)
                {
                    ERect bbSeg = profile.getGlobalCoords(segment);
                    for (int x = 0; x < pts.Length; x += 3)
                    {
                        // Points are offsets from center, so the centre is added back before the
                        // segment's global bounds are tested.
                        double gpX = pts[x] + center.x;
                        double gpY = pts[x + 1] + center.y;
                        if (bbSeg.Contains(gpX, gpY))
                        {
                            profile.globalToLocalCoordinate(gpX, gpY, pts[x + 2] + center.z, segment, out gpX, out gpY);
                            g.FillRectangle(brsh, gpX - 1, gpY - 1, 3, 3);
                            res = true;
                        }
                    }
                }
                return res;
            }
            /// <summary>
            /// When no point is hit, bestGuess is returned unchanged. A hit point is returned in
            /// global coordinates by adding center back.
            /// </summary>
            internal TouchedObject GetMouseTouchPoint(GLParameters glp, TouchedObject bestGuess)
            {
                EVector3D source = glp.Camera.MouseRaySource - center;
                EVector3D direction = glp.Camera.MouseRayDirection;
                EVector3D buf = new EVector3D();
                for (int x = 0; x < points.Length; x += 3)
                {
                    buf.set(points[x], points[x + 1], points[x + 2]);
                    // The ray is tested in the same centre-relative frame as the stored points,
                    // with a 10 cm sphere radius.
                    if (buf.RayCutsSphere(source, direction, 10))
                    {
                        double mydist = source.SquaredDistance(buf);
                        // A later point at the same or a smaller distance replaces the current
                        // best guess.
                        if ((bestGuess == null) || !(bestGuess.m_dSquaredDistance_cm2 < mydist))
                        {
                            bestGuess = new CalPoint(buf + center, mydist);
                        }

                    }
                }
                return bestGuess;
            }

            public EStatistics calcDifference(beamCalcClass firstBlock)
            {
                EPolygon2D poly = collection.vesselInfo.getSetup().getArea();

                // With no area polygon, a fixed area of 50000 is passed to the DTM comparison in
                // place of the polygon's bounding-box size.
                double area = 50000;
                if (poly != null)
                {
                    area = poly.getBoundingBox().Size_Sqr;
                }
                // An empty statistics object is returned while either DTM is not built yet;
                // callers see it as zero samples.
                if (this.dtm == null || firstBlock.dtm == null) return new EStatistics(true);
                // The area value is passed to FastDTM.calcDifference together with the other DTM.
                return this.dtm.calcDifference(firstBlock.dtm, area);
            }

            /// <summary>
            /// Records the squared ray distance, which callers compare to choose the nearest
            /// touched point.
            /// </summary>
            private class CalPoint : TouchedObject
            {
                public CalPoint(EVector3D vec, double dist) : base(vec, null, "Calibration Point")
                {
                    this.m_dSquaredDistance_cm2 = dist;
                }

            }

        }
    }
}
