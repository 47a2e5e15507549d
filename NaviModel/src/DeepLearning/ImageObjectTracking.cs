/*
 * Checks that the project has a deep learning connection, a model with the "tracking" signature, a
 * track, a survey and imagery, then queues a command that tracks an object class through the
 * imagery. The command samples times every 0.5 m along the tracks and matches them to images or
 * video frames. It runs the frames through parallel inference and casts a ray from the camera
 * through each predicted image point onto the survey's depth surface. Hits are collected as points
 * and drawn in batches into a preview line on the UI thread. On success a new digitized line
 * replaces the preview. A static semaphore caps in-flight inference across all runs.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using System.Drawing.Imaging;
using System.Collections.Generic;

using Alvetro.Common.Model;
using SelroNor;
using Alvetro.Utils;

using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.DeepLearning
{
	internal class ImageObjectTracking
	{
		/// <summary>
		/// With the do-while in TrackingPredict, a frame gets at most four inference calls: the
		/// first, plus up to three more while the result is null.
		/// </summary>
		private static readonly int allowedInferenceRetries = 3;
		private static readonly string stdUICaption	= "Track Object in Imagery";
		private static readonly string modelSignature = "tracking";
		private static readonly double spatialFrameInterval = 0.5; // in meters
		/// <summary>
		/// Static, so every tracking run started in the process draws from the same 64 inference
		/// slots.
		/// </summary>
		private static SemaphoreSlim semaphore = new SemaphoreSlim(64);
		/// <summary>
		/// Only used when loading image series, together with the model's input resolution.
		/// </summary>
		private static readonly float resizeIfLargerThanFactor = 2.0f;
		/// <summary>
		/// Live preview batches are pushed to the UI no more often than every 200 ms.
		/// </summary>
		private static readonly TimeSpan live_update_interval = new TimeSpan(0, 0, 0, 0, 200);

		public static void OnTrackObject(ESelectable callerObject=null, string trackingClass="pipeline")
		{
			int dlgBtn = EMessageBox.Show(
					"The '" + stdUICaption + "'-function uses a NaviSuite DeepLearning Server to track '" + trackingClass + "' in either Imaging Series or Video. " +
					"The output will be a Digitalized Line from projection of onto surface of the active Survey. \n\n" +
					"Project must contain at least one Imaging Series or Video, Track, and a Survey. " +
					"Computations requires a connection to a NaviSuite DeepLearning Server running a model suitable for Object Tracking. \n\n" +
					"A video frame or an image will be processed for every 0.5 m along the Track. ",
					stdUICaption,
					"Start in background|Start and follow|Cancel");
			// Button 0 starts in background, 1 starts and follows the preview with the video
			// cursor and camera, and 2 cancels.
			if(dlgBtn > 1)
				return;
			bool live_update_follow = dlgBtn == 1;

			// Confirm there is DLServers
			if(!GlobalSingleton.DataModel.getSelectables<DeepLearningConnection>().Any())
			{
				EMessageBox.ShowWarning("A connection to a NaviSuite Deep Learning server is required for " + stdUICaption + ". " +
					"Connect to a NaviSuite Deep Learning server and try again.", stdUICaption);
				return;
			}

			// Confirm there is model loaded supporting the method
			List<DeepLearningModel> l_modelOptions = DeepLearningModel.GetModelsWithSignature(modelSignature);
			if(!l_modelOptions.Any())
			{
				EMessageBox.ShowWarning("None of the currently connected NaviSuite Deep Learning servers serve a model suitable to " + stdUICaption + ". " +
					"Connect to another NaviSuite Deep Learning server serving other models and try again.", stdUICaption);
				return;
			}

			// Confirm there is track
			List<ETrack> tracks = GlobalSingleton.DataModel.getSelectables<ETrack>();
			if(tracks.Count < 1)
			{
				EMessageBox.ShowWarning("No Track objects in project. Track information is needed to relate recording timestamps with positioning. " +
					"Add a Track to project and try again.", stdUICaption);
				return;
			}

			// Confirm there is survey
			List<DBSurvey> l_survey = GlobalSingleton.DataModel.getSelectables<DBSurvey>();
			if(l_survey.Count == 0)
			{
				EMessageBox.ShowWarning("No Survey surfaces in project to reproject direction of objects in Imagery onto to achieve estimated spatial coordinates. Add a Survey to this project and try again.", stdUICaption);
				return;
			}
			DBSurvey surface;
			// The user is asked for a surface only when there are several surveys.
			if(l_survey.Count == 1)
				surface = l_survey.First();
			else
				surface = GlobalSingleton.DataModel.getSelectableFromUser(stdUICaption + " | Choose surface ", GlobalSingleton.MF, l_survey);
			if(surface == null)
				return;
			TileCache tilecache = new TileCache(surface.tree.db, 32, "depth.map");

			// Source material
			List<ESelectable> l_sources = new List<ESelectable>();
			l_sources.AddRange(GlobalSingleton.DataModel.getSelectables<NaviModel.ProjectTree.VideoManager.VideoType>().Cast<ESelectable>().ToList());
			l_sources.AddRange(GlobalSingleton.DataModel.getSelectables<NaviModel.VideoImaging.ImagingSeries>().Cast<ESelectable>().ToList());
			ESelectable material = null;
			if(l_sources.Count == 0)
			{
				EMessageBox.ShowWarning("No Imaging Series or Video in project to process. Add either to this project and try again.", stdUICaption);
				return;
			}
			// A caller object preselects the imagery only if it is one of the listed sources;
			// otherwise a single source is taken without asking.
			if(callerObject != null && l_sources.Contains(callerObject))
				material = callerObject;
			else
			{
				if(l_sources.Count == 1)
					material = l_sources.First();
				else
					material = GlobalSingleton.DataModel.getSelectableFromUser(stdUICaption + " | Choose imagery to process", GlobalSingleton.MF, l_sources);
			}
			if(material == null)
				return;

			// Deep Learning Model		
			DeepLearningModel dlModel = null;
			// As with the imagery, the caller object is used as the model only when it is one of
			// the models offering the tracking signature.
			if(callerObject != null && l_modelOptions.Contains<ESelectable>(callerObject))
				dlModel = (DeepLearningModel)callerObject;
			else
				dlModel = DeepLearningModel.UserChooseModel(modelSignature);
			if(dlModel == null)
				return;

			// Add command, do work (optionally add to a CommandManager)
			GlobalSingleton.CmdManager.Add(stdUICaption, new simpleCommand(
					(object tl, progressCallback cb) => 
					{
						EDigitizedLine line = new EDigitizedLine(EDigitizedLine.Types.Pipe);
						line.EModel.Name = "[Live preview] Pipeline tracked in " + material.EModel.Name;
						List<EVector3D> points = new List<EVector3D>();
						GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => 
						{
							NaviModel.ProjectTree.LinesManager previewManager = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
							previewManager.AddChild(line);
							previewManager.Refresh();
							line.Select(line);
						} ));
						// The final line copies visibility and diameter from the preview, so
						// changes the user made to the preview during the run carry over.
						if(InnerCommand(dlModel, tilecache, material, tracks, trackingClass, out points, line, cb, live_update_follow))
						{
							GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => 
							{
								// Transit spatial points ouput into visible DigitizedLine
								EDigitizedLine digiline = new EDigitizedLine(EDigitizedLine.Types.Pipe, points)
								{
									m_bVisible = line.m_bVisible,
									m_diameter = line.m_diameter
								};
								digiline.EModel.Name = "Pipeline tracked in " + material.EModel.Name;
								NaviModel.ProjectTree.LinesManager lineManager = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
								lineManager.AddChild(digiline);
								lineManager.RemoveChild(line);

								// Dispose material of preview
								line.Dispose();

								// Refresh of Project Tree
								lineManager.Refresh();

								// Select digitized
								line.Select(digiline);
							} ));
						}
						else
							cb?.Invoke(1.0, stdUICaption + " | Failed to track Pipeline");

						System.Threading.Thread.Sleep(2000);
					}),
					dlModel);
		}

		/// <summary>
		/// Returns true once every prediction has been handled, even if no point hit the surface,
		/// and false when no imagery matches the track or any exception occurs. Only surface hits
		/// go into points, while the live line also receives batched updates.
		/// </summary>
		private static bool InnerCommand(DeepLearningModel dlmodel, TileCache tilecache, ESelectable material, List<ETrack> tracks, string label, out List<EVector3D> points, EDigitizedLine live_line=null, progressCallback cb=null, bool live_update_follow=false)
		{
			// results
			points = new List<EVector3D>();

			// prepare cancellation token
			var cts = new System.Threading.CancellationTokenSource();

			try
			{
				cb?.Invoke(-1.0, stdUICaption + " | Interpolating track");

				// spatial inter-sampling along track
				var times = DlHelper.TimesAlongTrack(tracks, spatialFrameInterval).ToList();

				// match material (i.e. VideoType or ImagingSeries) available times (with a preference for lookup times an exact match is obtained there are non to be had)
				List<DateTime>? materialTimes;
				if(material is NaviModel.VideoImaging.ImagingSeries img_s) 
					materialTimes = img_s.GetNearestTimesofImages(times);
				else if(material is NaviModel.ProjectTree.VideoManager.VideoType vid_s)
					materialTimes = NaviModel.ProjectTree.VideoManager.HasVideoFramesForTimes(vid_s.EModel.Name, times).ToList();
				else
					throw new ArgumentException("Method argument 'material' has to be of CameraSensor type.");
				// With no matching imagery, the error is shown on the UI thread and the command
				// ends without points.
				if(materialTimes == null || !materialTimes.Any())
				{
					GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => 
					{
						EMessageBox.ShowError("The camera has no imagery within the track. Job has been cancelled.", stdUICaption);
					} ));
					return(false);
				}
				// Several sampled track times can resolve to the same nearest image or frame;
				// duplicates would make ToDictionary below throw.
				materialTimes = materialTimes.Distinct().ToList();

				// fast track-position interpolation
				Dictionary<DateTime, TrackRecord> trackrecords = new Dictionary<DateTime, TrackRecord>();
				// The dictionary is built through the UI-thread call and must be complete before
				// the loop reads it. Entries can be null for times outside the track, which the
				// loop checks.
				GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => 
						{
							trackrecords = materialTimes.ToDictionary(t => t, t => ETrack.GetAnyPositionForTime(t, tracks, extrapolate: false));
						}));

				// get images
				IEnumerable<Frame> frames; CameraParameters camera_parameters;
				if(material is NaviModel.VideoImaging.ImagingSeries img_ser)
				{
					cb?.Invoke(-1.0, stdUICaption + " | Loading images");
					frames = DlHelper.FetchImageSeriesFramesForTimes(materialTimes, img_ser, (dlmodel.InputImageResolution[0], dlmodel.InputImageResolution[1]), resizeIfLargerThanFactor);
					camera_parameters = img_ser.cameraParameters;
				}
				else 
				{
					cb?.Invoke(-1.0, stdUICaption + " | Extracting video frames");
					NaviModel.ProjectTree.VideoManager.VideoType vid_ser = (NaviModel.ProjectTree.VideoManager.VideoType)material;
					frames = DlHelper.FetchVideoFramesForTimes(materialTimes, vid_ser.EModel.Name, new Tuple<int, int>(dlmodel.InputImageResolution[0], dlmodel.InputImageResolution[1]));
					camera_parameters = vid_ser.cameraParameters;
				}
				
				// desired spatial sampling along track
				IEnumerable<TrackingPrediction> preds = TrackingPredict(frames, dlmodel, cts.Token);

				TrackRecord trackrecord = new TrackRecord();
				// Kept as a float so n / nom is a fraction; for example 50 of 200 gives 0.25.
				// Frames whose inference returned null are never yielded, so the count can stop
				// short of nom.
				float nom = materialTimes.Count;
				int n = 0;

				System.Collections.Concurrent.ConcurrentQueue<(TrackRecord trackrecord, EVector3D point)> live_add_queue = new System.Collections.Concurrent.ConcurrentQueue<(TrackRecord trackrecord, EVector3D point)>();
				cb?.Invoke(-1.0, stdUICaption + " | Tracking Pipeline");
				DateTime refreshed_end = DateTime.Now;
				foreach(TrackingPrediction pred in preds)
				{
					// perform live refresh within bounds
					if(live_line != null && (refreshed_end < DateTime.Now))
					{
						refreshed_end += live_update_interval;

						// execute live refresh
						if(live_add_queue.Count > 0)
						{
							GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => 
							{
								TrackRecord? live_trackrecord = null;
								EVector3D? point = null;
								// The whole queue is drained in one pass, and the last record
								// dequeued becomes the follow target.
								while(live_add_queue.TryDequeue(out var queued))
								{
									(live_trackrecord, point) = queued;
									if(point != null)
										live_line.Add(point);
								}

								// follow
								if(live_update_follow && live_trackrecord != null)
								{
									if(live_trackrecord.time != default && live_line.IsVisible())
									{
										GlobalSingleton.DataModel?.getVideoCursor()?.SetMySyncDateTime(live_trackrecord.time);
										GlobalSingleton.glp?.Camera?.SetTarget(live_trackrecord);
									}
								}

								// refresh
								GlobalSingleton.updateAllViews();
							} ));
						}
					}

					// Prediction timestamps must equal one of the matched material times; a
					// missing key throws and ends the run with false through the catch.
					TrackRecord trackrecord_matched = trackrecords[pred.Timestamp];
					// pick out center of image for predict majority class (of label in this context)
					EVector2D imagePos = null;
					// Takes the first entry for the label, using its index 1 as X and index 0 as
					// Y, and maps each from 0..1 to -1..1; for example 0.75 becomes 0.5.
					if(trackrecord_matched != null && pred.Tracking.ContainsKey(label) && pred.Tracking[label].Count > 0)
						imagePos = new EVector2D(pred.Tracking[label][0][1] * 2f - 1f, pred.Tracking[label][0][0] * 2f - 1f); // reposition to ([UV]==0) -> ([LocalPosition]) -> (-1,-1)
					
					// view vector
					EVector3D viewDir = null;
					EVector3D viewpos = null; 
					// Both material types compute the ray with the same call on their camera
					// parameters.
					if(trackrecord_matched != null && imagePos != (EVector2D)null)
						if(material is NaviModel.ProjectTree.VideoManager.VideoType)
						{
							(viewpos, viewDir) = camera_parameters.SpatialRayOfImageCoordinates(trackrecord_matched, imagePos);
						}
						else 
						if(material is NaviModel.VideoImaging.ImagingSeries)
						{
							(viewpos, viewDir) = camera_parameters.SpatialRayOfImageCoordinates(trackrecord_matched, imagePos);
						}

					// surface-interceptions
					EVector3D? position = null; 
					// A zero direction is skipped, and only the first intersection the tile cache
					// returns is kept.
					if(viewpos != null && viewDir != null && !(viewDir).isZero())
						position = tilecache?.getRayIntersections(viewpos, viewDir, 1500).FirstOrDefault();

					if(position != null)
					{
						points.Add(position);
					}

					if(live_line != null)
					{
						// Records are queued even without a hit, so following can move to the
						// latest time while the line gains no point.
						live_add_queue.Enqueue((trackrecord_matched, position));	
					}

					// increment progress
					n++;
					cb?.Invoke(n / nom, stdUICaption+" | Tracking Pipeline");
				}

				// success
				return(true);
			}
			catch
			{
				// Cancelling stops the producer in TrackingPredict and ends the consumer loop.
				cts.Cancel();
				return(false);
			}

		}

		/// <summary>
		/// A background producer walks the frames, takes a semaphore slot for each, and starts one
		/// inference task per frame. It queues the tasks in frame order. The consumer below
		/// dequeues them in that same order and blocks on each Result, so predictions come out in
		/// frame order whatever order the tasks finish in. Null results are dropped.
		/// </summary>
		private static IEnumerable<TrackingPrediction> TrackingPredict(IEnumerable<Frame> frames, DeepLearningModel dlm, System.Threading.CancellationToken ct)
		{
			// Run inference in parallel
			System.Collections.Concurrent.ConcurrentQueue<System.Threading.Tasks.Task<TrackingPrediction>> inferenceQueue = new System.Collections.Concurrent.ConcurrentQueue<System.Threading.Tasks.Task<TrackingPrediction>>();
			// Starts at int.MaxValue so the consumer keeps looping until the producer has queued
			// every frame and stored the real count.
			int waitCount = int.MaxValue;
			System.Threading.Tasks.Task.Run(()=>
				{
					int count = 0;
					foreach(var frame in frames)
					{
						if(ct.IsCancellationRequested)
							break;
	
						// throttle to avoids pagefaults, excessive memory usage
						semaphore.Wait(ct); // Wait for a slot to be available
						inferenceQueue.Enqueue(
							System.Threading.Tasks.Task.Run(()=>{
								try
								{
									TrackingPrediction? pred;
									int errc = default;
									do
									{
										pred = dlm.InferTracking(frame, modelSignature);
										// Stops retrying on cancellation or as soon as a
										// prediction is returned.
										if(ct.IsCancellationRequested || pred != null)
											break;
									} while(errc++ < allowedInferenceRetries);
									return pred;
								}
								catch // errors (i.e. timeouts) in this manner (using Tasks) causes operator to break
								{
									// An exception, such as a timeout, yields null, which the
									// consumer skips instead of failing the whole run.
									return null;
								}
								finally
								{
									// The slot is released in finally, so it is freed whether
									// inference succeeds, returns null or throws.
									semaphore.Release();  // Allow the next task to be added
								}
							})
						);
						count++;
					}
					waitCount = count;
				}, ct);

			// Win the race.
			int dequeued = 0;
			// When the queue is momentarily empty, the loop spins without waiting until a task
			// arrives, the count is reached, or the token is cancelled.
			while(!ct.IsCancellationRequested && dequeued < waitCount)
			{
				if(inferenceQueue.TryDequeue(out var task))
				{
					dequeued++;
					var pred = task.Result;
					if(pred != null)
						yield return pred;
				}
			}
		}
	}
}
