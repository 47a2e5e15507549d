/*
 * Builds the report's geodesy and survey-extent chapters on one shared A4 page. AddPage creates
 * the page only when at least one section is enabled and sets the starting vertical position. It
 * then runs the geodesy section and the survey-info section in that order. Each section checks its
 * own flag, writes a numbered heading, adds a table-of-contents entry and increments the shared
 * chapter counter. The survey section places its heading and table relative to the vertical
 * position the page holds when it runs.
 */
using Alvetro.Utils;
using System;

namespace NaviModel.MBE_Calibration.Report
{
    public class GeodesyDTMInfoPage
    {
        /// <summary>
        /// Holds the geodesy description, the min/max strings for easting, northing and depth, and
        /// two flags choosing the sections. The min/max strings are printed exactly as given.
        /// </summary>
        public class GeodesyDTMInfoPageSettings
        {
            public String sGeodesySettings;
            public String EastingMin;
            public String EastingMax;
            public String NorthingMin;
            public String NorthingMax;
            public String DepthMin;
            public String DepthMax;
            public bool bIncludeGeodesy;
            public bool bIncludeSurveyInfo;

            public GeodesyDTMInfoPageSettings(
                String sGeodesySettings,
                string eastingMin, string eastingMax,
                string northingMin, string northingMax,
                string depthMin, string depthMax,
                bool bIncludeGeodesy, bool bIncludeSurveyInfo)
            {
                this.sGeodesySettings = sGeodesySettings;
                this.EastingMin = eastingMin;
                this.EastingMax = eastingMax;
                this.NorthingMin = northingMin;
                this.NorthingMax = northingMax;
                this.DepthMin = depthMin;
                this.DepthMax = depthMax;
                this.bIncludeGeodesy = bIncludeGeodesy;
                this.bIncludeSurveyInfo = bIncludeSurveyInfo;
            }
        }

        public static void AddPage(PdfFile report, GeodesyDTMInfoPageSettings settings, ref int chapter)
        {
            // Both sections write to this one page; with both flags on, geodesy gets chapter n and
            // survey info gets n+1.
            if (settings.bIncludeGeodesy || settings.bIncludeSurveyInfo)
            {
                PdfFile.PdfPage page = report.addPage(PdfFile.pageSize.A4);
                page.setVerticalPos(page.Height - 150);
                GeodesyPage(report, page, settings, ref chapter);
                DTMInfoPage(report, page, settings, ref chapter);
            }

        }

        private static void GeodesyPage(PdfFile report, PdfFile.PdfPage page, GeodesyDTMInfoPageSettings settings, ref int chapter)
        {
            if (settings.bIncludeGeodesy)
            {
                page.setFont(report.getSimpleFont("Helvetica"), 20);
                page.setColor(0, 91.0 / 255.0, 130.0 / 255.0);
                double height = page.getVerticalPos();
                report.getTableOfContent().addChild(string.Format("{0} Geodesy Settings", chapter), page);
                page.writeString(93, height, string.Format("{0} Geodesy Settings", chapter), false, 100);

                page.setFont(report.getSimpleFont("Helvetica"), 10);
                page.setColor(0, 0, 0);
                page.SetLineHeight(page.FontSize + 2);
                // Puts the body 40 below the heading, which was drawn at the starting position
                // (Height - 150 when called from AddPage).
                page.setVerticalPos(page.Height - 190);
                // This overload takes no y coordinate and writes at the page's vertical position
                // set just above.
                page.writeString(93, settings.sGeodesySettings, false, 100);

                chapter++;
            }
        }

        private static void DTMInfoPage(PdfFile report, PdfFile.PdfPage page, GeodesyDTMInfoPageSettings settings, ref int chapter)
        {
            if (settings.bIncludeSurveyInfo)
            {
                page.setFont(report.getSimpleFont("Helvetica"), 20);
                page.setColor(0, 91.0 / 255.0, 130.0 / 255.0);
                // The heading goes 40 below this position and the table 80 below it. When geodesy
                // was skipped, the position is the Height - 150 set by AddPage.
                double height = page.getVerticalPos();
                report.getTableOfContent().addChild(string.Format("{0} Survey Info", chapter), page);
                page.writeString(93, height - 40, string.Format("{0} Survey Info", chapter), false, 100);

                page.setColor(0, 0, 0);
                page.setFont(report.getSimpleFont("Helvetica"), 10);
                // The table width is the page width less 186, which leaves 93 on each side to
                // match the left margin used for the text.
                page.CreateTable(93, height - 80, page.Width - 186, GetMountingTableContent(settings), 0);

                chapter++;
            }
        }

        /// <summary>
        /// Returns a 4 x 3 grid: a header row with an empty corner cell, then one row per axis
        /// holding its minimum and maximum strings.
        /// </summary>
        private static String[,] GetMountingTableContent(GeodesyDTMInfoPageSettings settings)
        {
            return new string[,]
                {            
                    { string.Empty, "Minimum", "Maximum" },
                    { "Easting", settings.EastingMin, settings.EastingMax },
                    { "Northing", settings.NorthingMin, settings.NorthingMax },
                    { "Depth", settings.DepthMin, settings.DepthMax }
                };
        }
    }
}
