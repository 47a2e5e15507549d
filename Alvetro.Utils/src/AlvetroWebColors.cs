/*
 * Exposes fixed web palette colours plus a short cycling list of profile colours stored as packed
 * RGB bytes. getNextProfileColor walks that list through a shared static counter. getColor(int,
 * out Color, bool) also reports how many times the index wrapped and can read the list backwards
 * for white backgrounds. getColor(int) returns only the wrapped colour.
 */
using System.Drawing;

namespace Alvetro.Utils
{
	/// <summary>
	/// Holds the Alvetro web colors
	/// </summary>
	public class AlvetroWebColors
	{

		public static Color LogoBlueDark
		{
			get { return Color.FromArgb(0, 84, 125); }
		}
		public static Color TextBlueDark
		{
			get { return Color.FromArgb(0, 86, 144); }
		}
		public static Color TextBlueLight
		{
			get { return Color.FromArgb(52, 168, 217); }
		}
		public static Color TextGrayLight
		{
			get { return Color.FromArgb(124, 124, 124); }
		}
		public static Color BgBlueDark
		{
			get { return Color.FromArgb(34, 150, 197); }
		}
		public static Color BgBlueLight
		{
			get { return Color.FromArgb(52, 168, 217); }
		}

		public static Color FrameBlueLight
		{
			get { return Color.FromArgb(0,151,211); }
		}

		public static Color Link
		{
			get { return Color.FromArgb(52, 168, 217); }
		}

		public static Color LinkHover
		{
			get { return Color.FromArgb(0, 86, 144); }
		}

		public static Color FormBackground
		{
			get { return Color.FromArgb(210, 225, 250); }
		}

		public static Color FormBackgroundAttention
		{
			get { return Color.FromArgb(101, 96, 29); }
		}

		public static Color FormBackgroundWarning
		{
			get { return Color.FromArgb(158, 45, 47); }
		}

		/// <summary>
		/// Read as consecutive R,G,B triples; the colour count below is always Length / 3, so
		/// entries must be added as whole triples.
		/// </summary>
		private static readonly byte[] profileColors = {
			0, 175, 216,
			107, 255, 0,
			255, 130, 0,
			255, 239, 0,
			0, 91, 130,
			45, 130, 5
		};

		/// <summary>
		/// Advanced by getNextProfileColor and never reset there; the lookup takes it modulo the
		/// colour count, so it can keep growing.
		/// </summary>
		public static int nextProfileColor = 0;

		/// <summary>
		/// Returns the secondary colour and increments a 'next profile colour' counter.
		/// </summary>
		public static Color getNextProfileColor()
		{
			Color temp = new Color();
			AlvetroWebColors.getColor(nextProfileColor, out temp);
			nextProfileColor++;
			return temp;
		}

		/// <summary>
		/// Gets the specified colour by index.
		/// </summary>
		public static int getColor(int index, out Color color, bool whiteBG = false)
		{
			// With six colours, index 13 gives a = 2 completed passes and an index of 1; with
			// whiteBG that becomes 6 - 1 - 1 = 4, counting from the end of the list.
			int a = index / (profileColors.Length / 3);
			index = index % (profileColors.Length / 3);
			if (whiteBG) {
				index = (profileColors.Length / 3) - index - 1;
			}
			byte r = profileColors[index * 3];
			byte g = profileColors[index * 3 + 1];
			byte b = profileColors[index * 3 + 2];
			color = Color.FromArgb(r, g, b);
			return a;
		}

		/// <summary>
		/// Returns the i'th colour in the list of profile colours.
		/// </summary>
		public static Color getColor(int i)
		{
			// Same wrap without the pass count or reversal: i = 8 with six colours reads the
			// triple at offset (8 % 6) * 3 = 6.
			int x = profileColors.Length / 3;
			int j = i % x;
			j *= 3;
			byte r = profileColors[j++];
			byte g = profileColors[j++];
			byte b = profileColors[j++];
			return Color.FromArgb(r, g, b);
		}
	}
}
