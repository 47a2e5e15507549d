/*
 * Keeps a contour set as a tree: one Level node for each distinct depth, each holding Curve nodes
 * that wrap a 3D polyline. The tree is moved to and from a plain-text .nmc format, shapefiles and
 * polyline collections. Point lists loaded from .nmc or returned by a polyline edit go through
 * setIsoLines, which discards all existing levels and groups each list by the z of its first
 * point. Drawing and DXF layer naming both ask isMajor, which reads the serialized majors_m and
 * majorThickness_pct settings. The file also holds serializer helpers that copy referenced files
 * into the project, owner-aware windows, unit-aware info rows, and a demo node that logs text from
 * a network reader.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.MGeodesy;
using NaviModel.ProjectTree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
	public class NMContours : ETopping, SmoothForm.Host
	{
        /// <summary>
        /// Spacing in metres between major contours; zero or a negative value turns major detection
        /// off, so every line draws as a minor.
        /// </summary>
        public double majors_m;
        public static string s_GetTypeName()
		{
			return "CONTOURS";
		}

		public override string GetTypeName()
		{
			return NMContours.s_GetTypeName();
		}

        /// <summary>
        /// Options for DXF export, looked up by Curve.getLayerName in the temp store under the key
        /// "dxfsettings"; when no object is stored there, the first style (majors and minors)
        /// applies.
        /// </summary>
        internal class DxfSettings : SelroNor.AutoForm.Host
        {
            public enum LayerStyle
            {
                [Alvetro.Utils.Extensions.FriendlyName("Majors and minors")]
                MajorsAndMinors,
                [Alvetro.Utils.Extensions.FriendlyName("Isoline depth")]
                IsolineZ
            }
            public LayerStyle layerstyle;

            public void ExposeGui(AutoControl.Handler v)
            {
                v.RadioEnum("Layer style", ref layerstyle);
            }
        }

        public NMContours()
        {
            EModel.Name = "Contours";
        }

        /// <summary>
        /// Width of major lines as a percentage of the current GL line width; 200 doubles it.
        /// Level.DrawGL reads it directly from the parent.
        /// </summary>
        double majorThickness_pct = 200;

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addCategory("Contours");
            dgc.addIntWithXYUnit("Majors", "majors_m", 1, "Multiples of this values are considered major lines, and are drawn as fat lines.");
            dgc.addDouble("Majors thickness", "majorThickness_pct", "%", 1, "Thickness of major lines relatively to minor lines.");
        }

		/// <summary>
		/// Deletes every path in the static m_vFilesToDelete list and empties it, the same work
		/// OnRemoved does.
		/// </summary>
		~NMContours()
		{
            removeSmoothFiles();
		}

		private void removeSmoothFiles()
		{
			// The list is static, so the paths it holds are not tied to this instance.
			for (int i = 0; i < NMContours.m_vFilesToDelete.Count; i++)
			{
				if (File.Exists(NMContours.m_vFilesToDelete[i]))
				{
					File.Delete(NMContours.m_vFilesToDelete[i]);
				}
			}
			NMContours.m_vFilesToDelete.Clear();
		}

		public override void OnRemoved(RemoveEvents mode)
		{
			this.removeSmoothFiles();
		}

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			base.Serialize(ser);
            // A stored value of 0 for Majors leaves isMajor returning false for every depth.
            ser.SerializeDouble(ref majors_m, "Majors", 0);
            ser.SerializeDouble(ref this.majorThickness_pct, "MajorThickness", 200);
		}

        public override void DrawGL(GLParameters glp)
        {
            base.DrawGL(glp);

        }

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("Remove small curves...");
			items.Add(new ToolStripSeparator());
            items.Add("Save as .nmc (NaviPlot)");
        }

        /// <summary>
        /// The base class consumes its own menu indexes and returns what remains. Each block here
        /// post-decrements, so index 0 runs the first handler and the next index runs the second.
        /// The leftover index is returned for any derived class.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0)
			{
				this.onRemoveSmall();
			}
            if (nIndex-- == 0)
            {
                this.exportNaviPlot();
            }
            return nIndex;
		}

        /// <summary>
        /// Counts curves through the base selectable lookup and treats a null result as zero
        /// curves, so removeSmall can report how many it dropped.
        /// </summary>
        private int countCurves()
		{
			List<Curve> selectables = base.getSelectables<Curve>();
			if (selectables == null)
			{
				return 0;
			}
			return selectables.Count;
        }

		private void onRemoveSmall()
		{
			double minLength = 2.0;
			if (EUtil.GetUserValueUseXYUnit("Remove curves smaller than?", "Remove small curves", ref minLength, "RemoveSmallValue"))
			{
				this.removeSmall(minLength);
			}
		}

		/// <summary>
		/// Each level drops curves shorter than d, and a level left with no curves is removed too.
		/// The i-- after RemoveAt keeps the loop from skipping the element that slides into slot i.
		/// The logged count is the difference between two full curve counts.
		/// </summary>
		public void removeSmall(double d)
		{
			int curvesBefore = this.countCurves();
			for (int i = 0; i < base.m_Children.Count; i++)
			{
				Level level = (Level)base.m_Children[i];
				level.removeSmall(d);
				if (level.m_Children.Count == 0)
				{
					base.m_Children.RemoveAt(i--);
				}
			}
			int curvesAfter = this.countCurves();
			GlobalSingleton.LogMessage((curvesBefore - curvesAfter).ToString() + " curves removed");
			base.Refresh(this);
		}

        void exportNaviPlot()
        {
            string fn = EFile.saveFileDialog("NaviPlot (*.nmc)|*.nmc", null, null, null);
            if (fn == null) return;
            saveAsNmc(fn, false);
        }

		protected override string GetSaveFolderName()
		{
			return NaviModel.ProjectTree.ContoursManager.savefolder;
		}

		public override string GetFileExtension()
		{
			return NaviModel.ProjectTree.ContoursManager.fileExtension;
		}

		/// <summary>
		/// Project saving writes the same .nmc text as the manual export. The silent flag is passed
		/// as false.
		/// </summary>
		protected override bool DoFileSave(string absolutePath)
		{
			return this.saveAsNmc(absolutePath, false);
		}

		protected override void Save()
		{
		}

        public override void addToProject()
        {
            GlobalSingleton.DataModel.GetContoursManager(true).AddChild(this);
        }

        /// <summary>
        /// Returns false when the ExportContour feature check fails or the file cannot be opened
        /// for writing. Otherwise it writes every curve of every level, in tree order, and closes
        /// the writer.
        /// </summary>
        public bool saveAsNmc(string fn, bool silent)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportContour, null))
            {
                return false;
            }
            fn = fn.ensureExtension(".nmc");
            StreamWriter sw = fn.writeFile();
            if (sw == null)
            {
                return false;
            }
            foreach (Level lvl in m_Children)
            {
                foreach (Curve c in lvl.m_Children)
                {
                    SaveCurve(c, sw);
                }
            }
            sw.Close();
            return true;
        }

        /// <summary>
        /// Writes one "#CURVE Z=... CLOSED=..." header and then one "x y" line per point, with
        /// three decimals in invariant culture. Only the first point's z is written, with two
        /// decimals. A curve whose first and last points are equal counts as closed, and its
        /// repeated last point is left out. ParseNmcFile adds that point back through commitLine.
        /// Example: a closed ring of 5 points at z -12.5 writes "#CURVE Z=-12.50 CLOSED=YES" and
        /// then 4 coordinate lines. Null or empty point lists write nothing.
        /// </summary>
        public static void SaveCurve(Curve c, StreamWriter sw)
        {
            var points = c.polyline.m_vPoints;
            if (points == null) return;
            if (points.Count == 0) return;
            bool closed = points[0].equalTo(points[points.Count - 1]);
            sw.WriteLine("#CURVE Z=" + points[0].z.ToString("F2", CultureInfo.InvariantCulture) + " CLOSED=" + (closed ? "YES" : "NO"));
            for (int i = 0; i < points.Count; i++)
            {
                if (closed && i == points.Count - 1) break; // just ignore last point.
                var pt = points[i];
                string x = (pt.x).ToString("F3", CultureInfo.InvariantCulture);
                string y = (pt.y).ToString("F3", CultureInfo.InvariantCulture);
                sw.WriteLine(x + " " + y);
            }
        }

        /// <summary>
        /// Shared by all instances and emptied by removeSmoothFiles.
        /// </summary>
        public static List<string> m_vFilesToDelete = new List<string>();

        /// <summary>
        /// childCount and gp hold smoothing state between smooth and the curveProgress callback.
        /// childCount is the 1-based number of the level being smoothed.
        /// </summary>
        int childCount;
        Alvetro.Common.MGeometry.geometryProgress gp;

        /// <summary>
        /// Smooths level by level, increasing childCount before each level so that curveProgress
        /// can place progress within that level's slice. gp must be set before any callback fires,
        /// which is why it is assigned first.
        /// </summary>
        public void smooth(int nAxisMask, int nNumTimes, Alvetro.Common.MGeometry.geometryProgress progress)
        {
            gp = progress;
            childCount = 0;
            for (int i = 0; i < m_Children.Count; )
            {
                childCount++;
                Level level = (Level)m_Children[i];
                level.smooth(nAxisMask, nNumTimes, curveProgress);
                i++;
            }
        }

        /// <summary>
        /// Replaces all existing levels with new ones built from vv_m, then refreshes once after
        /// the whole rebuild.
        /// </summary>
        internal void setIsoLines(List<List<EVector3D>> vv_m, UnitScheme us)
        {
            m_Children = new ArrayList();
            for (int i = 0; i < vv_m.Count; i++)
            {
                List<EVector3D> list = vv_m[i];
                this.addIsoLine(list, us);
            }
            base.Refresh(this);
        }

        /// <summary>
        /// Puts the curve in the level whose depth exactly equals the curve's first-point z, and
        /// creates that level if none exists. Because equality is exact, depths 10.0 and 10.0000001
        /// end up in two separate levels.
        /// </summary>
        private void addIsoLine(List<EVector3D> v_m, UnitScheme us)
        {
            Curve curve = new Curve(v_m, System.Drawing.Color.Black);
            double depth = curve.getDepth();
            Level targetLevel = null;
            int i = 0;
            int count = base.m_Children.Count;
            while (i < count)
            {
                Level existingLevel = (Level)base.m_Children[i];
                if (existingLevel.getDepth() == depth)
                {
                    targetLevel = existingLevel;
                    break;
                }
                i++;
            }
            if (targetLevel == null)
            {
                targetLevel = new Level(depth, us);
                base.AddChildNoLog(targetLevel);
            }
            targetLevel.AddChildNoLog(curve);
        }

        /// <summary>
        /// A missing file is not an error: the tree is left as it is and true is still returned.
        /// </summary>
        protected override bool Load()
        {
            if (File.Exists(base.selFileInfo.filepath))
            {
                var vv_m = ParseNmcFile(base.selFileInfo.filepath);
                setIsoLines(vv_m, GlobalUnitScheme.instance);
            }
            return true;
        }

		/// <summary>
		/// Writes one polyline shape per selectable curve. Each shape's attributes are NAME (depth
		/// text with two decimals), LENGTH and Z. Returns false if no geodesy can be obtained.
		/// </summary>
		public override bool saveAsShape(string fn)
		{
			if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportShp, null))
			{
				return true;
			}
			SimpleGeodesy geodesy;
			if (!DBSurvey.Helper.TryGetSimpleGeodesy(true, out geodesy))
			{
				return false;
			}
			ShapeFile dbfshp = new ShapeFile();
			foreach (Curve curve in this.getSelectables<Curve>())
			{
				ShapeFile.PolylineType polylineType = new ShapeFile.PolylineType(13);
				polylineType.parts.Add(curve.polyline.m_vPoints);
				dbfshp.m_vItems.Add(polylineType);
				dbfshp.setAttribute(dbfshp.m_vItems.Count - 1, "NAME", curve.getDepth().ToString("F2", CultureInfo.InvariantCulture));
				dbfshp.setAttribute(dbfshp.m_vItems.Count - 1, "LENGTH", Geometry.calculateLength(curve.polyline.m_vPoints, true));
				dbfshp.setAttribute(dbfshp.m_vItems.Count - 1, "Z", curve.getDepth());
			}
			dbfshp.save(fn, geodesy);
			return true;
		}

		/// <summary>
		/// Handles three tasks. It reports that edits can be applied back, it gathers every curve's
		/// polyline, and on applyChanges it rebuilds the whole tree from the edited point lists
		/// through setIsoLines. Any other task returns false.
		/// </summary>
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				pcp.canApplyChanges = true;
				return true;
			}
			if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
				foreach (Curve curve in this.getSelectables<Curve>())
				{
					curve.getPolylineCollection(pcp);
				}
				return true;
			}
			if (pcp.t != PolylineCollectionParameters.polylineTask.applyChanges)
			{
				return false;
			}
			List<List<EVector3D>> vv_m = pcp.getPointLists();
			this.setIsoLines(vv_m, GlobalUnitScheme.instance);
			return true;
		}

		/// <summary>
		/// Ignores null or empty lists. For a closed curve it appends a copy of the first point,
		/// which brings back the closing point that SaveCurve leaves out.
		/// </summary>
		private static void commitLine(List<EVector3D> v, bool closed, List<List<EVector3D>> res)
		{
			if (v == null)
			{
				return;
			}
			if (v.Count == 0)
			{
				return;
			}
			if (closed)
			{
				v.Add(new EVector3D(v[0]));
			}
			res.Add(v);
		}

		/// <summary>
		/// Reads .nmc text line by line. A line starting with "#CURVE" (in any case) ends the curve
		/// being built and starts a new one, reading its space-separated Z= and CLOSED= settings.
		/// Other "#" lines are skipped. Any other line adds a point only when Geometry.parseLine
		/// yields exactly two numbers. Every point takes the current header depth as its z. An
		/// unreadable file yields an empty list.
		/// </summary>
		public static List<List<EVector3D>> ParseNmcFile(string sPath)
		{
			List<List<EVector3D>> result = new List<List<EVector3D>>();
			StreamReader streamReader = EFile.readTextFile(sPath, false, null);
			if (streamReader == null)
			{
				return result;
			}
			double[] vBuf = new double[2];
			// depth and closed are not reset per header, so a header that omits Z or CLOSED keeps
			// the previous curve's value. A Z that fails to parse sets depth to 0, because
			// TryParse writes 0 on failure.
			double depth = 0;
			bool closed = false;
			List<EVector3D> v = null;
			while (true)
			{
				string line = streamReader.ReadLine();
				if (line == null)
				{
					break;
				}
				if (line.StartsWith("#"))
				{
					if (line.ToLower().StartsWith("#curve"))
					{
						// Commits the previous curve before starting a new one; the final curve is
						// committed after the loop.
						NMContours.commitLine(v, closed, result);
						v = new List<EVector3D>();
						foreach (string setting in line.Substring("#curve".Length).Trim().Split(new char[]
						{
							' '
						}))
						{
							string[] keyValue = setting.Split(new char[]
							{
								'='
							});
							if (keyValue.Length == 2)
							{
								keyValue[0] = keyValue[0].ToLower();
								keyValue[1] = keyValue[1].ToLower();
								if (keyValue[0] == "z")
								{
									double.TryParse(keyValue[1], NumberStyles.Float, CultureInfo.InvariantCulture, out depth);
								}
								else if (keyValue[0] == "closed")
								{
									closed = (keyValue[1] == "yes");
								}
							}
						}
					}
				}
				else
				{
					int parsedCount = Geometry.parseLine(line, vBuf, 1.0);
					if (parsedCount == 2)
					{
						v.Add(new EVector3D(vBuf[0], vBuf[1], depth));
					}
				}
			}
			streamReader.Close();
			NMContours.commitLine(v, closed, result);

			return result;
		}

		/// <summary>
		/// Maps progress q (0 to 1) within the current level onto the whole run, giving each level
		/// an equal slice. Example: 4 levels, childCount 2 and q 0.5 give a slice start of 0.25 and
		/// a slice width of 0.25, so 0.375 is reported.
		/// </summary>
		private void curveProgress(double q)
		{

			double sliceStart = (double)(this.childCount - 1) / (double)base.m_Children.Count;
			double overallProgress = ((double)this.childCount / (double)base.m_Children.Count - sliceStart) * q + sliceStart;
			this.gp(overallProgress);
		}

		/// <summary>
		/// Levels sort by depth and curves by length, using the CompareTo overrides in Level and
		/// Curve.
		/// </summary>
		public override void sortChildren()
		{
			base.m_Children.Sort();
			foreach (object levelItem in base.m_Children)
			{
				Level level = (Level)levelItem;
				level.m_Children.Sort();
			}
		}

		/// <summary>
		/// Calls Update on every curve's polyline in every level, without refreshing the tree.
		/// </summary>
		internal void updatePolylines()
		{
			foreach (object levelItem in base.m_Children)
			{
				Level level = (Level)levelItem;
				foreach (object curveItem in level.m_Children)
				{
					Curve curve = (Curve)curveItem;
					curve.polyline.Update();
				}
			}
		}

        /// <summary>
        /// A depth is major when it lies within 0.02 m of a multiple of majors_m. Example: majors_m
        /// 5 and depth 10.01 give Round(2.002) = 2, so the nearest multiple is 10, the difference
        /// is 0.01 and the depth is major. Depth 12 rounds to 10 with a difference of 2, so it is
        /// minor.
        /// </summary>
        internal bool isMajor(double depth_m)
        {
            if (majors_m <= 0) return false;
            return Math.Abs(Math.Round(depth_m / majors_m) * majors_m - depth_m) < 0.02;
        }

        public class Level : ENMSelectable
        {
            public double depth;

            public static string s_GetTypeName()
			{
				return "CONTOURLEVEL";
			}

			public override string GetTypeName()
			{
				return NMContours.Level.s_GetTypeName();
			}

			/// <summary>
			/// The name shows the depth in XY units with two decimals. A depth exactly equal to the
			/// constant below is named "edges" instead.
			/// </summary>
			public Level(double depth, UnitScheme us)
			{
				this.depth = depth;
				if (depth == -2.147483648E+09)
				{
					this.EModel.Name = "edges";
					return;
				}
				this.EModel.Name = us.GetXYValueText(depth, 2, true, true);
			}

			public override int CompareTo(object obj)
			{
				if (obj is NMContours.Level)
				{
					NMContours.Level level = (NMContours.Level)obj;
					return this.depth.CompareTo(level.depth);
				}
				return base.CompareTo(obj);
			}

			internal double getDepth()
			{
				return this.depth;
			}

			/// <summary>
			/// Smooths each curve in turn. Each Curve.smooth call gets a null progress, so the
			/// geometryProgress argument is not called here.
			/// </summary>
			internal void smooth(int nAxisMask, int nNumTimes, Alvetro.Common.MGeometry.geometryProgress geometryProgress)
			{
				for (int i = 0; i < base.m_Children.Count; i++)
				{
					Curve curve = (Curve)base.m_Children[i];
					curve.smooth(nAxisMask, nNumTimes, null);
				}
			}

			/// <summary>
			/// Same backward step after RemoveAt as in NMContours.removeSmall, so no neighbouring
			/// curve is skipped.
			/// </summary>
			internal void removeSmall(double d)
			{
				for (int i = 0; i < base.m_Children.Count; i++)
				{
					Curve curve = (Curve)base.m_Children[i];
					if (curve.GetLength() < d)
					{
						base.m_Children.RemoveAt(i--);
					}
				}
				base.Refresh(this);
			}

            /// <summary>
            /// For a major level, the line width is scaled by the parent's majorThickness_pct and
            /// never goes below 1 pixel. Example: width 2 at 200% draws at 4. A level with no
            /// parent falls back to 150%, but it is then never major. Attributes are pushed before
            /// and popped after base.DrawGL, so the fatter width applies only to this level's
            /// curves.
            /// </summary>
            public override void DrawGL(GLParameters Glp)
            {
                bool major = false;
                double fatThickness = 150.0;
                NMContours nm = getParent<NMContours>();
                if (nm != null)
                {
                    major = nm.isMajor(this.depth);
                    fatThickness = nm.majorThickness_pct;
                }
                if (major)
                {
                    eGl.PushAttributes(eGl.AttributeMask.LineBit);
                    float thickness = (float)(eGl.getLineWidth() * fatThickness / 100.0);
                    if (thickness < 1) thickness = 1;
                    eGl.LineWidth(thickness);
                }

                base.DrawGL(Glp);

                if (major)
                {
                    eGl.PopAttributes();
                }
            }
        }

        public class Curve : ENMSelectable
		{
			public static string s_GetTypeName()
			{
				return "CONTOURCURVE";
			}

			public override string GetTypeName()
			{
				return NMContours.Curve.s_GetTypeName();
			}

            /// <summary>
            /// Both NumPoints and getDepth read m_vPoints directly. getDepth uses the first point's
            /// z, so every point is assumed to lie at one depth.
            /// </summary>
            public int NumPoints
            {
                get { return polyline.m_vPoints.Count; }
            }

            public double getDepth()
			{
                return this.polyline.m_vPoints[0].z;
			}

			/// <summary>
			/// Point size and line diameter are set to 0. len is cached here and again after
			/// smoothing, and sorting and the tree label read that cached value.
			/// </summary>
			public Curve(List<EVector3D> v_m, System.Drawing.Color color)
			{
				this.EModel.Name = "Curve";
                this.polyline = new EPolyline3D();
                this.polyline.SetPoints(v_m, 1);
                this.polyline.m_dLineDiameter_cm = 0.0;
                this.polyline.m_dPointSize_m = 0.0;
                this.polyline.SetColor(color);
                this.updateName();
			}

			private void updateName()
			{
				this.len = this.polyline.getLength();
			}

			public override void GetTreeNodeInfo(TreeNodeInfo tni)
			{
				base.GetTreeNodeInfo(tni);
				tni.sequenceMessage = this.len.FormatWithXYUnit(true);
			}

			public override EBoundingBox GetBoundingBox()
			{
				EBoundingBox result = new EBoundingBox();
				this.polyline.ExpandBounds(result);
				return result;
			}

			/// <summary>
			/// Hovering adds 1 pixel of width and being selected adds 1 more, up to +2. The GL line
			/// state is pushed and popped only when the width actually changes.
			/// </summary>
			public override void DrawGL(GLParameters Glp)
			{
				float extraWidth = 0f;
				if (MouseTouchInfo.isMouseTouched(this))
				{
					extraWidth += 1f;
				}
				if (base.IsSelected(this))
				{
					extraWidth += 1f;
				}
				if (extraWidth != 0f)
				{
					eGl.PushAttributes(eGl.AttributeMask.LineBit);
					eGl.LineWidth(eGl.getLineWidth() + extraWidth);
				}
				this.polyline.DrawGL(Glp);
				if (extraWidth != 0f)
				{
					eGl.PopAttributes();
				}
			}

			public override TouchedObject GetMouseTouchPoint(GLParameters glp)
			{
				EVector3D eVector3D = this.polyline.TouchAlong(glp);
				if (eVector3D == null)
				{
					return null;
				}
				return new TouchedObject(eVector3D, this, null);
			}

			public override void GetContextMenuItems(ToolStripItemCollection items)
			{
				base.GetContextMenuItems(items);
			}

			public override int OnContextMenuCommand(int nIndex)
			{
				nIndex = base.OnContextMenuCommand(nIndex);
				return nIndex;
			}

            public bool isMajor()
            {
                NMContours owner = getParent<NMContours>();
                if (owner == null) return false;
                return owner.isMajor(this.getDepth());
            }

			/// <summary>
			/// Reports each curve as a single boundary line. Its points are exported at scale 1
			/// under a layer chosen by getLayerName.
			/// </summary>
			public override bool getPolylineCollection(PolylineCollectionParameters pcp)
			{
				if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
				{
					pcp.isBoundary = true;
					pcp.isSingleLine = true;
					return true;
				}
                if (pcp.t== PolylineCollectionParameters.polylineTask.getPolylines)
                {
                    string layerName = getLayerName();
                    pcp.addLine(this, this.polyline.m_vPoints.scale(1), layerName);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// With the IsolineZ style, the layer is the depth in XY units with commas replaced by
            /// dots. Otherwise the layer is "MAJORS" or "MINORS" from the parent's isMajor. A curve
            /// with no NMContours parent counts as minor.
            /// </summary>
            private string getLayerName()
            {
                var dxfSettings = Alvetro.Common.Utils.Temp.get("dxfsettings") as DxfSettings;
                var index = dxfSettings == null ? 0 : (int)dxfSettings.layerstyle;
                string layerName="";
                if (index == (int)DxfSettings.LayerStyle.IsolineZ)
                {
                    layerName = getDepth().FormatWithXYUnit(true).Replace(",",".");
                }
                else
                {
                    layerName = this.isMajor() ? "MAJORS" : "MINORS";
                }
                return layerName;
            }

			/// <summary>
			/// Replaces the point list with the smoothed one, rebuilds the polyline, then updates
			/// the cached len so that sorting and labels match the new shape.
			/// </summary>
			public void smooth(int nAxisMask, int nStrength, geometryProgress progress)
			{

                this.polyline.m_vPoints = Geometry.Smooth(this.polyline.m_vPoints, nAxisMask, nStrength, progress);

                this.polyline.Update();
				this.updateName();
				base.Refresh(this);
			}

			internal double GetLength()
			{
				return this.polyline.getLength();
			}

			/// <summary>
			/// Orders curves by cached length, then by point count, then by the x and y of each
			/// point in turn. Point-by-point comparison is reached only when the counts are equal,
			/// so indexing the other list stays within range. Non-curves fall back to the base
			/// comparison.
			/// </summary>
			public override int CompareTo(object obj)
			{
				NMContours.Curve curve = obj as NMContours.Curve;
				if (curve == null)
				{
					return base.CompareTo(obj);
				}
				int comparison = this.len.CompareTo(curve.len);
				if (comparison != 0)
				{
					return comparison;
				}
				comparison = this.polyline.m_vPoints.Count.CompareTo(curve.polyline.m_vPoints.Count);
				if (comparison != 0)
				{
					return comparison;
				}
				int count = this.polyline.m_vPoints.Count;
				for (int i = 0; i < count; i++)
				{
					EVector3D thisPoint = this.polyline.m_vPoints[i];
					EVector3D otherPoint = curve.polyline.m_vPoints[i];
					comparison = thisPoint.x.CompareTo(otherPoint.x);
					if (comparison != 0)
					{
						return comparison;
					}
					comparison = thisPoint.y.CompareTo(otherPoint.y);
					if (comparison != 0)
					{
						return comparison;
					}
				}
				return 0;
			}

			public double len;

            public EPolyline3D polyline;
		}
    }

    public static class NMExtensions
    {
        /// <summary>
        /// On save, stores the URI's text. On load, always builds a new EUri from the stored
        /// string, which defaults to an empty string when the entry is absent.
        /// </summary>
        public static void SerializeEUri(this Alvetro.Common.ESerializer.ESerializer ser, ref Alvetro.Utils.AlvetroIO.EUri uri, string name)
        {
            string str = null;
            if (ser.IsSaving()) str = uri.ToString();
            ser.SerializeString(ref str, name, "");
            if (ser.IsLoading())
            {
                uri = new Alvetro.Utils.AlvetroIO.EUri(str);
            }
        }

        public enum FileUse
        {
            Private,
            Shared
        }

        /// <summary>
        /// Builds a target path in the shape manager's folder, using the source's file name without
        /// its extension. Directories get no extension and no uniqueness check. rel is the result
        /// relative to the project path. Returns null, with rel null, when the name, folder or
        /// extension is unavailable.
        /// </summary>
        private static string GetFullSavePath(string path, out string rel, bool overwriteIfExists = false, bool isDirectory = false)
        {
            var filename= Path.GetFileNameWithoutExtension(path);
            var folderPath = NaviModel.ProjectTree.ShapeManager.GetFolderPath(true);
            var extension = NaviModel.ProjectTree.ShapeManager.fileExtension;
            if (filename == null || folderPath == null || extension == null)
            {
                rel = null;
                return null;
            }
            if (isDirectory)
            {
                var full = Path.Combine(folderPath, filename);
                rel = Alvetro.Common.Utils.PathTool.getRelativePath(full, NaviModel.DataModel.getProjectPath());
                return full;
            }
            string fullpath = GetUniqueFullSavePath(overwriteIfExists, filename, folderPath, extension);
            rel = Alvetro.Common.Utils.PathTool.getRelativePath(fullpath, NaviModel.DataModel.getProjectPath());
            return fullpath;
        }

        /// <summary>
        /// Using the list of lower-cased project file paths in the temp store, appends " (1)", "
        /// (2)" and so on until the path is unused, unless overwriteIfExists keeps the first name.
        /// The chosen path is then added to the list, so later calls in the same save avoid it.
        /// With no list, the plain name is returned.
        /// </summary>
        private static string GetUniqueFullSavePath(bool overwriteIfExists, string filename, string folderPath, string extension)
        {
            string filenameWithEx = filename + extension;
            string fullpath = Path.Combine(folderPath, filenameWithEx);
            int index = 0;
            var list = Alvetro.Common.Utils.Temp.get(NaviModel.DataModel.projectFilesKey) as List<string>;
            if (list != null)
            {
                while (list.Contains(fullpath.ToLower()))
                {
                    if (overwriteIfExists) break;
                    fullpath = Path.Combine(folderPath, filename + " (" + (++index) + ")" + extension);
                }
                list.Add(fullpath.ToLower());
            }
            return fullpath;
        }

        /// <summary>
        /// On save, an existing file or folder is copied into the project under a unique name
        /// (Shared use may reuse an existing name), fn is changed to the new absolute path, and the
        /// relative path is stored. An empty fn is stored as it is, and a path that is neither a
        /// file nor a folder stores "". On load, the stored relative path is resolved against the
        /// project path.
        /// </summary>
        static public void SerializeFileAndCopyToProject(this Alvetro.Common.ESerializer.ESerializer ser, ref string fn, string name, FileUse howIsItUsed)
        {
            string str = "";
            if (ser.IsSaving())
            {
                var overwrite = howIsItUsed == FileUse.Shared;
                if (string.IsNullOrEmpty(fn))
                {
                    str = fn;
                }
                else if (File.Exists(fn))
                {
                    var N = GetFullSavePath(fn, out str, overwrite);
                    if (fn != N)
                    {
                        // A failed copy is only logged; fn still points to the intended target.
                        try
                        {
                            File.Copy(fn, N, true);
                        }
                        catch (System.Exception e)
                        {
                            Alvetro.Utils.ECrashLog.writeLogLine(e.ToString());
                        }
                    }
                    fn = N;
                }
                else if (Directory.Exists(fn))
                {
                    var N = GetFullSavePath(fn, out str, overwrite, true);
                    if (fn != N)
                    {
                        Alvetro.Utils.EUtil.copyFilesAndFolders(fn, N);
                    }
                    fn = N;
                }
            }
            ser.SerializeString(ref str, name);
            if (ser.IsLoading())
            {
                fn = str == null ? null : Alvetro.Common.Utils.PathTool.getAbsolutePath(NaviModel.DataModel.getProjectPath(), str);
            }
        }
        /// <summary>
        /// Returns the elements of type T whose m_bVisible is set.
        /// </summary>
        public static List<T> OfType<T>(this ArrayList a, bool onlyVisible) where T : ENMSelectable
        {
            return a.OfType<T>().Where(k => k.m_bVisible).ToList();
        }
    }

    /// <summary>
    /// Keeps the owning selectable so that getOwner can return it to the base window.
    /// </summary>
    public class NMGraphWindow : SelroNor.EGraphWindow
    {
        public ENMSelectable owner;
        public NMGraphWindow(ENMSelectable owner, string caption) : base(caption)
        {
            this.owner = owner;
        }
        public override SelroNor.ESelectable getOwner()
        {
            return owner;
        }
    }

    public class NMInfoWindow : SelroNor.InfoWindow
    {
        ENMSelectable owner;
        public NMInfoWindow(ENMSelectable owner) : base(owner)
        {
            this.owner = owner;
        }
        public override SelroNor.ESelectable getOwner()
        {
            return owner;
        }
    }

    public static class InfoWindowExtensions
    {
        /// <summary>
        /// Converts a metre value with the global unit scale. Each helper differs only in the scale
        /// it applies, and each shows GlobalSingleton.numDecimals decimals.
        /// </summary>
        public static void addDoubleWithXYUnit(this InfoWindow.InfoWindowItems items, string name, double val_m)
        {
            items.addDouble(name, val_m, GlobalUnitScheme.GetXYUnitScale(), GlobalUnitScheme.GetXYUnitShortName(), GlobalSingleton.numDecimals);
        }
        public static void addDoubleWithZUnit(this InfoWindow.InfoWindowItems items, string name, double val_m)
        {
            items.addDouble(name, val_m, GlobalUnitScheme.GetZUnitScale(), GlobalUnitScheme.GetXYUnitShortName(), GlobalSingleton.numDecimals);
        }
        public static void addDoubleWithAreaUnit(this InfoWindow.InfoWindowItems items, string name, double val_m2)
        {
            items.addDouble(name, val_m2, GlobalUnitScheme.GetAreaUnitScale(), GlobalUnitScheme.GetAreaUnitShortName(), GlobalSingleton.numDecimals);
        }
    }

    class NMJekNetworkTextReaderExample : ENMSelectable
    {
        public static void s_onTestNetworkReader()
        {
            new NMJekNetworkTextReaderExample().addToProject();
        }

        /// <summary>
        /// Starts as a JekNoReader, so calls to reader work before any connect string is set.
        /// </summary>
        Alvetro.Utils.AlvetroIO.JekNetworkTextReader reader= new Alvetro.Utils.AlvetroIO.JekNoReader();

        string connectstring;

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.ConnectSting("Connection", "connectstring", "");
        }

        /// <summary>
        /// When connectstring changes, closes the current reader and creates a new one from it. It
        /// then moves every queued line into the log and refreshes the tree node only when the
        /// connected state changes. Returning false is passed back to the timer caller.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            var d = Alvetro.Common.Utils.DirtyCheck.begin(this, "qrfg5");

            d.add(connectstring);

            if (d.isDirty())
            {
                reader.close();
                reader = Alvetro.Utils.AlvetroIO.JekNetworkTextReader.createReader(connectstring);
            }

            for (; ; )
            {
                string str;
                if (!reader.TryDequeue(out str))
                    break;

                GlobalSingleton.LogMessage(str);
            }

            if (Alvetro.Common.Utils.DirtyCheck.begin(this, "connection_status").add(reader.isConnected()).isDirty())
            {
                Refresh(this);
            }

            return false;
        }

        public override void GetTreeNodeInfo(SelroNor.TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.status_bulps.Add(reader != null && reader.isConnected(), "Connected", "Disconnected");

            
        }

        public override void getInfo(SelroNor.InfoWindow.InfoWindowItems iw)
        {
            base.getInfo(iw);
            iw.addStatus("Connection status", reader.getStatus(), reader.isConnected() ? System.Drawing.Color.Green : System.Drawing.Color.Red);
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref connectstring, "ConnectString", "");
        }

        public override void OnRemoved(ESelectable.RemoveEvents mode)
        {
            base.OnRemoved(mode);
            reader.close();
        }
    }

    static class DynamicGridExtensions
    {
        /// <summary>
        /// Shows the named string member as a text button. Clicking opens a ConnectSettings dialog,
        /// seeded from the current value, whose result is written back to that member.
        /// </summary>
        public static void ConnectSting(this SelroNor.dynamicGridContent dgc, string name, string nameofconnectstring, string description)
        {
            var x = new G(name, dgc.currentClientObject, nameofconnectstring);

            dgc.addTextButton(name, x.getString, x.click, description);
        }

        class G
        {
            string name;
            SelroNor.Member m;
            public G(string name, object owner, string nameofvar)
            {
                this.name = name;
                m = new SelroNor.Member(owner, nameofvar);
            }

            /// <summary>
            /// The member is changed only when the dialog returns true.
            /// </summary>
            internal void click()
            {
                ConnectSettings cs = new ConnectSettings(getString());
                var af=new SelroNor.AutoForm(cs,name, dialog:false,width:600);
                if (!af.ShowDialog()) return;
                m.SetValue(cs.getConnectString());
            }

            internal string getString()
            {
                return m.getValue() as string;
            }
        }
    }

    class ConnectSettings : AutoForm.Host
    {
        public ConnectSettings()
        {
        }
        public ConnectSettings(string init)
        {
            try
            {
                var s = init.ToLower();
                if (s.StartsWith("udp://"))
                {
                    this.protocol = 0;
                    this.port = int.Parse(s.Substring("udp://".Length));
                }
                else if (s.StartsWith("tcp://"))
                {
                    this.protocol = 1;
                    var q = s.Substring("tcp://".Length).Split(new char[] { ':' });
                    this.ip = q[0];
                    this.port = int.Parse(q[1]); 
                }
                else
                {
                    this.protocol = 2;
                }
            }
            catch(System.Exception)
            {
                ip = "127.0.0.1";
                port = 5000;
            }
        }

        /// <summary>
        /// protocol indexes the radio choices: 0 UDP, 1 TCP, 2 offline.
        /// </summary>
        int protocol;
        string ip;
        int port;

        /// <summary>
        /// Only the fields the chosen protocol uses are shown: a port for UDP, an IP and a port for
        /// TCP, and none for offline.
        /// </summary>
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Radio("Protocol", ref protocol,new [] {"UDP","TCP","Offline"},true);
            switch (protocol)
            {
                case 0:
                    v.Int("Port", ref port);
                    break;
                case 1:
                    v.String("IP", ref ip, error:ipok());
                    v.Int("Port", ref port);
                    break;
                default:
                    break;
            }
        }

        string ipok()
        {
            string n = "IP address expected, eg 127.0.0.1";
            try
            {
                var e = ip.Split(new char[] { '.' });
                if (e.Length != 4) return n;

                for (int t = 0; t < 4; t++)
                {
                    int i = int.Parse(e[t]);
                    if (i < 0 || i > 255) return n;
                }
                return null;
            }
            catch (System.Exception)
            {
                return n;
            }
        }

        /// <summary>
        /// Produces the same forms the string constructor reads, so a value makes the round trip
        /// through the dialog unchanged.
        /// </summary>
        public string getConnectString()
        {
            switch (protocol)
            {
                case 0:return "udp://"+port;
                case 1:return "tcp://"+ip+":"+port;
                default:
                    return "Off";
            }
        }
    }
}
