/*
 * Dockable form that passes painting and all its mouse and key input on to an IOwner. OnPaint
 * wraps the Graphics in a FormGraphicsWrapper sized to the client area and times the owner's paint
 * call. When the static showperformance flag is set, it overlays the paint count and that time.
 * The owner, cast to ESelectable, also builds the docking persist string.
 */
using System;
using SelroNor;
using NaviModel;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel
{
	/// <summary>
	///     Dockable window with custom graphics.
	/// </summary>
	/// <remarks>
	///     This also redirects:
	///     - mouse events
	///     - key events
	/// </remarks>
	public class FreeDrawGraphicsForm : EDockForm
	{
		public FreeDrawGraphicsForm(IOwner owner, WeifenLuo.WinFormsUI.Docking.DockState preferred_dock = WeifenLuo.WinFormsUI.Docking.DockState.DockRight)
        {
			this.owner = owner;

			// Double buffering and full repaint on resize keep the owner-drawn area from
			// flickering or being left partly stale.
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);

			MainForm.setDocking(this, preferred_dock);
		}

		private readonly IOwner owner;

		public interface IOwner
		{
			void onPaint(Alvetro.Utils.GraphicsWrapper gw);
			void mousedown(MouseEventArgs e);
			void mouseup(MouseEventArgs e);
			void mousemove(MouseEventArgs e);
			void mouseleave();
			void keydown(KeyEventArgs e);
			void mousewheel(MouseEventArgs e);
			void keydown(PreviewKeyDownEventArgs e);
		}

		/// <summary>
		/// Null when the owner is not an ESelectable, which GetPersistString then passes on.
		/// </summary>
		public override ESelectable getOwner()
		{
			return owner as ESelectable;
		}
		protected override string GetPersistString()
		{
			return MainForm.getReferencedPersistString("ViewForm", getOwner());
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			int pw = ClientRectangle.Width;
			int ph = ClientRectangle.Height;
			var gw = new Alvetro.Utils.FormGraphicsWrapper(e.Graphics, new Rectangle(0, 0, pw, ph));

			var priv = Alvetro.Utils.HiPerfTimer.GetTime_ms();
			owner.onPaint(gw);
			var dt = Alvetro.Utils.HiPerfTimer.GetTime_ms() - priv;

			paintcount++;



			if (showperformance)
			{
				// The overlay is drawn in yellow 22 px above the bottom edge and shows the paint
				// number and the owner's paint time in whole milliseconds.
				e.Graphics.DrawString("#" + paintcount + " " + dt.ToString("F0") + "ms",
					Alvetro.Utils.AlvetroFonts.getFont("Roboto", 14),
					Brushes.Yellow, 0,
					(float)(gw.Height - 22));
			}
				
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			owner.mousedown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			owner.mouseup(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			owner.mousemove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			owner.mouseleave();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			owner.keydown(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			owner.mousewheel(e);
		}

		/// <summary>
		/// Routed to the PreviewKeyDownEventArgs overload of keydown. WinForms raises
		/// PreviewKeyDown before KeyDown, so the owner can get both calls for one key press.
		/// </summary>
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			owner.keydown(e);
		}

		/// <summary>
		/// Static, so it switches the overlay for every instance.
		/// </summary>
		public static bool showperformance;
		int paintcount;
    }
}
