/*
 * Turns dropped GPX files into digitized lines in the project. _GetDropActions offers the existing
 * ASCII .gpx files as one drop action. onDropFiles reads each file line by line and, on a trimmed
 * line that is exactly <trk> or <rte>, hands the same reader to read_trk or read_rte. Those
 * consume lines up to the closing tag and add one line object per track or route, and scanning
 * then resumes after that tag. The parse is line based, so the trk and rte tags must each fill a
 * whole line.
 */
using Alvetro.MGeodesy.Definitions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;

namespace NaviModel
{
	public class GpxFileDragDrop
	{
		public static void _GetDropActions(DropInfo di, DropActions da)
		{
			List<EFileInfo> gpxfiles = new List<EFileInfo>();
			foreach (EFileInfo fi in di.Files)
			{
				if (!fi.Exists || !fi.IsAscii || fi.FileExtension != ".gpx")
					continue;

				gpxfiles.Add(fi);
			}
			da.Add(gpxfiles, "GPX files", onDropFiles);
		}

		private static void   onDropFiles(IEnumerable<EFileInfo> gpxfiles)
		{
			foreach (EFileInfo fi in gpxfiles)
			{
				StreamReader sr = new StreamReader(fi.fn);
				while (true)
				{
					string line = sr.ReadLine(); if (line == null) break;
					line = line.Trim();
					if (line == "<trk>")
					{
						read_trk(sr);
					}
					if (line == "<rte>")
					{
						read_rte(sr);
					}
				}
				sr.Close();

			}
		}

		private static void read_trk(StreamReader sr)
		{
			bool COORDINATES_ARE_WGS84_LONLAT = true;
			string s_named = "trk";

			List<EVector3D> points = new List<EVector3D>();
			while (true)
			{

				string line = sr.ReadLine();
				// At end of file before </trk>, the collected points are dropped and no line is
				// added.
				if (line == null)
					return;

				line = line.Trim();

				// Any line starting with <name> before the closing tag renames the result, so the
				// last one wins.
				if (line.StartsWith("<name>"))
				{
					line = line.Replace("<name>", ""); line = line.Replace("</name>", "");
					s_named = line;
				}

				if (line == "</trk>")
				{
					break;
				}

				// Quotes, angle brackets and slashes are stripped and the line split on spaces:
				// <trkpt lat="1.5" lon="2.5"/> becomes trkpt lat=1.5 lon=2.5, three tokens, so
				// both values parse; lines with other token counts or attribute order are skipped.
				line = line.Trim();
				line = line.Replace("\"", "");
				line = line.Replace("<", "");
				line = line.Replace(">", "");
				line = line.Replace("/", "");
				line = line.Trim();
				string[] QQ = line.Split(new char[] { ' ' });
				if (QQ.Length == 3)
				{
					if (QQ[1].StartsWith("lat="))
					{
						if (QQ[2].StartsWith("lon="))
						{
							string slat = QQ[1].Substring(4).Trim().Trim(new char[] { '"' });
							string slon = QQ[2].Substring(4).Trim().Trim(new char[] { '"' });

							if (COORDINATES_ARE_WGS84_LONLAT && double.TryParse(slat, NumberStyles.Any, CultureInfo.InvariantCulture, out double lat) && double.TryParse(slon, NumberStyles.Any, CultureInfo.InvariantCulture, out double lon))
							{
								// The geodesy call takes lon before lat; the result is multiplied
								// by 100 and z is set to 0.
								EVector2D  en = GlobalSingleton.DataModel.GetGeodesy().LonLat2EN_m(new EVector2D(lon, lat));
								points.Add(new EVector3D(en.x * 100, en.y * 100, 0));
							}

						}
					}

				}
			}

			EDigitizedLine l = new EDigitizedLine(EDigitizedLine.Types.None, points);
			l.EModel.Name = s_named;
			l.addToProject();
		}

		/// <summary>
		/// Same parse as read_trk, ending at &lt;/rte&gt; and using rte as the default name.
		/// </summary>
		private static void read_rte(StreamReader sr)
		{
			bool COORDINATES_ARE_WGS84_LONLAT = true;
			string s_named = "rte";


			List<EVector3D> points = new List<EVector3D>();
			while (true)
			{

				string line = sr.ReadLine();
				if (line == null)
					return;

				line = line.Trim();

				if (line.StartsWith("<name>"))
				{
					line = line.Replace("<name>", ""); line = line.Replace("</name>", "");
					s_named = line;
				}

				if (line == "</rte>")
				{
					break;
				}

				line = line.Trim();
				line = line.Replace("\"", "");
				line = line.Replace("<", "");
				line = line.Replace(">", "");
				line = line.Replace("/", "");
				line = line.Trim();
				string[] QQ = line.Split(new char[] { ' ' });
				if (QQ.Length == 3)
				{
					if (QQ[1].StartsWith("lat="))
					{
						if (QQ[2].StartsWith("lon="))
						{
							string slat = QQ[1].Substring(4).Trim().Trim(new char[] { '"' });
							string slon = QQ[2].Substring(4).Trim().Trim(new char[] { '"' });

							if (COORDINATES_ARE_WGS84_LONLAT && double.TryParse(slat, NumberStyles.Any, CultureInfo.InvariantCulture, out double lat) && double.TryParse(slon, NumberStyles.Any, CultureInfo.InvariantCulture, out double lon))
							{
								EVector2D  en = GlobalSingleton.DataModel.GetGeodesy().LonLat2EN_m(new EVector2D(lon, lat));
								points.Add(new EVector3D(en.x * 100, en.y * 100, 0));
							}

						}
					}

				}
			}

			EDigitizedLine l = new EDigitizedLine(EDigitizedLine.Types.None, points);
			l.EModel.Name = s_named;
			l.addToProject();
		}
	}
}
