/*
 * Writes the results chapter of the calibration report. It starts with a mounting table and a
 * calculation table, both built from the included default slides. It can then add graphs, two per
 * A4 page, for every slide that has data. Each graph's painter is either taken from a supplied
 * cache keyed by sensor and parameter, or produced by a callback while a progress form is shown.
 * The painter is drawn through a wrapper into a translated coordinate frame on the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;
using System.Drawing;
using SelroNor;
using Alvetro.Common.MGeometry;
using static SelroNor.VesselSetup;

namespace NaviModel.MBE_Calibration.Report
{
	public class ResultPage
	{
		static public void AddPage(PdfFile report, ResultPageSettings settings)
		{
			PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);

			page.AddAlvetroStyleTitle(report, page, page.Height - 150, "2 Results");

			page.AddAlvetroStyleSubTitle(report, page, page.Height - 180, "2 Results", "2.1 Mounting Results");

			Size tableSize = page.CreateTable(93, page.Height - 220, page.Width - 93 * 2, GetMountingTableContent(settings));

			// The calculation section goes 50 below the mounting table. If that would fall in the
			// lower half of the page, it moves to a new page instead.
			double nextY = page.Height - 220 - tableSize.Height - 50;
			if (nextY < page.Height / 2)
			{
				page = report.addPage(PdfFile.pageSize.A4);
				page.setFont(report.getSimpleFont("Helvetica"), 10);
				nextY = page.Height - 150;
			}

			page.AddAlvetroStyleSubTitle(report, page, nextY, "2 Results", "2.2 Calculation Results");

			page.CreateTable(93, nextY - 40, page.Width - 93 * 2, GetCalculationTableContent(settings));

			if (settings.IncludeCalibrationGraphs)
			{
				if (settings.vDefaultSlides.Count > 0)
				{
					page = report.addPage(PdfFile.pageSize.A4);
					page.AddAlvetroStyleSubTitle(report, page, page.Height - 150, "2 Results", "2.3 Calculation Graphs");

					// The graph list holds the included default slides in their order, followed by
					// every user slide regardless of its bInclude flag.
					List<MBE_Calibration_MainWindow.CalibrationVariables> vSlides = settings.vDefaultSlides.Where(x => x.bInclude).Select(x => x.imageSetup).ToList();
					vSlides.AddRange(settings.vUserSlides.Select(x => x.imageSetup));

					int nextPos = 0;

					// Each graph gets a fixed-size box, and the height is half the page minus 180,
					// so two boxes fit on one page.
					double graphWidth = PdfFile.pageSize.A4.x * 0.95 - 93 - 30;
					double graphHeight = PdfFile.pageSize.A4.y / 2 - 180;

					int j = 0;
					var gotDataSetups = vSlides.Where(x => settings.GotDataForSetup(x));


					// The form is kept on top while graphs are built, and its Tag is set on each
					// pass to the pair (current index, total count).
					ProgressForm form = new ProgressForm("Creating Result Graphs", string.Format("Please wait{0}Creating Result Graphs", Environment.NewLine)) { bDontThrowExceptions = true };
					form.Show();
					form.BringToFront();
					form.TopMost = true;
					foreach (var data in gotDataSetups)
					{
						PdfGraphicsWrapper wrapper = new PdfGraphicsWrapper(page, report, graphWidth, graphHeight);
						form.Tag = new Tuple<int, int>(j, gotDataSetups.Count());

						Tuple<Sensor, Parameter> setupTuple = new Tuple<Sensor, Parameter>(data.setup.sensor, data.setup.parameter);
						GraphPainter painter = null;
						// A painter already in GraphPainter for the same sensor and parameter is
						// reused. Only the other setups are generated through the callback, which
						// also receives the page, report and progress form.
						if (settings.GraphPainter != null && settings.GraphPainter.ContainsKey(setupTuple))
						{
							painter = settings.GraphPainter[setupTuple];
						}
						else
						{
							painter = settings.GenerateCalibrationGraphs(data, page, report, form);
						}

						if (painter != null)
						{
							// Cancelling is checked only once a painter exists. A null painter
							// skips the setup without using a number, so j counts only drawn
							// graphs.
							if (form.status == ProgressForm.ThreadStatus.CANCELED)
								break;

							string title = string.Format("2.3.{0} {1}", j + 1, string.Format("{0}-{1}", data.setup.sensor, data.setup.parameter));

							page.AddAlvetroStyleSubSubTitle(report, page, page.Height - 180 - nextPos, "2 Results", "2.3 Calculation Graphs", title);

                            EVector2D pos = new EVector2D(93, page.Height - 200 - nextPos - graphHeight);
							// The translate moves the origin to the graph box's lower-left corner,
							// so the painter draws in local coordinates. The
							// saveState/restoreState pair keeps that shift from affecting later
							// drawing on the page.
							page.saveState();
							page.translate(pos.x, pos.y);
							painter.draw(wrapper, 100);
							page.restoreState();

							nextPos += (int)graphHeight + 50;
							j++;
							// A new page starts after every second graph, but only when more
							// graphs remain, so no blank page is left at the end.
							if (j % 2 == 0 && j < gotDataSetups.Count())
							{
								page = report.addPage(PdfFile.pageSize.A4);
								page.setFont(report.getSimpleFont("Helvetica"), 16);
								nextPos = 0;
							}
						}
					}
					form.Close();
				}
			}
		}

		/// <summary>
		/// Builds one header row plus one row per included default slide. The blocks column lists
		/// the trimmed file names, one per line.
		/// </summary>
		static private string[,] GetMountingTableContent(ResultPageSettings settings)
		{
			// This looks at every default slide, included or not, so a head suffix appears
			// whenever any slide uses MB1.
			bool bHead1Used = settings.vDefaultSlides.Any(x => x.imageSetup.setup.sensor == Sensor.MB1);

			string[,] content = new string[settings.vDefaultSlides.Count(x => x.bInclude) + 1, 4];


			content[0, 0] = "Calibration Type";
			content[0, 1] = "Blocks Used";
			content[0, 2] = "Area Used";
			content[0, 3] = "Result";

			int index = 1;
			for (int i = 0; i < settings.vDefaultSlides.Count; i++)
			{
				var slide = settings.vDefaultSlides[i];

				if (slide.bInclude)
				{
					string head = GetMBHeadString(bHead1Used, slide);

					content[index, 0] = string.Format("{0}{1}", slide.imageSetup.setup.parameter.FriendlyName(), head);
					content[index, 1] = string.Join("\n", slide.vFiles.Select(x => x.Trim()));
					content[index, 2] = slide.sArea;
					content[index, 3] = slide.sResult;

					index++;
				}
			}
			return content;
		}

		/// <summary>
		/// Returns " (Head 0)" for MB0 or Merged and " (Head 1)" for MB1 or MBT. It returns an
		/// empty string for any other sensor, or when head 1 is not in use.
		/// </summary>
		public static string GetMBHeadString(bool bHead1Used, ReportData.SliderInfoClass setup)
		{
			string head = string.Empty;

			if (bHead1Used)
			{
				if (setup.imageSetup.setup.sensor == Sensor.MB0 || setup.imageSetup.setup.sensor == Sensor.Merged)
					head = " (Head 0)";
				if (setup.imageSetup.setup.sensor == Sensor.MB1 || setup.imageSetup.setup.sensor == Sensor.MBT)
					head = " (Head 1)";
			}

			return head;
		}

		/// <summary>
		/// Uses the same row layout as the mounting table, but the first cell adds sBasis on a
		/// second line.
		/// </summary>
		static private string[,] GetCalculationTableContent(ResultPageSettings settings)
		{
			bool bHead1Used = settings.vDefaultSlides.Any(x => x.imageSetup.setup.sensor == Sensor.MB1);

			string[,] content = new string[settings.vDefaultSlides.Count(x => x.bInclude) + 1, 4];


			content[0, 0] = "Calibration Type";
			content[0, 1] = "Std. Dev.";
			content[0, 2] = "Average";
			content[0, 3] = "Median";

			int index = 1;
			for (int i = 0; i < settings.vDefaultSlides.Count; i++)
			{
				var slide = settings.vDefaultSlides[i];

				if (slide.bInclude)
				{
					string head = GetMBHeadString(bHead1Used, slide);

					content[index, 0] = string.Format("{0}{1}\n{2}", slide.imageSetup.setup.parameter.FriendlyName(), head, slide.sBasis);
					content[index, 1] = slide.sStd;
					content[index, 2] = slide.sAverage;
					content[index, 3] = slide.sMedian;

					index++;
				}
			}
			return content;
		}

		/// <summary>
		/// The caller supplies the callbacks for generating painters and for testing a setup for
		/// data. GraphPainter may be null, in which case every painter is generated.
		/// </summary>
		public class ResultPageSettings
		{
			public List<ReportData.SliderInfoClass> vDefaultSlides = new List<ReportData.SliderInfoClass>();
			public List<ReportData.SliderInfoClass> vUserSlides = new List<ReportData.SliderInfoClass>();
			public readonly Func<MBE_Calibration_MainWindow.CalibrationVariables, PdfFile.PdfPage, PdfFile, ProgressForm, GraphPainter> GenerateCalibrationGraphs;
			public readonly bool IncludeCalibrationGraphs;
			public readonly Func<MBE_Calibration_MainWindow.CalibrationVariables, bool> GotDataForSetup;
			public readonly Dictionary<Tuple<Sensor, Parameter>, GraphPainter> GraphPainter;

			public ResultPageSettings(List<ReportData.SliderInfoClass> vDefaultSlides, List<ReportData.SliderInfoClass> vUserSlides, Func<MBE_Calibration_MainWindow.CalibrationVariables, PdfFile.PdfPage, PdfFile, ProgressForm, GraphPainter> generateCalibrationGraphs, Func<MBE_Calibration_MainWindow.CalibrationVariables, bool> gotDataForSetup, bool includeCalibrationGraphs, Dictionary<Tuple<Sensor, Parameter>, GraphPainter> graphPainter)
			{
				this.vDefaultSlides = vDefaultSlides;
				this.vUserSlides = vUserSlides;
				this.GenerateCalibrationGraphs = generateCalibrationGraphs;
				GotDataForSetup = gotDataForSetup;
				IncludeCalibrationGraphs = includeCalibrationGraphs;
				GraphPainter = graphPainter;
			}
		}
	}
}
