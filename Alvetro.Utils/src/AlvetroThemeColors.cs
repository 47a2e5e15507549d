/*
 * Supplies theme colours, images and the current theme name to Windows Forms and WPF code. It does
 * this by passing each keyed lookup, with a setting key and a fallback, to one replaceable static
 * Host. The built-in host stores only a theme name, starting at "Dark", returns every fallback
 * unchanged and tints images through EUtil.scalePixels. Setting Theme first swaps the WPF
 * application's merged resource dictionaries and then records the name in the host. Some colours
 * are constants that bypass the host, and the PropertyGrid helpers restyle a grid's colours and
 * its drop-down arrow image.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using Alvetro.Utils;

namespace Alvetro.Utils
{
	/// <summary>
	/// Class for theme management.
	/// </summary>
	public class AlvetroThemeColors
	{
		/// <summary>
		/// Contract a theme provider must meet: each getter receives a setting key plus a fallback
		/// and returns what to use, so a provider that knows a key may override it and one that
		/// does not may return the fallback.
		/// </summary>
		public interface Host
		{
			string getTheme();
			void setTheme(string name);
			Color getColor(string name, Color defaultval);
			bool getBool(string name, bool defaultval);
			/// <summary>
			/// The default host ignores name and size; only colorscale and the fallback image
			/// affect its result.
			/// </summary>
			Bitmap getImage(string name, int size, Color colorscale, Bitmap defaultimage);

		}

		/// <summary>
		/// Provider used until host is replaced; it keeps no settings beyond the theme name.
		/// </summary>
		private class defaulthost : Host
		{
			private string theme = "Dark";

			public string getTheme() { return theme; }
			public void setTheme(string name) { theme = name; }

			/// <summary>
			/// Returns the caller's fallback, so with this host every keyed colour and flag is the
			/// hard-coded default at its call site.
			/// </summary>
			public Color getColor(string name, Color defaultval) { return defaultval; }
			public bool getBool(string name, bool defaultval) { return defaultval; }

			public Bitmap getImage(string name, int size, Color colorscale, Bitmap defaultimage)
			{
				// White means no tint, so the original bitmap object is returned without going
				// through EUtil.scalePixels.
				if (colorscale == Color.White) {
					return defaultimage;
				}
				return EUtil.scalePixels(defaultimage, colorscale);
			}

		}

		/// <summary>
		/// Shared by every static member here; assigning a new Host redirects all later lookups,
		/// but colours already read by callers are not refreshed.
		/// </summary>
		public static Host host = new defaulthost();

		public static string Theme
		{
			get
			{
				return host.getTheme();
			}
			// WPF resources are switched before the host records the name, so if the resource load
			// throws, the host keeps the old theme.
			set
			{
				// setwpf theme
				SetWpfTheme(value);
				host.setTheme(value);
			}
		}

		/// <summary>
		/// Returns the same host value as the Theme getter, without the setter that reloads WPF
		/// resources.
		/// </summary>
		public static string ThemeName
		{
			get
			{
				return host.getTheme();
			}
		}

		public static void SetWpfTheme(string theme) {
			// Mono has no WPF, so no WPF Application: the WPF part is compiled only where WPF exists.
			if (Type.GetType("Mono.Runtime") == null)
				SetWpfThemeResources(theme);
		}

		/// <summary>
		/// Does nothing when no WPF Application is running, as in a process that only uses Windows
		/// Forms.
		/// </summary>
		private static void SetWpfThemeResources(string theme) {
			var app = System.Windows.Application.Current;
			if (app != null) {
				const string wp1 = "pack://application:,,,/SelroNor.WPF;component/Theme/AlvetroTheme.xaml";
				Uri u1 = new Uri(wp1);
				// The theme name becomes part of the resource path, so it must match an existing
				// Alvetro.<theme>.Blue.xaml or loading fails.
				string wp2 = "pack://application:,,,/SelroNor.WPF;component/Theme/Alvetro." + theme + ".Blue.xaml";
				Uri u2 = new Uri(wp2);
				// Clearing first drops every dictionary merged earlier, including ones other code
				// added; the variant file is added after the base file so its keys take precedence
				// on lookup.
				app.Resources.MergedDictionaries.Clear();
				app.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary { Source = u1 });
				app.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary { Source = u2 });
			}
		}

		/// <summary>
		/// Fixed colours that ignore the host and the current theme.
		/// </summary>
		public static Color Red
		{
			get { return Color.DarkRed; }
		}
		public static Color Green
		{
			get { return Color.DarkGreen; }
		}

		public static Color LinkColor
		{
			get
			{
				// Each read asks the host again, so the result follows host changes; the key
				// string is what a host must recognise, and black is returned when it does not.
				return host.getColor("Link.Color",Color.FromArgb(0,0,0));
			}
		}

		public static Color GraphGrid
		{
			get
			{
				return host.getColor("Graph.Grid.Color",Color.FromArgb(193,181,187));
			}
		}

		public static Color GraphText
		{
			get
			{
				return host.getColor("Graph.Text.Color",Color.FromArgb(193,181,187));
			}
		}

		public static Color GraphBackground
		{
			get
			{
				return host.getColor("Graph.Background.Color",Color.FromArgb(21,20,20));
			}
		}

		public static Color HistogramTotalValuesMessageColor
		{
			get {
				return host.getColor("Histogram.TotalValuesMessage.Color",Color.FromArgb(0,175,216));
			}
		}

		public static Color HistogramBackgroundColor
		{
			get
			{
				return host.getColor("Histogram.Background.Color",Color.FromArgb(30,34,35));
			}
		}

		public static Color HistogramCursorLineColor
		{
			get
			{
				return host.getColor("Histogram.Cursor.Line.Color",Color.FromArgb(255,0,0));
			}
		}

		public static Color HistogramCursorTextColor
		{
			get
			{
				return host.getColor("Histogram.Cursor.Text.Color",Color.FromArgb(255,255,255));
			}
		}

		public static Color HistogramGridPen
		{
			get
			{
				return host.getColor("Histogram.Grid.Color",Color.FromArgb(193,181,187));
			}
		}

		public static Color HistogramBarsColor
		{
			get
			{
				return host.getColor("Histogram.Bars.Color",Color.FromArgb(0,91,130));
			}
		}

		public static Color HistogramBarsColorGood
		{
			get
			{
				return host.getColor("Histogram.Bars.Color.Good",Color.FromArgb(0, 255, 0));
			}
		}

		public static Color HistogramBarsColorBad
		{
			get
			{
				return host.getColor("Histogram.Bars.Color.Bad",Color.FromArgb(255, 0, 0));
			}
		}

		public static Color HistogramBarsAccepted
		{
			get
			{
				return host.getColor("Histogram.Bars.Accepted.Color",Color.FromArgb(0,255,0));
			}
		}

		public static Color HistogramBarsRejected
		{
			get
			{
				return host.getColor("Histogram.Bars.Rejected.Color",Color.FromArgb(255,0,0));
			}
		}

		public static Color HistogramTextColor
		{
			get
			{
				return host.getColor("Histogram.Text.Color",Color.FromArgb(193,181,187));
			}
		}

		public static Color HistogramOutsideRangeColor
		{
			get
			{
				return host.getColor("Histogram.OutsideRange.Color",Color.FromArgb(63,63,63));
			}
		}

		public static Color RigMoveProposedColor
		{
			get
			{
				// The TMS keys lack the ".Color" suffix used by most other keys, so a host must
				// match them exactly as written.
				return host.getColor("TMS.Proposed",Color.FromArgb(142, 108, 136));
			}
		}

		public static Color RigMoveTrackingColor
		{
			get
			{
				return host.getColor("TMS.Tracking",Color.FromArgb(192, 148, 51));
			}
		}

		public static Color RigMoveLaidColor
		{
			get
			{
				return host.getColor("TMS.Laid",Color.FromArgb(23, 146, 62));
			}
		}

		public static Color RigMoveRackedColor
		{
			get
			{
				return host.getColor("TMS.Racked",Color.FromArgb(71, 121, 152));
			}
		}

		/// <summary>
		/// Toolbar and dock-pane colours are hard-coded and not routed through the host, so a
		/// replacement host cannot change them.
		/// </summary>
		public static Color ToolbarButtonBack
		{
			get { return Color.FromArgb(22, 27, 28); }
		}
		public static Color ToolbarButtonBorder
		{
			get { return Color.FromArgb(0, 176, 220); }
		}
		public static Color ActiveDockPane
		{
			get { return Color.FromArgb(0, 122, 165); }
		}
		public static Color ActiveDockPaneDot
		{
			get { return Color.FromArgb(64, 155, 188); }
		}

		public static Color ButtonNormal
		{
			get
			{
				// The fallbacks here are system colours, so with the default host buttons follow
				// the Windows palette instead of a fixed RGB value.
				return host.getColor("Controls.Buttons.Normal",SystemColors.ControlDark);
			}
		}

		public static Color ButtonFocused
		{
			get {
				return host.getColor("Controls.Buttons.Focused",SystemColors.Highlight);
			}
		}

		/// <summary>
		/// Applies font, layout and colour settings inside one SuspendLayout/ResumeLayout pair, so
		/// the grid lays itself out once at the end.
		/// </summary>
		public static void InitPropertyGridColors(PropertyGrid g)
		{
			EUtil.fixFont(g);

			g.SuspendLayout();

			g.AutoScaleDimensions = new System.Drawing.SizeF(6F,13F);
			g.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			g.ToolbarVisible = false;
			g.PropertySort = PropertySort.Categorized;

			try {
                // Finds the grid's internal view child by its Text and reads its non-public
                // DropDownButton property by reflection; if the child, member or image is missing,
                // an exception lands in the catch below and only the arrow recolouring is skipped.
                var pgv = g.Controls.Cast<Control>().Where(c => c.Text == "PropertyGridView").FirstOrDefault();
                PropertyInfo pi = pgv.GetType().GetMember("DropDownButton", BindingFlags.Instance | BindingFlags.NonPublic).Single() as PropertyInfo;
                if (pi != null)
                {
                    Button dropdownButton = pi.GetValue(pgv, null) as Button;
                    if (dropdownButton != null)
                    {
                        Bitmap bmp = dropdownButton.Image as Bitmap;

                        // Change this according to your wishes
                        Color arrowBlendColor = Color.FromArgb(153, 153, 153);

                        // Every pixel that is not fully transparent is painted with the blend
                        // colour, so the arrow keeps its shape but turns flat grey; the button's
                        // own Image bitmap is changed in place.
                        for (int x = 0; x < bmp.Width; x++)
                        {
                            for (int y = 0; y < bmp.Height; y++)
                            {
                                if (bmp.GetPixel(x, y).A != 0 /* != Color.Transparent */)
                                {
                                    bmp.SetPixel(x, y, arrowBlendColor);
                                }
                            }
                        }
                    }
                }
            }
			catch (Exception) {
			}

			// Kept in its own try so a failure in the arrow step does not stop the colouring, and
			// a colouring failure does not skip ResumeLayout.
			try {
				AlvetroThemeColors.FixPropertyGridColors(g);
				g.CanShowVisualStyleGlyphs = false;
			}
			catch (Exception) {
			}

			g.ResumeLayout(true);

		}
		/// <summary>
		/// Reads seven keys through the host with system-colour fallbacks and maps them onto the
		/// grid; the category background key drives LineColor and the splitter key drives
		/// BackColor.
		/// </summary>
		public static void FixPropertyGridColors(PropertyGrid pg)
		{
			Color categoryBg = getColor("PropertyGrid.Category.Background.Color",SystemColors.Window);
			Color categoryText = getColor("PropertyGrid.Category.Text.Color",SystemColors.WindowText);
			Color propertiesBg = getColor("PropertyGrid.Properties.Background.Color",SystemColors.Control);
			Color propertiesText = getColor("PropertyGrid.Properties.Text.Color",SystemColors.WindowText);
			Color propertiesDisabled = getColor("PropertyGrid.Properties.Disabled.Color",SystemColors.GrayText);
			Color splitter = getColor("PropertyGrid.Splitter.Color",SystemColors.Window);
			Color helpBg = getColor("PropertyGrid.Help.Background.Color",SystemColors.Control);


			pg.CategoryForeColor = categoryText;
			pg.LineColor = categoryBg;
			pg.ViewBackColor = propertiesBg;
			pg.ViewForeColor = propertiesText;
			pg.BackColor = splitter;
			pg.HelpBackColor = helpBg;
			// Mono's PropertyGrid lacks the colours that .NET 4.5 added: they are set only where they exist.
			if (Type.GetType("Mono.Runtime") == null)
				FixPropertyGridColors45(pg, categoryBg, propertiesDisabled, splitter);
		}

		/// <summary>
		/// Reuses the category background for the category splitter and the splitter colour for
		/// both the view and help borders.
		/// </summary>
		private static void FixPropertyGridColors45(PropertyGrid pg, Color categoryBg, Color propertiesDisabled, Color splitter)
		{
			pg.CategorySplitterColor = categoryBg;
			pg.DisabledItemForeColor = propertiesDisabled;
			pg.ViewBorderColor = splitter;
			pg.HelpBorderColor = splitter;
		}

		/// <summary>
		/// Pass-through so callers can look up keys that have no dedicated property.
		/// </summary>
		public static Color getColor(string settingname, Color defaultval)
		{
			return host.getColor(settingname,defaultval);
		}

		public static Bitmap getImage(String name, int size, Color colorscale, Bitmap defaultimage)
		{
			return host.getImage(name, size, colorscale, defaultimage);
		}

		/// <summary>
		/// For controls whose type name contains "Edit", sets the height to 5 once, then forces any
		/// later size change back to a height of 13; the inequality check stops the handler from
		/// acting again on its own change.
		/// </summary>
		private static void OnGridViewControlAdded(object sender,ControlEventArgs controlEventArgs)
		{
			var addedControl = controlEventArgs.Control;
			if (addedControl.GetType().ToString().Contains("Edit")) {
				addedControl.Height = 5;
				addedControl.SizeChanged += new EventHandler(
					delegate (object o,EventArgs args) {
						Control tb = o as Control;
						if (tb == null)
							return;
						if (tb.Height != 13) {
							tb.Height = 13;
						}
					});
			}
		}
	}
}
