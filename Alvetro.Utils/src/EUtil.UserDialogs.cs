/*
 * Static helpers, part of the utility class, that mostly collect input through modal dialogs and
 * return parsed values, or null or false when the user cancels. Numeric prompts convert between
 * meters and the current display unit. They reuse and store last-entered values through Recent
 * under a caller-supplied key, and they loop until the input parses or the user gives up. The rest
 * builds multi-field and login forms at run time, shortens labels to a width, loads menu icons
 * named after item text, loads images and picks save formats, shows folder pickers, opens files
 * and folders with the shell, looks up installed programs in the registry, and sniffs whether text
 * looks like CSV or XYZ point data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Alvetro.Common.MGeometry;
using System.Security.Principal;
using Alvetro.MGeodesy;
using System.Xml.Linq;

namespace Alvetro.Utils
{
    public static partial class EUtil
    {
        /// <summary>
        /// Starts the action at once on a new background thread at lowest priority, so the thread
        /// does not keep the process alive at exit. The thread object is not returned, so callers
        /// cannot join or track it.
        /// </summary>
        public static void startThread(System.Action a, string name = null)
        {
                new Thread(
                    () =>
                    {
                        a();
                    })
                { Name = name, Priority = ThreadPriority.Lowest, IsBackground = true }.
                 Start();
        }
        
        /// <summary>
        /// Forwards to the reader's GetSQLTable extension method.
        /// </summary>
        public static IEnumerable<string> GetSQLTable(SqlDataReader dr)
        {
            return dr.GetSQLTable();
        }


        /// <summary>
        /// Shows the meter value in the current horizontal display unit, prompts through
        /// GetUserValue, then converts the answer back to meters. d_m is written on cancel too, and
        /// it may then hold the value recalled under recentKey rather than the one passed in.
        /// </summary>
        public static bool GetUserValueUseXYUnit(string sQuestion, string sCaption, ref double d_m, string recentKey)
        {
            double d = GlobalUnitScheme.GetXYValue(d_m);
            var result = GetUserValue(sQuestion, sCaption, ref d, GlobalUnitScheme.GetXYUnitShortName(), recentKey);
            d_m = GlobalUnitScheme.GetXYValueInMeter(d);
            return result;
        }
        /// <summary>
        /// Same round trip as the horizontal variant, but through the vertical unit's conversions
        /// and short name.
        /// </summary>
        public static bool GetUserValueUseZUnit(string sQuestion, string sCaption, ref double d_m, string recentKey)
        {
            double d = GlobalUnitScheme.GetZValue(d_m);
            var result = GetUserValue(sQuestion, sCaption, ref d, GlobalUnitScheme.GetZUnitShortName(), recentKey);
            d_m = GlobalUnitScheme.GetZValueInMeter(d);
            return result;
        }

        /// <summary>
        /// Asks for one number in a text box prefilled with d and its unit. On OK with parsable
        /// text, it stores the value under recentKey, reports the box to LogRobotSetText and
        /// returns true. Unparsable text shows an error and reopens the dialog. Any other dialog
        /// result returns false.
        /// </summary>
        public static bool GetUserValue(string sQuestion, string sCaption, ref double d, string sUnit, string recentKey)
        {
            if (recentKey != null)
            {
                // The recalled value replaces the caller's value before the dialog opens, so on
                // cancel d holds the recalled value, not the original.
                d = Recent.getDouble(recentKey, d);
            }
            var me = new EditBoxDialog();
            me.UserInputText = Format(d, sUnit);
            // Reformats typed text through the unit-aware Parse overload, or appends " (?)" when
            // it does not parse. The accepted value itself is parsed later with the plain
            // two-argument overload.
            me.format = (string ss) =>
            {
                double d99 = 0;
                if (Parse(ss, ref d99, 1, sUnit))
                {
                    return Format(d99, sUnit);
                }
                else
                {
                    return ss + " (?)";
                }
            };
            string s = null;
            while (true)
            {
                if (me.ShowDialog(sQuestion, sCaption, out s) != DialogResult.OK)
                {
                    break;
                }
                if (Parse(me.UserInputText, ref d))
                {
                    if (recentKey != null)
                    {
                        Recent.setDouble(recentKey, d);
                    }
                    // Raised only for accepted input, with the text box's name and final text; the
                    // null-conditional call skips it when nothing is subscribed.
                    LogRobotSetText?.Invoke(me.userInputText.Name, me.userInputText.Text);
                    return true;
                }
                EMessageBox.Show("Invalid value!");
            }
            return false;
        }


        /// <summary>
        /// Splits the names on '|', so "X|Y|Z" gives three fields, then uses the recent-key
        /// overload.
        /// </summary>
        public static List<double> GetUserDoubles(string message, string caption, string names, string recentkey)
        {
            return GetUserDoubles(message, caption, new List<string>(names.Split('|')), recentkey);

        }

        /// <summary>
        /// Recalls the last answer, stored as one space-separated string, and parses it into
        /// defaults with Geometry.parseLine. If the recalled count differs from the names, the next
        /// overload zero-fills. Cancel returns null and leaves the stored string untouched.
        /// </summary>
        private static List<double> GetUserDoubles(string message, string caption, List<string> names, string recentkey)
        {
            var s1 = Recent.getString(recentkey, "");

            var v1 = Geometry.parseLine(s1);

            v1 = GetUserDoubles(message, caption, names, v1);
            if (v1 == null)
            {
                return null;
            }
            // Rebuilds the stored string in invariant culture so it reads back the same under any
            // locale. For example, 1.5, -2 and 10 are stored as "1.5 -2 10".
            s1 = "";

            foreach (var d in v1)
            {
                if (s1.Length > 0)
                {
                    s1 = s1 + " ";
                }

                s1 = s1 + d.ToString(CultureInfo.InvariantCulture);
            }
            Recent.setString(recentkey, s1);
            return v1;
        }

        /// <summary>
        /// Asks for one number per name and returns the values in name order, or null on cancel.
        /// When the counts match, the caller's vals list is updated in place and returned.
        /// </summary>
        public static List<double> GetUserDoubles(string message, string caption, List<string> names, List<double> vals)
        {

            // A count mismatch replaces the defaults with zeros. For example, three names with two
            // recalled values give 0, 0, 0.
            if (vals.Count != names.Count)
            {
                vals = new List<double>(names.Count);

                for (int i = 0; i < names.Count; i++)
                {
                    vals.Add(0);
                }
            }

            List<string> sDefaultValue = new List<string>(names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                sDefaultValue.Add(Format(vals[i]));
            }

            // Each pass rebuilds the form from sDefaultValue, so the user sees valid entries
            // reformatted and bad ones kept with " ???" appended.
            while (true)
            {
                var input = new List<InputVar>();
                for (int i = 0; i < names.Count; i++)
                {
                    input.Add(new InputVar(names[i], sDefaultValue[i]));
                }
                var ans = GetMultiUserString(message, caption, input, false);
                if (ans == null)
                {
                    return null;
                }

                int tot = 0;
                for (int i = 0; i < ans.Count; i++)
                {
                    double d = 0;
                    // Good fields update vals even in a round where another field fails, so a
                    // cancel after a failed round leaves vals partly changed.
                    if (Parse(ans[i], ref d))
                    {
                        vals[i] = d;
                        sDefaultValue[i] = Format(d);
                    }
                    else
                    {
                        tot++;
                        sDefaultValue[i] = ans[i] + " ???";
                    }
                }
                if (tot != 0)
                {
                    // In "Retry|Cancel", Cancel is index 1 and returns null. Any other result,
                    // including Retry at 0, reopens the form.
                    if (EMessageBox.Show("Couldn't read all inputs as numbers", caption, "Retry|Cancel", MessageIcon.error) != 1)
                    {
                        continue;
                    }
                    return null;
                }
                break;
            }
            return vals;
        }
        /// <summary>
        /// Builds a modal form in code: a message label, one label and text box per InputVar
        /// stacked 26 pixels apart, and an OK button. On OK it returns the box texts in input
        /// order; otherwise it returns null. Each box is named after its description and found
        /// again by that name, so two equal descriptions make every matching box be added once per
        /// description.
        /// </summary>
        public static List<string> GetMultiUserString(string sMessage, string sCaption, List<InputVar> vInput, bool useRecent)
        {
            Form form = new Form();
            form.Text = sCaption;
            form.StartPosition = FormStartPosition.CenterParent;
            form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            Label label = new Label();
            label.Text = sMessage;
            label.AutoSize = true;
            form.Controls.Add(label);

            Button buttonOk = new Button();
            buttonOk.Text = "OK";
            buttonOk.DialogResult = DialogResult.OK;

            form.Controls.Add(buttonOk);
            // Placed from the form's starting size and anchored bottom-right, so the button
            // follows that corner when the form is resized later.
            buttonOk.Location = new Point(form.Size.Width - 95, form.Size.Height - 62);
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            label.Location = new Point(12, 9);
            // First pass: labels start 20 pixels below the message label, and the widest label
            // plus a 12-pixel margin sets where the text box column begins.
            int iH = 20 + label.Size.Height;
            int iHMax = 0;
            for (int i = 0; i < vInput.Count; i++)
            {
                Label lb = new Label();
                lb.Text = vInput[i].sDescription;
                form.Controls.Add(lb);
                lb.Location = new Point(12, iH);
                lb.AutoSize = true;
                iHMax = Math.Max(iHMax, lb.Size.Width + 12);
                iH += 26;
            }

            // Second pass: text boxes use the same 26-pixel pitch, starting 2 pixels higher than
            // the labels so they line up with the label text.
            iH = 18 + label.Size.Height;
            for (int i = 0; i < vInput.Count; i++)
            {

                var tb = new TextBox();
                // With useRecent, each field recalls its last text under its own description,
                // falling back to the supplied default.
                tb.Text = useRecent ? Recent.getString(vInput[i].sDescription, vInput[i].sDefaultValue) : vInput[i].sDefaultValue;
                tb.Name = vInput[i].sDescription;
                form.Controls.Add(tb);
                tb.Location = new Point(iHMax + 6, iH);
                // Each box stretches from the label column to 20 pixels short of the form's
                // current width.
                tb.Size = new Size(form.Width - tb.Location.X - 20, tb.Size.Height);
                iH += 26;
            }
            // For example, two inputs and a 13-pixel message label end with iH = 18 + 13 + 52 =
            // 83, so the height is 83 + 13 + 46 = 142.
            form.Height = iH + label.Size.Height + 46;
            // Switching AutoSize on and then off lets GrowAndShrink fit the form to its controls
            // once, then keeps that size.
            form.AutoSize = true;
            form.AutoSize = false;

            if (form.ShowDialog() == DialogResult.OK)
            {
                List<string> l = new List<string>();
                for (int i = 0; i < vInput.Count; i++)
                {
                    // The outer loop runs over the inputs, so results come out in input order
                    // regardless of the order of the controls.
                    foreach (Control cc1 in form.Controls)
                    {
                        if (cc1 is TextBox)
                        {
                            if (cc1.Name == vInput[i].sDescription)
                            {
                                l.Add(cc1.Text);
                                if (useRecent)
                                {
                                    Recent.setString(vInput[i].sDescription, cc1.Text);
                                }
                            }
                        }

                    }
                }

                return l;
            }

            return null;
        }

        /// <summary>
        /// Login variant of GetMultiUserString with the same layout. The first box is named
        /// "username" and the second "password" and masked with '*'. It adds a Cancel button and a
        /// "Show Password" check box wired to checkchanged. Returns null on anything but OK.
        /// </summary>
        public static List<string> GetPasswordString(string sMessage, string sCaption, List<InputVar> vInput, bool useRecent)
        {
            Form form = new Form();
            form.Text = sCaption;
            form.StartPosition = FormStartPosition.CenterParent;
            form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            Label label = new Label();
            label.Text = sMessage;
            label.AutoSize = true;
            form.Controls.Add(label);

            Button buttonOk = new Button();
            buttonOk.Text = "OK";
            buttonOk.DialogResult = DialogResult.OK;

            form.Controls.Add(buttonOk);
            // OK sits one button-width left of Cancel along the bottom edge.
            buttonOk.Location = new Point(form.Size.Width - 190, form.Size.Height - 62);
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            Button buttonCancel = new Button();
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;

            form.Controls.Add(buttonCancel);
            buttonCancel.Location = new Point(form.Size.Width - 95, form.Size.Height - 62);
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;

            label.Location = new Point(12, 9);
            int iH = 20 + label.Size.Height;
            int iHMax = 0;

            for (int i = 0; i < vInput.Count; i++)
            {
                Label lb = new Label();
                lb.Text = vInput[i].sDescription;
                form.Controls.Add(lb);
                lb.Location = new Point(12, iH);
                lb.AutoSize = true;
                iHMax = Math.Max(iHMax, lb.Size.Width + 12);
                iH += 26;
            }

            iH = 18 + label.Size.Height;
            for (int i = 0; i < vInput.Count; i++)
            {
                var tb = new TextBox();
                tb.Text = useRecent ? Recent.getString(vInput[i].sDescription, vInput[i].sDefaultValue) : vInput[i].sDefaultValue;
                // These fixed names are what checkchanged and the result loop look up. Inputs
                // beyond the second keep no name.
                if (i == 0)
                {
                    tb.Name = "username";
                }
                if (i == 1)
                {
                    tb.Name = "password";
                }
                form.Controls.Add(tb);
                tb.Location = new Point(iHMax + 6, iH);
                if (i == 1)
                {
                    tb.PasswordChar = '*';
                }
                tb.Size = new Size(form.Width - tb.Location.X - 20, tb.Size.Height);
                iH += 26;
            }
            CheckBox chb = new CheckBox();
            chb.Checked = false;
            form.Controls.Add(chb);
            chb.Name = "checkbox";
            chb.Text = "Show Password";
            chb.Location = new Point(12, iH);
            // The handler finds the password box by name on the check box's form, so no reference
            // to it has to be kept here.
            chb.CheckedChanged += checkchanged;
            form.Height = iH + label.Size.Height + 46;
            form.AutoSize = true;
            form.AutoSize = false;

            if (form.ShowDialog() == DialogResult.OK)
            {
                List<string> l = new List<string>();
                for (int i = 0; i < vInput.Count; i++)
                {
                    foreach (Control cc1 in form.Controls)
                    {
                        if (cc1 is TextBox)
                        {
                            if (cc1.Name == "username" || cc1.Name == "password")
                            {
                                l.Add(cc1.Text);
                                if (useRecent)
                                {
                                    if (cc1.Name == "username")
                                        Recent.setString(vInput[0].sDescription, cc1.Text);
                                    if (cc1.Name == "password")
                                        Recent.setString(vInput[1].sDescription, cc1.Text);
                                }
                            }
                        }

                    }
                }

                return l;
            }

            return null;
        }

        /// <summary>
        /// Shortens the string with shorten until measureString reports it fits within max. It
        /// stops once the result is empty or after 100 rounds, so a very long string can come back
        /// still too wide. For example, "Temperature" becomes "Tempera...", then "Temper...", then
        /// "Tempe...".
        /// </summary>
        public static string shortenString(string ss, double max, Func<string, double> measureString)
        {
            var s1 = ss;
            for (int i = 0; i < 100; i++)
            {
                if (measureString(s1) <= max)
                {
                    break;
                }
                s1 = shorten(s1);
                if (s1 == "")
                {
                    break;
                }
            }

            return s1;
        }

        /// <summary>
        /// Longer than 4 characters: the last four are dropped and "..." is added, so each call is
        /// one character shorter and the ellipsis is kept. Shorter strings degrade "T..." to "T..",
        /// then "T.", then "T", then the empty string. Length 0 or 1 gives "".
        /// </summary>
        public static string shorten(string s)
        {
            if (s.Length > 4)
            {
                return s.Substring(0, s.Length - 4) + "...";
            }

            if (s.Length == 4)
            {
                return s.Substring(0, 1) + "..";
            }

            if (s.Length == 3)
            {
                return s.Substring(0, 1) + ".";
            }

            if (s.Length == 2)
            {
                return s.Substring(0, 1);
            }

            return "";
        }

        /// <summary>
        /// Checked shows plain text, since '\0' turns masking off; unchecked restores '*'. Find
        /// searches child controls recursively, and indexing the first result throws if no
        /// "password" box exists.
        /// </summary>
        private static void checkchanged(Object sender, EventArgs e)
        {
            var chb = (CheckBox)sender;
            TextBox tb = (TextBox)chb.Parent.FindForm().Controls.Find("password", true)[0];
            if (chb.Checked)
            {
                tb.PasswordChar = '\0';
            }
            else
            {
                tb.PasswordChar = '*';
            }
        }

        /// <summary>
        /// True only when the current Windows identity is in the built-in Administrators role. Any
        /// exception gives false.
        /// </summary>
        public static bool isAdmin()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (Exception e)
            {
            }
            return false;
        }

        public static string getOnlineTrainingUrl()
        {
            return "https://www.alvetro.com/training";
        }
        public static string getAlvetroWebSiteUrl()
        {
            return "https://www.alvetro.com";
        }
        public static string getAlvetroDownloadSiteUrl()
        {
            return "https://download.alvetro.com";
        }
        public static string getEivaeLearningSiteUrl()
        {
            return "https://elearning.alvetro.com";
        }
        public static string getAlvetroSupportSiteUrl()
        {
            return "https://support.alvetro.com";
        }
        /// <summary>
        /// The search phrase is appended as given, with no URL encoding, so callers must pass a
        /// phrase that is already encoded.
        /// </summary>
        public static string getSearchAlvetroSiteUsingGoogleUrl(string searchPhrase)
        {
            return "http://www.google.com/search?q=" + searchPhrase + "+site:alvetro.com";
        }
        public static string getSearchUsingGoogleUrl(string searchPhrase)
        {
            return "http://www.google.com/search?q=" + searchPhrase;
        }

        /// <summary>
        /// Maps menu text or a path to an icon file name. It takes the last backslash segment, or
        /// the parent folder name when that segment is "Project.nmp". It then lowercases the text
        /// and keeps only ASCII letters and digits. For example, "&amp;Open File..." gives
        /// "openfile.png".
        /// </summary>
        public static string getIconFileName(string itemText)
        {
            var ss = itemText.Split('\\');
            itemText = ss[ss.Length - 1];
            if (itemText == "Project.nmp")
            {
                itemText = ss[ss.Length - 2];
            }
            StringBuilder sbb = new StringBuilder(256);
            String txt = itemText.ToLower();
            for (int i = 0; i < txt.Length; i++)
            {
                var c1 = txt[i];
                if ((('a' <= c1 && c1 <= 'z') || ('0' <= c1 && c1 <= '9')))
                {
                    sbb.Append(c1);
                }
            }

            sbb.Append(".png");
            return sbb.ToString();
        }
        /// <summary>
        /// Converts a GDI+ bitmap to a WPF BitmapImage by saving it as BMP into memory and using
        /// that stream as the source. The stream is rewound first, because saving leaves it
        /// positioned at the end. Null input gives null.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage ConvertBitmap(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            MemoryStream ms = new MemoryStream();
            bitmap?.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();

            ms.Seek(0, SeekOrigin.Begin);

            image.StreamSource = ms;
            image.EndInit();
            return image;
        }
        /// <summary>
        /// Path to icons (works only for installed versions)
        /// </summary>
        public static string GetIconPathFromInstallIconFolder(string text)
        {
            // Builds the path only; it does not check whether the file exists.
            var path = EUtil.GetInstallFolder() + @"\icons";
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(path);
            sb.Append(@"\");
            sb.Append(getIconFileName(text));
            return sb.ToString();
        }

        /// <summary>
        /// Uses the icons folder under the install folder.
        /// </summary>
        public static Bitmap GetIcon(string text)
        {
            return GetIcon(text, GetInstallFolder() + @"\icons");
        }

        /// <summary>
        /// Returns null when the file is missing. Otherwise it copies the loaded image into a new
        /// Bitmap inside the using block, so the file is released when the temporary image is
        /// disposed. GDI+ reports unreadable image files as OutOfMemoryException, which is turned
        /// into null here.
        /// </summary>
        public static Bitmap GetIcon(string text, string iconFolder)
        {
            StringBuilder sb = new StringBuilder(1024);
            sb.Append(iconFolder);
            sb.Append(@"\");
            sb.Append(getIconFileName(text));
            var fname = sb.ToString();
            if (File.Exists(fname))
            {
                try
                {
                    using (var temp = (Bitmap)Image.FromFile(fname))
                    {
                         return new Bitmap(temp);
                    }
                }
                catch (OutOfMemoryException e)
                {
                    return null;
                }
            }
            return null;
        }
        public static void applyIcons(System.Windows.Forms.ToolStripItemCollection items)
        {
            applyIcons(items, GetInstallFolder() + @"\icons");
        }


        /// <summary>
        /// Gives each item that has no image the icon named after its text. It recurses into
        /// drop-downs only for items that had no image, so submenus under an item that already has
        /// an image are skipped. Any exception ends the walk silently, leaving the remaining items
        /// without icons.
        /// </summary>
        public static void applyIcons(System.Windows.Forms.ToolStripItemCollection items, string iconFolder)
        {
            try
            {
                if (items.Count == 0)
                {
                    return;
                }
                foreach (ToolStripItem item in items)
                {
                    if (item.Image == null)
                    {
                        item.Image = GetIcon(item.Text, iconFolder);
                        ToolStripMenuItem mi = item as ToolStripMenuItem;
                        if (mi != null)
                        {
                            applyIcons(mi.DropDownItems, iconFolder);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }


        }
        /// <summary>
        /// Changes the document in place and returns it for chaining. It removes xmlns declaration
        /// attributes on elements below the root, then renames every element to its local name, so
        /// plain names can be used in queries.
        /// </summary>
        public static XDocument RemoveXmlns(this XDocument doc)
        {
            doc.Root.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();

            foreach (var elem in doc.Descendants())
                elem.Name = elem.Name.LocalName;

            return doc;
        }


        /// <summary>
        /// Lazily yields the nodes from first to last, reading Next only after the caller resumes.
        /// Removing the yielded node detaches it, so its Next becomes null and the walk ends early.
        /// </summary>
        public static IEnumerable<LinkedListNode<T>> EnumerateNodes<T>(this LinkedList<T> list)
        {
            var node = list.First;
            while (node != null)
            {
                yield return node;
                node = node.Next;
            }
        }


        /// <summary>
        /// Reads the whole file into memory, so the file is not locked. A copy is then made so the
        /// result does not depend on the memory stream. A non-bitmap image makes
        /// the cast yield null, and then the Bitmap constructor throws.
        /// </summary>
        public static Bitmap ImageFromFile(string fn)
        {
            using (var temp = FastLoadImageFromFile(fn))
            {
                var ret = new Bitmap(temp);
                return ret;
            }
        }

        /// <summary>
        /// Reading all bytes first means the file is not held open. The "as Bitmap" cast gives null
        /// for image kinds that are not Bitmap.
        /// </summary>
        public static Bitmap FastLoadImageFromFile(string path)
        {
            // The stream stays open for the lifetime of the image, as GDI+ requires.
            var stream = new MemoryStream(File.ReadAllBytes(path));
            return Image.FromStream(stream) as Bitmap;
        }

        /// <summary>
        /// Paints the image over white on a new bitmap of the same size, so every pixel becomes
        /// opaque. A half-transparent pixel comes out blended with white.
        /// </summary>
        public static Bitmap removeAlpha(Image hh)
        {
            var nameplateUnmasked = new Bitmap(hh.Width, hh.Height);

            var gg = Graphics.FromImage(nameplateUnmasked);
            gg.Clear(Color.White);
            gg.DrawImage(hh, 0, 0);
            return nameplateUnmasked;
        }

        /// <summary>
        /// Picks the save format from the ending of the name, without regard to case, so
        /// "scan.TIFF" gives Tiff. Anything unrecognised, including ".png" or a name with no
        /// extension, falls back to PNG.
        /// </summary>
        public static System.Drawing.Imaging.ImageFormat getImageFormat(string imagefn)
        {
            var ext = imagefn.ToLower();

            if (ext.EndsWith(".tif"))
            {
                return System.Drawing.Imaging.ImageFormat.Tiff;
            }
            if (ext.EndsWith(".tiff"))
            {
                return System.Drawing.Imaging.ImageFormat.Tiff;
            }
            else if (ext.EndsWith(".jpg"))
            {
                return System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else if (ext.EndsWith(".jpeg"))
            {
                return System.Drawing.Imaging.ImageFormat.Jpeg;
            }
            else if (ext.EndsWith(".bmp"))
            {
                return System.Drawing.Imaging.ImageFormat.Bmp;
            }

            return System.Drawing.Imaging.ImageFormat.Png;
        }

        /// <summary>
        /// Builds a file dialog filter of "description|pattern" pairs with the default extension's
        /// pair first. The extension must include the dot and be lowercase to match; null or
        /// unknown puts PNG first. For example, ".jpg" gives Jpg, then Png, Tif and Bmp.
        /// </summary>
        public static string getSaveDialogImageFilters(String defaultExtension = null)
        {
            List<string> sfilters = new List<string>();
            List<string> filters = new List<string>();

            sfilters.Add("Png Image (*.png)");
            filters.Add("*.png");
            sfilters.Add("Tif Image (*.tif)");
            filters.Add("*.tif");
            sfilters.Add("Bmp Image (*.bmp)");
            filters.Add("*.bmp");
            sfilters.Add("Jpg Image (*.jpg)");
            filters.Add("*.jpg");

            int n = defaultExtension == null ? 0 : filters.IndexOf("*" + defaultExtension);
            if (n < 0)
            {
                n = 0;
            }

            var filter = "";
            filter = sfilters[n] + "|" + filters[n];
            for (int i = 0; i < sfilters.Count; i++)
            {
                if (i != n)
                {
                    filter = filter + "|" + sfilters[i] + "|" + filters[i];
                }
            }

            return filter;
        }

        /// <summary>
        /// Returns the window's Result only when ShowDialog returns true. A false or null result
        /// returns null.
        /// </summary>
        public static List<string> getUserStrings(List<string> available, List<string> selected, string leftCaption,
            string rightCaption, string title)
        {
            var us = new Alvetro.Utils.WPF.Windows.UserSelection(available, selected) { LeftCaption = leftCaption, RightCaption = rightCaption, Title = title };
            if (us.ShowDialog() != true)
            {
                return null;
            }

            return us.Result;
        }

        /// <summary>
        /// A null pool or selection is treated as empty. Items are boxed to object for the
        /// non-generic form, the label callback casts them back to T, and the chosen objects are
        /// cast back on OK. The default label is ToString, or "" for null. Progress markers are
        /// written to the crash log before the form is shown and after it is accepted.
        /// </summary>
        public static List<T> getSubsetFromUser<T>(List<T> pool, List<T> selected, Func<T, string> getLabel = null,
            string caption = "Select items")
        {
            if (pool == null)
            {
                pool = new List<T>();
            }
            if (selected == null)
            {
                selected = new List<T>();
            }

            var p1 = pool.Select(k => (object)k).ToList();
            var s1 = selected.Select(k => (object)k).ToList();
            getLabel = getLabel ?? (arg => arg == null ? "" : arg.ToString());
            ECrashLog.sLogMessage("xgth32 get subset b");
            var dd = new SubsetSelectForm(p1, s1, caption, 
                (object o) => { return getLabel.Invoke((T)o); }
            );
            if (dd.ShowDialog(EMessageBox.MF) != DialogResult.OK)
            {

                return null;
            }

            ECrashLog.sLogMessage("xgth32 get subset c");
            return dd.getSelected().Select(k => (T)k).ToList();
        }

        /// <summary>
        /// On OK it returns the same checks list object that was passed to the window, rather than
        /// reading values back from the window. Any other result returns null.
        /// </summary>
        public static List<bool> openCheckBoxWindow(List<string> items, List<bool> checks, String caption)
        {
            var c = new CheckBoxWindow(items, checks, caption);
            if (c.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return null;
            }
            return checks;
        }
        /// <summary>
        /// Loops until the chosen folder exists, can be created, or the user gives up; cancelling
        /// the folder dialog returns null. For a missing folder, 0 (Retry) reopens the dialog, 2
        /// (Cancel) returns null, and any other result tries to create the folder. A failed create
        /// shows the error and reopens the dialog.
        /// </summary>
        public static string GetUserFolder(string message, string caption, string recentkey, string defaultValue)
        {
            var n = new SelectFolderDialog(message, caption, recentkey, defaultValue) { TopMost = true };

            while (true)
            {
                if (n.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }
                var folder = n.folder;
                if (System.IO.Directory.Exists(folder))
                {
                    return folder;
                }

                int n1 = EMessageBox.Show(folder, "Directory does not exist", "Retry|Create Directory|Cancel", MessageIcon.warning);
                if (n1 == 0)
                {
                    continue;
                }

                if (n1 == 2)
                {
                    return null;
                }

                try
                {
                    System.IO.Directory.CreateDirectory(folder);
                    return folder;
                }
                catch (Exception e)
                {
                    EMessageBox.ShowError(folder + "\n\n" + e.Message, "Couldn't create directory");
                }
            }
        }

        /// <summary>
        /// Starts in startdir only if it exists. Returns null unless the user confirms.
        /// </summary>
        public static string getFolderFromUser(string startdir)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Select Folder";
            dlg.ShowNewFolderButton = true;
            if (System.IO.Directory.Exists(startdir))
            {
                dlg.SelectedPath = startdir;
            }

            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return dlg.SelectedPath;
        }
        


        public static string ShowFolderSelectDialog(string initialPath, string recentKey)
        {
            return ShowFolderSelectDialog(initialPath, recentKey, IntPtr.Zero);
        }
        /// <summary>
        /// Starts in the folder remembered under recentKey, falling back to initialPath, in a
        /// Windows API Code Pack folder picker. It returns the chosen path or null. A non-zero
        /// handle makes the picker modal to that window. The choice is not stored back under
        /// recentKey here.
        /// </summary>
        public static string ShowFolderSelectDialog(string initialPath, string recentKey, IntPtr windowHandle)
        {

            string result = null;
            initialPath = Recent.getString(recentKey, initialPath);
            var dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog() { IsFolderPicker = true };
            if (!string.IsNullOrWhiteSpace(initialPath))
            {
                dialog.InitialDirectory = initialPath;
            }

            Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult ret;
            if (windowHandle != IntPtr.Zero)
            {
                ret = dialog.ShowDialog(windowHandle);
            }
            else
            {
                ret = dialog.ShowDialog();
            }


            if (ret == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                result = dialog.FileName;
            }
            return result;
        }


        /// <summary>
        /// Both prompts forward to gui unchanged.
        /// </summary>
        public static string GetUserString(string sMessage, string sCaption, string sDefaultValue, string recentKey = null)
        {
            return gui.GetUserString(sMessage, sCaption, sDefaultValue, recentKey);
        }
        public static string GetUserPassword(string sMessage, string sCaption)
        {
            return gui.GetUserPassword(sMessage, sCaption);
        }
        /// <summary>
        /// Starts the file through EProcess with only the file name and an optional maximized
        /// window style. An empty name, a missing file, or any start failure is shown in a message
        /// box instead of being thrown.
        /// </summary>
        public static void OpenFileInDefaultEditor(string fn, bool maximized)
        {
            try
            {
                if (string.IsNullOrEmpty(fn))
                {
                    EMessageBox.Show("No file defined", "Open file in default editor");
                    return;
                }
                if (!System.IO.File.Exists(fn))
                {
                    EMessageBox.Show("File does not exist\n" + fn, "Open file in default editor");
                    return;
                }

                EProcess process = new EProcess();
                process.StartInfo.FileName = fn;
                if (maximized)
                {
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                }
                process.Start();
            }
            catch (Exception e)
            {
                EMessageBox.ShowError(e.Message, "Open file in default editor");
            }
        }

        /// <summary>
        /// Copies the files, then recurses into each subfolder. CreateDirectory does nothing when
        /// the folder already exists. File.Copy is called without overwrite, so an existing target
        /// file throws and leaves the copy part-done.
        /// </summary>
        public static void CopyDirectories(string sourceDir, string targetDir, bool subDirectoriesToo = true)
        {
            System.IO.Directory.CreateDirectory(targetDir);
            foreach (var files1 in System.IO.Directory.GetFiles(sourceDir))
            {
                System.IO.File.Copy(files1, System.IO.Path.Combine(targetDir, System.IO.Path.GetFileName(files1)));
            }

            if (subDirectoriesToo)
            {
                foreach (var subDirectory in System.IO.Directory.GetDirectories(sourceDir))
                {
                    CopyDirectories(subDirectory, System.IO.Path.Combine(targetDir, System.IO.Path.GetFileName(subDirectory)), true);
                }
            }
        }

        
        /// <summary>
        /// Scans the HKLM App Paths subkeys for the first name that contains appName, using an
        /// ordinal, case-sensitive match. It then reads the default value of appName + ".exe" and
        /// sets directory to that path's folder. A match returns true even when the value is empty,
        /// and directory is left unchanged then. Registry errors give false.
        /// </summary>
        public static bool CheckIfAppIsInstalledAndGetBackDirectory(string appName, ref string directory)
        {
            if (appName == null)
            {
                return false;
            }

            try
            {
                const string Key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(Key))
                {
                    foreach (string subKeyName in registryKey.GetSubKeyNames())
                    {
                        if (!string.IsNullOrWhiteSpace(subKeyName) && subKeyName.Contains(appName))
                        {
                            // The key opened is built from appName, not from the matched subkey
                            // name. If that key is absent, rk is null, and the resulting exception
                            // is caught and gives false.
                            string subKey = Key + @"\" + appName + @".exe";
                            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(subKey))
                            {
                                string path = rk.GetValue(string.Empty) as string;
                                if (!string.IsNullOrWhiteSpace(path))
                                {
                                    directory = System.IO.Path.GetDirectoryName(path);
                                }
                            }

                            return true;
                        }
                    }
                }
            }
            catch (Exception e)//incase we don't have access to the registry
            {
            }
            return false;
        }

        /// <summary>
        /// Expands environment variables such as %TEMP%, then opens a folder directly, or starts
        /// Explorer with "/select," so a file is shown highlighted in its folder. A path that is
        /// neither is reported but still returns true. Only blank input or a start failure returns
        /// false.
        /// </summary>
        public static bool OpenFolder(string file_or_folder)
        {
            if (string.IsNullOrWhiteSpace(file_or_folder))
            {
                return false;
            }
            var fn = System.Environment.ExpandEnvironmentVariables(file_or_folder);
            try
            {
                if (string.IsNullOrEmpty(fn))
                {
                    EMessageBox.Show("No file or folder defined", "Open Folder");
                    return false;
                }
                if (System.IO.Directory.Exists(fn))
                {
                    var process = new EProcess();
                    process.StartInfo.FileName = fn;
                    process.Start();
                }
                else if (System.IO.File.Exists(fn))
                {
                    EProcess.Start("explorer.exe", "/select,\"" + fn + "\"");
                }
                else
                {
                    EMessageBox.Show(fn, "File or folder does not exist");
                }
                return true;
            }
            catch (Exception)
            {
                EMessageBox.Show("Unable to open folder " + fn);
            }

            return false;
        }

        /// <summary>
        /// True when every non-empty line splits into the same number of fields under SplitString
        /// and that number is at least two. A line that starts with '&lt;' and ends with '&gt;'
        /// rejects at once. For example, field counts 3 and 3 give true, while 3, 3 and 2 give
        /// false. Empty input, or only empty lines, gives false because columnCount stays -1.
        /// </summary>
        public static bool iscsv(string[] lines)
        {

            int columnCount = -1;
            for (int il = 0; il < lines.Length; il++)
            {
                var line = lines[il];
                if (!string.IsNullOrEmpty(line))
                {
                    if (line.StartsWith("<") && line.EndsWith(">"))
                    {
                        return false;
                    }
                    var ss = SplitString(line);
                    if (columnCount == -1)
                    {
                        columnCount = ss.Length;
                    }
                    else
                    {
                        if (ss.Length != columnCount)
                        {
                            return false;
                        }
                    }
                }
            }
            return columnCount >= 2;
        }

        /// <summary>
        /// Samples at most the first 100 lines of an ASCII file. It returns true if any line has at
        /// least three fields whose first three parse as invariant-culture floats, such as "10.5",
        /// "20" and "-3.25". A non-ASCII file, or one that cannot be opened, gives false.
        /// </summary>
        public static bool isXYZ(string file)
        {
            const int maxlines = 100;

            bool readasdouble = true;

            if (!EUtil.IsAsciiFile(file))
            {
                return false;
            }

            int nok = 0;

            StreamReader sr1 = EFile.readTextFile(file, false);
            if (sr1 == null)
            {
                return false;
            }

            for (int i = 0; i < maxlines; i++)
            {
                var line = sr1.ReadLine();
                if (line == null)
                {
                    break;
                }
                var ss = SplitString(line);

                if (ss.Length >= 3 && readasdouble && 
                    double.TryParse(ss[0], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var xx)
                    && double.TryParse(ss[1], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out xx)
                    && double.TryParse(ss[2], System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out xx)
                    )
                {
                    nok++;
                }
            }

            sr1.Close();
            return nok > 0;
        }
    }
}
