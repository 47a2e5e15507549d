/*
 * Works out per-axis import scale factors from the first file of a selection. When that file's
 * extension is in the listed set (and, in the list version, when it has no CRS with a Z axis), the
 * X, Y and Z scales come from a dialog or from stored options, depending on srcImportOptions;
 * otherwise they stay 1. Z is then multiplied by the orientation sign and the project's
 * positive-up scale. The list version finally multiplies that shared transform by each file's own
 * CRS-derived scaling. Only the first file can trigger the dialog, so one call asks the user at
 * most once.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.Utils;
using Alvetro.GDAL.CRS;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using static Alvetro.Utils.EUtil;

namespace NaviModel
{
    public class ScaleFinder
    {
        /// <summary>
        /// Termporary logic based on: Navimodel Options/Import. If Default it uses that (same for all) else it ask for Global project scale factors. And if that
        /// are not set from options/general setting for this project are used. Transfromation[1,1,1]
        /// </summary>
        public static SourceTransform GetSourceImportInfoFromUserOnce(IEnumerable<EFileInfo> files)
        {
            NaviModelOptions.GeneralSettings.sourceImportOptions srcImportOptions = GlobalSingleton.NaviModelOptions.GetGeneralSettings().srcImportOptions;
            // This factor is applied to Z only, after the orientation sign.
            double scaleToMetre = GlobalSingleton.getPositiveUpScale();
            double zOrientationScale = 1.0;
            double xScale = 1.0;
            double yScale = 1.0;
            double zScale = 1.0;

            EFileInfo file = files.FirstOrDefault();
            if (file == null)
            {
                // With no files there is nothing to inspect, so the project-unit-to-metre
                // transform is used.
                return EUtil.GetImportTransformFromProjectUnitToMeter();
            }

            // Extensions outside the list skip both branches and keep scales of 1.
            if (isUserScale(file.FileExtension, out IScaleFromUser userScaling))
            {
                // In AskUser mode the dialog is shown. Its "Remember choices" box can switch the
                // stored mode to UseDefault for later imports.
                if (srcImportOptions == NaviModelOptions.GeneralSettings.sourceImportOptions.AskUser)
                {
                    SourceImportInfo sourceInfo = userScaling.GetUserImportInfo();
                    zOrientationScale = sourceInfo.zOrientationScale;
                    xScale = sourceInfo.xyScale;
                    yScale = sourceInfo.xyScale;
                    zScale = sourceInfo.zScale;
                }
                else if (srcImportOptions == NaviModelOptions.GeneralSettings.sourceImportOptions.UseDefault)
                {
                    // Any option value other than AskUser and UseDefault keeps all scales at 1.
                    GetImportInfo(out zOrientationScale, out xScale, out yScale, out zScale);
                }
            }

            // Example: a Height source with Z in metres has orientation -1 and zScale 1, so the
            // final Z is -1 times scaleToMetre.
            zScale *= zOrientationScale;
            zScale *= scaleToMetre;
            return new SourceTransform(xScale, yScale, zScale);
        }
        /// <summary>
        /// Termporary logic based on: Navimodel Options/Import. If Default it uses that (same for all) else it ask for Global project scale factors. And if that
        /// are not set from options/general setting for this project are used. Transfromation[1,1,1]
        /// </summary>
        public static List<SourceTransform> GetSourceImportInfoFromUser(IEnumerable<EFileInfo> files, string projectCrsInWkt = "")
        {
            double scaleToMetre = GlobalSingleton.getPositiveUpScale();
            // Count() enumerates files once only to size the list.
            List <SourceTransform> sourceTransformFromUser = new List<SourceTransform>(files.Count());

            NaviModelOptions.GeneralSettings.sourceImportOptions srcImportOptions = GlobalSingleton.NaviModelOptions.GetGeneralSettings().srcImportOptions;

            SourceTransform initialUserTransform;

            EFileInfo file = files.FirstOrDefault();
            if (file == null)
            {
                initialUserTransform = EUtil.GetImportTransformFromProjectUnitToMeter();
            }
            else
            {
                double zOrientationScale = 1.0;
                double xScale = 1.0;
                double yScale = 1.0;
                double zScale = 1.0;

                // A first file with a usable Z axis in its CRS skips the user scaling, because its
                // per-file CRS transform below supplies the scales.
                bool hasCRS = CheckFirstFileHavingCRS(file);
                if (isUserScale(file.FileExtension, out IScaleFromUser userScaling) && !hasCRS)
                {
                    if (srcImportOptions == NaviModelOptions.GeneralSettings.sourceImportOptions.AskUser)
                    {
                        SourceImportInfo sourceInfo = userScaling.GetUserImportInfo();
                        zOrientationScale = sourceInfo.zOrientationScale;
                        xScale = sourceInfo.xyScale;
                        yScale = sourceInfo.xyScale;
                        zScale = sourceInfo.zScale;
                    }
                    else if (srcImportOptions == NaviModelOptions.GeneralSettings.sourceImportOptions.UseDefault)
                    {
                        GetImportInfo(out zOrientationScale, out xScale, out yScale, out zScale);
                    }
                }

                zScale *= zOrientationScale;
                zScale *= scaleToMetre;
                initialUserTransform = new SourceTransform(xScale, yScale, zScale);
            }

            // Each file starts from a copy of the shared transform and is multiplied by its own
            // CRS scaling. A file without CRS info multiplies by 1,1,1. With no files the returned
            // list is empty.
            foreach (EFileInfo singleFile in files)
            {
                SourceTransform crsTransform = GetFileCrsTransform(projectCrsInWkt, singleFile);
                SourceTransform transform = new SourceTransform(initialUserTransform);
                transform *= crsTransform;
                sourceTransformFromUser.Add(transform);
            }

            return sourceTransformFromUser;
        }

        /// <summary>
        /// Returns 1,1,1 unless the file carries a CRS. A mismatch with the project CRS is only
        /// logged; coordinates are never reprojected.
        /// </summary>
        private static SourceTransform GetFileCrsTransform(string projectCrsInWkt, EFileInfo file)
        {
            SourceTransform fileCrsTransform = new SourceTransform(1d, 1d, 1d);
            if (file.HasCrsInfo)
            {
                string fileCrsInWkt = file.GetCrsInfoAsWkt();

                try
                {
                    CRSReference fileCrs = new CRSReference(fileCrsInWkt);
                    CRSReference projectCrs = new CRSReference(projectCrsInWkt);

                    if (!fileCrs.IsSame(projectCrs))
                    {
                        GlobalSingleton.LogError($"Warning - Potential CRS mismatch between {file.fn} and the project Geodesy (Transformation is currently not supported). Please verify import.");                        
                    }

                    //Assume file is X: Easting, Y: Northing, Z: Up (like example with a IDTM90.wkt) 
                    double xyScaling = fileCrs.GetAxisXYScaling(out string xyAxis);

                    // An inverted Z axis flips the sign: a Z scaling of 1 on an inverted axis
                    // gives -1.
                    if (fileCrs.TryGetAxisZScaling(out double zScaling, out bool zAxisInverted))
                    {
                        fileCrsTransform.xscale = xyScaling;
                        fileCrsTransform.yscale = xyScaling;
                        fileCrsTransform.zscale = zScaling * (zAxisInverted ? -1 : 1);
                    }
                    else
                    {
                        // Without Z axis information only XY is scaled and Z keeps 1.
                        fileCrsTransform.xscale = xyScaling;
                        fileCrsTransform.yscale = xyScaling;
                        fileCrsTransform.zscale = 1;
                    }
                }
                catch(Exception ex)
                {
                    // A throw happens before any scale is assigned, so a failed file keeps 1,1,1.
                    GlobalSingleton.LogError($"Failed to extract CRS info from file: {file.fn} that has this WKT registered inside: {fileCrsInWkt} with this error message: {ex.Message}");
                }
            }
            return fileCrsTransform;
        }

        private static bool CheckFirstFileHavingCRS(EFileInfo efile)
        {
            // Reads the WKT without checking HasCrsInfo. An empty result gives false.
            string fileCrsInWkt = efile.GetCrsInfoAsWkt();
            try
            {
                // True only when the WKT parses and yields a Z scaling. Parse errors are logged
                // and give false.
                return !string.IsNullOrEmpty(fileCrsInWkt) && (new CRSReference(fileCrsInWkt).TryGetAxisZScaling(out double zScaling, out bool zAxisInverted));
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogError($"Failed to extract CRS info from file: {efile.fn} that has this WKT registered inside: {fileCrsInWkt} with this error message: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The first out parameter is the orientation sign, matching the order at the call sites.
        /// AlwaysHeight gives -1, and every other convention keeps 1.
        /// </summary>
        public static void GetImportInfo(out double scale_to_depth, out double scaleXtoMeters, out double scaleYtoMeters, out double scaleZtoMeters)
        {
            scale_to_depth = 1;
            NaviModelOptions.GeneralSettings options = GlobalSingleton.NaviModelOptions.GetGeneralSettings();
            if (options.importZConvention == NaviModelOptions.GeneralSettings.zConventionModes.AlwaysDepth)
                scale_to_depth = 1.0;
            if (options.importZConvention == NaviModelOptions.GeneralSettings.zConventionModes.AlwaysHeight)
                scale_to_depth = -1.0;

            // X and Y both use importUnitXY. Z uses importUnitZ through the same conversion.
            scaleXtoMeters = UnitScheme.GetXYScale2Meters(options.importUnitXY);
            scaleYtoMeters = UnitScheme.GetXYScale2Meters(options.importUnitXY);
            scaleZtoMeters = UnitScheme.GetXYScale2Meters(options.importUnitZ);
        }

        /// <summary>
        /// Compares the lower-cased extension, so ".LAS" matches ".las". Each listed extension gets
        /// the dialog-backed scaler, which builds its form in its constructor even if the dialog is
        /// never shown.
        /// </summary>
        private static bool isUserScale(string extension, out IScaleFromUser userScaling)
        {
            if (extension.ToLowerInvariant() == ".las")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }
            if (extension.ToLowerInvariant() == ".laz")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }
            if (extension.ToLowerInvariant() == ".xyz")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }
            if (extension.ToLowerInvariant() == ".txt")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }
            if (extension.ToLowerInvariant() == ".dxf")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".dwg")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".dgn")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".ply")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".3ds")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".fbx")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".obj")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".stp")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".step")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".tif")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".tiff")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }

            if (extension.ToLowerInvariant() == ".asc")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }
            if (extension.ToLowerInvariant() == ".bag")
            {
                userScaling = new ScaleFromUserDepthHeightXYZUnits();
                return true;
            }



            // Any other extension gets the scaler that returns 1,1,1, and false tells callers to
            // skip user scaling.
            userScaling = new ScaleFromUserDepthHeightNull();
            return false;
        }

        
    }
}
