/*
 * Builds the front page of the patch test report. FrontPageSettings holds a logo, a project name
 * and an author string, and AddPage hands them to the PdfFile front-page helper under a fixed
 * title, then returns the page the helper creates.
 */
using static SelroNor.VesselSetup;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;

namespace NaviModel.MBE_Calibration.Report
{
    /// <summary>
    /// Front page in the shared house style with footer. It gets no chapter number and no
    /// table-of-contents entry.
    /// </summary>
    public class Frontpage
    {
        public class FrontPageSettings
        {
            public System.Drawing.Bitmap Logo;
            public string ProjectName;
            public string sAuthors;

            public FrontPageSettings(System.Drawing.Bitmap logo, string projectName, string sAuthors)
            {
                Logo = logo;
                ProjectName = projectName;
                this.sAuthors = sAuthors;
            }
        }

        public static PdfFile.PdfPage AddPage(PdfFile report, FrontPageSettings settings)
        {
            // The title is fixed text, and only the logo, subtitle and authors change with the
            // settings.
            return report.AddAlvetroStyleFrontPage(
                    image: settings.Logo,
                    title: "PATCH TEST CALIBRATION",
                    subtitle: settings.ProjectName,
                    authors: settings.sAuthors);
        }
    }
}
