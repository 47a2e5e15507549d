/*
 * Wraps one stored navigation block as a tree entry that can show its properties, context menu,
 * sensor graphs and 3D previews. The constructor names the entry from the block. Later calls read
 * the block through the inherited entry field and cast it to the block type. Building the context
 * menu and dispatching its commands walk the same conditional item order, so a clicked index can
 * be counted down to its handler. Previews load the position track and beam points into fields
 * that DrawGL and GetBoundingBox read. An uncertainty pass perturbs sensor inputs and stores
 * per-beam error sizes for drawing, and nested readers collect pipetracker and track records
 * through reader callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;


namespace NaviModel {
	public class NEBlock : NEEntry {

		/// <summary>
		/// Builds the display name, adding " (Runline)" for runline blocks. It is used both at
		/// construction and in doUpdateDB, so a renamed or retyped block gets the same label rule.
		/// </summary>
		private static string getName(SelroNor.NaviEditBlock block) {
			return block.name + (block.blockType == SelroNor.NEDBAccess.blockTypes.NEDB_RUNLINE ? " (Runline)" : "");
		}

		/// <summary>
		/// Track preview. It is null while the preview is off, and it is read by drawing, bounding
		/// box, mouse picking and polyline collection.
		/// </summary>
		public CaltaTec.EPolyline3D posLine;
		/// <summary>
		/// Beam point preview in centimetres, or null while it is off. The context menu uses its
		/// nullness as the checked state.
		/// </summary>
		public List<Alvetro.Common.MGeometry.EVector3D> beamLine;
		/// <summary>
		/// Box around beamLine. When it is set, GetBoundingBox prefers it over the track.
		/// </summary>
		Alvetro.Common.MGeometry.EBoundingBox beamBoundingBox;

		/// <summary>
		/// One sampled beam position and the extent of its perturbation spread, both in
		/// centimetres, drawn as a scaled sphere by DrawGL.
		/// </summary>
		private class uncertaintyInfo  {
			public Alvetro.Common.MGeometry.EVector3D  beam_cm;
			public Alvetro.Common.MGeometry.EVector3D err_cm;
		}

		public NEBlock(SelroNor.NaviEditBlock block) : base(getName(block), block) {
		}

		/// <summary>
		/// Fills MinKP and MaxKP once, from the z values of the primary navigation track, and only
		/// when MinKP is still NaN. With an empty track the two stay at Double.MaxValue and
		/// Double.MinValue.
		/// </summary>
		internal void threadedLoad() {
			var bl = entry as SelroNor.NaviEditBlock;
			if (double.IsNaN(bl.MinKP)) {
				var track = bl.getSensorData(SelroNor.NaviEditBlock.Sensors.Primary_Navigation);
				bl.MinKP = Double.MaxValue;
				bl.MaxKP = Double.MinValue;
				foreach (var td  in track) {
					var z = td.z;
					if (z < bl.MinKP) bl.MinKP = z;
					if (z > bl.MaxKP) bl.MaxKP = z;
				}
			}
		}

		public override string GetLabel() {
			return this.EModel.Name;
		}

		public override void GetTreeNodeInfo(SelroNor.TreeNodeInfo tni) {
			base.GetTreeNodeInfo(tni);
			tni.sequenceMessage = "";
			getSequenceInfo(tni);
		}

		/// <summary>
		/// Runline blocks, and entries that are not blocks, get no sequence state or duration.
		/// </summary>
		bool sequenceIsRelavantForType() {
			var block = this.getEntry(this);
			if (block == null)
				return false;
			if (block.blockType == SelroNor.NEDBAccess.blockTypes.NEDB_RUNLINE)
				return false;
			return true;
		}

		/// <summary>
		/// Marks whether a directly adjacent block continues this one in time. For the block with
		/// no successor in the chain, it also walks back to the first block and writes the total
		/// chain duration from the first block's start to this block's end. Only the last block of
		/// a chain carries that duration message.
		/// </summary>
		void getSequenceInfo(SelroNor.TreeNodeInfo tni) {
			if (sequenceIsRelavantForType() == false)
				return;

			NEBlock prev=null;
			NEBlock next=null;
			getSequenceNeighbors(this, out prev, out next);

			tni.sequenceState = SelroNor.TreeNodeInfo.eSequenceState.none;
			if (prev != null)
				tni.sequenceState |= SelroNor.TreeNodeInfo.eSequenceState.previous;
			if (next != null)
				tni.sequenceState |= SelroNor.TreeNodeInfo.eSequenceState.next;

			// Only "none" or "previous alone" reach here, which means this block ends its chain.
			if (tni.sequenceState == SelroNor.TreeNodeInfo.eSequenceState.none || tni.sequenceState == SelroNor.TreeNodeInfo.eSequenceState.previous) {
				NaviModel.NEBlock curr=this;
				// Steps back one sibling at a time until no earlier sibling is in sequence, so
				// curr becomes the chain's first block.
				while(true) {
					getSequenceNeighbors(curr, out prev, out next);
					if (prev == null)
						break;
					curr = prev;
				}

				var tFirst = getEntry(curr);
				var tLast  = getEntry(this);
				if (tFirst == null)
					return;
				if (tLast == null)
					return;

				var time = tLast.EndTime - tFirst.StartTime;
				tni.sequenceMessage = Alvetro.Utils.EUtil.formatTimeSpan(time);
			}
		}

		/// <summary>
		/// Takes the tree siblings and keeps each one only if the timing test links it to curr in
		/// the right direction.
		/// </summary>
		private void getSequenceNeighbors(NaviModel.NEBlock curr, out NaviModel.NEBlock prev, out NaviModel.NEBlock next) {
			SelroNor.ESelectable.getPrevNextSiblings(curr, out prev, out next);
			if (!blocksInSequence(prev, curr))
				prev = null;
			if (!blocksInSequence(curr, next))
				next = null;
		}

		/// <summary>
		/// Two blocks are in sequence when a ends within 10 seconds of b starting, in either
		/// direction. Example: a ends at t=100 s and b starts at t=107 s, so |−7| &lt; 10 and they
		/// chain. If b started at t=112 s they would not.
		/// </summary>
		private bool blocksInSequence(NaviModel.NEBlock a, NaviModel.NEBlock b) {
			if (a == null)
				return false;
			if (b == null)
				return false;
			var blA	= getEntry(a);
			var blB = getEntry(b);
			if (blA == null)
				return false;
			if (blB == null)
				return false;
			return Math.Abs((blA.EndTime - blB.StartTime).TotalSeconds) < 10;
		}

		private SelroNor.NaviEditBlock getEntry(NaviModel.NEBlock b) {
			if (b == null)
				return null;
			return b.entry as SelroNor.NaviEditBlock;
		}

		/// <summary>
		/// Rotation definition passed to loadBeams. The setter reloads the beam preview when one is
		/// already shown.
		/// </summary>
		SelroNor.NEDBAccess.rotationMatrixTypes _rotationType = SelroNor.NEDBAccess.rotationMatrixTypes.LLS;
		SelroNor.NEDBAccess.rotationMatrixTypes rotationType {
			get {
				return _rotationType;
			}
			set {
				_rotationType = value;
				onShowPoints(beamLine != null);
			}
		}

		/// <summary>
		/// Filled by onShowUncertainty and drawn by DrawGL.
		/// </summary>
		List<uncertaintyInfo> uncertainteis = new List<uncertaintyInfo>();
		/// <summary>
		/// Passed with beamLine to DrawPointList. It is cleared whenever the beam points or
		/// properties change.
		/// </summary>
		CaltaTec.GLPlayList beamList = new CaltaTec.GLPlayList();

		/// <summary>
		/// The overlap section comes right after the base grid. The color and enum rows name the
		/// members rawBeamColor, trackcolor and rotationType of this class by string, so those
		/// strings must follow any rename.
		/// </summary>
		public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc) {
			var block = this.entry as SelroNor.NaviEditBlock;
			base.GetDynamicGrid(dgc);
			addOverlapInfo(dgc);

			dgc.addCategory("Block");
			dgc.add("File name", block.orgFilename)
				.setDescription("Original file name")
				.setReadOnly(true);

			dgc.add("Block ID", block.ID)
				.setReadOnly(true);

			dgc.addDoubleReadOnly("Size", (double)block.EstimatedSize, "Bytes", 1, "Estimated size of file")
				.setReadOnly(true);

			dgc.add("$KP start", block.MinKP);
			dgc.add("$KP end", block.MaxKP);


			dgc.addColor("Preview point color", "rawBeamColor", "");
			dgc.addColor("Preview track color", "trackcolor", "");
			var dbe = (SelroNor.dynamicEntry)dgc.addEnum("Rotation type", "rotationType", "Definition of rotation matrix used for rawBeams");

			// Changing the rotation type refreshes this entry's node.
			dbe.onChanged += delegate() { Refresh(this); };
			dgc.add("Has Multibeam", block.IsFlagSet(SelroNor.NaviEditBlock.DataFlags.hasPoly) ? "YES" : "NO");
			dgc.add("Has Sidescan", block.IsFlagSet(SelroNor.NaviEditBlock.DataFlags.hasSidescan) ? "YES" : "NO");
			dgc.add("Has Laser", block.IsFlagSet(SelroNor.NaviEditBlock.DataFlags.hasLaser) ? "YES" : "NO");
			dgc.add("Has Pipetracker", block.IsFlagSet(SelroNor.NaviEditBlock.DataFlags.hasPipetracker) ? "YES" : "NO");

			dgc.addCategory("Sound velocity profile");
			dgc.addStringReadOnly("Profile name", block.svpName)
				.setDescription("Sound velocity profile")
				.setReadOnly(true);
			// Position and time of a profile are shown only when exactly one profile is linked.
			if (block.svpCount == 1) {
				dgc.addStringReadOnly("Easting", Alvetro.Utils.EUtil.FormatWithXYUnit(block.svpEasting))
					.setDescription("Easting of sound velocity profile");
				dgc.addStringReadOnly("Northing", Alvetro.Utils.EUtil.FormatWithXYUnit(block.svpNorthing))
					.setDescription("Northing of sound velocity profile");

				dgc.addStringReadOnly("Time", block.svpStartTime.ToStringEE());
			}

			dgc.add("Profile count", block.svpCount)
				.setDescription("Number of linked profiles")
				.setReadOnly(true);
			// A value of 0 means selection by time, and any other value means by distance. For
			// usage, 0 means nearest and any other value means interpolate.
			dgc.addStringReadOnly("Selection", block.profileSelection == 0 ? "By time" : "By distance")
				.setReadOnly(true);

			dgc.addStringReadOnly("Usage", block.profileUsage == 0 ? "Use nearest" : "Interpolate")
				.setReadOnly(true);
		}

		/// <summary>
		/// Shows the gap or overlap with the previous and next tree siblings. It returns without
		/// adding the category when this block has no time range.
		/// </summary>
		private void addOverlapInfo(SelroNor.dynamicGridContent dgc)
		{
			var a = getTimeRange();
			if (a == null)
				return;

			NaviModel.NEBlock prev, next;
			SelroNor.ESelectable.getPrevNextSiblings(this, out prev, out next);
			var rPrev	= prev != null ? prev.getTimeRange() : null;
			var rNext	= next != null ? next.getTimeRange() : null;

			dgc.addCategory("Overlap");

			// The argument order makes delta the earlier block's end minus the later block's start
			// in both calls.
			addOverlap(dgc, "Previous", a, rPrev);
			addOverlap(dgc, "Next", rNext, a);
		}

		/// <summary>
		/// delta is r0's end minus r1's start. Example: the previous block ends at t=100 s and this
		/// one starts at t=98 s, giving delta = 2, shown as "2.000 s overlap". A start at t=103 s
		/// would give −3, shown as "3.000 s gap". An empty value is shown when either range is
		/// missing.
		/// </summary>
		private static void addOverlap(SelroNor.dynamicGridContent dgc, string name, Alvetro.Utils.TimeRange r1, Alvetro.Utils.TimeRange r0) {
			if (r0 == null || r1 == null) {
				dgc.addStringReadOnly(name, "");
				return;
			}

			var delta = (r0.t1 - r1.t0).TotalSeconds;
			if (delta >= 0) {
				dgc.addStringReadOnly(name, delta.ToString("F3")+" s overlap");
				return;
			}
			dgc.addStringReadOnly(name, (-delta).ToString("F3")+" s gap");
		}

		public override void OnPropertyChanged(ref int index) {
			// Any property change clears beamList.
			this.beamList.clear();
		}

		public bool isSvProfileBlock()
		{
			return getBlockType() == SelroNor.NEDBAccess.blockTypes.SOUND_VEL;
		}

		public bool isSurveyBlock()
		{
			return getBlockType() == SelroNor.NEDBAccess.blockTypes.Survey;
		}

		public SelroNor.NEDBAccess.blockTypes getBlockType() {
			return (entry as SelroNor.NaviEditBlock).blockType;
		}


		/// <summary>
		/// Lists one "Show" item per sensor except Multibeam, then a separator and "Open All".
		/// graphMenuItemClicked must count items in this same order.
		/// </summary>
		void getGraphMenuItems(List<string> vals) {
			foreach(SelroNor.NaviEditBlock.Sensors val in Enum.GetValues(typeof(SelroNor.NaviEditBlock.Sensors))) {
				if (val == SelroNor.NaviEditBlock.Sensors.Multibeam)
					continue;
				vals.Add("Show " + val.ToString());
			}
			vals.Add("-");
			vals.Add("Open All");
		}
		/// <summary>
		/// Counts nIndex down over the same sensor order, so index k opens the k-th non-Multibeam
		/// sensor. The separator is not counted, so the index just after the sensors means "Open
		/// All". That path loops over every sensor, and addGraphLine skips Multibeam.
		/// </summary>
		void graphMenuItemClicked(int nIndex) {
			foreach (SelroNor.NaviEditBlock.Sensors val in Enum.GetValues(typeof(SelroNor.NaviEditBlock.Sensors))) {
				if (val == SelroNor.NaviEditBlock.Sensors.Multibeam)
					continue;
				if (nIndex-- == 0)
					addGraphLine(val);
			}
			if (nIndex-- == 0) {
				foreach (SelroNor.NaviEditBlock.Sensors val in Enum.GetValues(typeof(SelroNor.NaviEditBlock.Sensors))) {
					addGraphLine(val);
				}
			}
		}

		/// <summary>
		/// Returns the smallest non-zero absolute step between consecutive x values, capped at 100.
		/// It gives 100 when fewer than two values exist or when all of them are equal. Example: x
		/// = 1.0, 1.3, 1.3, 1.1 gives steps 0.3, 0, 0.2, so the result is 0.2.
		/// </summary>
		private double getSensorError(List<SelroNor.NEDBAccess.timeVector> vec) {
			double err = 100;
			SelroNor.NEDBAccess.timeVector prev = null;
			foreach (var v  in vec) {
				if (prev != null) {
					var diff = Math.Abs(v.x - prev.x);
					if (diff > 0)
						err = Math.Min(diff, err);
				}
				prev = v;
			}
			return err;
		}

		/// <summary>
		/// Reversible perturbations of beam computation inputs. Each step applies the next offset
		/// and reports whether more states remain.
		/// </summary>
		abstract class UncertaintyManipulation {
			protected SelroNor.NaviEditBlock.BeamCollection bc;
			public UncertaintyManipulation( SelroNor.NaviEditBlock.BeamCollection bc) {
				this.bc = bc;
			}

			public abstract bool step();

			/// <summary>
			/// Cycles through three states by cumulative offsets +N, −2N, +N, so the value goes
			/// base+N, base−N, base. It returns true after the first two steps. The third step
			/// restores the base, resets the counter and returns false, so the next step starts a
			/// new cycle.
			/// </summary>
			public abstract class treeStep : UncertaintyManipulation {
				double N;
				int i = 0;

				protected abstract void manipulate(double N);
				public treeStep(SelroNor.NaviEditBlock.BeamCollection bc, double N) : base(bc){
					this.N = N;
				}

				public override bool step() {
					double offset = 0;
					if (i == 0)
						offset = N;
					if (i == 1)
						offset = -2.0 * N;
					if (i == 2)
						offset = N;
					manipulate(offset);
					i++;
					if (i == 3) {
						i = 0;
						return false;
					}
					return true;
				}
			}
			public class travelTime : treeStep {
				SelroNor.NaviEditBlock.BeamCollection.DBScan scan;
				public travelTime(SelroNor.NaviEditBlock.BeamCollection bc, SelroNor.NaviEditBlock.BeamCollection.DBScan scan, double N) : base(bc, N) {
					this.scan = scan;
				}

				/// <summary>
				/// Adds the offset to the travel time of every beam in this one scan.
				/// </summary>
				protected override void manipulate(double N) {
					for (int i = 0 ; i < scan.beams.Length; i++)
						scan.beams[i].travelTime_s += (float) N;
				}
			}

			public class fastList : treeStep {
				SelroNor.NaviEditBlock.fastInterpolatedList lst;

				public fastList(SelroNor.NaviEditBlock.BeamCollection bc, SelroNor.NaviEditBlock.fastInterpolatedList lst, double N) : base(bc,N) {
					this.lst = lst;
				}
				protected override void manipulate(double N) {
					lst.addOffset(N);
				}
			}
			/// <summary>
			/// Chains its three axes like digits. Only after an axis has completed its cycle and
			/// returned false does the next axis take a step.
			/// </summary>
			public class vector : UncertaintyManipulation {
				vector_axis	x, y, z;

				public vector(SelroNor.NaviEditBlock.BeamCollection bc, Alvetro.Common.MGeometry.EVector3D v, double N) : base(bc) {
					x = new vector_axis(bc, v, 0, N);
					y = new vector_axis(bc, v, 1, N);
					z = new vector_axis(bc, v, 2, N);
				}

				public override bool step() {
					if (x.step()) return true;
					if (y.step()) return true;
					if (z.step()) return true;
					return false;
				}

				public class vector_axis : treeStep {
					Alvetro.Common.MGeometry.EVector3D v;
					int axis;
					public vector_axis(SelroNor.NaviEditBlock.BeamCollection bc, Alvetro.Common.MGeometry.EVector3D v, int axis, double N) : base(bc, N) {
						this.v = v;
						this.axis = axis;
					}

					protected override void manipulate(double N) {
						if (axis == 0) v.x += N;
						if (axis == 1) v.y += N;
						if (axis == 2) v.z += N;
					}
				}
			}
		}

    /// <summary>
    /// Estimates per-beam spread for the first scan only. It visits every combination of {+N, −N,
    /// unchanged} across all seven manipulations, in the manner of an odometer, and recalculates
    /// the scan each time. With seven three-state inputs that is 3^7 = 2187 states. The per-beam
    /// minimum and maximum over all states give the error size.
    /// </summary>
    void onShowUncertainty() {
			var block = (SelroNor.NaviEditBlock)this.entry;
			var beam = new SelroNor.NaviEditBlock.BeamCollection(block);
			var scan = beam.scanData[0];
			scan.recalc(beam);

			var manipulations = new List<UncertaintyManipulation>() ;
			double posSigma = getSensorError(block.getSensorData(SelroNor.NaviEditBlock.Sensors.MotionBase));
			manipulations.Add(new UncertaintyManipulation.fastList(beam, beam.vesselInfo.list_roll, 0.1));
			manipulations.Add(new UncertaintyManipulation.fastList(beam, beam.vesselInfo.list_pitch, 0.1));
			manipulations.Add(new UncertaintyManipulation.fastList(beam, beam.vesselInfo.list_gyro, 0.1));
			manipulations.Add(new UncertaintyManipulation.fastList(beam, beam.vesselInfo.list_posE, 0.1));
			manipulations.Add(new UncertaintyManipulation.fastList(beam, beam.vesselInfo.list_posN, 0.1));
			manipulations.Add(new UncertaintyManipulation.fastList(beam, beam.vesselInfo.list_heave, 0.05));
			manipulations.Add(new UncertaintyManipulation.travelTime(beam, scan, 0.02 / 1500.0));


			// Min and max start at the unperturbed results, so the spread is never negative.
			var pointsMax = new Alvetro.Common.MGeometry.EVector3D[scan.beams.Length];
			var pointsMin = new Alvetro.Common.MGeometry.EVector3D[scan.beams.Length];

			for (int i = 0; i < scan.beams.Length; i++) {
				pointsMax[i] = new Alvetro.Common.MGeometry.EVector3D(scan.result[i]);
				pointsMin[i] = new Alvetro.Common.MGeometry.EVector3D(scan.result[i]);
			}

			uncertainteis.Clear();
			while (true) {
				int i;
				// The first manipulation that still has states takes a step. Those before it have
				// just wrapped back to base, which advances the odometer.
				for (i = 0; i < manipulations.Count; i++) {
					if (manipulations[i].step())
						break;
				}
				scan.recalc(beam);
				// When every manipulation has wrapped, all inputs are back at base. The recalc
				// just done restores the original results, and the loop ends without recording
				// that state.
				if (i == manipulations.Count)
					break;

				for (i = 0; i < scan.beams.Length; i++) {
					pointsMin[i] = Alvetro.Common.MGeometry.EVector3D.Min(scan.result[i], pointsMin[i]);
					pointsMax[i] = Alvetro.Common.MGeometry.EVector3D.Max(scan.result[i], pointsMax[i]);
				}
			}
			// Skips filtered beams one at a time. After each kept beam the extra 10 plus the
			// loop's increment move on 11 beams, so only a sparse subset is stored.
			for (int i = 0; i < scan.beams.Length; i++) {
				if (scan.beams[i].filtered) continue;
				var info = new uncertaintyInfo();
				info.beam_cm = new Alvetro.Common.MGeometry.EVector3D(scan.result[i]) * 100;
				info.err_cm = (pointsMax[i] - pointsMin[i]) * 100;
				uncertainteis.Add(info);
				i += 10;
			}
    }

		/// <summary>
		/// Hiding drops the points, box and play list. Showing loads the beams with the current
		/// rotation type, converts them to centimetres, builds their box and redraws every view.
		/// </summary>
		private void onShowPoints(bool show) {
			if (!show) {
				this.beamLine = null;
				this.beamBoundingBox = null;
				beamList.clear();

			} else {
				double sqlTime;
				DateTime start = DateTime.Now;
				var points = (this.entry as SelroNor.NaviEditBlock).loadBeams(out sqlTime, this.rotationType);
				// The logged load time excludes the SQL time reported by loadBeams, which is
				// logged separately.
				GlobalSingleton.LogMessage("Loaded in "+((DateTime.Now - start).TotalSeconds - sqlTime).ToString("F3")+". Plus "+sqlTime.ToString("F3")+" Seconds for SQL");
				var bb = new Alvetro.Common.MGeometry.EBoundingBox();
				foreach (var v  in points) {
					v.Scale(100); // meters --> cm
					bb.Add(v);
				}
				beamLine = points;
				beamBoundingBox = bb;
				if (beamList != null)
					beamList.clear();
				GlobalSingleton.updateAllViews();
			}
		}

		/// <summary>
		/// Menu text order here must match the countdown in OnContextMenuCommand, including every
		/// condition. Separators are not counted there.
		/// </summary>
		public override void GetContextMenuItems(ToolStripItemCollection items) {
			base.GetContextMenuItems(items);
			if (this.getBlockType() == SelroNor.NEDBAccess.blockTypes.Survey) {
				if (this.CanLoadHeaderEditorOrDataEditor(this.DatabaseName, this.ServerName))
				{
					items.Add("Header Editor...");
					items.Add("Data Editor...");
					items.Add(new ToolStripSeparator());
				}
				var tsi = new ToolStripMenuItem();
				tsi.Text = "Preview track";
				tsi.Checked = this.posLine != null;
				items.Add(tsi);

				tsi = new ToolStripMenuItem();
				tsi.Text = "Preview DTM points";
				tsi.Checked = this.beamLine != null;
				items.Add(tsi);

				items.Add(new ToolStripSeparator());
				items.Add("Import track...");
				items.Add("Import MBE points to DTM...");
				NaviModel.SVToolbox.SVToolboxManagerUI svToolboxManager;
				if (hasSvToolboxEnabled(out svToolboxManager))
				{
					items.Add("Import MBE points to DTM and perform SVT computations...");
				}
				items.Add("Import points to Point Cloud (Database)...");
				items.Add("Import points to Point Cloud (Memory)...");
				items.Add("Import Waterfall");
				if (hasPipetrackerData()) items.Add("Import pipetracker...");
				items.Add(new ToolStripSeparator());
			}
			if (getBlockType() == SelroNor.NEDBAccess.blockTypes.NEDB_RUNLINE)
				items.Add("Import runline");
				

			if (getBlockType() == SelroNor.NEDBAccess.blockTypes.NEDB_TRACKLINE) {
				items.Add("Import track...");
			}

			if (DataModel.IsTestVersion()) {
				items.Add("DEBUG Backscatter workbench...");
			}
		}

		/// <summary>
		/// Reports whether any SV toolbox manager exists and returns the first one, or null.
		/// </summary>
		private bool hasSvToolboxEnabled(out NaviModel.SVToolbox.SVToolboxManagerUI svToolboxManager)
		{
			var svTollboxManagers = GlobalSingleton.DataModel.getSelectables<NaviModel.SVToolbox.SVToolboxManagerUI>();
			svToolboxManager = svTollboxManagers.FirstOrDefault();
			return svTollboxManagers.Count > 0;
		}

		/// <summary>
		/// The base consumes its own items first and returns the index relative to this class's
		/// items. Each matching item decrements the index, and the remainder is returned for any
		/// later handler. Each step must stay in the same order and under the same condition as in
		/// GetContextMenuItems.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex) {
			nIndex = base.OnContextMenuCommand(nIndex);
			if (getBlockType() == SelroNor.NEDBAccess.blockTypes.Survey) {
				if (this.CanLoadHeaderEditorOrDataEditor(this.DatabaseName, this.ServerName))
				{
					if (nIndex-- == 0)
						DataModel.onOpenNaviEditHeaderEditor(getID());
					if (nIndex-- == 0)
						DataModel.onOpenNaviEditDataEditor(getID());
				}
				// Both preview items toggle: they show when the current preview is null and hide
				// otherwise.
				if (nIndex-- == 0)
					onPreviewTrack(this.posLine == null);
				if (nIndex-- == 0)
					onShowPoints(this.beamLine == null);
				if (nIndex-- == 0)
					onImportTrack();
				if (nIndex-- == 0)
				    onImportPointsToDTM();

				NaviModel.SVToolbox.SVToolboxManagerUI svToolboxManager;
				if (hasSvToolboxEnabled(out svToolboxManager))
				{
					if (nIndex-- == 0)
						onImportPointsToDTMAndPerformSvtComputations(svToolboxManager);
				}
				if (nIndex-- == 0)
					onImportPointsToNewPointCloud(true, true);
				if (nIndex-- == 0)
					onImportPointsToPointCloud(true, true);
				if (nIndex-- == 0)
					onImportWaterfall();
				if (hasPipetrackerData())
					if (nIndex-- == 0)
						onImportPipetracker();
			}
			if (getBlockType() == SelroNor.NEDBAccess.blockTypes.NEDB_RUNLINE)
				if (nIndex-- == 0)
					onImportRunline();

			if (getBlockType() == SelroNor.NEDBAccess.blockTypes.NEDB_TRACKLINE) {
				if (nIndex-- == 0)
					onImportTrack();
			}

			if (DataModel.IsTestVersion()) {
				if (nIndex-- == 0) {
					NaviModel.Equalization.BackscatterWorkbench.onBackscatterWorkbench(this);
				}
			}
			return nIndex;
		}
		protected override string getFileOrFolderAssociated() {
			return this.getSource();
		}
		/// <summary>
		/// Returns the block's file name, or an empty string when the entry is not a block.
		/// </summary>
		public string getSource() {
			var nl = this.entry as SelroNor.NaviEditBlock;
			if (nl == null)
				return "";
			return nl.fn;
		}

		/// <summary>
		/// Writes the stored file bytes, with the original extension, into a freshly named temp
		/// folder. It then imports that file as if it had been dropped.
		/// </summary>
		private void onImportRunline() {
			var tempFolder = Alvetro.Utils.EUtil.getTempFolder("import_runline_"+DataModel.random.Next());
			var path = tempFolder+"\\"+this.entry.name + ((SelroNor.NaviEditBlock)this.entry).orgFileExt;
			Alvetro.Utils.EFile.WriteAllBytes(path, ((SelroNor.NaviEditBlock)this.entry).getFileData());
			GetDataModel().OnDragDrop(path, false);
		}

		System.Drawing.Color rawBeamColor = System.Drawing.Color.White;
		System.Drawing.Color trackcolor = System.Drawing.Color.Red;

		private void onChangeColor() {
			// The seed uses the low 20 bits of the current ticks. Each channel is drawn from 0 to
			// 254.
			var rnd = new Random((int)(DateTime.Now.Ticks & 0xfffff));
			this.trackcolor = System.Drawing.Color.FromArgb(rnd.Next(255), rnd.Next(255), rnd.Next(255));
			GlobalSingleton.updateAllViews();
		}

		internal int getID() {
			return (this.entry as SelroNor.NaviEditBlock).ID;
		}

		public bool hasPipetrackerData() {
			var bl = (SelroNor.NaviEditBlock)entry;
			return bl.hasPipetracker();
		}

		public bool hasMultibeamData()
		{
			var bl = (SelroNor.NaviEditBlock)entry;
			return bl.hasMultibeamData();
		}

		public bool hasLaserData()
		{
			var bl = (SelroNor.NaviEditBlock)entry;
			return bl.hasLaserData();
		}

		public void onImportPipetracker() {
			this.getParent<NaviModel.NEFolder>().onImportPipetracker(this);
		}

		/// <summary>
		/// Returns null without pipetracker data. Otherwise it reads the external file, converts it
		/// with the model geodesy, and turns each record's integer time into StartTime plus that
		/// many milliseconds. Example: t = 2500 gives StartTime + 2.5 s.
		/// </summary>
		public Alvetro.GeneralObject.GPipe loadPipetrackerData() {
			if (hasPipetrackerData() == false)
				return null;
			var bl = entry as SelroNor.NaviEditBlock;
			var name = bl.orgFilename;
			var time = bl.StartTime;
			var fn = bl.getExternalPath();

			var p = new pipeReader(fn);
			p.run(this.GetDataModel().GetGeodesy());

			Alvetro.GeneralObject.GPipe gPipe = new Alvetro.GeneralObject.GPipe() {
				m_sPath = fn,
				name = name,
				m_vKp = p.kps,
				m_vPointsENZ_cm = p.points,
				m_vQuality = p.qs,
				time = new List<DateTime>(),
				m_vMeta = p.meta
			};
			for (int i = 0; i < p.points.Count; i++) {
				int t = p.times[i];
				var at = time.AddMilliseconds(t);
				gPipe.time.Add(at);
			}

			return gPipe;
		}

		public void onImportPointsToDTM() {
			NaviModel.NEFolder.importblocks(this);
		}

		/// <summary>
		/// The survey is fetched before the user picks blocks. Nothing is imported if the pick is
		/// cancelled or empty, or if there is no survey.
		/// </summary>
		private void onImportPointsToDTMAndPerformSvtComputations(NaviModel.SVToolbox.SVToolboxManagerUI svToolboxManager)
		{
			var nef = this.getParent<NaviModel.NEFolder>();
			if (nef != null)
			{
				var survey = svToolboxManager.GetSurvey();
				var blocks = nef.getSvtBlocksFromUser(this, "Import MBE points to DTM");
				if (blocks == null)
					return;
				if (blocks.Count == 0)
					return;
				if (survey == null)
					return;
				nef.ImportPointsFromSelectedBlocksCmd(blocks, survey, svToolboxManager);
			}
		}

		public void onImportWaterfall() {
			var nef = this.getParent<NaviModel.NEFolder>();
			if (nef != null) {
				nef.onImportWaterfall(this);
			}
		}
		private void onImportPointsToPointCloud(bool laser, bool mbe) {
			var nef = this.getParent<NaviModel.NEFolder>();
			if (nef != null) {
				nef.onImportPointsToPointCloud(this,laser, mbe);
			}
		}
		private void onImportPointsToNewPointCloud(bool laser, bool mbe) {
			var nef = this.getParent<NaviModel.NEFolder>();
			if (nef != null) {
				nef.onImportPointsToNewPointCloud(this,laser, mbe);
			}
		}

		public void onImportTrack() {
			this.getParent<NaviModel.NEFolder>().onImportTrack(this);
		}

		/// <summary>
		/// Reports whether a track exists when asked for capabilities, and adds the track points,
		/// possibly null, when asked for lines. Any other task returns false.
		/// </summary>
		public override bool getPolylineCollection(PolylineCollectionParameters pcp) {
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities) {
				pcp.isSingleLine = this.posLine != null;
				return true;
			}
			if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines) {
				pcp.addLine(this, this.posLine?.m_vPoints, this.EModel.Name);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Graph line for one value column of a sensor series. All columns of one graph share the
		/// same origVals list, while each column keeps its own visible-to-original index map.
		/// </summary>
		private class NE_EditGraphLine: Alvetro.Utils.GraphPainter.EditableGraphLine {
			public bool modifyed = false;
			public SelroNor.NaviEditBlock block;
			public SelroNor.NaviEditBlock.Sensors type;
			/// <summary>
			/// Display offset added to every plotted value. savePoints subtracts it before writing
			/// back.
			/// </summary>
			public double C_O;

			private List<SelroNor.NEDBAccess.timeVector> origVals;
			List<int> curIdx;  
			//Idx er det første punkt vi kommer til i vores liste, der ikke er blevet slettet.

			public NE_EditGraphLine(List<SelroNor.NEDBAccess.timeVector> vals) {
				this.curIdx = new List<int>();
				drawType = DrawType.DrawHorizontalAndVertical;
				maxSize = Int32.MaxValue;
				this.origVals = vals;
				for (int i = 0; i < vals.Count; i++)
					curIdx.Add(i);

			}
			/// <summary>
			/// Maps the visible index to the original record and writes the new vertical value into
			/// its x field.
			/// </summary>
			public override bool movePoint(int idx, Alvetro.Common.MGeometry.EVector2D newPos) {
				if (idx < 0) return false; 
				if (idx >= curIdx.Count) return false;
				int origIdx = curIdx[idx];
				origVals[origIdx].x = newPos.y;
				return true;
			}
			/// <summary>
			/// Removes the point from this line's index map and marks the shared record deleted, so
			/// the record is dropped from display while its slot in origVals stays.
			/// </summary>
			public override bool deletePoint(int idx) {
				if (idx < 0) return false; 
				if (idx >= curIdx.Count) return false;
				int origIdx  = curIdx[idx];
				if (origIdx < 0) return false;
				if (origIdx >= origVals.Count) return false;

				curIdx.RemoveAt(idx);
				origVals[origIdx].deleted = true;
				modifyed = true;
				return true;
			}

			public override void savePoints() {
				// The display offset C_O is removed before writing back. The loop maps each
				// position in pts to its index in origVals through curIdx.
				for (int i = 0; i < this.pts.Count; i++) {
					origVals[curIdx[i]].x = this.pts[i].x-C_O;
				}
				block.updateSensorData(origVals, type);
			}
		}

		public System.Collections.Generic.List<SelroNor.NEDBAccess.timeVector> getPipeTrackValues()
		{
			var list = new List<SelroNor.NEDBAccess.timeVector>();
			if (entry == null)
				return list;
			list = ((SelroNor.NaviEditBlock)this.entry).getSensorData(SelroNor.NaviEditBlock.Sensors.Pipetracker);
			return list;
		}

		/// <summary>
		/// Plots each value column of a sensor as its own line, against seconds from the block
		/// start. Multibeam, a missing list, or missing sensor info (except for Pipetracker) ends
		/// it early. The column count comes from the first record, and an empty list draws no
		/// lines.
		/// </summary>
		private void addGraphLine(SelroNor.NaviEditBlock.Sensors type) {
			if (type == SelroNor.NaviEditBlock.Sensors.Multibeam)
				return;

			if (entry == null)
				return;
			var list = ((SelroNor.NaviEditBlock)this.entry).getSensorData(type);
			if (list == null)
				return;
			var info = ((SelroNor.NaviEditBlock)this.entry).getSensorInfo(type);
			if (info == null && type != SelroNor.NaviEditBlock.Sensors.Pipetracker)
				return;

			// Gyro values are unwrapped in place into a continuous angle before plotting.
			if (type == SelroNor.NaviEditBlock.Sensors.Gyro) {
				makeContinuousAngle(list);
			}

			double c_o = 0;
			string grTitle = this.EModel.Name + " " + type.ToString();

			if (info != null) {
				grTitle += " " + info.Name;
				c_o = info.c_o;
			}

			int dim = 0;
			if (list.Count > 0) {
				dim = list[0].Count;
			}
			if (dim < 0)
				dim = 0;

			var gui = GetDataModel().AddGraphWindow(grTitle);
			gui.allowEdit = false;
			// Editing is enabled only when the 2D editor license key is found.
			if (Alvetro.AlvetroLock.getLegalKey(Alvetro.AlvetroLock.Flags.graphic_2d_editor_is_active, Application.StartupPath, true) != null) {
				gui.allowEdit  = true;
			}

			var nel = new NE_EditGraphLine[dim];
			for (int i = 0; i < dim; i++) {
				nel[i] = new NE_EditGraphLine(list);
				gui.painter.addLine(nel[i]);
				nel[i].setDefaultLineColor(i, false);
				nel[i].C_O = c_o;
				nel[i].block = this.entry as SelroNor.NaviEditBlock;
				nel[i].type = type;
				nel[i].Name = SelroNor.NaviEditBlock.GetColName(type, i);
			}

			gui.painter.XLabel = "Time";
			gui.painter.YLabel = ((SelroNor.NaviEditBlock)this.entry).GetYAxisLabel(type, 0, 0, null);
			// The axis formatter starts at the block start plus the sensor time offset. The
			// plotted x values are measured from the block start alone.
			gui.painter.xNumberFormat = new Alvetro.Utils.GraphPainter.dateTimeNumberFormatter(((SelroNor.NaviEditBlock)this.entry).StartTime.AddSeconds(info == null ? 0 : info.timeOffset_s));

			foreach (var i in list) {
				for (int j = 0; j < dim; j++) {
					nel[j].add(new Alvetro.Common.MGeometry.EVector2D((i.time - ((SelroNor.NaviEditBlock)this.entry).StartTime).TotalSeconds, i.GetValue(j) + c_o));
				}
			}

			gui.zoomAll();

		}

		/// <summary>
		/// Rewrites the first value of each record in order, so the continuity of each angle
		/// depends on the values before it.
		/// </summary>
		private static void makeContinuousAngle(List<SelroNor.NEDBAccess.timeVector> vals) {
			var ca = new Alvetro.Common.MGeometry.ContinuousAngle();
			for (int i = 0; i < vals.Count; i++) {
				double a = vals[i].GetValue(0);
				a = ca.getContinuousAngle(a);
				vals[i].SetValue(a, 0);
			}
		}

		/// <summary>
		/// Showing the track also moves the view to this entry.
		/// </summary>
		internal void onPreviewTrack(bool show) {
			doPreviewTrack(show);
			if (show)
				onMoveTo();
		}

		/// <summary>
		/// A null result from loadTrack leaves the previous posLine unchanged.
		/// </summary>
		internal void doPreviewTrack(bool show) {
			if (show == false)
				this.posLine = null;
			else {
				var points = loadTrack();

				if (points != null) {
					this.posLine = new CaltaTec.EPolyline3D();
					this.posLine.SetPoints(points, 1);
					this.posLine.m_aAttributeArray = Alvetro.Common.MGeometry.Geometry.calculateDal(points);
				}
			}
		}

		private List<Alvetro.Common.MGeometry.EVector3D> loadTrack() {
			var track = ((SelroNor.NaviEditBlock)this.entry).getPositionTrack();
			var pl = new List<Alvetro.Common.MGeometry.EVector3D>();
			foreach (var i in track) {
				pl.Add(new Alvetro.Common.MGeometry.EVector3D(i.x, i.y, i.z));
			}
			return pl;
		}

		/// <summary>
		/// Mouse picking uses only the track preview, and beam points are never picked.
		/// </summary>
		public override CaltaTec.TouchedObject GetMouseTouchPoint(CaltaTec.GLParameters glp) {
			var p = this.posLine;
			if (p == null)
				return null;
			var onTrack = p.TouchAlong(glp);
			if (onTrack == null)
				return null;

			return new CaltaTec.TouchedObject(onTrack, this);
		}

		/// <summary>
		/// Leaves t0 and t1 untouched when the entry is not a block.
		/// </summary>
		public override void getTimeRange(ref DateTime t0, ref DateTime t1) {
			var nb = this.entry as SelroNor.NaviEditBlock;

			if (nb == null)
				return;
			t0 = nb.StartTime;
			t1 = nb.EndTime;
		}

		public override Alvetro.Common.MGeometry.EBoundingBox GetBoundingBox() {
			if (beamBoundingBox != null)
				return beamBoundingBox;
			var p = this.posLine;
			if (p == null)
				return null;
			var bound = new Alvetro.Common.MGeometry.EBoundingBox();
			p.ExpandBounds(bound);
			return bound;
		}

		/// <summary>
		/// Draws the track thicker when selected, in yellow when selected and red otherwise, along
		/// with its start and end points. Line and current state are pushed first and popped
		/// afterwards, so other drawing is unaffected.
		/// </summary>
		private void drawPL(CaltaTec.GLParameters Glp, CaltaTec.EPolyline3D p) {
			if (p == null)
				return;
			p.SetColor(trackcolor);
			CaltaTec.eGl.PushAttributes(new CaltaTec.eGl.AttributeMask[] { CaltaTec.eGl.AttributeMask.LineBit, CaltaTec.eGl.AttributeMask.CurrentBit });
			float width = getCurrentLineWidth(this, 1);
			if (IsSelected(this))
				width++;
			CaltaTec.eGl.LineWidth(width);
			p.lineColor = IsSelected(this) ? System.Drawing.Color.FromArgb(255, 255, 0) : System.Drawing.Color.FromArgb(255, 0, 0);
			p.m_bDrawAttributeDirection = true;
			p.m_dPointSize_m = 0.1;
			p.DrawGL(Glp);
			Glp.drawStartAndEndPoints(p);
			CaltaTec.eGl.PopAttributes();
		}

		/// <summary>
		/// Draws beam points, then each uncertainty as a unit sphere scaled per axis by its error,
		/// then the track. Sphere positions are taken relative to the camera target; with no target
		/// they are not translated.
		/// </summary>
		public override void DrawGL(CaltaTec.GLParameters Glp) {
			CaltaTec.eGl.PushAttributes(new CaltaTec.eGl.AttributeMask[] { CaltaTec.eGl.AttributeMask.CurrentBit });
			Glp.DrawPointList(beamLine, beamList, rawBeamColor, 3f);
			Glp.glColor(System.Drawing.Color.Red, 255);
			var target = Glp.Camera.TargetENZ_cm;
			foreach (var u in uncertainteis) {
				var pos = u.beam_cm;
				CaltaTec.eGl.PushMatrix();
				if (target != null)
					CaltaTec.eGl.glTranslate(pos.x - target.x, pos.y - target.y, pos.z - target.z);
				CaltaTec.eGl.Scale(u.err_cm.x, u.err_cm.y, u.err_cm.z);
				Glp.DrawSphere(10);
				CaltaTec.eGl.PopMatrix();
			}
			drawPL(Glp, posLine);
			CaltaTec.eGl.PopAttributes();
		}

		/// <summary>
		/// Swaps in the refreshed block, and renames and refreshes the node only when the derived
		/// name changed.
		/// </summary>
		internal void doUpdateDB(SelroNor.NaviEditBlock bl) {
			_entry = bl;
			var name = getName(bl);
			if (name != this.EModel.Name) {
				this.EModel.Name = name;
				Refresh(this);
			}
		}

		/// <summary>
		/// Collects pipetracker records through reader callbacks into parallel lists, where each
		/// index is one record. Positions are stored in centimetres.
		/// </summary>
		public class pipeReader {
			string path;
			public List<Alvetro.GeneralObject.GPipe.MetaRecord> meta = new List<Alvetro.GeneralObject.GPipe.MetaRecord>();
			public List<Alvetro.Common.MGeometry.EVector3D> points = new List<Alvetro.Common.MGeometry.EVector3D>();
			public List<double> kps = new List<double>();
			public List<int> qs = new List<int>();
			public List<int> times = new List<int>();
			public List<int> blockNumber = new List<int>();

			public pipeReader(string p) {
				this.path = p;
			}

			/// <summary>
			/// Uses the model projection when a geodesy is given, otherwise reads without one. A
			/// native read error is logged and reported as false.
			/// </summary>
			unsafe public bool run(Alvetro.MGeodesy.SimpleGeodesy geo) {
				var reader = new ReaderLib.WReader();
				reader.onPipePosition += onPipe;
				reader.onPipeData += onPipeData;
				try {
					if (geo != null) {
						var rs = geo.GetAlvetroReferenceSystem();
						reader.readFileProj(path, rs.Projection.Latitude, rs.Projection.Longitude, rs.Projection.Scale, rs.Projection.Easting, rs.Projection.Northing, rs.Ellipsoid.InverseFlattening, rs.Ellipsoid.SemiMajor, (int)rs.Projection.ProjectionType, rs.Projection.FirstParallel, rs.Projection.SecondParallel, (byte)rs.Projection.Zone);
					} else {
						reader.readFile(path, "");
					}
				} catch (System.Runtime.InteropServices.SEHException) {
					GlobalSingleton.LogError("Pipeline read error:");	
					GlobalSingleton.LogError("Pipeline Path: "+path);
					return false;
				}
				return true;
			}

			/// <summary>
			/// Only blob version 1 is decoded. The device type in pi[10] picks the record subtype,
			/// and each subtype copies its own slots from the two arrays. Other versions or device
			/// types give an empty MetaRecord, and only decoded records get the rejection flag.
			/// </summary>
			unsafe private static Alvetro.GeneralObject.GPipe.MetaRecord createMetaRecord(int blobVersion, int* pi, float* pf) {
				if (blobVersion==1) {
					Alvetro.GeneralObject.GPipe.MetaRecord mr = null;
					int rejectionFlag	= pi[1];
					int deviceType		= pi[10];

					if (deviceType == 1) { // Innovatum
						mr = new Alvetro.GeneralObject.GPipe.MetaDataInnovatum() {
							nMode                 = pi[3],
							nSolution             = pi[4],
							nVideoHorz            = pi[5],
							nVideoVert            = pi[6],
							nSourceType           = pi[7],
							fYaw                  = pf[1],
							fSignalStrength       = pf[2],
							fHorzError            = pf[3],
							fVertError            = pf[4],
							fDepthOfBurial        = pf[7],
							fMagnetization        = pf[8],
							fCurrent              = pf[9],
							fLat                  = pf[20],
							fVrt                  = pf[21]
						};
					}
					if (deviceType == 2) { // TSS340
						mr = new Alvetro.GeneralObject.GPipe.MetaDataTSS340() {
							nCheckCode           = pi[0],
							fChannel1            = pf[14],
							fChannel2            = pf[15],
							fChannel3            = pf[16],
							fChannel4            = pf[17],
							fChannel5            = pf[18],
							fChannel6            = pf[19],
							fLat                 = pf[20],
							fVrt                 = pf[21]
						};
					}
					if (deviceType == 3) { // TSS350
						mr = new Alvetro.GeneralObject.GPipe.MetaDataTSS350() {
							nCheckCode           = pi[0],
							fChannel1            = pf[14],
							fChannel2            = pf[15],
							fChannel3            = pf[16],
							fChannel4            = pf[17],
							fChannel5            = pf[18],
							fChannel6            = pf[19],
							fLat                 = pf[20],
							fVrt                 = pf[21]
						};
					}
					if (deviceType == 7) { // Orion
						mr = new Alvetro.GeneralObject.GPipe.MetaDataOrion() {
							fLat                  = pf[20],
							fVrt                  = pf[21],
							fHorzQuality          = pf[3],
							fVertQuality          = pf[4],
							fCurrent              = pf[9],
							fCurrentQuality       = pf[10],
							fFrequency            = pf[11],
							fPhase                = pf[12],
							fYaw                  = pf[1],
							fMagnetization        = pf[8]
						};
					};
					if (mr != null) {
						mr.nRejectionFlag = rejectionFlag;
						return mr;
					}
				}
				return new Alvetro.GeneralObject.GPipe.MetaRecord(); // default (empty), if we reach this point
			}
			/// <summary>
			/// Copies size elements from native memory into a managed array.
			/// </summary>
			unsafe private static int[] getIntArray(int* p, int size) {
				var a = new int[size];
				for (int i=0; i<size; i++) {
					a[i]	= p[i];
				}
				return a;
			}
			unsafe private static float[] getFloatArray(float* p, int size) {
				var a = new float[size];
				for (int i=0; i<size; i++) {
					a[i]	= p[i];
				}
				return a;
			}
			/// <summary>
			/// Converts metres to centimetres and derives the quality from the decoded meta record.
			/// The time stays as the reader's integer value.
			/// </summary>
			unsafe private void onPipeData(double x, double y, double z, double kp, int time, int seq, int version, int* intArray, float* floatArray) {
				var metarecord	= createMetaRecord(version, intArray, floatArray);
				
				points.Add(new Alvetro.Common.MGeometry.EVector3D(x * 100, y * 100, z * 100));
				kps.Add(kp);
				qs.Add(metarecord.getQualityClassic());
				times.Add(time);
				meta.Add(metarecord);
			}
			private void onPipe(double x, double y, double z, double kp, int q, int time) {
			}
		}

		/// <summary>
		/// Collects track records from a file through reader callbacks, converting positions to
		/// centimetres and record times to absolute times.
		/// </summary>
		public class trackReader {
			string path;
			string name;
			DateTime offset;
			int lastProgress;
			public Alvetro.Common.MGeometry.progressCallback progressCallback;
			public List<TrackRecord> track = new List<TrackRecord>();

			public trackReader(string name, string p, DateTime startTime) {
				this.offset = startTime;
				this.path = p;
				this.name = name;
			}

			public void run(Alvetro.MGeodesy.SimpleGeodesy geo) {
				var reader = new ReaderLib.WReader();
				reader.onTrackData += onTrack;
				reader.onProgress += onProgress;
				
				if (geo != null) {
					var rs = geo.GetAlvetroReferenceSystem();
					reader.readFileProj(path, rs.Projection.Latitude, rs.Projection.Longitude, rs.Projection.Scale, rs.Projection.Easting, rs.Projection.Northing, rs.Ellipsoid.InverseFlattening, rs.Ellipsoid.SemiMajor, (int)rs.Projection.ProjectionType, rs.Projection.FirstParallel, rs.Projection.SecondParallel, (byte)rs.Projection.Zone);
				} else {
					reader.readFile(path, "");
				}
			}

			/// <summary>
			/// Forwards progress only when it changed and a callback is set, as a fraction.
			/// Example: 45 becomes 0.45. It always returns true.
			/// </summary>
			bool onProgress(int progress) {
				if (progress == lastProgress)
					return true;
				if (progressCallback == null)
					return true;

				lastProgress = progress;
				progressCallback(progress / 100.0, null);
				return true;
			}
			private void onTrack(double E, double N, double Depth, double kp, double heading, double pitch, double roll, double tide, int time) {
				var r = new TrackRecord();
				r.x = E * 100;
				r.Y = N * 100;
				r.z = Depth*100;
				r.m_heading = heading;
				r.m_pitch = pitch;
				r.m_roll = roll;
				r.m_tide = tide;
				// The integer time counts milliseconds from the block start. Example: 1500 gives
				// startTime + 1.5 s.
				r.time = this.offset.AddSeconds((time) / 1000.0);
				// Records the source as the file path and the block name joined by "|".
				r.sourcedesc = this.path + "|" + this.name;
				track.Add(r);
			}
		}

	}
}
