/*
 * Collects the settings, inputs and totals for a report that compares two surfaces by volume and
 * area. VolumeReportOptions keeps its flags and texts in a local settings file: the constructor
 * reads them, saveSettings writes them back, and ListSettings ties each field to a named key.
 * VolumeReportInfo bundles those options with two surfaces, a boundary polygon and a result.
 * SurfaceSettings checks that both models and a boundary are chosen. VolumeReportResult adds up
 * height differences sample by sample into volumes and areas above and below, and scale then
 * converts those totals using the cell size.
 */
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using System;

namespace NaviModel
{
    public class VolumeReportOptions : ISettingsObject
    {
        public string sFilename = "";
        public string sImageToInclude = "";
        public bool bStandardReport = false;
        public bool bEnhancedReport = false;
        public GeneralReportInformation m_General = new GeneralReportInformation();
        public StandardReportInformation m_Standard = new StandardReportInformation();
        public EnhancedReportInformation m_Enhanced = new EnhancedReportInformation();

        /// <summary>
        /// The load runs after the field initializers, so values read from the file replace the
        /// initial ones. Each new instance reads the file again.
        /// </summary>
        public VolumeReportOptions()
        {
            ESettingsFile.LoadLocal("VolumeReport.txt", this);
        }

        /// <summary>
        /// Writes to the same file name the constructor reads, so any VolumeReportOptions created
        /// afterwards starts with these values.
        /// </summary>
        public void saveSettings()
        {
            ESettingsFile.SaveLocal("VolumeReport.txt", this);
        }

        /// <summary>
        /// Every field is passed by reference together with a key name and a default value. The key
        /// names are what identify entries in the file, so renaming a key stops earlier stored
        /// values from matching that field.
        /// </summary>
        public void ListSettings(ESettingsFile sf)
        {
            sf.String(ref sFilename,             "Filename", "");
            sf.String(ref sImageToInclude,       "ImageToInclude", "");

            sf.Boolean(ref bStandardReport,      "StandardReport", false);
            sf.Boolean(ref bEnhancedReport,      "EnhancedReport", false);
            //Properties for report.
            sf.String(ref m_General.sProjectName,"ProjectName", "");
            sf.String(ref m_General.sProjectID,  "ProjectID", "");
            sf.String(ref m_General.sClient,     "Client", "");
            sf.String(ref m_General.sCompany,    "Company", "");
            sf.String(ref m_General.sArea,       "Area", "");
            sf.String(ref m_General.sDate,       "Date", "");
            sf.String(ref m_General.sComments,   "Comments", "");
            sf.Boolean(ref m_General.bCutVolume,     "CutVolume", true);
            sf.Boolean(ref m_General.bFillVolume,    "FillVolume", true);
            sf.Boolean(ref m_General.bCutFillVolume, "CutFillVolume", true);
            sf.Boolean(ref m_General.bTotalArea,     "TotalArea", true);
            sf.Boolean(ref m_General.bCutArea,       "CutArea", true);
            sf.Boolean(ref m_General.bFillArea,      "FillArea", true);
            sf.Int(ref m_General.nRoundVolume,     "RoundVolume", 0);
            sf.Int(ref m_General.nRoundArea,       "RoundArea", 0);

            // m1 is stored under the Model1 keys and m0 under the Model2 keys, so the digit in a
            // key does not match the field name.
            sf.Boolean(ref m_Standard.m1.benabled, "Model1", true);
            sf.Boolean(ref m_Standard.m1.bType,    "Model1Type", true);
            sf.Boolean(ref m_Standard.m1.bName,    "Model1Name", true);
            sf.Boolean(ref m_Standard.m1.bChar,    "Model1Char", true);
            sf.String(ref m_Standard.m1.sModelAcq, "Model1Acq", "");
            sf.Boolean(ref m_Standard.m1.bImage,   "ImgModel1", true);
            sf.Boolean(ref m_Standard.m0.benabled, "Model2", true);
            sf.Boolean(ref m_Standard.m0.bType,    "Model2Type", true);
            sf.Boolean(ref m_Standard.m0.bName,    "Model2Name", true);
            sf.Boolean(ref m_Standard.m0.bChar,    "Model2Char", true);
            sf.String(ref m_Standard.m0.sModelAcq, "Model2Acq", "");
            sf.Boolean(ref m_Standard.m0.bImage,   "ImgModel2", true);
            sf.Boolean(ref m_Standard.bBoundary,     "Boundary", true);
            sf.Boolean(ref m_Standard.bBoundaryType, "BoundaryType", true);
            sf.Boolean(ref m_Standard.bBoundaryName, "BoundaryName", true);
            sf.Boolean(ref m_Standard.bBoundaryChar, "BoundaryChar", true);

            sf.Boolean(ref m_Enhanced.bSourceFile,       "SourceFile", true);
            sf.Boolean(ref m_Enhanced.bVolumeCorrection, "VolumeCorrection", true);
            sf.Boolean(ref m_Enhanced.bVerticalReference,"bVerticalReference", true);
            sf.String(ref m_Enhanced.sVerticalReference, "sVerticalReference", "");
            sf.Boolean(ref m_Enhanced.bMaxMin,           "MaxMin", true);
            sf.Boolean(ref m_Enhanced.bEastingNorthing,  "EastingNorthing", true);
            sf.Boolean(ref m_Enhanced.bDepth,            "Depth", true);
            sf.Boolean(ref m_Enhanced.bGeodesy,          "Geodesy", true);
            sf.Boolean(ref m_Enhanced.bGeoEllipsoid,     "Ellipsoid", true);
            sf.Boolean(ref m_Enhanced.bGeoUnit,          "Unit", true);
            sf.Boolean(ref m_Enhanced.bGeoProjection,    "Projection", true);
            sf.Boolean(ref m_Enhanced.bGeoDatumShift,    "Datumshift", true);
            sf.Boolean(ref m_Enhanced.bScreenDump,       "ScreenDump", true);
            sf.Boolean(ref m_Enhanced.bImageBoundary,    "ImgBoundary", true);
        }

        public class GeneralReportInformation
        {
            public string sProjectName = "";
            public string sProjectID = "";
            public string sClient = "";
            public string sCompany = "";
            public string sArea = "";
            public string sDate = "";
            public string sComments = "";
            public bool bCutVolume = true;
            public bool bFillVolume = true;
            public bool bCutFillVolume = true;
            public bool bTotalArea = true;
            public bool bCutArea = true;
            public bool bFillArea = true;
            public int nRoundVolume = 100;
            public int nRoundArea = 100;
        }
        public class StandardReportInformation
        {
            public bool bBoundary = false;
            public bool bBoundaryType = false;
            public bool bBoundaryName = false;
            public bool bBoundaryChar = false;
            /// <summary>
            /// Each model has its own modelsettings instance, so a change to one never affects the
            /// other.
            /// </summary>
            public modelsettings m1 = new modelsettings();
            public modelsettings m0 = new modelsettings();

            public class modelsettings
            {
                public bool benabled  = false;
                public bool bName     = false;
                public bool bType     = false;
                public bool bChar     = false;
                public bool bImage    = false;
                /// <summary>
                /// Has no initializer, so it stays null until it is loaded or assigned.
                /// </summary>
                public string sModelAcq;

                public modelsettings()
                {

                }
            }
        }
        public class EnhancedReportInformation
        {
            public bool bSourceFile = false;
            public bool bVolumeCorrection = false;
            public bool bVerticalReference = false;
            public string sVerticalReference = "";
            public bool bMaxMin = false;
            public bool bEastingNorthing = false;
            public bool bDepth = false;
            public bool bGeodesy = false;
            public bool bGeoUnit = false;
            public bool bGeoEllipsoid = false;
            public bool bGeoProjection = false;
            public bool bGeoDatumShift = false;
            public bool bScreenDump = false;
            public bool bImageBoundary = false;
        }
    }

    /// <summary>
    /// Holds no logic. Boundary stays null and difVolInfo stays unset until a caller assigns them.
    /// </summary>
    public class VolumeReportInfo
    {
        public VolumeReportOptions options;
        public ISomeSurface ss0, ss1;
        public EPolygon2D Boundary = null;
        public VolumeReportResult difVolInfo;
    }
    public class SurfaceSettings
    {
        public DBSurvey.DBGeo model1;
        public DBSurvey.DBGeo model0;
        public ENMSelectable boundary;

        /// <summary>
        /// Returns true only when both models and the boundary are set. A single null makes the
        /// settings invalid.
        /// </summary>
        internal bool valid()
        {
            if (model1   == null) return false;
            if (model0   == null) return false;
            // The cast to object makes this a plain reference check for null that skips any ==
            // operator ENMSelectable might define.
            if ((object)boundary == null) return false;
            return true;
        }
    }
    public class VolumeReportResult
    {
        /// <summary>
        /// vBelow holds the size of the negative differences as a positive number. Both volumes
        /// grow as measure is called and are only converted by scale.
        /// </summary>
        public double vAbove = 0;
        public double vBelow = 0;

        public double aAbove = 0;
        public double aEqual = 0;
        public double aBelow = 0;

        /// <summary>
        /// These nested results are not changed by scale or invert. A caller has to scale or invert
        /// them on its own.
        /// </summary>
        public VolumeReportResult posTolerance;
        public VolumeReportResult negTolerance;

        internal double areaScale;
        /// <summary>
        /// Multiplies the totals in place, so call it exactly once, after all measure calls.
        /// Volumes are multiplied by cellSize squared over 1000000 and areas by cellSize squared
        /// over 10000. With cellSize 2, a vAbove of 500 becomes 500*4/1000000 = 0.002, and an
        /// aAbove of 50 becomes 50*4/10000 = 0.02.
        /// </summary>
        public void scale(double cellSize)
        {
            vAbove *= cellSize * cellSize / 1000000;
            vBelow *= cellSize * cellSize / 1000000;

            aAbove *= (cellSize * cellSize / 10000);
            aBelow *= (cellSize * cellSize / 10000);
            aEqual *= (cellSize * cellSize / 10000);
        }

        /// <summary>
        /// The areas here count samples, adding one per call. The sign of diffVol picks the bucket:
        /// for example, -3 adds 3 to vBelow and 1 to aBelow, while exactly 0 only adds to aEqual.
        /// </summary>
        public void measure(double diffVol)
        {
            if (diffVol < 0)
            {
                vBelow -= diffVol;
                aBelow ++;
            }
            else if (diffVol == 0)
            {
                aEqual++;
            }
            else
            {
                vAbove += diffVol;
                aAbove ++;
            }
        }
        /// <summary>
        /// Works like the single-argument measure, except that each sample adds its given area
        /// instead of one. Mixing the two overloads on one result would add cell counts to real
        /// areas.
        /// </summary>
        public void measure(double diffVol, double area)
        {
            if (diffVol < 0)
            {
                vBelow -= diffVol;
                aBelow += area;
            }
            else if (diffVol == 0)
            {
                aEqual += area;
            }
            else
            {
                vAbove += diffVol;
                aAbove += area;
            }
        }

        /// <summary>
        /// Swaps the above and below totals, for example when the two surfaces are compared in the
        /// opposite order. aEqual is left as it is because it holds for either order.
        /// </summary>
        public void invert()
        {
            double swap;
            swap = vAbove;
            vAbove = vBelow;
            vBelow = swap;

            swap = aAbove;
            aAbove = aBelow;
            aBelow = swap;
        }

    }


}
