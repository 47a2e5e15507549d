/*
 * Gathers the report inputs into one object, which the caller fills field by field before the
 * report is built. The include flags, text, bitmaps, lists and callbacks are all public fields
 * with no checks. Each Get method reads them when it is called, so any change made before that
 * call shows up in the settings it returns. Most collections start empty. The images dictionary,
 * CalculationBasis, both block lists and both callbacks stay null unless the caller sets them.
 */
using static SelroNor.VesselSetup;
using System;
using System.Collections.Generic;
using SelroNor;
using Alvetro.Utils;
using System.Drawing;

namespace NaviModel.MBE_Calibration.Report
{
    /// <summary>
    /// Plain holder of report inputs. Each Get method wraps these fields by reference in the
    /// settings object for one page, so no lists or bitmaps are copied.
    /// </summary>
    public class ReportData
    {
        /// <summary>
        /// Each of these include flags defaults to true, so every optional section is asked for
        /// unless the caller clears the flag. The flags are only passed on inside the page settings
        /// and are not acted on here.
        /// </summary>
        public bool bIncludeCrossProfile = true;
        public bool bIncludeLongProfile = true;
        public bool bIncludeScreenshot = true;
        public bool bIncludeGeodesy = true;
        public bool bIncludeSurveyInfo = true;
        public bool bIncludeChangeLog = true;

        /// <summary>
        /// The logo goes to the front page, and the image goes to the project info page.
        /// </summary>
        public Bitmap logo;
        public Bitmap image;

        public String sAuthors;
        /// <summary>
        /// The project name feeds both the front page subtitle and the project info page.
        /// </summary>
        public String sProjectName;
        public String sProjectID;
        public String sClient;
        public String sCompany;
        public String sArea;
        public String sComments;

        /// <summary>
        /// Lists start empty rather than null, so pages that iterate them do not have to check for
        /// null.
        /// </summary>
        public List<SliderInfoClass> vDefaultSlides = new List<SliderInfoClass>();
        public List<SliderInfoClass> vUserSlides = new List<SliderInfoClass>();

        /// <summary>
        /// Holds the results of one slide as strings that are already formatted, along with a file
        /// list and a calibration setup. The vFiles field has no initializer, so it is null until
        /// set.
        /// </summary>
        public class SliderInfoClass
        {
            public bool bInclude;

            public String sArea;
            public String sBasis;
            public String sResult;
            public String sStd;
            public String sMedian;
            public String sAverage;

            public List<String> vFiles;
            public MBE_Calibration_MainWindow.CalibrationVariables imageSetup;
        }

        /// <summary>
        /// Starts empty and is passed whole to the sensor page, with each sensor key mapping to its
        /// list of sensor info.
        /// </summary>
        public Dictionary<NaviEditBlock.Sensors, List<NaviEditBlock.sensorInfo>> vSensors = new Dictionary<NaviEditBlock.Sensors, List<NaviEditBlock.sensorInfo>>();
        /// <summary>
        /// Each entry pairs a string with a bitmap, and the list order is kept as the caller adds
        /// entries.
        /// </summary>
        public List<KeyValuePair<String, Bitmap>> vCrossProfiles = new List<KeyValuePair<string, Bitmap>>();
        public List<KeyValuePair<String, Bitmap>> vLongProfiles = new List<KeyValuePair<string, Bitmap>>();
        public List<KeyValuePair<String, Bitmap>> vScreenshots = new List<KeyValuePair<string, Bitmap>>();
        public List<string> sChangeLog = new List<string>();

        public List<MBE_Calibration_MainWindow.CalibrationVariables> vCalibrationVariables = new List<MBE_Calibration_MainWindow.CalibrationVariables>();
        /// <summary>
        /// Null unless the caller sets it, and it is passed through unchanged to the result page.
        /// </summary>
        public Dictionary<Tuple<Sensor, Parameter>, GraphPainter> images;
        /// <summary>
        /// This flag has no initializer, unlike the include flags above, so calibration graphs are
        /// off by default.
        /// </summary>
        public bool bIncludeCalibrationGraphs;
        /// <summary>
        /// Both block lists start null and go to the sensor page together with the matching policy
        /// string.
        /// </summary>
        public List<KeyValuePair<String, List<string>>> m_vBlockSoundVelocity;
        public List<KeyValuePair<String, List<string>>> m_vBlockTide;
        public string sSoundVelocityPolicy;
        public string sTidePolicy;
        /// <summary>
        /// The geodesy text and the extents stay strings and are passed on as given. No number is
        /// parsed or range-checked here.
        /// </summary>
        public String sGeodesy;
        public String sEastingMin;
        public String sEastingMax;
        public String sNorthingMin;
        public String sNorthingMax;
        public String sDepthMin;
        public String sDepthMax;

        /// <summary>
        /// Callback that draws the calibration graph for a setup onto a page. It is supplied by the
        /// main window and forwarded to the result page.
        /// </summary>
        public Func<MBE_Calibration_MainWindow.CalibrationVariables, PdfFile.PdfPage, PdfFile, ProgressForm, GraphPainter> GenerateCalibrationGraphs;

        public Dictionary<KeyValuePair<Sensor, Parameter>, string> CalculationBasis;
        /// <summary>
        /// Lets the result page skip setups that have no data.
        /// </summary>
        public Func<MBE_Calibration_MainWindow.CalibrationVariables, bool> GotDataForSetup;

        public Report.Frontpage.FrontPageSettings GetFrontPageSettings()
        {
            return new Report.Frontpage.FrontPageSettings(
                logo: logo,
                projectName: sProjectName,
                sAuthors: sAuthors
                );
        }

        public ProjectInfoPage.ProjectInfoPageSettings GetProjectInfoSettings()
        {
            return new Report.ProjectInfoPage.ProjectInfoPageSettings(
                image,
                sProjectName,
                sProjectID,
                sClient,
                sCompany,
                sArea,
                sComments
                );
        }

        /// <summary>
        /// The result page gets both slide lists, both callbacks, the graph flag and the images
        /// dictionary, which may still be null.
        /// </summary>
        public ResultPage.ResultPageSettings GetResultPageSettings()
        {
            return new ResultPage.ResultPageSettings(
                vDefaultSlides,
                vUserSlides,
                GenerateCalibrationGraphs,
                GotDataForSetup,
                bIncludeCalibrationGraphs,
                images);
        }

        public SensorPageSettings GetSensorPageSettings()
        {
            return new SensorPageSettings(
                vSensors,
                m_vBlockSoundVelocity,
                m_vBlockTide,
                sSoundVelocityPolicy,
                sTidePolicy
                );
        }

        public Report.ProfilePage.ProfilePageSettings GetProfilePageSettings()
        {
            return new Report.ProfilePage.ProfilePageSettings(
                vCrossProfiles,
                vLongProfiles,
                bIncludeCrossProfile,
                bIncludeLongProfile
                );
        }

        public Report.ScreenshotPage.ScreenshotPageSettings GetScreenshotSettings()
        {
            return new Report.ScreenshotPage.ScreenshotPageSettings(
                vScreenshots: vScreenshots,
                bIncludeScreenshot: bIncludeScreenshot
                );
        }

        /// <summary>
        /// The geodesy flag and the survey info flag both go to this one page, together with the
        /// geodesy text and all six extent strings.
        /// </summary>
        public Report.GeodesyDTMInfoPage.GeodesyDTMInfoPageSettings GetGeodesyDTMInfoSettings()
        {
            return new Report.GeodesyDTMInfoPage.GeodesyDTMInfoPageSettings(
                sGeodesySettings: sGeodesy,
                eastingMin: sEastingMin,
                eastingMax: sEastingMax,
                northingMin: sNorthingMin,
                northingMax: sNorthingMax,
                depthMin: sDepthMin,
                depthMax: sDepthMax,
                bIncludeGeodesy: bIncludeGeodesy,
                bIncludeSurveyInfo: bIncludeSurveyInfo
                );
        }

        /// <summary>
        /// The change log lines are passed as the list itself, which is empty unless the caller
        /// adds lines.
        /// </summary>
        public Report.ChangeLogPage.ChangeLogPageSettings GetChangeLogSettings()
        {
            return new Report.ChangeLogPage.ChangeLogPageSettings(
                vLines: sChangeLog,
                bIncludeChangeLog: bIncludeChangeLog);
        }
    }
}
