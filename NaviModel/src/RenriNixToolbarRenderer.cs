/*
 * ToolStrip renderer that draws toolbar images, grips and backgrounds from the current theme.
 * Button images may be horizontal strips of square frames; only the first frame is drawn, or the
 * second for a checked button. Hover and disabled states swap in derived bitmaps. Button
 * backgrounds go first to the main form's usage hook, and only when that declines are theme
 * colours used.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
	class RenriNixToolbarRenderer : ToolStripProfessionalRenderer
	{
		public RenriNixToolbarRenderer()
		{
			RoundedEdges = false;

		}

		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
		{
			Bitmap bmp = null;

			bool checkmode = false;

			if (e.Item is ToolStripButton)
			{
				ToolStripButton btn = e.Item as ToolStripButton;

				checkmode = btn.Checked;

				// A bitmap in Tag takes precedence. Otherwise the Image is copied into a new
				// Bitmap.
				bmp = btn.Tag as Bitmap;
				if (bmp==null && btn.Image!=null)
				{
					bmp = new Bitmap(btn.Image);
				}
			}
			else
			if (e.Item is ToolStripSplitButton)
			{
				var btn = e.Item as ToolStripSplitButton;
				bmp = btn.Image as Bitmap;
			}
			else
			if (e.Item is ToolStripDropDownButton)
			{
				var btn = e.Item as ToolStripDropDownButton;
				bmp = btn.Image as Bitmap;
			}
			else
			{
				base.OnRenderItemImage(e);
				return;
			}

			if (bmp==null)
			{
				return;
			}

			// For a 32x16 strip the frame is 16 wide. A checked button then takes its source from
			// x = 16, and the frame is drawn at (2, 2).
			int frameWidth = bmp.Width > bmp.Height ? bmp.Height : bmp.Width;
			var uu = new Rectangle(2, 2, frameWidth, bmp.Height);
			var uu2 = new Rectangle(0, 0, frameWidth, bmp.Height);


			if (checkmode && bmp.Width > bmp.Height)
			{
				uu2.Offset(bmp.Height, 0);
			}

			if (e.Item.Enabled)
			{
				// Hover is tested by mapping the item's bounds to screen coordinates and checking
				// the cursor position.
				if (e.Item.GetCurrentParent().RectangleToScreen(e.Item.Bounds).Contains(Cursor.Position))
				{
					bmp = bmp.createButtonImageHover(e.Item.Pressed);
				}
			}
			else
			{
				bmp = bmp.createButtonImageDisabled();
			}

			e.Graphics.DrawImage(bmp, uu, uu2, GraphicsUnit.Pixel);
		}

		protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
		{
			base.OnRenderSeparator(e);
		}

		protected override void OnRenderGrip(ToolStripGripRenderEventArgs e)
		{
			if (e.GripDisplayStyle==ToolStripGripDisplayStyle.Vertical)
			{
				Bitmap img = ThemeManager.current.GetThemeBitmap("gripper");
				e.Graphics.DrawImageUnscaled(img, 0, 0);
			}
			else
			{
				Bitmap img = ThemeManager.current.GetThemeBitmap("gripperHorizontal");
				e.Graphics.DrawImageUnscaled(img, 0, 0);
			}

		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			Color cBack = ThemeManager.current.getColor("Toolbar.Background.Color", SystemColors.Control);
			e.Graphics.Clear(cBack);
		}

		/// <summary>
		/// When the usage hook returns true it has drawn the background itself. Otherwise a pressed
		/// button is filled with the pressed colour alone. An enabled one gets the checked fill and
		/// border, then the hover fill over it, then a 2 px inner border when it is both checked
		/// and hovered. A disabled, unpressed button gets nothing.
		/// </summary>
		protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
		{
			ToolStripButton button = e.Item as ToolStripButton;
			Graphics g = e.Graphics;


			Rectangle r = new Rectangle(Point.Empty, button.Size);

			if (GlobalSingleton.MF.usage.rendertoolbarbg(e.ToolStrip.Name, e.Item, g, r))
			{
				return;
			}

			Color cPress = ThemeManager.current.getColor("Toolbar.Button.Background.Pressed", Color.FromArgb(30, 152, 195));
			Color cHoverBorder = ThemeManager.current.getColor("Toolbar.Button.Background.CheckedBorder", Color.FromArgb(0, 122, 165));
			Color cHoverChecked = ThemeManager.current.getColor("Toolbar.Button.Background.Checked", Color.FromArgb(28, 63, 73));
			Color cHover = ThemeManager.current.getColor("Toolbar.Button.Background.Hover", Color.FromArgb(0, 122, 165));

			if (button.Pressed)
			{
				using (Brush brush = new SolidBrush(cPress))
				{
					g.FillRectangle(brush, r);
				}
			}
			else
				if (button.Enabled)
			{
				if (button.Checked)
				{
					using (Brush brush = new SolidBrush(cHoverChecked))
					{
						g.FillRectangle(brush, r);
					}
					using (Pen pen = new Pen(cHoverBorder))
					{
						g.DrawRectangle(pen, r.X, r.Y, r.Width-1, r.Height-1);
					}
				}

				if (button.Selected)
				{
					using (Brush brush = new SolidBrush(cHover))
					{
						g.FillRectangle(brush, r);
					}
				}

				if (button.Checked && button.Selected)
				{
					using (Pen pen = new Pen(cPress,2))
					{
						g.DrawRectangle(pen, r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2);
					}
				}
			}
		}

		protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e)
		{
			base.OnRenderItemBackground(e);
		}

		/// <summary>
		/// Left empty so no border is drawn around the toolbar.
		/// </summary>
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
		}


	}
}
