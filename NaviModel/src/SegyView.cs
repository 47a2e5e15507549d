/*
 * Shows SEG-Y trace data in a docked form and rebuilds an in-memory trace line from a linked
 * digitized line when that line is selected and has changed. A timer tick checks the line, its
 * points, thickness, selection and mode, then calls LoadFromDigitizedLine. That method either
 * gathers traces in a corridor along each segment, with distances from the line start, or gathers
 * every trace inside the line's polygon. Both paths hand the result to setSegy, which passes it to
 * the form, queues a progress command and sets the axis mode that getKpRange uses for plot
 * extents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static NaviModel.DataModel;
using SelroNor;
using Alvetro.Common.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using NaviModel.Event;
using NaviModel.Segy;

namespace NaviModel
{
	public class SegyView: ENMSelectable,TimerTarget
	{
        SegyForm form;
        public enum ViewType
        {
			SegyFileIndex,
			SegyGridLines,
			VerticalDigitizedLine,
			HorizontalDigitizedLine
		}

		public enum DigiLineMode 
		{
			TracesUnderLine,
			TracesInsideRegion
		};
		/// <summary>
		/// Event type cached by getTargetEventType so the user is asked only until one is chosen;
		/// serialized as "EventTarget".
		/// </summary>
		private NMReference<NaviModel.Event.EventType> wpTarget = new NMReference<NaviModel.Event.EventType>();

		static public string s_GetTypeName() { return "SegyView"; }

		public override string GetTypeName() { return s_GetTypeName(); }

        NMSegYFile segyfile;

        public string paletteName = "GreyScale";
        /// <summary>
        /// File index numbers of the traces currently shown; the loaders compare its count with a
        /// new selection to decide whether to reload.
        /// </summary>
        List<int> profiletraceIndex = new List<int>();

        /// <summary>
        /// Corridor width in metres; loadTracesForProfile multiplies it by 100 because line points
        /// are in centimetres.
        /// </summary>
        public double thickness_m = 1.0;
        public double horizontalDepth_m = 1.0;
		NMReference<EDigitizedLine> lineq = new NMReference<EDigitizedLine>();
		/// <summary>
		/// Distance in metres of each selected trace from the line start, in selection order;
		/// getKpRange takes its min and max for the Distance axis.
		/// </summary>
		List<double> distanceAlongLine = new List<double>();
		public List<SegY.TraceHeader> horizontalLayerHeaders;
		/// <summary>
		/// Distance in metres keyed by trace file index; getDistance returns 0 for indexes not in
		/// the map.
		/// </summary>
		Dictionary<int,double> fileIndexToDistance = new Dictionary<int,double>();

		public ViewType viewType = ViewType.SegyFileIndex;
		public AxisMode axismode = AxisMode.TraceIndex;
		public DigiLineMode drawmode = DigiLineMode.TracesUnderLine;

		public enum AxisMode
		{
			TraceIndex,Runline,Distance,GridLines3D,Horizontal
		};

		/// <summary>
		/// Registering as a timer target is what makes onTick run and drive loading from the
		/// digitized line.
		/// </summary>
		public SegyView()
        {
			EModel.Name = "SEG-Y View";
			GlobalSingleton.DataModel.addTimerTarget(this);
		}

		/// <summary>
		/// Creates the form once and reuses it; setSegy uses the field directly, so this must run
		/// before any load.
		/// </summary>
		public override EDockForm getForm()
		{
            if (form == null)
            {
                form = new SegyForm(this);
            }
			return form;
		}

        protected override void getPropertyFlags(PropertyFlags pf)
        {
			pf.hasVisible = false;
		}

		/// <summary>
		/// Collects every trace whose position lies inside the line's points taken as a polygon,
		/// for the Horizontal axis mode.
		/// </summary>
		private void loadTracesInsideRegion(EDigitizedLine DigitizedLi)
		{
			NMSegYFile file = getSegYFile(DigitizedLi);
			if (file == null)
				return;

			Alvetro.Common.MGeometry.EPolygon2D polyline = new Alvetro.Common.MGeometry.EPolygon2D(DigitizedLi.m_vPointList_cm);
			List<int> newProfileTraceIndex = new List<int>();
			List<SegY.TraceHeader> newDataPackets = new List<SegY.TraceHeader>();
			for (int i = 0; i < file.TraceHeaders.Length; i++)
			{
				if (file.TraceHeaders[i] != null)
				{
					// Trace positions are in metres and polygon points in centimetres, so both
					// coordinates are scaled by 100 before the test.
					double east = file.TraceHeaders[i].pos_m.x * 100;
					double north = file.TraceHeaders[i].pos_m.y * 100;
					if (polyline.Contains(east, north))
					{
						newProfileTraceIndex.Add(file.TraceHeaders[i].file_Index_number);
						newDataPackets.Add(file.TraceHeaders[i]);
					}
				}
			}

			// && binds tighter than ||, so this reloads when the count changed and exceeds 10, or
			// whenever the axis is not yet Horizontal; small or unchanged selections are skipped
			// while already Horizontal.
			if (newProfileTraceIndex.Count != profiletraceIndex.Count && newProfileTraceIndex.Count > 10
				|| axismode != AxisMode.Horizontal)
			{
				// An empty selection leaves the previous view and fields unchanged.
				if (newDataPackets.Count == 0)
					return;
				profiletraceIndex = newProfileTraceIndex;
				horizontalLayerHeaders = newDataPackets;
				NMSegYLine segyLine = new NMSegYLine("DigitizedLine", newDataPackets, file.FilePath);
				setSegy(segyLine, profiletraceIndex.ToArray(), AxisMode.Horizontal);

				SegYManager segyManager = GlobalSingleton.DataModel.getSelectables<SegYManager>().FirstOrDefault();
				segyManager?.SinglePointsourceFinder.LoadResult(-1, new EVector3D());
			}
		}

		/// <summary>
		/// Returns the first non-line SEG-Y file with headers where a bounding-box corner of either
		/// the line or the file lies inside the other's box; null if none matches.
		/// </summary>
		private NMSegYFile getSegYFile(EDigitizedLine DigitizedLi)
		{
			if (DigitizedLi == null)
				return null;
			EBoundingBox box = DigitizedLi.GetBoundingBox();
			List<NMSegYFile> ListNMSegYFile = GlobalSingleton.DataModel.getSelectables<NMSegYFile>();

			NMSegYFile file = null;
			foreach (var f in ListNMSegYFile)
			{
				if (f == null || f is NMSegYLine)  // Allow only NMSegyFile, NMSegYLine is in memory object
					continue;

				if (f.TraceHeaders == null)
					continue;

				EBoundingBox segyBox = f.GetBoundingBox();
				foreach (EVector2D corner in box.Get2DCorners())
				{
					if (segyBox.IsInside(corner))
					{
						file = f;
						break;
					}
				}
				foreach (EVector2D corner in segyBox.Get2DCorners())
				{
					if (box.IsInside(corner))
					{
						file = f;
						break;
					}
				}
				if (file != null)
					break;
			}

			return file;
		}

		/// <summary>
		/// Walks each segment, keeps traces inside a rotated rectangle around it, and records each
		/// trace's distance along the line. Example: points (0,0) and (1000,0) cm with thickness 1
		/// m give a 1000×100 cm rectangle centred at (500,0); a trace at (3.0, 0.2) m becomes
		/// (300,20) cm, projects to 300 cm, and is stored as 3.0 m.
		/// </summary>
		private void loadTracesForProfile(EDigitizedLine DigitizedLi)
		{
			NMSegYFile file = getSegYFile(DigitizedLi);
			if (file == null)
				return;

			List<int> newProfileTraceIndex = new List<int>();
			List<SegY.TraceHeader> newdataPackets = new List<SegY.TraceHeader>();
			double accumLength = 0;
			List<double> distanceFromStart = new List<double>();
			Dictionary<int,double> fileIndxDist = new Dictionary<int, double>();
			EVector3D runlineCenterPos = new EVector3D();

			for (int j = 0; j < DigitizedLi.m_vPointList_cm.Count - 1; j++)
			{
				EVector2D segment = (DigitizedLi.m_vPointList_cm[j + 1].to2D() - DigitizedLi.m_vPointList_cm[j].to2D());
				var rect = new Alvetro.Common.MGeometry.ERect(DigitizedLi.m_vPointList_cm[j].to2D() + segment * 0.5, segment.Length, thickness_m * 100.0, segment.anglexDEG());
				EVector2D digiDir = (DigitizedLi.m_vPointList_cm[j + 1].to2D() - DigitizedLi.m_vPointList_cm[j].to2D()).normalize();

				for (int i = 0; i < file.TraceHeaders.Length ; i++)
				{
					if (file.TraceHeaders[i] != null)
					{
						double east = file.TraceHeaders[i].pos_m.x * 100;
						double north = file.TraceHeaders[i].pos_m.y * 100;

						// A trace in the overlap of two consecutive segment rectangles is kept
						// only for the first segment, so it is never listed twice.
						if (rect.Contains(east,north) && !fileIndxDist.ContainsKey( file.TraceHeaders[i].file_Index_number))
						{
							// Adds each kept trace's x and y to a running sum passed later to
							// LoadResult.
							runlineCenterPos =new EVector3D(file.TraceHeaders[i].pos_m.x + runlineCenterPos.x, file.TraceHeaders[i].pos_m.y + runlineCenterPos.y,0 );
							newProfileTraceIndex.Add(file.TraceHeaders[i].file_Index_number);
							newdataPackets.Add(file.TraceHeaders[i]);

							EVector2D trace = new EVector2D(east, north);
							// Projection onto the unit segment direction gives the offset from
							// this segment's start; adding accumLength makes it relative to the
							// line start.
							var distanceAlongDigi = digiDir.dot(trace - DigitizedLi.m_vPointList_cm[j].to2D());

							fileIndxDist.Add(file.TraceHeaders[i].file_Index_number, (accumLength + distanceAlongDigi) * 0.01);
							distanceFromStart.Add((accumLength + distanceAlongDigi) * 0.01);
						}
					}
				}
				// Accumulated in centimetres; converted with the 0.01 factor when stored.
				accumLength += segment.Length;
			}

			// Same reload rule as the region path, but for the Distance axis.
			if (newProfileTraceIndex.Count != profiletraceIndex.Count && newProfileTraceIndex.Count > 10
				|| axismode != AxisMode.Distance)
			{
				if (newdataPackets.Count == 0)
					return;
				profiletraceIndex = newProfileTraceIndex;
				NMSegYLine segyLine = new NMSegYLine("DigitizedLine",0, newdataPackets, file.FilePath);
				setSegy(segyLine, profiletraceIndex.ToArray(), AxisMode.Distance);
				SegYManager segyManager = GlobalSingleton.DataModel.getSelectables<SegYManager>().FirstOrDefault();
				segyManager?.SinglePointsourceFinder.LoadResult(profiletraceIndex.Count, runlineCenterPos);
				

				// The distance maps are replaced only on reload, so they stay aligned with the
				// trace line passed to setSegy.
				fileIndexToDistance = fileIndxDist;
				distanceAlongLine = distanceFromStart;

			}
		}
		

		/// <summary>
		/// Hands the trace line to the form, queues a command that reports loading progress, then
		/// stores the line and axis mode used by getKpRange.
		/// </summary>
		internal void setSegy(NMSegYFile segy, int[] traceIndex, AxisMode axisDrawMode = AxisMode.TraceIndex)
        {
            form.setSegy(segy);
			GlobalSingleton.CmdManager.Add("Loading trace data", loadingTracker, form);
            segyfile = segy;
			axismode = axisDrawMode;
        }

		/// <summary>
		/// Runs as a queued command, reporting the form loader's progress every 100 ms until it
		/// reports done.
		/// </summary>
		private void loadingTracker(object param, progressCallback cb)
		{
			SegyForm frm = param as SegyForm;
			do
			{
				cb(frm.getLoader().progress, "Loading traces");
				System.Threading.Thread.Sleep(100);
			} while (!frm.getLoader().done);
		}


		/// <summary>
		/// Line-mode and corridor fields appear only when a line is linked, the corridor only for
		/// TracesUnderLine, and the depth slider only in Horizontal mode.
		/// </summary>
		public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
			dgc.addEnum("Axis Mode", "axismode", "");
			dgc.addTextButton("Palette", getPaletteName, onPaletteClick);
			dgc.addReference("Line", lineq,"", null);
			if( lineq.Target != null){
				dgc.addEnum("Line Mode", "drawmode", "TracesUnderLine collects traces within the corridor under the line.\nTracesInsideRegion collects all the traces inside the region displays a 2D fixed height slice");
				if (drawmode == DigiLineMode.TracesUnderLine)
				{
					dgc.addDoubleWithXYUnit("Line corridor width", "thickness_m", 1.0, "Defines the corridor around the line where traces is collected.");
				}
			}
			if (axismode == AxisMode.Horizontal) {
				dgc.addSliderWithXYUnit("Horizontal Depth", "horizontalDepth_m", 0.0, 100.0, "Defines the depth of the horizontal plane.", false);
			}
        }

        public override void ExposeGui(AutoControl.Handler v)
        {
            base.ExposeGui(v);
			v.RadioEnum("Axis Mode", ref axismode);
        }

		string getPaletteName()
		{
			return paletteName;
		}

		void onPaletteClick()
		{
			PaletteUtil.PickPalette(GetLabel(),setPalette);
		}

		void setPalette(string name)
		{
			paletteName = name;
		}

        internal double getKp(EVector3D pos_m)
        {
			return this.GetDataModel().GetKp(pos_m);
        }

		internal double getDistance(int fileindex)
		{
			if (fileIndexToDistance.ContainsKey(fileindex))
				return fileIndexToDistance[fileindex];
			return 0;
		}


		/// <summary>
		/// Returns plot extents: l and r horizontally, t and b vertically. Vertical range is
		/// samples 0 to maxSamples-1 except in Horizontal mode, which uses northing instead;
		/// unmatched modes return zeros.
		/// </summary>
		internal void getKpRange(int maxSamples,out double l,out double r, out double t, out double b)
		{
			l = 0;
			r = 0;
			t = 0;
			b = 0;

			// Defaults to 0..1 and uses the KP provider's start and end only when it is a runline.
			if ( axismode == AxisMode.Runline)
			{
				l = 0;
				r = 1.0;

				NaviModel.Runline.NMRunline runline = (GetDataModel().GetKpProvider()  as NaviModel.Runline.NMRunline);

				if( runline != null)
				{
					l = runline.StartKP;
					r = runline.EndKP;
				}

				t = 0;
				b = maxSamples-1;
			}
			else if (axismode == AxisMode.TraceIndex)
			{
				// A trace line spans its own file index numbers; a whole file spans 0 to its trace
				// count.
				if (segyfile is NMSegYLine)
				{
					l = (segyfile as NMSegYLine).fileIndexNumber.Min();
					r = (segyfile as NMSegYLine).fileIndexNumber.Max();
				}
				else
				{
					l = 0;
					r = segyfile.traceCount;
				}

				t = 0;
				b = maxSamples-1;
			}
			else if (axismode == AxisMode.GridLines3D)
			{
				if( segyfile is NMSegYLine)
				{
					var segyline = segyfile as NMSegYLine;
					// Inline views span cross-line numbers, cross-line views span inline numbers;
					// other modes leave 0..0.
					if (segyline.mode == NMSegYFile.LineMode.InLine)
					{
						l = segyline.traceHeaders.Min(x=>x.cross_line_number);
						r = segyline.traceHeaders.Max(x=>x.cross_line_number);
					}
					else if( (segyfile as NMSegYLine).mode == NMSegYFile.LineMode.CrossLine)
					{
						l = segyline.traceHeaders.Min(x=>x.in_line_number);
						r = segyline.traceHeaders.Max(x=>x.in_line_number);
					}
				}

				t = 0;
				b = maxSamples-1;
			} else if ( axismode == AxisMode.Distance)
			{
				if (distanceAlongLine.Count > 0)
				{
					l = distanceAlongLine.Min();
					r = distanceAlongLine.Max();
				}
				t = 0;
				b = maxSamples - 1;
			}else if( axismode == AxisMode.Horizontal && horizontalLayerHeaders != null)
			{
				// Coordinates with an absolute value at or below Double.Epsilon are left out, so
				// unset zero positions do not stretch the extents.
				l = horizontalLayerHeaders.Where(x => Math.Abs( x.pos_m.x)>Double.Epsilon).Min(x => x.pos_m.x);
				r = horizontalLayerHeaders.Where(x => Math.Abs(x.pos_m.x) > Double.Epsilon).Max(x => x.pos_m.x);
				t = horizontalLayerHeaders.Where(x => Math.Abs(x.pos_m.y) > Double.Epsilon).Min(x => x.pos_m.y);
				b = horizontalLayerHeaders.Where(x => Math.Abs(x.pos_m.y) > Double.Epsilon).Max(x => x.pos_m.y);
			}
		}

        /// <summary>
        /// Keys and defaults here set what older saved projects load as.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
			base.Serialize(ser);
			ser.SerializeReference(wpTarget, "EventTarget");
			ser.SerializeEnum_Int<AxisMode>("AxisMode", ref axismode, AxisMode.TraceIndex);
			ser.SerializeEnum_Int<DigiLineMode>("DrawMode", ref drawmode, DigiLineMode.TracesUnderLine);
			ser.SerializeString(ref paletteName, "PaletteName", "GreyScale");
			ser.SerializeDouble(ref horizontalDepth_m, "HorizontalDepthValue", 0.0);
			ser.SerializeDouble(ref thickness_m, "Thickness", 1.0);
			ser.SerializeReference(lineq, "SelectionLine");
		}

		/// <summary>
		/// Returns the cached event type, or asks the user where to put events and caches the
		/// answer; Cancel returns null without caching.
		/// </summary>
		public NaviModel.Event.EventType getTargetEventType()
		{
			var target = wpTarget.Target;
			if (target != null)
				return target;

			var eventtypelist = GetDataModel().getSelectables<NaviModel.Event.EventType>();

			if (eventtypelist.Count == 0)
			{
				target = createNewEventTarget();
			}
			else if (eventtypelist.Count == 1)
			{
				// Button indexes follow the '|'-separated order: 0 creates a new type, 1 uses the
				// existing one, 2 cancels.
				var ret = EMessageBox.Show("Where to put events?", "Add event", "New event type|" + eventtypelist[0].GetLabel()+"|Cancel");

				if (ret == 2)
					return null;

				if (ret == 0)
					target = createNewEventTarget();

				if (ret == 1)
					target = eventtypelist[0];

			}
			else if (eventtypelist.Count > 1)
			{
				var ret = EMessageBox.Show("Where to put events?", "Add event", "New event level|Select target|Cancel");

				if (ret == 2)
					return null;

				if (ret == 0)
					target = createNewEventTarget();

				if (ret == 1)
				{
					target = GetDataModel().getSelectableFromUser<NaviModel.Event.EventType>("Target type", GlobalSingleton.MF);
				}
			}

			wpTarget.Target = target;
			return target;
		}

		

		/// <summary>
		/// Creates a "Seg-Y" collection with a "Markings" type carrying an empty "Comment" value,
		/// asking the event manager to create itself if needed.
		/// </summary>
		private NaviModel.Event.EventType createNewEventTarget()
		{
			var ec = GetDataModel().GetEventManager(true).AddEventCollection("Seg-Y");
			var et = ec.AddEventType("Markings");
			et.AddStaticValue("Comment", "");
			return et;
		}

		/// <summary>
		/// The fingerprint combines the line, a sum of its point coordinates, thickness, selection
		/// state and draw mode; loading runs only when it changed and the line is selected.
		/// </summary>
		void TimerTarget.onTick()
		{
			if( lineq.Target != null)
			{
				bool isDirty = DirtyCheck.begin(this, "digitizedLine")
					.add(lineq.Target)
					.add(lineq.Target.m_vPointList_cm.Sum(x=> x.x+ x.y +x.z))
					.add(thickness_m)
					.add(lineq.Target.IsSelected())
					.add(drawmode)
					.isDirty();
				if(isDirty && lineq.Target.IsSelected())
				{
					LoadFromDigitizedLine();
				}
			}
		}

		/// <summary>
		/// Only the loader that matches drawmode runs.
		/// </summary>
		void LoadFromDigitizedLine()
		{
			if (drawmode == DigiLineMode.TracesUnderLine)
			{
				loadTracesForProfile(lineq.Target);
			}
			if( drawmode == DigiLineMode.TracesInsideRegion)
			{
				loadTracesInsideRegion(lineq.Target);
			}
		}
	}
}
