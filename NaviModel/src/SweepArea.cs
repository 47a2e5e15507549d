/*
 * A sweep area is a closed outline loaded from a .bsl or .sweep file and drawn as a polyline in
 * its parent depth folder's color. Assigning points is the only route that keeps the bounding box
 * and the polyline in step, so both Load and applyChanges go through it. For .bsl input the point
 * list holds one side of the bars forward followed by the other side reversed.
 * getPolylineCollection and the point-count display split the list back into those two halves.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using NaviModel.ProjectTree;
using SelroNor;


namespace NaviModel
{
	class SweepArea : ETopping
	{
		CaltaTec.EPolyline3D polyline;
		private List<Alvetro.Common.MGeometry.EVector3D> _points;
		Alvetro.Common.MGeometry.EBoundingBox bb;

		public static string s_GetTypeName()
		{
			return "BarSweepArea";
		}


		public override string GetTypeName()
		{
			return s_GetTypeName();
		}


		/// <summary>
		/// Depth comes from the first point's z in metres. For example, z = -1.234 gives -123.4,
		/// which rounds to -123, and with no points the result is 0.
		/// </summary>
		public int depth_cm
		{get{
			if (points==null || points.Count==0)
				return 0;

			return (int)Math.Round(points[0].z * 100);
		}}


		public List<EVector3D> points
		{
			get
			{
				return _points;
			}

			// Setting points rebuilds the bounding box and a closed polyline (first point repeated
			// at the end); setting null clears both, and an empty list gives an empty polyline.
			set
			{
				_points = value;
				bb = null;
				polyline = null;

				if (_points != null)
				{
					bb = new EBoundingBox();
					bb.Add(points);
					bb.Scale(100);

					List<EVector3D> p2 = new List<EVector3D>(points);
					if (p2.Count > 0)
						p2.Add(p2[0]);
					polyline = new CaltaTec.EPolyline3D(p2, 0.01);
				}
			}
		}


		public override Alvetro.Common.MGeometry.EBoundingBox GetBoundingBox()
		{
			return bb;
		}


		public override void DrawGL(CaltaTec.GLParameters Glp)
		{
			base.DrawGL(Glp);

			GL.PushAttrib(AttribMask.LineBit); // to store the line width
			GL.LineWidth(getCurrentLineWidth(this));

			SweepDepthFolder parent = getParent<SweepDepthFolder>();
			// Areas outside a depth folder fall back to red.
			System.Drawing.Color c = parent!=null ? parent.color : System.Drawing.Color.Red;

			if (polyline != null)
			{
				polyline.SetColor(c);
				polyline.DrawGL(Glp);
			}

			eGl.PopAttributes();
		}


		public override TouchedObject GetMouseTouchPoint(GLParameters glp)
		{
			EVector3D qq = polyline.TouchAlong(glp);
			if (qq == null)
				return null;

			return new TouchedObject(qq, this);
		}


		public override string getTouchInfoText(TouchedObject to)
		{
			return base.getTouchInfoText(to);
		}


		public static SweepArea fromSweepFile(string bsl_or_sweep)
		{
			SweepArea a = new SweepArea();
			a.selFileInfo.filepath = bsl_or_sweep;
			a.EModel.Name = System.IO.Path.GetFileNameWithoutExtension(bsl_or_sweep);
			a.Load();
			return a;
		}


		protected override bool Load()
		{
			// The extension match ignores case. Any other extension leaves points unchanged and
			// still reports success.
			if (selFileInfo.filepath.ToLower().EndsWith(".bsl"))
			{
				points = readBarSweepBsl(selFileInfo.filepath);
			}
			else if (selFileInfo.filepath.ToLower().EndsWith(".sweep"))
			{
				points = Alvetro.Utils.EUtil.loadXyzFile(selFileInfo.filepath);
			}

			return true;
		}


		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				pcp.isBoundary = true;
				pcp.canApplyChanges = true;
				pcp.canChangeNumberOfPoints = true;
				return true;
			}
			else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
				// Splits the list into the two halves built by readBarSweepBsl. With 6 points a =
				// 3, giving indices 0–2 and 3–5.
				int a = points.Count / 2;
				List<EVector3D> p1 = points.GetRange(0, a);
				List<EVector3D> p2 = points.GetRange(a, a);

				pcp.addLine(this, p1, EModel.Name);
				pcp.addLine(this, p2, EModel.Name);

				return true;
			}
			else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
			{
				List<EVector3D> p1 = pcp.getLine().getPoints();
				List<EVector3D> p2 = pcp.getLine().getPoints();

				List<EVector3D> all = new List<EVector3D>(p1.Count + p2.Count);
				all.AddRange(p1);
				all.AddRange(p2);
				points = all;

				// Selection state is captured before the depth folders are reorganized and
				// reapplied afterwards.
				bool b = IsSelected(this);
				BarSweepManager bsm = getParent<BarSweepManager>();
				if (bsm != null)
					bsm.onOrganizeInDepthFolders();

				if (b)
					Select(this);

				return true;
			}

			return false;
		}

		static List<EVector3D> readBarSweepBsl(string fn)
		{
			List<EVector3D> p1 = new List<EVector3D>();
			List<EVector3D> p2 = new List<EVector3D>();

			string[] ss = Alvetro.Utils.EFile.ReadAllLines(fn, null, false);
			foreach (string s in ss)
			{
				// Only lines that parse to exactly five numbers count: x1, y1, x2, y2 and a shared
				// z. Every other line is skipped.
				List<double> list = Geometry.parseLine(s);
				if (list.Count != 5)
					continue;

				EVector3D a = new EVector3D(list[0], list[1], list[4]);
				EVector3D b = new EVector3D(list[2], list[3], list[4]);

				p1.Add(a);
				p2.Add(b);
			}

			List<EVector3D> all = new List<EVector3D>();
			all.AddRange(p1);
			// Reversing the second side makes the list run along one side and back along the
			// other, so it traces a loop, e.g. a1 a2 a3 b3 b2 b1.
			all.AddRange(System.Linq.Enumerable.Reverse(p2));
			return all;
		}

		public override string GetFileExtension()
		{
			return BarSweepManager.fileExtension;
		}


		protected override string GetSaveFolderName()
		{
			return BarSweepManager.savefolder;
		}

		protected override bool DoFileSave(string absolutePath)
		{
			return Geometry.saveAsXyz(points, absolutePath);
		}

		protected override void Save()
		{}


		public int getNumPoints()
		{
			return points.Count;
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addCategory("Sweep");
			int num = getNumPoints();
			// Shows the per-side count and the total, so 10 points display as "2 x 5 (10)".
			dgc.add("Number of points", "2 x "+(num/2)+" ("+num+")");
		}
	}
}
