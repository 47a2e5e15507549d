/*
 * Assembles the patch-test PDF from a ReportData source, and CreateReport builds the whole
 * document on the given stream and then closes it. Pages are appended in a fixed order: the
 * unnumbered opening pages first, then the numbered chapters. The numbered chapters share one
 * chapter counter passed by reference.
 */
using SelroNor;
using static SelroNor.VesselSetup;
using Alvetro.Utils;
using static Alvetro.Utils.Extensions;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace NaviModel.MBE_Calibration.Report
{
    public class PatchTestReport
    {
        public static void CreateReport(System.IO.Stream fs, ReportData data)
        {
            PdfFile report = getPDF(fs, data);
            report.Close();
        }

        private static PdfFile getPDF(System.IO.Stream fs, ReportData data)
        {
            PdfFile report = new PdfFile(fs)
            {
                appName = Alvetro.Utils.AboutBox.ProductVersionInfo.Global.getHumanReadableApplicationNameAndVersion(),
                title = "Patch Test",
                subject = data.GetFrontPageSettings().ProjectName,

            };

            Frontpage.AddPage(report, data.GetFrontPageSettings());
            ProjectInfoPage.AddPage(report, data.GetProjectInfoSettings());
            ResultPage.AddPage(report, data.GetResultPageSettings());
            SensorPage.AddPage(report, data.GetSensorPageSettings());

            // Numbered chapters start at 4, and only an included section increments the counter,
            // so a skipped section leaves no gap in the numbering.
            int chapter = 4;

            ProfilePage.AddPage(report, data.GetProfilePageSettings(), ref chapter);
            ScreenshotPage.AddPage(report, data.GetScreenshotSettings(), ref chapter);
            GeodesyDTMInfoPage.AddPage(report, data.GetGeodesyDTMInfoSettings(), ref chapter);
            ChangeLogPage.AddPage(report, data.GetChangeLogSettings(), ref chapter);

            // Added after every section so the table of contents, placed after the front page, can
            // list all the entries the sections registered.
            report.AddAlvetroStyleTOCPageAfter(report.Pages.First());

            report.ApplyAlvetroTemplate(data.sProjectName, 1);
            return report;
        }
    }
}
