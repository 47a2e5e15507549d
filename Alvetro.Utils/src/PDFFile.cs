/*
 * Writes a PDF 1.4 document straight to a Stream. Pages, fonts, outlines and other objects are
 * registered with the PdfFile as they are created, and Close later writes them out. Drawing calls
 * on a page append operator text to that page's own content stream. Font widths are measured as
 * text is written and are emitted only when the font object is written during Close. Images are
 * written to the output immediately when no object is open. Close writes every object still
 * pending in two passes, then the cross-reference table and trailer; optional RC4 security
 * encrypts strings and streams per object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using System.IO.Compression;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using Alvetro.Common.MGeometry;
using Alvetro.Utils.PDFObjects;

namespace Alvetro.Utils
{
    /// <summary>
    /// PDF writer. The constructor emits the header and creates the page-tree, procedure-set,
    /// catalog and info objects, in that order, as objects 1 to 4. Later objects receive the next
    /// IDs in creation order. Close skips any object whose objectPos was already set, so an image
    /// written at add time is not written a second time.
    /// </summary>
    public class PdfFile
    {
        /// <summary>
        /// Builds a sample document that exercises many of the writer's features: front page,
        /// metadata, security, a table, outlines, arcs, rotated centimetre-scaled text, a generated
        /// image, a contents page and the page template. Nothing is written when
        /// EFile.writeFileStream yields null.
        /// </summary>
        public static void CREATE_TEST_PDF(string fn)
        {
            Stream str = EFile.writeFileStream(fn);
            if (str == null) return;

            PdfFile pw = new PdfFile(str);

            // These non-ASCII characters make outString write the Creator entry as UTF-16 with a
            // two-byte prefix instead of ASCII.
            pw.appName = "ÆØÅ";

            // Metadata
            PdfMetadata metadata = pw.addMetadata();
            // Metadata text is buffered in the stream object and compressed when Close writes it;
            // it is not encrypted even though security is added next.
            metadata.appendString("This is a test\n");

            // Encryption settings
            PdfEncrypt e = pw.addSecurity();
            // The flags start at -1 with the low two bits cleared (-4); clearing EverythingButView
            // (61) leaves -64, which is the P value written.
            e.secureDisallow(PdfEncrypt.CodeFlags.EverythingButView);

            // The settings fetch their two fonts through getSimpleFont, so those font objects
            // exist from here on. ItemsPerPage of 35 governs the contents pagination later.
            TOCSettings tocSettings = TOCSettings.GetAlvetroStyleTOCSettings(pw);


            // With a null image neither the photo nor the wave is drawn; only the centred title,
            // subtitle, author and date lines are written.
            pw.AddAlvetroStyleFrontPage(null, "Title", "Subtitle", "Authors");



            // Page 1: test everyting
            PdfPage p1 = pw.addPage(PdfFile.pageSize.A4);
            PdfPage p2 = pw.addPage(PdfFile.pageSize.A4);
            
            // Returns the existing Helvetica font object if one was already created, so repeated
            // calls share one font resource.
            Alvetro.Utils.PdfFile.PdfFont ff = pw.getSimpleFont("Helvetica");
            p1.setFont(ff, 10);
            // A 3×3 table at x = 93 whose top row sits near Height − 150 ≈ 691.89 and whose width
            // is Width − 186 ≈ 409.28 points. p2's dimensions equal p1's because both are A4.
            p1.CreateTable(93, p2.Height - 150, p2.Width - 186, new[,] { { "A", "B", "C" }, { "D", "E", "F" }, { "G", "H", "I" } });
            
            
            // Outlines
            PdfOutline ol = pw.getTableOfContent();
            ol.addChild("Node 1");
            // Node 2 has no destination, so the contents page shows it without a page number,
            // while its child Node 2.1 links to p1.
            ol.addChild("Node 2").addChild("Node 2.1", p1);

            // Builds a 260-character title (26 letters, ten times) to exercise the clipping in the
            // contents pages.
            string sLongText = "";
            for (int i = 0; i < 10; i++)
            {
                for (char c = 'a'; c <= 'z'; c++)
                {
                    sLongText += c;
                }
            }
            ol.addChild(sLongText, p2);
            ol.addChild("Node 4", p2);
            // Chained children without destinations appear indented in the contents but carry no
            // page number or link.
            ol.addChild("Node 5", p2).addChild("Node 5.1").addChild("Node 5.1.1");
            ol.addChild("Node 6", p2);
            
            // Leaving p2's content uncompressed keeps its drawing operators readable in the
            // output.
            p2.pageCompressType = compressTypes.None;

            p2.setColor(Color.Green);
            // A quarter-to-full sweep of 270° is drawn as six 45° Bézier segments starting at
            // (180, 100).
            p2.calcArc(100, 100, 80, 0, 270, PdfPage.strokeType.FillAndStroke);
            p2.setColor(Color.Blue);
            p2.calcArc(100, 100, 70, 0, 180, PdfPage.strokeType.FillAndStroke);
            p2.setColor(Color.Red);
            // A negative sweep runs clockwise, so this red half-disc covers the lower half of the
            // circle.
            p2.calcArc(100, 100, 60, 0, -180, PdfPage.strokeType.FillAndStroke);
            p2.setColor(Color.Black);
            p2.calcArc(100, 100, 50, 90, -180, PdfPage.strokeType.FillAndStroke);

            // Everything up to restoreState runs in a rotated, centimetre-scaled coordinate
            // system; the Q also resets colour, line width, dash pattern and PDF font.
            p2.saveState();
            // Together with the following rotation, a point (x, y) lands at (Width − y, x), so
            // text runs upward along the right page edge.
            p2.translate(p2.Width, 0);
            p2.rotateDeg(-90);
            // After this, one user unit equals 28.35 points (one centimetre), so font size 3 means
            // 3 cm and line width 0.1 means 1 mm.
            p2.scaleTo_cm();

            p2.setFont(ff, 3);
            p2.writeString(0, 10, "Hello World");

            p2.setLineWidth(.1);
            // TextWidth returns em widths times the current font size, so the underline is
            // measured in the same centimetre units as the text.
            p2.drawLine(0, 10, p2.TextWidth("Hello World"), 10);

            p2.setLineDashStyle(PdfPage.DashStyle.DashDotDot);
            p2.drawLine(0, 0, 20, 20);

            string s = "ÆØÅ ";
            // Appends characters 170 to 179, which are encoded to single bytes through code page
            // 1252 when written.
            for (int c = 170; c < 180; c++) s = s + (char)c;
            p2.writeString(0, 5, s);

            p2.restoreState();


            // A 128×128 RGB buffer needs 49152 bytes; red grows with the row index and green with
            // the column index, e.g. x = 127 gives green 254.
            byte[] d = new byte[128 * 128 * 3];
            int pos = 0;
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    d[pos++] = (byte)(y << 1);
                    d[pos++] = (byte)(x << 1);
                    d[pos++] = (byte)(0);
                }

            // Written at once because no object is open; it is not placed on any page but is
            // listed in the shared XObject resources.
            pw.addImage(d, 128, 128);

            //Fill TOC with content.
            pw.AddTOCPageAfter(p2, PdfFile.pageSize.A4, tocSettings);

            // Runs after the contents pages exist so that the "Page i of n" footers count them
            // too; page index 0 (the front page) is skipped.
            pw.ApplyAlvetroTemplate("proj name");
            // Finish
            pw.Close();


        }
        /// <summary>
        /// Depth-first walk that flattens the outline tree into contents entries. A node with a
        /// null title (the root) adds no entry and does not deepen the indent, so top-level
        /// children get indent 0, their children 1, and so on.
        /// </summary>
        void collectOutlines(List<IndexPage.TOCItem> res, PdfOutline ol, int indent)
        {
            if (ol.title != null)
            {
                res.Add(new IndexPage.TOCItem(ol, indent));
                indent++;
            }

            foreach (PdfOutline olskip in ol.childs)
                collectOutlines(res, olskip, indent);
        }

        /// <summary>
        /// Builds contents pages from the whole outline tree and inserts them after page. Entries
        /// are grouped per page, each page being chained after the previous one. Drawing is
        /// deferred until all groups exist so that page numbers reflect the final page order. A
        /// null settings uses the defaults.
        /// </summary>
        public void AddTOCPageAfter(PdfPage page, pageSize size, TOCSettings settings = null)
        {
            List<IndexPage.TOCItem> tocItems = new List<IndexPage.TOCItem>();
            if (settings == null)
                settings = new TOCSettings();
            // Guarantees a root, so an empty outline still yields an (empty) contents page.
            if (outlineObj == null)
            {

                outlineObj = new PdfOutline(this, null);
            }
            collectOutlines(tocItems, outlineObj, 0);

            // A page is cut once its list grows past this value, so a full page holds ItemsPerPage
            // + 1 entries. With 35, 80 entries give pages of 36, 36 and 8.
            int itemsPerPage = settings.ItemsPerPage;

            List<IndexPage.TOCItem> pagesItems = new List<IndexPage.TOCItem>();
            PdfPage prevPage = page;
            List<IndexPage> tocPages = new List<IndexPage>();
            foreach (var tocItem in tocItems)
            {
                pagesItems.Add(tocItem);
                if (pagesItems.Count > itemsPerPage)
                {
                    // Each new page is inserted right after the previous contents page, keeping
                    // the pages consecutive and in order.
                    prevPage = new IndexPage(this, size, pagesItems, prevPage);
                    pagesItems = new List<IndexPage.TOCItem>();
                    tocPages.Add((IndexPage)prevPage);
                }
            }
            // Adds the remaining entries; when no page was cut at all, a page is created even with
            // no entries, so at least one contents page always exists.
            if (prevPage == page || pagesItems.Count > 0)
                tocPages.Add(new IndexPage(this, size, pagesItems, prevPage));

            // Drawing happens only now, after every contents page is in the page list, because
            // Create resolves page numbers through the list.
            foreach (var tocPage in tocPages)
            {
                tocPage.Create(settings);
            }
        }

        /// <summary>
        /// Page subclass that draws a block of contents entries. It keeps the page it follows to
        /// decide whether it carries the heading.
        /// </summary>
        private class IndexPage : PdfPage
        {
            private PdfPage prevPage;
            private List<TOCItem> items;

            /// <summary>
            /// Set by Create so Write draws with default settings only if Create was never called.
            /// </summary>
            private bool created = false;
            public class TOCItem
            {
                public PdfOutline ol;
                public int indent;

                public TOCItem(PdfOutline ol, int indent)
                {
                    this.ol = ol;
                    this.indent = indent;
                }
            }
            /// <summary>
            /// Uses the inserting PdfPage constructor, which places this page after prevPage, or
            /// first when prevPage is null.
            /// </summary>
            public IndexPage(PdfFile f, pageSize size, List<TOCItem> items, Alvetro.Utils.PdfFile.PdfPage prevPage) : base(size, f, prevPage)
            {
                this.prevPage = prevPage;
                this.items = items;
            }

            /// <summary>
            /// Falls back to drawing with default settings if the page reaches Close undrawn, then
            /// writes the page dictionary.
            /// </summary>
            public override void Write()
            {
                if (!created)
                    Create();
                base.Write();
            }


            /// <summary>
            /// Draws the heading (first contents page only) and one line per entry: clipped title,
            /// optional page number, link annotation and dot leader. Entries start 140 points below
            /// the top and move down by VerticalSpace.
            /// </summary>
            public void Create(TOCSettings settings = null)
            {
                if(settings == null)
                    settings = new TOCSettings();
                created = true;
                // Pages returns a copy of the list; entry numbers come from positions in it.
                var pages = file.Pages;
                // Only the first page of a chain follows a non-contents page, so only it gets the
                // title, placed 120 points below the top edge.
                if (!(this.prevPage is IndexPage))
                {
                    setFont(file.getSimpleFont("Helvetica-Bold"), 20);
                    setColor(settings.TitelColor);
                    writeString(settings.LeftMargin, Height - 120, settings.Title);
                }
                setFont(file.getSimpleFont("Helvetica"), 10);

                double vPos = Height - 140;
                foreach (TOCItem _tocItem in items)
                {
                    // Each outline level indents 15 points; with LeftMargin 93, indent 1 starts at
                    // 108.
                    double xPosTitle = 15 * _tocItem.indent + settings.LeftMargin;
                    // Also the x where the page label is written. On A4 with margins 93 and 30
                    // this is 595.28 − 93 − 30 = 472.28.
                    double xPosRightLimit = Width - settings.LeftMargin - settings.RightMargin;

                    string sTitle = _tocItem.ol.title;

                    //Clip oversized labels.
                    if (TextWidth(sTitle) > xPosRightLimit - xPosTitle - 10)
                    {
                        double sClipLength = TextWidth(" ...");
                        // Shortens the title two characters per pass until it fits together with
                        // the width reserved for " ...".
                        while (TextWidth(sTitle) + sClipLength > xPosRightLimit - xPosTitle - 10)
                        {
                            sTitle = sTitle.Substring(0, sTitle.Length - 2);
                        }
                    }

                    //Update layout of differnt intent kinds.
                    try
                    {
                        setFont(settings.IndentFont[_tocItem.indent], settings.IndentFontSize[_tocItem.indent]);
                    }
                    catch (Exception)
                    {
                        setFont(file.getSimpleFont("Helvetica"), 10);
                        setColor(0, 0, 0);
                    }

                    writeString(xPosTitle, vPos, sTitle);

                    if (_tocItem.ol.dest != null)
                    {
                        // IndexOf gives -1 for a page not in the list, so the number becomes 0 and
                        // the entry gets no number or link.
                        int nPageNr = pages.IndexOf(_tocItem.ol.dest) + 1;
                        // Entries pointing at the first page (number 1) also get no page number or
                        // link.
                        if (nPageNr > 1)
                        {
                            string prfX = settings.PageLabel;
                            writeString(xPosRightLimit, vPos, prfX + nPageNr.ToString());

                            // The clickable rectangle spans from the title start to the end of the
                            // page label, from 1 point below the baseline to 9 points above it.
                            addReference(xPosTitle, vPos - 1, xPosRightLimit + TextWidth(prfX + nPageNr.ToString()), vPos + 10 - 1,
                                _tocItem.ol.dest);

                            // Moves past the title plus two spaces, then rounds up to a multiple
                            // of the dot width so leaders on different rows line up. With dot
                            // width 2.5, 150.3 becomes 152.5.
                            xPosTitle += TextWidth(sTitle + "  ");
                            xPosTitle = Math.Ceiling(xPosTitle / TextWidth(".")) * TextWidth(".");
                            // Leaves two spaces of gap before the page label; the number of dots
                            // is the remaining span divided by the dot width, rounded down.
                            xPosRightLimit -= TextWidth("  ");

                            string s = "";
                            int nDots = (int)((xPosRightLimit - xPosTitle) / TextWidth("."));
                            for (int i = 0; i < nDots; i++)
                            {
                                s += ".";
                            }

                            writeString(xPosTitle, vPos, s);
                        }
                    }
                    // Moves down one row; with VerticalSpace 17 an A4 page of 36 entries ends
                    // about 600 points below the first row.
                    vPos -= settings.VerticalSpace;
                }
            }
        }

        /// <summary>
        /// Writes the string as ASCII bytes directly to the output stream, bypassing any object
        /// encryption or compression.
        /// </summary>
        protected void writeASCII(string s)
        {
            Byte[] data = System.Text.Encoding.ASCII.GetBytes(s);
            st.Write(data, 0, data.Length);
        }
        protected void write(byte[] bts)
        {
            st.Write(bts, 0, bts.Length);
        }
        protected void write(byte b)
        {
            st.WriteByte(b);
        }
        /// <summary>
        /// The output stream; the byte position is read from it when an object opens and when
        /// writing the xref table, so it must support Position.
        /// </summary>
        Stream st;
        /// <summary>
        /// The object currently between Open and Close. Images are written immediately only while
        /// this is null, so they never interleave with another object.
        /// </summary>
        protected PdfObject openObject;
        private PdfPagesObj pagesObj;
        private PdfProcSet procsetObj;
        private PdfOutline outlineObj;
        protected PdfEncrypt encrypt;
        private PdfRootObject rootObject;
        private PdfObject infoObject;

        /// <summary>
        /// Written through the info object at Close, so these can be changed any time before Close.
        /// </summary>
        public string title = "ALVETRO Pdf Document";
        public string author = "";
        public string subject = "";
        public string appName = "ALVETRO Software";
        /// <summary>
        /// MD5 hash computed once at construction; used twice in the trailer ID and mixed into the
        /// encryption key.
        /// </summary>
        public byte[] docID;
        /// <summary>
        /// Set only by the constructor taking a date; otherwise commonConstruct fills in the
        /// current time.
        /// </summary>
        public DateTime? creationDate;

        public PdfFile(Stream str, string appName)
        {
            this.appName = appName;
            commonConstruct(str);
        }

        /// <summary>
        /// Opens the file with FileMode.Create and writes the header. On failure it asks through
        /// EMessageBox whether to retry: No rethrows the original exception, any other answer tries
        /// again.
        /// </summary>
        public PdfFile(string sFile)
        {
            bool retry = true;
            while (retry)
            {
                retry = false;
                try
                {
                    FileStream fs = new FileStream(sFile, FileMode.Create);
                    commonConstruct(fs);
                }
                catch (Exception ex)
                {
                    if (EMessageBox.Show("Error creating PDF:\nFilename:" + sFile + "\n" + ex.Message + "\n\nRetry?", "Error Creating Report", MessageBoxButtons.YesNo) == DialogResult.No)
                        throw;
                    retry = true;
                }
            }
        }

        public PdfFile(Stream str)
        {
            commonConstruct(str);
        }

        /// <summary>
        /// A fixed creation date makes docID, and thus the trailer ID, repeatable for the same
        /// date.
        /// </summary>
        public PdfFile(Stream str, DateTime creationDate)
        {
            this.creationDate = creationDate;
            commonConstruct(str);
        }

        /// <summary>
        /// Order matters: the date must be set before calcID, the stream before anything is
        /// written, and the four base objects are created last so they become objects 1 to 4.
        /// </summary>
        private void commonConstruct(Stream str)
        {
            if (!creationDate.HasValue)
                creationDate = DateTime.Now;
            // Computed before any object exists because the encryption key derivation reads docID.
            docID = calcID();
            st = str;
            writeASCII("%PDF-1.4\n");
            write(new byte[] { 37, 241, 226, 211, 196, 181, 166, 135, 10 });
            // Page tree, procedure set, catalog and info become objects 1, 2, 3 and 4 in this
            // order.
            pagesObj = new PdfPagesObj(this);
            procsetObj = new PdfProcSet(this);
            rootObject = new PdfRootObject(this);
            infoObject = new PdfInfoObject(this);
        }

        /// <summary>
        /// Hashes the invariant-culture text of the creation date followed by a fixed string.
        /// BinaryWriter prefixes each string with its length, so both strings are part of the
        /// hashed bytes together with their lengths.
        /// </summary>
        private byte[] calcID()
        {
            System.Security.Cryptography.MD5 md = System.Security.Cryptography.MD5.Create();
            md.Initialize();
            MemoryStream mst = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mst);
            bw.Write(creationDate.HasValue ? creationDate.Value.ToString(CultureInfo.InvariantCulture) : DateTime.Now.ToString(CultureInfo.InvariantCulture));
            bw.Write("ALVETRO PDF WRITER");
            bw.Flush();
            mst.Seek(0, SeekOrigin.Begin);
            return md.ComputeHash(mst);
        }

        /// <summary>
        /// Finishes the document: writes every pending object, then the xref table, trailer and
        /// startxref offset, and closes the stream. The PdfFile cannot be used afterwards.
        /// </summary>
        public void Close()
        {
            // The catalog refers to the outline root, so a root must exist even if no outline was
            // added.
            if (outlineObj == null)
                outlineObj = new PdfOutline(this, null);

            // First pass writes every pending non-delayed object. The bound re-reads
            // objects.Count, so length objects created while streams open are written in this same
            // pass.
            for (int i = 0; i < objects.Count; i++)
            {
                PdfObject obj = objects[i];
                if (obj.objectPos == -1 && !obj.delayedWrite)
                {
                    obj.Open(); obj.Write(); obj.Close();
                }
            }
            // Second pass writes the delayed objects (pages and the page tree), after every other
            // object, including those created in the first pass.
            for (int i = 0; i < objects.Count; i++)
            {
                PdfObject obj = objects[i];
                if (obj.objectPos == -1)
                {
                    obj.Open(); obj.Write(); obj.Close();
                }
            }

            // Remembered for the startxref line written at the end.
            long xrefPos = st.Position;
            // The table starts at object 0, so it declares objects.Count + 1 entries, the first
            // being the free entry.
            writeASCII("xref\n0 " + (objects.Count + 1).ToString() + "\n0000000000 65536 f \n");
            foreach (PdfObject obj in objects)
            {
                // Entry n belongs to object n because IDs equal list position plus one; offsets
                // are padded to ten digits, e.g. 1234 becomes 0000001234.
                writeASCII(obj.objectPos.ToString("0000000000") + " 00000 n \n");
            }
            writeASCII("trailer\n");
            // The trailer object only writes its dictionary here; it is never opened, so it gets
            // no obj/endobj wrapper and no xref offset use.
            new PdfTrailer(this).Write();
            writeASCII("startxref\n" + xrefPos.ToString() + "\n%%EOF\n");
            // Closing the output stream here means the caller's stream is closed too.
            st.Close();
        }

        /// <summary>
        /// Page dimensions in points; one_cm and one_inch convert centimetres and inches to points.
        /// </summary>
        public class pageSize
        {
            public double x;
            public double y;

            public pageSize(double X, double Y)
            {
                x = X;
                y = Y;
            }

            /// <summary>
            /// 72 points per inch divided by 2.54 centimetres per inch, about 28.35 points per
            /// centimetre.
            /// </summary>
            public static double one_cm()
            {
                return 28.346456692913385;
            }

            public static double one_inch()
            {
                return 72;
            }

            /// <summary>
            /// Compares both dimensions exactly, so sizes built from the same expressions are
            /// equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is pageSize))
                    return false;
                if (((pageSize)obj).x != x)
                    return false;
                if (((pageSize)obj).y != y)
                    return false;
                return true;
            }

            public override int GetHashCode()
            {
                return x.GetHashCode() ^ y.GetHashCode();
            }

            /// <summary>
            /// 29.7 × 42 cm, i.e. about 841.89 × 1190.55 points, with the height built as twice the
            /// A4 width.
            /// </summary>
            public static pageSize A3 = new pageSize(29.7 * one_cm(), 21.0 * one_cm() * 2);
            public static pageSize A3Landscale = new pageSize(21.0 * one_cm() * 2, 29.7 * one_cm());
            /// <summary>
            /// 21 × 29.7 cm, about 595.28 × 841.89 points.
            /// </summary>
            public static pageSize A4 = new pageSize(21.0 * one_cm(), 29.7 * one_cm());
            public static pageSize A4Landscale = new pageSize(29.7 * one_cm(), 21.0 * one_cm());
            /// <summary>
            /// Half of A4 in each dimension, about 297.64 × 420.94 points.
            /// </summary>
            public static pageSize A5 = new pageSize(21.0 * one_cm() / 2, 29.7 * one_cm() / 2);
            public static pageSize A5Landscale = new pageSize(29.7 * one_cm() / 2, 21.0 * one_cm() / 2);
        }

        /// <summary>
        /// Order here is the page order in the output and the basis for page numbers in contents
        /// entries and footers.
        /// </summary>
        private List<PdfPage> pages = new List<PdfPage>();

        /// <summary>
        /// Returns a new copy on every access, so callers cannot reorder the internal list; each
        /// use allocates.
        /// </summary>
        public List<PdfPage> Pages
        {
            get
            {
                List<Alvetro.Utils.PdfFile.PdfPage> res = new List<Alvetro.Utils.PdfFile.PdfPage>();
                foreach (var page in pages)
                {
                    res.Add(page);
                }
                return res;
            }
        }

        /// <summary>
        /// Every object registers here in its constructor; the position in this list defines its ID
        /// and its place in the xref table.
        /// </summary>
        private List<PdfObject> objects = new List<PdfObject>();

        private PdfMetadata md = null;

        /// <summary>
        /// Creates a new metadata stream and makes it the current one. A previous one stays in the
        /// object list and is still written.
        /// </summary>
        public PdfMetadata addMetadata()
        {
            md = new PdfMetadata(this);
            return md;
        }

        public PdfMetadata appendMetadata()
        {
            // Reuses the current metadata stream, creating one on first use.
            return md ?? addMetadata();
        }

        /// <summary>
        /// The PdfPage constructor appends the page to the end of the page list.
        /// </summary>
        public PdfPage addPage(pageSize size)
        {
            return new PdfPage(size, this);
        }

        /// <summary>
        /// Fixed content-stream fragment appended to pages by the template as the footer graphic.
        /// </summary>
        private string VectorWave = "q 0.1 0 0 0.1 0 0 cm\nq\n360 829.156 m\n360 360 l\n5590 360 l\n5590 829.156 l\nh\nW n\n0.250977 0.00295258 0.0127869 0.0127869 k\n2551.66 360 m\n1668.48 360 764.762 440.629 508.977 462.293 c\n509.879 472.93 l\n765.645 451.262 1669.07 370.672 2551.66 370.672 c\n2551.7 370.672 2551.68 370.672 2551.71 370.672 c\n2858.26 370.672 3162.32 380.402 3435.73 405.684 c\n3709.17 430.957 3952.02 471.824 4135.98 533.918 c\n4464.08 644.637 4704.67 755.078 4874.34 803.641 c\n4930.93 819.816 4979.66 829.145 5021.4 829.156 c\n5021.42 829.156 5021.44 829.156 5021.46 829.156 c\n5058.77 829.156 5090.62 821.609 5116.86 804.512 c\n5143.14 787.414 5163.48 760.926 5178.32 724.105 c\n5182.05 714.859 l\n5172.29 716.887 l\n5164.36 718.527 5156.39 719.309 5148.43 719.309 c\n5148.4 719.309 5148.37 719.309 5148.34 719.309 c\n5112.71 719.309 5077.33 703.527 5051.01 679.551 c\n5024.63 655.566 5007.56 623.57 5007.6 591.828 c\n5007.61 574.977 5012.31 558.113 5023.09 542.012 c\n5033.87 525.922 5050.82 510.578 5075.5 497.242 c\n5124.79 470.563 5204.92 452.164 5325.91 452.164 c\n5325.97 452.164 5326.05 452.164 5326.11 452.164 c\n5384.21 452.164 5451.74 456.383 5529.78 465.875 c\n5531.07 455.281 l\n5452.66 445.746 5384.73 441.492 5326.11 441.492 c\n5234.48 441.5 5165.61 451.867 5115.04 468.816 c\n5064.51 485.762 5032.14 509.363 5014.22 536.07 c\n5002.29 553.852 4996.91 572.969 4996.93 591.828 c\n4996.97 627.453 5015.74 661.867 5043.82 687.445 c\n5071.94 713.016 5109.6 729.953 5148.43 729.98 c\n5153.82 729.98 5159.23 729.652 5164.64 728.969 c\n5150.84 759.605 5133.08 781.199 5111.04 795.566 c\n5086.92 811.262 5057.36 818.473 5021.4 818.484 c\n5021.37 818.484 5021.36 818.484 5021.34 818.484 c\n4981.22 818.484 4933.3 809.41 4877.28 793.379 c\n4821.21 777.344 4757.02 754.371 4684.2 726.754 c\n4538.56 671.523 4358.45 597.734 4139.39 523.805 c\n3954.11 461.285 3710.64 420.387 3436.72 395.055 c\n3162.8 369.727 2858.46 360 2551.66 360 c\n5182.05 714.859 m\n5182.05 714.859 l\nf\nQ\nQ\n";
        /// <summary>
        /// Fixed content-stream fragment appended to pages by the template as the top-right logo.
        /// </summary>
        private string VectorLogo = "q 0.1 0 0 0.1 0 0 cm\nq\n0 1418.11 m\n0 0 l\n4946.45 0 l\n4946.45 1418.11 l\nh\nW n\n1 0.189941 0.0800781 0.5 k\n1308.44 1221.01 m\n243.281 1221.01 l\n243.281 984.223 l\n1308.44 984.223 l\n1308.44 787.047 l\n243.281 787.047 l\n243.281 550.277 l\n1308.44 550.277 l\n1308.44 352.98 l\n0 352.98 l\n0 550.277 l\n0.230469 550.277 l\n0.230469 787.047 l\n0 787.047 l\n0 984.223 l\n0.230469 984.223 l\n0.230469 1221.01 l\n0 1221.01 l\n0 1418.11 l\n1308.44 1418.11 l\n1308.44 1221.01 l\nf\n1575.84 353.379 243.039 1064.57 re\nf\n4260.8 1413.89 m\n4260.96 1413.98 l\n3979.59 1413.98 l\n3979.69 1413.89 l\n3478.2 636.129 l\n3787.95 688.219 l\n4120.37 1198.16 l\n4387.05 788.961 l\n4636.8 830.953 l\n4260.8 1413.89 l\nh\n3451.62 594.918 m\n3294.28 350.871 l\n3567.46 349.969 l\n3736.35 609.047 l\n3451.62 594.918 l\nh\n4480.27 645.953 m\n4673.18 349.969 l\n4946.45 350.871 l\n4747.58 659.215 l\n4480.27 645.953 l\nf\n2960.68 353.219 m\n2960.85 352.98 l\n2679.57 352.98 l\n1994.08 1416.17 l\n2267.2 1417.07 l\n2820.25 568.813 l\n3373.22 1417.07 l\n3646.33 1416.17 l\n2960.68 353.219 l\nf\n8.84766 3.78906 m\nQ\nQ\n";

        public enum TextPlacement
        {
            Left,
            Center,
            Right,
            CENTER = Center
        }
        /// <summary>
        /// Creates a new A4 page at the end of the page list with optional photo and footer wave,
        /// then centred title, subtitle, author and last-update lines. Titles are upper-cased
        /// unless upperCaseTitles is false.
        /// </summary>
        public PdfPage AddAlvetroStyleFrontPage(Bitmap image, string title, string subtitle, string authors, bool upperCaseTitles = true)
        {
            PdfPage fronPage = addPage(pageSize.A4);
            // The wave image is added, and thus written to the output, even when no photo is given
            // and it is never drawn.
            PdfImage wave = addImage(Properties.Resources.Frontpagewave);
            double imgHeight = 0;
            if (image != null)
            {
                PdfImage photo = addImage(image);

                // Integer division of the pixel sizes: a 2000×300 wave gives 6, so its drawn
                // height is (A4 width − 30) / 6 ≈ 94.2 points.
                int widthA4Wave = (wave.width / wave.height); // width new wave A4
                fronPage.drawImage(10, 45 , pageSize.A4.x - 30, (pageSize.A4.x - 30) / widthA4Wave, wave);

                //Center image
                double widthHeightRationImg = photo.width / (double)photo.height;
                // The photo is drawn at its pixel width in points, capped at the A4 width minus 60
                // (about 535.28), and keeps its aspect ratio.
                double imgWidth = Math.Min(pageSize.A4.x - 60, photo.width);
                imgHeight = imgWidth / widthHeightRationImg;

                // Horizontally centred, with its top edge 100 points below the top of the page.
                fronPage.drawImage(pageSize.A4.x / 2 -  (imgWidth) / 2, pageSize.A4.y - imgHeight - 100, imgWidth, imgHeight, photo);
            }

            // Text rows sit at fixed heights from the bottom: title 233, subtitle 200, author 160,
            // date 145.
            fronPage.setFont(getSimpleFont("Helvetica-Bold"), 23);
            fronPage.writeString(216+17, TextPlacement.Center, upperCaseTitles ? title.ToUpper() : title);

            fronPage.setFont(getSimpleFont("Helvetica"), 23);
            fronPage.writeString(183+17, TextPlacement.Center, upperCaseTitles ? subtitle.ToUpper() : subtitle);

            fronPage.setFont(getSimpleFont("Helvetica"), 10);
            fronPage.writeString(143 + 17, TextPlacement.Center, string.Format("Author: {0}", authors));
            // While TestRobotForm.playing is set, a fixed placeholder is written instead of
            // today's date, so output stays identical between runs.
            if (TestRobotForm.playing)
                fronPage.writeString(128 + 17, TextPlacement.Center, string.Format("Last update: {0}", "[TESTROBOT-DATE]"));
            else
                fronPage.writeString(128 + 17, TextPlacement.Center, string.Format("Last update: {0}", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
            return fronPage;
        }

        /// <summary>
        /// Returns the outline root, creating it on first call; every caller shares the same root.
        /// </summary>
        public PdfOutline getTableOfContent()
        {
            if (outlineObj != null)
                return outlineObj;
            PdfOutline ol = new PdfOutline(this, null);
            outlineObj = ol;
            return ol;
        }

        /// <summary>
        /// Creates a page of the given size; the PdfPage constructor appends it to the end of the
        /// page list.
        /// </summary>
        private PdfPage insertPage(pageSize size, int nIndex)
        {
            PdfPage pg = new PdfPage(size, this);
            return pg;
        }

        /// <summary>
        /// Converts the bitmap to 8-bit RGB and registers it as an image XObject, writing it to the
        /// output at once when no object is open. The result is referenced by drawImage.
        /// </summary>
        public PdfImage addImage(Bitmap bmp)
        {
            // Three bytes per pixel; a 100×50 bitmap needs 15000 bytes.
            byte[] b = new byte[bmp.Width * bmp.Height * 3];

            // Locking as 32-bit ARGB makes every row exactly Width × 4 bytes, so pixels can be
            // read as one contiguous int array.
            System.Drawing.Imaging.BitmapData bmd = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            unsafe
            {
                // Requires compiling with unsafe code enabled.
                int* p = (int*)bmd.Scan0;

                int nPixels = 0;
                int nExtra = 0;

                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        // The alpha byte is dropped; only red, green and blue are stored, row by
                        // row from the top.
                        Color c = Color.FromArgb(p[nPixels]);
                        b[nExtra++] = c.R;
                        b[nExtra++] = c.G;
                        b[nExtra++] = c.B;

                        nPixels++;
                    }
                }
                // Unlocked only after the loop; an exception inside the loop would leave the
                // bitmap locked.
                bmp.UnlockBits(bmd);
            }

            PdfImage im = new PdfImage(b, bmp.Width, bmp.Height, PdfImage.ColorSpaces.RGB, this);
            // While an object is open its bytes are being written, so an image added then stays
            // pending until Close writes it.
            if (openObject == null)
            {
                im.Open(); im.Write(); im.Close();
            }
            return im;
        }

        public PdfImage addImage(byte[] data, int w, int h)
        {
            PdfImage im = new PdfImage(data, w, h, PdfImage.ColorSpaces.RGB, this);
            if (openObject == null)
            {
                im.Open(); im.Write(); im.Close();
            }
            return im;
        }

        /// <summary>
        /// Embeds JPEG data unchanged with the DCT filter; width, height, bit depth and colour
        /// space are read from the data itself.
        /// </summary>
        public PdfImage addJpegImage(Stream file)
        {
            PdfImage im = new PdfImage(file, this);
            if (openObject == null)
            {
                im.Open(); im.Write(); im.Close();
            }
            return im;
        }

        /// <summary>
        /// Re-encodes the bitmap as JPEG in memory and embeds that.
        /// </summary>
        public PdfImage addJpegImage(Bitmap image)
        {
            MemoryStream imageStream = ToMemoryStream(image, System.Drawing.Imaging.ImageFormat.Jpeg);
            return addJpegImage(imageStream);
        }

        /// <summary>
        /// Rewinds the stream so the caller can read it from the start.
        /// </summary>
        public static MemoryStream ToMemoryStream(Bitmap bmp, System.Drawing.Imaging.ImageFormat format)
        {
            MemoryStream stream = new MemoryStream();
            bmp.Save(stream, format);
            stream.Position = 0;
            return stream;
        }


        /// <summary>
        /// Returns the first existing font object whose base font matches case-insensitively,
        /// otherwise creates a new one. Names outside the supported set become Helvetica in the
        /// constructor.
        /// </summary>
        public PdfFont getSimpleFont(string fontName)
        {
            foreach (PdfObject obj in objects)
            {
                if (obj is PdfFont && ((PdfFont)obj).isBaseType(fontName))
                    return (PdfFont)obj;
            }
            return new PdfFont(fontName, this);
        }
        /// <summary>
        /// Compressing stream for FlateDecode streams. It writes two header bytes once, before the
        /// first compressed data, then hands everything to a DeflateStream over the next stream in
        /// the chain.
        /// </summary>
        private class PdfFlate : encodeStream
        {
            private DeflateStream str;
            bool firstRun = true;
            public PdfFlate(Stream res)
                : base(res)
            {
                str = new System.IO.Compression.DeflateStream(output, System.IO.Compression.CompressionMode.Compress);
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                // The header is written on the first Write, so a stream that never receives data
                // gets no header.
                if (firstRun)
                {
                    output.WriteByte(0x78);
                    output.WriteByte(0x9c);
                    firstRun = false;
                }
                str.Write(buffer, offset, count);
            }
            public override void Close()
            {
                // Closing the DeflateStream flushes the final compressed block to the output
                // stream.
                str.Close();
            }
        }
        /// <summary>
        /// None and none share the value 0; LZW adds an ASCII85 layer as well.
        /// </summary>
        public enum compressTypes
        {
            None,
            none = None,
            LZW,
            Flate
        }

        /// <summary>
        /// Base of every object written into the file. The constructor registers the object and
        /// assigns its ID, and Open/Write/Close produce the "n g obj … endobj" block. The helpers
        /// write dictionary keys and values as ASCII.
        /// </summary>
        public class PdfObject
        {
            internal int objectID;
            internal int objectGeneration;
            /// <summary>
            /// -1 until Open records the byte offset; Close uses this to tell pending objects from
            /// written ones.
            /// </summary>
            internal long objectPos;
            protected PdfFile file;
            internal bool isOpen;
            /// <summary>
            /// Delayed objects are written in Close's second pass, after every other object.
            /// </summary>
            internal bool delayedWrite;
            /// <summary>
            /// Indirect reference text, e.g. "5 0 R" for object 5, generation 0.
            /// </summary>
            public string objref()
            {
                return objectID.ToString() + " " + objectGeneration.ToString() + " R";
            }
            /// <summary>
            /// Formats each number with up to six decimals and without trailing zeros, invariant
            /// culture, space-separated. For example 12.5, 3 and 595.2755905 become "12.5 3
            /// 595.275591".
            /// </summary>
            public static string format(params double[] x)
            {
                string res = "";
                for (int i = 0; i < x.Length; i++)
                {
                    if (i != 0)
                        res += " ";
                    res += x[i].ToString("F6", System.Globalization.CultureInfo.InvariantCulture).TrimEnd(new char[] { '0' }).TrimEnd(new char[] { '.' });
                }
                return res;
            }

            /// <summary>
            /// Writes a literal string entry /name(…). ASCII text is written as single bytes; any
            /// character below 29 or above 127 switches the whole string to UTF-16 little-endian
            /// with a two-byte prefix. Bytes are encrypted with the object's key when security is
            /// on, then escaped.
            /// </summary>
            protected void outString(string name, string content)
            {
                file.writeASCII("/" + name + "(");
                bool outUTF16 = false;
                for (int _i = 0; _i < content.Length; _i++)
                {
                    if (content[_i] < 29 || content[_i] > 127)
                        outUTF16 = true;
                }
                Byte[] data;
                if (outUTF16)
                {
                    data = System.Text.Encoding.Unicode.GetBytes(content);
                    Byte[] data2 = new Byte[data.Length + 2];
                    data2[0] = 0xFF;
                    data2[1] = 0xFE;
                    System.Array.Copy(data, 0, data2, 2, data.Length);
                    data = data2;
                }
                else
                {
                    data = System.Text.Encoding.ASCII.GetBytes(content);
                }
                // Encryption happens before escaping, so the escapes apply to the encrypted bytes.
                if (file.encrypt != null) PdfFile.PdfEncrypt.encrypt(this, file.encrypt, data);
                // now escape any ()\ characters

                for (int _i = 0; _i < data.Length; _i++)
                {
                    // Carriage returns are written as the escape \r, and parentheses and
                    // backslashes get a preceding backslash, so the literal string stays balanced.
                    if (data[_i] == '\r')
                    {
                        file.writeASCII("\\r");
                        continue;
                    }
                    if (data[_i] == '(' || data[_i] == ')' || data[_i] == '\\')
                        file.write((byte)'\\');
                    file.write(data[_i]);
                }
                file.writeASCII(")");
            }

            protected void writeSectionStart()
            {
                file.writeASCII("<<");
            }
            protected void writeSectionStart(string key)
            {
                file.writeASCII("/" + key + "<<");

            }
            protected void writeSectionEnd()
            {
                file.writeASCII(">>\n");
            }
            /// <summary>
            /// Puts a space between key and value unless the value starts with '/' or '&lt;'. So
            /// "/Type/Font" and "/ID&lt;…&gt;" are written without a space, while "/Count 3" and
            /// "/Kids [" get one.
            /// </summary>
            private void doWriteOption(string key, string val)
            {
                string post = "";
                if (val[0] != '/' && val[0] != '<') post = " ";
                file.writeASCII("/" + key + post + val);
            }
            /// <summary>
            /// The value is written as a name, e.g. writeOption("Type", "Page") writes
            /// "/Type/Page".
            /// </summary>
            protected void writeOption(string key, string value)
            {
                doWriteOption(key, "/" + value);
            }
            protected void writeOption(string key, int value)
            {
                doWriteOption(key, value.ToString());
            }
            protected void writeOption(string key, byte[] val)
            {
                doWriteOption(key, binToStr(val));
            }
            protected void writeOption(string key, PdfObject obj)
            {
                doWriteOption(key, obj.objref());
            }
            /// <summary>
            /// Writes an array of indirect references, e.g. "/Kids [ 5 0 R 9 0 R]".
            /// </summary>
            protected void writeArray(string key, List<Alvetro.Utils.PdfFile.PdfObject> objects)
            {
                string res = "[";
                foreach (PdfObject obj in objects)
                {
                    res += " " + obj.objref();

                }
                res += "]";
                doWriteOption(key, res);
            }
            protected void writeArray(string key, string vals)
            {
                doWriteOption(key, "[" + vals + "]");
            }

            /// <summary>
            /// Writes vals[first] through vals[last], both inclusive, as a space-separated array.
            /// </summary>
            protected void writeArray(string key, int[] vals, int first, int last)
            {
                string arr = "[";

                for (int _i = first; _i <= last; _i++)
                {
                    arr += " " + vals[_i].ToString();
                }
                arr += "]";
                doWriteOption(key, arr);
            }

            /// <summary>
            /// Upper-case hex string in angle brackets, e.g. bytes 0x0A, 0xFF give "&lt;0AFF&gt;".
            /// </summary>
            public static string binToStr(byte[] bts)
            {
                string sres = "";
                for (int _i = 0; _i < bts.Length; _i++)
                {
                    sres += bts[_i].ToString("X2");
                }
                return "<" + sres + ">";
            }

            /// <summary>
            /// Registers the object with the file; the ID is the new list count, so IDs start at 1
            /// and follow creation order.
            /// </summary>
            public PdfObject(PdfFile pw)
            {
                file = pw;
                file.objects.Add(this);
                objectID = file.objects.Count;
                objectPos = -1;
            }
            /// <summary>
            /// Records the byte offset for the xref table and marks this object as the file's open
            /// object until Close.
            /// </summary>
            public virtual void Open()
            {
                objectPos = file.st.Position;
                file.writeASCII(objectID.ToString() + " " + objectGeneration.ToString() + " obj\n");
                isOpen = true;
                file.openObject = this;
            }
            public virtual void Write()
            {
            }
            /// <summary>
            /// Clears the open object, which lets later image additions write themselves
            /// immediately again.
            /// </summary>
            public virtual void Close()
            {
                file.writeASCII("endobj\n");
                isOpen = false;
                file.openObject = null;
            }
        }

        /// <summary>
        /// A Type1 font resource using WinAnsiEncoding. It records a width for every code the page
        /// text uses, measured on first use, and writes those widths when the font object is
        /// written during Close.
        /// </summary>
        public class PdfFont : PdfObject
        {
            private string baseFont;
            public PdfFile.PdfObject FontDescriptor;

            /// <summary>
            /// Shared by every PdfFont: one 72-point Arial font and a 1×1 bitmap's Graphics,
            /// created on the first measurement.
            /// </summary>
            static System.Drawing.Font f;
            static Bitmap bm;
            static Graphics g;

            /// <summary>Measures the characters not measured yet, and gives the text's width in 1000-unit ems.</summary>
            public double ensureChars(string text)
            {
                if (text == null)
                    return 0;

                if (g == null)
                {
                    f = new System.Drawing.Font("Arial", 72f);
                    bm = new Bitmap(1, 1);
                    g = Graphics.FromImage(bm);
                }

                double total = 0;
                string sText = text;
                for (int i = 0; i < sText.Length; i++)
                {
                    char c = sText[i];
                    // The character is encoded through code page 1252, and the first byte indexes
                    // the widths table.
                    int _ic = enc.GetBytes(c.ToString())[0];
                    // A zero width marks a code not measured yet; each code is measured once and
                    // also widens the first/last range.
                    if (widths[_ic] == 0)
                    {
                        if (_ic < first) first = _ic;
                        if (_ic > last) last = _ic;
                        string s = c.ToString();
                        // Measuring a doubled character and subtracting the single one removes the
                        // padding GDI+ adds per call. Dividing by 72 and then 1.4 scales to ems:
                        // 60 − 40 = 20 gives 20 / 72 / 1.4 ≈ 0.198, stored as 198.
                        double w1 = g.MeasureString(s, f).Width;
                        s = s + c;
                        double wd = ((g.MeasureString(s, f).Width - w1) / 72.0) / 1.4;

                        // A space measures to nothing between glyphs, so its single measurement is
                        // used instead, without the 1.4 divisor.
                        if (c == ' ')
                            wd = w1 / 72.0;

                        widths[_ic] = (int)(wd * 1000);
                    }
                    total += widths[_ic];
                }
                return total;
            }

            public double getWidth(string s)
            {
                return ensureChars(s) / 1000;
            }

            public string Name
            {
                get
                {
                    return baseFont;
                }
            }

            /// <summary>
            /// Resource name used in Tf operators and in the shared font resource dictionary, e.g.
            /// "F7" for object 7.
            /// </summary>
            public string fontID = "";
            /// <summary>
            /// The table is indexed by the single-byte code each character is encoded to.
            /// </summary>
            int[] widths = new int[65536];
            /// <summary>
            /// Lowest and highest measured codes; they stay at their extremes until text is
            /// measured.
            /// </summary>
            int first = Int32.MaxValue;
            int last = Int32.MinValue;


            System.Text.Encoding enc = System.Text.Encoding.GetEncoding(1252);

            /// <summary>
            /// Accepts the standard Type1 names and any name starting with INLFNT; other names are
            /// replaced by Helvetica.
            /// </summary>
            public PdfFont(string simpleFont, PdfFile w)
                : base(w)
            {
                string[] stdFonts = new string[]{
					    "Times-Roman",
					    "Helvetica",
					    "Courier",
					    "Symbol",
					    "Times-Bold",
					    "Helvetica-Bold",
					    "Courier-Bold",
					    "ZapfDingbats",
					    "Times-Italic",
					    "Helvetica-Oblique",
					    "Courier-Oblique",
					    "Times-BoldItalic",
					    "Helvetica-BoldOblique",
					    "Courier-BoldOblique"
				    };
                bool isStd = false;
                for (int i = 0; i < stdFonts.Length; i++)
                {
                    if (stdFonts[i] == simpleFont)
                        isStd = true;
                }
                if (simpleFont.StartsWith("INLFNT"))
                {
                    isStd = true;
                }
                if (!isStd) simpleFont = "Helvetica";

                baseFont = simpleFont;
                fontID = "F" + objectID.ToString();
            }

            /// <summary>
            /// Writes the font dictionary. FirstChar, LastChar and Widths appear only if at least
            /// two distinct codes were measured, with unmeasured codes in between written as 0.
            /// </summary>
            public override void Write()
            {
                writeSectionStart();
                writeOption("Type", "Font");
                writeOption("Subtype", "Type1");
                writeOption("Name", fontID);
                writeOption("BaseFont", baseFont);
                writeOption("Encoding", "WinAnsiEncoding");
                if (FontDescriptor != null)
                    writeOption("FontDescriptor", FontDescriptor);
                if (first < last)
                {
                    writeOption("FirstChar", first);
                    writeOption("LastChar", last);
                    writeArray("Widths", widths, first, last);
                }
                writeSectionEnd();

            }

            /// <summary>
            /// Case-insensitive match against the stored base font name.
            /// </summary>
            public bool isBaseType(string p)
            {
                return p.ToLower() == baseFont.ToLower();
            }

            /// <summary>
            /// Code page 1252 encoding as used for the page text; characters not in 1252 become
            /// replacement bytes.
            /// </summary>
            public byte[] encode(string text)
            {
                return enc.GetBytes(text);
            }


        }

        /// <summary>
        /// Procedure-set array referenced from the shared page resources.
        /// </summary>
        private class PdfProcSet : PdfObject
        {
            public PdfProcSet(PdfFile f)
                : base(f)
            {
            }
            public override void Write()
            {
                file.writeASCII("[/PDF /Text /ImageB /ImageC /ImageI]\n");
            }
        }

        /// <summary>
        /// Image resource whose name is "I" plus its object ID; it is listed in the shared XObject
        /// resources.
        /// </summary>
        public class PdfXObject : PdfStream
        {
            public string xobjectID = "";
            public PdfXObject(PdfFile w)
                : base(w)
            {
                xobjectID = "I" + objectID.ToString();
            }
        }

        /// <summary>
        /// Image XObject holding either raw 8-bit samples (Flate compressed by default) or embedded
        /// JPEG data.
        /// </summary>
        public class PdfImage : PdfXObject
        {
            public enum ColorSpaces
            {
                Gray,
                CMYK,
                RGB
            }

            int bpc;
            public int width, height;
            ColorSpaces colorSpace;

            /// <summary>
            /// Raw samples in the given colour space at 8 bits per component; the bytes are
            /// buffered until the stream is written.
            /// </summary>
            public PdfImage(byte[] data, int dx, int dy, ColorSpaces colors, PdfFile w)
                : base(w)
            {
                width = dx;
                height = dy;
                colorSpace = colors;
                bpc = 8;
                appendData(data, 0, data.Length);
            }

            public Size size
            {
                get { return new Size(this.width, this.height); }
            }

            /// <summary>
            /// Reads the whole stream, checks the first two bytes, then scans segments for the one
            /// carrying the image dimensions.
            /// </summary>
            public PdfImage(System.IO.Stream jpeg_stream, PdfFile w)
                : base(w)
            {
                BinaryReader br = new BinaryReader(jpeg_stream);
                Byte[] rgbData = br.ReadBytes((int)jpeg_stream.Length);
                // If either of the first two bytes does not match, the constructor returns with no
                // filter, no data and zero size.
                if (rgbData[0] != 0xff)
                    return;
                if (rgbData[1] != 0xd8)
                    return;
                filters = "/DCTDecode";

                // Each segment starts with a two-byte marker followed by a two-byte big-endian
                // length that includes those length bytes.
                int i = 2;
                do
                {
                    if (rgbData[i] == 0xff && rgbData[i + 1] == 0xc0)
                    {
                        // In the dimension segment, byte 4 gives bits per component, bytes 5–6 the
                        // height and 7–8 the width, big-endian; e.g. 0x01 0xE0 is 480. Byte 9
                        // gives the component count: 1 Gray, 3 RGB, 4 CMYK.
                        bpc = rgbData[i + 4];
                        height = rgbData[i + 5] * 256 + rgbData[i + 6];
                        width = rgbData[i + 7] * 256 + rgbData[i + 8];
                        if (rgbData[i + 9] == 1)
                            colorSpace = ColorSpaces.Gray;
                        if (rgbData[i + 9] == 3)
                            colorSpace = ColorSpaces.RGB;
                        if (rgbData[i + 9] == 4)
                            colorSpace = ColorSpaces.CMYK;
                        break;
                    }
                    else
                        i = i + rgbData[i + 2] * 256 + rgbData[i + 3] + 2;
                }
                while (i < rgbData.Length);
                // The JPEG bytes are already compressed, so they are copied without another
                // compression filter.
                streamCompressType = compressTypes.None;
                appendData(rgbData, 0, rgbData.Length);
            }

            /// <summary>
            /// Adds the image keys after the base stream keys inside the same dictionary.
            /// </summary>
            protected override void WriteOptions()
            {
                base.WriteOptions();
                string csName = "";
                if (colorSpace == ColorSpaces.Gray) csName = "DeviceGRAY";
                if (colorSpace == ColorSpaces.RGB) csName = "DeviceRGB";
                if (colorSpace == ColorSpaces.CMYK) csName = "DeviceCMYK";

                writeOption("Type", "XObject");
                writeOption("Subtype", "Image");
                writeOption("Name", xobjectID);
                writeOption("Width", width);
                writeOption("Height", height);
                writeOption("BitsPerComponent", bpc);
                writeOption("ColorSpace", csName);
            }
        }

        /// <summary>
        /// Custom metadata stream. It is Flate compressed, its bytes stay unencrypted even when
        /// security is enabled, and the trailer lists it under a custom key.
        /// </summary>
        public class PdfMetadata : PdfStream
        {

            public PdfMetadata(PdfFile f)
                : base(f)
            {
                streamCompressType = compressTypes.Flate;
                ignoreEncryption = true;
            }

            protected override void WriteOptions()
            {
                writeOption("Type", "METADATA");
            }

            /// <summary>
            /// Reads a finished PDF's bytes back and returns its metadata through PdfFileReader.
            /// </summary>
            public static string extractMetadata(Byte[] pdfFile)
            {

                PdfFileReader rd = new PdfFileReader(pdfFile);
                return rd.getMetadata();
            }
        }

        /// <summary>
        /// An object with a data stream. Data appended before Open is buffered, and batches are
        /// GZip-packed to save memory. Open writes the dictionary and builds the output chain, and
        /// Close records the byte length into a separate indirect length object.
        /// </summary>
        public class PdfStream : PdfObject
        {
            /// <summary>
            /// The write chain: compression first, then optional encryption, then the file stream.
            /// </summary>
            public System.IO.Stream compresser;
            /// <summary>
            /// The length is written as an indirect object because it is only known after the
            /// stream data has been written.
            /// </summary>
            private integerObject lengthObj;
            public compressTypes streamCompressType = compressTypes.Flate;
            private long streamStartOffset = -1;
            protected bool ignoreEncryption = false;
            /// <summary>
            /// Pending arrays before Open; every 100000 appended arrays (not bytes) are packed into
            /// one GZip chunk.
            /// </summary>
            private List<byte[]> m_vUncompressedBuffer = new List<byte[]>();
            public Alvetro.Common.MGeometry.eList<byte[]> m_vCompressedChunks = new Common.MGeometry.eList<byte[]>();

            /// <summary>
            /// Buffers data before Open; the 100001st array triggers packing of the whole buffer
            /// into a chunk.
            /// </summary>
            public void AppendData(Byte[] vData)
            {
                m_vUncompressedBuffer.Add(vData);
                if (m_vUncompressedBuffer.Count > 100000)
                {
                    FlushData();
                    m_vUncompressedBuffer.Clear();
                }
            }

            /// <summary>
            /// GZip-compresses the pending arrays as one chunk. The GZipStream must be closed
            /// before ToArray so the chunk is complete.
            /// </summary>
            private void FlushData()
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (GZipStream output = new GZipStream(ms, CompressionMode.Compress))
                    {
                        foreach (var vData in m_vUncompressedBuffer)
                            output.Write(vData, 0, vData.Length);
                        output.Close();

                        byte[] res = ms.ToArray();
                        if (res.Length != 0)
                            m_vCompressedChunks.Add(res);

                    }
                }
            }

            /// <summary>
            /// Text is stored as ASCII; characters outside ASCII become replacement bytes.
            /// </summary>
            public void appendString(string s)
            {
                byte[] data = System.Text.Encoding.ASCII.GetBytes(s);
                appendData(data);
            }

            public void appendLine(string s)
            {
                appendString(s + Environment.NewLine);
            }
            public void appendData(byte[] bts)
            {
                appendData(bts, 0, bts.Length);
            }
            /// <summary>
            /// While open, bytes go straight through the chain; otherwise they are buffered until
            /// Open.
            /// </summary>
            public void appendData(byte[] bts, int start, int len)
            {
                if (isOpen)
                    compresser.Write(bts, 0, bts.Length);
                else
                    AppendData(bts);
            }
            protected string filters = "";
            protected virtual void WriteOptions()
            {
            }

            public PdfStream(PdfFile f)
                : base(f)
            {
            }

            /// <summary>
            /// Writes the object header and stream dictionary, builds the output chain for the
            /// configured compression and encryption, and writes any buffered data through it.
            /// </summary>
            public override void Open()
            {
                base.Open();

                // Filters already set by subclasses (such as DCT for JPEG) come first, so the
                // Filter array lists /DCTDecode before any compression filter.
                string filt = filters;
                switch (streamCompressType)
                {
                    case compressTypes.Flate:
                        filt += " /FlateDecode";
                        break;
                    case compressTypes.LZW:
                        filt += " /ASCII85Decode /LZWDecode";
                        break;
                    default:
                        break;
                }
                // Created while the stream opens, so during Close it lands after the objects
                // already in the list and is written later in the same pass.
                lengthObj = new integerObject(-1, file);

                writeSectionStart();
                writeOption("Length", lengthObj);
                if (filt != "")
                {
                    writeArray("Filter", filt);
                }
                WriteOptions();
                writeSectionEnd();
                file.writeASCII("stream\n");

                // Start of the stream bytes; the Length value is measured from here.
                streamStartOffset = file.st.Position;
                compresser = new dummyStream(file.st);
                // Encryption wraps the raw output, so data is compressed first and then encrypted,
                // using this object's own key.
                if (file.encrypt != null && !ignoreEncryption)
                    compresser = new PdfEncrypt.PDFCrypt(this, file.encrypt, compresser);

                switch (streamCompressType)
                {
                    case compressTypes.Flate:
                        compresser = new PdfFlate(this.compresser);
                        break;
                    case compressTypes.LZW:
                        // LZW output is ASCII85-encoded before reaching the encryption or file
                        // layer.
                        compresser = new LZWEncoder(new ASCII85Encoder(new dummyStream(compresser)));
                        break;
                    default:
                        compresser = new dummyStream(compresser);
                        break;
                }

                // Data buffered before Open is written through the chain now, in the order it was
                // appended.
                flushBuffer();
            }

            /// <summary>
            /// Packs any remaining buffered arrays, then unpacks every chunk in order and writes
            /// the bytes through the compression chain.
            /// </summary>
            private void flushBuffer()
            {
                FlushData();

                if (m_vCompressedChunks.Count > 0)
                {
                    foreach (byte[] arr in m_vCompressedChunks)
                    {
                        using (MemoryStream ms = new MemoryStream(arr))
                        {
                            using (GZipStream gz = new GZipStream(ms, CompressionMode.Decompress))
                            {
                                byte[] buf = new byte[1024];

                                while (true)
                                {
                                    int nRead = gz.Read(buf, 0, 1024);
                                    if (nRead == 0)
                                        break;
                                    compresser.Write(buf, 0, nRead);
                                }
                            }
                        }
                    }
                    m_vCompressedChunks.Clear();
                    m_vUncompressedBuffer.Clear();
                }

            }


            /// <summary>
            /// Flushes remaining buffered data and closes the chain so every compressed byte
            /// reaches the file before the length is taken.
            /// </summary>
            public override void Close()
            {
                flushBuffer();
                compresser.Close();
                // Stream length in bytes, excluding the "stream" line and the newline written
                // before endstream.
                lengthObj.value = file.st.Position - streamStartOffset;

                file.writeASCII("\nendstream\n");
                base.Close();
            }

        }

        /// <summary>
        /// Trailer dictionary: object count, catalog, info, document ID, optional encryption
        /// dictionary and the list of metadata streams.
        /// </summary>
        private class PdfTrailer : PdfObject
        {
            public PdfTrailer(PdfFile f)
                : base(f)
            {
            }
            public override void Write()
            {
                writeSectionStart();
                writeOption("Size", file.objects.Count);
                writeOption("Root", file.rootObject);
                writeOption("Info", file.infoObject);
                // Both ID entries are the same creation-date hash.
                writeArray("ID", "" + binToStr(file.docID) + binToStr(file.docID));
                if (file.encrypt != null)
                    writeOption("Encrypt", file.encrypt);


                // Every metadata stream in the file is listed, including ones replaced by later
                // addMetadata calls.
                List<PdfObject> meta = new List<PdfObject>();
                
                foreach (var v in file.objects)
                {
                    if (v is PdfMetadata) meta.Add(v);
                }

                if (meta.Count > 0)
                {
                    writeArray("ALVETRO_METADATA", meta);
                }

                writeSectionEnd();
            }
        }

        /// <summary>
        /// Root of the page tree. It lists pages in page-list order and holds the single resource
        /// dictionary with every font and image, which pages inherit because they carry no
        /// resources themselves.
        /// </summary>
        private class PdfPagesObj : PdfObject
        {
            public pageSize size
            {
                get
                {
                    // The default MediaBox comes from the first page, or A4 when there are no
                    // pages.
                    if (file.pages.Count == 0) return pageSize.A4;
                    return file.pages[0].size;
                }
            }

            public PdfPagesObj(PdfFile f)
                : base(f)
            {
                // Written in Close's second pass, after fonts and images are all registered.
                delayedWrite = true;
            }

            public override void Write()
            {
                writeSectionStart();
                writeOption("Type", "Pages");
                writeOption("Count", file.pages.Count);
                writeArray("Kids", file.pages.ConvertAll<PdfObject>(x => x));
                writeArray("MediaBox", "0 0 " + format(size.x, size.y));
                // Every font and every image XObject in the file is listed, whether or not a given
                // page uses it.
                writeSectionStart("Resources");
                writeOption("ProcSet", file.procsetObj);
                writeSectionStart("Font");

                foreach (PdfObject obj in file.objects)
                {
                    if (obj is PdfFont)
                    {
                        writeOption(((PdfFont)obj).fontID, obj);
                    }
                }
                writeSectionEnd();
                writeSectionStart("XObject");
                foreach (PdfObject obj in file.objects)
                {
                    if (obj is PdfXObject)
                    {
                        writeOption(((PdfXObject)obj).xobjectID, obj);
                    }
                }
                writeSectionEnd();
                writeSectionEnd();
                writeSectionEnd();
            }
        }

        /// <summary>
        /// Document catalog pointing at the outline root and the page tree; Close creates the
        /// outline root first if none exists.
        /// </summary>
        private class PdfRootObject : PdfObject
        {
            public PdfRootObject(PdfFile f)
                : base(f)
            {
            }

            public override void Write()
            {

                writeSectionStart();
                writeOption("Type", "Catalog");
                writeOption("Outlines", file.outlineObj);
                writeOption("Pages", file.pagesObj);
                writeSectionEnd();

            }
        }

        /// <summary>
        /// Info dictionary built from the file's title, author, subject and application name at
        /// write time.
        /// </summary>
        private class PdfInfoObject : PdfObject
        {
            DateTime? creationDate;
            public PdfInfoObject(PdfFile f)
                : base(f)
            {
                creationDate = f.creationDate;
            }
            public override void Write()
            {
                writeSectionStart();
                outString("Title", file.title);
                outString("Author", file.author);
                outString("Subject", file.subject);
                outString("Creator", file.appName);
                outString("Producer", "ALVETRO pdf-Writer");
                DateTime modTime = DateTime.Now;
                if (creationDate.HasValue)
                    modTime = creationDate.Value;
                // D: plus the zzz offset with its colon turned into an apostrophe, so an offset of
                // +01:00 is written as +01'00. Creation and modification date are the same.
                outString("CreationDate", "D:" + string.Format("{0:yyyyMMddHHmmsszzz}", modTime).Replace(':', '\''));
                outString("ModDate", "D:" + string.Format("{0:yyyyMMddHHmmsszzz}", modTime).Replace(':', '\''));
                writeSectionEnd();
            }
        }

        /// <summary>
        /// Creates the encryption object once; later calls return the same one. After this, strings
        /// and non-metadata streams are encrypted.
        /// </summary>
        public PdfEncrypt addSecurity()
        {
            if (encrypt == null) encrypt = new PdfEncrypt(this);
            return encrypt;
        }

        /// <summary>
        /// Security settings and key derivation (revision 2, 40-bit RC4). It derives the O and U
        /// entries and the file key from the passwords, permission flags and document ID, and
        /// derives per-object keys for strings and streams.
        /// </summary>
        public class PdfEncrypt : PdfObject
        {
            private Byte[] U;
            private Byte[] O;
            /// <summary>
            /// Both passwords are read the first time getKey runs; later changes do not affect the
            /// cached key.
            /// </summary>
            public string readPassword = "";
            public string ownerPassword = "";
            /// <summary>
            /// Permission bits; all set at first, then reduced by the constructor and
            /// secureDisallow.
            /// </summary>
            private int flags = -1;

            public enum CodeFlags
            {
                PrintDocument = 4,
                ModifyContent = 8,
                ExtractData = 16,
                AddContent = 32,
                FLAG_MODIFY_ANNOTS = AddContent,
                /// <summary>
                /// 4 + 8 + 16 + 32 + 1 = 61.
                /// </summary>
                EverythingButView = 4 + 8 + 16 + 32 + 1
            }
            public PdfEncrypt(PdfFile pf)
                : base(pf)
            {
                key = null;
                // Clears the two lowest bits, turning -1 into -4.
                flags &= ~3;
                byte[] x = new byte[16];
                using (var r = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    r.GetBytes(x);
                }
                // Random 16 bytes as hex in angle brackets: 34 characters, of which paddedString
                // keeps the first 32.
                ownerPassword = binToStr(x);
            }

            /// <summary>
            /// Clears the given bits; disallowing PrintDocument (4) turns -4 into -8.
            /// </summary>
            public void secureDisallow(CodeFlags flag)
            {
                flags &= ~(int)flag;
            }

            /// <summary>
            /// Revision 2 with a 40-bit key, so the loops guarded by R &gt; 2 are skipped and keys
            /// are 5 bytes.
            /// </summary>
            private int R = 2;
            private int V = 1;
            private int keyLen = 40;// in bits
            static byte[] padding = new byte[] {
				    (byte)0x28, (byte)0xBF, (byte)0x4E, (byte)0x5E, (byte)0x4E, (byte)0x75, (byte)0x8A, (byte)0x41,
				    (byte)0x64, (byte)0x00, (byte)0x4E, (byte)0x56, (byte)0xFF, (byte)0xFA, (byte)0x01, (byte)0x08,
				    (byte)0x2E, (byte)0x2E, (byte)0x00, (byte)0xB6, (byte)0xD0, (byte)0x68, (byte)0x3E, (byte)0x80,
				    (byte)0x2F, (byte)0x0C, (byte)0xA9, (byte)0xFE, (byte)0x64, (byte)0x53, (byte)0x69, (byte)0x7A
			    };
            public override void Write()
            {
                // Called before writing so O and U exist; it also fixes the key for all later
                // encryption.
                Byte[] key = getKey();
                writeSectionStart();
                writeOption("Filter", "Standard");
                writeOption("R", R);
                writeOption("V", V);
                writeOption("P", flags);
                writeOption("Length", key.Length * 8);
                writeOption("U", U);
                writeOption("O", O);
                writeSectionEnd();
            }

            /// <summary>
            /// RC4 output stream keyed for one object, used in the stream chain.
            /// </summary>
            public class PDFCrypt : RC4Crypt
            {
                public PDFCrypt(PdfObject obj, PdfEncrypt enc, Stream outout)
                    : base(calcKey(obj, enc), outout)
                {
                }
                /// <summary>
                /// Appends the low three bytes of the object ID and low two bytes of the generation
                /// to the file key, hashes with MD5 and keeps min(key length + 5, 16) bytes. For
                /// object 300 the suffix is 2C 01 00 00 00; a 5-byte key gives 10 key bytes.
                /// </summary>
                public static Byte[] calcKey(PdfObject obj, PdfEncrypt enc)
                {

                    byte[] baseKey = enc.getKey();
                    int olen = baseKey.Length;
                    Array.Resize<byte>(ref baseKey, olen + 5);
                    baseKey[olen] = (byte)(obj.objectID & 0xff);
                    baseKey[olen + 1] = (byte)(obj.objectID >> 8 & 0xff);
                    baseKey[olen + 2] = (byte)(obj.objectID >> 16 & 0xff);
                    baseKey[olen + 3] = (byte)(obj.objectGeneration & 0xff);
                    baseKey[olen + 4] = (byte)(obj.objectGeneration >> 8 & 0xff);

                    baseKey = System.Security.Cryptography.MD5.Create().ComputeHash(baseKey);
                    Array.Resize<byte>(ref baseKey, System.Math.Min(olen + 5, 16));
                    return baseKey;
                }
            }


            private Byte[] key = null;
            /// <summary>
            /// Computes O, then U, then the file key once and caches it. O must come first because
            /// computeKey hashes it.
            /// </summary>
            public Byte[] getKey()
            {
                if (key != null) return key;
                computeO();
                computeU();
                key = computeKey(readPassword);
                return this.key;
            }

            /// <summary>
            /// Converts the password to ASCII and fills it to 32 bytes from the fixed table. "abc"
            /// gives its 3 bytes plus the first 29 table bytes; 32 or more bytes are cut to 32.
            /// </summary>
            private byte[] paddedString(string key)
            {
                byte[] paddedKey = System.Text.Encoding.ASCII.GetBytes(key);
                int olen = paddedKey.Length;
                Array.Resize<byte>(ref paddedKey, 32);
                if (olen < 32) System.Array.Copy(padding, 0, paddedKey, olen, 32 - olen);
                return paddedKey;
            }
            /// <summary>
            /// MD5 over the padded password, O, the flags as four little-endian bytes and docID,
            /// cut to keyLen / 8 bytes. Flags -64 are written as C0 FF FF FF.
            /// </summary>
            private byte[] computeKey(string key)
            {

                byte[] paddedKey = paddedString(key);

                System.IO.MemoryStream mst = new System.IO.MemoryStream();
                System.Security.Cryptography.MD5 md = System.Security.Cryptography.MD5.Create();
                mst.Write(paddedKey, 0, paddedKey.Length);
                mst.Write(this.O, 0, this.O.Length);
                mst.WriteByte((byte)(flags & 0xff));
                mst.WriteByte((byte)((flags >> 8) & 0xff));
                mst.WriteByte((byte)((flags >> 16) & 0xff));
                mst.WriteByte((byte)((flags >> 24) & 0xff));
                mst.Write(file.docID, 0, file.docID.Length);
                mst.Seek(0, System.IO.SeekOrigin.Begin);

                paddedKey = md.ComputeHash(mst);

                if (R > 2)
                {
                    paddedKey = magicLoop50(paddedKey);
                }
                Array.Resize<byte>(ref paddedKey, keyLen / 8);
                return paddedKey;
            }
            /// <summary>
            /// Rehashes the buffer 50 times with MD5; used only when R is above 2.
            /// </summary>
            private byte[] magicLoop50(byte[] buf)
            {
                int i;
                System.Security.Cryptography.MD5 md = System.Security.Cryptography.MD5.Create();
                for (i = 0; i < 50; i++)
                {
                    buf = md.ComputeHash(buf);
                }
                return buf;
            }
            /// <summary>
            /// Encrypts the buffer in place 19 times, with key bytes XOR-ed with the round number 1
            /// to 19.
            /// </summary>
            private byte[] magicLoop19(byte[] buf, byte[] key)
            {
                byte[] xk = new byte[key.Length];
                for (int i = 1; i <= 19; i++)
                {
                    for (int y = 0; y < xk.Length; y++) xk[y] = (byte)(key[y] ^ i);
                    RC4Crypt.Encrypt(buf, xk);
                }
                return buf;
            }
            /// <summary>
            /// Hashes the padded owner password (or the read password if the owner password is
            /// empty), cuts it to the key length, and RC4-encrypts the padded read password with it
            /// to produce O.
            /// </summary>
            private void computeO()
            {
                string okey = ownerPassword;

                if (okey == "")
                {
                    okey = readPassword;
                }

                byte[] paddedKey = paddedString(okey);
                paddedKey = System.Security.Cryptography.MD5.Create().ComputeHash(paddedKey);

                if (R > 2)
                {
                    paddedKey = magicLoop50(paddedKey);
                }
                Array.Resize<byte>(ref paddedKey, keyLen / 8);
                Byte[] rc4ukey = paddedKey;
                paddedKey = paddedString(this.readPassword);
                RC4Crypt.Encrypt(paddedKey, rc4ukey);
                if (R > 2)
                {
                    paddedKey = magicLoop19(paddedKey, rc4ukey);
                }
                this.O = paddedKey;

            }
            /// <summary>
            /// RC4-encrypts the 32-byte padding table with the file key to produce U; it needs O
            /// already set.
            /// </summary>
            private void computeU()
            {
                byte[] paddedKey = computeKey(readPassword);

                Array.Resize<byte>(ref paddedKey, keyLen / 8);
                byte[] rc4key = paddedKey;
                paddedKey = new byte[padding.Length];
                System.Array.Copy(padding, paddedKey, padding.Length);
                RC4Crypt.Encrypt(paddedKey, rc4key);
                this.U = paddedKey;

            }
            /// <summary>
            /// Alternative U calculation: MD5 of the file key and docID, encrypted with the key and
            /// then through the 19 XOR-keyed rounds, resized to 32 bytes.
            /// </summary>
            private void algo35()
            {

                byte[] paddedKey = computeKey(readPassword);

                System.IO.MemoryStream mst = new System.IO.MemoryStream();
                mst.Write(paddedKey, 0, paddedKey.Length);
                mst.Write(file.docID, 0, file.docID.Length);
                mst.Seek(0, System.IO.SeekOrigin.Begin);
                paddedKey = System.Security.Cryptography.MD5.Create().ComputeHash(mst);
                Byte[] rc4key = computeKey(readPassword);
                RC4Crypt.Encrypt(paddedKey, rc4key);
                paddedKey = magicLoop19(paddedKey, rc4key);
                Array.Resize<byte>(ref paddedKey, 32);
                this.U = paddedKey;


            }

            /// <summary>
            /// Encrypts data in place with the object's derived key; used for string values.
            /// </summary>
            public static void encrypt(PdfObject obj, PdfEncrypt enc, byte[] data)
            {
                byte[] rc4key = PDFCrypt.calcKey(obj, enc);
                RC4Crypt.Encrypt(data, rc4key);
            }
        }

        /// <summary>
        /// Link annotation that jumps to a page shown with /Fit; its rectangle is set by
        /// addReference.
        /// </summary>
        public class PdfAnnot : PdfObject
        {
            PdfPage dest;
            public double x0, y0, x1, y1;


            public PdfAnnot(PdfPage page, PdfFile f)
                : base(f)
            {
                dest = page;
            }

            public override void Write()
            {
                writeSectionStart();
                writeOption("Type", "Annot");
                writeOption("Subtype", "Link");
                writeArray("Dest", dest.objref() + " /Fit");
                // A zero-width border keeps the link area invisible.
                writeArray("Border", "0 0 0");
                writeArray("Rect", format(x0, y0, x1, y1));
                writeSectionEnd();
            }
        }
        /// <summary>
        /// A page whose drawing calls append PDF operators to its own content stream. The page
        /// dictionary itself is delayed until Close's second pass. It also keeps a current font,
        /// font size, line height and a running vertical text position used by the text helpers.
        /// </summary>
        public class PdfPage : PdfObject
        {
            /// <summary>
            /// Only used by the DEBUG-conditional push and pop below.
            /// </summary>
            private Stack<PdfFont> fontStack = new Stack<PdfFont>();
            [Conditional("DEBUG")]
            private void debugPushState() { fontStack.Push(currentFont); }
            [Conditional("DEBUG")]
            private void debugPopState() { this.currentFont = fontStack.Pop(); }
            /// <summary>
            /// Not conditional: every setFont goes through here, so currentFont is always set and
            /// TextWidth works in all builds.
            /// </summary>
            private void debugSetFont(PdfFont fnt)
            {
                this.currentFont = fnt;
            }
            /// <summary>
            /// Measures each character of written text so the font's Widths array covers it when
            /// written.
            /// </summary>
            private void debugWriteString(string text)
            {
                currentFont.ensureChars(text);
            }

            /// <summary>
            /// Converts the nested lists to a 2-D array and draws with no fixed first-column width.
            /// </summary>
            public Size CreateTable(double x, double y, double width, List<List<string>> tableContent, int? lineHeight = null, bool compress = false, bool singleRow = false)
            {
                return CreateTable(x, y, width, tableContent.To2DArray(), 0, lineHeight, compress, singleRow);
            }

            /// <summary>
            /// Draws a grid table with header row and header column in bold. Columns are sized to
            /// the widest text plus 10 and scaled to fill width, and rows grow with line count.
            /// Returns the drawn size in points. The line height is restored afterwards, but the
            /// page font stays Helvetica at the current size.
            /// </summary>
            public Size CreateTable(double x, double y, double width, string[,] tableContent, double firstColumnWidth = 0, int? lineHeight = null, bool compress = false, bool singleRow = false)
            {
                var prevLineHeight = dLineHeight;
                // At font size 10 this gives a 12-point line height unless lineHeight overrides
                // it.
                dLineHeight = FontSize + 2;
                if (lineHeight.HasValue)
                    dLineHeight = lineHeight.Value;
                var cols = tableContent.GetLength(1);
                var rows = tableContent.GetLength(0);
                double[] widthCol = new double[cols];
                double[] heightRow = new double[rows];
                for (int i = 0; i < cols; i++)
                {
                    for (int k = 0; k < rows; k++)
                    {
                        // Cells split on '\n' into lines; a null cell throws when its widths are
                        // measured.
                        var multipleLines = tableContent[k, i]?.Split('\n');
                        double width1 = multipleLines.Max((item) => TextWidth(item)) + 10;
                        if (i == 0 && firstColumnWidth > 0)
                        {
                            width1 = firstColumnWidth;
                        }
                        widthCol[i] = Math.Max(widthCol[i], width1);
                        heightRow[k] = Math.Max(heightRow[k], (k == 0 ? (multipleLines.Count() - 1) : multipleLines.Count()) * dLineHeight);
                    }
                }


                // Column boundaries, starting at x, one entry per column plus the right edge.
                var xPos = new List<double>(widthCol.Length) { x };
                var yPos = new List<double> { y };
                double widthHeader = widthCol.Sum();


                // The first column keeps its fixed width and the others share width minus that, in
                // proportion to their measured widths.
                if (firstColumnWidth > 0)
                {
                    var widthScale = (width - firstColumnWidth) / (widthHeader - firstColumnWidth);

                    xPos.Add(firstColumnWidth + xPos.Last());
                    for (var i = 1; i < widthCol.Length; i++)
                    {
                        xPos.Add(widthCol[i] * widthScale + xPos.Last());
                    }
                }
                else
                {
                    // Measured widths 40, 60 and 30 with width 409.28 scale by 3.148, giving
                    // boundaries 93, 218.93, 407.83 and 502.28 when x is 93.
                    var widthScale = width / widthHeader;
                    foreach (var i in widthCol)
                    {
                        xPos.Add((i) * widthScale + xPos.Last());
                    }
                }


                // Row tops move down by the row height plus 15 points of padding, or one line
                // height when compressed. Single-line rows at a 12-point line height give y, y −
                // 27, y − 54.
                for (var i = 1; i < heightRow.Length; i++)
                {
                    var singleLn = 15.0;
                    if (compress) singleLn = dLineHeight;
                    yPos.Add(yPos.Last() - heightRow[i] - singleLn); //10.0 = 15 - 5. 15 Padding between rows. -5 since we start below the row.
                }

                DrawTableGrid(heightRow, x, width, y, xPos, yPos, compress ? dLineHeight : 15, singleRow);
                for (var i = 0; i < cols; i++)
                {
                    for (var j = 0; j < rows; j++)
                    {
                        var multipleLines = tableContent[j, i].Split('\n');
                        setColor(0, 0, 0);

                        for (int _line = 0; _line < multipleLines.Length; _line++)
                        {
                            if (i == 0 || j == 0)
                                setFont(file.getSimpleFont("Helvetica-Bold"), FontSize);
                            else
                                setFont(file.getSimpleFont("Helvetica"), FontSize);



                            var nextLineModifier = _line;
                            if (multipleLines.Length == 1) //If single row item, center around y
                            {
                                nextLineModifier = 1;
                            }
                            // A single-line cell is moved down one line height; with line height
                            // 12 its baseline sits 6 points below the row top.
                            writeString(xPos[i], yPos[j] + dLineHeight * 0.5 - nextLineModifier * dLineHeight, multipleLines[_line], false, 100);
                        }

                    }
                }
                dLineHeight = prevLineHeight;

                // The width is the total column span; the height adds 15 points below the last row
                // top, e.g. 69 for the three rows above.
                return new Size((int)(xPos.Last() - x), (int)(y - (yPos.Last() - 15)));
            }


            /// <summary>
            /// Compact variant with font size 6, fixed column widths (15 for the first, 12 for the
            /// others) scaled to width, and 7-point rows. It always uses compressed padding. The
            /// line height defaults to 0.4 but the page font size stays 6 afterwards.
            /// </summary>
            public Size CreateTideTable(double x, double y, double width, string[,] tableContent, double firstColumnWidth = 0, int? lineHeight = null, bool compress = false)
            {
                // Starts 15 points lower than the given y.
                y -= 15;
                compress = true;
                var prevLineHeight = dLineHeight;
                {
                    // Set directly, so the next setFont in the loop is what emits the new size to
                    // the content stream.
                    FontSize = 6;
                    dLineHeight = 0.4;
                }
                if (lineHeight.HasValue)
                    dLineHeight = lineHeight.Value;

                var cols = tableContent.GetLength(1);
                var rows = tableContent.GetLength(0);

                double[] widthCol = new double[cols];
                double[] heightRow = new double[rows];

                for (int i = 0; i < cols; i++)
                {
                    if (i == 0)
                    {
                        widthCol[i] = 15;
                    }
                    else
                    {
                        widthCol[i] = 7 + 5;
                    }
                }

                // Every row gets a height of 7 points.
                for (int i = 0; i < rows; i++)
                {
                    if (i == 0)
                    {
                        if (tableContent[0, 0].Split('\n').Length > 1)
                            heightRow[i] = 7;
                        else
                            heightRow[i] = 7;
                    }
                    else
                    {
                        heightRow[i] = 7;
                    }
                }

                var xPos = new List<double>(widthCol.Length) { x };
                var yPos = new List<double> { y };
                double widthHeader = widthCol.Sum();


                if (firstColumnWidth > 0)
                {
                    var widthScale = (width - firstColumnWidth) / (widthHeader - firstColumnWidth);

                    xPos.Add(firstColumnWidth + xPos.Last());
                    for (var i = 1; i < widthCol.Length; i++)
                    {
                        xPos.Add(widthCol[i] * widthScale + xPos.Last());
                    }
                }
                else
                {
                    var widthScale = width / widthHeader;
                    foreach (var i in widthCol)
                    {
                        xPos.Add((i) * widthScale + xPos.Last());
                    }
                }


                for (var i = 1; i < heightRow.Length; i++)
                {
                    var singleLn = 15.0;
                    if (compress) singleLn = dLineHeight;
                    yPos.Add(yPos.Last() - heightRow[i] - singleLn); //10.0 = 15 - 5. 15 Padding between rows. -5 since we start below the row.
                }

                DrawTableGrid(heightRow, x, width, y, xPos, yPos, compress ? dLineHeight : 15);
                for (var i = 0; i < cols; i++)
                {
                    for (var j = 0; j < rows; j++)
                    {
                        var multipleLines = tableContent[j, i].Split('\n');
                        setColor(0, 0, 0);

                        for (int _line = 0; _line < multipleLines.Length; _line++)
                        {
                            if (i == 0 || j == 0)
                                setFont(file.getSimpleFont("Helvetica-Bold"), FontSize);
                            else
                                setFont(file.getSimpleFont("Helvetica"), FontSize);



                            var nextLineModifier = _line;
                            if (multipleLines.Length == 1) //If single row item, center around y
                            {
                                nextLineModifier = 1;
                            }

                            var yMod = 0;
                            if (multipleLines.Length > 1 && _line == 0)
                                yMod = 5;

                            // Text is shifted 3 points left and 1 point up, and the first line of
                            // a multi-line cell another 5 points up.
                            writeString(xPos[i] - 3, yPos[j] + 1 + dLineHeight * 0.5 + yMod - nextLineModifier * dLineHeight, multipleLines[_line], false, 100);
                        }

                    }
                }
                dLineHeight = prevLineHeight;

                return new Size((int)(xPos.Last() - x), (int)(y - (yPos.Last() - 15)));
            }
            /// <summary>
            /// Paints the table background as a header band plus alternating row bands, then
            /// horizontal rules under each row and vertical rules at column boundaries, and closes
            /// with a top and a bottom rule. Unless singleRow is set the table needs at least two
            /// rows, because the header band reads index 1.
            /// </summary>
            private void DrawTableGrid(double[] vRowHeight, double x, double width, double y, List<double> xPos, List<double> yPos, double? lineHeight, bool singleRow = false)
            {
                if (yPos.Count <= 0 || xPos.Count <= 0)
                    return;

                double h = 15;
                if (lineHeight.HasValue)
                    h = lineHeight.Value;
                // Shading and vertical rules start 5 points left of the second column, so the
                // first column lies outside the shaded area, while horizontal rules run from x − 5
                // to x + width.
                var xOffset = xPos[1] - 5;
                var xRange = xPos.Last() - xOffset;
                setColor(0.929411764705882, 0.949019607843137, 0.972549019607843);
                // The header band runs from the top of row 1 up to 5 points above the first row
                // height; with singleRow it runs from the last row instead.
                if (!singleRow)
                {
                    drawRect(xOffset, yPos[1] + vRowHeight[1], xRange, (y + vRowHeight.First() + 5) - (yPos[1] + vRowHeight[1]), strokeType.FillPath);
                }
                else
                {
                    drawRect(xOffset, yPos[yPos.Count - 1] + vRowHeight[vRowHeight.Count() - 1], xRange, (y + vRowHeight.First() + 5) - (yPos[yPos.Count - 1] + vRowHeight[vRowHeight.Count() - 1]), strokeType.FillPath);
                }
                // Odd rows get the darker fill, even rows the lighter one; each band spans from h
                // below the row top to the row's height above it.
                for (var i = 1; i < yPos.Count; i++)
                {
                    if (i % 2 == 0)
                        setColor(0.827450980392157, 0.874509803921569, 0.933333333333333);
                    else
                        setColor(0.654901960784314, 0.749019607843137, 0.870588235294118);
                    drawRect(xOffset, yPos[i] - h, xRange, vRowHeight[i] + h, strokeType.FillPath);
                }

                if (singleRow)
                {
                    setColor(0.827450980392157, 0.874509803921569, 0.933333333333333);
                    drawRect(xOffset, yPos[0] - h, xRange, vRowHeight[0] + h + 5, strokeType.FillPath);
                }

                setColor(0.309803921568627, 0.505882352941176, 0.741176470588235);
                for (var i = 1; i < yPos.Count; i++)
                {
                    var yPosTmp = yPos[i] + vRowHeight[i];
                    drawLine(x - 5, yPosTmp, x + width, yPosTmp);
                }
                if (singleRow)
                {
                    var yPosTmp = yPos[0] + vRowHeight[0] - 15;
                    drawLine(x - 5, yPosTmp, x + width, yPosTmp);
                }

                // Interior vertical rules sit 5 points left of each column start; the last one
                // sits exactly at the right edge.
                for (var i = 1; i < xPos.Count; i++)
                {
                    var xOffsetLinje = xPos[i];
                    if (i != xPos.Count - 1)//This is not the last line.
                        xOffsetLinje -= 5;
                    drawLine(xOffsetLinje, y + vRowHeight.First() + 5, xOffsetLinje, yPos.Last() - h);
                }
                drawLine(xPos[1] - 5, y + vRowHeight.First() + 5, xPos.Last(), y + vRowHeight.First() + 5);
                drawLine(xPos[1] - 5, yPos.Last() - h, xPos.Last(), yPos.Last() - h);
            }

            /// <summary>
            /// Draws the bullet tree from y downward and returns the y below the last item.
            /// </summary>
            public double AddBulletPoints(int x, double y, BulletTree bulletItems)
            {
                bulletItems.CreateBulletList(this, x, ref y);

                return y;
            }
            /// <summary>
            /// Tree of bullet texts; the root's own text is not drawn, only its descendants.
            /// </summary>
            public class BulletTree
            {
                public string Item;
                public List<BulletTree> vChildren = new List<BulletTree>();

                public BulletTree(string item)
                {
                    Item = item;
                }

                /// <summary>
                /// Root named "Root" whose children are the given items.
                /// </summary>
                public BulletTree(IEnumerable<string> vItems)
                {
                    Item = "Root";
                    foreach (var item in vItems)
                    {
                        vChildren.Add(new BulletTree(item));
                    }
                }

                public void AddChild(BulletTree child)
                {
                    vChildren.Add(child);
                }

                public void AddChild(string sChild)
                {
                    vChildren.Add(new BulletTree(sChild));
                }

                public void AddChild(string sChild, List<string> subChildren)
                {
                    var item = new BulletTree(sChild);
                    foreach (var child in subChildren)
                    {
                        item.AddChild(child);
                    }

                    vChildren.Add(item);
                }
                /// <summary>
                /// Draws each child as a filled circle of radius 1.5 followed by its text 15 points
                /// to the right, then its own children 35 points further in. y moves down one line
                /// per item and is shared through the recursion.
                /// </summary>
                internal void CreateBulletList(PdfPage page, double x, ref double y)
                {
                    // Sets the page's line height to the font size plus 4 and leaves it changed;
                    // at size 10 each bullet line takes 14 points.
                    page.dLineHeight = page.FontSize + 4;
                    foreach (var bulletItem in vChildren)
                    {
                        page.drawCircle(x, y + 2, 1.5, strokeType.FillPath);
                        page.writeString(x + 15, y, bulletItem.Item);
                        y = y - page.dLineHeight;
                        bulletItem.CreateBulletList(page, x + 35, ref y);
                    }
                }
            }


            /// <summary>
            /// The content stream receives every operator appended to this page; it is written in
            /// Close's first pass, before the page dictionary.
            /// </summary>
            private PdfStream content;
            internal pageSize size;

            /// <summary>
            /// Font used for width measurement; m_font is the one whose encoding is used for text
            /// bytes; setFont sets both.
            /// </summary>
            private PdfFont currentFont;
            private double dLineHeight = 17;
            /// <summary>
            /// Running baseline for the text helpers; starts at the page top and moves down one
            /// line height per line written.
            /// </summary>
            private double dVPos;

            private PdfFont m_font;
            private double m_dFontSize;


            List<PdfAnnot> annots = new List<PdfAnnot>();

            /// <summary>
            /// Registers a link rectangle in page coordinates that jumps to destination; the page
            /// dictionary lists it under Annots.
            /// </summary>
            public PdfAnnot addReference(double x0, double y0, double x1, double y1, PdfPage destination)
            {
                PdfAnnot lnk = new PdfAnnot(destination, this.file);
                lnk.x0 = x0;
                lnk.y0 = y0;
                lnk.x1 = x1;
                lnk.y1 = y1;
                annots.Add(lnk);
                return lnk;
            }

            public double Width
            {
                get
                {
                    return size.x;
                }
            }

            public double Height
            {
                get
                {
                    return size.y;
                }
            }
            /// <summary>
            /// Starts the vertical text position at the top edge; the page is delayed so it is
            /// written in Close's second pass.
            /// </summary>
            private void commonConstruct(pageSize size)
            {
                this.size = size;
                dVPos = Height;
                content = new PdfStream(file);
                delayedWrite = true;
            }
            /// <summary>
            /// Appends the page to the end of the page list.
            /// </summary>
            public PdfPage(pageSize size, PdfFile w)
                : base(w)
            {
                commonConstruct(size);
                w.pages.Add(this);
            }

            /// <summary>
            /// Inserts after insertAfter; a null insertAfter puts the page first, and a page not in
            /// the list puts it last.
            /// </summary>
            public PdfPage(pageSize size, PdfFile w, PdfPage insertAfter)
                : base(w)
            {
                commonConstruct(size);
                if (insertAfter == null)
                {
                    w.pages.Insert(0, this);
                    return;
                }
                int idx = this.file.pages.IndexOf(insertAfter);
                if (idx < 0)
                {
                    this.file.pages.Add(this);
                    return;
                }
                w.pages.Insert(idx + 1, this);


            }

            public void scaleTo_cm()
            {
                scale(pageSize.one_cm(), pageSize.one_cm());
            }
            /// <summary>
            /// Emits one complete text object moving to (x, y) and showing the text. Backslashes
            /// and parentheses are escaped before encoding to code page 1252, and the text is
            /// measured first so its widths get written.
            /// </summary>
            public void doWriteText(double x, double y, string text)
            {
                debugWriteString(text);
                text = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                appendString("BT\n" + format(x, y) + " Td\n(");
                content.appendData(m_font.encode(text));
                appendString(") Tj\nET\n");
            }

            /// <summary>
            /// Writes one line at y, or word-wraps text into lines narrower than lineWidth,
            /// stepping down by the line height. Returns the number of lines written and leaves the
            /// running position one line below the last line.
            /// </summary>
            public int writeString(double x, double y, string text, bool wordwrap = false, double lineWidth = 100)
            {
                if (wordwrap)
                {
                    // Padding "\r\n" with spaces makes a line break its own word, so it starts the
                    // next line and is then removed before drawing.
                    string[] words = text.Replace("\r\n", " \r\n ").Split(' ');
                    dVPos = y;
                    int this_lines = 0;
                    for (int pos = 0; pos < words.Length;)
                    {
                        string line = string.Empty;
                        int old_pos = pos;


                        // Greedy fill: words are added while the line plus the next word stays
                        // below lineWidth; the line also ends before a word containing '\n'.
                        while (TextWidth(line) + TextWidth(words[pos]) < lineWidth)
                        {
                            line += words[pos++] + " ";
                            if (pos == words.Length || words[pos].Contains("\n")) break;
                        }
                        // paint line here :(
                        doWriteText(x, dVPos, line.Replace("\r\n", string.Empty).Replace("\n", string.Empty).TrimStart());
                        // A word wider than lineWidth never enters the loop, so it is written on
                        // its own line and skipped past.
                        if (old_pos == pos)
                        {
                            doWriteText(x, dVPos, words[pos].Replace("\r\n", string.Empty).Replace("\n", string.Empty).TrimStart());
                            pos++;
                        }
                        this_lines++;

                        dVPos -= dLineHeight;

                    }
                    return this_lines;
                }
                else
                {
                    doWriteText(x, y, text);
                    // Without wrapping, the running position ends one line height below y.
                    dVPos = y - dLineHeight;
                }
                return 1;
            }
            /// <summary>
            /// Places the text so it ends at x: a 60-point-wide string at x = 500 starts at 440.
            /// </summary>
            public void writeStringRightAlign(double x, double y, string text)
            {
                double width = TextWidth(text);
                double xPos = x - width;
                doWriteText(xPos, y, text);
            }

            public double writeText(double x, double y, string text)
            {
                dVPos = y;

                return writeString(x, text);
            }

            /// <summary>
            /// Splits on '\n' and writes each part at the running position, which advances per
            /// line. Returns the position from before writing; the new one is available from
            /// getVerticalPos.
            /// </summary>
            public double writeString(double x, string text, bool wordwrap = false, double lineWidth = 100)
            {
                string[] arr = text.Split('\n');

                double tempVPosSave = dVPos;
                foreach (var v in arr)
                {
                    writeString(x, dVPos, v, wordwrap, lineWidth);
                }
                return tempVPosSave;
            }

            /// <summary>
            /// Writes every part at the same running position without moving it, so the parts
            /// overprint.
            /// </summary>
            public void writeOneLine(double x, string text)
            {
                foreach (string _s in text.Split(new Char[] { '\n' }))
                {
                    doWriteText(x, dVPos, _s);
                }
            }

            /// <summary>
            /// Each part is written at the running position and moves it down a line, so the parts
            /// land on consecutive lines.
            /// </summary>
            public void writeStringSameLine(double x, string text)
            {
                foreach (string _s in text.Split(new Char[] { '\n' }))
                {
                    writeString(x, dVPos, _s);
                }
            }
            /// <summary>
            /// Aligns each '\n'-separated row to the page: Left at x 0, Center at half the page
            /// minus half the text, Right flush with the page edge. Rows step down by 1.1 line
            /// heights. On A4 a 100-point row is centred at x 247.64.
            /// </summary>
            public void writeString(double y, TextPlacement placement, string text)
            {
                double width = 0;
                double x = 0;
                string[] rows = text.Split('\n');
                for (int i = 0; i < rows.Length; i++)
                {
                    width = TextWidth(rows[i]);
                    switch (placement)
                    {
                        case TextPlacement.Left:
                            x = 0;
                            break;
                        case TextPlacement.Center:
                            x = Width / 2 - width / 2;
                            break;
                        case TextPlacement.Right:
                            x = Width - width;
                            break;
                    }
                    writeString(x, y - i * GetLineHeight() * 1.1, rows[i]);
                }
            }
            /// <summary>
            /// Same alignment for a single row at the running position.
            /// </summary>
            public void writeString(TextPlacement placement, string text)
            {
                double width = TextWidth(text);
                double x = 0;
                switch (placement)
                {
                    case TextPlacement.Left:
                        x = 0;
                        break;
                    case TextPlacement.Center:
                        x = Width / 2 - width / 2;
                        break;
                    case TextPlacement.Right:
                        x = Width - width;
                        break;
                }
                writeString(x, dVPos, text);
            }

            public void SetLineHeight(double dHeight)
            {
                dLineHeight = dHeight;
            }

            public void Vspace(double dAmount)
            {
                dVPos -= dAmount;
            }
            public void ResetVSpace()
            {
                dVPos = Height;
            }

            public double getVerticalPos()
            {
                return dVPos;
            }
            public double setVerticalPos(double d)
            {
                return dVPos = d;
            }


            /// <summary>
            /// Writes the lines bottom-up so the last line sits on y, then strokes a box of the
            /// widest line plus 5 by lines × line height. Three lines at 17 points sit at y + 34, y
            /// + 17 and y in a 51-point box.
            /// </summary>
            public void TextBox(double x, double y, string text)
            {
                string[] multipleLines = text.Split(new char[] { '\n' });
                double h = multipleLines.Length * dLineHeight;
                double w = 0;
                foreach (var v in multipleLines)
                {
                    w = Math.Max(w, TextWidth(v) + 5);
                }
                for (int i = 0; i < multipleLines.Length; i++)
                    writeString(x + 5, y + (multipleLines.Length - 1 - i) * dLineHeight, multipleLines[i]);

                drawRect(x, y, w, h, strokeType.StrokePath);
            }

            /// <summary>
            /// Writes the lines from the running position downward, then places the box relative to
            /// the position after the last line.
            /// </summary>
            public void TextBox(double x, string text)
            {
                string[] multipleLines = text.Split(new char[] { '\n' });
                double h = multipleLines.Length * dLineHeight;
                double w = 0;
                foreach (var v in multipleLines)
                {
                    w = Math.Max(w, TextWidth(v) + 5);
                }
                for (int i = 0; i < multipleLines.Length; i++)
                    writeString(x + 5, multipleLines[i]);

                drawRect(x, dVPos + dLineHeight, w, h, strokeType.StrokePath);
            }

            public PdfFile.PdfFont Font
            {
                get
                {
                    return m_font;
                }
                set
                {
                    m_font = value;
                }
            }

            public double FontSize
            {
                get
                {
                    return m_dFontSize;
                }
                set
                {
                    m_dFontSize = value;
                }
            }

            /// <summary>
            /// Width in current user units: font em width times font size. A 0.5-em string at size
            /// 10 is 5 wide. Throws until setFont has been called on this page.
            /// </summary>
            public double TextWidth(string text)
            {
                if (currentFont == null)
                {
                    throw new NullReferenceException("Please set currentFont");
                }
                return currentFont.getWidth(text) * this.FontSize;
            }

            public void setLineWidth(double w)
            {
                appendString(format(w) + " w\n");
            }

            /// <summary>
            /// Intersects the clipping area with the rectangle; only saveState/restoreState can
            /// undo it.
            /// </summary>
            public void cropContent(double x, double y, double w, double h)
            {
                appendString(format(x, y, w, h) + " re W n\n");
            }

            /// <summary>
            /// Sets both fill and stroke colour from components in the 0–1 range.
            /// </summary>
            public void setColor(double r, double g, double b)
            {
                setFillColor(r, g, b);
                setStrokeColor(r, g, b);
            }

            public void setFillColor(double r, double g, double b)
            {
                appendString(format(r, g, b) + " rg\nS\n");

            }

            public void setStrokeColor(double r, double g, double b)
            {
                appendString(format(r, g, b) + " RG\nS\n");

            }
            /// <summary>
            /// Converts 0–255 components to the 0–1 range; 128 becomes about 0.502.
            /// </summary>
            public void setColor(Color c)
            {
                setColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
            }
            public void setStrokeColor(Color c)
            {
                setStrokeColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
            }
            public void setFillColor(Color c)
            {
                setFillColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
            }

            public enum LineCaps
            {
                ButtCap,
                RoundCap,
                SquareCap
            }

            /// <summary>
            /// The enum order matches the cap style numbers written: Butt 0, Round 1, Square 2.
            /// </summary>
            public void setLineCapType(LineCaps cap)
            {
                appendString(((int)cap).ToString() + " J\n");
            }

            public enum LineJoins
            {
                MitterJoin,
                RoundJoin,
                BevelJoin
            }
            public void setLineJoinType(LineJoins join)
            {
                appendString(((int)join).ToString() + " j\n");
            }

            public enum DashStyle
            {
                Solid,
                Dash,
                Dot,
                DashDot,
                DashDotDot
            }

            /// <summary>
            /// Dash patterns are in current user units, so they scale with scale() calls.
            /// </summary>
            public void setLineDashStyle(DashStyle style)
            {
                if (style == DashStyle.Solid)
                    appendString("[] 0 d\n");
                if (style == DashStyle.Dash)
                    appendString("[3 3] 0 d\n");
                if (style == DashStyle.Dot)
                    appendString("[0.1 2] 0 d\n");
                if (style == DashStyle.DashDot)
                    appendString("[2 2 0.1 2] 0 d\n");
                if (style == DashStyle.DashDotDot)
                    appendString("[2 2 0.1 2 0.1 2] 0 d\n");
            }

            /// <summary>
            /// Strokes a single segment with the current colour, width and dash pattern.
            /// </summary>
            public void drawLine(double x1, double y1, double x2, double y2)
            {
                appendString(format(x1, y1) + " m\n");
                appendString(format(x2, y2) + " l\nS\n");
            }

            /// <summary>
            /// Length is given in centimetres: 2 gives about 56.69 points.
            /// </summary>
            public void drawHorizontalLine(double x, double y, double length_cm)
            {
                drawLine(x, y, x + length_cm * pageSize.one_cm(), y);
            }
            /// <summary>
            /// Emits the font selection inside its own empty text object; the font persists in the
            /// graphics state for later text objects until a restoreState.
            /// </summary>
            public void setFont(PdfFont font, double size)
            {
                appendString("BT\n/" + font.fontID + " " + format(size) + " Tf\nET\n");
                this.Font = font;
                this.FontSize = size;
                debugSetFont(font);
            }

            /// <summary>
            /// Each value is the character of the PDF operator that ends the path, written by
            /// strokeEnd.
            /// </summary>
            public enum strokeType
            {
                StrokePath = 'S',
                StrokeClosedPath = 's',
                FillPath = 'f',
                FillAndStroke = 'B',
                NoStroke = 'n'
            }
            public void drawRect(double x, double y, double w, double h, strokeType stroke)
            {
                appendString(format(x, y, w, h) + " re\n");
                strokeEnd(stroke);
            }
            public void polygonBegin(double x, double y)
            {
                appendString(format(x, y) + " m\n");
            }
            public void polygonNextPoint(double x, double y)
            {
                appendString(format(x, y) + " l\n");
            }
            public void polygonNextBezierCurve(double x1, double y1, double x2, double y2, double x3, double y3)
            {
                appendString(format(x1, y1, x2, y2, x3, y3) + " c\n");
            }
            public void polygonEnd(strokeType stroke)
            {
                strokeEnd(stroke);
            }

            /// <summary>
            /// Bézier approximation of an arc with a sweep of at most π/4. The segment is built
            /// symmetric around the x axis from −a to +a (a is half the sweep), then rotated by
            /// start + a, scaled by r and moved to the centre. The current point must already be
            /// the arc's start, because only the three remaining control points are written.
            /// </summary>
            private static string smallArcTo(double x_c, double y_c, double r, double startAngleRAD, double sweepAngleRAD)
            {
                // this functions adds an arc segment from start to end. Smaller than pi/4
                double area = Math.Abs(sweepAngleRAD / 2);
                EVector2D V1 = new EVector2D(Math.Cos(area), Math.Sin(area));
                EVector2D V4 = new EVector2D(Math.Cos(-area), Math.Sin(-area));
                // For a 45° segment a = π/8, giving control points (1.0254, −0.1376) and (1.0254,
                // 0.1376) on the unit circle.
                double ax = (4.0 - Math.Cos(area)) / 3;
                double ay = (1 - Math.Cos(area)) * (Math.Cos(area) - 3) / (3 * Math.Sin(area));

                EVector2D V2 = new EVector2D(ax, ay);
                EVector2D V3 = new EVector2D(ax, -ay);
                // A negative sweep swaps the end points and control points and rotates by start −
                // |a|, so the curve is traced clockwise from the start angle.
                if (sweepAngleRAD < 0)
                {
                    sweepAngleRAD = -sweepAngleRAD; area = -area;
                    EVector2D t = V1; V1 = V4; V4 = t;
                    EVector2D tmp = V2; V2 = V3; V3 = tmp;
                }
                EVector2D cnt = new EVector2D(x_c, y_c);
                V4.rotateRAD(startAngleRAD + area); V4 = V4 * r + cnt;
                V2.rotateRAD(startAngleRAD + area); V2 = V2 * r + cnt;
                V3.rotateRAD(startAngleRAD + area); V3 = V3 * r + cnt;
                V1.rotateRAD(startAngleRAD + area); V1 = V1 * r + cnt;

                return format(V2.x, V2.y, V3.x, V3.y, V1.x, V1.y) + " c\n";
            }

            /// <summary>
            /// Splits a sweep given in degrees into 45° pieces plus a remainder and joins their
            /// curve operators. A sweep of 100° becomes two 45° pieces and one 10° piece.
            /// </summary>
            public static string arcTo(double x_c, double y_c, double r, double startAngle, double sweepAngle)
            {
                double _2ndMinAngleRAD = Math.PI / 4;
                // convert from deg to rad
                startAngle *= Math.PI / 180;
                sweepAngle *= Math.PI / 180;
                string s = "";
                if (sweepAngle < 0) _2ndMinAngleRAD = -_2ndMinAngleRAD;

                // Stops once at most 45° remains, so 270° becomes five pieces in the loop and a
                // sixth 45° piece below.
                while (Math.Abs(sweepAngle) > Math.Abs(_2ndMinAngleRAD))
                {
                    s += smallArcTo(x_c, y_c, r, startAngle, _2ndMinAngleRAD);
                    sweepAngle -= _2ndMinAngleRAD;
                    startAngle += _2ndMinAngleRAD;
                }
                if (sweepAngle != 0)
                {
                    s += smallArcTo(x_c, y_c, r, startAngle, sweepAngle);
                }
                return s;
            }
            /// <summary>
            /// Moves to the arc's start point, appends the arc curves and ends the path with
            /// stroke. Centre (100, 100), radius 80 and start 0 begin at (180, 100).
            /// </summary>
            public void calcArc(double x_c, double y_c, double r, double startAngle, double sweepAngle, strokeType stroke)
            {
                double startAngleRAD = startAngle * Math.PI / 180;
                appendString(format(x_c + Math.Cos(startAngleRAD) * r, y_c + Math.Sin(startAngleRAD) * r) + " m\n");
                appendString(arcTo(x_c, y_c, r, startAngle, sweepAngle));
                strokeEnd(stroke);
            }
            /// <summary>
            /// Four quarter-circle Béziers starting at the bottom point and running
            /// counter-clockwise. The control offset is r × 4(√2 − 1)/3 ≈ 0.5523r, e.g. 0.828 for r
            /// = 1.5.
            /// </summary>
            public void drawCircle(double x, double y, double r, strokeType stroke)
            {
                double dX = r * 4 * (Math.Sqrt(2) - 1) / 3;
                appendString(format(x, y - r) + " m\n");
                appendString(format(x + dX, y - r, x + r, y - dX, x + r, y) + " c\n");
                appendString(format(x + r, y + dX, x + dX, y + r, x, y + r) + " c\n");
                appendString(format(x - dX, y + r, x - r, y + dX, x - r, y) + " c\n");
                appendString(format(x - r, y - dX, x - dX, y - r, x, y - r) + " c\n");
                strokeEnd(stroke);
            }
            /// <summary>
            /// Draws a circle of radius rx in a y-scaled coordinate system, restoring the state
            /// afterwards.
            /// </summary>
            public void drawElipse(double x, double y, double rx, double ry, strokeType stroke)
            {
                saveState(); translate(x, y); scale(1, ry / rx);
                drawCircle(0, 0, rx, stroke);
                restoreState();
            }
            /// <summary>
            /// Maps the image's unit square to the rectangle at (x, y) with size w × h inside its
            /// own saved state.
            /// </summary>
            public void drawImage(double x, double y, double w, double h, PdfFile.PdfImage img)
            {
                appendString("q\n" + format(w, 0, 0, h, x, y) + " cm\n/" + img.xobjectID + " Do\nQ\n");
            }

            public void rotateDeg(double angDeg)
            {
                rotate(angDeg * Math.PI / 180.0);
            }
            /// <summary>
            /// The matrix written is (cos, −sin, sin, cos), which turns positive angles clockwise:
            /// 90° maps (1, 0) to (0, −1).
            /// </summary>
            public void rotate(double angRad)
            {
                double c = Math.Cos(angRad);
                double s = Math.Sin(angRad);
                appendString(format(c, -s, s, c, 0, 0) + " cm\n");
            }
            public void translate(double x, double y)
            {
                appendString(format(1, 0, 0, 1, x, y) + " cm\n");
            }
            public void scale(double x, double y)
            {
                appendString(format(x, 0, 0, y, 0, 0) + " cm\n");
            }

            /// <summary>
            /// Writes the matrix entries in cm order: a = [0,0], b = [1,0], c = [0,1], d = [1,1], e
            /// = [0,2], f = [1,2].
            /// </summary>
            public void transformMatrix(EMatrix3D val)
            {
                appendString(format(val[0, 0], val[1, 0], val[0, 1], val[1, 1], val[0, 2], val[1, 2])
                             + " cm\n");
            }
            /// <summary>
            /// Saves the graphics state; every saveState needs a matching restoreState. Font,
            /// FontSize and currentFont fields are not reset by restoreState.
            /// </summary>
            public void saveState()
            {
                appendString("q\n");
            }
            public void restoreState()
            {
                appendString("Q\n");
            }
            protected void strokeEnd(strokeType stroke)
            {
                switch (stroke)
                {
                    case strokeType.StrokePath:
                        appendString("S\n"); break; // stroke the path
                    case strokeType.StrokeClosedPath:
                        appendString("s\n"); break; // close & stroke the path)
                    case strokeType.FillPath:
                        appendString("f\n"); break;  //fill path
                    case strokeType.FillAndStroke:
                        appendString("B\n"); break;  //fill and stroke path
                    case strokeType.NoStroke:
                        appendString("n\n"); break; // No stroke/fill just imaging
                }
            }
            /// <summary>
            /// Every drawing helper ends here; operators pile up in the content stream until Close
            /// writes it.
            /// </summary>
            public void appendString(string s)
            {
                content.appendString(s);
            }


            /// <summary>
            /// Forwarded to the content stream; it must be set before Close writes the stream to
            /// take effect.
            /// </summary>
            public compressTypes pageCompressType
            {
                get
                {
                    return content.streamCompressType;
                }
                set
                {
                    content.streamCompressType = value;
                }
            }

            /// <summary>
            /// Writes the page dictionary with its own MediaBox, optional annotations and content
            /// reference; resources come from the parent page tree.
            /// </summary>
            public override void Write()
            {
                writeSectionStart();
                writeOption("Type", "Page");
                writeOption("Parent", file.pagesObj);
                writeArray("MediaBox", "0 0 " + format(size.x, size.y));
                if (annots.Count > 0)
                {
                    writeArray("Annots", annots.ConvertAll<PdfObject>(x => x));
                }
                writeOption("Contents", content);
                writeSectionEnd();
            }


            public double GetLineHeight()
            {
                return dLineHeight;
            }

            /// <summary>
            /// Adds a top-level outline entry pointing at page, and writes the title in 20-point
            /// Helvetica at x 93. Colour and font are reset to black Helvetica 10 afterwards.
            /// </summary>
            public void AddAlvetroStyleTitle(PdfFile report, PdfPage page, double yPos, string title)
            {
                //Add title to table of content.
                report.getTableOfContent().addChild(title, page);

                //Add title
                page.setFont(report.getSimpleFont("Helvetica"), 20);
                page.setColor(0, 91 / 255.0, 130 / 255.0);
                page.writeString(93, yPos, title);
                page.setColor(0, 0, 0);
                page.setFont(report.getSimpleFont("Helvetica"), 10);
            }

            /// <summary>
            /// Writes the subtitle in 16-point Helvetica and files it under the top-level entry
            /// named title, which getChild creates if missing; it resets to black Helvetica 10.
            /// </summary>
            public void AddAlvetroStyleSubTitle(PdfFile report, PdfPage page, double yPos, string title, string subTitle)
            {
                //Add title
                page.setFont(report.getSimpleFont("Helvetica"), 16);
                page.setColor(0, 91 / 255.0, 130 / 255.0);
                page.writeString(93, yPos, subTitle);

                //Add subTitle to table of content.
                report.getTableOfContent().getChild(title).addChild(subTitle, page);

                page.setColor(0, 0, 0);
                page.setFont(report.getSimpleFont("Helvetica"), 10);
            }

            /// <summary>
            /// Writes a bold 10-point line and files it two levels below title and subTitle,
            /// creating either level if absent.
            /// </summary>
            public void AddAlvetroStyleSubSubTitle(PdfFile report, PdfPage page, double yPos, string title, string subTitle, string subSubTitle)
            {
                //Add title
                page.setFont(report.getSimpleFont("Helvetica-Bold"), 10);
                page.setColor(0, 0, 0);
                page.writeString(93, yPos, subSubTitle);

                //Add subSubTitle to table of content.
                report.getTableOfContent().getChild(title).getChild(subTitle).addChild(subSubTitle, page);

                page.setFont(report.getSimpleFont("Helvetica"), 10);
            }
        }

        /// <summary>
        /// Outline node: the root has no parent and no title; children keep insertion order, which
        /// gives their Prev/Next links and their order in the contents pages.
        /// </summary>
        public class PdfOutline : PdfObject
        {
            internal PdfOutline parent;
            internal List<PdfOutline> childs = new List<PdfOutline>();
            public string title;
            public PdfPage dest;
            private string destZoom;
            private bool isClosed = false;

            internal PdfOutline(PdfFile file, string text) : base(file)
            {

                this.title = text;
            }

            public PdfOutline addChild(string text)
            {
                PdfOutline child = new PdfOutline(this.file, text);
                childs.Add(child);
                child.parent = this;
                return child;
            }

            /// <summary>
            /// Returns the first child with this exact title, or adds a new child without a
            /// destination.
            /// </summary>
            public PdfOutline getChild(string text)
            {
                foreach (var child in childs)
                {
                    if (child.title == text)
                        return child;
                }

                return addChild(text);
            }

            public void setShowClosed(bool val)
            {
                isClosed = val;
            }

            /// <summary>
            /// Adds a child that opens destination fitted to the window.
            /// </summary>
            public PdfOutline addChild(string text, PdfPage destination)
            {
                PdfOutline child = new PdfOutline(this.file, text);
                childs.Add(child);
                child.parent = this;
                child.dest = destination;
                child.destZoom = "/Fit";
                return child;
            }

            /// <summary>
            /// Writes the node dictionary. The root is marked as the outline dictionary; others
            /// link to their parent and neighbours, their first and last children and optional
            /// destination, and carry their encrypted-if-secured title.
            /// </summary>
            public override void Write()
            {
                writeSectionStart();
                if (parent == null)
                {
                    writeOption("Type", "Outlines");
                }
                else
                {
                    writeOption("Parent", parent);
                    var myPos = parent.childs.IndexOf(this);
                    if (myPos > 0)
                    {
                        writeOption("Prev", parent.childs[myPos - 1]);
                    }
                    if (myPos < parent.childs.Count - 1)
                    {
                        writeOption("Next", parent.childs[myPos + 1]);
                    }
                }
                if (childs.Count > 0)
                {
                    // A negative count shows the node collapsed; the count covers direct children
                    // only.
                    writeOption("Count", isClosed ? -childs.Count : childs.Count);
                    writeOption("First", childs[0]);
                    writeOption("Last", childs[childs.Count - 1]);
                }
                if (dest != null)
                {
                    writeArray("Dest", dest.objref() + " " + destZoom);
                }

                if (title != null)
                    outString("Title", title);
                writeSectionEnd();
            }
        }
        /// <summary>
        /// Bare integer object used for stream lengths; its value is set by the stream's Close
        /// before it is written.
        /// </summary>
        private class integerObject : PdfObject
        {
            public long value;
            public integerObject(int val, PdfFile f)
                : base(f)
            {
                value = val;
            }
            public override void Write()
            {
                file.writeASCII(value.ToString() + "\n");
            }
        }

        /// <summary>
        /// Adds footer text, page counter, wave graphic and top-right logo to each page from
        /// startpage onward, by default skipping the front page. It must run after all pages exist,
        /// because the counter prints the current page count.
        /// </summary>
        public void ApplyAlvetroTemplate(string projectName, int startpage = 1)
        {
            for (int i = startpage; i < Pages.Count; i++)
            {
                Pages[i].setFont(getSimpleFont("Helvetica"), 8);
                Pages[i].setColor(Color.Black);

                AddPageCount(Pages[i], i);
                AddExtraInfo(Pages[i], i, projectName);

                Pages[i].saveState();
                // The wave is stretched horizontally to the page width relative to A4 / 1.065; on
                // A4 the factor is 1.065.
                Pages[i].scale(Pages[i].Width / ((pageSize.A4.x / 1.065)), 1);
                Pages[i].translate(-23, 10);

                Pages[i].appendString(VectorWave);
                Pages[i].restoreState();

                Pages[i].saveState();
                // The logo is placed 175 points from the right and 66 from the top, at 30% scale.
                Pages[i].translate(Pages[i].Width - 175, Pages[i].Height - 66);
                Pages[i].scale(.3, .3);
                Pages[i].appendString(VectorLogo);
                Pages[i].restoreState();
            }
        }

        /// <summary>
        /// Same template including the first page.
        /// </summary>
        public void ApplyAlvetroTemplateNoFrontpage(string projectName)
        {
            ApplyAlvetroTemplate(projectName, 0);
        }

        /// <summary>
        /// Draws the logo at 75% of its pixel size, 40 points in from the top-right corner.
        /// </summary>
        public void AddHeader(PdfPage page, PdfImage logo)
        {
            Size size = new Size((int)(logo.width * 0.75), (int)(logo.height * 0.75));
            page.setFont(getSimpleFont("Helvetica-Bold"), 8);
            page.drawImage(page.Width - 40 - size.Width, page.Height - size.Height - 40, size.Width, size.Height, logo);
        }
        /// <summary>
        /// Stretches the wave to the page width minus 60, keeping its aspect ratio, 45 points above
        /// the bottom.
        /// </summary>
        public void AddFooter(PdfPage page, PdfImage wave)
        {
            page.setFont(getSimpleFont("Helvetica"), 8);
            page.setColor(0, 0, 0);
            Size size = new Size((int)(page.Width - 60), (int)((page.Width - 60) / ((double)wave.width / wave.height)));
            page.drawImage(30, 45, size.Width, size.Height, wave);
        }

        /// <summary>
        /// Odd page indexes get the counter at the left, even ones at the right. Index 1 of 10
        /// prints "Page 2 of 10" at x 30, y 25.
        /// </summary>
        private void AddPageCount(PdfPage pdfPage, int pageNr)
        {
            Point pos = new Point((int)pdfPage.Width - 73, 25);

            if (pageNr % 2 != 0)
            {
                pos = new Point(30, 25);
            }

            pdfPage.writeString(pos.X, pos.Y, string.Format("Page {0} of {1}", pageNr + 1, Pages.Count));
        }

        /// <summary>
        /// On even page indexes writes the project name and creation date at the left, opposite the
        /// right-side counter of those pages. TestRobotForm.playing replaces the date with a
        /// placeholder.
        /// </summary>
        private static void AddExtraInfo(PdfPage pdfPage, int pageNr, string sProjectName)
        {
            if (pageNr % 2 == 0)
            {
                Point pos = new Point(30, 25);

                pdfPage.writeString(pos.X, pos.Y + 5, sProjectName, false, 100);
                if (TestRobotForm.playing)
                    pdfPage.writeString(pos.X, pos.Y - 5, string.Format("Created: {0}", "[TESTROBOT-DATE]"),
                        false, 100);
                else
                    pdfPage.writeString(pos.X, pos.Y - 5, string.Format("Created: {0}", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                   false, 100);
            }
        }

        /// <summary>
        /// Inserts A4 contents pages after page using the styled settings.
        /// </summary>
        public void AddAlvetroStyleTOCPageAfter(PdfPage page)
        {
            AddTOCPageAfter(page, pageSize.A4, TOCSettings.GetAlvetroStyleTOCSettings(this));
        }

        /// <summary>
        /// Layout options for the contents pages; the indent dictionaries are keyed by outline
        /// depth and are null by default.
        /// </summary>
        public class TOCSettings
        {
            public int ItemsPerPage
            {
                get;
                set;
            }

            public string Title
            {
                get;
                set;
            }

            public Color TitelColor
            {
                get;
                set;
            }

            public double VerticalSpace
            {
                get;
                set;
            }

            public string PageLabel
            {
                get;
                set;
            }

            public double LeftMargin
            {
                get;
                set;
            }

            public double RightMargin
            {
                get;
                set;
            }

            public Dictionary<int, PdfFont> IndentFont
            {
                get;
                set;
            }

            public Dictionary<int, double> IndentFontSize
            {
                get;
                set;
            }

            public Dictionary<int, Color> IndentFontColor
            {
                get;
                set;
            }

            /// <summary>
            /// Defaults: 53 entries per page, 12-point spacing, margins 30 and 50, and a "Page "
            /// prefix before numbers.
            /// </summary>
            public TOCSettings()
            {
                TitelColor = Color.Black;
                VerticalSpace = 12.0;
                PageLabel = "Page ";
                Title = "Table of Contents";
                LeftMargin = 30.0;
                RightMargin = 50.0;
                ItemsPerPage = 53;
            }

            /// <summary>
            /// Styled settings: bold level-0 and regular level-1 entries at size 10, 17-point
            /// spacing, margins 93 and 30, no number prefix and 35 entries per page. Deeper levels
            /// fall back to Helvetica 10 in black.
            /// </summary>
            public static TOCSettings GetAlvetroStyleTOCSettings(PdfFile report)
            {
                return new TOCSettings
                {
                    TitelColor = Color.FromArgb(255, 0, 91, 130),
                    IndentFont = new Dictionary<int, PdfFont>() { { 0, report.getSimpleFont("Helvetica-Bold") }, { 1, report.getSimpleFont("Helvetica") } },
                    IndentFontSize = new Dictionary<int, double>() { { 0, 10 }, { 1, 10 } },
                    IndentFontColor = new Dictionary<int, Color>() { { 0, Color.FromArgb(255, 0, 91, 130) }, { 1, Color.Black } },
                    PageLabel = "",
                    Title = "Contents",
                    VerticalSpace = 17.0,
                    LeftMargin = 93.0,
                    RightMargin = 30.0,
                    ItemsPerPage = 35
                };
            }
        }
    }
}
