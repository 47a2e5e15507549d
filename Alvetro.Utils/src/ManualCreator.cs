/*
 * Builds a PDF manual from titled pages of named text items with optional JPEG screenshots, and
 * also renders controls to JPEG bytes and computes an escape-time fractal as raw RGB bytes. The
 * CreateManual overloads convert their input step by step into ManualItem lists and end in the
 * last overload. That overload writes a front page, then content pages through AddManualPage, then
 * a table of contents after the front page. Only then does it add footers and headers, so they
 * reach the contents page and use the final page count. The static m_bIndexForAllItems is set on
 * each CreateManual call and read by AddManualPage, and each item's Height is used before and
 * after its Draw.
 */
namespace Alvetro.Utils
{
    using Alvetro.Common.MGeometry;
    using Alvetro.Utils.Properties;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public class ManualCreator
    {
        /// <summary>
        /// Static, so it keeps the value passed to the most recent CreateManual call; AddManualPage
        /// reads it to decide whether every item gets its own outline entry.
        /// </summary>
        private static bool m_bIndexForAllItems = false;
        private const int MaxIte = 250;
        /// <summary>
        /// Picks the exponent in DifZ: 2 gives z*z + c, 3 gives z*z*z + c, and any other value
        /// gives z + c.
        /// </summary>
        public static int m_nFactor = 2;
        private static object m_colorLock = new object();

        /// <summary>
        /// One iteration step selected by m_nFactor; its (z, c) signature matches the getZValue
        /// delegate taken by GetFractalImage.
        /// </summary>
        private static Complex DifZ(Complex z, Complex c)
        {
            if (m_nFactor == 2)
            {
                return ((z * z) + c);
            }
            if (m_nFactor == 3)
            {
                return (((z * z) * z) + c);
            }
            return (z + c);
        }

        /// <summary>
        /// Builds text starting with "\r \n" and adding one "Name : \tDescription" line per
        /// property; line breaks in a description become "\r\t", so continuation lines are
        /// tab-indented under their property.
        /// </summary>
        public static string TextFromDynamicPropertyGrid(ICustomTypeDescriptor dynamicGridContent)
        {
            string result = "\r \n";
            foreach (PropertyDescriptor property in dynamicGridContent.GetProperties())
            {
                result = result + property.Name + " : \t" + property.Description.Replace("\n", "\r\t") + "\n";
            }
            return result;
        }

        /// <summary>
        /// Draws footers on every page except index 0, which is the front page. vLines needs at
        /// least two entries: index 0 goes on the upper left line and index 1 on the lower one. The
        /// label uses i + 1, so page index 1 of 5 reads "Page 2/5", and each page's timestamp is
        /// taken when that page is drawn.
        /// </summary>
        public static void AddFootnote(PdfFile pdfRaport, List<string> vLines)
        {
            for (int i = 1; i < pdfRaport.Pages.Count; i++)
            {
                PdfFile.PdfPage page = pdfRaport.Pages[i];
                page.setFont(pdfRaport.getSimpleFont("Helvetica"), 8.0);
                page.setLineWidth(1.0);
                page.drawLine(30.0, 40.0, PdfFile.pageSize.A4.x - 30.0, 40.0);
                page.writeString((PdfFile.pageSize.A4.x - 30.0) - 120.0, 30.0, "Page " + (i + 1).ToString() + "/" + pdfRaport.Pages.Count.ToString(), false, 100.0);
                page.writeString((PdfFile.pageSize.A4.x - 30.0) - 120.0, 20.0, "Created " + DateTime.Now.ToString(), false, 100.0);
                page.writeString(30.0, 30.0, vLines[0], false, 100.0);
                page.writeString(30.0, 20.0, vLines[1], false, 100.0);
            }
        }

        /// <summary>
        /// Lays out one manual entry. The key is a '/'-separated path whose last segment becomes
        /// the title. The image is drawn at two thirds of the usable width, and items are stacked
        /// downward, with a new page started whenever an item would end below 50.
        /// </summary>
        private static void AddManualPage(ref PdfFile pdfManual, KeyValuePair<string, List<KeyValuePair<string, ManualItem>>> pageItem, Dictionary<string, byte[]> vImages)
        {
            PdfFile.PdfPage page = pdfManual.addPage(PdfFile.pageSize.A4);
            string[] vWords = pageItem.Key.Split(new char[] { '/' });
            string key = vWords.Last<string>();
            // Any path segment containing "Tab: " puts the page under the "Tab Window" outline
            // node instead of at the top level of the contents.
            bool bInTab = vWords.Where<string>(x => x.Contains("Tab: ")).Count<string>() > 0;
            string title = key.Replace("Tab: ", "");
            PdfFile.PdfOutline addChild;
            if (bInTab)
            {
                // Walks the outline one segment at a time, so "Settings/Tab: General" gives Tab
                // Window > Settings > General, with the "Tab: " prefix removed from each name.
                addChild = pdfManual.getTableOfContent().getChild("Tab Window");
                for (int i = 0; i < vWords.Length - 1; i++)
                {
                    addChild = addChild.getChild(vWords[i].Replace("Tab: ", ""));
                }
                addChild.addChild(vWords.Last<string>().Replace("Tab: ", ""), page);
            }
            else
            {
                addChild = pdfManual.getTableOfContent().addChild(title, page);
            }
            page.setFont(pdfManual.getSimpleFont("Helvetica-Bold"), 20.0);
            double height = PdfFile.pageSize.A4.y - 100.0;
            page.writeString(30.0, height, title, false, 100.0);
            byte[] img = null;
            // The image is looked up by the full path first and then by the last segment alone; a
            // key that is present but maps to null leaves img null and no image is drawn.
            if (vImages.ContainsKey(pageItem.Key))
            {
                img = vImages[pageItem.Key];
            }
            else if (vImages.ContainsKey(key))
            {
                img = vImages[key];
            }
            if (pageItem.Key.Equals("Main"))
            {
                // The "Main" page always takes the first image in the dictionary's enumeration
                // order; on an empty dictionary the default pair's Value is null, so no image is
                // drawn.
                img = vImages.FirstOrDefault<KeyValuePair<string, byte[]>>().Value;
            }
            if (img != null)
            {
                MemoryStream stream = new MemoryStream(img);
                PdfFile.PdfImage image = pdfManual.addJpegImage(stream);
                double aspectRatio = ((double)image.width) / ((double)image.height);
                // Two thirds of the width between the 30-point margins; on a page 600 wide this is
                // (600 - 60) / 3 * 2 = 360, and the height follows from the aspect ratio.
                double imageWidth = ((PdfFile.pageSize.A4.x - 60.0) / 3.0) * 2.0;
                double imageHeight = imageWidth / aspectRatio;
                // The image spans from A4.y - 110 down by imageHeight; height becomes its lower
                // edge, and the items start 5 below it.
                height = (PdfFile.pageSize.A4.y - 110.0) - imageHeight;
                page.drawImage(30.0, height, imageWidth, imageHeight, image);
            }
            height -= 5.0;
            foreach (var tuple in pageItem.Value)
            {
                double itemHeight = tuple.Value.Height();
                // Items are never split: if one does not fit above the 50-point bottom margin it
                // moves whole to a new page, which gets no outline entry of its own.
                if ((height - itemHeight) < 50.0)
                {
                    page = pdfManual.addPage(PdfFile.pageSize.A4);
                    height = PdfFile.pageSize.A4.y - 100.0;
                }
                page.setFont(pdfManual.getSimpleFont("Helvetica-Bold"), 10.0);
                string itemName = tuple.Key.Split(new char[] { '/' }).Last<string>();
                // Item entries hang under the outline node of the page (or tab path) made above,
                // even when the item lands on a continuation page.
                if (m_bIndexForAllItems)
                {
                    addChild.addChild(itemName, page);
                }
                // The assignment inside the call lowers height by 15 for the bold name line before
                // it is written, so Draw starts its text beneath the name.
                page.writeString(30.0, height = height - 15.0, itemName.Replace("MainForm/", "").Replace("Tab: ", ""), false, 100.0);
                tuple.Value.Draw(pdfManual, page, height);
                // This Height call comes after Draw; for SimpleManualItem, Draw has replaced its
                // lines with the wrapped ones, so this value can be larger than the one checked
                // before the page-break decision.
                height -= tuple.Value.Height();
                height -= 10.0;
            }
        }

        /// <summary>
        /// Draws a header on every page except index 0: a logo scaled to 25 points high, a 1-point
        /// black rule with a 3-point gray rule 2 points below it, the centred title, and a
        /// right-aligned page number.
        /// </summary>
        public static void AddTopnote(PdfFile pdfRaport, string sTopTitle)
        {
            Bitmap logoBitmap = Resources.Logo_150x57;
            // The bitmap is re-encoded as JPEG into a rewound stream because the PDF image call
            // here reads JPEG data from a stream.
            PdfFile.PdfImage logoImage = pdfRaport.addJpegImage(Bmp2MemoryStream(logoBitmap, ImageFormat.Jpeg));
            // Scale divisor that brings the logo to 25 high; a 150x57 bitmap gives 57 / 25 = 2.28
            // and a drawn size of 65x25 after the int truncation.
            double logoScale = ((double)logoBitmap.Height) / 25.0;
            Size size = new Size((int)(logoBitmap.Width / logoScale), (int)(logoBitmap.Height / logoScale));
            for (int i = 1; i < pdfRaport.Pages.Count; i++)
            {
                PdfFile.PdfPage page = pdfRaport.Pages[i];
                page.drawImage(30.0, (PdfFile.pageSize.A4.y - size.Height) - 10, (double)size.Width, (double)size.Height, logoImage);
                page.setLineWidth(1.0);
                page.drawLine(30.0, ((double)((PdfFile.pageSize.A4.y - size.Height) - 12)), PdfFile.pageSize.A4.x - 30.0, ((double)((PdfFile.pageSize.A4.y - size.Height) - 12)));
                page.setColor(Color.Gray);
                page.setLineWidth(3.0);
                page.drawLine(30.0, ((double)((PdfFile.pageSize.A4.y - size.Height) - 14)), PdfFile.pageSize.A4.x - 30.0, ((double)((PdfFile.pageSize.A4.y - size.Height) - 14)));
                page.setColor(Color.Black);
                page.setFont(pdfRaport.getSimpleFont("Helvetica-Bold"), 14.0);
                page.writeString((PdfFile.pageSize.A4.y - size.Height) - 9.0, PdfFile.TextPlacement.Center, sTopTitle);
                int labelOffset = 30;
                // From index 10 on the label reads "Page 11" or more, so it moves 5 further left
                // to fit the extra digit.
                if (i >= 10)
                {
                    labelOffset += 5;
                }
                page.setFont(pdfRaport.getSimpleFont("Helvetica"), 10.0);
                page.writeString((PdfFile.pageSize.A4.x - 30.0) - labelOffset, (PdfFile.pageSize.A4.y - size.Height) - 9.0, "Page " + (i + 1).ToString(), false, 100.0);
            }
        }

        /// <summary>
        /// The stream is rewound after Save so the caller reads the encoded image from its start
        /// instead of from the end.
        /// </summary>
        private static MemoryStream Bmp2MemoryStream(Bitmap bmp, ImageFormat format)
        {
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, format);
            ms.Position = 0L;
            return ms;
        }

        /// <summary>
        /// Turns ManualPage objects into the string dictionaries. ToDictionary throws
        /// ArgumentException if two pages share m_sUniqTitle, and pages built without an image give
        /// a null entry, which AddManualPage treats as no image.
        /// </summary>
        public static void CreateManual(string sLocation, string sReportTitle, List<ManualPage> vPages)
        {
            Dictionary<string, List<KeyValuePair<string, string>>> vPagesData = vPages.ToDictionary(key => key.m_sUniqTitle, value => value.m_vItems.Select(item => new KeyValuePair<string, string>(item.m_sItemName, item.m_sItemDescription)).ToList());
            Dictionary<string, byte[]> vImages = vPages.ToDictionary(key => key.m_sUniqTitle, value => value.m_vImage);
            CreateManual(sLocation, sReportTitle, vPagesData, vImages);
        }

        /// <summary>
        /// Wraps each description string in a SimpleManualItem with no extra left margin and always
        /// turns off per-item outline entries.
        /// </summary>
        public static void CreateManual(string sLocation, string sReportTitle, Dictionary<string, List<KeyValuePair<string, string>>> vPages, Dictionary<string, byte[]> vImages)
        {
            Dictionary<string, List<KeyValuePair<string, ManualItem>>> vManualPages = new Dictionary<string, List<KeyValuePair<string, ManualItem>>>();
            foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> pair in vPages)
            {
                List<KeyValuePair<string, ManualItem>> value = pair.Value.Select<KeyValuePair<string, string>, KeyValuePair<string, ManualItem>>(kvv => new KeyValuePair<string, ManualItem>(kvv.Key, new SimpleManualItem(kvv.Value))).ToList<KeyValuePair<string, ManualItem>>();
                vManualPages.Add(pair.Key, value);
            }
            CreateManual(sLocation, sReportTitle, vManualPages, vImages, false);
        }

        /// <summary>
        /// Shows a wait dialog and pumps messages once so it paints before the blocking PDF work.
        /// If the output file or the PdfFile cannot be created, it closes what was opened and
        /// returns without any error reaching the caller.
        /// </summary>
        public static void CreateManual(string sLocation, string sReportTitle, Dictionary<string, List<KeyValuePair<string, ManualItem>>> vPages, Dictionary<string, byte[]> vImages, bool bIndexForAllItems = false)
        {
            m_bIndexForAllItems = bIndexForAllItems;
            Form waitForm;
            EMessageBox.Show("Generating Manual", "Please Wait...", MessageIcon.information, false, out waitForm);
            Application.DoEvents();
            FileStream f = null;
            PdfFile pdfManual;
            try
            { 
                f = new FileStream(sLocation, FileMode.Create);
                pdfManual = new PdfFile(f, EUtil.GetApplicationName() + " version " + Application.ProductVersion);
            }
            catch (Exception)
            {
                if (f != null)
                    f.Close();
                if (waitForm != null)
                    waitForm.Close();
                return;
            }
            pdfManual.title = EUtil.GetApplicationName() + " manual";
            pdfManual.author = Application.CompanyName;
            pdfManual.subject = sReportTitle;
            // The front page is kept so the contents page can be inserted right after it once
            // every outline entry exists.
            PdfFile.PdfPage firstPage = AddManualFrontPage(pdfManual, sReportTitle);
            foreach (KeyValuePair<string, List<KeyValuePair<string, ManualItem>>> item in vPages)
            {
                AddManualPage(ref pdfManual, item, vImages);
            }
            // Runs after all content pages because the contents page is built from the outline
            // entries added by AddManualPage.
            pdfManual.AddTOCPageAfter(firstPage, PdfFile.pageSize.A4, null);
            // Footer text is the application name plus the report title with that name removed and
            // trimmed, so "App User Guide" becomes "User Guide".
            AddFootnote(pdfManual, new List<string> { EUtil.GetApplicationName(), sReportTitle.Replace(EUtil.GetApplicationName(), "").Trim() });
            // Headers and footers come last so they include the inserted contents page and the
            // final page count.
            AddTopnote(pdfManual, sReportTitle);
            // The PDF is closed before its FileStream so its output is finished before the file
            // handle is released.
            pdfManual.Close();
            f.Close();
            if(waitForm != null)
               waitForm.Close();
        }

        /// <summary>
        /// Plain additive step z + c, the same result as DifZ's fallback case.
        /// </summary>
        private Complex GetZValue(Complex z, Complex c)
        {
            return (z + c);
        }

        /// <summary>
        /// Renders a control into a 24-bit bitmap of at least 1x1 and encodes it as JPEG at quality
        /// 95, using the last installed encoder whose MIME type is image/jpeg.
        /// </summary>
        public static byte[] FormToImage(Control frm)
        {
            Bitmap image = new Bitmap(Math.Max(1, frm.Width), Math.Max(1, frm.Height), PixelFormat.Format24bppRgb);
            frm.DrawToBitmap(image, new Rectangle(0, 0, frm.Width, frm.Height));
            MemoryStream stream = new MemoryStream();
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo encoder = null;
            foreach (ImageCodecInfo codecInfo in encoders)
            {
                if (codecInfo.MimeType.ToLower() == "image/jpeg")
                {
                    encoder = codecInfo;
                }
            }

            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = new EncoderParameter(Encoder.Quality, 95L);
            image.Save(stream, encoder, encoderParams);
            // GetBuffer returns the stream's whole backing array, which can be longer than the
            // written data, so it is cut down to Length to return only the encoded bytes.
            var b = stream.GetBuffer();
            int length = (int)stream.Length;
            Array.Resize(ref b, length);
            return b;
        }

        /// <summary>
        /// Samples numberOfColors colours along a gradient of seven RGB stops placed at positions 0
        /// to 1. Sample i is taken at i / numberOfColors, so with 4 colours the positions are 0,
        /// 0.25, 0.5 and 0.75 and the last stop itself is never reached.
        /// </summary>
        private static List<Color> GetPalette(int numberOfColors)
        {
            List<EVector3D> data = new List<EVector3D>
            {
        new EVector3D(37.0, 74.0, 127.0),
        new EVector3D(0.0, 255.0, 255.0),
        new EVector3D(0.0, 255.0, 0.0),
        new EVector3D(255.0, 255.0, 0.0),
        new EVector3D(255.0, 0.0, 0.0),
        new EVector3D(255.0, 0.0, 128.0),
        new EVector3D(128.0, 0.0, 255.0)
            };
            List<double> indexes = new List<double> { 0.0, 0.16, 0.32, 0.48, 0.64, 0.8, 1.0 };
            List<Color> palette = new List<Color>();
            for (int i = 0; i < numberOfColors; i++)
            {
                EVector3D vectord = Geometry.PointAlongLine(data, indexes, ((double)i) / ((double)numberOfColors));
                palette.Add(Color.FromArgb(0xff, (int)vectord.x, (int)vectord.y, (int)vectord.z));
            }
            return palette;
        }

        /// <summary>
        /// Maps the pixel grid onto the square from -1 to 1 on both axes and iterates getZValue
        /// from each pixel with a fixed c until |z| reaches 2 or the cap. The colour is picked by
        /// iteration count and blended with its neighbours. With width 200, dW is 0.01 and drawX
        /// runs from -100 to 99, giving real parts from -1.0 to 0.99.
        /// </summary>
        public static byte[] GetFractalImage(int nMaxIterations, List<Color> vColors, int nWidth, int nHeight, Complex c, Func<Complex, Complex, Complex> getZValue)
        {
            int nH = (int)(nHeight / 2.0);
            int nW = (int)(nWidth / 2.0);
            int y1 = (int)(0 - nH);
            int y2 = (int)nH;
            int nXStart = 0 - nW;
            int nXEnd = nW;
            double dW = 2.0 / ((double)nWidth);
            double dH = 2.0 / ((double)nHeight);
            Color[,] vImgColors = new Color[nWidth, nHeight];
            // Rows run in parallel, from y1 inclusive to y2 exclusive, and each call writes only
            // its own row's cells; the lock below serialises the colour lookup and the write.
            Parallel.For(y1, y2, delegate (int y) {
                for (int drawX = nXStart; drawX < nXEnd; drawX++)
                {
                    double imaginary = dH * ((double)y);
                    Complex z = new Complex(dW * ((double)drawX), imaginary);
                    int iteration = 0;
                    // Holds |z| from before the last step; the loop only steps while |z| < 2, so
                    // this stays below 2 and drives the blend weight.
                    double Rcons = 0.0;
                    while (z.Length < 2.0)
                    {
                        Rcons = z.Length;
                        z = getZValue(z, c);
                        iteration++;
                        // This caps iteration at nMaxIterations - 1, which keeps vColors[iteration] in range
                        // for a list of nMaxIterations colours.
                        if (iteration >= (nMaxIterations - 1))
                        {
                            break;
                        }
                    }

                    Color color;
                    lock (vImgColors)
                    {
                        // Blend weight 0.5 * Rcons, which lies in [0, 1); for example Rcons 1.2
                        // gives 0.6, placing the colour 60% of the way from the iteration+1 colour
                        // (position 0) to the iteration-1 colour (position 1).
                        double colorIndex = (50.0 * Rcons) * 0.01;
                        color = vColors[iteration];
                        // Blending reads vColors[iteration - 1] and vColors[iteration + 1], so it only runs
                        // when both neighbours exist. vColors therefore needs at least
                        // nMaxIterations entries, or vColors[iteration] fails when the loop hits its
                        // cap.
                        if ((iteration >= 2) && (iteration < (nMaxIterations - 2)))
                        {
                            List<EVector3D> data = new List<EVector3D>();
                            Color neighbourColor = vColors[iteration + 1];
                            data.Add(new EVector3D((double)neighbourColor.R, (double)vColors[iteration + 1].G, (double)vColors[iteration + 1].B));
                            neighbourColor = vColors[iteration - 1];
                            data.Add(new EVector3D((double)neighbourColor.R, (double)vColors[iteration - 1].G, (double)vColors[iteration - 1].B));
                            List<double> indexes = new List<double> { 0.0, 1.0 };
                            EVector3D vectord = Geometry.PointAlongLine(data, indexes, colorIndex);
                            color = Color.FromArgb(0xff, (int)vectord.x, (int)vectord.y, (int)vectord.z);
                        }
                        vImgColors[drawX + nW, y + nH] = color;
                    }
                }
            });
            // Flattens the grid row by row, with y index 0 (the most negative imaginary part)
            // first, as 3 bytes per pixel in R, G, B order with no padding.
            byte[] vImgData = new byte[(nWidth * nHeight) * 3];
            int vIndex = 0;
            for (int i = 0; i < nHeight; i++)
            {
                for (int j = 0; j < nWidth; j++)
                {
                    vImgData[vIndex++] = vImgColors[j, i].R;
                    vImgData[vIndex++] = vImgColors[j, i].G;
                    vImgData[vIndex++] = vImgColors[j, i].B;
                }
            }
            return vImgData;
        }

        /// <summary>
        /// Writes the application name at size 40, 75 points below the top, and the title at size
        /// 26, 105 points below the top, both centred; returns the page so the contents page can
        /// follow it.
        /// </summary>
        private static PdfFile.PdfPage AddManualFrontPage(PdfFile pdfManual, string title)
        {
            PdfFile.PdfPage page = pdfManual.addPage(PdfFile.pageSize.A4);
            page.setFont(pdfManual.getSimpleFont("Helvetica-Bold"), 40.0);
            page.writeString(PdfFile.pageSize.A4.y - 75.0, PdfFile.TextPlacement.Center, EUtil.GetApplicationName());
            page.setFont(pdfManual.getSimpleFont("Helvetica-Bold"), 26.0);
            page.writeString(PdfFile.pageSize.A4.y - 105.0, PdfFile.TextPlacement.Center, title);
            return page;
        }

        /// <summary>
        /// Greedy wrap against the width A4.x - 60 - extraMargin: trailing words are dropped until
        /// the text fits, that line is added to vWrap, and the words after it are joined and added
        /// as the final line once they fit.
        /// </summary>
        private static void WrapText(PdfFile.PdfPage page, string sLine, ref List<string> vWrap, double extraMargin = 0.0)
        {
            string[] strArray = sLine.Split(new char[] { ' ' });
            double lineWidth = 2147483647.0;
            string str = "";
            string item = "";
            bool wrapping = true;
            int firstWord = 0;
            int length = strArray.Count<string>();
            while (wrapping)
            {
                // lineWidth starts at int.MaxValue so the first pass always runs the shrinking loop.
                while (lineWidth > (PdfFile.pageSize.A4.x - 60.0) - extraMargin)
                {
                    str = "";
                    for (int i = firstWord; i < length; i++)
                    {
                        str = str + strArray[i] + " ";
                    }
                    length--;
                    str = str.TrimEnd(new char[0]);
                    lineWidth = page.TextWidth(str);
                }
                firstWord = length + 1;
                vWrap.Add(str);
                for (int j = firstWord; j < strArray.Count<string>(); j++)
                {
                    item = item + strArray[j] + " ";
                }
                item = item.TrimEnd(new char[0]);
                if (page.TextWidth(item) < ((PdfFile.pageSize.A4.x - 60.0) - extraMargin))
                {
                    vWrap.Add(item);
                    wrapping = false;
                }
            }
        }

        /// <summary>
        /// Base for the items drawn under each bold item name. Draw renders downward from the given
        /// y, and Height reports the vertical space used, which AddManualPage relies on for page
        /// breaks and spacing.
        /// </summary>
        public abstract class ManualItem
        {
            public List<ManualItem> subMenus = new List<ManualItem>();

            protected ManualItem()
            {
            }

            public abstract void Draw(PdfFile pdfManual, PdfFile.PdfPage page, double dy);
            public abstract double Height();
        }

        /// <summary>
        /// Text item with a scaled picture on its left; the text indent is the scaled picture width
        /// plus 10, so a 200-wide bitmap at scale 0.5 pushes the text 110 to the right.
        /// </summary>
        public class ImageManualItem : SimpleManualItem
        {
            private Bitmap bm;
            private double scale;

            public ImageManualItem(string msg, Bitmap b, double scale) : base(msg, (b.Width * scale) + 10.0)
            {
                this.bm = b;
                this.scale = scale;
            }

            /// <summary>
            /// Captures the control onto a white-cleared bitmap of at least 1x1, so areas the
            /// control leaves unpainted come out white.
            /// </summary>
            public ImageManualItem(string msg, Control b, double scale) : base(msg, (b.Width * scale) + 10.0)
            {
                this.bm = new Bitmap(Math.Max(1, b.Width), Math.Max(1, b.Height));
                Graphics.FromImage(this.bm).Clear(Color.White);
                b.DrawToBitmap(this.bm, new Rectangle(0, 0, b.Width, b.Height));
                this.scale = scale;
            }

            public override void Draw(PdfFile pdfManual, PdfFile.PdfPage page, double yOffset)
            {
                PdfFile.PdfImage image = pdfManual.addImage(this.bm);
                // The picture's top sits 5 below yOffset, and the text is started 5 lower as well
                // so both align at the same top.
                page.drawImage(30.0, (yOffset - (this.bm.Height * this.scale)) - 5.0, this.bm.Width * this.scale, this.bm.Height * this.scale, image);
                base.Draw(pdfManual, page, yOffset - 5);
            }

            public override double Height()
            {
                // Taller of text and picture plus 5; three text lines (30) beside a 100-high
                // bitmap at scale 0.5 gives max(30, 50) + 5 = 55.
                return (Math.Max(base.Height(), this.bm.Height * this.scale) + 5.0);
            }
        }

        /// <summary>
        /// Text item drawn at 10 points per line. A line holding a tab is split into a name column
        /// and a value, and all values are aligned after the widest name in the item; values too
        /// wide for the page are word-wrapped.
        /// </summary>
        public class SimpleManualItem : ManualItem
        {
            private double extraLeftMargin;
            private string[] vLines;

            public SimpleManualItem(string msg, double extraLeftMargin)
            {
                this.extraLeftMargin = extraLeftMargin;
                // Splits on each newline character separately and drops empty pieces, so
                // "a\r\n\r\nb" yields just "a" and "b", and blank lines never take up height.
                this.vLines = msg.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }

            public SimpleManualItem(string msg)
            {
                this.vLines = msg.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }

            public override void Draw(PdfFile pdfManual, PdfFile.PdfPage page, double yOffset)
            {
                page.setFont(pdfManual.getSimpleFont("Helvetica"), 10.0);
                double nNameWidth = 0.0;
                List<string> vDrawnLines = new List<string>();
                foreach (string line in this.vLines)
                {
                    // First pass: finds the widest name so every value in this item starts at the
                    // same x.
                    int index = line.IndexOf('\t');
                    if (index >= 0)
                    {
                        nNameWidth = Math.Max(nNameWidth, page.TextWidth(line.Substring(0, index)));
                    }
                }
                foreach (string line in this.vLines)
                {
                    List<string> vLinesBreak = new List<string>();
                    // The "Description: " prefix is removed wherever it occurs before the tab
                    // split.
                    string lineText = line.Replace("Description: ", "");
                    int index = lineText.IndexOf('\t');
                    double nExtraLeftMargin = this.extraLeftMargin;
                    if (index >= 0)
                    {
                        string name = lineText.Substring(0, index);
                        lineText = lineText.Substring(index + 1);
                        page.writeString(30.0 + this.extraLeftMargin, yOffset - 10.0, name, false, 100.0);
                        nExtraLeftMargin += nNameWidth;
                    }
                    // Wraps when the text plus the 60 points of side margins plus the indent
                    // reaches the page width; each break is made before the next word would
                    // overflow.
                    if (page.TextWidth(lineText) + 60.0 + nExtraLeftMargin >= page.Width)
                    {
                        string[] vWords = lineText.Split(new char[] { ' ' });
                        string newString = "";
                        for (int i = 0; i < vWords.Length; i++)
                        {
                            newString = newString + vWords[i] + " ";
                            // The last word always flushes what is left, so no words are lost even
                            // when the final piece is short.
                            if (i + 1 >= vWords.Length)
                            {
                                vLinesBreak.Add(newString);
                            }
                            else if (page.TextWidth(newString) + 60.0 + nExtraLeftMargin + page.TextWidth(vWords[i + 1]) >= page.Width)
                            {
                                vLinesBreak.Add(newString);
                                newString = "";
                            }
                        }
                    }
                    else
                    {
                        vLinesBreak.Add(lineText);
                    }
                    foreach (string lineToDraw in vLinesBreak)
                    {
                        double textWidth = page.TextWidth(lineToDraw);
                        // Passes whether the line is still wider than the usable width, together
                        // with the width left after the indent, to writeString.
                        page.writeString(30.0 + nExtraLeftMargin, yOffset - 10.0, lineToDraw, textWidth > (PdfFile.pageSize.A4.x - 60.0), (PdfFile.pageSize.A4.x - 60.0) - nExtraLeftMargin);
                        yOffset -= 10.0;
                        vDrawnLines.Add(lineToDraw);
                    }
                }
                // Stores the wrapped lines so later Height calls count the lines actually drawn; a
                // second Draw wraps these stored lines again.
                this.vLines = vDrawnLines.ToArray();
            }

            public override double Height()
            {
                // Ten points per stored line; a message with no non-empty lines gives 0.
                return (this.vLines.Count<string>() * 10);
            }
        }

        /// <summary>
        /// Input record for the ManualPage overload of CreateManual: the title becomes the page key
        /// and path ('/'-separated, "Tab: " segments nest in the outline), and the image bytes are
        /// read as JPEG.
        /// </summary>
        public class ManualPage
        {
            public List<ManualPageItem> m_vItems;
            public string m_sUniqTitle;
            public byte[] m_vImage;

            public ManualPage(string sUniqTitle, List<ManualPageItem> vItems)
            {
                this.m_sUniqTitle = sUniqTitle;
                this.m_vItems = vItems;
            }

            public ManualPage(string sUniqTitle, List<ManualPageItem> vItems, byte[] vImage)
            {
                this.m_sUniqTitle = sUniqTitle;
                this.m_vItems = vItems;
                this.m_vImage = vImage;
            }

            /// <summary>
            /// One named entry; the name is drawn bold and the description becomes the
            /// SimpleManualItem text beneath it.
            /// </summary>
            public class ManualPageItem
            {
                public string m_sItemDescription;
                public string m_sItemName;

                public ManualPageItem()
                {
                }
            }
        }

        /// <summary>
        /// Groups a Complex parameter with a size and an exponent factor, which defaults to 2 like
        /// m_nFactor.
        /// </summary>
        private class Combyte
        {
            public Complex par;
            public int size;
            public int nFactor = 2;

            public Combyte(Complex par, int nFactor, int size)
            {
                this.par = par;
                this.nFactor = nFactor;
                this.size = size;
            }
        }
    }
}
