/*
 * A custom WinForms message box that paints an icon, a bold caption and the message text above a
 * centered row of auto-sized buttons, and returns the zero-based index of the chosen button. The
 * static Show overloads first let defaultAnswer2 answer without any UI, then build the form: the
 * constructor measures text and sizes the window, createButtons turns a pipe-separated spec such
 * as "Yes|No{icon}" into buttons filtered by HideButtonFunction, and initCloseButton picks the
 * index returned on Escape or the title-bar close. The MessageBoxButtons overloads marshal onto
 * MF's thread and translate indices into DialogResult values. The static members MF, title,
 * HideButtonFunction and defaultAnswer2 are shared by every box.
 */
using Alvetro.Utils.Properties;
using Alvetro.Common.SystemExtensions;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.Utils;

namespace Alvetro.Utils
{
    public partial class EMessageBox : Form
    {
        /// <summary>
        /// Layout sizes in pixels; the constructor overwrites textboxborder, buttonspacing,
        /// imagesize, buttonh and buttonPanelh, so only maxtextwidth keeps its initial value here.
        /// </summary>
        int textboxborder = 20;
        int buttonPanelh = 48;
        int buttonh = 26;
        int buttonspacing = 10;
        int maxtextwidth = 700;
        int imagesize = 128;

        string caption, message;
        Font fnormal, fhead;
        /// <summary>
        /// Index returned to the caller: preset by initCloseButton to the Escape/close answer (or
        /// -1 when there is none) and replaced by the Tag of a clicked button.
        /// </summary>
        public int result;
        int texty, bmw, bmh;
        Bitmap bm;
        int headh;
        string[] abuttons;
        /// <summary>
        /// Parallel to abuttons: entry i holds i when button i is shown and -1 when
        /// HideButtonFunction hid it.
        /// </summary>
        int[] shownButtonsAnswers;
        /// <summary>
        /// When null, the window title is taken from the executable file name instead.
        /// </summary>
        public static string title;

        private IContainer components = null;


        /// <summary>
        /// Function to decide if a message box button should be not be shown to a user.
        /// If this is null, then all buttons will be shown.
        /// 
        /// First parameter is a message box code.
        /// 
        /// Second parameter is the text parameter of a messagebox button.
        /// 
        /// If returns true, the button is shown.
        /// </summary>
        public static Func<string/*messagebox code*/, string/*button text*/, bool/*show button*/> HideButtonFunction = null;


        /// <summary>
        /// Explicit icon kinds map straight to resources; any other kind, such as auto, falls back
        /// to the question image when the message contains a '?' and to the information image
        /// otherwise.
        /// </summary>
        private Bitmap getBitmap(string message, MessageIcon icon)
        {
            if (icon == MessageIcon.information) return Properties.Resources.information;
            if (icon == MessageIcon.question) return Properties.Resources.question;
            if (icon == MessageIcon.warning) return Properties.Resources.warning;
            if (icon == MessageIcon.error) return Properties.Resources.error;
            if (icon == MessageIcon.check) return Properties.Resources.check;
            if (icon == MessageIcon.locked) return Properties.Resources.locked;
            if (icon == MessageIcon.delete) return Properties.Resources.delete;

            if (message.Contains("?")) return Properties.Resources.question;
            else return Properties.Resources.information;
        }


        /// <summary>
        /// Wraps at maxtextwidth (700 px) and uses the same GenericTypographic format that OnPaint
        /// draws with, so measured and painted text line up.
        /// </summary>
        private SizeF getTextSize(string s, Font f, Graphics g)
        {
            StringFormat sf = StringFormat.GenericTypographic;
            SizeF sz = g.MeasureString(s, f, maxtextwidth, sf);
            return sz;
        }


        /// <summary>
        /// Builds the whole layout up front; the window is sized to the measured caption, message,
        /// icon and buttons and then locked to that size.
        /// </summary>
        public EMessageBox(string message, string caption, string buttons, MessageIcon icon, string messageBoxCode = null)
        {
            result = -1;

            textboxborder = 10;
            buttonspacing = 10;
            imagesize = 64;
            // A null spec gives a single OK button, which the overloads without a buttons argument
            // rely on.
            if (buttons == null) buttons = "OK";
           

            InitializeComponent();
            EUtil.fixFont(this);
          
            // Taken after fixFont so that measurement, painting and the derived caption font all
            // use the adjusted form font.
            fnormal = Font;
            fhead = new Font(Font.FontFamily, Font.Size * 1.5f, FontStyle.Bold);

            // Button and panel heights scale with the font: a Font.Height of 13 gives 26 px
            // buttons in a 52 px panel.
            buttonh = Font.Height * 2;
            buttonPanelh = buttonh * 2;

            this.TopMost = true;

            // A failure to load the application icon is ignored and the default form icon stays.
            try
            {
                Icon = EUtil.getApplicationIcon();
            }
            catch (Exception)
            {
                
            }

            if (title == null)
            {
                string apptitle = System.IO.Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
                // The "_hidden" part is removed from the executable name before it becomes the
                // window title.
                apptitle = apptitle.Replace("_hidden", "");

                Text = apptitle;
            }
            else this.Text = title;

            this.message = message;
            this.caption = caption;
            bm = getBitmap(message, icon);
            // One factor from the width is applied to both sides to keep the aspect ratio: a
            // 128x96 image becomes 64x48.
            double scale = (double)imagesize / (double)bm.Width;
            bmw = (int)Math.Round(bm.Width * scale);
            bmh = (int)Math.Round(bm.Height * scale);
            Graphics g = CreateGraphics();

            int totalButtonWidth = 0;
            // The message text stands in for messageBoxCode when none is given; either is passed
            // through GetLegalFileName and handed to HideButtonFunction as the code.
            string buttonentrytext = EUtil.GetLegalFileName(messageBoxCode ?? message);
            var mmLocal = createButtons(buttons, out totalButtonWidth, g, buttonentrytext);

            // Must follow createButtons, because it reads abuttons after the {icon} markers have
            // been stripped from the labels.
            initCloseButton();

            // OnPaint already starts the message headh pixels below the caption, so this leading
            // newline adds one blank line between them; it is added before measuring so the height
            // includes it.
            if (caption != null) this.message = "\n" + this.message;

            SizeF mms = getTextSize(caption, fhead, g);
            int mmw = (int)Math.Ceiling(mms.Width);
            headh = (int)Math.Ceiling(mms.Height);
            mms = getTextSize(this.message, fnormal, g);
            int txtw = (int)Math.Ceiling(mms.Width);
            int txth = (int)Math.Ceiling(mms.Height);

            int captionW = Math.Max(mmw, txtw);
            int captionH = headh + txth;
            texty = textboxborder;

            // Text shorter than the icon is centered vertically against it: with bmh 64 and
            // captionH 40, texty becomes 10 + 12 = 22 and the text area is treated as 64 high.
            if (captionH < bmh)
            {
                texty += (bmh - captionH) / 2;
                captionH = bmh;
            }
            int middlepanelX = textboxborder;
            // Border, icon, border, text, border; for example 10 + 64 + 10 + 300 + 10 = 394 px.
            int window_w = middlepanelX + bmw + middlepanelX + captionW + middlepanelX;
            int window_h = middlepanelX + Math.Max(captionH, bmh) + middlepanelX + buttonPanelh;

            // A button row wider than the text layout widens the window, leaving 10 px on each
            // side.
            if (window_w < totalButtonWidth + 20) window_w = totalButtonWidth + 20;

            this.SetClientSizeCore(window_w, window_h);
            // Setting both limits to the current size stops the user from resizing the box.
            this.MinimumSize = this.Size;
            this.MaximumSize = this.Size;
            // The row is centered horizontally, and buttons_y centers the buttons vertically
            // inside the bottom panel.
            int buttons_x = (window_w - totalButtonWidth) / 2;
            int buttons_y = window_h - buttonPanelh + (buttonPanelh - buttonh) / 2;
            for (int i = 0; i < mmLocal.Count; i++)
            {
                mmLocal[i].Location = new Point(buttons_x, buttons_y);
                buttons_x += mmLocal[i].Width + buttonspacing;
            }
        }
        /// <summary>
        /// Parses the pipe-separated spec; each button's Tag keeps its index in the full spec, so
        /// results stay stable even when earlier buttons are hidden.
        /// </summary>
        private List<Button> createButtons(string buttons, out int totalw, Graphics g,string messageBoxCode=null)
        {
            abuttons = buttons.Split('|');
            shownButtonsAnswers = new int[abuttons.Length];
           
            totalw = 0;
            List<Button> bs = new List<Button>();

            for (int i = 0; i < abuttons.Length; i++)
            {

                shownButtonsAnswers[i] = i;

                Bitmap buttonBitmap = null;
               


                try
                {

                    // The text between the first '{' and first '}' names an icon, which is loaded
                    // and its marker removed from the label; a '{' with no '}' makes Substring
                    // throw, and the catch then leaves the label unchanged and without an image.
                    int buttonPostfixIndex1 = abuttons[i].IndexOf("{");
                    int buttonPostfixIndex2 = abuttons[i].IndexOf('}');
                    if (buttonPostfixIndex1 >= 0)
                    {
                        string iconpostfix = abuttons[i].Substring(buttonPostfixIndex1 + 1, buttonPostfixIndex2 - buttonPostfixIndex1 - 1);
                        buttonBitmap = EUtil.getIconImage(iconpostfix);
                        abuttons[i] = abuttons[i].Replace("{" + iconpostfix + "}", "");
                    }

                }
                catch (Exception)
                {
                    
                }

                // A button is hidden only when the function returns false; hidden ones get -1 and
                // no control is created for them.
                bool hideButton = HideButtonFunction != null ? HideButtonFunction(messageBoxCode, abuttons[i] ) == false : false;
                if (hideButton)
                {
                    shownButtonsAnswers[i] = -1;
                    continue;
                }


                
                var b = Gui.newButton();

                var sz = g.MeasureString(abuttons[i], this.Font);
                int szi = (int)Math.Ceiling(sz.Width);
                b.Text = abuttons[i];
                b.Height = buttonh;
                b.Click += b_Click;

                b.Anchor = AnchorStyles.Bottom;
                b.Tag = i;

                int fitToContentWidth = 0;
                // Width fits the measured label: with no image 25 + text + 25, so a 30 px label
                // gives 80; with an image 16 + text + 32, so the same label gives 78.
                if (buttonBitmap == null)
                {
                    fitToContentWidth = 25 + szi + 25;
                }

                if(buttonBitmap != null) {
                    
                    fitToContentWidth = 16 + szi + 16 + 16;
                    b.TextImageRelation = TextImageRelation.TextBeforeImage;
                    b.Image = buttonBitmap;
                }


                b.Width = fitToContentWidth;
                b.Name = b.Text;
                this.Controls.Add(b);
                
                totalw += b.Width;
                bs.Add(b);
            }

            totalw += ((abuttons.Length - 1) * buttonspacing);

            return bs;
        }

        /// <summary>
        /// Paints everything above the button panel by hand: background, scaled icon at the
        /// top-left border, then caption and message in the column right of the icon.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            int middlepanelh = ClientRectangle.Height - buttonPanelh;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            
            g.FillRectangle(SystemBrushes.Control, 0, 0, ClientRectangle.Width, middlepanelh);
            g.DrawImage(bm, textboxborder, textboxborder, bmw, bmh);

            int mmx1 = textboxborder + bmw + textboxborder;
            int mmx2 = ClientRectangle.Width - textboxborder;

            // The 2000 px height leaves only the width to constrain wrapping; that width matches
            // the measured text width because the window was sized from it.
            Rectangle r = new Rectangle(mmx1, texty, mmx2 - mmx1, 2000);
            r.Y = texty;
            var b = new System.Drawing.SolidBrush(SystemColors.ControlText);
            g.DrawString(caption, fhead, b, r, StringFormat.GenericTypographic);
            // The message is drawn headh pixels lower, directly under the measured caption height.
            r.Y = texty + headh;

            g.DrawString(message, fnormal, SystemBrushes.ControlText, r, StringFormat.GenericTypographic);

        }
        /// <summary>
        /// Records the clicked button's spec index and closes, which ends ShowDialog in the
        /// blocking Show path.
        /// </summary>
        void b_Click(object sender, EventArgs e)
        {
            Button b = (Button)sender;
            result = (int)b.Tag;

            RobotDiagnostics.log("K6514", "Button result assigned to " + result);

            Close();
        }

        /// <summary>
        /// Chooses the Escape/close answer by priority Cancel, then Close, then OK, each matched
        /// case-insensitively against the whole label, and turns on the control box only when one
        /// is found; for "Yes|No|Cancel" result becomes 2, for "Yes|No" it stays -1 and the box has
        /// no close button.
        /// </summary>
        private void initCloseButton()
        {
            if (abuttons == null || abuttons.Length == 0)
            {
                ControlBox = true;
                result = 0;
                return;
            }
            // Find cancel button
            for (int i = 0; i < abuttons.Length; i++)
            {
                if (abuttons[i].ToLower() == "cancel")
                {
                    ControlBox = true;
                    result = i;
                    return;
                }
            }

            // find close button
            for (int i = 0; i < abuttons.Length; i++)
            {
                if (abuttons[i].ToLower() == "close")
                {
                    ControlBox = true;
                    result = i;
                    return;
                }
            }
            // find ok button
            for (int i = 0; i < abuttons.Length; i++)
            {
                if (abuttons[i].ToLower() == "ok")
                {
                    ControlBox = true;
                    result = i;
                    return;
                }
            }

            result = -1;
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so the form sees Escape even while a button
        /// has focus; Escape closes only when initCloseButton found a default answer.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {

                if (result >= 0)
                {
                    Close();
                    return;
                }
            }
        }

        private static Control __MF;

        /// <summary>
        /// Owner window for every box, also used to reach the UI thread; a disposed owner is
        /// cleared the next time a box is shown.
        /// </summary>
        public static Control MF
        {
            get { return EMessageBox.__MF; }
            set { EMessageBox.__MF = value; }
        }


        private delegate void simpleDel();



        /// <summary>
        /// Every named MessageBoxIcon value maps to a MessageIcon and selects the custom box; index
        /// results are translated into DialogResult, and a box closed with -1 counts as Cancel
        /// where the set has that branch.
        /// </summary>
        private static DialogResult showbox(System.Windows.Forms.IWin32Window w, string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            bool shownModern = false;
            var icontype = MessageIcon.auto;

            if (icon == System.Windows.Forms.MessageBoxIcon.None)
            {
                icontype = MessageIcon.auto;
                shownModern = true;
            }
            if (icon == System.Windows.Forms.MessageBoxIcon.Question)
            {
                icontype = MessageIcon.question;
                shownModern = true;
            }
            if (icon == System.Windows.Forms.MessageBoxIcon.Warning || icon == System.Windows.Forms.MessageBoxIcon.Exclamation)
            {
                icontype = MessageIcon.warning;
                shownModern = true;
            }
            if (icon == System.Windows.Forms.MessageBoxIcon.Error || icon == System.Windows.Forms.MessageBoxIcon.Hand || icon == System.Windows.Forms.MessageBoxIcon.Stop)
            {
                icontype = MessageIcon.error;
                shownModern = true;
            }
            if (icon == System.Windows.Forms.MessageBoxIcon.Information || icon == System.Windows.Forms.MessageBoxIcon.Asterisk)
            {
                icontype = MessageIcon.information;
                shownModern = true;
            }

            if (shownModern)
            {
                if (buttons == System.Windows.Forms.MessageBoxButtons.OK)
                {
                    // The result of a single OK box is not inspected, so this always reports OK.
                    Show(text, caption, "OK", icontype);
                    return DialogResult.OK;
                }
                else if (buttons == System.Windows.Forms.MessageBoxButtons.YesNo)
                {
                    int b = Show(text, caption, "Yes|No", icontype);
                    if (b == 0) return DialogResult.Yes;
                    if (b == 1) return DialogResult.No;
                    return DialogResult.Cancel;
                }
                else if (buttons == System.Windows.Forms.MessageBoxButtons.YesNoCancel)
                {
                    int b = Show(text, caption, "Yes|No|Cancel", icontype);
                    if (b == 0) return DialogResult.Yes;
                    if (b == 1) return DialogResult.No;
                    return DialogResult.Cancel;
                }
                else if (buttons == System.Windows.Forms.MessageBoxButtons.RetryCancel)
                {
                    int b = Show(text, caption, "Retry|Cancel", icontype);
                    if (b == 0) return DialogResult.Retry;
                    return DialogResult.Cancel;
                }
                else if (buttons == System.Windows.Forms.MessageBoxButtons.OKCancel)
                {
                    int b = Show(text, caption, "OK|Cancel", icontype);
                    if (b == 0) return DialogResult.OK;
                    return DialogResult.Cancel;
                }
            }

            // Reached for button sets with no branch above, such as AbortRetryIgnore, which use
            // the standard system box.
            return MessageBox.Show(w, text, caption, buttons, icon);
        }


        /// <summary>
        /// Called from a non-UI thread, Invoke runs showbox synchronously on MF's thread and copies
        /// out its answer; if the owner is disposed meanwhile the call reports Abort.
        /// </summary>
        public static DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            var mf = EMessageBox.MF;
            if (mf != null && mf.IsDisposed)
            {
                mf = null;
                EMessageBox.MF = null;
            }
            if (mf != null && mf.InvokeRequired)
            {
                DialogResult dr = System.Windows.Forms.DialogResult.Cancel;
                try
                {
                    mf.Invoke((simpleDel)(() =>
                    {
                        dr = showbox(mf, text, caption, buttons, icon);
                    }));
                }
                catch (ObjectDisposedException)
                {
                    return DialogResult.Abort;
                }
                return dr;
            }

            return showbox(mf, text, caption, buttons, icon);
        } 
        public static DialogResult Show(string text, string caption, System.Windows.Forms.MessageBoxButtons buttons)
        {
            return Show(text, caption, buttons, System.Windows.Forms.MessageBoxIcon.None);
        }
        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None);
        }
        public static DialogResult Show(string text)
        {
            return Show(text, null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.None);
        }

        /// <summary>
        /// Hook for answering boxes without UI: a non-negative return is used as the result
        /// directly, a negative one lets the box be shown.
        /// </summary>
        public delegate int AnswerDel2(string message, string caption, string buttons, MessageIcon icon);
        public static AnswerDel2 defaultAnswer2;


        public static int Show(string message, string caption, string buttons, MessageIcon icon, string messageBoxCode = null)
        {
            return Show(message, caption, buttons, icon, true, messageBoxCode);
        }
        public static int Show(string message, string caption, string buttons, MessageIcon icon, bool blocking, string messageBoxCode = null)
        {
            Form form;
            return Show(message, caption, buttons, icon, blocking, out form, messageBoxCode);
        }

        /// <summary>
        /// The main entry point, returning the chosen index; form exposes the created window, which
        /// matters mainly for non-blocking calls.
        /// </summary>
        public static int Show(string message, string caption, string buttons, MessageIcon icon, bool blocking, out Form form, string messageBoxCode = null)
        {
            form = null;

            if (defaultAnswer2 != null)
            {
                int defAns = defaultAnswer2(message, caption, buttons, icon);
                if (defAns >= 0)
                {
                    return defAns;
                }
            }

            ECrashLog.sLogMessage("EMessageBox\n" + "CAPTION: " + caption + "\n" + "MESSAGE: " + message + "\n" + "BUTTONS: " + buttons);
            EMessageBox mm = new EMessageBox(message, caption, buttons, icon, messageBoxCode);
            form = mm;

            // When hiding leaves exactly one visible button out of several, its index is returned
            // at once without showing the box or notifying the click logger.
            var existing = mm.shownButtonsAnswers.Where(x => x != -1).ToList();
            if(existing.Count == 1 && mm.shownButtonsAnswers.Length > 1)
            {
                return existing.First();
            }

            if (blocking)
            {
                RobotDiagnostics.log("K6509", "EMessageBox.MF exists: " + (MF != null).ToString());
                RobotDiagnostics.log("K6510", buttons);
                RobotDiagnostics.log("K6511", message);
                RobotDiagnostics.log("K6512", "A b.result=" + mm.result.ToString() + ", DialogResult="+ mm.DialogResult.ToString());

                double millis = HiPerfTimer.GetTime_ms();

                // Blocks until the box closes; MF may be null, in which case there is no owner.
                mm.ShowDialog(MF);

                double millis2 = HiPerfTimer.GetTime_ms();

                RobotDiagnostics.log("K6512", "B b.result=" + mm.result.ToString() + ", DialogResult=" + mm.DialogResult.ToString());


                RobotDiagnostics.log("K6512", "Messagebox exit after "+(millis2-millis)+"ms");
            }
            else
            {
                // A non-blocking box disposes itself when closed, and the result read below is
                // only the preset default from initCloseButton, not the user's later choice.
                mm.Closed += (a, b) => { mm.Dispose(); };
                mm.Show(MF);
            }
            int rr = mm.result;
            ECrashLog.sLogMessage("RESULT: " + rr.ToString());

            // Blocking boxes are disposed here, after result has been read.
            if (blocking)
            {
                mm.Dispose();
            }


            notifyButtonClick(buttons, rr);

            return rr;
        }

        /// <summary>
        /// Passes the chosen label to EUtil.LogRobotClick, cut before the first '{' so the icon
        /// marker is left out; a null spec passes null, and an index of -1 throws inside the try so
        /// nothing is logged.
        /// </summary>
        private static void notifyButtonClick(string buttons, int rr)
        {
            var logFunc = EUtil.LogRobotClick;

            if (logFunc == null) return;

            try
            {
                string explicitor = buttons?.Split('|')[rr].Split('{')[0];
                logFunc(explicitor);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// These overloads pass a null spec, which the constructor turns into a single OK button.
        /// </summary>
        public static int Show(string message, string caption, MessageIcon icon, bool blocking, out Form form)
        {
            return Show(message, caption, null, icon, blocking, out form);
        }

        public static int Show(string message, string caption, MessageIcon icon, bool blocking = true)
        {
            return Show(message, caption, null, icon, blocking);
        }
        public static int Show(string message, string caption, MessageIcon icon)
        {
            return Show(message, caption, null, icon);
        }
        public static int Show(string message, string caption, string buttons)
        {
            return Show(message, caption, buttons, MessageIcon.auto);
        }

        public static void ShowError(string text, string caption)
        {
            Show(text, caption, "OK", MessageIcon.error);
        }

        /// <summary>
        /// The token's flag is cleared before showing, so only the first call per token displays
        /// the error; the token is appended to the text.
        /// </summary>
        public static void ShowErrorOnce(string text, string caption, string errorToken)
        {
            if (Temp.getBool(errorToken, true))
            {
                Temp.setBool(errorToken, false);
                Show(text + "\n\nError token: " + errorToken, caption, "OK", MessageIcon.error);
            }
        }


        public static void ShowWarning(string text, string caption)
        {
            Show(text, caption, "OK", MessageIcon.warning);
        }
        public static int ShowWarning(string text, string caption, string buttons)
        {
            return Show(text, caption, buttons, MessageIcon.warning);
        }

        /// <summary>
        /// Index 1 is the "don't show again" button; choosing it clears the stored flag so later
        /// calls with the same token only write to the crash log.
        /// </summary>
        public static void ShowWarningAskIfOnceOnly(string text, string caption, string errorToken)
        {
            string token = "ShowWarning" + errorToken;
            if (Recent.getBool(token, true))
            {
                if (Show(text, caption, "OK|OK, don't show again", MessageIcon.warning) == 1)
                {
                    Recent.setBool(token, false);
                }
            }
            else
            {
                ECrashLog.sLogMessage("Warning suppressed (" + errorToken + "): " + caption + ": " + text);
            }
        }



        #region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer defaults: ControlBox starts false until initCloseButton enables it, and
        /// KeyPreview is on so OnKeyDown receives Escape.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // EMessageBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(382, 240);
            this.ControlBox = false;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EMessageBox";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
