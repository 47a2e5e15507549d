/*
 * A user control that shows one template as an image above a read-only rich-text description, and
 * reports a click on either part through OnLoadSetup with the project path given to Setup. Setup
 * must run after construction: it stores the images, builds the description, and subscribes this
 * instance to two static delegates that all set-up boxes share. A hover raises the shared
 * highlight delegate, so each subscribed box runs HighlightImage. The hovered box shows its
 * enabled image and hands itself to its highlighter, while the others show their disabled image.
 * Mouse down and up recolour the highlighter only for the pressed box, and Dispose removes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace NaviModel.Template_Form
{
    public class TemplateBoxControl : UserControl
    {
        public LoadSetupDelegate OnLoadSetup;
        public delegate bool LoadSetupDelegate(string project);
        private delegate void ChangeColorDelegate(TemplateBoxControl boxControl, Color color);

        /// <summary>
        /// Static, so one raise reaches every box that has run Setup; each box then decides by
        /// comparing the sender with itself.
        /// </summary>
        private static ChangeColorDelegate OnChangeColor;

        private delegate void HighLightImageDelegate(TemplateBoxControl boxControl);

        private static HighLightImageDelegate OnHighlightImage;

        private SplitContainer splitContainer;
        private Highlighter highlighter;
        private RichTextBox richTextBox;
        private PictureBox pictureBox;
        private Image imageDisabled;
        private Image imageEnabled;
        private System.ComponentModel.IContainer components;

        public TemplateBoxControl()
        {
            InitializeComponent();

            // The child controls are built here rather than in InitializeComponent, which only
            // creates the component container. Layout stays suspended until every property is set.
            this.splitContainer = new SplitContainer();
            this.richTextBox = new RichTextBox();
            this.pictureBox = new PictureBox();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitting
            // 
            this.splitContainer.Dock = DockStyle.Fill;
            this.splitContainer.Location = new Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = Orientation.Horizontal;
            // 
            // Setup image
            // 
            this.splitContainer.Panel1.Controls.Add(this.pictureBox);
            this.pictureBox.BackgroundImageLayout = ImageLayout.Center;
            this.pictureBox.Dock = DockStyle.Fill;
            this.pictureBox.InitialImage = null;
            this.pictureBox.Location = new Point(0, 0);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(200, 180);
            this.pictureBox.TabIndex = 0;
            this.pictureBox.TabStop = false;

            // Setup text
            // 
            this.splitContainer.Panel2.Controls.Add(this.richTextBox);
            this.richTextBox.BackColor = SystemColors.Control;
            this.richTextBox.BorderStyle = BorderStyle.None;
            this.richTextBox.Dock = DockStyle.Fill;
            this.richTextBox.Location = new Point(0, 0);
            this.richTextBox.Name = "richText";
            this.richTextBox.ReadOnly = true;
            this.richTextBox.Size = new Size(200, 100);
            this.richTextBox.TabIndex = 7;
            this.richTextBox.Text = "Setup Description";

            this.splitContainer.Size = new Size(200, 280);
            // The image panel takes the top 180 of the 280 pixels, and the text panel gets what is
            // left below the splitter.
            this.splitContainer.SplitterDistance = 180;
            this.splitContainer.TabIndex = 0;
            this.splitContainer.TabStop = false;

            this.Controls.Add(this.splitContainer);
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "ProjectBoxControl";
            this.Size = new Size(200, 300);

            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public void Setup(
            string projectPath,
            Image imageEnabled,
            Image imageDisabled,
            List<string> templateDescription,
            Highlighter highlighter)
        {
            // If any step throws, the remaining steps are skipped and nothing is reported, so
            // later handlers may never be attached.
            try
            {
                this.highlighter = highlighter;
                pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
                this.imageEnabled = imageEnabled;
                // With no disabled image supplied, a greyed copy of the enabled image is made.
                // Every box starts in this disabled look until it is hovered.
                this.imageDisabled = imageDisabled ?? ToolStripRenderer.CreateDisabledImage(imageEnabled);
                pictureBox.Image = this.imageDisabled;

                // The first entry stays bold from the \b in the header; each later entry starts on
                // a new line, not bold. ["Title","Text"] gives bold "Title", then plain "Text"
                // below it. Entries go in as raw RTF, so backslashes and braces in them act as RTF
                // control; entries that do not make valid RTF are shown as plain lines instead.
                string txt = string.Join(@"\line\b0", templateDescription);
                // The header selects Calibri at \fs22 (half-points, so 11 pt) and turns bold on
                // with \b before the joined entries. \par} ends the paragraph and the document.
                string rtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033{\fonttbl{\f0\fnil\fcharset0 Calibri;}}{\*\generator Msftedit 5.41.21.2510;}\viewkind4\uc1\pard\sa200\sl276\slmult1\lang9\b\f0\fs22 " + txt + @"\par}";
                try
                {
                    richTextBox.Rtf = rtf;
                }
                catch (Exception)
                {
                    richTextBox.Text = string.Join(Environment.NewLine, templateDescription);
                }
                richTextBox.ForeColor = SystemColors.WindowText;

                // Each Setup call adds this instance's handlers to the static delegates, which all
                // boxes share.
                OnHighlightImage += HighlightImage;
                OnChangeColor += ChangeColor;

                // The box passes itself as the sender, so HighlightImage in every box can tell the
                // hovered one from the rest.
                pictureBox.MouseEnter += (sender, args) => OnHighlightImage(this);
                richTextBox.MouseEnter += (sender, args) => OnHighlightImage(this);

                pictureBox.Click += (sender, args) => LoadSetup(projectPath);
                richTextBox.Click += (sender, args) => LoadSetup(projectPath);

                // A press paints this box's highlighter in ButtonHighlight, and a release returns
                // it to Highlight.
                pictureBox.MouseDown += (sender, args) => OnChangeColor(this, SystemColors.ButtonHighlight);
                richTextBox.MouseDown += (sender, args) => OnChangeColor(this, SystemColors.ButtonHighlight);
                pictureBox.MouseUp += (sender, args) => OnChangeColor(this, SystemColors.Highlight);
                richTextBox.MouseUp += (sender, args) => OnChangeColor(this, SystemColors.Highlight);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs in every subscribed box for each hover. Only the matching box lights up and takes
        /// the highlighter, and all others reset to their disabled image.
        /// </summary>
        private void HighlightImage(TemplateBoxControl boxControl)
        {
            if (boxControl == this)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    pictureBox.Image = imageEnabled;
                    highlighter.SetTarget(this);
                }));
            }
            else
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    pictureBox.Image = imageDisabled;
                }));
            }
        }

        private void ChangeColor(TemplateBoxControl boxControl, Color color)
        {
            if (boxControl == this)
            {
                // Other boxes ignore the raise, so only the pressed box's highlighter changes.
                // Refresh repaints it in the new colour.
                highlighter.Color = color;
                highlighter.Refresh();
            }
        }

        private void LoadSetup(string projectPath)
        {
            // With no handler attached, a click does nothing. The bool the handler returns is not
            // used here.
            OnLoadSetup?.Invoke(projectPath);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The static delegates would otherwise keep a reference to the disposed control
                // and keep calling it on later hovers and presses.
                OnHighlightImage -= HighlightImage;
                OnChangeColor -= ChangeColor;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only creates the container and sets the scale mode. The constructor builds the visible
        /// layout after this call.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
