/*
 * Shows, in a window docked at the bottom, the graphs a host offers, and links the graph's kp x
 * axis to 3D positions through that host. The node creates its form lazily, and the form forwards
 * double click, hover, leave and overlay painting back to the node. Each graph is a child line
 * created from a type name the user picks. On each timer tick the node pushes those lines, labels
 * and formatters into the painter and invalidates the control when anything tracked has changed.
 * The same host mapping drives the camera target, the cursor lines and the position and zoom
 * shared with synced views.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Drawing;

namespace NaviModel
{
	//a form for the graph
	public class HostedGraphsForm : EGraphWindow
	{
		/// <summary>
		/// Callbacks wired into the graph control by the constructor, so all mouse and overlay
		/// handling ends up in the owner.
		/// </summary>
		public interface IOwner
		{
			void onGraphDoubleClick(EVector2D obj);
			void onGraphMouseHover(EVector2D obj);
			void onGraphMouseLeave();
			void onDrawGraphOverlay(GraphicsWrapper arg1, Transform arg2);
		}

		/// <summary>
		/// Also exposed as ESelectable through getOwner; that is null if the owner is not one.
		/// </summary>
		IOwner owner = null;

		public HostedGraphsForm(IOwner owner, string caption) : base(caption)
		{
			MainForm.setDocking(this, DockState.DockBottom);

			this.owner = owner;

			control.painter.colorhost = new NaviModelGraphColorHost();

			control.setDoubleClickMethod(owner.onGraphDoubleClick);
			control.setMouseHoverMethod(owner.onGraphMouseHover);
			control.setMouseLeaveMethod(owner.onGraphMouseLeave);
			control.setOverLayPaintMethod(owner.onDrawGraphOverlay);
			control.MouseClick += OnClick;
		}

		public override ESelectable getOwner()
		{
			return owner as ESelectable;
		}

		private void OnClick(object sender, MouseEventArgs e)
		{
			// A left click selects the owning node in the data model.
			if (e.Button == MouseButtons.Left)
				GlobalSingleton.DataModel.Select(getOwner());
		}

		protected override string GetPersistString()
		{
			// Ties saved dock layout to the owning node, not to the window.
			return MainForm.getReferencedPersistString("ViewForm", getOwner());
		}

		internal void setViewWidth(double w)
		{
			control.setViewWidth(w);
		}
	}


	//a generic graph view showing the graphs supplied by its host
	public class HostedGraphViewNode : ENMSelectable, SyncedView, HostedGraphsForm.IOwner
	{
		
		/// <summary>
		/// Built on first getForm call; cursorInView returns false until then.
		/// </summary>
		private HostedGraphsForm form;
		public string labelx, labely;
		public string syncedViewsKey;
		/// <summary>
		/// Only read by camera sync: when false, just the centre position is shared, not the view
		/// width.
		/// </summary>
		private bool syncZoom = false;
		public axisstyle xaxis = axisstyle.kp;
		public enum axisstyle { kp, number }

		private NMReference<ENMSelectable> host = new NMReference<ENMSelectable>();
		public bool positiveup = true;

		public static new string s_GetTypeName()
		{
			return "HostedGraphViewNode|TrenchRouteGraphViewNode"; //refer to it as the legacy TrenchRouteView also
		}

		public override string GetTypeName()
		{
			return HostedGraphViewNode.s_GetTypeName();
		}

		/// <summary>
		/// Returns null when there is no host or the user cancels. The host reference is null if
		/// graphHost is not an ENMSelectable.
		/// </summary>
		public static HostedGraphViewNode create(GraphHost graphHost, axisstyle xaxisstyle = axisstyle.kp)
		{
			var types = getGraphsFromUser(graphHost);
			if (types == null)
				return null;
			var ret = new HostedGraphViewNode() { xaxis = xaxisstyle, host = { Target = graphHost as ENMSelectable } };
			ret.addGraphs(types);
			return ret;
		}

		public static HostedGraphViewNode createEmpty(GraphHost graphHost)
		{ return new HostedGraphViewNode() { host = { Target = graphHost as ENMSelectable } }; }

		public override EDockForm getForm()
		{
			if (form == null) form = new HostedGraphsForm(this, "");
			return form;
		}

		protected override void getPropertyFlags(PropertyFlags pf)
		{
			base.getPropertyFlags(pf);
			// Hides the visible property for this node.
			pf.hasVisible = false;
		}

		public override bool OnTimer(int ticks)
		{
			var ret = base.OnTimer(ticks);


			var f = getForm() as EGraphWindow;
			f.painter.Caption = EModel.Name;
			// The painter's line list is rebuilt every tick from the child graph lines.
			f.painter.lines = (from x in getSelectables<NMGraphLine>(true) select x.getGraphLine()).ToList();
			f.painter.invertedY = !positiveup;

			// Formatters are replaced only when xaxis changes; the two string keys keep this check
			// apart from the one below.
			if (DirtyCheck.begin(this, "gbjk54").add(xaxis).isDirty())
			{
				f.painter.xNumberFormat = getFormatter(xaxis);
				f.painter.yNumberFormat = new defaultNumberFormatter();
			}

			f.painter.YLabel = labely;
			f.painter.XLabel = labelx;

			// The non-short-circuit | makes the dirty check run even when ret is already true, so
			// its stored values stay current.
			var render = ret |
				DirtyCheck.begin(this, "ghjyv").add(positiveup).add(EModel.Name).add(f.painter.lines.Count)
				.add(GlobalSingleton.getTargetENZ_cm()).add(GlobalSingleton.getTargetViewWidth_m()).add(MouseTouchInfo.Position_cm).isDirty();

			if (render)
				form.control.Invalidate();

			return render;
		}

		private static numberFormatter getFormatter(axisstyle k)
		{
			// kp axis uses KPUnitFormatter; number uses the default formatter.
			if (k == axisstyle.kp) { return new KPUnitFormatter(); }
			return new defaultNumberFormatter();
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addCategory("Host");
			dgc.addReference("Graph owner", host, "");
			dgc.addCategory("Graph settings");
			dgc.addBool("Positive up", "positiveup", "");
			dgc.addString("Label X", "labelx", "");
			dgc.addString("Label Y", "labely", "");

			dgc.addCategory("Sync");
			dgc.addString("Key", "syncedViewsKey", "Views with the same name are synced");
			dgc.addString(" Zoom", "syncZoom", "Synchronize zoom in addition to position.");
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

			ser.SerializeReference(host, "Host");

			ser.SerializeBool(ref positiveup, "PositiveUp", true);
			// xaxis is stored as a bool: kp writes false, number writes true, and loading maps it
			// back the same way.
			bool xaxisNumber = xaxis == axisstyle.number;
			ser.SerializeBool(ref xaxisNumber, "XAxisNumber", false);
			xaxis = xaxisNumber ? axisstyle.number : axisstyle.kp;
			ser.SerializeString(ref syncedViewsKey, "SyncedViewKey");
			ser.SerializeString(ref labelx, "LabelX");
			ser.SerializeString(ref labely, "LabelY");

		}

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add("Add graphs...");
		}

		public override int OnContextMenuCommand(int index)
		{
			index = base.OnContextMenuCommand(index);
			// The base consumes its own items and returns the remaining index, so 0 is "Add
			// graphs..."; otherwise index-1 is returned for items after it.
			if (index-- == 0)
			{
				onAddgraphs();
				return index;
			}
			return index;
		}

		public static List<string> getGraphsFromUser(GraphHost k)
		{
			if (k == null)
			{
				EMessageBox.ShowError("No host", "Add graphs");
				return null;
			}
			var types = k.getAvailableGraphs();

			List<string> headers = new List<string>();
			headers.Add("Graph");
			List<List<string>> items = new List<List<string>>();
			foreach (var type in types)
			{
				List<string> l = new List<string>();
				l.Add(type);
				items.Add(l);
			}
			// Every offered graph starts checked.
			List<int> preChecked = new List<int>(items.Count);
			for (int i = 0; i < items.Count; i++)
				preChecked.Add(i);

			var choices = EUtil.listSelectMultiple(headers, items, "Select graph", 0, ColumnHeaderAutoResizeStyle.ColumnContent, rowColors: null, selectedIndecis: preChecked);
			if (choices == null)
				return null;
			// Choices are row indexes, mapped back to the host's type names in the same order.
			return (from x in choices select types[x]).ToList();
		}

		private void onAddgraphs()
		{
			var types = getGraphsFromUser(getHost());
			addGraphs(types);
		}

		/// <summary>
		/// Each type becomes a child line named after it and keyed by it; a null list adds nothing.
		/// </summary>
		public void addGraphs(List<string> types)
		{
			if (types == null)
				return;
			foreach (var type in types)
			{
				var g = new HostedGraphLine();
				g.EModel.Name = type;
				g.datatype = type;
				AddChild(g);
			}
			Refresh();
		}

		public GraphHost getHost()
		{
			return host.Target as GraphHost;
		}

		public void onGraphDoubleClick(EVector2D p)
		{
			var h = getHost();
			if (h == null) return;
			// The clicked x is a kp; the host maps it to metres, and the factor 100 gives
			// centimetres for the camera target.
			GlobalSingleton.setCameraTarget(h.kp2pos_m(p.x) * 100);

		}


		public void onDrawGraphOverlay(GraphicsWrapper g, Transform t)
		{
			var h = getHost();
			if (h == null) return;
			h.drawHostedGraphOverlay(g, t);

			// The target cursor is always drawn, and the mouse cursor only when the pointer is
			// outside this form.
			drawCursorLine(g, t, h, GlobalSingleton.getTargetENZ_cm(), GlobalSingleton.getTargetCursorColor());

			if (!cursorInView())
				drawCursorLine(g, t, h, MouseTouchInfo.Position_cm, GlobalSingleton.getMouseCursorColor());
		}

		private bool cursorInView()
		{
			if (form == null) return false;
			// Converts screen coordinates to the form's client area before the contains test.
			var p = form.PointToClient(Cursor.Position);
			return form.ClientRectangle.Contains(p);

		}

		private static void drawSomeView(GraphicsWrapper g, Transform t, GraphHost h, EVector3D pos_cm, double width_m, Color color)
		{
			if (pos_cm == null)
				return;
			try
			{
				double kp = h.pos2kp(pos_cm * 0.01);
				if (double.IsNaN(kp)) return;
				int lineWidth = 2;

				var pen = g.CreatePen(color);
				pen.Width = lineWidth;
				double halfWidth = width_m * 0.001 * 0.5;
				double tx1 = t.transformX(kp - halfWidth, 0);
				double tx2 = t.transformX(kp + halfWidth, 0);

				g.DrawLine(pen, tx1, 0, tx1, g.Height);
				g.DrawLine(pen, tx2, 0, tx2, g.Height);

				//horizontal lines
				g.DrawLine(pen, tx1, lineWidth, tx2, lineWidth);
				g.DrawLine(pen, tx1, g.Height - lineWidth, tx2, g.Height - lineWidth);
			}
			catch (Exception) { }
		}

		public void onGraphMouseHover(EVector2D pos)
		{
			// With no host the position is null, and that null is passed to SetTouch.
			var p3d = getHost()?.kp2pos_m(pos.x) * 100;
			MouseTouchInfo.SetTouch(this, this, p3d);
		}

		public void onGraphMouseLeave()
		{
			MouseTouchInfo.SetTouchNothing();
		}


		private static void drawCursorLine(GraphicsWrapper g, Transform t, GraphHost h, EVector3D pos_cm, Color color)
		{
			if (pos_cm == null)
				return;
			try
			{
				// Positions arrive in centimetres, so 0.01 gives metres before the host maps them
				// to kp.
				double kp = h.pos2kp(pos_cm * 0.01);

				double tx = t.transformX(kp, 0);

				var pen = g.CreatePen(color);
				pen.Width = 2.0;
				g.DrawLine(pen, tx, 0, tx, g.Height);
			}
			catch (Exception) { }
		}

		public string getSyncedViewKey()
		{
			return syncedViewsKey;
		}

		public void getCameraDetails(CameraDetails cd)
		{
			var gc = form.control.painter.GetView(100);
			if (gc == null) return;
			// The view's centre x is a kp and is turned back into a position in metres.
			double kp = gc.centerx;
			var pos = getHost().kp2pos_m(kp);
			cd.pos_m = pos;
			if (syncZoom)
				cd.width_m = gc.width * 1000;

		}

		public void setCameraDetails(CameraDetails cd)
		{
			// Exceptions, for example from a missing host, leave the view unchanged.
			try
			{
				if (cd.pos_m != null)
				{
					double kp = getHost().pos2kp(cd.pos_m);
					form.control.setViewCenterX(kp);
				}

				if (syncZoom && cd.width_m != null)
				{
					form.setViewWidth((double)cd.width_m * 0.001);
				}
			}
			catch (Exception) { }
		}

		public ValueProvider getValueProvider(string datatype)
		{
			// Without a host, or without a provider for the type, an empty provider is returned,
			// so a graph line reads zero points.
			var k = getHost()?.getValueProvider(datatype);
			if (k == null)
				return new DefaultValueProvider();
			return k;
		}
	}

	public class DefaultValueProvider : ValueProvider
	{
		public int getNumPoints()
		{
			return 0;
		}

		/// <summary>
		/// Leaves x and y untouched; this is never reached, since getNumPoints is 0.
		/// </summary>
		public void getXY(int i, ref double x, ref double y)
		{
		}
	}
}
