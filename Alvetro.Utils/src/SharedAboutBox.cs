/*
 * Shows an About dialog for the running application, filling its labels from a version file, the
 * executable's file version and the application name. A nested reader walks up from the install
 * folder to find and parse a key=value version file, and a static instance of it also backs the
 * public static name and version helpers. Each dialog instance rebuilds that static reader during
 * construction, builds the "more" context menu, and starts a background download that compares the
 * installed version with the latest published one. On load it swaps in an embedded font, and the
 * menu items open web pages, release notes, a prefilled support email or an acknowledgement
 * message.
 */
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

namespace Alvetro.Utils
{
    /// <summary>
    /// Base class for standard ALVETRO AboutBox
    /// </summary>
    public partial class SharedAboutBox : Form
    {
        /// <summary>
        /// Set in Init when a background bitmap is passed; it selects the alternate layout in Init
        /// and the smaller info font in SharedAboutBox_Load.
        /// </summary>
        private bool UX2015 = false;
        private bool _hideDongleInfo = false;
        /// <summary>
        /// variable used to overrule the value returned by EUtil.GetApplicationName()
        /// </summary>
        public static string forcedApplicationName = null;
        /// <summary>
        /// Get human readable application name
        /// </summary>
        public static string _applicationName
        {
            // A non-null forcedApplicationName takes priority over EUtil.GetApplicationName(), so
            // every label and version string built from this property follows the override.
            get
            {
                if (forcedApplicationName != null)
                    return forcedApplicationName;
                
                return EUtil.GetApplicationName();
            }
        }

        /// <summary>
        /// Get product release name and version number without revision number
        /// </summary>
        public static string getHumanReadableProductNameAndVersion()
        {
            // These static helpers read the shared vi instance, so they reflect whichever
            // ProductVersionInfo was built last: the static initializer, or the most recent
            // dialog's Init.
            return vi.getHumanReadableProductNameAndVersion();
        }

        /// <summary>
        /// Get human readable application name including version number
        /// </summary>
        public static string getHumanReadableApplicationNameAndVersion()
        {
            return vi.getHumanReadableApplicationNameAndVersion();
        }

        /// <summary>
        /// Get  version number (product/release number without revision number)
        /// </summary>
        public static string GetVersionNumber()
        {
            return vi.GetVersionNumber();
        }

        /// <summary>
        /// Get release release type (Official, Beta,SIM or Internal)
        /// </summary>
        public static string GetReleaseType()
        {
            return vi.GetReleaseType();
        }

        public static bool isInternalBuild()
        {
            // The comparison ignores case, so "Internal" or "INTERNAL" in the version file both
            // count as an internal build.
            return vi._releasetype.ToLower().Equals("internal");
        }

        /// <summary>
        /// Holds the product name, version, release type and logo path parsed from the version
        /// file; the constructor reads the file at once, and any field the file does not supply
        /// stays an empty string, except name and version, which fall back.
        /// </summary>
        private class ProductVersionInfo
        {
            public string _productName = "";
            public string _productVersion = "";
            public string _releasetype = "";
            
            public string _oemlogo = "";
            
            public ProductVersionInfo()
            {
                ReadInfoFile();
            }
            bool ReadInfoFile()
            {
                string filename = null;
                // Searches the install folder first, then each parent in turn, stopping at the
                // first folder that holds the file, at the drive root, or when a path call throws;
                // the last two leave filename null, so nothing is parsed.
                string folder = EUtil.GetInstallFolder();
                while (true) {
                    filename = folder + "\\version.$$$";
                    if (File.Exists(filename))
                        break;
                    try
                    {
                        if (Directory.GetDirectoryRoot(folder) == folder) //Then we are at the root folder
                        {
                            filename = null;
                            break;
                        }
                        folder = Directory.GetParent(folder).ToString();
                    }
                    catch (Exception)
                    {
                        filename = null;
                        break;
                    }
                }

                if (filename != null)
                {
                    foreach (string line in File.ReadAllLines(filename))
                    {
                        var words = line.Split('=');
                        foreach(string name in words)
                        {
                            switch(name.ToLower())
                            {
                                case "productname":
                                    _productName = words[1];
                                    break;
                                case "productversion":
                                    _productVersion = words[1];
                                    break;
                                case "releasetype":
                                    _releasetype = words[1];
                                    break;
                                case "oemlogo":
                                    _oemlogo = words[1];
                                    break;

                            }
                        }
                    }
                }

                // Fallbacks ensure the name and version are never left empty: the application name
                // and the assembly's ProductVersion are used when the file is missing or lacks
                // those keys.
                if (_productName == "")
                    _productName = _applicationName;
                if (_productVersion == "")
                    _productVersion = Application.ProductVersion;

                return true;
            }

            public string getHumanReadableProductNameAndVersion()
            {
                StringBuilder sb = new StringBuilder(100);
                sb.Append(_productName);
                sb.Append(" ");
                string ver = _productVersion;
                while (ver.Length > 2 && ver.Substring(ver.Length-2) == ".0")
                    ver = ver.Substring(0, ver.Length - 2); 
                sb.Append(ver);
                if ((_releasetype != "") && _releasetype != "Official") {
                    sb.Append(" ");
                    sb.Append(_releasetype);
                }
                return sb.ToString();
            }
            public string GetVersionNumber()
            {
                string ver = _productVersion;
                // Same trailing ".0" stripping as above, without the product name or release type.
                while (ver.Length > 2 && ver.Substring(ver.Length - 2) == ".0")
                    ver = ver.Substring(0, ver.Length - 2);
                return ver;
            }

            public string GetReleaseType()
            {
              return _releasetype;
            }

            public string getHumanReadableApplicationNameAndVersion()
            {
                StringBuilder sb = new StringBuilder(100);
                sb.Append(_applicationName);
                sb.Append(" ");
                string strVer = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;
                if (strVer.EndsWith(".0"))
                    strVer = strVer.Substring(0, strVer.Length - 2);

                sb.Append(strVer);
                return sb.ToString();
            }
        }
        /// <summary>
        /// Built once when the class is first used so the static helpers work without a dialog, and
        /// replaced by every Init so a dialog always shows the current file contents.
        /// </summary>
        static private ProductVersionInfo vi = new ProductVersionInfo();
        PrivateFontCollection pfc = new PrivateFontCollection();

        /// <summary>
        /// Filled in Init from the executable's last write time and reused in the support email, so
        /// it stays empty if that lookup fails.
        /// </summary>
        string _releasedate = "";

        public SharedAboutBox()
        {
            Init();
        }

        public SharedAboutBox(Bitmap background = null, bool hideDongleInfo = false)
        {
            Init(background, hideDongleInfo);
        }

        void Init(Bitmap background = null, bool hideDongleInfo = false)
        {
            _hideDongleInfo = hideDongleInfo;
            // Controls must exist before anything below touches them; vi is rebuilt before
            // CreateMoreMenu and checkVersion because both read its product name.
            this.InitializeComponent();
            vi = new ProductVersionInfo();
            CreateMoreMenu();
            checkVersion(vi._productName);

            this.UX2015 = background != null;

            this.SuspendLayout();

            // When product and application names match, the separate application line would repeat
            // the product name, so it is hidden and the product label moves down 13 pixels to fill
            // the gap.
            if (vi._productName.ToLower().Trim() == _applicationName.ToLower().Trim())
            {
                this.applicationLabel.Visible = false;
                this.productLabel.Location = new Point(productLabel.Location.X, productLabel.Location.Y + 13);
            }
            productLabel.Text = vi.getHumanReadableProductNameAndVersion(); 
            applicationLabel.Text = SharedAboutBox._applicationName;
         
            try
            {
                DateTime dt = System.IO.File.GetLastWriteTime(Application.ExecutablePath);
                _releasedate = " (Built " + dt.ToStringVV()+")";
            }
            catch (Exception) { }

            infoLabel.Text = "Version " + FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion + _releasedate;
            infoLabel.Text += "\n";
            infoLabel.Text += "© " + DateTime.Today.Year.ToString() + " ALVETRO a/s. All rights reserved.\n";

            // A logo path that does not exist as written is treated as relative to the install
            // folder; the value is appended directly with no separator added, so a relative entry
            // needs its own leading backslash.
            if (!File.Exists(vi._oemlogo))
            {
                vi._oemlogo = EUtil.GetInstallFolder() + vi._oemlogo;
            }

            try
            {
                // Any failure to load the logo image, such as a missing or unreadable file, hides
                // the logo instead of showing the designer default.
                this.oemLogo.BackgroundImage = new Bitmap(vi._oemlogo);
            }
            catch (Exception) { oemLogo.Visible = false; }


            this.applicationIconPicture.BackgroundImage = EUtil.getApplicationIconAsBitmap();

            // The alternate layout hides the icon and splits the text: productLabel keeps only the
            // name, and newVersionLabel gets the rest, e.g. "Foo 4.2 Beta" yields "4.2 Beta", with
            // all labels moved to fixed positions over the supplied background.
            if (UX2015)
            {
                this.BackgroundImage = background;
                this.applicationIconPicture.Visible = false;
                this.newVersionLabel.Visible = true;
                this.newVersionLabel.Text = productLabel.Text.Replace(vi._productName, "").TrimStart();
                this.newVersionLabel.Location = new Point(262, 251);
                this.productLabel.Text = vi._productName;
                this.applicationLabel.Location = new Point(262, 208);
                this.productLabel.Location = new Point(261, 226);
                this.infoLabel.Location = new Point(263, 269);
                this.infoLabel.AutoSize = true;
                this.oemLogo.Location = new Point(24, 303);
            }

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        /// <summary>
        /// The menu is attached to moreButton so its click handler can show it; the release notes
        /// item appears only with a known product name, and the acknowledgement item only when that
        /// DLL sits in the install folder.
        /// </summary>
        void CreateMoreMenu()
        {
            ContextMenuStrip cms = new ContextMenuStrip();

            this.moreButton.ContextMenuStrip = cms;
            ToolStripMenuItem tsmi;
            tsmi = (ToolStripMenuItem)cms.Items.Add("ALVETRO website");
            tsmi.Click += showWebsite;
            tsmi = (ToolStripMenuItem)cms.Items.Add("Download site");
            tsmi.Click += showDownloadsite;
            tsmi = (ToolStripMenuItem)cms.Items.Add("Email ALVETRO support");
            tsmi.Click += emailSupport;
            cms.Items.Add("-");

            if(vi._productName != "")
            {
                tsmi = (ToolStripMenuItem)cms.Items.Add("Offline release notes");
                tsmi.Click += showOfflineReleaseNotes;
            }
            if (File.Exists(EUtil.GetInstallFolder() + "\\FreeImage.dll"))
            {
                cms.Items.Add("-");
                tsmi = (ToolStripMenuItem)cms.Items.Add("Acknowledgements");
                tsmi.Click += showAcknowledgements;
            }
        }

        string ReadDongleInfo()
        {
            List<AlvetroLock.key> keys = AlvetroLock.getAllKeys(Application.StartupPath);
            if (keys.Count <= 0)
                return "DEMO";

            string info = "Dongle:\n";
            if (keys.Count >= 2)
            {
                info = "Dongles:\n";
            }
            foreach (var key in keys)
            {
                int i = key.ToString().IndexOf(":") + 2;
                info += key.ToString().Substring(i) + "\n";
            }

            return info;
        }


        string ReadDongleInfoSimple()
        {
            List<AlvetroLock.key> keys = AlvetroLock.getAllKeys(Application.StartupPath);
            if (keys.Count <= 0)
                return "No Dongle";

            string info = "";
            foreach (var key in keys)
            {
                int i = key.ToString().IndexOf(":") + 2;
                info += key.ToString().Substring(i).Replace(":  ", ":") + "\n";
            }

            return info;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {

            // Escape closes the dialog, and the key is still passed on to the base handler
            // afterwards.
            if (keyData == Keys.Escape)
            {
                this.Close();
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        private void SharedAboutBox_Load(object sender, EventArgs e)
        {
            // When the embedded font resource is absent the method returns early and the designer
            // fonts stay in place.
            var fontStream = GetType().Assembly.GetManifestResourceStream("Alvetro.Utils.Resources.AktivGrotesk_Std_Lt.ttf");
            if (fontStream == null)
                return;

            byte[] fontdata = new byte[fontStream.Length];
            fontStream.Read(fontdata, 0, (int)fontStream.Length);
            fontStream.Close();
            // The data is copied to unmanaged memory that stays valid for as long as the collection uses it.
            IntPtr fontPtr = Marshal.AllocCoTaskMem(fontdata.Length);
            Marshal.Copy(fontdata, 0, fontPtr, fontdata.Length);
            // The collection is a field rather than a local so the font family outlives this
            // method while the labels use it.
            pfc.AddMemoryFont(fontPtr, fontdata.Length);
            try
            {
                // The product label gets 18 pt, the application and new-version labels 13 pt, and
                // the info label 10 pt in the alternate layout or 13 pt otherwise; if creating a
                // font fails, the designer fonts remain.
                Font small = new Font(pfc.Families.First(), 18);
                Font medium = new Font(pfc.Families.First(), 13);
                Font smaller = new Font(pfc.Families.First(), 10);
                this.applicationLabel.Font = medium;
                this.productLabel.Font = small;
                this.infoLabel.Font = this.UX2015 ? smaller : medium;
                this.newVersionLabel.Font = medium;
            }
            catch (Exception) { }
        }

        #region Close
        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion Close

        #region show more stuff
        private void moreButton_Click(object sender, EventArgs e)
        {
            // Opens the menu at the button's right edge, level with its top, rather than under the
            // mouse.
            this.moreButton.ContextMenuStrip.Show(this.moreButton, new Point(this.moreButton.Width, 0));
        }

        void showOfflineReleaseNotes(object sender, EventArgs arg)
        {
            string file = @"\ReleaseNotes\" + vi._productName + "_ReleaseNotes.html";
            // Checks the install folder and then up to three parent levels: each miss prefixes
            // another "\.." segment, so after three misses the path is
            // "\..\..\..\ReleaseNotes\<product>_ReleaseNotes.html", which the check below tests
            // last.
            for (int i = 0; i < 3;i++)
            {
                if (File.Exists(EUtil.GetInstallFolder() + file))
                    break;
                file = @"\.." + file;
            }
            file = EUtil.GetInstallFolder() + file;

            // An error box is shown only when none of the four candidate paths exists.
            if (File.Exists(file))
            {
                EUtil.startProcess(file);
            }
            else
            {
                EMessageBox.ShowError("Could not find offline releasenotes...", "Release notes not found");
            }
        }
        void showWebsite(object sender, EventArgs arg)
        {
            EUtil.startProcess("http://vendor.example");
        }
        void showDownloadsite(object sender, EventArgs arg)
        {
            EUtil.startProcess("http://download.vendor.example");
        }

        void emailSupport(object sender, EventArgs arg)
        {
            string info = "";

            // Unlike the dialog text, the email lists each key's full ToString text, one per line,
            // or "DEMO" when no key is found.
            List<AlvetroLock.key> keys = AlvetroLock.getAllKeys(Application.StartupPath);
            if (keys.Count <= 0)
            {
                info = "DEMO";
            }
            else
            {
                foreach (var key in keys)
                {
                    info += key.ToString() + "%0a";
                }
            }
            string uname = "";
            try
            {
                // The user name is optional; if the current Windows identity cannot be read, the
                // field is sent empty.
                uname = WindowsIdentity.GetCurrent().Name.ToString();
            }
            catch (Exception) { }
            // Builds a mailto URI by hand, with newlines written as %0a and colons as %3a; the
            // application name, versions and dongle text are inserted without escaping, and the
            // body ends with a placeholder for the user's question.
            StringBuilder sb = new StringBuilder();
            sb.Append("mailto:support@vendor.example?");
            sb.Append("subject=Support%20Request%20for%20" + EUtil.GetApplicationName() + "&");
            sb.Append("body=Hi Support, %0a%0a");
            sb.Append("Application%3a " + EUtil.GetApplicationName() + "%0a");
            sb.Append("Application Product Version%3a " + Application.ProductVersion + "%0a");
            sb.Append("Product Version%3a " + vi._productVersion + "%0a");
            sb.Append("Release Type%3a " + vi._releasetype + "%0a");
            sb.Append("Release Date%3a " + _releasedate + "%0a");
            sb.Append("Username%3a " + uname + "%0a");
            sb.Append("Dongle Info%3a%0a" + info + "%0a");
            sb.Append("%0a<<MY QUESTION HERE>>");

            EUtil.startProcess(sb.ToString());
        }

        void showAcknowledgements(object sender, EventArgs arg)
        {

            EMessageBox.Show("This software uses the FreeImage open source image library. See http://freeimage.sourceforge.net for details. FreeImage is used under the FreeImage Public License (FIPL), version 1.0.", "Acknowledgements");

        }

        #endregion show more stuff
        /// <summary>
        /// Creates the about box for a network dongle key
        /// </summary>
        /// <param name="background"></param>
        /// <param name="NetWorkKey"></param>
        public SharedAboutBox(Bitmap background = null, AlvetroLock.key NetWorkKey = null)
        {
            Init(background, false);
            _dongleServerKey = NetWorkKey;
        }

        AlvetroLock.key _dongleServerKey = null;
        void checkVersion(string productName)
        {
            // The download runs on a worker thread so the dialog opens without waiting for the
            // network; the product name goes in as the worker argument.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += checkVersionTask;
            bw.RunWorkerCompleted += updateVersionLabel;
            bw.RunWorkerAsync(productName);
        }

        void checkVersionTask(object sender, DoWorkEventArgs arg)
        {
            WebClient wc = new WebClient();
            string content = "";
            string latestVersion = "";
            arg.Result = "";
            try
            {
                // The product name appears twice, as the folder and as the file name prefix; any
                // download failure leaves Result empty, so no newer version is reported.
                string url = "http://download.vendor.example/data/" + arg.Argument.ToString() + "/" + arg.Argument.ToString() + "Version.txt";
                content = wc.DownloadString(url);
            } 
            catch(Exception) { return; }
           
            // The reply is lowercased and split into lines; only two-part lines whose key is
            // "latestversion" count, and the last such line wins.
            content = content.ToLower().Trim();
            foreach (var line in content.Split('\n')) 
            {
                var words = line.Split('=');
                foreach (var word in words)
                {
                    if (word.ToLower() == "latestversion" && words.Count() == 2)
                    {
                        latestVersion = words[1].Trim();
                    }
                }
            }

            // Versions are compared numerically, part by part, up to the shorter length: current
            // "3.1.2" against latest "3.2" gives 3 = 3, then 1 < 2, so Result becomes "new".
            string[] curVersion = vi._productVersion.Split('.');
            string[] newVersion = latestVersion.Split('.');

            int numlevels = Math.Min(curVersion.Length, newVersion.Length);
            for(int i = 0; i < numlevels;i++)
            {
                int cur = 0;
                int newer = 0;
                // A part that is not an integer, or a latest version that was never found, ends
                // the comparison with no result; extra trailing parts are ignored, so "3.1"
                // against "3.1.1" is not reported as newer.
                if (!int.TryParse(curVersion[i], out cur))
                    break;
                if (!int.TryParse(newVersion[i], out newer))
                    break;
                if(cur < newer)
                {
                    arg.Result = "new";
                    break;
                }
                // A higher current part means the installed build is already ahead, so later parts
                // are not checked.
                if (cur > newer)
                    break;
            }
        }
        void updateVersionLabel(object sender, RunWorkerCompletedEventArgs arg)
        {
            if(arg.Result.ToString() == "new")
            {
            } 
        }
    }
}
