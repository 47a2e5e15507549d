/*
 * Writes an optional change-log chapter into a PDF report. A settings object carries the text
 * lines and an include flag. AddPage adds a titled A4 page, registers it in the table of contents
 * under the current chapter number, flows the lines down the page and then advances the shared
 * chapter counter.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel.MBE_Calibration.Report
{
    public class ChangeLogPage
    {
        public class ChangeLogPageSettings
        {
            public List<String> vLines;
            public bool bIncludeChangeLog;

            public ChangeLogPageSettings(List<String> vLines, bool bIncludeChangeLog)
            {
                this.vLines = vLines;
                this.bIncludeChangeLog = bIncludeChangeLog;
            }
        }

        /// <summary>
        /// When the flag is off, nothing is written and chapter is left unchanged. An empty line
        /// list still produces the heading page and uses up a chapter number.
        /// </summary>
        public static void AddPage(PdfFile report, ChangeLogPageSettings settings, ref int chapter)
        {
            if (settings.bIncludeChangeLog)
            {
                PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);
                page.setFont(report.getSimpleFont("Helvetica"), 20);
                page.setColor(0, 91.0 / 255.0, 130.0 / 255.0);
                report.getTableOfContent().addChild(string.Format("{0} Change Log", chapter), page);
                page.writeString(93, page.Height - 150, string.Format("{0} Change Log", chapter), false, 100);

                page.setColor(0, 0, 0);
                page.setFont(report.getSimpleFont("Helvetica"), 10);
                double height = page.Height - 190;
                foreach (String line in settings.vLines)
                {
                    page.SetLineHeight(page.FontSize + 2);
                    // writeString wraps the line within a 500-wide box and returns how many rows
                    // it used, so height drops by rows times line height; a line wrapping to 3
                    // rows at font 10 (line height 12) moves height down 36.
                    int nLines = page.writeString(93, height, line, true, 500);
                    height -= nLines * page.GetLineHeight();
                    // The check runs after each line is written. Continuation pages have no
                    // heading and start at Height - 150.
                    if (height < 100)
                    {
                        page = report.addPage(PdfFile.pageSize.A4);
                        page.setColor(0, 0, 0);
                        page.setFont(report.getSimpleFont("Helvetica"), 10);
                        height = page.Height - 150;
                    }
                }
                chapter++;
            }
        }
    }
}
