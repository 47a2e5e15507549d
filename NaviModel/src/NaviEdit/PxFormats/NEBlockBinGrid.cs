/*
 * Shows one imported BinGrid block as a tree node, property grid, info panel, context menu and
 * OpenGL overlay, and exports its perimeters as an ESRI Shapefile. The block's data is read
 * through a database reader that GetNeDbReader creates on first use and caches in dbReader; the
 * BinGrid info read from it backs every view and drawing. The import commands queue a reader
 * command and mark the project settings dirty, so the next DrawGL reloads colours and widths from
 * the global project settings. The tree node and the export both compare the block's CRS with the
 * NaviModel CRS, and the export asks the user to confirm before writing if they differ. Drawing
 * converts metre coordinates to centimetres (×100), and raw GL vertices are also offset by the
 * camera target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text;
using SelroNor;
using static SelroNor.InfoWindow;
using static SelroNor.StatusBulbs;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using NaviModel.ActionItems;
using NaviModel.Pointcloud.Database;
using NaviModel.Workspace;
using Alvetro.MGeodesy;
using Alvetro.MGeodesy.Definitions;
using Alvetro.GDAL.Vector;
using IExportPolylineExtras = NaviModel.PolylineCollectionParameters.IExportPolylineExtras;


namespace NaviModel.NaviEdit.PxFormats
{
    /// <summary>
    /// Block node for a BinGrid: adds display state, import commands and shape export to the shared
    /// NEBlock behaviour.
    /// </summary>
    public class NEBlockBinGrid : NEBlock, IExportPolylineExtras
    {
        /// <summary>
        /// Settings object that colours and widths are copied from; DrawGL replaces it with the
        /// global one after an import marks settings dirty.
        /// </summary>
        private ProjectSettings.NaviEditSettings _navieditSettings;
        /// <summary>
        /// Null until GetNeDbReader is first called; members that read the field directly treat
        /// null as "nothing loaded yet".
        /// </summary>
        private INeDbReader dbReader;
        /// <summary>
        /// Initial display values; the constructor overwrites the colours and widths from user
        /// settings, while the booleans and the modulus keep the values set here.
        /// </summary>
        private bool showGridLines;
        private Color binGridColor = Color.Red;
        private bool showPerimeter = true;
        private bool showPerimeterName = true;
        private int perimeterLineWidth = 5;
        private int gridLineModulus = 200;
        private Color gridLineColor = Color.Yellow;
        private bool showIJAxis = true;
        private bool showIJOrigo = true;
        private Color ijAxisColor = Color.Green;
        private int ijAxisLineWidth = 5;
        private bool showExamplePoints = true;
        private bool showOrthogonalityAxis = true;
        private Color orthogonalityAxisColor = Color.Chartreuse;
        private int orthogonalityAxisWidth = 5;

        /// <summary>
        /// Settings start clean because AssignDefaultSettings has just applied the settings that
        /// were passed in.
        /// </summary>
        public NEBlockBinGrid(NaviEditBlock block, ProjectSettings.NaviEditSettings neSettings)
            : base(block)
        {
            _navieditSettings = neSettings;
            ProjectSettingsAreDirty = false;
            AssignDefaultSettings(_navieditSettings);
        }

        #region Initial values from user settings
        /// <summary>
        /// Copies only the colours and line widths; the show flags and the grid-line modulus are
        /// left as they are.
        /// </summary>
        private void AssignDefaultSettings(ProjectSettings.NaviEditSettings neSettings)
        {
            binGridColor = neSettings.BinGridColor;
            gridLineColor = neSettings.BinGridColorGridLines;
            perimeterLineWidth = neSettings.PerimeterLineWidth;
            ijAxisColor = neSettings.IJAxisColor;
            ijAxisLineWidth = neSettings.IJAxisLineWidth;
            orthogonalityAxisColor = neSettings.OrthogonalityAxisColor;
            orthogonalityAxisWidth = neSettings.OrthogonalityAxisLineWidth;
        }
        /// <summary>
        /// Set by the import commands and cleared in DrawGL once the global settings have been
        /// reapplied.
        /// </summary>
        public bool ProjectSettingsAreDirty { get; set; }
        #endregion

        #region Util stuff
        /// <summary>
        /// Returns the DescriptionAttribute text of the enum value, or its name when it has no such
        /// attribute. It throws for non-enum T and returns an empty string when no defined value
        /// has the same name (for example an undefined numeric value, whose ToString is a number).
        /// </summary>
        private static string GetEnumDescription<T>(T enumItem)
        {
            if (typeof(T).BaseType != typeof(Enum))
            {
                throw new ArgumentException("Type T is not System.Enum");
            }
            var options = new List<string>();
            // Values are matched by their ToString name with an ordinal compare, so the first
            // defined member with that exact name is the one whose attribute is read.
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                if (string.Compare(item.ToString(), enumItem.ToString(), StringComparison.Ordinal) != 0)
                {
                    continue;
                }

                var attributes = (DescriptionAttribute[])(item.GetType().GetField(item.ToString())).GetCustomAttributes(
                    typeof(DescriptionAttribute), false);
                return attributes.Length > 0 ? attributes[0].Description : item.ToString();
            }
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// The base class keeps the block as entry; the cast assumes it is always a NaviEditBlock.
        /// </summary>
        private NaviEditBlock GetNaviEditBlock()
        {
            return (NaviEditBlock)entry;
        }

        /// <summary>
        /// Fills the property grid. The Display section is only added once dbReader exists, and
        /// this method reads the field instead of calling GetNeDbReader, so opening the grid never
        /// creates a reader.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("General");
            var binGridBlock = GetNaviEditBlock();
            dgc.add("Block type", GetEnumDescription(binGridBlock.blockType)).setReadOnly();
            dgc.add("File name", binGridBlock.orgFilename).setDescription("Original file name").setReadOnly();
            dgc.add("Block ID", binGridBlock.ID).setReadOnly();
            dgc.addDoubleReadOnly("Size", binGridBlock.EstimatedSize, "Bytes", 1, "Estimated size of file").setReadOnly();

            if (dbReader != null)
            {
                // Node and example-point counts are shown only when the reader returns BinGrid
                // info.
                IBinGridInfo binGridInfo = dbReader?.GetBinGridInfo();
                if (binGridInfo != null)
                {
                    dgc.add("Node count", binGridInfo.NodeCount).setDescription("Total number of BinGrid nodes")
                        .setReadOnly();
                    dgc.add("Example points count", binGridInfo.ExamplePointCount)
                        .setDescription("Total number of example points").setReadOnly();
                }

                dgc.addCategory("Display");
                // Each second argument is spelled exactly like a member of this class, including
                // case, such as the binGridColor field or the PerimeterLineWidth property.
                dgc.addColor("BinGrid colour", "binGridColor",
                    "BinGrid colour applied to BinGrid nodes in point cloud during import and I, J axis.");
                dgc.addBool("Show perimeter", "showPerimeter", "Show perimeters.");
                dgc.addBool("Show perimeter name", "showPerimeterName", "Show perimeter name(s).");
                dgc.addInt("Perimeter line width", "PerimeterLineWidth", "px", 1,
                    "Orthogonality axis width in pixels (Default=5).");
                dgc.addBool("Show grid lines", "showGridLines",
                    "Assign gridlines based on modulus specification. Grid lines are generated as part of the BinGrid import.");
                dgc.addInt("Grid line modulus", "GridLineModulus", "", 1,
                    "Specify grid display as modulus x, e.g. 100 of I and J. Default=0 for no grid lines.");
                dgc.addColor("Grid line colour", "gridLineColor", "Grid line colour.");
                dgc.addBool("Show I and J origo", "showIJOrigo", "Show I, J origo.");
                dgc.addBool("Show I and J axis", "showIJAxis", "Show I, J axis.");
                dgc.addColor("I and J axis colour", "ijAxisColor", "Colour of the I and J axis.");
                dgc.addInt("I and J axis width", "IJAxisLineWidth", "px", 1,
                    "I and J axis width in pixels (Default=5).");
                dgc.addBool("Show example points", "showExamplePoints", "Show example points.");
                dgc.addBool("Show orthogonality axis", "showOrthogonalityAxis",
                    "Show orthogonality axis. Axis are only displayed in case the orthogonality check is successfully completed, see NaviEdit Report.");
                dgc.addColor("Orthogonality axis colour", "orthogonalityAxisColor",
                    "Colour of the orthogonality axis.");
                dgc.addInt("Orthogonality axis width", "OrthogonalityAxisWidth", "px", 1,
                    "Orthogonality axis width in pixels (Default=5).");
            }
        }

        /// <summary>
        /// Shows the node count on the tree node and adds a warning bulb for each CRS mismatch
        /// between the block and the NaviModel project.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            IBinGridInfo binGridInfo = GetBinGridInfo();
            if (binGridInfo == null)
            {
                return;
            }

            tni.sequenceMessage = "#" + binGridInfo.NodeCount.ToString();

            //Check if all is same geodesy
            SimpleGeodesy neCrs = GetNaviEditBlock().getGeodesy();
            SimpleGeodesy naviCrs = GlobalSingleton.DataModel.GetGeodesy();

            // IsValidCRS returns false only for a null CRS, so the mismatch checks below run only
            // when both CRSs exist.
            if (!IsValidCRS(neCrs, out bool neCrsSupported) || !IsValidCRS(naviCrs, out bool naviCrsSupported))
            {
                return;
            }

            if (!EqualProjection(neCrs, naviCrs, out bool notNull))
            {
                string text = notNull ? "CRS Projection mismatch." : "CRS Projection mismatch with one CRS undefined.";
                tni.status_bulps.Add(StatusBulbs.Type.WARNING, text);
            }

            if (!EqualEllipsoid(neCrs, naviCrs, out notNull))
            {
                string text = notNull ? "CRS Ellipsoid mismatch." : "CRS Ellipsoid mismatch with one CRS undefined.";
                tni.status_bulps.Add(StatusBulbs.Type.WARNING, text);
            }
        }

        /// <summary>
        /// A CRS counts as valid when it is not null; the out flag reports IsSupportedInDotNet and
        /// stays false for null.
        /// </summary>
        private bool IsValidCRS(SimpleGeodesy crs, out bool supportedInCrsRepository)
        {
            supportedInCrsRepository = false;
            if (crs == null)
            {
                return false;
            }

            supportedInCrsRepository = crs.IsSupportedInDotNet;
            return true;
        }

        /// <summary>
        /// Returns true when both CRSs are null or when their reference systems give equal
        /// Projection values under ==. The out flag is set to true only in that second case, and
        /// callers use it to choose the message text.
        /// </summary>
        private bool EqualProjection(SimpleGeodesy crs1, SimpleGeodesy crs2, out bool notNull)
        {
            notNull = false;
            if (crs1 == null && crs2 == null)
            {
                return true;
            }

            var ers1 = crs1?.GetAlvetroReferenceSystem();
            var ers2 = crs2?.GetAlvetroReferenceSystem();

            // Null-conditional access lets a null CRS or reference system compare as a null
            // projection instead of throwing.
            if (ers1?.Projection == ers2?.Projection)
            {
                notNull = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as EqualProjection, applied to the Ellipsoid of each reference system.
        /// </summary>
        private bool EqualEllipsoid(SimpleGeodesy crs1, SimpleGeodesy crs2, out bool notNull)
        {
            notNull = false;
            if (crs1 == null && crs2 == null)
            {
                return true;
            }

            var ers1 = crs1?.GetAlvetroReferenceSystem();
            var ers2 = crs2?.GetAlvetroReferenceSystem();
            if (ers1?.Ellipsoid == ers2?.Ellipsoid)
            {
                notNull = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registers the Shapefile export entry, gated by the LineExportShp program feature.
        /// </summary>
        public void AddExportActionItems(ActionCollection ac)
        {
            ac.Add("ESRI Shape (*.shp)", DataModel.programFeatures.LineExportShp, OnSaveAsShp);
        }

        /// <summary>
        /// The export runs only when a BinGrid with a valid bounding box has been imported and the
        /// user has accepted any CRS warnings.
        /// </summary>
        private void OnSaveAsShp()
        {
            if (BinGridIsImported == false)
            {
                return;
            }

            if (!ValidateAndAcceptCRS())
            {
                return;
            }

            ExportPerimetresAsShapeFile();
        }

        /// <summary>
        /// The EPSG code is checked before the save dialog opens, so the user is not asked for a
        /// file name that could not be written. The code comes from the NaviModel geodesy, not from
        /// the block's own CRS.
        /// </summary>
        private void ExportPerimetresAsShapeFile()
        {
            AlvetroReferenceSystem crs = GlobalSingleton.DataModel.GetGeodesy()?.GetAlvetroReferenceSystem();
            if (crs?.RefSystemEpsg == null)
            {
                EMessageBox.ShowError($"Unable to export P6 perimetres as an ESRI Shape file. No valid EPSG number has been specified.\nPlease verify Geodesy Settings and retry export.", "Export error");
                return;
            }
            int epsg = crs.RefSystemEpsg.Value;
            string fName = EFile.saveFileDialog("ESRI Shape (*.shp)|*.shp",
                GlobalSingleton.DataModel.ExportPath, "FilesExportPath", null);
            if (string.IsNullOrEmpty(fName))
            {
                return;
            }

            // A null or empty perimeter list ends the export with an error, and no file is
            // created.
            List<NeBinGridPerimeter> perimeters = GetBinGridInfo().GetPerimeterList();
            if (perimeters == null || perimeters.Count <= 0)
            {
                EMessageBox.ShowError($"Unable to export P6 perimetres as an ESRI Shape file. No perimetres found. Please verify P6 header definition.", "Export error");
                return;
            }

            GeneratePerimeterShapeFile(fName, epsg, perimeters);
        }

        /// <summary>
        /// Writes one MULTILINESTRING layer with Name and Type string fields, 32 characters wide,
        /// and one feature per perimeter. Any exception is caught and its message is shown in the
        /// error dialog.
        /// </summary>
        private void GeneratePerimeterShapeFile(string fName, int epsgCode, List<NeBinGridPerimeter> perimeterList)
        {
            string err = string.Empty;
            try
            {
                using (VectorFacade vf = new VectorFacade())
                {
                    vf.Create(fName, VectorFacade.DriverNames.ESRI_Shapefile);
                    vf.CreateLayer("P6 Perimetres", VectorFacade.LayerGeometryTypes.MULTILINESTRING, null, epsgCode);

                    // Define layer fields
                    List<VectorFacade.FieldTypeDefinition> fieldDefinitions = new List<VectorFacade.FieldTypeDefinition>();
                    fieldDefinitions.Add(new VectorFacade.FieldTypeDefinition("Name", VectorFacade.FieldTypes.StringField, 32));
                    fieldDefinitions.Add(new VectorFacade.FieldTypeDefinition("Type", VectorFacade.FieldTypes.StringField, 32));
                    vf.CreateLayerFields(fieldDefinitions);

                    // Write features
                    List<List<VectorFacade.FieldItem>> featureRecords = new List<List<VectorFacade.FieldItem>>();
                    List<List<EVector2D>> featurePoints = new List<List<EVector2D>>();
                    foreach (NeBinGridPerimeter perimeter in perimeterList)
                    {
                        List<VectorFacade.FieldItem> feature = new List<VectorFacade.FieldItem>()
                        {
                            new VectorFacade.FieldItem("Name", perimeter.PerimeterName),
                            new VectorFacade.FieldItem("Type", perimeter.PerimeterTypeDescription)
                        };
                        featureRecords.Add(feature);

                        List<EVector2D> perimeterPoints = new List<EVector2D>();
                        foreach (EVector3D v in perimeter.PerimeterPointsList)
                        {
                            // Only X and Y are written; the Z of each perimeter point is dropped.
                            perimeterPoints.Add(new EVector2D(v.x, v.y));
                        }
                        // The end point is appended after the listed points, as in DrawPerimeter,
                        // so both outputs trace the same path.
                        if (perimeter.HasEndPoint)
                        {
                            perimeterPoints.Add(new EVector2D(perimeter.EndPoint));
                        }
                        featurePoints.Add(perimeterPoints);
                    }
                    vf.CreateFeature(featureRecords, featurePoints);
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
            }

            // Success requires both an existing file and an empty error message; a file left over
            // from an earlier export is not enough if this run threw.
            if (System.IO.File.Exists(fName) && string.IsNullOrEmpty(err))
            {
                int res = EMessageBox.Show(fName + " successfully saved.", "Export Completed", "OK|Open containing folder {folder}", MessageIcon.Information);
                // Button indexes follow the order in the button string, so 1 is "Open containing
                // folder".
                if (res == 1)
                {
                    EUtil.OpenFolder(fName);
                }
            }
            else
            {
                EMessageBox.ShowError("Export error " + err + ". File " + fName + " not created.", "Export error");
            }
        }

        /// <summary>
        /// Collects every CRS problem into one message instead of stopping at the first. With no
        /// problems it returns true without a prompt; otherwise it returns true only when the user
        /// picks "Yes", which is button 0.
        /// </summary>
        private bool ValidateAndAcceptCRS()
        {
            SimpleGeodesy neCrs = GetNaviEditBlock().getGeodesy();
            SimpleGeodesy naviCrs = GlobalSingleton.DataModel.GetGeodesy();

            var sb = new System.Text.StringBuilder();
            if (!IsValidCRS(neCrs, out bool neCrsSupported))
            {
                sb.AppendLine("Invalid geodesy specified in NaviEdit.");
            }
            if (!IsValidCRS(naviCrs, out bool naviCrsSupported))
            {
                sb.AppendLine("Invalid geodesy specified in NaviModel.");
            }

            if (!EqualProjection(neCrs, naviCrs, out bool notNull))
            {
                string text = notNull ? "CRS Projection mismatch." : "CRS Projection mismatch with one CRS undefined.";
                sb.AppendLine(text);
            }

            if (!EqualEllipsoid(neCrs, naviCrs, out notNull))
            {
                string text = notNull ? "CRS Ellipsoid mismatch." : "CRS Ellipsoid mismatch with one CRS undefined.";
                sb.AppendLine(text);
            }

            bool accepted = false;
            if (sb.Length > 0)
            {
                accepted = EMessageBox.ShowWarning($"CRS Warnings detected:{Environment.NewLine}{sb.ToString()}{Environment.NewLine}Continue?", "CRS Mismatch", "Yes|No") == 0;
            }
            else
            {
                accepted = true;
            }

            return accepted;
        }

        /// <summary>
        /// The order and conditions here must match OnContextMenuCommand, which identifies items by
        /// counting down from the index left after the base items.
        /// </summary>
        public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add(new System.Windows.Forms.ToolStripSeparator());
            items.Add("Import BinGrid...");
            items.Add("Import BinGrid Meta Data...");

            if (HasNaviEditReport)
            {
                items.Add("View NaviEdit Report...", Functions.GetThemeIcon2("NewFromTemplate").Icon(32));
            }

            if (BinGridIsImported)
            {
                items.Add("Move To (I,J)...");
            }
        }

        /// <summary>
        /// True when the reader exists and the import report StringBuilder holds any text.
        /// </summary>
        private bool HasNaviEditReport
        {
            get
            {
                return dbReader != null && dbReader.GetBinGridInfo().GetBinGridImportReport().Length > 0;
            }
        }
        /// <summary>
        /// Treated as imported when the BinGrid bounding box is valid.
        /// </summary>
        private bool BinGridIsImported
        {
            get
            {
                return dbReader != null && dbReader.GetBinGridInfo().GetBoundingBox().IsValid;
            }
        }

        /// <summary>
        /// Each check compares first and then decrements, so the remaining index selects one item.
        /// Example: if the base leaves 2 and a report exists, the import checks see 2 and 1, the
        /// report check sees 0 and opens the report, and Move To then sees -1. The returned value
        /// is negative once an item here has handled the command.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);
            if (nIndex-- == 0) OnImportBinGridNodes();
            if (nIndex-- == 0) OnImportBinGridNodesMetaData();
            if (HasNaviEditReport)
            {
                if (nIndex-- == 0) OnViewNaviEditReport();
            }
            if (BinGridIsImported)
            {
                if (nIndex-- == 0) OnMoveToIJ();
            }

            return nIndex;
        }

        /// <summary>
        /// Only the first BinGrid definition is used to convert (I,J) to a position; the dialog's
        /// OK handler moves the camera.
        /// </summary>
        private void OnMoveToIJ()
        {
            var bgInfo = GetBinGridInfo();
            if (bgInfo == null)
            {
                return;
            }
            if (bgInfo.HasBinGridDefinition == false)
            {
                return;
            }

            NeBinGridDef firstBinGridDef = bgInfo.GetBinGridDefinition().BinGridList.First();
            var mtij = new MoveToIJ.MoveToIJAuto(firstBinGridDef);
            var dlg = new AutoForm(mtij, "Move To (I,J)", 300, false, null, null, 600);
            dlg.HideResetButton();
            dlg.onOkClick = (AutoForm.Host ahost) =>
            {
                OnMoveToENFromIJ(mtij);
            };
            dlg.ShowDialog(GlobalSingleton.MF);
        }

        private void OnMoveToENFromIJ(MoveToIJ.MoveToIJAuto mtij)
        {
            // The position from the dialog is in metres and the camera target is in centimetres,
            // hence ×100.
            GlobalSingleton.setCameraTarget(new EVector3D(mtij.GetPositionFromIJ()) * 100.0);
        }

        /// <summary>
        /// Queues the metadata import first and then loads the node point cloud, using the colour,
        /// grid-line flag, modulus and grid-line colour held at that moment.
        /// </summary>
        private void OnImportBinGridNodes()
        {
            OnImportBinGridNodesMetaData();
            DatabaseManager.Load(new NeBinGridDataSource(GetNaviEditBlock(), binGridColor, showGridLines, gridLineModulus, gridLineColor));
        }
        private void OnImportBinGridNodesMetaData()
        {
            OnImportBinGridNodesMetaDataAndOldPointCloud();
        }

        /// <summary>
        /// Marks settings dirty so the next DrawGL reloads display settings, then queues a
        /// ReaderHub command for the block's file with the cached reader. The command runs later
        /// through the command manager, not inside this call.
        /// </summary>
        private void OnImportBinGridNodesMetaDataAndOldPointCloud()
        {
            ProjectSettingsAreDirty = true;
            var fName = getPath().asString();
            var bName = GetLabel();
            var cmd = new ReaderHub(fName, null, GetNeDbReader());
            cmd._cmdName = $"Importing BinGrid {bName}";
            GlobalSingleton.CmdManager.AddCommand(cmd);
        }

        /// <summary>
        /// Each width and modulus setter ignores zero or negative values, so setting 0 keeps the
        /// previous value, for example the default 5.
        /// </summary>
        private int OrthogonalityAxisWidth
        {
            set
            {
                if (value <= 0)
                {
                    return;
                }
                orthogonalityAxisWidth = value;
            }
            get
            {
                return orthogonalityAxisWidth;
            }
        }
        private int IJAxisLineWidth
        {
            set
            {
                if (value <= 0)
                {
                    return;
                }
                ijAxisLineWidth = value;
            }
            get
            {
                return ijAxisLineWidth;
            }
        }
        private int GridLineModulus
        {
            set
            {
                if (value <= 0)
                {
                    return;
                }
                gridLineModulus = value;
            }
            get
            {
                return gridLineModulus;
            }
        }
        private int PerimeterLineWidth
        {
            set
            {
                if (value <= 0)
                {
                    return;
                }
                perimeterLineWidth = value;
            }
            get
            {
                return perimeterLineWidth;
            }
        }
        /// <summary>
        /// Creates the reader for this block on first call and reuses it afterwards; every later
        /// read goes through this one instance.
        /// </summary>
        private INeDbReader GetNeDbReader()
        {
            if (dbReader == null)
            {
                dbReader = NEBlockFactory.CreateDbReader(GetNaviEditBlock());
            }
            return dbReader;
        }
        private IBinGridInfo GetBinGridInfo()
        {
            return GetNeDbReader()?.GetBinGridInfo();
        }

        /// <summary>
        /// Adds nothing unless a BinGrid definition exists; then lists the totals, each perimeter
        /// with its bounding box, and the parameters of each grid definition, skipping null
        /// entries.
        /// </summary>
        public override void getInfo(InfoWindowItems iw)
        {
            IBinGridInfo binGridInfo = GetBinGridInfo();
            if (binGridInfo == null)
            {
                return;
            }
            if (binGridInfo.HasBinGridDefinition == false)
            {
                return;
            }

            List<NeBinGridPerimeter> perimeters = binGridInfo.GetPerimeterList();

            iw.addCategory("BinGrid Overview");
            iw.addInt("BinGrid Nodes", binGridInfo.NodeCount);
            iw.addInt("BinGrid Example Points", binGridInfo.ExamplePointCount);
            iw.addInt("BinGrid Perimeters", perimeters.Count);
            foreach (NeBinGridPerimeter perimeter in perimeters)
            {
                if (perimeter == null)
                {
                    continue;
                }
                iw.addCategory("BinGrid Perimeter #" + perimeter.PerimeterNumber);
                iw.addString("Perimeter Name", perimeter.PerimeterName);
                iw.addString("Perimeter Type", perimeter.PerimeterTypeDescription);
                iw.addBoundingBox(perimeter.boundingBox, GlobalSingleton.numDecimals, "Perimeter Bounding Box #" + perimeter.PerimeterNumber);
            }

            foreach (NeBinGridDef binGridDef in binGridInfo.GetBinGridDefinition().BinGridList)
            {
                if (binGridDef == null)
                {
                    continue;
                }

                iw.addCategory("BinGrid Information #" + binGridDef.Number);
                iw.addDouble("Origin I", binGridDef.OriginI);
                iw.addDouble("Origin J", binGridDef.OriginJ);
                iw.addDoubleWithXYUnit("Width I", binGridDef.WidthI);
                iw.addDoubleWithXYUnit("Width J", binGridDef.WidthJ);
                iw.addDouble("Increment I", binGridDef.NodeIncI);
                iw.addDouble("Increment J", binGridDef.NodeIncJ);
                iw.addDoubleWithXYUnit("Origin Easting", binGridDef.OriginEasting);
                iw.addDoubleWithXYUnit("Origin Northing", binGridDef.OriginNorthing);

                // MapBearingJ is stored in radians; the RAD2DEG factor displays it in degrees with
                // a degree sign.
                iw.addDouble("Bearing J", binGridDef.MapBearingJ, Alvetro.Common.MGeometry.Geometry.RAD2DEG, DegAsString());

                string binGridTransformationMethod = GenerateBinGridTransformationMethodString(binGridDef.Method);
                iw.addString("Transformation Method", binGridTransformationMethod);
            }
        }

        /// <summary>
        /// Only the two method codes also handled in DrawIJAxis have a text; any other code gives
        /// the unknown-method text.
        /// </summary>
        private static String GenerateBinGridTransformationMethodString(int transformationMethod)
        {
            if (transformationMethod == 9666)
            {
                return "I = J+90" + DegAsString();
            }
            if (transformationMethod == 1049)
            {
                return "I = J-90" + DegAsString();
            }
            return "I = Unknown Transformation Method";
        }

        private static string DegAsString()
        {
            return "°";
        }

        /// <summary>
        /// Calls GetNeDbReader, so asking for the bounding box creates the reader if it does not
        /// exist yet.
        /// </summary>
        public override EBoundingBox GetBoundingBox()
        {
            IBinGridInfo ski = GetNeDbReader().GetBinGridInfo();
            return ski.GetBoundingBox();
        }

        /// <summary>
        /// Shows the stored import report read-only in a monospaced, non-wrapping editor that can
        /// save it to a file.
        /// </summary>
        private void OnViewNaviEditReport()
        {
            StringBuilder sb = GetNeDbReader().GetBinGridInfo().GetBinGridImportReport();

            var editor = new SimpleTextEditor
            {
                Text = "NaviEdit Report - " + GetNaviEditBlock().name,
                ReadOnly = true,
                EditorFont = new Font(new FontFamily("Courier New"), 12.0f, FontStyle.Regular, GraphicsUnit.Pixel),
                MultiLineWordWrap = false,
                CanSaveToFile = true,
                MultiLineScrollbar = System.Windows.Forms.ScrollBars.Both,
                EditorText = sb.ToString()
            };
            editor.ShowDialog(GlobalSingleton.MF);
        }

        /// <summary>
        /// Reloads the display settings after an import before drawing, so an import picks up
        /// colour and width changes made in the project settings. This reload replaces colours and
        /// widths set earlier through the property grid.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (ProjectSettingsAreDirty)
            {
                _navieditSettings = GlobalSingleton.DataModel.projectSettings.navieditSettings;
                AssignDefaultSettings(_navieditSettings);
                ProjectSettingsAreDirty = false;
            }
            if (showPerimeter)
            {
                DrawPerimeters(Glp);
            }
            if (showGridLines)
            {
                DrawGridlines(Glp);
            }
            if (showIJOrigo || showIJAxis)
            {
                DrawIJAndAxis(Glp);
            }
            if (showExamplePoints || showOrthogonalityAxis)
            {
                DrawExamplePointsAndAxis(Glp);
            }
        }

        /// <summary>
        /// Draws nothing without a grid definition or with no example points; otherwise the points
        /// and the orthogonality axes are each drawn according to their own flag.
        /// </summary>
        private void DrawExamplePointsAndAxis(GLParameters glp)
        {
            IBinGridInfo binGridInfo = GetBinGridInfo();
            if (binGridInfo == null)
            {
                return;
            }
            if (binGridInfo.HasBinGridDefinition == false)
            {
                return;
            }
            NeBinGridExamplePoints examplePoints = binGridInfo.GetBinGridExamplePoints();
            if (examplePoints.ExamplePoinsCount <= 0)
            {
                return;
            }

            if (showExamplePoints)
            {
                DrawExamplePointsAndLabels(glp, examplePoints.ExamplePointList);
            }
            if (showOrthogonalityAxis)
            {
                DrawOrthogonalityAxis(glp, examplePoints);
            }
        }

        /// <summary>
        /// Each of the I, J and K axes is drawn only when the example points provide both its end
        /// points.
        /// </summary>
        private void DrawOrthogonalityAxis(GLParameters glp, NeBinGridExamplePoints examplePoints)
        {
            if(examplePoints.GetIOrthogonaltyAxisPoints(out var fromIExPoint, out var toIExPoint))
            {
                DrawSingleOrthogonalityAxis(glp, fromIExPoint, toIExPoint, "Orthogonality Axis I", orthogonalityAxisColor, orthogonalityAxisWidth);
            }

            if (examplePoints.GetJOrthogonaltyAxisPoints(out var fromJExPoint, out var toJExPoint))
            {
                DrawSingleOrthogonalityAxis(glp, fromJExPoint, toJExPoint, "Orthogonality Axis J", orthogonalityAxisColor, orthogonalityAxisWidth);
            }

            if (examplePoints.GetKOrthogonaltyAxisPoints(out var fromKExPoint, out var toKExPoint))
            {
                DrawSingleOrthogonalityAxis(glp, fromKExPoint, toKExPoint, "Orthogonality Axis K", orthogonalityAxisColor, orthogonalityAxisWidth);
            }
        }

        /// <summary>
        /// Draws a line between two example points and puts its label at the midpoint. For example,
        /// ends at (0,0,0) and (200,400,0) cm give a label at (100,200,0).
        /// </summary>
        private void DrawSingleOrthogonalityAxis(GLParameters glp, NeBinGridExamplePoint fromExPoint, NeBinGridExamplePoint toExPoint, string orthogonalityAxisI, Color axisColor, double axisWidth_px)
        {
            var fromCoord_cm = new EVector3D(fromExPoint.Coordinate * 100.0);
            var toCoord_cm = new EVector3D(toExPoint.Coordinate * 100.0);
            glp.DrawLine(fromCoord_cm, toCoord_cm, axisColor, axisWidth_px);
            var labelCoord = new EVector3D(fromCoord_cm);
            labelCoord += toCoord_cm;
            labelCoord *= 0.5;
            glp.DrawStringClustered(labelCoord, () => orthogonalityAxisI, null, null, 3);
        }

        /// <summary>
        /// Each example point is drawn as a gray sphere of size 1.0 with its name, between the
        /// camera-light begin and end calls.
        /// </summary>
        private static void DrawExamplePointsAndLabels(GLParameters glp, List<NeBinGridExamplePoint> expList)
        {
            EVector3D eyeToTarget = glp.Camera.TargetENZ_cm;

            glp.CameraLightBeg();
            eGl.PushMatrix();
            eGl.glColor(Color.Gray);
            foreach (var point in expList)
            {
                var p = new EVector3D(point.Coordinate * 100.0);
                glp.DrawSphereManip(p, 1.0);
                glp.DrawStringClustered(p, () => point.Name, null, null, 2);
            }
            eGl.PopMatrix();
            glp.CameraLightEnd();
        }

        /// <summary>
        /// Uses only the first grid definition. Its origin easting and northing are placed at Z 0
        /// and scaled to centimetres, and nothing is drawn when that vector is not valid.
        /// </summary>
        private void DrawIJAndAxis(GLParameters glp)
        {
            IBinGridInfo binGridInfo = GetBinGridInfo();
            if (binGridInfo == null)
            {
                return;
            }
            if (binGridInfo.HasBinGridDefinition == false)
            {
                return;
            }

            NeBinGridDef binGridDef = binGridInfo.GetBinGridDefinition().BinGridList.First();
            EVector3D binGridMinIJOrigoENZ_cm = new EVector3D(new EVector3D(binGridDef.OriginEasting, binGridDef.OriginNorthing, 0.0) * 100.0);
            if (EVector3D.isValid(binGridMinIJOrigoENZ_cm) == false)
            {
                return;
            }

            if (showIJAxis)
            {
                DrawIJAxis(glp, binGridMinIJOrigoENZ_cm, binGridDef, ijAxisColor, ijAxisLineWidth);
            }
            if (showIJOrigo)
            {
                glp.DrawSphereManip(binGridMinIJOrigoENZ_cm, 1);
            }
        }

        private void DrawGridlines(GLParameters glp)
        {
            int gmod = gridLineModulus;
        }

        /// <summary>
        /// A null or empty perimeter list draws nothing.
        /// </summary>
        private void DrawPerimeters(GLParameters glp)
        {
            List<NeBinGridPerimeter> perimeters = GetBinGridInfo()?.GetPerimeterList();
            if (perimeters == null)
            {
                return;
            }
            if (perimeters.Count <= 0)
            {
                return;
            }
            foreach (NeBinGridPerimeter perimeter in perimeters)
            {
                DrawPerimeter(glp, perimeter);
            }
        }

        /// <summary>
        /// Draws one perimeter as a line strip coloured by its type number; a perimeter needs at
        /// least two points to be drawn.
        /// </summary>
        private void DrawPerimeter(GLParameters glp, NeBinGridPerimeter binGridPerimeter)
        {
            if (binGridPerimeter == null)
            {
                return;
            }
            // The label step below reads the first point, so this check also guarantees the list
            // is not empty there.
            if (binGridPerimeter.Count <= 1)
            {
                return;
            }
            List<EVector3D> pList = binGridPerimeter.PerimeterPointsList;

            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.HintBit);

            EVector3D eyeToTarget = glp.Camera.TargetENZ_cm;

            eGl.PushMatrix();
            eGl.glColor(GetPerimeterColorFromTypeNumber(binGridPerimeter.PerimeterTypeNumber));
            eGl.LineWidth(perimeterLineWidth);
            eGl.BeginLineStrip();
            foreach (var p in pList)
            {
                // Raw GL vertices are given relative to the camera target. For example, a point at
                // x = 1000 m becomes 100000 cm, and with the target at 99950 cm it is drawn at 50.
                eGl.glVertex(p.x * 100.0 - eyeToTarget.x, p.y * 100.0 - eyeToTarget.y, p.z * 100.0 - eyeToTarget.z);
            }
            if (binGridPerimeter.HasEndPoint)
            {
                EVector3D p = binGridPerimeter.EndPoint;
                eGl.glVertex(p.x * 100.0 - eyeToTarget.x, p.y * 100.0 - eyeToTarget.y, p.z * 100.0 - eyeToTarget.z);
            }
            eGl.End();

            if (showPerimeterName)
            {
                // The label takes an absolute centimetre position, so unlike the vertices it is
                // not offset by the camera target.
                var p = new EVector3D(pList.First() * 100.0);

                glp.DrawStringClustered(p, () => binGridPerimeter.PerimeterName, null, null, 5);
            }

            eGl.PopMatrix();
            eGl.PopAttributes();
        }

        /// <summary>
        /// Perimeter colours come from the current NaviEdit settings, keyed by perimeter type
        /// number.
        /// </summary>
        private Color GetPerimeterColorFromTypeNumber(int perimeterTypeNumber)
        {
            return _navieditSettings.GetPerimeterColorFromNumber(perimeterTypeNumber);
        }

        public static void DrawIJAxis(GLParameters Glp, EVector3D p_cm, NeBinGridDef def, Color axisColor, int axisWidth_px = 5)
        {
            string IStr = GenerateBinGridTransformationMethodString(def.Method);
            string JStr = "J";

            EVector3D eyeToTarget = Glp.Camera.TargetENZ_cm;
            double len_cm = Glp.Camera.LogicSize_cm(50, p_cm);

            var p1 = Glp.Camera.ProjectToScreen(p_cm);

            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.HintBit);
            eGl.glColor(axisColor);
            eGl.LineWidth(axisWidth_px);
            // Moves the GL origin to the axis origin relative to the camera target, so the
            // vertices below are in local axis coordinates.
            eGl.glTranslate(p_cm.x - eyeToTarget.x, p_cm.y - eyeToTarget.y, p_cm.z - eyeToTarget.z);
            // The bearing is converted from radians to degrees and applied as 360 − angle about Z.
            // For example, 0.5236 rad gives about 30° and a rotation of 330°.
            double angle = def.MapBearingJ * Alvetro.Common.MGeometry.Geometry.RAD2DEG;
            eGl.Rotate(360 - angle, 0.0, 0.0, 1.0);
            eGl.BeginLines();
            //J Axis
            eGl.glVertex(0f, 0f, 0f);
            eGl.glVertex(0.0, len_cm, 0.0);
            var Jpos_cm = new EVector3D(p_cm);
            var jVec = new EVector2D(0, len_cm);
            // The label positions are built in absolute coordinates and turned by the same 360 −
            // angle, so each label sits at the end of its rotated axis line.
            jVec.rotateDEG(360 - angle);
            Jpos_cm += jVec;


            //I axis
            var Ipos_cm = new EVector3D(p_cm);
            if (def.Method == 1049)     //Counterclockwise
            {
                eGl.glVertex(0f, 0f, 0f);
                eGl.glVertex(-len_cm, 0.0, 0.0);

                var iVec = new EVector2D(-len_cm, 0);
                iVec.rotateDEG(360 - angle);
                Ipos_cm += iVec;
            }
            else if (def.Method == 9666)    //Clockwise
            {
                eGl.glVertex(0f, 0f, 0f);
                eGl.glVertex(len_cm, 0.0, 0.0);

                var iVec = new EVector2D(len_cm, 0);
                iVec.rotateDEG(360 - angle);
                Ipos_cm += iVec;
            }
            else
            {
                // Replaces the text from GenerateBinGridTransformationMethodString with the same
                // unknown-method text.
                IStr = "I = Unknown Transformation Method";
            }

            eGl.End();
            // Labels are drawn after End so they are not sent as part of the GL line batch.
            Glp.DrawStringClustered(Jpos_cm, () => JStr, null, null, 5);
            Glp.DrawStringClustered(Ipos_cm, () => IStr, null, null, 5);
            eGl.PopAttributes();
            eGl.PopMatrix();
        }
    }
}
