/*
 * Holds the toolbar commands, the static helpers that create point clouds, and the small nested
 * types used by this partial MemoryPointCloud. Most selection commands forward to SelectTool and
 * do nothing while it is null. The creation helpers wrap points in a new MemoryPointCloud and
 * attach it under the first folder matching its folder type name, selecting it unless told not to.
 * The nested Host classes describe settings forms through ExposeGui, the UserEvent classes carry
 * undo data and a display name, ExportJob streams points to a writer scaled by 0.01, and converter
 * adapts vector lists into rgbiPoint sequences. The #undef straight after #define leaves
 * POINTCLOUD_DEBUGGING undefined for this file.
 */
#define POINTCLOUD_DEBUGGING
#undef	POINTCLOUD_DEBUGGING


using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.MGeodesy;
using JetBrains.Annotations;
using NaviModel;
using NaviModel.GUI;
using NaviModel.GUI.ContextMenu;
using NaviModel.EC3D;
using NaviModel.GUI.GUIConverters;
using NaviModel.PointCleanNet;
using static Alvetro.Utils.ProgressForm;
using System.Linq;
using System.Drawing;
using static Alvetro.MGeodesy.SimpleGeodesy;
using laszip.net;
using Alvetro.Common.Utils;
using static NaviModel.DropGeneration2_jek;
using static NaviModel.GlobalSingleton;
using Newtonsoft.Json.Bson;
using MetadataExtractor.Util;

using Alvetro.Common.Model;

namespace NaviModel.Pointcloud.Memory
{
	public partial class MemoryPointCloud : ETopping, Importable, IManipulatable, EventSender.Listener, IPointcloudToolbar, IPaletteHost
	{
		public void onPointCleanNet()
		{
			// Stops before any work when the PointCloudSave feature check fails.
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.PointCloudSave, null))
				return;

			IEnumerable<rgbiPoint> points;
			// Gathering points can run out of memory on large clouds, so the exception is logged
			// to the console and reported in a message box instead of propagating.
			try
			{
				points = getSelectedOrAllPoints("PointCleanNet");
			}
			catch (OutOfMemoryException ex)
			{
				Console.WriteLine(ex);
				EMessageBox.ShowError("Could not load PointCloud as you ran out of memory.", "Out of memory");
				return;
			}

			// A null result from getSelectedOrAllPoints ends the command without a message.
			if (points == null)
				return;

			// cleanNetData starts empty, so if the file dialog is cancelled the count check below
			// fails and no clouds are created.
			List<PointCleanNet.PointCloudData> cloudData = new List<PointCleanNet.PointCloudData>();
			List<PointCleanNetData> cleanNetData = new List<PointCleanNetData>();
			// X and Y go through the XY conversion of GlobalUnitScheme and Z through its Z
			// conversion, so the list handed to PointCleanNetOutliers is in those units rather
			// than raw point units.
			foreach (rgbiPoint p in points)
			{
				cloudData.Add(new PointCleanNet.PointCloudData
				{
					X = GlobalUnitScheme.GetXYValue(p.x),
					Y = GlobalUnitScheme.GetXYValue(p.y),
					Z = GlobalUnitScheme.GetZValue(p.z)
				});
			}

			// The outlier file is asked for after the points are converted, and it is loaded only
			// when the user confirms the dialog.
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.InitialDirectory = "c:\\";
				dialog.Filter = "PointClean info files (*.info)|*.info";
				if (dialog.ShowDialog() == DialogResult.OK && dialog.FileName != null)
					cleanNetData = PointCleanNetOutliersIO.LoadOutliersFile(dialog.FileName);
			}

			// Both lists must be non-empty and equal in length; a file whose entry count differs
			// from the cloud's point count is ignored without any message.
			if (cloudData.Count > 0 && cleanNetData.Count > 0 && cloudData.Count == cleanNetData.Count)
			{
				PointCleanNetOutliers outliers = new PointCleanNetOutliers(cloudData, cleanNetData);
				// The same 0.3 threshold is passed to both the outlier and the cleaned split.
				eList<rgbiPoint> outlierPoints = outliers.GetOutliersPointCloud(0.3f);
				eList<rgbiPoint> cleanedPoints = outliers.GetCleanedPointCloud(0.3f);

				// Both result clouds get default type flags and a null geodesy, and are added in
				// order, outliers first and cleaned second.
				MemoryPointCloud outlierCloud = new MemoryPointCloud(outlierPoints, default(PointCloudType), true, (SimpleGeodesy)null);
				outlierCloud.EModel.Name = "outliers";
				MemoryPointCloud cleanedCloud = new MemoryPointCloud(cleanedPoints, default(PointCloudType), true, (SimpleGeodesy)null);
				cleanedCloud.EModel.Name = "cleaned";

				addPointCloud(outlierCloud);
				addPointCloud(cleanedCloud);
			}
		}

		public void onIncreasePointSize()
		{
			// No bound is checked here; Refresh redraws with the new size.
			PointSize += 1;
			Refresh();
		}

		public void onDecreasePointSize()
		{
			PointSize -= 1;
			Refresh();
		}

		public void onDisableTool()
		{
			// Selects this cloud, then clears the active tool.
			Select(this);
			CurrentTool = PointCloudTools.None;
		}

		public void setTransformTool()
		{
			Select(this);
			CurrentTool = PointCloudTools.Manipulator;
		}

		/// <summary>
		/// Works as a toggle: invoking it while the selector is already active falls back to
		/// onDisableTool.
		/// </summary>
		void IPointcloudToolbar.setSelectTool()
		{
			if (CurrentTool == PointCloudTools.Selector)
			{
				onDisableTool();
				return;
			}

			Select(this);
			CurrentTool = PointCloudTools.Selector;
		}

		/// <summary>
		/// This command and the selection commands below it all return silently while SelectTool is
		/// null and otherwise forward to the matching SelectTool method.
		/// </summary>
		public void onRejectSelection()
		{
			if (SelectTool == null)
				return;
			SelectTool.DeleteSelection();
		}

		public void onPointCloudAlign()
		{
			// GetSiblings is enumerated here for the empty check and again below to build the
			// menu.
			if (GetSiblings().Count() == 0)
			{
				EMessageBox.ShowError("No other point clouds to align to.", "Align Point Cloud");
				return;
			}

			EContextMenuStrip menu = new EContextMenuStrip();
			foreach (MemoryPointCloud sibling in GetSiblings())
			{
				// Each menu item's click lambda captures its own cloud through target.
				MemoryPointCloud target = sibling;
				menu.Items.Add(new EContextMenuItem(sibling.GetLabel()) { Click = () => AlignWith(target) });
			}

			// The menu opens at the current mouse position.
			Converter.GetContextMenu(menu).Show(Cursor.Position);
		}

		public void onPointcloudCopySelection()
		{
			if (SelectTool == null)
				return;
			SelectTool.CopySelection();
		}

		public void onCutoutSelection()
		{
			if (SelectTool == null)
				return;
			SelectTool.CutoutSelection();
		}

		public void onPointCloudInvertSelection()
		{
			if (SelectTool == null)
				return;
			SelectTool.InvertSelection();
		}

		public void onPointcloudLevelToSelection()
		{
			if (SelectTool == null)
				return;
			SelectTool.onLevelToSelection();
		}

		public void onPointcloudSnapWall()
		{
			if (SelectTool == null)
				return;
			SelectTool.onSnapWall();
		}

		public void onPointcloudRadiusRegion()
		{
			if (SelectTool == null)
				return;
			SelectTool.SelectRadius();
		}

		public void onPointcloudAttributeSelect()
		{
			if (SelectTool == null)
				return;
			SelectTool.SelectByIntensity();
		}

		public void onPointcloudAutoRegister()
		{
			if (SelectTool == null)
				return;
			SelectTool.AutoRegister();
		}

		/// <summary>
		/// Returns the live m_Children list, not a copy, so changes by the caller affect this
		/// object's children.
		/// </summary>
		public ArrayList GetChildren()
		{
			return m_Children;
		}

		public ISelectTool GetSelectTool()
		{
			return SelectTool;
		}

		public PointCloudTools GetCurrentTool()
		{
			return CurrentTool;
		}

		/// <summary>
		/// Console command that fills a box around the camera target with a regular grid. Density
		/// is in cm and widths in whole metres; int.Parse throws on non-numeric input. Example:
		/// "PointCube 50 2" gives halfX 100, so each axis runs -100, -50, 0, 50, for 4×4×4 = 64
		/// points.
		/// </summary>
		public static void s_onPointCube(ENMSelectable.logWindowParams param)
		{
			List<double> intensity = null;
			if (param.Length < 2)
			{
				GlobalSingleton.LogMessage("Usage: PointCube density_cm width(x[/z/y])_m [width(y)_m width(z)_m] [intensity]");
				return;
			}

			int density_cm = int.Parse(param[0]);
			int widthX = int.Parse(param[1]);
			int widthY = widthX;
			int widthZ = widthY;
			// With two or three arguments, Y and Z keep the X width; only four or more arguments
			// set them separately.
			if (param.Length >= 4)
			{
				widthY = int.Parse(param[2]);
				widthZ = int.Parse(param[3]);
			}
			// Intensity is produced only when exactly five arguments are given; the fifth
			// argument's text is never read, only its presence counts.
			if (param.Length == 5)
				intensity = new List<double>();

			// With intensity on, each point gets the running counter 0, 1, 2 … in x-outer, z-inner
			// loop order.
			double counter = 0;
			List<EVector3D> points = new List<EVector3D>();
			// Grid offsets are in cm and are added to the camera's target point.
			EVector3D center = GlobalSingleton.glp.Camera.TargetENZ_cm;
			int halfX = widthX * 100 / 2;
			int halfY = widthY * 100 / 2;
			int halfZ = widthZ * 100 / 2;

			// Upper bounds are exclusive, so when a width is not a multiple of the density the
			// last row falls short of the positive edge.
			for (int x = -halfX; x < halfX; x += density_cm)
			{
				for (int y = -halfY; y < halfY; y += density_cm)
				{
					for (int z = -halfZ; z < halfZ; z += density_cm)
					{
						points.Add(new EVector3D(x, y, z) + center);
						if (intensity != null)
							intensity.Add(counter++);
					}
				}
			}

			// The cloud is named from the arguments joined by dots, for example "box 50.2".
			addNewPointCloud(points, "box " + string.Join(".", param.asArray()), intensity, true);
		}

		public static void s_onNearestNeighbour(ENMSelectable.logWindowParams param)
		{
			// A null choice means the prompt was cancelled, so noise removal does not run.
			MemoryPointCloud pc = GlobalSingleton.DataModel.getSelectableFromUser<MemoryPointCloud>("Select Point Cloud (nearest neighbour)", GlobalSingleton.MF, null);
			if (pc == null)
				return;
			// Runs noise removal on the chosen cloud using the DistanceToNeighbour method.
			CleaningMethod method = new DistanceToNeighbour();
			pc.RemoveNoise(method);
		}

		public static void addNewPointCloud(IEnumerable<rgbiPoint> v, PointCloudType typeFlags, string name)
		{
			// Wraps the given points with the caller's type flags and a null geodesy, then adds
			// and selects the cloud.
			MemoryPointCloud pc = new MemoryPointCloud(v, typeFlags, true, (SimpleGeodesy)null);
			pc.EModel.Name = name;
			addPointCloud(pc);
		}

		public static void addNewPointCloud(IList<EVector3D> v, string name, List<double> intensity = null, bool Select = true)
		{
			// converter wraps the lists without copying them, so they are read while the cloud is
			// built.
			converter c = new converter(v, intensity);
			PointCloudType type = default(PointCloudType);
			// Only a non-null intensity list sets the Intensity flag.
			if (intensity != null)
				type |= PointCloudType.Intensity;

			MemoryPointCloud pc = new MemoryPointCloud(c, type, true, (SimpleGeodesy)null);
			pc.EModel.Name = name;
			// Select false attaches the cloud to the tree without selecting it.
			if (!Select)
			{
				addPointCloudNoSelect(pc);
				return;
			}
			addPointCloud(pc);
		}

		/// <summary>
		/// Attaches the cloud under the first selectable returned for its folder type name. Returns
		/// false when no such folder exists, when the cloud is already a child, or when the folder
		/// is the cloud itself; true only when it was added.
		/// </summary>
		public static bool addPointCloudNoSelect(MemoryPointCloud pc)
		{
			string folderName = pc.GetFolderTypeName();
			List<ENMSelectable> folders = GlobalSingleton.DataModel.GetSelectables(folderName);
			if (folders.Count == 0)
				return false;

			ENMSelectable folder = folders[0];
			bool alreadyChild = folder.m_Children.IndexOf(pc) != -1;
			bool isFolder = object.ReferenceEquals(folder, pc);
			if (!alreadyChild && !isFolder)
			{
				folder.AddChild(pc);
				folder.Refresh(folder);
				return true;
			}
			return false;
		}

		public static void addPointCloud(MemoryPointCloud pc)
		{
			// Selection follows only a successful add, so a cloud already in the tree is not
			// selected again.
			if (addPointCloudNoSelect(pc))
				GlobalSingleton.DataModel.Select(pc);
		}

		public static MemoryPointCloud Load(string name, IEnumerable<rgbiPoint> points)
		{
			OcNode root;
			// The cloud is created with the RGB type, and the constructor hands back the octree
			// root to fill.
			MemoryPointCloud pc = new MemoryPointCloud(name, PointCloudType.RGB, out root);
			// Every point is inserted into the root before Init is called.
			foreach (rgbiPoint p in points)
				root.AddPointParallel(p);

			pc.Init(root, null, null, true);
			// Adding to the tree is queued through MF_BeginInvoke rather than done here, so the
			// returned cloud may not be in the tree yet when this method returns.
			GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() => addPointCloud(pc)));
			return pc;
		}

		/// <summary>
		/// Returns a legend only for the Depth and Intensity colour types, and null otherwise.
		/// </summary>
		public PaletteLegend getPaletteLegend()
		{
			if (ColorType == CType.Depth)
			{
				EBoundingBox bb = GetBoundingBox();
				// Without a bounding box no depth legend can be made.
				if (bb == null)
					return null;

				// The depth range is centred on the box's vertical midpoint, shifted by
				// DepthColorCenterOffset and DepthColorRange wide. Example: zmin -1000, zmax 0,
				// range 400, offset 0 gives center -500, low -700, high -300, labelled -7 to -3
				// after the 0.01 scaling.
				double center = (bb.zmin + bb.zmax) * 0.5;
				double halfRange = DepthColorRange * 0.5;
				double low = center + DepthColorCenterOffset - halfRange;
				double high = center + DepthColorCenterOffset + halfRange;
				int[] colors = pb.getPalette().getColors();
				List<string> labels = LocalGeometry.calcLabels(low * 0.01, high * 0.01, colors.Length);
				return new PaletteLegend(GetLabel(), "Depth", colors, labels, false);
			}

			if (ColorType == CType.Intensity)
			{
				// The intensity range comes from the two GL fractions converted back to real
				// values, and unlike depth the labels are not scaled.
				double low = GlIntensityToReal(intensityfrac0);
				double high = GlIntensityToReal(intensityfrac1);
				int[] colors = pb.getPalette().getColors();
				List<string> labels = LocalGeometry.calcLabels(low, high, colors.Length);
				return new PaletteLegend(GetLabel(), "Intensity", colors, labels, false);
			}

			return null;
		}

        /// <summary>
        /// Holds a single cell size in metres, defaulting to 1.
        /// </summary>
        class HeatMapDtmSettings : Host
        {
            public double cellsize_m = 1;
            public void ExposeGui(Handler v)
            {
                v.DoubleWithXYUnit("Cell size", ref cellsize_m);
            }
        }

        class InterpolatedGeotiffSettings : Host
        {
            List<EBoundingBox> boxes;
            public double cellsize_m = 1;
            public ExportFileName nn = new ExportFileName();

            public InterpolatedGeotiffSettings(List<EBoundingBox> boxes)
            {
                // Boxes are sorted by descending area dx*dy, so boxes[0] is the largest and is the
                // one used to size the image.
                this.boxes = boxes.OrderByDescending(k => k.dx * k.dy).ToList();
            }

            public void ExposeGui(Handler v)
            {
                v.DoubleWithXYUnit("Cell size", ref cellsize_m);
                v.Label("|Q", getImageSizeString());
                v.Separator("11");
                nn.ExposeGui(v);
            }

            private string getImageSizeString()
            {
                // The metre cell size is multiplied by 100 to match the box units. Example: a
                // snapped box 5000 by 2000 with cell size 1 m gives 50 x 20 pixels; the casts
                // truncate any fraction.
                double cellSize = 100 * cellsize_m;
                EBoundingBox bb_snap = boxes[0].snapToBound(cellSize);
                int imgWidth = (int)(bb_snap.dx / cellSize);
                int imgHeight = (int)(bb_snap.dy / cellSize);
                return imgWidth + " x " + imgHeight + " pixels";
            }
        }
        /// <summary>
        /// Export source for a memory cloud; createPointIterator ignores its arguments and always
        /// returns an ExportJob over this cloud.
        /// </summary>
        class MemCloudSourceDescriptor : SourceDescriptor
		{
			MemoryPointCloud pc;

			public MemCloudSourceDescriptor(MemoryPointCloud pc, string category)
				: base("Point cloud (Memory)", pc.GetLabel(), category,
					PointArrangement.Cloud)
			{
				this.pc = pc;
			}

			public override IPointIterator createPointIterator(IPointEater bw, SourceSettings ss, CustomArgs ca)
			{
				return new ExportJob(pc);
			}

			public override void getIntensityOptions(List<string> v)
			{
				v.Add("Intensity");
			}

			public override void getRgbOptions(List<string> v)
			{
				v.Add("RGB");
			}
		}

        /// <summary>
        /// Static, so one colour set is shared by every MemoryPointCloud.
        /// </summary>
        private static AlvetroGraphColors solidColors = new AlvetroGraphColors();


		class ExportJob : IPointIterator
		{
			private readonly MemoryPointCloud pc;

			public ExportJob(MemoryPointCloud pc)
			{
				this.pc = pc;
			}

			/// <summary>
			/// Writes every point from getPointsAll, scaling coordinates by 0.01, building the
			/// colour from r, g and b, and casting intensity to float. The same iteratept object is
			/// refilled and passed for each point. Returns null when the loop finishes.
			/// </summary>
			public string run(progressCallback cb, IPointEater writer)
			{
				bool del, inl;
				pc.getAttributePresence(out del, out inl);

				iteratept v = new iteratept();

				foreach (rgbiPoint rpi in pc.getPointsAll())
				{
					v.x = rpi.x * 0.01;
					v.y = rpi.y * 0.01;
					v.z = rpi.z * 0.01;
					// Color.FromArgb throws ArgumentException if any channel lies outside 0 to
					// 255.
					v.c = System.Drawing.Color.FromArgb((int)rpi.r, (int)rpi.g, (int)rpi.b);
					v.i = (float)rpi.i;

					writer.writep(v);
				}

				return null;
			}
        }

        /// <summary>
        /// Import factory that reports the object name, supplies an ImportTemplate and creates an
        /// empty MemoryPointCloud.
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName()
            {
                return "Point Cloud";
            }

            public override EImportTemplate CreateImportableTemplate()
            {
                return new ImportTemplate();
            }

            public override Importable CreateImportableInstance()
            {
                return new MemoryPointCloud();
            }
        }

        /// <summary>
        /// Read-only display of two heading, roll and pitch sets plus the fit statistics; values
        /// use the "0.##" format, so 12.345 shows as "12.35".
        /// </summary>
        class DirectionVector : Host
        {
            public double headingVertical;
            public double rollVertical;
            public double pitchVertical;

            public double headingHorizontal;
            public double rollHorizontal;
            public double pitchHorizontal;

            public double stdForFit;

            public int numberOfPoints;  

            public void ExposeGui(Handler v)
            {
                string txt_vert = " The selected points is projected to a plane wherefrom the rotation is calculated. ";
                v.Label(txt_vert);

                string txt_selectedPlane = " Projected to a vertical plane. ";
                v.Label(txt_selectedPlane);

                string txt_heading = " Heading : " + headingVertical.ToString("0.##");
                v.Label(txt_heading);

                string txt_roll = " Roll : " + rollVertical.ToString("0.##");
                v.Label(txt_roll);

                string txt_pitch = " Pitch : " + pitchVertical.ToString("0.##");
                v.Label(txt_pitch);

                string txt_selectedPlanes = " Projected to a horizontal plane. ";
                v.Label(txt_selectedPlanes);

                string txt_heading2 = " Heading : " + headingHorizontal.ToString("0.##");
                v.Label(txt_heading2);

                string txt_roll2 = " Roll : " + rollHorizontal.ToString("0.##");
                v.Label(txt_roll2);

                string txt_pitch2 = " Pitch : " + pitchHorizontal.ToString("0.##");
                v.Label(txt_pitch2);

                string txt_numpoints = " Number of points : " + numberOfPoints.ToString();
                v.Label(txt_numpoints);

                string txt_std = " Std of fit : " + stdForFit.ToString("0.##");
                v.Label(txt_std);
            }
        }

        class SnapWallParameters : Host
        {
            public bool applyDatum = true;
            public int targetAxis = 0;
            public int FittingMethod = 0;
            public double datum = 0.0;
            public bool raiseToVertical = false;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                // targetAxis 0 is X and 1 is Y.
                v.Radio("Snap to axis", ref targetAxis, new List<string>() { "X", "Y" });

                // The caption names the other axis: snapping to X edits a Y coordinate and
                // snapping to Y edits an X coordinate. It is worked out each time ExposeGui runs.
                string datumCaption = (targetAxis == 0 ? "Y" : "X");
                v.Check("Raise to Vertical", ref raiseToVertical);
                v.Check("Apply target " + datumCaption + " coordinate", ref applyDatum);
                // applyDatum is passed as the final argument of the coordinate field.
                v.DoubleWithXYUnit(datumCaption + " Coordinate", ref datum, 1.0, null, applyDatum);
            }
        }

        class LevelToSelectionParameters : Host
        {
            public bool applyDatum = false;
            public double datum = 0.0;

            public void ExposeGui(SelroNor.AutoControl.Handler v)
            {
                v.Check("Apply Datum", ref applyDatum);
                // applyDatum is passed as the final argument of the Z datum field.
                v.DoubleWithZUnit("Datum", ref datum, 1.0, null, applyDatum);
            }
        }
        /// <summary>
        /// Pairs a point array with a bounding box; the array starts null and the box starts as a
        /// new, empty box.
        /// </summary>
        class PointBlock
        {
            public EVector3D[] a = null;
            public EBoundingBox bb = new EBoundingBox();
        }


		/// <summary>
		/// The removed-point count is read once in the constructor, so later changes to
		/// OptmizedPointsCount do not show on the form.
		/// </summary>
		class OptimizeApplyForm : Host
		{
			MemoryPointCloud host;
			int pointCount;

			public OptimizeApplyForm(MemoryPointCloud h)
			{
				host = h;
				pointCount = host.OptmizedPointsCount;
			}

			public void ExposeGui(Handler v)
			{
				v.LabelHeader("Removed " + EUtil.Format(pointCount) + " points");
				v.Label("Click OK to apply the optimization and cancel to discard it.");

				SelroNor.AutoControl.exposeaction e = v.action;
			}
		}

		/// <summary>
		/// Adds up processed points across calls and reports the fraction done, rounded to two
		/// decimals: 2500 of 10000 reports 0.25.
		/// </summary>
		public class OptimizeProgressHandler
		{
			private ThreadInfo info;
			private int totalPoints;
			private int handled;

			/// <summary>
			/// Abort is public and is not read inside this class.
			/// </summary>
			public bool Abort;

			public OptimizeProgressHandler(ThreadInfo threadInfo, int points)
			{
				info = threadInfo;
				totalPoints = points;
			}

			public void Handle(int noPoints)
			{
				handled += noPoints;
				// With totalPoints 0 the float division gives NaN or infinity rather than
				// throwing.
				float progress = (float)handled / (float)totalPoints;
				// The null-conditional call skips reporting when no ThreadInfo was given.
				info?.onProgress(Math.Round((double)progress, 2), "Optimizing points");
			}
		}

		/// <summary>
		/// Static, so the current tool is one value shared by all point clouds.
		/// </summary>
		private static PointCloudTools __curentTool = PointCloudTools.None;

		/// <summary>
		/// Starts out pointing at null, and a WeakReference does not keep its target alive.
		/// </summary>
		private static WeakReference pointCloudRoot_wr = new WeakReference(null);

        /// <summary>
        /// Undo entry holding two cloud strings; ToString returns the name given to the
        /// constructor.
        /// </summary>
        class PointCloudFullUndoEvent : UserEvent
		{
			public string name;
			public string redoCloud, undoCloud;

			public PointCloudFullUndoEvent(Undoable u, string text)
				: base(u)
			{
				name = text;
			}

			public override string ToString()
			{
				return name;
			}
		}

		/// <summary>
		/// Undo entry for a combined transform: matrix, pivot and translation offset.
		/// </summary>
		class PointCloudTransformEvent : UserEvent
		{
			public string name;
			public EMatrix3D matrix;
			public EVector3D pivot, offset;

			public PointCloudTransformEvent(Undoable u, string name, EMatrix3D matrix, EVector3D pivot,
				EVector3D translation)
				: base(u)
			{
				this.name = name;
				this.matrix = matrix;
				this.pivot = pivot;
				offset = translation;
			}

			public override string ToString()
			{
				return name;
			}
		}

		class PointCloudRotaionEvent : UserEvent
		{
			public string name;
			public EMatrix3D matrix;
			public EVector3D pivot;

			public PointCloudRotaionEvent(Undoable u, string name, EMatrix3D matrix, EVector3D pivot)
				: base(u)
			{
				this.name = name;
				this.matrix = matrix;
				this.pivot = pivot;
			}

			public override string ToString()
			{
				return name;
			}
		}

		class PointCloudTranslateEvent : UserEvent
		{
			public string name;
			public EVector3D offset;

			public PointCloudTranslateEvent(Undoable u, string name, EVector3D offset)
				: base(u)
			{
				this.name = name;
				this.offset = offset;
			}

			public override string ToString()
			{
				return name;
			}
		}

		/// <summary>
		/// Holds the old and new pivot centres, which are set after construction; its text is
		/// fixed.
		/// </summary>
		class PointCloudPivotMoveEvent : UserEvent
		{
			public EVector3D oldCenter, newCenter;

			public PointCloudPivotMoveEvent(Undoable u)
				: base(u)
			{
			}


			public override string ToString()
			{
				return "Point cloud: Moved pivot";
			}
		}

        /// <summary>
        /// Combines the transform controls and the output file name, with a separator between them.
        /// </summary>
        class XyzSettings : Host
        {
            public TransformerUI transformer = new TransformerUI();
            public ExportFileName nn = new ExportFileName();

            public void ExposeGui(Handler v)
            {
                transformer.ExposeGui(v);
                v.Separator("11");
                nn.ExposeGui(v);
            }
        }

        class ImportTemplate : EImportTemplate
		{
			/// <summary>
			/// Each column is kept as a string; the Description texts say -1 or empty marks a
			/// missing column.
			/// </summary>
			[DisplayName("X"), Category("Columns"), PropertyOrder(0),
			 Description("X Column")]
			public string X { get { return m_sX; } set { m_sX = value; } }

			[DisplayName("Y"), Category("Columns"), PropertyOrder(0),
			 Description("Y Column")]
			public string Y { get { return m_sY; } set { m_sY = value; } }

			[DisplayName("Z"), Category("Columns"), PropertyOrder(0),
			Description("Z Column, -1 or empty if there's no depth")]
			public string Z { get { return m_sZ; } set { m_sZ = value; } }

			[DisplayName("Red"), Category("Columns"), PropertyOrder(0),
			 Description("Red Column, -1 or empty if no Red")]
			public string R { get { return m_sR; } set { m_sR = value; } }

			[DisplayName("Green"), Category("Columns"), PropertyOrder(0),
			 Description("Green Column, -1 or empty if there's no Green")]
			public string G { get { return m_sG; } set { m_sG = value; } }

			[DisplayName("Blue"), Category("Columns"), PropertyOrder(0),
			 Description("Blue Column, -1 or empty if there's no blue")]
			public string B { get { return m_sB; } set { m_sB = value; } }

			[DisplayName("Intensity"), Category("Columns"), PropertyOrder(0),
			 Description("Intensity Column, -1 or empty if there's no intensities")]
			public string I { get { return m_sI; } set { m_sI = value; } }

			/// <summary>
			/// This property is a wrapper around m_bGeographic.
			/// </summary>
			[DisplayName("Lat/Long"), Category("Geodesy"), PropertyOrder(0),
			 Description("If the file you are importing is geographical coordinates, in degrees.")]
			public bool damnedshit { get { return m_bGeographic; } set { m_bGeographic = value; } }

			public string m_sX = "";
			public string m_sY = "";
			public string m_sZ = "";
			public string m_sR = "";
			public string m_sG = "";
			public string m_sB = "";
			public string m_sI = "";
			public bool m_bGeographic = false;

			/// <summary>
			/// Columns are added in the fixed order X, Y, Z, Red, Green, Blue, Intensity.
			/// </summary>
			public override void GetColumnNames(ColumnList cl)
			{
				cl.Add(m_sX, "X");
				cl.Add(m_sY, "Y");
				cl.Add(m_sZ, "Z");
				cl.Add(m_sR, "Red");
				cl.Add(m_sG, "Green");
				cl.Add(m_sB, "Blue");
				cl.Add(m_sI, "Intensity");
			}

			public ImportTemplate()
				: base(null)
			{
			}

			/// <summary>
			/// Base data is serialized first; missing values default X, Y and Z to columns "1", "2"
			/// and "3", the colour and intensity columns to empty, and Geographic to false.
			/// </summary>
			public override void Serialize(ESerializer ser)
			{
				base.Serialize(ser);

				ser.SerializeString(ref m_sX, "X", "1");
				ser.SerializeString(ref m_sY, "Y", "2");
				ser.SerializeString(ref m_sZ, "Z", "3");
				ser.SerializeString(ref m_sR, "R", "");
				ser.SerializeString(ref m_sG, "G", "");
				ser.SerializeString(ref m_sB, "B", "");
				ser.SerializeString(ref m_sI, "I", "");
				ser.SerializeBool(ref m_bGeographic, "Geographic", false);
			}
		}

		/// <summary>
		/// Option for loading point clouds.
		/// </summary>
		class LoadPointCloudsOption : DropOption
		{
			/// <summary>
			/// The whole list is passed to LoadPcFiles when the option runs.
			/// </summary>
			public List<string> pcfiles;

			public override string getDescription()
			{
				return "Load point clouds";
			}

			public override void executeOption()
			{
				MemoryPointCloud.LoadPcFiles(pcfiles);
			}
		}


        /// <summary>
        /// Lazy adapter that reads the given lists directly when enumerated, without copying them.
        /// </summary>
        class converter : IEnumerable<rgbiPoint>
		{
			IList<EVector3D> vp;
			List<double> vi;

			public converter(IList<EVector3D> vp, List<double> vi)
			{
				this.vp = vp;
				this.vi = vi;
			}

			public IEnumerator<rgbiPoint> GetEnumerator()
			{
				return new W(vp, vi);
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			private class W : IEnumerator<rgbiPoint>
			{
				/// <summary>
				/// Starts before the first element, so Current is valid only after MoveNext has
				/// returned true.
				/// </summary>
				int i = -1;
				IList<EVector3D> vp;
				IList<double> vi;

				public W(IList<EVector3D> vp, IList<double> vi)
				{
					this.vp = vp;
					this.vi = vi;
				}

				public rgbiPoint Current
				{get {
					rgbiPoint p = default(rgbiPoint);
					p.x = vp[i].x;
					p.y = vp[i].y;
					p.z = vp[i].z;
					// Intensity is taken only when the intensity list has exactly as many entries
					// as points; otherwise p.i keeps its default.
					if (vi != null && vi.Count == vp.Count)
						p.i = vi[i];
					return p;
				}}

				object IEnumerator.Current
				{get { return Current; }}

				public void Dispose()
				{
				}

				public bool MoveNext()
				{
					i++;
					// Returns false once i reaches the count; an empty list ends on the first
					// call.
					return i < vp.Count;
				}

				public void Reset()
				{
					i = -1;
				}
			}
		}


		private partial class LasFile
		{
			string _inPath;
			laszip_dll _lazReader;
			ulong _numberOfPoints;
			/// <summary>
			/// These properties dereference _lazReader, which is only assigned inside Load.
			/// </summary>
			public bool HasColor { get { return _lazReader.HasRGB; } }
			public bool HasGPSTime { get { return _lazReader.HasGPSTime; } }
			public bool HasWavePacket { get { return _lazReader.HasWavePacket; } }

			public SourceTransform t;

			/// <summary>
			/// Returns null when the file cannot be opened, so callers must check before use.
			/// </summary>
			public static LasFile Load(string path, SourceTransform t)
			{
				LasFile f = new LasFile(path, t);
				if (f.Load())
					return f;
				else
					return null;
			}

			bool Load()
			{
				_lazReader = new laszip_dll();
				bool isCompressed;
				int rc = _lazReader.laszip_open_reader(_inPath, out isCompressed);
				// A non-zero return code logs the laszip error text, sets the count to zero and
				// returns false.
				if (rc != 0)
				{
					string err = _lazReader.laszip_get_error();
					GlobalSingleton.LogError("[Squid.LasFile]" + err);
					_numberOfPoints = 0;
					return false;
				}

				// LAS 1.4 files can leave the legacy point count at zero and store the real count
				// in the extended field, so the larger of the two is taken.
				_numberOfPoints = Math.Max((ulong)_lazReader.header.number_of_point_records, _lazReader.header.extended_number_of_point_records);
				return true;
			}

			private LasFile(string path, SourceTransform t)
			{
				_inPath = path;
				this.t = t;
			}
		}
    }
}
