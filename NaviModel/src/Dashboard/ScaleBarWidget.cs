/*
 * Draws a horizontal map scale bar for the current camera view. The bar is made of alternating
 * filled and empty blocks, each a rounded ground distance long, with a distance label at every
 * block boundary and the XY unit name beneath. getAppearanceHash mixes the camera's screen width
 * in metres, the window width in pixels and the unit scale, which are the values the drawing
 * depends on.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Media.Animation;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;

namespace NaviModel.Dashboard
{
	class ScaleBarWidget : Widget
	{
		public override string asString()
		{
			return "X";
		}

		public override int Columns => 2;
		public override int Rows => 1;

		public override int getAppearanceHash()
		{
			return (((
				  0 * 397 ^ GlobalSingleton.glp.Camera.screenWidth_m.GetHashCode()) * 397
				^ (GlobalSingleton.glp.Camera.m_nWindowSizeX_px.GetHashCode())) * 397
				^ (GlobalUnitScheme.GetXYUnitScale().GetHashCode()));
		}

		public override void onPaint(GraphicsWrapper gw, ERectangle widgetrect, DrawParameters dp)
		{
			double worldWidth = GlobalSingleton.glp.Camera.screenWidth_m;
			double windowWidth = GlobalSingleton.glp.Camera.m_nWindowSizeX_px;
			worldWidth *= GlobalUnitScheme.GetXYUnitScale();

			// screenWorldScale is ground units per pixel and worldScreenScale is its inverse; for
			// example, 1000 m across 1000 px gives 1 m/px.
			double screenWorldScale = worldWidth / windowWidth;
			double worldScreenScale = windowWidth / worldWidth;
			// A block aims at a tenth of the tile width, converted to ground units and then
			// rounded by FindNiceStep.
			double rawPixelsMaxWidth = widgetrect.Width / 10.0;
			double rawMetersPerBlob = rawPixelsMaxWidth * screenWorldScale;

			double niceMetersPerBlob = Geometry.FindNiceStep(rawMetersPerBlob, 1);

			GraphicsWrapper.GraphicsPen blackpen = gw.CreatePen(Color.White);

			// As many whole blocks as fit in 90% of the tile: a 200 px tile at 1 m/px with a 20 m
			// step gives floor(180/20) = 9 blocks of 20 px each.
			int nBlobs = (int)Math.Floor(widgetrect.Width * 0.9 * screenWorldScale / niceMetersPerBlob);
			double blobWidth = niceMetersPerBlob * worldScreenScale;

			double totalWidth = blobWidth * nBlobs;
			double winy = widgetrect.CenterY;
			// Left edge that centres the bar; in the example the bar is 180 px wide, so it starts
			// (200 − 180)/2 = 10 px right of the tile's left edge.
			double winboet = 0.5 * (widgetrect.Width - totalWidth) + widgetrect.Left;

			// rutee, der er hvide, skal fyldes
			GraphicsWrapper.GraphicsBrush whitebrush = gw.CreateBrush(Color.White);
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;

			StringFormat sf2 = new StringFormat();
			sf2.Alignment = StringAlignment.Center;
			sf2.LineAlignment = StringAlignment.Far;

			GraphicsWrapper.GraphicsFont f = gw.CreateFont(dp.namefont.Name, dp.namefont.Height * 0.2);
			for (int i = 0; i < nBlobs; i++)
			{
				double x = (i / 1d * blobWidth) + winboet;
				// Only the even blocks are filled, which gives the alternating pattern; the
				// outline drawn after the loop frames all the blocks.
				if (i % 2 == 0)
				{
					gw.FillRectangle(whitebrush, x, winy, blobWidth, 10);
				}

				// Far line alignment puts the bottom of the label at winy, so the numbers sit
				// above the 10 px bar.
				gw.DrawString((i * niceMetersPerBlob).ToString(), f, whitebrush, x, winy, sf2);
			}
			double finalOffset = (nBlobs * 1d * blobWidth) + winboet;
			// The loop labels only the left edge of each block, so the right end of the bar gets
			// its own label here.
			gw.DrawString((nBlobs * niceMetersPerBlob).ToString(), f, whitebrush, finalOffset, winy, sf2);

			gw.DrawRectangle(blackpen, winboet, winy, blobWidth * nBlobs, 10);
			gw.DrawString((GlobalUnitScheme.GetXYUnit().FriendlyName()), f, dp.valueColor, widgetrect.CenterX, winy + 10, sf);
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
		}

	}
}
