/*
 * Form host that collects the settings for visualising one or more files: rows of a file table,
 * horizontal and vertical coordinate reference systems picked from two tables, a file type, and
 * either a colour or a data type and colour map. ExposeGui rebuilds the controls from the current
 * field values, so a change of file type swaps the controls shown. The click handlers open list
 * dialogs that update the selection indices. GetParameters then turns the fields into a
 * VisualisationParameters object, reading type names from static lists on AbsoluteOcean through
 * the current indices.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel.AbsoluteOcean
{
    public class VisualiseFileUI : SelroNor.AutoForm.Host
    {
        /// <summary>
        /// Placeholder shown while zero or several files are selected; a single selected file
        /// replaces it with that file's name.
        /// </summary>
        private string visualisationName = "<filename(s)>";
        private string fileSelectionMessage = "No files selected";
        private System.Drawing.Color dataColor = System.Drawing.Color.Red;
        private List<string> fileHeader = new List<string>();
        private List<List<string>> fileData = new List<List<string>>();
        private List<string> hzCrsHeader = new List<string>();
        private List<string> vertCrsHeader = new List<string>();
        private List<List<string>> horizontalCRS = new List<List<string>>();
        private List<List<string>> verticalCRS = new List<List<string>>();
        /// <summary>
        /// Row indices into fileData from the multi-select dialog; this becomes null if the dialog
        /// returns null.
        /// </summary>
        private List<int> fileSelection = new List<int>();
        /// <summary>
        /// Row indices into horizontalCRS and verticalCRS, both starting at the first row.
        /// </summary>
        private int horizontalCRSSelection = 0;
        private int verticalCRSSelection = 0;
        /// <summary>
        /// True only while exactly one file is selected; it makes the name field editable and lets
        /// GetParameters pass the name on.
        /// </summary>
        private bool editName = false;


        /// <summary>
        /// Data product type selection
        /// </summary>
        private AbsoluteOcean.AOFileType fileType = AbsoluteOcean.AOFileType.PointCloud;
        /// <summary>
        /// Each file type keeps its own type and colour index into the AbsoluteOcean lists, so
        /// switching the file type away and back restores the earlier choices.
        /// </summary>
        private int pointCloudTypePointer = 0;
        private int taggedImageTypePointer = 0;
        private int pointCloudColourPointer = 0;
        private int taggedImageColourPointer = 0;


        /// <summary>
        /// Maps the file type and its index to an entry of AbsoluteOcean.PointCloudType or
        /// TaggedImageType. Example: PointCloud with index 1 and a three-entry list returns the
        /// second entry. Returns "vector" for vectors, and an empty string when the list is null or
        /// the index is out of range.
        /// </summary>
        public string GetDataProductType()
        {
            // PointCloud file type
            if (this.fileType == AbsoluteOcean.AOFileType.PointCloud)
            {
                // Check if we have any data product types
                if (AbsoluteOcean.PointCloudType != null)
                {
                    // Check if we are within bounds
                    if (this.pointCloudTypePointer >= 0 && this.pointCloudTypePointer < AbsoluteOcean.PointCloudType.Count)
                    {
                        return AbsoluteOcean.PointCloudType[this.pointCloudTypePointer];
                    }
                }
            }
            // TaggedImage file type
            else if (this.fileType == AbsoluteOcean.AOFileType.TaggedImage)
            {
                // Check if we have any data product types
                if (AbsoluteOcean.TaggedImageType != null)
                {
                    // Check if we are within bounds
                    if (this.taggedImageTypePointer >= 0 && this.taggedImageTypePointer < AbsoluteOcean.TaggedImageType.Count)
                    {
                        return AbsoluteOcean.TaggedImageType[this.taggedImageTypePointer];
                    }
                }
            }
            // Vector file type
            else if (this.fileType == AbsoluteOcean.AOFileType.Vector)
            {
                // This file type is simple
                return "vector";
            }
            // Return empty string
            return string.Empty;
        }

        /// <summary>
        /// Same lookup as GetDataProductType, but against the colour lists, with "other" for
        /// vectors.
        /// </summary>
        public string GetDataProductSubType()
        {
            // PointCloud file type
            if (this.fileType == AbsoluteOcean.AOFileType.PointCloud)
            {
                // Check if we have any data product types
                if (AbsoluteOcean.PointCloudColour != null)
                {
                    // Check if we are within bounds
                    if (this.pointCloudColourPointer >= 0 && this.pointCloudColourPointer < AbsoluteOcean.PointCloudColour.Count)
                    {
                        return AbsoluteOcean.PointCloudColour[this.pointCloudColourPointer];
                    }
                }
            }
            // TaggedImage file type
            else if (this.fileType == AbsoluteOcean.AOFileType.TaggedImage)
            {
                // Check if we have any data product types
                if (AbsoluteOcean.TaggedImageColour != null)
                {
                    // Check if we are within bounds
                    if (this.taggedImageColourPointer >= 0 && this.taggedImageColourPointer < AbsoluteOcean.TaggedImageColour.Count)
                    {
                        return AbsoluteOcean.TaggedImageColour[this.taggedImageColourPointer];
                    }
                }
            }
            // Vector file type
            else if (this.fileType == AbsoluteOcean.AOFileType.Vector)
            {
                // Sub type is not relevant
                return "other";
            }
            // Return empty string
            return string.Empty;
        }

        /// <summary>
        /// The tables are kept by reference, not copied. Each CRS row is read at column 1 for its
        /// numeric code and at column 2 for the label shown on the form.
        /// </summary>
        public VisualiseFileUI(
            string destinationDirectory,
            List<string> fileHeader,
            List<List<string>> fileData,
            List<string> hzCrsHeader,
            List<List<string>> horizontalCRS,
            List<string> vertCrsHeader,
            List<List<string>> verticalCRS)
        {
            this.fileHeader = fileHeader;
            this.fileData = fileData;
            this.hzCrsHeader = hzCrsHeader;
            this.horizontalCRS = horizontalCRS;
            this.vertCrsHeader = vertCrsHeader;
            this.verticalCRS = verticalCRS;
        }

        public List<int> GetSelectedFiles()
        {
            return this.fileSelection;
        }

        public AbsoluteOcean.AOFileType FileType
        {
            get
            {
                return this.fileType;
            }
        }

        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            // Check if more than one file has been selected
            if (!(this.fileSelection is null) && this.fileSelection.Count <= 1)
            {
                // The name field appears only while at most one file is selected, and it is
                // editable only when editName is set.
                v.String("Visualisation Name", ref this.visualisationName, null, this.editName, null, true);
            }

            v.StringButtonsReadOnly("Files selection", new string[] { "..." }, () => this.fileSelectionMessage, (x) => this.onFileSelectClick(x), null, null, () => VisualiseFileUI.error);

            v.Separator("Geodesy");
            // The shown text is column 2 of the selected CRS row.
            v.StringButtonsReadOnly("Horizontal CRS", new string[] { "..." }, () => this.horizontalCRS[this.horizontalCRSSelection][2], (x) => this.onHorizontalCRSSelectClick(x), null, null, () => VisualiseFileUI.error);
            v.StringButtonsReadOnly("Vertical CRS", new string[] { "..." }, () => this.verticalCRS[this.verticalCRSSelection][2], (x) => this.onVerticalCRSSelectClick(x), null, null, () => VisualiseFileUI.error);

            v.Separator("Data");
            v.Combo("File Type", ref this.fileType, true, true, null, true);
            // Picks which controls appear; any file type other than Vector and PointCloud falls to
            // the tagged image controls.
            if (this.fileType == AbsoluteOcean.AOFileType.Vector)
            {
                v.Color("Vector Colour", ref this.dataColor);
            }
            else if (this.fileType == AbsoluteOcean.AOFileType.PointCloud)
            {
                v.Combo("Data Type", ref this.pointCloudTypePointer, AbsoluteOcean.PointCloudType, true);
                v.Combo("Colour Map", ref this.pointCloudColourPointer, AbsoluteOcean.PointCloudColour, true);
            }
            else
            {
                v.Combo("Data Type", ref this.taggedImageTypePointer, AbsoluteOcean.TaggedImageType, true);
                v.Combo("Colour Map", ref this.taggedImageColourPointer, AbsoluteOcean.TaggedImageColour, true);
            }

        }

        /// <summary>
        /// Copies fileSelection, so later clicks do not change the returned parameters; a null
        /// selection becomes an empty list.
        /// </summary>
        public AbsoluteOcean_DataModel.VisualisationParameters GetParameters()
        {
            // Each CRS code is parsed from column 1 of the selected row; an out-of-range index or
            // a non-numeric value gives 0.
            AbsoluteOcean_DataModel.VisualisationParameters result = new AbsoluteOcean_DataModel.VisualisationParameters
            {
                SelectedFileIndex = this.fileSelection is null ? new List<int>() : new List<int>(this.fileSelection),
                FileHorizontalCRS = this.horizontalCRS.Count > this.horizontalCRSSelection ?
                int.TryParse(this.horizontalCRS[this.horizontalCRSSelection][1], out int hrzEPSG) ? hrzEPSG : 0 : 0,
                FileVerticalCRS = this.verticalCRS.Count > this.verticalCRSSelection ?
                int.TryParse(this.verticalCRS[this.verticalCRSSelection][1], out int verEPSG) ? verEPSG : 0 : 0,
                DataProductType = this.GetDataProductType(),
                DataProductSubType = this.GetDataProductSubType(),

            };
            // Check if only one file has been selected
            if (!(this.fileSelection is null) && this.fileSelection.Count == 1 && this.editName)
            {
                // The name is passed only for a single selected file; otherwise VisualisationName
                // keeps its default.
                result.VisualisationName = this.visualisationName;
            }
            // Check if vector file type
            if (this.fileType == AbsoluteOcean.AOFileType.Vector)
            {
                // Colour as a six-digit hex RGB string with alpha dropped; the default red gives
                // "#FF0000".
                result.VectorColour = string.Format("#{0:X2}{1:X2}{2:X2}", this.dataColor.R, this.dataColor.G, this.dataColor.B);
            }
            return result;
        }

        /// <summary>
        /// A result of -1 from the dialog leaves the earlier choice in place.
        /// </summary>
        private void onHorizontalCRSSelectClick(int i)
        {
            // Open another list window to confirm the selection
            int selection = Alvetro.Utils.EUtil.listSelect(this.hzCrsHeader, this.horizontalCRS, "Select Horizontal CRS", 0, ColumnHeaderAutoResizeStyle.HeaderSize, null, null, null, "", null);

            // Validate selection
            if (selection != -1)
            {
                this.horizontalCRSSelection = selection;
            }
        }

        private void onVerticalCRSSelectClick(int i)
        {
            // Open another list window to confirm the selection
            int selection = Alvetro.Utils.EUtil.listSelect(this.vertCrsHeader, this.verticalCRS, "Select Vertical CRS", 0, ColumnHeaderAutoResizeStyle.HeaderSize, null, null, null, "", null);

            // Validate selection
            if (selection != -1)
            {
                this.verticalCRSSelection = selection;
            }
        }

        private void onFileSelectClick(int i)
        {
            // Passes the current selection in as the preselection and replaces it with whatever
            // comes back.
            this.fileSelection = Alvetro.Utils.EUtil.listSelectMultiple(this.fileHeader, this.fileData, "Select files for download", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, this.fileSelection, null, "");

            // A double check
            if (this.fileSelection is null || this.fileSelection.Count == 0)
            {
                // Resetting the name and editName here keeps GetParameters from passing on a stale
                // name.
                this.fileSelectionMessage = "No files selected";
                this.visualisationName = "<filename(s)>";
                this.editName = false;
                return;
            }
            this.fileSelectionMessage = this.fileSelection.Count.ToString() + " file(s) selected for visualisation";
            // Check for one visualisation only
            if (this.fileSelection.Count == 1)
            {
                this.editName = true;
                // Column 0 of the chosen row holds a path, and only its file name is kept, so
                // "surveys/run1.las" becomes "run1.las".
                this.visualisationName = System.IO.Path.GetFileName(this.fileData[this.fileSelection[0]][0]);
            }
            else
            {
                this.editName = false;
                this.visualisationName = "<filename(s)>";
            }
        }

        /// <summary>
        /// Empty error text returned to every read-only field on the form.
        /// </summary>
        private static string error = string.Empty;
    }
}
