/*
 * Builds and runs a modal "About" form for a given product. The constructors store the product, an
 * optional extra detail row or a key, then call Initialize, which loads the shared version info
 * and then fills the form in a fixed order: the "..." menu, the background image, the optional
 * logo, the header labels and the detail grid. Only after every row is in the grid does the form
 * height get fitted to it. The menu handlers open links or files via the process helper, build a
 * support e-mail and show message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Utils.AboutBox.Resources;
using Alvetro.MGeodesy.Definitions;

namespace Alvetro.Utils.AboutBox
{
    public partial class SharedAboutBoxModern : System.Windows.Forms.Form
    {
        /// <summary>
        /// Taken from ProductVersionInfo.Global in Initialize. It must be set before any other
        /// setup step runs, because the menu, background, logo, labels and detail rows all read it.
        /// </summary>
        private ProductVersionInfo vi;
        /// <summary>
        /// Kept so the acknowledgements handler can choose its text by product after construction.
        /// </summary>
        private Product _product;

        /// <summary>
        /// Only the constructor with extraName and extraText sets this. When it is null,
        /// SetDetailText adds no extra row.
        /// </summary>
        Tuple<string, string> extraInfo;

        private AlvetroLock.key _dongleServerKey;

        public SharedAboutBoxModern(Product product)
        {
            // The constructors differ only in what they store before Initialize runs, so every
            // field must be set before that call.
            _dongleServerKey = null;

            Initialize(product);
        }

        public SharedAboutBoxModern(Product product, string extraName, string extraText)
        {
            _dongleServerKey = null;
            extraInfo = new Tuple<string, string>(extraName, extraText);

            Initialize(product);
        }

        public SharedAboutBoxModern(Product product, AlvetroLock.key NetWorkKey)
        {
            _dongleServerKey = NetWorkKey;

            Initialize(product);
        }

        /// <summary>
        /// When the process has a main window, its handle is wrapped in a NativeWindow and used as
        /// the dialog owner. With StartPosition set to CenterParent, the box then opens modal to
        /// that window and centered over it. If there is no main window handle, the dialog opens
        /// with no owner.
        /// </summary>
        public void ShowDialog()
        {
            var tasks_pid = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

            if (tasks_pid != System.IntPtr.Zero)
            {
                var tasks_form_handle = new System.Windows.Forms.NativeWindow();
                tasks_form_handle.AssignHandle(tasks_pid);
                base.ShowDialog(tasks_form_handle);
                return;
            }

            base.ShowDialog();
        }

        private void ApplyHydasSpecificDesign()
        {
            poweredby.Show();
        }

        private void SetBackgroundGraphics(Product product)
        {
            // The product picks a resource name and "about_generic" is the default. One product
            // case also moves both labels to the top at a 12 pt font. A branding check after the
            // switch overrides whichever name was chosen and shows the "Powered by" label.
            string graphics = "about_generic";

            switch (product)
            {
                case Product.NaviPac: graphics = "about_navipac"; break;
                case Product.NaviModel: graphics = "about_navimodel"; break;
                case Product.NaviEdit: graphics = "about_naviedit"; break;
                case Product.NaviScan: graphics = "about_naviscan"; break;
                case Product.NaviPlot: graphics = "about_naviplot"; break;
                case Product.NaviCat: graphics = "about_navicat"; break;
                case Product.DiscoveryPoweredbyNaviSuite:
                    {
                        graphics = "about_discovery_powered_by_navisuite";
                        this.productNameLabel.Font = new Font(new FontFamily("Microsoft Sans Serif"), 12f);
                        this.productNameLabel.Location = new Point(261, 5);
                        this.productVersionLabel.Font = new Font(new FontFamily("Microsoft Sans Serif"), 12f);
                        this.productVersionLabel.Location = new Point(261, 25);
                    }
                    break;
                default: break;
            }

            if (this.vi.Branding == ProductBranding.Hydas)
            {
                //Apply branding
                this.ApplyHydasSpecificDesign();
                graphics = "about_hydas";
            }

            System.Resources.ResourceManager rm = AboutBoxGraphics.ResourceManager;
            // Using the "as" cast means a missing resource and a resource that is not an Image
            // both give null, and both fall back to the generic image.
            Image graphics_object = rm.GetObject(graphics) as Image;

            if (graphics_object == null)
            {
                //Something went wrong, use default logo
                graphics_object = (Image)rm.GetObject("about_generic");
            }

            this.image_panel.BackgroundImage = graphics_object;
        }

        private void SetOemGraphics(Image logo)
        {
            // A null logo hides the picture box. The zero-size guard below calls back here with
            // null rather than repeating the hide.
            if (logo == null)
            {
                this.oemLogo.Hide();
                return;
            }

            float dpiScaleX = CreateGraphics().DpiX;
            float dpiScaleY = CreateGraphics().DpiY;

            float maxWidth = 96;
            float maxHeight = 96;

            // The logo is limited to a third of the panel in each direction.
            int panelWidth = image_panel.Size.Width / 3;
            int panelHeight = image_panel.Size.Height / 3;

            int bmWidth = logo.Width;
            int bmHeight = logo.Height;

            if (panelWidth == 0 || panelHeight == 0 || bmWidth == 0 || bmHeight == 0)
            {
                SetOemGraphics(null);
                return;
            }

            // Scales the bitmap size by the screen DPI relative to 96. For example, at 144 DPI a
            // 200x100 bitmap becomes 300x150.
            bmWidth = (int)((dpiScaleX / maxWidth) * (float)bmWidth);
            bmHeight = (int)((dpiScaleY / maxHeight) * (float)bmHeight);

            double boxSizeRatio = (double)panelWidth / (double)panelHeight;
            double bmSizeRatio = (double)bmWidth / (double)bmHeight;

            // Fits the logo inside the box while keeping its aspect ratio. The side that is
            // relatively larger is clamped, and the other side is derived from it. For example,
            // with a 162x98 box, the 300x150 bitmap has a ratio of 2.0, which is above 1.65. Its
            // width is clamped to 162 and its height becomes 81.
            if (bmSizeRatio > boxSizeRatio)
            {
                bmWidth = Math.Min(panelWidth, bmWidth);
                bmHeight = (int)(bmWidth / bmSizeRatio);
            }
            else
            {
                bmHeight = Math.Min(panelHeight, bmHeight);
                bmWidth = (int)(bmHeight * bmSizeRatio);
            }
            // The cast to Bitmap depends on the logo being a Bitmap, which LoadOemLogo always
            // supplies.
            Bitmap resized_logo = (Bitmap)logo;

            logo = EUtil.resizeImage(resized_logo, bmWidth, bmHeight);

            this.oemLogo.Image = logo;

            //Use upper third of image box for logo
            Point pos = new Point(image_panel.Size.Width / 4 - bmWidth / 2, 0);

            // Converts the physical position back to logical units by the inverse DPI factor. For
            // example, at 144 DPI, x = 486/4 − 162/2 = 40 becomes ceil(40 × 96/144) = 27. Y stays
            // 0, so the logo sits at the top of the panel.
            pos.X = (int)Math.Ceiling(maxWidth / dpiScaleX * pos.X);
            pos.Y = (int)Math.Ceiling(maxHeight / dpiScaleY * pos.Y);


            this.oemLogo.Location = pos;
            this.oemLogo.Show();
        }

        
        public void LoadOemLogo()
        {
            // A path that does not exist as given is tried relative to the install folder. Any
            // failure while loading the bitmap is swallowed and leaves the logo null, so
            // SetOemGraphics hides the picture box instead of the form failing to open.
            string fileName = vi.OemLogo;

            if (!System.IO.File.Exists(fileName))
                fileName = EUtil.GetInstallFolder() + "\\" + fileName;

            Bitmap logo = null;

            try
            {
                if (System.IO.File.Exists(fileName))
                    logo = new Bitmap(fileName);
            }
            catch (Exception)
            {

            }

            SetOemGraphics(logo);
        }

        private void CreateMoreMenu()
        {
            // The menu is attached to moreBtn and opened by moreBtn_Click. A "-" entry added to a
            // ToolStrip item collection becomes a separator.
            ContextMenuStrip menu = new ContextMenuStrip();

            menu.Items.Add("ALVETRO website").Click += showWebsite;
            menu.Items.Add("Download site").Click += showDownloadsite;
            menu.Items.Add("Email ALVETRO support").Click += emailSupport;

            // The release-notes item appears only when the product name is non-empty and a notes
            // file can be found.
            if (vi.ProductName != "" && GetOfflineReleaseNotesPath() != null)
            {
                menu.Items.Add("-");
                menu.Items.Add("Offline release notes").Click += showOfflineReleaseNotes;
            }

            // The acknowledgements item depends only on whether a DLL file is present in the
            // install folder.
            if (System.IO.File.Exists(EUtil.GetInstallFolder() + "\\FreeImage.dll"))
            {
                menu.Items.Add("-");
                menu.Items.Add("Acknowledgements").Click += showAcknowledgements;
            }

            moreBtn.ContextMenuStrip = menu;
        }

        private void SetGraphicText()
        {
            this.productNameLabel.Text = this.vi.ProductName;
            this.productVersionLabel.Text = this.vi.ProductAndVersion;
        }

        /// <summary>
        /// Fits the form's height to its content: the image panel, the total height of all grid
        /// rows plus the grid's border, the button panel and 1 pixel of padding. The total is
        /// measured in physical pixels and divided by DPI/96. For example, 558 px at 144 DPI gives
        /// 372. The window frame is then added back, because Height includes the frame and
        /// ClientSize does not.
        /// </summary>
        public void FixupAboutBoxSize()
        {
            float dpiScale = CreateGraphics().DpiY;
            float systemRuntimeDpiScale = 96;

            //Calculate optimal height
            int optimalHeight = 0;
            optimalHeight += image_panel.Size.Height;
            optimalHeight += detailsGrid.Rows.GetRowsHeight(DataGridViewElementStates.None) + (detailsGrid.Size.Height - detailsGrid.ClientSize.Height);
            optimalHeight += button_panel.Size.Height;

            int padding = 1;
            optimalHeight += padding;

            //Convert from physical to logical pixels
            int scalableOptimalHeight = (int)Math.Ceiling(systemRuntimeDpiScale * optimalHeight / dpiScale);

            //Take 'frame' size into account
            this.Height = scalableOptimalHeight + (this.Height - this.ClientSize.Height);
        }

        public void AppendDetailText(string attr, string details)
        {
            // Each line of details becomes its own grid row. The first line always shares a row
            // with attr, even when it is blank. Later lines that contain only whitespace are
            // dropped, and kept lines get an empty attribute cell. For example, "a\n\n b" gives
            // the rows (attr, "a") and ("", " b").
            string[] lines = System.Text.RegularExpressions.Regex.Split(details, "\r\n|\r|\n");

            System.Text.RegularExpressions.Regex whitespace = new System.Text.RegularExpressions.Regex(@"\s");

            detailsGrid.Rows.Add(new object[] { attr, lines[0] });

            foreach (string line in lines.Skip(1))
            {
                if (whitespace.Replace(line, "").Length > 0)
                {
                    detailsGrid.Rows.Add(new object[] { "", line });
                }
            }
        }

        private void SetDetailText()
        {
            // Clearing first means calling this again rebuilds the rows rather than duplicating
            // them.
            this.detailsGrid.Rows.Clear();

            this.AppendDetailText("Product Version", vi.ProductAndVersion);

            // The application name row is shown only when it differs from the product name.
            if (EUtil.GetApplicationName() != vi.ProductName)
            {
                this.AppendDetailText("Application Name", EUtil.GetApplicationName());
            }
            this.AppendDetailText("Application Version", EUtil.GetApplicationVersionSVNRevCompensated());

            if (vi.Bundle != Bundle.None)
            {
                this.AppendDetailText("Bundle", vi.Bundle.itemDescription());
            }
            if (vi.BundleVersion != null)
            {
                this.AppendDetailText("Bundle Version", vi.BundleVersion);
            }
            if (vi.BundleReleaseType != null)
            {
                this.AppendDetailText("Bundle ReleaseType", vi.BundleReleaseType);
            }

            this.AppendDetailText("Release Date", ProductVersionInfo.Global.BuildDate);

            this.AppendDetailText("© Copyright", System.DateTime.Today.Year.ToString() + " ALVETRO a/s. All rights reserved.");

            // AppendDetailText is passed in as the callback, so each dongle key becomes its own
            // grid row.
            ReadDongleInfo(AppendDetailText);

            if (extraInfo != null)
            {
                AppendDetailText(extraInfo.Item1, extraInfo.Item2);
            }

            // Must run last, since the height is computed from the rows that are present.
            FixupAboutBoxSize();
        }

        private void Initialize(Product product)
        {
            _product = product;

            // Layout stays suspended until every control has been filled. InitializeComponent must
            // run before any step that touches controls, and SetDetailText comes last because it
            // resizes the form.
            this.SuspendLayout();
            vi = ProductVersionInfo.Global;

            this.InitializeComponent();

            CreateMoreMenu();

            this.SetBackgroundGraphics(product);

            this.LoadOemLogo();

            SetGraphicText();
            SetDetailText();


            this.ResumeLayout();
        }

        /// <summary>
        /// Returns all keys as a single string, one per line. Each line holds only the text from
        /// two characters after the first ":" onward, and "No Dongle" is returned when there are no
        /// keys.
        /// </summary>
        private string ReadDongleInfo()
        {
            List<AlvetroLock.key> Keys = AlvetroLock.getAllKeys(Application.StartupPath);
            if (Keys.Count <= 0)
            {
                return "No Dongle";
            }
            string retVal = "";
            if (Keys.Count >= 2)
            {
                retVal = "";
            }
            foreach (AlvetroLock.key kei in Keys)
            {
                int idx = kei.ToString().IndexOf(":") + 2;
                retVal += kei.ToString().Substring(idx) + "\n";
            }
            return retVal;
        }

        /// <summary>
        /// Splits each key's text at its first ":". The part before becomes the attribute. The
        /// value starts two characters after the colon, which skips the colon and the character
        /// after it. For example, "Name: value" gives ("Name", "value"). When there are no keys, a
        /// single "No dongle" row is reported.
        /// </summary>
        private void ReadDongleInfo(Action<string, string> dongle_info_action)
        {
            List<AlvetroLock.key> Keys = AlvetroLock.getAllKeys(Application.StartupPath);
            if (Keys.Count <= 0)
            {
                dongle_info_action.Invoke("Dongle", "No dongle");
                return;
            }
            foreach (AlvetroLock.key kei in Keys)
            {
                var dongle_info_str = kei.ToString();
                int sep_idx = dongle_info_str.IndexOf(":");
                dongle_info_action.Invoke(dongle_info_str.Substring(0, sep_idx), dongle_info_str.Substring(sep_idx + 2));
            }
            return;
        }

        void closeBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        void moreBtn_Click(object sender, EventArgs e)
        {
            // Opens the menu at the button's right edge, not at the mouse position.
            this.moreBtn.ContextMenuStrip.Show(this.moreBtn, new Point(moreBtn.Width, 0));
        }

        private string GetOfflineReleaseNotesPath()
        {
            string releaseNotes = @"\ReleaseNotes\" + vi.ProductName + @"_ReleaseNotes.html";

            // Checks the install folder and then up to three parent levels. Each miss prepends
            // "\..", and after the loop the final existence check covers the deepest candidate. If
            // none of these paths exists, the result is null.
            for (int i = 0; i < 3; ++i)
            {
                if (System.IO.File.Exists(EUtil.GetInstallFolder() + releaseNotes))
                    break;
                releaseNotes = @"\.." + releaseNotes;
            }
            releaseNotes = EUtil.GetInstallFolder() + releaseNotes;

            if (System.IO.File.Exists(releaseNotes))
                return releaseNotes;

            return null;
        }

        private void showOfflineReleaseNotes(object sender, EventArgs arg)
        {
            var expectedPath = GetOfflineReleaseNotesPath();
            if (expectedPath != null)
            {
                EUtil.startProcess(expectedPath);
            }
            else
            {
                EMessageBox.ShowError("Could not find offline release notes...", "Release notes not found");
            }
        }

        private void showWebsite(object sender, EventArgs arg)
        {
            EUtil.startProcess(EUtil.getAlvetroWebSiteUrl());
        }

        private void showTrainingsite(object sender, EventArgs arg)
        {
            EUtil.startProcess(EUtil.getOnlineTrainingUrl());
        }

        private void showDownloadsite(object sender, EventArgs arg)
        {
            EUtil.startProcess(EUtil.getAlvetroDownloadSiteUrl());
        }

        private void emailSupport(object sender, EventArgs arg)
        {
            // The key list is prefixed with "DEMO" when no keys are found. Each key string is
            // followed by "%0a", which is an encoded line break in the mailto body.
            string alvetroKeys = "";
            List<AlvetroLock.key> Keys = AlvetroLock.getAllKeys(Application.StartupPath);
            if (Keys.Count <= 0)
            {
                alvetroKeys = "DEMO";
            }

            foreach (AlvetroLock.key kei in Keys)
            {
                alvetroKeys += kei.ToString() + "%0a";
            }

            string userName = "";

            // If the current Windows identity cannot be read, the username is left empty and the
            // e-mail is still built.
            try
            {
                userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToString();
            }
            catch (Exception)
            {

            }
            

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Builds a mailto URI whose body uses %0a for line breaks and %3a for colons. Opening
            // it through startProcess hands the message to the default mail handler.
            sb.Append("mailto:support@vendor.example?");
            sb.Append("subject=Support%20Request%20for%20" + EUtil.GetApplicationName() + "&");
            sb.Append("body=Hi Support, %0a%0a");
            sb.Append("Application%3a " + EUtil.GetApplicationName() + "%0a");
            sb.Append("Application Product Version%3a " + Application.ProductVersion + "%0a");
            sb.Append("Product Version%3a " + vi.ProductVersion + "%0a");
            sb.Append("Release Type%3a " + vi.ReleaseType + "%0a");
            sb.Append("Release Date%3a " + ProductVersionInfo.Global.BuildDate + "%0a");
            sb.Append("Username%3a " + userName + "%0a");
            sb.Append("Dongle Info%3a%0a" + alvetroKeys + "%0a");
            sb.Append("%0a<<MY QUESTION HERE>>");
            EUtil.startProcess(sb.ToString());
        }

        void showAcknowledgements(object sender, EventArgs arg)
        {
            string has = "This software uses the FreeImage open source image library 1.0. See http://freeimage.sourceforge.net for details. FreeImage is used under the FreeImage Public License (FIPL).";
            string chrt = "This software uses CHRT 1.4 (CUBE with Hierarchical Resolution Techniques) (c) 2012 University of New Hampshire, Center for Coastal and Ocean Mapping & NOAA/UNH Joint Hydrographic Center.";
            string geocoder = "This software uses GEOCODER 1.4 (Seafloor Mapping and Mosaicing) (c) 2006-2017 University of New Hampshire, Center for Coastal and Ocean Mapping & NOAA/UNH Joint Hydrographic Center.";
            string move3 = "This software uses MOVE3 4.4.1, Sweco Nederland B.V. for geodetic network adjustment. See http://www.MOVE3.com for details.";

            // The notice text depends on the product and on a substring of the product name. One
            // variant joins four notices, one joins two, and every other product shows only the
            // first notice.
            if (_product == Product.NaviModel && vi.ProductName.Contains("Producer"))
            {
                EMessageBox.Show(has + "\n\n" + chrt + "\n\n" + geocoder + "\n\n" + move3, "Acknowledgements");
            }
            else if (_product == Product.NaviModel && vi.ProductName.Contains("Analyser"))
            {
                EMessageBox.Show(has + "\n\n" + move3, "Acknowledgements");
            }
            else
            {
                EMessageBox.Show(has, "Acknowledgements");
            }
        }

        private void SharedAboutBoxModern_Shown(object sender, EventArgs e)
        {
            // Without this, the grid would show its first cell selected when the form opens.
            this.detailsGrid.ClearSelection();
            this.detailsGrid.CurrentCell = null;
        }
    }
}
