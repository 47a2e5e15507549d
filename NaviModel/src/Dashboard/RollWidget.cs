/*
 * Dashboard tile that draws a rectangle rotated by a linked live value, with an optional image
 * drawn on top and turned with it. OnTimer reloads the bitmap when the image path is reported
 * dirty and asks for a redraw when the path or the roll value changes; onPaint then draws from the
 * cached bitmap.
 */
using System;
using System.Drawing;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System.Drawing.Drawing2D;

namespace NaviModel.Dashboard
{
	class RollWidget : Widget
	{
		LinkedDouble roll = new LinkedDouble();
		string picturepath = "";
		Bitmap bm;
		/// <summary>
		/// Tile edge length in grid cells; Columns and Rows both report it, so the tile stays
		/// square.
		/// </summary>
		int _size = 1;

		public override int Columns => _size;
		public override int Rows => _size;

		public RollWidget()
		{
			EModel.Name = "Roll";
		}

		public override bool OnTimer(int ticks)
		{
			bool redraw = base.OnTimer(ticks);
			var dc = DirtyCheck.begin(this, "ww").add(picturepath);
			bool newpicture = dc.isDirty();
			if (newpicture)
			{
				// A failed load is ignored, and bm keeps the previous image or null.
				try
				{
					bm = EUtil.ImageFromFile(picturepath);
				}
				catch (Exception)
				{
				}
			}
			if (DirtyCheck.begin(this, "gthngt").add(roll.val).isDirty())
			{
				redraw = true;
			}
			if (newpicture)
				redraw = true;
			return redraw;
	}

		public override void onPaint(GraphicsWrapper gw, ERectangle rect, DrawParameters dp)
		{
			gw.SaveState();

			gw.Translate(rect.CenterX, rect.CenterY);
			// The rotation comes after the origin is moved to the tile centre, so the rectangle
			// and the image turn about that centre.
			gw.Rotate(roll.val);
			gw.DrawRectangle(dp.graphpen, -30, -10, 60, 20);
			if(bm!=null)
			{
				double scale = 0.65;
				if(gw is FormGraphicsWrapper fgw)
				{
					//Maintain aspect ratio
					int width = (int)(rect.Width * scale);
					// Integer maths: a 200×100 tile gives width 130; a 200×400 bitmap then gives
					// height 260, which is over the 65 limit, so height becomes 65 and width
					// 65*200/400 = 32.
					int height = width * bm.Height / bm.Width;
					if (height > rect.Height * scale)
					{
						height = (int)(rect.Height * scale);
						width = height * bm.Width / bm.Height;
					}
					fgw.g.InterpolationMode = InterpolationMode.HighQualityBilinear;
					fgw.g.DrawImage(bm, -width * 0.5f, -height * 0.5f, width, height);
				}
			}
			gw.RestoreState();
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.LinkedDouble(roll, "LiveSeries");
			ser.SerializeFileAndCopyToProject(ref picturepath, "Image", NMExtensions.FileUse.Shared);
			ser.SerializeInt(ref _size, "size", 1);
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addDoubleLiveDataLinked("Time series", roll, "deg");
			dgc.addFile("Image", "picturepath", ".png", "Image (*.png)|*.png", "");
			var size = dgc.addInt("Size", "_size", "", 1, "Size of widget in dashboard");
			// Changing the size changes Columns and Rows, so the parent dashboard must lay the
			// tiles out again.
			size.onChanged += ()=>(m_Parent as NMDashboardView)?.ForceLayout();
		}
	}
}
