/*
 * Keeps this line's points in step with the value provider that the parent graph view supplies for
 * this line's data type, checked on each timer tick. If the provider's point count has changed,
 * the list is rebuilt and a redraw is requested at once. Otherwise points are updated in place,
 * and the draw style is chosen by how many points fall inside the x range shown on screen.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using System.Linq;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
	public class HostedGraphLine : NMGraphLine
	{

		/// <summary>
		/// Key passed to the parent's getValueProvider and stored as "Type" on serialize; addGraphs
		/// sets it to the graph type name.
		/// </summary>
		public string datatype;


		public static new string s_GetTypeName()
		{
			return "HostedGraphLine";
		}

		public override string GetTypeName()
		{
			return HostedGraphLine.s_GetTypeName();
		}


		public override bool OnTimer(int ticks)
		{
			bool ret = base.OnTimer(ticks);

			HostedGraphViewNode ownerGraph = (HostedGraphViewNode)getParent<HostedGraphViewNode>();
			ValueProvider vp = ownerGraph.getValueProvider(datatype);
			int N = vp.getNumPoints();
			double x = 0, y = 0;

			//count nr of visible points
			HostedGraphsForm form = ownerGraph.getForm() as HostedGraphsForm;
			int viewWidth = form.ClientRectangle.Width;

			Alvetro.Common.MGeometry.Transform t = form.painter.lastTransform;
			// Without a last transform the range is effectively unbounded, so every point counts
			// as visible.
			double vpMinX = -1e300;
			double vpMaxX = 1e300;

			if (t != null)
			{
				Alvetro.Common.MGeometry.Transform tInverse = t.invers();
				vpMinX = tInverse.transformX(0,0); 
				vpMaxX = tInverse.transformX(viewWidth, 0);
			}
			
			var pts = graphLine.pts;
			// A count change rebuilds the list and returns early, so the density check below is
			// skipped and drawType keeps its previous value until the next tick.
			if (N != pts.Count)
			{
				pts.Clear();
				for (int i = 0; i < N; i++)
				{
					vp.getXY(i, ref x, ref y);
					pts.Add(new Alvetro.Common.MGeometry.EVector2D(x, y));
				}
				return true; //re-render
			}

			// Example: with an 800-pixel-wide view, more than 200 visible points switch the line
			// to points only.
			int visiblePts = 0;
			for (int i = 0; i < N; i++)
			{
				vp.getXY(i, ref x, ref y);
				if (vpMinX < x && x < vpMaxX)
					++visiblePts;
				if (pts[i].x != x || pts[i].y != y)
				{
					ret = true;
					pts[i].@set(x, y);
				}
			}

			//draw optimization
			if (visiblePts > viewWidth / 4) //if the visible points are dense, discard lines to save drawing time
				graphLine.drawType = Alvetro.Utils.GraphPainter.GraphLine.DrawType.Points;
			else
				graphLine.drawType = Alvetro.Utils.GraphPainter.GraphLine.DrawType.PointsAndLine;

			return ret;
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

			ser.SerializeString(ref datatype, "Type");
		}
	}
}
