/*
 * Builds the tide sections of a PDF report from graph lines, where each point's x is seconds after
 * a reference time and y is the tide value. It can add a front page, an overview page drawing all
 * lines, one graph page per line with its time range and minimum, maximum and average tide, and
 * table pages that list the samples by time of day and by day. The reference time comes from the
 * painter's date-time number formatter. Callers pass paragraph counters through the page methods,
 * along with a ref flag, levelOneTitleAdded. The first page that finds the flag false writes the
 * level-one title and sets the flag, so later pages given the same flag skip that title.
 * AddTidalTablePage splits lines spanning more than 31 days into calendar-month groups and calls
 * AddPage for each group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Alvetro.Common.MGeometry;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using System.Windows.Forms;

namespace NaviModel.Tide
{
	public partial class PDFTideTable
	{
		/// <summary>
		/// Writes one A3 tide-table page for the given points and returns false, adding nothing,
		/// when there are no points; subParagraphCounter is read for the subtitle but not changed
		/// here.
		/// </summary>
		public static bool AddPage(PdfFile report,
			DateTime offset,
			List<EVector2D> linePoints,
			string name,
			string tidalUnitString,
			int utcTimeShift,
			int mainParagraphCounter,
			string mainTitle,
			ref int subParagraphCounter,
			ref bool levelOneTitleAdded)
		{
			if (linePoints.Count <= 0)
				return false;

			PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A3);

			// Y is the vertical write position measured up from the bottom, so each following line
			// moves it down by 20.
			double Y = page.Height - 100;

			string mainParagraphCount = mainParagraphCounter.ToString() + " " + mainTitle;

			if (!levelOneTitleAdded)
			{
				page.AddAlvetroStyleTitle(report, page, Y, mainParagraphCount);
				levelOneTitleAdded = true;
			}
			
			Y -= 20;

			page.AddAlvetroStyleSubTitle(report, page, Y, 
				mainParagraphCount, 
				mainParagraphCounter.ToString() + "." + subParagraphCounter.ToString() + " Tidal table - " + name);
						
			// These stay at DateTime.MaxValue when an index is missing or AddSeconds overflows,
			// since the catch below swallows the exception.
			DateTime start = DateTime.MaxValue;
			DateTime end = DateTime.MaxValue;
			DateTime t0 = DateTime.MaxValue;

			try
			{
				start = offset.AddSeconds(linePoints[0].x);
				// The second point gives the table's resolution: points at x = 0 and x = 600 give
				// "Tidal Resolution 10.00 [min]".
				end = offset.AddSeconds(linePoints[1].x);
				t0 = offset.AddSeconds(linePoints[linePoints.Count - 1].x);
			}
			catch
			{
			}

			Y -= 20;
			page.setFont(report.getSimpleFont("Helvetica"), 14);
			page.setColor(0, 0.3568627450980392, 0.5098039215686274);

			var startTime = start.ToUniversalTime();
			var t0Time = t0.ToUniversalTime();
			string temp = string.Empty;
			string timeShiftString = GenerateTimeShiftString(utcTimeShift);

			temp = "From: " + startTime.ToLongDateString() + " " + startTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + timeShiftString + ".";
			page.writeString(100, Y, temp);
			
			Y -= 20;
			temp = "To: " + t0Time.ToLongDateString() + " " + t0Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + " " + timeShiftString + ".";
			page.writeString(100, Y, temp);

			Y -= 20;
			temp = "Tidal Resolution " + (end - start).TotalMinutes.ToString("F", CultureInfo.InvariantCulture) + " [min] and " + tidalUnitString + ".";
			page.writeString(100, Y, temp);

			Y -= 20;			
			// A null result means no points, so the page gets headings but no table and the method
			// reports failure.
			string[,] stringdata = GeTideTableContent(offset, linePoints);
			if (stringdata == null)
				return false;

			// The empty top-left header cell gets the first sample's abbreviated month name and
			// year on two lines.
			stringdata[0, 0] = start.ToString("MMM", CultureInfo.InvariantCulture) + "\n" + start.Year.ToString();
			// The table starts 90 points in from the left and is 180 points narrower than the
			// page.
			page.CreateTideTable(90, Y, page.Width - 180, stringdata);

			return true;
		}

		/// <summary>
		/// The tide table of one page: a row per time of day and a column per day, each cell the
		/// tide at that time (two decimals, in the graph's unit), empty where no sample falls.
		/// Row 0 holds the day numbers and column 0 the times of day ("HH:mm"); the caller writes
		/// the month into the top-left cell. Null when there are no points.
		/// </summary>
		private static string[,] GeTideTableContent(DateTime offset, List<EVector2D> linePoints)
		{
			if (linePoints.Count <= 0)
				return null;

			var samples = new List<Tuple<DateTime, double>>();
			foreach (EVector2D p in linePoints)
				samples.Add(Tuple.Create(offset.AddSeconds(p.x), p.y));

			// Sorted sets drop repeated days and times and order them, so rows run from earliest
			// to latest time and columns from earliest to latest day.
			var days = new SortedSet<DateTime>();
			var times = new SortedSet<TimeSpan>();
			foreach (var s in samples)
			{
				days.Add(s.Item1.Date);
				times.Add(s.Item1.TimeOfDay);
			}
			var dayList = new List<DateTime>(days);
			var timeList = new List<TimeSpan>(times);

			// One extra row and column hold the headers: samples at 00:00 and 12:00 on three days
			// give a 3 by 4 table.
			string[,] table = new string[timeList.Count + 1, dayList.Count + 1];
			for (int r = 0; r <= timeList.Count; r++)
				for (int c = 0; c <= dayList.Count; c++)
					table[r, c] = string.Empty;
			for (int c = 0; c < dayList.Count; c++)
				table[0, c + 1] = dayList[c].Day.ToString("00", CultureInfo.InvariantCulture);
			for (int r = 0; r < timeList.Count; r++)
				table[r + 1, 0] = new DateTime(timeList[r].Ticks).ToString("HH:mm", CultureInfo.InvariantCulture);
			foreach (var s in samples)
			{
				// IndexOf always finds the value because both lists were built from these same
				// samples; +1 skips the header row and column, and a later sample at the same day
				// and time overwrites an earlier one.
				int r = timeList.IndexOf(s.Item1.TimeOfDay) + 1;
				int c = dayList.IndexOf(s.Item1.Date) + 1;
				table[r, c] = s.Item2.ToString("F2", CultureInfo.InvariantCulture);
			}
			return table;
		}

		/// <summary>
		/// Builds the label appended to printed times: 0 gives "UTC Time", 2 gives "Local Time
		/// (UTC+2)", and -3 gives "Local Time (UTC-3)" because the negative number already carries
		/// its minus sign.
		/// </summary>
		private static string GenerateTimeShiftString(int utcTimeShift_hours)
		{
			string timeShift = string.Empty;
			if (utcTimeShift_hours == 0)
			{
				timeShift = "UTC Time";
			}
			else
			{
				if (utcTimeShift_hours > 0)
					timeShift = "Local Time (UTC+" + utcTimeShift_hours.ToString() + ")";
				else
					timeShift = "Local Time (UTC" + utcTimeShift_hours.ToString() + ")";
			}

			return timeShift;
		}

		public static void AddFrontPage(PdfFile file, string reportTitle, string reportSubTitle)
		{
			// The front page shows the logo resource, both titles and the current Windows user
			// name.
			file.AddAlvetroStyleFrontPage(Alvetro.Utils.Properties.Resources.Logo_150x57, reportTitle, reportSubTitle, Environment.UserName, true);
		}
		
		/// <summary>
		/// Adds the graph overview page to the report
		/// </summary>
		/// <param name="file">the report</param>
		/// <param name="mainParagraphCounter">the main paragraph counter</param>
		/// <param name="painter">the graph painter whose lines will be included in the report</param>
		/// <returns>The incremented mainParagraphCounter</returns>
		public static int AddTideGraphOverviewPage(PdfFile file, int mainParagraphCounter, GraphPainter painter)
		{
			if (painter.lines.Count <= 0)
				return mainParagraphCounter;

			PdfFile.PdfPage page = file.addPage(PdfFile.pageSize.A4Landscale);

			double Y = page.Height - 100;

			page.AddAlvetroStyleTitle(file, page, Y, mainParagraphCounter.ToString() + " Tidal graph summary");

			// The graph area is 200 high and as wide as the page minus 90 on the left and 40 on
			// the right; Y then drops 220 to that area's bottom edge.
			PdfGraphicsWrapper graphGraph = new PdfGraphicsWrapper(page, file, page.Width - 90 - 40, 200);		
			Y -= 220;
			// Saving and restoring the state limits the translation to the graph drawing, and
			// white paper is switched on only while drawing and then switched off.
			page.saveState();
			page.translate(90, Y);
			painter.setWhitePaper(true);
			painter.draw(graphGraph, 100.0);
			painter.setWhitePaper(false);
			page.restoreState();

			string text = string.Empty;
			// Builds a name list: lines A, B and C give max = 2 and "Tidal graphs for ports A, B
			// and C", while two lines give "A and B".
			if (painter.lines.Count > 1)
			{
				int max = Math.Max(painter.lines.Count - 1, 0);
				text = "Tidal graphs for ports ";
				for (int i = 0; i < max; i++)
				{
					if (i < max - 1)
						text += painter.lines[i].Name + ", ";
					else
						text += painter.lines[i].Name + " ";
				}

				text += "and " + painter.lines[max].Name;
			}
			else
			{
				text = "Tidal graph for port " + painter.lines[0].Name;
			}
			
			Y -= 20;						
			page.setFont(file.getSimpleFont("Helvetica"), 14);
			page.writeText(90, Y, text);

			return mainParagraphCounter + 1;
		}

		public static int AddTidalGraphPage(PdfFile file, 
			int paragraphCounter, 
			int subParagraphCounter, 
			string mainParagraphTitle,
			bool tidalGraphUseUtcTime,
			TideHelper.UtcAndLocalTimeHelper utcAndLocalTimeHelper,
			int tidalGraphIndex,
			GraphPainter painter, ref bool levelOneTitleAdded)
		{
			if (painter.lines.Count <= 0)
				return subParagraphCounter;

			PdfFile.PdfPage page = file.addPage(PdfFile.pageSize.A4Landscale);

			double Y = page.Height - 100;

			string mainParagraphCount = paragraphCounter.ToString() + " " + mainParagraphTitle;
			if (!levelOneTitleAdded)
			{
				page.AddAlvetroStyleTitle(file, page, Y, mainParagraphCount);				

				levelOneTitleAdded = true;
			}

			Y -= 20;
						
			page.AddAlvetroStyleSubTitle(file, page, Y, mainParagraphCount, paragraphCounter.ToString() + "." + subParagraphCounter.ToString() + " Tidal graph - " + painter.lines[tidalGraphIndex].Name);

			PdfGraphicsWrapper graphGraph = new PdfGraphicsWrapper(page, file, page.Width - 90 - 40, 200);
			Y -= 220;
			page.saveState();
			page.translate(90, Y);

			// Only the selected line is drawn; afterwards every line is set visible, whatever its
			// state was before.
			for (int i = 0; i < painter.lines.Count; i++)
			{
				painter.lines[i].visible = false;
			}

			painter.lines[tidalGraphIndex].visible = true;
			painter.setWhitePaper(true);
			painter.draw(graphGraph, 100.0);
			painter.setWhitePaper(false);

			for (int i = 0; i < painter.lines.Count; i++)
			{
				painter.lines[i].visible = true;
			}

			page.restoreState();

			string text = string.Empty;			
			
			Y -= 20;			
			page.setFont(file.getSimpleFont("Helvetica"), 14);

			// Point x values are seconds after this formatter's reference time.
			DateTime offset = (painter.xNumberFormat as GraphPainter.dateTimeNumberFormatter).off;
			
			// The shift is 0 for UTC; otherwise the helper's offset in hours is cast to int, so
			// 5.5 becomes 5.
			string timeShiftString = GenerateTimeShiftString(tidalGraphUseUtcTime? 0 : (int) utcAndLocalTimeHelper.UtcOffsetTotalHours);
			DateTime start;
			DateTime end;
			TimeSpan tspan;
			TimeSpan delta;
			CalculateTimeRangeInfo(painter.lines[tidalGraphIndex], offset, out start, out end , out tspan, out delta);
			text = "Time range: " + start.ToString("yyyy/MM/dd HH:mm") + " - " + end.ToString("yyyy/MM/dd HH:mm") + " in " + timeShiftString + ".";

			page.writeText(90, Y, text);

			double LAT;
			string LATTimeStr;
			double HAT;
			string HATTimeStr;
			double MSL;
			// The statistics lines are written only when the line has points.
			if (CalculateTidalStatistics(painter.lines[tidalGraphIndex], offset, out LAT, out LATTimeStr, out HAT, out HATTimeStr, out MSL))
			{
				Y -= 20;
				text = "Average Tide: " + EUtil.FormatWithZUnit(MSL, true);
				page.writeText(90, Y, text);

				Y -= 20;
				text = "Minimum Tide: " + EUtil.FormatWithZUnit(LAT, true) + "\tat " + LATTimeStr + " " + timeShiftString + ".";
				page.writeText(90, Y, text);

				Y -= 20;
				text = "Maximum Tide: " + EUtil.FormatWithZUnit(HAT, true) + "\tat " + HATTimeStr + " " + timeShiftString + ".";
				page.writeText(90, Y, text);
			}


			return subParagraphCounter + 1;
		}

		private static void CalculateTimeRangeInfo(GraphPainter.GraphLine l,
			DateTime offset, 
			out DateTime starttime,
			out DateTime endtime,
			out TimeSpan tspan,
			out TimeSpan delta)
		{
			// Defaults remain DateTime.MaxValue if the points are too few or the time arithmetic
			// overflows.
			starttime = DateTime.MaxValue;
			DateTime end = DateTime.MaxValue;
			endtime = DateTime.MaxValue;
			try
			{
				starttime = offset.AddSeconds(l.pts[0].x);
				end = offset.AddSeconds(l.pts[1].x);
				endtime = offset.AddSeconds(l.pts[l.pts.Count - 1].x);
			}
			catch
			{
			}

			// tspan spans the first to the last point, delta the first two: points every 900 s
			// over one day give tspan = 1 day and delta = 15 min.
			tspan = endtime - starttime;
			delta = end - starttime;
		}

		private static bool CalculateTidalStatistics(GraphPainter.GraphLine l,
			DateTime offset,
			out double LAT,
			out string LATTimeStr,
			out double HAT,
			out string HATTimeStr,
			out double MSL)
		{
			// Starting LAT at MaxValue and HAT at MinValue lets the first point set both; the
			// strict comparisons keep the earliest time when values tie.
			LAT = double.MaxValue;
			LATTimeStr = string.Empty;
			DateTime LATTime = DateTime.MinValue;
			HAT = double.MinValue;
			HATTimeStr = string.Empty;
			DateTime HATTime = DateTime.MinValue;
			MSL = double.NaN;

			if (l == null)
				return false;

			if (l.pts.Count <= 0)
				return false;

			int count = 0;
			double temp = 0.0;
			for (int j = 0; j < l.pts.Count; j++)
			{
				temp += l.pts[j].y;
				count++;

				if (l.pts[j].y > HAT)
				{
					HAT = l.pts[j].y;
					HATTime = offset.AddSeconds(l.pts[j].x);
				}

				if (l.pts[j].y < LAT)
				{
					LAT = l.pts[j].y;
					LATTime = offset.AddSeconds(l.pts[j].x);
				}
			}
			HATTimeStr = HATTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			LATTimeStr = LATTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
			// MSL is the plain mean of all y values: tides of 1.0, 2.0 and 3.0 give 2.0.
			MSL = temp / count;

			return true;
		}

		/// <summary>
		/// Adds tide-table pages for one line and returns the next sub-paragraph number, or -1 when
		/// the sampling is finer than 15 minutes or a page fails.
		/// </summary>
		public static int AddTidalTablePage(PdfFile file,
			int mainParagraphCounter,
			int subParagraphCounter,
			string mainTitle,
			bool tidalGraphUseUtcTime,
			TideHelper.UtcAndLocalTimeHelper utcAndLocalTimeHelper,			
			int currentLineIndex,
			GraphPainter painter, ref bool levelOneTitleAdded, out TimeSpan delta)
		{			
			DateTime offset = (painter.xNumberFormat as GraphPainter.dateTimeNumberFormatter).off;
			
			DateTime starttime;
			DateTime endtime;
			TimeSpan tspan;
			TimeSpan delt;
			CalculateTimeRangeInfo(painter.lines[currentLineIndex], offset, out starttime, out endtime, out tspan, out delt);
			delta = delt;
			// delta is set before this check, so callers get the spacing even when -1 is returned:
			// 10-minute samples are rejected here.
			if (delt.TotalMinutes < 15)
				return -1;
			
			GraphPainter.GraphLine l = painter.lines[currentLineIndex];
			string unit = painter.YLabel;
			// Lines longer than 31 days get one table page per calendar month, and shorter lines
			// get a single page.
			if (tspan.TotalDays > 31)
			{
				List<eList<EVector2D>> groups = new List<eList<EVector2D>>();
				eList<EVector2D> curGroupe = new eList<EVector2D>();
				DateTime temp = DateTime.MinValue;				
				int curMonth = -1;
				// Points are grouped into consecutive runs of the same month, so a change of month
				// starts a new group; if AddSeconds throws, temp keeps the previous point's time
				// and the point joins that month's group.
				for (int j = 0; j < l.pts.Count; j++)
				{
					try
					{
						temp = offset.AddSeconds(l.pts[j].x);
						if (curMonth == -1)
							curMonth = temp.Month;
					}
					catch { }

					if (curMonth == temp.Month)
					{
						curGroupe.Add(l.pts[j]);
					}
					else
					{
						groups.Add(curGroupe);
						curGroupe = new eList<EVector2D>();
						curGroupe.Add(l.pts[j]);
						curMonth = temp.Month;
					}
				}
				// The last run is never closed inside the loop, so it is added here.
				if (curGroupe.Count > 0)
					groups.Add(curGroupe);

				for (int i = 0; i < groups.Count; i++)
				{
					int addedUtcTimeShift = tidalGraphUseUtcTime ? 0 : (int)utcAndLocalTimeHelper.UtcOffsetTotalHours;
					bool success = AddPage(file, offset, groups[i], l.Name, unit, addedUtcTimeShift, mainParagraphCounter, mainTitle, ref subParagraphCounter, ref levelOneTitleAdded);
					// Each month page gets its own sub-paragraph number, since AddPage does not
					// advance the counter.
					subParagraphCounter++;
					// Failing stops at the first bad group; pages already added stay in the file.
					if (!success) return -1;
				}
			}
			else
			{
				int addedUtcTimeShift = tidalGraphUseUtcTime ? 0 : (int)utcAndLocalTimeHelper.UtcOffsetTotalHours;
				if (!AddPage(file, offset, l.pts, l.Name, unit, addedUtcTimeShift, mainParagraphCounter, mainTitle, ref subParagraphCounter, ref levelOneTitleAdded)) return -1;						
			}

			// After the month loop the counter is already past the last page, so +1 skips one more
			// number.
			return subParagraphCounter + 1;
		}
	}
}
