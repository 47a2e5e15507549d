/*
 * Turns a stream of live easting/northing values into a look-ahead position and compares a
 * softened seafloor model with the raw DTM at that spot. On every OnTimer call, updateFastPos adds
 * new samples to the ForwardLooking trackers xx and yy and extrapolates them lookAhead_s seconds
 * ahead. At most once a second, and only when no job is pending, the selected SurfaceFactory
 * builds an ISoftSurface from surfaceBridge's DTM and the trackers' direction. That surface is
 * calculated on a worker task and installed through onSurfaceReady. Each tick samples the
 * installed surface, and sendValues publishes the DTM-minus-soft correction at up to
 * sendFrequency_Hz. Nested classes supply the surface algorithms, OpenGL drawing, a bump test
 * survey, the connection dialog and the side panel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Alvetro;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using static Alvetro.AlvetroLock;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using System.Globalization;
using Alvetro.Utils.AlvetroIO;
using SelroNor;
using System.Management;
using System.Linq;
using System.IO;
using Alvetro.Utils.LiveData;

namespace NaviModel
{
	
	/// <summary>
	/// Live-data node owning the trackers, the current soft surface and the publish/log state; the
	/// framework drives it through OnTimer, DrawGL, Serialize and the grid and menu overrides.
	/// </summary>
	public class SFAltimeter : ENMSelectable
	{
		/// <summary>
		/// Returns two names joined by '|'; the instance GetTypeName forwards here, so static and
		/// per-object lookups give the same text.
		/// </summary>
		public static string s_GetTypeName()
		{
			return "SFAltimeter|SFAltimeter2";
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		/// <summary>
		/// Contract shared by the three surface classes: calculate runs on a worker and returns
		/// false when no surface should be used. getSoftSurfaceDepthAt takes positions already
		/// scaled by 100 and, in every implementation shown, leaves int.MinValue in an output it
		/// cannot fill. getSurfacePoints feeds only the point-cloud drawing.
		/// </summary>
		public interface ISoftSurface
		{
			bool calculate();
			void getSoftSurfaceDepthAt(EVector2D p, out double softz, out double dtmz);
			List<EVector3D> getSurfacePoints();
		}

		/// <summary>
		/// Live-data links for the position inputs; while either is unlinked, updateFastPos returns
		/// null and no depths are produced.
		/// </summary>
		LinkedDouble sfx=new LinkedDouble();
		LinkedDouble sfy = new LinkedDouble();
		/// <summary>
		/// Timestamps of the last samples taken from sfx/sfy, so that a value still current on the
		/// next tick is not added to the trackers twice.
		/// </summary>
		private DateTime tx;
		private DateTime ty;
		/// <summary>
		/// Publish rate cap; at 10 Hz sendValues runs at most once per 0.1 s, and the rate is
		/// persisted with 10 as fallback.
		/// </summary>
		private double sendFrequency_Hz = 10;
		/// <summary>
		/// Seconds added to the current time before evaluating the trackers; the grid slider allows
		/// -10 to 10, so negative values evaluate the past.
		/// </summary>
		private double lookAhead_s;
		/// <summary>
		/// Output port for the correction lines; OnTimer notices a change of its string and reopens
		/// logstream_dtm.
		/// </summary>
		private EUri log_dtm = new EUri();
		private AlvetroIO.IOStream logstream_dtm;
		private ForwardLooking xx = new ForwardLooking();
		private ForwardLooking yy = new ForwardLooking();
		/// <summary>
		/// GL point cache for the soft-seafloor cloud; onSurfaceReady clears it whenever the
		/// surface object is replaced.
		/// </summary>
		private GLPlayList pointlist = new GLPlayList();
		/// <summary>
		/// MinValue makes isTimeToUpdateSurface return true on the first check, so the first
		/// surface is requested as soon as a position exists.
		/// </summary>
		private DateTime lastSurfaceUpdate = DateTime.MinValue;
		private DateTime lastSendTime;

		/// <summary>
		/// Predicted position in the linked data's own units; the surfaces and the drawing code
		/// multiply it by 100 before use.
		/// </summary>
		private EVector2D sfpos;
		/// <summary>
		/// Soft and DTM depths at sfpos, reset to NaN every tick and set only when the surface
		/// returns both values.
		/// </summary>
		private double softz_m;
		private double dtmz_m;
		private bool shouldDrawSamplingsPoints;
		private bool shouldDrawFittedLine;
		private bool shouldDrawScanfishPosition;
		private bool shouldDrawSoftSeafloor;
		private bool shouldDrawScanfishTrack;
		private bool shouldDrawAltimeterArrow = true;
		private bool shouldDrawProfile = true;

		/// <summary>
		/// True from the moment shouldUpdateSurface schedules a surface until onSurfaceReady runs,
		/// which blocks a second calculation from being started meanwhile.
		/// </summary>
		bool runningjob;

		/// <summary>
		/// The corridor factory is first in sfacs and becomes the default; Serialize can later
		/// switch currentFactory to another entry of the same array.
		/// </summary>
		public SFAltimeter()
		{
			q = new AltimeterPanel(this);
			EModel.Name = "Vessel-Aided Terrain Follow";
			sfacs = new SurfaceFactory[]
			{
				new CorridorSurfaceFactory(),
				new CarpetSurfaceFactory()
			};
			currentFactory = sfacs[0];
		}
			
		/// <summary>
		/// Menu entry point: a cancelled setup dialog drops the new instance before it joins the
		/// model, so nothing is added or shown.
		/// </summary>
		public static void s_onSFAltimeter(logWindowParams parameters)
		{
			SFAltimeter z = new SFAltimeter();

			if (!z.onAutoSetup())
			{
				return;
			}

			GlobalSingleton.DataModel.GetLiveDataManager(true).AddChild(z);

			z.OpenToolWindows();
			z.Select(z);
		}
		/// <summary>
		/// Surface used for sampling and drawing; it is assigned only in onSurfaceReady and is null
		/// before the first success or after a failed calculation.
		/// </summary>
		ISoftSurface softSeafloor;
		/// <summary>
		/// The overlays are drawn inside a camera-light block with the current attributes pushed;
		/// the point cloud is drawn after both are restored.
		/// </summary>
		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);

			eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
			Glp.CameraLightBeg();
			
			if (shouldDrawSamplingsPoints) Painting.drawSamplingsPoints(Glp, xx, yy);
			if (shouldDrawFittedLine) Painting.drawFittedLine(Glp, xx, yy);
			if (shouldDrawScanfishPosition) Painting.drawScanfishPosition(Glp, sfpos);
			if (shouldDrawAltimeterArrow) Painting.drawAltimeterArrow(Glp, sfpos, softz_m, dtmz_m);
			if (shouldDrawScanfishTrack)	Painting.drawScanfishTrack (Glp, sftrack);
			if (shouldDrawProfile) Painting.drawProfile (Glp, xx, yy, softSeafloor);

			Glp.CameraLightEnd();
			eGl.PopAttributes();


			// softSeafloor may still be null here, so the null-conditional call passes null, and
			// drawSoftSeafloor returns without drawing.
			if (shouldDrawSoftSeafloor) Painting.drawSoftSeafloor(Glp, softSeafloor?.getSurfacePoints(), pointlist);
		}

		public double Dtmz_m
		{
			get
			{
				return dtmz_m;
			}
		}

		/// <summary>
		/// The correction is DTM minus soft; for example, dtmz 25.4 and softz 24.1 give 1.3.
		/// publishmode indexes publishmodes: 0 keeps the value, 1 returns before anything is
		/// published or logged, 2 sends 0 and 3 sends NaN. The values arrive as arguments because
		/// this runs on a worker task started by sendValues.
		/// </summary>
		private void PublishData(double softz, double dtmz)
		{
			double corr = dtmz - softz;
			switch (publishmode)
			{
				case 0:
					break;// do nothing - as before
				case 1:
					return;// not continue - nothing
				case 2:
					corr = 0; // correction = 0
					break;
				case 3:
					corr = double.NaN; // correction = nan
					break;

			}
			
			// All three values go out under the "Altimeter" group; when the position or surface is
			// missing, both depths and therefore the correction are NaN.
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, dtmz, "Dtm z", "Altimeter");
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, softz, "Soft z", "Altimeter");
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, corr, "Correction", "Altimeter");

			// Invariant culture keeps a decimal point in the log line, so 1.3 becomes
			// "$ALTICORR,1.3" whatever the machine's locale is; the write is skipped while no port
			// is open.
			logstream_dtm?.WriteLine("$ALTICORR," + corr.ToString(CultureInfo.InvariantCulture));
		}

		public double Softz_m
		{
			get
			{
				return softz_m;
			}
		}

		/// <summary>
		/// Uses the same formula as PublishData but ignores publishmode; it is NaN whenever either
		/// depth is missing.
		/// </summary>
		public double AltimeterCorrection_m
		{
			get
			{
				return dtmz_m-softz_m;
			}
		}

		/// <summary>
		/// New samples are stored with the local receive time (UtcNow ticks), not the sample
		/// timestamp; the timestamps serve only to spot fresh values. The trackers are then
		/// evaluated at now plus lookAhead_s; with 2 s, a call at 12:00:00 asks for the position at
		/// 12:00:02. Returns null when a link or a sample is missing.
		/// </summary>
		private EVector2D updateFastPos()
		{
			try
			{
				if (!sfx.IsLinked) return null;
				if (!sfy.IsLinked) return null;

				var roughnow = DateTime.UtcNow;
				var cx = GlobalSingleton.LiveDataHandler.Last<double>(sfx.Provider, sfx.Dataname);
				var cy = GlobalSingleton.LiveDataHandler.Last<double>(sfy.Provider, sfy.Dataname);

				if (cx == null) return null;
				if (cy == null) return null;

				// Comparing against tx rather than the value means that a repeated identical
				// reading with a new timestamp is still added.
				if (cx.TimeStamp != tx)
				{
					xx.addPosition(roughnow.Ticks, cx.Data);
					tx = cx.TimeStamp;
				}
				if (cy.TimeStamp != ty)
				{
					yy.addPosition(roughnow.Ticks, cy.Data);
					ty = cy.TimeStamp;
				}

				var nen = roughnow.AddSeconds(lookAhead_s);
				double e = xx.getValueAtTime(nen.Ticks);
				double n = yy.getValueAtTime(nen.Ticks);
				return new EVector2D(e, n);
			}
			catch (NullReferenceException) { };
			return null;
		}
		/// <summary>
		/// Last time saveScanfishPosTrack was allowed to record; isTimeToLog updates it.
		/// </summary>
		DateTime lastsfpostime = DateTime.MinValue;
		/// <summary>
		/// The order matters within a tick: the position is predicted first, because the track, the
		/// surface scheduling and the depth sampling all read sfpos. The depths are reset and
		/// sampled before the throttled publish, which reads them. Always returns false.
		/// </summary>
		public override bool OnTimer(int ticks)
		{
			base.OnTimer(ticks);

			// The DTM bridge is ticked before createSoftSurface might ask it for a surface in this
			// same call.
			surfaceBridge.onTimer();
			var now = DateTime.UtcNow;
			sfpos = updateFastPos();

			saveScanfishPosTrack();

			// shouldUpdateSurface has side effects: when it returns true it has already set
			// runningjob and lastSurfaceUpdate.
			if (shouldUpdateSurface())
			{
				createSoftSurface();
			}
			
			// The stream is rebuilt only when the URI text differs from the one recorded under
			// this key; the old stream is disposed first, so two ports are never held at once.
			if (DirtyCheck.begin(this, "log_dtm").add(log_dtm.ToString()).isDirty())
			{
				logstream_dtm?.Dispose();
				logstream_dtm = AlvetroIO.CreatePort(log_dtm, FileAccess.Write, FileMode.OpenOrCreate);
			}

			// Cleared up front so that a lost position or surface publishes NaN instead of the
			// previous tick's depths.
			softz_m = double.NaN;
			dtmz_m = double.NaN;

			if (valid(sfpos))
			{
				if (softSeafloor != null)
				{
					// The position is scaled by 100 for the surface and the results by 0.01 back,
					// so a returned 2410 becomes 24.10. The value -2147483648 is int.MinValue, the
					// surfaces' "no value" marker, and both depths must be valid before either
					// field is set.
					softSeafloor.getSoftSurfaceDepthAt(sfpos * 100, out double softz, out double dtmz);

					if (softz != -2147483648)
					{
						if (dtmz != -2147483648)
						{
							softz_m = softz * 0.01;
							dtmz_m = dtmz * 0.01;
						}
					}
				}
			}

			// The loop body runs at most once; break ends it either when it is too soon or after
			// one send. At 10 Hz the gap is 0.1 s, so a tick 0.08 s after the last send is
			// skipped. lastSendTime starts at its default, so the first tick sends.
			while (true)
			{
				double didntskipafter = 1.0 / sendFrequency_Hz;
				if ((now - lastSendTime).TotalSeconds <= didntskipafter) break;
				lastSendTime = now;
				sendValues();
				break;
			}
			// The smoothed position is published on every valid tick and is not subject to
			// sendFrequency_Hz.
			if (EVector2D.isValid(sfpos))
			{
				EVector2D p = sfpos;
				GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, p.x, "Smooth Easting", "ScanFish");
				GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, p.y, "Smooth Northing", "ScanFish");
			}



			// All views are refreshed only when sfpos differs from the value recorded under this
			// key, not on every tick.
			if (DirtyCheck.begin(this, "invalidate").add(sfpos).isDirty())
			{
				GlobalSingleton.updateAllViews();
			}
			// The overlay is shown or hidden only when overlayEnabled differs from the recorded
			// value, for example after the panel radio or the grid toggles it.
			if (DirtyCheck.begin(this, "overlay").add(overlayEnabled).isDirty())
			{
				onOverlayChanged();
			}
			return false;
		}

		/// <summary>
		/// Enabling finds or creates a transparent OverlayDashboard on the current view and then
		/// adds or re-shows a NumericWidget bound to this object's "Correction". Disabling only
		/// hides that widget and never removes the dashboard. Without a current view, both branches
		/// do nothing.
		/// </summary>
		private void onOverlayChanged()
		{

			if (overlayEnabled)
			{
				var currentscreen = GetDataModel().getCurrentViewNode();
				if (currentscreen == null) return;
				
					var overlay = currentscreen.getSelectable<OverlayDashboard>();
					if (overlay == null)
					{
						overlay = new OverlayDashboard();
							overlay.opacity_pct = 0;
							currentscreen.AddChild(overlay);
					}
					var nw = getCorrectionWidget(overlay);
					if (nw == null)
					{
						overlay.AddChild(new NumericWidget(this, "Correction", DrawInfo.WidgetHOptions.Center, DrawInfo.WidgetVOptions.Top));
					}
					else
					{
						nw.m_bVisible = true;
					}
				
			}
			else
			{
				var currentscreen = GetDataModel().getCurrentViewNode();
				if (currentscreen == null) return;
				var overlay = currentscreen.getSelectable<OverlayDashboard>();
				if (overlay == null) return;
				var nw = getCorrectionWidget(overlay);
				if (nw == null) return;
				nw.m_bVisible = false;
			}
		}
		
		/// <summary>
		/// The first widget whose live item has this object as provider and "Correction" as data
		/// name; any other widgets on the dashboard are ignored.
		/// </summary>
		NumericWidget getCorrectionWidget(OverlayDashboard db)
		{
			foreach (var q in db.getSelectables<NumericWidget>())
			{
				var l = q.liveItem;
				if (l.Provider == this && l.Dataname == "Correction") return q;
			}
			return null;
		}



		/// <summary>
		/// Starts true; the panel and grid toggle it, and OnTimer reacts to the change.
		/// </summary>
		private bool overlayEnabled = true;
		/// <summary>
		/// Recent predicted positions, unscaled, with at most 30 entries and the oldest first.
		/// </summary>
		List<EVector3D> sftrack = new List<EVector3D>();

		/// <summary>
		/// Records at most once a second and keeps the newest 30 positions, about half a minute of
		/// track. Because isTimeToLog is checked first, a tick with no position still uses up that
		/// second's slot.
		/// </summary>
		public void saveScanfishPosTrack()
		{
			if (!isTimeToLog()) return;

			if (sfpos == null) return;
			sftrack.Add(new EVector3D(sfpos));
			while (sftrack.Count > 30)
			{
				sftrack.RemoveAt(0);
			}
		}

		/// <summary>
		/// Not a pure check: a true result also moves lastsfpostime to now, so two calls in the
		/// same second return true then false.
		/// </summary>
		public bool isTimeToLog()
		{
			var now = DateTime.UtcNow;
			if ((now - lastsfpostime).TotalSeconds < 1) return false;
			lastsfpostime = now;
			return true;
		}


		/// <summary>
		/// "Create bumps model ahead" uses the current trackers and position; BumpBuilder returns
		/// without a result if they cannot give a direction.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			var v = new ContextWrap(this, items);
			v.add("Create bumps model ahead", () =>
				{
					BumpBuilder.onCreateBumps(xx, yy, sfpos);
				});
			v.add("ScanFish connection...", delegate { onAutoSetup(); });
		}

		/// <summary>
		/// A cancelled dialog returns false and leaves the links and port unchanged. On OK, a null
		/// target URI becomes an empty EUri, and both position links are replaced by the dialog's
		/// choices.
		/// </summary>
		private bool onAutoSetup()
		{
			AutoSetup q = new AutoSetup();
			q.init();
			AutoForm f = new AutoForm(q, "ScanFish Connection", 300);
			if (!f.ShowDialog(GlobalSingleton.MF))
			{
				return false;
			}
			if (q.uri == null)
			{
				log_dtm = new EUri();
			}
			else
			{
				log_dtm = q.uri;
			}
			sfx.setLink(q.x);
			sfy.setLink(q.y);
			return true;
		}

		public override void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			base.GetTreeNodeInfo(tni);
		}

		/// <summary>
		/// A single tool window, docked right in auto-hide mode.
		/// </summary>
		public override ViewDefinition[] GetViewDefinitions()
		{
			return new ViewDefinition[1]
			{
				new ViewDefinition(this, "Vessel-Aided Terrain Follow", 0, WeifenLuo.WinFormsUI.Docking.DockState.DockRightAutoHide)
			};
		}

		AltimeterPanel q;

		/// <summary>
		/// The same panel instance is returned for every settings index.
		/// </summary>
		public override AutoForm.Host GetSettings(int settings)
		{
			return q;
		}


		/// <summary>
		/// Supplies the DTM query object passed to the factories; it gets its own grid section and
		/// panel controls.
		/// </summary>
		SurfaceBridge surfaceBridge = new SurfaceBridge();

		/// <summary>
		/// The selectable surface methods; currentFactory always refers to one of these entries
		/// once the constructor has run.
		/// </summary>
		SurfaceFactory[] sfacs;
		SurfaceFactory currentFactory;


		/// <summary>
		/// The direction comes from the trackers' dydx; with no DTM, no position or a NaN
		/// direction, onSurfaceReady(null) runs right away. That drops the old surface and clears
		/// runningjob, so a retry is possible a second later. The factory builds the instance on
		/// the calling thread, and only calculate goes to the worker.
		/// </summary>
		private void createSoftSurface()
		{

			double dx = xx.dydx();
			double dy = yy.dydx();

			// sfpos is read once, so the null check and the factory call use the same position.
			var sfpos_short = sfpos;

			var surface = surfaceBridge.getSurface();

			if (surface == null || sfpos_short == null || double.IsNaN(dx) || double.IsNaN(dy))
			{
				onSurfaceReady(null);
				return;
			}

			var ss = currentFactory.createSurfaceInstance(dx, dy, sfpos_short, surface);

			Task.Run(()=>
			{
				execute(ss);
			});
		}

		/// <summary>
		/// Runs on the worker task. A false result or any exception becomes a null surface, the
		/// elapsed milliseconds go to the console, and the result is handed to onSurfaceReady
		/// through GlobalSingleton.MF_BeginInvoke instead of being called from the worker.
		/// </summary>
		private void execute(ISoftSurface ss)
		{
			int distartt = Environment.TickCount;
			try
			{
				if (!ss.calculate()) ss = null;
			}
			catch (Exception)
			{
				ss = null;
			}
			int dtmrendtt = Environment.TickCount;
			Console.WriteLine("vghnkt " + (dtmrendtt - distartt) + " ms");
			GlobalSingleton.MF_BeginInvoke(() => onSurfaceReady(ss));
		}

		/// <summary>
		/// Clearing pointlist makes the point-cloud draw rebuild from the new surface's points. A
		/// null s removes the surface so that later depths are NaN, and clearing runningjob lets
		/// the next scheduling pass start a job.
		/// </summary>
		private void onSurfaceReady(ISoftSurface s)
		{
			pointlist.clear();
			softSeafloor = s;
			runningjob = false;
		}

		/// <summary>
		/// The grid binds fields by their string names, so renaming a field such as
		/// sendFrequency_Hz or publishmode silently breaks its grid entry. The factory list writes
		/// currentFactory, and "DD" edits publishmode as an index into publishmodes.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Altimeter");
			dgc.addDouble("Publish frequency", "sendFrequency_Hz", "Hz", 1.0);
			dgc.addSlider("Look ahead", "lookAhead_s", "sec", 1, -10, 10);
			dgc.addDoubleLiveDataLinkedWithXYUnit("Easting", this.sfx, 1);
			dgc.addDoubleLiveDataLinkedWithXYUnit("Northing", this.sfy, 1);
			
			dgc.addIOPort("ScanFish IP", ref log_dtm);
			dgc.addCategory("Source DTM");
			dgc.addClass(surfaceBridge);
			dgc.addCategory("Soft Terrain");
			dgc.addList("Surface method", "currentFactory",this.sfacs);
			dgc.addClass(currentFactory);
			dgc.addCategory("View");
			dgc.addBool("Correction", "shouldDrawAltimeterArrow");
			dgc.addBool("Profile", "shouldDrawProfile");
			dgc.addBool("Surface", "shouldDrawSoftSeafloor");
			dgc.addBool("SF Guessed position", "shouldDrawScanfishPosition");
			dgc.addBool("SF positions", "shouldDrawSamplingsPoints");
			dgc.addBool("Fitted line", "shouldDrawFittedLine");
			dgc.addBool("SF track", "shouldDrawScanfishTrack");

			dgc.addBool("Mapview overlay", "overlayEnabled");
			dgc.addList("DD", "publishmode", publishmodes);
		}

		/// <summary>
		/// Index 0 to 3 into publishmodes; PublishData's switch gives each index its meaning.
		/// </summary>
		private int publishmode;

		/// <summary>
		/// Keys and fallback values here decide what older saved models load as. SerializeOptions
		/// restores currentFactory by choosing among the sfacs instances, so the factories must
		/// exist before this runs, as the constructor ensures.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.LinkedDouble(sfx, "SFX");
			ser.LinkedDouble(sfy, "SFY");
			ser.SerializeEUri(ref log_dtm, "LOGDTM");
			ser.SerializeDouble(ref sendFrequency_Hz, "SendFrequency_Hz", 10);
			ser.SerializeDouble(ref lookAhead_s, "LookAhead_sec");
			ser.SerializeBool(ref shouldDrawScanfishPosition, "DrawSFGuessedPosition");
			ser.SerializeBool(ref shouldDrawSamplingsPoints, "DrawSFPositions");
			ser.SerializeBool(ref shouldDrawFittedLine, "DrawFittedLine");
			ser.SerializeBool(ref shouldDrawSoftSeafloor, "DrawSoftSeafloor");
			ser.SerializeBool(ref shouldDrawAltimeterArrow, "DrawAltimeterArrow");
			ser.SerializeBool(ref shouldDrawScanfishTrack, "DrawScanfishTrack");
			ser.SerializeBool(ref shouldDrawProfile, "DrawProfile");
			ser.SerializeBool(ref overlayEnabled, "DrawProfile");
			ser.SerializeOptions("FreespanCalculator", ref currentFactory, sfacs);
		}

		/// <summary>
		/// Rejects null or a NaN coordinate; OnTimer samples the surface only for positions that
		/// pass.
		/// </summary>
		bool valid(EVector2D p)
		{
			if (p == null) return false;
			if(double.IsNaN(p.x)) return false;
			if(double.IsNaN(p.y)) return false;
			return true;
		}
		/*
		 * Publish correction data
		 * 
		 */
		private void sendValues()
		{
			// The depths are read when the task is created, so the worker publishes this tick's
			// values even if the fields change before it runs.
			Task.Run(() => PublishData(softz_m, dtmz_m));
		}

		/// <summary>
		/// Returns true at most once per second, and only with a position and no pending job; a
		/// true result marks the job as started, so the caller must then call createSoftSurface.
		/// </summary>
		private bool shouldUpdateSurface()
		{
			if (sfpos == null) return false;
			if (runningjob) return false;
			DateTime now = DateTime.UtcNow;
			if (isTimeToUpdateSurface(now))
			{
				lastSurfaceUpdate = now;
				runningjob = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Example: a last update at 10.0 s allows the next at 11.0 s or later; a check at 10.9 s
		/// returns false.
		/// </summary>
		private bool isTimeToUpdateSurface(DateTime now)
		{
			if (lastSurfaceUpdate == DateTime.MinValue) return true;
			return ((now - lastSurfaceUpdate).TotalSeconds) >= 1.0;
		}

		/// <summary>
		/// Display labels in index order, matching the cases 0 to 3 in PublishData's switch.
		/// </summary>
		private static string[] publishmodes = new string[]
			{
				"$ALTICORR",
				"Nothing",
				"0",
				"Nan"
			};




		/// <summary>
		/// A surface method: it supplies its grid and panel controls and creates one ISoftSurface
		/// per scheduling from the direction (dx, dy), the position in the same units as sfpos, and
		/// the DTM.
		/// </summary>
		public abstract class SurfaceFactory:DynamicGridOption, AutoForm.Host
		{
			public abstract ISoftSurface createSurfaceInstance(double dx, double dy, EVector2D sfpos, ISurfaceQ ss);
			public abstract void ExposeGui(AutoControl.Handler v);
		}

		/// <summary>
		/// Builds a SlopedSurface along the direction of travel from behind_m before to forward_m
		/// after the position.
		/// </summary>
		class CorridorSurfaceFactory : SurfaceFactory
		{
			double behind_m = 50;
			double forward_m = 50;
			double corridorWidth_m = 5;
			double slope_deg = 15;

			/// <summary>
			/// The direction is passed unnormalized; SlopedSurface normalizes it. The position is
			/// scaled by 100 here.
			/// </summary>
			public override ISoftSurface createSurfaceInstance(double dx, double dy, EVector2D sfpos, ISurfaceQ sur)
			{
				var r = new EVector3D(dx, dy, 0);
				return new SlopedSurface(sur, sfpos * 100.0, r, behind_m, forward_m, corridorWidth_m, slope_deg);
			}

			public override string getOptionName()
			{
				return "Corridor";
			}

			public override void GetDynamicGrid(dynamicGridContent dgc)
			{
				dgc.addDoubleWithXYUnit("Behind", "behind_m");
				dgc.addDoubleWithXYUnit("Forward", "forward_m");
				dgc.addDoubleWithXYUnit("Corridor Width", "corridorWidth_m");
				dgc.addDouble("Slope", "slope_deg", "deg");
			}

			public override void ExposeGui(AutoControl.Handler v)
			{
				v.Double("Width", ref corridorWidth_m, "m").button("-",onminusw).button("+",onplusw);
				v.Double("Slope",ref slope_deg, "deg").button("-", onminuss).button("+", onpluss);
				v.DoubleWithXYUnit("Forward looking", ref forward_m);
				v.DoubleWithXYUnit("Backward looking",ref behind_m);
			}

			/// <summary>
			/// The width buttons step by 1 and clamp to 1..20, so pressing "+" at 20 leaves the
			/// width at 20; the button argument is ignored.
			/// </summary>
			private void onminusw(string obj)
			{
				corridorWidth_m = Geometry.limit<double>(corridorWidth_m-1, 1, 20);
				
			}
			private void onplusw(string obj)
			{
				corridorWidth_m = Geometry.limit<double>(corridorWidth_m + 1, 1, 20);
			}
			/// <summary>
			/// The slope buttons step by 1 degree within 5..45.
			/// </summary>
			private void onminuss(string obj)
			{
				slope_deg = Geometry.limit<double>(slope_deg - 1, 5, 45);

			}
			private void onpluss(string obj)
			{
				slope_deg = Geometry.limit<double>(slope_deg + 1, 5, 45);
			}

			/// <summary>
			/// Fallback values for keys that are missing when a model is loaded.
			/// </summary>
			public override void Serialize(ESerializer ser)
			{
				ser.SerializeDouble(ref behind_m, "behind", 2);
				ser.SerializeDouble(ref forward_m, "forward", 10);
				ser.SerializeDouble(ref corridorWidth_m, "corridorwidth", 2);
				ser.SerializeDouble(ref slope_deg, "slope_deg", 30);
			}
		}


		/// <summary>
		/// Factory for the kernel-based carpet; it is not one of the entries the constructor places
		/// in sfacs.
		/// </summary>
		class CarpetSurfaceFactory_old:SurfaceFactory
		{
			private double slope_deg = 30;

			public override ISoftSurface createSurfaceInstance(double dx, double dy, EVector2D sfpos, ISurfaceQ sur)
			{
				return new CarpetSurface_old(sur, sfpos * 100.0, slope_deg);
			}

			public override void ExposeGui(AutoControl.Handler v)
			{
				v.Double("Slope", ref slope_deg, "deg").button("-", onminus).button("+", onplus);
			}

			void onminus(string s)
			{
				slope_deg = Geometry.limit(slope_deg - 1.0, 5.0, 45.0);
			}
			void onplus(string s)
			{
				slope_deg = Geometry.limit(slope_deg + 1.0, 5.0, 45.0);
			}

			public override string getOptionName()
			{
				return "Carpet";
			}
			public override void GetDynamicGrid(dynamicGridContent dgc)
			{
				dgc.addDouble("Slope", "slope_deg", "deg");
			}
			public override void Serialize(ESerializer ser)
			{
				ser.SerializeDouble(ref slope_deg, "slope_deg", 30.0);
			}
		}

		
		/// <summary>
		/// Samples a disc of radius 100 cells around the position's cell, then processes cells from
		/// lowest z upward. Each cell pushes a cone of rising height outward along radial beams and
		/// lowers any cell above it. Stored z values are only ever lowered, so in each cell the
		/// soft value is at most the DTM value.
		/// </summary>
		class CarpetSurface_old:ISoftSurface
		{
			private ISurfaceQ sur;
			private EVector2D sfpos_cm;
			private List<EVector3D> seafloor_points;
			private QuadMap qmap_soft;
			private QuadMap qmap_dtm;

			public CarpetSurface_old(ISurfaceQ sur, EVector2D sfpos_cm, double slope_deg)
			{
				this.sur = sur;
				this.sfpos_cm = sfpos_cm;
				cellsize_cm = sur.GetCellsize();
				this.slope_deg = slope_deg;
			}

			private double slope_deg = 25;
			public bool calculate()
			{
				int distart = Environment.TickCount;

				// The disc radius in cells; the kernel is built with twice this radius, so a cone
				// can reach across the whole disc.
				int cellradius = 100;

				var beamKernel = calculateBeamKernel(cellradius*2, slope_deg, cellsize_cm);

				int kerneldone = Environment.TickCount;

				List<EVector3D> patchpoints = new List<EVector3D>();
				Geometry.calculateMapCell(sfpos_cm.x, sfpos_cm.y, cellsize_cm, out int celltileX, out int celltileY);
				// Centre of the position's tile, taken as the tile index plus half a cell.
				double centerx = (celltileX + 0.5) * cellsize_cm;
				double centery = (celltileY + 0.5) * cellsize_cm;

				int idx = 0;

				var patchSize = cellradius * 2 + 1;

				

				// A 201 by 201 row-major array (patchSize = 2·100+1); cells outside the disc stay
				// null because idx advances for every (u, v).
				var all = new patchcell[patchSize * patchSize];

				var ww = new List<patchcell>();

				for (int v = -cellradius; v <= cellradius; v++)
				{
					for (int u = -cellradius; u <= cellradius; u++)
					{
						if (u * u + v * v <= cellradius * cellradius)
						{
							double x = centerx + u * cellsize_cm;
							double y = centery + v * cellsize_cm;
							var ep = new EVector3D(x, y, 0);
							patchpoints.Add(ep);
							// Array coordinates are offset by cellradius, so u = -100 maps to
							// column 0, which matches idx in the row-major order Patch.firecone
							// uses.
							var cidx = u + cellradius;
							var cidy = v + cellradius;
							var patchcell = new patchcell(cidx, cidy, ep);
							all[idx] = patchcell;
							ww.Add(patchcell);
						}

						idx++;
					}
				}

				int dtmrendt = Environment.TickCount;
				sur.getDTMZ(patchpoints);

				foreach (var ff in ww)
				{
					// dtmz keeps the sampled DTM value, because firecone later overwrites p.z with
					// the softened height.
					ff.dtmz = ff.p.z;
				}

				seafloor_points = patchpoints;



				var patch = new Patch(all, patchSize, patchSize);
				// Cells are processed in ascending z, and those without DTM (int.MinValue) never
				// act as sources, though firecone can still fill them.
				var fire = ww.OrderBy(k => k.p.z).Where(k=> k.p.z != int.MinValue).ToArray();

				int beginningFire = Environment.TickCount;

				for (int i = 0; i < fire.Length; i++)
				{
					patch.firecone(fire[i], beamKernel);
				}

				int firingdone = Environment.TickCount;

				// The soft and DTM quad maps are filled from the same cells, so the two lookups
				// cover identical areas.
				QuadMap qsoft = new QuadMap();
				QuadMap qdtm = new QuadMap();
				foreach (var cell in fire)
				{
					Geometry.calculateMapCell(cell.p.x, cell.p.y, cellsize_cm, out int celltileX0, out int celltileY0);
					qdtm.setPixel(celltileX0, celltileY0, (int)Math.Round(cell.dtmz));
					qsoft.setPixel(celltileX0, celltileY0, (int)Math.Round(cell.p.z));
				}

				qmap_soft = qsoft;
				qmap_dtm = qdtm;

				int boundarrrr = Environment.TickCount;

				// Console timing of the stages: kernel, grid and DTM fetch, sort, cone spreading
				// and quad-map fill.
				Console.WriteLine("1 = " + (kerneldone-distart));
				Console.WriteLine("2 = " + (dtmrendt - kerneldone));
				Console.WriteLine("3 = " + (beginningFire - dtmrendt));
				Console.WriteLine("4 = " + (firingdone - beginningFire));
				Console.WriteLine("5 = " + (boundarrrr - firingdone));

				return true;
			}

			/// <summary>
			/// Outputs start as int.MinValue and stay so if the maps are missing;
			/// calculateMapCell's double overload gives fractional cell coordinates for
			/// interpolation.
			/// </summary>
			public void getSoftSurfaceDepthAt(EVector2D p, out double softz, out double dtmz)
			{
				softz = int.MinValue;
				dtmz = int.MinValue;
				Geometry.calculateMapCell(p.x, p.y, (double)cellsize_cm, out double csx0, out double csy0);
				if (qmap_soft != null)
				{
					softz = qmap_soft.getInterpolatedPixel(csx0, csy0, false);
				}
				if (qmap_dtm != null)
				{
					dtmz = qmap_dtm.getInterpolatedPixel(csx0, csy0, false);
				}
			}

			public List<EVector3D> getSurfacePoints()
			{
				return seafloor_points;
			}

			/// <summary>
			/// One disc cell: its array coordinates, the live 3D point whose z is softened in
			/// place, and the untouched DTM z.
			/// </summary>
			class patchcell
			{
				public int x;
				public int y;
				public EVector3D p;
				public double dtmz;

				public patchcell(int x,int y, EVector3D p)
				{
					this.x = x;
					this.y = y;
					this.p = p;
				}
			}


			class Patch
			{
				private patchcell[] cells;
				private int w;
				private int h;

				public Patch(patchcell[] cells,int w, int h)
				{
					this.cells = cells;
					this.w = w;
					this.h = h;
				}

				/// <summary>
				/// A source already lowered below its DTM is skipped. Otherwise each beam is walked
				/// outward in order of distance, proposing the source z plus the kernel's rise dy.
				/// The walk stops at the first cell already at or below the proposal; cells with no
				/// value take the proposal.
				/// </summary>
				internal void firecone(patchcell patchcell, List<beam> ff)
				{
					if (patchcell.p.z < patchcell.dtmz) return;

					int x = patchcell.x;
					int y = patchcell.y;

					foreach (var beam in ff)
					{
						foreach (var c in beam.v)
						{
							int xx = x + c.x;
							int yy = y + c.y;

							if (xx < 0 || xx >= w) continue;
							if (yy < 0 || yy >= w) continue;

							var other = cells[xx + yy * w];
							if (other == null) continue;
							var proposed_heigth = patchcell.p.z + c.dy;

							if (other.p.z != int.MinValue)// there is a point already there
							{
								if (!(proposed_heigth < other.p.z)) break;
							}

							other.p.z = proposed_heigth;
						}
					}
				}
			}

			int cellsize_cm;

			/// <summary>
			/// A radial ray of kernel cells, sorted nearest first so firecone can stop early.
			/// </summary>
			class beam
			{
				public List<cell> v = new List<cell>();

				internal void sort()
				{
					v = v.OrderBy(k => k.length).ToList();
				}
			}

			/// <summary>
			/// Kernel offset: cell step (x, y), distance in cells, beam index and the z rise at
			/// that distance.
			/// </summary>
			class cell
			{
				public int x;
				public int y;
				public double length;
				public int beam;
				public double dy;

				public cell(int x, int y, double length, int beam, double dy)
				{
					this.x = x;
					this.y = y;
					this.length = length;
					this.beam = beam;
					this.dy = dy;
				}
			}

			/// <summary>
			/// With r = 200, numBeams = round(2π·200) = 1257. Every offset within r is assigned to
			/// beam floor(1257·heading/360), and its rise is slope_frac times its length in cells;
			/// the cell size is folded into slope_frac.
			/// </summary>
			private List<beam> calculateBeamKernel(int r, double slope_deg, double cellsize_cm)
			{
				var numBeams = (int)Math.Round(r * 2 * Math.PI);

				var slope_frac = cellsize_cm * Geometry.slope_degrees_to_percent(slope_deg);

				List<cell> x = new List<cell>();
				for (int centery = -r; centery <= r; centery++)
				{
					for (int centerx = -r; centerx <= r; centerx++)
					{
						var center = new EVector2D(centerx, centery);
						var length = center.len();
						if (length <= r)
						{
							var dy = slope_frac * length;
							var heading = center.heading_deg();
							var beamnum = (int)Math.Floor(numBeams * heading / 360);
							var c = new cell(centerx, centery, length, beamnum, dy);
							x.Add(c);
						}
					}
				}

				var k = new List<beam>();
				for (int i = 0; i < numBeams; i++)
				{
					k.Add(new beam());
				}

				for (int i = 0; i < x.Count; i++)
				{
					var bn = x[i].beam;
					k[bn].v.Add(x[i]);
				}

				foreach (var v in k)
				{
					v.sort();
				}

				return k;
			}

		}

		/// <summary>
		/// Active carpet factory; the panel's "-" and "+" buttons share qq, which reads the pressed
		/// button's text.
		/// </summary>
		class CarpetSurfaceFactory:SurfaceFactory
		{
			private double slope_deg = 30;

			public override ISoftSurface createSurfaceInstance(double dx, double dy, EVector2D sfpos, ISurfaceQ sur)
			{
				return new CarpetSurface(sur, sfpos * 100.0, slope_deg);
			}

			public override void ExposeGui(AutoControl.Handler v)
			{
				v.Double("Slope", ref slope_deg, "").button("-", qq).button("+", qq);
			}

			void qq(string s)
			{
				// The slope is clamped to 10..45 degrees; any other button text leaves it
				// unchanged.
				if (s == "-") slope_deg = Geometry.limit(slope_deg - 1.0, 10.0, 45.0);
				if (s == "+") slope_deg = Geometry.limit(slope_deg + 1.0, 10.0, 45.0);
			}

			public override void GetDynamicGrid(dynamicGridContent dgc)
			{

			}
			public override void Serialize(ESerializer ser)
			{

			}
			public override string getOptionName()
			{
				return "Carpet";
			}
		}


		/// <summary>
		/// Quad-tree carpet: the soft z of each sampled point is the minimum over all DTM points of
		/// their z plus slope_frac times horizontal distance. Soft values therefore never exceed
		/// the DTM at any point and rise by no more than slope_frac per unit distance.
		/// </summary>
		class CarpetSurface : ISoftSurface
		{
			private ISurfaceQ sur;
			private EVector2D sfpos_cm;
			private double slope_frac;
			List<EVector3D> points;
			private List<EVector3D> softsurface;
			private QuadMap qmap_soft;
			private QuadMap qmap_dtm;
			private int cellsize_cm;

			public CarpetSurface(ISurfaceQ sur, EVector2D sfpos_cm, double slope_deg)
			{
				this.sur = sur;
				this.sfpos_cm = sfpos_cm;
				slope_frac = Geometry.slope_degrees_to_percent(slope_deg);
			}


			public bool calculate()
			{
				cellsize_cm = sur.GetCellsize();
				Geometry.calculateMapCell(sfpos_cm.x, sfpos_cm.y, cellsize_cm, out int tileX, out int tileY);

				double cellcenterE = tileX * cellsize_cm;
				double cellcenterN = tileY * cellsize_cm;

				// 2⁸ = 256 cells wide; the root splits until patches are 2 cells wide, giving
				// 16384 leaves of 4 points, one point per cell.
				double extentm = 2 * 2 * 2 * 2 * 2 * 2 * 2 * 2 * cellsize_cm;

				var p = new patch(cellcenterE, cellcenterN, extentm, cellsize_cm);

				// 4096 is only the starting capacity; the 65536 points make the list grow.
				points = new List<EVector3D>(4096);

				p.collectPoints(points);
				// getDTMZ fills z in place, and init runs afterwards so the leaf minima reflect
				// the sampled depths; calling init earlier would leave every minimum at
				// int.MaxValue.
				sur.getDTMZ(points);
				p.init();

				softsurface = new List<EVector3D>(points.Count);

				foreach (var q in points)
				{
					// Each soft value is worked out on a copy, so points keeps the raw DTM for
					// qmap_dtm, and points without DTM are left out of the soft map.
					EVector3D n = new EVector3D(q);
					if (n.z != int.MinValue)
					{
						p.findshadez(n, slope_frac);
						softsurface.Add(n);
					}
				}

				qmap_dtm = new QuadMap();
				foreach (var q in points)
				{
					Geometry.calculateMapCell(q.x, q.y, cellsize_cm, out int i, out int j);
					qmap_dtm.setPixel(i, j, (int)Math.Round(q.z));
				}

				qmap_soft = new QuadMap();
				foreach (var q in softsurface)
				{
					Geometry.calculateMapCell(q.x, q.y, cellsize_cm, out int i, out int j);
					qmap_soft.setPixel(i, j, (int)Math.Round(q.z));
				}
				return true;
			}
		

		/// <summary>
		/// The zero assignments are overwritten at once; int.MinValue is what callers see when a
		/// map is missing.
		/// </summary>
		public void getSoftSurfaceDepthAt(EVector2D p, out double softz, out double dtmz)
		{
			softz = 0;
			dtmz = 0;
			softz = int.MinValue;
			dtmz = int.MinValue;
			Geometry.calculateMapCell(p.x, p.y, (double)cellsize_cm, out double csx0, out double csy0);
			if (qmap_soft != null)
			{

				softz = qmap_soft.getInterpolatedPixel(csx0, csy0, false);
			}
			if (qmap_dtm != null)
			{
				dtmz = qmap_dtm.getInterpolatedPixel(csx0, csy0, false);
			}
		}


		public List<EVector3D> getSurfacePoints()
		{
			return softsurface;
		}

			/// <summary>
			/// Square node of width w_cm: it either has four children of half width centred at
			/// ±w/4, or, when 2 cells wide or less, four points at ±w/4. From the root the points
			/// land at (tile + k + 0.5) × cellsize for k from -128 to 127.
			/// </summary>
			class patch
			{
				public double w_cm;

				public patch[] kids;

				public EVector3D[] points;
				public double centerx;
				public double centery;
				public double zmin;

				public patch(double centerx, double centery, double w_cm, double cellsize_cm)
				{
					this.centerx = centerx;
					this.centery = centery;
					this.w_cm = w_cm;
					var qs = w_cm / 4;
					var hs = w_cm / 2;

					var llx = centerx - qs;
					var lly = centery - qs;
					var lrx = centerx + qs;
					var lry = centery - qs;

					var lux = centerx - qs;
					var luy = centery + qs;
					var rux = centerx + qs;
					var ruy = centery + qs;

					if (w_cm > cellsize_cm * 2)
					{
						kids = new patch[4];
						kids[0] = new patch(llx, lly, hs, cellsize_cm);
						kids[1] = new patch(lrx, lry, hs, cellsize_cm);
						kids[2] = new patch(lux, luy, hs, cellsize_cm);
						kids[3] = new patch(rux, ruy, hs, cellsize_cm);
					}
					else
					{
						points = new EVector3D[4];
						points[0] = new EVector3D(llx, lly, int.MinValue);
						points[1] = new EVector3D(lrx, lry, int.MinValue);
						points[2] = new EVector3D(lux, luy, int.MinValue);
						points[3] = new EVector3D(rux, ruy, int.MinValue);
					}
				}

				/// <summary>
				/// Computes zmin bottom-up; a leaf with no valid DTM points keeps int.MaxValue, so
				/// findshadez prunes it at once.
				/// </summary>
				public void init()
				{
					if (kids != null)
					{
						foreach (var p in kids)
						{
							p.init();
						}

						zmin = kids.Min(k => k.zmin);
					}
					else
					{
						zmin = int.MaxValue;
						foreach (var p in points)
						{
							if (p.z == int.MinValue) continue;
							if (p.z < zmin) zmin = p.z;
						}
					}
				}

				public void collectPoints(List<EVector3D> v)
				{
					if (kids != null)
					{
						foreach (var p in kids)
						{
							p.collectPoints(v);
						}
					}
					else
					{
						v.AddRange(points);
					}
				}

				/// <summary>
				/// When k.z is already below zmin, nothing in this node can lower it. For inner
				/// nodes, 0.7071·w is the distance from the centre to the farthest point, so dd
				/// minus it is a lower bound on the distance to any point, and zmin + ss·slope a
				/// lower bound on any cone value. The children are visited only if that bound is
				/// below k.z.
				/// </summary>
				internal void findshadez(EVector3D k, double slope_frac)
				{
					if (k.z < zmin) return;
					if (kids != null)
					{
						var qs = w_cm * 0.7071067811865476;
						var dd = k.horizontalDistance(centerx,centery);
						var ss = dd - qs;
						if (zmin + ss * slope_frac < k.z)
						{


							foreach (var q in kids)
							{
								q.findshadez(k, slope_frac);
							}
						}
					}
					else
					{
						// At a leaf, k.z takes the lowest cone height among the four points that
						// have DTM values.
						for (int i = 0; i < 4; i++)
						{
							if (points[i].z == int.MinValue) continue;
							var dd = k.horizontalDistance(points[i]);

							var ff = points[i].z + dd * slope_frac;

							if (ff < k.z) k.z = ff;
						}
					}
				}
			}
		}



		/// <summary>
		/// Samples DTM cells inside a corridor from behind_m before to forward_m after the position
		/// along the travel direction, then limits the along-track slope. Z is negated so that
		/// softenSuface, which only raises points, lowers the stored z, and each soft value ends up
		/// at or below its DTM value.
		/// </summary>
		public class SlopedSurface : ISoftSurface
		{
			private ISurfaceQ sur;

			//in cm
			private EVector3D sfpos;
			private EVector3D r;
			private double behind_m;
			private double forward_m;
			private double corridorWidth_m;
			private int cellsize_cm;
			private QuadMap qmap_soft;
			private QuadMap qmap_dtm;

			private double maxSlope;

			public SlopedSurface(ISurfaceQ sur, EVector2D sfpos,EVector3D r, double behind_m, double forward_m, double corridorWidth_m, double slope_deg)
			{
				this.behind_m = behind_m;
				this.forward_m = forward_m;
				this.corridorWidth_m = corridorWidth_m;
				this.sur = sur;
				this.sfpos = new EVector3D( sfpos);
				this.r = r;
				maxSlope = Geometry.slope_degrees_to_percent(slope_deg);
				cellsize_cm = sur.GetCellsize();
				// A reported cell size of 0 falls back to 100 so the divisions in the tile and
				// lookup code stay finite.
				if (cellsize_cm == 0) cellsize_cm = 100;
			}


			private List<EVector3D> gridpoints;

			/// <summary>
			/// Any exception during the calculation becomes false, which execute turns into a null
			/// surface.
			/// </summary>
			public bool calculate()
			{
				try
				{
					return execute_risky();
				}
				catch (Exception)
				{
					
				}
				return false;
			}

			private bool execute_risky()
			{
				var norm = r.normalize();

				// The metre settings are scaled by 100; with 50 and 50 the ends lie 5000 units
				// before and after the position.
				var front = sfpos + (norm * (forward_m * 100));
				var back = sfpos - (norm * (behind_m * 100));
				var legs = new List<EVector3D>();

				legs.Add(back);
				legs.Add(front);
				var corridor = Geometry.createCorridor(corridorWidth_m * 100, legs, 10);
				this.corridor = corridor;
				var cells = Geometry.getTilesInBoundary(new EPolygon2D(corridor), cellsize_cm);
				List<EVector3D> grid = new List<EVector3D>(cells.Count);
				for (int i = 0; i < cells.Count; i++)
				{
					var x = cells[i][0];
					var y = cells[i][1];
					// Each tile inside the corridor polygon is turned into its cell centre, (index
					// + 0.5) × cellsize.
					var gridpoint = new EVector3D((x+0.5) * cellsize_cm, (y+0.5) * cellsize_cm, 0);
					grid.Add(gridpoint);
				}

				sur.getDTMZ(grid);
				var ggg = grid.Where(k => !(k.z == int.MinValue)).ToList();
				// The raw DTM values are kept in ggg's order before the in-place negation and
				// softening, so index i in the quad-map loop pairs each soft value with its own
				// DTM.
				var beamDepthsDtm = ggg.Select(k => k.z).ToArray();

				foreach(var q in ggg)
				{
					q.z *= -1;
				}
				softenSuface(ggg,back,front,maxSlope);
				foreach (var q in ggg)
				{
					q.z *= -1;
				}

				gridpoints = ggg;
				var qsoft = new QuadMap();
				var qdtm = new QuadMap();
				for (int i = 0; i < ggg.Count; i++)
				{
					var cell = ggg[i];
					Geometry.calculateMapCell(cell.x, cell.y, cellsize_cm, out int cellX0, out int cellY0);
					qdtm.setPixel(cellX0, cellY0, (int)Math.Round(beamDepthsDtm[i]));
					qsoft.setPixel(cellX0, cellY0, (int)(cell.z));
				}

				qmap_soft = qsoft;
				qmap_dtm = qdtm;
				return true;
			}

			/// <summary>
			/// Each point is projected onto the axis from p0 to p1 and sorted by that distance s.
			/// The highest point not yet visited is then taken again and again, and its neighbours
			/// are raised until the drop per unit s is within maxslope. Each pass marks at least
			/// that point visited, so the loop ends after at most one pass per point.
			/// </summary>
			public static void softenSuface(List<EVector3D> fff, EVector3D p0, EVector3D p1,double maxslope)
			{
				var tt = (p1 - p0);
				tt.z = 0;
				tt = tt.normalize();

				var v = new List<softp>(fff.Count);
				foreach (var q in fff)
				{
					var ss = tt.dot(q - p0);
					var nn = new softp(ss, q);
					v.Add(nn);
				}

				v = v.OrderBy(u => u.s).ToList();

				while (true)
				{
					int highestPoint = findHeighestPoint(v);
					if (highestPoint == -1) break;

					fixSlope(v, maxslope, highestPoint);
				}
			}

			private static void fixSlope(List<softp> v,double maxslope, int i)
			{
				v[i].visited = true;
				toTheLeft(v,maxslope, i);
				toTheRight(v, maxslope, i);

				
			}

			/// <summary>
			/// Walks toward smaller s. A point lying more than maxslope per unit below its
			/// neighbour is raised to that limit; with maxslope 0.5, a point 2 units before a peak
			/// at 10 and sitting at 0 becomes 9. The first point within the limit ends the walk.
			/// </summary>
			private static void toTheLeft(List<softp> v, double maxslope, int i)
			{
				while (true)
				{
					i = i - 1;

					if (i < 0)
					{
						break;
					}

					var dx = v[i + 1].s - v[i].s;
					var s = (v[i + 1].z - v[i].z) / dx;

					if (!(s > maxslope)) break;

					v[i].z = v[i + 1].z - dx * maxslope;
					v[i].visited = true;
				}
			}

			/// <summary>
			/// The same rule toward larger s: the walk stops at the first point whose drop from its
			/// predecessor is within maxslope.
			/// </summary>
			private static void toTheRight(List<softp> v, double maxslope, int i)
			{
				while (true)
				{
					i = i + 1;

					if (i >= v.Count)
					{
						break;
					}

					var dx = v[i].s - v[i - 1].s;
					var s = (v[i].z - v[i - 1].z) / dx;

					if (!(s < -maxslope)) break;

					v[i].z = v[i - 1].z - dx * maxslope;
					v[i].visited = true;
				}
			}

			/// <summary>
			/// Returns -1 once every point is visited; ties keep the first index because of the
			/// &lt;= test.
			/// </summary>
			private static int findHeighestPoint(List<softp> v)
			{
				double h = double.MinValue;
				int besti = -1;
				for (int i = 0; i < v.Count; i++)
				{
					if (v[i].visited) continue;
					var c = v[i].p.z;
					if(c <= h) continue;
					h = c;
					besti = i;
				}

				return besti;
			}

			/// <summary>
			/// A point with its along-axis distance s; z reads and writes the wrapped point
			/// directly, so softening changes the list passed to softenSuface.
			/// </summary>
			class softp
			{
				public double s;
				public EVector3D p;
				public bool visited;

				public softp(double s,EVector3D p)
				{
					this.s = s;
					this.p = p;
				}

				public double z
				{
					get
					{
						return p.z;
					}
					set
					{
						p.z = value;
					}
				}
			}


			private List<EVector3D> corridor;

			/// <summary>
			/// Divides by the cell size directly instead of calling calculateMapCell as the carpet
			/// classes do, and interpolates with the flag set to true.
			/// </summary>
			public void getSoftSurfaceDepthAt(EVector2D p, out double softz, out double dtmz)
			{
				softz = int.MinValue;
				dtmz = int.MinValue;
				var c0x = p.x / cellsize_cm;
				var c0y = p.y / cellsize_cm;

				if (qmap_soft != null)
				{
					softz = qmap_soft.getInterpolatedPixel(c0x, c0y, true);
				}
				if (qmap_dtm != null)
				{
					dtmz = qmap_dtm.getInterpolatedPixel(c0x, c0y, true);
				}
			}

			public List<EVector3D> getSurfacePoints()
			{
				return gridpoints;
			}
		}


		/// <summary>
		/// OpenGL drawing helpers; positions arrive unscaled and are multiplied by 100 here, while
		/// depths from a surface are already in its units.
		/// </summary>
		private class Painting
		{
			public static void drawScanfishPosition(GLParameters Glp,EVector2D sfpos)
			{
				eGl.glColor(180, 170, 40);
				
				if (EVector2D.isValid(sfpos))
				{
					Glp.DrawSphereManip(new EVector3D(sfpos * 100), 1);
				}
			}

			/// <summary>
			/// The track is stored unscaled, so each entry is multiplied by 100 at draw time and
			/// invalid entries are skipped.
			/// </summary>
			internal static void drawScanfishTrack(GLParameters glp, List<EVector3D> sftrack)
			{
				eGl.glColor(180, 255, 40);
				for (int i = 0; i < sftrack.Count; i++)
				{
					var a = sftrack[i];
					if (!EVector3D.isValid(a)) continue;
					glp.DrawSphereManip(a*100, 0.5);
				}
			}

			public static void drawSoftSeafloor(GLParameters Glp, List<EVector3D> gridpoints, GLPlayList pointlist)
			{
				if (gridpoints == null) return;

				Glp.DrawPointList(gridpoints, pointlist, Color.Yellow, 3);
			}

			/// <summary>
			/// Draws spheres at the soft and DTM depths under the position and a thick unlit line
			/// between them. The line's vertices are given relative to the camera target, while the
			/// spheres take absolute points. Nothing is drawn while either depth is NaN.
			/// </summary>
			public static void drawAltimeterArrow(GLParameters Glp, EVector2D sfpos, double softz_m, double dtmz_m)
			{
				//  altimeter arrow
				eGl.glColor(200, 200, 200);
				if (sfpos != null)
				{
					if (!double.IsNaN(softz_m))
					{
						if (!double.IsNaN(dtmz_m))
						{
							var tt = new EVector3D(sfpos.x, sfpos.y, softz_m);
							var dd = new EVector3D(sfpos.x, sfpos.y, dtmz_m);
							tt.Scale(100);
							dd.Scale(100);
							Glp.DrawSphereManip(tt, 1);
							Glp.DrawSphereManip(dd, 1);
							var look = Glp.Camera.TargetENZ_cm;
							eGl.PushAttributes(eGl.AttributeMask.LineBit, eGl.AttributeMask.LightingBit);
							eGl.DisableLighting();
							eGl.LineWidth(4);
							eGl.BeginLines();
							eGl.glVertex(tt - look);
							eGl.glVertex(dd - look);
							eGl.End();
							eGl.PopAttributes();
						}
					}
				}
			}

			/// <summary>
			/// Merges both trackers' sample times, sorts them and skips a time equal to the
			/// previous one. Each time is drawn at z = 0; because lasttime starts at 0, a time of
			/// exactly 0 is also skipped.
			/// </summary>
			public static void drawSamplingsPoints(GLParameters glp, ForwardLooking xx, ForwardLooking yy)
			{
				eGl.glColor(40, 40, 180);
				var vx = new List<double>();
				vx.AddRange(xx.v.Select(k => k.x));
				vx.AddRange(yy.v.Select(k => k.x));
				vx.Sort();

				double lasttime = 0;
				for (int i = 0; i < vx.Count; i++)
				{
					if (vx[i] == lasttime) continue;
					lasttime = vx[i];
					var vxx = xx.getSampleAtTime(lasttime) * 100;
					var vyy = yy.getSampleAtTime(lasttime) * 100;

					glp.DrawSphereManip(new EVector3D(vxx, vyy, 0), 0.5);
				}
			}

			/// <summary>
			/// The step is the average spacing of xx's sample times; for 11 samples over one second
			/// that is 0.1 s. The 121 spheres then run from 6 s before to 6 s after the newest
			/// sample time.
			/// </summary>
			public static void drawFittedLine(GLParameters glp, ForwardLooking xx, ForwardLooking yy)
			{
				if (xx.v.Count < 2) return;

				eGl.glColor(180, 170, 40);

				var endx = xx.v.First().x;
				var endy = xx.v.Last().x;

				var dx = (endy - endx) / (xx.v.Count - 1);
				var range = 60;
				for (int i = -range; i <= range; i++)
				{
					var x = endy + dx * i;
					var vxx = xx.getValueAtTime(x);
					var vyy = yy.getValueAtTime(x);
					double vzz = 0;
					glp.DrawSphereManip(new EVector3D(vxx * 100, vyy * 100, vzz * 100), 0.3);
				}
			}

			/// <summary>
			/// Uses the same time range as drawFittedLine, but samples the surface at each
			/// predicted position and links the DTM and soft depths with a yellow line.
			/// </summary>
			internal static void drawProfile(GLParameters glp, ForwardLooking xx, ForwardLooking yy, ISoftSurface ss)
			{
				if (xx.v.Count < 2) return;
				
				if (ss == null) return;

				eGl.glColor(180, 170, 40);

				var endx = xx.v.First().x;
				var endy = xx.v.Last().x;

				var dx = (endy - endx) / (xx.v.Count - 1);
				var range = 60;

				var dtmdot = new EVector3D();
				var softdot = new EVector3D();
				var bottomtrackerPosition = new EVector2D();

				for (int i = -range; i <= range; i++)
				{
					var x = endy + dx * i;
					var scanfishPos_cmX = xx.getValueAtTime(x) * 100;
					var scanfishPos_cmY = yy.getValueAtTime(x) * 100;
					bottomtrackerPosition.set(scanfishPos_cmX, scanfishPos_cmY);
					ss.getSoftSurfaceDepthAt(bottomtrackerPosition, out var softz, out var dtmz);

					dtmdot.set(scanfishPos_cmX, scanfishPos_cmY, dtmz);
					softdot.set(scanfishPos_cmX, scanfishPos_cmY, softz);

			
					glp.DrawSphereManip(dtmdot, 0.3);
					glp.DrawSphereManip(softdot, 0.3);
					glp.DrawLine(dtmdot, softdot, Color.Yellow,2);
				}
			}
		}

		/// <summary>
		/// Builds a test TIN ahead of the position: a base cross-section at seafloor depth, then
		/// three cross-sections per bump, with the middle one's z reduced by bump_height.
		/// </summary>
		class BumpBuilder
		{
			public class bumpsettings : AutoForm.Host
			{
				public double width = 20;
				public double bump_height = 2;
				public double bump_width = 2;
				public double bump_distance = 50;
				public double seafloor = 20;
				public int numbumps = 2;

				public void ExposeGui(AutoControl.Handler v)
				{
					v.DoubleWithXYUnit("Corridor width", ref width);
					v.DoubleWithXYUnit("Bump height", ref bump_height);
					v.DoubleWithXYUnit("Bump width", ref bump_width);
					v.DoubleWithXYUnit("Distance between bumps", ref bump_distance);
					v.DoubleWithXYUnit("Seafloor depth", ref seafloor);
					v.Int("Number of bumps", ref numbumps);
				}
			}

			/// <summary>
			/// With the defaults, the half-width is 10 and the bumps are centred 50 and 100 ahead.
			/// Their edges are at 49/51 and 99/101, and the centres sit at z 18. All points are
			/// scaled by 100 when the TIN is loaded.
			/// </summary>
			public static void onCreateBumps(ForwardLooking xx, ForwardLooking yy, EVector2D sfpos)
			{
				double dx = xx.dydx();
				double dy = yy.dydx();


				// Same guard as createSoftSurface: without a position or a finite direction, no
				// dialog is shown.
				if (sfpos == null || double.IsNaN(dx) || double.IsNaN(dy))
				{
					return;
				}

				var r = new EVector3D(dx, dy, 0).normalize();

				var q = AutoForm.getFromUser<bumpsettings>("Create bumps");

				if (q == null) return;

				var perp = r.hat() * (q.width * 0.5);

				var nn = new EVector3D(sfpos);
				nn.z = q.seafloor;

				List<EVector3D> v = new List<EVector3D>();

				v.Add((nn - perp));
				v.Add((nn + perp));

				for (int i = 1; i <= q.numbumps; i++)
				{
					var ww = nn + (r * (q.bump_distance * i - q.bump_width * 0.5));
					var cc = nn + (r * (q.bump_distance * i));
					var ee = nn + (r * (q.bump_distance * i + q.bump_width * 0.5));
					cc.z -= q.bump_height;

					v.Add((ww - perp));
					v.Add((ww + perp));

					v.Add((cc - perp));
					v.Add((cc + perp));

					v.Add((ee - perp));
					v.Add((ee + perp));
				}

				var tin = new TinSurvey();

				
				tin.LoadPoints(Geometry.scale(v, 100));

				GlobalSingleton.DataModel.AddSurvey(tin);
			}
		}

		/// <summary>
		/// Setup dialog state: the two position links and the UDP target, preselected by init from
		/// the network and from the live data already present.
		/// </summary>
		class AutoSetup : AutoForm.Host
		{



			public EUri uri;
			private AlvetroHWUnit sf;
			public LinkedDouble x = new LinkedDouble();
			public LinkedDouble y = new LinkedDouble();

			public void ExposeGui(AutoControl.Handler v)
			{
				v.Label("ScanFish position");
				v.LinkedDouble("Easting ", x, true);
				v.LinkedDouble("Northing", y, true);
				v.Label("Where to send correction");
				v.JekRow("Target ScanFish", null).button(getButtonText(), onClick);
			}

			/// <summary>
			/// Keeps only units whose lower-case name contains the search string.
			/// </summary>
			private static List<AlvetroHWUnit> getScanFishesOnNetwork()
			{
				var units = AlvetroHWUnit.searchUnits().Where(k=>k.ToString().ToLower().Contains("scanfish")).ToList();
				return units;
			}

			/// <summary>
			/// Lists the units, then "Manually enter IP", then "Cancel". With two units, answers 0
			/// and 1 pick a unit, 2 opens manual entry and 3 cancels.
			/// </summary>
			private void onClick(string obj)
			{
				var units = getScanFishesOnNetwork();
				if (units.Count == 0)
				{
					onManuallyEnterIP();
					return;
				}

				StringBuilder b = new StringBuilder();
				
				foreach (var q in units)
				{
					if (b.Length > 0) b.Append('|');
					b.Append(q.ToString());
				}

				b.Append("|Manually enter IP|Cancel");

				var result = EMessageBox.Show("Select where to send correction to", "ScanFish", b.ToString(), MessageIcon.Question);
				if (result == units.Count)
				{
					onManuallyEnterIP();
					return;
				}
				if (result == units.Count + 1)
				{
					return;
				}
				setsf(units[result]);
			}

			/// <summary>
			/// A chosen unit fixes the target to UDP on port 8844 at that unit's IP; seturi instead
			/// clears sf, so the button shows the URI.
			/// </summary>
			private void setsf(AlvetroHWUnit k)
			{
				sf = k;
				uri = new EUri("udp://" + k.ip + ":8844");
			}

			private void seturi(EUri u)
			{
				uri = u;
				sf = null;
			}

			/// <summary>
			/// Preselects the first unit found, if any, and then fills the position links.
			/// </summary>
			public void init()
			{
				var r = getScanFishesOnNetwork();
				if(r.Count>0)
				{
					setsf(r[0]);
				}

				initPositionLiveData();
			}

			/// <summary>
			/// A FollowLine provider is tried first; the connection-object search runs only when
			/// that fails, so at most one source sets the links.
			/// </summary>
			private void initPositionLiveData()
			{
				var aa = GlobalSingleton.LiveDataHandler.GetLiveDataTypes();
				bool tryAgain = false;
				if (!tryAgain)
				{
					tryAgain = trySetFollowLine(aa);
				}
				if (!tryAgain)
				{
					tryAgain = trySetScanFish(aa);
				}
			}

			private bool trySetScanFish(List<TimeSeriesKey> aa)
			{
				var sf = getScanFish(aa);

				if (sf == null) return false ;

				x.setLink(sf, "Position.Easting");
				y.setLink(sf, "Position.Northing");

				return true;
			}

			/// <summary>
			/// Returns the first connection whose lower-case label equals or contains one of the
			/// hard-coded names.
			/// </summary>
			private NaviModel.NaviPac.NaviPacConnectionObject getScanFish(List<TimeSeriesKey> aa)
			{
				var connections = aa.Where(q => q.DataProvider is NaviModel.NaviPac.NaviPacConnectionObject).ToList();
				foreach (var c in connections)
				{
					var nl = c.DataProvider as NaviModel.NaviPac.NaviPacConnectionObject;
					var s = nl.GetLabel().ToLower();
					if (s == "scanfish") return nl;
					if (s == "sf") return nl;
					if (s.Contains("scanfish")) return nl;
				}

				return null;
			}

			private bool trySetFollowLine(List<TimeSeriesKey> aa)
			{
				var linesf = aa.Where(q => q.DataProvider is FollowLine).ToList();
				if (linesf.Count == 0) return false;
				
				var sf = linesf[0].DataProvider as FollowLine;

				x.setLink(sf, "X");
				y.setLink(sf, "Y");

				return true;
			}

			/// <summary>
			/// On OK, the chosen port replaces uri and drops any selected unit; other results leave
			/// both unchanged.
			/// </summary>
			private void onManuallyEnterIP()
			{
				var c = new SelroNor.IOselector.EIOPortSelect(uri == null ? new EUri() : uri, SelroNor.IOselector.EIOPortSelect.Schemes.OPENFILE | SelroNor.IOselector.EIOPortSelect.Schemes.IPADRESS);
				c.StartPosition = FormStartPosition.CenterParent;
				var r = c.ShowDialog(GlobalSingleton.MF);
				if (r != System.Windows.Forms.DialogResult.OK) return;
				seturi(c.GetEUri());
			}

			/// <summary>
			/// Shows the selected unit first, otherwise the URI, otherwise "&lt;None&gt;".
			/// </summary>
			private string getButtonText()
			{
				if (sf != null) return sf+"";
				if (uri != null) return uri+"";
				return "<None>";
			}
		}
		class AltimeterPanel : AutoForm.Host
		{
			public void ExposeGui(AutoControl.Handler v)
			{
				// When the selected factory changes, this pass only sets v.dirty and returns, so
				// the panel is rebuilt with the new factory's controls.
				if (DirtyCheck.begin(this, "erwreq").add(owner.currentFactory + "").isDirty())
				{
					v.dirty = true;
					return;
				}
				v.Label("TT", "Correction");
				v.Label("trt", EUtil.FormatWithZUnit(owner.AltimeterCorrection_m),5);

				v.Section("View");
				v.RadioBool("Correction", ref owner.shouldDrawAltimeterArrow, "Hide|Show");
				v.RadioBool("Profile", ref owner.shouldDrawProfile, "Hide|Show");
				v.RadioBool("Corridor", ref owner.shouldDrawSoftSeafloor, "Hide|Show");
				v.RadioBool("Overlay", ref owner.overlayEnabled, "Hide|Show");
				v.Section("Settings");
				owner.surfaceBridge.ExposeGui(v);
				owner.currentFactory.ExposeGui(v);
				v.Section("Configuration");
				v.Button("ScanFish connection...", delegate { owner.onAutoSetup(); });
			}

			/// <summary>
			/// Labels for index 0 (soft z) and index 1 (DTM z); valuelabel formats the matching
			/// values.
			/// </summary>
			private void headerlabel(AutoControl.LabelSettings m, int index)
			{
				if (index == 0) m.text = "Softz";
				if (index == 1) m.text = "Dtm z";
				m.status = AutoControl.LabelSettings.eStatus.Normal;
			}

			private void valuelabel(AutoControl.LabelSettings s, int n)
			{
				if (n == 0) s.text = EUtil.FormatWithZUnit(owner.Softz_m);
				if (n == 1) s.text = EUtil.FormatWithZUnit(owner.Dtmz_m);
			}


			SFAltimeter owner;
		
			public AltimeterPanel(SFAltimeter owner)
			{
				this.owner = owner;
			}
		}

		/// <summary>
		/// Refreshes a background list of hardware units at most every 10 s and shows the last
		/// completed list; until the first search finishes, it adds nothing.
		/// </summary>
		private class hwunitlister
		{
			private DateTime lastunitget = DateTime.MinValue;
			List<AlvetroHWUnit> aa;

			internal void getInfo(InfoWindow.InfoWindowItems iw)
			{
				if ((DateTime.UtcNow - lastunitget).TotalSeconds > 10)
				{
					lastunitget = DateTime.UtcNow;
					Task.Run(() =>
				 {
					var ee = AlvetroHWUnit.searchUnits();
					 foreach (var k in ee)
					 {
						 k.updateData();
					 }
					 aa = ee;
				 });
				}

				var units = aa;
				if (units == null) return;
				foreach (var h in units)
				{
					iw.addCategory(h + "");
					foreach (var q in h.getOptions())
					{
						iw.addString(q, h.getOption(q));
					}
				}
			}
		}
		hwunitlister hw = new hwunitlister();

		public override void getInfo(InfoWindow.InfoWindowItems iw)
		{
			base.getInfo(iw);
			hw.getInfo(iw);
		}
	}
}
