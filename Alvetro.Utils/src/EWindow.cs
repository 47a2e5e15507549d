/*
 * Four EFormsTextPainter implementations that draw and measure strings with different backends:
 * GDI+ Graphics.DrawString, WinForms TextRenderer, EUtil.DrawStringJek, and a glyph texture
 * bitmap. The first two are singletons that each own a FontMetricsCache. They fill it by passing
 * probe callbacks (drawCap, drawLR) that render "M" and "j" with the same backend the renderer
 * draws with. The other two read the static FontMetricsCache.getFontMetrics. TextureTextRenderer
 * keeps one static texture and bitmap, which DrawString and MeasureString both check and refresh
 * before use.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Alvetro.Utils { 
public class NormalTextRenderer : EFormsTextPainter
{
    public static NormalTextRenderer instance() { return singleinstance; }
    /// <summary>
    /// The constructor is private, so this static instance, returned by instance(), is the only
    /// one.
    /// </summary>
    private static NormalTextRenderer singleinstance = new NormalTextRenderer();

    /// <summary>
    /// Filled lazily by getfm, using this renderer's GDI+ probe callbacks.
    /// </summary>
    FontMetricsCache cache;

    // constructor
    private NormalTextRenderer()
    {
        this.cache = new FontMetricsCache();
    }

    public override void DrawString(Graphics g, string s, Font f, Brush b, double x, double y, int alignx, int aligny)
    {
        bool I_love_spacetime_distortion_mode = false;

        // The same callbacks as getFontMetrics, so drawing and callers see the same cached metrics
        // for a font.
        FontMetrics fm = this.cache.getfm(f, g,
            (_g, _f, w) => { drawCap(_g, _f, w); },
            (_g, _f, w) => { drawLR(_g, _f, w); });

        double xx = x, yy = y;
        StringFormat sf = new StringFormat();
        if (alignx == 0) { sf.Alignment = StringAlignment.Near; if (I_love_spacetime_distortion_mode) xx -= fm.marginL; }
        if (alignx == 1) { sf.Alignment = StringAlignment.Center; }
        if (alignx == 2) { sf.Alignment = StringAlignment.Far; if (I_love_spacetime_distortion_mode) xx += fm.marginR; }
        // With the flag left false, top alignment subtracts linetop and bottom subtracts linebot,
        // while centre always subtracts capcen; for example, y = 100 and capcen = 8 draws at 92.
        if (aligny == 0) { if (I_love_spacetime_distortion_mode) yy -= fm.captop; else yy -= fm.linetop; }
        if (aligny == 1) { yy -= fm.capcen; }
        if (aligny == 2) { if (I_love_spacetime_distortion_mode) yy -= fm.capbot; else yy -= fm.linebot; }

        // font align in winform:
        // GDI+ float based: https://msdn.microsoft.com/en-us/library/115ke03f(v=vs.110).aspx
        // GDI int based: https://msdn.microsoft.com/en-us/library/windows/desktop/cc292274.aspx

        g.DrawString(s, f, b, (int)xx, (int)yy, sf);
    }
    /// <summary>
    /// With caps, the width is the bare measured width and the height is the cap height. Otherwise
    /// marginL and marginR are added and the height is the line height; for example, 1.5 + 40 + 2 =
    /// 43.5 truncates to 43.
    /// </summary>
    public override StringSize MeasureString(Graphics g, Font f, String s, bool caps = false)
    {
        StringSize r = new StringSize();
        // This reads the static metrics lookup, not this instance's cache.
        FontMetrics fm = FontMetricsCache.getFontMetrics(f, g);

        if (caps)
        {
            MeasureStringMetrics size = Extensions.MeasureStringBetter(g, s, f);
            r.w = size.w;
            r.h = (int)fm.caph;
        }
        else
        {
            MeasureStringMetrics size = Extensions.MeasureStringBetter(g, s, f);
            r.w = (int)(fm.marginL + size.w + fm.marginR);
            r.h = (int)(fm.lineh);
        }
        return r;
    }
    public override FontMetrics getFontMetrics(Font f, Graphics g)
    {
            return cache.getfm(f, g,
            (_g, _f, w) => { drawCap(_g, _f, w); },
            (_g, _f, w) => { drawLR(_g, _f, w); });
    }

    private void drawCap(Graphics g, Font f, int w) { g.DrawString("M", f, Brushes.White, 0, 0); }
    /// <summary>
    /// Draws "j" at the origin and "M" far-aligned at x = w, where w is supplied by the cache when
    /// it calls the probe.
    /// </summary>
    private void drawLR(Graphics g, Font f, int w) { g.DrawString("j", f, Brushes.White, 0, 0); g.DrawString("M", f, Brushes.White, w, 0, new StringFormat() { Alignment = StringAlignment.Far }); }
}

/// <summary>
/// Draws through GDI TextRenderer, which takes integer points and a Color instead of a Brush.
/// </summary>
public class ControlTextRenderer : EFormsTextPainter
{
    public static ControlTextRenderer instance() { return singleinstance; }
    private static ControlTextRenderer singleinstance = new ControlTextRenderer();

    FontMetricsCache cache;

    // constructor
    private ControlTextRenderer()
    {
        this.cache = new FontMetricsCache();
    }

    public override void DrawString(Graphics g, string s, Font f, Brush b, double x, double y,
        int alignx, int aligny)
    {
        FontMetrics fm = this.cache.getfm(f, g,
            (_g, _f, w) => { drawCap(_g, _f, w); },
            (_g, _f, w) => { drawLR(_g, _f, w); });
        // The y value is moved up by captop and then by half the cap height per aligny step; for
        // example, y = 50, captop = 3, caph = 10 and aligny = 1 give 42.
        y -= fm.captop;
        y -= fm.caph * aligny * 0.5;

        // Only a SolidBrush passes its colour; any other brush draws white.
        Color c = Color.White; if (b is SolidBrush) { c = ((SolidBrush)b).Color; }
        TextFormatFlags tff = TextFormatFlags.Default | TextFormatFlags.NoClipping | TextFormatFlags.SingleLine;
        // Left alignment moves x left by marginL and right alignment moves it right by marginR;
        // centre leaves x unchanged.
        if (alignx == 0) { tff |= TextFormatFlags.Default; x -= fm.marginL; }
        if (alignx == 1) { tff |= TextFormatFlags.HorizontalCenter; }
        if (alignx == 2) { tff |= TextFormatFlags.Right; x += fm.marginR; }

        // T1: https://msdn.microsoft.com/en-us/library/system.windows.forms.textrenderer(v=vs.110).aspx
        // T2: https://referencesource.microsoft.com/#System.Windows.Forms/winforms/Managed/System/WinForms/TextFormatFlags.cs,f3b5009d4873591d,references
        int xx = (int)Math.Ceiling(x), yy = (int)y;
        // A zero-size rectangle with NoClipping places the text relative to the point itself, with
        // x rounded up and y truncated.
        System.Windows.Forms.TextRenderer.DrawText(g, s, f, new Rectangle(xx, yy, 0, 0), c, tff);
    }
    public override StringSize MeasureString(Graphics g, Font f, String s, bool caps)
    {
        int padding = 0;
        TextFormatFlags flags = TextFormatFlags.SingleLine;
        if (padding == 0) { flags |= TextFormatFlags.NoPadding; } // otherwise padding will be size: 3 bigger (and perhaps x pos:1 off)

        // The caps argument is ignored; the unbounded proposed size keeps MeasureText from
        // wrapping.
        Size size = System.Windows.Forms.TextRenderer.MeasureText(g, s, f, new Size(int.MaxValue, int.MaxValue), flags);
        return new StringSize() { w = size.Width, h = size.Height };
    }
    public override FontMetrics getFontMetrics(Font f, Graphics g)
    {
        return this.cache.getfm(f, g,
            (_g, _f, w) => { drawCap(_g, _f, w); },
            (_g, _f, w) => { drawLR(_g, _f, w); });
    }

    private void drawCap(Graphics g, Font f, int w) { System.Windows.Forms.TextRenderer.DrawText(g, "M", f, new Point(0, 0), Color.White); }
    /// <summary>
    /// Probe for the side margins: one "M" at the left edge and one right-aligned inside a w by w
    /// rectangle.
    /// </summary>
    private void drawLR(Graphics g, Font f, int w)
    {
        int xl = 0;
        int xr = w;
        // this awesome thing MUST be TextRenderer aligned
        // must BOTH be NoClipping and SingleLine forced
        // https://msdn.microsoft.com/en-us/library/system.windows.forms.textformatflags.topleft(v=vs.110).aspx
        System.Windows.Forms.TextRenderer.DrawText(g, "M", f, new Point(xl, 0), Color.White,
            TextFormatFlags.NoClipping | TextFormatFlags.SingleLine);
        System.Windows.Forms.TextRenderer.DrawText(g, "M", f, new Rectangle(xl, 0, xr, xr), Color.White,
            TextFormatFlags.NoClipping | TextFormatFlags.Right | TextFormatFlags.SingleLine);
    }
}

/// <summary>
/// No singleton and no own cache; the position is rounded up on both axes and the font's Bold flag
/// is passed along.
/// </summary>
public class CrispTextRenderer : EFormsTextPainter
{
    public override void DrawString(Graphics g, string s, Font f, Brush b, double x, double y, int alignx, int aligny)
    {
        Color c = Color.White; if (b is SolidBrush) { c = ((SolidBrush)b).Color; }

        int xx = (int)Math.Ceiling(x), yy = (int)Math.Ceiling(y);
        EUtil.DrawStringJek(g, f, xx, yy, s, c, f.Bold, alignx, aligny);
    }
    /// <summary>
    /// The height is always the cap height from the static metrics, whatever caps is.
    /// </summary>
    public override StringSize MeasureString(Graphics g, Font f, String s, bool caps)
    {
        MeasureStringMetrics size;

        StringSize r = new StringSize();
        size = Extensions.MeasureStringBetter(g, s, f);
        FontMetrics fm = FontMetricsCache.getFontMetrics(f, g);

        r.w = size.w;
        r.h = (int)fm.caph;
        return r;
    }
    public override FontMetrics getFontMetrics(Font f, Graphics g)
    {
        return FontMetricsCache.getFontMetrics(f, g);
    }
}

/// <summary>
/// All state is static, so every instance shares one texture and bitmap.
/// </summary>
public class TextureTextRenderer : EFormsTextPainter
{
    static DynFontTexture ft;
    static System.Drawing.Bitmap fbm;
    static string ftName;
    static int ftCaph;

    // Builds the static texture when missing or when the outline, font name or cap height no
    // longer match the one it was built for.
    private static void ensureTexture(Graphics g, Font f)
    {
        // The outline width is read from the "outline" setting, defaulting to 0.
        int outline = Common.Utils.Temp.getInt("outline", 0);
        int caph = (int)FontMetricsCache.getFontMetrics(f, g).caph;
        // Any change of outline, font name or cap height, such as a new font size, discards the
        // texture so the next block rebuilds it.
        if (ft != null && (ft.outline != outline || ftName != f.Name || ftCaph != caph)) { ft = null; }
        if (ft == null)
        {
            ft = new DynFontTexture(f.Name, outline, caph, true);
            ftName = f.Name;
            ftCaph = caph;
        }
    }
    public override void DrawString(Graphics g, string s, Font f, Brush b, double x, double y,
        int alignx, int aligny)
    {
        // construct if needed:
        ensureTexture(g, f);
        // When prepare returns true, the old bitmap is disposed and replaced by a fresh getBitmap
        // result; otherwise the existing fbm is reused.
        if (ft.prepare(s)) { fbm?.Dispose(); fbm = ft.getBitmap(); }

        int trspacing = Common.Utils.Temp.getInt("trspacing", 1);
        // calculate
        int xx = (int)x;
        int yy = (int)y;

        int aw = ft.getStringWidth(s, trspacing);
        // Integer shift by half the width per alignx step; for example, aw = 41 and alignx = 1
        // move x left by 20.
        xx -= alignx *  aw / 2;
        yy -= (int)(aligny * ft.lineh * 0.5);

        for (int i = 0; i < s.Length; i++)
        {
            // Each character is copied from its glyph cell, p.w wide and a full lineh tall, and
            // the pen then advances by that width plus trspacing.
            GlyphPosition p = ft.GetGlyph(s[i]);
            Rectangle src = new Rectangle(p.x, p.y, p.w, ft.lineh);
            g.DrawImage(fbm, xx, yy, src, GraphicsUnit.Pixel);
            xx += src.Width + trspacing;
        }
    }
    public override StringSize MeasureString(Graphics g, Font f, String s, bool caps)
    {
        // Builds or reuses the same static texture that DrawString uses.
        ensureTexture(g, f);
        if (ft.prepare(s)) { fbm?.Dispose(); fbm = ft.getBitmap(); }

        StringSize r = new StringSize();
        // Uses the same trspacing default as DrawString, so the measured width matches the drawn
        // advance.
        r.w = ft.getStringWidth(s, Common.Utils.Temp.getInt("trspacing", 1));
        r.h = ft.lineh;
        return r;
    }
    public override FontMetrics getFontMetrics(Font f, Graphics g)
    {
        return FontMetricsCache.getFontMetrics(f, g);
    }
}
}
