/*
 * Builds PDF reports with PDFsharp. CreateCameraCoverageReport writes a coverage summary and then
 * the given images, two per page, to the path given to the constructor. WriteToPdf builds a title
 * page, a table split into landscape pages by row chunks and column groups, and image pages with
 * two label rows per image. It then inserts linked contents pages after the title page and adds a
 * page footer. The static pass-through helpers share a Dictionary from page to XGraphics, so a
 * later pass can draw on a page an earlier pass created; every page added must be registered there
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Drawing.BarCodes;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
// PDFsharp 6 names the XFont style enum XFontStyleEx.
using XFontStyle = PdfSharp.Drawing.XFontStyleEx;

namespace EPDF
{
    public class PDFWriter
	{
        /// <summary>
        /// Output path used only by CreateCameraCoverageReport; the static WriteToPdf takes its own
        /// path.
        /// </summary>
        private readonly string filepath;

        /// <summary>
        /// Runs once before the first use of the type and installs a resolver only when none is
        /// set, so a resolver the host installed first stays in place.
        /// </summary>
        static PDFWriter()
        {
            // PDFsharp draws text only with fonts a resolver finds.
            if (PdfSharp.Fonts.GlobalFontSettings.FontResolver == null)
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new SystemFontResolver();
        }

        public PDFWriter(string filepath)
        {
            this.filepath = filepath;
		}

		/// <summary>
		/// Returns false only for a null array. An empty array still saves a single summary page.
		/// Image pages follow the summary page, and an exception from loading or saving an image
		/// reaches the caller.
		/// </summary>
		public bool CreateCameraCoverageReport(long coveredPoints, long totalPoints, string[] imagePaths)
		{
			if (imagePaths == null)
			{
				return false; // No items to report
			}

			// Create new PDF document
			PdfDocument document = new PdfDocument();
			PdfPage page = document.AddPage();
			XGraphics gfx = XGraphics.FromPdfPage(page);

			// Each DrawCenteredText call gets the next index, which pushes its line three font
			// heights below the previous one.
			int textNumber = 0;

			// Draw header information
			DrawCenteredText($"Camera Coverage", page, gfx, 16, "Arial", textNumber++);
			DrawCenteredText($"Total points: {totalPoints}", page, gfx, 12, "Arial", textNumber++);
			DrawCenteredText($"Covered points: {coveredPoints}", page, gfx, 12, "Arial", textNumber++);
			// Double division, so a zero totalPoints gives Infinity, or NaN when coveredPoints is
			// also zero. Example: 750 of 1000 gives 75, shown as "75.00"; 5.5 would show as
			// "05.50".
			double coverage = (double)coveredPoints/ (double)totalPoints * 100;
			DrawCenteredText($"Coverage: {coverage.ToString("00.00")}%", page, gfx, 12, "Arial", textNumber++);
			
			// Add images to the document
			double imageWidth = XUnit.FromInch(8.5) - 20; 
			// Sizes come from letter dimensions, not from the page object: 612 − 20 = 592 wide and
			// (792 − 40) / 2 = 376 high. Two stacked images therefore fill 10–386 and 396–772.
			double imageHeight = ((XUnit)XUnit.FromInch(11) - 40) / 2;
			// Steps by two: index i goes on top and i + 1, when present, goes below it, so an odd
			// count leaves the last page half empty.
			for (int i = 0; i < imagePaths.Length; i += 2) // Adjust the increment based on how many images you want per page
			{
				// Add a new page
				page = document.AddPage();
				gfx = XGraphics.FromPdfPage(page);

				// Load and draw the image
				XImage image1 = XImage.FromFile(imagePaths[i]);
				gfx.DrawImage(image1, 10, 10, imageWidth, imageHeight); // Adjust coordinates as needed

				if (i + 1 < imagePaths.Length)
				{
					// Optionally, draw a second image on the same page
					XImage image2 = XImage.FromFile(imagePaths[i + 1]);
					gfx.DrawImage(image2, 10, 20 + imageHeight, imageWidth, imageHeight); // Adjust coordinates as needed
				}
			}
			// Save the document
			document.Save(filepath);

			return true;
		}

		/// <summary>
		/// Centres the text horizontally using its measured width. Vertically it starts half a text
		/// height below the page middle, then adds 3 × textNumber font heights, so index 0 sits
		/// just under the centre and index 2 sits six font heights lower.
		/// </summary>
		static void DrawCenteredText(string text, PdfPage page, XGraphics gfx, int fontSize, string fontName, int textNumber)
		{
			XFont font = new XFont(fontName, fontSize);
			XSize size = gfx.MeasureString(text, font);
			XBrush brush = XBrushes.Black;
			
			double centerX = page.Width / 2;
			double centerY = page.Height / 2;
			
			double x = centerX - (size.Width) / 2;
			double y = centerY - (size.Height)/ 2 + (size.Height) + (3 * textNumber) * font.GetHeight();
			gfx.DrawString(text, font, brush, x, y);
		}

		/// <summary>
		/// Compares the lower-cased extension with five fixed values. A null path gives a null
		/// extension and so returns false.
		/// </summary>
		public static bool IsImageFile(string filePath)
		{
			// Get the file extension
			string extension = Path.GetExtension(filePath)?.ToLower();

			// Check if the extension is one of the common image format extensions
			return extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".gif" || extension == ".tif";
		}

		private static bool IsVideoFile(string filePath)
		{
			// Get the file extension
			string extension = Path.GetExtension(filePath)?.ToLower();

			// Check if the extension is one of the common video format extensions
			return extension == ".mp4" || extension == ".avi" || extension == ".mkv" || extension == ".mov";
		}

		/// <summary>
		/// Fits the image to the page width minus 40 points and derives the height from the pixel
		/// aspect ratio, then centres it. Example: on a 612-wide page a 4000×3000 image becomes 572
		/// × 429.
		/// </summary>
		static PdfPage AddImagePage(PdfDocument document, string imagePath)
		{
			// Create a new page
			PdfPage page = document.AddPage();

			// Get an XGraphics object for drawing
			XGraphics gfx = XGraphics.FromPdfPage(page);

			// Load the image
			XImage image = XImage.FromFile(imagePath);

			// Calculate the size to fit the image on the page
			double imageWidth = page.Width - 40; // Subtracting some margin
			double imageHeight = imageWidth * image.PixelHeight / image.PixelWidth;

			// Calculate the position to center the image on the page
			double x = (page.Width - imageWidth) / 2;
			double y = (page.Height - imageHeight) / 2;

			// Draw the image on the page
			gfx.DrawImage(image, x, y, imageWidth, imageHeight);

			return page;
		}

		/// <summary>
		/// One image for the image pages: its path plus two rows of label cells drawn beneath it.
		/// The lists start empty rather than null.
		/// </summary>
		public class ImageForPDF
		{
			public string ImagePath { get; set; }
			public List<string> Line1 { get; set; }
			public List<string> Line2 { get; set; }

			public ImageForPDF(string imagePath)
			{
				ImagePath = imagePath;
				Line1 = new List<string>();
				Line2 = new List<string>();
			}
		}
		


		/// <summary>
		/// The order is fixed. The title page is first, then the table pages, then the image pages.
		/// Contents pages are then inserted at index 1, which shifts everything after the title,
		/// and footers run last. images must not be null. The table is changed in place, since its
		/// header row is removed during splitting.
		/// </summary>
		public static void WriteToPdf(string Heading, List<List<string>> table, List<ImageForPDF> images, bool insertImageIntoTable, int imageSize, string filePath)
        {
			PdfDocument document = new PdfDocument();
			PdfPage pdfPage = document.AddPage();
			XFont font = new XFont("Helvetica", 10);
			XGraphics gfx = XGraphics.FromPdfPage(pdfPage);

			// Both the footer loop and the contents pass look graphics up by page, so a page
			// missing from this map makes the lookup throw.
			Dictionary<PdfPage, XGraphics> documentPages = new Dictionary<PdfPage, XGraphics>();
			documentPages[pdfPage] = gfx;
			pdfPage.Orientation = PageOrientation.Portrait;

			int fontHeight = (int)gfx.MeasureString("A", font).Height;			
			int yPadding = 5;
			int xPadding = 10;
			int xBorder = xPadding * 2;
			int lineHeight = fontHeight + yPadding;

			// With pictures inside table cells, each row is sized to the picture height instead of
			// the text height.
			if(insertImageIntoTable)
            {
				lineHeight = imageSize + yPadding;
			}

			WriteTitle(Heading, pdfPage, gfx);

			WriteTable(documentPages, table, insertImageIntoTable, filePath, document, font, yPadding, xPadding, lineHeight, xBorder);

			// Without images, the document is saved with no contents pages and no page numbers.
			if(images.Count == 0)
            {
				document.Save(filePath);
				return;
			}

			// Counts the title page plus the table pages, for example 1 + 3 = 4. The contents pass
			// derives the image page numbers from this value.
			double totalPageCount = document.PageCount;
			// lineHeight is overwritten here with the plain font height, and WriteTableOfContents
			// then resets it through its out parameter.
			WriteImagesToExtraPages(documentPages, images, insertImageIntoTable, document, gfx, font, fontHeight, yPadding, xPadding, xBorder, ref lineHeight);

			WriteTableOfContents(documentPages, images, document, pdfPage, font, fontHeight, yPadding, xPadding, out lineHeight, totalPageCount);

			// Print page numbering
			for (int i = 0; i < document.Pages.Count; i++)
			{
				// Footerstyle
				font = new XFont("Arial", 10, XFontStyle.Regular);
				
				PdfPage page = document.Pages[i];
				XGraphics page_gfx = documentPages[page];
				// Puts a box 40 wide starting 80 points from the right edge at the bottom margin.
				// Example: on a page 842 wide it starts at x = 762.
				XRect footer = new XRect(page.Width - (xBorder * 4), page.Height - yPadding - fontHeight, xBorder * 2, font.Height);

				// Data
				page_gfx.DrawString(string.Format("Page {0}/{1}", (i + 1), document.PageCount), font, XBrushes.Black, footer, XStringFormats.Center);
			}

			document.Save(filePath);
		}
		/// <summary>
		/// Draws a 40-point heading centred horizontally, with its position set one text height
		/// above the vertical middle of the first page.
		/// </summary>
		private static void WriteTitle(string Heading, PdfPage pdfPage, XGraphics gfx)
		{
			XFont headerFont = new XFont("Helvetica", 40);
			var headerWidth = gfx.MeasureString(Heading, headerFont).Width;
			var headerHeigth = gfx.MeasureString(Heading, headerFont).Height;
			gfx.DrawString(Heading, headerFont ,XBrushes.Black, (pdfPage.Width / 2) - headerWidth/2, (pdfPage.Height /2) - headerHeigth /1);
		}

		/// <summary>
		/// Always adds one landscape page before splitting, and makes further pages only for the
		/// second and later split parts. Column widths come from the measured longest cell in each
		/// column.
		/// </summary>
		private static void WriteTable(
			Dictionary<PdfPage, XGraphics> documentPages, 
			List<List<string>> table, bool insertImageIntoTable, 
			string filePath, 
			PdfDocument document, 
			XFont font, 
			int yPadding, 
			int xPadding, 
			int lineHeight, 
			int xBorder)
		{
			PdfPage pdfPage = document.AddPage();
			pdfPage.Orientation = PageOrientation.Landscape;
			XGraphics gfx = XGraphics.FromPdfPage(pdfPage);
			documentPages[pdfPage] = gfx;

			string[] longestWords = GetLongestWordsPerColumn(table, insertImageIntoTable);
			int[] columnWidths = GetColumnWidths(gfx, font, longestWords);

			// The divisor counts the padding twice, because lineHeight already includes it.
			// Example: height 595 with lineHeight 17 gives 575 / 22 = 26 rows; two are held back,
			// so chunks hold 24 rows.
			var maxRowsPerPage = (int)((pdfPage.Height - 20) / (lineHeight + yPadding));
			// table.Count is passed with the header row still included, because the split removes
			// that row itself.
			List<Page> pagesData = SplitTableIntoPages(table, table.Count, maxRowsPerPage - 2, (int)(double)pdfPage.Width, columnWidths, xPadding, xBorder);


			for (int i = 0; i < pagesData.Count; i++)
			{
				var pageData = pagesData[i];
				// Links in cells are written relative to the folder of the output file.
				string relativePathBase = Path.GetDirectoryName(filePath);
				List<List<string>> data = pageData.Data;
				// Each split page gets the header cells of its own column group as its first row,
				// so every page repeats its headers.
				data.Insert(0, pageData.Headers);

				if (i > 0)
				{
					pdfPage = document.AddPage();
					pdfPage.Orientation = PageOrientation.Landscape;
					gfx = XGraphics.FromPdfPage(pdfPage);
					documentPages[pdfPage] = gfx;
				}
				CreateTable(pdfPage, data, gfx, relativePathBase, xPadding, yPadding, pageData.ColumnWidths, lineHeight, insertImageIntoTable, xBorder);
			}
		}

		/// <summary>
		/// The font argument is replaced by bold 10-point text. images must hold at least one
		/// entry, because the word scan reads the first list. This method also writes the plain
		/// font height back through lineHeight.
		/// </summary>
		private static void WriteImagesToExtraPages(Dictionary<PdfPage, XGraphics> pages, List<ImageForPDF> images, bool insertImageIntoTable, PdfDocument document, XGraphics gfx, XFont font, int fontHeight, int yPadding, int xPadding, int xBorder, ref int lineHeight)
		{
			font = new XFont("Helvetica", 10, XFontStyle.Bold);
			// Sorting by descending count puts the longest label row first.
			// GetLongestWordsPerColumn sizes its result from the first row, so cells beyond that
			// length would otherwise be ignored.
			string[] longestWordsPerColumnLine1 = GetLongestWordsPerColumn(images.Select(o => o.Line1).OrderByDescending(l => l.Count).ToList(), insertImageIntoTable);
			int[] columnWidthsForLine1 = GetColumnWidths(gfx, font, longestWordsPerColumnLine1);

			string[] longestWordsPerColumnLine2 = GetLongestWordsPerColumn(images.Select(o => o.Line2).OrderByDescending(l => l.Count).ToList(), insertImageIntoTable);
			int[] columnWidthsForLine2 = GetColumnWidths(gfx, font, longestWordsPerColumnLine2);

			// Merges the two width sets by taking the larger width at each index and keeping the
			// tail of the longer set. Example: [40,60] and [50,30,70] give [50,60,70].
			int[] columnWidths= columnWidthsForLine1.Zip(columnWidthsForLine2, (a, b) => Math.Max(a, b)).Concat(columnWidthsForLine1.Skip(columnWidthsForLine2.Length)).Concat(columnWidthsForLine2.Skip(columnWidthsForLine1.Length)).ToArray();		

			for (int i = 0; i < images.Count; i += 2)
			{
				PdfPage pdfPage = document.AddPage();
				gfx = XGraphics.FromPdfPage(pdfPage);
				pages[pdfPage] = gfx;

				lineHeight = fontHeight;
				// Image offset
				var image1Size = (pdfPage.Width - (xBorder * 2));
				// Used as the image height, not as an offset. Example: on a page 842 high with
				// lineHeight 12 and padding 5, this is (842 − 17 × 6) / 2 = 370.
				var image1OffsetY = ((pdfPage.Height - ((lineHeight + yPadding) * 6)) / 2.0);

				var imageName = Path.GetFileName(images[i].ImagePath);
				var imagePath = images[i].ImagePath;
				var xBorder1 = xBorder;
				var yBorder = lineHeight + yPadding;

				XImage image = XImage.FromFile(imagePath);
				// The image is stretched to the full width minus both borders at this height, so
				// its aspect ratio is not kept.
				gfx.DrawImage(image, xBorder1, yBorder, image1Size, image1OffsetY);

				var tableYOffset = yBorder + image1OffsetY + lineHeight;
				var tableXOffset = xBorder1;

				// Two bordered strips one row apart hold Line1 and Line2. Each strip starts two
				// paddings above the text position.
				gfx.DrawRectangle(new XPen(XColors.DarkGray, 0.5), new XRect(tableXOffset, tableYOffset - (yPadding * 2), image1Size, lineHeight + yPadding));
				gfx.DrawRectangle(new XPen(XColors.DarkGray, 0.5), new XRect(tableXOffset, tableYOffset - (yPadding * 2) + lineHeight + yPadding, image1Size, lineHeight + yPadding));
				for (int j = 0; j < images[i].Line1.Count; j++)
				{
					gfx.DrawString(images[i].Line1[j], font, XBrushes.Black, tableXOffset + xPadding, tableYOffset);
					// Advances by the shared column width plus padding, so labels line up in
					// columns across every image page.
					tableXOffset += columnWidths[j] + xPadding;
				}
				tableXOffset = xBorder1;
				for (int j = 0; j < images[i].Line2.Count; j++)
				{
					gfx.DrawString(images[i].Line2[j], font, XBrushes.Black, tableXOffset + xPadding, tableYOffset + lineHeight + yPadding);
					tableXOffset += columnWidths[j] + xPadding;
				}

				// The second slot on the page is filled only when an image follows, so an odd
				// count leaves the last page with one image.
				if (images.Count != i + 1)
				{
					XImage image2 = XImage.FromFile(images[i+1].ImagePath);

					var imageY2 = pdfPage.Height / 2;
					// The lower image starts one line below the page middle, and its labels are
					// placed two lines below that image.
					tableYOffset = imageY2 + image1OffsetY + lineHeight*2;

					gfx.DrawImage(image2, xBorder1, imageY2 + lineHeight, image1Size, image1OffsetY);
					tableXOffset = xBorder1;
					gfx.DrawRectangle(new XPen(XColors.DarkGray, 0.5), new XRect(tableXOffset, tableYOffset - (yPadding * 2), image1Size, lineHeight + yPadding));
					gfx.DrawRectangle(new XPen(XColors.DarkGray, 0.5), new XRect(tableXOffset, tableYOffset - (yPadding * 2) + lineHeight + yPadding, image1Size, lineHeight + yPadding));
					for (int j = 0; j < images[i + 1].Line1.Count; j++)
					{
						gfx.DrawString(images[i + 1].Line1[j], font, XBrushes.Black, tableXOffset + xPadding, tableYOffset);
						tableXOffset += columnWidths[j] + xPadding;
					}
					tableXOffset = xBorder1;
					for (int j = 0; j < images[i + 1].Line2.Count; j++)
					{
						gfx.DrawString(images[i + 1].Line2[j], font, XBrushes.Black, tableXOffset + xPadding, tableYOffset + lineHeight + yPadding);
						tableXOffset += columnWidths[j] + xPadding;
					}
				}
			}
		}

		/// <summary>
		/// Builds one entry for the table and one per image. It inserts enough contents pages after
		/// the title page and draws a line per entry that links to the target page. The number
		/// shown is shifted by the count of contents pages that were inserted.
		/// </summary>
		private static void WriteTableOfContents(Dictionary<PdfPage, XGraphics> pages, List<ImageForPDF> images, PdfDocument document, PdfPage pdfPage, XFont font, int fontHeight, int yPadding, int xPadding, out int lineHeight, double totalPageCount)
		{
			XFont font1 = new XFont("Helvetica", 40);


			// Prepare data for patching
			List<List<string>> data = new List<List<string>>();
			data.Add(new List<string>() { "1", "Table" }); // Add table 

			int imageNumber = 1;
			foreach (var image in images)
			{
				// Adding 0.5 per image makes two images share a page number. Example: with a start
				// of 4, images 1 and 2 get 4 and images 3 and 4 get 5.
				var pageNumber = (int)Math.Floor(totalPageCount);
				totalPageCount += 0.5;
				data.Add(new List<string>() { string.Format("{0}", pageNumber), string.Format("Image {0} - {1}", imageNumber, Path.GetFileName(image.ImagePath)) });
				imageNumber++;
			}

			lineHeight = fontHeight + yPadding;
			var pagesList = new List<KeyValuePair<PdfPage, XGraphics>>();
			// Index 1 places the first contents page right after the title page at index 0. Later
			// contents pages go at 2, 3 and so on.
			pdfPage = document.InsertPage(1);
			pdfPage.Orientation = PageOrientation.Portrait;
			XGraphics gfx = XGraphics.FromPdfPage(pdfPage);
			pages[pdfPage] = gfx;
			pagesList.Add(new KeyValuePair<PdfPage, XGraphics>(pdfPage, gfx));
			// Measured with the 10-point body font rather than the 40-point heading font. This
			// height drives the row limit and the offsets.
			var heightForMeasureing = gfx.MeasureString("Table Of Contents", font);
			var headerHeigth = heightForMeasureing.Height;

			// Offsets
			var maxRowsPerPage = (int)Math.Floor((pdfPage.Height - (yPadding * 2) - (headerHeigth * 2)) / lineHeight) - 10;
			var totalPagesforTextOfContents = (int)Math.Ceiling((double)data.Count / (double)maxRowsPerPage);
			// The box starts at the page middle and is as wide as the small measured text, so the
			// 40-point heading is centred on that narrow box.
			XRect rect = new XRect(pdfPage.Width / 2, yPadding * 2 + (headerHeigth * 2), heightForMeasureing.Width + xPadding, heightForMeasureing.Height + yPadding);
			pages[pdfPage].DrawString("Table Of Contents", font1, XBrushes.Black, rect, XStringFormats.Center);

			// Add new pages
			for (int i = 1; i < totalPagesforTextOfContents; i++)
			{
				PdfPage pdfPage2 = document.InsertPage(i + 1);
				pdfPage2.Orientation = PageOrientation.Portrait;
				var page2Gfx = XGraphics.FromPdfPage(pdfPage2);
				pages[pdfPage2] = page2Gfx;
				pagesList.Add(new KeyValuePair<PdfPage, XGraphics>(pdfPage2, page2Gfx));
			}

			// The first page starts eight measured heights down, and later pages add one padding
			// to that.
			var lineOffsetY = headerHeigth * 8;
			for (int i = 0; i < data.Count; i++)
			{
				var pageIndex = 0;
				var pageData = data[i];
				// Adds the number of contents pages plus one to the stored number. Example: with
				// one contents page, the table entry becomes 1 + 1 + 1 = 3 and an image stored as
				// 4 becomes 6.
				var pageNumber = int.Parse(pageData[0]) + pagesList.Count + 1;

				// Entries after the first have "Image " put in front of their stored text. The
				// table entry is shown exactly as stored.
				var linkTarget = "Image " + pageData[1];
				if (i == 0) { linkTarget = pageData[1]; }

				if (i < maxRowsPerPage)
				{
					pageIndex = 0;
				}
				else if (i >= maxRowsPerPage)
				{
					// Integer division picks the contents page. Example: with 37 rows per page,
					// entry 40 goes on page 1 and entry 74 on page 2.
					pageIndex = i / maxRowsPerPage;
					// The heading is drawn again on each later contents page only when its first
					// row arrives, and the line offset restarts near the top.
					if(i % maxRowsPerPage == 0)
					{
						pdfPage = pagesList[pageIndex].Key;
						rect = new XRect(pdfPage.Width / 2, yPadding * 2 + (headerHeigth * 2), heightForMeasureing.Width + xPadding, heightForMeasureing.Height + yPadding);
						pages[pdfPage].DrawString("Table Of Contents", font1, XBrushes.Black, rect, XStringFormats.Center);
						lineOffsetY = yPadding + (headerHeigth * 8);
					}
				}
				else
				{
					pageIndex = (int)Math.Floor((i - maxRowsPerPage)/ (double)(maxRowsPerPage - (headerHeigth / lineHeight)));
					if (i % (maxRowsPerPage - (int)Math.Floor((headerHeigth / lineHeight)))== 0)
					{
						pdfPage = pagesList[pageIndex].Key;
						rect = new XRect(pdfPage.Width / 2, yPadding * 2 + (headerHeigth * 2), heightForMeasureing.Width + xPadding, heightForMeasureing.Height + yPadding);
						pages[pdfPage].DrawString("Table Of Contents", font1, XBrushes.Black, rect, XStringFormats.Center);
						lineOffsetY = yPadding + (headerHeigth * 8);
					}
				}
				
				// Content overview
				XRect rect1 = new XRect(10, lineOffsetY, pdfPage.Width - xPadding * 2, lineHeight);
				pages[pdfPage].DrawString(linkTarget, font, XBrushes.Blue, rect1, XStringFormats.Center);

				// Content overview column pagenumber
				var pageNumberText = string.Format("{0:D3}", pageNumber);
				// Three-digit padding turns 6 into "006". The box sits 40 points from the right
				// edge and is sized to that text.
				pages[pdfPage].DrawString(pageNumberText, font, XBrushes.Black, new XRect(pdfPage.Width - (xPadding * 2 * 2), lineOffsetY, pages[pdfPage].MeasureString(pageNumberText, font).Width, lineHeight), XStringFormats.Center);

				// Add Link
				AddDocumentLink(pdfPage, rect1, pageNumber);

				// Move the line down
				lineOffsetY += lineHeight;
			}
		}

		/// <summary>
		/// Turns a top-down XGraphics rectangle into PDF bottom-up coordinates. Example: on a page
		/// 842 high, a rect with top 100 and height 17 gets y = 842 − 100 − 17 = 725.
		/// </summary>
		public static void AddDocumentLink(PdfPage page, XRect rect, int destination)
		{
			page.AddDocumentLink(new PdfRectangle(new XRect(rect.X, page.Height - rect.Top - rect.Height, rect.Width, rect.Height)), destination);
		}

		private static int[] GetColumnWidths(XGraphics gfx, XFont font, string[] columnslongestWords)
        {
			// Gives one width per entry, truncated to whole points.
			return columnslongestWords.Select(o =>	(int)gfx.MeasureString(o, font).Width).ToArray();		
        }

		/// <summary>
		/// Requires at least one row, and the first row sets the column count. Cells past that
		/// count are skipped. Null cells count as empty. Paths to existing files are measured by
		/// file name, or as the word "[image]" when pictures go into cells, except for .mp4 names.
		/// The &gt;= test lets a later cell of equal length win.
		/// </summary>
		private static string[] GetLongestWordsPerColumn(List<List<string>> p, bool insertImageIntoTable)
		{
			List<List<string>> table = p;
			string[] columnslongestWords = new string[table[0].Count];

			for (int i = 0; i < table.Count; i++)
			{
				List<string> row = table[i];

				for (int j = 0; j < row.Count; j++)
				{
					var column = row[j] ?? "";

					var value = column.Length;
					if (File.Exists(column))
					{
						string fileName = Path.GetFileName(column);
						if (fileName.EndsWith(".mp4"))
						{
							value = fileName.Length;
							column = fileName;
						}
						else
						{
							column = insertImageIntoTable ? "[image]" : fileName;
							value = column.Length;
						}
					}
					if (j >= 0 && j < columnslongestWords.Length)
					{
						if (value >= (columnslongestWords[j]?.Length ?? 0))
						{
							columnslongestWords[j] = column;
						}
					}
				}
			}
			return columnslongestWords;
		}

		/// <summary>
		/// Rows start 20 points down and step by lineHight plus padding. Each row must have no more
		/// cells than columnWidths has entries. An empty row draws nothing but still uses its
		/// height.
		/// </summary>
		private static void CreateTable(PdfPage pdfPage, List<List<string>> page, XGraphics gfx, string relativePathBase, int xPadding, int yPadding, List<int> columnWidths, int lineHight, bool insertImageIntoTable, int xBorder)
		{
			var yOffset = (yPadding * 4); 
			for (int i = 0; i < page.Count; i++)
			{
				List<string> list = page[i];

				var xOffset = xBorder;
				for (int j = 0; j < list.Count; j++)
				{
					string column = list[j];
					XFont font = new XFont("Helvetica", 10);
					XRect rect = new XRect(xOffset, yOffset, columnWidths[j], lineHight);
					// Only the first row, the headers inserted by WriteTable, gets the light grey
					// fill. Every cell gets a border grown by half a padding on each side.
					if (i == 0)
					{
						XBrush backgroundBrush = new XSolidBrush(XColor.FromKnownColor(XKnownColor.LightGray));
						gfx.DrawRectangle(backgroundBrush, new XRect(xOffset - (xPadding * 0.5), yOffset - (yPadding * 0.5), columnWidths[j] + xPadding, lineHight + yPadding));
					}
					gfx.DrawRectangle(new XPen(XColors.DarkGray, 0.5), new XRect(xOffset - (xPadding * 0.5), yOffset - (yPadding * 0.5), columnWidths[j] + xPadding, lineHight + yPadding));
					if (File.Exists(column) && IsImageFile(column))
					{
						if (insertImageIntoTable)
						{
							XImage image = XImage.FromFile(column);
							// The picture is stretched to the cell rectangle, and a web link over
							// the same area points to the file.
							gfx.DrawImage(image, rect);

							// Adding a link to the image
							string url = GetUrl(relativePathBase, column);
							// The link rectangle is flipped to PDF coordinates the same way
							// AddDocumentLink does it.
							pdfPage.AddWebLink(new PdfRectangle(new XRect(xOffset, pdfPage.Height - rect.Top - rect.Height, columnWidths[j], lineHight)), url);
						}
						else
						{
							var fileName = Path.GetFileName(column);
							gfx.DrawString(fileName, font, XBrushes.Blue, rect, XStringFormats.Center);

							// Adding a link
							string url = GetUrl(relativePathBase, column);
							PdfRectangle linkRect = new PdfRectangle(new XRect(xOffset, pdfPage.Height - rect.Top - rect.Height, columnWidths[j], rect.Height));
							pdfPage.AddWebLink(linkRect, url);
						}
					}
					else if (File.Exists(column) && IsVideoFile(column))
					{
						var fileName = Path.GetFileName(column);
						gfx.DrawString(fileName, font, XBrushes.Blue, rect, XStringFormats.Center);

						// Adding a link
						string url = GetUrl(relativePathBase, column);
						PdfRectangle linkRect = new PdfRectangle(new XRect(xOffset, pdfPage.Height - rect.Top - rect.Height, columnWidths[j], rect.Height));
						pdfPage.AddWebLink(linkRect, url);
					}
					else
					{
						gfx.DrawString(column, font, XBrushes.Black, rect, XStringFormats.Center);
					}
					xOffset += columnWidths[j] + xPadding;
				}

				yOffset += lineHight + yPadding;
			}
		}

		/// <summary>
		/// Removes each occurrence of the base folder from the path and prefixes "./". The
		/// remainder keeps its leading separator. A null or empty base leaves the path as it is.
		/// </summary>
		private static string GetUrl(string relativePathBase, string item)
		{
			var relative = string.IsNullOrEmpty(relativePathBase) ? item : item.Replace(relativePathBase, "");
			var url = "./" + relative;
			return url;
		}

		/// <summary>
		/// Removes the header row from the caller's table. It makes ceil(rowCount / chunkSize)
		/// chunks, each holding one Page per column group, and returns them chunk by chunk.
		/// Example: 50 data rows (rowCount 51), chunkSize 24 and two column groups give 3 × 2 = 6
		/// pages; rows 48–49 land in the third chunk.
		/// </summary>
		private static List<Page> SplitTableIntoPages(List<List<string>> table, int rowCount, int chunkSize, int pageWidth, int[] columnWidths, int xPadding, int xBorder)
		{
			List<List<Page>> pages = new List<List<Page>>();

			// Calculate page count
			var pageCount = CalculatePageCount(columnWidths, pageWidth, xPadding, xBorder);
			var columnIndexesPerPage = CalculatePageIndex(columnWidths, pageWidth, xPadding, xBorder);

			var headers = table[0];
			table.RemoveAt(0);

			var amountofChunksToSplit = Math.Ceiling((double)rowCount / (double)chunkSize);
			for (int i = 0; i < amountofChunksToSplit; i++)
			{
				// Create pages for the chunk
				List<Page> chunkedPages = new List<Page>();
				for (int j = 0; j < pageCount; j++)
				{
					var currentPageIndex = j + 1;

					// Find indexes that exist within current page
					var columnIndexInPage = columnIndexesPerPage.Where(oo => oo.Value == currentPageIndex).Select(p => p.Key).ToList();
					Page page = new Page(chunkSize);

					foreach (var index in columnIndexInPage)
					{
						page.ColumnWidths.Add(columnWidths[index]);
						page.Headers.Add(headers[index]);
					}
					chunkedPages.Add(page);
				}
				pages.Add(chunkedPages);
			}

			// Distribute data into split pages
			for (int i = 0; i < rowCount-1; i++)
			{
				int page = CalculatePageNumber(i, chunkSize);
				for (int j = 0; j < table[i].Count; j++)
				{
					var data = table[i][j];
					var pageindex = columnIndexesPerPage[j] -1;

					var rowOnPage = i % chunkSize;
					// Page pre-creates chunkSize empty rows, so indexing by i % chunkSize works.
					// Rows that stay unfilled remain empty lists.
					pages[page][pageindex].Data[rowOnPage].Add(data);
				}
			}
			return pages.SelectMany(o => o).ToList();
		}

		/// <summary>
		/// Floor division, for example row 30 with 24 rows per page goes to page 1.
		/// </summary>
		private static int CalculatePageNumber(int rowNumber, int rowsPerPage)
		{
			return (int)Math.Floor((double)rowNumber / (double)rowsPerPage);
		}

		/// <summary>
		/// Groups columns greedily into a space of pageWidth − 2 × xBorder, each column using its
		/// width plus padding. Example: 802 space with widths 300,300,300 and padding 10 gives 310,
		/// 620, then 930 overflows, so there are 2 groups. It applies the same rule as
		/// CalculatePageIndex, so the count equals the highest group number.
		/// </summary>
		private static int CalculatePageCount(int[] columnWidths, int pageWidth, int xPadding, int xBorder)
		{
			int pageCount = 0;
			int currentPageWidth = 0;
			foreach (var columnWidth in columnWidths)
			{
				if (currentPageWidth + columnWidth + xPadding > pageWidth - xBorder * 2)
				{
					pageCount++;
					currentPageWidth = 0;
				}
				currentPageWidth += columnWidth + xPadding;
			}
			if (currentPageWidth > 0)
			{
				pageCount++;
			}
			return pageCount;
		}

		/// <summary>
		/// Maps each column index to its 1-based group number using the greedy rule in
		/// CalculatePageCount.
		/// </summary>
		private static Dictionary<int, int> CalculatePageIndex(int[] columnWidths, int pageWidth, int xPadding, int xBorder)
		{
			Dictionary<int, int> columnNumbers = new Dictionary<int, int>();
			int pageCount = 1; // Start with one page
			int currentPageWidth = 0;

			for (int i = 0; i < columnWidths.Length; i++)
			{
				int columnWidth = columnWidths[i];
				if (currentPageWidth + columnWidth + xPadding > pageWidth - xBorder * 2)
				{
					pageCount++;
					currentPageWidth = 0;
				}
				columnNumbers[i] = pageCount;
				currentPageWidth += columnWidth + xPadding;
			}

			return columnNumbers;
		}
		/// <summary>
		/// Consecutive slices with a shorter last slice, for example 5 items in size 2 give 2, 2,
		/// 1. chunkSize must be positive for the loop to advance.
		/// </summary>
		public static List<List<T>> SplitList<T>(List<T> list, int chunkSize)
		{
			List<List<T>> chunkedList = new List<List<T>>();
			for (int i = 0; i < list.Count; i += chunkSize)
			{
				chunkedList.Add(list.GetRange(i, Math.Min(chunkSize, list.Count - i)));
			}
			return chunkedList;
		}

		/// <summary>
		/// Lists files in the folder of sFile whose names start with its file name, and parses only
		/// the one that equals sFile into a fresh table.
		/// </summary>
		public void WriteFilesToPDF(string sFile, StreamReader headerStream, string m_sColumnSeparator)
        {
			var output = Path.GetDirectoryName(sFile) + "\\" + Path.GetFileNameWithoutExtension(sFile) + ".pdf";


            string[] allFiles = Directory.GetFiles(Path.GetDirectoryName(sFile), Path.GetFileName(sFile) + "*").Reverse().ToArray();
			List<List<string>> table = new List<List<string>>();
			foreach (var file in allFiles)
			{
				if (file == sFile)
				{
					PrepareTableFromFiles(table, headerStream, m_sColumnSeparator, file);
				}
			}
		}

		/// <summary>
		/// Splits each line on the first character of the separator. The first line sets the column
		/// count, so a later line with more cells throws, and an empty file throws on lines[0].
		/// Rows are kept raw, while the returned lengths count existing image and video paths by
		/// file name.
		/// </summary>
		private static int[] PrepareTableFromFiles(List<List<string>> table, StreamReader headerStream, string m_sColumnSeparator, string f)
		{
			var lines = File.ReadAllLines(f);
			int[] maxLengthOfValueInIndexes = new int[lines[0].Split(m_sColumnSeparator.FirstOrDefault()).Length];
			foreach (var line in lines)
			{
				var row = line.Split(m_sColumnSeparator.FirstOrDefault()).ToList();

				// Get lengest item in index
				foreach (var (value, index) in row.Select((value, index) => (value, index)))
				{
					string listValue = value;
					if (File.Exists(listValue))
					{
						if (IsImageFile(listValue))
						{
							listValue = Path.GetFileName(listValue);
						}
						if (IsVideoFile(listValue))
						{
							listValue = Path.GetFileName(listValue);
						}
					}

					if (maxLengthOfValueInIndexes[index] < listValue.Length)
					{
						maxLengthOfValueInIndexes[index] = listValue.Length;

					}
				}

				table.Add(row);
			}

			return maxLengthOfValueInIndexes;
		}

		/// <summary>
		/// Breaks each row into segments whose summed widths stay within width, giving one result
		/// entry per row. Example: widths [300,300,300] with width 650 give segments [c0,c1] and
		/// [c2].
		/// </summary>
		public static List<List<List<string>>> SplitColumns(List<List<string>> p, int[] columnWidths, double width)
		{
			List<List<List<string>>> result = new List<List<List<string>>>();
			List<List<string>> currentPage = new List<List<string>>();
			foreach (List<string> row in p)
			{
				List<string> currentWidthRow = new List<string>();
				double currentWidth = 0;

				for (int i = 0; i < row.Count; i++)
				{
					if (currentWidth + columnWidths[i] <= width)
					{
						currentWidthRow.Add(row[i]);
						currentWidth += columnWidths[i];
					}
					else
					{
						currentPage.Add(currentWidthRow);
						currentWidthRow = new List<string> { row[i] };
						currentWidth = columnWidths[i];
					}
				}

				currentPage.Add(currentWidthRow);
				result.Add(currentPage);
				currentPage = new List<List<string>>();

			}
			if (currentPage.Count > 0)
			{
				result.Add(currentPage);
			}

			return result;
		}


		/// <summary>
		/// One split part of the table: the widths and headers of a column group plus a fixed
		/// number of row slots that SplitTableIntoPages fills by index.
		/// </summary>
		private class Page
        {
			public readonly List<int> ColumnWidths = new List<int>();
			public readonly List<List<string>> Data = new List<List<string>>();
			public List<string> Headers = new List<string>();
			public List<ImageForPDF> images = new List<ImageForPDF>();
			public Page(int linesPerPage)
            {
				for (int i = 0; i < linesPerPage; i++)
				{
					Data.Add(new List<string>());
				}
			}
		}

	}
}
