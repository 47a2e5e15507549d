/*
 * Writes the project info chapter as a single A4 page. The page holds a heading and
 * table-of-contents entry, an optional centred picture, and then label/value rows for the project
 * fields and the date. Each label call returns the y of its line, so the value can be written
 * beside it at x 170. The page is returned in a one-item list.
 */
using System;
using System.Collections.Generic;
using Alvetro.Utils;
using System.Drawing;
using System.Globalization;
using SelroNor;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.Model;

namespace NaviModel.MBE_Calibration.Report
{
	public class ProjectInfoPage
	{
		public static List<PdfFile.PdfPage> AddPage(PdfFile report, ProjectInfoPageSettings settings)
		{
			PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);

			PdfFile.pageSize pageSize = PdfFile.pageSize.A4;

			report.getTableOfContent().addChild("1 Project Info", page);
			page.setFont(report.getSimpleFont("Helvetica"), 20);
			page.setColor(0, 91.0 / 255, 130.0 / 255);
			page.writeString(93, page.Height - 150, "1 Project Info");
			page.setColor(0, 0, 0);
			page.setFont(report.getSimpleFont("Helvetica"), 10);

			// Without an image, 300 units are still reserved, so the text block starts as low as
			// it would below a 300-high picture.
			double realHeight = 300;
			if (settings.Image != null)
			{
				Alvetro.Utils.PdfFile.PdfImage image = report.addImage(settings.Image);

				double aspectRatio = image.width / (double)image.height;

				// The width is capped at the page width minus 60 and never enlarged, and the
				// height follows the aspect ratio. For example, a 400x200 image stays 400 wide and
				// 200 high.
				double inWidth = Math.Min(PdfFile.pageSize.A4.x - 60, image.width);//Use max wanted width, or image width, whichever is smallest

				realHeight = inWidth / aspectRatio;

				// The image is centred horizontally, with its top edge 170 below the page top.
				page.drawImage(pageSize.x / 2 - inWidth / 2, PdfFile.pageSize.A4.y - realHeight - 170, inWidth, realHeight, image);
			}

			// Text begins 30 below the image's bottom edge, or 30 below the reserved 300 when
			// there is no image.
			page.setVerticalPos(page.Height - realHeight - 170 - 30);

			page.SetLineHeight(12);

			double nextPos = page.writeString(93, "Project Name:");
			page.writeString(170, nextPos, settings.ProjectName);

			nextPos = page.writeString(93, "Project ID:");
			page.writeString(170, nextPos, settings.ProjectID);

			nextPos = page.writeString(93, "Client:");
			page.writeString(170, nextPos, settings.Client);

			nextPos = page.writeString(93, "Company:");
			page.writeString(170, nextPos, settings.Company);

			nextPos = page.writeString(93, "Area:");
			page.writeString(170, nextPos, settings.Area);

			// During a test robot run, a fixed placeholder replaces today's date, so the page
			// contents do not depend on the day the report is made.
			if (TestRobotForm.playing)
			{
				nextPos = page.writeString(93, "Date:");
				page.writeString(170, nextPos, "[TESTROBOT-DATE");
			}
			else
			{
				nextPos = page.writeString(93, "Date:");
				page.writeString(170, nextPos, DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			}

			nextPos = page.writeString(93, "Comments:");
			page.writeString(170, nextPos, settings.Comments);

			return new List<PdfFile.PdfPage>() { page };
		}

		public class ProjectInfoPageSettings
		{
			public Bitmap Image;
			public string ProjectName, ProjectID, Client, Company, Area, Comments;
			public ProjectInfoPageSettings(Bitmap image, string projectName, string projectId, string client, string company, string area, string comments)
			{
				this.Image = image;
				this.ProjectName = projectName;
				this.ProjectID = projectId;
				this.Client = client;
				this.Company = company;
				this.Area = area;
				this.Comments = comments;
			}
		}
	}
}
