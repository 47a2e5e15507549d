#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.SystemExtensions;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;
using OpenTK.Graphics.OpenGL;
using StreamWriter = System.IO.StreamWriter;
using Alvetro.Common.BasicStructure;

#endregion

namespace NaviModel
{
	// ReSharper disable once InconsistentNaming
	public class LivePointCloud : ENMSelectable, CaltaTec.IPaletteHost
	{
		/// <summary>
		/// Colouring modes for the cloud.
		/// </summary>
		public enum ColorMade
		{
			None,
			Intensity
		}

		/// <summary>
		///     The 3D points which will be used when drawing
		/// </summary>
		private float[] _points = new float[300000];

		/// <summary>
		///     Guards the point and intensity arrays and the counters. It is its own object because
		///     a resize replaces the arrays.
		/// </summary>
		private readonly object _pointsLock = new object();

		/// <summary>
		///     The intensities of the points, stored at the same point index as the positions in points
		/// </summary>
		private float[] _intensities;

		private float[] _glIntensities;

		/// <summary>
		///     Keeps track of the index of the next point to add in the point array
		/// </summary>
		private int _pCount;

		/// <summary>
		///     Keeps track of whether the data has been filled completely or not
		/// </summary>
		private bool _firstRun = true;

		private double _intensityScaleLeft;
		private double _intensityScaleRight = 1;

		private double _liveDTMExtrapolateWidth;

		private SingleBeamSolidsurfaceMaker _liveDTMSurfaceMaker;

		private NMReference<DBSurvey> _liveDTMReference = new NMReference<DBSurvey>();
		private double _intensityThreshold = -1000;
		private int _pointsToLog = 100000;

		/// <summary>
		///     Contains how big the drawn points will be
		/// </summary>
		private int _pointSize = 5;

		/// <summary>
		///     Remembers the first position recorded on the session, this will serve as the position all the points are drawn
		///     relative to initially
		/// </summary>
		private EVector3D _initialPosition;

		private DateTime _lastTimestamp = DateTime.MinValue;

		/// <summary>
		/// The live data sources feeding this cloud.
		/// </summary>
		private List<LivePointCloudObject>
			_livePointCloudObjects = new List<LivePointCloudObject>();

		/// <summary>
		///     Remembers a copy of the methods performed every time a new position is broadcast. It is necessary to create a copy
		///     in order to make sure that the same method can be removed properly from the event raiser it's attached to.
		/// </summary>
		private readonly Dictionary<LinkedDouble, Delegate> _functionDic =
			new Dictionary<LinkedDouble, Delegate>();

		private class DataRecord
		{
			public DataRecordType Mode;

			public Record<double> Record;

			public DataRecord(DataRecordType mode, Record<double> record)
			{
				Mode = mode;
				Record = record;
			}
		}

		private enum DataRecordType
		{
			Intensity,
			Depth
		}

		public static void CreateLiveDataNode()
		{
			LivePointCloud lpc = new LivePointCloud();
			lpc.Init();
		}
		
		public LivePointCloud()
		{
		}

		public LivePointCloud(LivePointCloudObject lpo)
		{
			InitializeLivePointCloud(new List<LivePointCloudObject> { lpo });
		}

		public void Init()
		{
			CreateSettings sd = new CreateSettings();
			AutoForm af = new AutoForm(sd, "Live Data Visualiser");
			af.Show(GlobalSingleton.MF, onCreate);
		}

		private void onCreate(AutoForm.Host h)
		{
			onUpdate(h);
			GlobalSingleton.DataModel.GetLiveDataManager().AddChild(this, true);
			Select(this);
		}


		private void onUpdate(AutoForm.Host h)
		{
			CreateSettings sd = h as CreateSettings;
			if (sd == null)
			{
				return;
			}
			List<LivePointCloudObject> liveDataObjects = sd.LiveDataSettings;
			InitializeLivePointCloud(liveDataObjects);
		}

		private void InitializeLivePointCloud(List<LivePointCloudObject> liveDataObjects)
		{
			string warningText = "";
			// ToList copies the list so it can be modified while iterating. Every old provider is
			// detached before the new objects start listening.
			foreach (LivePointCloudObject livePointCloudObject in _livePointCloudObjects.ToList())
			{
				_livePointCloudObjects.Remove(livePointCloudObject);
				RemoveProvider(livePointCloudObject);
			}
			foreach (LivePointCloudObject liveDataObject in liveDataObjects)
			{
				_livePointCloudObjects.Add(liveDataObject);
				StartListening(liveDataObject);
			}

			if (warningText != "")
			{
				EMessageBox.ShowWarning(warningText, "Live PointCloud data error");
			}
			Refresh();
			Select(this);
		}

		// Needed because the position  might become available AFTER the live data objects have been set
		private void OnPositionChanged()
		{
			foreach (LivePointCloudObject obj in _livePointCloudObjects)
			{
				RemoveProvider(obj);
			}
			foreach (LivePointCloudObject obj in _livePointCloudObjects)
			{
				if (obj.Position != null)
				{
					StartListening(obj);
				}
			}
		}

		public override void OnRemoved(RemoveEvents mode)
		{
			base.OnRemoved(mode);
			foreach (LivePointCloudObject lpco in _livePointCloudObjects)
			{
				RemoveProvider(lpco);
			}
		}

		/// <summary>
		/// Returns the first linked coordinate, checked in x, y, z order, or null if none is
		/// linked. This one LinkedDouble is the key for listening and for matching objects that
		/// share a source.
		/// </summary>
		private LinkedDouble GetPositionListenDouble(LinkedPosition lp)
		{
			if (lp == null)
			{
				return null;
			}
			lp.getLink(out LinkedDouble x, out LinkedDouble y, out LinkedDouble z);
			if (x.IsLinked)
			{
				return x;
			}
			if (y.IsLinked)
			{
				return y;
			}
			if (z.IsLinked)
			{
				return z;
			}
			return null;
		}

		/// <summary>
		///     Starts listening for new data from the first linked coordinate of the position.
		///     Returns if the position is not linked, or if data for this provider is already being listened for.
		///     If the provider delivers doubles, a double listener is added, otherwise a position listener is added.
		/// </summary>
		/// <param name="livePointCloudObject"></param>
		private void StartListening(LivePointCloudObject livePointCloudObject)
		{
			
			livePointCloudObject.onPositionChanged = OnPositionChanged;
			LinkedPosition position = livePointCloudObject.Position;
			if (position?.isLinked() == false)
			{
				return;
			}

			LinkedDouble provider = GetPositionListenDouble(livePointCloudObject.Position);
			if (provider == null)
			{
				return;
			}
			// Objects that share the same linked coordinate share one listener. The second object
			// is served by the provider filter in OnData.
			if (_functionDic.ContainsKey(provider))
			{
				return;
			}
			// The provider is a distance
			Type type = GlobalSingleton.LiveDataHandler.GetTypeOfData(provider.Provider, provider.Dataname);
			// The position source is listened to as doubles when the handler reports double, or
			// when the type is unknown and the data name contains a dot. Otherwise it is treated
			// as a position stream.
			if (type == typeof(double) || type == null && provider.Dataname.Contains("."))
			{
				Action<double, DateTime> recordedAction = (data, time) => OnData(time, position);
				_functionDic[provider] = recordedAction;
				GlobalSingleton.LiveDataHandler.StartListening(provider.Provider, provider.Dataname, recordedAction);
			}
			// The provider is a position
			else
			{
				Action<EVector3D, DateTime> recordedAction =
					(data, time) => OnData(time, position);
				_functionDic[provider] = recordedAction;

				GlobalSingleton.LiveDataHandler.StartListening(provider.Provider, provider.Dataname, recordedAction);
			}
		}
		/// <summary>
		///     Stops listening to the data of the position. Returns if no position is linked or
		///     there is no function bound to the position provider
		/// </summary>
		/// <param name="livePointCloudObject"></param>
		private void RemoveProvider(LivePointCloudObject livePointCloudObject)
		{
			if (livePointCloudObject == null)
			{
				return;
			}
			LinkedDouble provider = GetPositionListenDouble(livePointCloudObject.Position);
			if (provider == null)
			{
				return;
			}
			if (!_functionDic.ContainsKey(provider))
			{
				return;
			}
			StopListening(provider);
			_functionDic.Remove(provider);
		}

		private void StopListening(LinkedDouble provider)
		{
			try
			{
				Delegate o = _functionDic[provider];
				switch (o)
				{
					case Action<EVector3D, DateTime> action:
						GlobalSingleton.LiveDataHandler.StopListening(provider.Provider, provider.Dataname, action);
						break;
					case Action<double, DateTime> _:
						GlobalSingleton.LiveDataHandler.StopListening(provider.Provider, provider.Dataname,
							(Action<double, DateTime>)o);
						break;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		///     Fills a dynamic grid with properties when selected from the treeview
		/// </summary>
		/// <param name="dgc">Dunamic grid</param>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addClass(palette);
			dgc.addInt("Point size", nameof(_pointSize), "", 1,
				"Size of the logged points");
			// Changing the buffer size clears the cloud. Values of 0 or below fall back to 10000
			// points.
			dynamicEntry entry = dgc.addInt("Point buffer size", nameof(_pointsToLog), "", 1,
				"Number of points being logged, before overriding old points");
			entry.onChanged += () =>
			{
				lock (_pointsLock)
				{
					if (_pointsToLog <= 0)
					{
						_pointsToLog = 10000;
					}
					Array.Resize(ref _points, _pointsToLog * 3);
					if (_intensities != null)
					{
						Array.Resize(ref _intensities, _pointsToLog);
					}
					if (_glIntensities != null)
					{
						Array.Resize(ref _glIntensities, _pointsToLog);
					}
					_pCount = 0;
					_firstRun = true;
				}
			};
			dgc.addCategory("Live Data");
			// Edit LiveData
			dgc.addTextButton("Edit LiveData", () => "Add/Remove/Edit", OnEditLiveData,
				"This stops any current live data sessions to allow for editing, adding and removing of live data");
			foreach (LivePointCloudObject lpco in _livePointCloudObjects)
			{
				dgc.addClass(lpco);
			}

			dgc.addCategory("Threshold");
			dgc.addDouble("Intensity Threshold", nameof(_intensityThreshold), "", 1, 0,
				"Only record a points that are above this intensity threshold");
			dgc.addCategory("Live DTM");
			dgc.addReference("DTM", _liveDTMReference,
				"The DTM the points received should be added to");
			dgc.addDoubleWithXYUnit("Extrapolate width", nameof(_liveDTMExtrapolateWidth), 1,
				"How far to extrapolate the points to each side of the runline.");
		}

		private void OnEditLiveData()
		{
			CreateSettings sd = new CreateSettings(_livePointCloudObjects.ToList());
			AutoForm af = new AutoForm(sd, "Live Data Visualiser");
			af.Show(GlobalSingleton.MF, onUpdate);
			return;
		}
		

		/// <summary>
		///     Appends the position provided to the list of points.
		///     Every time this method is called, the pointer to where to put the point is updated.
		///     Once the pointer exceeds the size of the array, it is re-set to 0, and points are stored from index 0 again
		/// </summary>
		/// <param name="posData_cm">position in cm</param>
		/// <param name="livePointCloudObject">the live data object the point belongs to</param>
		/// <param name="intensity">intensity of the point, if any</param>
		private void AddPoint(EVector3D posData_cm, LivePointCloudObject livePointCloudObject, float? intensity)
		{
			//making sure no points below the threshold intensity will be plotted, if the point has intensity values specified (for multibeams for instance)
			if (intensity != null)
			{
				if (intensity < _intensityThreshold)
				{
					return;
				}
			}

			// _pointsLock guards the buffer, the counters and the intensity arrays, and every resize
			// happens inside it.
			lock (_pointsLock)
			{
				// Ring buffer: once the buffer is full, writing wraps to slot 0 and overwrites the
				// oldest points. _firstRun false then means every slot holds a point. The size is
				// taken from the buffer, because the property grid sets _pointsToLog before the
				// resize takes the lock.
				if (_pCount >= _points.Length / 3)
				{
					_pCount = 0;
					_firstRun = false;
				}
				// Each point takes three consecutive floats (x, y, z), so point n starts at index
				// n * 3.
				int idx = _pCount * 3;
				if (intensity != null)
				{
					if (_intensities == null)
					{
						_intensities = new float[_points.Length / 3];
						_glIntensities = new float[_points.Length / 3];
					}
					_intensities[_pCount] = (float)intensity;
					float intensityWorth = livePointCloudObject.colorMaker.IntensityWorth;
					// Intensities are normalised by the largest intensity seen so far, taken
					// before this point can raise it. For example, with IntensityWorth 50, an
					// intensity of 25 gives 0.5. Points already stored keep their old
					// normalisation when IntensityWorth grows.
					_glIntensities[_pCount] = (float)intensity / intensityWorth;
					// IntensityWorth only ever grows here. It is the upper bound shown in the
					// palette legend.
					if (intensity > intensityWorth)
					{
						livePointCloudObject.colorMaker.IntensityWorth = (float)intensity;
					}
				}
				// Positions are kept in cm relative to the first recorded position, so that float
				// precision is spent on local offsets rather than large absolute coordinates.
				EVector3D posRel = posData_cm - _initialPosition;
				_points[idx] = (float)posRel.x;
				_points[++idx] = (float)posRel.y;
				_points[++idx] = (float)posRel.z;
				_pCount++;
			}
			AddToLiveDTM(posData_cm, intensity);
		}


		private void AddToLiveDTM(EVector3D pos_cm, float? intensity)
		{
			// live DTM
			DBSurvey onlineDTM = _liveDTMReference.Target;
			if (onlineDTM == null)
			{
				return;
			}
			LiveDTMBuilder ldb = onlineDTM.GetLiveDTMBuilder();
			// The DTM works in metres: 12345 cm becomes 123.45 m.
			EVector3D pos_m = pos_cm / 100.0;

			DatabaseRecord dr = new(pos_m.x, pos_m.y, pos_m.z,
				new Alvetro.Common.BasicStructure.AttributesBuffer(1,
					onlineDTM.tree.db.pointDB.GetAttributesInfo(ldb.FileId)));
			ldb.EnqueueNewPoints(new List<DatabaseRecord> { dr },
				DatabaseRecordUtilities.EditPointMethod.Default);
			// Sideways widening only runs for a positive width.
			if (_liveDTMExtrapolateWidth > 0)
			{
				AddToSurfaceMaker(onlineDTM, pos_cm);
			}
		}

		private void AddToSurfaceMaker(DBSurvey onlineDTM, EVector3D pp)
		{
			if (pp == null)
			{
				return;
			}
			if (_liveDTMExtrapolateWidth <= 0)
			{
				return;
			}
			NaviModel.Runline.NMRunline prov = GlobalSingleton.DataModel.GetKpProvider();
			if (prov == null)
			{
				Alvetro.Common.AlertCenter.AlertAbout.Error("6316894684",
					"[Live point cloud extrapolate] No runline to extrapolate from!",
					default);
				return;
			}
			// A cell size change makes the existing surface maker unusable, so it is re-created.
			if (_liveDTMSurfaceMaker == null || DirtyCheck.begin(this, "rt4er").add(onlineDTM.GetCellsize()).isDirty())
			{
				// Re-create the surface maker, if there's a change in area
				_liveDTMSurfaceMaker = new SingleBeamSolidsurfaceMaker(onlineDTM.GetCellsize());
			}
			// The point is projected onto the runline (converted to metres for the KP lookup), and
			// the runline position at that KP is the reference the widening is measured from.
			double kp = prov.PositionToKp(pp / 100);
			prov.kpToPosition(kp, out EVector3D runlineReference);
			_liveDTMSurfaceMaker.width_m = _liveDTMExtrapolateWidth;
			List<EVector3D> newPoints = _liveDTMSurfaceMaker.addpoint(pp, runlineReference);
			if (newPoints != null)
			{
				LiveDTMBuilder ldb = onlineDTM.GetLiveDTMBuilder();
				List<DatabaseRecord> ppRecords = new List<DatabaseRecord>(newPoints.Count);
				Alvetro.Common.BasicStructure.AttributesBuffer attributes =
					new Alvetro.Common.BasicStructure.AttributesBuffer(newPoints.Count,
						onlineDTM.tree.db.pointDB.GetAttributesInfo(ldb.FileId));
				for (int i = 0; i < newPoints.Count; i++)
				{
					EVector3D point = newPoints[i];
					// The surface maker returns points in cm. They are converted to metres, and
					// record i uses slot i of the shared attribute buffer.
					DatabaseRecord dr = new(point.x / 100, point.y / 100, point.z / 100, attributes, i);
					ppRecords.Add(dr);
				}
				ldb.EnqueueNewPoints(ppRecords);
			}
		}

		private void OnData(DateTime timeStamp, LinkedPosition liveDataType)
		{
			// Live positions arrive in metres. The point cloud works in cm.
			EVector3D posData_cm = liveDataType.val * 100;
			LinkedDouble doubleProvider = GetPositionListenDouble(liveDataType);
			// Only objects whose position comes from the same linked coordinate as this event are
			// updated. ToList guards against the list changing during the loop.
			foreach (LivePointCloudObject livePointCloudObject in _livePointCloudObjects.ToList()
				         .Where(x => Equals(GetPositionListenDouble(x.Position), doubleProvider)))
			{
				List<Record<double>> intensityHistory = new List<Record<double>>();
				if (livePointCloudObject?.GetColorProvider() != null)
				{
					// The colour history is read from the previous event's timestamp onwards,
					// before _lastTimestamp is moved to this event.
					intensityHistory = GetHistory(livePointCloudObject.GetColorLink(), _lastTimestamp);
				}
				float? intensity = GetIntensity(livePointCloudObject);
				_initialPosition ??= posData_cm;
				AddPoint(posData_cm, livePointCloudObject, intensity);
				ProcessNewQueue(livePointCloudObject, timeStamp, intensityHistory);
			}
			// _lastTimestamp marks the start of the history window for the next event.
			_lastTimestamp = timeStamp;
			GlobalSingleton.updateAllViews();
		}

		/// <summary>
		/// Adds extra points for colour samples recorded between the previous event and this one,
		/// placing each at the position interpolated for its timestamp. It does nothing on the
		/// first event, when the timestamp is unchanged, or when there is no position history.
		/// </summary>
		private void ProcessNewQueue(LivePointCloudObject livePointCloudObject, DateTime to,
			List<Record<double>> intensityHistory)
		{
			Dictionary<DateTime, DataRecord> records = new Dictionary<DateTime, DataRecord>();
			if (_lastTimestamp == DateTime.MinValue)
			{
				return;
			}
			if (_lastTimestamp == to)
			{
				return;
			}
			List<Record<EVector3D>> pos = GetPositionHistory(livePointCloudObject, _lastTimestamp, to);
			if (pos.Count == 0)
			{
				return;
			}
			//Fill dictionary
			foreach (Record<double> r in intensityHistory)
			{
				if (!records.ContainsKey(r.TimeStamp))
				{
					records.Add(r.TimeStamp, new DataRecord(DataRecordType.Intensity, r));
				}
			}
			//Add all to the Live Data
			foreach (DataRecord rec in records.Values)
			{
				Record<double> record = rec.Record;
				// Samples at or after this event's time are left out, since the current sample was
				// already added by OnData.
				if (record.TimeStamp >= to)
				{
					continue;
				}
				EVector3D? pingData = GetInterpolatedPosition(livePointCloudObject, pos, record.TimeStamp) * 100;
				if (pingData == null)
				{
					return;
				}
				switch (rec.Mode)
				{
					case DataRecordType.Intensity:
						AddPoint((EVector3D)pingData, livePointCloudObject, (float)record.Data);
						break;
				}
			}
		}
		
		private static List<Record<double>> GetHistory(LinkedDouble data, DateTime from)
		{
			return GlobalSingleton.LiveDataHandler.GetHistory<double>(data.Provider, data.Dataname,
				from);
		}

		/// <summary>
		/// Builds a timed position history. Unlinked coordinates are constants. The timestamps come
		/// from whichever coordinate list has the most records, and the other coordinates are
		/// interpolated at those times.
		/// </summary>
		private List<Record<EVector3D>> GetPositionHistory(LivePointCloudObject livePointCloudObject,
			DateTime from, DateTime to)
		{
			LinkedPosition lp = livePointCloudObject.Position;
			if (lp.IsSameLink())
			{
				return GlobalSingleton.LiveDataHandler.GetHistory<EVector3D>(lp.GetPositionProvider,
					lp.GetPositionDataname, from);
			}
			lp.getLink(out LinkedDouble x, out LinkedDouble y, out LinkedDouble z);
			List<Record<double>> xList = x.IsLinked
				? GlobalSingleton.LiveDataHandler.GetHistory<double>(x.Provider, x.Dataname, from)
				: new List<Record<double>> { new Record<double>(DateTime.MinValue, x.val) };
			List<Record<double>> yList = y.IsLinked
				? GlobalSingleton.LiveDataHandler.GetHistory<double>(y.Provider, y.Dataname, from)
				: new List<Record<double>> { new Record<double>(DateTime.MinValue, y.val) };
			List<Record<double>> zList = z.IsLinked
				? GlobalSingleton.LiveDataHandler.GetHistory<double>(z.Provider, z.Dataname, from)
				: new List<Record<double>> { new Record<double>(DateTime.MinValue, z.val) };
			List<Record<double>> biggestList =
				new List<List<Record<double>>> { xList, yList, zList }.MaxBy(list => list.Count);
			IEnumerable<DateTime> times =
				biggestList.Select(record => record.TimeStamp);
			List<Record<EVector3D>> records = new List<Record<EVector3D>>();
			foreach (DateTime time in times)
			{
				// The handler is queried by age in seconds, counted back from now, not by absolute
				// time.
				double xVal = x.IsLinked
					? GlobalSingleton.LiveDataHandler.GetInterpolatedValue<double>(x.Provider,
						x.Dataname, (DateTime.Now - time).TotalSeconds)
					: xList.First().Data;
				double yVal = y.IsLinked
					? GlobalSingleton.LiveDataHandler.GetInterpolatedValue<double>(y.Provider,
						y.Dataname, (DateTime.Now - time).TotalSeconds)
					: yList.First().Data;
				double zVal = z.IsLinked
					? GlobalSingleton.LiveDataHandler.GetInterpolatedValue<double>(z.Provider,
						z.Dataname, (DateTime.Now - time).TotalSeconds)
					: zList.First().Data;
				records.Add(new Record<EVector3D>(time, new EVector3D(xVal, yVal, zVal)));
			}
			return records;
		}

		/// <summary>
		///     Gets the interpolated position at a given time
		/// </summary>
		/// <param name="livePointCloudObject"></param>
		/// <param name="positions"></param>
		/// <param name="time"></param>
		/// <returns>A interpolated position as an EVector3D</returns>
		private static EVector3D GetInterpolatedPosition(LivePointCloudObject livePointCloudObject,
			List<Record<EVector3D>> positions, DateTime time)
		{
			// Timestamps become seconds since the earliest record, and the result is interpolated
			// along the polyline. For example, records at 10:00:00 and 10:00:02 with a sample at
			// 10:00:01 give t = 1, halfway along.
			DateTime minTime = positions.Min(x => x.TimeStamp);
			double t = (time - minTime).TotalSeconds;
			List<EVector3D> points = positions.Select(x => x.Data).ToList();
			List<double> clens = positions.Select(x => (x.TimeStamp - minTime).TotalSeconds).ToList();
			return Geometry.PointAlongLine(points, clens, t);
		}

		private static float? GetIntensity(LivePointCloudObject livePointCloudObject)
		{
			LinkedDouble colorLink = livePointCloudObject?.GetColorLink();
			if (colorLink == null)
			{
				return null;
			}
			else
			{
				return (float)colorLink.val;
			}
		}

		public override void DrawGL(CaltaTec.GLParameters Glp)
		{
			// Points are stored relative to _initialPosition, so shifting by (_initialPosition -
			// camera target) puts them in camera-relative space while the float coordinates stay
			// small.
			base.DrawGL(Glp);
			GL.PushAttrib(AttribMask.TextureBit);
			GL.PushMatrix();
			EVector3D target = Glp.Camera.TargetENZ_cm;
			CaltaTec.eGl.glTranslate(_initialPosition - target);
			if (_pointSize <= 0)
			{
				_pointSize = 1;
			}
			GL.PointSize(_pointSize);

			CaltaTec.PaletteTexture paletteTexture = null;
			if (_glIntensities != null)
			{
				paletteTexture = new CaltaTec.PaletteTexture(palette.getColors());

				paletteTexture.startDrawingFittet(true);
				
				// Make texture coords perfect.
				GL.MatrixMode(MatrixMode.Texture);
				
				// Maps the texture coordinate range [_intensityScaleLeft, _intensityScaleRight]
				// onto [0, 1] of the palette. With the defaults 0 and 1 this is the identity, so
				// the normalised values in _glIntensities index the palette directly.
				float scale = (float)(_intensityScaleRight - _intensityScaleLeft);
				GL.Scale(1 / scale, 1, 1);
				GL.Translate(-_intensityScaleLeft, 0, 0);
				
				GL.MatrixMode(MatrixMode.Modelview);
			}

			DrawPoints();
			paletteTexture?.endDrawingFittet();
			GL.PopMatrix();
			CaltaTec.eGl.PopAttributes();
		}

		private void DrawPoints()
		{
			GL.EnableClientState(ArrayCap.VertexArray);
			GL.VertexPointer(3, VertexPointerType.Float, 0, _points);
			int pointsInBuffer = getNumberOfPointsInBuffer();
			if (_glIntensities == null)
			{
				GL.DrawArrays(PrimitiveType.Points, 0, pointsInBuffer);
			}
			else
			{
				GL.EnableClientState(ArrayCap.TextureCoordArray);
				GL.TexCoordPointer(1, TexCoordPointerType.Float, 0, _glIntensities);
				GL.DrawArrays(PrimitiveType.Points, 0, pointsInBuffer);
				GL.DisableClientState(ArrayCap.TextureCoordArray);
			}
			GL.DisableClientState(ArrayCap.VertexArray);
		}

		/// <summary>
		/// Until the ring has wrapped, only the first _pCount points are valid.
		/// </summary>
		private int getNumberOfPointsInBuffer()
		{
			if (!_firstRun)
			{
				return _pointsToLog;
			}
			return _pCount;
		}

		public override EBoundingBox GetBoundingBox()
		{
			EBoundingBox bb = new EBoundingBox();
			try
			{
				int numberOfPointsInBuffer = getNumberOfPointsInBuffer();
				// The count is capped by the array length so the loop stays inside _points.
				int numberOfPoints = Math.Min(_points.Length, numberOfPointsInBuffer);
				int Index = 0;
				for (int i = 0; i < numberOfPoints; i++)
				{
					double Easting = _points[Index++];
					double Northing = _points[Index++];
					double Z = _points[Index++];
					bb.Add(Easting, Northing, Z);
				}
				if (_initialPosition != null)
				{
					// The box is built in relative coordinates and then moved into absolute ones.
					bb.Move(_initialPosition.x, _initialPosition.y, _initialPosition.z);
				}
			}
			catch (Exception)
			{
			}
			return bb;
		}

		public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
		{
			foreach (EProfile.profileSegment seg in profile.segments)
			{
				EVector3D pos = new EVector3D(seg.globalBegin.x, seg.globalBegin.y, profile.z_center_cm);
				EVector2D dir = seg.globalEnd - seg.globalBegin;
				EPlane planeOfProfile = new EPlane(pos, new EVector3D(dir.hat(), 0));
				// Profile thickness is in metres, and the points are in cm.
				double nearbyThreshold = profile.parent.m_thickness * 100;
				GraphicsWrapper.GraphicsBrush brush = g.CreateBrush(Color.White);
				int count = _firstRun ? _pCount : _pointsToLog;
				EPlane pAlongTheLine = new EPlane(pos, new EVector3D(dir, 0));
				double lineLength = seg.len();
				// Half the marker size. With point size 5, half is 3 and a 6 by 6 square is drawn.
				double half = (_pointSize + 1) / 2.0;
				for (int i = 0; i < count; i++)
				{
					EVector3D r = new EVector3D(_points[i * 3], _points[i * 3 + 1], _points[i * 3 + 2]);
					r = r + _initialPosition;
					double dist = planeOfProfile.DistanceToPoint(r);
					// Keeps only points within the profile thickness on either side of the profile
					// plane.
					if (dist > nearbyThreshold || dist < -nearbyThreshold)
					{
						continue;
					}
					double distAlongLine = pAlongTheLine.DistanceToPoint(r);
					// Keeps only points whose projection falls within this segment.
					if (distAlongLine < 0 || distAlongLine > lineLength)
					{
						continue;
					}
					// Maps the distance along the segment linearly onto the segment's local x
					// range.
					double localX = distAlongLine / lineLength * (seg.localXend - seg.localXbegin) + seg.localXbegin;
					double localY = profile.globalZtoLocalY(r.z);
					g.FillRectangle(brush, localX - half, localY - half, half * 2, half * 2);
				}
			}
			base.drawProfile(g, profile);
		}

		public bool Validate()
		{
			return _livePointCloudObjects != null;
		}

		/// <summary>
		///     Loads the saved state of this Live Data Visualizer
		/// </summary>
		/// <param name="ser">Alvetro.Ser.Serializer</param>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeInt(ref _pointSize, "pointSize");
			ser.SerializeInt(ref _pointsToLog, "pointCount");
			ser.SerializeReference(_liveDTMReference, "liveDTM");
			ser.SerializeDouble(ref _liveDTMExtrapolateWidth, "extrapolateWidth");
			ser.SerializeSerializable(palette, "Palette");
			ser.SerializeList(ref _livePointCloudObjects, "liveDataObject");
			ser.SerializeDouble(ref _intensityThreshold, "IntensityThreshold");
			// After loading, the buffer is resized to the saved size and cleared, using the same
			// fallback of 10000 points.
			if (ser.IsLoading())
			{
				lock (_pointsLock)
				{
					if (_pointsToLog <= 0)
					{
						_pointsToLog = 10000;
					}
					Array.Resize(ref _points, _pointsToLog * 3);
					if (_intensities != null)
					{
						Array.Resize(ref _intensities, _pointsToLog);
					}
					if (_glIntensities != null)
					{
						Array.Resize(ref _glIntensities, _pointsToLog);
					}
					_pCount = 0;
					_firstRun = true;
				}
			}
		}

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			// ReSharper disable once EventExceptionNotDocumented
			items.Add("Build DTM", null, (sender, args) => AddOnlineDTM());
			// ReSharper disable once EventExceptionNotDocumented
			items.Add("Create PointCloud", null, (sender, args) => CreatePointCloud());
		}

		public override int OnContextMenuCommand(int nIndex)
		{
			return base.OnContextMenuCommand(nIndex);
		}

		/// <summary>
		///     Called when a new event happens, currently this method is only concerned with the project loaded event.
		///     When this happens all live data objects start listening for data again.
		/// </summary>
		/// <param name="nEvent">The event type</param>
		/// <param name="o">A object of the type given in the event</param>
		public override void Notify(NotificationType nEvent, object o)
		{
			base.Notify(nEvent, o);
			if (nEvent != NotificationType.OnNewProjectLoaded)
			{
				return;
			}
			foreach (LivePointCloudObject lpo in _livePointCloudObjects)
			{
				StartListening(lpo);
			}
		}

		/// <summary>
		/// The legend runs from 0 to the largest intensity seen by the first object, matching the
		/// normalisation used when points are added.
		/// </summary>
		public CaltaTec.PaletteLegend getPaletteLegend()
		{
			ColorMakerScalar cma = _livePointCloudObjects?.FirstOrDefault()?.colorMaker;
			if (cma == null)
			{
				return null;
			}

			int[] COLORTABLE = palette.getColors();
			string unit = cma.getColorName();
			double valueMin = 0;
			double valueMax = cma.IntensityWorth;
			List<string> labels = Geometry.calcLabels(valueMin, valueMax, COLORTABLE.Length);
			return new CaltaTec.PaletteLegend(GetLabel(), unit,
				COLORTABLE, labels);
		}

		public void AddLivePointCloudObject(LivePointCloudObject lpo)
		{
			_livePointCloudObjects.Add(lpo);
			StartListening(lpo);
			Refresh();
		}

		public LivePointCloudObject GetLivePointCloudObject(ENMSelectable positionProvider)
		{
			return _livePointCloudObjects.FirstOrDefault(x => x.Position.GetPositionProvider == positionProvider);
		}

		public void ClearLiveDataObjects()
		{
			_livePointCloudObjects.Clear();
		}

		private readonly PaletteBridge palette = new PaletteBridge();

		public static string s_GetTypeName()
		{
			return "LivePointCloud";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		private void AddOnlineDTM()
		{
			BaseSurvey onlineDTM = GetDataModel().GetSurvey();
			if (onlineDTM != null)
			{
				// Merging is only offered when the command queue is empty. Otherwise the only
				// choice is a new model or nothing.
				if (GlobalSingleton.CmdManager.queueSize() == 0)
				{
					int result = EMessageBox.Show("Merge into existing model " + onlineDTM.GetLabel() + "?", "Merge",
						"Yes|No, create a new model|Cancel", MessageIcon.Question);
					// Result 2 is Cancel, and 1 is "create a new model".
					if (result == 2)
					{
						return;
					}

					if (result == 1)
					{
						onlineDTM = null;
					}
				}
				else
				{
					if (EMessageBox.Show(
						    "Jobs are still in queue, so merging into existing models is not allowed!\n\nDo you want to create a new model?",
						    "Information",
						    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					{
						return;
					}

					onlineDTM = null;
				}
			}
			if (onlineDTM == null)
			{
				string tempfile = DataModel.GetTempFileName(".tmp");
				using (StreamWriter sw = new StreamWriter(tempfile))
				{
					// Writes every slot of the buffer as space-separated relative coordinates to a
					// temporary file, which is deleted after import.
					lock (_pointsLock)
					{
						for (int i = 0; i < _points.Length; i += 3)
						{
							sw.WriteLine(_points[i].ToString() + @" " +
							             _points[i + 1].ToString() + @" " +
							             _points[i + 2].ToString());
						}
					}
				}

				onlineDTM = DBSurveyFactory.AddNewSurvey(tempfile, null, null);
				File.Delete(tempfile);
				if (onlineDTM == null)
					return;
			}
			_liveDTMReference.Target = onlineDTM as DBSurvey;
			Refresh(this);
		}

		private void CreatePointCloud()
		{
			float[] points;
			float[] intensities = null;
			int numberOfPoints;
			// The buffer is copied under the lock and then cleared, so a point cloud that is
			// created is no longer shown live.
			lock (_pointsLock)
			{
				numberOfPoints = _pointsToLog;
				if (_firstRun)
				{
					numberOfPoints = _pCount;
				}
				points = new float[numberOfPoints * 3];
				Array.Copy(_points, points, numberOfPoints * 3);
				if (_intensities != null)
				{
					intensities = new float[numberOfPoints];
					Array.Copy(_intensities, intensities, numberOfPoints);
				}

				_pCount = 0;
				_firstRun = true;
			}
			List<rgbiPoint> pointsList = new List<rgbiPoint>();
			for (int i = 0; i < numberOfPoints; i++)
			{
				rgbiPoint p = new rgbiPoint();
				// The initial position is added back to restore absolute coordinates.
				p.x = points[i * 3] + _initialPosition.x;
				p.y = points[i * 3 + 1] + _initialPosition.y;
				p.z = points[i * 3 + 2] + _initialPosition.z;
				if (intensities != null)
				{
					p.i = intensities[i];
				}
				pointsList.Add(p);
			}
			MemoryPointCloud.addPointCloud(
				new MemoryPointCloud(pointsList,
					intensities != null ? MemoryPointCloud.PointCloudType.rgbi : MemoryPointCloud.PointCloudType.rgb)
				{
					EModel =
					{
						Name = $"{EModel.Name} - {DateTime.Now}"
					},
					PointSize = _pointSize
				});
		}
		
	}
}
