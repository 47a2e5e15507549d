/*
 * Holds the colors, brushes, pen, fonts and spacing that dashboard painting reads, built per skin
 * by getSkin from a GraphicsWrapper. getSkin first picks the red and green brushes and font by
 * skin id, then fills the remaining brushes and background from the skin palette returned for that
 * id. The axis font is created lazily, so the instance must have gw and font set before it is
 * first read.
 */
using System;
using System.Drawing;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using SelroNor;
using EMWCore;

namespace NaviModel.Dashboard {
    public class DrawParameters {
	internal GraphicsWrapper gw;
	
	internal string font;
	internal double margin;
	internal double spacing;
	internal double graphdotwidth;

	internal Color backgroundColor;
	internal System.Drawing.Color gaugeColorLeft = Color.FromArgb(128,128,128);
	internal System.Drawing.Color gaugeColorRight = Color.FromArgb(128,128,255);
	internal GraphicsWrapper.GraphicsBrush bgred;
	internal GraphicsWrapper.GraphicsBrush bggreen;
	internal GraphicsWrapper.GraphicsBrush bgbrush;
	internal GraphicsWrapper.GraphicsBrush selectedbgbrush;
	internal GraphicsWrapper.GraphicsBrush nameColor;
	internal GraphicsWrapper.GraphicsBrush valueColor;
	internal GraphicsWrapper.GraphicsFont namefont;
	internal GraphicsWrapper.GraphicsFont valuefont;
	/// <summary>
	/// Backing cache for graphAxisFont; stays null until the property is first read.
	/// </summary>
	private GraphicsWrapper.GraphicsFont _graphAxisFont = null;
	internal GraphicsWrapper.GraphicsPen graphpen;
	internal DateTime now;
	internal GraphicsWrapper.GraphicsBrush dotbrush;
	/// <summary>
	/// Builds a size-9 font from font through gw on first read and returns the cached one
	/// afterwards.
	/// </summary>
	internal GraphicsWrapper.GraphicsFont graphAxisFont { get {
		if(_graphAxisFont!=null) return _graphAxisFont;
		_graphAxisFont = gw.CreateFont(font, 9);
		return _graphAxisFont;
	} }

	public static DrawParameters getSkin(GraphicsWrapper gw, int skinid) {
	    DrawParameters dp = new DrawParameters();
	    dp.gw = gw;
	    SkinPalette sp = GlobalSingleton.getSkinColors(skinid);
	    // Skins 1 and 2 get identical fixed red and green brushes; any other id reads these from
	    // the current theme with the same fallbacks and also replaces both gauge colors.
	    if (skinid == 2) {
		dp.bgred = gw.CreateBrush(System.Drawing.Color.FromArgb(158, 45, 47));
		dp.bggreen = gw.CreateBrush(System.Drawing.Color.FromArgb(134, 164, 80));
		dp.font = "Roboto";
	    }
	    else if (skinid == 1) {
		dp.bgred = gw.CreateBrush(System.Drawing.Color.FromArgb(158, 45, 47));
		dp.bggreen = gw.CreateBrush(System.Drawing.Color.FromArgb(134, 164, 80));
		dp.font = "Roboto";
	    }
	    else {
		dp.bgred = gw.CreateBrush(ThemeManager.current.getColor("Dashboard.Widget.Red",System.Drawing.Color.FromArgb(158, 45, 47)));
		dp.bggreen = gw.CreateBrush(ThemeManager.current.getColor("Dashboard.Widget.Green",System.Drawing.Color.FromArgb(134, 164, 80)));
                dp.gaugeColorLeft = ThemeManager.current.getColor("Dashboard.Gauge.Color.Left",System.Drawing.Color.FromArgb(0, 122, 165));
                dp.gaugeColorRight = ThemeManager.current.getColor("Dashboard.Gauge.Color.Right",System.Drawing.Color.FromArgb(38, 45, 47));
		dp.font = "Roboto";
	    }
	    dp.margin = 0;
	    dp.spacing = 3;
	    dp.backgroundColor = sp.c0;
	    dp.bgbrush = gw.CreateBrush(sp.c1);
	    dp.selectedbgbrush = gw.CreateBrush(sp.c2);
	    dp.nameColor = gw.CreateBrush(sp.c5);
	    dp.valueColor = gw.CreateBrush(sp.c6);
	    // Dots use alpha 180 and the graph line alpha 50, so dots stand out over a faint line in
	    // the same palette color.
	    dp.dotbrush = gw.CreateBrush(sp.graph.WithAlpha(180));
	    dp.graphpen = gw.CreatePen(sp.graph.WithAlpha(50));
	    dp.graphpen.Width = 1.5;
	    dp.graphdotwidth = 3;
	    // Captured once here, so every draw that uses this instance shares the same timestamp.
	    dp.now = DateTime.Now;
	    return dp;
	}
    }
}
