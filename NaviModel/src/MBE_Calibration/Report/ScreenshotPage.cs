/*
 * Writes an optional screenshots chapter, numbered from the shared chapter counter, which is
 * advanced only when the chapter is written. Each screenshot gets a numbered sub-heading and
 * table-of-contents entry. Its image is then placed by ProfilePage.InsertProfiles without a
 * caption.
 */
using Alvetro.Utils;
using NaviModel.MBE_Calibration.Report;
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel.MBE_Calibration.Report
{
	public class ScreenshotPage
	{
		static public void AddPage(PdfFile report, ScreenshotPageSettings settings, ref int chapter)
		{
			if (settings.bIncludeScreenshot)
			{
				PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);
				page.setFont(report.getSimpleFont("Helvetica"), 20);
				page.setColor(0, 91.0 / 255, 130.0 / 255);
				string sChapterName = $"{chapter} Screenshots";
				report.getTableOfContent().addChild(sChapterName, page);
				page.writeString(93, page.Height - 150, sChapterName);

				double vPos = page.Height - 190;

				int screenCount = 1;
				foreach (var pair in settings.vScreenshots)
				{
					// A screenshot starts on a new page when the current position is already in
					// the lower half of the page.
					if (vPos < page.Height / 2)
					{
						page = report.addPage(PdfFile.pageSize.A4);
						vPos = page.Height - 150;
					}

					page.setFont(report.getSimpleFont("Helvetica"), 16);
					page.setColor(0, 91.0 / 255, 130.0 / 255);
					string sTitle = $"{chapter}.{screenCount} {pair.Key}";
					page.writeString(93, vPos, sTitle);
					report.getTableOfContent().getChild(sChapterName).addChild(sTitle, page);

					// The image goes 20 below its title, and InsertProfiles may itself move to a
					// new page. The returned position is below the image, and a further 30-unit
					// gap follows.
					vPos = ProfilePage.InsertProfiles(vPos - 20, report, ref page, 93, new List<KeyValuePair<string, Bitmap>>() { pair }, false);
					vPos -= 30;

					screenCount++;
				}
				chapter++;
			}
		}

		public class ScreenshotPageSettings
		{
			public readonly List<KeyValuePair<string, System.Drawing.Bitmap>> vScreenshots;
			public bool bIncludeScreenshot;
			public ScreenshotPageSettings(List<KeyValuePair<string, Bitmap>> vScreenshots, bool bIncludeScreenshot)
			{
				this.vScreenshots = vScreenshots;
				this.bIncludeScreenshot = bIncludeScreenshot;
			}
		}
	}
}
