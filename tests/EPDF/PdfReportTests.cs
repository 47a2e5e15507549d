/*
 * Checks the EPDF PDFWriter by writing real PDF files into a per-instance temporary directory and
 * counting their pages with PdfSharp. Small JPEG images are generated on demand for the camera
 * coverage report and the event table report. xUnit makes a new class instance per test, so each
 * test gets its own directory, which the constructor creates and Dispose deletes recursively.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using EPDF;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests.EPDF
{
    public class PdfReportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "epdf_" + Guid.NewGuid().ToString("N"));

        public PdfReportTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        private string Image(string name)
        {
            // Writes an 8 by 6 bitmap with one red pixel as a JPEG under the test directory and
            // returns its path, so every image a report refers to exists on disk.
            var path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(8, 6))
            {
                bmp.SetPixel(1, 1, Color.Red);
                bmp.Save(path, ImageFormat.Jpeg);
            }
            return path;
        }

        private static int PageCount(string path)
        {
            // Import mode is enough to read PageCount, and the using block closes the file before
            // Dispose removes the directory.
            using (var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import)) return doc.PageCount;
        }

        [Fact]
        public void CameraCoverageReport_HasHeaderPageAndTwoImagesPerPage()
        {
            var pdf = Path.Combine(dir, "coverage.pdf");
            var writer = new PDFWriter(pdf);

            // Three images give three pages: one header page, then two pages holding two images
            // and one image.
            Assert.True(writer.CreateCameraCoverageReport(750, 1000, new[] { Image("a.jpg"), Image("b.jpg"), Image("c.jpg") }));
            Assert.Equal(3, PageCount(pdf));

            // A null image list makes the report return false and leaves no file behind.
            Assert.False(new PDFWriter(Path.Combine(dir, "none.pdf")).CreateCameraCoverageReport(1, 2, null));
            Assert.False(File.Exists(Path.Combine(dir, "none.pdf")));
        }

        [Fact]
        public void EventTable_WithImagesGetsImagePagesAndContents()
        {
            var pdf = Path.Combine(dir, "events.pdf");
            var table = new List<List<string>>
            {
                new List<string> { "Time", "Event", "Image" },
                new List<string> { "10:00", "Anode", Image("e1.jpg") },
                new List<string> { "10:05", "Debris", Image("e2.jpg") },
            };
            // The image entries point at the same files named in the table's third column, and
            // each gets one Line1 entry.
            var images = new List<PDFWriter.ImageForPDF> { new PDFWriter.ImageForPDF(table[1][2]), new PDFWriter.ImageForPDF(table[2][2]) };
            images[0].Line1.Add("Anode");
            images[1].Line1.Add("Debris");

            PDFWriter.WriteToPdf("Events", table, images, false, 0, pdf);

            // Title page, one table page, one page for the two images, one contents page.
            Assert.Equal(4, PageCount(pdf));
        }

        [Fact]
        public void EventTable_WithoutImagesIsTitleAndTable()
        {
            var pdf = Path.Combine(dir, "plain.pdf");
            var table = new List<List<string>> { new List<string> { "Time", "Event" }, new List<string> { "10:00", "Anode" } };

            PDFWriter.WriteToPdf("Events", table, new List<PDFWriter.ImageForPDF>(), false, 0, pdf);

            // With an empty image list, only the title page and a single table page are written.
            Assert.Equal(2, PageCount(pdf));
        }

        [Fact]
        public void IsImageFile_KnowsImageExtensionsInAnyCase()
        {
            // Extension matching ignores case, a video extension is rejected, and null returns
            // false rather than throwing.
            Assert.True(PDFWriter.IsImageFile(@"c:\survey\IMG_01.JPG"));
            Assert.False(PDFWriter.IsImageFile("clip.mp4"));
            Assert.False(PDFWriter.IsImageFile(null));
        }
    }
}
