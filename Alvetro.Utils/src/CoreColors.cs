/*
 * Six fixed named colours exposed as static read-only properties; none of them consult the theme
 * host, so they stay the same in every theme.
 */
using System.Drawing;

namespace Alvetro.Utils
{
	/// <summary>
	/// Holds core colors.
	/// </summary>
	public class CoreColors
	{

		public static Color Red
		{
			get { return Color.FromArgb(149, 20, 20); }
		}
		public static Color Green
		{
			get { return Color.FromArgb(7, 108, 7); }
		}
		public static Color Yellow
		{
			get { return Color.FromArgb(178, 112, 17); }
		}
		public static Color Blue
		{
			get { return Color.FromArgb(31, 120, 193); }
		}
		public static Color White
		{
			get { return Color.White; }
		}
		public static Color Grey
		{
			get { return Color.FromArgb(64, 64, 64); }
		}

	}
}
