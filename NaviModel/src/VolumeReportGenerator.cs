/*
 * Builds a PDF volume calculation report that compares a comparison surface (ss1) against a
 * reference surface (ss0) inside a boundary polygon. GenerateReport creates the file, retrying
 * while the user asks to. It then adds a general results page and, depending on the options, a
 * standard page and an enhanced page, and finally stamps page numbers and closes the file.
 * Progress goes to the caller's callback at fixed fractions. Text is laid out through each page's
 * vertical cursor, and two-column pages reset that cursor so both columns start at the same
 * height. The standard page's surface images come from GetScreenDump, which passes its pixels
 * through ReframeImageData and DrawPolylinesOnImageData.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel
{
    public static class VolumeReportGenerator
    {
        /// <summary>
        /// cb receives a fraction from 0 to 1 and a label. Each section method reports its own
        /// fraction, and the final call reports 1. The do/while loop repeats file creation for as
        /// long as the user answers Retry to the error box.
        /// </summary>
        public static void GenerateReport(VolumeReportInfo vrInfo, progressCallback cb)
        {
            cb(0, "Report");
            DebugLogData("0% Creating report");
            PdfFile report = null;
            bool tryAgain;
            do
            {
                tryAgain = false;
                try
                {
                    // Appends ".pdf" only when the name does not already end with it, ignoring
                    // case. So "vol.PDF" is kept and "vol" becomes "vol.pdf". The new name is
                    // written back into the options, so callers see the path that was actually
                    // used.
                    if (!vrInfo.options.sFilename.ToLower().EndsWith(".pdf"))
                    {
                        vrInfo.options.sFilename = vrInfo.options.sFilename + ".pdf";
                    }

                    FileInfo fileInfo = new FileInfo(vrInfo.options.sFilename);
                    // Creates any missing parent folder, so that opening the FileStream below does
                    // not fail for a new path.
                    if (!fileInfo.Directory.Exists) fileInfo.Directory.Create();

                    DateTime dateTimeToUse = DateTime.Now;
                    // While TestRobotForm.playing is set, a fixed timestamp replaces the current
                    // time, so repeated runs write the same document time.
                    if (TestRobotForm.playing)
                        dateTimeToUse = new DateTime(2011, 10, 1);
                    report = new PdfFile(new FileStream(vrInfo.options.sFilename, FileMode.Create), dateTimeToUse);

                    // When the VolumeCalculation feature check fails, the file gets a security
                    // section that disallows the annotation-modify permission.
                    if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.VolumeCalculation))
                        report.addSecurity().secureDisallow(PdfFile.PdfEncrypt.CodeFlags.FLAG_MODIFY_ANNOTS);
                }
                catch (Exception err) 
                {
                    // Retry sets tryAgain and the loop runs again; Cancel leaves it false and the
                    // loop ends. Any PdfFile created in this attempt is closed to release its
                    // stream, followed by a half-second pause.
                    if (EMessageBox.Show(err.Message, "Error Creating Report", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry)
                        tryAgain = true;
                    if (report != null) report.Close();
                    System.Threading.Thread.Sleep(500);
                }
            }
            while(tryAgain);

            // report is null here only when the PdfFile constructor never succeeded, and then no
            // pages are written.
            if (report != null)
            {
                DebugLogData("GeneralPage starting");
                GeneralPage(report, vrInfo, cb);
                
                // Iterate data is fetched once per surface for the boundary and shared by the
                // standard and enhanced pages.
                IterateData itd0 = vrInfo.ss0.GetIterateData(vrInfo.Boundary);
                IterateData itd1 = vrInfo.ss1.GetIterateData(vrInfo.Boundary);

                if (vrInfo.options.bStandardReport)
                {
                    DebugLogData("StandardPage starting");
                    StandardPage(report, vrInfo, cb, itd0, itd1);
                }
                if (vrInfo.options.bEnhancedReport)
                {
                    DebugLogData("EnhancedPage starting");
                    EnhancedPage(report, vrInfo, itd0, itd1, cb);
                }

                // Numbering runs after all pages exist, so pages.Count is the final total. With
                // general, standard and enhanced pages present, the second page reads "Page 2 of
                // 3", right-aligned 20 units from the right edge at height 10.
                DebugLogData("Writing page number");
                var pages = report.Pages;
                var pageNumber = 1;
                foreach (PdfFile.PdfPage page in pages)
                {
                    page.setFont(report.getSimpleFont("Helvetica"), 12);
                    DebugLogData($"Page {pageNumber}");
                    page.writeStringRightAlign(page.Width - 20, 10, $"Page {pageNumber} of {pages.Count}");
                    pageNumber++;
                }

                DebugLogData("Closing report");
                report.Close();

                DebugLogData("Done");
                cb(1, "Volume report done");
            }
        }

        /// <summary>
        /// Writes to the global log only in the test version; otherwise it does nothing.
        /// </summary>
        static void DebugLogData(string str)
        {
            if (DataModel.IsTestVersion())
            {
                GlobalSingleton.LogMessage(str);
            }
        }

        /// <summary>
        /// Fits an image into a box while keeping its aspect ratio, returning the result through
        /// the two ref parameters. It first scales the image to the full maximum height, then
        /// shrinks both sides if the width is too large. Example: an 800x400 image with a 300x200
        /// box gives width 400 at height 200. That exceeds 300, so the scale is 0.75 and the result
        /// is 300x150.
        /// </summary>
        static void GetImageSize(int imgWidth, int imgHeight, ref int nMaxWidth, ref int nMaxHeight)
        {
            int nHeight = nMaxHeight;
            int nWidth = (int)(((double)nHeight / (double)imgHeight) * imgWidth);
            if (nWidth > nMaxWidth)
            {
                double scale = (double)nMaxWidth / (double)nWidth;
                nWidth = (int)(nWidth * scale);
                nHeight = (int)(nHeight * scale);
            }
            nMaxWidth = nWidth;
            nMaxHeight = nHeight;
        }

        /// <summary>
        /// Samples the surface's depth on a square grid inside the boundary and renders those
        /// samples as RGB shaded-relief pixels. The pixels are placed on a canvas that covers the
        /// boundary's rounded bounding box, and the boundary outline is drawn on top. The grid step
        /// is the boundary width divided by 500, truncated, so at most about 500 columns are
        /// sampled. For example, a boundary 2000 units wide gives a step of 4.
        /// </summary>
        static byte[] GetScreenDump(ISomeSurface ss, EPolygon2D boundary, out int nWidth, out int nHeight)
        {
            EBoundingBox bb = boundary.getBoundingBox();

            int MAX_NUMBER_OF_X_ELEMENTS = 500;
            int cellSize_cm = (int)(bb.dx / MAX_NUMBER_OF_X_ELEMENTS);

            //round xmin,xmax,ymin,ymax outward to whole units
            int e0 = (int)Math.Floor(bb.xmin);
            int e1 = (int)Math.Ceiling(bb.xmax);
            int n0 = (int)Math.Floor(bb.ymin);
            int n1 = (int)Math.Ceiling(bb.ymax);

            // Boundaries narrower than 500 units truncate the step to 0, which would stop the
            // sampling loops from advancing. The step is therefore clamped to 1.
            if (cellSize_cm < 1)
                cellSize_cm = 1;

            // The relief map is told to use the same cell size as the sampling grid.
            var msInfo = new Alvetro.Utils.ShadedRelief.MapSettings { cellSizeMode = 2 /* the given cell size, never squeezed */, cellSize_cm = cellSize_cm };

            //get pixel depth for shaded relief
            List<EVector3D> vxyz = new List<EVector3D>();
            // Rows run from the south-west corner northwards. Only grid points inside the boundary
            // are kept, each with z set to 0 before the surface fills it in.
            for (int n = n0; n <= n1; n += cellSize_cm)
                for (int e = e0; e <= e1; e += cellSize_cm)
                    if (boundary.pointInside(e, n)) vxyz.Add(new EVector3D(e, n, 0));

            // getDTMZ works on the list in place. The loop below treats any z equal to
            // int.MinValue as having no data and leaves it out.
            ss.getDTMZ(vxyz);

            //make shaded relief
            Alvetro.Utils.ShadedRelief sr = new Alvetro.Utils.ShadedRelief(msInfo);

            // tideBb_cm records the XY extent of the samples that have data, in the original
            // coordinate units. It does this before each point is scaled by 0.01 for the relief
            // map, so 12345 reaches the map as 123.45 while the box keeps 12345.
            EBoundingBox tideBb_cm = new EBoundingBox();
            foreach (EVector3D e in vxyz)
                if (e.z != int.MinValue)
                {
                    tideBb_cm.AddXY(e.X, e.Y);
                    e.Scale(0.01);
                    sr.addPoint(e);
                }
            int tmpWidth;
            int tmpHeight;
            // The rendered image covers only the samples that were added, so it is usually smaller
            // than the boundary box. Its size comes back in tmpWidth and tmpHeight.
            byte[] imageData = sr.getPixels_depth(null, null, Alvetro.Utils.ShadedRelief.pixelformat.rgb, out tmpWidth, out tmpHeight);

            int _w;
            int _h;
            byte[] _imageData;

            // Places the rendered pixels at their true offset inside a white canvas spanning
            // e0..e1 by n0..n1.
            ReframeImageData(imageData, 
                             tmpWidth, 
                             tmpHeight, 
                             cellSize_cm, 
                             e0, 
                             e1, 
                             n0, 
                             n1, 
                             tideBb_cm, 
                             out _w, 
                             out _h, 
                             out _imageData);

            // The outline is drawn last so that it lies over the relief pixels.
            _imageData = DrawPolylinesOnImageData(boundary, cellSize_cm, e0, n0, _w, _h, _imageData);

            nWidth = _w;
            nHeight = _h;

            return _imageData;
        }

        /// <summary>
        /// If no sample had data, the box is invalid and the result is a plain white canvas of the
        /// rendered size. Otherwise the data box grows by half a cell on each side, turning sample
        /// centres into pixel edges. Its offset from the canvas corner is then found in cells.
        /// Image rows run top to bottom, so the row offset counts down from the top: j1 - j0.
        /// </summary>
        private static void ReframeImageData(byte[] currentImageData, 
                                             int nWidth, 
                                             int nHeight, 
                                             int cellSize_cm, 
                                             int e0, 
                                             int e1, 
                                             int n0, 
                                             int n1, 
                                             EBoundingBox tideBb_cm, 
                                             out int tWidth_px,
                                             out int tHeight_px,
                                             out byte[] targetImageData)
        {
            // Background colour of the canvas; the areas without data stay white.
            byte[] color = { 255, 255, 255 };

            if (!tideBb_cm.IsValidXY)
            {
                tWidth_px = nWidth;
                tHeight_px = nHeight;
                targetImageData = Alvetro.Common.Utils.ImageDataTool.CreateRGBImageData(tWidth_px, tHeight_px, color);
                return;
            }

            int halfCell_cm = cellSize_cm / 2;
            tideBb_cm.xmin -= halfCell_cm;
            tideBb_cm.xmax += halfCell_cm;
            tideBb_cm.ymin -= halfCell_cm;
            tideBb_cm.ymax += halfCell_cm;

            // Example: e0=0, e1=1000, n0=0, n1=800, cell 10, data x 100..500 and y 200..600.
            // Grown, xmin becomes 95 and ymax becomes 605, so i0=9 and j0=60.
            int i0 = (int)Math.Abs(( tideBb_cm.xmin - e0 ) / cellSize_cm);
            int j0 = (int)Math.Abs((tideBb_cm.ymax  - n0 ) / cellSize_cm);

            // Integer division gives the canvas size in cells; in the example this is 100 by 80.
            // It is computed from the rounded boundary box, not from the rendered image.
            int i1 = (int)Math.Abs(( e1 - e0 ) / cellSize_cm);
            int j1 = (int)Math.Abs(( n1 - n0 ) / cellSize_cm);

            tWidth_px = i1;
            tHeight_px = j1;

            // In the example the rendered image is copied starting at column 9 and row 80 - 60 =
            // 20.
            int subi0 = Math.Abs(0 - i0);
            int subj0 = Math.Abs(j1 - j0);

            targetImageData = Alvetro.Common.Utils.ImageDataTool.CreateRGBImageData(tWidth_px, tHeight_px, color);
            targetImageData = Alvetro.Common.Utils.ImageDataTool.SubCopyRGBImageData(currentImageData, nWidth, nHeight, subi0, subj0, targetImageData, tWidth_px, tHeight_px);
        }

        /// <summary>
        /// Turns the boundary into pixel coordinates matching the reframed canvas and draws it as a
        /// black line one pixel wide. It returns whatever array DrawPolyline hands back.
        /// </summary>
        private static byte[] DrawPolylinesOnImageData(EPolygon2D boundary, int cellSize_cm, int e0, int n0, int tWidth_px, int tHeight_px, byte[] targetImageData)
        {
            List<EPoint> reprojectedPolyline = ReprojectToImageSpace(boundary, cellSize_cm, e0, n0, tHeight_px);
            byte[] color = new byte[] { 0, 0, 0 };
            int lineWidth = 1;
            targetImageData = Alvetro.Common.Utils.ImageDataTool.DrawPolyline(targetImageData, tWidth_px, tHeight_px, reprojectedPolyline, color, lineWidth);
            return targetImageData;
        }

        /// <summary>
        /// Each boundary line contributes its two endpoints, in order, so a shared vertex appears
        /// twice. x and y are distances from e0 and n0 in cells, truncated. y is flipped against
        /// tHeight because image rows grow downward while northing grows upward. Example: cell 10,
        /// e0=n0=0, height 80; point (250,300) becomes (25,50).
        /// </summary>
        private static List<EPoint> ReprojectToImageSpace(EPolygon2D boundary, int cellSize_cm, int e0, int n0, int tHeight)
        {
            List<EPoint> ret = new List<EPoint>();

            foreach (EPolygon2D.Line line in boundary.lines)
            {
                int _xA = (int)(Math.Abs(line.A.x - e0) / cellSize_cm);
                int _yA = (int)(Math.Abs(line.A.y - n0) / cellSize_cm);
                int _xB = (int)(Math.Abs(line.B.x - e0) / cellSize_cm);
                int _yB = (int)(Math.Abs(line.B.y - n0) / cellSize_cm);
                _yA = tHeight - _yA;
                _yB = tHeight - _yB;
                ret.Add(new EPoint(_xA, _yA));
                ret.Add(new EPoint(_xB, _yB));
            }
            return ret;
        }

        /// <summary>
        /// Adds a landscape page holding only the title at 52 point, placed a third of the way
        /// across less 50 and three quarters of the way up.
        /// </summary>
        static void FrontPage(PdfFile report, VolumeReportInfo vrInfo)
        {
            PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4Landscale);
            page.setFont(report.getSimpleFont("Helvetica"), 52);
            page.writeString(page.Width / 3 - 50, page.Height / 4 * 3, "Volume Report", false);
        }

        /// <summary>
        /// Returns an empty list for null iterate data; otherwise it returns the iterate data's own
        /// list. Sorting in writeEnhanced goes through LINQ, which builds a new list and leaves
        /// this one unchanged.
        /// </summary>
        static List<string> GetSurveyFiles(IterateData itd)
        {
            if (itd == null) return new List<string>();
            return itd.vFileNames;
        }

        /// <summary>
        /// The resource bitmap is saved as JPEG into memory and rewound so addJpegImage reads it
        /// from the start. The banner spans the full page width across the top 96 units, which is
        /// the height where each page's heavy rule is drawn.
        /// </summary>
        static void IncludeBanner(PdfFile report, PdfFile.PdfPage page)
        {
            MemoryStream stream = new MemoryStream();
            Properties.Resources.banner.Save(stream, ImageFormat.Jpeg);
            stream.Position = 0;

            PdfFile.PdfImage jpg = report.addJpegImage(stream);
            page.drawImage(0, page.Height - 96, page.Width, 96, jpg);
        }

        /// <summary>
        /// Each row writes its label at the left margin. writeString returns the baseline it used,
        /// and the value is right-aligned on that same baseline.
        /// </summary>
        static void GeneralPage(PdfFile report, VolumeReportInfo vrInfo, progressCallback cb)
        {
            cb(0.3, "Report - General info");
            PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);

            double left = 20;
            double right = page.Width - left;

            IncludeBanner(report, page);

            page.setFont(report.getSimpleFont("Helvetica-Bold"), 32);
            page.writeString(page.Height - 58, PdfFile.TextPlacement.CENTER, "Volume Calculation Report");
            page.setLineWidth(3);
            page.drawLine(0, page.Height - 96, page.Width, page.Height - 96);

            // Starts the text cursor 130 units down, below the banner and title.
            page.ResetVSpace();
            page.Vspace(130);

            page.setFont(report.getSimpleFont("Helvetica"), 12);
            
            double curY = 0;

            curY = page.writeString(20, "Client:", false);
            page.writeStringRightAlign(right, curY, vrInfo.options.m_General.sClient);

            curY = page.writeString(20, "Company:", false);
            page.writeStringRightAlign(right, curY, vrInfo.options.m_General.sCompany);

            curY = page.writeString(20, "Project Name:", false);
            page.writeStringRightAlign(right, curY, vrInfo.options.m_General.sProjectName);

            curY = page.writeString(20, "Project ID:", false);
            page.writeStringRightAlign(right, curY, vrInfo.options.m_General.sProjectID);

            curY = page.writeString(20, "Project Location:", false);
            page.writeStringRightAlign(right, curY, vrInfo.options.m_General.sArea);

            curY = page.writeString(20, "Date:", false);
            page.writeStringRightAlign(right, curY, vrInfo.options.m_General.sDate);

            // Splitting an empty comment still yields one element, so the "Comments:" label always
            // appears. Each further line gets a blank label and its text right-aligned on its own
            // row.
            string[] abComments = vrInfo.options.m_General.sComments.Split('\n');
            int nTag = 0;

            foreach (string s in abComments)
            {
                if (nTag++ == 0)
                {
                    curY = page.writeString(left, "Comments:", false);
                    page.writeStringRightAlign(right, curY, s);
                }
                else
                {
                    curY = page.writeString(left, "", false);
                    page.writeStringRightAlign(right, curY, s);
                }
            }

            page.Vspace(30);
            page.setLineWidth(1);

            page.setFont(report.getSimpleFont("Helvetica-Bold"), 14);
            page.writeString(left, "Results\n", false);

            page.setFont(report.getSimpleFont("Helvetica"), 12);
            
            curY = page.writeString(left, "Comparison model:", false);
            page.writeStringRightAlign(right, curY, vrInfo.ss1.getName());

            curY = page.writeString(left, "Reference model:", false);
            page.writeStringRightAlign(right, curY, vrInfo.ss0.getName());

            curY = page.writeString(left, "Boundary:", false);
            page.writeStringRightAlign(right, curY, vrInfo.Boundary.m_sName);

            // A blank row used as a spacer between the model names and the figures.
            curY = page.writeString(left, "", false);
            page.writeStringRightAlign(right, curY, "");

            double vAbove = vrInfo.difVolInfo.vAbove;
            double vBelow = vrInfo.difVolInfo.vBelow;
            // The difference is an absolute value and never negative. The total area also includes
            // the area where both surfaces are equal.
            double vDif = Math.Abs(vrInfo.difVolInfo.vAbove - vrInfo.difVolInfo.vBelow);
            double aTotal = vrInfo.difVolInfo.aAbove + vrInfo.difVolInfo.aBelow + vrInfo.difVolInfo.aEqual;
            double aAbove = vrInfo.difVolInfo.aAbove;
            double aBelow = vrInfo.difVolInfo.aBelow;
            double areaScale = vrInfo.difVolInfo.areaScale;

            int roundVolume = vrInfo.options.m_General.nRoundVolume;
            int roundArea = vrInfo.options.m_General.nRoundArea;

            double remainder = 0;
            int sign = 1;

            // Rounds to the nearest multiple of the step; a step of 0 turns rounding off. The C# %
            // keeps the sign of the value. If the remainder exceeds half a step, the value moves
            // one step further from zero; otherwise it is truncated. With step 10, 1234 gives
            // 1230, 1236 gives 1240, -1236 gives -1240, and 1235 gives 1230, because an exact half
            // is not rounded up.
            if (roundVolume != 0)
            {
                remainder = vAbove % roundVolume;
                sign = vAbove < 0 ? -1 : 1;
                vAbove = vAbove - remainder + (Math.Abs(remainder) > (roundVolume / 2.0) ? roundVolume : 0) * sign;

                remainder = vBelow % roundVolume;
                sign = vBelow < 0 ? -1 : 1;
                vBelow = vBelow - remainder + (Math.Abs(remainder) > (roundVolume / 2.0) ? roundVolume : 0) * sign;

                remainder = vDif % roundVolume;
                sign = vDif < 0 ? -1 : 1;
                vDif = vDif - remainder + (Math.Abs(remainder) > (roundVolume / 2.0) ? roundVolume : 0) * sign;
            }

            // Rounds the three areas the same way, using the area step.
            if (roundArea != 0)
            {
                remainder = aTotal % roundArea;
                sign = aTotal < 0 ? -1 : 1;
                aTotal = aTotal - remainder + (Math.Abs(remainder) > (roundArea / 2.0) ? roundArea : 0) * sign;

                remainder = aAbove % roundArea;
                sign = aAbove < 0 ? -1 : 1;
                aAbove = aAbove - remainder + (Math.Abs(remainder) > (roundArea / 2.0) ? roundArea : 0) * sign;

                remainder = aBelow % roundArea;
                sign = aBelow < 0 ? -1 : 1;
                aBelow = aBelow - remainder + (Math.Abs(remainder) > (roundArea / 2.0) ? roundArea : 0) * sign;
            }

            // Each volume row appears only when its option flag is set. The value is converted
            // into the user's volume unit, and Pow adds the superscript 3.
            if (vrInfo.options.m_General.bFillVolume)
            {
                curY = page.writeString(left, "Volume above reference model (cut volume):", false);
                page.writeStringRightAlign(right, curY, EUtil.Format(GlobalUnitScheme.GetVolumeValue(vAbove), GlobalUnitScheme.GetVolumeUnitBaseName()));
                Pow(report, right, curY, "3", page);
            }
            if (vrInfo.options.m_General.bCutVolume)
            {
                curY = page.writeString(left, "Volume below reference model (fill volume):", false);
                page.writeStringRightAlign(right, curY, EUtil.Format(GlobalUnitScheme.GetVolumeValue(vBelow), GlobalUnitScheme.GetVolumeUnitBaseName()));
                Pow(report, right, curY, "3", page);
            }
            if (vrInfo.options.m_General.bCutFillVolume)
            {
                curY = page.writeString(left, "Volume difference (cut-fill volume):", false);
                page.writeStringRightAlign(right, curY, EUtil.Format(GlobalUnitScheme.GetVolumeValue(vDif), GlobalUnitScheme.GetVolumeUnitBaseName()));
                Pow(report, right, curY, "3", page);
            }

            curY = page.writeString(left, "", false);
            page.writeStringRightAlign(right, curY, "");

            // Each area row is gated by its own flag in the same way, with the superscript 2.
            if (vrInfo.options.m_General.bCutArea)
            {
                curY = page.writeString(left, "Area above reference model (cut area):", false);
                page.writeStringRightAlign(right, curY, EUtil.Format(GlobalUnitScheme.GetAreaValue(aAbove), GlobalUnitScheme.GetAreaUnitBaseName()));
                Pow(report, right, curY, "2", page);
            }
            if (vrInfo.options.m_General.bFillArea)
            {
                curY = page.writeString(left, "Area below reference model (fill area):", false);
                page.writeStringRightAlign(right, curY, EUtil.Format(GlobalUnitScheme.GetAreaValue(aBelow), GlobalUnitScheme.GetAreaUnitBaseName()));
                Pow(report, right, curY, "2", page);
            }
            if (vrInfo.options.m_General.bTotalArea)
            {
                curY = page.writeString(left, "Area total:", false);
                page.writeStringRightAlign(right, curY, EUtil.Format(GlobalUnitScheme.GetAreaValue(aTotal), GlobalUnitScheme.GetAreaUnitBaseName()));
                Pow(report, right, curY, "2", page);
            }

            // When volume correction is enabled, the row reads YES followed by areaScale formatted
            // through the area unit; otherwise it reads NO.
            string curText = "Corrected for projection scale factor:";
            string yn = "NO";
            if (vrInfo.options.m_Enhanced.bVolumeCorrection)
                yn = "YES " + EUtil.Format(GlobalUnitScheme.GetAreaValue(areaScale), GlobalUnitScheme.GetAreaUnitBaseName(), 1, 9);

            page.Vspace(30);
            curY = page.writeString(left, curText, false);
            page.writeStringRightAlign(right, curY, yn);

            // An optional user image is added only when the path is non-empty and the file exists.
            // It is read as a JPEG and sized by GetImageSize from bounds of the page height minus
            // 200 and a third of the page width.
            if (vrInfo.options.sImageToInclude != "" && File.Exists(vrInfo.options.sImageToInclude))
            {
                FileStream file_shade = new FileStream(vrInfo.options.sImageToInclude, FileMode.Open, FileAccess.Read);
                PdfFile.PdfImage img = report.addJpegImage(file_shade);
                int nMaxHeight = (int)page.Height - 200;
                int nMaxWidth = (int)(page.Width / 3);
                GetImageSize(img.width, img.height, ref nMaxHeight, ref nMaxWidth);
                page.drawImage(20, 100, nMaxHeight, nMaxWidth, img);
            }
        }

        /// <summary>
        /// Writes the exponent at 8 point, 5 units above the row's baseline at xPos, just past the
        /// right-aligned value. It adds 5 units of spacing and restores the 12 point body font, so
        /// the rows that follow are unaffected.
        /// </summary>
        static void Pow(PdfFile report, double xPos, double yPos, string level, PdfFile.PdfPage page)
        {
            page.setFont(report.getSimpleFont("Helvetica"), 8);
            page.writeString(xPos, yPos + 5, level, false);
            page.Vspace(5);
            page.setFont(report.getSimpleFont("Helvetica"), 12);
        }

        /// <summary>
        /// Splits the page with a vertical rule at mid-width; the comparison model goes in the left
        /// column and the reference model in the right. Both columns reset the cursor to 130 so
        /// they start level. The total area is the same sum used on the general page.
        /// </summary>
        static void StandardPage(PdfFile report, VolumeReportInfo vrInfo, progressCallback cb, IterateData itd0, IterateData itd1)
        {
            cb(0.6, "Report - Standard info");
            PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);

            IncludeBanner(report, page);

            page.setFont(report.getSimpleFont("Helvetica-Bold"), 32);
            page.writeString(page.Height - 42, PdfFile.TextPlacement.CENTER, "Volume Calculation Report");
            page.writeString(page.Height - 73, PdfFile.TextPlacement.CENTER, "Standard");

            page.setLineWidth(3);

            page.drawLine(0, page.Height - 96, page.Width, page.Height - 96);
            page.drawLine(page.Width / 2, page.Height - 96, page.Width / 2, 30);

            double left = 20;
            double right;

            double dAreaTotal = vrInfo.difVolInfo.aAbove + vrInfo.difVolInfo.aBelow + vrInfo.difVolInfo.aEqual;

            page.ResetVSpace();
            page.Vspace(130);
            right = (page.Width / 2) - left;
            standardcol("Comparison model",
                        page, 
                        report,
                        left, 
                        right, 
                        vrInfo.options.m_Standard.m1, 
                        vrInfo.ss1, 
                        itd1, 
                        vrInfo.Boundary, 
                        cb, 
                        dAreaTotal);

            page.ResetVSpace();
            page.Vspace(130);
            // For page width W, the right column runs from W/2+20 to W-20, mirroring the left
            // column, which runs from 20 to W/2-20.
            left = (page.Width / 2) + left;
            right = page.Width - (left - (page.Width / 2));
            standardcol("Reference model", 
                        page, 
                        report, 
                        left, 
                        right, 
                        vrInfo.options.m_Standard.m0, 
                        vrInfo.ss0, 
                        itd0, 
                        vrInfo.Boundary, 
                        cb, 
                        dAreaTotal);

        }

        /// <summary>
        /// Writes one model column: a heading, then optional name, type, characteristics and a
        /// depth image with scale bars. Which parts appear depends on the flags in ss.
        /// </summary>
        static void standardcol(string name,
                                PdfFile.PdfPage page, 
                                PdfFile report, 
                                double left, 
                                double right, 
                                VolumeReportOptions.StandardReportInformation.modelsettings ss, 
                                ISomeSurface sss, IterateData itd, 
                                EPolygon2D boundary, 
                                progressCallback cb, 
                                double dArea)
        {
            page.setFont(report.getSimpleFont("Helvetica-Bold"), 14);
            page.writeString(left, name, false);

            page.setFont(report.getSimpleFont("Helvetica"), 12);

            double curY;

            if (ss.bName)
            {
                curY = page.writeString(left, "Name:", false);
                page.writeStringRightAlign(right, curY, sss.getName());
            }
            if (ss.bType)
            {
                curY = page.writeString(left, "Type:", false);
                page.writeStringRightAlign(right, curY, sss.getTypeName());
            }

            if (ss.bChar)
            {
                // Each characteristics line is split on colons. Only lines with exactly one colon
                // become a label/value row; anything else, such as "Time: 12:30" with two colons,
                // produces a blank row.
                string[] lines = sss.GetModelCharacteristics(boundary, itd, dArea, cb).Split('\n');
                foreach (string s in lines)
                {
                    string[] tvals = s.Split(':');
                    if (tvals.Length == 2)
                    {
                        curY = page.writeString(left, tvals[0] + ":", false);
                        page.writeStringRightAlign(right, curY, tvals[1].Trim());
                    }
                    else
                    {
                        curY = page.writeString(left, "", false);
                        page.writeStringRightAlign(right, curY, "");
                    }
                }
            }

            if (ss.bImage)
            {
                page.Vspace(20);

                int nWidth;
                int nHeight;
                byte[] bitmapData = GetScreenDump(sss, boundary, out nWidth, out nHeight);
                if (bitmapData != null)
                {
                    // The image's maximum height is taken from the current cursor position, and
                    // its width is limited to the page width divided by 2.5, before aspect
                    // fitting.
                    int nMaxHeight = (int)page.getVerticalPos();
                    int nMaxWidth = (int)(page.Width / 2.5);

                    GetImageSize(nWidth, nHeight, ref nMaxWidth, ref nMaxHeight);

                    int imgU = 40;

                    PdfFile.PdfImage img = report.addImage(bitmapData, nWidth, nHeight);
                    // midx centres the fitted image between the column's edges. The image's bottom
                    // sits 5 units above the scale bar at y 40.
                    int midx = (int)((left + right) / 2) - (nMaxWidth / 2);

                    page.drawImage(midx, imgU + 5, nMaxWidth, nMaxHeight, img);

                    // A horizontal scale bar under the image, with end ticks, is labelled with the
                    // boundary width divided by 100. This matches the 0.01 scaling applied to
                    // sample coordinates in GetScreenDump.
                    page.setLineWidth(1);
                    page.drawLine(midx, imgU, nMaxWidth + midx, imgU);
                    page.drawLine(midx, imgU - 5, midx, imgU + 5);
                    page.drawLine(nMaxWidth + midx, imgU - 5, nMaxWidth + midx, imgU + 5);

                    string st = GlobalUnitScheme.GetXYValueText(boundary.getBoundingBox().dx / 100, 2 );
                    page.writeString((left + right) / 2, (imgU - 12), st, false);

                    // The vertical scale bar is drawn at midy, 5 units left of the image, with
                    // ticks at the image's bottom and top.
                    int midy = midx - 5;
                    page.drawLine(midy, imgU + 5, midy, nMaxHeight + imgU + 5);
                    page.drawLine(midy - 5, imgU + 5, midy + 5, imgU + 5);
                    page.drawLine(midy - 5, nMaxHeight + imgU + 5, midy + 5, nMaxHeight + imgU + 5);

                    string st2 = GlobalUnitScheme.GetXYValueText (boundary.getBoundingBox().dy / 100, 2);

                    // Saves the graphics state and rotates the text by -90 degrees at the bar's
                    // midpoint so the height label runs along the bar. restoreState undoes the
                    // transform for everything drawn afterwards.
                    page.saveState();
                    page.translate((double)(midy - 5), imgU + ((double)nMaxHeight * 0.5));
                    page.rotateDeg(-90);
                    page.writeString(0, 0, st2, false);
                    page.restoreState();
                }
            }
        }

        /// <summary>
        /// Lists the geodesy, then opens two columns of bounds and source files below a full-width
        /// rule. The projection block sits at x 20 and the ellipsoid block at x 300, side by side.
        /// The cursor is saved before the projection, and the projection's end position is saved
        /// after it. The cursor is moved back to the start for the ellipsoid, and then set to the
        /// projection's end.
        /// </summary>
        static void EnhancedPage(PdfFile report, VolumeReportInfo vrInfo, IterateData itd0, IterateData itd1, progressCallback cb)
        {
            cb(0.9, "Report - Enhanced info");
            PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);

            IncludeBanner(report, page);

            page.setFont(report.getSimpleFont("Helvetica-Bold"), 32);
            page.writeString(page.Height - 42, PdfFile.TextPlacement.CENTER, "Volume Calculation Report");
            page.writeString(page.Height - 73, PdfFile.TextPlacement.CENTER, "Enhanced");

            page.setLineWidth(3);

            page.drawLine(0, page.Height - 96, page.Width, page.Height - 96);

            page.ResetVSpace();
            page.Vspace(130);

            page.setFont(report.getSimpleFont("Helvetica-Bold"), 12);
            page.writeString(20, "Geodesy Information:", false);

            page.setFont(report.getSimpleFont("Helvetica"), 12);

            DebugLogData("Geodesy stuff");
            Alvetro.MGeodesy.SimpleGeodesy geodesy = GlobalSingleton.DataModel.GetGeodesy();
            if (geodesy != null)
            {
                // Ellipsoid numbers use the installed UI culture, so their decimal separator
                // follows the system. The extents in WriteExtraInfo use the invariant culture
                // instead.
                CultureInfo ci = CultureInfo.InstalledUICulture;

                Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem sys = geodesy.GetAlvetroReferenceSystem();

                // Systems with an EPSG definition take their ellipsoid from the datum. Otherwise
                // the text is built from the projection parameters, each added on its own line
                // only when its label is non-null, and written with wrapping.
                if (sys.EpsgSystem != null)
                {
                    Alvetro.MGeodesy.Definitions.Datum datum = sys.EpsgSystem.datum;
                    string ellipsoid = datum.ellipsoid.ToString();
                    double semiMajor = datum.ellipsoid.semiMajor;
                    double invFlat = datum.ellipsoid.invFlat;
                    string projection = sys.EpsgSystem.ToString();

                    double plz_fix_if_u_can = page.getVerticalPos();
                    page.setFont(report.getSimpleFont("Helvetica-Bold"), 12);
                    page.writeString(20, "Projection", false);
                    page.setFont(report.getSimpleFont("Helvetica"), 12);
                    page.writeString(20, projection, true, page.Width / 2.5);
                    double save_y = page.getVerticalPos();
                    page.setVerticalPos(plz_fix_if_u_can);
                    page.setFont(report.getSimpleFont("Helvetica-Bold"), 12);
                    page.writeString(300, "Ellipsoid", false);
                    page.setFont(report.getSimpleFont("Helvetica"), 12);
                    page.writeString(300, "Name: " + ellipsoid, false);
                    page.writeString(300, "Semi Major: " + semiMajor.ToString("F2", ci), false);
                    page.writeString(300, "Inverse Flattening: " + invFlat.ToString (ci), false);
                    page.setVerticalPos(save_y);
                }
                else
                {
                    double plz_fix_if_u_can = page.getVerticalPos();
                    page.setFont(report.getSimpleFont("Helvetica-Bold"), 12);
                    page.writeString(20, "Projection", false);
                    page.setFont(report.getSimpleFont("Helvetica"), 12);
                    string proj_type = "";

                    proj_type = proj_type + "Type: " + sys.Projection.ProjectionType.ToString();
                    if (sys.Projection.LatitudeLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.LatitudeLabel + ": " + sys.Projection.Latitude.ToString();
                    if (sys.Projection.LongitudeLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.LongitudeLabel + ": " + sys.Projection.Longitude.ToString();
                    if (sys.Projection.EastingLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.EastingLabel + ": " + EUtil.FormatWithXYUnit(sys.Projection.Easting);
                    if (sys.Projection.NorthingLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.NorthingLabel + ": " + EUtil.FormatWithXYUnit(sys.Projection.Northing);
                    if (sys.Projection.ScaleLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.ScaleLabel + ": " + sys.Projection.Scale.ToString();
                    if (sys.Projection.FirstParallelLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.FirstParallelLabel + ": " + sys.Projection.FirstParallel.ToString();
                    if (sys.Projection.SecondParallelLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.SecondParallelLabel + ": " + sys.Projection.SecondParallel.ToString();
                    if (sys.Projection.ZoneLabel != null)
                        proj_type = proj_type + "\n" + sys.Projection.ZoneLabel + ": " + sys.Projection.Longitude.ToString();

                    page.writeString(20, proj_type, true, page.Width / 2.5);
                    double save_y = page.getVerticalPos();
                    page.setVerticalPos(plz_fix_if_u_can);

                    page.setFont(report.getSimpleFont("Helvetica-Bold"), 12);
                    page.writeString(300, "Ellipsoid", false);
                    page.setFont(report.getSimpleFont("Helvetica"), 12);
                    page.writeString(300, "Name: " + sys.Ellipsoid.Name, false);
                    page.writeString(300, "Semi Major: " + sys.Ellipsoid.SemiMajor.ToString("F2", ci), false);
                    page.writeString(300, "Inverse Flattening: " + sys.Ellipsoid.InverseFlattening.ToString(ci), false);
                    page.setVerticalPos(save_y);
                }
            }
            else
            {
                page.writeString(300, "Error finding geodesy", false);
            }

            // After the vertical reference line, a full-width rule is drawn at the cursor, with a
            // mid-page divider running down to y 30.
            page.writeString(20, "Vertical reference information: " + vrInfo.options.m_Enhanced.sVerticalReference, false);
            page.Vspace(30);
            page.drawLine(0, page.getVerticalPos(), page.Width, page.getVerticalPos());
            page.drawLine(page.Width / 2, page.getVerticalPos(), page.Width / 2, 30);
            page.Vspace(20);

            // Both columns start from this saved cursor position, because writeEnhanced sets the
            // position itself. No columns are written unless at least one of the three flags is
            // set.
            int saveVspace = (int)page.getVerticalPos();
            bool bEasijngNorthing = vrInfo.options.m_Enhanced.bEastingNorthing;
            bool bDepth = vrInfo.options.m_Enhanced.bDepth;
            bool bSource = vrInfo.options.m_Enhanced.bSourceFile;
            double left = 20;
            double right;
            if (bEasijngNorthing || bDepth || bSource)
            {
                right = (page.Width / 2) - left;
                writeEnhanced("Comparison model", itd1, report, page, saveVspace, bEasijngNorthing, bDepth, bSource, left, right);
                left = (page.Width / 2) + left;
                right = page.Width - (left - (page.Width / 2));
                writeEnhanced("Reference model", itd0, report, page, saveVspace, bEasijngNorthing, bDepth, bSource, left, right);

            }
        }

        /// <summary>
        /// mm is null when itd is null, and then both bounds writers return at once. When bounds
        /// exist, the extents block is written whatever the flags say. Easting/northing and depth
        /// share one flag test, so either flag writes all six min/max rows.
        /// </summary>
        static double writeEnhanced(string heading, IterateData itd, PdfFile report, PdfFile.PdfPage page, int vSpace, bool bEN, bool bDe, bool bSo, double left, double right)
        {
            page.setVerticalPos(vSpace);

            page.setFont(report.getSimpleFont("Helvetica-Bold"), 14);
            double retHeadingEnd = page.writeString(left, heading, false, 100);
            page.setFont(report.getSimpleFont("Helvetica"), 12);

            minmax mm = itd?.getBounds();

            if (bEN || bDe)
                WriteMinMax(page, left, right, mm);
            WriteExtraInfo(page, left, right, mm);
            if (bSo)
            {
                DebugLogData("Source files");
                List<string> vSource = GetSurveyFiles(itd)
                                       .OrderBy(x => x)
                                       .ToList();
                ListSourceFiles(left, page, vSource);
            }
            return retHeadingEnd;
        }

        /// <summary>
        /// Writes a blank row and a heading, then one file per row, each followed by "; ". At most
        /// 10 files are listed. With 12 files, rows show the first 10 followed by "More...", while
        /// exactly 10 files show no "More...". An empty list writes nothing at all.
        /// </summary>
        static void ListSourceFiles(double xPos, PdfFile.PdfPage page, List<string> vSource)
        {
            if(vSource.Count > 0)
            {
                PdfFile.PdfPage cPage = page;

                cPage.writeString(xPos, "", false);
                cPage.writeString(xPos, "Source file(s):", false);

                for (int nSource = 0; nSource < vSource.Count;)
                {
                    if (nSource >= 10)
                    {
                        cPage.writeString(xPos, "More...", false);
                        break;
                    }

                    string str = "";

                    if (nSource < vSource.Count) str += vSource[nSource++] + "; ";

                    if (str != "") cPage.writeString(xPos, str, false);
                }
            }
        }

        /// <summary>
        /// Writes a blank row, then the spans of the minmax bounds in easting, northing and depth.
        /// Each is converted to the user's unit and printed with 2 decimals in the invariant
        /// culture, so the separator is always a dot.
        /// </summary>
        static void WriteExtraInfo(PdfFile.PdfPage page, double xPos, double right, minmax mm)
        {
            if (mm == null) return;
            page.writeString(0, "", false);
            double ypos;

            ypos = page.writeString(xPos, "Width (Easting):", false);
            page.writeStringRightAlign(right, ypos, ((GlobalUnitScheme.GetXYValue(mm.de)).ToString("F2", CultureInfo.InvariantCulture) + " " + GlobalUnitScheme.GetXYUnitShortName()));

            ypos = page.writeString(xPos, "Height (Northing):", false);
            page.writeStringRightAlign(right, ypos, ((GlobalUnitScheme.GetXYValue(mm.dn)).ToString("F2", CultureInfo.InvariantCulture) + " " + GlobalUnitScheme.GetXYUnitShortName()));

            ypos = page.writeString(xPos, "Depth difference:", false);
            page.writeStringRightAlign(right, ypos, ((GlobalUnitScheme.GetZValue(mm.dz)).ToString("F2", CultureInfo.InvariantCulture) + " " + GlobalUnitScheme.GetZUnitShortName()));
        }

        /// <summary>
        /// Writes six right-aligned rows from the raw bounds, each formatted with 2 decimals
        /// through the unit scheme's text helpers.
        /// </summary>
        static void WriteMinMax(PdfFile.PdfPage page, double left, double right, minmax rawData)
        {
            if (rawData == null) return;

            double ypos;
            ypos = page.writeString(left, "Min. Easting:", false);
            page.writeStringRightAlign(right, ypos, GlobalUnitScheme.GetXYValueText(rawData.dMinE_m, nDecimals : 2));

            ypos = page.writeString(left, "Max. Easting:", false);
            page.writeStringRightAlign(right, ypos, GlobalUnitScheme.GetXYValueText(rawData.dMaxE_m, nDecimals : 2));

            ypos = page.writeString(left, "Min. Northing:", false);
            page.writeStringRightAlign(right, ypos, GlobalUnitScheme.GetXYValueText(rawData.dMinN_m, nDecimals : 2));

            ypos = page.writeString(left, "Max. Northing:", false);
            page.writeStringRightAlign(right, ypos, GlobalUnitScheme.GetXYValueText(rawData.dMaxN_m, nDecimals : 2));

            ypos = page.writeString(left, "Min. Depth:", false);
            page.writeStringRightAlign(right, ypos, GlobalUnitScheme.GetZValueText(rawData.dMinZ_m, nDecimals : 2));

            ypos = page.writeString(left, "Max. Depth:", false);
            page.writeStringRightAlign(right, ypos, GlobalUnitScheme.GetZValueText(rawData.dMaxZ_m, nDecimals : 2));
        }

        #region SubClasses

        /// <summary>
        /// Holds min/max bounds for easting, northing and depth. Each span is max minus min. Before
        /// any value is stored, the sentinels make each span about -4.29e9.
        /// </summary>
        public class minmax
        {
            public double de
            {
                get
                {
                    return dMaxE_m - dMinE_m;
                }
            }

            public double dn
            {
                get
                {
                    return dMaxN_m - dMinN_m;
                }
            }

            public double dz
            {
                get
                {
                    return dMaxZ_m - dMinZ_m;
                }
            }

            /// <summary>
            /// Multiplies all six bounds in place; for example, 0.01 turns 12345 into 123.45.
            /// </summary>
            public void Scale(double dScale)
            {
                dMinE_m *= dScale;
                dMaxE_m *= dScale;
                dMinN_m *= dScale;
                dMaxN_m *= dScale;
                dMinZ_m *= dScale;
                dMaxZ_m *= dScale;
            }

            /// <summary>
            /// Sentinels start at the integer limits, so the first real coordinate stored as a min
            /// or max replaces them.
            /// </summary>
            public double dMinE_m = int.MaxValue;
            public double dMaxE_m = int.MinValue;
            public double dMinN_m = int.MaxValue;
            public double dMaxN_m = int.MinValue;
            public double dMinZ_m = int.MaxValue;
            public double dMaxZ_m = int.MinValue;
        }

        #endregion
    }
}
