/*
 * Adds BitGrabber helpers for reading fixed-width ASCII text and checking for text at the current
 * read position.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Text;

namespace NaviModel.Watercolumn.R2Sonic
{
	public static class Extentions
	{
		public static string getString(this BitGrabber bg, int length_bytes)
		{
			byte[] name = bg.getBytes(length_bytes);

			return Encoding.ASCII.GetString(name).TrimEnd('\0');
		}

		public static bool IsOnString(this BitGrabber bg, string s)
		{

			// This only compares bytes; bg.pos is not advanced.
			return TruePix.IsOnString(bg.a, s, bg.pos);
		}
	}



}
