/*
 * Draws short multi-line labels in OpenGL from a dynamic font atlas, treating each text line as a
 * table row and each tab as a cell break. DrawString prepares the atlas and re-uploads it through
 * updateTexture when needed, builds a Table with TableBuilding, measures each cell by running
 * DrawLine without drawing, and places the cells in calculateLayout according to the shared
 * layoutstyle. It then scales to the requested size and draws an optional pin or pointer plus a
 * rounded background. Next it emits one textured quad per glyph, and last it draws the line and
 * box markers that DrawLine collected from inline [%...%] tags.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace CaltaTec {
	public class MGLFont {
		/// <summary>
		/// Font atlas and metrics; every width and height here derives from its lineh, and its
		/// pixel buffer is uploaded as a square ft.w by ft.w alpha texture.
		/// </summary>
		private DynFontTexture ft;

		public string font { get { return ft.font; } }
		public int outline { get { return ft.outline; } }
		public int lineh { get { return ft.lineh; } }
		public int caph { get { return ft.caph; } }
		public bool gammafix { get { return ft.gammafix; } }

		/// <summary>
		/// Static, so shared by all instances; multiplied into the scale of every DrawString call.
		/// </summary>
		public static double externalscale = 1;
		/// <summary>
		/// Static and shared; picks the multi-column layout in calculateLayout: 1 sizes columns
		/// across all rows, 2 lays out each row on its own, any other value gives equal-width
		/// cells.
		/// </summary>
		public static int layoutstyle = 2;

		/// <summary>
		/// DrawString maps these to scale factors 0.6, 1.0, 1.3 and 1.6 before applying DPI and
		/// external scale.
		/// </summary>
		public enum size {
			XSMALL,
			SMALL,
			MEDIUM,
			LARGE
		}

		private enum HalfCircleDirection { left, right }

		/// <summary>
		/// Updated only when the texture is uploaded, then multiplied into the draw scale.
		/// </summary>
		private float _dpiScale = 1;

		public MGLFont() {
			// By the argument order setup passes, this means Arial with outline 12 and caph 9.
			ft = new DynFontTexture("Arial", 12, 9, true);
		}

		private eGl.GlTextureMap m_nTextureId = new eGl.GlTextureMap();

		public void setup(string font, int caph, int outline, bool gammafix) {
			ft = new DynFontTexture(font, outline, caph, gammafix);
		}

		/// <summary>
		/// Reads the current DPI factor, then (re)generates the texture id and uploads the atlas as
		/// alpha with linear filtering and repeat wrap; a failure is only logged.
		/// </summary>
		private void updateTexture() {
			_dpiScale = (float)EUtil.GetDPIScalingFactor();
			eGl.PushAttributes(eGl.AttributeMask.TextureBit);
			try {
				m_nTextureId.genTexture();
				eGl.BindTexture2D(m_nTextureId.ID);
				eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
				eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
				eGl.TextureEnvMode_Replace();
				eGl.TexImage2DAlpha(ft.w, ft.w, ft.pixels);
			} catch (Exception e) {
				ECrashLog.sLogMessage("[EGLFont] Init: " + e.Message);
			}
			// Kept outside the try so the attribute push is matched even when the upload throws.
			eGl.PopAttributes();
		}

		/// <summary>
		/// Advances x0 across one line, both to measure it (bDraw false, items null) and to emit
		/// glyph quads inside an open quad batch; inline markers are not drawn here but queued in
		/// items.
		/// </summary>
		private void DrawLine(string sLine, ref float x0, float y0, List<Item> items, bool bDraw) {
			int fixedWidthMode = 0;
			float height = ft.lineh;

			for (int a = 0; a < sLine.Length; a++) {
				//enabling drawign extra items such as lines
				char c = sLine[a];
				if (c == '[') {
					int p1 = sLine.IndexOf("[%", a);
					int p2 = sLine.IndexOf("%]", a);
					// A tag counts only when "[%" starts exactly at this character and a non-empty
					// body is closed by a later "%]"; anything else falls through and is drawn as
					// ordinary glyphs.
					if (a == p1 && p2 > p1 + 2) {
						string[] ss = sLine.Substring(p1 + 2, p2 - p1 - 2).Split(' ');
						if (ss.Length == 1) {
							if (ss[0] == "FIXED") {
								fixedWidthMode = 1;
								// Points at the closing ']'; the loop increment then resumes after
								// the tag.
								a = p2 + 1;
								continue;
							} else if (ss[0] == "NUMERICSFIXED") {
								fixedWidthMode = 2;
								a = p2 + 1;
								continue;
							}
						} else if (ss.Length == 2) {
							if (ss[0] == "LINE") {
								uint color;
								if (getColor(ss[1], out color)) {
									if (items != null) {
										var item = new LineItem();
										item.x = x0;
										item.y = y0 + ft.lineh / 2;
										item.color = color;
										items.Add(item);
									}
									// Reserves the same 40 px that LineItem draws, vertically
									// centred on the line.
									x0 += 40;
									a = p2 + 1;
									continue;
								}
							} else if (ss[0] == "BOX") {
								uint color;
								if (getColor(ss[1], out color)) {
									if (items != null) {
										var item = new BoxItem();
										item.x = x0 + 7;
										item.y = y0 + ft.lineh / 2;
										item.color = color;
										items.Add(item);
									}
									// Reserves 14 px; the box is centred 7 px in and drawn 12 px
									// wide.
									x0 += 14;
									a = p2 + 1;
									continue;
								}
							} else if (ss[0] == "SPACE") {
								float x;
								if (float.TryParse(ss[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x)) {
									x0 += x;
									a = p2 + 1;
									continue;
								}
							}
						}

					}
				}

				//normal drawing
				float charWidth = ft.lineh * 60 / 100;
				// Space width depends on mode: 18% of lineh normally and in numeric mode, the full
				// 60% cell in fixed mode; e.g. lineh 20 gives 3 px or 12 px, using integer
				// division.
				if (c == ' ') {
					if (fixedWidthMode == 0) {
						x0 += ft.lineh * 18 / 100;
					}

					if (fixedWidthMode == 1) {
						x0 += charWidth;
					}

					if (fixedWidthMode == 2) {
						x0 += ft.lineh * 18 / 100;
					}

				} else {
					var g = ft.GetGlyph(c);
					if (fixedWidthMode == 0) charWidth = g.w;
					if (fixedWidthMode == 1) charWidth = ft.lineh * 60 / 100;
					// Numeric mode gives digits a common 55% of lineh so columns of numbers line
					// up, while other glyphs keep their own width.
					if (fixedWidthMode == 2) charWidth = ('0' <= c && c <= '9') ? (ft.lineh * 55 / 100) : g.w;

					if (bDraw) {
						float w = g.w, tx = g.x, ty = g.y;
						tx /= ft.w; ty /= ft.w; float tw = w / ft.w, th = height / ft.w;
						// Centres the glyph inside its advance cell for fixed modes; in
						// proportional mode charWidth equals w and the shift is zero.
						int first_symbol_correction = (int)((charWidth - w) / 2);
						x0 += first_symbol_correction;
						eGl.TexCoord(tx, ty); eGl.glVertex(x0 + 0, y0 + 0, 1f); // top left
						eGl.TexCoord(tx + tw, ty); eGl.glVertex(x0 + w, y0 + 0, 1f); // top right
						eGl.TexCoord(tx + tw, ty + th); eGl.glVertex(x0 + w, y0 + height, 1f); // bottom right
						eGl.TexCoord(tx, ty + th); eGl.glVertex(x0 + 0, y0 + height, 1f); // bottom left
						x0 -= first_symbol_correction;
					}
					x0 += charWidth;
				}
			}
		}

		/// <summary>
		/// Parses a decimal integer and keeps its low 24 bits as 0xRRGGBB, e.g. "16711680" becomes
		/// 0xFF0000; non-numeric input makes the tag draw as text.
		/// </summary>
		private static bool getColor(string s, out uint col) {
			col = 0;
			int k;
			if (int.TryParse(s, out k)) {
				col = (uint)(k & 0xFFffFF);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the unscaled bounding box of s around position, using whole-line widths and a
		/// full lineh per line; alignments 0, 1, 2 put the anchor at the left/top, centre or
		/// right/bottom.
		/// </summary>
		public bool calculateScreenRect(string s, EVector2D position, int nAlignmentX, int nAlignmentY, ref float x0, ref float y0, ref float x1, ref float y1) {
			if (position == null) return false;

			string[] a = s.Split('\n');
			x0 = float.MaxValue;
			x1 = float.MinValue;

			// E.g. 3 lines, lineh 20, nAlignmentY 1, position.y 100: y0 = 100 - 30 = 70 and y1
			// ends at 130.
			y0 = (float)(position.y - nAlignmentY * ft.lineh * a.Length * 0.5f);
			y1 = y0;

			foreach (string s1 in a) {
				float w = getLineWidth_px(s1);
				float f = (float)(position.x - nAlignmentX * w * 0.5f);
				float t = f + w;

				if (f < x0)
					x0 = f;
				if (t > x1)
					x1 = t;

				y1 += ft.lineh;
			}

			return true;
		}

		/// <summary>
		/// Measures by a dry run of DrawLine, so tags advance width exactly as they will when
		/// drawn.
		/// </summary>
		private float getLineWidth_px(string sLine) {
			float w = 0;
			DrawLine(sLine, ref w, 0, null, false);
			return w;
		}

		/// <summary>
		/// Blank cells count as half a line, so empty rows make smaller gaps.
		/// </summary>
		private int getLineHeight_px(string sLine) {
			if (string.IsNullOrWhiteSpace(sLine)) {
				return ft.lineh * 50 / 100;
			}
			return ft.lineh;
		}

		public void DrawString(
			ECamera cam, EVector2D position, string s, size eSize, int nAlignmentX, int nAlignmentY, bool hasBackground, Color textColor, Color backgroundColor, bool addpin) {

			// Draws in the camera's 2D mode using its window size for auto-alignment and pin
			// placement.
			cam.begin2D();
			DrawString(
				cam.m_nWindowSizeX_px,
				cam.m_nWindowSizeY_px,
				position, s, eSize, nAlignmentX, nAlignmentY, hasBackground, textColor, backgroundColor, addpin);
			cam.end2D();
		}

		public void DrawString(
		int winX_px, int winY_px,
		EVector2D position, string s, size eSize, int nAlignmentX, int nAlignmentY, bool hasBackground, Color textColor, Color backgroundColor, bool addpin, int standoff = 0) {

			if (position == null) return;
			if (s == null) return;
			if (s == "") return;

			// Tags are replaced after trimming, then the atlas is refreshed if it gained glyphs or
			// the texture does not exist yet.
			s = EUtil.replaceTagsInString(s.Trim(), null);
			if (ft.prepare(s) || !m_nTextureId.isValid()) {
				updateTexture();
			}

			// Gap between cells: half of lineh.
			int cellspacing = getLineHeight_px("M") / 2;

			// Alignment -1 anchors text towards the window centre: past the middle it uses 2 so
			// the text extends back towards the centre.
			if (nAlignmentX == -1) {
				nAlignmentX = position.x > winX_px / 2 ? 2 : 0;
			}
			if (nAlignmentY == -1) {
				nAlignmentY = position.y > winY_px / 2 ? 2 : 0;
			}

			var t = TableBuilding.fromString(s);
			calculateTextDimensions(t);
			calculateLayout(t, nAlignmentX, textColor, cellspacing);

			//  calculate scale
			double scalef = 1;
			if (eSize == size.XSMALL) {
				scalef = 0.6;
			}
			if (eSize == size.SMALL) {
				scalef = 1.0;
			}
			if (eSize == size.MEDIUM) {
				scalef = 1.3;
			}
			if (eSize == size.LARGE) {
				scalef = 1.6;
			}

			scalef *= _dpiScale;
			scalef *= externalscale;

			// Dividing the anchor by the scale that is then applied to the matrix keeps it on the
			// same screen pixel, e.g. (300,200) at scale 1.5 becomes (200,133.3) and maps back to
			// (300,200).
			position /= scalef;
			eGl.Scale(scalef, scalef, scalef);

			float x_px = (float)position.x;
			float y_px = (float)position.y;

			eGl.PushAttributes(
				eGl.AttributeMask.EnableBit |
				eGl.AttributeMask.TextureBit |
				eGl.AttributeMask.CurrentBit
			);
			// May move the anchor and change the alignments (pin or pointer), and leaves x_px,
			// y_px at the table's top-left corner.
			drawBackground(addpin, ref x_px, ref y_px, ref nAlignmentX, ref nAlignmentY, hasBackground, backgroundColor, standoff, t, ft.lineh, winX_px, winY_px);

			eGl.EnableTexture2D();
			eGl.DisableLighting();
			eGl.BindTexture2D(m_nTextureId.ID);
			float y0 = (float)y_px;
			List<Item> items = new List<Item>();

			// All glyphs go into one quad batch; markers are only collected here because another
			// primitive cannot start inside Begin/End.
			eGl.BeginQuads();
			foreach (var row in t.rows) {
				for (int ii = 0; ii < row.cells.Count; ii++) {
					var cell = row.cells[ii];
					eGl.glColor(cell.textcolor);
					float x0 = x_px;
					// Cell x0, x1 are relative to the table's left edge; align 0, 1, 2 places the
					// text left, centred or right within them.
					if (cell.align == 0) x0 = x_px + cell.x0;
					if (cell.align == 1) x0 = x_px + cell.cx - cell.textw / 2;
					if (cell.align == 2) x0 = x_px + cell.x1 - cell.textw;
					DrawLine(cell.text, ref x0, y0, items, true);
				}
				y0 += row.h;
			}
			eGl.End();
			eGl.PopAttributes();


			// Drawn after the batch and the attribute pop, in the same scaled space.
			drawItems(items);
		}

		/// <summary>
		/// Draws a 70 px leader from the anchor, chooses its direction so the label tends to stay
		/// on screen, and moves the anchor to the leader's end.
		/// </summary>
		private static void drawPinAndOffsetPosition(ref float x_px, ref float y_px, ref int nAlignmentX, ref int nAlignmentY, Table t, int winX_px, int winY_px) {
			float pinlength = 70;
			int cx = winX_px / 2;
			int cy = winY_px / 2;

			int horz_sign = 1;
			int vert_sign = -1;
			// Starts upward, pointing left for anchors right of centre and above it or left of
			// centre and below it, otherwise right.
			if (cx < x_px) {
				if (y_px < cy) {
					horz_sign = -1;
				} else {
					horz_sign = +1;
				}
			} else {
				if (y_px > cy) {
					horz_sign = -1;
				} else {
					horz_sign = 1;
				}
			}


			//correction if not enough space up
			if (y_px + (pinlength + t.totalh) * vert_sign < 0) {
				// If the label would run past the top, both directions flip; e.g. window 800x600,
				// anchor (600,100), totalh 40: 100 - 110 < 0, so the leader goes down-right.
				horz_sign *= -1;
				vert_sign *= -1;
			}

			//correction if not enough space at x-coordinates
			if (x_px + (pinlength + t.totalw) * horz_sign < 0) {
				horz_sign *= -1;
			}

			// With totalw 100 in that example, 600 + 170 stays inside 800, so no further flip.
			if (x_px + (pinlength + t.totalw) * horz_sign > winX_px) {
				horz_sign *= -1;
			}

			float offsx = horz_sign * pinlength;
			float offsy = vert_sign * pinlength;

			// Text is aligned so it grows away from the leader's end.
			nAlignmentX = offsx < 0 ? 2 : 0;
			nAlignmentY = offsy < 0 ? 2 : 0;


			var p0 = new EVector2D(x_px, y_px);
			var p = new EVector2D(offsx, offsy);

			var pinWidth = 2;
			eGl.PushAttributes(eGl.AttributeMask.LineBit);
			eGl.LineWidth(pinWidth);
			eGl.glColor(20, 20, 20);
			float size = pinWidth;
			eGl.BeginLines();
			eGl.glVertex(p0 + p);
			eGl.glVertex(p0);
			eGl.End();
			eGl.BeginQuads();
			// A 4 px square marks the anchor point itself.
			eGl.glVertex(x_px - size, y_px - size);
			eGl.glVertex(x_px + size, y_px - size);
			eGl.glVertex(x_px + size, y_px + size);
			eGl.glVertex(x_px - size, y_px + size);
			eGl.End();
			eGl.PopAttributes();

			x_px += (float)p.x;
			y_px += (float)p.y;
		}

		/// <summary>
		/// Uses width 3 and no depth test; BoxItem sets its own outline width.
		/// </summary>
		private static void drawItems(List<Item> items) {
			if (items == null || items.Count == 0) return;

			eGl.PushAttributes(eGl.AttributeMask.LineBit | eGl.AttributeMask.EnableBit | eGl.AttributeMask.CurrentBit);
			eGl.LineWidth(3);
			eGl.DisableDepthTest();
			for (int ii = 0; ii < items.Count; ii++) {
				items[ii].draw();
			}

			eGl.PopAttributes();
		}

		/// <summary>
		/// Pads the text box by 25% of lineh horizontally and 9% vertically with a corner radius of
		/// 25%; e.g. lineh 20 gives 5 px, 1.8 px and 5 px.
		/// </summary>
		private static void drawRoundedSolidBackground(float x0, float y0, float w, float h, int lineh) {
			var offsx = lineh * 0.25f;
			var offsy = lineh * 0.09f;
			var wwww = w + 2 * offsx;
			var hhhh = h + 2 * offsy;
			var r = (float)(lineh * 0.25);
			drawpanel(x0 + w * 0.5f, y0 + h * 0.5f, wwww, hhhh, r);
		}

		/// <summary>
		/// Draws a filled rounded rectangle centred at (cx, cy) as a triangle fan around an outline
		/// of corner arcs.
		/// </summary>
		private static void drawpanel(float cx, float cy, float w, float h, float r) {

			// About one arc point per 5 px of height, at least 2; e.g. h 40 gives 8.
			int numslices = (int)(h / 5);
			if (numslices < 2) numslices = 2;
			List<EVector2D> panelpoints = new List<EVector2D>();

			for (int ii = 0; ii < numslices; ii++) {
				// The constructor argument steps evenly from 0 to 90, e.g. 0, 45, 90 for three
				// slices; the points are scaled by r and moved out to the corner at (w/2 - r, h/2
				// - r).
				EVector2D v = new EVector2D(ii * 90.0 / (numslices - 1));
				v.scale(r);
				v.y += h * 0.5 - r;
				v.x += w * 0.5 - r;
				panelpoints.Add(v);
			}

			// Mirrors the arc in reverse order so the outline stays continuous; the bound is read
			// once, so added points are not revisited.
			for (int ii = panelpoints.Count - 1; ii >= 0; ii--) {
				var p = panelpoints[ii];
				panelpoints.Add(new EVector2D(p.x, -p.y));
			}

			for (int ii = panelpoints.Count - 1; ii >= 0; ii--) {
				var p = panelpoints[ii];
				panelpoints.Add(new EVector2D(-p.x, p.y));
			}

			// Repeats the first point to close the fan.
			panelpoints.Add(panelpoints[0]);

			eGl.BeginTriangleFan();
			eGl.glVertex(cx, cy);
			for (int ii = 0; ii < panelpoints.Count; ii++) {
				var p = panelpoints[ii];
				eGl.glVertex(cx + p.x, cy + p.y);
			}
			eGl.End();
		}

		private static void drawBackground(
			bool addpin,
			ref float x_px, ref float y_px, ref int nAlignmentX, ref int nAlignmentY,
			bool hasBackground, Color backgroundColor, int standoff,
			Table t,
			int lineh,
			int winX_px,
			int winY_px) {

			if (addpin) {
				drawPinAndOffsetPosition(ref x_px, ref y_px, ref nAlignmentX, ref nAlignmentY, t, winX_px, winY_px);
			} else if (hasBackground && nAlignmentX == 1) {
				eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
				eGl.glColor(backgroundColor);
				var ww = 10;
				var hh = 10;

				if (nAlignmentY == 2) {
					y_px -= standoff;
					eGl.BeginTriangles();
					eGl.glVertex(x_px + 0, y_px + 0);
					eGl.glVertex(x_px + -ww, y_px - hh);
					eGl.glVertex(x_px + +ww, y_px - hh);
					eGl.End();
					y_px -= hh;
				}

				if (nAlignmentY == 0) {
					y_px += standoff;
					eGl.BeginTriangles();
					eGl.glVertex(x_px + 0, y_px + 0);
					eGl.glVertex(x_px + -ww, y_px + hh);
					eGl.glVertex(x_px + +ww, y_px + hh);
					eGl.End();
					y_px += hh;
				}

				eGl.PopAttributes();
			}
			// Converts the anchor into the top-left corner using the alignment times half the
			// table size.
			x_px -= nAlignmentX * t.totalw * 0.5f;

			y_px -= nAlignmentY * t.totalh * 0.5f;

			if (hasBackground) {
				float rx0 = x_px;
				// Texturing is switched off so the panel is a flat colour; only x is rounded.
				rx0 = (float)Math.Round(rx0);
				eGl.DisableTexture2D();
				eGl.glColor(backgroundColor);
				drawRoundedSolidBackground(rx0, y_px, t.totalw, t.totalh, lineh);
				eGl.EnableTexture2D();
			}
		}

		/// <summary>
		/// Sets totalw and each cell's horizontal range, alignment and sometimes colour; textColor
		/// is applied only in the single-column case, and otherwise the second column gets the link
		/// colour.
		/// </summary>
		private static void calculateLayout(Table t, int nAlignmentX, Color textColor, int cellspacing) {
			// One column: every cell spans the widest line and uses the caller's alignment.
			if (t.isOneColumn) {
				foreach (var row in t.rows) {
					t.totalw = Math.Max(row.cells[0].textw, t.totalw);
				}

				foreach (var row in t.rows) {
					foreach (var cell in row.cells) {
						cell.align = nAlignmentX;
						cell.x0 = 0;
						cell.x1 = t.totalw;
						cell.textcolor = textColor;
					}
				}
			} else if (layoutstyle == 1) {
				// submit to equal size
				List<double> sizes = new List<double>();
				foreach (var row in t.rows) {
					while (sizes.Count < row.cells.Count) {
						sizes.Add(0);
					}
					for (int ii = 0; ii < row.cells.Count; ii++) {
						sizes[ii] = Math.Max(sizes[ii], row.cells[ii].textw);
					}
				}
				// Style 1: each column is as wide as its widest cell across all rows, and cells
				// are left-aligned.
				t.totalw = (int)sizes.Sum() + (sizes.Count - 1) * cellspacing;
				var table = LayoutSplitter.Split(sizes, 0, t.totalw, cellspacing);

				foreach (var row in t.rows) {
					for (int ii = 0; ii < row.cells.Count; ii++) {
						if (ii == 1) {
							row.cells[ii].textcolor = AlvetroThemeColors.LinkColor;
						}
						row.cells[ii].align = 0;
						row.cells[ii].x0 = (int)table[ii].a;
						row.cells[ii].x1 = (int)table[ii].b;
					}
				}


			} else if (layoutstyle == 2) {
				// Style 2: totalw is the widest row, and each row is split separately, first cell
				// left, last right, middle centred.
				foreach (var row in t.rows) {
					var w = row.cells.Sum(k => k.textw) + (row.cells.Count - 1) * cellspacing;
					t.totalw = Math.Max(w, t.totalw);
				}

				foreach (var row in t.rows) {
					var sizes = row.cells.Select(k => (double)k.textw).ToList();
					// A -1 entry is inserted after the first cell for the split and its range
					// removed afterwards, so ranges line up with cells again.
					sizes.Insert(1, -1);
					List<LayoutRange> table = LayoutSplitter.Split(sizes, 0, t.totalw, cellspacing);
					table.RemoveAt(1);
					for (int ii = 0; ii < row.cells.Count; ii++) {
						row.cells[ii].align = 1;
						if (ii == 0) {
							row.cells[ii].align = 0;
						}
						// Checked after ii == 0, so a lone cell in a row ends up right-aligned.
						if (ii == row.cells.Count - 1) {
							row.cells[ii].align = 2;
						}
						if (ii == 1) {
							row.cells[ii].textcolor = AlvetroThemeColors.LinkColor;
						}
						row.cells[ii].x0 = (int)table[ii].a;
						row.cells[ii].x1 = (int)table[ii].b;
					}
				}
			} else {
				//fixed size
				foreach (var row in t.rows) {
					// Fixed style: every cell gets the width of the row's widest cell, centred
					// within equal ranges.
					var w = row.cells.Max(k => k.textw) * row.cells.Count + (row.cells.Count - 1) * cellspacing;
					t.totalw = Math.Max(w, t.totalw);
				}

				foreach (var row in t.rows) {
					List<LayoutRange> table = LayoutSplitter.Split(LayoutSplitter.buildSizeList(row.cells.Count), 0, t.totalw);
					for (int ii = 0; ii < row.cells.Count; ii++) {
						row.cells[ii].align = 1;
						row.cells[ii].x0 = (int)table[ii].a;
						row.cells[ii].x1 = (int)table[ii].b;
					}
				}
			}
		}

		/// <summary>
		/// Fills each cell's rounded width and height and sums row heights into totalh, which
		/// starts at zero on a new table.
		/// </summary>
		private void calculateTextDimensions(Table t) {
			foreach (var row in t.rows) {
				foreach (var cell in row.cells) {
					cell.textw = (int)Math.Round(getLineWidth_px(cell.text));
					cell.texth = getLineHeight_px(cell.text);
				}
				t.totalh += row.h;
			}
		}

		private static class TableBuilding {

			/// <summary>
			/// E.g. "A\tB\nC" gives rows [A, B] and [C]; each row has at least one cell.
			/// </summary>
			public static Table fromString(string s) {
				Table t = new Table();
				string[] a = s.Split('\n');
				for (int ii = 0; ii < a.Length; ii++) {
					Table.Row r = new Table.Row();
					// Trimming removes leading and trailing tabs, so empty edge cells vanish.
					foreach (string v in a[ii].Trim().Split('\t')) {
						r.cells.Add(new Table.Cell(v));
					}
					t.rows.Add(r);
				}
				return t;
			}
		}

		private class Table {
			public int totalw;
			public int totalh;

			public bool isOneColumn {
				get {
					foreach (var r in rows) {
						if (r.cells.Count != 1) {
							return false;
						}
					}
					return true;
				}
			}

			public List<Row> rows = new List<Row>();

			public class Row {
				public List<Cell> cells = new List<Cell>();

				/// <summary>
				/// Tallest cell in the row, so a blank row is half a line high.
				/// </summary>
				public int h { get { return cells.Max(k => k.texth); } }
			}

			public class Cell {
				public Color textcolor = Color.White;

				public string text;
				public int align;

				public int textw;
				public int texth;

				public int x0;
				public int x1;

				/// <summary>
				/// Centre of the cell's range, used for centred text.
				/// </summary>
				public int cx { get { return (x0 + x1) / 2; } }
				public int cellw { get { return x1 - x0; } }

				public Cell(string text) {
					this.text = text;
				}
			}
		}

		private abstract class Item {
			public abstract void draw();
		}

		private class BoxItem : Item {
			public float x, y;
			public uint color;

			public override void draw() {
				uint c0 = color;
				// Splits the 24-bit colour from getColor into its red, green and blue bytes.
				byte r = (byte)((c0 >> (8 * 2)) & 0xFF);
				byte g = (byte)((c0 >> (8 * 1)) & 0xFF);
				byte b = (byte)((c0 >> (8 * 0)) & 0xFF);
				eGl.glColor(r, g, b);
				var offs = 6;
				// First pass fills the 12 px square in the marker colour, second outlines it in
				// black at width 1.
				for (int q = 0; q < 2; q++) {
					if (q == 0) {
						eGl.BeginQuads();
					} else {
						eGl.glColor(0, 0, 0);
						eGl.LineWidth(1);
						eGl.BeginLineLoop();
					}
					eGl.glVertex(x - offs, y - offs, 0.0f);
					eGl.glVertex(x + offs, y - offs, 0.0f);
					eGl.glVertex(x + offs, y + offs, 0.0f);
					eGl.glVertex(x - offs, y + offs, 0.0f);
					eGl.End();
				}
			}
		}

		private class LineItem : Item {
			public float x, y;
			public uint color;

			public override void draw() {
				uint c0 = color;
				byte r = (byte)((c0 >> (8 * 2)) & 0xFF);
				byte g = (byte)((c0 >> (8 * 1)) & 0xFF);
				byte b = (byte)((c0 >> (8 * 0)) & 0xFF);
				eGl.glColor(r, g, b);
				eGl.BeginLines();
				eGl.glVertex(x, y, 0.0f);
				// 40 px, matching the advance DrawLine reserves for a LINE tag.
				eGl.glVertex(x + 40, y, 0.0f);
				eGl.End();
			}
		}
	}
}
