/*
 * Picks echoes out of water-column fan images. Each frame, DrawGL takes a square pixel window
 * around the cursor on the fan under the mouse. It splits the window's values into two clusters
 * and keeps their midpoint as a threshold, then marks the window's pixels above it and outlines
 * the window. A click applies that threshold to the whole image of each ping within ten of the
 * current one, on every head, and stores the hits as an intensity point cloud. Shift plus the
 * wheel resizes the window; Escape leaves the tool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.Pointcloud;
using static System.Math;

namespace NaviModel.Watercolumn;

internal class ExtractVolumeTool : ENMSelectable
{
	private NMWaterColumn wc;

	/// <summary>
	/// Threshold from the last DrawGL, which OnMouseUp reuses; it stays 0.0 until a frame has been
	/// drawn over a fan.
	/// </summary>
	private double center;

	private int pingno;

	/// <summary>
	/// Window size as a fraction of image width and height.
	/// </summary>
	private double editw_pct = 0.05;

	public ExtractVolumeTool(NMWaterColumn wc)
	{
		this.wc = wc;
	}

	public override void DrawGL(GLParameters Glp)
	{
		base.DrawGL(Glp);
		NMHeadNode nMHeadNode = MouseTouchInfo.Selectable as NMHeadNode;
		FanCS fanCS = nMHeadNode?.fi?.fancs;
		MouseTouch mouse = nMHeadNode?.mouse;
		FanImage fanImage = nMHeadNode?.fi?.fanImage;
		FloatImage floatImage = nMHeadNode?.fi?.fanImage?.image;
		if (fanCS != null && mouse != null && fanImage != null && floatImage != null)
		{
			pingno = fanImage.pingno;
			Glp.CameraLightBeg();
			// Cursor position normalised over the fan: angleFrac is the fraction across the angle span,
			// rangeFrac the fraction of max range.
			double angleFrac = (mouse.angle_deg - fanCS.abeg) / (fanCS.aend - fanCS.abeg);
			double rangeFrac = mouse.range_m / fanCS.maxrange;
			double pixelWidthU = 1.0 / (double)floatImage.w;
			double pixelHeightV = 1.0 / (double)floatImage.h;
			// Pixel under the cursor; e.g. w = 200 and angleFrac = 0.5 gives column 100.
			int cursorCol = (int)Floor((double)floatImage.w * angleFrac);
			int cursorRow = (int)Floor((double)floatImage.h * rangeFrac);
			floatImage.getPixelCenterUV(cursorCol, cursorRow, out var u, out var v);
			Alvetro.Common.MGeometry.EVector3D p = fanCS.uv2enz(u, v);
			Glp.DrawSphereManip(p);
			// Window bounds lie half of editw_pct to each side of the cursor; e.g. w = 200,
			// angleFrac = 0.5 and editw_pct = 0.05 give columns 95 to 105.
			int x = (int)Floor((double)floatImage.w * (angleFrac - editw_pct * 0.5));
			int lastCol = (int)Floor((double)floatImage.w * (angleFrac + editw_pct * 0.5));
			int firstRow = (int)Floor((double)floatImage.h * (rangeFrac - editw_pct * 0.5));
			int lastRow = (int)Floor((double)floatImage.h * (rangeFrac + editw_pct * 0.5));
			// Clamping both ends keeps first <= last, so the window holds at least one pixel even
			// with the cursor near an edge.
			x = Geometry.limit(x, 0, floatImage.w - 1);
			lastCol = Geometry.limit(lastCol, 0, floatImage.w - 1);
			firstRow = Geometry.limit(firstRow, 0, floatImage.h - 1);
			lastRow = Geometry.limit(lastRow, 0, floatImage.h - 1);
			center = calculateThreshold(floatImage, x, lastCol, firstRow, lastRow);
			for (int i = firstRow; i <= lastRow; i++)
			{
				for (int j = x; j <= lastCol; j++)
				{
					// Pixels are row-major, so row i, column j sits at i * w + j.
					float pixelValue = floatImage.pixels[i * floatImage.w + j];
					if ((double)pixelValue > center)
					{
						floatImage.getPixelCenterUV(j, i, out u, out v);
						Alvetro.Common.MGeometry.EVector3D p2 = fanCS.uv2enz(u, v);
						Glp.DrawSphereManip(p2);
					}
				}
			}
			// Box edges lie on pixel borders; columns 95 to 105 of 200 give u from 0.475 to 0.53.
			double umin = (double)x * pixelWidthU;
			double umax = (double)(lastCol + 1) * pixelWidthU;
			double vmin = (double)firstRow * pixelHeightV;
			double vmax = (double)(lastRow + 1) * pixelHeightV;
			drawLineBoxOnFanPlane(Glp, fanCS, umin, vmin, umax, vmax);
			Glp.CameraLightEnd();
		}
	}

	/// <summary>
	/// Runs two-cluster k-means on the values of the inclusive rectangle, placed along x, and
	/// returns the midpoint of the two centres; centres 10 and 50 give 30.
	/// </summary>
	private static double calculateThreshold(FloatImage fi, int x0, int x1, int y0, int y1)
	{
		List<float> list = new List<float>();
		for (int i = y0; i <= y1; i++)
		{
			for (int j = x0; j <= x1; j++)
			{
				float item = fi.pixels[i * fi.w + j];
				list.Add(item);
			}
		}
		List<Alvetro.Common.MGeometry.EVector3D> clusterCenters = Geometry.kmeans(list.Select((float k) => new Alvetro.Common.MGeometry.EVector3D(k, 0.0, 0.0)).ToList(), 2);
		return (clusterCenters[0].x + clusterCenters[1].x) * 0.5;
	}

	/// <summary>
	/// Draws the UV rectangle as four strips of five segments each, because uv2enz bends lines of
	/// constant range into arcs; vertices are taken relative to the camera target, as in
	/// FanCS.drawDebug.
	/// </summary>
	private void drawLineBoxOnFanPlane(GLParameters Glp, FanCS fancs, double umin, double vmin, double umax, double vmax)
	{
		Alvetro.Common.MGeometry.EVector3D targetENZ_cm = Glp.Camera.TargetENZ_cm;
		eGl.BeginLineStrip();
		for (int i = 0; i <= 5; i++)
		{
			double uOnVmin = (double)i * (umax - umin) / 5.0 + umin;
			eGl.glVertex(fancs.uv2enz(uOnVmin, vmin) - targetENZ_cm);
		}
		eGl.End();
		eGl.BeginLineStrip();
		for (int j = 0; j <= 5; j++)
		{
			double uOnVmax = (double)j * (umax - umin) / 5.0 + umin;
			eGl.glVertex(fancs.uv2enz(uOnVmax, vmax) - targetENZ_cm);
		}
		eGl.End();
		eGl.BeginLineStrip();
		for (int k = 0; k <= 5; k++)
		{
			double vOnUmin = (double)k * (vmax - vmin) / 5.0 + vmin;
			eGl.glVertex(fancs.uv2enz(umin, vOnUmin) - targetENZ_cm);
		}
		eGl.End();
		eGl.BeginLineStrip();
		for (int l = 0; l <= 5; l++)
		{
			double vOnUmax = (double)l * (vmax - vmin) / 5.0 + vmin;
			eGl.glVertex(fancs.uv2enz(umax, vOnUmax) - targetENZ_cm);
		}
		eGl.End();
	}

	public override bool OnKeyDown(KeyEventArgs e)
	{
		if (e.KeyData == Keys.Escape)
		{
			GetDataModel().SetInputListenerToNothing();
		}
		return true;
	}

	public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
	{
		// Releases that are not clicks are passed on by returning false.
		if (Glp == null || !Glp.m_bClicked)
		{
			return false;
		}
		if (wc?.m_bVisible == false)
		{
			GetDataModel().SetInputListenerToNothing();
			return true;
		}
		List<rgbiPoint> list = new List<rgbiPoint>();
		foreach (NMHeadNode selectable in wc.getSelectables<NMHeadNode>(true))
		{
			FanInfo fi = selectable.fi;
			if (fi != null && fi.fanImage != null && fi.fancs != null)
			{
				int currentPing = fi.fanImage.pingno;
				// Covers 21 pings, the current one and ten either side; pings the head cannot
				// return are skipped.
				for (int i = -10; i <= 10; i++)
				{
					FanInfo fanInfoAtPingNumber = selectable.getFanInfoAtPingNumber(currentPing + i);
					if (fanInfoAtPingNumber == null)
					{
						continue;
					}
					for (int j = 0; j < fanInfoAtPingNumber.fanImage.image.h; j++)
					{
						for (int k = 0; k < fanInfoAtPingNumber.fanImage.image.w; k++)
						{
							float pixel = fanInfoAtPingNumber.fanImage.getPixel(k, j);
							if ((double)pixel > center)
							{
								fanInfoAtPingNumber.fanImage.image.getPixelCenterUV(k, j, out var u, out var v);
								Alvetro.Common.MGeometry.EVector3D eVector3D = fanInfoAtPingNumber.fancs.uv2enz(u, v);
								rgbiPoint item = default(rgbiPoint);
								item.x = eVector3D.x;
								item.y = eVector3D.y;
								item.z = eVector3D.z;
								item.i = pixel;
								list.Add(item);
							}
						}
					}
				}
			}
		}
		Pointcloud.Memory.MemoryPointCloud.addNewPointCloud(list, Pointcloud.Memory.MemoryPointCloud.PointCloudType.Intensity, "PC");
		return true;
	}

	public override bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
	{
		if ((Control.ModifierKeys & Keys.Shift) == 0)
		{
			return false;
		}
		// Shift plus the wheel scales the window, clamped to [0.001, 0.1]; without Shift the wheel
		// is passed on.
		editw_pct *= EUtil.getMouseWheelScale(e, 1.0);
		editw_pct = Geometry.limit(editw_pct, 0.001, 0.1);
		return true;
	}
}
