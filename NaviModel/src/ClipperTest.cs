/*
 * Builds sample polygons and opens a form that, while open, redraws the union of every line-group
 * polygon in the project. s_onClipTest places two line groups under the digitized line manager,
 * one rectangle with two holes and one overlapping rectangle, then calls Show. Show registers the
 * instance as draw object and timer target before opening the form, and the form's cancel callback
 * removes both. Each DrawGL call recomputes the union from scratch and recolours every digitized
 * line by the sign of its area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static NaviModel.DataModel;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using SelroNor;
using CaltaTec;
using OpenTK.Graphics.OpenGL;
using Alvetro.Utils;
using Alvetro.Common.BasicStructure;
using NaviModel.Pointcloud;
using NaviModel.ActionItems;
using System.Windows.Forms;



namespace NaviModel
{
	public class ClipperTest : Host, DrawListener, TimerTarget
	{

		//////////////////////////   S A M P L E S    /////////////////////////
		///////////////////////////////////////////////////////////////////////

		public static void              s_onClipTest()
		{
			ESelectable digitized = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
			NMLineGroup polyA = new NMLineGroup();
			NMLineGroup polyB = new NMLineGroup();

			polyA.EModel.Name = "PolygonA";
			polyB.EModel.Name = "PolygonB";

			digitized.AddChild(polyA);
			digitized.AddChild(polyB);

			// Before the scale by 100, group A spans x 2 to 10 and y 2 to 12, with holes over y 3
			// to 5 and y 8 to 10; group B spans x 7 to 13, so it overlaps both holes between x 7
			// and 9.
			polyA.AddChild(fill(2, 2, 8, 10));
			polyA.AddChild(hole(3, 3, 6, 2));
			polyA.AddChild(hole(3, 8, 6, 2));

			polyB.AddChild(fill(7, 1, 6, 12));

			ClipperTest cl = new ClipperTest();
			cl.Show();
		}

		private static EDigitizedLine   fill(double x0, double y0, double w, double h)
		{
			return loop(x0, y0, w, h, true);
		}
		private static EDigitizedLine   hole(double x0, double y0, double w, double h)
		{
			return loop(x0, y0, w, h, false);
		}
		private static EDigitizedLine   loop(double x0, double y0, double w, double h, bool positive)
		{
			List<EVector3D> list = new List<EVector3D>();
			list.Add(new EVector3D(x0, y0, 0));
			list.Add(new EVector3D(x0 + w, y0, 0));
			list.Add(new EVector3D(x0 + w, y0 + h, 0));
			list.Add(new EVector3D(x0, y0 + h, 0));

			// Fills are reversed and holes are not, so the two kinds run in opposite directions
			// and their areas have opposite signs.
			if (positive)
			{
				list.Reverse();
			}

			return new EDigitizedLine(EDigitizedLine.Types.None, Geometry.scale(list, 100));
		}

		////////////////////////////////////////
		public void Show()
		{
			GlobalSingleton.DataModel.addDrawObject(this);
			GlobalSingleton.DataModel.addTimerTarget(this);

			new AutoForm(this, "Clipper", 300, false, null, null, 600).Show(GlobalSingleton.MF, false, _ => onCancel());
		}

		private void onCancel()
		{
			GlobalSingleton.DataModel.removeTimerTarget(this);
			GlobalSingleton.DataModel.removeDrawObject(this);
		}

		public void DrawGL(GLParameters glp)
		{
			List<NMLineGroup> polygons = GlobalSingleton.DataModel.getSelectables<NMLineGroup>(true);
			List<List<EVector3D>> cp = new List<List<EVector3D>>();
			// cp starts empty and each group's rings are merged into it in turn, so the result
			// takes in every selectable NMLineGroup.
			foreach (NMLineGroup p in polygons)
			{
				List<List<EVector3D>> ring = getPolygonFromLineGroup(p);
				cp = ClipperBridge.polygonUnion(cp, ring);
			}

			////////////////////
			ColorDigitizedLinesByDirection();

			////////////

			EVector3D trans = glp.Camera.TargetENZ_cm;
			// Pushing LineBit keeps the width of 10 from leaking into later drawing; PopAttributes
			// restores the previous width.
			eGl.PushAttributes(eGl.AttributeMask.LineBit);

			eGl.LineWidth(10f);

			foreach (List<EVector3D> poly in cp)
			{
				eGl.glColor(Geometry.area(poly)<0 ? Color.Red.WithAlpha(100) : Color.Green.WithAlpha(100));

				eGl.BeginLineLoop();
				foreach (EVector3D v in poly)
				{
					// Vertices are offset by the camera target and placed at z 1.
					eGl.glVertex(v.x - trans.x, v.y - trans.y, 1 - trans.z);
				}
				eGl.End();
			}

			eGl.PopAttributes();
		}

		private static void ColorDigitizedLinesByDirection()
		{
			foreach (EDigitizedLine line in GlobalSingleton.DataModel.getSelectables<EDigitizedLine>(true))
			{
				double area = Geometry.area(line.m_vPointList_cm);
				line.color = area<0? Color.Red:Color.Green;


			}
		}

		private static List<List<EVector3D>> getPolygonFromLineGroup(NMLineGroup g)
		{
			List<List<EVector3D>> r = new List<List<EVector3D>>();

			foreach (EDigitizedLine l in g.getSelectables<EDigitizedLine>(true))
			{
				// Each line's point list is added as it is, not copied.
				r.Add(l.m_vPointList_cm);
			}

			return r;
		}

		public void ExposeGui(SelroNor.AutoControl.Handler v)
		{
		}



		/////////////////////  Timer    /////////////////////
		public void onTick()
		{

		}

	}
}
