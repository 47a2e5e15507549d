/*
 * A depth folder groups sweep areas that share one depth in centimetres and a display color, and
 * SweepArea reads that color when drawing. The folder merges its areas into a union and appends it
 * to a shapefile as one PolygonZ record with attributes. This happens either from the context menu
 * through BarSweepManager or when addUnion is called directly with a ShapeFile. Polyline requests
 * are forwarded to each child selectable, and the depth is serialized under the name Depth.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using NaviModel.ProjectTree;
using Alvetro.Common.MGeometry;


namespace NaviModel
{
	public class SweepDepthFolder : ENMSelectable
	{
		public int depth_cm = 0;
		public Color color = AlvetroWebColors.getNextProfileColor();


		public static string s_GetTypeName()
		{
			return "BarSweepDepthFolder";
		}


		public override string GetTypeName()
		{
			return s_GetTypeName();
		}


		internal void addUnion(ShapeFile sf)
		{
			// get area union
			List<List<EVector3D>> them = new List<List<EVector3D>>();
			// Each area's outline is merged into the running list of loops, which starts empty, so
			// the result may hold several separate loops.
			foreach (SweepArea sa in getSelectables<SweepArea>(true))
			{
				them = Geometry.polygonUnion(sa.points, them);
			}

			// set depth
			foreach (var q in them)
			{
				foreach (EVector3D v in q)
				{
					// Depth is stored as a positive centimetre count but written as a negative z
					// in metres, so 150 becomes -1.5.
					v.z = -depth_cm*0.01;
				}
			}

			// calculate total area
			double tot = 0;
			foreach (var q in them)
			{
				tot += Geometry.calcArea(q);
			}

			// create Z_VALUE shape
			ShapeFile.PolygonType p = new ShapeFile.PolygonType(15); // type 15: PolygonZ
			sf.m_vItems.Add(p);

			foreach (var q in them)
			{
				p.parts.Add(q);
			}

			// Count-1 addresses the record just added, so these attributes must be set after the
			// Add above.
			sf.setAttribute(sf.m_vItems.Count-1, "Name", this.EModel.Name);
			sf.setAttributeF(sf.m_vItems.Count-1, "Z_VALUE", -depth_cm*0.01);
			sf.setAttribute(sf.m_vItems.Count-1, "Area", tot);
			sf.setAttribute(sf.m_vItems.Count-1, "Loops", (double)them.Count);

			BarSweepManager bsm = getParent<BarSweepManager>();
			if (bsm != null)
				sf.setAttribute(sf.m_vItems.Count-1, "Project", bsm.GetLabel());
		}


		public override void DrawGL(CaltaTec.GLParameters Glp)
		{
			base.DrawGL(Glp);
		}


		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				pcp.canApplyChanges = true;
				pcp.canChangeNumberOfPoints = true;
				return true;
			}
			else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
				foreach (ENMSelectable sel in getSelectables<ENMSelectable>(true))
				{
					sel.getPolylineCollection(pcp);
				}

				return true;
			}
			else if (pcp.t == PolylineCollectionParameters.polylineTask.applyChanges)
			{
				foreach (ENMSelectable sel in getSelectables<ENMSelectable>(true))
				{
					sel.getPolylineCollection(pcp);
				}

				return true;
			}

			return false;
		}


		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addColor("Color", "color", "Color of areas for this depth");

			dgc.addCategory("Depth folder");
			dgc.add("Number of points", getNumPoints().ToString()).setReadOnly(true);
		}


		int getNumPoints()
		{
			int num = 0;
			foreach (SweepArea sel in getSelectables<SweepArea>())
			{
				num += sel.getNumPoints();
			}

			return num;
		}


		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("Save Union (.shp)...");
		}


		public override int OnContextMenuCommand(int nIndex)
		{
			nIndex = base.OnContextMenuCommand(nIndex);

			// The base handles its own items and returns the remaining index. A value of 0 here
			// means this folder's single item, and the decremented value is returned so any
			// further handler can keep counting.
			if (nIndex-- == 0)
			{
				onSaveUnionAsShape();
			}

			return nIndex;
		}


		private void onSaveUnionAsShape()
		{
			BarSweepManager.saveUnionsAsShape(new SweepDepthFolder[]{this});
		}


		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeInt(ref depth_cm, "Depth");
		}
	}
}
