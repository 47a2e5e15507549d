/*
 * Loads a model made of volumes and a position track, cuts the volumes into per-column Scan
 * images, and shows them in 3D as a textured curtain bent along a CurvedAxis fitted through track
 * positions. The constructor, or Serialize when loading, calls addData, which builds scans and a
 * TimeTable linking volume times to scan indices, along-track distance and altitude. DrawGL
 * rebuilds the curved axis ca on each draw from the parent NMEBossManager's track. Point
 * extraction, voxel positions, profile drawing and view sync all read ca, so they depend on a draw
 * having run first. Gates, palette and colour mapper come from the parent manager, and OnTimer
 * reruns bottom detection when its settings change and keeps views in sync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GDAL;
using ZenbeDex;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using Alvetro.Utils.Clustering3D;
using CaltaTec;
using NaviModel.ActionItems;
using NaviModel.Pointcloud.Database;
using NaviModel.Pointcloud.Memory;

namespace NaviModel.eboss
{
	/// <summary>
	/// Scene node for one loaded file; it also serves histograms through IHistogramOwner and
	/// water-column clouds through IJellyCloudHost.
	/// </summary>
	public class EBOSS : ENMSelectable, IHistogramOwner, JellyPointCloud.JellyPC.IJellyCloudHost
	{
		/// <summary>
		/// Filled by addData with scan-index and track entries; calculate_dob reads altitude from
		/// it by fractional scan index.
		/// </summary>
		public TimeTable tt;

		/// <summary>
		/// Null after the parameterless constructor until Serialize loads a file, and null after a
		/// failed load; DrawGL draws nothing while it is null.
		/// </summary>
		public eboss_model m;

		/// <summary>
		/// Set by calculate_dob as metres between the requested row and the detected bottom row; 0
		/// when no bottom is known for that scan.
		/// </summary>
		public double dob_detected;

		/// <summary>
		/// Set by calculate_dob from the altimeter altitude; stays 0 unless a positive altitude is
		/// found.
		/// </summary>
		public double dob_altimeter;

		/// <summary>
		/// Scan index shared with the profile views; syncViews overwrites it when the synchronizer
		/// reports a change.
		/// </summary>
		public int view_along;

		private TextureMapper bp = new TextureMapper();

		/// <summary>
		/// Sensitivity handed to bd.calculateBottom; bound to the 0 to 10 slider in GetDynamicGrid
		/// by its name string.
		/// </summary>
		private double bottomslope = 5.0;

		/// <summary>
		/// First depth row of the gate, read live from the parent manager, or 0 without one.
		/// </summary>
		public int gate0
		{
			get
			{
				return _get_gate0();
			}
		}

		/// <summary>
		/// End row of the gate (IteratePoints treats it as exclusive), or 1 without a parent
		/// manager, giving a one-row window.
		/// </summary>
		public int gate1
		{
			get
			{
				return _get_gate1();
			}
		}

		/// <summary>
		/// One Scan per along-track column over all volumes in file order; the list index is the
		/// scan index used by ca and tt.
		/// </summary>
		public List<Scan> scans;

		public bool showbottomdetect;

		private ViewSynchronizer viewSyncHandler = new ViewSynchronizer();

		public BottomDetector bd = new BottomDetector();

		/// <summary>
		/// Rebuilt on each DrawGL; null until the first draw that finds a track, which is why
		/// getJellyCloud waits for it.
		/// </summary>
		public Alvetro.Common.MGeometry.CurvedAxis ca;

		/// <summary>
		/// Reset and refilled with plane end points in DrawGL, so it stays empty until the node has
		/// been drawn.
		/// </summary>
		private EBoundingBox bb = new EBoundingBox();

		private string fn;

		private List<Uxo> uxos = new List<Uxo>();

		/// <summary>
		/// Altimeter offset in metres that calculate_dob subtracts from the sensor depth.
		/// </summary>
		public double offs_m;

		public bool shouldDrawVolumes;

		/// <summary>
		/// Largest scan height h over all scans, set in addData.
		/// </summary>
		public int maxdepthindex;

		/// <summary>
		/// Top-view texture, scan count wide and largest scan width high, row-major; rebuilt by
		/// updateTexture.
		/// </summary>
		private int[] pixels;

		/// <summary>
		/// Hash of the inputs that produced pixels; a mismatch triggers a rebuild.
		/// </summary>
		private int pixelshash;

		/// <summary>
		/// Built lazily by getHistogram and then kept.
		/// </summary>
		private AdaptiveHistogram h;

		public EBOSS()
		{
		}

		/// <summary>
		/// Names the node after the file name and builds derived data at once, so m must be
		/// non-null here.
		/// </summary>
		public EBOSS(eboss_model m, string fn)
		{
			EModel.Name = Path.GetFileName(fn);
			this.m = m;
			this.fn = fn;
			addData(m);
		}

		/// <summary>
		/// scans must be built before maxdepthindex, and Max throws if makescans returns no scans.
		/// Both timetable builders add to the same fresh tt.
		/// </summary>
		private void addData(eboss_model m)
		{
			scans = ScanMaker.makescans(m.volumes);
			tt = new TimeTable();
			maxdepthindex = scans.Max((Scan k) => k.h);
			build_time_vs_index(m.volumes, tt);
			build_time_vs_dal(m.track, tt);
		}

		protected override string getFileOrFolderAssociated()
		{
			return fn;
		}

		/// <summary>
		/// Each control is bound to a field by its name string, so these strings must match the
		/// field names.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			dgc.addCategory("Bottom detect");
			dgc.addBool("Show", "showbottomdetect", "");
			dgc.addSlider("Sensitivity", "bottomslope", "", 1.0, 0.0, 10.0, "");
			dgc.addSliderWithXYUnit("Altimeter offset", "offs_m", -2.0, 2.0, "Offset from sonar head to altimeter");
			dgc.addCategory("Diagnostics");
			dgc.addBool("Draw volumes", "shouldDrawVolumes", "Draw volume rectangles");
		}

		/// <summary>
		/// DirtyCheck under key "DD" compares the Show flag and sensitivity with the last values
		/// seen, so detection reruns only when one of them changes. Toggling Show alone also
		/// triggers a rerun. The median filter of width 12 smooths the bottom rows before the views
		/// are told to redraw.
		/// </summary>
		private void bottomdetect()
		{
			if (scans != null && DirtyCheck.begin(this, "DD").add(showbottomdetect).add(bottomslope)
				.isDirty())
			{
				bd.calculateBottom(bottomslope, getScan, getIntensity, scans.Count);
				bd.calculatescore();
				bd.medianfilter(12);
				invalidate();
			}
		}

		public override bool OnTimer(int ticks)
		{
			base.OnTimer(ticks);
			bottomdetect();
			syncViews();
			return false;
		}

		/// <summary>
		/// The synchronizer gets ca, the global target and view_along, and may report a new camera
		/// target, a new view_along, or both; any reported change triggers a redraw.
		/// </summary>
		private void syncViews()
		{
			if (viewSyncHandler.act(ca, GlobalSingleton.getTargetENZ_cm(), view_along, out var v, out var v2, out var changedTarget, out var changedViewAlong))
			{
				if (changedTarget)
				{
					GlobalSingleton.setCameraTarget(v);
				}
				if (changedViewAlong)
				{
					view_along = v2;
				}
				invalidate();
			}
		}

		public override EBoundingBox GetBoundingBox()
		{
			return bb;
		}

		/// <summary>
		/// Draws only when the model, parent manager, track and colour mapper are all present.
		/// Volume infos, ca and planes are recomputed on each call, so track edits show up on the
		/// next frame.
		/// </summary>
		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);
			if (m != null)
			{
				NMEBossManager nMEBossManager = this.getParent<NMEBossManager>();
				if (nMEBossManager != null)
				{
					ETrack track = this.getParent<NMEBossManager>().getTrack();
					if (track != null)
					{
						ColorMapper colormapper = this.getParent<NMEBossManager>().getColorMapper();
						if (colormapper != null)
						{
							List<volumeinfo> volumeinfos = createVolumeInfos(m.volumes, track);
							ca = createCurvedAxis(volumeinfos);
							List<volumeplane> planes = createPlaneList(volumeinfos, ca);
							// Raises the curtain by gate0 times 5 cm; for example, gate0 = 20
							// gives 100 cm.
							double curtainLift = (double)(gate0 * 100) * 0.05;
							if (shouldDrawVolumes)
							{
								drawVolumes(Glp, planes, curtainLift);
							}
							bb.Reset();
							foreach (volumeplane item in planes)
							{
								bb.Add(item.p0);
								bb.Add(item.p1);
							}
							drawUxos(Glp);
							int count = scans.Count;
							// Texture height is the largest scan width, because each texture row
							// is one across-track position.
							int pixelsHeight = scans.Max((Scan k) => k.w);
							updateTexture(count, pixelsHeight, colormapper);
							bp.startTextureMapping(pixels, count, pixelsHeight);
							CaltaTec.eGl.SetMouseSelectionObject(this);
							// Texture s coordinate is scan index divided by count; with 4000
							// scans, a plane at scan 1000 maps to 0.25.
							float texStep = 1f / (float)count;
							EVector3D targetENZ_cm = Glp.Camera.TargetENZ_cm;
							eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
							// White vertex colour lets the texture show unchanged, with alpha
							// taken from the manager's opacity percentage.
							eGl.glColor(1.0, 1.0, 1.0, nMEBossManager.opacity_pct * 0.01);
							eGl.BeginQuads();
							// One quad per volume between plane j and plane j+1; planes holds one
							// more entry than volumeinfos, so j+1 stays in range. Texture t runs
							// from 0 at p0 to 1 at p1.
							for (int j = 0; j < volumeinfos.Count; j++)
							{
								float s = (float)planes[j].s * texStep;
								float s2 = (float)planes[j + 1].s * texStep;
								EVector3D p = planes[j].p0;
								EVector3D p2 = planes[j].p1;
								EVector3D p3 = planes[j + 1].p0;
								EVector3D p4 = planes[j + 1].p1;
								eGl.TexCoord(s, 0f);
								vertex_with_offset(p, targetENZ_cm, curtainLift);
								eGl.TexCoord(s, 1f);
								vertex_with_offset(p2, targetENZ_cm, curtainLift);
								eGl.TexCoord(s2, 1f);
								vertex_with_offset(p4, targetENZ_cm, curtainLift);
								eGl.TexCoord(s2, 0f);
								vertex_with_offset(p3, targetENZ_cm, curtainLift);
							}
							eGl.End();
							eGl.PopAttributes();
							CaltaTec.eGl.SetMouseSelectionObject(null);
							bp.endTextureMapping();
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws only clusters of 30 to 1000 voxels, and only when their bounding size plus 5 cm
		/// covers at least 10 pixels on screen and the size is not the 1E+300 result.
		/// </summary>
		private void drawUxos(GLParameters glp)
		{
			ECamera camera = glp.Camera;
			foreach (Uxo uxo in uxos)
			{
				if (uxo.voxels.Count >= 30 && uxo.voxels.Count <= 1000)
				{
					double screenSize = camera.ScreenSize_px(uxo.size_cm + 5.0, uxo.center_cm);
					if (screenSize != 1E+300 && !(screenSize < 10.0))
					{
						foreach (EVector3D point_cm in uxo.points_cm)
						{
							glp.DrawSphere(point_cm, glp.Camera.TargetENZ_cm, Color.Yellow, 5.0);
						}
					}
				}
			}
		}

		/// <summary>
		/// The texture is a top view. Each pixel holds the maximum intensity between gate0 and
		/// gate1 for one scan and one across position. Work is skipped while sizes, gates and
		/// colour mapper hash are unchanged.
		/// </summary>
		private void updateTexture(int ww, int hh, ColorMapper colormapper)
		{
			int y0 = gate0;
			int thickness = gate1 - gate0;
			Hash hash = default(Hash);
			hash.add(ww);
			hash.add(hh);
			hash.add(y0);
			hash.add(thickness);
			hash.add(colormapper.hash);
			if (pixelshash != hash.val)
			{
				pixelshash = hash.val;
				pixels = new int[ww * hh];
				// Each parallel iteration writes only column x of pixels, so iterations never
				// touch the same entries.
				Parallel.For(0, ww, delegate(int x)
				{
					Scan scan = getScan(x);
					for (int i = 0; i < hh; i++)
					{
						// Row i maps to across offset i - hh/2; with hh = 200, row 0 is across
						// -100 and row 100 is across 0.
						float intensityMax = getIntensityMax(scan, i - hh / 2, y0, thickness);
						pixels[x + i * ww] = colormapper.getcolor(intensityMax);
					}
				});
			}
		}

		/// <summary>
		/// Emits the point relative to the camera target and raises only z by dz.
		/// </summary>
		private static void vertex_with_offset(EVector3D p, EVector3D c, double dz)
		{
			eGl.glVertex(p.x - c.x, p.y - c.y, p.z + dz - c.z);
		}

		/// <summary>
		/// On load the model is read from the serialized path and rebuilt. On failure the error is
		/// logged, and m and scans are left unset.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeFile(ref fn, "File", "");
			if (ser.IsLoading())
			{
				m = eboss_reader.read_eboss_file(fn, out var errors);
				if (m != null)
				{
					addData(m);
				}
				else
				{
					string fileName = Path.GetFileName(fn);
					GlobalSingleton.LogError("Failed to load eBoss file: " + fileName + ". " + errors);
				}
			}
		}

		private int _get_gate0()
		{
			if (m_Parent is NMEBossManager nMEBossManager)
			{
				return nMEBossManager.gate0;
			}
			return 0;
		}

		private int _get_gate1()
		{
			if (m_Parent is NMEBossManager nMEBossManager)
			{
				return nMEBossManager.gate1;
			}
			return 1;
		}

		/// <summary>
		/// Gives one plane at each volume's first scan plus a final plane at the last volume's end,
		/// so N volumes give N+1 planes. For example, numx 100 and 150 give planes at scans 0, 100
		/// and 250, the last using the last volume's width.
		/// </summary>
		private static List<volumeplane> createPlaneList(List<volumeinfo> vinfo, Alvetro.Common.MGeometry.CurvedAxis ca)
		{
			List<volumeplane> list = new List<volumeplane>();
			for (int i = 0; i < vinfo.Count; i++)
			{
				volumeplane item = createplane(ca, vinfo[i].s0, vinfo[i].w_m);
				list.Add(item);
				if (i == vinfo.Count - 1)
				{
					item = createplane(ca, vinfo[i].s1, vinfo[i].w_m);
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// Draws a cross line per plane, then one strip along the p0 ends and one along the p1
		/// ends.
		/// </summary>
		private static void drawVolumes(GLParameters Glp, List<volumeplane> planes, double slice_offset_cm)
		{
			eGl.PushAttributes(eGl.AttributeMask.LineBit);
			eGl.LineWidth(1f);
			EVector3D targetENZ_cm = Glp.Camera.TargetENZ_cm;
			// Shifts the lines in z by camera distance / 1000, for example 5 cm at 5000 cm. The
			// sign flips when m_CamZ.z is negative.
			double nudge = Glp.Camera.CameraDistance_cm / 1000.0;
			if (Glp.Camera.m_CamZ.z < 0.0)
			{
				nudge *= -1.0;
			}
			targetENZ_cm.z += nudge;
			eGl.BeginLines();
			for (int i = 0; i < planes.Count; i++)
			{
				vertex_with_offset(planes[i].p0, targetENZ_cm, slice_offset_cm);
				vertex_with_offset(planes[i].p1, targetENZ_cm, slice_offset_cm);
			}
			eGl.End();
			eGl.BeginLineStrip();
			for (int j = 0; j < planes.Count; j++)
			{
				vertex_with_offset(planes[j].p0, targetENZ_cm, slice_offset_cm);
			}
			eGl.End();
			eGl.BeginLineStrip();
			for (int k = 0; k < planes.Count; k++)
			{
				vertex_with_offset(planes[k].p1, targetENZ_cm, slice_offset_cm);
			}
			eGl.End();
			eGl.PopAttributes();
		}

		/// <summary>
		/// Gives volumes consecutive scan ranges [s0, s1); numx 100 then 150 give [0,100) centred
		/// at 50 and [100,250) centred at 175. Width is dyv * numy. Position is the track position
		/// at the volume's time.
		/// </summary>
		private static List<volumeinfo> createVolumeInfos(List<volume> volumes, ETrack track)
		{
			List<volumeinfo> list = new List<volumeinfo>();
			int scanStart = 0;
			foreach (volume item in volumes)
			{
				volumeinfo volumeinfo = new volumeinfo();
				volumeinfo.s0 = scanStart;
				volumeinfo.s1 = scanStart + item.numx;
				volumeinfo.scenter = ((double)volumeinfo.s0 + (double)volumeinfo.s1) * 0.5;
				volumeinfo.w_m = (double)item.dyv * (double)item.numy;
				volumeinfo.t = EUtil.DateTimeFromUnixTime(item.time_s);
				volumeinfo.p = new EVector3D((EVector3D)track.GetPositionForTime(volumeinfo.t, true));
				scanStart += item.numx;
				list.Add(volumeinfo);
			}
			return list;
		}

		/// <summary>
		/// Control points are the volume track positions keyed by their centre scan index, so ca
		/// maps a fractional scan index to a place on the track.
		/// </summary>
		private static Alvetro.Common.MGeometry.CurvedAxis createCurvedAxis(List<volumeinfo> vinfo)
		{
			List<EVector3D> vp = new List<EVector3D>();
			List<double> vi = new List<double>();
			foreach (volumeinfo item in vinfo)
			{
				vp.Add(item.p);
				vi.Add(item.scenter);
			}
			return new Alvetro.Common.MGeometry.CurvedAxis(vp, vi);
		}

		/// <summary>
		/// Plane end points lie half the width either side of the plane point along hatcw of its
		/// normal, in cm; w_m = 3 gives ±150 cm.
		/// </summary>
		private static volumeplane createplane(Alvetro.Common.MGeometry.CurvedAxis ca, int s, double w_m)
		{
			EPlane plane = ca.getPlane(s);
			volumeplane volumeplane = new volumeplane();
			EVector3D v = plane.m_P;
			EVector3D v2 = plane.m_N.hatcw();
			volumeplane.p0 = v - v2 * (100.0 * w_m / 2.0);
			volumeplane.p1 = v + v2 * (100.0 * w_m / 2.0);
			volumeplane.s = s;
			return volumeplane;
		}

		public override void GetActions(ActionCollection ac)
		{
			base.GetActions(ac);
			ac.Add("Profile views", onProfileViews);
			ac.Add("Show water column", onShowWaterColumn);
			ac.Add("Create point cloud", onCreatePointCloud);
		}

		/// <summary>
		/// Collects voxels above the threshold from a run of consecutive scans, with scan index as
		/// the third voxel coordinate. It clusters them, converts clusters to Uxo, and logs time
		/// and counts.
		/// </summary>
		private void onFindUxos()
		{
			double time_ms = HiPerfTimer.GetTime_ms();
			VoxelClustering voxelClustering = new VoxelClustering();
			int firstScan = 0;
			int endScan = scans.Count;
			firstScan = 2600;
			endScan = 3000;
			float threshold = 15f;
			for (int i = firstScan; i < endScan; i++)
			{
				List<Voxel> voxels = getVoxels(scans[i], i, threshold);
				voxelClustering.AddImage(voxels);
			}
			List<List<Voxel>> clusters = voxelClustering.getClusters();
			uxos = convertToUxos(clusters);
			string elapsed = ((HiPerfTimer.GetTime_ms() - time_ms) / 1000.0).ToString("F3");
			int count = uxos.Count;
			int voxelCount = uxos.Sum((Uxo k) => k.points_cm.Count);
			GlobalSingleton.LogMessage($"SCANS {firstScan}-{endScan} {elapsed}s UXOS={count} VOXELS={voxelCount} I>{threshold}");
		}

		private List<Uxo> convertToUxos(List<List<Voxel>> clusters)
		{
			List<Uxo> list = new List<Uxo>();
			foreach (List<Voxel> cluster in clusters)
			{
				Uxo uxo = new Uxo();
				uxo.voxels = cluster;
				uxo.points_cm = calculatePositions(uxo.voxels);
				uxo.update();
				list.Add(uxo);
			}
			return list;
		}

		/// <summary>
		/// voxel.z is a scan index, taken at the plane through its centre (z + 0.5). x steps across
		/// in voxel-size units from the plane point, and y adds voxel-size steps to z. With 0.05 m
		/// voxels, x = -10 and y = 20 give -50 cm across and +100 cm in z. Needs ca.
		/// </summary>
		private List<EVector3D> calculatePositions(List<Voxel> voxels)
		{
			List<EVector3D> list = new List<EVector3D>();
			foreach (Voxel voxel in voxels)
			{
				Scan scan = getScan(voxel.z);
				if (scan != null)
				{
					EPlane plane = ca.getPlane((double)voxel.z + 0.5);
					EVector3D e = plane.m_P;
					EVector3D e2 = plane.m_N.hatcw();
					e2.Scale(scan.voxel_size_z_m * 100.0);
					EVector3D item = e + e2 * voxel.x;
					item.z += (double)voxel.y * scan.voxel_size_z_m * 100.0;
					list.Add(item);
				}
			}
			return list;
		}

		/// <summary>
		/// across runs from -w/2 to the end of the scan, and the image column is across + w/2. Each
		/// row step advances one full width through the row-major image.
		/// </summary>
		private List<Voxel> getVoxels(Scan scan, int i, float intensity_threshold)
		{
			List<Voxel> list = new List<Voxel>();
			getAcrossRange(scan, out var xL, out var xR);
			float[] image = scan.image;
			for (short across = (short)xL; across < xR; across++)
			{
				int pixelIndex = across + scan.w / 2;
				for (short row = 0; row < scan.h; row++)
				{
					if (image[pixelIndex] > intensity_threshold)
					{
						list.Add(new Voxel(across, row, i));
					}
					pixelIndex += scan.w;
				}
			}
			return list;
		}

		private void onShowWaterColumn()
		{
			JellyPointCloud.JellyPC.create(this);
		}

		/// <summary>
		/// Centres numScans scans on the scan under the current target; a target at scan 1200.7
		/// with 500 scans gives 950 to 1450. pc_type 0 sends the cloud to memory and 1 to the
		/// database.
		/// </summary>
		private void onCreatePointCloud()
		{
			PcSettings pcSettingsFromUser = getPcSettingsFromUser();
			if (pcSettingsFromUser != null)
			{
				ca.xyz2stz(GlobalSingleton.getTargetENZ_cm(), out var ds, out var _, out var _);
				int s = (int)ds - pcSettingsFromUser.numScans / 2;
				int s2 = s + pcSettingsFromUser.numScans;
				Cloud cloud = extractPoints(s, s2, pcSettingsFromUser.min_intensity);
				if (pcSettingsFromUser.pc_type == 0)
				{
					MemoryPointCloud.addNewPointCloud(cloud.vp, "eBoss", cloud.vi);
				}
				if (pcSettingsFromUser.pc_type == 1)
				{
					DatabaseManager.CreatePointcloud("eBoss", new PointAdapter(cloud), new List<string> { "Intensity" });
				}
			}
		}

		/// <summary>
		/// Uses the current gates through getJellyCloudSettings.
		/// </summary>
		private Cloud extractPoints(int s0, int s1, float minimum_intensity)
		{
			CBuilder builder = new CBuilder();
			JellySettings js = getJellyCloudSettings(out var _) as JellySettings;
			IteratePoints(s0, s1, minimum_intensity, builder.Add, js);
			return builder.getCloud();
		}

		/// <summary>
		/// Clamps the scan range to the scan list and rows to the gates within each scan. Column
		/// positions start at xL voxel widths from the plane point and step one voxel width across.
		/// z is plane z plus row times voxel size in cm. Only intensities above minimum_intensity
		/// are passed to eater, and s must be non-null.
		/// </summary>
		private void IteratePoints(int s0, int s1, float minimum_intensity, Action<double, double, double, float> eater, JellySettings s)
		{
			int rowStart;
			int rowEnd;
			s0 = Geometry.limit(s0, 0, scans.Count);
			s1 = Geometry.limit(s1, 0, scans.Count);
			for (int i = s0; i < s1; i++)
			{
				Scan scan = scans[i];
				if (scan == null || scan.image == null)
				{
					continue;
				}
				EPlane plane = ca.getPlane((double)i + 0.5);
				EVector3D e = plane.m_P;
				EVector3D e2 = plane.m_N.hatcw();
				e2.Scale(scan.voxel_size_z_m * 100.0);
				getAcrossRange(scan, out var xL, out var xR);
				float[] image = scan.image;
				float voxelSizeCm = (float)(scan.voxel_size_z_m * 100.0);
				EVector3D e3 = e + e2 * (double)xL;
				rowStart = Geometry.limit(s.gate0, 0, scan.h);
				rowEnd = Geometry.limit(s.gate1, 0, scan.h);
				for (int j = xL; j < xR; j++)
				{
					int pixelIndex = j + scan.w / 2 + rowStart * scan.w;
					for (int k = rowStart; k < rowEnd; k++)
					{
						float intensity = image[pixelIndex];
						if (intensity > minimum_intensity)
						{
							double x = e3.x;
							double y = e3.y;
							double ii = e3.z + (double)k * (double)voxelSizeCm;
							eater(x, y, ii, intensity);
						}
						pixelIndex += scan.w;
					}
					e3.Add(e2);
				}
			}
		}

		/// <summary>
		/// Returns null when the form yields nothing. Filter 0 sets the threshold to the manager's
		/// palettemax, and filter 1 leaves 0, which keeps every positive intensity.
		/// </summary>
		private PcSettings getPcSettingsFromUser()
		{
			PcSettingsAF pcSettingsAF = SelroNor.AutoForm.getFromUser<PcSettingsAF>("Create point cloud");
			if (pcSettingsAF == null)
			{
				return null;
			}
			float min_intensity = 0f;
			if (pcSettingsAF.filter == 0)
			{
				double factor = 1.0;
				min_intensity = (float)((double)this.getParent<NMEBossManager>().palettemax * factor);
			}
			return new PcSettings
			{
				pc_type = pcSettingsAF.pc_type,
				numScans = pcSettingsAF.numScans,
				min_intensity = min_intensity
			};
		}

		/// <summary>
		/// The three views become children, so invalidate reaches them.
		/// </summary>
		private void onProfileViews()
		{
			AddChild(new EBossViewNodeTop(this));
			AddChild(new EBossViewNodeSide(this));
			AddChild(new EBossViewNodeFront(this));
		}

		private void onHistogramView()
		{
			AddChild(new AdaptiveHistogramViewNode(this));
		}

		/// <summary>
		/// Centres the range on 0: w = 101 gives -50 to 51 and w = 100 gives -50 to 50, with xR
		/// exclusive.
		/// </summary>
		public static void getAcrossRange(Scan s, out int xL, out int xR)
		{
			xL = -s.w / 2;
			xR = xL + s.w;
		}

		/// <summary>
		/// across is centred, so column = across + w/2; any out-of-range input or missing image
		/// yields 0.
		/// </summary>
		public static float getIntensity(Scan s, int across, int down)
		{
			if (s != null && s.image != null)
			{
				int column = across + s.w / 2;
				if (0 <= column && column < s.w && 0 <= down && down < s.h)
				{
					int pixelIndex = column + down * s.w;
					if (0 <= pixelIndex && pixelIndex < s.image.Length)
					{
						return s.image[pixelIndex];
					}
				}
			}
			return 0f;
		}

		/// <summary>
		/// Takes the maximum over rows down to down + numLayers - 1, clipped to the image; h = 100,
		/// down = 95, numLayers = 10 reads rows 95 to 99. An empty range or negative values give 0.
		/// </summary>
		public static float getIntensityMax(Scan s, int across, int down, int numLayers)
		{
			if (s != null && s.image != null)
			{
				int column = across + s.w / 2;
				if (0 <= column && column < s.w)
				{
					int firstRow = Math.Max(0, down);
					int layerCount = Math.Min(down + numLayers, s.h) - firstRow;
					int pixelIndex = column + firstRow * s.w;
					float maxValue = 0f;
					for (int i = 0; i < layerCount; i++)
					{
						maxValue = Math.Max(maxValue, s.image[pixelIndex]);
						pixelIndex += s.w;
					}
					return maxValue;
				}
			}
			return 0f;
		}

		/// <summary>
		/// Maximum over the whole row at depth down, or 0 when the row is out of range.
		/// </summary>
		public static float getIntensitySideMax(Scan s, int down)
		{
			if (s != null && s.image != null && 0 <= down && down < s.h)
			{
				float maxValue = 0f;
				int pixelIndex = down * s.w;
				for (int i = 0; i < s.w; i++)
				{
					maxValue = Math.Max(maxValue, s.image[pixelIndex]);
					pixelIndex++;
				}
				return maxValue;
			}
			return 0f;
		}

		public Scan getScan(int scanIndex)
		{
			if (0 <= scanIndex && scanIndex < scans.Count)
			{
				return scans[scanIndex];
			}
			return null;
		}

		internal void invalidate()
		{
			GlobalSingleton.updateAllViews();
			foreach (object child in m_Children)
			{
				if (child is EBossViewNode profileNode)
				{
					profileNode.invalidate();
				}
			}
		}

		/// <summary>
		/// Zero samples are left out; the histogram is built once and not refreshed.
		/// </summary>
		public AdaptiveHistogram getHistogram()
		{
			if (h == null)
			{
				h = new AdaptiveHistogram();
				foreach (Scan scan in scans)
				{
					float[] image = scan.image;
					foreach (float sample in image)
					{
						if (sample != 0f)
						{
							h.add(sample);
						}
					}
				}
			}
			return h;
		}

		/// <summary>
		/// Pairs each volume time with its centre scan index, using the same cumulative numbering
		/// as createVolumeInfos.
		/// </summary>
		private static void build_time_vs_index(List<volume> volumes, TimeTable tt)
		{
			int scanStart = 0;
			for (int i = 0; i < volumes.Count; i++)
			{
				int scanEnd = scanStart + volumes[i].numx;
				tt.addScanIndex(volumes[i].time_s, ((double)scanStart + (double)scanEnd) * 0.5);
				scanStart = scanEnd;
			}
		}

		/// <summary>
		/// Distance is cumulative planar metres between successive fixes, so the first record gets
		/// 0.
		/// </summary>
		private static void build_time_vs_dal(List<track_record> track, TimeTable tt)
		{
			SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
			EVector2D previousFix = null;
			double distance = 0.0;
			foreach (track_record item in track)
			{
				EVector2D currentFix = geodesy.LonLat2EN_m(new EVector2D(item.lon_deg, item.lat_deg));
				if (previousFix != null)
				{
					distance += previousFix.Distance(currentFix);
				}
				tt.add(item.time_s, distance, item.alt);
				previousFix = currentFix;
			}
		}

		/// <summary>
		/// along is a fractional scan index and down a row. dob_detected = (down - bottom row) *
		/// voxel size; down 120, bottom 100, 0.05 m gives 1.0 m. dob_altimeter = down * size -
		/// offs_m - altitude; 6.0 - 0.2 - 4.0 gives 1.8 m. Rows marked negative in bd.bottom are
		/// skipped.
		/// </summary>
		public void calculate_dob(double along, double down)
		{
			dob_altimeter = 0.0;
			dob_detected = 0.0;
			List<int> list = bd?.bottom;
			if (list == null)
			{
				return;
			}
			int scanIndex = (int)along;
			Scan scan = getScan(scanIndex);
			if (scan != null)
			{
				if (0 <= scanIndex && scanIndex < list.Count && list[scanIndex] >= 0)
				{
					double voxel_size_z_m = scan.voxel_size_z_m;
					double rowsBelow = down - (double)list[scanIndex];
					dob_detected = rowsBelow * voxel_size_z_m;
				}
				if (tt.scanIndex_2_alt(along, out var v) && v > 0.0)
				{
					double voxel_size_z_m2 = scan.voxel_size_z_m;
					double sensorDepth = down * voxel_size_z_m2 - offs_m;
					dob_altimeter = sensorDepth - v;
				}
				invalidate();
			}
		}

		/// <summary>
		/// For each pixel column it interpolates the global position, and ca.xyz2stz gives the scan
		/// and across offset. dy in cm is divided by voxel size; 150 cm at 0.05 m is column 30.
		/// Each pixel row maps to depth via z_cm_pr_pixel, and zero intensity is left undrawn.
		/// </summary>
		public override void drawSolidProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
		{
			base.drawSolidProfile(g, profile);
			GraphicsWrapper.GraphicsBrush graphicsBrush = g.CreateBrush(Color.White);
			ColorMapper colormapper = this.getParent<NMEBossManager>().getColorMapper();
			foreach (EProfile.profileSegment segment in profile.segments)
			{
				if (segment.localXend < 0.0 || segment.localXbegin > (double)g.Width)
				{
					continue;
				}
				for (double localX = segment.localXbegin; localX < segment.localXend; localX += 1.0)
				{
					double fraction = (localX - segment.localXbegin) / (segment.localXend - segment.localXbegin);
					EVector2D eVector2D = (segment.globalEnd - segment.globalBegin) * fraction + segment.globalBegin;
					ca.xyz2stz(new EVector3D(eVector2D), out var dx, out var dy, out var _);
					Scan scan = getScan((int)dx);
					profile.globalZtoLocalY(0.0);
					if (scan == null)
					{
						continue;
					}
					for (int i = 0; i < g.Height; i++)
					{
						double dv = dy * 0.01 / scan.voxel_size_z_m;
						int down = (int)((int)((double)i * profile.z_cm_pr_pixel) / (100.0 * scan.voxel_size_z_m));
						float intensity = getIntensity(scan, (int)dv, down);
						if (intensity > 0f)
						{
							int argb = colormapper.getcolor(intensity);
							graphicsBrush.Color = Color.FromArgb(argb);
							g.FillRectangle(graphicsBrush, localX, (double)i, 1.0, 1.0);
						}
					}
				}
			}
		}

		public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
		{
			base.drawProfile(g, profile);
		}

		/// <summary>
		/// Requires the parent to be an NMEBossManager.
		/// </summary>
		internal void setGate0(int z_voxel)
		{
			(m_Parent as NMEBossManager).setGate0(z_voxel);
		}

		internal void setGate1(int z_voxel)
		{
			(m_Parent as NMEBossManager).setGate1(z_voxel);
		}

		/// <summary>
		/// Picks scans around the given east/north point: size_m divided by trackPerScan, so 20 m
		/// gives 400 scans centred on it. Returns no points if ca never appears.
		/// </summary>
		public void getJellyCloud(JellyPointCloud.JellyPC.CloudBuilder cb, JellyPointCloud.JellyPC.CloudSettings cs)
		{
			if (!waitForTrack())
			{
				return;
			}
			EVector3D e = new EVector3D(cs.e, cs.n, 0.0);
			ca.xyz2stz(e, out var ds, out var _, out var _);
			int s = (int)ds;
			double trackPerScan = 0.05;
			double scansPerMetre = 1.0 / trackPerScan;
			int scanCount = (int)(cs.size_m * scansPerMetre);
			int s2 = s - scanCount / 2;
			int s3 = s2 + scanCount;
			JellySettings js = cs.hostsettings as JellySettings;
			IteratePoints(s2, s3, cs.min_intensity, cb.addPoint, js);
		}

		/// <summary>
		/// Blocks the calling thread, polling once a second for up to ten seconds.
		/// </summary>
		private bool waitForTrack()
		{
			for (int i = 0; i < 10; i++)
			{
				if (ca != null)
				{
					return true;
				}
				System.Threading.Thread.Sleep(1000);
			}
			return false;
		}

		/// <summary>
		/// Returns 1 without a parent manager.
		/// </summary>
		public float getPaletteMax()
		{
			if (!(m_Parent is NMEBossManager nMEBossManager))
			{
				return 1f;
			}
			return (float)nMEBossManager.palettemax;
		}

		/// <summary>
		/// The hash covers only the gates, so callers can tell when they change.
		/// </summary>
		public object getJellyCloudSettings(out int hash)
		{
			JellySettings js = new JellySettings();
			js.gate0 = gate0;
			js.gate1 = gate1;
			hash = js.hash();
			return js;
		}

		private class Uxo
		{
			public EBoundingBox bb;

			public double size_cm;

			public EVector3D center_cm;

			public List<Voxel> voxels = new List<Voxel>();

			public List<EVector3D> points_cm = new List<EVector3D>();

			/// <summary>
			/// Must run after points_cm is filled, since size and centre come from its bounding
			/// box.
			/// </summary>
			public void update()
			{
				bb = new EBoundingBox();
				bb.Add(points_cm);
				size_cm = bb.Diagonal();
				center_cm = bb.Center;
			}

			public string getLabel()
			{
				return "  " + voxels.Count.ToString() + "  ";
			}
		}

		private class Cloud
		{
			public List<EVector3D> vp;

			public List<double> vi;
		}

		/// <summary>
		/// vp and vi stay index-aligned, one intensity per point.
		/// </summary>
		private class CBuilder
		{
			public List<EVector3D> vp = new List<EVector3D>();

			public List<double> vi = new List<double>();

			public void Add(double x, double y, double z, float ii)
			{
				vp.Add(new EVector3D(x, y, z));
				vi.Add(ii);
			}

			internal Cloud getCloud()
			{
				return new Cloud
				{
					vp = vp,
					vi = vi
				};
			}
		}

		/// <summary>
		/// Radio indices give pc_type 0 Memory or 1 Database, and filter 0 High intensity or 1 All.
		/// </summary>
		private class PcSettingsAF : SelroNor.AutoForm.Host
		{
			public int pc_type;

			public int filter;

			public int numScans = 500;

			public void ExposeGui(SelroNor.AutoControl.Handler v)
			{
				v.Radio("Type", ref pc_type, new string[] { "Memory", "Database" });
				v.Radio("Filter", ref filter, new string[] { "High intensity", "All" });
				v.Int("Scans", ref numScans, "");
			}
		}

		private class PcSettings
		{
			public int pc_type;

			public int numScans;

			public float min_intensity;
		}

		/// <summary>
		/// Yields each point as [x, y, z in metres, intensity], converting from cm.
		/// </summary>
		private class PointAdapter : IEnumerable<double[]>, IEnumerable
		{
			private Cloud c;

			public PointAdapter(Cloud c)
			{
				this.c = c;
			}

			public IEnumerator<double[]> GetEnumerator()
			{
				return new PointEnumerator(c.vp, c.vi);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			private class PointEnumerator : IEnumerator<double[]>, IDisposable, IEnumerator
			{
				private List<EVector3D> vp;

				private List<double> vi;

				/// <summary>
				/// The same array is filled on each Current call, so consumers must copy it before
				/// reading the next point.
				/// </summary>
				private double[] rec = new double[4];

				private int i = -1;

				public PointEnumerator(List<EVector3D> vp, List<double> vi)
				{
					this.vp = vp;
					this.vi = vi;
				}

				public double[] Current
				{
					get
					{
						return get();
					}
				}

				object IEnumerator.Current
				{
					get
					{
						return Current;
					}
				}

				private double[] get()
				{
					rec[0] = vp[i].x * 0.01;
					rec[1] = vp[i].y * 0.01;
					rec[2] = vp[i].z * 0.01;
					rec[3] = vi[i];
					return rec;
				}

				public void Dispose()
				{
				}

				public bool MoveNext()
				{
					i++;
					return i < vp.Count;
				}

				public void Reset()
				{
					i = -1;
				}
			}
		}

		/// <summary>
		/// s0 is the first scan and s1 one past the last; scenter is their midpoint.
		/// </summary>
		private class volumeinfo
		{
			public int s0;

			public int s1;

			public double scenter;

			public DateTime t;

			public EVector3D p;

			public double w_m;
		}

		/// <summary>
		/// p0 and p1 are the end points in cm of the cross line at scan s.
		/// </summary>
		private class volumeplane
		{
			public EVector3D p0;

			public EVector3D p1;

			public int s;
		}

		private class JellySettings
		{
			public int gate0;

			public int gate1;

			public int hash()
			{
				Hash hash = default(Hash);
				hash.add(gate0);
				hash.add(gate1);
				return hash.val;
			}
		}
	}
}
