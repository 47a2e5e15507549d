/*
 * Draws a timeline of states and events for each strip over a time window whose width comes from a
 * table of zoom levels. A background thread checks every 100 ms and, while the window contains the
 * current time, pulls data from the selected host through the Host interface into
 * recordedSensorDataFromSensors. onPaint hands a copy of that list to the painter. The buttons pan
 * or zoom the window, and moving it away from the current time stops the timed polling and starts
 * a one-off fetch. sensorData keeps the records and threshold palettes for each strip, and
 * colorlist picks a colour from the highest threshold that a value reaches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;

namespace NaviModel.Touchpad {

	class SensorAvailabilityWidget : FixedSizeWidget {

		/// <summary>
		/// The object chosen in the "Host" reference is cast to this interface at each call. The
		/// numCells arguments give the number of equal cells the requested interval is split into.
		/// </summary>
		public interface Host {
			void getStripHeaders(StripInfoList k);
			List<StripState> getStates(string stripname, DateTime startTime, DateTime endTime, int numCells);
			List<StripEvent> getEvents(string stripname, DateTime startTime, DateTime endTime, int numCells);
			string GetSummary(string stripname, DateTime startTime, DateTime endTime);
			List<ThresholdSettings> getPaletteForStates(string stripname);
			List<ThresholdSettings> getPaletteForEvents(string stripname);
			double getCurrentState(string dataset);
		}

		readonly List<sensorData> recordedSensorDataForDraw = new List<sensorData>();
		/// <summary>
		/// refreshSensorData either rebuilds this list or merges into it, while holding a lock on
		/// the list itself. onPaint only hands a copy of it to the painter.
		/// </summary>
		readonly List<sensorData> recordedSensorDataFromSensors = new List<sensorData>();
		/// <summary>
		/// DateTime.MinValue forces two things: the poller refreshes at once, and refreshSensorData
		/// takes its full-reload branch, because MinValue is never after tRange.t0.
		/// </summary>
		DateTime lastSensorDataUpdate = DateTime.MinValue;
		/// <summary>
		/// True while the window follows the current time. Only in that state does UpdateTimeRange
		/// recompute tRange and does the poller fetch data.
		/// </summary>
		bool isCurrentTimeVisible = true;
		/// <summary>
		/// Indexes zoomLevels. The default of 3 selects the 30-minute entry.
		/// </summary>
		int _zoomLevel = 3;
		List<zoomlevel> zoomLevels = new List<zoomlevel>();
		PaintArgs pa;
		TimeRange tRange;
		NMReference<ENMSelectable> host = new NMReference<ENMSelectable>();
		public bool use12Hour = false;
		private SensorAvilabilityPainter painter = new SensorAvilabilityPainter();
		/// <summary>
		/// Refresh rate in seconds
		/// </summary>
		public int refreshRate = 60;
		protected Thread refreshThread;

		public SensorAvailabilityWidget() {
			initzoomlevels();
			PrepareWidget();
		}

		/// <summary>
		/// Each entry gives, in order: window width, snap step, cell count, minor and major tick
		/// spacing, label spacing, and the major and minor time formats. Every entry uses 60 cells.
		/// </summary>
		void initzoomlevels() {
			int s = 60/60; // one second


			zoomLevels = new List<zoomlevel>{
			 // W			snap			kk			min			maj			label			maj			min
			// => 1 min
			new zoomlevel(60 * s, 5 * s, 60, 5 * s, 15 * s, 60 * s, "HH:mm", "ss"),

			// => 2 min
			new zoomlevel(120 * s, 5 * s, 60, 5 * s, 60 * s, 60 * s, "HH:mm", "ss"),

			// => 10 min
			new zoomlevel(600 * s, 120 * s, 60, 60 * s, 300 * s, 300 * s, "HH:mm", "mm"),

			// => 30 min
			new zoomlevel(1800 * s, 300 * s, 60, 3600 / 60 * s, 5 * 60 * s, 15 * 60 * s, "HH:mm", "mm"),

			// => 1h
			new zoomlevel(3600 * s, 300 * s, 60, 300 * s, 15 * 60 * s, 30 * 60 * s, "HH:mm", "mm"),

			// => 2h
			new zoomlevel(2 * 3600 * s, 900 * s, 60, 300 * s, 15 * 60 * s, 3600 * s, "HH:mm", "mm"),

			// => 6h
			new zoomlevel(6 * 3600 * s, 3600 * s, 60, 10 * 60 * s, 30 * 60 * s, 2 * 3600 * s, "HH:mm", "HH:mm"),

			// => 12h
			new zoomlevel(12 * 3600 * s, 3600 * s, 60, 15 * 60 * s, 3600 * s, 6 * 3600 * s, "HH:mm", "HH:mm"),
			// => 1d
			new zoomlevel(24 * 3600 * s, 3600 * s, 60, 3600 * s, 2 * 3600 * s, 6 * 3600 * s, "HH:mm", "HH:mm"),
			// => 2d
			new zoomlevel(48 * 3600 * s, 3600 * s, 60, 3600 * s, 2 * 3600 * s, 12 * 3600 * s, "HH:mm", "HH:mm"),
			};
		}

		/// <summary>
		/// Ends the polling thread before the base class handles the removal.
		/// </summary>
		public override void OnRemoved(ESelectable.RemoveEvents mode) {
			refreshThread.Abort();
			base.OnRemoved(mode);
		}

		/// <summary>
		/// Ids 1 and 2 step the zoom through the clamping property, and ids 3 and 4 pan by half the
		/// window. Only id 4 returns early, so every other id also runs the hit test below.
		/// </summary>
		public override void onLeftMouseDown(TouchMouseArgs e) {
			if (e.id == 1) {//b_zoom_out
				zoomLevel--;
			} else if (e.id == 2) { //b_zoom_in
				zoomLevel++;
			}
			if (e.id == 3) { //b_move_left
				// Half the window width in minutes. For example, a 30-minute window moves back by
				// 15 minutes.
				ShiftTimeRange(-1.0 * (tRange.ToTimeSpan().TotalMinutes / 2.0));

			}
			if (e.id == 4) { //b_move_right
				ShiftTimeRange(tRange.ToTimeSpan().TotalMinutes / 2.0);
				return;
			}
			var cursor = new Point(e.X, e.Y);
			foreach (var k in recordedSensorDataForDraw) {
				if (k.dataRectangle.Contains(cursor.X, cursor.Y)) {
					double subPx = 0;
					// subPx is the fraction of the rectangle's width to the left of the cursor. In
					// a 30-minute window, a click at 25% gives clickTime = t0 + 7.5 minutes.
					subPx = (e.X - k.dataRectangle.Left) / (double)k.dataRectangle.Width;
					long time0 = ((DateTimeOffset)tRange.t0).ToUnixTimeMilliseconds();
					long time1 = ((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds() - time0;
					long clickTime = time0 + (long)(subPx * time1);
					long ss = ((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds();
					// ll is the cell length in milliseconds, the span divided by kk. For example,
					// 1,800,000 / 60 = 30,000 ms. The loop stops at the cell whose interior
					// strictly contains clickTime, so a click exactly on a boundary matches no
					// cell and the loop runs past t1.
					long ll = (((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds() - ((DateTimeOffset)tRange.t0).ToUnixTimeMilliseconds()) / zoomLevels[zoomLevel].kk;
					long t0;
					for (t0 = ((DateTimeOffset)tRange.t0).ToUnixTimeMilliseconds(); t0 < ((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds(); t0 += ll) {
						ss = t0 + ll;
						if (clickTime > t0 && clickTime < ss)
							break;
					}

					DateTime startTime = DateTimeOffset.FromUnixTimeMilliseconds(t0).LocalDateTime;
					DateTime endTime = DateTimeOffset.FromUnixTimeMilliseconds(ss).LocalDateTime;
					// Asks the host for a text summary of the cell under the cursor and shows it
					// next to the interval bounds.
					string summary = (host.Target as Host).GetSummary(k.name, startTime, endTime);
					EMessageBox.Show(k.name + Environment.NewLine + Environment.NewLine
						+ $"Interval: {startTime} -> {endTime}" + Environment.NewLine + summary);
				}
			}
		}

		/// <summary>
		/// The setter clamps the new index to the table range and resets the update stamp so the
		/// next fetch is a full reload. When the window is detached from the current time, it is
		/// resized around its centre. For example, going from 30 min to 1 h moves t0 back and t1
		/// forward by 900 s each. If the current time then falls inside the window, the window
		/// reattaches; otherwise data is fetched at once.
		/// </summary>
		int zoomLevel {
			get { return _zoomLevel; }
			set {
				DateTime now = getnow();
				var oldLevel = _zoomLevel;
				_zoomLevel = value.limit(0, zoomLevels.Count - 1);

				lastSensorDataUpdate = DateTime.MinValue;
				recordedSensorDataForDraw.Clear();

				if (!isCurrentTimeVisible) {
					if (oldLevel < _zoomLevel) {
						var shift = (zoomLevels[_zoomLevel].w_sec - zoomLevels[oldLevel].w_sec) / 2;
						tRange.t0 = tRange.t0.AddSeconds(-shift);
						tRange.t1 = tRange.t1.AddSeconds(shift);
					} else {
						var shift = (zoomLevels[oldLevel].w_sec - zoomLevels[_zoomLevel].w_sec) / 2;
						tRange.t0 = tRange.t0.AddSeconds(shift);
						tRange.t1 = tRange.t1.AddSeconds(-shift);

					}
					if (tRange.t0 <= now && now <= tRange.t1) {
						isCurrentTimeVisible = true;
					} else {
						isCurrentTimeVisible = false;
						lastSensorDataUpdate = DateTime.MinValue;
						refreshSensorData();
					}
				}

				UpdateTimeRange();

				Console.WriteLine(zoomLevels[_zoomLevel].w_sec.ToString() + " min");
			}
		}

		/// <summary>
		/// A window panned forward onto the current time is reattached here, and this loop never
		/// detaches one. A fetch happens once refreshRate seconds have passed since the last one,
		/// and the stamp written afterwards is what the incremental branch of refreshSensorData
		/// measures from.
		/// </summary>
		void Thread_refreshData() {
			Thread.CurrentThread.IsBackground = true;
			while (true) {
				DateTime now = getnow();
				if (tRange.t0 <= now && now <= tRange.t1) {
					isCurrentTimeVisible = true;
				}
				if ((lastSensorDataUpdate.AddSeconds(refreshRate) < now && isCurrentTimeVisible) && host.Target != null) {
					refreshSensorData();
					lastSensorDataUpdate = now;

				}
				Thread.Sleep(100);
			}
		}

		private DateTime getnow() {
			return DateTime.Now;
		}
		/// <summary>
		/// Only an attached window is recomputed. Minutes and seconds within the hour are rounded
		/// down to the snap step, and the window ends one snap step after that point, so the
		/// current time stays inside.
		/// </summary>
		void UpdateTimeRange() {
			if (isCurrentTimeVisible) {
				var now = getnow();

				int year = now.Year, month = now.Month, day = now.Day, hour = now.Hour;
				int min = now.Minute, sec = now.Second;
				var w_sec = zoomLevels[_zoomLevel].w_sec;

				//May the gods forgive me for what I've done for snapping time to fixed point in time. Timelines remain there while painting the graphs but in
				//sensor availability they will be updated any time cursor's time gets big. Overwise timelines remain the same. It is fine to call UpdateTimeRange any time
				//timeline getting "unsnapped". /s
				var snapSec = zoomLevels[_zoomLevel].snap_sec;
				// Worked example at 10:17:43 with a 300 s snap: 17*60+43 = 1063, and 1063/300*300
				// = 900, which gives 10:15:00. A 3600 s snap always rounds down to the top of the
				// hour.
				int newMinAndSec = (min * 60 + sec) / snapSec * snapSec;
				min = newMinAndSec / 60;
				sec = newMinAndSec % 60;
				DateTime d = new DateTime(year, month, day, hour, min, sec);


				var t_to_w = w_sec - snapSec;
				var t_from_w = snapSec;

				// Continuing the example with a 1800 s width: t_to_w is 1500, so t0 = 09:50:00 and
				// t1 = 10:20:00.
				var t0 = d.AddSeconds(-t_to_w);
				var t1 = d.AddSeconds(t_from_w);
				tRange = new TimeRange(t0, t1);
			}
		}


		/// <summary>
		/// Both ends move by the same number of minutes. Landing on the current time reattaches the
		/// window and leaves fetching to the poller. Landing elsewhere detaches it and does a full
		/// reload at once.
		/// </summary>
		public void ShiftTimeRange(double minutes) {
			var now = getnow();

			tRange = new TimeRange(
					tRange.t0.AddMinutes(minutes),
					tRange.t1.AddMinutes(minutes)
				);
			if (tRange.t0 <= now && now <= tRange.t1) {
				isCurrentTimeVisible = true;
				return;
			} else {
				isCurrentTimeVisible = false;
				lastSensorDataUpdate = DateTime.MinValue;
				refreshSensorData();
			}

		}

		/// <summary>
		/// The time range is computed before the thread starts, because the thread reads tRange
		/// from its first pass.
		/// </summary>
		void PrepareWidget() {
			UpdateTimeRange();

			refreshThread = new Thread(() => { Thread_refreshData(); }) { Name = "Refresh Thread" };
			refreshThread.Start();
			width_caps = -1;
			height_caps = -1;

		}


		/// <summary>
		/// Once the current time passes t1, an attached window is snapped forward again. For a
		/// detached window, UpdateTimeRange changes nothing.
		/// </summary>
		public override void onPaint(Alvetro.Utils.GraphicsWrapper gw, ERectangle r, PaintArgs pa) {
			base.onPaint(gw, r, pa);
			this.pa = pa;
			var now = getnow();

			if (now > tRange.t1) {
				UpdateTimeRange();
			}

			var zoomlevel = zoomLevels[_zoomLevel];

			painter.onPaint_(gw, r, pa, new List<sensorData>(recordedSensorDataFromSensors), now, tRange, zoomlevel, this, isCurrentTimeVisible);
		}


		/// <summary>
		/// Has two paths. A full reload clears the list and fetches kk cells over the whole window
		/// for each strip, along with its palettes and current state. An incremental update fetches
		/// only from the start of the cell holding the last update to the end of the cell holding
		/// now, and merges the result into the existing entries by name. It returns without doing
		/// anything when no host is selected.
		/// </summary>
		void refreshSensorData() {
			Host hh = host.Target as Host;
			if (hh == null)
				return;
			lock (recordedSensorDataFromSensors) {

			DateTime now = getnow();

			StripInfoList names = new StripInfoList();
			hh.getStripHeaders(names);

			// A change in the number of strips forces the full-reload branch, so the per-strip
			// entries are rebuilt to match.
			if (names.v.Count != recordedSensorDataFromSensors.Count) {
				lastSensorDataUpdate = DateTime.MinValue;
			}

			if (lastSensorDataUpdate > tRange.t0) {
				long lastUpdate = ((DateTimeOffset)lastSensorDataUpdate).ToUnixTimeMilliseconds();
				long ff = ((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds();
				long ll = (((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds() - ((DateTimeOffset)tRange.t0).ToUnixTimeMilliseconds()) / zoomLevels[zoomLevel].kk;
				long ss;
				// Example with 30 s cells and t0 = 09:50: a last update at 10:05:10 gives
				// lastCellStart = 10:05:00. The current time 10:06:20 then gives ff = 10:06:30, so
				// numCells = 90,000 / 30,000 = 3.
				for (ss = ((DateTimeOffset)tRange.t0).ToUnixTimeMilliseconds(); ss <= ((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds(); ss += ll) {
					ff = ss + ll;
					if (lastUpdate >= ss && lastUpdate <= ff)
						break;
				}

				long lastCellStart = ss;
				DateTime lastOldDataUpdate = DateTimeOffset.FromUnixTimeMilliseconds(lastCellStart).LocalDateTime;

				long tNow = ((DateTimeOffset)now).ToUnixTimeMilliseconds();
				for (ss = ((DateTimeOffset)tRange.t0).ToUnixTimeMilliseconds(); ss <= ((DateTimeOffset)tRange.t1).ToUnixTimeMilliseconds(); ss += ll) {
					ff = ss + ll;
					if (tNow >= ss && tNow <= ff)
						break;
				}
				DateTime end = DateTimeOffset.FromUnixTimeMilliseconds(ff).LocalDateTime;

				// Cells from the start of the cell holding the last update to the end of the cell holding now.
				int numCells = (int)((ff - lastCellStart) / ll);

				// InvalidOperationException is swallowed here; First raises it when a strip has no
				// matching entry. Any other exception raises an alert.
				try {
	foreach (var strip in names.v) {
						List<StripState> states = hh.getStates(strip.name, lastOldDataUpdate, end, numCells);
						List<StripEvent> events = hh.getEvents(strip.name, lastOldDataUpdate, end, numCells);
						double currentState = hh.getCurrentState(strip.name);

						// AddSensorData and AddEventData replace records with the same timestamp,
						// so fetching the partly covered last cell again updates it rather than
						// adding a duplicate.
						recordedSensorDataFromSensors.Where(x => x.name == strip.name).First().setCurrentData(currentState);
						foreach (StripState k in states) {
							recordedSensorDataFromSensors.Where(x => x.name == strip.name).First().AddSensorData(k.t, k.val);
						}
						foreach (StripEvent k in events) {
							recordedSensorDataFromSensors.Where(x => x.name == strip.name).First().AddEventData(k.t, k.val);
						}

					}
				} catch (InvalidOperationException) { } catch (Exception ex) { AlertAbout.Error("SA_67365823653", "Error in SensorAvailabilityWidget: " + ex.Message); }
			} else {
				recordedSensorDataFromSensors.Clear();
				// In this path, errors other than InvalidOperationException are only written to
				// the global error log.
				try {
	foreach (var strip in names.v) {
						List<StripState> states = hh.getStates(strip.name, tRange.t0, tRange.t1, zoomLevels[_zoomLevel].kk);
						List<StripEvent> events = hh.getEvents(strip.name, tRange.t0, tRange.t1, zoomLevels[_zoomLevel].kk);

						sensorData SD = new sensorData(strip.name, strip.category);

						foreach (StripState k in states) {
							SD.AddSensorData(k.t, k.val);
						}
						foreach (StripEvent k in events) {
							SD.AddEventData(k.t, k.val);
						}
						SD.paletteStates = hh.getPaletteForStates(strip.name);
						SD.paletteEvents = hh.getPaletteForEvents(strip.name);
						double currentState = hh.getCurrentState(strip.name);

						SD.setCurrentData(currentState);

						recordedSensorDataFromSensors.Add(SD);
					}
				} catch (InvalidOperationException) { } catch (Exception ex) { GlobalSingleton.LogError("Error in SensorAvailabilityWidget: " + ex.Message); }
			}
			}

		}

		/// <summary>
		/// Zoom level and refresh rate are bound by member name, so renaming those members breaks
		/// these grid entries.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc) {
			base.GetDynamicGrid(dgc);

			dgc.addBool("Use 12-hour clock", this, "use12Hour", "Display time in 12 hour interval");
			dgc.addInt("Zoom Level", "zoomLevel", "", 1, "");
			dgc.addReference<ENMSelectable>("Host", host, "", hosts);
			dgc.addInt("Refresh Rate", "refreshRate", "s", 1, "");
		}

		/// <summary>
		/// Offers only selectables that implement Host, which is the type the widget casts
		/// host.Target to.
		/// </summary>
		List<ENMSelectable> hosts() {
			return GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Where(k => k is Host).ToList();
		}

		/// <summary>
		/// After loading, the range is recomputed so that tRange matches the loaded zoom index.
		/// </summary>
		public override void Serialize(ESerializer ser) {
			base.Serialize(ser);
			ser.SerializeInt(ref _zoomLevel, "Zoom", 3);
			ser.SerializeBool(ref use12Hour, "use12Hour", false);
			ser.SerializeReference<ENMSelectable>(host, "Host");
			ser.SerializeInt(ref refreshRate, "RefreshRate", 3);

			if (ser.IsLoading()) {
				UpdateTimeRange();
			}
		}
	}

	class zoomlevel {
		public int w_sec;
		/// <summary>
		/// Number of cells per window. It sets the cell length (span / kk) and the cell count for
		/// full fetches.
		/// </summary>
		public int kk;
		public int snap_sec;
		public int minor_sec;
		public int major_sec;
		public int label_sec;
		public string majorformat;
		public string minorformat;

		public zoomlevel(int w_sec, int snap, int kk, int minor_sec, int major_sec, int label_sec, string majorformat, string minorformat) {
			this.w_sec = w_sec;
			this.snap_sec = snap;
			this.kk = kk;
			this.minor_sec = minor_sec;
			this.major_sec = major_sec;
			this.label_sec = label_sec;
			this.majorformat = majorformat;
			this.minorformat = minorformat;
		}
	}


	/// <summary>
	/// One colour band. colorlist.getColor uses thresColor for values at or above threshold.
	/// </summary>
	public class ThresholdSettings : ESerializable {
		public double threshold = 10;
		public Color thresColor = Color.Red;

		public ThresholdSettings() { }
		public ThresholdSettings(double threshold, Color thresColor) {
			this.threshold = threshold;
			this.thresColor = thresColor;
		}

		public string GetTypeName() {
			return "ThresholdSettings";
		}

		public void Serialize(ESerializer ser) {
			ser.SerializeDouble(ref threshold, "threshold", 1);
		}

		public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) {
			//Not used.
		}

		public void ExposeGui(Handler h) {
			h.Double("Threshold value: ", ref threshold, "", 1);
			h.Color("Threshold colour: ", ref thresColor);
		}
	}


	/// <summary>
	/// Holds one strip's timestamped state and event records, its two threshold palettes, its
	/// latest value, and the rectangle it was drawn into.
	/// </summary>
	class sensorData : ESerializable, IObjectFactory, AutoForm.Host {

		string _name = "";
		string _category = "";

		public string name {
			get {
				return _name;
			}
		}

		public string category {
			get {
				return _category;
			}
		}

		double currentState;

		/// <summary>
		/// Setting this grows the palette with default ThresholdSettings or trims it from the end.
		/// For example, 3 → 1 removes the last two. Values that are equal to the current count, or
		/// negative, are ignored.
		/// </summary>
		int numberOfDataThresholds {
			get {
				return paletteStates.Count;
			}
			set {
				if (value == paletteStates.Count || value <= -1)
					return;
				if (value > paletteStates.Count) {
					while (paletteStates.Count < value) {
						paletteStates.Add(new ThresholdSettings());
					}
					return;
				}
				while (paletteStates.Count > value) {
					paletteStates.RemoveAt(paletteStates.Count - 1);
				}
			}
		}

		/// <summary>
		/// Same resizing rules as numberOfDataThresholds, applied to the event palette.
		/// </summary>
		int numberOfEventThresholds {
			get {
				return paletteEvents.Count;
			}
			set {
				if (value == paletteEvents.Count || value <= -1)
					return;
				if (value > paletteEvents.Count) {
					while (paletteEvents.Count < value) {
						paletteEvents.Add(new ThresholdSettings());
					}
					return;
				}
				while (paletteEvents.Count > value) {
					paletteEvents.RemoveAt(paletteEvents.Count - 1);
				}
			}
		}

		/// <summary>
		/// SynchronizedCollection locks each single call, so the polling thread can add records
		/// while the painter reads them.
		/// </summary>
		SynchronizedCollection<Record> _states = new SynchronizedCollection<Record>();
		SynchronizedCollection<Record> _events = new SynchronizedCollection<Record>();

		public SynchronizedCollection<Record> states {
			get {
				return _states;
			}
		}

		public SynchronizedCollection<Record> events {
			get {
				return _events;
			}
		}

		public ERectangle dataRectangle = new ERectangle();

		public List<ThresholdSettings> paletteStates = new List<ThresholdSettings>();
		public List<ThresholdSettings> paletteEvents = new List<ThresholdSettings>();

		public class Record : ESerializable, IObjectFactory {
			public DateTime t;
			public double value;

			public Record() { }


			public Record(DateTime t, double value) {
				this.t = t;
				this.value = value;
			}

			public void Serialize(ESerializer ser) {
				ser.SerializeDateTime(ref t, "dateTime");
				ser.SerializeDouble(ref value, "sensorData");
			}

			public string GetTypeName() {
				return "TimeAndDataForSensorData";
			}

			public static string s_GetTypeName() {
				return "TimeAndDataForSensorData";
			}

			public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) {
				//Not used.
			}

			public ESerializable CreateSerializable(string sTypeName, string guid = null) {
				if (sTypeName == s_GetTypeName()) {
					return new Record();
				}

				return null;
			}
		}

		public sensorData() {
			OnPrepare("");
		}

		public sensorData(string name, string category = "") {
			OnPrepare(name, category);
		}

		/// <summary>
		/// The same ThresholdSettings instance goes into both palettes, so editing it changes both
		/// until one palette is resized or replaced. currentState starts at -999, which against the
		/// default threshold of 10 comes out Gray.
		/// </summary>
		void OnPrepare(string name, string category = "") {
			_name = name;
			_category = category;
			ThresholdSettings t = new ThresholdSettings();
			paletteStates.Add(t);
			paletteEvents.Add(t);

			currentState = -999;
		}

		public void setCurrentData(double data) {
			currentState = data;
		}

		/// <summary>
		/// Any existing record with the same timestamp is removed first, keeping one record per
		/// time.
		/// </summary>
		public void AddSensorData(DateTime time, double data) {
			var record = new Record(time, data);
			var oOldData = _states.FirstOrDefault(x => x.t.Equals(time));
			if (oOldData != null) {
				_states.Remove(oOldData);
			}
			_states.Add(record);
		}

		public void AddEventData(DateTime time, double data) {
			var record = new Record(time, data);
			var oOldData = _events.FirstOrDefault(x => x.t.Equals(time));
			if (oOldData != null) {
				_events.Remove(oOldData);
			}
			_events.Add(record);
		}

		/// <summary>
		/// Colours the latest value with the state palette.
		/// </summary>
		public Color getCurrentStateColor() {
			return colorlist.getColor(currentState, paletteStates);
		}

		public string GetTypeName() {
			return "sensorData";
		}

		/// <summary>
		/// Records are not saved; only the name, category and both palettes are.
		/// </summary>
		public void Serialize(ESerializer ser) {

			ser.SerializeString(ref _name, "_unitName", "");
			ser.SerializeString(ref _category, "_unitOwner", "");
			ser.SerializeList(ref paletteStates, "DataThresholdList");
			ser.SerializeList(ref paletteEvents, "EventThresholdList");
		}

		public void SerializeList(string sListName,
			List<ESerializable> v, bool bSaving) {
			//Not used.
		}

		public static string s_GetTypeName() {

			return "sensorData";
		}

		/// <summary>
		/// Factory used during deserialization. It returns null for any type name other than this
		/// class's own.
		/// </summary>
		public ESerializable CreateSerializable(string sTypeName, string guid = null) {
			if (sTypeName == s_GetTypeName()) {
				return new sensorData();
			}

			return null;
		}

		/// <summary>
		/// Opens an AutoForm bound to this object, whose ExposeGui supplies the fields.
		/// </summary>
		public void SensorSettingParam() {

			AutoForm autofrom = new AutoForm(this, "Sensor settings", 600, false, null, null, 600);
			autofrom.Show(GlobalSingleton.MF, true, null);
		}

		/// <summary>
		/// The count is edited through a temporary and applied through the setter before the loop,
		/// so the sections below match the resized list. Only the state palette is shown.
		/// </summary>
		public void ExposeGui(SelroNor.AutoControl.Handler h) {
			var temp_number_of_dataThresholds = numberOfDataThresholds;

			h.String("Name: ", ref _name, null, true, null, true);
			h.String("Owner: ", ref _category, null, true, null, true);

			h.Int("Number of thresholds", ref temp_number_of_dataThresholds, "", 1, null, true, true);
			numberOfDataThresholds = temp_number_of_dataThresholds;
			int temp_i = 1;
			foreach (var t in paletteStates) {
				h.Section("Threshold nr " + temp_i.ToString(), false);
				t.ExposeGui(h);
				temp_i++;
			}
		}
	}

	public class StripEvent {
		public DateTime t;
		public double val;
		public StripEvent(DateTime t, double val) {
			this.t = t;
			this.val = val;
		}
	}

	public class StripState {
		public DateTime t;
		public double val;
		public StripState(DateTime t, double val) {
			this.t = t;
			this.val = val;
		}
	}

	/// <summary>
	/// Filled by Host.getStripHeaders. Each entry becomes one sensorData on a full reload.
	/// </summary>
	public class StripInfoList {
		public class entry {
			public string name;
			public string category;
			public entry(string name, string category) {
				this.name = name;
				this.category = category;
			}
		}

		public List<entry> v = new List<entry>();

		public void add(string name, string category) {
			v.Add(new entry(name, category));
		}
	}

	/// <summary>
	/// Paleta kolorow
	/// </summary>
	public class colorlist {

		public List<ThresholdSettings> v = new List<ThresholdSettings>();

		public void add(double val, Color c)
		{
			v.Add(new ThresholdSettings(val, c));
		}

		/// <summary>
		/// Scans from the last threshold to the first and returns the first one the value meets.
		/// With ascending thresholds [0 green, 50 yellow, 80 red], 65 gives yellow. A value below
		/// every threshold, or equal to int.MinValue, gives Gray.
		/// </summary>
		public static Color getColor(double val, List<ThresholdSettings> colors)
		{
			if (val == int.MinValue)
				return Color.Gray;
			for (int i = colors.Count - 1; i >= 0; i--) {
				var col = colors[i];
				if (val >= col.threshold) {
					return col.thresColor;
				}
			}
			return Color.Gray;
		}
	}

}
