/*
 * Shows the entries as a yellow text overlay for one second after set, framing the current entry
 * with arrows. dirty reports when that visibility flips so the caller can repaint, and paint draws
 * only while the flag is on.
 */
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using static Alvetro.Utils.TextureTextRenderer;

namespace NaviModel
{
	public class CyclePainter
	{
		private bool show = false;
		private DateTime settime = DateTime.MinValue;
		private string current;
		private List<string> entries;

		public bool dirty()
		{
			// The overlay is visible for under a second after set. Returning true only on a change
			// lets a caller poll without repainting each time.
			var current = (DateTime.Now - settime).TotalSeconds < 1;
			if (current != show) {
				show = current;
				return true;
			}
			return false;
		}

		internal void paint(Alvetro.Utils.GraphicsWrapper g)
		{
			if (!show) {
				return;
			}
			if (entries == null) {
				return;
			}

			if (g is Alvetro.Utils.FormGraphicsWrapper fgp)
			{
				if(fgp.g != null)
				{
					var p = new Alvetro.Utils.TextureTextRenderer();
					var f = Alvetro.Utils.AlvetroFonts.getFont("Roboto", 15);
					Temp.set("outline", 14);
					Temp.set("trspacing", 0);
					var lh = (int)(p.getFontMetrics(f, fgp.g).lineh * 1.2);
					var y = 2 * lh;
					for (int i = 0; i < entries.Count; i++) {
						string text = entries[i];
						if (this.current == text) {
							text = ">>    " + text + "    <<";
						}
						p.DrawString(fgp.g, text, f, Brushes.Yellow, g.Width / 2d, y, 1, 0);

						y += lh;
					}
				}
			}
		}

		internal void set(string current, List<string> entries)
		{
			this.current = current;
			this.entries = entries;
			settime = DateTime.Now;
		}
	}
}
