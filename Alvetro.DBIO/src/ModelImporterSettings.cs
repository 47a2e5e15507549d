using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using SelroNor;
using Alvetro.Common.Utils;
using Alvetro.Utils;
using Alvetro.MGeodesy;
using Alvetro.DBIO.Filtering;
using Alvetro.GDAL.Raster;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Alvetro.DBIO
{
    /// <summary>
    /// Base container to display DTM import options.
    /// </summary>
    public class ModelImporterSettings
    {
        /// <summary>
        /// Specification of expected functions for a Model-Importer-Settings
        /// </summary>
        public interface IModelImporterSettings
        {
            /// <summary>
            /// Provides an AutoForm Host object (for window content)
            /// </summary>
            /// <returns></returns>
            Host ToAutoFormHost();
            /// <summary>
            /// Text displayed in widow-caption outside the main host control, e.g. import options - ###missmatch CRS warning###
            /// </summary>
            /// <returns></returns>
            string GetAutoFormCaption();
            /// <summary>
            /// To provide updated source transform given potential updated import settings
            /// </summary>
            SourceTransform GetTransform();
            /// <summary>
            /// Optional (null if N/A) - Event to process information happening just before window is closed
            /// </summary>
            void OnClosing(Host h, CancelEventArgs e);
            /// <summary>
            /// Returns main control part of auto-gui-host
            /// </summary>
            Control MF { get; }
        }


        /// <summary>
        /// Behavior which enables auto-gui form to be shown with-in main form by set as owner
        /// </summary>
        public abstract class ModelImporterSettingsBase :Host, IModelImporterSettings
        {
            protected ModelImporterSettingsBase()
            {
            }

            /// <summary>
            /// To be put on auto-gui-form
            /// </summary>
            public abstract void ExposeGui(Handler v);
            public abstract Host ToAutoFormHost();
            public abstract string GetAutoFormCaption();
            public abstract SourceTransform GetTransform();
            public abstract void OnClosing(Host h, CancelEventArgs e);
            public abstract Control MF { get; }
        }

        public class RasterImportSettings : ModelImporterSettingsBase
        {
            private double minZ = double.NaN;
            private double maxZ = double.NaN;

            private bool hasCRS = true;
            private SimpleGeodesy nmCRS;
            private SimpleGeodesy rasterCRS;
            private string userDefinedCrsAsString = "EPSG:4326";
            private RasterCRS userDefinedCrs;

            private RasterDataTypes.RasterResamplingTypes regridMethod;
            /// <summary>
            /// Ger-scaling for bag-export and combined vertical scale for all filters and pre-resampling scaling already part of the import
            /// </summary>
            private SourceTransform crsTransform = new SourceTransform(1, 1, 1);
            /// <summary>
            /// Starts as identity so GetTransform returns only the combined import transform;
            /// nothing shown replaces it.
            /// </summary>
            private SourceTransform combinedRasterImporTransform = new SourceTransform(1,1,1);

            public RasterImportSettings():
                base()
            {
                Initialize();
            }

            /// <summary>
            /// Initializes content given filter specifications and source-transform
            /// </summary>
            /// <param name="rasterImportFilters">filter collection specific to raster-support-functions</param>
            /// <param name="rasterImportTransform">transform which are used as a base for semi-file-sampling</param>
            public RasterImportSettings(List<ScanFilterBase> rasterImportFilters, SourceTransform rasterImportTransform)
                : this()
            {
                // Copied so the ScaleFilter factors folded in below do not change the caller's
                // transform.
                this.combinedRasterImporTransform = new SourceTransform(rasterImportTransform);
                if (rasterImportFilters != null && rasterImportFilters.Any())
                {
                    foreach (ScanFilterBase filter in rasterImportFilters)
                    {
                        // Each ScaleFilter multiplies into zscale, so two filters of 2 and 0.5
                        // leave a combined factor of 1 on top of the incoming zscale.
                        if (filter is ScaleFilter)
                        {
                            double overrideFactor = (filter as ScaleFilter).ZScale;
                            combinedRasterImporTransform.zscale *= overrideFactor;
                        }
                    }
                }
            }

            /// <summary>
            /// Resets the state the fields' initializers already set, but hasCRS ends false here
            /// although its field starts true; this constructor always runs before the filter-aware
            /// one.
            /// </summary>
            private void Initialize()
            {
                this.regridMethod = RasterDataTypes.RasterResamplingTypes.none;
                this.minZ = double.NaN;
                this.maxZ = double.NaN;

                this.hasCRS = false;
                this.nmCRS = null;
                this.rasterCRS = null;
            }

            /// <summary>
            /// Updates Min-Max information given the properties of the underlying raster including vertical transformation - ensuring order always min-max e.g. if the raster has been reflected during transformation
            /// Note this should be called before userdefined update in order to ensure valid representation of the specified userdefined content.
            /// </summary>
            /// <param name="rasterMinZ">minimum value of raster</param>
            /// <param name="rasterMaxZ">maximum vlaue of raster</param>
            public void UpdateAndTransformMinMax(double rasterMinZ, double rasterMaxZ)
            {
                // order might change - hence also order of min-max might change
                // min-max needs correction for pre-transform deciding to apply filters for resampling.
                if ((rasterMinZ < 0 || rasterMaxZ < 0) && combinedRasterImporTransform.zscale > 0 || (rasterMinZ >= 0 || rasterMaxZ >= 0) && combinedRasterImporTransform.zscale < 0)
                {
                    // This branch is taken when the signs of the raster values and the scale
                    // differ. Take zscale = -1 and a raster range of -10..5: the scaled values are
                    // 10 and -5, so minZ becomes -5 and maxZ 10.
                    this.minZ = Math.Min(rasterMaxZ * combinedRasterImporTransform.zscale, rasterMinZ * combinedRasterImporTransform.zscale);
                    this.maxZ = Math.Max(rasterMinZ * combinedRasterImporTransform.zscale, rasterMaxZ * combinedRasterImporTransform.zscale);
                }
                else
                {
                    // Here the scaled values are ordered plainly. Take zscale = 2 and a range of
                    // 1..3: minZ is 2 and maxZ is 6.
                    this.minZ = Math.Min(rasterMinZ * combinedRasterImporTransform.zscale, rasterMaxZ * combinedRasterImporTransform.zscale);
                    this.maxZ = Math.Max(rasterMaxZ * combinedRasterImporTransform.zscale, rasterMinZ * combinedRasterImporTransform.zscale);
                }
            }

            public double MinZ
            {
                get
                {
                    return this.minZ;
                }
            }

            public double MaxZ
            {
                get
                {
                    return this.maxZ;
                }
            }

            /// <summary>
            /// CRS of active navimodel
            /// </summary>
            public SimpleGeodesy NaviModelCRS
            {
                get
                {
                    return this.nmCRS;
                }
                set
                {
                    this.nmCRS = value;
                }
            }

            /// <summary>
            /// Does the loaded raster have CRS information
            /// </summary>
            public bool HasRasterCRS
            {
                get
                {
                    return this.hasCRS;
                }
                set
                {
                    this.hasCRS = value;
                }
            }

            /// <summary>
            /// CRS of raster, which can be mismatched with the CRS of the nm
            /// </summary>
            public SimpleGeodesy RasterCRS
            {
                get
                {
                    return this.rasterCRS;
                }
                set
                {
                    this.rasterCRS = value;
                }
            }

            /// <summary>
            /// Null until a valid EPSG code is applied, and reset to null when applying fails.
            /// </summary>
            public RasterCRS UserdefinedCRS
            {
                get
                {
                    return this.userDefinedCrs;
                }
            }

            public bool HasUserdefinedCRS
            {
                get
                {
                    return this.userDefinedCrs != null;
                }
            }

            public RasterDataTypes.RasterResamplingTypes RegridMethod
            {
                get
                {
                    return this.regridMethod;
                }
                set
                {
                    this.regridMethod = value;
                }
            }

            /// <summary>
            /// Builds the dialog rows. The two CRS strings and the z-range are copied into locals,
            /// so edits to those rows never reach the fields.
            /// </summary>
            public override void ExposeGui(Handler v)
            {
                v.LabelHeader("CRS Information for import");
                // navimodel CRS:
                string activeCrsString = this.GetCRSNaviModel();
                v.String("Active CRS", ref activeCrsString,wantsUndoState:false);

                v.Button("View active CRS as WKT", OnViewActiveCRSAsWKT);

                // raster CRS (or userdefined)
                string rasterCRSString = this.GetCRSRaster();
                v.String("Raster CRS", ref rasterCRSString, wantsUndoState: false);
                v.Button("View raster CRS as WKT", OnViewRasterCRSAsWKT);

                // The user-defined CRS row is only offered when the raster carries no CRS of its
                // own.
                if (this.rasterCRS == null)
                {
                    // userdefined crs:
                    this.userDefinedCrsAsString = this.GetCRSRasterUserdefined();
                    v.String("User defined CRS", ref this.userDefinedCrsAsString, wantsUndoState: true);
                    v.Button("Apply User defined CRS", this.OnApplyUserdefinedCRS);
                }

                // Bound by ref, so the selected method is written straight into regridMethod and
                // later read by RegridMethod.
                v.Combo("Raster re-grid Method", ref this.regridMethod, wantsUndoState: true);

                v.Separator("seperatorRasterInfo");
                v.LabelHeader("Raster Z-range");

                double zmin = this.MinZ;
                v.Double("Raster Z-min", ref zmin, "", 1, null, true, 2);
                double zmax = this.MaxZ;
                v.Double("Raster Z-max", ref zmax, "", 1, null, true, 2);

            }

            /// <summary>
            /// Returns userdefined CRS as EPSG string
            /// </summary>
            /// <returns>EPSG representation of userdefined CRS or empty string if CRS is not set or invalid</returns>
            private string GetCRSRasterUserdefined()
            {
                string crsWKT = string.Empty;
                if (string.IsNullOrEmpty(this.userDefinedCrsAsString))
                {
                    return crsWKT;
                }
                string epsg;
                if (this.UserdefinedCrsIsValid(this.userDefinedCrsAsString, out epsg))
                {
                    crsWKT = epsg;
                }
                return crsWKT;
            }

            /// <summary>
            /// Accepts either a bare integer such as "4326" or "EPSG:4326". For the prefixed form
            /// it drops the first five characters, so the prefix must start the string for the
            /// number to parse. Bare numbers are accepted even when negative.
            /// </summary>
            private bool UserdefinedCrsIsValid(string userdefinedCrs, out string epsgString)
            {
                // This hint text is what is returned when the input is not valid.
                epsgString = "Invalid EPSG CRS, e.g. EPSG:4326";
                // assume just plain numbers, "4326":
                int id;
                if (Int32.TryParse(userdefinedCrs, out id))
                {
                    epsgString = "EPSG:" + id.ToString();
                    return true;
                }

                // hunt for potential EPSG format: EPSG:xxxx
                int epsg;
                if (userdefinedCrs.Contains("EPSG:") 
                    && Int32.TryParse(userdefinedCrs.Remove(0,5), out epsg) && epsg >= 0)
                {
                    epsgString = "EPSG:" + epsg.ToString();
                    return true;
                }
                return false;
            }

            /// <summary>
            /// CRS viewer as WKT
            /// </summary>
            private void OnViewRasterCRSAsWKT()
            {
                if (this.userDefinedCrs != null)
                {
                    this.SimpleCRSViewer(this.userDefinedCrs.GetPrettyWKT(), "User defined raster CRS");
                }
                else
                {
                    this.SimpleCRSViewer(this.rasterCRS?.ToWKT(), "Raster CRS");
                }
            }

            /// <summary>
            /// Creates userDefinedCrs from the text in the dialog row. On any failure it leaves
            /// userDefinedCrs null, so HasUserdefinedCRS reports false.
            /// </summary>
            private void OnApplyUserdefinedCRS()
            {
                string crs = this.userDefinedCrsAsString;
                if (string.IsNullOrEmpty(crs))
                {
                    return;
                }

                int crsEpsg;

                // Drops the first five characters when the text has the "EPSG:" form that
                // GetCRSRasterUserdefined writes back into the row; bare numbers are parsed as is.
                if (Int32.TryParse(crs.StartsWith("EPSG:") ? crs.Remove(0,5) : crs, out crsEpsg))
                {
                    try
                    {
                        // RasterCRS may throw for an EPSG code it does not know. The exception
                        // message is shown to the user instead of being passed on.
                        this.userDefinedCrs = new RasterCRS(crsEpsg);
                    }
                    catch (Exception e)
                    {
                        this.userDefinedCrs = null;
                        EMessageBox.ShowError(e.Message, "CRS Error");
                    }
                }
                else
                {
                    this.userDefinedCrs = null;
                }

            }

            /// <summary>
            /// CRS viewer as WKT
            /// </summary>
            private void OnViewActiveCRSAsWKT()
            {
                SimpleGeodesy crs = this.nmCRS;
                if (crs == null)
                {
                    this.SimpleCRSViewer(null, "Active CRS");
                    return;
                }
                // Converts the model CRS through RasterCRS so that the pretty-printed WKT can be
                // shown. This needs nmCRS to be set.
                RasterCRS rasterCRS = new RasterCRS(crs.ToWKT());
                this.SimpleCRSViewer(rasterCRS.GetPrettyWKT(),"Active CRS");
            }

            /// <summary>
            /// Displays simple CRS viewer showing crs-text, if crs-strings is null or empty, an error message is displayed instead
            /// </summary>
            private void SimpleCRSViewer(string text, string captionText)
            {
                // A null WKT comes from a missing raster CRS or a missing model CRS. It shows an
                // error box instead of an empty viewer.
                if (string.IsNullOrEmpty(text))
                {
                    EMessageBox.ShowError("Undefined or invalid CRS string. Unable to provide a valid display of CRS in WKT.", "Undefined or invalid CRS");
                    return;
                }

                Form epsgViewer = new SimpleTextEditor
                {
                    ReadOnly = true,
                    CanSaveToFile = true,
                    EditorText = TextFormattingReplaceLFwithCRLF(text),
                    MultiLineSupport = true,
                    MultiLineAcceptsReturn = true,
                    MultiLineAcceptsTab = true,
                    Text = captionText
                };

                epsgViewer.ShowDialog();
            }

            /// <summary>
            /// Turns bare LF line breaks into the platform newline so the multi-line editor breaks
            /// lines. Text that already contains the platform newline is left alone.
            /// </summary>
            private string TextFormattingReplaceLFwithCRLF(string text)
            {
                if (text.Contains(Environment.NewLine))
                {
                    // do nothing, the line seperation is already formatted according to standards for the plattform
                    return text;
                }
                else
                {
                    if (text.Contains("\n"))
                    {
                        return text.Replace("\n", Environment.NewLine);
                    }
                    else
                    {
                        return text;
                    }
                }
            }
            /// <summary>
            /// CRS of active nm in WKT style (as string)
            /// </summary>
            /// <returns></returns>
            private string GetCRSNaviModel()
            {
                return this.nmCRS?.ToWKT();
            }

            /// <summary>
            /// CRS of raster (or if not available - user specified) in WKT style as string
            /// </summary>
            /// <returns></returns>
            private string GetCRSRaster()
            {
                string wkt = string.Empty;
                if (this.rasterCRS == null)
                {
                    if (this.userDefinedCrs != null)
                    {
                        wkt = this.userDefinedCrs?.GetPrettyWKT();
                    }
                }
                else
                {
                    wkt = this.rasterCRS?.ToWKT();
                }
                return wkt;
            }

            public override Host ToAutoFormHost()
            {
                return this;
            }

            public override string GetAutoFormCaption()
            {
                if (this.IssueCrsMismatchWarning())
                {
                    return "- Warning CRS mismatch";
                }
                return string.Empty;
            }

            /// <summary>
            /// The combined transform is applied after crsTransform; with the identity crsTransform
            /// the result equals the combined import transform.
            /// </summary>
            public override SourceTransform GetTransform()
            {
                return this.crsTransform * this.combinedRasterImporTransform;
            }

            /// <summary>
            /// Lets the user cancel closing on a CRS mismatch. Answer index 1 is Cancel, and
            /// cancelling keeps the dialog open.
            /// </summary>
            public override void OnClosing(Host h, CancelEventArgs e)
            {
                RasterImportSettings host = h as RasterImportSettings;
                if (host == null)
                {
                    return;
                }
                if (host.IssueCrsMismatchWarning())
                {
                    if (EMessageBox.Show("CRS mismatch detected. Continue importing raster?", "CRS Mismatch", "OK|Cancel", MessageIcon.question, null) == 1)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Without a re-grid method the raster is not warped to the model CRS, so a
                    // mismatch then gets a second confirmation.
                    if (host.RegridMethod == RasterDataTypes.RasterResamplingTypes.none)
                    {
                        if (EMessageBox.Show("In order to apply CRS transformation a re-grid method must be specified (="+host.RegridMethod.ToString()+"). Continue importing raster?", "CRS Mismatch", "OK|Cancel", MessageIcon.question, null) == 1)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                }
            }

            public override Control MF
            {
                get
                {
                    return EMessageBox.MF;
                }
            }

            /// <summary>
            /// flag to identify on-going issue with-respect to incompatibility between CRS for naviation and raster
            /// </summary>
            /// <returns>flag indicating state using routines and information in the class</returns>
            private bool IssueCrsMismatchWarning()
            {
                bool crsIssueExists;
                try
                {
                    RasterCRS nmRasterCRS = new RasterCRS(this.nmCRS.ToWKT());

                    if (this.rasterCRS == null)
                    {
                        // assume missmatch in this situation, user has to interact with-regards to CRS definition.
                        crsIssueExists = true;
                    }
                    else
                    {
                        crsIssueExists = !nmRasterCRS.IsSame(this.rasterCRS.ToWKT());
                    }
                }
                catch
                {
                    // since error occurs it must be in the raster CRS mismatched to valid CRS for the active navimodel.
                    crsIssueExists = true;
                }
                return crsIssueExists;
            }
        }
    }
}
