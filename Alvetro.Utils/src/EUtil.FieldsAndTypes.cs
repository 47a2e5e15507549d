using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using System.Globalization;
using System.Xml.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Net.NetworkInformation;
using Alvetro.Common.MGeometry;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace Alvetro.Utils {
	/// <summary>
	/// Useful functions
	/// 
	/// Structure:
	/// 
	/// EUtil{}									Useful functions.
	/// EUtil.ImageCompareResult{}				Class to hold the result of an image comparison.
	/// EUtil.GreekLetters{}					Greek symbols.
	/// EUtil.UnitEntry						Holds data for units utitilities.
	/// EUtil.InputVar{}						Holds input .ini file variables which can be passed to the program. 
	/// EUtil.HashSorter{}						Sorting hashes.
	/// EUtil.FontComboBox{}					Custom font combobox.
	/// EUtil.ListViewItemSorter{}				Custom list view item sorter.
	/// EUtil.FileCompareResult{}				Class to hold the result of a file comparison.
	/// EUtil.ObjectReflect{}					Function to copy an object using reflection.
	/// EUtil.IniFile{}							Custom .ini file.
	/// EUtil.GridSettings{}					Class to hold grid settings.
	/// EUtil.DegreeFormatTypes					Enum for degree format.
	/// 
	/// </summary>

	public static partial class EUtil
	{
		/// <summary>
		/// Swaps the prompt dialogs so projects can show their own UI; assign to EUtil.gui to
		/// replace DefaultGui.
		/// </summary>
		public interface IGui
		{
			/// <summary>
			/// Returns null when the user cancels; recentKey selects the remembered value offered
			/// as the default.
			/// </summary>
			string GetUserString(string sMessage, string sCaption, string sDefaultValue, string recentKey);
			string GetUserPassword(string sMessage, string sCaption);
		}
		/// <summary>
		/// Swittchable gui system to remove dependency of EUtil for all other gui based projects.
		/// </summary>
		public static IGui gui = new DefaultGui();
		public static bool checkLocalUnits { get; set; } = false;
		public static Func<int> numDecimals = () => 2;
		/// <summary>
		/// Packed ARGB values as negative ints, since the alpha byte 0xFF sets the sign bit. Kept
		/// in a fixed order of fifteen.
		/// </summary>
		public static readonly int[] aShire = { -5494488, -3462114, -1162475, -494835, -344047,
												-533417, -3283358, -6098578, -9833821, -12259363,
												-13965057, -13970689, -16731940, -16743507, -16754044
											 };
		/// <summary>
		/// RGB values without an alpha byte, so the top byte is zero; sixteen entries in a fixed
		/// order.
		/// </summary>
		public static readonly int[] aMilitary = { 16755542, 16563030, 16370518, 16243799,
												   14077536, 11977066, 9876596, 9742963,
												   9609330, 9475698, 9144908, 8814118,
												   8483328, 8087808, 7758080, 7428353
												 };

		/// <summary>
		/// Parallel to unit_length: index i of one names the factor at index i of the other, so
		/// both must be edited together.
		/// </summary>
		public static string[] unit_name =
		{
			"mm",
			"cm",
			"\"",
			"km",
			"kp",
			"usft",
			"m",
			"ft",
			"sta"
		};

		/// <summary>
		/// Length factors in millimetres per unit, for example "ft" is 304.8 and "m" is 1000. The
		/// "sta" entry is 100 times the "usft" entry.
		/// </summary>
		public static double[] unit_length =
		{
			1.0,
			10.0,
			25.4,
			1000000.0,
			1000000.0,
			304.8006096012192,
			1000.0,
			304.8,
			30480.060960121922
		};

		/// <summary>
		/// Parallel to u2_size; the factors are metres per second per unit.
		/// </summary>
		public static string[] u2_name =
		{
			"m/s",
			"kn",
			"km/h"
		};
		/// <summary>
		/// Base unit is m/s, so "km/h" is 1000/3600 = 0.2777...
		/// </summary>
		public static double[] u2_size =
		{
			1.0,
			0.5144447,		// approxx 1 nm/hr!
			0.2777777777777778
		};

		/// <summary>
		/// Parallel to u3_size; the base unit is the millisecond.
		/// </summary>
		public static string[] u3_name =
		{
			"ms",
			"μs",
			"min",
			"h",
			"s"
		};
		/// <summary>
		/// Factors in milliseconds per unit, for example "h" = 3600 * 1000 = 3600000.
		/// </summary>
		public static double[] u3_size =
		{
			1.0,
			0.001,       // .001 msec = .000001 sec
			60000.0,
			3600000.0,
			1000.0
		};

		public static string[] u4_name =
		{
			"rad",
			"°",
			"deg"
		};
		/// <summary>
		/// Base unit is the radian; "°" and "deg" both hold pi/180.
		/// </summary>
		public static double[] u4_size =
		{
			1.0,
			0.017453292519943295,
			0.017453292519943295
		};

		public static string[] u5_name =
		{
			"L",
			"cm3",
			"m3"
		};
		/// <summary>
		/// Base unit is the litre: "cm3" = 0.001 L and "m3" = 1000 L.
		/// </summary>
		public static double[] u5_size =
		{
			1.0,
			0.001,
			1000.0
		};

		/// <summary>
		/// Holds data for units utitilities.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("{u} scale={scale}")]
		private class UnitEntry
		{
			/// <summary>
			/// Name.
			/// </summary>
			public string u;
			/// <summary>
			/// Conversion factor.
			/// </summary>
			public double scale;
			public UnitEntry(string u, double scale)
			{
				this.u = u;
				this.scale = scale;

			}//UnitEntry

		}//UnitEntry

		/// <summary>
		/// Starts as null; the list of unit lists is filled on first use.
		/// </summary>
		private static List<List<UnitEntry>> units = null;

		private static Random random = new Random(DateTime.Now.GetHashCode());

		/// <summary>
		/// Holds input .ini file variables which can be passed to the program. 
		/// </summary>
		public partial class InputVar
		{
			/// <summary>
			/// Description.
			/// </summary>
			public string sDescription;
			/// <summary>
			/// Default value.
			/// </summary>
			public string sDefaultValue;
			/// <summary>
			///  Constructor.
			/// </summary>
			public InputVar(string sDescription,string sDefaultValue)
			{
				this.sDescription = sDescription;
				this.sDefaultValue = sDefaultValue;
			}//InputVar
		};

		/// <summary>
		/// Cached file images.
		/// </summary>
		private static SortedDictionary<string, Bitmap> imageCache = new SortedDictionary<string, Bitmap>();

		private static string programDllPath = "";

		#region useful

		/// <summary>
		/// Used to sort hashes.
		/// </summary>
		private class HashSorter : IComparer<long>
		{
			/// <summary>
			/// Orders only by the low 32 bits cast to a signed int, so keys that differ only in the
			/// high half compare equal, and a low half at or above 0x80000000 sorts as negative.
			/// </summary>
			public int Compare(long x, long y)
			{
				int a = ((int)(x & 0xffffffff));
				int b = ((int)(y & 0xffffffff));
				return a.CompareTo(b);
			}
		}//HashSorter

		/// <summary>
		/// Holds the result of an image comparison.
		/// </summary>
		public class ImageCompareResult
		{
			public double percentageSamePixels;
			public Bitmap resizeda;
			public Bitmap resizedb;
			public Bitmap difImage;
			public Bitmap errorGraph;
			public Alvetro.Common.MGeometry.Histogram pixelDistanceHistogram;
		}//ImageCompareResult

		private static float? _dpiScale = null;
		#endregion



		#region GreekLettersStuff

		/// <summary>
		/// Greek symbols.
		/// </summary>
		public class GreekLetters
		{
			// Available Greek Symbols

			// Small
			public static char alpha = 'α';     // 945.ToChar();
			public static char beta = 'β';      // 946.ToChar();
			public static char gamma = 'γ';     // 947.ToChar();
			public static char delta = 'δ';     // 948.ToChar();
			public static char epsilon = 'ε';   // 949.ToChar();
			public static char zeta = 'ζ';      // 950.ToChar();
			public static char eta = 'η';       // 951.ToChar();
			public static char theta = 'θ';     // 952.ToChar();
			public static char iota = 'ι';      // 953.ToChar();
			public static char kappa = 'κ';     // 954.ToChar();
			public static char lambda = 'λ';    // 955.ToChar();
			public static char mu = 'μ';        // 956.ToChar();
			public static char nu = 'ν';        // 957.ToChar();
			public static char xi = 'ξ';        // 958.ToChar();
			public static char omicron = 'ο';   // 959.ToChar();
			public static char pi = 'π';        // 960.ToChar();
			public static char rho = 'ρ';       // 961.ToChar();
			public static char sigma = 'ς';     // 962.ToChar();
			public static char sigma2 = 'σ';     // 963.ToChar();
			public static char tau = 'τ';       // 964.ToChar();
			public static char upsilon = 'υ';   // 965.ToChar();
			public static char phi = 'φ';       // 966.ToChar();
			public static char chi = 'χ';       // 967.ToChar();
			public static char psi = 'ψ';       // 968.ToChar();
			public static char omega = 'ω';     // 969.ToChar();

			// Capital
			public static char Alpha = 'Α';   // 913.ToChar();
			public static char Beta = 'Β';    // 914.ToChar();
			public static char Gamma = 'Γ';   // 915.ToChar();
			public static char Delta = 'Δ';   // 916.ToChar();
			public static char Epsilon = 'Ε'; // 917.ToChar();
			public static char Zeta = 'Ζ';    // 918.ToChar();
			public static char Eta = 'Η';     // 919.ToChar();
			public static char Theta = 'Θ';   // 920.ToChar();
			public static char Iota = 'Ι';    // 921.ToChar();
			public static char Kappa = 'Κ';   // 922.ToChar();
			public static char Lambda = 'Λ';  // 923.ToChar();
			public static char Mu = 'Μ';      // 924.ToChar();
			public static char Nu = 'Ν';      // 925.ToChar();
			public static char Xi = 'Ξ';      // 926.ToChar();
			public static char Omicron = 'Ο'; // 927.ToChar();
			public static char Pi = 'Π';      // 928.ToChar();
			public static char Rho = 'Ρ';     // 929.ToChar();
			public static char Sigma = 'Σ';   // 931.ToChar();
			public static char Tau = 'Τ';     // 932.ToChar();
			public static char Upsilon = 'Υ'; // 933.ToChar();
			public static char Phi = 'Φ';     // 934.ToChar();
			public static char Chi = 'Χ';     // 935.ToChar();
			public static char Psi = 'Ψ';     // 936.ToChar();
			public static char Omega = 'Ω';   // 937.ToChar();
		}//GreekLetters
		#endregion

		#region FontComboBoxStuff
		/// <summary>
		/// Custom font combobox.
		/// </summary>
		public class FontComboBox : ComboBox
		{
			/// <summary>
			/// Ascii text is drawn in font1 and the sText2 suffix in font2, placed right after
			/// font1's measured width.
			/// </summary>
			public Font font1 = EUtil.newFont("arial", 10);
			public Font font2 = EUtil.newFont("Symbol", 10);

			/// <summary>
			/// Class to hold font combox items.
			/// </summary>
			public class FontComboItems
			{
				public string sText1 = "";              // ASCII
				public string sText2 = "";              // GREEK
				public FontComboItems(string sText1)
				{
					this.sText1 = sText1;
				}
				public FontComboItems(string sText1,string sText2)
				{
					this.sText1 = sText1;
					this.sText2 = sText2;
				}
			}
			public FontComboBox()
			{
				DropDownHeight = 200;
				MaxDropDownItems = 20;
				IntegralHeight = false;
				Sorted = false;
				DropDownStyle = ComboBoxStyle.DropDownList;
				// OwnerDrawVariable makes OnMeasureItem run per item; IntegralHeight is off so
				// DropDownHeight takes effect.
				DrawMode = DrawMode.OwnerDrawVariable;
			}
			protected override void OnDrawItem(DrawItemEventArgs e)
			{
				// Index is -1 when the control draws with no item, for example the empty edit
				// area.
				if (e.Index > -1) {
					string sText1 = "";
					string sText2 = "";
					object itemObj = Items[e.Index];
					if (itemObj is FontComboItems) {
						FontComboItems fci = (FontComboItems)itemObj;
						sText1 = fci.sText1; sText2 = fci.sText2;
					}
					else
					{
						sText1 = itemObj.ToString();
					}

					SizeF size1 = e.Graphics.MeasureString(sText1,font1);

					// Only the focus bit picks the highlight colours; a selected item that lacks
					// focus is drawn as a normal one.
					if ((e.State & DrawItemState.Focus) == 0) {
						e.Graphics.FillRectangle(new SolidBrush(System.Drawing.SystemColors.Window), e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
						e.Graphics.DrawString(sText1, font1, new SolidBrush(System.Drawing.SystemColors.WindowText), e.Bounds.X, e.Bounds.Y);
						if (sText2 != "") {
							e.Graphics.DrawString(sText2, font2, new SolidBrush(System.Drawing.SystemColors.WindowText), e.Bounds.X + size1.Width, e.Bounds.Y);
						}
					}
					else {
						e.Graphics.FillRectangle(new SolidBrush(System.Drawing.SystemColors.Highlight), e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
						e.Graphics.DrawString(sText1, font1, new SolidBrush(System.Drawing.SystemColors.HighlightText), e.Bounds.X, e.Bounds.Y);
						if (sText2 != "") {
							e.Graphics.DrawString(sText2, font2, new SolidBrush(System.Drawing.SystemColors.HighlightText), e.Bounds.X + size1.Width, e.Bounds.Y);
						}
					}
				}
				base.OnDrawItem(e);
			}
			protected override void OnMeasureItem(MeasureItemEventArgs e)
			{
				if (e.Index > -1) {
					// figure out the strings for the items
					string sText1 = "";
					string sText2 = "";
					object itemObj = Items[e.Index];
					if (itemObj is FontComboItems) {
						FontComboItems fci = (FontComboItems)itemObj;
						sText1 = fci.sText1; sText2 = fci.sText2;
					}
					else
					{
						sText1 = itemObj.ToString();
					}
					// sText2 may be empty and then measures to near zero, so the height comes from
					// the taller of the two fonts.
					SizeF size1 = e.Graphics.MeasureString(sText1, font1);
					SizeF size2 = e.Graphics.MeasureString(sText2, font2);
					// Height and width are the larger of the two parts, not their sum.
					e.ItemHeight = (int)Math.Max(size1.Height, size2.Height);
					e.ItemWidth = (int)Math.Max(size1.Width, size2.Width);
				}
				base.OnMeasureItem(e);
			}
		}//FontComboBox

		#endregion

		#region ListViewItemSorterStuff

		/// <summary>
		/// Sort a list view.
		/// </summary>
		public class ListViewItemSorter : System.Collections.IComparer
		{
			public int column;
			public int dir = 1;
			public ListViewItemSorter(int column)
			{
				this.column = column;
			}

			/// <summary>
			/// Both arguments must be ListViewItem; a missing subitem in the sort column compares
			/// as an empty string.
			/// </summary>
			public int Compare(object x,object y)
			{
				ListViewItem xi = x as ListViewItem;
				ListViewItem yi = y as ListViewItem;

				string sa = "";
				string sb = "";
				if (column < xi.SubItems.Count) {
					sa = xi.SubItems[column].Text;
				}
				if (column < yi.SubItems.Count) {
					sb = yi.SubItems[column].Text;
				}
				return sortTokens(sa,sb,dir);

			}//Compare
			/// <summary>
			/// Numeric order is used only when both strings parse; otherwise both are compared as
			/// text. dir of 1 sorts ascending and -1 descending.
			/// </summary>
			public static int sortTokens(string sa,string sb,int dir)
			{
				// check if they are both numbers, if so, then compare numbers

				string saz = sa.Replace(',','.');
				string sbz = sb.Replace(',','.');

				double da,db;
				bool badouble = double.TryParse(saz,NumberStyles.Any,CultureInfo.InvariantCulture,out da);
				bool badouble2 = double.TryParse(sbz,NumberStyles.Any,CultureInfo.InvariantCulture,out db);
				if (badouble && badouble2) {
					return da.CompareTo(db) * dir;
				}

				// Text comparison uses the original strings under the current culture, not the
				// comma-replaced ones.
				return sa.CompareTo(sb) * dir;
			}
		}//ListViewItemSorter
		#endregion

		#region GridSettings:
		public class GridSettings
		{
			public Color lineColor;
			public Color textColor;
			public enum LineStyle : int { solid = 0,dots = 1,none = 2 };
			public LineStyle lineStyle;
			public enum LabelStyle : int { standard = 0,solidbackground = 1 };
			public LabelStyle labelStyle;
		}//GridSettings
		#endregion

		#region FileCompareStuff

		/// <summary>
		/// Holds the result of a file comparison.
		/// </summary>
		public class FileCompareResult
		{
			public int onlyin1;
			public int onlyin2;
			public int inbothfiles;
		}//FileCompareResult
		#endregion

		#region ObjectCopyStuff
		/// <summary>
		/// Function to copy an object using reflection.
		/// </summary>
		public static class ObjectReflect
		{
			/// <summary>
			/// Copies by property name, and the destination may be a different runtime type.
			/// Properties that fail to read or write are logged and skipped, so the copy can end up
			/// partial.
			/// </summary>
			public static void CopyFrom<T>(T source, T destination) where T : class
			{
				var sourceProps = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty | BindingFlags.Instance);
				var destProps = destination.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty | BindingFlags.Instance);

				foreach (var sourceProp in sourceProps)
				{
					var destProp = destProps.FirstOrDefault(x => x.Name == sourceProp.Name);
					// Skips the tree links so the copy does not adopt the source's parent and
					// children.
					if (sourceProp.Name == "m_Children" || sourceProp.Name == "m_Parent")
						continue;

					if (destProp != null)
					{
						// property
						if (destProp.CanWrite)
							try
							{
								var val = sourceProp.GetValue(source, null);
								destProp.SetValue(destination, val, null);
							}
							catch (Exception Ex)
							{
								ECrashLog.writeLogLine(String.Format("{0} : UpdateProperties :  ", typeof(T)) + destProp + " : " + Ex);
							}
					}
				}
			}
		}
		#endregion

		#region FontFixingStuff

		public static bool enableFontFixing = false;

		#endregion

		#region UserStringInput

		/// <summary>
		/// Show customisable GUI.
		/// </summary>
		public class DefaultGui : IGui
		{
			/// <summary>
			/// Get user input.
			/// </summary>
			public string GetUserString(string sMessage,string sCaption,string sDefaultValue,string recentKey)
			{
				// The remembered value for recentKey takes priority over the given default.
				sDefaultValue = Recent.getString(recentKey,sDefaultValue);
				string res = null;
				var ebd = new EditBoxDialog() {
					UserInputText = sDefaultValue
				};
				EUtil.fixFont(ebd);
				if (ebd.ShowDialog(sMessage, sCaption, out res) != DialogResult.OK)
				{
					return null;
				}
				// The entered value is saved only when the user confirms with OK.
				Recent.setString(recentKey, res);

				return res;

			}
			public string GetUserPassword(string sMessage, string sCaption)
			{
				// The '*' argument masks the typed characters. Nothing is read from or stored to
				// the recent values.
				EditBoxDialog ebd = new EditBoxDialog('*');
				EUtil.fixFont(ebd);
				string res;
				if (ebd.ShowDialog(sMessage, sCaption, out res) != DialogResult.OK)
				{
					return null;
				}

				return res;
			}
		}

		#endregion

		#region IniFile

		/// <summary>
		/// Custom .ini file.
		/// </summary>
		public class IniFile
		{
			public string path;

			[System.Runtime.InteropServices.DllImport("kernel32")]
			private static extern long WritePrivateProfileString(string section,
			string key, string val, string filePath);
			[System.Runtime.InteropServices.DllImport("kernel32")]
			private static extern int GetPrivateProfileString(string section,
					 string key, string def, StringBuilder retVal,
			int size, string filePath);

			/// <summary>
			/// Constructor.
			/// </summary>
			public IniFile(string INIPath)
			{
				path = INIPath;
			}

			/// <summary>
			/// Write to the file.
			/// </summary>
			public void IniWriteValue(string Section, string Key, string Value)
			{
				// Through the Win32 API a null Key removes the key, and a null Value removes the
				// entry.
				WritePrivateProfileString(Section, Key, Value, this.path);
			}
			/// <summary>
			/// Read a value from the file.
			/// </summary>
			public string IniReadValue(string Section, string Key)
			{
				// Values longer than 254 characters are cut off by the buffer size. A missing key
				// returns an empty string.
				StringBuilder temp = new StringBuilder(255);
				GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
				return temp.ToString();
			}
		}
		#endregion

		#region Grid

		private class tick
		{
			public double px;
			public double val;
			public tick()
			{
			}
		}
		#endregion

		#region Extended Enums
		/// <summary>
		/// MAXDEGREEFORMATTYPES counts the entries and is not a format itself.
		/// </summary>
		public enum DegreeFormatTypes : ushort
		{
			DEGREES = 0,
			DEGREESMINUTES = 1,
			DEGREESMINUTESSECONDS = 2,
			RADIANS = 3,
			MAXDEGREEFORMATTYPES = 4
		};

		public enum AffixTypes : ushort
		{
			AFFIX = 0,
			PREFIX = 1,
			INFIX = 2,
			SUFFIX = 3
		};

		/// <summary>
		/// Index values passed to GDI GetDeviceCaps.
		/// </summary>
		public enum DeviceCap : int
		{
			VERTRES = 10,
			DESKTOPVERTRES = 117,

			// http://pinvoke.net/default.aspx/gdi32.GetDeviceCaps

			LOGPIXELSX = 88,    /* Logical pixels/inch in X						*/
			LOGPIXELSY = 90,    /* Logical pixels/inch in Y						*/
		}

		public enum UniquePathType : int
		{
			Underscore = 0,
			Parenthesis = 1
		}
		#endregion
	}//EUtil
}
