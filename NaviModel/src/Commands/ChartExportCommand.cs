/*
 * Turns a chart area of one or more surveys into a set of files: a hill-shaded image with
 * georeference sidecars, an XYZ grid, an OBJ mesh, a raster, an ASCII .asc grid, LAS points, raw
 * XYZ soundings, contour lines and a bathy plot. A constructor fixes the chart rectangle, the cell
 * size in centimetres and the per-cell step vectors, and exportNow runs each enabled export in a
 * fixed order. Image, grid, OBJ and LAS share one merged integer height map, while the other
 * exports query the survey directly. Positions stay in centimetres until written, and in display
 * mode only contours and bathy plot run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvetro.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System.Windows.Forms;
using System.IO;
using Alvetro.Common.MGeometry;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Drawing.Imaging;
using Alvetro.Common.DTM;
using NaviModel.ProjectTree;
using Alvetro.Common.Utils;
using Alvetro.MGeodesy;
using System.Threading;
using NaviModel.DTM.Exporters;
using Alvetro.GDAL.Raster;
using System.Xml.Serialization;
using Alvetro.Common.DTM.Maps;
using System.Collections.Concurrent;
using Alvetro.Common.BasicStructure;
using System.Drawing;
using Alvetro.Common.SystemExtensions;
using NaviModel.AscExport;
using Alvetro.Common.Model;
using System.Management.Instrumentation;
using CaltaTec;
using Newtonsoft.Json;
using Alvetro.GDAL;
using Alvetro.Common.ESerializer;
using CefSharp.WinForms;
using CefSharp;

namespace NaviModel.Commands
{
    public class ChartExportCommand : Command
    {
        /// <summary>
        /// Options for one export run. ListSettings binds each field to a key in the "chartexport"
        /// section with the default shown there; sFolder, palette, rasterExportSettings,
        /// parameters, Geodesy and the unit scheme are not touched by it.
        /// </summary>
        public class Settings : ISettingsObject
        {
            /// <summary>
            /// getFileName falls back to the system temp path when this is null.
            /// </summary>
            public string sFolder;
            public ImageFormat imageFormat = ImageFormat.Png;
            public LightSettings lightSettings = new LightSettings();

            /// <summary>
            /// When true, a constructor replaces the rotated chart rectangle by the snapped
            /// axis-aligned bounding box of its polygon, and ExportRaster refuses to run when it is
            /// false.
            /// </summary>
            public bool northup;

            public string cellsizemode;
            public double customcellsize_m;

            public bool bExportImage;

            /// <summary>
            /// "Solid" shades the terrain in one colour through an 8-bit indexed palette; any other
            /// value uses the depth palette bitmap.
            /// </summary>
            public string colorMode;

            public string sImageName;
            public int terraincolor;
            public string paletteName;
            /// <summary>
            /// Depth colours as packed RGB ints; a null or empty array falls back to a single light
            /// gray in getPalette.
            /// </summary>
            public int[] palette;
            /// <summary>
            /// When true, createPaletteBitmap_risky replaces from_m and step_m with a range taken
            /// from the height histogram, so the values logged afterwards are the computed ones.
            /// </summary>
            public bool autoRange;
            public double from_m;
            public double step_m;
            public bool fadeColors;
            /// <summary>
            /// Only the low 24 bits are used; both bitmap builders drop the alpha byte, so no-data
            /// pixels come out fully transparent.
            /// </summary>
            public int backgroundcolor;

            public bool bExportGrid;
            /// <summary>
            /// Line template for grid points: each {Type,extra} token is replaced by
            /// XyzExporter.GetValue, and text outside braces is copied as is.
            /// </summary>
            public string sExportGridExtraInfo;
            public string sGridName;
            /// <summary>
            /// Negates each height before it goes into the grid or OBJ outputs.
            /// </summary>
            public bool bFlipGrid;
            /// <summary>
            /// Writes grid positions as longitude and latitude from Geodesy instead of easting and
            /// northing, and the grid log box is then written in degrees.
            /// </summary>
            public bool bGeographicGrid;

            public bool bExportPoints;
            public string sExportRawExtraInfo;
            public string sPointsName;
            /// <summary>
            /// Raw points are written with depth multiplied by -1 instead of 1; it is passed to
            /// XyzExporter as its scale.
            /// </summary>
            public bool bFlipPoints;
            public bool bAcceptedPoints;
            public bool bDeletedPoints;
            public bool bFilteredPoints;
            public bool bGeographicPoints;

            public bool bExportContours;
            public string sContoursName;
            public ContourOptions contourOptions = new ContourOptions();

            public bool bExportBathyPlot;
            public string sBathyPlotName;
            public BathyPlotOptions bathyPlotOptions = new BathyPlotOptions();

            public bool bExportObj;
            public string sObjName;
            public ObjOptions objOptions = new ObjOptions();

            public bool bExportRaster;
            public string sExportRasterName;
            /// <summary>
            /// Null makes ExportRaster write only an explanatory log instead of a raster.
            /// </summary>
            public DBSurveyExportRasterSettings rasterExportSettings;

            public bool bExportAsc;
            public string sAscName;
            public ascthings ascOptions = new ascthings();

            public bool bExportLas;
            public string sLasName;
            public lasthings lasOptions = new lasthings();

            public Parameters parameters;

            /// <summary>
            /// Returned by GetGeodesyCalculator; when null, XyzExporter.Add writes projected
            /// coordinates rather than longitude and latitude.
            /// </summary>
            public SimpleGeodesy Geodesy;
            public UnitScheme us;

            public Settings()
            {
                parameters = new Parameters();
            }

            public void ListSettings(ESettingsFile sf)
            {
                sf.Section("chartexport");
                sf.Boolean(ref northup, "NorthUp", false);
                sf.String(ref cellsizemode, "CellSizeMode", "Chart");
                sf.Double(ref customcellsize_m, "CellSize_m", 0.2);
                sf.Boolean(ref bExportImage, "Image", true);
                sf.String(ref sImageName, "ImageName", "_Shade");
                sf.String(ref colorMode, "ColorMode", "Solid");
                sf.Color(ref terraincolor, "TerrainColor", 0xffffff);
                sf.String(ref paletteName, "Palette", "Shire");
                sf.Boolean(ref autoRange, "AutoRange", true);
                sf.Double(ref from_m, "From", 0.0);
                sf.Double(ref step_m, "Step", 1.0);
                sf.Boolean(ref fadeColors, "Fade", true);
                sf.Color(ref backgroundcolor, "BackgroundColor", 0xffffff);
                // The format is stored by name: its current name goes in, the result is
                // lower-cased and matched against five names, so "JPEG" becomes Jpeg. Any other
                // text leaves imageFormat as it was.
                string s = imageFormat.ToString();
                sf.String(ref s, "ImageFormat", ImageFormat.Png.ToString());
                s = s.ToLower();
                if (s == "bmp") imageFormat = ImageFormat.Bmp;
                if (s == "gif") imageFormat = ImageFormat.Gif;
                if (s == "jpeg") imageFormat = ImageFormat.Jpeg;
                if (s == "png") imageFormat = ImageFormat.Png;
                if (s == "tiff") imageFormat = ImageFormat.Tiff;
                lightSettings.ListSettings(sf);
                sf.Boolean(ref bExportGrid, "Grid", true);
                sf.String(ref sExportGridExtraInfo, "GridExtraInfoStr", "{Easting,2} {Northing,2} {Depth,2}");
                sf.String(ref sGridName, "GridName", "_DTM");
                sf.Boolean(ref bFlipGrid, "FlipGrid", false);
                sf.Boolean(ref bGeographicGrid, "GeographicGrid", false);
                sf.Boolean(ref bExportPoints, "RawPoints", true);
                sf.String(ref sExportRawExtraInfo, "RawExtraInfoStr", "{Easting,2} {Northing,2} {Depth,2}");
                sf.String(ref sPointsName, "PointsName", "_Sound");
                sf.Boolean(ref bFlipPoints, "FlipPoints", false);
                sf.Boolean(ref bAcceptedPoints, "AcceptedPoints", true);
                sf.Boolean(ref bDeletedPoints, "DeletedPoints", false);
                sf.Boolean(ref bFilteredPoints, "FilteredPoints", false);
                sf.Boolean(ref bGeographicPoints, "GeographicPoints", false);
                sf.Boolean(ref bExportContours, "Contours", true);
                sf.String(ref sContoursName, "ContoursName", "_Contours");
                contourOptions.ListSettings(sf);
                sf.Boolean(ref bExportBathyPlot, "BathyPlot", true);
                sf.String(ref sBathyPlotName, "BathyPlotName", "_Bathy");
                bathyPlotOptions.ListSettings(sf);
                sf.Boolean(ref bExportObj, "Wavefront Obj", true);
                sf.String(ref sObjName, "ObjName", "_Obj");
                objOptions.ListSettings(sf);
                sf.Boolean(ref bExportRaster, "ExportRasterCharts", true);
                sf.String(ref sExportRasterName, "ExportRasterChartsName", "_Raster");
                sf.Boolean(ref bExportAsc, "ExportAsc", true);
                sf.String(ref sAscName, "AscName", "_Esrii");
                ascOptions.ListSettings(sf);
                sf.Boolean(ref bExportLas, "ExportLas", true);
                sf.String(ref sLasName, "LasName", "_Las");
                lasOptions.ListSettings(sf);
            }

        }
        /// <summary>
        /// Settings object for LAS export, which has no options; its GUI shows a label only.
        /// </summary>
        public class lasthings : Host, ISettingsObject
        {
            public void ExposeGui(Handler v)
            {
                v.Label("No settings");
            }

            public void ListSettings(ESettingsFile sf)
            {
            }
        }
        /// <summary>
        /// Holds the surveys merged into the height maps for image, grid, OBJ, LAS and contours.
        /// The list comes from GlobalSingleton.DataModel.getSelectables when the object is built,
        /// so later selection changes do not reach an existing Parameters.
        /// </summary>
        public class Parameters
        {
            public List<BaseSurvey> surveys;

            public Parameters()
            {
                surveys = GlobalSingleton.DataModel.getSelectables<BaseSurvey>(true);
            }
        }
        /// <summary>
        /// When set, exportNow skips every file export and runs only contours and bathy plot,
        /// keeping their results in m_NMContours and m_NMBathyPlot_m.
        /// </summary>
        public bool bOnlyForDisplay;
        Settings m_Settings;
        /// <summary>
        /// Running extremes for q and q_NonClose; ExportBathyPlot resets them before each cell
        /// search.
        /// </summary>
        int m_nMinZ = int.MaxValue, m_nMaxZ = int.MinValue;
        ERect m_Rectangle;
        static public List<EVector3D> vList = new List<EVector3D>();
        /// <summary>
        /// Cell size in centimetres; each height-map pixel covers one such square.
        /// </summary>
        int m_nCellsize_cm;
        BaseSurvey m_Survey;
        GLParameters m_glp;
        ImageFormat m_format;

        DataModel dm;
        EPolygon2D m_Boundary;
        /// <summary>
        /// Step vectors of one cell along the chart's rotated x and y axes, in centimetres, set in
        /// construct.
        /// </summary>
        EVector2D u;
        EVector2D v;
        /// <summary>
        /// Centre of the lower-left cell; grid and LAS positions are swcorner + u × column + v ×
        /// row.
        /// </summary>
        EVector2D swcorner;
        /// <summary>
        /// Contour result, kept for display when bOnlyForDisplay is set and replaced on each
        /// contour export.
        /// </summary>
        public NMContours m_NMContours;
        /// <summary>
        /// Bathy plot soundings in metres, filled only in display mode.
        /// </summary>
        public List<EVector3D> m_NMBathyPlot_m;
        bool b;


        public ChartExportCommand(EPolygon2D boundary, string name, int Cellsize, BaseSurvey survey, Settings settings, DataModel dm)
            : base("Exporting Chart " + name)
        {
            initWithBoundary(boundary, name, Cellsize, survey, settings, dm);
        }

        /// <summary>
        /// A north-up chart has its rectangle turned into a polygon and handled like a boundary, so
        /// the export grid becomes axis-aligned and clipped to that polygon. Otherwise the rotated
        /// rectangle is kept with no boundary, and exports clip to the rectangle only.
        /// </summary>
        public ChartExportCommand(ERect rectangle, string name, int Cellsize, BaseSurvey survey, Settings settings, DataModel dm)
            : base("Exporting Chart " + name)
        {
            if (settings.northup)
            {
                EPolygon2D boundary = rectangle.GetPolygon();
                initWithBoundary(boundary, name, Cellsize, survey, settings, dm);
            }
            else
            {
                m_Rectangle = rectangle;
                m_Boundary = null;
                construct(Cellsize, survey, settings, dm, name);
            }
        }

        /// <summary>
        /// Snaps the boundary's bounding box to whole cells and uses it as the chart rectangle,
        /// while the polygon itself is kept for clipping height maps, raw points and raster
        /// geometry.
        /// </summary>
        private void initWithBoundary(EPolygon2D boundary, string name, int Cellsize, BaseSurvey survey, Settings settings, DataModel dm)
        {
            EBoundingBox bb = boundary.getBoundingBox();
            bb.SnapBounding((double)Cellsize);
            m_Rectangle = bb.getRect();
            m_Boundary = boundary;
            construct(Cellsize, survey, settings, dm, name);
        }

        /// <summary>
        /// Must run after m_Rectangle is set, because the step vectors are rotated by its angle.
        /// Example: cell 50 cm, angle 0, lower-left corner (1000, 2000) cm gives u = (50, 0), v =
        /// (0, 50) and swcorner = (1025, 2025), the centre of the first cell.
        /// </summary>
        private void construct(int Cellsize, BaseSurvey survey, Settings settings, DataModel dm, string name)
        {
            chartName = name;
            m_nCellsize_cm = Cellsize;
            m_glp = GlobalSingleton.glp;
            m_format = settings.imageFormat;
            m_Survey = survey;
            m_Settings = settings;
            this.dm = dm;
            u = new EVector2D((double)m_nCellsize_cm, 0.0);
            v = new EVector2D(0.0, (double)m_nCellsize_cm);
            u.rotateDEG(m_Rectangle.angle_deg);
            v.rotateDEG(m_Rectangle.angle_deg);
            swcorner = m_Rectangle.LowerLeft + (u * 0.5) + (v * 0.5);
        }

        /// <summary>
        /// Map size rounds up, so a partial cell at the edge still gets a pixel: a 1010 cm wide
        /// rectangle with 100 cm cells gives w = 11. Each non-null survey renders into its own map,
        /// clipped to the boundary, which is then merged into the result in list order.
        /// </summary>
        public static IntMap buildHeightMap(ERect rect, List<BaseSurvey> surs, int nCellsize, EPolygon2D boundary, ProgressScope np)
        {
            int w = (int)Math.Ceiling(rect.w_cm / nCellsize);
            int h = (int)Math.Ceiling(rect.h_cm / nCellsize);
            IntMap source = new Alvetro.Utils.trackedIntMap(w, h, "ChatExportMap");
            Transform tt = new Transform(rect, nCellsize);
            ProgressScope scope = np.start("Building Height Map");
            for (int i = 0; i < surs.Count; i++)
            {
                BaseSurvey sur = surs[i];
                if (sur != null)
                {
                    IntMap dest = new Alvetro.Utils.trackedIntMap(w, h, "Q");
                    // Copies the loop index for the progress callback. Overall progress is (survey
                    // index + fraction) / survey count, so the second of three surveys at half
                    // done reports (1 + 0.5) / 3 = 0.5.
                    int j = i;
                    sur.GetDTMZ(dest, tt, boundary, delegate(double x)
                    {
                        double progress = (j + x) / surs.Count;
                        scope.onSimpleProgress(progress);
                    });
                    source.merge(dest);
                }
            }
            return source;
        }

        private string chartName;

        /// <summary>
        /// Maps the format to a file extension: Tiff gives "tif", Jpeg gives "jpg", any other
        /// format its lower-cased name, such as "png".
        /// </summary>
        private string getExtension()
        {
            if (m_format == ImageFormat.Tiff)
                return "tif";
            if (m_format == ImageFormat.Jpeg)
                return "jpg";
            return m_format.ToString().ToLower();
        }

        /// <summary>
        /// Builds the hill-shaded image: normals from the height map, colours from the gray or
        /// palette builder, then the image with a world file, an .hgr sidecar and a .txt log.
        /// Returns the log path, or null when the map, normals or bitmap are missing or the log
        /// cannot be opened; exportNow adds the result to its log list either way and
        /// appendStatistics skips nulls.
        /// </summary>
        string ExportImage(IntMap map, ProgressScope progressScope)
        {
            if (map == null)
                return null;
            ProgressScope parentScope = progressScope.start("Image", 3);
            string sImagePath = getFileName(m_Settings.sImageName, "." + getExtension());
            
            int nW_px = map.w;
            int nH_px = map.h;

            EVector3D vLightVector = m_Settings.lightSettings.getLightVector();

            // The image grid turns with the chart, so the light direction is turned about the
            // vertical axis by the same angle to keep the light fixed in world terms.
            vLightVector = vLightVector.rotate(m_Rectangle.angle_deg, new EVector3D(0.0, 0.0, 1.0));

            ProgressScope scope = parentScope.start("Normals");
            // Normal pixels are later read as angles in which 0xFFF stands for 180 degrees, and
            // int.MinValue marks cells with no height.
            IntMap normalMap = map.createNormalMap(0xFFF, vLightVector, m_nCellsize_cm, scope.onSimpleProgress);
            parentScope.tick();
            if (normalMap == null)
                return null;
            scope = parentScope.start("Colors", 1);
            Bitmap Image = null;
            if (m_Settings.colorMode == "Solid")
            {
                Image = createGrayBitmap(nW_px, nH_px, normalMap, m_Settings);
            }
            else
            {
                Image = createPaletteBitmap(nW_px, nH_px, map, normalMap, m_Settings);
            }
            parentScope.tick();
            // The normal map is cleared as soon as the bitmap is built, before saving.
            normalMap.clear();

            if (Image == null)
                return null;

            SimpleGeodesy geodesy = GetGeodesyCalculator();

            // saveImage returns even when the user cancels, so the world file, .hgr and log are
            // still written when no image was saved.
            saveImage(Image, sImagePath);

            {
                WorldFileWriter wfw = new WorldFileWriter(us, geodesy);
                wfw.writeWorldFile(sImagePath, m_Rectangle.center_cm * 0.01, m_Rectangle.angle_deg, m_nCellsize_cm, nW_px, nH_px);
                writeMicrostationHgrFile(sImagePath, nW_px, nH_px);
            }
            
            parentScope.tick();

            return writeImageLog(sImagePath, nW_px, nH_px);
        }

        /// <summary>
        /// Writes a text log next to the image and returns its path, which appendStatistics later
        /// appends to; returns null when the file cannot be opened.
        /// </summary>
        private string writeImageLog(string sImagePath, int nW_px, int nH_px)
        {
            string sLog = sImagePath + ".txt";
            StreamWriter sw = EFile.writeFile(sLog);
            if (sw == null)
                return null;

            sw.WriteLine("image res x      = " + nW_px.ToString() + " pixels");
            sw.WriteLine("image res y      = " + nH_px.ToString() + " pixels");
            sw.WriteLine("pixel size       = " + us.GetXYValueText(m_nCellsize_cm * 0.01, 2, true, true));
            sw.WriteLine("image width      = " + us.GetXYValueText(nW_px * m_nCellsize_cm * 0.01, 2, true, true));
            sw.WriteLine("image height     = " + us.GetXYValueText(nH_px * m_nCellsize_cm * 0.01, 2, true, true));
            sw.WriteLine("orientation      = " + (m_Rectangle.angle_deg).ToString("F2", CultureInfo.InvariantCulture) + " deg");
            sw.WriteLine("light azimuth    = " + m_Settings.lightSettings.m_dLightAzimuth_deg.ToString("F2", CultureInfo.InvariantCulture) + " deg");
            sw.WriteLine("light height     = " + m_Settings.lightSettings.m_dLightHeight_deg.ToString("F2", CultureInfo.InvariantCulture) + " deg");
            sw.WriteLine("light shininess  = " + m_Settings.lightSettings.m_dSpecularIntensity_pct.ToString("F2", CultureInfo.InvariantCulture) + " %");
            sw.WriteLine("light brightness = " + m_Settings.lightSettings.m_dSpecularOpening_deg.ToString("F2", CultureInfo.InvariantCulture) + " deg");
            sw.WriteLine("light shade      = " + m_Settings.lightSettings.m_dDiffuseRange_deg.ToString("F2", CultureInfo.InvariantCulture) + " deg");
            sw.WriteLine("color mode       = " + m_Settings.colorMode);
            if (m_Settings.colorMode == "Solid")
            {
                sw.WriteLine("color            = " + EUtil.FormatColor(m_Settings.terraincolor));
            }
            else
            {
                // With a null palette, reading its Length throws and the empty catch drops the
                // remaining palette lines; the name line is already written by then.
                try
                {
                    sw.WriteLine("palette name     = " + m_Settings.paletteName);
                    sw.WriteLine("palette size     = " + m_Settings.palette.Length.ToString());
                    sw.WriteLine("palette values   = " + Alvetro.Common.Utils.EPaletteUtils.paletteToString(m_Settings.palette));
                    sw.WriteLine("from             = " + us.GetXYValueText(m_Settings.from_m, 2, true, true));
                    // The upper end is from + step × palette size: from 2 m, step 1 m and 8
                    // colours give 10 m.
                    sw.WriteLine("to               = " + us.GetXYValueText(m_Settings.from_m + m_Settings.step_m * m_Settings.palette.Length, 2, true, true));
                    sw.WriteLine("step             = " + us.GetXYValueText(m_Settings.step_m, 6, true, true));
                    sw.WriteLine("fade colors      = " + (m_Settings.fadeColors ? "yes" : "no"));
                }
                catch (Exception)
                {
                }
            }
            sw.WriteLine("background color = " + EUtil.FormatColor(m_Settings.backgroundcolor));
            sw.Close();
            return sLog;
        }

        /// <summary>
        /// Retries the save until it succeeds or the user picks Cancel on the message box; after
        /// Cancel nothing is saved and the export carries on.
        /// </summary>
        private void saveImage(Image image, string sImagePath)
        {
            while (true)
            {
                try
                {
                    image.Save(sImagePath, m_format);
                }
                catch (Exception)
                {
                    if (EMessageBox.Show("Couldn't save image\n\n" + sImagePath + "\n\nMaybe in use in another application?", "Couldn't save image!", MessageBoxButtons.RetryCancel) == System.Windows.Forms.DialogResult.Cancel)
                        break;
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Converts packed colours to vectors. A null or empty palette yields one light gray entry,
        /// so the result is never empty and the divisions by its count in the bitmap builder are
        /// never by zero.
        /// </summary>
        static public List<EVector3D> getPalette(int[] palette)
        {
            List<EVector3D> vPalette = new List<EVector3D>();
            if (palette != null)
            {
                foreach (int nColor in palette)
                    vPalette.Add(new EVector3D(nColor));
            }
            if (vPalette.Count == 0)
                vPalette.Add(new EVector3D(220.0, 220.0, 220.0));
            return vPalette;
        }

        /// <summary>
        /// Any exception from the builder is reported through the alert centre and replaced by a
        /// 1×1 bitmap, so ExportImage still saves a file.
        /// </summary>
        public Bitmap createPaletteBitmap(int nW_px, int nH_px, IntMap depthMap, IntMap normalMap, Settings settings)
        {
            try
            {
                return createPaletteBitmap_risky(nW_px, nH_px, depthMap, normalMap, settings);
            }
            catch (Exception e)
            {
                Alvetro.Common.AlertCenter.AlertAbout.Error("46833200", e.Message);
                return new Bitmap(1, 1);
            }
        }

        /// <summary>
        /// Colours each cell by depth and shades it by its normal. The range defaults to from_m up
        /// to from_m + step_m × palette size, in centimetres. With autoRange the histogram values
        /// at fractions 0.01 and 0.99 are used and written back: for 500 and 1500 cm with 5
        /// colours, from_m becomes 5 and step_m 2.
        /// </summary>
        unsafe public Bitmap createPaletteBitmap_risky(int nW_px, int nH_px, IntMap depthMap, IntMap normalMap, Settings settings)
        {
            List<EVector3D> vPalette = getPalette(settings.palette);

            double dFrom_cm = settings.from_m * 100.0;
            double dTo_cm = dFrom_cm + settings.step_m * vPalette.Count * 100.0;
            if (settings.autoRange)
            {
                Histogram histo = depthMap.buildHistogram();
                dFrom_cm = histo.getMedian(0.01);
                dTo_cm = histo.getMedian(0.99);
                settings.from_m = 0.01 * dFrom_cm;
                settings.step_m = 0.01 * (dTo_cm - dFrom_cm) / vPalette.Count;
            }

            // Create a list of edges that works with both constant color range and fade
            List<double> edge = new List<double>(vPalette.Count);
            // With fade on and more than one colour, colour i sits at an edge spread evenly over
            // the range, so 500 to 1500 cm over 5 colours gives edges 500, 750, 1000, 1250 and
            // 1500.
            if (settings.fadeColors && vPalette.Count > 1)
            {
                // If fade is on, edges will be half wide on each edge and will start on the first
                // fulle width at both ends.
                // Hence if the inner width is 1 and two half width outers, the total with is 2 = 1+1
                for (int i = 0; i < vPalette.Count; i++)
                    edge.Add(dFrom_cm + i * (dTo_cm - dFrom_cm) / (vPalette.Count - 1));
            }

            int nBlackAlpha32 = unchecked((int)0xFF000000);
            int n = 0;
            EVector3D v = new EVector3D(0xFF, 0x64, 0x64);
            Bitmap image = null;

            try
            {
                image = new Bitmap(nW_px, nH_px, PixelFormat.Format32bppArgb);
            }
            catch (Exception e)
            {
                EMessageBox.Show("Couldn't create image of size " + nW_px.ToString() + "x" + nH_px.ToString() + " pixels, " + e.Message,
                    "Couldn't Create Image", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return null;
            }

            // For 32-bit pixels a row is exactly nW_px ints, so n runs on through the buffer
            // without a per-row stride skip, unlike the 8-bit builder.
            BitmapData bmpData = image.LockBits(new Rectangle(0, 0, nW_px, nH_px), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            int* dest = (int*)bmpData.Scan0;
            for (int y = 0; y < nH_px; y++)
            {
                for (int x = 0; x < nW_px; x++)
                {
                    // Bitmap rows run top-down while map rows run bottom-up, so bitmap row y reads
                    // map row nH_px - y - 1.
                    int nNormal = normalMap.getPixel(x, nH_px - y - 1);
                    if (nNormal == int.MinValue)
                    {
                        // Alpha is zero here, so no-data cells are transparent.
                        dest[n] = settings.backgroundcolor & 0xFFFFFF;
                    }
                    else
                    {
                        int z = depthMap.getPixel(x, nH_px - y - 1);
                        if (settings.fadeColors)
                        {
                            // Depths outside the range clamp to the first or last colour; inside
                            // it, the colour for z is found along the edge list by PointAlongLine.
                            if (z <= dFrom_cm)
                                v = vPalette[0];
                            else if (z >= dTo_cm)
                                v = vPalette[vPalette.Count - 1];
                            else
                                v = Alvetro.Common.MGeometry.Geometry.PointAlongLine(vPalette, edge, (double)z);
                        }
                        else
                        {
                            // Without fade the range is cut into equal bands: with 5 colours over
                            // 500..1500 cm, z = 1100 gives 5 × 600 / 1000 = 3, and z = 1500 gives
                            // 5, clamped to 4.
                            int nColorIndex = (int)(vPalette.Count * (z - dFrom_cm) / (dTo_cm - dFrom_cm));
                            // bound index to [0, n-1]
                            if (nColorIndex < 0) nColorIndex = 0;
                            if (nColorIndex >= vPalette.Count) nColorIndex = vPalette.Count - 1;
                            v = vPalette[nColorIndex];
                        }
                        // Converts the encoded normal to degrees, so 2048 gives 180 × 2048 / 4095
                        // ≈ 90.02, and lights the chosen colour with it; the alpha byte is then
                        // forced opaque.
                        EVector3D terrainColor = settings.lightSettings.applyLight(v, (180.0 * nNormal) / (double)0xFFF);
                        dest[n] = terrainColor.GetColor() | nBlackAlpha32;
                    }
                    n++;
                }
            }

            image.UnlockBits(bmpData);
            bmpData = null;

            return image;
        }



        /// <summary>
        /// Renders the terrain colour, lit by each cell's normal, into an 8-bit indexed image.
        /// Returns null when the normal map has no range or the bitmap cannot be made.
        /// </summary>
        static public unsafe Bitmap createGrayBitmap(int nW_px, int nH_px, IntMap normalMap, Settings settings)
        {
            Bitmap image = null;
            int nMinNormal = 0, nMaxNormal = 0;
            if (!normalMap.getRange(ref nMinNormal, ref nMaxNormal))
                return null;

            int nColors;
            int[] edge;
            try
            {
                const double DIV = 180.0 / 0xFFF;
                EVector3D v = new EVector3D(settings.terraincolor);
                image = new Bitmap(nW_px, nH_px, PixelFormat.Format8bppIndexed);
                ColorPalette cp = image.Palette;
                // The last palette entry is kept for the background, so a 256-entry palette leaves
                // 255 shades. Their edges are spaced over the normal range in integer steps:
                // normals 0..4095 give edges 0, 16, 32 and so on up to 4095.
                nColors = image.Palette.Entries.Length - 1;
                edge = new int[nColors];
                for (int i = 0; i < nColors; i++)
                {
                    int nNormal = i * (nMaxNormal - nMinNormal) / (nColors - 1) + nMinNormal;
                    double d = DIV * nNormal;
                    EVector3D vv = settings.lightSettings.applyLight(v, d);
                    byte r = (byte)(vv.x);
                    byte g = (byte)(vv.y);
                    byte b = (byte)(vv.z);
                    cp.Entries[i] = Color.FromArgb(r, g, b);
                    edge[i] = nNormal;
                }
                // Only the RGB bits are used, so this entry has zero alpha and no-data pixels
                // become transparent.
                cp.Entries[nColors] = Color.FromArgb(settings.backgroundcolor & 0xFFFFFF);
                // Bitmap.Palette hands out a copy, so the edited palette only takes effect once
                // assigned back.
                image.Palette = cp;
            }
            catch (Exception e)
            {
				EMessageBox.Show("Couldn't create image of size " + nW_px.ToString() + "x" + nH_px.ToString() + " pixels, " + e.Message,
                    "Couldn't Create Image", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return null;
            }

            Rectangle rect = new Rectangle(0, 0, nW_px, nH_px);
            BitmapData bmpData = image.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

            int n = 0;
            // Starts at the first pixel of the top map row and moves down one map row per bitmap
            // row, flipping the bottom-up map into the top-down bitmap; getPixel is indexed
            // linearly here.
            int offset = nW_px * (nH_px - 1);

            byte* dest = (byte*)bmpData.Scan0;
            for (int y = 0; y < nH_px; y++)
            {
                for (int x = 0; x < nW_px; x++)
                {
                    int nNormal = normalMap.getPixel(offset + x);
                    if (nNormal == int.MinValue)
                        dest[n] = (byte)nColors;
                    else
                    {
                        // A miss returns the complement of the next larger edge, so each normal
                        // maps to the first edge not below it: with edges 0, 16, 32 a normal of 20
                        // maps to index 2.
                        int i = Array.BinarySearch(edge, nNormal);
                        if (i < 0)
                            i = ~i;
                        dest[n] = (byte)i;
                    }
                    n++;
                }
                // Skips the row padding: 8-bit rows are padded to a multiple of four bytes, so a
                // 10-pixel row has stride 12 and 2 bytes are skipped.
                n += bmpData.Stride - nW_px;
                offset -= nW_px;
            }

            image.UnlockBits(bmpData);
            bmpData = null;

            return image;
        }

        /// <summary>
        /// Writes an .hgr georeference sidecar beside the image with the rectangle's lower-left
        /// corner in metres, per-pixel size, pixel counts and rotation. Returns silently when the
        /// file cannot be opened.
        /// </summary>
        private void writeMicrostationHgrFile(string sImagePath, int nW_px, int nH_px)
        {
            StreamWriter w = EFile.writeFile(System.IO.Path.ChangeExtension(sImagePath, ".hgr"));
            if (w == null)
                return;

            double dX = m_Rectangle.LowerLeft.x * 0.01;
            double dY = m_Rectangle.LowerLeft.y * 0.01;
            // Pixel size is the rectangle size over the pixel count, which can differ from the
            // cell size because buildHeightMap rounds the count up: 1010 cm over 11 pixels gives
            // about 0.918 m.
            double dPixelSize_x = m_Rectangle.w_cm * 0.01 / nW_px;
            double dPixelSize_y = m_Rectangle.h_cm * 0.01 / nH_px;
            double dW = (double)nW_px;
            double dH = (double)nH_px;
            double dRotation = m_Rectangle.angle_deg;
            double dAffinity = 0.0;
            double dScanningResolutionX = 100.0;
            double dScanningResolutionY = 100.0;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("[ID]");
            sb.AppendLine("File = HMRGeoReferenceFile");
            sb.AppendLine("Version = 2.2");
            sb.AppendLine("");
            sb.AppendLine("[GeoRefSetting]");
            sb.AppendLine("Origin_Lower_Left_X = " + us.GetXYValueText(dX, 2, false, true));
            sb.AppendLine("Origin_Lower_Left_Y = " + us.GetXYValueText(dY, 2, false, true));
            sb.AppendLine("Pixel_Size_X = " + us.GetXYValueText(dPixelSize_x, 2, false, true));
            sb.AppendLine("Pixel_Size_Y = " + us.GetXYValueText(dPixelSize_y, 2, false, true));
            sb.AppendLine("Image_Width = " + dW.ToString("F0", CultureInfo.InvariantCulture));
            sb.AppendLine("Image_Height = " + dH.ToString("F0", CultureInfo.InvariantCulture));
            sb.AppendLine("Rotation = " + dRotation.ToString("F2", CultureInfo.InvariantCulture));
            sb.AppendLine("Affinity = " + dAffinity.ToString("F0", CultureInfo.InvariantCulture));
            sb.AppendLine("");
            sb.AppendLine("[ImageInfo]");
            sb.AppendLine("Image_Description = Created: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "  Zscale:1");
            sb.AppendLine("Scanning_Res_X = " + dScanningResolutionX.ToString("F0", CultureInfo.InvariantCulture));
            sb.AppendLine("Scanning_Res_Y = " + dScanningResolutionY.ToString("F0", CultureInfo.InvariantCulture));

            w.WriteLine(sb.ToString());

            w.Close();
        }

        /// <summary>
        /// Unit scheme for every value written to logs and exports; the global scheme is used when
        /// the settings carry none.
        /// </summary>
        public UnitScheme us
        {
            get
            {
                return m_Settings.us ?? GlobalUnitScheme.instance;
            }
        }

        /// <summary>
        /// Samples the survey on a regular longitude/latitude lattice that covers the boundary, or
        /// the rectangle's polygon, grown by five cells, and draws a shaded-relief image from the
        /// samples. The lattice has (nx + 1) × (ny + 1) nodes, where nx and ny are the box size in
        /// cells; nodes whose averaged depth is int.MinValue are skipped.
        /// </summary>
        void ExportGoogleEarth()
        {
            EPolygon2D usedBoundaries = m_Boundary;
            if (usedBoundaries == null)
            {
                usedBoundaries = m_Rectangle.GetPolygon();
            }

            SimpleGeodesy geodesy = dm.GetGeodesy();

            EBoundingBox latlonBoundingbox = new EBoundingBox();
            EBoundingBox enBoundingbox = new EBoundingBox();
            {
                foreach (EVector2D point in usedBoundaries.getPoints())
                {
                    enBoundingbox.Add(point);
                }

                double cellXKm = 5;

                enBoundingbox.Inflate(cellXKm*m_nCellsize_cm);

                foreach (EVector2D point in enBoundingbox.Get2DCorners())
                {
                    EVector2D latlon = geodesy.EN2LonLat_deg(point * 0.01);
                    latlonBoundingbox.Add(latlon);
                }
            }

            int nx = (int)Math.Round(enBoundingbox.dx / m_nCellsize_cm);
            int ny = (int)Math.Round(enBoundingbox.dy / m_nCellsize_cm);


            ShadedRelief shadedRelief = new ShadedRelief();

            for (int j = 0; j <= ny; j++)
            {
                for (int i = 0; i <= nx; i++)
                {
                    double lon = i * latlonBoundingbox.dx / nx + latlonBoundingbox.xmin;
                    double lat = j * latlonBoundingbox.dy / ny + latlonBoundingbox.ymin;
                    EVector2D enPoint = geodesy.LonLat2EN_m(new EVector2D(lon, lat));
                    double z = m_Survey.GetDTMZ(enPoint.x * 100, enPoint.y * 100, m_nCellsize_cm, false, "Average");
                    if (z == int.MinValue)
                    {
                        continue;
                    }

                    shadedRelief.addPoint(new EVector3D(i, j, z));
                }
            }

            var image = shadedRelief.getImage_depth(null, null);

            if (image != null)
            {
                image.Save(@"C:\temp\GoogleEarthExportTest\image\image.png", ImageFormat.Png);
            }
        }

        /// <summary>
        /// Builds contour lines from a height map at cell size × dCellSizeFactor, so a 50 cm cell
        /// with factor 2.0 contours on 100 cm cells. The lines end up in m_NMContours and, unless
        /// bOnlyForDisplay is set, are also saved as .dxf and native contour file with a .txt log.
        /// Returns at once when the contour feature is not available.
        /// </summary>
        void ExportContours(ContourOptions co, ProgressScope parentScope)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportContour))
            {
                return;
            }

            double cellSizeFactor = co.dCellSizeFactor;

            ProgressScope myScope = parentScope.start("Contours", 5);

            int cellsize = (int)Math.Round(m_nCellsize_cm * cellSizeFactor);

            EBoundingBox boundingbox = new EBoundingBox();

            for (int i = 0; i < 4; ++i)
            {
                boundingbox.Add(m_Rectangle.m_Corners[i].x,
                                m_Rectangle.m_Corners[i].y,
                                0);
            }

            // cellsize alignment
            double cm = (Math.Round(boundingbox.Center.X / cellsize) * cellsize + cellsize * 0.5);
            // The grid centre is snapped to a cell centre and its edges then grow in whole cells
            // until they cover the rectangle's corners. With cellsize 100, centre x 1234 gives
            // round(12.34) × 100 + 50 = 1250, and a minimum x of 1000 moves x0 through 1150 and
            // 1050 to 950.
            double cn = (Math.Round(boundingbox.Center.Y / cellsize) * cellsize + cellsize * 0.5);
            double x0 = cm;
            double x1 = cm;
            double y0 = cn;
            double y1 = cn;

            while (x0 > boundingbox.xmin) x0 -= cellsize;
            while (x1 < boundingbox.xmax) x1 += cellsize;
            while (y0 > boundingbox.ymin) y0 -= cellsize;
            while (y1 < boundingbox.ymax) y1 += cellsize;

            double dWidth = x1 - x0;
            double dHeight = y1 - y0;

            double dCenterX = (x0 + x1) / 2.0;
            double dCenterY = (y0 + y1) / 2.0;

            ERect grid = new ERect(new EVector2D(dCenterX, dCenterY), dWidth, dHeight);

            // Heights are multiplied by 100 before contouring so that contour levels, scaled the
            // same way, can fall between whole centimetres; the line z values are divided back
            // afterwards.
            int resample = 100;

            IntMap map = buildHeightMap(grid, m_Settings.parameters.surveys, cellsize, m_Boundary, myScope);
            map.scale(resample);
            myScope.tick();
            ProgressScope ps2 = myScope.start("Expanding");
            {
                // fillSecondary returns a new map, which replaces the old one.
                map = map.fillSecondary(true, ps2.onSimpleProgress);
            }
            // The grid grows by one cell on each side after filling, and the Transform built next
            // uses the grown size, so it must come after these lines.
            grid.w_cm = grid.w_cm + cellsize * 2;
            grid.h_cm = grid.h_cm + cellsize * 2;
            myScope.tick();

            Transform tt = new Transform(grid, cellsize);

            ProgressScope ps = myScope.start("Building");

            long min;
            long max;
            long tstep;
            // Levels are in centimetres × resample, so from 2 m becomes 20000. Without an interval
            // the range is ±1e9, which still fits in an int.
            if (co.bRangeInterval)
            {
                min = (int)Math.Round(co.dContourFrom_m * 100 * resample);
                max = (int)Math.Round(co.dContourTo_m * 100 * resample);
                tstep = (int)Math.Round(co.dContourMinor_m * 100 * resample);
            }
            else
            {
                min = -10000000 * resample;
                max = 10000000 * resample;
                tstep = (int)Math.Round(co.dContourMinor_m * 100 * resample);
            }

            // Nudges map values that sit exactly on a contour step before the lines are traced.
            applyCheat(map, (int)tstep);

            var l = calculateContourLines(tt, map, min, max, tstep, cellsize, ps.onSimpleProgress);
            foreach (var line in l)
            {
                foreach (var v in line)
                {
                    v.z /= resample;
                }
            }
            

            myScope.tick();
            

            m_NMContours = new NMContours();
            m_NMContours.setIsoLines(l, us);

            m_NMContours.majors_m = co.dContourMajor_m;
            m_NMContours.sortChildren();

            myScope.tick();

            // Smoothing runs only for a nonzero factor, and before small lines are removed.
            if (co.nSmooth != 0)
            {
                m_NMContours.smooth(7, co.nSmooth, null);
            }
            m_NMContours.removeSmall(co.dRemoveSmall_m);

            // Flip Z mirrors all contour heights by scaling z with -1.
            if (co.bFlipZ)
            {
                PolylineCollectionParameters group = m_NMContours.getPolylines(null);
                if (group != null)
                {
                    group.doScaleXYZ(1, 1, -1);
                }
            }

            if (bOnlyForDisplay)
            {
                m_NMContours.updatePolylines();
            }
            else
            {
                string sDxfPath = getFileName(m_Settings.sContoursName, ".dxf");
                string sLogPath = getFileName(m_Settings.sContoursName, ".txt");
                string sNmcPath = getFileName(m_Settings.sContoursName, ContoursManager.fileExtension);

                // Both the .dxf and the native contour file are saved before the log; if the log
                // cannot be opened the method returns before its last progress tick.
                m_NMContours.getPolylines(null).saveAsDxf(sDxfPath, true);
                
                m_NMContours.saveAsNmc(sNmcPath, true);

                StreamWriter log = EFile.writeFile(sLogPath);
                if (log == null)
                    return;
                log.WriteLine("CellSizeFactor = " + co.dCellSizeFactor.ToString());
                log.WriteLine("Minors         = " + us.GetXYValueText(co.dContourMinor_m, 2, true, false));
                log.WriteLine("Majors         = " + us.GetXYValueText(co.dContourMajor_m, 2, true, false));
                log.WriteLine("Interval       = " + (co.bRangeInterval ? "YES" : "NO"));
                log.WriteLine("From           = " + us.GetXYValueText(co.dContourFrom_m, 2, true, false));
                log.WriteLine("To             = " + us.GetXYValueText(co.dContourTo_m, 2, true, false));
                log.WriteLine("RemoveSmall    = " + us.GetXYValueText(co.dRemoveSmall_m, 2, true, false));
                log.WriteLine("Smoothfactor   = " + co.nSmooth.ToString());
                log.WriteLine("Flip Z         = " + (co.bFlipZ ? "YES" : "NO"));
                log.Close();
            }
            myScope.tick();
        }

        /// <summary>
        /// Runs the contour builder over the height map from z0 to z1 every zstep, all in resampled
        /// units, and copies each resulting polyline into a plain point list.
        /// </summary>
        private List<List<EVector3D>> calculateContourLines(Transform ttt, IntMap quadmap, long z0, long z1, long zstep, int cellSize, geometryProgress qqq)
        {
            ContourBuilder cb = new ContourBuilder();
            cb.calculateContours(ttt,
                                 quadmap, 
                                 z0, z1, zstep, cellSize, qqq, true, false);

            List<ContourBuilder.Polyline> l = cb.isoBuilder.m_vPolylines;
            List<List<EVector3D>> ll = new List<List<EVector3D>>(l.Count);
            for (int i = 0; i < l.Count; i++)
            {
                ll.Add(l[i].getPolyline());
            }

            return ll;
        }

        /// <summary>
        /// Cell callback for iterateCells during the bathy min/max search. Ignores cells with no
        /// value, outside the chart rectangle, outside polyUsedSmall when partial, or outside
        /// polyUsedBig, and otherwise updates the running minimum and maximum with their positions
        /// in centimetres. Returns true in each case, so the iteration is never cut short.
        /// </summary>
        private bool q(int X, int Y, int Z, bool partial)
        {
            if (Z == int.MinValue)
                return true;

            if (!m_Rectangle.Contains((double)X, (double)Y)) return true;
            if (partial && !polyUsedSmall.pointInside((double)X, (double)Y)) return true;
            if (!polyUsedBig.pointInside((double)X, (double)Y)) return true;

            if (Z < m_nMinZ)
            {
                m_nMinZ = Z;
                m_minZVec = new EVector3D((double)X, (double)Y, (double)Z);
                if(b)
                    vList.Add(m_minZVec *0.01);
            }
            if (Z > m_nMaxZ)
            {
                m_nMaxZ = Z;
                m_maxZVec = new EVector3D((double)X, (double)Y, (double)Z);
            }

            return true;
        }

        private EVector3D m_minZVec = null, m_maxZVec = null;

        QuadSearcher vNonClose = null;
        double dNonCloseDist;
        EPolygon2D polyUsedSmall;
        EPolygon2D polyUsedBig;

        /// <summary>
        /// Like q, but also drops any cell that has a point from vNonClose within dNonCloseDist, so
        /// refilled extremes keep their distance from soundings already accepted. With vNonClose
        /// null nothing is recorded, and polyUsedBig is tested here only for partial cells.
        /// </summary>
        private bool q_NonClose(int X, int Y, int Z, bool partial)
        {
            if (Z == int.MinValue)
                return true;

            if (!m_Rectangle.Contains((double)X, (double)Y)) return true;
            if (partial && (!polyUsedSmall.pointInside((double)X, (double)Y) || !polyUsedBig.pointInside((double)X, (double)Y))) return true;

            EVector3D v = new EVector3D((double)X, (double)Y, (double)Z);
            if (vNonClose == null)
                return true;
            EPolygon2D poly = vNonClose.GetPolygon(v, dNonCloseDist);
            if (vNonClose.GetPoints(poly).Count > 0)
                return true;

            if (Z < m_nMinZ)
            {
                m_nMinZ = Z;
                m_minZVec = v;
            }
            if (Z > m_nMaxZ)
            {
                m_nMaxZ = Z;
                m_maxZVec = v;
            }

            return true;
        }

        /// <summary>
        /// Picks one sounding per cell of a rotated grid over the chart: the cell minimum and/or
        /// maximum from raw points or database cells, the DTM depth at the cell centre, or the
        /// nearest raw point within a radius. Optionally removes soundings beaten by a neighbour
        /// within the remove radius and refills those cells with extremes that keep that distance.
        /// Output goes to a .bpl file with a log, or to m_NMBathyPlot_m for display.
        /// </summary>
        void ExportBathyPlot(BathyPlotOptions bpo, ProgressScope parentScope)
        {
            ProgressScope myScope = parentScope.start("Bathy Plot", 2);
            if (m_Settings == null || bpo == null)
                return;

            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportBathyplot))
                return;

            List<EVector3D> vFinal = new List<EVector3D>();

            CultureInfo ic = CultureInfo.InvariantCulture;

            string sBpName = getFileName(m_Settings.sBathyPlotName, ".bpl");

            GeometryMapDisplayer xmd = null;
            DBSurvey dbsur = null;

            // Only a database survey yields a geometry displayer; for any other survey xmd stays
            // null, so the method always ends at the check below, with a message first when min or
            // max is asked.
            if (m_Survey is DBSurvey)
            {
                dbsur = (DBSurvey)m_Survey;
                if (dbsur.tree == null)
                    return;

                foreach (GeometryMapDisplayer x in GeometryMapDisplayer.getDisplayers(dbsur.tree.db).Where(x => x != null).ToList())
                {
                    // The displayer is matched by its display name against sGeometryMode; if
                    // several match, the last wins, and no match means no bathy plot.
                    if (x.ToString() == bpo.sGeometryMode)
                        xmd = x;
                }
            }
            else
            {
                if (bpo.bFindMin || bpo.bFindMax)
                {
                    EMessageBox.Show("The options chosen for Bathy Plot can only be used on DB Surveys, please update the survey", "Wrong survey type");
                    return;
                }
            }

            if (xmd == null)
                return;

            // The grid is a square whose side is the rectangle's diagonal, turned by the bathy
            // direction, so it covers the chart at any angle; points outside the boundary are
            // skipped below.
            Grid g = new Grid(m_Rectangle.center_cm, m_Rectangle.w_cm, m_Rectangle.h_cm, bpo.dBathyDirection_deg, bpo.dX_m, bpo.dY_m);

            List<EVector2D> vGrid = g.GetGrid(true);

            List<EVector3D> vSound = null;
            if (bpo.bGridTheData)
                vSound = new List<EVector3D>();

            BaseSurvey.MemoryPointList l = new BaseSurvey.MemoryPointList();
            if (bpo.bUseRawPoints)
                dbsur.GetRawPoints(g.GetPolygon(), l, null);

            // Sets the field itself, so the rectangle's polygon stays as boundary for the rest of
            // this command.
            if (m_Boundary == null)
                m_Boundary = m_Rectangle.GetPolygon();

            QuadSearcher qs = null;
            if (bpo.bUseRawPoints)
            {
                try
                {
                    qs = new QuadSearcher(l.v);
                }
                catch (Exception e)
                {
                    if (e is OutOfMemoryException)
                    {
                        EMessageBox.Show("Too many bathy points, please lower the amount of points or splitup the area and try again", "Bathy Plot Export - Out of memory");
                    }
                    else
                    {
                        EMessageBox.Show("An error have occurred: " + e.ToString());
                    }
                    return;
                }
            }

            EVector3D vEmpty = new EVector3D();

            ProgressScope ps1 = myScope.start("Building grid", vGrid.Count);

            polyUsedBig = m_Boundary;

            List<EPolygon2D> vNearEmpty = new List<EPolygon2D>();
            List<EVector3D> vDtmPoints = new List<EVector3D>();

            for (int i = 0; i < vGrid.Count; i++)
            {
                EVector2D v = vGrid[i];

                if (!m_Boundary.pointInside(v))
                {
                    //progress
                    ps1.tick();
                    continue;
                }


                if (bpo.bFindMin || bpo.bFindMax)
                {
                    double dX_2 = bpo.dX_m * 100.0 / 2;
                    double dY_2 = bpo.dY_m * 100.0 / 2;

                    // The search cell is an axis-aligned dX × dY box in centimetres, centred on
                    // the rotated grid point.
                    EPolygon2D pg = new EPolygon2D(new List<EVector2D>()
                    {
                        new EVector2D(v.x - dX_2, v.y + dY_2),
                        new EVector2D(v.x + dX_2, v.y + dY_2),
                        new EVector2D(v.x + dX_2, v.y - dY_2),
                        new EVector2D(v.x - dX_2, v.y - dY_2),
                    });
                    // Extremes are reset per cell because q and the raw-point search only ever
                    // lower the minimum and raise the maximum.
                    m_nMinZ = int.MaxValue;
                    m_minZVec = new EVector3D();
                    m_nMaxZ = int.MinValue;
                    m_maxZVec = new EVector3D();

                    if (bpo.bUseRawPoints)
                    {
                        qs.FindMinMax(pg, out m_minZVec, out m_maxZVec);
                    }
                    else
                    {
                        polyUsedSmall = pg;
                        NaviModelBaseDB db = dbsur.tree.db;
                        db.iterateCells(pg, xmd.getMapFileID(db), q);
                    }

                    // A zero vector, the reset value, means nothing was found. Each value added
                    // here also adds its cell to vNearEmpty and, when gridding, the grid point to
                    // vSound, so in this mode index i in all three lists refers to the same
                    // sounding.
                    if (bpo.bFindMin && m_minZVec != null && !m_minZVec.equalTo(vEmpty))
                    {
                        vNearEmpty.Add(pg);
                        vFinal.Add(m_minZVec);
                        if (vSound != null)
                            vSound.Add(new EVector3D(v.x, v.y, m_minZVec.z));
                    }
                    if (bpo.bFindMax && m_maxZVec != null && !m_maxZVec.equalTo(vEmpty))
                    {
                        vNearEmpty.Add(pg);
                        vFinal.Add(m_maxZVec);
                        if (vSound != null)
                            vSound.Add(new EVector3D(v.x, v.y, m_maxZVec.z));
                    }
                }
                else if (!bpo.bUseRawPoints)
                {
                    // DTM mode only collects centre points here; their depths are filled in one
                    // batch call after the loop.
                    vDtmPoints.Add(new EVector3D(v.x, v.y, 0));
                }
                else
                {
                    EVector3D raw = null;

                    raw = qs.FindNearest(new EVector3D(v.x, v.y, 0), bpo.dRawpointRadius, QuadSearcher.SearchOptions.Closest);

                    if (raw != null)
                    {
                        // The result of FindNearest is checked again against the radius by plan
                        // distance before it is accepted.
                        if (new EVector2D(raw.x, raw.y).Distance(new EVector2D(v.x, v.y)) <= bpo.dRawpointRadius)
                        {
                            vFinal.Add(raw);
                            if (vSound != null)
                                vSound.Add(new EVector3D(v.x, v.y, raw.z));
                        }
                    }
                }

                //progress
                ps1.tick();
            }

            if (vDtmPoints.Count > 0)
            {
                // GetDTMZ fills each point's z in place; points left at int.MinValue have no
                // surface and are dropped. When gridding, vSound gets the same point objects.
                m_Survey.GetDTMZ(vDtmPoints, 0, null, xmd.ToString());
                var valid = vDtmPoints.Where(k => k.z != int.MinValue).ToList();
                vFinal.AddRange(valid);
                if (vSound != null)
                    vSound.AddRange(valid);
            }

            {
                myScope.tick();
                ProgressScope ps2 = myScope.start("Finishing", vFinal.Count);
                List<EVector3D> vFinalInCm = new List<EVector3D>();

                QuadSearcher qs2 = null;
                if (bpo.bRemovePoints)
                {
                    // Removal needs a spatial index over all candidates before any of them is
                    // judged.
                    qs2 = new QuadSearcher(vFinal);
                }

                List<EPolygon2D> vDeletedPolys = new List<EPolygon2D>();

                for (int i = 0; i < vFinal.Count; i++)
                {
                    bool bAccept = true;

                    // A sounding is rejected when another one within the remove radius is more
                    // extreme in the sought direction, or equally extreme and earlier in vFinal,
                    // so of tied soundings only the first survives. Example with find min and a 5
                    // m radius: for 800 cm and 750 cm within 5 m of each other, the 800 cm one is
                    // rejected.
                    if (qs2 != null)
                    {
                        EPolygon2D pg = qs2.GetPolygon(vFinal[i], bpo.dRemoveRadius_m * 100);
                        List<EVector3D> pgList = qs2.GetPoints(pg);
                        int nMin = int.MaxValue, nMax = int.MinValue;
                        foreach (EVector3D v in pgList)
                        {
                            nMin = Math.Min(nMin, (int)v.z);
                            nMax = Math.Max(nMax, (int)v.z);
                            if (!ReferenceEquals(v, vFinal[i]))
                            {
                                if (bpo.bFindMax && v.z > vFinal[i].z)
                                {
                                    bAccept = false;
                                    break;
                                }
                                if (bpo.bFindMin && v.z < vFinal[i].z)
                                {
                                    bAccept = false;
                                    break;
                                }
                                if (bpo.bFindMax && v.z == vFinal[i].z && vFinal.IndexOf(v) < i)
                                {
                                    bAccept = false;
                                    break;
                                }
                                if (bpo.bFindMin && v.z == vFinal[i].z && vFinal.IndexOf(v) < i)
                                {
                                    bAccept = false;
                                    break;
                                }
                            }
                        }
                    }

                    double x, y, z;
                    // With gridding, the written position is the grid point and the depth the
                    // found one; otherwise the sounding's own position is written. All three
                    // values are converted to metres here.
                    if (vSound != null)
                    {
                        x = vSound[i].x * 0.01;
                        y = vSound[i].y * 0.01;
                    }
                    else
                    {
                        x = vFinal[i].x * 0.01;
                        y = vFinal[i].y * 0.01;
                    }
                    z = vFinal[i].z * 0.01;
                    if (bAccept)
                        vFinalInCm.Add(new EVector3D(x, y, z));
                    else
                        vDeletedPolys.Add(vNearEmpty[i]);
                    ps2.tick();
                }
                myScope.tick();
                List<EVector3D> vFinalInCmMaxsAndMins = new List<EVector3D>();
                for (int i = 0; i < vFinalInCm.Count; i++)
                {
                    vFinalInCmMaxsAndMins.Add(vFinalInCm[i] * 100);
                }
                // Index of the accepted soundings, back in centimetres, used to keep refills away
                // from them.
                QuadSearcher qs3 = new QuadSearcher(vFinalInCmMaxsAndMins);

                polyUsedBig = m_Boundary;

                // For each cell whose sounding was rejected, searches again for an extreme lying
                // farther than the remove radius from every accepted sounding. Each new one is
                // added to the index, so later refills keep their distance from it too, and is
                // appended to the output in metres.
                foreach (EPolygon2D poly in vDeletedPolys)
                {
                    m_nMinZ = int.MaxValue;
                    m_minZVec = new EVector3D();
                    m_nMaxZ = int.MinValue;
                    m_maxZVec = new EVector3D();

                    if (bpo.bUseRawPoints)
                    {
                        qs.FindMinMax(poly, qs3, bpo.dRemoveRadius_m * 100, out m_minZVec, out m_maxZVec);
                    }
                    else
                    {
                        vNonClose = qs3;
                        dNonCloseDist = bpo.dRemoveRadius_m * 100;
                        polyUsedSmall = poly;
                        NaviModelBaseDB db = dbsur.tree.db;
                        db.iterateCells(poly, xmd.getMapFileID(db), q_NonClose);
                    }

                    if (bpo.bFindMin && m_minZVec != null && !m_minZVec.equalTo(vEmpty))
                    {
                        vFinalInCm.Add(m_minZVec * 0.01);
                        qs3.AddPoint(m_minZVec);
                        if (vSound != null)
                        {
                            EVector2D vCenter = poly.GetMidPoint();
                            vSound.Add(new EVector3D(vCenter.x, vCenter.y, m_minZVec.z));
                        }
                    }
                    if (bpo.bFindMax && m_maxZVec != null && !m_maxZVec.equalTo(vEmpty))
                    {
                        vFinalInCm.Add(m_maxZVec * 0.01);
                        qs3.AddPoint(m_maxZVec);
                        if (vSound != null)
                        {
                            EVector2D vCenter = poly.GetMidPoint();
                            vSound.Add(new EVector3D(vCenter.x, vCenter.y, m_maxZVec.z));
                        }
                    }
                }

                if (!bOnlyForDisplay)
                {
                    StreamWriter sw2 = EFile.writeFile(sBpName);
                    if (sw2 == null)
                        return;
                    sw2.WriteLine("File version : 1");
                    sw2.WriteLine("Data type    : Survey data");
                    sw2.WriteLine("Data format  : XYZ");
                    sw2.WriteLine("Block        : 1");
                    sw2.WriteLine("Year         : " + DateTime.Now.Year.ToString());
                    sw2.WriteLine("Name         : " + sBpName);
                    foreach (EVector3D v in vFinalInCm)
                    {
                        // All-zero points are not written; values go out through the unit scheme
                        // with four decimals in invariant culture.
                        if (v.x != 0 || v.y != 0 || v.z != 0)
                        {
                            string s = us.GetXYValue(v.x).ToString("F4", ic) + " " + us.GetXYValue(v.y).ToString("F4", ic) + " " + us.GetZValue(v.z).ToString("F4", ic);
                            sw2.WriteLine(s);
                        }
                    }
                    sw2.Close();

                    StreamWriter sw3 = EFile.writeFile(sBpName + ".txt");
                    if (sw3 == null)
                        return;
                    sw3.WriteLine("Rectangle Bathy Plot");
                    sw3.WriteLine("Direction           = " + bpo.dBathyDirection_deg.ToString() + " deg");
                    sw3.WriteLine("dX                  = " + string.Format("{0} {1}", us.GetXYValue(bpo.dX_m), us.GetXYUnitShortName()));
                    sw3.WriteLine("dY                  = " + string.Format("{0} {1}", us.GetXYValue(bpo.dY_m), us.GetXYUnitShortName()));
                    sw3.WriteLine("Find min            = " + (bpo.bFindMin ? "YES" : "NO"));
                    sw3.WriteLine("Find max            = " + (bpo.bFindMax ? "YES" : "NO"));
                    sw3.WriteLine("Use Raw Point       = " + (bpo.bUseRawPoints ? "YES" : "NO"));
                    sw3.WriteLine("Gridded data        = " + (bpo.bGridTheData ? "YES" : "NO"));
                    if (bpo.bRemovePoints)
                        sw3.WriteLine("Remove point radius = " + us.GetXYValue(bpo.dRemoveRadius_m).ToString(ic));
                    if (bpo.bUseRawPoints)
                        sw3.WriteLine("Raw Point radius    = " + us.GetXYValue(bpo.dRawpointRadius).ToString(ic));
                    sw3.Close();
                }
                else
                {
                    m_NMBathyPlot_m = vFinalInCm;
                }
            }
        }
        

        /// <summary>
        /// Moves each map value that is an exact multiple of step by one, up when x × y is even and
        /// down when odd, so with a step greater than one it no longer sits on a multiple of step.
        /// With step 10000, 20000 at (2, 5) becomes 20001 and at (3, 5) becomes 19999. A zero step
        /// leaves the map untouched.
        /// </summary>
        void applyCheat(IntMap map, int step)
        {
            if (step == 0)
                return;

            for (int y = 0; y < map.h; y++)
            {
                for (int x = 0; x < map.w; x++)
                {
                    int v = map.getPixel(x, y);
                    if (v % step == 0)
                    {
                        int xy = x * y;
                        v += (xy & 1) == 0 ? 1 : -1;
                        map.setPixel(x, y, v);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an output path in sFolder, or the temp folder when sFolder is null, from the
        /// chart name stripped of characters invalid in file names plus the postfix, then ensures
        /// the extension. Chart "A/B" with postfix "_DTM" and ".xyz" gives "AB_DTM.xyz".
        /// </summary>
        string getFileName(string postFix, string extension)
        {
            string f = m_Settings.sFolder;
            if (f == null)
                f = Path.GetTempPath();

            Regex r = new Regex("[\\\\/:*?\"<>|]"); //Unvalid filename characters
            string tmp = r.Replace(chartName, ""); // Remove unvalid filename characters for chartnames

            return EUtil.ensureExtension(Path.Combine(f, tmp + postFix), extension);
        }

        void calculateContoursProgress(double q)
        {
        }

        /// <summary>
        /// Grid of bathy plot cell points, laid out on an unrotated square and then turned about
        /// its centre.
        /// </summary>
        class Grid
        {
            ERect m_rec;
            double m_dRotate;
            EVector2D m_delta;

            public Grid(EVector2D centrum, double dWidth, double dHeight, double rotation_deg, double deltaX_m, double deltaY_m)
            {
                // The square's side is the diagonal so the turned grid still covers the rectangle:
                // 300 × 400 gives 500.
                double d = Math.Sqrt(dWidth * dWidth + dHeight * dHeight);
                m_rec = new ERect(centrum, d, d);

                m_dRotate = rotation_deg;
                m_delta = new EVector2D(deltaX_m * 100.0, deltaY_m * 100.0);
            }

            public EPolygon2D GetPolygon()
            {
                return new EPolygon2D(new List<EVector2D>() {
                    m_rec.UpperLeft,
                    m_rec.UpperRight,
                    m_rec.LowerRight,
                    m_rec.LowerLeft
                });
            }

            /// <summary>
            /// Steps through the square from its minimum corner by the cell deltas, optionally
            /// offset by half a cell to get cell centres, keeps points inside the square, then
            /// turns each about the centre. On out-of-memory it shows a message and returns an
            /// empty list.
            /// </summary>
            public List<EVector2D> GetGrid(bool bMidPoints)
            {
                try
                {
                    EPolygon2D polygon = GetPolygon();

                    List<EVector2D> points = new List<EVector2D>();
                    List<EVector2D> rotatedPoints = new List<EVector2D>();

                    double xmin = Math.Min(m_rec.UpperLeft.x, m_rec.UpperRight.x);
                    double xmax = Math.Max(m_rec.UpperLeft.x, m_rec.UpperRight.x);
                    double x = xmin;
                    double ymin = Math.Min(m_rec.UpperLeft.y, m_rec.LowerLeft.y);
                    double ymax = Math.Max(m_rec.UpperLeft.y, m_rec.LowerLeft.y);
                    double y = ymin;
                    while (y <= ymax)
                    {
                        while (x <= xmax)
                        {
                            EVector2D v = new EVector2D(x, y);
                            if (bMidPoints)
                            {
                                v.x += m_delta.x * 0.5;
                                v.y += m_delta.y * 0.5;
                            }
                            if (polygon.Contains(v.x, v.y))
                                points.Add(v);
                            x += m_delta.x;
                        }
                        y += m_delta.y;
                        x = xmin;
                    }

                    for (int i = 0; i < points.Count; i++)
                    {
                        EVector2D p = points[i] - m_rec.center_cm;
                        p.rotateDEG(m_dRotate);
                        p = p + m_rec.center_cm;
                        rotatedPoints.Add(p);
                    }

                    return rotatedPoints;
                }
                catch (OutOfMemoryException)
                {
                    EMessageBox.ShowError("Couldn't greate grid!", "Out of Memory!");
                    return new List<EVector2D>();
                }
            }
        }

        class gridline
        {
            public double e, n;
            public string s;

            public gridline(double e, double n, string s)
            {
                this.e = e;
                this.n = n;
                this.s = s;
            }
        }

        /// <summary>
        /// Orders grid lines by northing, then easting, both ascending; equal positions compare
        /// equal.
        /// </summary>
        class gdalsorter : IComparer<gridline>
        {
            public int Compare(gridline a, gridline b)
            {
                int d = a.n.CompareTo(b.n);
                if (d != 0)
                    return d;
                d = a.e.CompareTo(b.e);
                if (d != 0)
                    return d;

                return 0;
            }
        }

        /// <summary>
        /// State shared by the OBJ pipeline steps: centre points and then vertices in metres,
        /// colours keyed by depth, faces, depth extremes and the colour step.
        /// </summary>
        private class DTMtoOBJRequiredInfo
        {
            public E3DModelExport geometry = new E3DModelExport();
            public List<double[]> centerPoints = new List<double[]>(); //the value is in meters (it will be changed when output scale is applied)
            public List<double[]> vertices = new List<double[]>();
            public Dictionary<double, double[]> colors = new Dictionary<double, double[]>();
            public List<int[]> faces = new List<int[]>();
            public double maxZ = double.MinValue;
            public double minZ = double.MaxValue;
            public double step = 0;
            public double cellSize_m = 0;
            public string nameOfTheFile;
            public DTMtoOBJRequiredInfo(double cellSize_cm)
            {
                cellSize_m = cellSize_cm * 0.01;
            } 
        }

        /// <summary>
        /// Builds the OBJ mesh from the height map in a fixed order: cell centres in an unrotated
        /// frame, colours by depth, centres sorted by y, five vertices and four triangles per cell,
        /// rotation to the chart angle, an optional axis swap, output scale, then export. The sort
        /// must precede the square builder, which groups rows by equal y. Out-of-memory is reported
        /// through GlobalSingleton.MF_BeginInvoke; other exceptions pass to the caller.
        /// </summary>
        void ExportObj(IntMap map, ProgressScope progress)
        {
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.ExportWavefrontOBJ))
            {
                return;
            }

            DTMtoOBJRequiredInfo reqInfo = new DTMtoOBJRequiredInfo(m_nCellsize_cm);

            try
            {
                ExtractCenterPoints(map, progress, reqInfo);
                ExtractColoring(reqInfo);
                reqInfo.centerPoints.Sort(new Comparison<double[]>(delegate (double[] a, double[] b) { return a[1].CompareTo(b[1]); }));
                ProgressScope pscope2 = progress.start("Obj", reqInfo.centerPoints.Count);
                CreateSquareForEveryCenterPoint(reqInfo, pscope2);
                Rotate_All_Vertices_AccordingTo_ChartAngle(reqInfo);
                if (m_Settings.objOptions.exportOrder.Contains("NaviModel"))
                {
                    ChangeVerticesToOBJCoordinateSystem(reqInfo);
                }
                FillGeometry(reqInfo);

                // An empty colour table leaves a single empty colour list, and then the mesh is
                // exported without colours.
                if (reqInfo.geometry.allColors.Count == 1 && reqInfo.geometry.allColors[0].Count == 0)
                {
                    CaltaTec.E3DModelExport.ExportOBJ(reqInfo.geometry.allNames, reqInfo.geometry.allVertices, reqInfo.geometry.allFaces, reqInfo.nameOfTheFile);
                }
                else
                {
                    CaltaTec.E3DModelExport.ExportOBJ(reqInfo.geometry.allNames, reqInfo.geometry.allVertices, reqInfo.geometry.allFaces, reqInfo.nameOfTheFile, reqInfo.geometry.allColors);
                }
            }
            catch(OutOfMemoryException e)
            {
                GlobalSingleton.MF_BeginInvoke(delegate { EMessageBox.ShowError("System runned out of memory while was trying to export the obj. Please try again with higher cellSize value", e.Message); });   
            }
        }

        /// <summary>
        /// Turns the chart's lower-left corner back about the centre by the chart angle and adds
        /// half a cell, giving the first cell centre in an unrotated frame; vertices are turned by
        /// the angle later.
        /// </summary>
        EVector2D ChartCornerWithZeroRotationAngle(EVector2D uNew, EVector2D vNew)
        {
            EVector2D chartCornerVector = new EVector2D(m_Rectangle.LowerLeft.x, m_Rectangle.LowerLeft.y) - m_Rectangle.center_cm;
            chartCornerVector.rotateDEG(-m_Rectangle.angle_deg);
            return chartCornerVector + m_Rectangle.center_cm + (uNew * 0.5) + (vNew * 0.5);
        }

        /// <summary>
        /// Walks the map block by block; each block array holds blockSize × blockSize values row by
        /// row. Cells with a value become centre points in metres rounded to two decimals. With 50
        /// cm cells and an unrotated corner at (0, 0), column 2 and row 3 give (125, 175) cm, i.e.
        /// (1.25, 1.75) m.
        /// </summary>
        private void ExtractCenterPoints(IntMap map, ProgressScope progress, DTMtoOBJRequiredInfo info)
        {
            EVector2D uNew = new EVector2D((double)m_nCellsize_cm, 0.0);
            EVector2D vNew = new EVector2D(0.0, (double)m_nCellsize_cm);
            EVector2D chartLeftBottomCorner = ChartCornerWithZeroRotationAngle(uNew, vNew);
            info.nameOfTheFile = getFileName(m_Settings.sObjName, ".obj");


            {
                DBSurvey bSurvey = m_Survey as DBSurvey;
                if (bSurvey != null && bSurvey.tree != null && bSurvey.tree.db != null)
                {
                    rawPointExporter rawPointExporter = new rawPointExporter(bSurvey.tree.db, null);
                }
            }

            int blockCount = map.CountMaps();
            ProgressScope blockScope = progress.start("Grid", blockCount);
            map.iterateBlocks(delegate (int x0, int y0, int[] mm)
            {
                int imax = x0 + Alvetro.Common.MGeometry.IntMap.blockSize;
                int jmax = y0 + Alvetro.Common.MGeometry.IntMap.blockSize;
                int n = 0;
                ProgressScope scope = blockScope.start("", jmax - y0);
                for (int j = y0; j < jmax; j++)
                {
                    int y = j;
                    for (int i = x0; i < imax; i++)
                    {
                        int m = mm[n++];
                        if (m != int.MinValue)
                        {
                            if (m_Settings.bFlipGrid)
                                m *= -1;

                            EVector2D v = chartLeftBottomCorner + vNew * y + uNew * i;


                            double x = v.x * 0.01;
                            double yVec = v.y * 0.01;
                            double z = m * 0.01;

                            x = Math.Round(x, 2);
                            yVec = Math.Round(yVec, 2);
                            z = Math.Round(z, 2);

                            if (info.maxZ < z)
                            {
                                info.maxZ = z;
                            }
                            if (info.minZ > z)
                            {
                                info.minZ = z;
                            }

                            info.centerPoints.Add(new double[] {x, yVec, z});
                        }
                    }
                    scope.tick();
                }
                blockScope.tick();
                return true;
            });
        }

        /// <summary>
        /// Places one colour per palette entry at depths from minZ upward in equal steps: depths
        /// -10 to -2 m with five colours give a step of 2 and keys -10, -8, -6, -4 and -2. A step
        /// that rounds to 0, as for a flat surface, leaves the table empty; a failing entry shows
        /// an error and stops adding.
        /// </summary>
        private void ExtractColoring(DTMtoOBJRequiredInfo info)
        {
            int[] paletteColors = getPaletteColors();
            double paletteRange = Math.Abs(info.minZ - info.maxZ);
            double currentDepthValue = info.minZ;
            info.step = Math.Round(paletteRange / (paletteColors.Length-1), 2);

            if(info.step == 0) 
            {
                return;
            }
            for (int i = 0; i < paletteColors.Length; i++)
            {
                try
                {
                    Color color = Color.FromArgb(paletteColors[i]);
                    info.colors.Add(currentDepthValue, new double[] { Math.Round(color.R / 255.0, 2), Math.Round(color.G / 255.0, 2), Math.Round(color.B / 255.0, 2) });
                    currentDepthValue += info.step;
                }
                catch (Exception e)
                {
                    GlobalSingleton.MF_BeginInvoke(delegate { EMessageBox.ShowError("An error has occurred when trying to export the DTM model", e.Message); });
                    return;
                }
            }
        }

        /// <summary>
        /// Prefers the database survey's own palette and falls back to the settings palette.
        /// </summary>
        int[] getPaletteColors()
        {
            int[] paletteColors;
            DBSurvey dbSurvey = m_Survey as DBSurvey;
            if (dbSurvey != null)
            {
                paletteColors = dbSurvey.getPaletteColors();
                if (paletteColors == null)
                    paletteColors = m_Settings.palette;
            }
            else
            {
                paletteColors = m_Settings.palette;
            }
            return paletteColors;
        }

        /// <summary>
        /// Turns every vertex about the chart centre, in metres, by the chart angle, leaving the
        /// unrotated frame used when the squares were built.
        /// </summary>
        private void Rotate_All_Vertices_AccordingTo_ChartAngle(DTMtoOBJRequiredInfo info)
        {
            for (int i = 0; i < info.vertices.Count; i++)
            {
                EVector2D v2 = new EVector2D(info.vertices[i][0], info.vertices[i][1]);
                EVector2D c = m_Rectangle.center_cm * 0.01;
                v2 -= c; v2.rotateDEG(m_Rectangle.angle_deg); v2 += c;
                info.vertices[i][0] = v2.x;
                info.vertices[i][1] = v2.y;
            }
        }

        /// <summary>
        /// Swaps to the OBJ axes: (x, y, z) becomes (x, -z, -y), so (1, 2, -5) becomes (1, 5, -2).
        /// </summary>
        private void ChangeVerticesToOBJCoordinateSystem(DTMtoOBJRequiredInfo info)
        {
            for (int i = 0; i < info.vertices.Count; i++)
            {
                double temp = info.vertices[i][1];
                info.vertices[i][1] = -info.vertices[i][2];
                info.vertices[i][2] = -temp;
            }
        }

        /// <summary>
        /// Adds the mesh as one named object and multiplies every vertex coordinate in place by the
        /// output scale.
        /// </summary>
        private void FillGeometry(DTMtoOBJRequiredInfo info)
        {
            info.geometry.allVertices.Add(info.vertices);
            info.geometry.allFaces.Add(info.faces);
            info.geometry.allColors.Add(info.colors.Values.ToList());
            info.geometry.allNames.Add(m_Settings.sObjName);
            double scale = m_Settings.objOptions.getOutputScale();
            foreach(List<double[]> vertices in info.geometry.allVertices)
            {
                foreach(double[] point in vertices)
                {
                    point[0] *= scale;
                    point[1] *= scale;
                    point[2] *= scale;
                }
            }
        }

        /// <summary>
        /// Feeds rows of the y-sorted centres to CreateTriangles while keeping a sliding strip of
        /// rows, so corner heights can be averaged from the rows above and below. The first row is
        /// built when the second arrives, each later row when the one after it arrives, and the
        /// last row when the input ends. An empty list builds nothing.
        /// </summary>
        private void CreateSquareForEveryCenterPoint(DTMtoOBJRequiredInfo info, ProgressScope blockScope2)
        {
            if (info.centerPoints.Count == 0)
            {
                return;
            }
            List<double[]> strip = new List<double[]>();
            int index = 0;
            bool firstLineAlreadyCreateTriangles = false;
            int linesAmount = 0;
            double flagY = info.centerPoints[0][1];
            double prevFlagY = info.centerPoints[0][1];
            int i = 0;
            while (i < info.centerPoints.Count)
            {
                while (i < info.centerPoints.Count && info.centerPoints[i][1] == flagY)
                {
                    strip.Add(info.centerPoints[i]);
                    i++;
                }
                linesAmount++;
                // From the third row on the count is held at two, and CreateTriangles drops the
                // rows below the one it builds, so the strip holds at most three rows.
                if(linesAmount == 2 && firstLineAlreadyCreateTriangles == false) 
                {
                    CreateTriangles(info, strip, ref index, firstLineAlreadyCreateTriangles, prevFlagY, blockScope2);
                    firstLineAlreadyCreateTriangles = true;
                }
                else if(linesAmount == 3)
                {
                    linesAmount = 2;
                    CreateTriangles(info, strip, ref index, firstLineAlreadyCreateTriangles, prevFlagY, blockScope2);
                }
                int lastIndexInIteration = i;
                if (lastIndexInIteration >= info.centerPoints.Count)
                {
                    CreateTriangles(info, strip, ref index, firstLineAlreadyCreateTriangles, flagY, blockScope2);
                }
                if (i < info.centerPoints.Count)
                {
                    prevFlagY = flagY;
                    flagY = info.centerPoints[i][1];
                }
            }
        }

        /// <summary>
        /// Builds squares for each strip point whose y equals flagY. Points before that row are
        /// counted and, with firstLine true, removed after building; the scan stops at the first
        /// point of a later row, so it relies on the strip being sorted by y.
        /// </summary>
        void CreateTriangles(DTMtoOBJRequiredInfo info, List<double[]> centerPoints, ref int index, bool firstLine, double flagY, ProgressScope blockScope2)
        {
            bool isFlagIsSet = false;
  
            int elementsToRemove = 0;
            for (int i = 0; i < centerPoints.Count; i++)
            {
                if(centerPoints[i][1] == flagY)
                {
                    double[] point = centerPoints[i];
                    isFlagIsSet = true;
                    CreateAllCorners(info, centerPoints, ref index, point, blockScope2);
                }
                else
                {
                    if(isFlagIsSet) 
                    {
                        break;
                    }
                    else
                    {
                        elementsToRemove++;
                    }
                }
            }

            if (firstLine)
            {
                for(int i = 0; i < elementsToRemove; i++) 
                {
                    centerPoints.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Adds five vertices per cell, the centre and then the corners south-west, south-east,
        /// north-east and north-west, each corner's depth being the mean of the cells meeting
        /// there. Then writes one colour entry and four triangles fanning around the centre, and
        /// advances index by five.
        /// </summary>
        void CreateAllCorners(DTMtoOBJRequiredInfo info, List<double[]> centerPoints, ref int index, double[] center, ProgressScope blockScope2)
        {
            double halfCellSize_m = info.cellSize_m * 0.5;

            var tempVector = new double[2];

            int decimalsAmount=GetDecimalsAmount(halfCellSize_m);

            info.vertices.Add(new double[3] { center[0], center[1], center[2]});
            double tempValX = center[0] - halfCellSize_m;
            // A corner with exactly two decimals is kept, otherwise it is rounded to the decimals
            // of the half cell, at most three; FindCornerZValue matches positions by exact
            // equality.
            tempVector[0] = GetDecimalsAmount(tempValX)==2 ? tempValX : Math.Round(tempValX, decimalsAmount); //when halfCellSize_m is multiply of 0.01 there is no need to round
            double tempValY = center[1] - halfCellSize_m;
            tempVector[1] = GetDecimalsAmount(tempValY)==2 ? tempValY : Math.Round(tempValY, decimalsAmount);
            info.vertices.Add(new double[3] { tempVector[0], tempVector[1], FindCornerZValue(tempVector, centerPoints, halfCellSize_m, center[2]) });
            tempValX = center[0] + halfCellSize_m;
            tempVector[0] = GetDecimalsAmount(tempValX)==2 ? tempValX : Math.Round(tempValX, decimalsAmount);
            tempValY = center[1] - halfCellSize_m;
            tempVector[1] = GetDecimalsAmount(tempValY)==2 ? tempValY : Math.Round(tempValY, decimalsAmount);
            info.vertices.Add(new double[3] { tempVector[0], tempVector[1], FindCornerZValue(tempVector, centerPoints, halfCellSize_m, center[2]) });
            tempValX = center[0] + halfCellSize_m;
            tempVector[0] = GetDecimalsAmount(tempValX)==2 ? tempValX : Math.Round(tempValX, decimalsAmount);
            tempValY = center[1] + halfCellSize_m;
            tempVector[1] = GetDecimalsAmount(tempValY)==2 ? tempValY : Math.Round(tempValY, decimalsAmount);
            info.vertices.Add(new double[3] { tempVector[0], tempVector[1], FindCornerZValue(tempVector, centerPoints, halfCellSize_m, center[2]) });
            tempValX = center[0] - halfCellSize_m;
            tempVector[0] = GetDecimalsAmount(tempValX)==2 ? tempValX : Math.Round(tempValX, decimalsAmount);
            tempValY = center[1] + halfCellSize_m;
            tempVector[1] = GetDecimalsAmount(tempValY)==2 ? tempValY : Math.Round(tempValY, decimalsAmount);
            info.vertices.Add(new double[3] { tempVector[0], tempVector[1], FindCornerZValue(tempVector, centerPoints, halfCellSize_m, center[2]) });

            // The colour entry is a one-element face holding the palette index; FindSquareColor
            // returns it with a leading zero, such as "03", which parses to 3.
            info.faces.Add(new int[1] { int.Parse(FindSquareColor(center[2], info.colors, info.step)) });

            // Vertex indices count from the first vertex of this cell: 0 is the centre, 1 to 4 the
            // corners.
            info.faces.Add(new int[3] { index + 0, index + 1, index + 2 });
            info.faces.Add(new int[3] { index + 2, index + 3, index + 0 });

            info.faces.Add(new int[3] { index + 3, index + 4, index + 0 });
            info.faces.Add(new int[3] { index + 4, index + 1, index + 0 });
            index = index + 5;

            blockScope2.tick();
        }
        /// <summary>
        /// Counts the digits after the decimal point of the round-trip string, capped at 3. With no
        /// decimal point IndexOf gives -1 and the whole string length is counted, so 125 gives 3
        /// and 5 gives 1.
        /// </summary>
        int GetDecimalsAmount(double value)
        {
            string valueString = value.ToString("R", CultureInfo.InvariantCulture);
            int amount = valueString.Substring(valueString.IndexOf(".") + 1).Length;
            if (amount > 3)
                amount = 3;
            return amount;
        }

        /// <summary>
        /// Picks the colour key within one step of the depth; no match or more than two gives index
        /// 0, and of two matches the nearer wins, the first on a tie. With keys -10, -8, -6 and
        /// step 2, depth -7.5 matches -8 and -6, -8 is nearer, and the result is "01".
        /// </summary>
        string FindSquareColor(double depth, Dictionary<double, double[]> colors, double step)
        {
            List<double> key = colors.Keys.ToList();

            var query = colors.Keys.Select((value, index) => new { value, index })
                    .Where(z => z.value - step < depth && z.value + step > depth)
                    .Select(z => z.index);
            if (query.Count() == 0 || query.Count() > 2) return "0";
            if (Math.Abs(key[query.First()] - depth) > Math.Abs(key[query.Last()] - depth))
            {
                return "0" + query.Last().ToString();
            }
            return "0" + query.First().ToString();
        }

        /// <summary>
        /// Same choice as FindSquareColor, made for the mean of the negated second coordinate of
        /// three vertices.
        /// </summary>
        string FindTriangleColor(List<double[]> vertices, int idx1, int idx2, int idx3, Dictionary<double, double[]> colors, double step)
        {
            double averageZ = (-vertices[idx1][1] + -vertices[idx2][1] + -vertices[idx3][1]) / 3.0;
            List<double> key = colors.Keys.ToList();

            var query = colors.Keys.Select((value, index) => new { value, index })
                    .Where(z => z.value - step < averageZ && z.value + step > averageZ)
                    .Select(z => z.index);
            if (query.Count() == 0 || query.Count() > 2) return "0";
            if (Math.Abs(key[query.First()] - averageZ) > Math.Abs(key[query.Last()] - averageZ))
            {
                return "0" + query.Last().ToString();
            }
            return "0" + query.First().ToString();
        }

        /// <summary>
        /// Averages the depths of the centre points lying half a cell away diagonally from the
        /// corner, matched by exact coordinate equality, and rounds to two decimals; with no match
        /// the cell's own depth is used. A corner shared by cells of 10, 11, 12 and 13 m gives
        /// 11.5.
        /// </summary>
        double FindCornerZValue(double[] point, List<double[]> centerPoints, double halfCellSize_m, double centerZ)
        {
            double sum = 0;

            var result = centerPoints.Where(v => (v[0] == point[0] + halfCellSize_m && v[1] == point[1] + halfCellSize_m) ||
                                                 (v[0] == point[0] - halfCellSize_m && v[1] == point[1] + halfCellSize_m) ||
                                                 (v[0] == point[0] - halfCellSize_m && v[1] == point[1] - halfCellSize_m) ||
                                                 (v[0] == point[0] + halfCellSize_m && v[1] == point[1] - halfCellSize_m)).Select(v => v);
            int count = 0;
            foreach (double[] values in result)
            {
                sum += values[2];
                count++;
            }
            if (count != 0)
            {
                return Math.Round(sum / count, 2);
            }
            return centerZ;
        }

        /// <summary>
        /// Exports the raster through the settings' export writer and returns the path of a
        /// one-line .txt log describing the outcome. Non-north-up charts and missing raster
        /// settings only get that log. An ApplicationException is logged as a failure; other
        /// exceptions reach the caller. The file name is chartName plus the postfix in the given
        /// folder, without the character stripping of getFileName.
        /// </summary>
        string ExportRaster(string chartName, string sFolder, Settings settings, IExportRasterGeometry exportGeometry, ProgressScope progressScope)
        {
            string fileName = chartName + settings.sExportRasterName;
            string fullPath = Path.Combine(sFolder, fileName);
            string logFullPath = fullPath + ".txt";
            if (!settings.northup)
            {
                try
                {
                    File.WriteAllLines(logFullPath, new string[] { "Unable to export Chart: " + fileName + ". Chart raster export currently only support North Up."});
                }
                catch 
                {
                }
                return logFullPath;
            } 
            else if (settings.rasterExportSettings == null)
            {
                try
                {
                    File.WriteAllLines(logFullPath, new string[] { "Unable to export Chart: " + fileName + ". Chart raster export currently only supported for DTMs, i.e. not TIN models." });
                }
                catch
                {
                }
                return logFullPath; 
            }

            try
            {
                progressScope.start("Initializing raster export");
                settings.rasterExportSettings.SetExporterFileName(fullPath);
                var valueProviders = settings.rasterExportSettings.CreateValueProviderList();
                var exportWriter = settings.rasterExportSettings.CreateExportWriter(valueProviders, exportGeometry);

                IDbSurveyExporterProgress exportProgress = new DbSurveyExporterProgress(progressScope.start("Executing raster export").onProgressCallback);
                exportWriter.GenerateExport(exportProgress);

                // Gap filling is optional and runs between generating and saving.
                if (settings.rasterExportSettings.ApplyGapFilling)
                {
                    exportProgress = new DbSurveyExporterProgress(progressScope.start("Applying gap fill").onProgressCallback);
                    exportWriter.ApplyGapFilling(exportProgress);
                }

                exportProgress = new DbSurveyExporterProgress(progressScope.start("Saving raster file").onProgressCallback);
                exportWriter.SaveExport(exportProgress);
            }
            catch (ApplicationException httpex)
            {
                File.WriteAllLines(logFullPath, new string[] { "Chart: " + this.chartName + " exported with failure: " + httpex.Message });
                return logFullPath;
            }

            try
            {
                File.WriteAllLines(logFullPath, new string[] { "Chart: " + this.chartName + " exported successfully."});
            }
            catch
            {
            }
            return logFullPath;
        }

        /// <summary>
        /// Finds the database record nearest in 3D to vec inside a box one cell across around it,
        /// and builds its full data for token output. Within each non-empty point list the closest
        /// record is taken, then the closest of those. Returns null when db or tt is null, no
        /// record lies in the box, or no full data can be built.
        /// </summary>
        public static RawPointEater.fullData GeDBData(NaviModelBaseDB db, SimpleGeodesy geodesy, EVector2D u, EVector2D v, rawPointExporter tt, EVector3D vec, bool bGeographicGrid)
        {
            RawPointEater.fullData fd = null;
            if (db != null && tt != null)
            {
                EBoundingBox box = new EBoundingBox();
                box.AddXY(vec.x, vec.y);
                box.AddXY(vec.x + .5 * u.Length, vec.y + .5 * v.Length);
                box.AddXY(vec.x - .5 * u.Length, vec.y - .5 * v.Length);

                List<DatabaseRecord> ll = new List<DatabaseRecord>();
                foreach (var list in db.pointDB.iteratePointsInBox(box, null).Where((List<DatabaseRecord> xx) => xx.Count > 0))
                {
                    var i = list.MinBy(raw =>
                    {
                        EVector3D vv = new EVector3D(raw.E_cm_asInteger, raw.N_cm_asInteger, raw.Depth_cm_asInteger);
                        return vv.SquaredDistance(vec);
                    });
                    ll.Add(i);
                }
                
                if (ll.Count>0)
                {
                    DatabaseRecord i = ll.MinBy(raw =>
                    {
                        EVector3D vv = new EVector3D(raw.E_cm_asInteger, raw.N_cm_asInteger, raw.Depth_cm_asInteger);
                        return vv.SquaredDistance(vec);
                    });
                    rawPointExporter.CreateFullData(i, db, out fd);
                    if (fd != null)
                    {
                        tt.extraInfo(i, fd);

                        if (bGeographicGrid)
                        {
                            EVector2D ne = new EVector2D(i.X, i.Y);
                            EVector2D lonLat = geodesy.EN2LonLat_deg(ne);
                            double offsetE = (int)lonLat.x * 0.01;
                            double offsetN = (int)lonLat.y * 0.01;
                            i.ModifyPosition(offsetE, offsetN, i.Z);

                        }
                    }
                }
            }

            return fd;
        }

        /// <summary>
        /// Writes a bounding box to a log, in degrees with eight decimals when geographic,
        /// otherwise through the unit scheme.
        /// </summary>
        public static void writeBox(StreamWriter log, EBoundingBox bb, bool geographic, UnitScheme us)
        {
            if (geographic)
            {
                log.WriteLine("lonmin = " + bb.xmin.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                log.WriteLine("lonmax = " + bb.xmax.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                log.WriteLine("latmin = " + bb.ymin.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                log.WriteLine("latmax = " + bb.ymax.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                log.WriteLine("zmin   = " + us.GetZValueText(bb.zmin, 2, true, true));
                log.WriteLine("zmax   = " + us.GetZValueText(bb.zmax, 2, true, true));
                log.WriteLine("dlon   = " + bb.dx.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                log.WriteLine("dlat   = " + bb.dy.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                log.WriteLine("dz     = " + us.GetZValueText(bb.dz, 2, true, true));
            }
            else
            {
                log.WriteLine("xmin = " + us.GetXYValueText(bb.xmin, 2, true, true));
                log.WriteLine("xmax = " + us.GetXYValueText(bb.xmax, 2, true, true));
                log.WriteLine("ymin = " + us.GetXYValueText(bb.ymin, 2, true, true));
                log.WriteLine("ymax = " + us.GetXYValueText(bb.ymax, 2, true, true));
                log.WriteLine("zmin = " + us.GetZValueText(bb.zmin, 2, true, true));
                log.WriteLine("zmax = " + us.GetZValueText(bb.zmax, 2, true, true));
                log.WriteLine("dx   = " + us.GetXYValueText(bb.dx, 2, true, true));
                log.WriteLine("dy   = " + us.GetXYValueText(bb.dy, 2, true, true));
                log.WriteLine("dz   = " + us.GetZValueText(bb.dz, 2, true, true));
            }
        }

        /// <summary>
        /// Types whose token takes no extra value; the same six get an empty default in
        /// DefaultDataTypesExtra.
        /// </summary>
        public static List<dataTypes> _noExtras = new List<dataTypes>()
        {
            dataTypes.ScanNumber,
            dataTypes.HeadNumber,
            dataTypes.BeamNumber,
            dataTypes.Quality,
            dataTypes.Filename,
            dataTypes.NewLine,
        };

        /// <summary>
        /// Types whose token takes one extra value; BeamNumber and HeadNumber also appear in the
        /// no-extra list.
        /// </summary>
        public static List<dataTypes> _oneExtra = new List<dataTypes>()
        {
            dataTypes.Easting,
            dataTypes.Northing,
            dataTypes.Depth,
            dataTypes.Longitude,
            dataTypes.Latitude,
            dataTypes.Time,
            dataTypes.TravelTime,
            dataTypes.SVL,
            dataTypes.BearingAngle,
            dataTypes.TiltAngle,
            dataTypes.BeamNumber,
            dataTypes.HeadNumber,
            dataTypes.Slope,
        };

        public static List<string> Extras(List<dataTypes> extras)
        {
            List<string> list = new List<string>();
            foreach (var e in extras)
            {
                list.Add(e.ToString());
            }
            return list;
        }

        /// <summary>
        /// Token names used in output templates, parsed ignoring case in GetDataElements, so
        /// "{depth,2}" is Depth.
        /// </summary>
        public enum dataTypes
        {
            Easting,
            Northing,
            Depth,
            Longitude,
            Latitude,
            Time,
            Quality,
            TravelTime,
            SVL,
            BearingAngle,
            TiltAngle,
            Filename,
            BeamNumber,
            HeadNumber,
            ScanNumber,
            Slope,
            NewLine,
            TVU,
            THU
        }


        /// <summary>
        /// Default extra part for a token type: none for scan, head and beam numbers, file name,
        /// quality and new line; 7 decimals for longitude and latitude; a date-time pattern for
        /// Time; 2 decimals for all others, TVU and THU included.
        /// </summary>
        public static KeyValuePair<string, string> DefaultDataTypesExtra(dataTypes type)
        {
            if (type == dataTypes.ScanNumber || type == dataTypes.HeadNumber || type == dataTypes.BeamNumber || type == dataTypes.Quality || type == dataTypes.Filename || type == dataTypes.NewLine)
                return new KeyValuePair<string, string>("", "");
            else if (type == dataTypes.Longitude || type == dataTypes.Latitude)
                return new KeyValuePair<string, string>("7", "decimals");
            else if (type == dataTypes.Time)
                return new KeyValuePair<string, string>("yyyy.MM.dd HH:mm:ss.fff", "");
            else
                return new KeyValuePair<string, string>("2", "decimals");
        }

        /// <summary>
        /// Keeps the lowest and highest value seen per token type, starting from ±1e300, and writes
        /// them to a log.
        /// </summary>
        public class DataTypeMinMax
        {
            class minmax
            {
                public double min = 1e300, max = -1e300;
            }
            Dictionary<dataTypes, minmax> table = new Dictionary<dataTypes, minmax>();

            internal void add(dataTypes type, double val)
            {
                minmax li = null;
                if (!table.TryGetValue(type, out li))
                {
                    li = new minmax();
                    table[type] = li;
                }
                if (val < li.min) li.min = val;
                if (val > li.max) li.max = val;
            }

            /// <summary>
            /// Writes min, max and difference for the nine types listed, each only when a value was
            /// seen; other recorded types, such as BearingAngle or THU, are kept but not written.
            /// </summary>
            internal void writeBox(StreamWriter log, UnitScheme us)
            {
                minmax li = null;
                if (table.TryGetValue(dataTypes.Easting, out li))
                {
                    log.WriteLine(dataTypes.Easting.ToString() + "Min = " + us.GetXYValueText(li.min, 2, true, true));
                    log.WriteLine(dataTypes.Easting.ToString() + "Max = " + us.GetXYValueText(li.max, 2, true, true));
                    log.WriteLine(dataTypes.Easting.ToString() + "Dif = " + us.GetXYValueText(li.max - li.min, 2, true, true));
                }
                if (table.TryGetValue(dataTypes.Northing, out li))
                {
                    log.WriteLine(dataTypes.Northing.ToString() + "Min = " + us.GetXYValueText(li.min, 2, true, true));
                    log.WriteLine(dataTypes.Northing.ToString() + "Max = " + us.GetXYValueText(li.max, 2, true, true));
                    log.WriteLine(dataTypes.Northing.ToString() + "Dif = " + us.GetXYValueText(li.max - li.min, 2, true, true));
                }
                if (table.TryGetValue(dataTypes.Depth, out li))
                {
                    log.WriteLine(dataTypes.Depth.ToString() + "Min = " + us.GetZValueText(li.min, 2, true, true));
                    log.WriteLine(dataTypes.Depth.ToString() + "Max = " + us.GetZValueText(li.max, 2, true, true));
                    log.WriteLine(dataTypes.Depth.ToString() + "Dif = " + us.GetZValueText(li.max - li.min, 2, true, true));
                }
                if (table.TryGetValue(dataTypes.Longitude, out li))
                {
                    log.WriteLine(dataTypes.Longitude.ToString() + "Min = " + li.min.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                    log.WriteLine(dataTypes.Longitude.ToString() + "Max = " + li.max.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                    log.WriteLine(dataTypes.Longitude.ToString() + "Dif = " + (li.max - li.min).ToString("F8", CultureInfo.InvariantCulture) + " deg");
                }
                if (table.TryGetValue(dataTypes.Latitude, out li))
                {
                    log.WriteLine(dataTypes.Latitude.ToString() + "Min = " + li.min.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                    log.WriteLine(dataTypes.Latitude.ToString() + "Max = " + li.max.ToString("F8", CultureInfo.InvariantCulture) + " deg");
                    log.WriteLine(dataTypes.Latitude.ToString() + "Dif = " + (li.max - li.min).ToString("F8", CultureInfo.InvariantCulture) + " deg");
                }
                if (table.TryGetValue(dataTypes.Quality, out li))
                {
                    log.WriteLine(dataTypes.Quality.ToString() + "Min = " + li.min.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.Quality.ToString() + "Max = " + li.max.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.Quality.ToString() + "Dif = " + (li.max - li.min).ToString("F8", CultureInfo.InvariantCulture));
                }
                if (table.TryGetValue(dataTypes.SVL, out li))
                {
                    log.WriteLine(dataTypes.SVL.ToString() + "Min = " + li.min.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.SVL.ToString() + "Max = " + li.max.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.SVL.ToString() + "Dif = " + (li.max - li.min).ToString("F8", CultureInfo.InvariantCulture));
                }
                if (table.TryGetValue(dataTypes.TiltAngle, out li))
                {
                    log.WriteLine(dataTypes.TiltAngle.ToString() + "Min = " + li.min.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.TiltAngle.ToString() + "Max = " + li.max.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.TiltAngle.ToString() + "Dif = " + (li.max - li.min).ToString("F8", CultureInfo.InvariantCulture));
                }
                if (table.TryGetValue(dataTypes.TravelTime, out li))
                {
                    log.WriteLine(dataTypes.TravelTime.ToString() + "Min = " + li.min.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.TravelTime.ToString() + "Max = " + li.max.ToString("F8", CultureInfo.InvariantCulture));
                    log.WriteLine(dataTypes.TravelTime.ToString() + "Dif = " + (li.max - li.min).ToString("F8", CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Writes the survey's raw points inside the boundary, or inside the rectangle when there
        /// is none, to an .xyz file with a statistics log, keeping accepted, deleted and filtered
        /// points as the settings choose. Returns when the file cannot be opened.
        /// </summary>
        private void ExportRawPoints(SimpleGeodesy geodesy, ProgressScope parentScope)
        {
            double dOffset_m = 0.0;
            double dFlip = m_Settings.bFlipPoints ? -1 : 1;

            string sRawPointsPath = getFileName(m_Settings.sPointsName, ".xyz");
            StreamWriter w = EFile.writeFile(sRawPointsPath);
            if (w == null)
                return;

            XyzExporter tpe = new XyzExporter(sRawPointsPath, w, dOffset_m, dFlip, m_Settings.bAcceptedPoints, m_Settings.bDeletedPoints, m_Settings.bFilteredPoints, geodesy, us);
            tpe.m_sSpecialFormat = m_Settings.sExportRawExtraInfo;
            if (m_Boundary != null)
            {
                m_Survey.GetRawPoints(m_Boundary, tpe, parentScope.start("Export Points").onSimpleProgress);
            }
            else
            {
                ProgressScope ps = parentScope.start("Export Points");
                m_Survey.GetRawPoints(m_Rectangle, tpe, ps.onSimpleProgress);
            }
            tpe.close();
        }

        /// <summary>
        /// Raw-point receiver writing one line per point. Add(EVector3D) writes "easting northing
        /// depth" directly, while AddFull fills the template in m_sSpecialFormat with token values;
        /// needFullData reports whether any token needs full point data.
        /// </summary>
        public class XyzExporter : RawPointEater
        {
            /// <summary>
            /// Parsed form of one token, cached so each token string is split only once; bEmpty
            /// marks a token whose name is not a known type.
            /// </summary>
            private class SpeedElements
            {
                public List<string> vElements;
                public string item;
                public string sFormat;
                public int nDeci;
                public dataTypes type;
                public bool bEmpty = true;

                public SpeedElements()
                {
                }

                public SpeedElements(List<string> vElements, string item, string sFormat, int nDeci, dataTypes type)
                {
                    this.bEmpty = false;
                    this.vElements = vElements;
                    this.item = item;
                    this.sFormat = sFormat;
                    this.nDeci = nDeci;
                    this.type = type;
                }
            }

            /// <summary>
            /// Token parse cache shared by all exporters, emptied once it passes 1000 entries.
            /// </summary>
            static Dictionary<string, SpeedElements> vSpeedPass = new Dictionary<string, SpeedElements>();
            static NaviModel.TPUTPE.TPUFromScanReader TPUFileReader = null;

            public double scale = 1.0;
            public double offset_m;
            public bool acceptedPoints = true;
            public bool deletedPoints;
            public bool filteredPoints;
            public string m_sSpecialFormat = "";
            DataTypeMinMax typesminmax = new DataTypeMinMax();

            private Alvetro.MGeodesy.SimpleGeodesy geodesy;
            private StreamWriter sw;
            private string m_sFile;
            private UnitScheme us;



            public XyzExporter(string sFilename, StreamWriter sw, double offset_m, double scale, bool useaccepted,
                    bool usedeleted, bool usefiltered, SimpleGeodesy geodesy, UnitScheme us)
            {
                m_sFile = sFilename;
                this.offset_m = offset_m;
                this.scale = scale;
                this.acceptedPoints = useaccepted;
                this.deletedPoints = usedeleted;
                this.filteredPoints = usefiltered;
                this.sw = sw;
                this.geodesy = geodesy;
                this.us = us;

                // The TPU reader is static, so each new exporter drops it to force a fresh read.
                if (TPUFileReader != null) TPUFileReader = null;
            }

            public override void AddFull(BaseSurvey sur, fullData data)
            {
                Add(data, m_sSpecialFormat);
            }

            /// <summary>
            /// Replaces every occurrence of each brace token in the template with its value and
            /// writes the line; tokens that cannot be resolved stay as written.
            /// </summary>
            void Add(fullData data, string sSpecialFormat)
            {
                List<string> vElements = GetMatchesAsList(sSpecialFormat);
                foreach (string match in vElements)
                {
                    data.point.z *= scale;
                    string s = GetValue(null, match, data, geodesy, data.point, typesminmax, us);
                    sSpecialFormat = sSpecialFormat.Replace(match, s);
                }
                sw.WriteLine(sSpecialFormat);
            }

            /// <summary>
            /// Returns the brace tokens of a template in order: "{Easting,2} {Northing,2}
            /// {Depth,2}" gives three.
            /// </summary>
            public static List<string> GetMatchesAsList(string tokens)
            {
                MatchCollection mc = GetMatches(tokens);
                List<string> vElements = new List<string>();
                foreach (var match in mc)
                {
                    vElements.Add(match.ToString());
                }
                return vElements;
            }
            /// <summary>
            /// Template-to-tokens cache, emptied once it passes 1000 entries.
            /// </summary>
            static Dictionary<string, MatchCollection> m_vMatches = new Dictionary<string, MatchCollection>();
            public static MatchCollection GetMatches(string sSpecialFormat)
            {
                if (m_vMatches.ContainsKey(sSpecialFormat))
                    return m_vMatches[sSpecialFormat];

                // A token is a brace pair with no brace inside it.
                Regex r = new Regex("{[^{}]+}");
                MatchCollection mc = r.Matches(sSpecialFormat);

                if (m_vMatches.Count > 1000)
                    m_vMatches.Clear();

                m_vMatches.Add(sSpecialFormat, mc);

                return mc;
            }

            /// <summary>
            /// True when a token needs full point data, i.e. for any type except position, depth,
            /// longitude, latitude and slope; an unparseable token needs none.
            /// </summary>
            public static bool NeedsNaviEdit(string match)
            {
                List<string> vElements = null;
                string item = "";
                string sFormat = "";
                int nDeci = 0;
                dataTypes type = dataTypes.Easting;

                if (!GetDataElements(match, ref vElements, ref item, ref sFormat, ref nDeci, ref type))
                    return false;

                switch (type)
                {
                    case dataTypes.Easting:
                        return false;
                    case dataTypes.Northing:
                        return false;
                    case dataTypes.Depth:
                        return false;
                    case dataTypes.Longitude:
                        return false;
                    case dataTypes.Latitude:
                        return false;
                    case dataTypes.Slope: //Slope uses big distance, don't need welldefined point from NaviEdit
                        return false;
                    case dataTypes.THU:
                        return true;
                    case dataTypes.TVU:
                        return true;
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Resolves one token to text. With an extra part, numbers get nDeci decimals and Time
            /// uses the extra as a date pattern; without one, the result is a counter, file name,
            /// quality or new line. Unknown tokens and types not handled in their branch return the
            /// token unchanged, so "{Easting}" with no decimals is written literally. Positions
            /// come from gridPoint when given, else from data.point, in centimetres.
            /// </summary>
            public static string GetValue(BaseSurvey sur, string match, fullData data, SimpleGeodesy geoCalculator, EVector3D gridPoint, DataTypeMinMax minmax, UnitScheme us)
            {
                if (us == null)
                    us = GlobalUnitScheme.instance;

                List<string> vElements = null;
                string item = "";
                string sFormat = "";
                int nDeci = 0;
                dataTypes type = dataTypes.Easting;

                if (!GetDataElements(match, ref vElements, ref item, ref sFormat, ref nDeci, ref type))
                    return match;

                EVector3D vPoint = gridPoint != null ? gridPoint : data.point;

                if (vElements.Count > 1)
                {
                    switch (type)
                    {
                        case dataTypes.Easting:
                            {
                                // Centimetres to metres, then the unit scheme; the value also
                                // feeds the statistics.
                                double a = us.GetXYValue(vPoint.x * 0.01);
                                minmax.add(type, a);
                                return a.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.Northing:
                            {
                                double a = us.GetXYValue(vPoint.y * 0.01);
                                minmax.add(type, a);
                                return a.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.Depth:
                            {
                                double a = us.GetZValue(vPoint.z * 0.01);
                                minmax.add(type, a);
                                return a.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.Longitude:
                            {
                                // Longitude and latitude come from geoCalculator, which these
                                // tokens need to be set.
                                double lon = geoCalculator.EN2LonLat_deg(new EVector2D(vPoint) * 0.01).x;
                                minmax.add(type, lon);
                                return lon.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.Latitude:
                            {
                                double lat = geoCalculator.EN2LonLat_deg(new EVector2D(vPoint) * 0.01).y;
                                minmax.add(type, lat);
                                return lat.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.TravelTime:
                            {
                                if (data.beam == null)
                                    return "N/A";
                                double d = data.beam.travelTime_s;
                                minmax.add(type, d);
                                return d.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.TiltAngle:
                            {
                                if (data.beam == null)
                                    return "N/A";
                                double d = data.beam.tilt_rad;
                                minmax.add(type, d);
                                return d.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.BearingAngle:
                            {
                                if (data.beam == null)
                                    return "N/A";
                                double d = data.beam.bearing_rad;
                                minmax.add(type, d);
                                return d.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.SVL:
                            {
                                if (data.beam == null)
                                    return "N/A";
                                double d = data.scan.soundVel;
                                minmax.add(type, d);
                                return d.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.Time:
                            {
                                if (data.blockInformation != null && data.scan != null)
                                {
                                    DateTime dd = data.blockInformation.ownerBlock.StartTime;
                                    dd = dd.AddSeconds(data.scan.txTime_s);
                                    return dd.ToString(sFormat);
                                }
                                return "N/A";
                            }
                        case dataTypes.Slope:
                            {
                                if (sur == null)
                                    return "N/A";

                                //Guess at surface resolution
                                double surfaceResolution_cm = 100d;
                                // A database survey samples the slope over three cells instead of
                                // 100 cm; only the x component dx is written.
                                DBSurvey db = sur as DBSurvey;
                                if (db != null)
                                    surfaceResolution_cm = db.GetCellsize() * 3;

                                double dx = 0, dy = 0;
                                sur.getSurfaceSlope(new EVector2D(vPoint), surfaceResolution_cm, 0, null, out dx, out dy);
                                return dx.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                            }
                        case dataTypes.THU:
                            {
                                // Without a survey the value comes from the TPU reader for the
                                // point's block entry, which is read when the reader is new or
                                // lacks the entry's ID; entries listed as missing give "N/A". With
                                // a survey the surface value is used. Both are multiplied by 1e-6.
                                if (sur == null)
                                {
                                    if (data.beam == null)
                                        return "N/A";

                                    NaviEditEntry entry = (NaviEditEntry)data.blockInformation.ownerBlock;

                                    if (TPUFileReader == null)
                                    {
                                        TPUFileReader = new NaviModel.TPUTPE.TPUFromScanReader();
                                        TPUFileReader.readTpuValues(entry.name, entry.ID);
                                    }

                                    if (TPUFileReader.missingIDList.Contains(entry.ID))
                                        return "N/A";

                                    if (!TPUFileReader.scanIDList.Contains(entry.ID))
                                    	TPUFileReader.readTpuValues(entry.name, entry.ID);

                                    double thu = TPUFileReader.getTHUValue(entry.ID, data.scanNumber, data.beamNumber, data.headNumber) * 0.000001d;
                                    minmax.add(type, thu);
                                    return thu.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    double thu = 0;
                                    sur.getSurfaceTHU(new EVector2D(vPoint), out thu);
                                    thu *= 0.000001d;
                                    return thu.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                                }

                            }
                        case dataTypes.TVU:
                            {
                                if (sur == null)
                                {
                                    if (data.beam == null)
                                        return "N/A";

                                    NaviEditEntry entry = (NaviEditEntry)data.blockInformation.ownerBlock;

                                    if (TPUFileReader == null)
                                    {
                                        TPUFileReader = new NaviModel.TPUTPE.TPUFromScanReader();
                                        TPUFileReader.readTpuValues(entry.name, entry.ID);
                                    }

                                    if (TPUFileReader.missingIDList.Contains(entry.ID))
                                        return "N/A";

                                    if (!TPUFileReader.scanIDList.Contains(entry.ID))
                                    	TPUFileReader.readTpuValues(entry.name, entry.ID);

                                    double tvu = TPUFileReader.getTVUValue(entry.ID, data.scanNumber, data.beamNumber, data.headNumber) * 0.000001d;
                                    minmax.add(type, tvu);
                                    return tvu.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    double tvu = 0;
                                    sur.getSurfaceTVU(new EVector2D(vPoint), out tvu);
                                    tvu *= 0.000001d;
                                    return tvu.ToString("F" + nDeci.ToString(), CultureInfo.InvariantCulture);
                                }
                            }
                        default:
                            break;
                    }
                }
                else
                {
                    switch (type)
                    {
                        case dataTypes.BeamNumber:
                            return data.beamNumber.ToString();
                        case dataTypes.ScanNumber:
                            return data.scanNumber.ToString();
                        case dataTypes.HeadNumber:
                            return data.headNumber.ToString();
                        case dataTypes.Filename:
                            if (data.blockInformation != null)
                                return ((NaviEditEntry)data.blockInformation.ownerBlock).name;
                            return "NA";
                        case dataTypes.Quality:
                            if (data.beam != null)
                                return data.beam.Q.ToString();
                            return "NA";
                        case dataTypes.NewLine:
                            return Environment.NewLine;
                    }
                }
                return match;
            }

            /// <summary>
            /// Splits a token into name and extra and caches the result. The name is lower-cased,
            /// nDeci is the extra when it is an integer and 0 otherwise, and sFormat keeps the
            /// extra as text: "{Depth,2}" gives Depth with 2 decimals, "{Time,HH:mm}" gives nDeci 0
            /// and format "HH:mm". Returns false when the name is not a type, from the cache as
            /// well.
            /// </summary>
            static bool GetDataElements(string match, ref List<string> vElements, ref string item, ref string sFormat, ref int nDeci, ref dataTypes type)
            {
                if (vSpeedPass.ContainsKey(match))
                {
                    SpeedElements se = vSpeedPass[match];
                    if (se.bEmpty)
                        return false;
                    vElements = se.vElements;
                    item = se.item;
                    sFormat = se.sFormat;
                    nDeci = se.nDeci;
                    type = se.type;
                    return true;
                }

                vElements = GetMatchElements(match);
                item = vElements.First().ToLower();
                nDeci = 0;
                sFormat = "";
                if (vElements.Count > 1)
                {
                    string s = vElements.Last();
                    sFormat = s;
                    int.TryParse(s, out nDeci);
                }

                bool p = Enum.TryParse(item, true, out type);

                if (vSpeedPass.Count > 1000)
                    vSpeedPass.Clear();

                vSpeedPass.Add(match, !p ? new SpeedElements() : new SpeedElements(vElements, item, sFormat, nDeci, type));

                return p;
            }

            /// <summary>
            /// Splits at the first comma or dot only, and later ones stay in the extra:
            /// "{Time,HH:mm:ss.fff}" gives "Time" and "HH:mm:ss.fff" once the braces are trimmed.
            /// </summary>
            static List<string> GetMatchElements(string match)
            {
                bool bValueWithDecimal = match.Any(x => x == ',' || x == '.');
                List<string> l = new List<string>();
                if (bValueWithDecimal)
                {
                    string tmp = "";
                    bool bFirstValue = true;
                    foreach (var c in match)
                    {
                        if (bFirstValue && c != ',' && c != '.')
                        {
                            tmp += c;
                        }
                        else
                        {
                            if (bFirstValue)
                            {
                                bFirstValue = false;
                                l.Add(tmp);
                                tmp = "";
                            }
                            else
                            {
                                tmp += c;
                            }
                        }
                    }
                    l.Add(tmp);
                }
                else
                {
                    l.Add(match);
                }
                
                return l.Select(x => x.Trim(new[] {'{','}'})).ToList();
            }

            public override bool getDeletedData()
            {
                return deletedPoints;
            }

            public override bool getFilteredData()
            {
                return filteredPoints;
            }

            public override bool getAcceptedData()
            {
                return acceptedPoints;
            }

            /// <summary>
            /// The default template of easting, northing and depth needs no full data, so this
            /// returns false for it.
            /// </summary>
            public override bool needFullData()
            {
                bool b = GetMatches(m_sSpecialFormat).Cast<object>().Any((match) =>
                    {
                        return NeedsNaviEdit(match.ToString());
                    });
                return b;
            }

            /// <summary>
            /// Writes one plain line. z becomes (z in metres - offset) × scale, so -1234 cm with
            /// scale -1 gives 12.34. With geodesy set, x and y become longitude and latitude with
            /// eight decimals and skip the unit scheme; otherwise they go through it with two
            /// decimals.
            /// </summary>
            public override void Add(EVector3D p)
            {
                double x = (double)p.x * 0.01;
                double y = (double)p.y * 0.01;
                double z = ((double)p.z * 0.01 - offset_m) * scale;

                string sPrintEasting = "";
                string sPrintNorthing = "";
                string sPrintDepth = "";

                string deci;
                if (geodesy != null)
                {
                    deci = "F8";

                    // Does not have the same meaning. Now it is geodetic coordinates
                    EVector2D ne = new EVector2D(x, y);
                    EVector2D lonLat = geodesy.EN2LonLat_deg(ne);
                    x = lonLat.x;
                    y = lonLat.y;
                }
                else
                {
                    deci = "F2";
                }


                double xx = geodesy != null ? x : us.GetXYValue(x);
                double yy = geodesy != null ? y : us.GetXYValue(y);
                double zz = us.GetZValue(z);

                sPrintEasting = xx.ToString(deci, CultureInfo.InvariantCulture);
                sPrintNorthing = yy.ToString(deci, CultureInfo.InvariantCulture);
                sPrintDepth = zz.ToString("F2", CultureInfo.InvariantCulture);

                typesminmax.add(dataTypes.Easting, xx);
                typesminmax.add(dataTypes.Northing, yy);
                typesminmax.add(dataTypes.Depth, zz);

                sw.WriteLine(sPrintEasting + " " + sPrintNorthing + " " + sPrintDepth);
            }

            /// <summary>
            /// Closes the point file and writes the min/max statistics into a .txt beside it.
            /// </summary>
            public void close()
            {
                sw.Close();

                StreamWriter sw2 = EFile.writeFile(m_sFile + ".txt");
                if (sw2 == null)
                    return;
                typesminmax.writeBox(sw2, us);
                sw2.Close();
            }
        }

        /// <summary>
        /// Depth source for the .asc grid exporter. Incoming positions are scaled by 100 in place;
        /// points outside the area get int.MinValue, the others are queried in one batch and, when
        /// a depth was found, scaled back by 0.01. Points without depth stay scaled up with z
        /// int.MinValue.
        /// </summary>
        class asczhost : EsriGridExporter.zhost
        {
            BaseSurvey sur;
            EPolygon2D area;
            int cellsize_cm;
            List<EVector3D> v = new List<EVector3D>();
            public asczhost(BaseSurvey sur, EPolygon2D area, int cellsize_cm)
            {
                this.sur = sur;
                this.area = area;
                this.cellsize_cm = cellsize_cm;
            }
            public void GetDTMZ(List<EVector3D> pixelGridPositions)
            {
                foreach (var p in pixelGridPositions)
                {
                    p.Scale(100);
                    // Compatibility with older code. Outside area has value NULLZ
                    if (area == null || area.pointInside(p))
                    {
                        v.Add(p);
                    }
                    else
                    {
                        p.z = int.MinValue;
                    }
                }
                sur.GetDTMZ(v, cellsize_cm);
                foreach (var p in v)
                {
                    if (p.z != int.MinValue)
                    {
                        p.Scale(0.01);
                    }
                }
                v.Clear();
            }
        }

        /// <summary>
        /// Writes grid cells with their template text to an .xyz file sorted by northing and then
        /// easting, via CacheWriter bucket files, and returns the path of a log with point count
        /// and bounding box. A rawPointExporter exists only for a database survey with a tree and
        /// database, so otherwise every cell is dropped when a token needs full data.
        /// </summary>
        string ExportGrid(IntMap map,
            string sFormat,
            SimpleGeodesy geodesy,
            ProgressScope np)
        {
            string sFile = getFileName(m_Settings.sGridName, ".xyz");

            DBSurvey sur = m_Survey as DBSurvey;
            rawPointExporter rpe = null;
            if (sur != null && sur.tree != null && sur.tree.db != null)
            {
                rpe = new rawPointExporter(sur.tree.db, null);
            }

            int nunblocks = map.CountMaps();
            ProgressScope blockScope = np.start("Grid", nunblocks);

            

            DataTypeMinMax typesminmax = new DataTypeMinMax();

            // Writing the export xyz files directly would use less memory,
            // but due to the unordered cache system of GDAL, the system would really slow
            // down. The system only reads a few files at a time, that makes it slow for
            // sources of many flightlines.

            CacheWriter cw = new CacheWriter(m_nCellsize_cm);
            parameters p = new parameters(sFormat, geodesy, sur);
            map.iterateBlocks(delegate (int x0, int y0, int[] mm)
            {
                return handleblock(p, x0, y0, mm, rpe, blockScope, typesminmax, cw);
            });

            cw.flush();

            {
                writefinal(cw.files, sFile);
            }




            string d = sFile + ".txt";
            StreamWriter log = EFile.writeFile(d);
            if (log == null)
                return d;
            log.WriteLine("number of points = " + cw.numpoints.ToString());
            writeBox(log, cw.bb, m_Settings.bGeographicGrid, us);
            log.Close();
            return d;
        }
        class parameters
        {
            public string sFormat;
            public SimpleGeodesy geodesy;
            public DBSurvey sur;
            public parameters(string sFormat, SimpleGeodesy geodesy, DBSurvey sur)
            {
                this.sFormat = sFormat;
                this.geodesy = geodesy;
                this.sur = sur;
            }
        }
        /// <summary>
        /// Handles one map block: each cell with a value gets a chart position from swcorner, u and
        /// v, an optionally flipped depth and geographic coordinates, then its template text. Full
        /// data is fetched at most once per cell and only when a token needs it; if none is found
        /// the cell is left out. Returns true so the iteration continues.
        /// </summary>
        bool handleblock(parameters pp, int x0, int y0, int[] mm, 
                rawPointExporter rpe, 
                ProgressScope blockScope, DataTypeMinMax typesminmax, CacheWriter cw)
        {
            string sSpecialFormat = pp.sFormat;
            SimpleGeodesy geodesy = pp.geodesy;
            DBSurvey sur = pp.sur;

            int imax = x0 + IntMap.blockSize;
            int jmax = y0 + IntMap.blockSize;
            int n = 0;
            ProgressScope scope = blockScope.start("", jmax - y0);
            List<string> vElements = XyzExporter.GetMatchesAsList(sSpecialFormat);
            for (int j = y0; j < jmax; j++)
            {
                int y = j;
                for (int i = x0; i < imax; i++)
                {
                    int m = mm[n++];
                    if (m != int.MinValue)
                    {
                        if (m_Settings.bFlipGrid)
                            m *= -1;

                        EVector2D pos = swcorner + v * y + u * i;

                        double x = pos.x * 0.01;
                        double yVec = pos.y * 0.01;
                        double z = m * 0.01;

                        EVector3D vv = new EVector3D(pos.x, pos.y, (double)m);
                        // In geographic mode the position is replaced by longitude and latitude ×
                        // 100, so the ×0.01 in GetValue turns Easting and Northing tokens into
                        // degrees. Sorting still uses the projected metres.
                        if (m_Settings.bGeographicGrid)
                        {
                            EVector2D ne = new EVector2D(x, yVec);
                            EVector2D lonLat = geodesy.EN2LonLat_deg(ne);
                            vv.x = lonLat.x * 100.0;
                            vv.y = lonLat.y * 100.0;
                        }

                        //1. Get all extra, from the 1 and 2 beam matching
                        //2. find all NaviEdit - only once
                        RawPointEater.fullData fd = null;
                        string str = sSpecialFormat;
                        bool isValid = true;
                        foreach (string match in vElements)
                        {
                            if (XyzExporter.NeedsNaviEdit(match))
                            {
                                if(fd == null) 
                                {
                                    fd = GeDBData(sur?.tree?.db, geodesy, u, v, rpe, new EVector3D(pos.x, pos.y, (double)m), m_Settings.bGeographicGrid);
                                }
                                if(fd == null) 
                                {
                                    isValid = false;
                                    break;
                                }
                            }
                            string sPrint = XyzExporter.GetValue(sur, match, fd, geodesy, vv, typesminmax, us);
                            str = str.Replace(match, sPrint);
                        }
                        if(isValid) 
                        {
                            cw.Add(x, yVec, z, str);
                        }
                    }
                }
                scope.tick();
            }
            blockScope.tick();
            return true;
        }
		/// <summary>
		/// Buffers grid lines and spills them into temporary bucket files by northing, each bucket
		/// being a .bin of easting/northing pairs and a .txt of lines written in step. The temp
		/// folder is cleared when the writer is created.
		/// </summary>
		class CacheWriter
        {
            public string dir;
            public int numpoints;
            public List<gridline> lines = new List<gridline>();
            public List<string> files = new List<string>();

            public EBoundingBox bb = new EBoundingBox();
            int m_nCellsize_cm;

            public CacheWriter(int m_nCellsize_cm)
            {
                this.m_nCellsize_cm = m_nCellsize_cm;
                dir = preparetemp();
            }

            string preparetemp()
            {
                string d = EUtil.getTempFolder("ChartExportGrid");
                EUtil.deleteDirectory(d);
                Directory.CreateDirectory(d);
                return d;
            }

            public void Add(double x, double y, double z, string s)
            {
                bb.Add(x, y, z);
                numpoints++;
                lines.Add(new gridline(x, y, s));
                // Past 100000 buffered lines the buffer is spilled to disk, which bounds memory.
                if (lines.Count > 100000)
                {
                    flush();
                }

            }
            public void flush()
            {
                lines = lines.OrderBy((k) => k.n).ToList();

                // 64 * cellsize_m * 0.01
                // Less files -> more memory.
                int N = (int)(64 * m_nCellsize_cm * 0.01);

                // Bucket k is floor(northing / N) with N = 64 cells in whole metres: with 50 cm
                // cells N is 32, so northing 1234.5 goes to bucket 38, file "000038".
                int oldk = int.MinValue;
                BinaryWriter wb = null;
                StreamWriter sw = null;
                foreach (var v in lines)
                {
                    int k = (int)Math.Floor(v.n / N);
                    if (k != oldk)
                    {
                        oldk = k;
                        if (wb != null) wb.Close();
                        if (sw != null) sw.Close();
                        string file = Path.Combine(dir, k.ToString("000000"));
                        string sfn = file + ".txt";
                        string bfn = file + ".bin";
                        // Both files open in append mode, so later flushes extend the same bucket.
                        sw = new StreamWriter(sfn, true);
                        wb = new BinaryWriter(new FileStream(bfn, FileMode.Append, FileAccess.Write));

                        // files is kept sorted so BinarySearch can tell whether a bucket is
                        // already known.
                        if (files.BinarySearch(file)<0)
                        {
                            files.Add(file);
                            files.Sort();
                        }
                    }
                    wb.Write(v.e);
                    wb.Write(v.n);
                    sw.WriteLine(v.s);
                }
                if (wb != null) wb.Close();
                if (sw != null) sw.Close();
                lines.Clear();
            }
        }

        /// <summary>
        /// Merges the buckets in file-name order: reads each .bin pair alongside the matching .txt
        /// line, sorts the bucket by northing then easting, and writes the lines. Relies on the
        /// .bin and .txt of a bucket holding the same number of records.
        /// </summary>
        static void writefinal(List<string> files, string sFile)
        {
            StreamWriter bw = EFile.writeFile(sFile);
            foreach (var file in files)
            {
                BinaryReader r = new BinaryReader(new FileStream(file + ".bin", FileMode.Open, FileAccess.Read));
                string[] v2 = System.IO.File.ReadAllLines(file + ".txt");
                List<gridline> va = new List<gridline>();
                foreach (var line in v2)
                {
                    double e = r.ReadDouble(), n = r.ReadDouble();
                    va.Add(new gridline(e, n, line));
                }
                r.Close();
                // Lastly sort east
                va.Sort(new gdalsorter());
                foreach (var v in va)
                {
                    bw.WriteLine(v.s);
                }
            }
            bw.Close();
        }

        /// <summary>
        /// Appends average and median depth from the map histogram to each non-null log; the
        /// sentinels 1e300 and int.MinValue are written as "N/A".
        /// </summary>
        private void appendStatistics(IntMap map, List<string> vLogFiles)
        {
            if (map == null)
                return;

            Histogram h = map.buildHistogram();
            if (h == null)
                return;
            double dAverage_cm = h.getAverage();
            int nMedian_cm = h.getMedian(0.5);

            foreach (string sLogFile in vLogFiles)
            {
                if (sLogFile == null) 
                    continue;

                StreamWriter sw = EFile.appendFile(sLogFile);
                if (sw != null)
                {
                    sw.WriteLine("z average        = " + (dAverage_cm != 1e300 ? us.GetZValueText(dAverage_cm * 0.01, 2, true, true) : "N/A"));
                    sw.WriteLine("z median         = " + (nMedian_cm != int.MinValue ? us.GetZValueText(nMedian_cm * 0.01, 2, true, true) : "N/A"));
                    sw.Close();
                }
            }
        }

        /// <summary>
        /// Runs a full export with its own progress scope; exceptions from exportNow are only
        /// logged. Afterwards it forces a garbage collection.
        /// </summary>
        public override void Execute()
        {
            ECrashLog.sLogMessage("hjbghtfr-0");
            try
            {
                exportNow(null);
            }
            catch (Exception e)
            {
                GlobalSingleton.LogError("Export was unexpectedly interrupted by an error: " + e.Message);
            }
            Thread.Sleep(1);
            GC.Collect();
            Thread.Sleep(1);
        }


        /// <summary>
        /// Runs the enabled exports in order: height map, image, grid, OBJ, raster, .asc, LAS, map
        /// statistics, raw points, then contours and bathy plot. The map is released before raw
        /// points so the later steps do not hold it. In display mode everything before contours is
        /// skipped.
        /// </summary>
        public void exportNow(ProgressScope parentScope)
        {
            string sFolder = m_Settings.sFolder;

            // The shared height map is needed for image, grid, OBJ or LAS and counts as its own
            // progress step.
            bool useImageObj = !bOnlyForDisplay && (m_Settings.bExportImage || m_Settings.bExportGrid || m_Settings.bExportObj || m_Settings.bExportLas);
            bool useImage = !bOnlyForDisplay && m_Settings.bExportImage;
            bool useGrid = !bOnlyForDisplay && m_Settings.bExportGrid;
            bool usePoints = !bOnlyForDisplay && m_Settings.bExportPoints;
            bool useContours = m_Settings.bExportContours;
            bool useBathyPlot = m_Settings.bExportBathyPlot;
            bool useObj = !bOnlyForDisplay && m_Settings.bExportObj;
            bool useRaster = !bOnlyForDisplay && m_Settings.bExportRaster;
            bool useAsc = !bOnlyForDisplay && m_Settings.bExportAsc;
            bool useLas = !bOnlyForDisplay && m_Settings.bExportLas;


            int things = 0;

            things += useImageObj ? 1 : 0;
            things += useImage ? 1 : 0;
            things += useGrid ? 1 : 0;
            things += usePoints ? 1 : 0;
            things += useContours ? 1 : 0;
            things += useBathyPlot ? 1 : 0;
            things += useObj ? 1 : 0;
            things += useRaster ? 1 : 0;
            things += useAsc ? 1 : 0;
            things += useLas ? 1 : 0;

            ProgressScope myScope = null;

            if (parentScope != null)
                myScope = parentScope.start(_cmdName, things);
            else
                myScope = new ProgressScope(_cmdName, things, null, OnProgressChanged);

            if (!bOnlyForDisplay)
            {
                if (!Directory.Exists(sFolder)) EFile.CreateDirectory(sFolder);


                // Without a survey the whole method returns, so contours and bathy plot are
                // skipped as well.
                if (m_Survey == null)
                    return;

                IntMap map = null;


                if (useImageObj)
                {
                    map = buildHeightMap(m_Rectangle, m_Settings.parameters.surveys, m_nCellsize_cm, m_Boundary, myScope);
                    GC.Collect();
                    myScope.tick();
                }

                var vLogFiles = new List<string>();
                if (useImage)
                {
                    string s = ExportImage(map, myScope);
                    vLogFiles.Add(s);
                    GC.Collect();
                    myScope.tick();
                }
                if (useGrid)
                {
                    string grdFile = ExportGrid(map, m_Settings.sExportGridExtraInfo, GetGeodesyCalculator(), myScope);
                    vLogFiles.Add(grdFile);

                    GC.Collect();
                    myScope.tick();
                }
                if (useObj)
                {
                    ExportObj(map, myScope);
                    
                    GC.Collect();
                    myScope.tick();
                }

                if (useRaster)
                {
                    IExportRasterGeometry exportGeometry = GetExportRasterGeometry(m_Rectangle, m_Boundary);
                    string grdFile = ExportRaster(chartName, sFolder, m_Settings, exportGeometry, myScope);
                    // The raster log is added only if it exists, since its writes can fail
                    // silently.
                    if (File.Exists(grdFile))
                        vLogFiles.Add(grdFile);

                    GC.Collect();
                    myScope.tick();
                }

                if (useAsc)
                {
                    // The .asc export reads depths through asczhost, clipped to the rectangle's
                    // polygon, with the cell size and the rectangle's box in metres.
                    var settings = new EsriGridExporter.Settings()
                    {
                        alignment = m_Settings.ascOptions.alignment,
                        nodatavalue = m_Settings.ascOptions.nodatavalue.ToString(CultureInfo.InvariantCulture),
                        cellSize = 0.01 * m_nCellsize_cm,
                        box = m_Rectangle.m_BoundingBox.scale(0.01),
                        sur = new asczhost(m_Survey, m_Rectangle.GetPolygon(), m_nCellsize_cm),
                        geo = GetGeodesyCalculator(),
                        fn = getFileName(m_Settings.sAscName, ".asc"),
                    };
                    EsriGridExporter.saveGrid(settings, myScope.onProgressCallback);
                    myScope.tick();
                }

                if (useLas)
                {
                    exportLas(map, myScope);
                }


                appendStatistics(map, vLogFiles);
                map = null;
                GC.Collect();

                if (usePoints)
                {
                    ExportRawPoints(GetGeodesyCalculator(), myScope);
                    GC.Collect();
                    myScope.tick();
                }
            }
    
            if (m_Settings.bExportContours)
            {
                ExportContours(m_Settings.contourOptions, myScope);
                GC.Collect();
                myScope.tick();
            }

            if (m_Settings.bExportBathyPlot)
            {
                ExportBathyPlot(m_Settings.bathyPlotOptions, myScope);
                GC.Collect();
                myScope.tick();
            }
        }
        
        /// <summary>
        /// Writes the height map as LAS points. A first pass counts cells with a value because the
        /// header needs the point count; the second writes each as a point in metres, coloured by
        /// ColormodeGetter when the survey has a database tree and by DepthGetter otherwise.
        /// </summary>
        private void exportLas(IntMap map, ProgressScope progressScope)
        {
            ProgressScope scope = progressScope.start("LAS");
            int n = 0;
            for (int row = 0; row < map.h; row++)
            {
                for (int col = 0; col < map.w; col++)
                {
                    int m = map.getPixel(col, row);
                    if (m != int.MinValue)
                    {
                        n++;
                    }
                }
            }

            EBoundingBox destbox = new EBoundingBox(m_Rectangle.m_BoundingBox);
            destbox.Scale(0.01);
            BlobStats blobStats = new BlobStats();
            blobStats.destinbox = destbox;
            blobStats.sourcebox = destbox;
            blobStats.numpoints = n;

            BelrolioLasWriter jekLasWritter = new BelrolioLasWriter();
            jekLasWritter.open(getFileName(m_Settings.sLasName, ".las"), blobStats, GetGeodesyCalculator());

            RgbGetter rgbGetter = new DepthGetter(blobStats);
            DBTree tree = (m_Survey as DBSurvey)?.tree;
            if (tree != null)
                rgbGetter = new ColormodeGetter(tree);

            for (int row = 0; row < map.h; row++)
            {
                for (int col = 0; col < map.w; col++)
                {
                    int m = map.getPixel(col, row);
                    if (m != int.MinValue)
                    {
                        EVector3D pos = new EVector3D(swcorner + u * col + v * row, m) * 0.01;
                        Color c = rgbGetter.getColor(pos);
                        jekLasWritter.writepoint(
                            pos, new EVector3D(c.R, c.G, c.B), 0);

                    }
                }
                scope.onSimpleProgress(1.0 * row / map.h);
            }
            jekLasWritter.close(null);
        }

        /// <summary>
        /// Rectangle geometry when there is no boundary, the boundary polygon when there is one,
        /// and null when both are missing.
        /// </summary>
        private static IExportRasterGeometry GetExportRasterGeometry(ERect rectangle, EPolygon2D boundary)
        {
            if (boundary == null && rectangle != null)
            {
                return new ExportRasterGeometryRect(rectangle);
            }

            if (boundary != null)
            {
                return new ExportRasterGeometryEPolygon2D(boundary);
            }

            return null;
        }

        /// <summary>
        /// Can be null; callers pass it on unchecked.
        /// </summary>
        SimpleGeodesy GetGeodesyCalculator()
        {
            return m_Settings.Geodesy;
        }
    }
}
