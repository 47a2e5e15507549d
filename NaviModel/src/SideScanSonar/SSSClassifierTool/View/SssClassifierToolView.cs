/*
 * A dockable view that shows one side-scan target, meaning an event made by hand on the waterfall.
 * It shows the target's image and a text block with name, size, class and heading. When it is
 * built, it docks itself to the right, creates its presenter with a repository, and shows the
 * empty defaults. UpdateFromManualEventing copies the event's fields into the view's properties,
 * then rebuilds the text. The properties are the view interface the presenter works through.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NaviModel.Event;
using NaviModel.SideScanSonar.SSSClassifierTool.Model;
using NaviModel.SideScanSonar.SSSClassifierTool.Presenter;
using SelroNor;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.SideScanSonar.SSSClassifierTool.View
{
    /// <summary>
    /// Docking view of the side-scan classifier tool (MVP view of SssClassifierToolPresenter): shows
    /// the target of the waterfall event last made by hand, its image, measures and class.
    /// </summary>
    public class SssClassifierToolView : EDockForm, ISssClassifierToolView
    {
        private readonly PictureBox picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        private readonly Label info = new Label { Dock = DockStyle.Bottom, Height = 90 };

        public string TargetName { get; set; }
        public Guid TargetGuid { get; set; }
        public double TargetLength { get; set; }
        public double TargetWidth { get; set; }
        public double TargetHeight { get; set; }
        public int TargetSccl { get; set; }
        public float TargetOrientation { get; set; }
        public string Comments { get; set; }
        public List<int> ScclList { get; set; }
        public bool ToolFirstClick { get; set; }
        /// <summary>
        /// The bitmap lives only in the PictureBox, so reading EventImage returns what is shown, or
        /// null if it is not a Bitmap.
        /// </summary>
        public Bitmap EventImage { get => picture.Image as Bitmap; set => picture.Image = value; }
        public SssToolBoxMode CurrentToolBoxMode { get; set; }
        public WaterfallEvent SelectedEvent { get; set; }
        public EDockForm EDockForm => this;
        /// <summary>
        /// Write-only from outside; the view itself can read it.
        /// </summary>
        public SssClassifierToolPresenter Presenter { private get; set; }

        public SssClassifierToolView()
        {
            Text = "SSS Classifier Tool";
            Controls.Add(picture);
            Controls.Add(info);
            MainForm.setDocking(this, DockState.DockRight);
            // The view passes itself to the presenter; this form does not store the presenter
            // instance.
            new SssClassifierToolPresenter(this, new SssClassifierToolRepository());
            // Runs before any event is chosen, so the text shows blank strings and zero measures.
            ShowTarget();
        }

        /// <summary>Takes over the event just made on the waterfall: its name, id, measures, class, comments and image.</summary>
        public void UpdateFromManualEventing(WaterfallEvent evt)
        {
            SelectedEvent = evt;
            TargetName = evt.GetLabel();
            TargetGuid = evt.GUID;
            TargetLength = evt.TargetLength;
            TargetWidth = evt.TargetWidth;
            TargetHeight = evt.TargetHeight;
            TargetSccl = evt.TargetSccl;
            TargetOrientation = evt.Heading;
            // Null comments become empty so the text block never contains the word null.
            Comments = evt.Comments ?? string.Empty;
            // Prefers the image rendered with the palette and falls back to the plain target
            // image, which may also be null and leave the picture empty.
            EventImage = evt.TargetImageWithPalette ?? evt.TargetImage;
            // Marks the next tool click as the first one after a new event was taken over.
            ToolFirstClick = true;
            ShowTarget();
        }

        private void ShowTarget()
        {
            // Lengths go through FormatWithXYUnit, and the heading gets one decimal followed by a
            // degree sign.
            info.Text = "Target: " + TargetName + "\nLength: " + TargetLength.FormatWithXYUnit(true) + "   Width: " + TargetWidth.FormatWithXYUnit(true)
                + "   Height: " + TargetHeight.FormatWithXYUnit(true) + "\nSCCL: " + TargetSccl + "   Heading: " + TargetOrientation.ToString("F1") + "°\n" + Comments;
        }
    }
}
