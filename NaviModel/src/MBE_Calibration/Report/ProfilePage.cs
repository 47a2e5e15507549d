/*
 * Builds the profiles chapter of a PDF report from named bitmaps. AddPage writes the chapter
 * heading and table-of-contents entries, then hands each list to InsertProfiles. InsertProfiles
 * stacks the images downward from a start height and starts a new A4 page whenever the next image
 * would not fit. Because page is passed by ref, the caller ends up holding the last page written
 * to. The screenshot chapter reuses InsertProfiles.
 */
using System.Collections.Generic;
using Alvetro.Utils;
using System.Drawing;


namespace NaviModel.MBE_Calibration.Report
{
	public class ProfilePage
	{
		static public void AddPage(PdfFile report, ProfilePageSettings settings, ref int chapterCount)
		{
			// Nothing is written and chapterCount is not advanced unless at least one kind is
			// enabled and at least one list has entries; an enabled but empty list gets no
			// section.
			if (settings.bIncludeCrossProfiles || settings.bIncludeLongProfiles)
				if (settings.vCrossProfiles.Count > 0 || settings.vLongProfiles.Count > 0)
				{
					// Sub-chapter numbers are handed out in order, so long profiles are numbered
					// 4.1 when cross profiles are skipped and 4.2 otherwise.
					int chapterNum = 1;
					PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);
					page.setFont(report.getSimpleFont("Helvetica"), 20);
					page.setColor(0, 91.0 / 255, 130.0 / 255);
					report.getTableOfContent().addChild("4 Profiles", page);
					page.writeString(93, page.Height - 150, "4 Profiles");

					double vPos = page.Height - 190;

					if (settings.bIncludeCrossProfiles && settings.vCrossProfiles.Count > 0)
					{
						page.setFont(report.getSimpleFont("Helvetica"), 16);
						page.writeString(93, vPos, string.Format("4.{0} Cross Profiles", chapterNum));
						report.getTableOfContent().getChild("4 Profiles").addChild(string.Format("4.{0} Cross Profiles", chapterNum), page);

						++chapterNum;
						ProfilePage.InsertProfiles(page.Height - 220, report, ref page, 93, settings.vCrossProfiles);
					}
					// After cross profiles, long profiles start on a fresh page, and vPos is reset
					// to that page's top text line.
					if (settings.bIncludeCrossProfiles && settings.vCrossProfiles.Count > 0 && settings.bIncludeLongProfiles)
					{
						page = report.addPage(PdfFile.pageSize.A4);
						vPos = page.Height - 150;
					}
					if (settings.bIncludeLongProfiles && settings.vLongProfiles.Count > 0)
					{
						page.setFont(report.getSimpleFont("Helvetica"), 16);
						page.setColor(0, 91.0 / 255, 130.0 / 255);

						page.writeString(93, vPos, string.Format("4.{0} Long Profiles", chapterNum), false, 100);
						report.getTableOfContent().getChild("4 Profiles").addChild(string.Format("4.{0} Long Profiles", chapterNum), page);
						vPos -= 30;
						ProfilePage.InsertProfiles(vPos, report, ref page, 93, settings.vLongProfiles);
					}

					chapterCount++;
				}
		}
		public class ProfilePageSettings
		{
			public bool bIncludeCrossProfiles, bIncludeLongProfiles;
			public List<KeyValuePair<string, Bitmap>> vCrossProfiles, vLongProfiles;
			public ProfilePageSettings(List<KeyValuePair<string, Bitmap>> vCrossProfiles, List<KeyValuePair<string, Bitmap>> vLongProfiles, bool bIncludeCrossProfiles, bool bIncludeLongProfiles)
			{
				this.vCrossProfiles = vCrossProfiles;
				this.vLongProfiles = vLongProfiles;
				this.bIncludeCrossProfiles = bIncludeCrossProfiles;
				this.bIncludeLongProfiles = bIncludeLongProfiles;
			}
		}

		/// <summary>
		/// Returns the y position just below the last caption, so a caller can keep placing content
		/// on the page now held in page.
		/// </summary>
		static public double InsertProfiles(double dStartPos, Alvetro.Utils.PdfFile report, ref Alvetro.Utils.PdfFile.PdfPage page, int leftAlign, IEnumerable<KeyValuePair<string, Bitmap>> vImages, bool includeName = true)
		{
			double vPos = dStartPos;
			foreach (var pair in vImages)
			{
				Alvetro.Utils.PdfFile.PdfImage image = report.addImage(pair.Value);

				double aspectRatio = image.width / (double)image.height;

				// Images wider than the page minus both margins are scaled down keeping their
				// aspect ratio. For example, with 400 available, an 800x300 image becomes 400x150.
				// Narrower images keep their own size.
				double avilWidth = page.Width - 2 * leftAlign;
				Size imgSize = image.size;
				if (imgSize.Width > avilWidth)
					imgSize = new Size((int)avilWidth, (int)(avilWidth / aspectRatio));//Use wanted width, and calculate height based on aspect ratio.

				// The extra 90 covers the caption and a bottom margin. When the image does not fit
				// above that, it moves to the top line of a new page.
				if (vPos < imgSize.Height + 90)
				{
					page = report.addPage(PdfFile.pageSize.A4);
					vPos = page.Height - 150;
				}

				// PDF y grows upward, so the image's top edge sits at vPos and its bottom edge at
				// vPos minus its height.
				page.drawImage(leftAlign, vPos - imgSize.Height, imgSize.Width, imgSize.Height, image);
				vPos -= (imgSize.Height + 10);
				if (includeName)
				{
					page.setColor(0, 0, 0);
					page.setFont(report.getSimpleFont("Helvetica"), 10);
					page.writeString(leftAlign, vPos, pair.Key);
				}
				// The 10-unit step is taken even when no caption is written, so spacing is the
				// same either way.
				vPos -= 10;
			}
			return vPos;
		}
	}
}
