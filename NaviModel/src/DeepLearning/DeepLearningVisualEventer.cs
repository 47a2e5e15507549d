/*
 * Runs a deep-learning image classifier over still images or video frames sampled along the
 * project's tracks, and turns smoothed class-probability threshold crossings into point events
 * inside an event collection. The setup entry point picks the imagery and opens a settings form
 * whose buttons queue a setup command. The run entry point resolves the model on the UI thread,
 * and EventJobFromGui queues one background command per chosen material, each running
 * EventJobInner. That job samples frame times along the tracks and splits them into timestamps
 * already in a per-model, per-camera CSV cache and frames still to infer; Predict infers in
 * parallel, MergePreserveOrder joins both streams by time, and EventEverythingFromPredictions
 * smooths them and calls CreateEvent before the cache is rewritten. The static selectedMaterials
 * field carries the imagery choice from ImagerySelector to the job, so a run reuses the most
 * recent selection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using NaviModel.Event;

namespace NaviModel.DeepLearning
{
    /// <summary>
    /// All members are static, so the material selection and the inference semaphore are shared by
    /// every setup, run and queued job in the process.
    /// </summary>
    public static class DeepLearningVisualEventer
    {

        /// <summary>
        /// Written by ImagerySelector and read by EventJobFromGui; it keeps its value between
        /// calls, so a later run uses whatever was selected last unless it is null.
        /// </summary>
        private static List<ESelectable> selectedMaterials;

        /// <summary>
        /// Asks for imagery first, then shows the settings form; nothing is applied here, the
        /// chosen button only queues a DlEcSetupContextCommand built from dls.
        /// </summary>
        public static void OnDeepLearningSetup(EventCollection ec)
        {
            // May be null when the project has no imagery or the user cancels; the null list is
            // still handed to the settings object.
            selectedMaterials = ImagerySelector(MaterialSource.StillsOrVideo);

            DlEcSetupContextCommand.Settings dls = new DlEcSetupContextCommand.Settings(ec)
            {
                ShowConnect = true,
                ShowCollection = true,
                ShowInput = false,
                ShowEventType = true,
                ShowModel = true,
                SelectedMaterials = selectedMaterials
            };

            var dlmName = DlHelper.GetDlModel(ec);
            // Preselects the model string already stored on the collection, if any, so reopening
            // setup shows the current model.
            if (dlmName != null)
                dls.DlmStr = dlmName;

            // One result per button label passed to Show below, in the same order; both apply
            // buttons return OK and only the third cancels.
            var b = new System.Collections.Generic.List<DialogResult>(
               new DialogResult[] { DialogResult.OK, DialogResult.OK, DialogResult.Cancel });

            var af = new AutoForm(dls, "Set up " + stdUICaption, 400, true, null, null, 600)
            {
                StartPosition = FormStartPosition.CenterScreen
            };
            // The Action<int> callback passes the integer it receives to OnDeepLearningSetupClick,
            // together with the same dls instance the form edited.
            af.Show(GlobalSingleton.MF, "Apply|Apply and Run|Cancel", b, new Action<int>((action) => OnDeepLearningSetupClick(dls, action)));


        }
        private static void OnDeepLearningSetupClick(DlEcSetupContextCommand.Settings s, int action)
        {
            // The integer is cast directly to DlSetupAction, so the values the form passes must
            // line up with that enum's numbering.
            s.Action = (DlSetupAction)action;
            DlEcSetupContextCommand c = new DlEcSetupContextCommand(s);
            // The settings are carried out by the queued command, not here, so they go through the
            // command manager like other edits.
            GlobalSingleton.CmdManager.AddCommand(c);
        }

        public static void OnDeepLearningRun(EventCollection ec)
        {

            // Without at least one DeepLearningConnection in the data model there is no server to
            // infer with, so the run stops before any work is queued.
            if (!GlobalSingleton.DataModel.getSelectables<DeepLearningConnection>().Any())
            {
                EMessageBox.ShowWarning("A connection to a NaviSuite Deep Learning server is required to " + stdUICaption + ". Connect to one and try again.", stdUICaption);
                return;
            }

            // Everything below is posted to the main form with BeginInvoke, so this method returns
            // at once and the lookups and prompts happen later on that thread.
            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                // Maps each target EventType GUID to the DlEventType configurations stored on the
                // collection; CreateEvent later matches these GUIDs against the collection's
                // EventType children.
                var settingsDict = DlHelper.ToDLEcGuidEventDict(ec);

                // Resolves the model string saved on the collection; a null result means the
                // lookup failed, and the error branch below is taken.
                DeepLearningModel dlm = DeepLearningModel.GetModelWithStrRep(DlHelper.GetDlModel(ec));

                if (dlm != null)
                {
                    // Passes no camera name, so if a selection has to be made the imagery is not
                    // filtered by camera.
                    EventJobFromGui(ec, dlm, MaterialSource.StillsOrVideo, null, settingsDict);
                }
                else
                {
                    GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                    {
                        EMessageBox.ShowError("Error occured while fetching the NaviSuite Deep Learning model. Retry.", stdUICaption);
                    }));
                }
            }));
        }

        /// <summary>
        /// Returns null for a null or empty list and when the dialog is not confirmed, a one-item
        /// list without any dialog when there is exactly one candidate, and otherwise the ticked
        /// items in their original order.
        /// </summary>
        private static List<ESelectable> GetSelectablesFromUser(string caption,
            Form owner,
            List<ESelectable> items)
        {
            if (items == null || items.Count == 0)
                return null;
            if (items.Count == 1)
                return new List<ESelectable> { items[0] };

            var descList = new List<string>();
            var checkList = new List<bool>();

            for (var ii = 0; ii < items.Count; ++ii)
            {
                descList.Add(items[ii].EModel.Name);
                checkList.Add(false);
            }

            var af = new Size(450, 200);
            // checkList is read back after the dialog closes, so the window is expected to write
            // the user's ticks into this same list instance; every box starts unticked.
            var fy = new CheckBoxWindow(descList, checkList, caption)
            {
                Size = af
            };
            if (fy.ShowDialog(owner) == DialogResult.OK)
            {
                var ret = new List<ESelectable>();
                // Index i matches items[i] because descList and checkList were filled in item
                // order above.
                for (int i = 0; i < checkList.Count; ++i)
                    if (checkList[i])
                        ret.Add(items[i]);
                // Both branches return the same list; an empty list still reaches the caller,
                // which ImagerySelector treats the same as a cancelled dialog.
                if (ret.Count == 0)
                {
                    EMessageBox.ShowError("No item selected, nothing will be done", caption);
                    return ret;
                }
                else
                    return ret;
            }
            else
                return null;
        }

        /// <summary>
        /// Collects video objects, imaging series or both according to materialSource, then narrows
        /// them to the user's choice, storing the result in selectedMaterials as well as returning
        /// it.
        /// </summary>
        private static List<ESelectable> ImagerySelector(MaterialSource materialSource, string camera = null)
        {
            var es = new List<ESelectable>();

            if (materialSource == MaterialSource.Video || materialSource == MaterialSource.StillsOrVideo)
                es.AddRange(GlobalSingleton.DataModel.getSelectables<VideoManager.VideoType>().Cast<ESelectable>().ToList());
            if (materialSource == MaterialSource.Stills || materialSource == MaterialSource.StillsOrVideo)
                es.AddRange(GlobalSingleton.DataModel.getSelectables<ImagingSeries>().Cast<ESelectable>().ToList());

            // On this early return selectedMaterials keeps its previous value; only the paths
            // further down assign it.
            if (es.Count == 0)
            {
                EMessageBox.ShowError("No Imaging or Video objects in project to process.", stdUICaption);
                return null;
            }

            // When a camera name is given, videos whose model name equals it are appended to the
            // candidates gathered above.
            if (camera!= null)
            {
                es.AddRange(GlobalSingleton.DataModel.getSelectables<VideoManager.VideoType>().Where(video => video.EModel.Name == camera).Cast<ESelectable>().ToList());
                if (es.Count == 0)
                {
                    EMessageBox.ShowError("No Imaging or Video objects matching camera name '" + camera + "' in project to process.", stdUICaption);
                    return null;
                }
            }

            
            // Only more than one candidate triggers the checkbox dialog; a single candidate is
            // taken without asking.
            if (es.Count > 1)
            {
                selectedMaterials = GetSelectablesFromUser(stdUICaption + " | Choose Input Imagery",
                    GlobalSingleton.MF,
                    es);
                // After a cancelled or empty dialog the field already holds that null or empty
                // result, and null is returned.
                if (selectedMaterials == null || selectedMaterials.Count == 0)
                    return null;
            }
            else
            {
                selectedMaterials = new List<ESelectable> { es.First() };
            }

            return selectedMaterials;
        }
        
        /// <summary>
        /// Tells ImagerySelector which project objects count as input imagery.
        /// </summary>
        public enum MaterialSource
        {
            Stills,
            Video,
            StillsOrVideo
        }
        

        /// <summary>
        /// Extra inference attempts after the first; the loop in Predict makes at most four calls
        /// per frame with this value.
        /// </summary>
        private const int allowedInferenceRetries = 3;
        /// <summary>
        /// Fraction used for the mid events, placing them halfway between a label's previous
        /// crossing and the current one.
        /// </summary>
        private const double centerRatio = 0.5;

        /// <summary>
        /// Static, so it caps concurrent inference requests at 128 across every Predict call in the
        /// process, not per job.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(128);

        /// <summary>
        /// Passed unchanged as the last argument when loading still images through
        /// DlHelper.FetchImageSeriesFramesForTimes.
        /// </summary>
        private const float resizeIfLargerThanFactor = -1;

        /// <summary>
        /// Timestamp format of the cache files, down to hundredths of a second; GetPredictionLog
        /// parses with the same format, so changing it makes old cache files unreadable, which that
        /// method treats as an empty cache.
        /// </summary>
        private static string logDateFormat = "yyyyMMddHHmmssff";

        private static readonly string stdUICaption = "Find Objects from Imagery";
        /// <summary>
        /// Signature passed when the user has to choose a model, so only models offering it are
        /// offered.
        /// </summary>
        private static readonly string modelSignature = "classification";

        /// <summary>
        /// Fills in a missing collection or model by asking the user, checks that tracks and
        /// imagery exist, then queues one background command per selected material; it returns
        /// without queuing anything if any prompt is cancelled.
        /// </summary>
        private static void EventJobFromGui(EventCollection ec,
            DeepLearningModel dlm,
            MaterialSource materialSource,
            string camera,
            System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<DlEventType>> settingsDict)
        {
            // Cache files for all models and cameras live in this project data folder;
            // GetPredictionLogPath builds the name inside it.
            string dir = GlobalSingleton.DataModel.ProjectStyle.GetDataFolderPath("DeepLearningEvents").Trim();

            if (ec == null)
            {
                ec = GlobalSingleton.DataModel.getSelectableFromUser<EventCollection>(stdUICaption, GlobalSingleton.MF, null);
                if (ec == null)
                    return;
            }

            if (dlm == null)
            {
                dlm = DeepLearningModel.UserChooseModel(modelSignature);

                if (dlm == null)
                    return;
            }

            // Only a message is posted here and the job still goes on; EventJobInner falls back to
            // a 640 x 480 input size when the resolution is missing.
            if (dlm.InputImageResolution == null || dlm.InputImageResolution.Count < 2)
            {
                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                {
                    EMessageBox.ShowError("Did not retrieve model settings for input resolution. Retry.", stdUICaption);
                }));
            }

            // Every track in the project is used, both to sample frame times and to place events
            // at positions.
            var tracks = GlobalSingleton.DataModel.getSelectables<ETrack>();

            if (tracks.Count < 1)
            {
                EMessageBox.ShowError("No Track objects in project to use. Track information is needed to relate imagery timestamps with positions for possible events.", stdUICaption);
                return;
            }

            // ImagerySelector runs only when no selection exists yet; it stores its result in
            // selectedMaterials, which the loop below reads.
            if (selectedMaterials == null && ImagerySelector(materialSource, camera) == null)
                return;

            foreach (var material in selectedMaterials)
            {
                // One cache file per model name, version and material name, so different models or
                // cameras never reuse each other's predictions.
                var cacheFile = GetPredictionLogPath(dir, dlm, material.EModel.Name);
                // Each material becomes its own queued command under the same caption, with the
                // model passed along with it.
                GlobalSingleton.CmdManager.Add(
                               stdUICaption,
                               new simpleCommand((tl, cb) =>
                               {
                                   EventJobInner(ec, dlm, tracks, material, cacheFile, settingsDict, cb);

                                   // The refresh is posted to the UI thread after the job whatever
                                   // EventJobInner returned, so events added so far appear in the
                                   // tree.
                                   GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                                   {
                                       foreach (ENMSelectable es in ec.getChildsOfType(typeof(EventType)))
                                           es.Refresh();
                                       ec.Refresh();
                                   }));
                                   Thread.Sleep(2000);
                               }),
                               dlm);
            }
        }
        

        /// <summary>
        /// Processes one material for every matching configuration, returning false when the
        /// imagery does not cover the track well enough; a null GlobalSingleton.DataModel marks an
        /// unattended run and suppresses all message boxes.
        /// </summary>
        public static bool EventJobInner(
            EventCollection ec,
            DeepLearningModel dlm, 
            List<ETrack> tracks,
            ESelectable material,
            string cacheFile,
            System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<DlEventType>> settingsDict,
            progressCallback cb = null)
        {
            // Cancelled only in the ThreadAbortException handler below; its token stops both
            // Predict's producer and consumer loop.
            CancellationTokenSource tokenSource = new CancellationTokenSource();

            try
            {
                // Each configuration whose MaterialGuid equals this material gets a full pass of
                // sampling, inference, event placement and cache writing; a false return for one
                // configuration skips any still waiting.
                foreach (var value in settingsDict.Values)
                {
                    // iterated as many times as there are eventTypes in value.
                    foreach (var eventType in value.Where(eventType => eventType.MaterialGuid == material.EModel.Id).ToList())
                    {
                        cb?.Invoke(-1, stdUICaption + " | Interpolating track");

                        // Sample times spaced by SpatialFrameInterval along the tracks, so frames
                        // are chosen by distance travelled rather than by time.
                        var interpolationTimes = DlHelper.TimesAlongTrack(tracks, eventType.SpatialFrameInterval).ToList();
                        List<DateTime> frameTimes;
                        var unattended = GlobalSingleton.DataModel == null;

                        if (material is ImagingSeries iser)
                        {
                            // Each sample time maps to the nearest image time, so one image can be
                            // picked for several sample points.
                            frameTimes = iser.GetNearestTimesofImages(interpolationTimes);
                        }
                        else if (material is VideoManager.VideoType vidser)
                        {
                            frameTimes = VideoManager.HasVideoFramesForTimes(vidser.EModel.Name, interpolationTimes);
                        }
                        else
                        {
                            throw new ArgumentException("Method argument 'material' has to be of either ImagingSeries or VideoManager.VideoType type.");
                        }
                        
                        if (frameTimes == null || !frameTimes.Any())
                        {
                            if (!unattended)
                                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                                {
                                    EMessageBox.ShowWarning("The camera has no imagery within the track. Job has been cancelled.", stdUICaption);
                                }));
                            return false;
                        }

                        // An image chosen for more than three sample points means the imagery is
                        // sparse for this interval; this only warns, and the job continues.
                        if (frameTimes.GroupBy(dt => dt).Any(g => g.Count() > 3))
                        {
                            if (!unattended)
                                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                                {
                                    EMessageBox.ShowWarning("The imagery has insufficient material for this function to consistently select frames at every " + EUtil.FormatWithZUnit(eventType.SpatialFrameInterval)
                                        + " along the track. Results might have areas lacking coverage and missing Events.", stdUICaption);
                                }));
                        }
                        // Duplicates are removed so each frame is inferred and smoothed once.
                        frameTimes = frameTimes.Distinct().ToList();

                        // The distinct frame count is compared with twice the interval value; with
                        // an interval of 5, fewer than 10 frames stops the job with false.
                        if (frameTimes.Count < 2 * eventType.SpatialFrameInterval)
                        {
                            if (!unattended)
                                GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
                                {
                                    EMessageBox.ShowWarning("The imagery or Track spans to little to be able to find anything. Job has been stopped.", stdUICaption);
                                }));
                            return false;
                        }

                        cb?.Invoke(-1, stdUICaption + " | Reading local cache");
                        var cache = GetPredictionLog(cacheFile);
                        // Frame times are rounded through DlHelper.RoundTime with argument 2
                        // before lookup, and grouped by whether the cache has them; either group
                        // can be missing, which the Where calls below tolerate.
                        var cacheSplit = frameTimes.Select(t => DlHelper.RoundTime(t, 2)).GroupBy(rt => cache.ContainsKey(rt)).ToList();
                        // Cached predictions are looked up in the order of frameTimes;
                        // MergePreserveOrder expects each input already ordered by Timestamp.
                        var resultsPreComputed = cacheSplit.Where(g => g.Key == true).SelectMany(g => g.ToList()).Select(rt => cache[rt]).ToList();
                        var framesToProcess = cacheSplit.Where(g => g.Key == false).SelectMany(g => g).ToList();

                        IEnumerable<Prediction> inferenceResults = null;
                        if (framesToProcess.Any())
                        {
                            // image inference
                            Tuple<int, int> imageSize;

                            // Same fallback size as the warning in EventJobFromGui refers to, used
                            // when the model reported fewer than two resolution values.
                            if (dlm.InputImageResolution == null || dlm.InputImageResolution.Count < 2)
                            {
                                imageSize = new Tuple<int, int>(640, 480);
                            }
                            else
                            {
                                imageSize = new Tuple<int, int>(dlm.InputImageResolution[0], dlm.InputImageResolution[1]);
                            }

                            IEnumerable<Frame> images;

                            if (material is NaviModel.VideoImaging.ImagingSeries stillGallery)
                            {
                                cb?.Invoke(-1, stdUICaption + " | Loading images");
                                images = DlHelper.FetchImageSeriesFramesForTimes(framesToProcess, stillGallery, (imageSize.Item1, imageSize.Item2),
                                    resizeIfLargerThanFactor);
                            }
                            else
                            {
                                cb?.Invoke(-1, stdUICaption + " | Extracting video frames");
                                images = DlHelper.FetchVideoFramesForTimes(framesToProcess, ((VideoManager.VideoType)material).EModel.Name, imageSize);
                            }
                            // Predict is an iterator, so no inference starts here; frames are sent
                            // to the server only when EventEverythingFromPredictions enumerates
                            // the merged sequence.
                            var inferenceResultsNew = Predict(images, dlm, tokenSource.Token);
                            // Joins new and cached predictions into one chronological stream so
                            // the smoothing sees them as a single sequence.
                            inferenceResults = DeepLearningVisualEventer.MergePreserveOrder(new List<IEnumerable<Prediction>>() { inferenceResultsNew, resultsPreComputed }, p => p.Timestamp);
                        }
                        else
                        {
                            inferenceResults = resultsPreComputed;
                        }

                        // Used only as the progress denominator; Predict drops frames whose
                        // inference returned null, so progress can finish below 1.
                        var inferenceCount = resultsPreComputed.Count + framesToProcess.Count;
                        // predictionResultsRead receives every prediction that was enumerated,
                        // cached or new, keyed by timestamp.
                        EventEverythingFromPredictions(ec, tracks, eventType, inferenceResults, inferenceCount, out var predictionResultsRead, material, settingsDict, cb);

                        cb?.Invoke(-1, stdUICaption + " | Writing local cache");

                        // The file is read again and this pass's predictions are laid over it by
                        // timestamp, so entries already on disk are kept.
                        var allResults = GetPredictionLog(cacheFile);
                        foreach (var kvp in predictionResultsRead)
                            allResults[kvp.Key] = kvp.Value;

                        // With nothing to write, predictions.First() in WritePredictionLog throws
                        // inside its try, which reports an error when a data model exists and
                        // returns false; the result is not checked here.
                        WritePredictionLog(cacheFile, allResults);

                        cb?.Invoke(1, stdUICaption + " | Complete");
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Cancelling the token makes Predict stop queuing frames and stop waiting for
                // results.
                cb?.Invoke(-1, stdUICaption + " | Stopping");
                tokenSource.Cancel();
            }

            // True unless the abort handler ran; the early false returns above leave the token
            // untouched.
            return !tokenSource.IsCancellationRequested;
        }



        /// <summary>
        /// iterates over a sequence of chronological Predictions, smoothing so that a time window gets averaged prediction and thresholds give meaningful event triggers. 
        /// Smoothing happens now so that we do not see flicker every time prediction probability result goes past threshold in one frame, 
        /// but rather Prediction is made per point where smoothedResult goes past threshold. 
        /// Also, the spatialInterval (useFramesEvery) picked frames may coincide with undesired stuff, which would then cause flickering Events.
        /// Each time the trigger threshold is exceeded (by uninterpolated previous to currently streamed value), 
        /// interpolated timestamps of start and stop events are generated.
        /// Event results are placed per Deep Learning EventType found in settingsDict.
        /// </summary>
        private static void EventEverythingFromPredictions(
            EventCollection ec,
            List<ETrack> tracks,
            DlEventType eventType,
            IEnumerable<Prediction> predictions,
            int totalCountEstimate,
            out Dictionary<DateTime, Prediction> predictionsRead,
            ESelectable material,
            System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<DlEventType>> settingsDict = null,
            progressCallback cb = null)
        {
            // Median over three samples removes single-frame spikes before the mean window sees
            // them.
            const int medianWindowSize = 3; // length of window to median-smooth over - good for signals with pulses

            List<Prediction> medianResultWindow = new List<Prediction>();
            List<Prediction> meanResultWindow = new List<Prediction>();
            List<Prediction> smoothedResults = new List<Prediction>();
            
            // Assigned before the loop so the out value exists even when the stream is empty and
            // no events are made.
            predictionsRead = new Dictionary<DateTime, Prediction>();
            string[] labels = null;
            DateTime[] startInterpolationTimes = null; // each time the trigger threshold is exceeded, interpolated timestamps of start and stop events are generated
            var ii = 0;
            foreach (var prediction in predictions)
            {
                // Labels and the per-label crossing times come from the first prediction; every
                // later prediction is indexed with the same label positions.
                if (labels == null)
                {
                    labels = prediction.Labels;
                    // default(DateTime) marks a label that has not crossed its threshold yet, so
                    // no mid event is made before the first crossing.
                    startInterpolationTimes = Enumerable.Repeat(default(DateTime), labels.Length).ToArray();
                }

                // A repeated timestamp replaces the earlier entry, so the cache gets one
                // prediction per time.
                predictionsRead[prediction.Timestamp] = prediction;

                // ii is increased after use, so the first report is 0 of the estimated total.
                cb?.Invoke((double)ii++ / totalCountEstimate, stdUICaption + " | Placing Events");


                medianResultWindow.Add(prediction);
                // Sliding window: once full, its median goes to the mean stage and its oldest
                // sample is dropped, so each later prediction yields one median; the first
                // smoothed result therefore needs 3 + SmoothingWindowSize - 1 predictions, e.g. 6
                // with a window of 4.
                if (medianResultWindow.Count == medianWindowSize)
                {
                    meanResultWindow.Add(MedianResults(medianResultWindow));
                    medianResultWindow.RemoveAt(0);

                    // With SmoothingWindowSize 1 or less, each median passes straight through as a
                    // smoothed result.
                    if (meanResultWindow.Count >= eventType.SmoothingWindowSize)
                    {
                        smoothedResults.Add(MeanPrediction(meanResultWindow));
                        meanResultWindow.RemoveAt(0);

                        // Holds at most two smoothed results: index 0 is the older, index 1 the
                        // newer, and the older is dropped at the end of this block.
                        if (smoothedResults.Count >= 2)
                        {
                            // Holds where start and stop thresholds are exceeded for the latest two results with
                            // current class label and timestamps.
                            var t0 = smoothedResults[0].Timestamp;
                            var t1 = smoothedResults[1].Timestamp;

                            // Interpolation of time where threshsolds are exceeded.
                            for (int i = 0; i < labels.Length; i++)
                            {
                                // p0 is the newer value and p1 the older one, despite the order of
                                // the names.
                                float p0 = smoothedResults[1].Probabilities[i];
                                float p1 = smoothedResults[0].Probabilities[i];
                                // Equal values cannot cross the threshold, and skipping them
                                // avoids dividing by zero below.
                                if (p0 == p1)
                                    continue;
                                if (eventType == null)
                                    continue;
                                // Only the class this configuration is set up for produces events.
                                if (eventType.DlClassId != labels[i])
                                    continue;

                                // Fraction of the way from the older to the newer sample where the
                                // threshold is reached; older 0.4, newer 0.8, threshold 0.6 gives
                                // a = 0.5.
                                var a = (eventType.ConfidenceThreshold - p1) / (p0 - p1);


                                // Keeps crossings after the older sample up to and including the
                                // newer one; an older value exactly on the threshold gives a = 0
                                // and is skipped, which avoids reporting one crossing twice.
                                if (!(0 < a && a <= 1))
                                    continue;


                                // Newer value above the threshold means a rising crossing and a
                                // Start event; in the example 0.8 > 0.6, so it is a start.
                                bool startEvent = p0 > eventType.ConfidenceThreshold;

                                // Time placed at fraction a between the two smoothed timestamps,
                                // e.g. halfway for a = 0.5.
                                var interpolatedT = Geometry.InterpolateDateTime(t0, t1, a);

                                var usedStartInterpolationTime = startInterpolationTimes[i];
                                // With an earlier crossing on this label, a mid event is placed
                                // halfway between it and this one; a rising crossing now means the
                                // span before it was below the threshold, hence NegMid, and a
                                // falling one gives PosMid; it carries the older smoothed
                                // probability.
                                if (usedStartInterpolationTime != default)
                                {
                                    var intermediateInterpolatedT = Geometry.InterpolateDateTime(usedStartInterpolationTime, interpolatedT, centerRatio);
                                    CreateEvent(ec, tracks, intermediateInterpolatedT,
                                        startEvent
                                            ? DlEdge.NegMid
                                            : DlEdge.PosMid,
                                        labels[i],
                                        settingsDict, eventType, smoothedResults[0].Probabilities[i], material);
                                }

                                // Start and Stop events carry the newer smoothed probability,
                                // unlike the mid event above.
                                if (startEvent)
                                {
                                    // Start trigger
                                    CreateEvent(ec, tracks, interpolatedT,
                                        DlEdge.Start, labels[i],
                                        settingsDict, eventType, smoothedResults.Last().Probabilities[i], material);

                                    // Both branches record this crossing so the next one on this
                                    // label can place its mid event.
                                    startInterpolationTimes[i] = interpolatedT;
                                }
                                else
                                {
                                    // Stop trigger
                                    CreateEvent(ec, tracks, interpolatedT,
                                        DlEdge.Stop, labels[i],
                                        settingsDict, eventType, smoothedResults.Last().Probabilities[i], material);

                                    startInterpolationTimes[i] = interpolatedT;
                                }
                            }

                            // Drops the older result so the next smoothed value is paired with the
                            // current newer one.
                            smoothedResults.RemoveAt(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A background producer walks the frames and starts one inference task per frame after
        /// taking a semaphore slot; this iterator dequeues the tasks in the same order and waits on
        /// each, so results come out in frame order although inference runs in parallel.
        /// </summary>
        private static IEnumerable<Prediction> Predict(IEnumerable<Frame> frames, DeepLearningModel dlm, CancellationToken ct)
        {
            ConcurrentQueue<Task<Prediction>> inferenceQueue = new ConcurrentQueue<Task<Prediction>>();

            // Stays at int.MaxValue while the producer is still running, so the consumer loop
            // cannot end early; it is set to the number of queued tasks once every frame has been
            // queued.
            int waitCount = int.MaxValue;
            Task.Run(() =>
            {
                int ii = 0;
                foreach (var frame in frames)
                {
                    if (ct.IsCancellationRequested)
                        break;

                    // Blocks when 128 inferences are already running anywhere; on cancellation
                    // Wait throws, which ends the producer.
                    semaphore.Wait(ct);
                    inferenceQueue.Enqueue(Task.Run(() =>
                    {
                        Tuple<string[], float[]> p;
                        try
                        {
                            // Stops on the first non-null result, on cancellation, or after the
                            // first call plus allowedInferenceRetries retries.
                            for (int i2 = 0;; ++i2)
                            {
                                p = dlm.InferLabelsAndProbabilities(frame.EncodedFrame, "classification");
                                if (ct.IsCancellationRequested)
                                    break;
                                if (p != null)
                                    break;
                                if (i2 >= allowedInferenceRetries)
                                    break;
                            }
                        }
                        finally
                        {
                            // The slot is released in finally so a throwing inference call does
                            // not keep it.
                            semaphore.Release();
                        }
                        // A frame whose every attempt returned null becomes a null result, which
                        // the consumer skips.
                        if (p != null)
                            return new Prediction(frame.Timestamp, p.Item2, p.Item1);
                        else
                            return null;
                    }, ct));
                    ii++;
                }

                waitCount = ii;
            }, ct);

            int dequeued = 0;
            // When the queue is momentarily empty, TryDequeue fails and the loop polls again
            // without waiting.
            while (!ct.IsCancellationRequested && dequeued < waitCount)
            {
                if (inferenceQueue.TryDequeue(out var prediction))
                {
                    ++dequeued;
                    // Result blocks until this frame's inference finishes, which keeps the output
                    // in queue order.
                    var tmp = prediction.Result;
                    if (tmp != null)
                        yield return tmp;
                }
            }
        }




        /// <summary>
        /// Merges multiple IEnumerables ordered by the same orderFunc. orderFunc should return same type (but not MinValue or MaxValue) 
        /// </summary>
        /// <typeparam name="T">type in the nested collection</typeparam>
        /// <typeparam name="TOrder">Type returned by orderFunc. Should have a sensible result from value comparison, e.g. DateTime</typeparam>
        public static IEnumerable<T> MergePreserveOrder<T, TOrder>(this IEnumerable<IEnumerable<T>> aa, Func<T, TOrder> orderFunc)
            where TOrder : IComparable<TOrder>
        {
            // Starts with the first element of each non-empty input, sorted by key. With inputs
            // [1, 4] and [2, 3] the output is 1, 2, 3, 4: after 1 its source's next key 4 goes
            // after 2, after 2 the next key 3 goes before 4, and so on.
            List<Tuple<TOrder, IEnumerator<T>>> items = aa.Select(xx => xx.GetEnumerator()).Where(ee => ee.MoveNext()).Select(ee => Tuple.Create(orderFunc(ee.Current), ee)).OrderBy(ee => ee.Item1).ToList();

            while (items.Count > 0)
            {
                // The element is yielded before its enumerator is advanced, because Current is
                // read from that enumerator.
                yield return items[0].Item2.Current;

                var tp = items[0];
                items.RemoveAt(0);

                if (tp.Item2.MoveNext())
                {
                    var to = orderFunc(tp.Item2.Current);
                    int ii = 0;
                    for (; ii < items.Count; ++ii)
                    {
                        // A new key is inserted before the first key not smaller than it, so on
                        // ties the source just read continues first.
                        if (to.CompareTo(items[ii].Item1) <= 0)
                        {
                            items.Insert(ii, Tuple.Create(to, tp.Item2));
                            break;
                        }
                    }
                    if (ii == items.Count)
                        items.Add(Tuple.Create(to, tp.Item2));
                }
                else
                    tp.Item2.Dispose();
            }
        }

        /// <summary>
        /// Sums each probability divided by the window size; the timestamp is the middle one by
        /// time, the earlier of the two middle ones for an even count, e.g. the second of four.
        /// </summary>
        private static Prediction MeanPrediction(IReadOnlyCollection<Prediction> window)
        {
            float[] meanProbabilities = new float[window.First().Probabilities.Length];

            foreach (var prediction in window)
            {
                for (int i = 0; i < prediction.Probabilities.Length; i++)
                {
                    meanProbabilities[i] += prediction.Probabilities[i] / window.Count;
                }
            }
            return new Prediction(window.OrderBy(p => p.Timestamp).Skip((window.Count - 1) / 2).Take(1).Single().Timestamp, meanProbabilities, window.First().Labels);
        }

        /// <summary>
        /// Takes each class's median separately, so the values can come from different predictions;
        /// for three samples index 1 of the sorted values is used.
        /// </summary>
        private static Prediction MedianResults(List<Prediction> window)
        {
            float[] medianProbabilities = new float[window.First().Probabilities.Length];

            for (int i=0;i<medianProbabilities.Length;++i)
            {
                var arr = window.Select(x => x.Probabilities[i]).OrderBy(x => x).ToArray();
                medianProbabilities[i] = arr[(arr.Length-1)/2];
            }

            return new Prediction(window.OrderBy(p => p.Timestamp).Skip((window.Count - 1) / 2).Take(1).Single().Timestamp, medianProbabilities, window.First().Labels);
        }




        /// <summary>
        /// Returns an empty dictionary when the file is missing, and also when any line fails to
        /// parse, so one bad row discards the whole cache and those frames are inferred again.
        /// </summary>
        private static Dictionary<DateTime, Prediction> GetPredictionLog(string path)
        {
            Dictionary<DateTime, Prediction> predictions = new Dictionary<DateTime, Prediction>();

            if (File.Exists(path))
            {
                try
                {
                    // preload and use pre-computed inferences:
                    var lines = File.ReadAllLines(path);
                    // The first line is taken as the header written by WritePredictionLog;
                    // skipping its first field leaves the label names.
                    var headerLabels = lines[0].Split(',').Skip(1).ToArray();

                    // Lines starting with "#" (the header) are dropped, and only the first row per
                    // timestamp text is kept. Values are written after ", ", and float.Parse with
                    // the invariant culture accepts the leading space.
                    predictions = lines
                        .Select(l => l.Trim()).Where(l => !l.StartsWith("#"))
                        .Select(l => l.Split(','))
                        .GroupBy(l => l[0]).Select(l => l.FirstOrDefault())
                        .Select(l => new Prediction(DateTime.ParseExact(l[0], logDateFormat, CultureInfo.InvariantCulture), Array.ConvertAll(l.Skip(1).ToArray(), f => float.Parse(f, CultureInfo.InvariantCulture)), headerLabels))
                        .GroupBy(p => p.Timestamp).Select(g => g.First())
                        .ToDictionary(p => p.Timestamp, p => p);
                }
                catch (Exception)
                {
                    predictions = new Dictionary<DateTime, Prediction>();
                }
            }
            return predictions;
        }

        /// <summary>
        /// Header plus one row per timestamp in time order, probabilities with three decimals, so
        /// values read back from the cache are rounded to 0.001.
        /// </summary>
        private static bool WritePredictionLog(string path, Dictionary<DateTime, Prediction> predictions)
        {
            try
            {
                string[] header = new[] { "#Timestamp," + string.Join(",", predictions.First().Value.Labels) };
                string[] lines = predictions.OrderBy(kvp => kvp.Key).Select(kvp => kvp.Key.ToString(logDateFormat, CultureInfo.InvariantCulture) + ", " + string.Join(", ", kvp.Value.Probabilities.Select(f => f.ToString("F3", CultureInfo.InvariantCulture)))).ToArray();

                // consider host is slow and retry server 3 times.
                for (var ii = 0; ii < 3; ++ii)
                {
                    try
                    {
                        // Each attempt creates the folder and rewrites the whole file; up to three
                        // attempts, 500 ms apart, and only a write that finishes leaves the loop
                        // early.
                        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllLines(path, header.Union(lines));
                        break;
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is shown only when a data model exists, matching the unattended mode
                // of EventJobInner.
                if (GlobalSingleton.DataModel != null)
                {
                    EMessageBox.ShowError("Error happened while writing predictions file. " + e.Message, stdUICaption);
                }
                // False is returned only for failures outside the retry loop, such as an empty
                // dictionary failing at First(); exhausted retries still end in true.
                return false;
            }
            return true;
        }

        private static string GetPredictionLogPath(string dir, DeepLearningModel dlm, string camera, string filenamePrefix = "")
        {
            // For a model named net, version 2 and camera Cam1 with no prefix this gives
            // Predictions_net_v2_Cam1.csv in dir.
            return Path.Combine(dir, $"Predictions_{filenamePrefix}{dlm.GetName()}_v{dlm.Version}_{camera}.csv");
        }




        // create event and move to either snap-to-pipe or DTM
        private static void CreateEvent(EventCollection ec, List<ETrack> tracks, DateTime dt,
            DlEdge edge, string label, Dictionary<Guid, List<DlEventType>> settingsDict, DlEventType dlEventType, float latestSmoothed, ESelectable material)
        {
            // apply settingsDict per target EventType (GUID) and strig value as key
            Dictionary<Guid, List<DlEventType>> subset = new Dictionary<Guid, List<DlEventType>>();
            // Runs on the calling thread: for each target EventType GUID, keeps the configurations
            // with this class label and material that have a trigger for this edge; only GUIDs
            // with at least one match enter subset.
            foreach (var kvp in settingsDict)
            {
                foreach (var et in kvp.Value)
                {
                    if (et == null || et.DlClassId != label
                        || et.MaterialGuid != material.EModel.Id)
                        continue;

                    var search = et.Triggers.Select(x => x.Edge);
                    if (!search.Contains(edge))
                        continue;

                    if (!subset.ContainsKey(kvp.Key))
                        subset[kvp.Key] = new List<DlEventType>();

                    subset[kvp.Key].Add(et);
                }
            }

            // Posted without waiting, so the event appears later on the UI thread and this method
            // returns before it exists.
            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                // The track position (cm) is scaled by 0.01 to the metres the event takes, after
                // the null check. The event is
                // built and snapped on the UI thread because it adds children to the project tree.
                EVector3D p = ETrack.GetAnyPositionForTime(dt, tracks, false);
                // Without a track position for the time no event is created for any type.
                if (p == null)
                    return;
                p = p * 0.01;

                // Only EventType children of this collection whose GUID is in subset receive
                // events.
                foreach (EventType et in ec.getChildsOfType(typeof(EventType)).ToArray())
                {
                    if (!subset.ContainsKey(et.GUID))
                        continue;

                    foreach (var val in subset[et.GUID])
                    {
                        // Label and edge are checked again; subset already holds only
                        // configurations that passed these tests and the material test.
                        if (val == null || val.DlClassId != label)
                            continue;

                        var search = val.Triggers.Select(x => x.Edge);
                        if (!search.Contains(edge))
                            continue;

                        // Registers the dynamic columns on the type before each event carrying
                        // those values is added.
                        et.AddDynamicValue(DynamicEventData.DynamicEventTypes.SmoothedConfidence);
                        et.AddDynamicValue(DynamicEventData.DynamicEventTypes.ConfidenceThreshold);
                        et.AddDynamicValue(DynamicEventData.DynamicEventTypes.SmoothingWindowSize);
                        et.AddDynamicValue(DynamicEventData.DynamicEventTypes.SpatialFrameInterval);

                        // The stored threshold, window size and interval come from the
                        // configuration that detected the crossing, not from the matched
                        // configuration val.
                        DLPointEvent dLPointEvent = new DLPointEvent(et.GetName(), p,
                            dlEventType.ConfidenceThreshold,
                            latestSmoothed,
                            dlEventType.SmoothingWindowSize, dlEventType.SpatialFrameInterval);

                        // SnapToAfterCreation picks the relocation base; any value not listed,
                        // including unset ones, falls back to the DTM.
                        switch (et.SnapToAfterCreation)
                        {
                            case ButtonTagData.SnapToEnum.TopOfPipe:
                                dLPointEvent.RecalcPosition(
                                    EventRelocation.BasedOn.Pipe,
                                    new EventRelocation.PropertyType?(),
                                    null,
                                    true);
                                break;
                            case ButtonTagData.SnapToEnum.Track:
                                dLPointEvent.RecalcPosition(
                                    EventRelocation.BasedOn.Track,
                                    new EventRelocation.PropertyType?(),
                                    null,
                                    true);
                                break;
                            case ButtonTagData.SnapToEnum.Runline:
                                dLPointEvent.RecalcPosition(
                                    EventRelocation.BasedOn.Runline,
                                    new EventRelocation.PropertyType?(),
                                    null,
                                    true);
                                break;
                            case ButtonTagData.SnapToEnum.DigitizedLine:
                                dLPointEvent.RecalcPosition(
                                    EventRelocation.BasedOn.DigitizedLine,
                                    new EventRelocation.PropertyType?(),
                                    null,
                                    true);
                                break;
                            default:
                                dLPointEvent.RecalcPosition(
                                    EventRelocation.BasedOn.DTM,
                                    new EventRelocation.PropertyType?(),
                                    null,
                                    true);
                                break;
                        }

                        // One event is added per matching configuration, so two configurations
                        // matching the same type and edge create two events.
                        et.AddChildNoLog(dLPointEvent);
                    }
                }
            }));
        }
    }
}
